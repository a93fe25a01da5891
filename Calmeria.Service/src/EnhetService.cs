using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Assignments;
using Calmeria.Service.Dashboard;
using Calmeria.Service.Defaults;
using Calmeria.Service.Person;
using Calmeria.Service.Staffing.WorkSchedule;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Person;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess;
using Calmeria.Resources;
using ValidationException = SupportLibrary.Exceptions.ValidationException;

namespace Calmeria.Service
{
    /// <summary>
    /// Klasse <b>EnhetService</b> inneholder metodene for 
    /// oppretting, oppdatering, sletting og henting av avdelinger og firmaer.
    /// </summary>
    public class EnhetService : AbstractService
    {
        public const string ErrorCodeDepartmentInUseByWidgets = "DepartmentInUseByWidgets";
        public const string ErrorCodeDepartmentInUseByPublishedShifts = "DepartmentInUseByPublishedShifts";


        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(EnhetService));
        private static EnhetSqlDB _enhetSqlDb;

        private readonly AssignmentsService _assignmentsService = new AssignmentsService();

        /// <summary>
        /// Konstruktør.
        /// </summary>
        public EnhetService()
        {
            Log.TraceEntry();

            // The EnhetSqlDB instance is static and shared by every EnhetService. The first
            // constructor creates it and later constructors reuse it.
            _enhetSqlDb = _enhetSqlDb ?? new EnhetSqlDB();

            Log.TraceExit();
        }


        /// <summary>
        /// Henter avdelingsNr og navn for avdelingen.
        /// </summary>
        /// <returns>Dictionary med avdelingsnummer og navn.</returns>
        public Dictionary<int, string> GetDepartmentIdNameMap()
        {
            // Passing null opens a new transaction of its own. The dictionary is keyed on
            // AvdelingNr, so ToDictionary throws if two entries share a number.
            return GetDepartmentIdNameMap(null);
        }

        /// <summary>
        /// Henter avdelingsnummer og navn for avdelingen.
        /// </summary>
        /// <param name="transaction">En transaction (typ SqlConnection).</param>
        /// <returns>Dictionary med avdelingsnummer og navn.</returns>
        [Log]
        internal Dictionary<int, string> GetDepartmentIdNameMap(ITransactionHelper transaction) =>
            DataHelper.TransactionWrapper(transaction,
                t => ListAvdelingIdAlfa(t).AvdelingIdListe.ToDictionary(x => x.Value.AvdelingNr, x => x.Value.Navn));


        /// <summary>
        /// Henter avdelingsNr og navn for avdelingen.
        /// </summary>
        /// <returns>StringIdOgStringListe</returns>
        public StringIdOgStringListe ListAvdelingAlfa()
        {
            return ListAvdelingAlfa(null);
        }

        /// <summary>
        /// Henter avdelingsnummer og navn for avdelingen.
        /// </summary>
        /// <param name="transaction">En transaction (typ SqlConnection).</param>
        /// <returns>StringIdOgStringListe</returns>
        private StringIdOgStringListe ListAvdelingAlfa(ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { transaction });

            StringIdOgStringListe retValue;

