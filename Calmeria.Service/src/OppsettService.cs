/*
 * Serves setup data at the service layer: application and project setups, employee status setups
 * and their per-employee assignments, extras jobs for a position and the SykSverige data. Most
 * public methods are thin overloads that pass a null transaction on to an internal overload taking
 * an ITransactionHelper. The internal overloads that do the work get a transaction object from
 * DataHelper.GetTransactionObject, call OppsettSqlDB and log entry, exit and failures. When the
 * caller passed no transaction, the method owns the one it got: it aborts it on an exception and
 * finalizes it in finally. A transaction supplied by the caller is left for the caller to close,
 * so composite operations such as status synchronization can run all their steps on one shared
 * transaction.
 */
using SupportLibrary.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.DataAccess;
using Calmeria.DataAccess.Konfigurasjon;
using Calmeria.Service.AML;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using Calmeria.Service.ShiftPlan;
using SupportLibrary.Extensions;
using Calmeria.Cargo.Jobb;
using Calmeria.Resources;
using SupportLibrary.Exceptions;

namespace Calmeria.Service
{
    /// <summary>
    /// Servicelaget for oppsett
    /// </summary>
    public partial class OppsettService : AbstractService
    {

        /// <summary>
        /// Not readonly because the EmployeeService property below assigns it on first use.
        /// </summary>
        private EmployeeService _employeeService;
        private readonly GrunndataService _commonDataService;
        private readonly PeriodService _periodService;
        private readonly ShiftPlanService _shiftPlanService;
        private readonly OppsettSqlDB _setupSqlDb;
        private readonly GeneriskOppsettSqlDB _genericSetupSqlDb;
        private readonly AMLService _amlService;
        private readonly AuditLogService _auditLogService;
        /// <summary>
        /// Builds the EmployeeService lazily on first access, so constructing this service does not
        /// build one. GetExtrasJobs reaches it through this property, never through the field
        /// directly.
        /// </summary>
        private EmployeeService EmployeeService => _employeeService ?? (_employeeService = new EmployeeService());

        /// <summary>
        /// Builds every collaborator eagerly, except EmployeeService, so each OppsettService
        /// carries its own set of service and data-access instances.
        /// </summary>
        public OppsettService()
        {
            Log.TraceEntry();
            Log.TraceExit();
            _periodService = new PeriodService();
            _commonDataService = new GrunndataService();
            _shiftPlanService = new ShiftPlanService();
            _setupSqlDb = new OppsettSqlDB();
            _genericSetupSqlDb = new GeneriskOppsettSqlDB();
            _amlService = new AMLService();
            _auditLogService = new AuditLogService();
        }

        #region Application Setup


        /// <summary>
        /// Hent applikasjonsoppsett for angitt stillingsId
        /// </summary>
        /// <param name="positionId"></param>
        /// <returns></returns>
        public ApplikasjonOppsettCargo HentApplikasjonOppsett(long positionId)
        {
            // Forwards with a null transaction, so the two-argument overload is responsible for
            // its own transaction.
            return HentApplikasjonOppsett(positionId, null);
        }

        /// <summary>
        /// Hent applikasjonsoppsett for angitt stilling
        /// </summary>
        /// <param name="employeePositionCargo"></param>
        /// <returns></returns>
        public ApplikasjonOppsettCargo HentApplikasjonOppsett(EmployeePositionCargo employeePositionCargo)
        {
            return HentApplikasjonOppsett(employeePositionCargo, null);
        }


        public GeneriskIdOgVerdiListe<int, string> ListApplicationSetup()
        {
            return ListApplicationSetup(null);
        }


