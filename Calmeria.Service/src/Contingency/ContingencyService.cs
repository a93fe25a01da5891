/*
 * Keeps each firm's contingency data: zones with up to three responsible employees, prioritised
 * role assignments, incidents, and meeting-point check-ins during an active incident. Each public
 * method passes a null transaction to an internal overload. Internal overloads hand their
 * transaction to DataHelper.TransactionWrapper, and nested calls pass on the same `t`, so
 * validation, data access and audit logging for one operation share one transaction. Reads and
 * writes go through ContingencySqlDb. Most writes then build an audit entry and store it through
 * AuditLogService inside that same transaction. Several methods wrap unexpected exceptions in a
 * ValidationException that carries a generic error resource name and keeps the original as its
 * inner exception.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Contingency;
using Calmeria.Cargo.Employee;
using Calmeria.DataAccess.Contingency;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

#endregion

namespace Calmeria.Service.Contingency
{
    [Log]
    public class ContingencyService : AbstractService
    {
        /// <summary>
        /// Maps each RoleInFirm to a localized WinTid text. AuditLogSaveContingencyRole looks up
        /// saveModel.Role with the indexer, so saving a role that has no entry here throws
        /// KeyNotFoundException and the role save fails.
        /// </summary>
        public static Dictionary<RoleInFirm, string> RoleTranslationsDict = new Dictionary<RoleInFirm, string>
        {
            [RoleInFirm.FireProtectionManager] = WinTid.FireProtectionManager,
            [RoleInFirm.IndustrialProtectionMedical] = WinTid.IndustrialProtectionMedical,
            [RoleInFirm.IndustrialProtectionFire] = WinTid.IndustrialProtectionFire,
            [RoleInFirm.ResourcePerson] = WinTid.ResourcePerson,
            [RoleInFirm.MeetingPointManager] = WinTid.MeetingPointManager
        };
        /// <summary>
        /// The collaborating services and the data access object are created in the constructor, so
        /// each ContingencyService instance owns its own instances.
        /// </summary>
        private readonly AuditLogService _auditLogService;
        private readonly FirmaService _firmaService;
        private readonly Ansatt.EmployeeService _employeeService;

        /// <summary>
        /// Attached as ErrorCode by both ValidateActiveIncidentExistsForFirm and EndIncident, so a
        /// caller can tell an ended or missing incident apart from other validation failures
        /// carrying WinTid.IncidentHasAlreadyEnded.
        /// </summary>
        private static readonly string ErrorCodeIncidentAlreadyEnded = "IncidentAlreadyEnded";
        private readonly ContingencySqlDb _sqlDb;

        public ContingencyService()
        {
            _sqlDb = new ContingencySqlDb();
            _auditLogService = new AuditLogService();
            _employeeService = new Ansatt.EmployeeService();
            _firmaService = new FirmaService();
        }

        public List<ContingencyZone> ListZones()
        {
            return ListZones(null);
        }

        /// <summary>
        /// ValidateZone also calls this overload inside the save transaction. The list is filled
        /// inside the wrapper's lambda, and any failure, including a ValidationException, is
        /// rethrown as a generic ValidationException with the original as its inner exception.
        /// </summary>
        internal List<ContingencyZone> ListZones(ITransactionHelper transaction)
        {
            var zones = new List<ContingencyZone>();

            try
            {
                DataHelper.TransactionWrapper(transaction, t => { zones = _sqlDb.ListZones(t); });
            }
            catch (Exception ex)
            {
                throw new ValidationException("Unable to list zones", ex)
                    {ResourceName = "WinTidFM_Generell_UventetFeil"};
            }

            return zones;
        }

        public IEnumerable<ContingencyZoneManagersOverview> ListZoneManagersOverviews(int firmId)
        {
            return ListZoneManagersOverviews(firmId, null);
        }

        /// <summary>
        /// Follows the same pattern as ListZones. The result starts as an empty sequence and is
        /// replaced by whatever the data layer returns for the firm.
        /// </summary>
        internal IEnumerable<ContingencyZoneManagersOverview> ListZoneManagersOverviews(int firmId,
            ITransactionHelper transaction)
        {
            var zoneManagerItems = Enumerable.Empty<ContingencyZoneManagersOverview>();

            try
            {
                DataHelper.TransactionWrapper(transaction,
                    t => { zoneManagerItems = _sqlDb.ListZoneManagersOverviews(firmId, t); });
            }
            catch (Exception ex)
            {
                throw new ValidationException("Unable to list info for zone managers overview", ex)
                    {ResourceName = "WinTidFM_Generell_UventetFeil"};
            }

            return zoneManagerItems;
        }

        public int SaveZone(ContingencyZone zone)
        {
            return SaveZone(zone, null);
        }

        /// <summary>
        /// Validates first and then creates or updates in the same transaction, so a failed audit
        /// write or validation leaves nothing half-saved. zoneId starts at Int32.MinValue and is
        /// always overwritten when no exception escapes.
        /// </summary>
        internal int SaveZone(ContingencyZone zone, ITransactionHelper transaction)
        {
            var zoneId = Int32.MinValue;

            try
            {
                DataHelper.TransactionWrapper(transaction, t =>
                {
                    ValidateZone(zone, t);
                    // An Id of -1 marks a zone that is not yet stored. Any other Id is treated as
                    // existing and is loaded again by UpdateZone.
                    if (zone.Id == -1)
                    {
                        zoneId = CreateNewZone(zone, t);
                    }
                    else
                    {
                        zoneId = UpdateZone(zone, t);
                    }
                });
            }
            catch (ValidationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ValidationException("Unable to save zone", ex)
                    {ResourceName = "WinTidFM_Generell_UventetFeil"};
            }

            return zoneId;
        }

        /// <summary>
        /// Inserts the zone, then logs a creation audit entry attributed to the internal system
        /// identity. The firm is loaded only so that its name appears in the audit data.
        /// </summary>
        private int CreateNewZone(ContingencyZone zone, ITransactionHelper t)
        {
            var newZoneId = _sqlDb.CreateZone(zone, t);
            // The generated id is written back into the zone before the audit object is built, so
            // the logged data carries the real id rather than -1.
            zone.Id = newZoneId;

            var firm = _firmaService.HentFirma(zone.FirmId, t);
            var zoneAuditable = GetZoneAsAuditable(zone, firm, t);
            var changes = zoneAuditable.GetChangesForNew();
            var auditLogCargo =
                AuditLogService.CreateAuditLogEntry(AuditIdentity.InternalSystemIdentity(InternalSystemEnum.MinWinTid),
                    AuditEventType.ContingencyZoneCreated, changes);
            _auditLogService.SaveNewLogEntry(auditLogCargo, t);

            return newZoneId;
        }

        /// <summary>
        /// Reads the stored zone before writing, so the audit entry can compare the old values with
        /// the new ones. Firms are loaded only when FirmId changes. Otherwise both auditables get a
        /// null FirmName, and the firm name shows up in the diff only when the zone moves to
        /// another firm.
        /// </summary>
        private int UpdateZone(ContingencyZone zone, ITransactionHelper t)
        {
            var originalZone = _sqlDb.GetZone(zone.Id, t);

            FirmaCargo originalFirm = null;
            FirmaCargo newFirm = null;
            if (zone.FirmId != originalZone.FirmId)
            {
                originalFirm = _firmaService.HentFirma(originalZone.FirmId, t);
                newFirm = _firmaService.HentFirma(zone.FirmId, t);
            }

            var originalZoneAuditable = GetZoneAsAuditable(originalZone, originalFirm, t);
            var newZoneAuditable = GetZoneAsAuditable(zone, newFirm, t);

            _sqlDb.UpdateZone(zone, t);

            // The changes are computed by comparing the new auditable against the audit data of
            // the zone as it was read before the update.
            var changes =
                newZoneAuditable.AuditLogDataChanges(originalZoneAuditable.GetAuditData());
            var auditLogCargo =
                AuditLogService.CreateAuditLogEntry(AuditIdentity.InternalSystemIdentity(InternalSystemEnum.MinWinTid),
                    AuditEventType.ContingencyZoneChanged, changes);
            _auditLogService.SaveNewLogEntry(auditLogCargo, t);

            return zone.Id;
        }

        public void ResetCheckingEmployeeAtMeetingPoint(int employeeId, int firmId)
        {
            ResetCheckingEmployeeAtMeetingPoint(employeeId, firmId, null);
        }

        /// <summary>
        /// Refuses to act unless the firm has an active incident; otherwise it throws with
        /// ErrorCodeIncidentAlreadyEnded. It then clears the employee's check-in and logs the event
        /// under the employee's own audit identity.
        /// </summary>
        internal void ResetCheckingEmployeeAtMeetingPoint(int employeeId, int firmId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                ValidateActiveIncidentExistsForFirm(firmId, t);
                _sqlDb.ResetCheckingEmployeeAtMeetingPoint(employeeId, t);
                AuditLogEmployeeRemovedFromBeingCheckedAtMeetingPoint(employeeId, firmId, t);
            });
        }

        public void CheckEmployeeAtMeetingPoint(int employeeId, int firmId)
        {
            CheckEmployeeAtMeetingPoint(employeeId, firmId, null);
        }

        /// <summary>
        /// Can be called repeatedly without effect: if the employee is already checked in for this
        /// firm, nothing is written and no audit entry is added. A check-in is only possible while
        /// an incident is active.
        /// </summary>
        internal void CheckEmployeeAtMeetingPoint(int employeeId, int firmId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                ValidateActiveIncidentExistsForFirm(firmId, t);
                var isCheckedAtMeetingPointAlready = _sqlDb.IsEmployeeCheckedInAtMeetingPointForFirm(employeeId,
                    firmId, t);
                if (isCheckedAtMeetingPointAlready == false)
                {
                    _sqlDb.CheckEmployeeAtMeetingPoint(employeeId, firmId, t);
                    AuditLogEmployeeCheckedAtMeetingPoint(employeeId, firmId, t);
                }
            });
        }

        private void ValidateActiveIncidentExistsForFirm(int firmId, ITransactionHelper t)
        {
            // Looks for an active incident only. An ended or missing incident both give null, and
            // both are reported as already ended.
            var cid = GetActiveIncidentForFirm(firmId, t);
            if (cid == null)
            {
                throw new ValidationException(WinTid.IncidentHasAlreadyEnded)
                    {ErrorCode = ErrorCodeIncidentAlreadyEnded};
            }
        }

        public IEnumerable<ContingencyEmployeeOverview> GetFirmEmployeesThatAreAtWork(int firmId)
        {
            return GetFirmEmployeesThatAreAtWork(firmId, null);
        }

        /// <summary>
        /// Unlike the list methods above, this has no try/catch, so data-layer exceptions reach the
        /// caller unwrapped. The same holds for the other plain read methods below.
        /// </summary>
        internal IEnumerable<ContingencyEmployeeOverview> GetFirmEmployeesThatAreAtWork(int firmId,
            ITransactionHelper transaction)
        {
            var result = Enumerable.Empty<ContingencyEmployeeOverview>();
            DataHelper.TransactionWrapper(transaction, t =>
            {
                result = _sqlDb.GetFirmEmployeesThatAreAtWork(firmId, t);
            });
            return result;
        }

        public void DeleteZone(int zoneId)
        {
            DeleteZone(zoneId, null);
        }

        /// <summary>
        /// Loads the zone and its firm and builds the audit object before deleting, because the
        /// values for GetChangesForDeleted must be read while the row still exists. Every
        /// exception, including a ValidationException, is wrapped with the generic resource.
        /// </summary>
        internal void DeleteZone(int zoneId, ITransactionHelper transaction)
        {
            try
            {
                DataHelper.TransactionWrapper(transaction, t =>
                {
                    Calmeria.Cargo.Contingency.ContingencyZone originalZone = _sqlDb.GetZone(zoneId, t);
                    var originalFirm = _firmaService.HentFirma(originalZone.FirmId, t);

                    var originalZoneAuditable = GetZoneAsAuditable(originalZone, originalFirm, t);

                    _sqlDb.DeleteZone(zoneId, t);

                    var changes = originalZoneAuditable.GetChangesForDeleted();
                    var auditLogCargo =
                        AuditLogService.CreateAuditLogEntry(
                            AuditIdentity.InternalSystemIdentity(InternalSystemEnum.MinWinTid),
                            AuditEventType.ContingencyZoneDeleted, changes);
                    _auditLogService.SaveNewLogEntry(auditLogCargo, t);
                });
            }
            catch (Exception ex)
            {
                throw new ValidationException("Unable to delete zone", ex)
                    {ResourceName = "WinTidFM_Generell_UventetFeil"};
            }
        }

        public List<ContingencyRole> ListContingencyRoles(int firmId)
        {
            return ListContingencyRoles(firmId, null);
        }

        internal List<ContingencyRole> ListContingencyRoles(int firmId, ITransactionHelper transaction)
        {
            var contingencyRoles = new List<ContingencyRole>();

            try
            {
                DataHelper.TransactionWrapper(transaction, t => { contingencyRoles = _sqlDb.ListContingencyRoles(firmId, t); });
            }
            catch (Exception ex)
            {
                throw new ValidationException("Unable to list contingency roles", ex)
                    {ResourceName = "WinTidFM_Generell_UventetFeil"};
            }

            return contingencyRoles;
        }

        public void SaveContingencyRole(ContingencyRoleSaveModel saveModel)
        {
            SaveContingencyRole(saveModel, null);
        }

        /// <summary>
        /// Replaces all assignments of one role in one firm. Existing rows for that role are
        /// deleted and the posted list is inserted. Example: a role held by employees A (priority
        /// 1) and B (priority 2), saved with only C at priority 1, ends with a single row for C,
        /// and the audit entry records both changes per priority.
        /// </summary>
        internal void SaveContingencyRole(ContingencyRoleSaveModel saveModel, ITransactionHelper transaction)
        {
            try
            {
                // A null EmployeeIdsWithPriority becomes an empty list, so saving a model without
                // employees clears the role instead of failing.
                var contingencyRoles = (saveModel.EmployeeIdsWithPriority
                                        ?.Select(emp => new ContingencyRole
                                        {
                                            EmployeeId = emp.EmployeeId,
                                            FirmId = saveModel.FirmId,
                                            RoleInFirm = saveModel.Role,
                                            Priority = emp.Priority
                                        })
                                        .ToList()) ??
                                       new List<ContingencyRole>();

                DataHelper.TransactionWrapper(transaction, t =>
                {
                    // All of the firm's roles are read before the delete so the audit entry can
                    // show the previous holders. AuditLogSaveContingencyRole filters them to
                    // saveModel.Role.
                    var originalRoles = ListContingencyRoles(saveModel.FirmId, t);

                    _sqlDb.DeleteContingencyRoleByRole(saveModel.FirmId, saveModel.Role, t);

                    // With no employees to assign, only the delete runs and the insert is skipped.
                    if (contingencyRoles.Count != 0)
                    {
                        _sqlDb.CreateContingencyRole(contingencyRoles, t);
                    }

                    AuditLogSaveContingencyRole(saveModel, originalRoles, t);
                });
            }
            catch (Exception ex)
            {
                throw new ValidationException("Unable to save contingency role", ex)
                    {ResourceName = "WinTidFM_Generell_UventetFeil"};
            }
        }

        public List<FirmEmployee> ListFirmEmployees(int firmId)
        {
            return ListFirmEmployees(firmId, null);
        }

        /// <summary>
        /// The data layer returns one row per employee per position. This keeps one row per
        /// employee, preferring a position whose date range contains today.
        /// </summary>
        internal List<FirmEmployee> ListFirmEmployees(int firmId, ITransactionHelper transaction)
        {
            var firmEmployees = new List<FirmEmployee>();
            try
            {
                DataHelper.TransactionWrapper(transaction, t =>
                {
                    var firmEmployeesWithMultiplePositions =
                        _sqlDb.ListFirmEmployees(firmId, t);

                    // Today is read once, so every employee is compared against the same date.
                    var today = DateTime.Today;
                    //Only get active employee position
                    foreach (var group in firmEmployeesWithMultiplePositions
                        .GroupBy(x => x.EmployeeId))
                    {
                        // OrderByDescending on the boolean puts positions that include today
                        // (true) before the others. An open-ended position is treated as running
                        // to the WinTid maximum date. Example: an employee with an ended earlier
                        // position and an open current one keeps the current one. If no position
                        // includes today, the stable sort keeps the first row in query order.
                        var filteredPositions = group.OrderByDescending(x =>
                                DateTimeHelper.DateExistsInsideIntervalInclusive(
                                    new DateTimeInterval(x.PositionStartDate,
                                        x.PositionEndDate ?? PublicConstants.DATETIME_MAXVALUE_FOR_WINTID(), false), today))
                            .ToList();
                        firmEmployees.Add(filteredPositions.First());
                    }
                });
            }
            catch (Exception ex)
            {
                throw new ValidationException("Unable to list firm employees", ex)
                    {ResourceName = "WinTidFM_Generell_UventetFeil"};
            }

            return firmEmployees;
        }

        public IEnumerable<ContingencyRoleOverview> GetFirmEmployeesWithRole(RoleInFirm role, int firmId)
        {
            return GetFirmEmployeesWithRole(role, firmId, null);
        }

        internal IEnumerable<ContingencyRoleOverview> GetFirmEmployeesWithRole(RoleInFirm role, int firmId,
            ITransactionHelper transaction)
        {
            var result = Enumerable.Empty<ContingencyRoleOverview>();
            DataHelper.TransactionWrapper(transaction, t => { result = _sqlDb.GetFirmEmployeesWithRole(role, firmId, t); });
            return result;
        }

        public IEnumerable<ContingencyDepartmentOverview> GetDepartmentContingencyOverview(int firmId)
        {
            return GetDepartmentContingencyOverview(firmId, null);
        }

        internal IEnumerable<ContingencyDepartmentOverview> GetDepartmentContingencyOverview(int firmId,
            ITransactionHelper transaction)
        {
            var result = Enumerable.Empty<ContingencyDepartmentOverview>();
            DataHelper.TransactionWrapper(transaction,
                t => { result = _sqlDb.GetDepartmentContingencyOverview(firmId, t); });
            return result;
        }

        public ContingencyIncident GetActiveIncidentForFirm(int firmId)
        {
            return GetActiveIncidentForFirm(firmId, null);
        }

        /// <summary>
        /// Returns null when the firm has no active incident. Callers use this to tell the two
        /// cases apart.
        /// </summary>
        internal ContingencyIncident GetActiveIncidentForFirm(int firmId, ITransactionHelper transaction)
        {
            ContingencyIncident incident = null;
            DataHelper.TransactionWrapper(transaction, t => { incident = _sqlDb.GetActiveIncidentForFirm(firmId, t); });
            return incident;
        }

        public ContingencyIncident StartIncidentForFirmOrGetActive(int firmId, DateTime startTime)
        {
            return StartIncidentForFirmOrGetActive(firmId, startTime, null);
        }

        /// <summary>
        /// At most one incident is active per firm. If one already exists it is returned as it is,
        /// and startTime is ignored. Otherwise a new incident is started and its start is audited.
        /// </summary>
        internal ContingencyIncident StartIncidentForFirmOrGetActive(int firmId, DateTime startTime,
            ITransactionHelper transaction)
        {
            ContingencyIncident incident = null;

            DataHelper.TransactionWrapper(transaction, t =>
            {
                //Only one incident can be active at the same time for each firm
                incident = GetActiveIncidentForFirm(firmId, t);
                if (incident == null)
                {
                    _sqlDb.StartIncidentForFirm(firmId, startTime, t);
                    AuditLogIncidentStarted(firmId, t);
                    // The incident is read back after the insert so the caller gets the stored
                    // incident, including its id.
                    incident = GetActiveIncidentForFirm(firmId, t);
                }
            });

            return incident;
        }

        public void EndIncident(int incidentId, int firmId, DateTime endTime)
        {
            EndIncident(incidentId, firmId, endTime, null);
        }

        /// <summary>
        /// Fails with IncidentDoesNotExist for an unknown id, and with
        /// ErrorCodeIncidentAlreadyEnded when the incident is already ended. Otherwise it clears
        /// the check-ins for the given firmId, marks the incident ended, and logs the end, all in
        /// one transaction.
        /// </summary>
        internal void EndIncident(int incidentId, int firmId, DateTime endTime, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                var incident = GetIncidentWithId(incidentId, t);
                if (incident == null)
                {
                    throw new ValidationException(WinTid.IncidentDoesNotExist);
                }

                if (incident.IsEnded)
                {
                    throw new ValidationException(WinTid.IncidentHasAlreadyEnded)
                        {ErrorCode = ErrorCodeIncidentAlreadyEnded};
                }

                // Check-ins are deleted for the firmId passed in by the caller. The incident's own
                // firm is not looked up.
                _sqlDb.DeleteCheckedAtMeetingPointInfoForFirm(firmId, t);
                _sqlDb.EndIncident(incidentId, endTime, t);
                AuditLogIncidentEnded(firmId, t);
            });
        }

        public ContingencyIncident GetIncidentWithId(int incidentId)
        {
            return GetIncidentWithId(incidentId, null);
        }

        internal ContingencyIncident GetIncidentWithId(int incidentId, ITransactionHelper transaction)
        {
            ContingencyIncident incident = null;
            DataHelper.TransactionWrapper(transaction, t => { incident = _sqlDb.GetIncidentWithId(incidentId, t); });
            return incident;
        }

        /// <summary>
        /// Removes the employee's role assignments, zone manager and substitute links, and
        /// meeting-point check-in. It takes the caller's transaction, so it can run inside a larger
        /// employee change, as RemoveFireContingencyRolesIfAssigned does.
        /// </summary>
        public void DeleteContingencyDataRelatedToEmployee(int employeeId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                _sqlDb.DeleteContingencyRoleByEmployeeId(employeeId, t);
                _sqlDb.DeleteContingencyZoneManagerByEmployeeId(employeeId, t);
                _sqlDb.DeleteContingencyZone1stSubstituteByEmployeeId(employeeId, t);
                _sqlDb.DeleteContingencyZone2ndSubstituteByEmployeeId(employeeId, t);
                _sqlDb.ResetCheckingEmployeeAtMeetingPoint(employeeId, t);
            });
        }

        /// <summary>
        /// Removes the firm's incidents, roles, zones and check-in rows, in the caller's
        /// transaction when one is given.
        /// </summary>
        public void DeleteContingencyDataRelatedToFirm(int firmId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                _sqlDb.DeleteContingencyIncidentByFirmId(firmId, t);
                _sqlDb.DeleteContingencyRoleByFirmId(firmId, t);
                _sqlDb.DeleteContingencyZoneByFirmId(firmId, t);
                _sqlDb.DeleteCheckedAtMeetingPointInfoForFirm(firmId, t);
            });
        }

        /// <summary>
        /// Builds the firm id and firm name entries shared by the check-in and incident audit
        /// events. The old and new values are identical because these events record context, not a
        /// change of the firm.
        /// </summary>
        private Dictionary<AuditLogDataKey, List<AuditLogCargoData>> AuditLogDataForFirm(int firmId,
            ITransactionHelper t)
        {
            var firm = _firmaService.HentFirma(firmId, t);
            return new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>()
            {
                {AuditLogDataKey.FirmId, new List<AuditLogCargoData>() {new(firmId.ToString(), firmId.ToString())}},
                {AuditLogDataKey.FirmName, new List<AuditLogCargoData>() {new(firm.Navn, firm.Navn)}},
            };
        }

        /// <summary>
        /// Check-in events are attributed to the employee, while zone, role and incident events use
        /// the internal system identity.
        /// </summary>
        private void AuditLogEmployeeCheckedAtMeetingPoint(int employeeId, int firmId, ITransactionHelper t)
        {
            var auditLogCargo =
                AuditLogService.CreateAuditLogEntry(AuditIdentity.FromEmployee(employeeId),
                    AuditEventType.ContingencyEmployeeCheckedAtMeetingPoint, AuditLogDataForFirm(firmId, t));
            _auditLogService.SaveNewLogEntry(auditLogCargo, t);
        }

        private void AuditLogEmployeeRemovedFromBeingCheckedAtMeetingPoint(int employeeId, int firmId, ITransactionHelper t)
        {
            var auditLogCargo =
                AuditLogService.CreateAuditLogEntry(AuditIdentity.FromEmployee(employeeId),
                    AuditEventType.ContingencyEmployeeRemovedFromBeingCheckedAtMeetingPoint,
                    AuditLogDataForFirm(firmId, t));
            _auditLogService.SaveNewLogEntry(auditLogCargo, t);
        }

        private void AuditLogIncidentStarted(int firmId, ITransactionHelper t)
        {
            var data = AuditLogDataForFirm(firmId, t);
            var auditLogCargo =
                AuditLogService.CreateAuditLogEntry(AuditIdentity.InternalSystemIdentity(InternalSystemEnum.MinWinTid),
                    AuditEventType.ContingencyIncidentStarted, data);
            _auditLogService.SaveNewLogEntry(auditLogCargo, t);
        }

        private void AuditLogIncidentEnded(int firmId, ITransactionHelper t)
        {
            var auditLogCargo =
                AuditLogService.CreateAuditLogEntry(AuditIdentity.InternalSystemIdentity(InternalSystemEnum.MinWinTid),
                    AuditEventType.ContingencyIncidentEnded, AuditLogDataForFirm(firmId, t));
            _auditLogService.SaveNewLogEntry(auditLogCargo, t);
        }

        /// <summary>
        /// Builds the audit view of a zone, adding the firm name and the external ids and names of
        /// the responsible employees. Example: responsible ids (5, null, 9) load employees 5 and 9
        /// and fill slots 1 and 3. If a set id is missing from a non-empty loaded list, First
        /// throws InvalidOperationException. If the loaded list is empty, all name fields stay
        /// unset.
        /// </summary>
        private ContingencyZoneAuditable GetZoneAsAuditable(ContingencyZone zone, FirmaCargo firm,
            ITransactionHelper t)
        {
            var responsibleEmployeesIds = new List<int?>()
                    {zone.ResponsibleEmployeeId1, zone.ResponsibleEmployeeId2, zone.ResponsibleEmployeeId3}
                .Where(x => x.HasValue).Select(x => x.Value);
            var responsibleEmployees = _employeeService.ListEmployeeMiniCargos(responsibleEmployeesIds, t);

            var zoneAuditable = ContingencyZoneAuditable.FromBase(zone);
            // A null firm leaves FirmName null. UpdateZone relies on this when the firm has not
            // changed.
            zoneAuditable.FirmName = firm?.Navn;

            if (responsibleEmployees.Any())
            {
                if (zone.ResponsibleEmployeeId1.HasValue)
                {
                    var respEmp1 = responsibleEmployees.First(x => x.EmployeeId == zone.ResponsibleEmployeeId1);
                    zoneAuditable.ResponsibleExternalEmployeeId1 = respEmp1.ExternalEmployeeId;
                    zoneAuditable.NameResponsible1 = respEmp1.FullName;
                }

                if (zone.ResponsibleEmployeeId2.HasValue)
                {
                    var respEmp2 = responsibleEmployees.First(x => x.EmployeeId == zone.ResponsibleEmployeeId2);
                    zoneAuditable.ResponsibleExternalEmployeeId2 = respEmp2.ExternalEmployeeId;
                    zoneAuditable.NameResponsible2 = respEmp2.FullName;
                }

                if (zone.ResponsibleEmployeeId3.HasValue)
                {
                    var respEmp3 = responsibleEmployees.First(x => x.EmployeeId == zone.ResponsibleEmployeeId3);
                    zoneAuditable.ResponsibleExternalEmployeeId3 = respEmp3.ExternalEmployeeId;
                    zoneAuditable.NameResponsible3 = respEmp3.FullName;
                }
            }

            return zoneAuditable;
        }

        /// <summary>
        /// Checks run in this order: required name, no repeated responsible, unique name. The first
        /// failure throws a ValidationException with its own ResourceName.
        /// </summary>
        private void ValidateZone(ContingencyZone zone, ITransactionHelper transaction)
        {
            //Validate required fields
            if (string.IsNullOrWhiteSpace(zone.Name))
            {
                throw new ValidationException("Missing zone name")
                    {ResourceName = "OneOrMoreFieldsAreMissingValues"};
            }

            //Validate responsibles have no duplicates
            if (new int?[] {zone.ResponsibleEmployeeId1, zone.ResponsibleEmployeeId2, zone.ResponsibleEmployeeId3}
                .GroupBy(x => x)
                .Any(r => r.Key != null && r.Count() > 1))
            {
                throw new ValidationException("Duplicate responsibles exist")
                    {ResourceName = "IdAlreadyInUse"};
            }

            //Validate name is unique
            var existingZones = ListZones(transaction);
            if (existingZones.Any(existingZone =>
                    existingZone.Name.Equals(zone.Name) && existingZone.Id != zone.Id))
            {
                throw new ValidationException("Zone name already exists")
                    {ResourceName = "NameAlreadyInUse"};
            }
        }

        /// <summary>
        /// Builds before and after models limited to saveModel.Role and loads the employees for the
        /// union of both id lists. It then logs one role-change entry with firm, translated role
        /// name and per-priority employee changes.
        /// </summary>
        private void AuditLogSaveContingencyRole(ContingencyRoleSaveModel saveModel,
            List<ContingencyRole> originalRoles, ITransactionHelper t)
        {
            var firm = _firmaService.HentFirma(saveModel.FirmId, t);
            var originalCargo = new ContingencyRoleSaveModel
            {
                FirmId = saveModel.FirmId,
                Role = saveModel.Role,
                EmployeeIdsWithPriority = originalRoles.Where(x => x.RoleInFirm == saveModel.Role)
                    .Select(x => new EmployeeIdWithPriority {EmployeeId = x.EmployeeId, Priority = x.Priority})
                    .ToList()
            };
            var newCargo = new ContingencyRoleSaveModel
            {
                FirmId = saveModel.FirmId,
                Role = saveModel.Role,
                EmployeeIdsWithPriority = saveModel.EmployeeIdsWithPriority ?? new List<EmployeeIdWithPriority>()
            };
            var allEmployeeIds = newCargo.EmployeeIdsWithPriority.Select(x => x.EmployeeId)
                .Union(originalCargo.EmployeeIdsWithPriority.Select(x => x.EmployeeId));
            var employeeDict =
                _employeeService.ListEmployeeMiniCargos(allEmployeeIds, t).ToDictionary(x => x.EmployeeId, x => x);

            // Priorities 1 up to the larger of the two list counts are compared. Example: 2
            // original holders and 3 new ones compare priorities 1 to 3. An entry whose priority
            // is greater than both counts is not included.
            var maxPriority = Math.Max(newCargo.EmployeeIdsWithPriority.Count,
                originalCargo.EmployeeIdsWithPriority.Count);
            var employeeChanges = GetRolesEmployeeDataForAuditLog(maxPriority, originalCargo, newCargo, employeeDict);

            var data = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>
            {
                {
                    AuditLogDataKey.FirmId, new List<AuditLogCargoData>()
                        {new(saveModel.FirmId.ToString(), saveModel.FirmId.ToString())}
                },
                {AuditLogDataKey.FirmName, new List<AuditLogCargoData>() {new(firm.Navn, firm.Navn)}},
                {
                    AuditLogDataKey.Role, new List<AuditLogCargoData>()
                        {new AuditLogCargoData(RoleTranslationsDict[saveModel.Role], RoleTranslationsDict[saveModel.Role])}
                },
                {AuditLogDataKey.Employee, employeeChanges.ToList()}
            };
            var auditLogCargo =
                AuditLogService.CreateAuditLogEntry(AuditIdentity.InternalSystemIdentity(InternalSystemEnum.MinWinTid),
                    AuditEventType.ContingencyRoleChanged, data);
            _auditLogService.SaveNewLogEntry(auditLogCargo, t);
        }

        /// <summary>
        /// For each priority, finds the holder before and after and emits external id, priority and
        /// name as old/new pairs. A side with no holder gets nulls. Example: priority 2 held by B
        /// and now empty logs B's external id → null and 2 → null. An id missing from employeeDict
        /// throws KeyNotFoundException. A count of 0 yields no entries.
        /// </summary>
        private IEnumerable<AuditLogCargoData> GetRolesEmployeeDataForAuditLog(int affectedEmployeeCount,
            ContingencyRoleSaveModel originalCargo, ContingencyRoleSaveModel saveModel,
            Dictionary<int, EmployeeMini> employeeDict)
        {
            return Enumerable.Range(1, affectedEmployeeCount)
                .Select(priority =>
                {
                    var originalEntry =
                        originalCargo.EmployeeIdsWithPriority.FirstOrDefault(x => x.Priority == priority);
                    var newEntry =
                        saveModel.EmployeeIdsWithPriority.FirstOrDefault(x => x.Priority == priority);
                    EmployeeMini originalEntryEmployee = originalEntry == null ? null : employeeDict[originalEntry.EmployeeId];
                    EmployeeMini newEntryEmployee = newEntry == null ? null : employeeDict[newEntry.EmployeeId];

                    var changeData = new List<AuditLogDataObject>()
                    {
                        new AuditLogDataObject(AuditLogDataKey.ExternalEmployeeId,
                            originalEntryEmployee?.ExternalEmployeeId, newEntryEmployee?.ExternalEmployeeId),
                        new AuditLogDataObject(AuditLogDataKey.Priority,
                            originalEntryEmployee != null ? priority : null,
                            newEntryEmployee != null ? priority : null)
                    };
                    changeData.Add(new AuditLogDataObject(AuditLogDataKey.Name,
                        originalEntryEmployee?.FullName, newEntryEmployee?.FullName));

                    return new AuditLogCargoDataRaw(changeData, priority);
                });
        }

        /// <summary>
        /// When the position's CompanyId changes, every contingency record of the employee is
        /// removed, not only roles, through DeleteContingencyDataRelatedToEmployee in the caller's
        /// transaction. If the company is unchanged, nothing happens.
        /// </summary>
        internal void RemoveFireContingencyRolesIfAssigned(EmployeePositionCargo originalPosition,
            EmployeePositionCargoWithRelations positionCargo, ITransactionHelper t)
        {
            if (originalPosition.CompanyId != positionCargo.CompanyId)
            {
                DeleteContingencyDataRelatedToEmployee(originalPosition.EmployeeId, t);
            }
        }
    }
}