            // Every method that takes an optional transaction follows this same rule. When
            // transaction is null, the method owns t, so it aborts t on error and finalizes it in
            // finally. When a transaction is passed in, the caller owns it and is left to commit
            // or abort it.
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retValue = _enhetSqlDb.ListAvdelingAlfa(t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av Avdelingliste alfa", e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        /// <summary>
        /// Henter avdelingsNr og navn for avdelingen.
        /// </summary>
        /// <returns>AvdelingListe</returns>
        public AvdelingListe ListAvdelingIdAlfa() => ListAvdelingIdAlfa(null);

        /// <summary>
        /// Henter avdelingsnummer og navn for avdelingen.
        /// </summary>
        /// <param name="transaction">En transaction (typ SqlConnection).</param>
        /// <returns>AvdelingListe</returns>
        internal AvdelingListe ListAvdelingIdAlfa(ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { transaction });

            var t = DataHelper.GetTransactionObject(transaction);

            AvdelingListe retValue;

            try
            {
                retValue = _enhetSqlDb.ListAvdelingIdAlfa(t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        /// <summary>
        /// Henter en liste over firmaer.
        /// </summary>
        /// <param name="transaction">En transaction (typ SqlConnection).</param>
        /// <returns>IdOgStrengListe</returns>
        internal IdOgStrengListe ListFirms(ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { transaction });

            var t = DataHelper.GetTransactionObject(transaction);
            IdOgStrengListe retValue;


            try
            {
                retValue = _enhetSqlDb.ListFirma(t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        /// <summary>
        /// Henter en liste over enhetstypen med nøkkel og verdi i et navneobjekt. 
        /// Finnes pr. per i dag to enhetstyper, DEPARTMENT og COMPANY.
        /// </summary>
        /// <param name="en">Bestemmer hva som hentes ut (DEPARTMENT eller COMPANY)</param>
        /// <returns>IdOgStrengListe som er tilsvarende CheckboxList og ferdig formatert for sending over WCF.</returns>
        public IdOgStrengListe ListEnhet(EnhetsTypeEnum en)
        {
            return ListEnhet(en, null);
        }

        /// <summary>
        /// Henter en liste over enhetstypen med nøkkel og verdi i et navneobjekt. 
        /// Finnes pr. per i dag to enhetstyper, DEPARTMENT og COMPANY.
        /// </summary>
        /// <param name="en">Bestemmer hva som hentes ut (DEPARTMENT eller COMPANY)</param>
        /// <param name="transaction">En transaction (typ SqlConnection).</param>
        /// <returns>IdOgStrengListe som er tilsvarende CheckboxList og ferdig formatert for sending over WCF.</returns>
        public IdOgStrengListe ListEnhet(EnhetsTypeEnum en, ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { en, transaction });

            var retListe = new IdOgStrengListe();

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Any enum value other than DEPARTMENT or COMPANY returns an empty list without an
                // error.
                switch (en)
                {
                    case EnhetsTypeEnum.Avdeling:
                        retListe = _enhetSqlDb.ListAvdeling(t);
                        break;

                    case EnhetsTypeEnum.Firma:
                        retListe = _enhetSqlDb.ListFirma(t);
                        break;
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av Enhet liste av type: " + en, e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit(retListe);
            return retListe;
        }



        /// <summary>
        /// Henter alle avdelinger brukeren har tilgang til.
        /// </summary>        
        /// <returns>Liste med KeyValuePair med avdelingsnummer og navn sortert på navn.</returns>
        public List<KeyValuePair<int, string>> ListDepartmentForUserIdNameMap(string userName)
        {
            return ListDepartmentForUserIdNameMap(userName, null);
        }

        /// <summary>
        /// Henter alle avdelinger brukeren har tilgang til.
        /// </summary>
        /// <param name="userName">Brukernavn til brukeren som skal hente ut avdelingene.</param>
        /// <param name="transaction">Optional: en transaction (typ TransactionHelper).</param>
        /// <returns>Liste med KeyValuePair med avdelingsnummer og navn sortert på navn.</returns>
        [Log]
        internal List<KeyValuePair<int, string>> ListDepartmentForUserIdNameMap(string userName,
            ITransactionHelper transaction) =>
            DataHelper.TransactionWrapper(transaction, t => _assignmentsService
                .ListAssignedDepartmentsForUser(userName, t)
                .Select(dep => new KeyValuePair<int, string>(dep.DepartmentId, dep.DepartmentName)).ToList());


        /// <summary>
        /// Henter en avdeling.
        /// </summary>
        /// <param name="avdelingNr">IntID for avdelingen.</param>
        /// <returns>AvdelingCargo</returns>
        public AvdelingCargo HentAvdeling(int avdelingNr)
        {
            return HentAvdeling(avdelingNr, null);
        }

        /// <summary>
        /// Henter en liste over avdelingsnummer og navn for avdelingen for gitt liste med avdelingsnummer.
        /// </summary>
        /// <param name="departmentIds">Liste avdelingsnummer.</param>
        /// <returns>Returnerer liste av tuple.</returns>
        public List<(int departmentId, string departmentName)> ListDepartmentNamesForDepartmentIds(
            IEnumerable<int> departmentIds)
        {
            return ListDepartmentNamesForDepartmentIds(departmentIds, null);
        }

        /// <summary>
        /// Henter en liste over navn og nummer til avdelinger.
        /// </summary>
        /// <param name="departmentIds">Liste avdelingsnummer.</param>
        /// <param name="transaction">En transaction (typ SqlConnection).</param> 
        /// <returns>Returnerer liste av tuple.</returns>
        internal List<(int departmentId, string departmentName)> ListDepartmentNamesForDepartmentIds(
            IEnumerable<int> departmentIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { departmentIds, transaction });

            var retVal = new List<(int departmentId, string departmentName)>();

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A null or empty id list returns an empty list without querying the database.
                if (departmentIds != null && departmentIds.Any())
                {
                    retVal = _enhetSqlDb.ListDepartmentNamesForDepartmentIds(departmentIds, t);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Henter en avdeling.
        /// </summary>
        /// <param name="avdelingNr">StringID for avdelingen.</param>
        /// <returns>AvdelingCargo</returns>
        public AvdelingCargo HentAvdelingAlfa(string avdelingNr)
        {
            return HentAvdelingAlfa(avdelingNr, null);
        }

        /// <summary>
        /// Henter en avdeling.
        /// </summary>
        /// <param name="avdelingNr">StringID for avdelingen.</param>
        /// <param name="transaction">En transaction (typ SqlConnection).</param>
        /// <returns>AvdelingCargo</returns>
        internal AvdelingCargo HentAvdelingAlfa(string avdelingNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { avdelingNr, transaction });

            AvdelingCargo retCargo;

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retCargo = _enhetSqlDb.HentAvdelingAlfa(avdelingNr, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av avdeling med nummer : " + avdelingNr, e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(retCargo);
            return retCargo;
        }
        
        /// <summary>
        /// Henter alle brukere som er knyttet til en ansatt og kan være avdelingsledere/ansvarlige.
        /// Inkluderer selv hvis man har full tilgang til sitt eget område.
        /// </summary>        
        /// <param name="userId">Brukeren lista er hentet for</param>
        /// <returns>Liste med <see cref="DepartmentManagerCargo"/>.</returns>
        public List<DepartmentManagerCargo> ListDepartmentManagers(string userId)
        {
            return ListDepartmentManagers(userId, null);
        }

        /// <summary>
        /// Henter alle brukere som er knyttet til en ansatt og kan være avdelingsledere/ansvarlige.
        /// Inkluderer selv hvis man har full tilgang til sitt eget område.
        /// </summary>
        /// <param name="userId">Brukeren lista er hentet for</param>
        /// <param name="transaction">Optional: en transaction (typ TransactionHelper).</param>
        /// <returns>Liste med <see cref="DepartmentManagerCargo"/>.</returns>
        internal List<DepartmentManagerCargo> ListDepartmentManagers(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { userId, transaction });

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var brukerService = new BrukerService();
                var userCargo = brukerService.HentBruker(userId, t);
                var fullAccessToSelf = userCargo.FullAccessToSelf;

                // Users whose EmployeeId is Int32.MinValue are not linked to an employee and can
                // never be managers.
                var managers = brukerService.ListBrukere(t).Values.Where(x => x.EmployeeId != Int32.MinValue);

                // The caller is dropped from the list unless they have full access to their own
                // area.
                if (!fullAccessToSelf)
                {
                    managers = managers.Where(x => x.BrukerId != userCargo.BrukerId);
                }

                var employeeIds = managers
                    .Select(x => x.EmployeeId)
                    .Distinct()
                    .ToList();

                // With no candidate employees, the method returns here and the employee lookup is
                // skipped.
                if (employeeIds.Count == 0)
                {
                    return new List<DepartmentManagerCargo>();
                }


                var employeeMap = new EmployeeService().ListEmployeesByEmployeeId(employeeIds, t)
                    .ToDictionary(x => x.EmployeeId, x => x);

                // Users whose employee was not returned by the lookup are dropped. Several users
                // linked to the same employee each produce their own entry, and the name shows as
                // "Name - ExternalEmployeeId".
                var result = managers
                    .Where(x => employeeMap.ContainsKey(x.EmployeeId))
                    .Select(x => new DepartmentManagerCargo
                    {
                        EmployeeId = x.EmployeeId,
                        EmployeeName = $"{employeeMap[x.EmployeeId].Name} - {employeeMap[x.EmployeeId].ExternalEmployeeId}",
                        ManagerUserId = x.BrukerId
                    })
                    .ToList();

                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failed listing managers", e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
        }
        
        /// <summary>
        /// Henter en avdeling.
        /// </summary>
        /// <param name="avdelingNr">IntID for avdelingen.</param>
        /// <param name="transaction">En transaction (typ SqlConnection).</param>
        /// <returns>AvdelingCargo</returns>
        internal AvdelingCargo HentAvdeling(int avdelingNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { avdelingNr, transaction });

            AvdelingCargo retCargo;

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retCargo = _enhetSqlDb.HentAvdeling(avdelingNr, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av avdeling med nummer : " + avdelingNr, e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(retCargo);
            return retCargo;
        }

        /// <summary>
        /// Hente alle stilling kategorier.
        /// </summary>
        /// <returns>GeneriskIdOgVerdiListe med id og navn.</returns>
        public GeneriskIdOgVerdiListe<int, string> ListStillingKategori() => ListStillingKategori(null);

        /// <summary>
        /// Hente alle stilling kategorier.
        /// </summary>
        /// <param name="transaction">En transaction (typ SqlConnection).</param>
        /// <returns>GeneriskIdOgVerdiListe med id og navn.</returns>
        internal static GeneriskIdOgVerdiListe<int, string> ListStillingKategori(ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { transaction });

            var t = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgVerdiListe<int, string> retListe;

            try
            {
                retListe = _enhetSqlDb.ListStillingKategori(t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av Enhet", e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit(retListe);
            return retListe;
        }

        /// <summary>
        /// Henter ID for ansatte i avdelingene.
        /// </summary>
        /// <param name="departmentList">Liste med avdelingsnummer.</param>
        /// <returns>Liste med ansatt-IDer.</returns>
        public List<long> ListAllEmployeesInDepartments(List<int> departmentList)
        {
            return ListAllEmployeesInDepartments(departmentList, null);
        }

        /// <summary>
        /// Henter ID for ansatte i avdelingene.
        /// </summary>
        /// <param name="departmentList">Liste med avdelingsnummer.</param>
        /// <param name="transaction">En transaction (typ SqlConnection).</param>
        /// <returns>Liste med ansatt-IDer.</returns>
        internal List<long> ListAllEmployeesInDepartments(List<int> departmentList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { departmentList, transaction });

            var t = DataHelper.GetTransactionObject(transaction);

            List<long> retCargo;

            try
            {
                retCargo = _enhetSqlDb.ListAllEmployeesInDepartments(departmentList, t);
            }
            catch
            {
                if (transaction == null)
                {
                    t.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(retCargo);
            return retCargo;
        }

        /// <summary>
        /// Henter en liste over alle avdelingene.
        /// </summary>        
        /// <returns>
        /// <see cref="RelationCargoList{AvdelingCargo}"/>-listen med avdelingene.
        /// </returns>
        public virtual RelationCargoList<AvdelingCargo> ListDepartment()
        {
            return ListDepartment(null);
        }

        /// <summary>
        /// Henter en liste over alle avdelingene.
        /// </summary>
        /// <param name="transaction">(Optional) En transaction (typ TransactionHelper)</param>
        /// <returns>
        /// <see cref="RelationCargoList{AvdelingCargo}"/>-listen med avdelingene.
        /// </returns>
        internal RelationCargoList<AvdelingCargo> ListDepartment(ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { transaction });

            var t = DataHelper.GetTransactionObject(transaction);
            RelationCargoList<AvdelingCargo> retListe;
            try
            {
                retListe = _enhetSqlDb.ListDepartment(t);
            }
            catch
            {
                if (transaction == null)
                {
                    t.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit(retListe);
            return retListe;
        }

        /// <summary>
        /// Henter en liste over alle avdelingene sortert etter navn.
        /// </summary>
        /// <param name="departmentIds">Liste over avdelingsIds det skal filtreres på.</param>
        /// <returns>Liste over <see cref="DepartmentNameNrCargo"/></returns>
        public virtual List<DepartmentNameNrCargo> ListDepartmentNameNrAlfa(List<int> departmentIds = null)
        {
            return ListDepartmentNameNrAlfa(null, departmentIds);
        }

        /// <summary>
        /// Henter en liste over alle avdelingene sortert etter navn.
        /// </summary>
        /// <param name="departmentIds">Liste over avdelingsIds det skal filtreres på.</param>
        /// <param name="transaction">(Optional) En transaction (typ TransactionHelper)</param>
        /// <returns>Liste over <see cref="DepartmentNameNrCargo"/></returns>
        [Log]
        internal List<DepartmentNameNrCargo> ListDepartmentNameNrAlfa(ITransactionHelper transaction,
            List<int> departmentIds = null) =>
            DataHelper.TransactionWrapper(transaction, t => _enhetSqlDb.ListDepartmentNameNrAlfa(departmentIds, t));


        /// <summary>
        /// Henter største avdelingsnr.
        /// </summary>
        /// <returns>Largest departmentNumber as int.</returns>
        public int GetMaxDepartmentID()
        {
            // The cast picks the ITransactionHelper overload of GetMaxDepartmentId, since null
            // alone does not give the compiler a type to choose by.
            return GetMaxDepartmentId(null);
        }

        /// <summary>
        /// Henter største avdelingsnr.
        /// </summary>
        /// <param name="transaction">(Optional) En transaction (typ TransactionHelper)</param>
        /// <returns>Largest departmentNumber as int.</returns>
        internal int GetMaxDepartmentId(ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { transaction });

            var t = DataHelper.GetTransactionObject(transaction);
            int retValue;

            try
            {
                retValue = _enhetSqlDb.GetMaxDepartmentID(t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    t.Abort();
                }

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit(retValue);
            return retValue;
        }

        /// <summary>
        /// Lagre ny avdeling og tildel den til en bruker
        /// </summary>
        /// <param name="avdeling">AvdelingCargo</param>
        /// <param name="brukerId">Bruker id-et</param>
        public void LagreAvdelingOgTildelTilBruker(AvdelingCargo avdeling, string brukerId)
        {
            LagreAvdelingOgTildelTilBruker(avdeling, brukerId, null);
        }

        /// <summary>
        /// Lagre ny avdeling og tildel den til en bruker
        /// </summary>
        /// <param name="avdeling">AvdelingCargo</param>
        /// <param name="brukerId">Bruker id-et</param>
        /// <param name="transaction">En transaction (typ TransactionHelper)</param>
        internal void LagreAvdelingOgTildelTilBruker(AvdelingCargo avdeling, string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { avdeling, brukerId, transaction });

            var t = DataHelper.GetTransactionObject(transaction);
            var brukerService = new BrukerService();

            try
            {
                SaveDepartment(avdeling, t);
                _assignmentsService.SaveDepartmentAssignmentsForUser(
                    brukerId, new List<int> { avdeling.AvdelingNr }, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    t.Abort();
                }

                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Lagre en avdeling fra et AvdelingCargo-object.
        /// </summary>
        /// <param name="avdeling">Et AvdelingCargo object</param>
        public void SaveDepartment(AvdelingCargo avdeling)
        {
            SaveDepartment(avdeling, null);
        }

        /// <summary>
        /// Lagre en avdeling fra et AvdelingCargo-object.
        /// </summary>
        /// <param name="avdeling">Et AvdelingCargo object</param>
        /// <param name="transaction">En transaction (typ TransctionHelper)</param>
        internal void SaveDepartment(AvdelingCargo avdeling, ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { avdeling, transaction });

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // A new department is checked for a duplicate Alfa and then for a duplicate name,
                // and is inserted only when both checks pass. An existing department is checked
                // the same way, but its manager assignments are updated before the row itself.
                if (avdeling.IsNew)
                {
                    //Sjekk om Alpha er angitt, hvis ikke IKKE sjekk
                    if (!string.IsNullOrEmpty(avdeling.Alfa))
                    {
                        var found = false;
                        var existingDepartments = ListDepartment(t);
                        //Check first if department Alfa does not exist.
                        foreach (var department in existingDepartments)
                        {
                            // The comparison is an ordinal, case-sensitive string match, so "a1"
                            // and "A1" count as different Alfa values.
                            if (department.Alfa == avdeling.Alfa)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found)
                        {
                            throw new ConstraintException("Error: Department Alfa Id=" + avdeling.Alfa +
                                                          "  already exist.Firm=" + avdeling.Alfa + " not saved.");
                        }
                        
                        // The number is read inside the same transaction as the insert that
                        // follows, so both use one view of the data.
                        var maxiD = GetMaxDepartmentId(t);
                        var newId = maxiD + 1;
                        avdeling.AvdelingNr = newId;
                    }

                    // The name check runs after the id is assigned, because it is given
                    // AvdelingNr, which at this point may have just been set from the max.
                    if (CheckIfDepartmentNameIsInUse(avdeling.AvdelingNr, avdeling.Navn, t))
                    {
                        throw new ConstraintException("Error: Department name=" + avdeling.Navn +
                                                      "  already exist. Department=" + avdeling.AvdelingNr +
                                                      " not saved.");
                    }

                    _enhetSqlDb.NewDepartment(avdeling, t);

                    // This runs after NewDepartment, so the department exists before it is added
                    // to the manager's assignments.
                    UpdateManagerAssignmentOnNewDepartment(avdeling, t);
                }
                else
                {
                    if (!string.IsNullOrEmpty(avdeling.Alfa) &&
                        _enhetSqlDb.CheckIfAlfaIdIsInUse(avdeling.AvdelingNr, avdeling.Alfa, t))
                    {
                        throw new ConstraintException("Error: Department Alfa Id=" + avdeling.Alfa +
                                                      "  already exist.Firm=" + avdeling.Alfa + " not saved.");
                    }

                    if (CheckIfDepartmentNameIsInUse(avdeling.AvdelingNr, avdeling.Navn, t))
                    {
                        throw new ConstraintException("Error: Department name=" + avdeling.Navn +
                                                      "  already exist. Department=" + avdeling.AvdelingNr +
                                                      " not saved.");
                    }

                    // The manager update has to run before UpdateDepartment. It reads the stored
                    // department to find the previous manager, and once the row is overwritten
                    // that value would be the new one.
                    UpdateManagerAssignmentOnUpdatedDepartment(avdeling, t);
                    _enhetSqlDb.UpdateDepartment(avdeling, t);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    t.Abort();
                }

                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Nothing is done when the manager employee id has not changed. Otherwise the old manager
        /// loses the department and its positions, and the new manager gains them. In both cases
        /// persons whose Bruker.Vedlikehold is Mpos keep their position assignments as they are.
        /// </summary>
        private void UpdateManagerAssignmentOnUpdatedDepartment(AvdelingCargo updatedDepartment, ITransactionHelper t)
        {
            var originalDepartment = HentAvdeling(updatedDepartment.AvdelingNr, t);

            if (originalDepartment.ManagerEmployeeId == updatedDepartment.ManagerEmployeeId)
            {
                return;
            }
            
            var managersToAddAndRemove = DetermineManagersToAddAndRemove(updatedDepartment, originalDepartment);

            var (managerToAdd, managerToRemove) = (managersToAddAndRemove.managerToAdd, managersToAddAndRemove.managerToRemove);

            var personService = new PersonService();
            var employeeService = new EmployeeService();

            if (managerToRemove.HasValue)
            {
                var manager = personService.GetPersonNew(managerToRemove.Value, t);
                // A previous manager with no user has no assignments to remove. A previous manager
                // maintained by Mpos keeps both the department and its positions untouched.
                if (manager.IsBruker && manager.Bruker.Vedlikehold != (int)BrukerVedlikehold.Mpos)
                {
                    var itemsToUnassign = employeeService.ListPositionsInDepartment(updatedDepartment.AvdelingNr, t).Select(x => x.PositionId);
                    RemoveDepartmentFromManager(manager, updatedDepartment.AvdelingNr, itemsToUnassign);
                    personService.SavePersonSnapshot(manager, null, EmployeePositionImportTypeEnum.WithoutImplicitDeletionAndSetsPreviousPositionEndDate, false, t);
                }
            }

            if (managerToAdd.HasValue)
            {
                var manager = personService.GetPersonNew(managerToAdd.Value, t);
                
                // The person is read again when a user was just created, so that the snapshot
                // saved below builds on the stored user rather than on the stale cargo.
                if (EnsurePersonIsManager(manager, personService, t))
                {
                    //person got updated during EnsurePersonIsManager
                    manager = personService.GetPersonNew(updatedDepartment.ManagerEmployeeId, t);
                }
               
                IEnumerable<long> itemsToAssign = null;
                // Mpos-maintained managers get only the department, with no position assignments.
                // A null list makes AddDepartmentToManager skip positions.
                if (manager.Bruker.Vedlikehold != (int)BrukerVedlikehold.Mpos)
                {
                    itemsToAssign = employeeService.ListPositionsInDepartment(updatedDepartment.AvdelingNr, t).Select(x => x.PositionId);
                }

                AddDepartmentToManager(manager, updatedDepartment.AvdelingNr, itemsToAssign);
                personService.SavePersonSnapshot(manager, null, EmployeePositionImportTypeEnum.WithoutImplicitDeletionAndSetsPreviousPositionEndDate, false, t);
            }
        }

        /// <summary>
        /// Int32.MinValue means no manager. This method is only reached when the old and new ids
        /// differ, so at most one side can be MinValue. For example, going from MinValue to 7 gives
        /// add 7 and remove none, and going from 5 to 7 gives add 7 and remove 5.
        /// </summary>
        private (int? managerToAdd, int? managerToRemove) DetermineManagersToAddAndRemove(AvdelingCargo updatedDepartment,
            AvdelingCargo originalDepartment)
        {
            int? managerToAdd = null;
            int? managerToRemove = null;
            if (originalDepartment.ManagerEmployeeId == Int32.MinValue)
            {
                //Manager was added
                managerToAdd = updatedDepartment.ManagerEmployeeId;
            }
            else if (updatedDepartment.ManagerEmployeeId == Int32.MinValue)
            {
                //Manager was removed
                managerToRemove = originalDepartment.ManagerEmployeeId;
            }
            else
            {
                //Manager was changed
                managerToAdd = updatedDepartment.ManagerEmployeeId;
                managerToRemove = originalDepartment.ManagerEmployeeId;
            }

            return (managerToAdd, managerToRemove);
        }

        /// <summary>
        /// Positions are removed only when the manager actually held the department. If the
        /// department is not in DepartmentAssignments, the position assignments are left alone.
        /// </summary>
        private void RemoveDepartmentFromManager(PersonCargoNew manager, int departmentId, IEnumerable<long> positionsToUnassign)
        {
            if (manager.DepartmentAssignments.Contains(departmentId))
            {
                manager.DepartmentAssignments.Remove(departmentId);
                foreach (var positionId in positionsToUnassign)
                {
                    manager.PositionAssignments.RemoveAll(x => x.PositionId == positionId);
                }
            }
        }
        
        /// <summary>
        /// The department is added only when it is missing, so calling this again adds no
        /// duplicate. Positions already assigned are skipped through Except, and new ones are added
        /// with false.
        /// </summary>
        private void AddDepartmentToManager(PersonCargoNew manager, int departmentId, IEnumerable<long> positionsToAssign = null)
        {
            if (!manager.DepartmentAssignments.Contains(departmentId))
            {
                manager.DepartmentAssignments.Add(departmentId);
            }

            if (positionsToAssign != null)
            {
                foreach (var positionId in positionsToAssign.Except(manager.PositionAssignments.Select(x => x.PositionId)))
                {
                    manager.PositionAssignments.Add(new PositionAssignment(positionId, false));
                }
            }
        }

        /// <summary>
        /// A new department with no manager, that is Int32.MinValue, leaves every person unchanged.
        /// A new department has no positions yet, so only the department itself is assigned.
        /// </summary>
        private void UpdateManagerAssignmentOnNewDepartment(AvdelingCargo newDepartment, ITransactionHelper t)
        {
            if (newDepartment.ManagerEmployeeId != Int32.MinValue)
            {
                var personService = new PersonService();

                var manager = personService.GetPersonNew(newDepartment.ManagerEmployeeId, t);
                
                if (EnsurePersonIsManager(manager, personService, t))
                {
                    //person got updated during EnsurePersonIsManager
                    manager = personService.GetPersonNew(newDepartment.ManagerEmployeeId, t);
                }
                
                AddDepartmentToManager(manager, newDepartment.AvdelingNr);
                personService.SavePersonSnapshot(manager, null, EmployeePositionImportTypeEnum.WithoutImplicitDeletionAndSetsPreviousPositionEndDate, false, t);
            }
        }

        /// <summary>
        /// A person without a user gets a user with default values and is saved at once, inside the
        /// caller's transaction. It returns true when the person was saved, so the caller knows to
        /// read it again.
        /// </summary>
        private bool EnsurePersonIsManager(PersonCargoNew manager, PersonService personService, ITransactionHelper transaction)
        {
            if (!manager.IsBruker)
            {
                var defaultValueService = new DefaultValueService(transaction);
                defaultValueService.AddNewBrukerWithDefaultValuesToExistingEmployee(manager);
                // This is set on the cargo before saving, so the person snapshot is saved with the
                // link check in email turned off.
                manager.DontCheckLinkingInEmail = true;
                personService.SavePersonSnapshot(manager, null,
                    EmployeePositionImportTypeEnum.WithoutImplicitDeletionAndSetsPreviousPositionEndDate, false, transaction);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sletter en avdeling.
        /// </summary>
        /// <param name="departmentNr">IntID til avdelingen avdelingen som skal slettes.</param>
        /// <param name="optionalUsagesToCheck">This function performs default usage checks. 
        /// The list figures out which usages to check further.</param>
        /// <returns>Antall som ble slettet.</returns>
        public int DeleteDepartment(int departmentNr, List<DepartmentUsedBy> optionalUsagesToCheck)
        {
            return DeleteDepartment(departmentNr, optionalUsagesToCheck, null);
        }

        /// <summary>
        /// Sletter en avdeling.
        /// </summary>
        /// <param name="departmentId">IntID til avdelingen avdelingen som skal slettes.</param>
        /// <param name="optionalUsagesToCheck">This function performs default usage checks. 
        /// The list figures out which usages to check further.</param>
        /// <param name="transaction">En transaction (typ SqlConnection).</param>
        /// <returns>Antall som ble slettet.</returns>
        [Log]
        internal int DeleteDepartment(int departmentId, List<DepartmentUsedBy> optionalUsagesToCheck,
            ITransactionHelper transaction) =>
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // Usage checks must come first. Each one throws a ValidationException, and because
                // that happens before any rewrite or delete, the department and its published
                // shifts are left untouched when it is still in use.
                CheckForDepartmentUsages(departmentId, optionalUsagesToCheck, t);

                // Published shifts that point to or from this department get their department
                // number rewritten to the resigned id before the remaining usages are deleted.
                // This runs only after the usage checks have passed, so it never fires for a
                // department that was rejected.
                _enhetSqlDb.ChangeDepartmentNrInShiftsPublishedToDepartmentsWithResignedId(departmentId, t);
                _enhetSqlDb.ChangeDepartmentNrInShiftsPublishedFromDepartmentWithResignedId(departmentId, t);
                _enhetSqlDb.DeleteDepartmentUsagesFromPublishedShifts(departmentId, t);
                _assignmentsService.DeleteDepartmentFromDepartmentAssignments(departmentId, t);

                var rowStateService = new WorkScheduleRowStateService();
                rowStateService.DeleteRowStatesForDepartment(departmentId, t);
                
                // The department row is deleted last, after its assignments and row states are
                // gone. The return value is the count from the data layer.
                return _enhetSqlDb.DeleteDepartment(departmentId, t);
            });

        private void ValidateDepartmentNotInUseByPublishedShifts(int departmentId, ITransactionHelper t)
        {
            // The error code and the resource name are the same constant, so callers can match on
            // either one.
            if (_enhetSqlDb.IsDepartmentInUseByPublishedShifts(departmentId, t))
            {
                var ex = new ValidationException("Department is being used by published shifts")
                {
                    ErrorCode = ErrorCodeDepartmentInUseByPublishedShifts,
                    ResourceName = ErrorCodeDepartmentInUseByPublishedShifts
                };
                throw ex;
            }
        }

        /// <summary>
        /// Two usages are always checked and throw before any optional check runs: employees in the
        /// department, and a shift type that refers to it. A null or empty optional list skips the
        /// rest. Each entry in the list adds one further check, and a value with no case throws
        /// NotImplementedException, so adding a DepartmentUsedBy member needs a case here.
        /// </summary>
        private void CheckForDepartmentUsages(int departmentId, List<DepartmentUsedBy> optionalUsagesToCheck,
            ITransactionHelper t)
        {
            if (_enhetSqlDb.CheckIfDepartmentIdIsInUse(departmentId, t))
            {
                //Is used by employees
                var ex= new ValidationException("Error: Department nr=" + departmentId +
                                                                      "  is in use and can not be removed.");
                // ResourceName is set so the message shown to users comes from the resource, not
                // the English text above.
                ex.ResourceName = "Wintid_General_DeleteDepartmentInUseByEmployees";
                throw ex;
            }

            if (_enhetSqlDb.CheckIfDepartmentIdIsInUseInShiftType(departmentId, t))
            {
                //Department is in use by a shift type
                throw new ValidationException(Calmeria.Resources.WinTid.DeleteDepartmentInUseInShiftType);
            }

            if (optionalUsagesToCheck.IsNullOrEmpty())
            {
                return;
            }

            foreach (var usage in optionalUsagesToCheck)
            {
                switch (usage)
                {
                    case DepartmentUsedBy.Widgets:
                        ValidateDepartmentNotInUseByWidgets(departmentId, t);
                        break;
                    case DepartmentUsedBy.PublishedShifts:
                        ValidateDepartmentNotInUseByPublishedShifts(departmentId, t);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }


        private void ValidateDepartmentNotInUseByWidgets(int departmentId, ITransactionHelper t)
        {
            var dashboardService = new DashboardService(null);
            if (dashboardService.IsDepartmentUsedByWidgets(departmentId, t))
            {
                // ErrorCode lets callers tell this case apart and ask for confirmation. The
                // message comes from a resource.
                var ex = new ValidationException(Calmeria.Resources.WinTid.SetupInUseByWidgetConfirm);
                ex.ErrorCode = ErrorCodeDepartmentInUseByWidgets;
                throw ex;
            }
        }

        /// <summary>
        /// Checks if DepartmentNr exists in the system.
        /// </summary>
        /// <param name="departmentNr">avdelingsnr</param>
        /// <returns>True if exists, false othewise.</returns>
        public bool CheckIfDepartmentNrExists(int departmentNr)
        {
            return CheckIfDepartmentNrExists(departmentNr, null);
        }

        /// <summary>
        /// Checks if DepartmentNr exists in the system.
        /// </summary>
        /// <param name="departmentNr">avdelingsnr</param>
        /// <param name="transaction">En transaction (typ SqlConnection)</param>
        /// <returns>True if exists, false othewise.</returns>
        internal bool CheckIfDepartmentNrExists(int departmentNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { departmentNr, transaction });

            var t = DataHelper.GetTransactionObject(transaction);
            bool retValue;

            try
            {
                retValue = _enhetSqlDb.CheckIfDepartmentNrExists(departmentNr, t);
            }
            catch
            {
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit(retValue);
            return retValue;
        }

        /// <summary>
        /// Checks if DepartmentName exists in the system.
        /// </summary>
        /// <param name="departmentNr">departmentnr</param>
        /// <param name="departmentName">dpartmentname</param>
        /// <returns>True if exists, false othewise.</returns>
        public bool CheckIfDepartmentNameIsInUse(int departmentNr, string departmentName)
        {
            return CheckIfDepartmentNameIsInUse(departmentNr, departmentName, null);
        }

        /// <summary>
        /// Checks if DepartmentName exists in the system.
        /// </summary>
        /// <param name="departmentNr">departmentnr</param>
        /// <param name="departmentName">dpartmentname</param>
        /// <param name="transaction">En transaction (typ SqlConnection)</param>
        /// <returns>True if exists, false othewise.</returns>
        internal bool CheckIfDepartmentNameIsInUse(int departmentNr, string departmentName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { departmentNr, departmentName, transaction });

            var t = DataHelper.GetTransactionObject(transaction);
            bool retValue;

            try
            {
                retValue = _enhetSqlDb.CheckIfDepartmentNameIsInUse(departmentNr, departmentName, t);
            }
            catch
            {
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit(retValue);
            return retValue;
        }

        public IdOgStrengListe ListDepartmentManagerCandidates(long departmentId)
        {
            return ListDepartmentManagerCandidates(departmentId, null);
        }

        [Log]
        internal IdOgStrengListe ListDepartmentManagerCandidates(long departmentId, ITransactionHelper transaction) =>
            DataHelper.TransactionWrapper(transaction, t =>
            {
                var employeeService = new EmployeeService();

                // The departmentId argument is not passed on. Candidates are always listed with
                // Int32.MinValue, so every department gets the same list.
                IdOgStrengListe managers = employeeService.ListEmployeeManagerCandidates(Int32.MinValue, t);

                var response = new IdOgStrengListe();

                // The result is copied entry by entry into a new list, so the caller never
                // receives the instance that EmployeeService returned.
                foreach (var manager in managers)
                {
                    response.Add(manager.Key, manager.Value);
                }

                return response;
            });
    }
}
