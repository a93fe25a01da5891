using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using Calmeria.Service.AbsenceCheck;
using MethodBoundaryAspect.Fody.Attributes;

namespace Calmeria.Service
{
    /// <summary>
    /// Summary description for Syketilfelle
    /// </summary>
    public class SickLeaveService : AbstractService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(SickLeaveService));

        private readonly SickLeaveSqlDB _sickLeaveSqlDb;
        private readonly AnsattLoggService _ansattLoggService;
        private AbsenceCheckCargo _fravaersSjekkCargo;
        private readonly FravaersSjekkService _absenceCheckService;

        /// <summary>
        /// Lazily filled from the database by SickLeaveCheckPoints. An empty list is treated as
        /// "not loaded", so the database is queried again on every call while no check points
        /// exist.
        /// </summary>
        public List<SickLeaveCheckPointsCargo> CheckPoints { get; set; } = new List<SickLeaveCheckPointsCargo>();

        private const int SumHoursActual = 95;
        private const int SumHours = 98;

        private List<int> _sickLeaveCodes = new List<int>();

        /// <summary>
        /// Cache of all absence codes.
        /// </summary>
        private GeneriskIdOgCargoListe<int, FravaerskodeCargo> _allAbsenceCodes;

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public SickLeaveService()
        {
            Log.TraceEntry();

            _sickLeaveSqlDb = new SickLeaveSqlDB();
            _ansattLoggService = new AnsattLoggService();
            _absenceCheckService = new FravaersSjekkService();

            Log.TraceExit();
        }

        /// <summary>
        /// Constructor that allows an implementation of the _sickLeaveSqlDb to be passed into the business layer.
        /// </summary>
        /// <param name="sickLeaveSqlDbImpl"></param>
        /// <param name="absenceCheckService"> </param>
        /// <param name="ansattLoggService"> </param>
        public SickLeaveService(SickLeaveSqlDB sickLeaveSqlDbImpl, AnsattLoggService ansattLoggService, FravaersSjekkService absenceCheckService)
        {
            Log.TraceEntry(sickLeaveSqlDbImpl);

            _sickLeaveSqlDb = sickLeaveSqlDbImpl;
            _ansattLoggService = ansattLoggService;
            _absenceCheckService = absenceCheckService;

            Log.TraceExit();
        }

        #endregion


        /// <summary>
        /// Create the incident and all associated deadlines if the absenceCode is a sick leave code.
        /// </summary>
        /// <param name="employeeId">EmployeeId from the registration record<</param>
        /// <param name="positionsIdList">Position ids of the employee making the registration</param>
        /// <param name="absenceCode">The type of abcense</param>
        /// <param name="startDate">The start date for the sick leave incident</param>
        /// <param name="endDate">End date for the sick leave incident</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        internal void ProcessSykeOppfoelging(int employeeId, List<long> positionsIdList, int absenceCode, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            // With a null transaction, GetTransactionObject supplies a transaction that this
            // method owns. That owned transaction is aborted on failure and finalised here; a
            // caller's transaction is left for the caller.
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Absences with other codes are ignored. The end date is not used; closing is left
                // to the later end-date logic.
                if (ListAbsenceCodesForSickLeaveIncidents(t).Contains(absenceCode))
                {
                    SyketilfelleCargo incident = new SyketilfelleCargo { EmployeeId = employeeId, StartDato = startDate };
                    LagreSyketilfelle(incident, positionsIdList, t);
                }
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        #region Private helpers

        private List<SickLeaveCheckPointsCargo> SickLeaveCheckPoints(ITransactionHelper transaction)
        {
            // This cache is never refreshed after check points are saved or deleted through this
            // instance. A long-lived service keeps the old list.
            if (CheckPoints.Count == 0)
            {
                ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

                try
                {
                    CheckPoints = ListSickLeaveCheckPoint(t);
                }
                catch (Exception e)
                {
                    if (transaction == null)
                        t.Abort();

                    Log.TraceCatch(e);
                    throw;
                }
                finally
                {
                    if (transaction == null)
                        t.FinalizeTransaction();
                }
            }

            return CheckPoints;
        }

        private List<int> SickLeaveCodes(ITransactionHelper transaction)
        {
            // An empty result is not cached, so the database is asked again each time no sick
            // leave codes are configured.
            if (_sickLeaveCodes.Count == 0)
            {
                ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

                try
                {
                    // This replaces the field instead of copying it. Callers receive the cached
                    // list itself, so adding to the returned list changes the cache.
                    _sickLeaveCodes = ListAbsenceCodesForSickLeaveIncidents(t);
                }
                catch (Exception e)
                {
                    if (transaction == null)
                        t.Abort();

                    Log.TraceCatch(e);
                    throw;
                }
                finally
                {
                    if (transaction == null)
                        t.FinalizeTransaction();
                }
            }

            return _sickLeaveCodes;
        }
        private AbsenceCheckCargo AbsenceCheckCodes(ITransactionHelper transaction)
        {
            // Loaded once per instance, always for the standard egenmelding type. The employer
            // period taken from it is used throughout this class.
            if (_fravaersSjekkCargo == null)
            {
                ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

                try
                {
                    // A new FravaersSjekkService is created here instead of the injected one.
                    _fravaersSjekkCargo = new FravaersSjekkService().HentFravaersSjekk(FravaerKonstanter.CONST_STANDARD_EGENMELDING, t);
                }
                catch (Exception e)
                {
                    if (transaction == null)
                        t.Abort();

                    Log.TraceCatch(e);
                    throw;
                }
                finally
                {
                    if (transaction == null)
                        t.FinalizeTransaction();
                }
            }

            return _fravaersSjekkCargo;
        }

        #endregion

        #region Deadlines (Sykefravaer sjekkpunkter)

        // Help
        /// <summary>
        /// Save a sykefravaer sjekkpunkt in the DB.
        /// </summary>
        /// <param name="cargo">SickLeaveCheckPointsCargo that will either be saved as a new sykefravaer sjekkpunkt or updated if it already exists.</param>
        /// <returns>The id of the sykefravaer sjekkpunkt that was either created or updated.</returns>
        public int SaveSickLeaveCheckPoint(SickLeaveCheckPointsCargo cargo)
        {
            return SaveSickLeaveCheckPoint(cargo, null);
        }

        /// <summary>
        /// Save a sykefravaer sjekkpunkt in the DB.
        /// </summary>
        /// <param name="cargo">SickLeaveCheckPointsCargo that will either be saved as a new sykefravaer sjekkpunkt or updated if it already exists.</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>The id of the sykefravaer sjekkpunkt that was either created or updated.</returns>
        internal int SaveSickLeaveCheckPoint(SickLeaveCheckPointsCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            int id;

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                if (cargo.IsNew)
                {
                    id = _sickLeaveSqlDb.NewSickLeaveCheckPoint(cargo, t);
                    // The new id is copied onto the cargo because the next call creates deadlines
                    // that reference it.
                    cargo.CheckPointId = id;

                    // Check points added later are also applied to incidents that are already
                    // open.
                    AddNewSyketilfellefristOnAllOpenSyketilfeller(cargo, t);
                }
                else
                {
                    // The stored check point is read before the update, because the old days value
                    // is needed to shift existing deadlines by the difference.
                    SickLeaveCheckPointsCargo storedCargo = ListSickLeaveCheckPoint(t).FirstOrDefault(x => x.CheckPointId == cargo.CheckPointId);

                    if (storedCargo == null)
                    {
                        // An update of an unknown id is refused before any write, so no deadlines
                        // are shifted for a check point that does not exist.
                        throw new NotSupportedException("Can't call SaveSickLeaveCheckpoint to update a fravaer_sjekkpunkt that does not exist in the DB. id = " + cargo.CheckPointId);
                    }

                    _sickLeaveSqlDb.UpdateSickLeaveCheckPoint(cargo, t);
                    id = cargo.CheckPointId;

                    UpdateSyketilfelleFristOnAllOpenSyketilfeller(cargo, storedCargo, t);
                }
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();

            return id;
        }

        public void DeleteIncicentAndDeadlinesByEmployee(int employeeId)
        {
            DeleteIncidentAndDeadlinesByEmployee(employeeId, null);
        }

        internal void DeleteIncidentAndDeadlinesByEmployee(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Notes are removed before deadlines and deadlines before incidents, following the
                // references between them.
                _ansattLoggService.DeleteSickLeaveIncidentLog(employeeId, t);
                _sickLeaveSqlDb.DeleteSyketilfelleFristerByEmployee(employeeId, t);
                _sickLeaveSqlDb.DeleteSyketilfelleByEmployee(employeeId, t);
            }
            catch
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Update syketilfelle frister that uses sykefravaer sjekkpunkter when a sykefravaer sjekkpunkt is updated.
        /// The only thing that currently is allowed to update in a sykefravaer sjekkpunkt is the days.
        /// This method will add or remove days for all syketilfelle frister that uses the updated sykefravaer sjekkpunkt.
        /// The new days may result in a completion/noncompletion of the affected syketilfelle frister.
        /// The difference between the new days and original days will be used to add or remove days from the syketilfelle frister.
        /// </summary>
        /// <param name="cargo">SickLeaveCheckPointsCargo with updated days.</param>
        /// <param name="original">Original version of the SickLeaveCheckPointsCargo, crucial part is the original days. They should be different from the updated version.</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        private void UpdateSyketilfelleFristOnAllOpenSyketilfeller(SickLeaveCheckPointsCargo cargo, SickLeaveCheckPointsCargo original, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var frister = _sickLeaveSqlDb.ListSykeTilfelleFristerOnOpenSyketilfelleBySjekkpunktId(cargo.CheckPointId, t);
                foreach (SyketilfelleFristCargo f in frister)
                {
                    // The deadline is moved by the difference in days, not recomputed from the
                    // start. For example, 14 days changed to 21 moves every deadline forward by 7;
                    // equal days leave the dates as they are.
                    f.FristDato = f.FristDato.AddDays(cargo.Days - original.Days);
                    _sickLeaveSqlDb.UpdateSyketilfelleFrist(f, t);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);

                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Add a new sykefravaer frist on all open syketilfelle when a new sykefravaer sjekkpunkt is created.
        /// </summary>
        /// <param name="sjekkpunkt">The new sykefravaer sjekkpunkt</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        private void AddNewSyketilfellefristOnAllOpenSyketilfeller(SickLeaveCheckPointsCargo sjekkpunkt, ITransactionHelper transaction)
        {
            Log.TraceEntry(sjekkpunkt, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var syketilfeller = _sickLeaveSqlDb.ListOpenSykeTilfellerMissingFrist(sjekkpunkt.CheckPointId, t);
                foreach (SyketilfelleCargo syketilfelleCargo in syketilfeller)
                {
                    // The deadline for an existing open incident uses the same rule as new
                    // incidents: start + days - 1. Only incidents that lack this check point get
                    // one.
                    _sickLeaveSqlDb.NewSyketilfelleFrist(new SyketilfelleFristCargo { FristDato = syketilfelleCargo.StartDato.AddDays(sjekkpunkt.Days - 1), Sjekkpunktid = sjekkpunkt.CheckPointId, SyketilfelleId = syketilfelleCargo.SyketilfelleId }, t);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);

                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes the syketilfelle fristers and notes for employee/date
        /// </summary>
        /// <param name="employeeId">employeeId we are working on</param>
        /// <param name="date">date we are working on</param>
        /// <param name="transaction"></param>
        private void DeleteTheIncidentDeadlinesByEmployeeAndDate(int employeeId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, date, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The same order applies: notes, then deadlines, then the incident.
                _ansattLoggService.DeleteDeadlineNotesByEmployeeAndDate(employeeId, date, t);
                _sickLeaveSqlDb.DeleteSyketilfelleFristerByEmployeeAndDate(employeeId, date, t);
                _sickLeaveSqlDb.DeleteSyketilfelleByEmployeeAndDate(employeeId, date, t);
            }
            catch
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        public void DeleteSickLeaveIncidentsBetweenDates(DateTime startDate, DateTime endDate)
        {
            DeleteSickLeaveIncidentsBetweenDates(startDate, endDate, null);
        }

        /// <summary>
        ///     Policy: Remember that sickleave can only lie between two dates within the same employer100 percent
        ///     (this is enforced in WinTid).
        ///     delete any sickleave activity dated between the startdate and enddates in the input parameter
        ///     Involves deleting sickleave forecast and deleting sickness related notes in ansatt_aksjon.
        /// </summary>
        /// <param name="startDate">start date</param>
        /// <param name="endDate">end date</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        internal void DeleteSickLeaveIncidentsBetweenDates(DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(startDate, endDate, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A null employee id applies the delete to every employee in the date range.
                _ansattLoggService.DeleteSickLeaveIncidentLogBetweenDates(null, startDate, endDate, t);
                _sickLeaveSqlDb.DeleteSickLeaveDeadlinesFromIncidentsBetweenDates(null, startDate, endDate, t);
                _sickLeaveSqlDb.DeleteAllSickLeaveIncidentsBetweenDates(null, startDate, endDate, t);
            }
            catch
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        public void DeleteSickLeaveIncidentsBetweenDates(int employeeId, DateTime startDate, DateTime endDate)
        {
            DeleteSickLeaveIncidentsBetweenDates(employeeId, startDate, endDate, null);
        }

        /// <summary>
        ///     Policy: Remember that sickleave can only lie between two dates within the same employer100 percent
        ///     (this is enforced in WinTid).
        ///     delete any sick leave activity dated between the startdate and enddates in the input parameter.
        ///     Involves deleting sickleave forecast and deleting sickness related notes in ansatt_aksjon.
        /// </summary>
        /// <param name="employeeId">employee id</param>
        /// <param name="startDate">start date</param>
        /// <param name="endDate">end date</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        internal void DeleteSickLeaveIncidentsBetweenDates(int employeeId, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, startDate, endDate, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _ansattLoggService.DeleteSickLeaveIncidentLogBetweenDates(employeeId, startDate, endDate, t);
                _sickLeaveSqlDb.DeleteSickLeaveDeadlinesFromIncidentsBetweenDates(employeeId, startDate, endDate, t);
                _sickLeaveSqlDb.DeleteAllSickLeaveIncidentsBetweenDates(employeeId, startDate, endDate, t);
            }
            catch
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes sykefravaer sjekkpunkt with the given id from the DB (sykefravaer_sjekkpunkter).
        /// Will work even if the sjekkpunkt is in use with sykefravaer frister in the DB (syketilfelle_fristertabell).
        /// Remember to maintain consistency with the DB by handling the sykefravaer frister in the DB.
        /// </summary>
        /// <param name="sickLeaveId">Id of the sykefravaer sjekkpunkt to delete</param>
        public int DeleteSickLeaveCheckPoint(int sickLeaveId)
        {
            return DeleteSickLeaveCheckPoint(sickLeaveId, null);
        }

        /// <summary>
        /// Deletes sykefravaer sjekkpunkt with the given id from the DB (sykefravaer_sjekkpunkter).
        /// Will work even if the sjekkpunkt is in use with sykefravaer frister in the DB (syketilfelle_fristertabell).
        /// Remember to maintain consistency with the DB by handling the sykefravaer frister in the DB.
        /// </summary>
        /// <param name="sickLeaveId">Id of the sykefravaer sjekkpunkt to delete</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        internal int DeleteSickLeaveCheckPoint(int sickLeaveId, ITransactionHelper transaction)
        {
            Log.TraceEntry(sickLeaveId, transaction);

            int refnr;

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                refnr = _sickLeaveSqlDb.DeleteSickLeaveCheckPoint(sickLeaveId, t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(refnr);
            return refnr;
        }

        public void DeleteSykefravaerSjekkpunkt(int sjekkpunktId)
        {
            DeleteSykefravaerSjekkpunkt(sjekkpunktId, null);
        }

        /// <summary>
        /// Hard delete a Sykefravaer sjekkpunkt. The necessary cleanup i ansatt_aksjon and syketilfelle_fristertabell will be performed as well.
        /// </summary>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <param name="sjekkpunktId"></param>
        internal void DeleteSykefravaerSjekkpunkt(int sjekkpunktId, ITransactionHelper transaction)
        {
            Log.TraceEntry(sjekkpunktId, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // References to the check point are removed before its deadlines and notes, and
                // the check point itself is deleted last.
                DeleteAnsattFravaerSjekkpunktByCheckPointId(sjekkpunktId, t);
                _ansattLoggService.DeleteDeadlineNotesByDeadlineCheckpointId(sjekkpunktId, t);
                DeleteSyketilfelleFristerByCheckPointId(sjekkpunktId, t);
                DeleteSickLeaveCheckPoint(sjekkpunktId, t);
            }
            catch
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        public void DeleteSyketilfelleFristerByCheckPointId(int checkpointId)
        {
            DeleteSyketilfelleFristerByCheckPointId(checkpointId, null);
        }

        /// <summary>
        /// Deletes syketilfelle frister in the DB (syketilfelle_fristertabell).
        /// </summary>
        /// <param name="checkpointId">Id of the sykefravaer sjekkpunkt to find syketilfelle frister for.</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        internal void DeleteSyketilfelleFristerByCheckPointId(int checkpointId, ITransactionHelper transaction)
        {
            Log.TraceEntry(checkpointId, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _sickLeaveSqlDb.DeleteSyketilfelleFristerByCheckPointId(checkpointId, t);
            }
            catch
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        public void DeleteAnsattFravaerSjekkpunktByCheckPointId(int checkpointId)
        {
            DeleteAnsattFravaerSjekkpunktByCheckPointId(checkpointId, null);
        }

        /// <summary>
        /// Delete ansatt_aksjon's referanse to sykefravaersjekkpunkt if there is one
        /// </summary>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <param name="checkpointId">Id of the sykefravaer sjekkpunkt to use</param>
        internal void DeleteAnsattFravaerSjekkpunktByCheckPointId(int checkpointId, ITransactionHelper transaction)
        {
            Log.TraceEntry(checkpointId, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                _sickLeaveSqlDb.DeleteAnsattFravaerSjekkpunktByCheckPointId(checkpointId, t);
            }
            catch
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        // Help
        public List<SickLeaveCheckPointsCargo> ListSickLeaveCheckPoint()
        {
            return ListSickLeaveCheckPoint(null);
        }

        /// <summary>
        /// List all und-oppfølging checkpoints
        /// </summary>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>List of all sick leave check points</returns>
        internal List<SickLeaveCheckPointsCargo> ListSickLeaveCheckPoint(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            List<SickLeaveCheckPointsCargo> retValue;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retValue = _sickLeaveSqlDb.ListSickLeaveCheckPoints(t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        #endregion

        #region Sykefravaer forecast (Syketilfeller)

        public DateTime HentNesteFristDato(string brukerId)
        {
            return HentNesteFristDato(brukerId, null);
        }

        /// <summary>
        ///     Gets next date there is a deadline
        /// </summary>
        /// <param name="brukerId">current bruker</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>Next deadline</returns>
        internal DateTime HentNesteFristDato(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, transaction);

            DateTime nextDeadline;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                nextDeadline = _sickLeaveSqlDb.HentNesteFristDato(brukerId, t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(nextDeadline);

            return nextDeadline;
        }
        public List<SyketilfelleDetailsCargo> GetSickLeaveIncidentsForAssignedEmployees(string brukerId, SickLeaveIncindentState state, bool allowUnhandled = false)
        {
            return GetSickLeaveIncidentsForAssignedEmployees(brukerId, state, null, allowUnhandled);
        }
        /// <summary>
        ///     Gets sickleave forecasts for a given user only
        /// </summary>
        /// <param name="brukerId">user</param>
        /// <param name="state">State for the current sickleave fravaer</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <param name="allowUnhandled">Don't filter away employees that are underHutl or not handled</param>
        /// <returns>list of sickleaves to be checked</returns>
        internal List<SyketilfelleDetailsCargo> GetSickLeaveIncidentsForAssignedEmployees(string brukerId, SickLeaveIncindentState state, ITransactionHelper transaction, bool allowUnhandled = false)
        {
            Log.TraceEntry(brukerId, state, transaction, allowUnhandled);

            List<SyketilfelleDetailsCargo> retValue;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retValue = _sickLeaveSqlDb.GetSickLeaveIncidentsForAssignedEmployees(brukerId, state, t, allowUnhandled);
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        public List<SyketilfelleDetailsCargo> GetEmployeesSickLeaveIncidentsForSuperUser(string brukerId, SickLeaveIncindentState state)
        {
            return GetEmployeesSickLeaveIncidentsForSuperUser(brukerId, state, null);
        }

        /// <summary>
        ///     Gets all sickleaves to all employees for a given super user
        /// </summary>
        /// <param name="brukerId">user</param>
        /// <param name="state">State for the current sickleave fravaer</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>list of sickleaves to be checked</returns>
        internal List<SyketilfelleDetailsCargo> GetEmployeesSickLeaveIncidentsForSuperUser(string brukerId, SickLeaveIncindentState state, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, transaction);

            List<SyketilfelleDetailsCargo> retValue;

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retValue = _sickLeaveSqlDb.GetEmployeesSickLeaveIncidentsForSuperUser(brukerId, state, t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        public List<SyketilfelleDetailsCargo> HentHistoriskSyketilfelle(string brukerId, List<long> employeePositions)
        {
            return HentHistoriskSyketilfelle(brukerId, employeePositions, null);
        }

        /// <summary>
        ///     Henter alle synlige historiske syketilfeller for en bruker
        /// </summary>
        /// <param name="brukerId">user</param>
        /// <param name="employeePositions">The employees position ids </param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>list of sickleaves to be checked</returns>
        internal List<SyketilfelleDetailsCargo> HentHistoriskSyketilfelle(string brukerId, List<long> employeePositions, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, employeePositions, transaction);

            List<SyketilfelleDetailsCargo> retValue;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                if (employeePositions == null)
                    throw new Exception("Employee positions are required as a parameter");

                retValue = _sickLeaveSqlDb.HentHistoriskSyketilfelle(employeePositions, t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        /// <summary>
        /// List all active or expired (in wintid they are most often both) sickleave forecasts (used in the backupservice)
        /// </summary>
        /// <param name="date">Start date</param>
        public List<SyketilfelleDetailsCargo> ListAllActiveSickLeaveIncidents(DateTime date)
        {
            return ListAllActiveSickLeaveIncidents(date, null);
        }

        /// <summary>
        /// List all active or expired (in wintid they are most often both) sickleave forecasts (used in the backupservice)
        /// </summary>
        /// <param name="date">Start date</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        [Log]
        internal List<SyketilfelleDetailsCargo> ListAllActiveSickLeaveIncidents(DateTime date, ITransactionHelper transaction)
        {

            // TransactionWrapper takes over the abort and finalise handling that the other methods
            // write out by hand.
            return DataHelper.TransactionWrapper(transaction, t =>
            _sickLeaveSqlDb.ListAllActiveSickLeaveIncidents(date, t));
        }

        #region Syketilfelle-service

        public void LagreSyketilfelle(SyketilfelleCargo syketilfelleCargo, List<long> positionsIdList)
        {
            LagreSyketilfelle(syketilfelleCargo, positionsIdList, null);
        }

        /// <summary>
        ///     Live update sickness forecast. This method contains logic for blocking a sickleave from being entered
        ///     in the sickleave forecast GUI if it has a legal postponment date.
        /// </summary>
        /// <param name="syketilfelleCargo"></param>
        /// <param name="positionsIdList">Position ids of the employee</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        internal void LagreSyketilfelle(SyketilfelleCargo syketilfelleCargo, List<long> positionsIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(syketilfelleCargo, positionsIdList, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            // With no check points defined, no incident is created and the method returns before
            // the try block. Any transaction opened by GetTransactionObject for a null caller
            // transaction is finalised before returning.
            if (SickLeaveCheckPoints(t).Count == 0)
            {
                Log.Debug("No deadlines defined in sykefravaer_sjekkpunkter. Incident not created.");
                if (transaction == null)
                    t.FinalizeTransaction();
                return;
            }

            // Validation runs after the check point test, so an invalid cargo passes silently
            // whenever no check points exist.
            VerifyValidsyketilfelleCargo(syketilfelleCargo);

            try
            {
                List<int> allSickLeaveCodes = SickLeaveCodes(t);
                int arbPeriode = AbsenceCheckCodes(t).EmployerPeriod;

                SyketilfelleCargo previousSickLeaveIncidentCargo = FindPreviousSyketilfelleByStartDate(syketilfelleCargo.EmployeeId, syketilfelleCargo.StartDato, t);
                List<SyketilfelleFristCargo> modifiedDeadlines = null;

                int syketilfelleId;
                if (previousSickLeaveIncidentCargo == null)
                {
                    // The return value is ignored. The out date is used directly, and it is either
                    // an earlier linked start, the same start, or the minimum value when nothing
                    // was found before.
                    EarlierFravaerExistsWithinUnbrokenKarens(positionsIdList, syketilfelleCargo.StartDato, allSickLeaveCodes, out DateTime earlierDato, t);
                    // The incident is moved back to the first day of the unbroken sick period
                    // before any search or insert, so deadlines are counted from the real first
                    // day.
                    syketilfelleCargo.StartDato = earlierDato;

                    // Looks forward from the day after the start up to today plus the employer
                    // period for another sick leave that could belong to this incident. The
                    // minimum value means none was found.
                    DateTime nextDateForAbsence = FindNextSickLeaveInPeriod(positionsIdList, syketilfelleCargo.StartDato.AddDays(1), DateTime.Today.AddDays(arbPeriode), t);

                    // If there are no other sick leaves within the employers period, insert the incident and the deadlines
                    if (nextDateForAbsence == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    {
                        syketilfelleId = _sickLeaveSqlDb.NewSyketilfelle(syketilfelleCargo, t);
                        syketilfelleCargo.SyketilfelleId = syketilfelleId;
                        modifiedDeadlines = CreateDeadlines(syketilfelleCargo, t);
                    }
                    else
                    {
                        // Resolves where the later absence's own unbroken chain starts. If it
                        // starts on this incident's start date, the two absences are one incident.
                        EarlierFravaerExistsWithinUnbrokenKarens(positionsIdList, nextDateForAbsence, allSickLeaveCodes, out earlierDato, t);

                        SyketilfelleCargo nextSickLeaveIncidentCargo = FindSickLeaveIncident(syketilfelleCargo.EmployeeId, nextDateForAbsence, t);
                        // Same chain start: the later incident, if one exists, is reopened from
                        // this earlier start instead of creating a second incident.
                        if (earlierDato == syketilfelleCargo.StartDato)
                        {
                            // Reopen the incident and modify it with the actual number of sickdays given the number of regular hours
                            syketilfelleId = GetIncidentIdAndDeadlines(syketilfelleCargo, nextSickLeaveIncidentCargo, out modifiedDeadlines, t);
                        }
                        else
                        {
                            // Insert a new incident unmodified
                            syketilfelleId = _sickLeaveSqlDb.NewSyketilfelle(syketilfelleCargo, t);
                            syketilfelleCargo.SyketilfelleId = syketilfelleId;
                            modifiedDeadlines = CreateDeadlines(syketilfelleCargo, t);

                            // If the sickleave has an end date we must apply the formulae for modifying the enddate
                            // (By recalculating the sickleave again from the sickleave to the last date in question).
                            if (SyketilfelleHarSluttdato(positionsIdList, syketilfelleCargo.StartDato, earlierDato, _fravaersSjekkCargo.EmployerPeriod, out DateTime sluttDato, t))
                            {
                                EndIncident(syketilfelleId, sluttDato, t);
                            }
                        }
                    }
                }
                else
                {
                    // If the previous incident has an end date
                    if (previousSickLeaveIncidentCargo.SluttDato != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    {
                        List<SickLeaveCheckPointsCargo> checkPoints = SickLeaveCheckPoints(t);
                        DateTime sickDayBetweenIncidents = WorkDayBetweenTwoSickLeaves(positionsIdList, syketilfelleCargo.StartDato, allSickLeaveCodes, t);
                        // The last deadline date is counted from the highest-index check point.
                        // For example, a start on the 1st with a last check point of 28 days gives
                        // the 28th. This assumes the check point list is ordered by days and is
                        // non-empty; the Count check at the top guarantees it is non-empty.
                        DateTime lastSjekkPunktDate = previousSickLeaveIncidentCargo.StartDato.AddDays(checkPoints[checkPoints.Count - 1].Days - 1);
                        syketilfelleId = previousSickLeaveIncidentCargo.SyketilfelleId;

                        // The previous incident is continued either when the new start falls
                        // within the employer period after its end, or when the worked-day rule
                        // finds a linked earlier sick leave, meaning a real date earlier than the
                        // start.
                        if ((previousSickLeaveIncidentCargo.SluttDato.AddDays(arbPeriode) >= syketilfelleCargo.StartDato)
                            || (sickDayBetweenIncidents < syketilfelleCargo.StartDato && sickDayBetweenIncidents != PublicConstants.DATETIME_MINVALUE_FOR_WINTID()))
                        {
                            // Reopen the incident if endDate is not the last dates
                            if (previousSickLeaveIncidentCargo.SluttDato < lastSjekkPunktDate)
                            {
                                modifiedDeadlines = ReopenIncident(syketilfelleCargo.EmployeeId, previousSickLeaveIncidentCargo.SyketilfelleId, previousSickLeaveIncidentCargo.StartDato, t);
                            }
                        }
                        else
                        {
                            //sick leave incident is outside the employer period of the previous one
                            AvvikService absenceService = new AvvikService();
                            bool updatesAlreadyExcistingIncident = false;
                            DateTime nextDateForAbsence = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                            // A registered absence starting on the new start date decides which
                            // branch follows. Without one, the start may come from an egenmelding.
                            AnsattAvvikCargo employeeAbsenceCargo = absenceService.HentAvvik(positionsIdList, syketilfelleCargo.StartDato, t);

                            if (employeeAbsenceCargo == null)
                            {
                                // Is absence/egenmelding?
                                nextDateForAbsence = FindNextSickLeaveInPeriod(positionsIdList, syketilfelleCargo.StartDato.AddDays(1), DateTime.Today.AddDays(arbPeriode), t);

                                if (nextDateForAbsence != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                                {
                                    EarlierFravaerExistsWithinUnbrokenKarens(positionsIdList, nextDateForAbsence, allSickLeaveCodes, out DateTime earlierDato, t);
                                    SyketilfelleCargo nextSickLeaveIncidentCargo = FindSickLeaveIncident(syketilfelleCargo.EmployeeId, nextDateForAbsence, t);
                                    if (earlierDato == syketilfelleCargo.StartDato)
                                    {
                                        // Reopen the incident and modify it with the actual number of sickdays given the number of regular hours
                                        syketilfelleId = GetIncidentIdAndDeadlines(syketilfelleCargo, nextSickLeaveIncidentCargo, out modifiedDeadlines, t);
                                        // The flag is set only when an existing incident was
                                        // reopened. When GetIncidentIdAndDeadlines inserted a new
                                        // one instead, the flag stays false, so the block below
                                        // inserts yet another incident.
                                        if (nextSickLeaveIncidentCargo != null)
                                            updatesAlreadyExcistingIncident = true;
                                    }
                                }
                            }
                            else
                            {
                                if (employeeAbsenceCargo.TilDato != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                                {
                                    // The search window starts the day after the absence ends and
                                    // spans the employer period from that end date.
                                    nextDateForAbsence = FindNextSickLeaveInPeriod(positionsIdList, employeeAbsenceCargo.TilDato.AddDays(1), employeeAbsenceCargo.TilDato.AddDays(arbPeriode), t);

                                    // If there's 1. already excisting sickleave 2. sickleave ist < FraDato 3. incident is closed and there are any absence after midlertidig end date otherwise insert new incident and create deadlines
                                    if (nextDateForAbsence != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                                    {
                                        SyketilfelleCargo nextSickLeaveIncidentCargo = FindSickLeaveIncident(syketilfelleCargo.EmployeeId, nextDateForAbsence, t);
                                        if (nextSickLeaveIncidentCargo != null)
                                        {
                                            syketilfelleId = nextSickLeaveIncidentCargo.SyketilfelleId;
                                            // The later incident is moved back to this absence's
                                            // start, and its deadlines are recomputed from that
                                            // date.
                                            modifiedDeadlines = ReopenIncident(syketilfelleCargo.EmployeeId, nextSickLeaveIncidentCargo.SyketilfelleId, employeeAbsenceCargo.FraDato, true, t);
                                            updatesAlreadyExcistingIncident = true;
                                        }
                                    }
                                }
                            }

                            if (!updatesAlreadyExcistingIncident)
                            {
                                // The start is again moved back to the first linked day before the
                                // insert.
                                EarlierFravaerExistsWithinUnbrokenKarens(positionsIdList, syketilfelleCargo.StartDato, allSickLeaveCodes, out DateTime earlierDato, t);
                                syketilfelleCargo.StartDato = earlierDato;

                                int csykeid = _sickLeaveSqlDb.NewSyketilfelle(syketilfelleCargo, t);
                                syketilfelleId = csykeid;
                                syketilfelleCargo.SyketilfelleId = csykeid;
                                // insert incident and deadlines
                                modifiedDeadlines = CreateDeadlines(syketilfelleCargo, t);

                                // If the sickleave has an end date we must apply the formulae for modifying the enddate
                                // (By recalculating the sickleave again from the sickleave to the last date in question).
                                if (nextDateForAbsence != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                                {
                                    // new incident set end instead of sickLeaveIncidentStartDate
                                    EndIncident(csykeid, syketilfelleCargo.StartDato, t);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reopen an incident that has been ended
                        modifiedDeadlines = ReopenIncident(previousSickLeaveIncidentCargo.EmployeeId, previousSickLeaveIncidentCargo.SyketilfelleId, previousSickLeaveIncidentCargo.StartDato, false, t);
                        syketilfelleId = previousSickLeaveIncidentCargo.SyketilfelleId;
                    }
                }

                // This runs for every branch. The restore step only acts when a branch produced
                // deadlines; a null list leaves stored deadlines and notes untouched.
                RestoreSickleaveDeadlines(syketilfelleCargo.EmployeeId, syketilfelleId, modifiedDeadlines, t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        public void UpdatePositionIdAndDatesOnSickLeave(long newPositionId, long oldPositionId, long avviksNr, DateTime fromDate, DateTime toDate, DateTime newFromDate, DateTime newToDate)
        {
            UpdatePositionIdAndDatesOnSickLeave(newPositionId, oldPositionId, avviksNr, fromDate, toDate, newFromDate, newToDate, null);
        }

        /// <summary>
        /// Moves a sick leave to another position and/or new dates
        /// </summary>
        /// <param name="newPositionId">The position the sick leave is moved to</param>
        /// <param name="oldPositionId">The position the sick leave is registered on</param>
        /// <param name="avviksNr">Absence code of the sick leave</param>
        /// <param name="fromDate">Current from date</param>
        /// <param name="toDate">Current to date</param>
        /// <param name="newFromDate">New from date</param>
        /// <param name="newToDate">New to date</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        internal void UpdatePositionIdAndDatesOnSickLeave(long newPositionId, long oldPositionId, long avviksNr, DateTime fromDate, DateTime toDate, DateTime newFromDate, DateTime newToDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(newPositionId, oldPositionId, avviksNr, fromDate, toDate, newFromDate, newToDate, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _sickLeaveSqlDb.UpdatePositionIdAndDatesOnSickLeave(newPositionId, oldPositionId, avviksNr, fromDate, toDate, newFromDate, newToDate, t);
                Log.TraceExit();
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Creates a new incident with deadlines, or reopens the next incident with a modified start date
        /// </summary>
        /// <param name="currentSickLeaveCargo">The incident being saved</param>
        /// <param name="nextSickLeaveIncidentCargo">The following incident, may be null</param>
        /// <param name="modifiedDeadlines">The deadlines of the resulting incident</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>Id of the resulting incident</returns>
        private int GetIncidentIdAndDeadlines(SyketilfelleCargo currentSickLeaveCargo, SyketilfelleCargo nextSickLeaveIncidentCargo, out List<SyketilfelleFristCargo> modifiedDeadlines, ITransactionHelper transaction)
        {
            int syketilfelleId;

            if (nextSickLeaveIncidentCargo == null)
            {
                // The next incident is missing, so a new one is created from the current cargo,
                // and the caller's cargo gets the id.
                syketilfelleId = _sickLeaveSqlDb.NewSyketilfelle(currentSickLeaveCargo, transaction);
                currentSickLeaveCargo.SyketilfelleId = syketilfelleId;
                modifiedDeadlines = CreateDeadlines(currentSickLeaveCargo, transaction);
            }
            else
            {
                // The existing next incident is moved back to the current start, and its deadlines
                // are shifted.
                modifiedDeadlines = ReopenIncident(currentSickLeaveCargo.EmployeeId, nextSickLeaveIncidentCargo.SyketilfelleId, currentSickLeaveCargo.StartDato, true, transaction);
                syketilfelleId = nextSickLeaveIncidentCargo.SyketilfelleId;
            }

            return syketilfelleId;
        }

        public DateTime WorkDayBetweenTwoSickLeaves(List<long> positionsIdList, DateTime absenceStartDate, List<int> sickLeaveCodes)
        {
            return WorkDayBetweenTwoSickLeaves(positionsIdList, absenceStartDate, sickLeaveCodes, null);
        }

        /// <summary>
        /// Finds the start date of the previous sick leave if it belongs to the same incident as the absence starting on absenceStartDate.
        /// </summary>
        /// <param name="positionsIdList">The employees position ids</param>
        /// <param name="absenceStartDate">Start date of the current absence</param>
        /// <param name="sickLeaveCodes">Absence codes counted as sick leave</param>
        /// <param name="t">Transaction container - Can be null</param>
        /// <returns>Start date of the previous sick leave, or absenceStartDate if it does not belong to the same incident</returns>
        internal DateTime WorkDayBetweenTwoSickLeaves(List<long> positionsIdList, DateTime absenceStartDate, List<int> sickLeaveCodes, ITransactionHelper t)
        {
            Log.TraceEntry(positionsIdList, absenceStartDate, sickLeaveCodes, t);

            FravaerService absenceService = new FravaerService();
            ResultatService resultService = new ResultatService();
            // The start date is the fallback result. Callers recognise "not the same incident" by
            // getting the same date they passed in.
            DateTime retValue = absenceStartDate;

            Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> absenceCheckSettings = AbsenceCheckHelper.GetAbsenceCheckSettingCargos(t);
            if (absenceCheckSettings.Count >= 1)
            {
                BeregnetFravaerCargo previousSickLeave = absenceService.GetPreviousSickLeaveBeforeCurrentSickLeaveStartDate(positionsIdList, retValue, sickLeaveCodes, t);
                if (previousSickLeave != null)
                {
                    // The gap runs from the day after the previous sick leave ended to the day
                    // before the current absence starts. Both ends are excluded, so back-to-back
                    // absences give an interval whose end is earlier than its start.
                    DateTimeInterval daysBetween = new DateTimeInterval(previousSickLeave.FravaerTilDato.AddDays(1), retValue.AddDays(-1));
                    // Only daily results with category 95 or 98 count as a worked day in the gap.
                    // The first one found is used as the reference date for the employer period
                    // comparison below.
                    DagligResultatTabellCargo workedDay = resultService.ListDagligResultatForskjelligFraNull(positionsIdList, daysBetween, t).Find(res => res.KategoriNr == SumHoursActual || res.KategoriNr == SumHours);

                    // With no worked day between the two absences, they are treated as one
                    // unbroken incident. The result is then the start of the previous sick leave,
                    // whatever the length of the gap.
                    if (workedDay == null)
                    {
                        retValue = previousSickLeave.FravaerFraDato;
                    }
                    else
                    {
                        // This indexer requires a Standard entry in the settings dictionary. The
                        // Count check above only proves that some entry exists, so a dictionary
                        // without Standard throws KeyNotFoundException.
                        int employerPeriod = absenceCheckSettings[EgenmeldingsTypeEnum.Standard].EmployerPeriod;
                        // Once the previous sick leave has reached the employer period, the
                        // distance is measured from the worked day, not from the end of the
                        // previous sick leave. For example, with an employer period of 16, an
                        // absence starting 10 days after the worked day still joins the previous
                        // incident.
                        if (previousSickLeave.TilSykedag >= employerPeriod)
                        {
                            // The cast assumes every element returned by the daily result lookup
                            // is a DagligResultatCorrectedResult. Any other subtype throws
                            // InvalidCastException here.
                            if ((absenceStartDate - workedDay.Dato).Days < employerPeriod)
                                retValue = previousSickLeave.FravaerFraDato;
                        }
                        else if ((absenceStartDate - previousSickLeave.FravaerTilDato).Days < employerPeriod)
                        {
                            retValue = previousSickLeave.FravaerFraDato;
                        }
                    }
                }
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        public DateTime GetInitialStartDateForSickLeaveAbsence(List<long> positionsIdList, DateTime startDate, List<int> absenceCodes)
        {
            return GetInitialStartDateForSickLeaveAbsence(positionsIdList, startDate, absenceCodes, null);
        }

        /// <summary>
        /// Finds the first date of the sick leave the absence starting on startDate belongs to
        /// </summary>
        /// <param name="positionsIdList">The employees position ids</param>
        /// <param name="startDate">Start date of the absence</param>
        /// <param name="absenceCodes">Absence codes to search for</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>The earliest date of the unbroken sick leave, or startDate</returns>
        internal DateTime GetInitialStartDateForSickLeaveAbsence(List<long> positionsIdList, DateTime startDate, List<int> absenceCodes, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsIdList, startDate, absenceCodes, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            DateTime retValue;

            try
            {
                // When no earlier absence is linked, the out value may be the minimum value, so it
                // is overwritten with startDate to give callers a usable date.
                if (!EarlierFravaerExistsWithinUnbrokenKarens(positionsIdList, startDate, absenceCodes, out retValue, t))
                    retValue = startDate;
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            // The trace records the input date, not the computed result.
            Log.TraceExit(startDate);
            return retValue;
        }

        /// <summary>
        /// Checks whether there is an earlier sick leave or egenmelding within the unbroken employer period before startDate
        /// </summary>
        /// <param name="positionsIdList">The employees position ids</param>
        /// <param name="startDate">Date to search back from</param>
        /// <param name="absenceCodes">Absence codes counted as sick leave</param>
        /// <param name="earliestFravaer">The earliest date found</param>
        /// <param name="t">Transaction container - Can be null</param>
        /// <returns>True if an earlier absence was found</returns>
        private bool EarlierFravaerExistsWithinUnbrokenKarens(List<long> positionsIdList, DateTime startDate, List<int> absenceCodes, out DateTime earliestFravaer, ITransactionHelper t)
        {
            Log.TraceEntry(positionsIdList, startDate, absenceCodes, t);

            RegistreringService registreringService = new RegistreringService();
            AvvikService avvikService = new AvvikService();

            int employerPeriod = AbsenceCheckCodes(t).EmployerPeriod;
            DateTime sykemeldingDate = avvikService.FindDateOfOldestSykemeldingFollowingKarens(positionsIdList, startDate, employerPeriod, absenceCodes, t);
            DateTime egenmeldingDate = registreringService.FindDateOfOldestEgenmeldingFollowingKarens(positionsIdList, startDate, employerPeriod, t);

            // The two lookups report "nothing found" with the minimum value. It is swapped for the
            // maximum value so that the earlier-of-two comparison below picks a real date over a
            // missing one.
            if (sykemeldingDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                sykemeldingDate = PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();

            if (egenmeldingDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                egenmeldingDate = PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();

            DateTime earliestDate = egenmeldingDate <= sykemeldingDate ? egenmeldingDate : sykemeldingDate;
            // The maximum value here means neither lookup found anything. It is swapped back to
            // the minimum value so that the rest of the method keeps the "not found" convention.
            if (earliestDate == PublicConstants.DATETIME_MAXVALUE_FOR_WINTID())
                earliestDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

            // Only when no sykemelding or egenmelding follows within the employer period is the
            // worked-day rule tried. That rule returns the start date itself when the absences are
            // not linked.
            if (earliestDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                earliestDate = WorkDayBetweenTwoSickLeaves(positionsIdList, startDate, absenceCodes, t);

            // The method recurses backwards while each step finds a strictly earlier date, so a
            // chain of linked absences resolves to its first day. The strict "earlier than" test
            // is what stops the recursion; if it were loosened, a date equal to the start would
            // recurse forever.
            if (earliestDate != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && earliestDate < startDate
                && EarlierFravaerExistsWithinUnbrokenKarens(positionsIdList, earliestDate, absenceCodes, out DateTime evenEarlierDate, t))
            {
                earliestDate = evenEarlierDate;
            }

            // The out value is always assigned, even when the method returns false. In that case
            // it can be the minimum value or the start date itself, which is why callers compare
            // it to their own start date instead of trusting the return value.
            earliestFravaer = earliestDate;

            // True only for a real date strictly before startDate. An equal date means the absence
            // starts its own incident.
            if (earliestDate != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && earliestDate < startDate)
            {
                Log.TraceExit(true);
                return true;
            }

            Log.TraceExit(false);
            return false;
        }

        /// <summary>
        /// Reopens an incident without modifying the dates of the existing deadlines
        /// </summary>
        /// <param name="employeeId">The employee's Id</param>
        /// <param name="sickLeaveIncidentId">The incident to reopen</param>
        /// <param name="startDate">Start date of the incident</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>The deadlines of the reopened incident</returns>
        internal List<SyketilfelleFristCargo> ReopenIncident(int employeeId, int sickLeaveIncidentId, DateTime startDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, sickLeaveIncidentId, startDate, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            List<SyketilfelleFristCargo> retValue;

            try
            {
                retValue = ReopenIncident(employeeId, sickLeaveIncidentId, startDate, false, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);

                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        /// <summary>
        /// Reopens an incident by removing its end date and recalculating its deadlines
        /// </summary>
        /// <param name="employeeId">The employee's Id</param>
        /// <param name="sickLeaveIncidentId">The incident to reopen</param>
        /// <param name="sickLeaveIncidentStartDate">Start date of the incident</param>
        /// <param name="startDateModified">True if the existing deadlines should be moved relative to the start date</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>The deadlines of the reopened incident</returns>
        internal List<SyketilfelleFristCargo> ReopenIncident(int employeeId, int sickLeaveIncidentId, DateTime sickLeaveIncidentStartDate, bool startDateModified, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, sickLeaveIncidentId, sickLeaveIncidentStartDate, startDateModified, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            List<SyketilfelleFristCargo> retValue;

            try
            {
                // The result is not written here. Callers pass it to RestoreSickleaveDeadlines to
                // store it.
                retValue = ModifyDeadlines(employeeId, sickLeaveIncidentId, sickLeaveIncidentStartDate, startDateModified, t);
                // The deadlines are computed before the incident's start date is changed, and the
                // end date is then cleared by writing the minimum value.
                _sickLeaveSqlDb.EndreSyketilfelleSetDates(sickLeaveIncidentStartDate, PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), sickLeaveIncidentId, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);

                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        public List<SyketilfelleFristCargo> CreateDeadlines(SyketilfelleCargo incident)
        {
            return CreateDeadlines(incident, null);
        }

        /// <summary>
        /// Creates one deadline per sick leave check point for the incident
        /// </summary>
        /// <param name="incident">The incident to create deadlines for</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>The new deadlines (not stored)</returns>
        internal List<SyketilfelleFristCargo> CreateDeadlines(SyketilfelleCargo incident, ITransactionHelper transaction)
        {
            Log.TraceEntry(incident, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            List<SyketilfelleFristCargo> retValue;

            try
            {
                // SickLeaveCheckPoints is cached after its first non-empty load, so calling it
                // twice costs only one database read.
                retValue = new List<SyketilfelleFristCargo>(SickLeaveCheckPoints(t).Count);
                // Built in memory only. The deadline ids are unset, so RestoreSickleaveDeadlines
                // finds no matching notes for them. Each date is start + days - 1; for example, a
                // start on the 1st with 14 days gives the 14th.
                retValue.AddRange(SickLeaveCheckPoints(t).Select(checkPoint => new SyketilfelleFristCargo { FristDato = incident.StartDato.AddDays(checkPoint.Days - 1), Sjekkpunktid = checkPoint.CheckPointId, SyketilfelleId = incident.SyketilfelleId }));
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);

                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        /// <summary>
        /// Gets the deadlines of an incident, moves them if the start date is modified and adds deadlines for missing check points
        /// </summary>
        /// <param name="employeeId">The employee's Id</param>
        /// <param name="sickLeaveIncidentId">The incident</param>
        /// <param name="sickLeaveIncidentStartDate">Start date of the incident</param>
        /// <param name="startDateModified">True if the existing deadlines should be moved relative to the start date</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>The modified deadlines (not stored)</returns>
        internal List<SyketilfelleFristCargo> ModifyDeadlines(int employeeId, int sickLeaveIncidentId, DateTime sickLeaveIncidentStartDate, bool startDateModified, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, sickLeaveIncidentId, sickLeaveIncidentStartDate, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            List<SyketilfelleFristCargo> retValue;

            try
            {
                List<SickLeaveCheckPointsCargo> checkPoints = SickLeaveCheckPoints(t);
                int index = 0;

                SyketilfelleIncidentCargo incidentCargo = GetIncidentDeadlines(employeeId, sickLeaveIncidentId, t);
                // The stored list is returned and mutated in place, so the dates changed above
                // appear in the result without copying.
                retValue = incidentCargo.SyketilfelleFrister;

                if (startDateModified)
                {
                    foreach (SyketilfelleFristCargo deadline in incidentCargo.SyketilfelleFrister)
                    {
                        // Stored deadlines are paired with check points by position, not by check
                        // point id. This assumes both lists are in the same order, and a stored
                        // list longer than the check point list throws
                        // ArgumentOutOfRangeException.
                        SickLeaveCheckPointsCargo checkPoint = checkPoints[index];
                        // Deadline = start + days - 1, so day 1 of a check point falls on the
                        // start date itself. For example, a start on the 10th with 7 days gives
                        // the 16th.
                        deadline.FristDato = sickLeaveIncidentStartDate.AddDays(checkPoint.Days - 1);
                        index++;
                    }
                }

                // Check points beyond the count of stored deadlines get new deadlines. This again
                // assumes that the missing check points are the trailing ones in the list.
                for (int i = incidentCargo.SyketilfelleFrister.Count; i < checkPoints.Count; i++)
                {
                    SyketilfelleFristCargo newDeadline = new SyketilfelleFristCargo { SyketilfelleId = sickLeaveIncidentId, Sjekkpunktid = checkPoints[i].CheckPointId, FristDato = sickLeaveIncidentStartDate.AddDays(checkPoints[i].Days - 1) };
                    retValue.Add(newDeadline);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);

                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        /// <summary>
        /// Calculates the deadline date of a check point, extended by the days between the previous sick leave and the current absence
        /// </summary>
        /// <param name="employeeId">The employee's Id</param>
        /// <param name="startDateForSickLeaveIncident">Start date of the incident</param>
        /// <param name="startDateForCurrentAbsence">Start date of the current absence</param>
        /// <param name="checkPoint">The check point to calculate the deadline for</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>The deadline date</returns>
        [Log]
        public DateTime GetNextDeadlineDateRelativeToActualSickDays(int employeeId, DateTime startDateForSickLeaveIncident, DateTime startDateForCurrentAbsence, SickLeaveCheckPointsCargo checkPoint, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                FravaerService absenceService = new FravaerService();
                DateTime nextDeadline;

                List<int> absenceCodes = ListAbsenceCodesForSelfDeclaredSick(t);
                // ListAbsenceCodesForSelfDeclaredSick returns a new list here, and the cached sick
                // leave codes are appended to it. The cache itself is not modified.
                absenceCodes.AddRange(SickLeaveCodes(t));

                EmployeeService employeeService = new EmployeeService();
                EmployeeCargo employee = employeeService.GetEmployee(employeeId, t);
                // The positions are found through the external employee id, so every position of
                // that employee is searched for the previous sick leave.
                List<long> positionIds = employeeService.ListAllPositionsForExternalEmployeeIds(new List<long> { employee.ExternalEmployeeId }, t).ToList();

                BeregnetFravaerCargo previousSickLeave = absenceService.GetPreviousSickLeaveBeforeCurrentSickLeaveStartDate(positionIds, startDateForCurrentAbsence, absenceCodes, t);
                if (previousSickLeave == null)
                {
                    nextDeadline = startDateForSickLeaveIncident.AddDays(checkPoint.Days - 1);
                }
                else
                {
                    // The days strictly between the previous leave's end and the current start.
                    // For example, an end on the 5th and a start on the 9th gives 3.
                    int daysBetweenAbsences = (startDateForCurrentAbsence - previousSickLeave.FravaerTilDato).Days - 1;
                    // The deadline is pushed back by the gap. For example, a start on the 1st, 14
                    // days and a gap of 3 gives the 17th instead of the 14th.
                    nextDeadline = startDateForSickLeaveIncident.AddDays(checkPoint.Days + daysBetweenAbsences - 1);
                }

                return nextDeadline;
            });
        }

        private void VerifyValidsyketilfelleCargo(SyketilfelleCargo syketilfelleCargo)
        {
            // The minimum value marks an empty date in this codebase.
            if (syketilfelleCargo.StartDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                throw new ArgumentException("Syketilfelle has an empty startdate!", nameof(syketilfelleCargo));

            // int.MinValue marks an unset employee id.
            if (syketilfelleCargo.EmployeeId == int.MinValue)
                throw new ArgumentException("Syketilfelle has no ansattNr set!", nameof(syketilfelleCargo));
        }

        public bool CheckForDeleteOfSickLeaveCheckPoint(int checkpointId)
        {
            return CheckForDeleteOfSickLeaveCheckPoint(checkpointId, null);
        }

        /// <summary>
        /// Checks whether a sick leave check point is in use by employees or deadlines
        /// </summary>
        /// <param name="checkpointId">Id of the sykefravaer sjekkpunkt</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>True if the check point is in use</returns>
        internal bool CheckForDeleteOfSickLeaveCheckPoint(int checkpointId, ITransactionHelper transaction)
        {
            Log.TraceEntry(checkpointId, transaction);

            bool retValue;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                bool existsForEmployee = CheckIfCheckPointsExistsForEmployee(checkpointId, t);
                bool deadlineExists = CheckIfSickLeaveDeadlineExists(checkpointId, t);
                // The non-short-circuit or runs both queries. Unlike the other methods here, there
                // is no catch, so a failure does not abort the transaction.
                retValue = existsForEmployee | deadlineExists;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        public bool CheckIfCheckPointsExistsForEmployee(int checkpointId)
        {
            return CheckIfCheckPointsExistsForEmployee(checkpointId, null);
        }

        private bool CheckIfCheckPointsExistsForEmployee(int checkpointId, ITransactionHelper transaction)
        {
            Log.TraceEntry(checkpointId, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            bool retValue;

            try
            {
                retValue = _sickLeaveSqlDb.CheckIfCheckPointExistsForEmployee(checkpointId, t);
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        public bool CheckIfSickLeaveDeadlineExists(int checkpointId)
        {
            return CheckIfSickLeaveDeadlineExists(checkpointId, null);
        }

        private bool CheckIfSickLeaveDeadlineExists(int checkpointId, ITransactionHelper transaction)
        {
            Log.TraceEntry(checkpointId, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            bool retValue;

            try
            {
                retValue = _sickLeaveSqlDb.CheckIfSickLeaveDeadlineExists(checkpointId, t);
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        public void SlettSyketilfelle(int employeeId, List<long> positionsIdList, DateTime startDate)
        {
            DeleteIncident(employeeId, positionsIdList, startDate, null);
        }

        /// <summary>
        /// Deletes the incident starting on startDate, or moves it to the next sick leave within the same incident
        /// </summary>
        /// <param name="employeeId">The employee's Id</param>
        /// <param name="positionsIdList">The employees position ids</param>
        /// <param name="startDate">Start date of the incident</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        internal void DeleteIncident(int employeeId, List<long> positionsIdList, DateTime startDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, positionsIdList, startDate, transaction);

            List<SyketilfelleFristCargo> modifiedDeadlines = null;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                int syketilfelleId = HentSyketilfelleId(employeeId, startDate, t);
                if (syketilfelleId > 0)
                {
                    SyketilfelleCargo incident = GetSickeaveIncident(syketilfelleId, t);
                    DateTime nextDateForAbsence = FindNextSickLeaveInPeriod(positionsIdList, incident.StartDato.AddDays(1), PublicConstants.DATETIME_MAXVALUE_FOR_WINTID(), t);

                    // No later sick leave exists, so the incident, its deadlines and its notes are
                    // deleted.
                    if (nextDateForAbsence == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    {
                        DeleteTheIncidentDeadlinesByEmployeeAndDate(employeeId, startDate, t);
                    }
                    else
                    {
                        bool moveIncident = false;
                        EarlierFravaerExistsWithinUnbrokenKarens(positionsIdList, nextDateForAbsence, SickLeaveCodes(t), out DateTime earlierDato, t);

                        // The incident moves to the next absence when that absence has no incident
                        // of its own, or when the absence's chain starts on the deleted start
                        // date.
                        if (HentSyketilfelleId(employeeId, nextDateForAbsence, t) == 0 || earlierDato == startDate)
                            moveIncident = true;

                        if (moveIncident)
                        {
                            // An incident already starting on the next absence date is deleted
                            // first, so that only one incident covers that date after the move.
                            if (FindSickLeaveIncident(employeeId, nextDateForAbsence, t) != null)
                                DeleteTheIncidentDeadlinesByEmployeeAndDate(employeeId, nextDateForAbsence, t);

                            // The surviving incident keeps its id, gets the later start, and its
                            // deadlines are recomputed from that date.
                            modifiedDeadlines = ReopenIncident(employeeId, syketilfelleId, nextDateForAbsence, true, t);
                        }
                        else
                        {
                            DeleteTheIncidentDeadlinesByEmployeeAndDate(employeeId, startDate, t);
                        }
                    }
                }
                else
                {
                    // No incident starts on the date, but a closed one spanning it is reopened
                    // with its stored deadlines.
                    SyketilfelleCargo closedIncident = FindClosedSyketilfelleThatStartsBeforeAndEndsOnOrAfterDate(employeeId, startDate, t);
                    if (closedIncident != null)
                    {
                        syketilfelleId = closedIncident.SyketilfelleId;
                        modifiedDeadlines = ReopenIncident(employeeId, syketilfelleId, closedIncident.StartDato, t);
                    }
                }

                // With syketilfelleId at 0 and no deadlines, this does nothing.
                RestoreSickleaveDeadlines(employeeId, syketilfelleId, modifiedDeadlines, t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        ///     Iterates all values defined in sickleave check points and applies all the deadlines on each of them.
        ///     Index corresponds to valid sjekkpunkt.
        /// </summary>
        /// <param name="employeeId">Identity number of the employee</param>
        /// <param name="sickLeaveIncidentId">Incident to be associated with the deadline</param>
        /// <param name="newDeadlines"></param>
        /// <param name="transaction">Transaction container - Can be null</param>
        private void RestoreSickleaveDeadlines(int employeeId, int sickLeaveIncidentId, List<SyketilfelleFristCargo> newDeadlines, ITransactionHelper transaction)
        {
            Log.TraceEntry(sickLeaveIncidentId, newDeadlines, transaction);

            AnsattLoggService ansattLoggService = new AnsattLoggService();
            try
            {
                // A null list means the caller did not change deadlines. Nothing is deleted or
                // rewritten in that case.
                if (newDeadlines != null)
                {
                    //Store the notes
                    List<int> allDeadlineIds = newDeadlines.Select(deadline => deadline.SyketilfelleFristerId).ToList();
                    // The notes are read through a fresh AnsattLoggService, but they are deleted
                    // through the injected one below. Both use the same transaction.
                    List<AnsattLoggCargo> ansattLoggCargos = ansattLoggService.ListSickLeaveIncidentLog(employeeId, allDeadlineIds, transaction);

                    // Delete existing notes and deadlines
                    _ansattLoggService.DeleteEmployeeLogBySickleaveIncidentId(sickLeaveIncidentId, transaction);
                    _sickLeaveSqlDb.DeleteAllSickIncidentDeadlines(sickLeaveIncidentId, transaction);

                    //Restore the new deadlines and their notes
                    foreach (SyketilfelleFristCargo deadline in newDeadlines)
                    {
                        // Every deadline gets a new id on insert, including deadlines that already
                        // existed. A note follows its deadline by being re-added with WarningId
                        // set to the new id.
                        int newFristerId = _sickLeaveSqlDb.NewSyketilfelleFrist(deadline, transaction);
                        // Every note whose WarningId matches is carried over.
                        foreach (AnsattLoggCargo ansattLoggCargo in ansattLoggCargos.FindAll(e => e.WarningId == deadline.SyketilfelleFristerId))
                        {
                            ansattLoggCargo.WarningId = newFristerId;
                            ansattLoggService.AddAnsattLogg(ansattLoggCargo, transaction);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }

            Log.TraceExit();
        }

        public SyketilfelleCargo FindClosedSyketilfelleThatStartsBeforeAndEndsOnOrAfterDate(int employeeId, DateTime dato)
        {
            return FindClosedSyketilfelleThatStartsBeforeAndEndsOnOrAfterDate(employeeId, dato, null);
        }

        /// <summary>
        /// Find a closed syketilfelle where the startdate is before the given date start and the end date is on or after the given date start
        /// </summary>
        /// <param name="employeeId">EmployeeId to use</param>
        /// <param name="dato">The date to filter startdate and enddate with. Both start dato and end dato of the returned syketilfelle will always be either before or on the given date (start start end).</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>If the returned SyketilfelleCargo is not null, then it should be available for reopening</returns>
        internal SyketilfelleCargo FindClosedSyketilfelleThatStartsBeforeAndEndsOnOrAfterDate(int employeeId, DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, dato, transaction);

            SyketilfelleCargo retValue;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retValue = _sickLeaveSqlDb.FindClosedSyketilfelleThatStartsBeforeAndEndsOnOrAfterDate(employeeId, dato, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);

                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);

            return retValue;
        }

        /// <summary>
        ///     Gets a sickleaveId for the given date if it's there
        /// </summary>
        /// <param name="employeeId">employeeID to be checked</param>
        /// <param name="startDato">Date to be checked</param>
        public int HentSyketilfelleId(int employeeId, DateTime startDato)
        {
            return HentSyketilfelleId(employeeId, startDato, null);
        }

        /// <summary>
        ///     Gets a sickleaveId for the given date if it's there
        /// </summary>
        /// <param name="employeeId">employeeID to be checked</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <param name="startDato">Date to be checked</param>
        internal int HentSyketilfelleId(int employeeId, DateTime startDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, startDato, transaction);

            int syketilfelleId;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                syketilfelleId = _sickLeaveSqlDb.HentSyketilfelleId(employeeId, startDato, t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(syketilfelleId);

            return syketilfelleId;
        }

        /// <summary>
        ///     Try to close all sickleave incidents which haven't been handled by doing an ostracization from the jobbtype,
        ///     don't give out deadlines for sickleaves not reported in the req time.
        ///     Also includes a deadlineDate to option to not make it end today.
        /// </summary>
        public void SluttSykefravaer()
        {
            SluttSykefravaer(null);
        }

        /// <summary>
        ///     Try to close all sickleave incidents which haven't been handled by doing an ostracization from the jobbtype,
        ///     don't give out deadlines for sickleaves not reported in the req time.
        ///     Also includes a deadlineDate to option to not make it end today.
        /// </summary>
        /// <param name="transaction">Transaction container - Can be null</param>
        internal void SluttSykefravaer(ITransactionHelper transaction)
        {
            // The job's stop date is yesterday: end dates are based on the day the job is
            // scheduled for, and the actual run is a day later.
            SluttSykefravaer(DateTime.Today.AddDays(-1), transaction); // Has to be a "task.execution date" which we base all fravaer end dates on. Tomorrow is the real execution date => Today is fravaer's end date
        }

        /// <summary>
        /// Try to close all sickleave incidents which haven't been handled by doing an ostracization from the jobbtype,
        /// don't give out deadlines for sickleaves not reported in the req time.
        /// Also includes a deadlineDate to option to not make it end today.
        /// </summary>
        /// <param name="stopDate">Date to stop at</param>
        public void SluttSykefravaer(DateTime stopDate)
        {
            SluttSykefravaer(stopDate, null);
        }

        /// <summary>
        /// Try to close all sickleave incidents which haven't been handled by doing an ostracization from the jobbtype,
        /// don't give out deadlines for sickleaves not reported in the req time.
        /// Also includes a deadlineDate to option to not make it end today.
        /// </summary>
        /// <param name="stopDate">Date to stop at</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        internal void SluttSykefravaer(DateTime stopDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(stopDate, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            EmployeeService employeeService = new EmployeeService();
            FravaerService absenceService = new FravaerService();

            try
            {
                //Hent alle aktive syketilfelletabeller
                List<SyketilfelleCargo> syketilfelleCargos = _sickLeaveSqlDb.ListSykeTilfellerUtenSluttDato(t);
                // Returns before loading employees, codes or absences when there is nothing to
                // close.
                if (syketilfelleCargos.Count == 0)
                {
                    Log.TraceExit("No open ended sick leave incidents found, exiting execution sequence");
                    return;
                }

                int employerPeriod = AbsenceCheckCodes(t).EmployerPeriod;

                List<int> employeeIds = syketilfelleCargos.Select(x => x.EmployeeId).Distinct().ToList();
                // Employees are loaded in one batch instead of once per incident. An incident
                // whose employee is missing is logged and skipped.
                Dictionary<int, EmployeeCargo> employees = employeeService.ListEmployeeCargosWithPositionsFromListOfEmployeeIds(employeeIds, t);
                List<long> allEmployeePositionIds = employees.Values.SelectMany(x => x.AllPositionIds).ToList();

                List<int> allAbsenceCodeIds = GetSelfDeclaredAndSickLeaveAbsenceCodes(t);

                List<BeregnetFravaerCargo> absenceCargos = absenceService.FindAbsenceEndInDateInterval(allEmployeePositionIds, new DateTimeInterval(PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), stopDate), allAbsenceCodeIds, t);

                foreach (SyketilfelleCargo sickIncidentCargo in syketilfelleCargos)
                {
                    if (!employees.TryGetValue(sickIncidentCargo.EmployeeId, out EmployeeCargo employeeCargo))
                    {
                        Log.TraceEvent("Failure finding employee cargo for employee id " + sickIncidentCargo.EmployeeId + " while this employee" +
                                       "does have a sick leave incident with id " + sickIncidentCargo.SyketilfelleId + ". Bypassing entry.");
                        continue;
                    }

                    // Filter for only the absence cargos where the position list contains the absence position and the from-date of the absence cargo is on or after the sick incident start date
                    absenceCargos.Where(x => employeeCargo.AllPositionIds.Contains(x.AnsattNr) && x.FravaerFraDato >= sickIncidentCargo.StartDato);

                    // A terminated employee's incident is closed on the employment end date, not
                    // on the date computed from absences.
                    if (employeeCargo.SanitizedEndDate <= stopDate)
                    {
                        EndIncident(sickIncidentCargo.SyketilfelleId, employeeCargo.EndDate, t);
                    }
                    else
                    {
                        // The Any check avoids searching absences for an employee with no
                        // positions.
                        if (employeeCargo.AllPositionIds.Any() && SyketilfelleHarSluttdato(employeeCargo.AllPositionIds, sickIncidentCargo.StartDato, stopDate, employerPeriod, out DateTime sluttDato, t))
                        {
                            EndIncident(sickIncidentCargo.SyketilfelleId, sluttDato, t);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        private List<int> GetSelfDeclaredAndSickLeaveAbsenceCodes(ITransactionHelper transaction)
        {
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                List<int> sickleaveAbsenceCodes = SickLeaveCodes(t);
                List<int> selfDeclaredAbsenceCodes = _absenceCheckService.ListMultipleAbsenceCodes(AbsenceTableEnum.SelfDeclared, t);

                // Concat keeps duplicates. A code present in both tables appears twice.
                return sickleaveAbsenceCodes.Concat(selfDeclaredAbsenceCodes).ToList();
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        internal DateTime GetNextAbsenceDate(List<long> positionsIdList, DateTime startOfSearchDate, DateTime endOfSearchDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsIdList, startOfSearchDate, endOfSearchDate, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            AvvikService avvikService = new AvvikService();
            RegistreringService registreringService = new RegistreringService();

            DateTime retValue = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

            try
            {
                // Hent første dag med egenmelding
                DateTime egenmeldDato = registreringService.FindDateOfNewestEgenmeldingInPeriod(positionsIdList, startOfSearchDate, endOfSearchDate, t);

                // Hent første dag med sykemelding
                DateTime sykeMeldingDato = avvikService.FindDateOfNewestSykemeldingInPeriod(positionsIdList, startOfSearchDate, endOfSearchDate, t);

                //Sjekk to datoene for å finne minste datoen og sett parameteren til denne verdien
                if (egenmeldDato != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && sykeMeldingDato != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    retValue = egenmeldDato <= sykeMeldingDato ? egenmeldDato : sykeMeldingDato;
                else
                {
                    // When only one date is found, that one is returned. When neither is found,
                    // both assignments give the minimum value.
                    if (egenmeldDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                        retValue = sykeMeldingDato;
                    if (sykeMeldingDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                        retValue = egenmeldDato;
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);

                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                // The exit is traced in finally, so it is also logged after an exception.
                Log.TraceExit(retValue);

                if (transaction == null)
                    t.FinalizeTransaction();
            }

            return retValue;
        }

        /// <summary>
        ///     Methods to be used when you need to know when the sickleave started.
        /// </summary>
        /// <param name="ansattNr">The employees position ids </param>
        /// <param name="startDato">Date to search from</param>
        /// <param name="stoppDato">Date to search to</param>
        /// <param name="arbeidsgiverPeriode"></param>
        /// <param name="sluttDato">If true - Sick leave must have an end date (FravaerTilDato has to be inserted into db)</param>
        /// <returns>True if an end date for the sick leave was found</returns>
        public bool SyketilfelleHarSluttdato(List<long> ansattNr, DateTime startDato, DateTime stoppDato, int arbeidsgiverPeriode, out DateTime sluttDato)
        {
            return SyketilfelleHarSluttdato(ansattNr, startDato, stoppDato, arbeidsgiverPeriode, out sluttDato, null);
        }

        /// <summary>
        ///     Methods to be used when you need to know when the sickleave started.
        ///     
        ///     Traverses the period of time from start to end date and figures out where the egenmelding period ends for the sick period.
        ///     If there is no egenmelding in the period, it's because there is an egenmelding registration that didn't update the
        ///     regular hours to more than WanntIDKonstanter.CONST_GRUNNDATA_MIN_JOBBTIME.
        ///     In that case the egenmelding is still there, but we'll ignore it because we need a real registration to signify the sick period
        ///     end date.
        /// </summary>
        /// <param name="positionsIdList">The employees position ids </param>
        /// <param name="startDato">Date to search from</param>
        /// <param name="finalDateForSearch">Date to search to</param>
        /// <param name="employerPeriod">Length of astandard period before 'arbeidsgiverperioden'</param>
        /// <param name="sickLeaveEndDate">If true - Sick leave must have an end date (FravaerTilDato has to be inserted into db)</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>True if an end date for the sick leave was found</returns>
        internal bool SyketilfelleHarSluttdato(List<long> positionsIdList, DateTime startDato, DateTime finalDateForSearch, int employerPeriod, out DateTime sickLeaveEndDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsIdList, startDato, finalDateForSearch, employerPeriod);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            AvvikService avvikService = new AvvikService();
            RegistreringService registreringService = new RegistreringService();

            try
            {
                //Check if the current sickleave has an end date
                AnsattAvvikCargo avvikCargo = avvikService.HentAvvik(positionsIdList, startDato, t);
                bool hadBetweenAbsence = false;
                DateTime endDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

                if (avvikCargo != null)
                {
                    // An open absence, or one ending after the search limit, gives no end date.
                    if (avvikCargo.TilDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() || avvikCargo.TilDato > finalDateForSearch)
                    {
                        endDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                    }
                    else
                    {
                        // The window for a following absence is the employer period counted from
                        // the end date, with the end date as day 1. For example, an end on the
                        // 10th with 16 days searches the 11th to the 25th.
                        DateTime endOfEmployerPeriod = avvikCargo.TilDato.AddDays(employerPeriod - 1);
                        DateTime startDateForNextSearch = avvikCargo.TilDato.AddDays(1);

                        // find next date of absence
                        DateTime nextDateForAbsence = GetNextAbsenceDate(positionsIdList, startDateForNextSearch, endOfEmployerPeriod, t);

                        // if there is no next date of absence search for next sickleave
                        if (nextDateForAbsence == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                        {
                            // Without an absence inside the window, the search widens to a later
                            // sick leave up to the final search date.
                            nextDateForAbsence = FindNextSickLeaveInPeriod(positionsIdList, startDateForNextSearch, finalDateForSearch, t);

                            // if no more sickleave do not adjust the deadline
                            if (nextDateForAbsence == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                            {
                                endDate = avvikCargo.TilDato;
                                hadBetweenAbsence = true;
                            }
                            /* there is a new sickleave continue from there */
                            else
                            {
                                List<int> sickLeaveCodes = SickLeaveCodes(t);
                                DateTime prevSickleaveStartDate = WorkDayBetweenTwoSickLeaves(positionsIdList, nextDateForAbsence, sickLeaveCodes, t);
                                // The worked-day rule returning its own input means the later sick
                                // leave is not linked, so the incident ends on this absence's end
                                // date.
                                if (prevSickleaveStartDate == nextDateForAbsence)
                                {
                                    // workday between incidents - no modification of sickleaves
                                    endDate = avvikCargo.TilDato;
                                    hadBetweenAbsence = true;
                                }
                            }
                        }

                        if (!hadBetweenAbsence)
                        {
                            // The method recurses from the next linked absence, so the end date
                            // found is the end of the last absence in the chain.
                            hadBetweenAbsence = SyketilfelleHarSluttdato(positionsIdList, nextDateForAbsence, finalDateForSearch, employerPeriod, out endDate, t);
                        }
                    }
                }
                else // arbeidsgiver forlenget sykefravaer med det antall dager som er definert i UtStepperModell
                {
                    //Check for end date
                    DateTime? lastAffectingRegistration = NextRegistrationThatUpdatesRegularHours(positionsIdList, startDato.Date.AddDays(1), finalDateForSearch, t);
                    if (!lastAffectingRegistration.HasValue)
                    {
                        endDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                    }
                    else
                    {
                        DateTime firstDateInEmployerPeriod = lastAffectingRegistration.Value;
                        DateTime endDateForEmployerPeriod = GetEndDateForEmployerPeriod(lastAffectingRegistration.Value, finalDateForSearch, employerPeriod);
                        DateTime egenmeldDato = registreringService.FindDateOfNewestEgenmeldingInPeriod(positionsIdList, firstDateInEmployerPeriod, endDateForEmployerPeriod, t);
                        DateTime sykeMeldingDato = avvikService.FindDateOfNewestSykemeldingInPeriod(positionsIdList, firstDateInEmployerPeriod, endDateForEmployerPeriod, t);

                        if (egenmeldDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && sykeMeldingDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                        {
                            // The incident ends the day before that registration but never before
                            // its own start. For example, a start on the 5th and a registration on
                            // the 5th still ends on the 5th.
                            endDate = lastAffectingRegistration.Value.AddDays(-1);
                            endDate = endDate < startDato ? startDato : endDate;
                            hadBetweenAbsence = true;
                        }
                        else
                        {
                            // The later of the two dates is used as the next starting point. With
                            // one of them missing as the minimum value, the other is picked.
                            DateTime nextDateForAbsence = egenmeldDato >= sykeMeldingDato ? egenmeldDato : sykeMeldingDato;
                            hadBetweenAbsence = SyketilfelleHarSluttdato(positionsIdList, nextDateForAbsence, finalDateForSearch, employerPeriod, out endDate, t);
                        }
                    }
                }

                // The out value is the minimum value whenever the method returns false, except in
                // the recursive branches.
                sickLeaveEndDate = endDate;

                return hadBetweenAbsence;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);

                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        private DateTime? NextRegistrationThatUpdatesRegularHours(List<long> positionsIdList, DateTime start, DateTime end, ITransactionHelper transaction)
        {
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            DateTime iterator = start;
            DateTime? registrationsDateWithRegularHours = null;
            KorreksjonService correctionService = new KorreksjonService();
            RegistreringService registrationService = new RegistreringService();

            try
            {
                GeneriskIdOgCargoListe<int, FravaerskodeCargo> absenceCodes = GetAllAbsenceCodes(t);

                RegistreringCargo newestRegistration = null;
                bool hadActualRegularHours = false;

                // Each pass jumps to the day after the registration just examined, so the loop
                // always moves forward and ends at the end date or when no later registration
                // exists.
                while (!hadActualRegularHours && iterator <= end)
                {
                    try
                    {
                        newestRegistration = correctionService.HentNesteGjeldendeRegistreringIForholdtilDato(positionsIdList, iterator, t);
                    }
                    catch (DataNotFoundException)
                    {
                        // DataNotFoundException means no further registration exists, which is the
                        // normal end of the search.
                        break;
                    }

                    hadActualRegularHours = registrationService.IsInRegistrationForWorkTime(newestRegistration, absenceCodes, t);
                    // This is only reached with a registration, because a missing one breaks out
                    // of the loop above.
                    iterator = newestRegistration.RegistrationDate.AddDays(1);
                }

                if (hadActualRegularHours)
                {
                    registrationsDateWithRegularHours = newestRegistration.RegistrationDate;
                }

                return registrationsDateWithRegularHours;
            }
            catch (Exception)
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// If startDate + employerPeriod is after the stopDate return stopDate else startDate + employerPeriod
        /// </summary>
        /// <param name="firstDateInEmployerPeriod"></param>
        /// <param name="stopDate"></param>
        /// <param name="numberOfDaysInEmployerPeriod">Length of a standard period before the employers period</param>
        /// <returns>The specified end date for the employers period</returns>
        private DateTime GetEndDateForEmployerPeriod(DateTime firstDateInEmployerPeriod, DateTime stopDate, int numberOfDaysInEmployerPeriod)
        {
            DateTime employerEndPeriod = firstDateInEmployerPeriod.AddDays(numberOfDaysInEmployerPeriod - 1);
            // Day 1 is the first date, so 16 days from the 1st ends on the 16th, capped at the
            // stop date.
            return employerEndPeriod > stopDate ? stopDate : employerEndPeriod;
        }

        /// <summary>
        /// Find the date of the nearest sick leave registration or sick leave from startOfSearchDate to endOfSearchDate. 
        /// Search for employment and employer of the employee's position.
        /// </summary>
        /// <param name="positionsIdList">Position id of the employee</param>
        /// <param name="startDate">The date used as a base for searching for the next sick leave</param>
        /// <param name="endDate">The date to stop the search for the next sick leave</param>
        /// <returns>If a sick leave is found the given date is returned, else PublicConstants.DATETIME_MINVALUE_FOR_WINTID()</returns>
        public DateTime FindNextSickLeaveInPeriod(List<long> positionsIdList, DateTime startDate, DateTime endDate)
        {
            return FindNextSickLeaveInPeriod(positionsIdList, startDate, endDate, null);
        }

        /// <summary>
        /// Find the date of the nearest sick leave registration or sick leave from startOfSearchDate to endOfSearchDate. 
        /// Search for employment and employer of the employee's position.
        /// </summary>
        /// <param name="positionsIdList">Position id of the employee</param>
        /// <param name="startDate">The date used as a base for searching for the next sick leave</param>
        /// <param name="endDate">The date to stop the search for the next sick leave</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>If a sick leave is found the given date is returned, else PublicConstants.DATETIME_MINVALUE_FOR_WINTID()</returns>
        internal DateTime FindNextSickLeaveInPeriod(List<long> positionsIdList, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsIdList, startDate, endDate, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            AvvikService avvikService = new AvvikService();
            KorreksjonService korreksjonService = new KorreksjonService();

            DateTime retValue;
            try
            {
                // Hent første dag med syk
                DateTime sickAbsenceDate = avvikService.FindDateOfOldestSykemeldingInPeriod(positionsIdList, startDate, endDate, t);
                DateTime egenmeldingDate = PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();

                // The minimum value from the lookup means none. It is swapped for the maximum
                // value so that a found egenmelding wins the comparison.
                if (sickAbsenceDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    sickAbsenceDate = PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();

                // Hent første dag med gjeldende egenmelding
                RegistreringCargo newestRegistration = korreksjonService.HentNesteGjeldendeEgenmeldingIForholdtilDato(positionsIdList, startDate, t);
                // A null result, or an egenmelding after endDate, leaves the egenmelding date at
                // the maximum value.
                if (newestRegistration != null && newestRegistration.Dato <= endDate)
                    egenmeldingDate = newestRegistration.Dato;

                // Check dates and find the oldest one.
                retValue = sickAbsenceDate <= egenmeldingDate ? sickAbsenceDate : egenmeldingDate;
                // The maximum value here means neither was found, and it is returned as the
                // minimum value, which callers treat as "none".
                if (retValue == PublicConstants.DATETIME_MAXVALUE_FOR_WINTID())
                    retValue = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);

                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);

            return retValue;
        }

        public SyketilfelleCargo FindPreviousSyketilfelleByStartDate(int employeeId, DateTime startDate)
        {
            return FindPreviousSyketilfelleByStartDate(employeeId, startDate, null);
        }

        /// <summary>
        /// Find the syketilfelle cargo that has the startdate before the given startdate, or if there are two syketilfelle with the same startdate, then the syketilfelle with the lowest id...
        /// </summary>
        /// <param name="employeeId"></param>
        /// <param name="startDate"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        internal SyketilfelleCargo FindPreviousSyketilfelleByStartDate(int employeeId, DateTime startDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, startDate, transaction);

            SyketilfelleCargo retValue;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retValue = _sickLeaveSqlDb.FindPreviousSyketilfelleByStartDate(employeeId, startDate, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        /// <summary>
        ///     Gets all registrations which are defined as absence codes for sickleave.
        /// </summary>
        public List<int> ListAvvikskoderForSyketilfelle()
        {
            return ListAbsenceCodesForSickLeaveIncidents(null);
        }

        /// <summary>
        ///     Gets all registrations which are defined as absence codes for sickleave.
        /// </summary>
        /// <param name="transaction">Transaction container - Can be null</param>
        internal List<int> ListAbsenceCodesForSickLeaveIncidents(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            GrunndataService grunndataService = new GrunndataService();

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            List<int> retValue = new List<int>();

            try
            {
                retValue = _absenceCheckService.ListMultipleAbsenceCodes(AbsenceTableEnum.SickByDoctor, t);

                WtSystemCargo avvikSykeCargo = grunndataService.GetWtSystemValue(wtSystemNokkelEnum.avventende_syk_kode, t);
                // The extra code comes from the system value table. An absent entry or a value of
                // 0 adds nothing, and a non-numeric value throws from Convert.ToInt32.
                int avvikSykeKode = avvikSykeCargo == null ? 0 : Convert.ToInt32(avvikSykeCargo.Value);
                if (avvikSykeKode != 0)
                    retValue.Add(avvikSykeKode);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);

            return retValue;
        }

        public List<int> ListAbsenceCodesForSelfDeclaredSick()
        {
            return ListAbsenceCodesForSelfDeclaredSick(null);
        }

        internal List<int> ListAbsenceCodesForSelfDeclaredSick(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                List<int> retValue = _absenceCheckService.ListMultipleAbsenceCodes(AbsenceTableEnum.SelfDeclared, t);

                Log.TraceExit(retValue);

                return retValue;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        #endregion

        #region Syketilfelle frister

        public SyketilfelleIncidentCargo GetHistoricDeadlines(int employeeId, int syketilfelleId)
        {
            return GetHistoricDeadlines(employeeId, syketilfelleId, null);
        }

        /// <summary>
        /// Hent frister og notater til historiske syketilfeller
        /// </summary>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <param name="employeeId">Ansatt</param>
        /// <param name="incidentId">Syketilfelle</param>
        /// <remarks>
        ///     History lookup complicated to due lag. When summarizing frister we need to limit the historical frister to
        ///     those created at the discovery of the sickleave incident. The huge development laf will prevent this info from
        ///     being lost in the case of regative ferie or fravær which causes the sickleave frister to be deleted, so one day
        ///     we will be able to ignore the end-date of the incident and just pull all frister which where made at the start
        ///     of the incident. Note: THIS CAN NOT BE DONE UNTIL ALL FERIE/FRAVÆR REGISTRATIONS AT ANY POINT IN HISTORIK CAN
        ///     RECALCULATE THE SYKE INCIDENTS FRISTER.
        /// </remarks>
        internal SyketilfelleIncidentCargo GetHistoricDeadlines(int employeeId, int incidentId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, incidentId, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            SyketilfelleIncidentCargo retValue;

            try
            {
                SyketilfelleCargo incident = GetSickeaveIncident(incidentId, t);
                ValidateIncidentIdIsForEmployeeIdAndThrow(employeeId, incidentId, incident);

                retValue = _sickLeaveSqlDb.HentSyketilfelleFrister(incidentId, t);

                // Historic view: deadlines after the incident's end date are dropped. For an open
                // incident, SluttDato is the minimum value, so every deadline is dropped.
                IEnumerable<SyketilfelleFristCargo> frister = from d in retValue.SyketilfelleFrister
                                                              where d.FristDato <= incident.SluttDato
                                                              select d;

                // Reuses the sequence if it is already an array; otherwise it is evaluated once,
                // so the filter does not run twice.
                SyketilfelleFristCargo[] syketilfelleFristCargos = frister as SyketilfelleFristCargo[] ?? frister.ToArray();

                retValue.SyketilfelleFrister = syketilfelleFristCargos.ToList();
                retValue.Incident = incident;

                List<int> syketilfelleFristerId = syketilfelleFristCargos.Select(frist => frist.SyketilfelleFristerId).ToList();

                if (syketilfelleFristerId.Count > 0)
                {
                    retValue.HistoryNotes = _ansattLoggService.ListSickLeaveIncidentLog(employeeId, syketilfelleFristerId, t);
                }
                else
                {
                    // Unlike GetIncidentDeadlines, HistoryNotes is set to an empty list here when
                    // there are no deadlines.
                    retValue.HistoryNotes = new List<AnsattLoggCargo>();
                }
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);

            return retValue;
        }

        /// <summary>
        ///     Henter frister og notater til et syketilfelle
        /// </summary>
        /// <param name="employeeId">Ansatt</param>
        /// <param name="incidentId">Syketilfelle</param>
        /// <returns>returnerer SyketilfelleIncidentCargo med frister og datoer</returns>
        public SyketilfelleIncidentCargo HentSyketilfelleFrister(int employeeId, int incidentId)
        {
            return GetIncidentDeadlines(employeeId, incidentId, null);
        }

        /// <summary>
        /// Hent frister og notater til et syketilfelle
        /// </summary>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <param name="employeeId">Ansatt</param>
        /// <param name="incidentId"></param>
        /// <returns>returnerer SyketilfelleIncidentCargo med frister og datoer</returns>
        internal SyketilfelleIncidentCargo GetIncidentDeadlines(int employeeId, int incidentId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, incidentId, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            SyketilfelleIncidentCargo retValue;

            try
            {
                SyketilfelleCargo incident = GetSickeaveIncident(incidentId, t);
                ValidateIncidentIdIsForEmployeeIdAndThrow(employeeId, incidentId, incident);

                retValue = _sickLeaveSqlDb.HentSyketilfelleFrister(incidentId, t);

                List<int> syketilfelleFristerId = retValue.SyketilfelleFrister.Select(frist => frist.SyketilfelleFristerId).ToList();

                // HistoryNotes is left as returned by the data layer when the incident has no
                // deadlines.
                if (syketilfelleFristerId.Count > 0)
                {
                    retValue.HistoryNotes = _ansattLoggService.ListSickLeaveIncidentLog(employeeId, syketilfelleFristerId, t);
                }

                retValue.Incident = incident;
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);

            return retValue;
        }

        private static void ValidateIncidentIdIsForEmployeeIdAndThrow(int employeeId, int incidentId, SyketilfelleCargo incident)
        {
            // A missing incident also fails this test, because null is never equal to an int. The
            // message then reports "not found".
            if (incident?.EmployeeId != employeeId)
            {
                throw new WinTidApplicationException(incident == null ? $"Incident id {incidentId} not found." : $"Sick leave incident {incidentId} is for employeeId {incident.EmployeeId} but employeeId {employeeId} was passed in.");
            }
        }

        internal void EndIncident(int incidentId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(incidentId, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                List<int> id = new List<int> { incidentId };
                _sickLeaveSqlDb.AvsluttSyketilfeller(id, date, t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        ///     Modifies and ends the sick leave incident if specifed
        /// </summary>
        /// <param name="incidentDeadlineCargo">The incident to be modified</param>
        /// <param name="endIncident">true if the forecast should be ended, else false</param>
        public void EndreOgAvsluttSyketilfelle(SyketilfelleFristCargo incidentDeadlineCargo, bool endIncident)
        {
            ModifyAndEndIncident(incidentDeadlineCargo, endIncident, null);
        }

        /// <summary>
        ///     Modifies and ends the sick leave incident if specifed
        /// </summary>
        /// <param name="incidentDeadlineCargo">The incident deadline to be modified</param>
        /// <param name="endIncident">true if the forecast should be ended, else false</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        internal void ModifyAndEndIncident(SyketilfelleFristCargo incidentDeadlineCargo, bool endIncident, ITransactionHelper transaction)
        {
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // When registrating negative 100% sickness leave, the incident cannot be modified
                ModifyIncicentDeadlines(incidentDeadlineCargo, t);

                if (endIncident)
                {
                    // A manually ended incident is closed today, not on a date computed from
                    // absences.
                    EndIncident(incidentDeadlineCargo.SyketilfelleId, DateTime.Today, t);
                }
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        /// <summary>
        ///     Real modification deals with the edit fields
        /// </summary>
        /// <param name="incidentDeadlineCargo">Modified frist cargo</param>
        public void ModifyIncicentDeadlines(SyketilfelleFristCargo incidentDeadlineCargo)
        {
            ModifyIncicentDeadlines(incidentDeadlineCargo, null);
        }

        /// <summary>
        /// Deals with the edit fields
        /// </summary>
        /// <param name="incidentDeadlineCargo">Modified frist cargo</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        internal void ModifyIncicentDeadlines(SyketilfelleFristCargo incidentDeadlineCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(incidentDeadlineCargo, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                _sickLeaveSqlDb.HandleSyketilfelleFrist(incidentDeadlineCargo, t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        public SyketilfelleCargo GetSickeaveIncident(int incidentId)
        {
            return GetSickeaveIncident(incidentId, null);
        }

        /// <summary>
        ///     Henter egenskapene til et syketilfelle
        /// </summary>
        /// <param name="incidentId">Syketilfelleid</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>SyketilfelleCargo med datoer og AnsattNr</returns>
        internal SyketilfelleCargo GetSickeaveIncident(int incidentId, ITransactionHelper transaction)
        {
            Log.TraceEntry(incidentId, transaction);

            SyketilfelleCargo retValue;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retValue = _sickLeaveSqlDb.GetSickeaveIncident(incidentId, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);

            return retValue;
        }

        public SyketilfelleCargo FindSickLeaveIncident(int employeeId, DateTime startDate)
        {
            return FindSickLeaveIncident(employeeId, startDate, null);
        }

        /// <summary>
        /// Finds a sickleaveincident for the given employee with the given start date
        /// </summary>
        /// <param name="employeeId">employee to use</param>
        /// <param name="startDate">Startdato tp check for</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>SyketilfelleCargo with info on the sickleave, May return null</returns>
        internal SyketilfelleCargo FindSickLeaveIncident(int employeeId, DateTime startDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, startDate, transaction);

            SyketilfelleCargo retValue;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retValue = _sickLeaveSqlDb.FindSickleaveIncident(employeeId, startDate, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);

            return retValue;
        }

        /// <summary>
        /// Checks if an incident expired and reopens it. 
        /// </summary>
        /// <param name="employeeId">employeeId in question</param>
        /// <param name="date">the date the incident expired</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        internal void OpenIncidentIfItEndedOnDate(int employeeId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, date, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                SyketilfelleCargo syketilfelleCargo = FindIncidentThatEndsOnDate(employeeId, date, t);

                if (syketilfelleCargo != null)
                {
                    // The stored deadlines are kept, and they are written back only when there is
                    // at least one.
                    List<SyketilfelleFristCargo> newDeadlines = ReopenIncident(syketilfelleCargo.EmployeeId, syketilfelleCargo.SyketilfelleId, syketilfelleCargo.StartDato, t);

                    if (newDeadlines.Count > 0)
                        RestoreSickleaveDeadlines(employeeId, syketilfelleCargo.SyketilfelleId, newDeadlines, t);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        public SyketilfelleCargo FindIncidentThatEndsOnDate(int employeeId, DateTime dato)
        {
            return FindIncidentThatEndsOnDate(employeeId, dato, null);
        }

        /// <summary>
        /// Find the incident that ends on the specified date.
        /// </summary>
        /// <param name="employeeId">The employee's Id</param>
        /// <param name="dato">End date for the sick leave incident</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        internal SyketilfelleCargo FindIncidentThatEndsOnDate(int employeeId, DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, dato, transaction);

            SyketilfelleCargo retValue;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retValue = _sickLeaveSqlDb.FindSykeTilfelleThatEndsOnDate(employeeId, dato, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);

            return retValue;
        }

        /// <summary>
        ///     The employee changes the sickleave to another sickleave, check deadlines and notice
        ///     ansattId and must be specified in the SyketilfelleCargo for this method to work
        /// </summary>
        /// <param name="employeeId">The ID of the employee</param>
        /// <param name="positionsIdList">The employees position ids </param>
        /// <param name="newStartDate">The new date of the sickleave</param>
        /// <param name="originalFromDate">The current startdate of the sickleave</param>
        /// <param name="absenceCode">The absence code field</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        [Log]
        private void ForwardFromDateSickLeaveIncident(int employeeId, List<long> positionsIdList, DateTime newStartDate, DateTime originalFromDate, int absenceCode, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                SyketilfelleCargo originalSickLeaveIncidentCargo = FindSickLeaveIncident(employeeId, originalFromDate, t);

                if (originalSickLeaveIncidentCargo == null)
                {
                    EarlierFravaerExistsWithinUnbrokenKarens(positionsIdList, newStartDate, SickLeaveCodes(t), out DateTime earlierFravaer, t);

                    // Only an absence that starts its own chain moves the incident. A start linked
                    // to an earlier absence needs no change here.
                    if(earlierFravaer == newStartDate)
                    { 
                        // either end the old incident or modify the end date of the previous sick leave on the old absence dato's
                        SyketilfelleCargo closedOldSickLeaveIncidentCargo = FindClosedSyketilfelleThatStartsBeforeAndEndsOnOrAfterDate(employeeId, originalFromDate, t);
                        if (closedOldSickLeaveIncidentCargo != null)
                        {
                            // The return value is ignored, so the old incident may be ended on the
                            // minimum value when no end date is found.
                            SyketilfelleHarSluttdato(positionsIdList, closedOldSickLeaveIncidentCargo.StartDato, originalFromDate, AbsenceCheckCodes(t).EmployerPeriod, out DateTime newEndDate, t);
                            EndIncident(closedOldSickLeaveIncidentCargo.SyketilfelleId, newEndDate, t);
                        }
                        else
                        {
                            SyketilfelleCargo previousSickLeaveIncidentCargo = FindPreviousSyketilfelleByStartDate(employeeId, originalFromDate, t);
                            if (previousSickLeaveIncidentCargo != null && SyketilfelleHarSluttdato(positionsIdList, previousSickLeaveIncidentCargo.StartDato, originalFromDate, AbsenceCheckCodes(t).EmployerPeriod, out DateTime newEndDate, t))
                            {
                                // The previous incident is cut at the new end date, and notes and
                                // deadlines after that date are deleted.
                                ModifySickleaveIncidentWithDedlinesAndNotes(new DateTimeInterval(previousSickLeaveIncidentCargo.StartDato, newEndDate), previousSickLeaveIncidentCargo.SyketilfelleId, t);
                            }
                        }

                        SyketilfelleCargo newSickLeaveIncidentCargo = new SyketilfelleCargo { EmployeeId = employeeId, StartDato = newStartDate };
                        LagreSyketilfelle(newSickLeaveIncidentCargo, positionsIdList, t);
                    }
                }
                else
                {
                    // update the current sick leave with a new fromDate with deadlines
                    List<SyketilfelleFristCargo> modifiedDeadlines = ReopenIncident(employeeId, originalSickLeaveIncidentCargo.SyketilfelleId, newStartDate, true, t);
                    RestoreSickleaveDeadlines(employeeId, originalSickLeaveIncidentCargo.SyketilfelleId, modifiedDeadlines, t);
                }
            });
        }

        /// <summary>
        /// Check whether there is changes in egenmelding or sick leave
        /// </summary>
        /// <param name="oldAbsence">The original absence</param>
        /// <param name="newAbsence">The new absence to compare with</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>boolean if any changes is made to the egenmelding or sick leave</returns>
        internal bool AbsenceCodeChanged(AnsattAvvikCargo oldAbsence, AnsattAvvikCargo newAbsence, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAbsence, newAbsence, transaction);

            // Defaults to true, and it is false only when the new code is not a sick leave code
            // and the incident was deleted.
            bool changed = true;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                List<int> sickLeaveCodes = SickLeaveCodes(t);

                EmployeeService employeeService = new EmployeeService();
                int employeeId = employeeService.GetEmployeeIdFromPositionId(oldAbsence.AnsattNr, t);
                List<long> positionsIdList = employeeService.GetEmployee(employeeId, t).AllPositions.Select(d => d.PositionId).ToList();

                // absence was recalculated to an los absence code
                if (!sickLeaveCodes.Contains(newAbsence.AvvikNr))
                {
                    DeleteIncident(employeeId, positionsIdList, oldAbsence.FraDato, t);
                    changed = false;
                }
                // absence was recalculated to a sick leave absence and a new incident should be created
                else if (sickLeaveCodes.Contains(newAbsence.AvvikNr) && !sickLeaveCodes.Contains(oldAbsence.AvvikNr))
                {
                    SyketilfelleCargo syketilfelleCargo = new SyketilfelleCargo { EmployeeId = employeeId, StartDato = newAbsence.FraDato };
                    LagreSyketilfelle(syketilfelleCargo, positionsIdList, t);
                }
            }
            catch
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(changed);

            return changed;
        }

        /// <summary>
        /// Update a sickleave incident with deadlines and autolog after a change in an egenmelding or sykemelding
        /// </summary>
        /// <param name="oldAbsence">Absence data before change</param>
        /// <param name="newAbsence">Absence data after change</param>
        public void AdjustSickleaveIncidentWhenUpdatingAbsence(AnsattAvvikCargo oldAbsence, AnsattAvvikCargo newAbsence)
        {
            AdjustSickleaveIncidentWhenUpdatingAbsence(oldAbsence, newAbsence, null);
        }

        /// <summary>
        /// Update a sickleave incident with deadlines and autolog after a change in an egenmelding or sykemelding
        /// </summary>
        /// <param name="oldAbsence">Absence data before change</param>
        /// <param name="newAbsence">Absence data after change</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        internal void AdjustSickleaveIncidentWhenUpdatingAbsence(AnsattAvvikCargo oldAbsence, AnsattAvvikCargo newAbsence, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAbsence, newAbsence, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                EmployeeService employeeService = new EmployeeService();
                int employeeId = employeeService.GetEmployeeIdFromPositionId(oldAbsence.AnsattNr, t);
                List<long> positionsIdList = employeeService.GetEmployee(employeeId, t).AllPositions.Select(d => d.PositionId).ToList();

                // Computed before the code check, because every branch below uses the chain start
                // of the new absence.
                EarlierFravaerExistsWithinUnbrokenKarens(positionsIdList, newAbsence.FraDato, SickLeaveCodes(t), out DateTime earlierFravaer, t);

                // only process this if the endring involves a change of absence code
                if (AbsenceCodeChanged(oldAbsence, newAbsence, t))
                {
                    int closedOldSyketilfelleIncidentId = HentSyketilfelleId(employeeId, oldAbsence.FraDato, t);

                    // changing to and earlier date then the origined fraDato
                    if (newAbsence.FraDato < oldAbsence.FraDato)
                    {
                        // The new start begins its own chain, so the old incident is reopened from
                        // it or a new one is created.
                        if (earlierFravaer == newAbsence.FraDato)
                        {
                            // if there's already an incident for the earlier fromdate, definately reopen
                            if (closedOldSyketilfelleIncidentId > 0)
                            {
                                List<SyketilfelleFristCargo> modifiedDeadlines = ReopenIncident(employeeId, closedOldSyketilfelleIncidentId, earlierFravaer, true, t);
                                RestoreSickleaveDeadlines(employeeId, closedOldSyketilfelleIncidentId, modifiedDeadlines, t);
                            }
                            else
                            {
                                SyketilfelleCargo insertCargo = new SyketilfelleCargo { EmployeeId = employeeId, StartDato = earlierFravaer };
                                LagreSyketilfelle(insertCargo, positionsIdList, t);
                            }
                        }
                        else
                        {
                            // delete the old incident's deadlines
                            DeleteTheIncidentDeadlinesByEmployeeAndDate(employeeId, oldAbsence.FraDato, t);

                            // reopen the new incident
                            int newSyketilfelleIncidentId = HentSyketilfelleId(employeeId, earlierFravaer, t);

                            // only send incidentId if insert not successful otherwise reopen incident -> send deadlines to Autolog
                            if (newSyketilfelleIncidentId > 0)
                            {
                                List<SyketilfelleFristCargo> modifiedDeadlines = ReopenIncident(employeeId, newSyketilfelleIncidentId, earlierFravaer, t);
                                RestoreSickleaveDeadlines(employeeId, newSyketilfelleIncidentId, modifiedDeadlines, t);
                            }
                            else
                            {
                                SyketilfelleCargo insertCargo = new SyketilfelleCargo { EmployeeId = employeeId, StartDato = earlierFravaer };
                                LagreSyketilfelle(insertCargo, positionsIdList, t);
                            }
                        }
                    }

                    // changing to a later start-date
                    if (newAbsence.FraDato > oldAbsence.FraDato)
                    {
                        ForwardFromDateSickLeaveIncident(employeeId, positionsIdList, newAbsence.FraDato, oldAbsence.FraDato, newAbsence.AvvikNr, t);
                    }

                    // changing to a later end-date
                    if (newAbsence.TilDato > oldAbsence.TilDato)
                    {
                        ForwardToDateSickLeaveAbsence(employeeId, positionsIdList, newAbsence.TilDato, earlierFravaer, t);
                    }

                    // changing to an earlier end-date
                    if (newAbsence.TilDato < oldAbsence.TilDato)
                    {
                        BackdateToDateSickLeaveAbsence(employeeId, positionsIdList, oldAbsence.TilDato, newAbsence.TilDato, earlierFravaer, newAbsence.AvvikNr, t);
                    }
                }
            }
            catch
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// List frister for syketilfelle
        /// </summary>
        /// <param name="syketilfelleId">ref at brytningsdatabasen</param>
        /// <returns>list of frister</returns>
        public List<SyketilfelleFristCargo> ListFristerForSyketilfelle(int syketilfelleId)
        {
            return ListFristerForSyketilfelle(syketilfelleId, null);
        }

        /// <summary>
        /// List frister for syketilfelle
        /// </summary>
        /// <param name="syketilfelleId">ref at brytningsdatabasen</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        /// <returns>list of frister</returns>
        internal List<SyketilfelleFristCargo> ListFristerForSyketilfelle(int syketilfelleId, ITransactionHelper transaction)
        {
            Log.TraceEntry(syketilfelleId, transaction);

            List<SyketilfelleFristCargo> retValue;

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                retValue = _sickLeaveSqlDb.ListFristerForSyketilfelle(syketilfelleId, t);
            }
            catch
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        #endregion

        /// <summary>
        /// Update an existing sickleave incidens with either new dates or new statuses
        /// </summary>
        /// <param name="employeeId">The ID of the employee</param>
        /// <param name="positionsIdList">The employees position ids </param>
        /// <param name="modifiedAbsenceToDate">Date to set as the new date</param>
        /// <param name="absenceStartDate">the old start date</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        [Log]
        private void ForwardToDateSickLeaveAbsence(int employeeId, List<long> positionsIdList, DateTime modifiedAbsenceToDate, DateTime absenceStartDate, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // set up the new searchdate to the latest belonging to the current incidents period
                DateTime dateForSearchingIncident = modifiedAbsenceToDate.AddDays(AbsenceCheckCodes(t).EmployerPeriod);

                // find the next sick leave incident
                DateTime nextDateForAbsence = FindNextSickLeaveInPeriod(positionsIdList, modifiedAbsenceToDate, dateForSearchingIncident, t);

                int syketilfelleId = HentSyketilfelleId(employeeId, absenceStartDate, t);

                // If there's already a sickleave, incorporate the two and recalculate the quantities of days
                if (nextDateForAbsence != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && HentSyketilfelleId(employeeId, nextDateForAbsence, t) != 0)
                {
                    // delete the second incidents deadlines - this is removed regardless of endDate now as this is all internal fiddeling
                    DeleteTheIncidentDeadlinesByEmployeeAndDate(employeeId, nextDateForAbsence, t);
                }

                if (syketilfelleId == 0)
                {
                    SyketilfelleCargo syketilfelleCargo = new SyketilfelleCargo { EmployeeId = employeeId, StartDato = absenceStartDate };
                    LagreSyketilfelle(syketilfelleCargo, positionsIdList, t);
                }
                else if (GetSickeaveIncident(syketilfelleId, t).SluttDato != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                {
                    // Reopen the syketilfelle - this goes for already existing incidents not only for inserted ones which will not have an end date
                    List<SyketilfelleFristCargo> modifiedDeadlines = ReopenIncident(employeeId, syketilfelleId, absenceStartDate, t);
                    RestoreSickleaveDeadlines(employeeId, syketilfelleId, modifiedDeadlines, t);
                }
            });
        }

        /// <summary>
        /// Update an existing sickleave incidens with either new dates or new statuses
        /// </summary>
        /// <param name="employeeId">The ID of the employee</param>
        /// <param name="positionsIdList">The employees position ids </param>
        /// <param name="originalAbsenceToDate">Original toDate of the absence</param>
        /// <param name="newAbsenceToDate">new toDate of the absence in question - we don't need any intervals for single dates</param>
        /// <param name="absenceStartDate">the old start date</param>
        /// <param name="absenceCode">The affected absence code</param>
        /// <param name="transaction">Transaction container - Can be null</param>
        private void BackdateToDateSickLeaveAbsence(int employeeId, List<long> positionsIdList, DateTime originalAbsenceToDate, DateTime newAbsenceToDate, DateTime absenceStartDate, int absenceCode, ITransactionHelper transaction)
        {
            Log.TraceEntry(originalAbsenceToDate, newAbsenceToDate, absenceStartDate, absenceCode, transaction);

            // set up the interval inside of which to try and find the syke incident
            DateTime dateForSearchingIncident = originalAbsenceToDate.AddDays(AbsenceCheckCodes(transaction).EmployerPeriod);
            DateTime sickLeaveIncidentFoundWithOriginalDate = FindNextSickLeaveInPeriod(positionsIdList, originalAbsenceToDate, dateForSearchingIncident, transaction);

            dateForSearchingIncident = newAbsenceToDate.AddDays(AbsenceCheckCodes(transaction).EmployerPeriod);
            DateTime nextDateForAbsence = FindNextSickLeaveInPeriod(positionsIdList, newAbsenceToDate, dateForSearchingIncident, transaction);

            // If no incident was found OR the datouret was closed, delete the existing incident
            //   and restore it with an end date with an updated number of days and an updated
            //   last deadline date.
            if (sickLeaveIncidentFoundWithOriginalDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
            {
                // is there an alrready registered sickleave incident? close it unless it's closed already
                int syketilfelleId = HentSyketilfelleId(employeeId, absenceStartDate, transaction);
                if (syketilfelleId != 0 && !GetSickeaveIncident(syketilfelleId, transaction).Avsluttet)
                {
                    EndIncident(syketilfelleId, newAbsenceToDate, transaction);
                }
            }
            // If incident was found and there's no next incident after the new absencedato
            else if (nextDateForAbsence == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
            {
                // close the incident
                int syketilfelleId = HentSyketilfelleId(employeeId, absenceStartDate, transaction);
                if (syketilfelleId != 0)
                {
                    SyketilfelleCargo syketilfelleCargo = GetSickeaveIncident(syketilfelleId, transaction);
                    // The incident is cut at the new end date, and deadlines and notes after it
                    // are deleted.
                    ModifySickleaveIncidentWithDedlinesAndNotes(new DateTimeInterval(syketilfelleCargo.StartDato, newAbsenceToDate), syketilfelleId, transaction);
                }

                // insert new incident with deadlines
                if (HentSyketilfelleId(employeeId, sickLeaveIncidentFoundWithOriginalDate, transaction) == 0)
                {
                    SyketilfelleCargo syketilfelleCargo = new SyketilfelleCargo { EmployeeId = employeeId, StartDato = sickLeaveIncidentFoundWithOriginalDate };
                    LagreSyketilfelle(syketilfelleCargo, positionsIdList, transaction);
                }
            }
            // Otherwise: Reopen the existing incident
            else
            {
                // please note that this is a chain-modification - e.g. we won't be checking single incidents as this
                // would break the formulae

                // incident found with original date - delete SYKEPERIODE
                DeleteTheIncidentDeadlinesByEmployeeAndDate(employeeId, nextDateForAbsence, transaction);

                // is there an alrready registered sickleave incident? close it unless it's closed already
                int syketilfelleId = HentSyketilfelleId(employeeId, absenceStartDate, transaction);
                if (syketilfelleId != 0 && !GetSickeaveIncident(syketilfelleId, transaction).Avsluttet)
                {
                    EndIncident(syketilfelleId, newAbsenceToDate, transaction);
                }
            }

            Log.TraceExit();
        }

        #endregion

        private GeneriskIdOgCargoListe<int, FravaerskodeCargo> GetAllAbsenceCodes(ITransactionHelper transaction)
        {
            FravaerskodeService absenceCodeService = new FravaerskodeService();

            // Cached for the lifetime of the instance, and never refreshed.
            if (_allAbsenceCodes == null)
                _allAbsenceCodes = absenceCodeService.ListAbsenceCode(transaction);

            return _allAbsenceCodes;
        }

        private void ModifySickleaveIncidentWithDedlinesAndNotes(DateTimeInterval sickleaveDates, int syketilfelleId, ITransactionHelper t)
        {
            // Dates are set first, then notes after the end date are deleted, then deadlines.
            // Notes reference deadlines, so they go before the deadlines.
            _sickLeaveSqlDb.EndreSyketilfelleSetDates(sickleaveDates.Start, sickleaveDates.End, syketilfelleId, t);
            _ansattLoggService.DeleteDeadlineNotesAfterIncidentEnd(syketilfelleId, sickleaveDates.End, t);
            _sickLeaveSqlDb.DeleteDeadlinesAfterIncidentEnd(syketilfelleId, sickleaveDates.End, t);
        }
    }
}
