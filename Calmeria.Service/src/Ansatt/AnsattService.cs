using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Service.Config;
using SupportLibrary.Helpers;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Employee;
using Calmeria.DataAccess.Employee;
using System.Collections.Concurrent;
using Calmeria.Service.AML;
using Calmeria.Service.Assignments;
using Calmeria.Service.Fravaer;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Shared;

namespace Calmeria.Service.Ansatt
{
    public partial class AnsattService : AbstractService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AnsattService));

        private readonly Calmeria.DataAccess.Employee.EmployeeSqlDb _employeeSqlDb;
        private readonly Calmeria.DataAccess.AnsattSqlDB _ansattSqlDb;
        private readonly Calmeria.Service.Grunndata.GrunndataService _grunndataService;
        private readonly BrukerService _brukerService;
        private readonly Calmeria.Service.Utlaan.UtlaanService _utlaanService;
        private readonly Calmeria.Service.Prosjekt.ProsjektService _prosjektService;
        private readonly Calmeria.Service.TeamKnytting.TeamKnyttingService _teamKnyttingService;
        private readonly RegistreringService _registreringService;
        private readonly AnsattLoggService _ansattLoggService;
        private readonly AnsattTilordningService _ansattTilordningService;
        private readonly ResultatKorreksjonsService _resultatKorreksjonsService;
        private readonly Calmeria.Service.AML.AMLService _amlService;
        private readonly Calmeria.Service.Config.FeatureFlagService _featureFlagService;
        private readonly AssignmentsService _assignmentsService = new AssignmentsService();
        private readonly FravaersPlanService _absencePlanService = new FravaersPlanService();

        /// <summary>
        /// Today's date comes from TimeProvider rather than the system clock, so tests can set the
        /// date.
        /// </summary>
        private DateTime CurrentDate => TimeProvider.CurrentTime.Today();

        /// <summary>
        /// Get and Set the number of extra vacation days for employees over 60
        /// </summary>
        public int ExtraVacationDaysOver60
        {
            // The default of 5 applies unless a caller sets another value.
            get;
            set;
        } = 5;

        /// <summary>
        /// The parameterless constructor creates a default instance of every dependency. It passes
        /// null for the feature flags, so the default created on the assignment below is used.
        /// </summary>
        public AnsattService()
            : this(new Calmeria.DataAccess.AnsattSqlDB(), new Calmeria.DataAccess.Employee.EmployeeSqlDb(), new Calmeria.Service.Grunndata.GrunndataService(), 
                  new BrukerService(), new Calmeria.Service.Utlaan.UtlaanService(), new Calmeria.Service.Prosjekt.ProsjektService(), new Calmeria.Service.TeamKnytting.TeamKnyttingService(),
                  new RegistreringService(), new AnsattLoggService(), new AnsattTilordningService(),
                  new ResultatKorreksjonsService(), new Calmeria.Service.AML.AMLService(), null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnsattService"/> class.
        /// </summary>
        /// <param name="ansattSqlDb">The ansatt SQL database.</param>
        /// <param name="grunndataService">The grunndata service.</param>
        /// <param name="utlaanService">The utlaan service.</param>
        /// <param name="prosjektService">The prosjekt service.</param>
        /// <param name="brukerService">The bruker service.</param>
        /// <param name="teamKnyttingService">The team knytting service.</param>
        /// <param name="registreringService">The registration service.</param>
        /// <param name="employeeSqlDb">The employee SQL database.</param>
        /// <param name="ansattLogService">The ansatt log service.</param>
        /// <param name="ansattTilordningService">The ansatt tilordning service.</param>
        /// <param name="resultatKorreksjonsService">The resultat korreksjons service.</param>
        /// <param name="amlService">The AML service.</param>
        public AnsattService(Calmeria.DataAccess.AnsattSqlDB ansattSqlDb, Calmeria.DataAccess.Employee.EmployeeSqlDb employeeSqlDb,
            Calmeria.Service.Grunndata.GrunndataService grunndataService, BrukerService brukerService, Calmeria.Service.Utlaan.UtlaanService utlaanService,
            Calmeria.Service.Prosjekt.ProsjektService prosjektService, Calmeria.Service.TeamKnytting.TeamKnyttingService teamKnyttingService,
            RegistreringService registreringService, AnsattLoggService ansattLogService, AnsattTilordningService ansattTilordningService,
            ResultatKorreksjonsService resultatKorreksjonsService, Calmeria.Service.AML.AMLService amlService)
            : this(ansattSqlDb, employeeSqlDb, grunndataService, brukerService, utlaanService, prosjektService, teamKnyttingService, registreringService, ansattLogService,
                  ansattTilordningService, resultatKorreksjonsService, amlService, null)
        {
        }

        public AnsattService(Calmeria.DataAccess.AnsattSqlDB ansattSqlDb, Calmeria.DataAccess.Employee.EmployeeSqlDb employeeSqlDb,
            Calmeria.Service.Grunndata.GrunndataService grunndataService, BrukerService brukerService, Calmeria.Service.Utlaan.UtlaanService utlaanService,
            Calmeria.Service.Prosjekt.ProsjektService prosjektService, Calmeria.Service.TeamKnytting.TeamKnyttingService teamKnyttingService,
            RegistreringService registreringService, AnsattLoggService ansattLogService, AnsattTilordningService ansattTilordningService,
            ResultatKorreksjonsService resultatKorreksjonsService, Calmeria.Service.AML.AMLService amlService, FeatureFlagService featureFlagService)
        {
            _ansattSqlDb = ansattSqlDb;
            _employeeSqlDb = employeeSqlDb;
            _grunndataService = grunndataService;
            _brukerService = brukerService;
            _utlaanService = utlaanService;
            _prosjektService = prosjektService;
            _teamKnyttingService = teamKnyttingService;
            _registreringService = registreringService;
            _ansattLoggService = ansattLogService;
            _ansattTilordningService = ansattTilordningService;
            _resultatKorreksjonsService = resultatKorreksjonsService;
            _amlService = amlService;
            // When no feature flag service is passed, a default one is created, so
            // _featureFlagService is never null after construction. The other dependencies are
            // stored exactly as they are given.
            _featureFlagService = featureFlagService ?? new Config.FeatureFlagService();
        }

        /// <summary>
        /// Hents ut alle informasjonene på angitt ansatt.
        /// </summary>
        /// <param name="employeeId">Ansatt ID</param>
        /// <returns>EmployeeCargo med all informasjon</returns>
        public Calmeria.Cargo.AnsattDataCargo HentAnsattData(int employeeId)
        {
            return HentAnsattData(employeeId, null);
        }

        /// <summary>
        /// Henter all informasjon om ansatte i systemet
        /// </summary>
        /// <returns>EmployeeCargo med all info</returns>
        public Calmeria.Cargo.Ansatt.AnsattCargoListe ListAnsatt()
        {
            return ListAnsatt(null);
        }

        /// <summary>
        /// Hents ut alle informasjonene på angitt ansatt.
        /// </summary>
        /// <param name="employeeId">Ansatt ID</param>
        /// <param name="transaction">Database Transaksjon</param>
        /// <returns>EmployeeCargo med all informasjon</returns>
        internal Calmeria.Cargo.AnsattDataCargo HentAnsattData(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);
            // This pattern is shared by every data method in this class. DataHelper gives either
            // the caller's transaction or a new one. Abort and FinalizeTransaction run only when
            // the transaction was created here, so a caller's transaction is left for the caller
            // to end. The exception is always rethrown.
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);

            Calmeria.Cargo.AnsattDataCargo ansattData;
            try
            {
                ansattData = _ansattSqlDb.HentAnsattData(employeeId, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av ansatt (Ansatt Data). Ansattnr: " + employeeId, ex);
                // The transaction is aborted before the rethrow. The finally block still runs
                // FinalizeTransaction after the abort.
                if (transaction == null)
                    transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }

            Log.TraceExit(ansattData);
            return ansattData;
        }

        /// <summary>
        /// Deletes the auxiliary info employee.
        /// </summary>
        /// <param name="fritekstId">The fritekst id.</param>        
        public void DeleteAuxiliaryInfoEmployee(string fritekstId)
        {
            DeleteAuxiliaryInfoEmployee(fritekstId, null);
        }

        /// <summary>
        /// Deletes the auxiliary info employee.
        /// </summary>
        /// <param name="fritekstId">The fritekst id.</param>
        /// <param name="transaction">The transaction.</param>
        internal void DeleteAuxiliaryInfoEmployee(string fritekstId, ITransactionHelper transaction)
        {
            Log.TraceEntry(fritekstId, transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The in-use check runs inside the same transaction as the delete, so both see the
                // same data.
                if (_ansattSqlDb.CheckIfAuxiliaryInfoEmployeeIsInUse(fritekstId, transactionObject))
                {
                    CouldNotDeleteDataException exception = new CouldNotDeleteDataException("Error: Id " + fritekstId + " is in use and can not be removed.");
                    // ResourceName and parameter "0" carry the id, so the message can be shown
                    // from a resource text.
                    exception.ResourceName = "DefinePersonnelInformationIdInUseError";
                    exception.ParamDictionary.Add("0", fritekstId);
                    throw exception;
                }

                _ansattSqlDb.DeleteAuxiliaryInfoEmployee(fritekstId, transactionObject);

            }
            catch
            {
                if (transaction == null)
                    transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }

            Log.TraceExit();
        }
        /// <summary>
        /// Saves the auxiliary info employee.
        /// </summary>
        /// <param name="cargo">The cargo.</param>        
        public void SaveAuxiliaryInfoEmployee(AuxiliaryInfoEmployeeCargo cargo)
        {
            SaveAuxiliaryInfoEmployee(cargo, null);
        }
        /// <summary>
        /// Saves the auxiliary info employee.
        /// </summary>
        /// <param name="cargo">The cargo.</param>
        /// <param name="transaction">The transaction.</param>
        internal void SaveAuxiliaryInfoEmployee(AuxiliaryInfoEmployeeCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The name check gets both the id and the name. Any match it reports stops both
                // updates and inserts with a ConstraintException before anything is written.
                if (_ansattSqlDb.CheckIfAuxiliaryInfoEmployeeNameExist(cargo.FritekstId, cargo.FritekstNavn, transactionObject))
                {
                    throw new System.Data.ConstraintException("Error: Auxiliary info = " + cargo.FritekstNavn + "  already exist. Auxiliary info Id = " + cargo.FritekstId + " not saved.");
                }
                // IsNew decides between insert and update. The id is not checked here.
                if (!cargo.IsNew)
                {
                    _ansattSqlDb.UpdateAuxiliaryInfoEmployee(cargo, transactionObject);
                }
                else
                {
                    _ansattSqlDb.NewAuxiliaryInfoEmployee(cargo, transactionObject);

                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    transactionObject.Abort();
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Lagrer informasjonen på angitt ansatt.
        /// </summary>
        /// <param name="ansattData">Ansattdata som skal lagres</param>
        public void LagreAnsattData(Calmeria.Cargo.AnsattDataCargo ansattData)
        {
            LagreAnsattData(ansattData, null);
        }

        /// <summary>
        /// Lagrer informasjonen på angitt ansatt.
        /// </summary>
        /// <param name="ansattData">Ansattdata som skal lagres</param>
        /// <param name="transaction">Database Transaksjon</param>
        internal void LagreAnsattData(Calmeria.Cargo.AnsattDataCargo ansattData, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattData, transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                _ansattSqlDb.LagreAnsattData(ansattData, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    transactionObject.Abort();
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Henter all informasjon om ansatte i systemet
        /// </summary>
        /// <returns>EmployeeCargo med all info</returns>
        internal Calmeria.Cargo.Ansatt.AnsattCargoListe ListAnsatt(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);

            Calmeria.Cargo.Ansatt.AnsattCargoListe ansattData;
            try
            {
                ansattData = _ansattSqlDb.ListAnsatt(transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av alle ansatte.", ex);
                if (transaction == null)
                    transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }

            Log.TraceExit(ansattData);
            return ansattData;
        }

        #region Ansatt Data

        /// <summary>
        /// Gets the next available card number.
        /// </summary>
        /// <returns></returns>
        public long GetNextAvailableCardNumber()
        {
            // The cast picks the transaction overload, since a plain null would be ambiguous
            // between the overloads.
            return GetNextAvailableCardNumber(null);
        }

        /// <summary>
        /// Gets the next available card number.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        /// <returns></returns>
        internal long GetNextAvailableCardNumber(ITransactionHelper transaction)
        {
            Log.TraceEntry();

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            long nextAvailableCardNumber;
            try
            {
                // The number is only read here and nothing is reserved. Another caller may receive
                // the same number until one of them saves it.
                nextAvailableCardNumber = _ansattSqlDb.GetNextAvailableCardNumber(transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    transactionObject.Abort();
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }

            Log.TraceExit(nextAvailableCardNumber);
            return nextAvailableCardNumber;
        }

        /// <summary>
        /// Validates the wage id is available.
        /// </summary>
        /// <param name="wageId">The wage id.</param>
        /// <returns></returns>
        public bool ValidateWageIdIsAvailable(string wageId)
        {
            return ValidateWageIdIsAvailable(wageId, null);
        }

        /// <summary>
        /// Validates the wage id is available.
        /// </summary>
        /// <param name="wageId">The wage id.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns></returns>
        internal bool ValidateWageIdIsAvailable(string wageId, ITransactionHelper transaction)
        {
            Log.TraceEntry(wageId, transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            bool retVal;
            try
            {
                retVal = _ansattSqlDb.ValidateWageIDIsAvailable(wageId, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Validates if the wage id given is available.
        /// Employee and position fixes are excluded.
        /// </summary>
        /// <param name="wageId">The wage id.</param>
        /// <param name="employeeNo">Employee number</param>
        /// <returns></returns>
        public bool ValidateWageIdIsAvailable(string wageId, long employeeNo)
        {
            return ValidateWageIdIsAvailable(wageId, employeeNo, null);
        }

        /// <summary>
        /// Validates the wage id is available.
        /// </summary>
        /// <param name="wageId">The wage id.</param>
        /// <param name="employeeNo">Employee number</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns></returns>

        internal bool ValidateWageIdIsAvailable(string wageId, long employeeNo, ITransactionHelper transaction)
        {
            Log.TraceEntry(wageId, employeeNo, transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            bool retVal;
            try
            {
                // The "outside position" variant takes employeeNo as well. Going by the doc
                // comment, the employee's own positions are left out of the check.
                retVal = _ansattSqlDb.ValidateWageIDIsAvailableOutsidePosition(wageId, employeeNo, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }

            Log.TraceExit(retVal);
            return retVal;
        }
        #endregion

        /// <summary>
        /// Checks if a card number is available.
        /// </summary>
        /// <param name="cardNumber">The card number.</param>
        /// <param name="ansattNr">The employee number.</param>
        /// <returns></returns>
        public bool ValidateCardNumberIsAvailable(int cardNumber, long ansattNr)
        {
            return ValidateCardNumberIsAvailable(cardNumber, ansattNr, null);
        }

        /// <summary>
        /// Validates if the card number given is available.
        /// Employee and position fixes are excluded.
        /// </summary>
        /// <param name="cardNumber">The card number</param>
        /// <param name="ansattNr">employee number</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns></returns>        
        internal bool ValidateCardNumberIsAvailable(int cardNumber, long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(cardNumber, ansattNr, transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            bool retVal;
            try
            {
                // The employee number is passed so that the employee's own positions do not count
                // as a clash, going by the doc comment.
                retVal = _ansattSqlDb.ValidateCardNumberIsAvailableOutsidePosition(cardNumber, ansattNr, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    transactionObject.Abort();
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }

            Log.TraceExit(retVal);
            return retVal;
        }
        /// <summary>
        /// Validates the card number is available.
        /// </summary>
        /// <param name="cardNumber">The card number.</param>
        /// <returns></returns>
        public bool ValidateCardNumberIsAvailable(long cardNumber)
        {
            return ValidateCardNumberIsAvailable(cardNumber, null);
        }
        /// <summary>
        /// Validates the card number is available.
        /// </summary>
        /// <param name="cardNumber">The card number.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns></returns>
        internal bool ValidateCardNumberIsAvailable(long cardNumber, ITransactionHelper transaction)
        {
            Log.TraceEntry(cardNumber, transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            bool retVal;
            try
            {


                // This overload takes no employee, so the number is checked against all records.
                retVal = _ansattSqlDb.ValidateCardNumberIsAvailable(cardNumber, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    transactionObject.Abort();
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Metoden henter ut navnet på en bestemt lønnstabell
        /// </summary>
        /// <param name="lonnsarttabellNr">Lønnsartstabell</param>
        /// <returns>Lønnsartstabell navn</returns>
        public string HentLonnsartNavn(int lonnsarttabellNr)
        {
            return HentLonnsartNavn(lonnsarttabellNr, null);
        }

        /// <summary>
        /// Metoden henter ut navnet på en bestemt lønnstabell
        /// </summary>
        /// <param name="lonnsarttabellNr">Lønnsartstabell</param>
        /// <returns>Lønnsartstabell navn</returns>
        internal string HentLonnsartNavn(int lonnsarttabellNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(lonnsarttabellNr, transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            string retVal;
            try
            {
                retVal = _ansattSqlDb.HentLonnsartNavn(lonnsarttabellNr, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Ansatt", ex);
                if (transaction == null)
                    transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Metoden henter skillene og navnene til lønnsartstabellene
        /// </summary>
        /// <returns>GeneriskIdOgVerdiListe i form av &lt;int, string&gt;</returns>
        public Calmeria.Cargo.Felles.GeneriskIdOgVerdiListe<int, string> ListLonnartTabell()
        {
            return ListLonnartTabell(null);
        }

        /// <summary>
        /// Metoden henter skillene og navnene til lønnsartstabellene
        /// </summary>
        /// <returns>GeneriskIdOgVerdiListe i form av &lt;int, string&gt;</returns>
        internal Calmeria.Cargo.Felles.GeneriskIdOgVerdiListe<int, string> ListLonnartTabell(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            Calmeria.Cargo.Felles.GeneriskIdOgVerdiListe<int, string> retVal;
            try
            {
                retVal = _ansattSqlDb.ListLonnartTabell(transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Ansatt", ex);
                if (transaction == null)
                    transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Henter alle Kalendrene en ansatt er knyttet til
        /// </summary>
        /// <param name="ansattNr">ansatt nummer</param>
        /// <returns>GeneriskTreverdiListe med alle kalendrene</returns>
        public Calmeria.Cargo.Felles.RelationValueList<long, int, DateTime> ListAnsattKalender(long ansattNr)
        {
            return ListAnsattKalender(ansattNr, null);
        }

        /// <summary>
        /// Retrieve calendar assignments of all positions of all employees.
        /// </summary>
        /// <returns>Dictionary with employee ID as key and list of key-value pairs as value. Key is the calendar ID and Value is the calendar start date</returns>
        public Dictionary<long, List<KeyValuePair<int, DateTime>>> ListAllPositionsCalendars()
        {
            return ListAllPositionsCalendars(null);
        }

        /// <summary>
        /// Retrieve calendar assignments of all positions of all employees.
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns>Dictionary with employee ID as key and list of key-value pairs as value. Key is the calendar ID and Value is the calendar start date</returns>
        internal Dictionary<long, List<KeyValuePair<int, DateTime>>> ListAllPositionsCalendars(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                // TraceExit and return are inside the try, so the finally block still finalizes
                // the owned transaction after the return value is computed.
                Dictionary<long, List<KeyValuePair<int, DateTime>>> ret = _ansattSqlDb.ListAllPositionsCalendars(transactionObject);

                Log.TraceExit(ret);
                return ret;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing all positions calendars assignments", ex);
                if (transaction == null)
                    transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Retrieve all position's wage group assignment
        /// </summary>
        /// <returns>Dictionary with employee ID as key and list of key-value pairs as value. Key is the wage group ID and Value is the wage group start date</returns>
        public Dictionary<long, List<KeyValuePair<int, DateTime>>> ListAllPositionsWageGroups()
        {
            return ListAllPositionsWageGroups(null);
        }

        /// <summary>
        /// Retrieve all position's wage group assignment
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns>Dictionary with employee ID as key and list of key-value pairs as value. Key is the wage group ID and Value is the wage group start date</returns>
        internal Dictionary<long, List<KeyValuePair<int, DateTime>>> ListAllPositionsWageGroups(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                Dictionary<long, List<KeyValuePair<int, DateTime>>> ret = _ansattSqlDb.ListAllPositionsWageGroups(transactionObject);

                Log.TraceExit(ret);
                return ret;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing all positions wage group assignments", ex);
                if (transaction == null)
                    transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Henter alle Kalendrene en ansatt er knyttet til
        /// </summary>
        /// <param name="ansattNr">ansatt nummer</param>
        /// <returns>GeneriskTreverdiListe med alle kalendrene</returns>
        internal static Calmeria.Cargo.Felles.RelationValueList<long, int, DateTime> ListAnsattKalender(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            Calmeria.Cargo.Felles.RelationValueList<long, int, DateTime> retVal;
            try
            {
                // This method is static, so it builds its own data access object instead of using
                // the injected _ansattSqlDb.
                retVal = (new Calmeria.DataAccess.AnsattSqlDB()).ListAnsattKalender(ansattNr, transactionObject);

            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av AnsattKalender", ex);
                if (transaction == null)
                    transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        public RelationCargoList<EmployeeAMLSetupCargo> ListEmployeeAMLSetups(int employeeId)
        {
            return ListEmployeeAMLSetups(employeeId, null);
        }

        internal static RelationCargoList<EmployeeAMLSetupCargo> ListEmployeeAMLSetups(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            RelationCargoList<EmployeeAMLSetupCargo> retVal;
            // This method is static and uses a new data access object, not the injected one.
            var sqlDB = new DataAccess.AnsattSqlDB();

            try
            {
                retVal = sqlDB.ListEmployeeAMLSetups(employeeId, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av AnsattKalender", ex);
                if (transaction == null)
                    transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Saves the setups to the database and recalculates the AML.
        /// </summary>
        /// <param name="employeeId"></param>
        /// <param name="list"></param>
        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Recalculating AML must be done outside of an existing transaction. " +
            "This might need to be revisited in the future.")]
        public void SaveEmployeeAmlSetupsAndRecalculate(int employeeId, RelationCargoList<EmployeeAMLSetupCargo> list, ITaskHandler taskWrapper = null)
        {
            // The setups are saved and committed in their own transaction before any recalculation
            // starts. If the save throws, nothing is recalculated. If the recalculation throws,
            // the saved setups stay saved.
            var earliestChangedDateAndEmployeeId = SaveEmployeeAMLSetups(employeeId, list);
            var employeeService = new EmployeeService();
            // The employee is read after the save has been committed, so the end date is computed
            // from the stored data.
            var employee = employeeService.GetEmployee(employeeId);
            var dateToRecalculate = earliestChangedDateAndEmployeeId.Item1;

            // Only the one employee whose setups were saved is recalculated.
            var calculationList = new List<int>();
            calculationList.Add(employeeId);

            // taskWrapper is passed to the calculation and may be null.
            var amlCalculation = new AMLCalculationService(calculationList, taskWrapper: taskWrapper);

            // The end date is taken for this employee as of today. The block below runs only when
            // the earliest changed date is on or before that end date and is not the system
            // minimum date. SaveEmployeeAMLSetups returns that minimum date when nothing changed,
            // so an unchanged list never triggers a recalculation.
            var futureDateForEndOfCalculation = amlCalculation.GetFutureDateForEndOfCalculation(employee, CurrentDate);

            // Make sure date is before CurrentDate
            if (dateToRecalculate <= futureDateForEndOfCalculation &&
                dateToRecalculate != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
            {
                var amlService = new AMLService();

                // Stored sums from dateToRecalculate onward are deleted first, so the calculation
                // below rebuilds them from that date rather than adding to old totals.
                amlService.DeleteAmlCalculatedSums(employeeId, dateToRecalculate);

                // recalculate all the employees who has a work setup that was edited
                amlCalculation.CalculateEmployee(employeeId, dateToRecalculate);
            }
        }

        /// <summary>
        /// Saves the setups for an employee and returns the earliest changed date together with employee ID.
        /// </summary>
        /// <param name="employeeId">The employee id.</param>
        /// <returns></returns>
        public (DateTime, int) SaveEmployeeAMLSetups(int employeeId, RelationCargoList<EmployeeAMLSetupCargo> list)
        {
            return SaveEmployeeAMLSetups(employeeId, list, null);

        }

        /// <summary>
        /// Saves the setups for an employee and returns the earliest changed date together with employee ID.
        /// </summary>
        /// <param name="employeeId">The employee id.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns></returns>
        internal static (DateTime, int) SaveEmployeeAMLSetups(int employeeId, RelationCargoList<EmployeeAMLSetupCargo> list, ITransactionHelper transaction)
        {
            // When transaction is null, a transaction is created here and is committed or aborted
            // inside this method. When a caller passes its own transaction, this method neither
            // aborts nor finalizes it.
            Log.TraceEntry(list, transaction);

            var employeeService = new EmployeeService();
            var registreringService = new RegistreringService();
            var oppsettService = new OppsettService();
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);

            // This value stays the system minimum date when nothing changed, and callers treat
            // that as "no recalculation".
            var earliestFrom = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            AMLSetupCargo amlSetup = null;
            try
            {
                var sqlDB = new DataAccess.AnsattSqlDB();
                // The current setups are read inside the same transaction that later rewrites
                // them.
                var oldList = sqlDB.ListEmployeeAMLSetups(employeeId, transactionObject);

                // Additions and deletions are found with set difference, using the cargo type's
                // own equality. A setup that is in both lists counts as unchanged. A setup that
                // was edited shows up as added, so it takes the "added" branch.
                var added = list.Except(oldList).ToList();
                // This starts as true and is cleared only when the list has neither additions nor
                // deletions. Because of that, every path that keeps it true has also set amlSetup.
                // The MaxOfDates call after the rewrite depends on amlSetup not being null.
                var aChangeWasMade = true;
                //If updated
                if (added.Any())
                {
                    // Only the first added setup decides the recalculation start. Its own from
                    // date is moved forward to the setup's adjusted start date when that date is
                    // later.
                    var newSetup = added[0];
                    //gets the earliest roll calculation that need to be calculated
                    amlSetup = oppsettService.GetAmlSetupById(newSetup.AMLSetupId, transactionObject);
                    // Example: a from date of 1 March and an adjusted start of 4 March give 4
                    // March, because the later of the two dates is kept.
                    earliestFrom = DateTimeHelper.MaxOfDates(newSetup.SetupFromDate, amlSetup.StartDateAdjustedByWeekStartDay);

                }
                //Delete
                else
                {
                    // This branch is reached only when nothing was added. Here the old list minus
                    // the new list is exactly the set of removed setups.
                    var deleted = oldList.Except(list).ToList();
                    //If any setups was deleted
                    if (deleted.Any())
                    {
                        var deletedSetup = deleted[0];
                        //Needs to be recalculated
                        //If there are any setups left

                        if (list.Any())
                        {
                            var setup = list[0];

                            // The check compares against the first remaining setup. If that setup
                            // starts after the deleted one, nothing earlier is left to take over,
                            // so the default setup and its adjusted start date apply.
                            if (setup.SetupFromDate > deletedSetup.SetupFromDate)
                            {
                                // We must be deleting the default setup - find next default setup:
                                amlSetup = oppsettService.GetDefaultAmlSetup(transactionObject);
                                earliestFrom = amlSetup.StartDateAdjustedByWeekStartDay;
                            }
                            else
                            {
                                //Find the last remaining setup that starts before the deleted one
                                setup = list.Last(r => r.SetupFromDate < deletedSetup.SetupFromDate);

                                //Fra dato
                                amlSetup = oppsettService.GetAmlSetupById(setup.AMLSetupId, transactionObject);
                                // Recalculation starts at the deleted setup's own from date. The
                                // setup found before it only supplies amlSetup, which is used
                                // later to clamp the date.
                                earliestFrom = deletedSetup.SetupFromDate;
                            }
                        }

                        //Delete registrations
                        else
                        {
                            //Delete all
                            amlSetup = oppsettService.GetDefaultAmlSetup(transactionObject);
                            // The last setup was removed, so the default setup decides where
                            // recalculation starts.
                            earliestFrom = amlSetup.StartDateAdjustedByWeekStartDay;
                        }

                    }
                    else
                    {
                        // With no additions and no deletions, nothing is rewritten and the minimum
                        // date is returned.
                        aChangeWasMade = false;
                    }
                }

                //If setups where edited, updated or deleted
                if (aChangeWasMade)
                {
                    //Update setups
                    sqlDB.DeleteEmployeeAMLSetups(employeeId, transactionObject);
                    // All stored setups for the employee are deleted and the whole incoming list
                    // is inserted again, so the database ends up matching the list exactly. Each
                    // row is written with its own EmployeeId, not with the employeeId parameter.
                    foreach (var employeeAmlSetup in list)
                    {
                        sqlDB.NewEmployeeAMLSetup(employeeAmlSetup.EmployeeId, employeeAmlSetup.AMLSetupId, employeeAmlSetup.SetupFromDate, employeeAmlSetup.SetupToDate, transactionObject);
                    }

                    var employee = employeeService.GetEmployee(employeeId, transactionObject);
                    // The position is looked up using the date before the clamp on the next line
                    // is applied.
                    var ansattPositionCargo = employee.AllPositions.GetPositionNearestToDate(earliestFrom);
                    // The start date is never earlier than the adjusted start of the setup chosen
                    // above.
                    earliestFrom = DateTimeHelper.MaxOfDates(earliestFrom, amlSetup.StartDateAdjustedByWeekStartDay);

                    // Find position nearest to earliest setup change date
                    if (ansattPositionCargo != null)
                    {
                        // If the position start date is later than earliest setup change date - choose position start date
                        earliestFrom = DateTimeHelper.MaxOfDates(earliestFrom, ansattPositionCargo.StartDate);

                        // Retrieve roll calc markings and mark the first one with IsCalculated = false
                        var ansattDato = registreringService.HentAnsattDato(ansattPositionCargo.PositionId, earliestFrom, transactionObject);
                        // There may be no date marking for the position on that day. In that case
                        // nothing is flagged, but the earliest date is still returned.
                        if (ansattDato != null)
                        {
                            // Clearing the flag marks this day as needing a new calculation.
                            ansattDato.AmlIsCalculated = false;
                            registreringService.RedigerAnsattDato(ansattDato, transactionObject);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring av Ansatt", ex);
                if (transaction == null)
                    transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }
            Log.TraceExit((earliestFrom, employeeId));

            // The tuple holds the clamped earliest date and the same employeeId that was passed
            // in.
            return (earliestFrom, employeeId);
        }

        /// <summary>
        /// Henter alle lønnsgruppene en ansatt er knyttet til
        /// </summary>
        /// <param name="ansattNr">ansatt nummer</param>
        /// <returns>GeneriskTreverdiListe med alle lønnsgruppene</returns>
        public Calmeria.Cargo.Felles.RelationValueList<long, int, DateTime> ListAnsattLonnsgruppe(long ansattNr)
        {
            // The transaction overload is not part of this file.
            return ListAnsattLonnsgruppe(ansattNr, null);
        }

    }

}