        /// <summary>
        /// Transaction pattern shared by the methods below: t is the caller's transaction or one
        /// from DataHelper. Only when transaction is null does this method abort t on failure and
        /// finalize it afterwards. The exception is always rethrown after logging.
        /// </summary>
        internal GeneriskIdOgVerdiListe<int, string> ListApplicationSetup(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = _setupSqlDb.ListApplicationSetup(t);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("List Application Setup", ex);
                // Aborts only a transaction this call owns. A caller-supplied transaction stays
                // open so the caller decides its outcome.
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                // Runs on success and on failure, after Abort in the failure case. It is skipped
                // for a caller-supplied transaction so that the caller can keep using it.
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public ApplikasjonOppsettCargo GetApplicationSetupById(int setupId)
        {
            // Goes through the dictionary lookup with a one-element list. When the id is not
            // found, FirstOrDefault yields a default KeyValuePair, so the result is the default of
            // ApplikasjonOppsettCargo rather than an exception.
            return ListApplicationSetupsById(new List<int> { setupId }).FirstOrDefault().Value;
        }

        public Dictionary<int, ApplikasjonOppsettCargo> ListApplicationSetupsById(List<int> setupIdList)
        {
            return ListApplicationSetupsById(setupIdList, null);
        }

        /// <summary>
        /// Returns setups keyed by id, as built by the data layer.
        /// </summary>
        internal Dictionary<int, ApplikasjonOppsettCargo> ListApplicationSetupsById(List<int> setupIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(setupIdList, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            // Pre-set so that an empty id list returns an empty dictionary without a query.
            var result = new Dictionary<int, ApplikasjonOppsettCargo>();

            try
            {
                // setupIdList must not be null, because Count is read directly. Example: an empty
                // list skips the database and returns the empty dictionary created above.
                if (setupIdList.Count > 0)
                {
                    result = _setupSqlDb.ListApplicationSetupsById(setupIdList, t);
                }

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing application setups by id", ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public Dictionary<int, ProsjektOppsettCargo> ListProjectSetupsById(List<int> setupIdList)
        {
            return ListProjectSetupsById(setupIdList, null);
        }

        public ProsjektOppsettCargo GetProjectSetupById(int setupId)
        {
            return GetProjectSetupById(setupId, null);
        }

        /// <summary>
        /// Reuses the list lookup in the caller's transaction. Values.FirstOrDefault gives the
        /// default value when the id matches nothing.
        /// </summary>
        internal ProsjektOppsettCargo GetProjectSetupById(int setupId, ITransactionHelper transaction)
        {
            return ListProjectSetupsById(new List<int> { setupId }, transaction).Values.FirstOrDefault();
        }

        /// <summary>
        /// Unlike the application-setup lookup, this one tolerates a null list as well as an empty
        /// one and returns an empty dictionary for both.
        /// </summary>
        internal Dictionary<int, ProsjektOppsettCargo> ListProjectSetupsById(List<int> setupIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(setupIdList, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = new Dictionary<int, ProsjektOppsettCargo>();

                // Returns before touching the database. The finally block still finalizes an owned
                // transaction even though nothing was queried.
                if (setupIdList.IsNullOrEmpty())
                {
                    Log.TraceExit(result);
                    return result;
                }

                result = _setupSqlDb.ListProjectSetupsById(setupIdList, t);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing project setups by id", ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public EmployeeStatusSetup GetEmployeeStatusSetupById(int setupId)
        {
            // Wraps the id in a one-element list and takes the first match. When no setup has that
            // id, the result is the default value instead of an exception.
            return ListEmployeeStatusSetupsById(new List<int> { setupId }).FirstOrDefault();
        }

        public List<EmployeeStatusSetup> ListAllEmployeeStatusSetups()
        {
            // Passes null as the id list. The "all setups" result depends on how the data layer
            // reads a null list.
            return ListEmployeeStatusSetupsById(null);
        }

        public List<EmployeeStatusSetup> ListEmployeeStatusSetupsById(List<int> setupIds)
        {
            return ListEmployeeStatusSetupsById(setupIds, null);
        }

        internal List<EmployeeStatusSetup> ListEmployeeStatusSetupsById(List<int> setupIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(setupIds, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = _setupSqlDb.ListEmployeeStatusSetupsById(setupIds, t);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing employee status setups by id", ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public List<EmployeeStatusItem> ListEmployeeStatusesForEmployee(int employeeId)
        {
            // A single employee is looked up as a one-element list through the same list-or-all
            // query.
            return ListEmployeeStatusesForEmployeesInListOrAll(new List<int> { employeeId }, null);
        }

        public List<EmployeeStatusItem> ListEmployeeStatusesForAllEmployees()
        {
            // A null employee list is the value this "all employees" call relies on.
            return ListEmployeeStatusesForEmployeesInListOrAll(null, null);
        }

        public List<EmployeeStatusItem> ListEmployeeStatusesForEmployeesInListOrAll(List<int> employeeIds)
        {
            return ListEmployeeStatusesForEmployeesInListOrAll(employeeIds, null);
        }

        /// <summary>
        /// Returns status assignments for the listed employees. ValidateEmployeeStatusSetup and
        /// UpdateEmployeeStatusesFromList call sibling methods in their own transaction, so those
        /// reads see earlier uncommitted changes in it.
        /// </summary>
        internal List<EmployeeStatusItem> ListEmployeeStatusesForEmployeesInListOrAll(List<int> employeeIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeIds, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = _setupSqlDb.ListEmployeeStatusesForEmployeesInListOrAll(employeeIds, t);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing employee statuses for employee", ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public List<EmployeeStatusSetup> ListEmployeeStatusSetupsMini()
        {
            return ListEmployeeStatusSetupsMini(null);
        }

        /// <summary>
        /// Called by ValidateEmployeeStatusSetup with the save's transaction to get the names used
        /// for the duplicate check.
        /// </summary>
        internal List<EmployeeStatusSetup> ListEmployeeStatusSetupsMini(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = _setupSqlDb.ListEmployeeStatusSetupsMini(t);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing employee status setups mini", ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public int SaveEmployeeStatusSetup(EmployeeStatusSetup cargo)
        {
            return SaveEmployeeStatusSetup(cargo, null);
        }

        /// <summary>
        /// Validates, then inserts or updates depending on StatusId. The caller's cargo is
        /// modified: after an insert its StatusId holds the new id. Example: a cargo with StatusId
        /// -1 whose insert returns 12 leaves cargo.StatusId at 12 and returns 12. An update returns
        /// the id the cargo already had.
        /// </summary>
        internal int SaveEmployeeStatusSetup(EmployeeStatusSetup cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Runs inside the same transaction as the write. A ValidationException therefore
                // also reaches the catch block and aborts an owned transaction.
                ValidateEmployeeStatusSetup(cargo, t);

                // -1 marks a setup that has not been stored yet. Any other value is treated as an
                // existing row to update.
                if (cargo.StatusId == -1)
                {
                    cargo.StatusId = _setupSqlDb.SaveNewEmployeeStatusSetup(cargo, t);
                }
                else
                {
                    _setupSqlDb.UpdateEmployeeStatusSetup(cargo, t);
                }

                Log.TraceExit(cargo.StatusId);
                return cargo.StatusId;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure saving employee status setup", ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Enforces two rules before saving: the name must be non-blank and at most 80 characters,
        /// and no other setup may have the same name once both are trimmed and lower-cased.
        /// </summary>
        private void ValidateEmployeeStatusSetup(EmployeeStatusSetup cargo, ITransactionHelper t)
        {
            // Length is measured on the untrimmed name, so leading and trailing spaces count
            // toward the 80. Example: 79 letters plus two spaces is rejected even though the
            // trimmed name would fit.
            if (string.IsNullOrWhiteSpace(cargo.StatusName) || cargo.StatusName.Length > 80)
            {
                throw new ValidationException(WinTid.EmployeeStatus + " " + WinTid.Name + " - " + string.Format(WinTid.ValueMustBeBetween.ToLowerInvariant(), 1, 80));
            }

            // Read in the caller's transaction so the check sees setups saved earlier in the same
            // unit of work.
            var existingSetups = ListEmployeeStatusSetupsMini(t);
            var sanitizedName = cargo.StatusName.Trim().ToLowerInvariant();

            // A setup's own row is excluded by id, so re-saving a setup or only changing the case
            // of its name passes. Example: renaming setup 5 from "Sick" to "sick " is allowed, but
            // naming setup 7 "SICK" while setup 5 is "Sick" is rejected. A new setup (StatusId -1)
            // is compared against every row whose id is not -1.
            if (existingSetups.Any(x => x.StatusId != cargo.StatusId && x.StatusName.Trim().ToLowerInvariant() == sanitizedName))
            {
                throw new ValidationException(WinTid.EmployeeStatus + " " + WinTid.NameAlreadyInUse.ToLowerInvariant());
            }
        }

        public void UpdateEmployeeStatusesFromList(int employeeId, List<int> statusIds)
        {
            UpdateEmployeeStatusesFromList(employeeId, statusIds, null);
        }

        /// <summary>
        /// Makes the employee's assigned statuses match statusIds exactly. Example: current {1, 2,
        /// 3} and desired {2, 4} delete 1 and 3, insert 4 and leave 2 untouched. An empty statusIds
        /// removes every assignment. statusIds must not be null, because Contains is called on it.
        /// </summary>
        internal void UpdateEmployeeStatusesFromList(int employeeId, List<int> statusIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, statusIds, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Passes t, not transaction, to the nested calls so that they neither abort nor
                // finalize it. The outer call stays the only owner, and one failure aborts the
                // whole synchronization.
                var currentStatuses = ListEmployeeStatusesForEmployeesInListOrAll(new List<int> { employeeId }, t);

                // Deletion runs before insertion, and only when at least one assignment is no
                // longer wanted, which avoids a needless delete call.
                var statusesToRemove = currentStatuses.Where(x => !statusIds.Contains(x.StatusId)).ToList();
                if (statusesToRemove.Count > 0)
                {
                    DeleteEmployeeStatusesInList(employeeId, statusesToRemove.Select(x => x.StatusId).ToList(), t);
                }

                // currentStatuses is the snapshot taken before the delete and is not refreshed. If
                // an id not yet assigned appears twice in statusIds, each occurrence leads to its
                // own insert.
                statusIds.Where(x => !currentStatuses.Any(y => y.StatusId == x)).ToList()
                    .ForEach(x => SaveNewEmployeeStatus(new EmployeeStatusItem(employeeId, x), t));

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure updating employee status states from list", ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public void DeleteEmployeeStatusesInList(int employeeId, List<int> statusIds)
        {
            DeleteEmployeeStatusesInList(employeeId, statusIds, null);
        }

        /// <summary>
        /// Passes null as the status list to remove all of the employee's assignments. The name t
        /// notwithstanding, a null value here makes the delete own its transaction.
        /// </summary>
        internal void DeleteAllEmployeeStatusData(int employeeId, ITransactionHelper t)
        {
            DeleteEmployeeStatusesInList(employeeId, null, t);
        }

        /// <summary>
        /// A non-null statusIds removes only those assignments for the employee.
        /// DeleteAllEmployeeStatusData passes null to cover every assignment.
        /// </summary>
        internal void DeleteEmployeeStatusesInList(int employeeId, List<int> statusIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, statusIds, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _setupSqlDb.DeleteEmployeeStatusAssignmentsInList(employeeId, statusIds, t);

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure removing employee statuses", ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public void SaveNewEmployeeStatus(EmployeeStatusItem statusCargo)
        {
            SaveNewEmployeeStatus(statusCargo, null);
        }

        /// <summary>
        /// Inserts one assignment without checking for an existing one.
        /// UpdateEmployeeStatusesFromList filters out ids already assigned before calling this.
        /// </summary>
        internal void SaveNewEmployeeStatus(EmployeeStatusItem statusCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(statusCargo, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _setupSqlDb.SaveNewEmployeeStatusAssignment(statusCargo, t);

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure saving new status item for employee", ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public void DeleteEmployeeStatusSetupById(int setupId)
        {
            DeleteEmployeeStatusSetupById(setupId, null);
        }

        /// <summary>
        /// Refuses to delete a setup flagged as in use. The check and the delete share one
        /// transaction.
        /// </summary>
        internal void DeleteEmployeeStatusSetupById(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(setupId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var setup = ListEmployeeStatusSetupsById(new List<int> { setupId }, t).FirstOrDefault();
                // A missing setup yields null, which counts as "not in use", so the delete still
                // runs for an unknown id.
                if (setup?.IsInUse ?? false)
                {
                    // Thrown inside try, so it is logged by the catch, aborts an owned transaction
                    // and reaches the caller unchanged.
                    throw new ValidationException(WinTid.MinTidBM_ValideringOppSettIBrukAvKnyttninger);
                }

                _setupSqlDb.DeleteEmployeeStatusSetupById(setupId, t);

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure deleting employee status setup by id", ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public GeneriskIdOgVerdiListe<int, string> ListProjectSetup()
        {
            return ListProjectSetup(null);
        }

        internal GeneriskIdOgVerdiListe<int, string> ListProjectSetup(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = _setupSqlDb.ListProjectSetup(t);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("List Project Setup", ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }


        /// <summary>
        /// Hent applikasjonsoppsett for angitt brukerid
        /// Der brukerid er en ansatt.
        /// </summary>
        /// <param name="brukerId"></param>
        /// <param name="type"></param>
        /// <returns>Liste med applikasjonsoppsett</returns>
        public ApplikasjonOppsettListe ListApplikasjonOppsett(string brukerId, ApplicationSetupType type = ApplicationSetupType.All)
        {
            return ListApplikasjonOppsett(brukerId, type, null);
        }

        /// <summary>
        /// Hent applikasjonsoppsett
        /// Der brukerid er null.
        /// </summary>
        /// <param name="type"></param>
        /// <returns>Liste med applikasjonsoppsett</returns>
        public ApplikasjonOppsettListe ListApplikasjonOppsett(ApplicationSetupType type = ApplicationSetupType.All)
        {
            // Passes a null user id, the case the summary above describes as having no specific
            // employee.
            return ListApplikasjonOppsett(null, type, null);
        }

        /// <summary>
        /// Hent godkjenningsoppsett for angitt brukerid
        /// Der brukerid er en ansatt.
        /// </summary>
        /// <param name="brukerId"></param>
        /// <returns>Liste med godkjenningsoppsett</returns>
        public GodkjenningOppsettListe ListGodkjenningOppsett(string brukerId)
        {
            return ListGodkjenningOppsett(brukerId, null);
        }

        /// <summary>
        /// Hent godkjenningsoppsett
        /// Der brukerid er null.
        /// </summary>
        /// <returns>Liste med godkjenningsoppsett</returns>
        public GodkjenningOppsettListe ListGodkjenningOppsett()
        {
            // Same pattern as the application setup list: a null user id and a null transaction.
            return ListGodkjenningOppsett(null, null);
        }

        /// <summary>
        /// Hent oppfølgingsoppsett for angitt brukerid
        /// Der brukerid er en ansatt.
        /// </summary>
        /// <param name="brukerId"></param>
        /// <returns>Liste med oppfølgingsoppsett</returns>
        public OppfolgingOppsettListe ListOppfolgingOppsett(string brukerId)
        {
            return ListOppfolgingOppsett(brukerId, null);
        }


        /// <summary>
        /// Hent oppfølgingsoppsett
        /// Der brukerid er null.
        /// </summary>
        /// <returns>Liste med oppfølgingsoppsett</returns>
        public OppfolgingOppsettListe ListOppfolgingOppsett()
        {
            return ListOppfolgingOppsett(null, null);
        }

        public OppsettTilleggCargo HentOppsettTillegg(long ansattNr, DateTime dato)
        {
            return HentOppsettTillegg(ansattNr, dato, null);
        }
        #endregion

        public List<JobNrNameDisplayModel> GetExtrasJobs(long positionId, DateTime date)
        {
            return GetExtrasJobs(positionId, date, null);
        }

        /// <summary>
        /// Resolves the position first and then reads the extras jobs valid on date, with both
        /// reads in the same transaction. Entries keep the order the data layer returns.
        /// </summary>
        internal List<JobNrNameDisplayModel> GetExtrasJobs(long positionId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, date, transaction);

            var t = DataHelper.GetTransactionObject(transaction);

            // Replaced by the mapped list on success. On failure the exception is rethrown, so
            // this empty value is never returned.
            var result = new List<JobNrNameDisplayModel>();

            try
            {
                // Goes through the lazy EmployeeService property and passes t so that the position
                // lookup joins this method's transaction.
                var employeePosition = EmployeeService.GetEmployeePositionCargo(positionId, t);
                // Each key/value pair becomes one display row, with the name used as both display
                // and search text and no row disabled. Example: key 1203 with value "Night" gives
                // JobNr "1203", JobName "Night" and JobSearchName "Night".
                result = _setupSqlDb.HentJobbTilleggListe(employeePosition, date, t)
                    .Select(x => new JobNrNameDisplayModel { JobNr = x.Key.ToString(), JobName = x.Value, JobSearchName = x.Value, Disabled = false }).ToList();

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"Failed to get extras jobs for position {positionId} on {date}", ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }


        /// <summary>
        /// Hent liste med tilgjengelige fraværskoder for angitt oppsett.
        /// </summary>
        /// <param name="oppsettId">Angitt oppsettId</param>
        /// <param name="medFraIMorgenKoder"></param>
        /// <returns></returns>
        public IdOgStrengListe HentFravaersKodeListe(int oppsettId, bool medFraIMorgenKoder, int? visibleInRegistration = null, int? visibleInMaintenance = null, int? visibleInAbsence = null, int? visibleInSickleave = null, int? visibleInAbsenceOverlaps = null)
        {
            // The null is inserted as the third argument, the transaction, ahead of the visibility
            // filters. Each filter defaults to null when the caller omits it.
            return HentFravaersKodeListe(oppsettId, medFraIMorgenKoder, null, visibleInRegistration, visibleInMaintenance, visibleInAbsence, visibleInSickleave, visibleInAbsenceOverlaps);
        }

        /// <summary>
        /// Hent liste med tilgjengelige overtidskoder for angitt oppsett.
        /// </summary>
        /// <param name="oppsettId">Angitt oppsettId</param>
        /// <returns></returns>
        public IdOgStrengListe HentOTKodeListe(int oppsettId)
        {
            return HentOTKodeListe(oppsettId, null);
        }
        public List<OvertidsKodeCargo> ListOvertimeCodes(int setupId)
        {
            return ListOvertimeCodes(setupId, null);
        }


        /// <summary>
        /// Hent liste med tilgjengelige perioder for person og dato.
        /// </summary>
        /// <param name="ansattNr">Angitt ansattnr</param>
        /// <param name="dato">Dato det skal registreres for.</param>
        /// <returns></returns>
        public IdOgStrengListe HentPeriodeListe(long ansattNr, DateTime dato)
        {
            return HentPeriodeListe(ansattNr, dato, null);
        }

        /// <summary>
        /// Hent resultatoppsett for angitt oppsett.
        /// </summary>
        /// <returns></returns>
        public ResultatOppsettListe ListResultatOppsett(int oppsettId)
        {
            return ListResultatOppsett(oppsettId, null, int.MinValue);
        }


        #region ProsjektOppsett


        public ProsjektOppsettListe ListProsjektOppsett(string brukerId)
        {
            return ListProsjektOppsett(brukerId, null);
        }

        public ProsjektOppsettListe ListProsjektOppsett()
        {
            return ListProsjektOppsett(null, null);
        }
        #endregion


        /// <summary>
        /// Hent registreringstyper for angitt oppsett
        /// </summary>
        /// <param name="oppsettId"></param>
        /// <returns></returns>
        public StringIdOgStringListe ListRegistrationTypesForSetup(int oppsettId)
        {
            return ListRegistrationTypesForSetup(oppsettId, null);
        }
        #region Hente,slette og lagre for ulike typer oppsett



        /// <summary>
        /// Hene et oppsett
        /// </summary>
        /// <param name="oppsettType"></param>
        /// <param name="oppsettId"></param>
        /// <returns></returns>
        public object HentOppsett(oppsettCargoTypeEnum oppsettType, int oppsettId)
        {
            return HentOppsett(oppsettType, oppsettId, null);
        }

        /// <summary>
        /// Slette et oppsett
        /// </summary>
        /// <param name="oppsettType"></param>
        /// <param name="oppsettId"></param>
        public void SlettOppsett(oppsettCargoTypeEnum oppsettType, int oppsettId)
        {
            SlettOppsett(oppsettType, oppsettId, null);
        }

        /// <summary>
        /// Lagre et oppsett
        /// </summary>
        /// <param name="oppsettType"></param>
        /// <param name="oppsettCargo"></param>
        /// <returns></returns>
        public object LagreOppsett(oppsettCargoTypeEnum oppsettType, object oppsettCargo)
        {
            return LagreOppsett(oppsettType, oppsettCargo, null);
        }

        #endregion
        #region Fravær

        /// <summary>
        /// Hente ut informasjon knyttet til Syk Sverige.
        /// </summary>
        /// <returns></returns>
        public SykSverigeCargo HentSykSverige()
        {
            return HentSykSverige(null);
        }
        #endregion

        #region Fravaersoppsett
        /// <summary>
        /// Forwards with a null transaction, so the three-argument overload owns its transaction.
        /// </summary>
        public FravaerOppsettKategorierListe ListSelectedAbsenceCategories(int oppsettId, int kategoriType)
        {
            return ListSelectedAbsenceCategories(oppsettId, kategoriType, null);
        }
        #endregion

        /// <summary>
        /// Single read of the SykSverige data, using the same owned-or-supplied transaction
        /// handling as the other internal methods.
        /// </summary>
        internal SykSverigeCargo HentSykSverige(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            SykSverigeCargo result;

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                result = _setupSqlDb.HentSykSverige(t);
                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Feil oppsto under henting av data i syk_sverige.", ex);
                // As elsewhere, only a transaction opened for this call is aborted. The exception
                // is rethrown after the log entry.
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }
    }
}
