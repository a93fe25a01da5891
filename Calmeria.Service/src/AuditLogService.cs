/*
 * Stores, reads, rewrites and renders audit log entries, each with a subject, a target and keyed
 * lists of before/after data items. Saving validates each entry, fills missing identity ids and
 * the original subject name from batch lookup maps, and writes the entries and then their data.
 * This happens either inside the caller's transaction or as a background task after it completes.
 * Reading applies a filter, optionally limited to positions and employee-scoped event types, then
 * attaches data and counts. Display methods resolve names and translate stored values through
 * resource strings, and a per-instance cached setting can switch saving off.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Calmeria.Cargo.AuditLog.AuditableExtensions;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Grunndata;
using Calmeria.DataAccess.Konfigurasjon;
using Calmeria.Service.Ansatt;
using Calmeria.Service.AuditLog;
using Calmeria.Service.Grunndata;
using static Calmeria.Service.Grunndata.WageTypeService;
using Calmeria.Cargo;
using Calmeria.Cargo.Integration;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Service.Dashboard.Widgets;

namespace Calmeria.Service
{
    /// <summary>
    /// Each instance owns its own SQL access object and its own cache of the logging-disabled
    /// setting. The background-save default, the identity provider and the employee-scoped event
    /// set are static and shared by all instances in the process.
    /// </summary>
    public class AuditLogService : AbstractService
    {
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(AuditLogService));
        /// <summary>
        /// _sqlDb performs every database read and write here; _baseDataService supplies the system
        /// setting, the department id format and category info used while saving and translating.
        /// </summary>
        private readonly AuditLogSqlDB _sqlDb = new AuditLogSqlDB();
        private readonly GrunndataService _baseDataService = new GrunndataService();
        /// <summary>
        /// Default used by SaveNewLogEntriesInList when the caller makes no explicit choice. It is
        /// static, so OverrideBackgroundSave changes it for every instance and thread until it is
        /// set again. It starts as true, which defers saves until the surrounding transaction
        /// completes.
        /// </summary>
        private static bool _shouldSaveInBackgroundIfTransactionCompletes = true;
        /// <summary>
        /// Cache of the disable_audit_logging setting. It is null until IsLoggingDisabled first
        /// reads it and is then reused for the life of this instance, so a later change to the
        /// setting is not seen by an instance that has already read it.
        /// </summary>
        private bool? _loggingDisabled;
        /// <summary>
        /// Upper bound on the length of a single before or after value, enforced in
        /// ValidateAuditDataItem. A 1000-character value passes and a 1001-character value throws
        /// ValidationException.
        /// </summary>
        public static readonly int MaxCharLimitInDataValue = 1000;

        /// <summary>
        /// Sentinel ids that mark an identity as resigned. PopulateDisplayMaps leaves them out of
        /// lookups, the delete methods reject them as arguments, and display code renders them as
        /// resigned text. ResignedPositionId is also written over subject positions when a
        /// position's entries are deleted.
        /// </summary>
        private const int ResignedEmployeeId = -999;
        private const long ResignedPositionId = -999999L;

        /// <summary>
        /// Event types allowed when a view is restricted to assigned positions. This set feeds
        /// IsEmployeeScopedEventType, the default event list for restricted filtering and the
        /// restricted event list, so adding a type here makes its entries visible to restricted
        /// callers.
        /// </summary>
        private static readonly HashSet<AuditEventType> _employeeScopedEventTypes = new()
        {
            AuditEventType.CreateAbsence,
            AuditEventType.UpdateAbsence,
            AuditEventType.DeleteAbsence,
            AuditEventType.AbsenceTransferStateChange,
            AuditEventType.AbsenceUpdatedDueToUpdatedSchedule,
            AuditEventType.AbsenceUpdatedDueToUpdatedAbsenceCode,
            AuditEventType.AbsenceDeletedDueToChangeInEmployeeSchedule,
            AuditEventType.AbsenceDeletedDueToChangeInEmployeeType,
            AuditEventType.AbsenceDeletedDueToChangeInEmploymentDate,
            AuditEventType.UpdateAttendance,
            AuditEventType.CreateAttendance,
            AuditEventType.CreateAttendanceManual,
            AuditEventType.UpdateAttendanceManual,
            AuditEventType.RemoveAttendance,
            AuditEventType.AttendanceApprovalExpired,
            AuditEventType.AttendanceTransferStateChange,
            AuditEventType.AttendanceUpdatedDueToUpdatedSchedule,
            AuditEventType.AttendanceUpdatedDueToUpdatedOvertimeGroup,
            AuditEventType.MoreTime,
            AuditEventType.RemainingTime,
            AuditEventType.HandleWorkTimeCodes,
            AuditEventType.HandleOvertimeCodes,
            AuditEventType.HandleAbsenceCodes,
            AuditEventType.CreateInRegistration,
            AuditEventType.CreateOutRegistration,
            AuditEventType.DeleteRegistration,
            AuditEventType.SignatureConfirmation
        };

        // Sets whether or not log entries should be saved in the background or instantly when a transaction is committed.
        // It could be used during something like holiday generation to make it go super fast
        public static void OverrideBackgroundSave(bool isBackgroundSavingTurnedOn)
        {
            // Only the default changes here; SaveNewLogEntriesInListWithSaveHandler still takes
            // its own flag on each call.
            _shouldSaveInBackgroundIfTransactionCompletes = isBackgroundSavingTurnedOn;
        }

        #region GET METHODS

        // Checks if the logging is turned on/off in the wtsystem table
        public bool IsLoggingDisabled()
        {
            // Delegates without a transaction. Once the setting has been read, the cached value is
            // returned without reading the database again.
            return IsLoggingDisabled(null);
        }

        [Log]
        internal bool IsLoggingDisabled(ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                // Only the first call on an instance reads the setting; after that the stored
                // value is returned whatever transaction is passed in.
                if (_loggingDisabled == null)
                {
                    // If this returns null, the ?? false below leaves logging switched on.
                    var wtSystemEntry = _baseDataService.GetWtSystemValue(wtSystemNokkelEnum.disable_audit_logging, t);

                    // The key disable_audit_logging: its Enabled value means logging is disabled.
                    // Calls that save entries skip saving when it is true.
                    _loggingDisabled = wtSystemEntry?.Enabled ?? false;
                }

                return _loggingDisabled.Value;
            });
        }

        /// <summary>
        /// Public entry that lets callers outside the assembly run the unrestricted list query
        /// inside their own transaction.
        /// </summary>
        public List<AuditLogCargo> ListFilteredLogEntriesWithTransaction(AuditLogFilter filter, ITransactionHelper transaction)
        {
            return ListFilteredLogEntries(filter, transaction);
        }

        public List<AuditLogCargo> ListFilteredLogEntries(AuditLogFilter filter)
        {
            return ListFilteredLogEntries(filter, transaction: null);
        }

        /// <summary>
        /// Public entry for restricted views. A null list means no restriction, an empty list is
        /// passed through without validation, and a non-empty list limits results to those
        /// positions.
        /// </summary>
        public List<AuditLogCargo> ListFilteredLogEntries(AuditLogFilter filter, List<long> restrictToPositionIds)
        {
            return ListFilteredLogEntries(filter, restrictToPositionIds, null);
        }

        [Log]
        internal List<AuditLogCargo> ListFilteredLogEntries(AuditLogFilter filter, List<long> restrictToPositionIds, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                // Runs before any restriction handling, so a bad date range, a negative index or a
                // disallowed ordering fails on restricted calls as well.
                ValidateFilterData(filter);

                // Set restricted mode if position IDs are provided
                if (restrictToPositionIds != null)
                {
                    // Only validate position IDs if the list is not empty
                    if (restrictToPositionIds.Count > 0)
                    {
                        ValidateRestrictedModePositionIds(restrictToPositionIds);
                        // Auto-default to employee-scoped events when no event types were explicitly selected
                        if (filter.EventTypes == null || filter.EventTypes.Count == 0)
                        {
                            // This writes into the caller's filter object, so the caller sees the
                            // employee-scoped list afterwards. The list is ordered by numeric enum
                            // value.
                            filter.EventTypes = GetEmployeeScopedEventTypes();
                        }
                        // Runs after the defaulting step so that explicitly chosen types are
                        // checked too; any type outside _employeeScopedEventTypes throws
                        // ValidationException.
                        ValidateRestrictedModeEventTypes(filter.EventTypes);
                    }
                    // Stored on the filter and also passed to the query below. An empty list
                    // reaches this line with no validation and no event-type defaulting.
                    filter.RestrictToPositionIds = restrictToPositionIds;
                }

                // Entries come back without their data; AttachLogDataToLogCargos then adds data
                // items and counts using the same filter and transaction.
                List<AuditLogCargo> filteredEntries = _sqlDb.ListFilteredLogEntriesWithoutData(filter, restrictToPositionIds, t);

                AttachLogDataToLogCargos(filteredEntries, filter, t);

                return filteredEntries;
            });
        }

        [Log]
        internal List<AuditLogCargo> ListFilteredLogEntries(AuditLogFilter filter, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                ValidateFilterData(filter);

                // The unrestricted path passes null as the position list and never touches
                // filter.EventTypes.
                List<AuditLogCargo> filteredEntries = _sqlDb.ListFilteredLogEntriesWithoutData(filter, null, t);

                AttachLogDataToLogCargos(filteredEntries, filter, t);

                return filteredEntries;
            });
        }


        public AuditLogCargo GetLogEntryWithDataById(long logId)
        {
            return GetLogEntryWithDataById(logId, null);
        }

        [Log]
        internal AuditLogCargo GetLogEntryWithDataById(long logId, ITransactionHelper transaction)
        {
            // Fetches one entry by id in a single SQL call. No filter validation and no separate
            // data-attachment step run here, unlike the list methods.
            return DataHelper.TransactionWrapper(transaction, t => { return _sqlDb.GetLogEntryWithDataById(logId, t); });
        }

        public List<AuditLogCargoDisplay> ListAuditLogEntriesWithDisplayInformationAttached(List<AuditLogCargo> logEntries)
        {
            return ListAuditLogEntriesWithDisplayInformationAttached(logEntries, null);
        }

        [Log]
        internal List<AuditLogCargoDisplay> ListAuditLogEntriesWithDisplayInformationAttached(List<AuditLogCargo> logEntries, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                // All lookups for the batch happen once here, so each entry below is resolved from
                // the maps rather than by one query per entry.
                PopulateDisplayMaps(logEntries, t, out var employeeMap, out var positionMap, out var userMap);

                var cargos = new List<AuditLogCargoDisplay>();

                foreach (var logEntry in logEntries)
                {
                    var displayCargo = AuditLogCargoDisplay.FromBaseCargo(logEntry);

                    // The subject display may append the stored original subject name when the
                    // subject is resigned; the target call passes true and never does.
                    displayCargo.SubjectDisplay = GetAuditIdentityDisplay(displayCargo, employeeMap, userMap, positionMap, false);
                    displayCargo.TargetDisplay = GetAuditIdentityDisplay(displayCargo, employeeMap, userMap, positionMap, true);

                    //The audit view needs the attached display information, but in the data format.
                    //The data is stored in strings in the same format.
                    if (logEntry.Data.Count == 1)
                    {
                        //This is only possible for "fake/temporary" log cargos with only a single data item
                        //since underlying data is supposed to be list, which we cant have unless we call the other overload of ShowValueInDataFormat()
                        displayCargo.DetailsDisplay = GetAuditDataDetailsDisplay(displayCargo.Data)[0];
                    }

                    cargos.Add(displayCargo);
                }

                return cargos;
            });
        }

        /// <summary>
        /// Builds employee, position and user lookup maps for a batch of entries. Ids are taken
        /// from both subject and target. A missing id becomes MinValue so that it can be filtered
        /// out in the same step as the resigned sentinels, and then duplicates are removed. For
        /// example, subjects with employee 4 and -999 plus a target with employee 4 give the list
        /// [4]. Employees fetched by position are merged into the employee map, and the position
        /// map is derived from every position those employees hold.
        /// </summary>
        private static void PopulateDisplayMaps(List<AuditLogCargo> logEntries, ITransactionHelper t, out Dictionary<int, EmployeeCargo> employeeMap, out Dictionary<long, EmployeeCargo> positionMap, out Dictionary<string, BrukerCargo> userMap)
        {
            // Every entry is expected to have a Subject, which is read without a null check.
            // Target may be null, in which case it contributes nothing.
            List<int> employeeIds = logEntries
                .Select(x => x.Subject.EmployeeId.GetValueOrDefault(int.MinValue))
                .Concat(logEntries.Select(x => x.Target?.EmployeeId ?? int.MinValue))
                .Where(x => x != int.MinValue && x != ResignedEmployeeId)
                .Distinct()
                .ToList();
            List<long> positionIds = logEntries
                .Select(x => x.Subject.PositionId.GetValueOrDefault(long.MinValue))
                .Concat(logEntries.Select(x => x.Target?.PositionId ?? long.MinValue))
                .Where(x => x != long.MinValue && x != ResignedPositionId)
                .Distinct()
                .ToList();
            // "user_resigned" is the user-id marker for a resigned superuser and is left out of
            // the lookup, like the numeric sentinels above.
            List<string> userIds = logEntries
                .Select(x => x.Subject.BrukerId)
                .Concat(logEntries.Select(x => x.Target?.BrukerId))
                .Where(x => !string.IsNullOrEmpty(x) && x != "user_resigned")
                .Distinct()
                .ToList();

            var employeeService = new EmployeeService();

            employeeMap = employeeIds.Count > 0
                ? employeeService.GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds(null, employeeIds, true, false, t)
                : new Dictionary<int, EmployeeCargo>();

            // The position-based query returns a map keyed by employee id, the same shape as
            // employeeMap, which is why it can be merged below.
            var tempMap = positionIds.Count > 0
                ? employeeService.GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds(positionIds, null, true, false, t)
                : new Dictionary<int, EmployeeCargo>();

            positionMap = new Dictionary<long, EmployeeCargo>();

            if (tempMap.Count > 0)
            {
                foreach (var kvpTemp in tempMap)
                {
                    // An employee already fetched by employee id keeps its first cargo; the
                    // position query only adds employees not seen yet.
                    if (!employeeMap.ContainsKey(kvpTemp.Key))
                    {
                        employeeMap.Add(kvpTemp.Key, kvpTemp.Value);
                    }
                }
            }

            // Built from every position of every loaded employee, not only from the requested
            // position ids, so a position resolves whenever its holder was loaded by either query.
            // If two employees list the same position, the first one enumerated keeps it.
            foreach (var emp in employeeMap.Values)
            {
                foreach (var position in emp.AllPositions.ToList())
                {
                    if (!positionMap.ContainsKey(position.PositionId))
                    {
                        positionMap.Add(position.PositionId, emp);
                    }
                }
            }

            var userService = new BrukerService();

            // Users are fetched only when at least one non-resigned id exists; otherwise an empty
            // map is used and no call is made, the same as for the employee and position queries.
            userMap = userIds.Count > 0
                ? userService.ListBrukersByIdsOrAll(userIds, t)
                : new Dictionary<string, BrukerCargo>();
        }

        #endregion

        #region SAVE/UPDATE METHODS

        public void DeleteLogEntriesInDateRange(DateTime from, DateTime to)
        {
            DeleteLogEntriesInDateRange(from, to, null);
        }

        [Log]
        internal void DeleteLogEntriesInDateRange(DateTime from, DateTime to, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // A range where from equals to passes; only a reversed range throws.
                if (from > to)
                {
                    throw new ValidationException("Invalid date range for deleting logs in range!");
                }

                // Data rows are deleted before their entries so that no data row is left behind
                // for an entry that no longer exists. Both deletes share transaction t.
                _sqlDb.DeleteLogDataForLogsInDateRange(from, to, t);

                _sqlDb.DeleteLogEntriesInDateRange(from, to, t);
            });
        }

        // Delete log entries by log ID
        public void DeleteLogEntryById(long entryId)
        {
            DeleteLogEntryById(entryId, null);
        }

        [Log]
        internal void DeleteLogEntryById(long entryId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // Same order as the range delete: the entry's data first, then the entry itself.
                _sqlDb.DeleteLogDataByLogIds(new List<long>() { entryId }, t);

                _sqlDb.DeleteLogEntryById(entryId, t);
            });
        }

        /// <summary>
        /// Public pass-through so callers outside the assembly can save one entry inside their own
        /// transaction. The static background-save default still applies.
        /// </summary>
        public void SaveNewLogEntryWithTransaction(AuditLogCargo log, ITransactionHelper transaction)
        {
            SaveNewLogEntry(log, transaction);
        }

        public void SaveNewLogEntry(AuditLogCargo log)
        {
            SaveNewLogEntry(log, null);
        }

        internal void SaveNewLogEntry(AuditLogCargo log, ITransactionHelper transaction)
        {
            // A single entry goes through the list path, so it gets the same validation, identity
            // filling and background handling as a batch.
            SaveNewLogEntriesInList(new List<AuditLogCargo>() { log }, transaction);
        }

        public void SaveNewLogEntriesInList(List<AuditLogCargo> logs)
        {
            SaveNewLogEntriesInList(logs, null);
        }

        internal void SaveNewLogEntriesInList(List<AuditLogCargo> logs, ITransactionHelper transaction)
        {
            // Uses the static default set by OverrideBackgroundSave, which is true unless it has
            // been changed.
            SaveNewLogEntriesInListWithBackgroundSaveHandler(logs, _shouldSaveInBackgroundIfTransactionCompletes, transaction);
        }

        public void SaveNewLogEntriesInListWithSaveHandler(List<AuditLogCargo> logs, bool saveInBackground)
        {
            SaveNewLogEntriesInListWithBackgroundSaveHandler(logs, saveInBackground, null);
        }

        [Log]
        internal void SaveNewLogEntriesInListWithBackgroundSaveHandler(List<AuditLogCargo> logs, bool saveInBackground, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // With background saving, nothing is written now. A task is queued on t and runs
                // after t completes, with a null transaction so that HandleSavingNewLogEntries
                // obtains its own. The logs list is captured by reference, so any changes made to
                // it before the task runs are what get saved. Without background saving, the
                // entries are written as part of t.
                if (saveInBackground)
                {
                    t.AddTaskToRunInBackgroundWhenTransactionCompletes(() =>
                    {
                        HandleSavingNewLogEntries(logs, null);
                    });
                }
                else
                {
                    HandleSavingNewLogEntries(logs, t);
                }
            });
        }

        /// <summary>
        /// Performs the actual save. It checks the disabled flag, adds alphanumeric department
        /// data, builds one lookup map for the whole batch, then validates and fills each entry,
        /// writes the entries and finally writes their data. Every log is validated before any row
        /// is written, so one invalid entry stops the whole batch.
        /// </summary>
        private void HandleSavingNewLogEntries(List<AuditLogCargo> logs, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // Checked before the empty-list test, so a disabled system writes the debug
                // message even for empty input.
                if (IsLoggingDisabled(t))
                {
                    _log.Debug("Audit logging disabled. Skipping saving the list");
                    return;
                }

                if (logs.IsNullOrEmpty())
                {
                    return;
                }

                // Runs before validation, so the added alphanumeric items are also held to the
                // length and suffix rules in ValidateNewAuditLog.
                AddDepartmentAlphaDataIfNeeded(logs, t);

                // A single map serves the whole batch, so the user, position and employee lookups
                // run once instead of once per entry.
                var dataMap = GetAuditLogSaveMap(logs, t);

                foreach (var log in logs)
                {
                    ValidateNewAuditLog(log);

                    PopulateLogEntryMissingData(log, dataMap);
                }

                // Entries must be written before their data: SaveNewAuditLogDataForCargosInList
                // throws for any entry still marked IsNew, so the data step depends on this write
                // coming first.
                _sqlDb.SaveNewAuditLogEntriesInList(logs, t);

                // false skips a second disabled-flag check, since the flag was already checked at
                // the top of this method.
                SaveNewAuditLogDataForCargosInList(logs, t, false);
            });
        }

        /// <summary>
        /// When this installation uses alphanumeric department ids, adds a DepartmentIdAlphanumeric
        /// item list beside each DepartmentId list that lacks one. Before and after values are
        /// parsed as ints, looked up in one batch and mapped item by item, keeping the suffix. For
        /// example, DepartmentId before "12" and after "15", with only 12 known as "A12", gives an
        /// item with before "A12" and after null. Each early return leaves the logs unchanged.
        /// </summary>
        private void AddDepartmentAlphaDataIfNeeded(List<AuditLogCargo> logs, ITransactionHelper transaction)
        {
            if (!_baseDataService.IsDepartmentIdAlphaNumeric(transaction))
            {
                return;
            }

            List<AuditLogCargo> relevantLogs = logs
                .Where(log => log.Data != null && log.Data.ContainsKey(AuditLogDataKey.DepartmentId) && !log.Data.ContainsKey(AuditLogDataKey.DepartmentIdAlphanumeric))
                .ToList();

            if (relevantLogs.Count == 0)
            {
                return;
            }

            // Null and non-numeric values fail TryParse and are dropped, so a list holding only
            // such values stops here without any department query.
            List<int> departmentIds = relevantLogs
                .SelectMany(log => log.Data[AuditLogDataKey.DepartmentId])
                .Where(data => data != null)
                .SelectMany(data => new[] { data.BeforeData, data.AfterData })
                .Where(value => int.TryParse(value, out _))
                .Select(int.Parse)
                .Distinct()
                .ToList();

            if (departmentIds.Count == 0)
            {
                return;
            }

            // Departments with a blank alphanumeric value are left out, and the stored values are
            // trimmed. ToDictionary throws if the service returns the same department id twice.
            Dictionary<int, string> departmentAlphaMap = new EnhetService()
                .ListDepartmentNameNrAlfa(transaction, departmentIds)
                .Where(department => !string.IsNullOrWhiteSpace(department.DepartmentAlphaNumeric))
                .ToDictionary(department => department.DepartmentId, department => department.DepartmentAlphaNumeric.Trim());

            if (departmentAlphaMap.Count == 0)
            {
                return;
            }

            foreach (var log in relevantLogs)
            {
                // An item is kept if either side resolved, so a change from an unknown department
                // to a known one still records the known side.
                var departmentAlphaData = log.Data[AuditLogDataKey.DepartmentId]
                    .Where(data => data != null)
                    .Select(data => new AuditLogCargoData(
                        GetDepartmentAlphaValue(data.BeforeData, departmentAlphaMap),
                        GetDepartmentAlphaValue(data.AfterData, departmentAlphaMap),
                        data.Suffix))
                    .Where(data => data.BeforeData != null || data.AfterData != null)
                    .ToList();

                if (departmentAlphaData.Count > 0)
                {
                    // Add cannot meet an existing key here, because relevantLogs only holds logs
                    // that lacked DepartmentIdAlphanumeric.
                    log.Data.Add(AuditLogDataKey.DepartmentIdAlphanumeric, departmentAlphaData);
                }
            }
        }

        /// <summary>
        /// Returns the alphanumeric id for a numeric department id string. It returns null when the
        /// text is not an int, is null, or names an id missing from the map.
        /// </summary>
        private static string GetDepartmentAlphaValue(string departmentId, Dictionary<int, string> departmentAlphaMap)
        {
            return int.TryParse(departmentId, out int id) && departmentAlphaMap.TryGetValue(id, out string departmentAlpha)
                ? departmentAlpha
                : null;
        }

        /// <summary>
        /// Collects the identities of every target and subject, then looks up user names, position
        /// records and employee records in at most three queries. User ids are lowercased before
        /// the lookup, and PopulateLogEntryDataForSuperuser lowercases its key the same way. An
        /// empty id list skips its query and leaves that map empty.
        /// </summary>
        private AuditLogSaveMap GetAuditLogSaveMap(List<AuditLogCargo> logs, ITransactionHelper t)
        {
            var identities = logs.Where(x => x.Target != null).Select(x => x.Target)
                .Concat(logs.Where(x => x.Subject != null).Select(x => x.Subject))
                .ToList();

            var userDictionary = new Dictionary<string, string>();
            var userIds = identities.Where(x => !string.IsNullOrEmpty(x.BrukerId)).Select(x => x.BrukerId.ToLowerInvariant()).Distinct().ToList();

            if (userIds.Count > 0)
            {
                userDictionary = _sqlDb.ListBrukerMapForBrukerIds(userIds, t);
            }

            var positionDictionary = new Dictionary<long, AuditLogEmployeeInfo>();
            var positionIds = identities.Where(x => x.PositionId.HasValue).Select(x => x.PositionId.Value).Distinct().ToList();

            if (positionIds.Count > 0)
            {
                positionDictionary = _sqlDb.ListPositionMapForPositionIds(positionIds, t);
            }

            var employeeMap = new Dictionary<int, AuditLogEmployeeInfo>();
            var employeeIds = identities.Where(x => x.EmployeeId.HasValue).Select(x => x.EmployeeId.Value).Distinct().ToList();

            if (employeeIds.Count > 0)
            {
                // O(1) set-based filtering — avoids O(n²) Contains() in the lambda for large unlinked employee sets.
                var employeeIdSet = new HashSet<int>(employeeIds);
                // Employees reachable through a looked-up position are taken from the position
                // records, keeping the first record per employee. For example, ids {5, 7} where
                // only 5 holds a looked-up position give a map containing 5, and 7 is fetched
                // below.
                employeeMap = positionDictionary.Values
                    .Where(x => employeeIdSet.Contains(x.EmployeeId))
                    .GroupBy(x => x.EmployeeId)
                    .ToDictionary(x => x.Key, x => x.First());

                //Make sure to also populate any employees that arent included since they have unlinked logs
                List<int> notFoundInPositionList = employeeIds.Where(x => !employeeMap.ContainsKey(x)).ToList();

                if (notFoundInPositionList.Count > 0)
                {
                    // Only ids not found through positions are queried, and their records are
                    // added to the same map.
                    _sqlDb.ListEmployeeMapForEmployeeIds(notFoundInPositionList, t).ToList().ForEach(x => employeeMap.Add(x.Key, x.Value));
                }
            }

            return new AuditLogSaveMap()
            {
                UserMap = userDictionary,
                EmployeeMap = employeeMap,
                PositionMap = positionDictionary
            };
        }

        #endregion

        #region SAVE/UPDATE METHODS DATA

        /// <summary>
        ///     Save data for multiple AuditLogCargos of which already exist in the database
        /// </summary>
        /// <param name="logList">List of AuditLogCargos</param>
        public void SaveNewAuditLogDataForCargosInList(List<AuditLogCargo> logList, bool checkLoggingDisabledFlag)
        {
            SaveNewAuditLogDataForCargosInList(logList, null, checkLoggingDisabledFlag);
        }

        /// <summary>
        ///     Saves the data of log entries that already exist in the database
        /// </summary>
        /// <param name="logList">List of audit logs containings the data to save</param>
		/// <param name="checkLoggingDisabledFlag">Set to false to not skip saving if the database says logging is disabled</param>
        [Log]
        internal void SaveNewAuditLogDataForCargosInList(List<AuditLogCargo> logList, ITransactionHelper transaction, bool checkLoggingDisabledFlag = true)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // Callers that have already checked the flag pass false, as
                // HandleSavingNewLogEntries does; the public overload passes on the caller's
                // choice.
                if (checkLoggingDisabledFlag && IsLoggingDisabled(t))
                {
                    _log.Debug("Audit logging disabled. Skipping saving");
                    return;
                }

                //Some logs dont have a subject or an audit datetime.
                //Wrapper methods currently rely on these logs to be known in some cases like with holiday key changes,
                //so we cant just ignore those logs like in SaveNewAuditLogEntriesInList.
                //Remove them instead.
                var cargosWithData = logList?.Where(x => x.Data?.Count > 0).ToList();

                if (cargosWithData.IsNullOrEmpty())
                {
                    return;
                }

                // Checked for the whole batch before any data rows are built, so one unsaved entry
                // throws before anything is written.
                foreach (var log in cargosWithData)
                {
                    if (log.IsNew)
                    {
                        throw new ValidationException("Log data can only be saved if the log entry exists!");
                    }
                }

                var dataList = new List<AuditLogDataCargo>();

                foreach (var log in cargosWithData)
                {
                    //First flatten data to our custom class structure.
                    //We do this as late as possible since there will be blank data in some cases.
                    foreach (var originalData in log.Data)
                    {
                        // Null lists and null items are skipped rather than rejected. Each
                        // remaining item becomes one row carrying the entry's LogId, the data key,
                        // both values and the suffix, so a key holding two items gives two rows.
                        if (originalData.Value != null)
                        {
                            foreach (var dataCargo in originalData.Value)
                            {
                                if (dataCargo != null)
                                {
                                    dataList.Add(new AuditLogDataCargo(
                                        log.LogId,
                                        originalData.Key,
                                        dataCargo.BeforeData,
                                        dataCargo.AfterData,
                                        dataCargo.Suffix));
                                }
                            }
                        }
                    }
                }

                // When every list held only nulls, there are no rows and no SQL call is made.
                if (dataList.Count == 0)
                {
                    return;
                }

                _sqlDb.SaveNewAuditLogData(dataList, t);
            });
        }

        public void SaveNewAuditLogData(AuditLogCargo log)
        {
            SaveNewAuditLogData(log, null);
        }

        /// <summary>
        /// Save audit log data for a single log entry
        /// </summary>
        /// <param name="log"></param>
        internal void SaveNewAuditLogData(AuditLogCargo log, ITransactionHelper transaction)
        {
            // The single-entry form passes no flag, so the default of true applies and the
            // disabled setting is checked.
            SaveNewAuditLogDataForCargosInList(new List<AuditLogCargo>() { log }, transaction);
        }

        #endregion

        #region SUPERADMIN TOOL

        public void DeleteAllLogEntriesForEmployee(int employeeId)
        {
            DeleteAllLogEntriesForEmployee(employeeId, null);
        }

        [Log]
        internal void DeleteAllLogEntriesForEmployee(int employeeId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // The MinValue placeholder and the resigned sentinel are rejected, so this cannot
                // delete or rewrite entries already marked as resigned.
                if (employeeId == int.MinValue || employeeId == ResignedEmployeeId)
                {
                    throw new ValidationException("Invalid employee id used for deleting log entries");
                }

                // Entries where the employee is the target are removed together with their data,
                // data first. Entries the employee created are kept, and the last call rewrites
                // their subject.
                _sqlDb.DeleteDataForLogEntriesWhereEmployeeIsTarget(employeeId, t);
                _sqlDb.DeleteLogEntriesWhereEmployeeIsTarget(employeeId, t);

                _sqlDb.ReplaceLogSubjectEmployeeIdWithResigned(employeeId, t);
            });
        }

        public void DeleteAllLogEntriesForPosition(long positionId)
        {
            DeleteAllLogEntriesForPositionInDateIntervalOrAll(positionId, null, null, null);
        }

        public void DeleteAllLogEntriesForPositionInDateIntervalOrAll(long positionId, DateTime? from = null, DateTime? to = null)
        {
            DeleteAllLogEntriesForPositionInDateIntervalOrAll(positionId, from, to, null);
        }

        internal void DeleteAllLogEntriesForPosition(long positionId, ITransactionHelper transaction)
        {
            DeleteAllLogEntriesForPositionInDateIntervalOrAll(positionId, null, null, transaction);
        }

        [Log]
        internal void DeleteAllLogEntriesForPositionInDateIntervalOrAll(long positionId, DateTime? from, DateTime? to, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // Entries targeting the position are removed within the given range, or in full
                // when from and to are null. Subject references to the position in the same range
                // are replaced with ResignedPositionId instead of being deleted.
                if (positionId == long.MinValue || positionId == ResignedPositionId)
                {
                    throw new ValidationException("Invalid position id used for deleting log entries");
                }

                _sqlDb.DeleteDataForLogEntriesWherePositionIsTargetInDateRangeOrAll(positionId, from, to, t);
                _sqlDb.DeleteLogEntriesWherePositionIsTargetInDateIntervalOrAll(positionId, from, to, t);

                _sqlDb.ReplaceLogSubjectPositionIdWithValueInDateIntervalOrAll(positionId, ResignedPositionId, from, to, t);
            });
        }

        public void ReplaceLogPositionIdWithNewValue(long positionIdToReplace, long newPositionId)
        {
            ReplaceLogPositionIdWithNewValue(positionIdToReplace, newPositionId, null);
        }

        public void ReplaceLogPositionIdWithNewValuePublic(long positionIdToReplace, long newPositionId, ITransactionHelper transaction = null)
        {
            ReplaceLogPositionIdWithNewValue(positionIdToReplace, newPositionId, transaction);
        }

        [Log]
        internal void ReplaceLogPositionIdWithNewValue(long positionIdToReplace, long newPositionId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // Moves both subject and target references to the new id. The subject call gets
                // null dates, which covers all entries.
                _sqlDb.ReplaceLogSubjectPositionIdWithValueInDateIntervalOrAll(positionIdToReplace, newPositionId, null, null, t);
                _sqlDb.ReplaceLogTargetPositionIdWithValue(positionIdToReplace, newPositionId, t);
            });
        }

        public void MoveLogEntriesBetweenPositions(long positionIdToReplace, long newPositionId)
        {
            MoveLogEntriesBetweenPositions(positionIdToReplace, newPositionId, null);
        }

        [Log]
        internal void MoveLogEntriesBetweenPositions(long positionIdToReplace, long newPositionId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // Passes both ids together with AuditEventType.UpdateAbsence to the SQL move. No
                // validation of the ids happens here.
                _sqlDb.MoveLogEntriesToNewPositionTarget(positionIdToReplace, newPositionId, AuditEventType.UpdateAbsence, t);
            });
        }


        public void ReplaceLogBrukerIdsWithNewValue(string userIdToReplace, string idToReplaceWith)
        {
            ReplaceLogBrukerIdsWithNewValue(userIdToReplace, idToReplaceWith, null);
        }

        [Log]
        internal void ReplaceLogBrukerIdsWithNewValue(string userIdToReplace, string idToReplaceWith, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // Rewrites the user id in both the subject and the target columns, inside the same
                // transaction.
                _sqlDb.ReplaceLogSubjectBrukerIdWithValue(userIdToReplace, idToReplaceWith, t);
                _sqlDb.ReplaceLogTargetBrukerIdWithValue(userIdToReplace, idToReplaceWith, t);
            });
        }

        public void DeleteAllLogInfoForBrukerId(string userId)
        {
            DeleteAllLogInfoForBrukerId(userId, null);
        }

        [Log]
        internal void DeleteAllLogInfoForBrukerId(string userId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // Rejects empty ids and the resigned marker. Entries targeting the user are then
                // removed along with their data, and entries the user created are kept with their
                // subject rewritten.
                if (string.IsNullOrEmpty(userId) || userId == "user_resigned")
                {
                    throw new ValidationException("Invalid user id used for deleting log entries");
                }

                _sqlDb.DeleteDataForLogEntriesWhereUserIsTarget(userId, t);
                _sqlDb.DeleteLogEntriesWhereUserIsTarget(userId, t);

                _sqlDb.ReplaceLogSubjectBrukerIdsWithResigned(userId, t);
            });
        }
        #endregion

        #region HELPER METHODS

        /// <summary>
        /// Turns a data dictionary into one display row per item. JSON values are first re-keyed
        /// and translated; then the key gets its display name and each side gets its readable form.
        /// Null input gives null, and an empty dictionary gives an empty list. For example, an
        /// ApprovalStatus item gives one row whose sides each show the stored value followed by the
        /// translated status in parentheses.
        /// </summary>
        [Log]
        public List<DataDetailsModel> GetAuditDataDetailsDisplay(Dictionary<AuditLogDataKey, List<AuditLogCargoData>> data)
        {
            if (data == null)
            {
                return null;
            }

            var wrappers = new List<DataDetailsModel>();

            // Works on a translated copy, so the caller's dictionary is not modified.
            data = TransformLogDataWithJsonKeysTranslated(data);

            foreach (var dataPair in data)
            {
                //Create a model for each list item
                foreach (var dataCargo in dataPair.Value)
                {
                    var auditDataModelBefore = GetAuditLogDataAsReadableFormat(dataPair.Key, dataCargo.BeforeData);
                    var auditDataModelAfter = GetAuditLogDataAsReadableFormat(dataPair.Key, dataCargo.AfterData);

                    var wrapper = new DataDetailsModel(GetAuditDataKeyTranslation(dataPair.Key), auditDataModelBefore, auditDataModelAfter);

                    wrappers.Add(wrapper);
                }
            }

            return wrappers;
        }

        /// <summary>
        /// Fills Data and DataCount on entries that were returned without data. Two queries run for
        /// the distinct log ids: one for data items matching the filter and one for the total data
        /// count per log. An entry with no matching items gets an empty dictionary rather than
        /// null, and an entry missing from the count map gets DataCount 0.
        /// </summary>
        private void AttachLogDataToLogCargos(List<AuditLogCargo> filteredEntries, AuditLogFilter filter, ITransactionHelper t)
        {
            if (filteredEntries.Count == 0)
            {
                return;
            }

            List<long> ids = filteredEntries.Select(x => x.LogId).Distinct().ToList();

            Dictionary<long, AuditLogDataMap> auditLogData = _sqlDb.ListFilteredAuditLogDataForIdsWithOneDataItem(filter, ids, t);
            Dictionary<long, int> nrLogDataObjectsDict = ids.Count > 0 ? _sqlDb.GetMapOfLogIdsWithNrOfOverallDataTheyHave(ids, t) : new Dictionary<long, int>();

            foreach (var filteredEntry in filteredEntries)
            {
                filteredEntry.DataCount = nrLogDataObjectsDict.TryGetValue(filteredEntry.LogId, out int count) ? count : 0;

                if (auditLogData.TryGetValue(filteredEntry.LogId, out var auditLogDataCargo))
                {
                    foreach (var dataGrouped in auditLogDataCargo.DataList.GroupBy(x => x.Key))
                    {
                        filteredEntry.Data = dataGrouped.ToDictionary(
                            x => x.Key,
                            x => dataGrouped.Select(y => new AuditLogCargoData(y.DataBefore, y.DataAfter, y.KeySuffix)).ToList());
                    }
                }
                else
                {
                    filteredEntry.Data = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>();
                }
            }
        }

        /// <summary>
        /// Copies the data dictionary item by item and replaces only values that look like
        /// non-empty JSON objects. Plain values and suffixes are carried over unchanged.
        /// </summary>
        private Dictionary<AuditLogDataKey, List<AuditLogCargoData>> TransformLogDataWithJsonKeysTranslated(Dictionary<AuditLogDataKey, List<AuditLogCargoData>> originalAuditData)
        {
            var transformedAuditData = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>();

            foreach (var dataPair in originalAuditData)
            {
                transformedAuditData.Add(dataPair.Key, new List<AuditLogCargoData>());

                foreach (var dataCargo in dataPair.Value)
                {
                    var newBeforeData = dataCargo.BeforeData;
                    var newAfterData = dataCargo.AfterData;

                    if (HasJsonData(dataCargo.BeforeData))
                    {
                        newBeforeData = GetJsonWithAuditKeysReplacedWithTranslations(dataCargo.BeforeData);
                    }

                    if (HasJsonData(dataCargo.AfterData))
                    {
                        newAfterData = GetJsonWithAuditKeysReplacedWithTranslations(dataCargo.AfterData);
                    }

                    transformedAuditData[dataPair.Key].Add(new AuditLogCargoData(newBeforeData, newAfterData, dataCargo.Suffix));
                }
            }

            return transformedAuditData;
        }

        /// <summary>
        /// Treats the JSON as a flat object of string values. A property name that maps to an
        /// AuditLogDataKey is replaced by its display name, and its value by the readable form for
        /// that key; other names and values are copied unchanged. The result is serialized back to
        /// a JSON string for display.
        /// </summary>
        private string GetJsonWithAuditKeysReplacedWithTranslations(string currentData)
        {
            var json = JsonConvert.DeserializeObject<Dictionary<string, string>>(currentData);
            var newJson = new Dictionary<string, string>();

            foreach (var entry in json)
            {
                string auditValue = entry.Value;
                var key = entry.Key;

                //If the value is an int, it could be an id pointing to a string. Get that string instead of the id
                AuditLogDataKey? auditKey = AuditableExtensions.TryParseAuditLogDataKeyFromPropertyName(key);

                if (auditKey != null)
                {
                    //The value is on the format we expect. We can translate it better to the user
                    key = GetAuditDataKeyTranslation((AuditLogDataKey)auditKey);
                    auditValue = GetAuditLogDataAsReadableFormat((AuditLogDataKey)auditKey, auditValue);
                }

                newJson.Add(key, auditValue);
            }

            return JsonConvert.SerializeObject(newJson);
        }

        /// <summary>
        /// Maps a stored value to display text according to its key, and returns blank values
        /// unchanged. A case returns only when its parse succeeds; otherwise it breaks to the
        /// OrderKey override and finally to the raw value. A value that parses but has no entry in
        /// a helper's table throws NotImplementedException from that helper.
        /// </summary>
        private string GetAuditLogDataAsReadableFormat(AuditLogDataKey dataKey, string data)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                return data;
            }

            switch (dataKey)
            {
                case AuditLogDataKey.ExportResultOption:
                    // Enum.TryParse accepts member names as well as numeric strings, so either
                    // stored form reaches the translation.
                    if (Enum.TryParse(data, out ExportResultIn exportResultIn))
                    {
                        return GetExportResultInTranslation(exportResultIn);
                    }
                    break;
                case AuditLogDataKey.ApprovalStatus:
                    if (Enum.TryParse(data, out ApprovalStatusEnum auditApprovalStatus))
                    {
                        string translation = GetAuditDataTranslationForApprovalStatus(auditApprovalStatus);

                        // The raw value stays in front, so a stored status name is followed by its
                        // translation in parentheses.
                        return $"{data} ({translation})";
                    }
                    break;
                case AuditLogDataKey.ExportType:
                    if (Enum.TryParse(data, out ExportTypeEnum auditExportType))
                    {
                        return GetAuditDataTranslationForExportType(auditExportType);
                    }
                    break;
                case AuditLogDataKey.WidgetDisplayType:
                    if (Enum.TryParse(data, out WidgetDisplayType widgetDisplayType))
                    {
                        return GetAuditDataTranslationForWidgetDisplayType(widgetDisplayType);
                    }
                    break;
                case AuditLogDataKey.OrderType:
                    if (Enum.TryParse(data, out OrderType orderType))
                    {
                        return GetAuditDataTranslationForOrderEnum(orderType);
                    }
                    break;
                case AuditLogDataKey.WidgetType:
                    if (Enum.TryParse(data, out WidgetType widgetType))
                    {
                        return GetAuditDataTranslationForWidgetType(widgetType);
                    }
                    break;
                case AuditLogDataKey.ReportType:
                    if (Enum.TryParse(data, out RapportTypeEnum reportTypeEnum))
                    {
                        return RapporteringService.GetReportNameFromReportType(reportTypeEnum);
                    }
                    break;
                case AuditLogDataKey.AttendanceReportIdType:
                    if (int.TryParse(data, out int result))
                    {
                        // Only 0 and 1 have text; any other int falls through to the raw value.
                        switch (result)
                        {
                            case 0: return WinTid.AttendenceReportLonnsNr;
                            case 1: return WinTid.AttendenceReportPersonNo;
                        }
                    }
                    break;
                case AuditLogDataKey.AbsenceCodeCountIn:
                    if (int.TryParse(data, out int freeTimeType))
                    {
                        switch (freeTimeType)
                        {
                            case 0: return WinTid.Timer;
                            case 1: return WinTid.Dager;
                        }
                    }
                    break;
                case AuditLogDataKey.AbsenceCodeType:
                    if (int.TryParse(data, out int iaCode))
                    {
                        // 0 means a regular absence. Any other number is treated as a category id
                        // and looked up without a transaction, giving the time-off text followed
                        // by the category number and name.
                        if (iaCode == 0)
                        {
                            return WinTid.AbsenceCodeRegularAbsence;
                        }
                        KategoriCargo cd = _baseDataService.HentKategoriInfo(iaCode, null);

                        return $"{WinTid.AbsenceCodeAvspasseringsFravaer} ({cd.KategoriNr} | {cd.KategoriNavn})";

                    }
                    break;
                case AuditLogDataKey.UpdateFlexitime:
                    if (Enum.TryParse(data, out AbsenceCodeFlexitimeUpdateTypeEnum flexiTimeType))
                    {
                        return GetAuditDataTranslationForFlexiTimeUpdateEnum(flexiTimeType);
                    }
                    //If its not part of the enum its probably an abscense code id which was used on the absence code. Default to the logic below which displays an id if the tied absence code isnt found
                    break;
                case AuditLogDataKey.OvertimeCodesMinimumRule:
                case AuditLogDataKey.OvertimeCodesMaximumRule:
                    if (int.TryParse(data, out int otcodeRule))
                    {
                        return GetAuditDataTranslationForOvertimeCodeMinMax(otcodeRule);
                    }
                    break;
                case AuditLogDataKey.OvertimeCodesOvertimeCategory:
                    if (int.TryParse(data, out int categoryId))
                    {
                        return GetAuditDataTranslationForOvertimeCategory(categoryId);
                    }
                    break;
                case AuditLogDataKey.OvertimeGrossPayRateCalculationWeeklyLimit:
                case AuditLogDataKey.OvertimeGrossPayRateCalculationPayRate:
                    if (int.TryParse(data, out int limit))
                    {
                        // int.MinValue is shown as null; any other int is shown as its decimal
                        // text.
                        return limit == int.MinValue ? null : limit.ToString();
                    }
                    break;
                case AuditLogDataKey.AttendanceUpdateCostcenter:
                    if (Enum.TryParse(data, out OppdateringsmetodeKostnadsted updateCostCenter))
                    {
                        return GetAuditDataTranslationForUpdateCostCenter(updateCostCenter);
                    }
                    break;
                case AuditLogDataKey.AttendanceUpdateProduction:
                    if (Enum.TryParse(data, out OppdateringsmetodeProdukjson updateProduction))
                    {
                        return GetAuditDataTranslationForUpdateProduction(updateProduction);
                    }
                    break;
                case AuditLogDataKey.AttendanceUpdateExtras:
                    if (Enum.TryParse(data, out OppdateringsmetodeTillegg updateExtra))
                    {
                        return GetAuditDataTranslationForUpdateExtra(updateExtra);
                    }
                    break;
                case AuditLogDataKey.AttendanceUpdateSumtime:
                case AuditLogDataKey.AttendanceUpdateSumtimereal:
                case AuditLogDataKey.AttendanceUpdateSumOvertime:
                case AuditLogDataKey.AttendanceUpdateSumOvertimereal:
                    if(Enum.TryParse(data, out OppdateringsmetodeSum updateSum))
                    {
                        return GetAuditDataTranslationForUpdateSum(updateSum);
                    }
                    break;
                case AuditLogDataKey.AttendanceCategoryresultForAttendance:
                    if (int.TryParse(data, out int resultCategoryType))
                    {
                        return GetAuditDataTranslationForResultCategoryType(resultCategoryType);
                    }
                    break;
                case AuditLogDataKey.AttendanceCategoryresultOverAttendance:
                    if (int.TryParse(data, out int categoryType))
                    {
                        return GetAuditDataTranslationForResultCategoryBeyondAttendanceType(categoryType);
                    }
                    break;
                case AuditLogDataKey.CalculationSchemeNegativeDayExtension:
                    if (int.TryParse(data, out int extensionType))
                    {
                        return GetAuditDataTranslationCalculationSchemeNegativeDayExtension(extensionType);
                    }
                    break;
                case AuditLogDataKey.AttendanceManageOnplacetime:
                    if (int.TryParse(data, out int musteringType))
                    {
                        return GetAuditDataTranslationForMusteringType(musteringType);
                    }
                    break;
                case AuditLogDataKey.CalculationSchemeAbsence:
                    if (Enum.TryParse(data, out AbsenceHandlingEnum absenceHandling))
                    {
                        return GetAuditDataTranslationForCalculationSchemeAbsence(absenceHandling);
                    }
                    break;
                case AuditLogDataKey.CalculationSchemeWorkHourLength:
                case AuditLogDataKey.CalculationSchemeHolidayValue:
                case AuditLogDataKey.CalculationSchemeDayExtension:
                case AuditLogDataKey.CalculationSchemeNewDayAfter:
                case AuditLogDataKey.CalculationSchemeNumberOfVacationHours:
                case AuditLogDataKey.CalculationRoundingBefore:
                case AuditLogDataKey.CalculationRoundingAfter:
                case AuditLogDataKey.FraTid:
                case AuditLogDataKey.TilTid:
                case AuditLogDataKey.AvrundetTid:
                    // Time-of-day keys are parsed with the invariant culture and shown as 24-hour
                    // hours and minutes. A stored value whose time is 07:30 shows as 07:30, and
                    // the date part is dropped.
                    if (DateTime.TryParse(data, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedTime))
                    {
                        return parsedTime.ToString("HH:mm");
                    }
                    break;
                case AuditLogDataKey.CalculationSchemeFlex:
                    if (Enum.TryParse(data, out WorkingTimeTypeEnum workingTimeType))
                    {
                        return GetAuditDataTranslationForTimeType(workingTimeType);
                    }
                    break;
                case AuditLogDataKey.TimeTypeNr:
                    if (Enum.TryParse(data, out CalculationTimesTypes calculationTimesType))
                    {
                        return GetAuditDataTranslationForCalculationTimeType(calculationTimesType);
                    }
                    break;
                case AuditLogDataKey.CalculationTimeDayNumber:
                    if (Enum.TryParse(data, out CalculationFormDaysEnum calculationFormDaysType))
                    {
                        return GetAuditDataTranslationForTypeOfWorkingHours(calculationFormDaysType);
                    }
                    break;
                case AuditLogDataKey.TimeTypeRounding:
                    if (string.IsNullOrEmpty(data) == false)
                    {
                        // Only the first character is used, so "IK" would be read as 'I'.
                        return GetAuditDataTranslationForRoundingTimeType(data[0]);
                    }
                    break;
            }

            // Reached for every key whose case did not return. Only OrderKey has overrides; every
            // other key ends with the raw value.
            string niceTranslationValue = GetTranslationOverrideforAuditLogDataKeyAndValue(dataKey, data);
            if (niceTranslationValue != null)
            {
                return niceTranslationValue;
            }

            return data;
        }

        /// <summary>
        /// Maps each approval status to its resource text; a status outside the eight entries
        /// throws NotImplementedException. The dictionary is rebuilt on every call.
        /// </summary>
        public static string GetAuditDataTranslationForApprovalStatus(ApprovalStatusEnum status)
        {
            var translations = new Dictionary<ApprovalStatusEnum, string>()
            {
                { ApprovalStatusEnum.NotApproved, WinTid.NotApproved },
                { ApprovalStatusEnum.Employee, WinTid.ApprovedByEmployee },
                { ApprovalStatusEnum.EmployeeAndManager, WinTid.ApprovedByEmployeeAndManager },
                { ApprovalStatusEnum.EmployeeAndManagerTransferred, WinTid.ApprovedByEmployeeAndManagerAndTransferred },
                { ApprovalStatusEnum.Manager, WinTid.ApprovedByManager },
                { ApprovalStatusEnum.ManagerAndTransferred, WinTid.ApprovedByManagerAndTransferred },
                { ApprovalStatusEnum.Transferred, WinTid.Transferred },
                { ApprovalStatusEnum.EmployeeAndTransferred, WinTid.ApprovedByEmployeeAndTransferred }
            };

            if (translations.TryGetValue(status, out string retVar))
            {
                return retVar;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Resolves a data key's display name in three steps: the explicit table, then a resource
        /// string named exactly like the enum member, then "Missing: " followed by the member name.
        /// A new key therefore needs either a table entry or a matching resource to avoid showing
        /// the Missing text.
        /// </summary>
        public static string GetAuditDataKeyTranslation(AuditLogDataKey dataKey)
        {
            var translations = new Dictionary<AuditLogDataKey, string>()
            {
                { AuditLogDataKey.TransferredBy, WinTid.WinTid_TransferredBy },
                { AuditLogDataKey.TransferredDate, WinTid.WinTid_TransferredTime },
                { AuditLogDataKey.PositionId, WinTid.EmployeePositionId },
                { AuditLogDataKey.SocialSecurityNumber, WinTid.SocialSecurityNr },
                { AuditLogDataKey.LanguageCode, WinTid.Language },
                { AuditLogDataKey.HasTwoFactorAuth, WinTid.TwoFactorAuthentication },
                { AuditLogDataKey.ExternalEmployeeId, WinTid.EmployeeId },
                { AuditLogDataKey.Description, WinTid.Description },
                { AuditLogDataKey.BirthDate, WinTid.Birthday },
                { AuditLogDataKey.Password, WinTid.WinTid_Generell_Passord },
                { AuditLogDataKey.NONE, WinTid.None },
                { AuditLogDataKey.EmployeeId, WinTid.InternalEmployeeId },
                { AuditLogDataKey.DefaultDashboardSetup, WinTid.DefaultSetup },
                { AuditLogDataKey.Lonnart, WinTid.WageType },
                { AuditLogDataKey.KategoriNr, WinTid.CategoriesCategoryNr },
                { AuditLogDataKey.OtCriteria, WinTid.Wintid_Wagetype_OtCriteria },
                { AuditLogDataKey.ExportResultOption, WinTid.ExportResultIn },
                { AuditLogDataKey.CategoryName, WinTid.CategoriesCategoryName },
                { AuditLogDataKey.ProjectApproved, WinTid.ProjectApproved },
                { AuditLogDataKey.DateApproved, WinTid.ApprovedOn },
                { AuditLogDataKey.StartDate, WinTid.Wintid_Export_StartDatePeriod },
                { AuditLogDataKey.EndDate, WinTid.Wintid_Export_EndDatePeriod },
                { AuditLogDataKey.CalculationSchemeId, WinTid.schemaNumber },
                { AuditLogDataKey.BerTillNavn, WinTid.ExtrasName },
                { AuditLogDataKey.CalculationSchemeExtraNr, WinTid.ExtrasNr },
                { AuditLogDataKey.CalculationSchemeAbsence, WinTid.HandlingAbsence },
                { AuditLogDataKey.CalculationSchemeRounding, WinTid.RoundingOffRule },
                { AuditLogDataKey.CalculationSchemeTypeCode, WinTid.CalculationFormExportName },
                { AuditLogDataKey.CalculationSchemeShortName, WinTid.CalculationFormShortName },
                { AuditLogDataKey.CalculationSchemeWorkHourLength, WinTid.WourkHourLength },
                { AuditLogDataKey.CalculationSchemeFlex, WinTid.TypeOfWorkHours },
                { AuditLogDataKey.CalculationSchemeShallChange, WinTid.ChangeThisSchema },
                { AuditLogDataKey.CalculationSchemeHolidayValue, WinTid.ValueForHoliday },
                { AuditLogDataKey.CalculationSchemeNegativeDayExtension, WinTid.RulesForWorkingPastMidnight },
                { AuditLogDataKey.CalculationSchemeDayExtension, WinTid.LengthOfSchema },
                { AuditLogDataKey.CalculationSchemeNewDayAfter, WinTid.HowLongAwayBeforeNewDayStarts },
                { AuditLogDataKey.CalculationSchemeUseFixedValueForVacation, WinTid.Wintid_General_UseFixedValueForVacation },
                { AuditLogDataKey.CalculationSchemeNumberOfDays, WinTid.Wintid_General_NumberOfDays },
                { AuditLogDataKey.CalculationSchemeNumberOfVacationHours, WinTid.AntallTimer },
                { AuditLogDataKey.CalculationSchemeBreak, WinTid.BrakeRule },
                { AuditLogDataKey.CalculationSchemeMinMax, WinTid.MinMaxOvertimRule },
                { AuditLogDataKey.FraTid, WinTid.FraTid },
                { AuditLogDataKey.TilTid, WinTid.ToTime },
                { AuditLogDataKey.TimeTypeNr, WinTid.TimeType },
                { AuditLogDataKey.AvrundetTid, WinTid.RoundedTime },
                { AuditLogDataKey.FratidDagnr, WinTid.RoundingFromTimeDayNumber },
                { AuditLogDataKey.TiltidDagnr, WinTid.RoundingToTimeDayNumber },
                { AuditLogDataKey.BsaDayNumber, WinTid.RoundingBsaDayNumber },
                { AuditLogDataKey.CalculationTimeDayNumber, WinTid.Wintid_Calender_DayNr },
                { AuditLogDataKey.CalculationRoundingBefore, WinTid.RoundingOffBefore },
                { AuditLogDataKey.CalculationRoundingAfter, WinTid.RoundingOffAfter },
                { AuditLogDataKey.SkDagNr, WinTid.TimeZoneDayNumber },
                { AuditLogDataKey.SkTidssoneNr, WinTid.TimeZoneNumber },
                { AuditLogDataKey.SkTillTypeNr, WinTid.ExtrasType },
                { AuditLogDataKey.SkDagtype, WinTid.TimeZoneDayType },
                { AuditLogDataKey.SkSondag, WinTid.Sunday },
                { AuditLogDataKey.SkMandag, WinTid.Monday },
                { AuditLogDataKey.SkTirsdag, WinTid.Tuesday },
                { AuditLogDataKey.SkOnsdag, WinTid.Wednesday },
                { AuditLogDataKey.SkTorsdag, WinTid.Thursday },
                { AuditLogDataKey.SkFredag, WinTid.Friday },
                { AuditLogDataKey.SkLordag, WinTid.Saturday },
                { AuditLogDataKey.MinimumPasswordLength, WinTid.Wintid_PasswordRules_MinimumLength },
                { AuditLogDataKey.UnsuccessfulAttemptsLimit, WinTid.Wintid_PasswordRules_UncessfulAttempts },
                { AuditLogDataKey.BlockScandinavianLetters, WinTid.Wintid_PasswordRules_BlockScandinavianLetters },
                { AuditLogDataKey.OneCapitalLetter, WinTid.Wintid_PasswordRules_CapitalAtleast },
                { AuditLogDataKey.OneSmallLetter, WinTid.Wintid_PasswordRules_SmallAtleast },
                { AuditLogDataKey.OneNumber, WinTid.Wintid_PasswordRules_NumberAtleast },
                { AuditLogDataKey.SpecialCharacters, WinTid.Wintid_PasswordRules_CharsAtleast },
                { AuditLogDataKey.OmitRequirements, WinTid.Wintid_PasswordRules_NoofRequirements },
                { AuditLogDataKey.ChangePassword, WinTid.Wintid_PasswordRules_UsersChanges },
                { AuditLogDataKey.DaysToChangePassword, WinTid.Wintid_PasswordRules_NoofDays },
                { AuditLogDataKey.DaysNotToChangePasswordSinceLastChange, WinTid.Wintid_PasswordRules_NoOfdaysFromLastDate },
                { AuditLogDataKey.DaysAlertToChangePassword, WinTid.Wintid_PasswordRules_AlertUser },
                { AuditLogDataKey.HelpText, WinTid.Wintid_PasswordRules_HelpText },
                { AuditLogDataKey.SchemeName, WinTid.WinTid_Generell_SkjemaNavn },
                { AuditLogDataKey.DepartmentName, WinTid.WinTid_Generell_Avdelingsnavn },
                { AuditLogDataKey.Name, WinTid.Name },
                { AuditLogDataKey.IsPublicHolidayAllowed, WinTid.Wintid_ShiftPlan_UsePublicHoliday },
                { AuditLogDataKey.ProfileForDayAndFlexTime, WinTid.ProfileForDayAndFlexTime },
                { AuditLogDataKey.ProfileForShiftAndPartTime, WinTid.ProfileForShiftAndPartTime },
                { AuditLogDataKey.Finished, WinTid.Active },
                { AuditLogDataKey.CalculationSchemeAutoGenerated, WinTid.AutoGenerated },
                { AuditLogDataKey.CalculationSchemeExtraCreated, WinTid.ExtraCreated },
                { AuditLogDataKey.CalculationSchemeExtraDeleted, WinTid.ExtraDeleted },
                { AuditLogDataKey.CalculationSchemeExtraUpdated, WinTid.ExtraUpdated },
                { AuditLogDataKey.CalculationSchemeRoundingCreated, WinTid.RoundingOffCreated },
                { AuditLogDataKey.CalculationSchemeRoundingDeleted, WinTid.RoundingOffDeleted },
                { AuditLogDataKey.CalculationSchemeRoundingName, WinTid.RoundingOffName },
                { AuditLogDataKey.CalculationSchemeRoundingNr, WinTid.RoundingOffNumber },
                { AuditLogDataKey.CalculationSchemeRoundingUpdated, WinTid.RoundingOffUpdated },
                { AuditLogDataKey.CalculationSchemeTimesCreated, WinTid.CalculationTimeCreated },
                { AuditLogDataKey.CalculationSchemeTimesDeleted, WinTid.CalculationTimeDeleted },
                { AuditLogDataKey.CalculationSchemeTimesUpdated, WinTid.CalculationTimeUpdated },
                { AuditLogDataKey.CalculationSchemeUseOvertimeConfig, WinTid.UseOvertimeConfig },
                { AuditLogDataKey.CalculationSchemeZonesCreated, WinTid.ZoneCreated },
                { AuditLogDataKey.CalculationSchemeZonesDeleted, WinTid.ZoneDeleted },
                { AuditLogDataKey.CalculationSchemeZonesUpdated, WinTid.ZoneUpdated },
                { AuditLogDataKey.ErstattKategoriNr, WinTid.ReplaceCategory },
                { AuditLogDataKey.TimeTypeRounding, WinTid.TimeTypeRoundingOff },
                { AuditLogDataKey.FravaerSone, WinTid.AbsenceZone },
                { AuditLogDataKey.StartDag, WinTid.StartDay },
                { AuditLogDataKey.SluttDag, WinTid.EndDay },
                { AuditLogDataKey.GangtidLeggespaaInn, WinTid.OnlyOnFirstInRegistration },
            };

            if (translations.TryGetValue(dataKey, out string retVar))
            {
                return retVar;
            }

            // The lookup uses dataKey.ToString(), so renaming an enum member changes which
            // resource string it finds.
            var holidayCodeTranslation = Resources.WinTid.ResourceManager.GetString(dataKey.ToString());

            if (holidayCodeTranslation == null)
            {
                return $"Missing: {dataKey}";
            }

            return holidayCodeTranslation;
        }

        /// <summary>
        /// Translates OrderKey values that name a sortable column. An unknown column name, or any
        /// other key, returns null so that the caller falls back to the raw value.
        /// </summary>
        private string GetTranslationOverrideforAuditLogDataKeyAndValue(AuditLogDataKey key, string dataValue)
        {
            if (key == AuditLogDataKey.OrderKey)
            {
                var dict = new Dictionary<string, string> {
                    {"Name", Resources.WinTid.Name},
                    {"Department", Resources.WinTid.Department},
                    {"ViolationSearchText", Resources.WinTid.NextViolationAt},
                    {"WorkHoursWeeklyValue", Resources.WinTid.WinTid_Generell_HoursWorkedThisWeek},
                    {"OvertimeWeeklyValue", Resources.WinTid.OvertimeThisWeek},
                    {"Overtime4WeekValue", Resources.WinTid.Overtime4Weeks},
                    {"OvertimeYTDValue", Resources.WinTid.OvertimeYTD},
                    {"Status", Resources.WinTid.Status}
                };
                // This is the final fallback for values no case above converted. Only
                // OrderKey has overrides.
                if (dict.TryGetValue(dataValue, out string finalTranslation))
                {
                    return finalTranslation;
                }
            }
            return null;
        }

        /// <summary>
        /// Called for each entry during saving, before identity filling. It rejects
        /// DateTime.MinValue, DateTime.MaxValue and the application's own minimum date as the audit
        /// time, then checks data, subject and target in that order. The first failing check throws
        /// ValidationException.
        /// </summary>
        public static void ValidateNewAuditLog(AuditLogCargo log)
        {
            if (log.AuditDateTime == DateTime.MinValue || log.AuditDateTime == DateTime.MaxValue ||
                log.AuditDateTime == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
            {
                throw new ValidationException("Invalid date for log entry!");
            }

            ValidateAuditData(log);
            ValidateAuditSubject(log);
            ValidateAuditTarget(log);
        }

        /// <summary>
        /// Lists every data key that CanUseAuditDataKey allows, with its display name. The hidden
        /// set is empty, so every key is listed, including keys whose name resolves to the Missing
        /// text.
        /// </summary>
        [Log]
        public static List<AuditLogDataFilterOption> ListAuditDataOptions()
        {
            var dataOptions = new List<AuditLogDataFilterOption>();

            foreach (var key in Enum.GetValues(typeof(AuditLogDataKey)))
            {
                if (!CanUseAuditDataKey((AuditLogDataKey)key))
                {
                    continue;
                }

                var name = GetAuditDataKeyTranslation((AuditLogDataKey)key);

                dataOptions.Add(new AuditLogDataFilterOption(key.ToString(), name));
            }

            return dataOptions;
        }

        /// <summary>
        /// In restricted mode only employee-scoped types are returned. Full mode returns every type
        /// that CanUseAuditEventType allows, which, with an empty hidden set, is every type.
        /// </summary>
        [Log]
        public static List<KeyValuePair<AuditEventType, string>> ListAuditEventTypesWithNames(AuditLogViewMode mode = AuditLogViewMode.Full)
        {
            var eventTypes = new List<KeyValuePair<AuditEventType, string>>();

            foreach (var eventType in Enum.GetValues(typeof(AuditEventType)))
            {
                if (!CanUseAuditEventType((AuditEventType)eventType))
                {
                    continue;
                }

                var typedValue = (AuditEventType)eventType;

                if (mode == AuditLogViewMode.RestrictedToAssignedEmployees && !IsEmployeeScopedEventType(typedValue))
                {
                    continue;
                }

                var name = AuditEventTypeHelper.GetEventTypeTranslation(typedValue);

                eventTypes.Add(new KeyValuePair<AuditEventType, string>(typedValue, name));
            }

            return eventTypes;
        }

        /// <summary>
        /// Keys placed in the hidden set are left out of the data filter options. The set is empty,
        /// so this always returns true.
        /// </summary>
        public static bool CanUseAuditDataKey(AuditLogDataKey dataKey)
        {
            var hiddenAuditDateKeys = new HashSet<AuditLogDataKey>
            {
            };

            return !hiddenAuditDateKeys.Contains(dataKey);
        }

        /// <summary>
        /// Same pattern as CanUseAuditDataKey; with an empty hidden set every event type is usable.
        /// </summary>
        public static bool CanUseAuditEventType(AuditEventType eventType)
        {
            var hiddenAuditEventTypes = new HashSet<AuditEventType>
            {
            };

            return !hiddenAuditEventTypes.Contains(eventType);
        }

        /// <summary>
        /// Checks whether a given audit event type is scoped to a specific employee/position
        /// and can therefore be safely shown in restricted (employee-level) audit log views.
        /// </summary>
        /// <param name="eventType">The audit event type to check</param>
        /// <returns>True if the event type is employee-scoped (safe for restricted views), false otherwise</returns>
        public static bool IsEmployeeScopedEventType(AuditEventType eventType)
        {
            return _employeeScopedEventTypes.Contains(eventType);
        }

        /// <summary>
        /// Gets the list of event types that are allowed in restricted audit log views.
        /// </summary>
        /// <returns>List of event types that are employee-scoped and safe for restricted views</returns>
        public static List<AuditEventType> GetEmployeeScopedEventTypes()
        {
            // HashSet enumeration order is not defined, so the list is sorted by numeric enum
            // value to give a stable order.
            return _employeeScopedEventTypes.OrderBy(e => (int)e).ToList();
        }

        /// <summary>
        /// Only a subject with a user id needs work. Its name is looked up with the lowercased id,
        /// matching the lowercased ids GetAuditLogSaveMap queried, and stored as the original
        /// subject. A superuser target returns immediately, and a subject id missing from the map
        /// throws ValidationException.
        /// </summary>
        private static void PopulateLogEntryDataForSuperuser(AuditLogCargo log, AuditIdentity identity, bool isSubject, Dictionary<string, string> userMap)
        {
            if (string.IsNullOrEmpty(identity.BrukerId) || !isSubject)
            {
                return;
            }

            if (!userMap.TryGetValue(identity.BrukerId.ToLowerInvariant(), out var brukerNavn))
            {
                throw new ValidationException("Tried to use a log entry as superuser that doesnt exist or is not in the map!");
            }

            if (isSubject)
            {
                log.SetOriginalSubjectNameForSuperuser(brukerNavn);
            }
        }

        /// <summary>
        /// Resolves an employee identity through the position map first and the employee map
        /// second. A target that already has both ids is left as it is, and any other identity that
        /// matches nothing throws ValidationException. A position-only identity gets its employee
        /// id filled in. For a subject, the employee's name and external id become the original
        /// subject. For example, a subject on position 300 found for employee 12 gets EmployeeId
        /// 12, and a target on position 300 without an employee id also gets 12.
        /// </summary>
        private static void PopulateLogEntryDataForEmployee(AuditLogCargo log, AuditIdentity identity, bool canSetOriginalSubject, Dictionary<long, AuditLogEmployeeInfo> positionMap, Dictionary<int, AuditLogEmployeeInfo> employeeMap)
        {
            if (!canSetOriginalSubject && identity.EmployeeId.HasValue && identity.PositionId.HasValue)
            {
                //A target that already has both ids needs nothing filled in
                return;
            }

            AuditLogEmployeeInfo employee = null;

            if (identity.PositionId.HasValue)
            {
                positionMap.TryGetValue(identity.PositionId.Value, out employee);
            }

            if (employee == null && identity.EmployeeId.HasValue)
            {
                employeeMap.TryGetValue(identity.EmployeeId.Value, out employee);
            }

            if (employee == null)
            {
                throw new ValidationException("Tried to use a log entry as position or employee id that doesnt exist or not in the map!");
            }

            if (identity.PositionId.HasValue && !identity.EmployeeId.HasValue)
            {
                //If position id existed but employee didnt, fill employee id from the match found
                identity.EmployeeId = employee.EmployeeId;

                //If target and subject share the position and the target has no employee id - fill target employee id too from the match found 
                if (log.Target.PositionId == log.Subject.PositionId && !log.Target.EmployeeId.HasValue)
                {
                    log.Target.EmployeeId = employee.EmployeeId;
                }
            }

            if (canSetOriginalSubject)
            {
                log.SetOriginalSubjectNameForEmployee(employee.Name, employee.ExternalEmployeeId);
            }
        }

        /// <summary>
        /// The subject is filled before the target, so a target on the same position can take the
        /// employee id found for the subject. Every subject must end up with OriginalSubject set;
        /// an identity type with no case below leaves it empty, and the entry is rejected.
        /// </summary>
        private static void PopulateLogEntryMissingData(AuditLogCargo log, AuditLogSaveMap dataMap)
        {
            PopulateLogEntryMissingIdentityDataIfNotProvided(log, log.Subject, true, dataMap);
            PopulateLogEntryMissingIdentityDataIfNotProvided(log, log.Target, false, dataMap);

            if (string.IsNullOrEmpty(log.OriginalSubject))
            {
                throw new ValidationException("Cant save a log entry without original subject!");
            }
        }

        /// <summary>
        /// Dispatches by identity type. Internal and external identities need no lookup: as subject
        /// they set the system form of the original subject, and as target nothing happens. Types
        /// not listed are left untouched.
        /// </summary>
        private static void PopulateLogEntryMissingIdentityDataIfNotProvided(AuditLogCargo log, AuditIdentity identity, bool isSubject, AuditLogSaveMap dataMap)
        {
            switch (identity.Type)
            {
                case IdentityType.Employee:
                    PopulateLogEntryDataForEmployee(log, identity, isSubject, dataMap.PositionMap, dataMap.EmployeeMap);
                    break;
                case IdentityType.Superuser:
                    PopulateLogEntryDataForSuperuser(log, identity, isSubject, dataMap.UserMap);
                    break;
                case IdentityType.Internal:
                case IdentityType.External:
                    if (isSubject)
                    {
                        log.SetOriginalSubjectNameForSystems();
                    }

                    break;
            }
        }

        /// <summary>
        /// Builds the display for either the subject or the target, and returns null for a null
        /// identity. Only the subject may have its original subject name appended, and only when
        /// its stored id is a resigned marker.
        /// </summary>
        private static AuditIdentityDisplay GetAuditIdentityDisplay(AuditLogCargoDisplay displayCargo, Dictionary<int, EmployeeCargo> employeeMap, Dictionary<string, BrukerCargo> userMap, Dictionary<long, EmployeeCargo> positionMap, bool isTarget)
        {
            var identity = isTarget ? displayCargo.Target : displayCargo.Subject;

            if (identity == null)
            {
                return null;
            }

            var display = new AuditIdentityDisplay();
            bool canUseOriginalSubject = !isTarget;

            switch (identity.Type)
            {
                case IdentityType.Employee:
                    SetIdentityDisplayValuesForEmployee(displayCargo, display, identity, employeeMap, positionMap, canUseOriginalSubject);
                    break;
                case IdentityType.Internal:
                case IdentityType.External:
                    display.DisplayName = identity.SystemName;
                    break;
                case IdentityType.Superuser:
                    SetIdentityDisplayValuesForSuperuser(displayCargo, display, identity, userMap, canUseOriginalSubject);
                    break;
            }

            return display;
        }

        /// <summary>
        /// A resigned user shows the resigned-manager text, and as subject it also gets the stored
        /// original subject in parentheses. Any other id must be in the user map; a missing or
        /// empty id throws InvalidOperationException. The lookup uses the id as stored, without
        /// lowercasing.
        /// </summary>
        private static void SetIdentityDisplayValuesForSuperuser(AuditLogCargoDisplay displayCargo, AuditIdentityDisplay display, AuditIdentity identity, Dictionary<string, BrukerCargo> userMap, bool canUseOriginalSubject)
        {
            if (string.IsNullOrEmpty(identity.BrukerId))
            {
                throw new InvalidOperationException("Log cargo corrupted - has superuser type without user id existing");
            }

            if (identity.BrukerId == "user_resigned")
            {
                display.DisplayName = WinTid.ResignedManager;

                if (canUseOriginalSubject)
                {
                    AddOriginalSubjectIfExists(displayCargo, display);
                }
            }
            else
            {
                var user = userMap.TryGetValue(identity.BrukerId, out BrukerCargo brukerCargo);

                if (!user)
                {
                    throw new InvalidOperationException("Log cargo corrupted - has superuser type without user id existing");
                }

                display.DisplayName = brukerCargo.Navn;
            }
        }

        /// <summary>
        /// Display text R with original subject S becomes "R (S)"; an empty original subject leaves
        /// the text unchanged.
        /// </summary>
        private static void AddOriginalSubjectIfExists(AuditLogCargoDisplay displayCargo, AuditIdentityDisplay display)
        {
            if (!string.IsNullOrEmpty(displayCargo.OriginalSubject))
            {
                display.DisplayName = $"{display.DisplayName} ({displayCargo.OriginalSubject})";
            }
        }

        /// <summary>
        /// A resigned employee id returns early with the resigned text, PositionId and
        /// ExternalEmpId both set to ResignedPositionId, and no position description. Otherwise the
        /// employee is found by employee id first and then by position id. If neither id is set, or
        /// neither lookup finds a match, InvalidOperationException is thrown.
        /// </summary>
        private static void SetIdentityDisplayValuesForEmployee(AuditLogCargoDisplay displayCargo, AuditIdentityDisplay display, AuditIdentity identity, Dictionary<int, EmployeeCargo> employeeMap, Dictionary<long, EmployeeCargo> positionMap, bool canUseOriginalSubject)
        {
            if (identity.EmployeeId == ResignedEmployeeId)
            {
                display.DisplayName = WinTid.ResignedEmployee;

                if (canUseOriginalSubject)
                {
                    AddOriginalSubjectIfExists(displayCargo, display);
                }

                display.PositionDescription = null;
                display.PositionId = ResignedPositionId;
                display.ExternalEmpId = ResignedPositionId;
                return;
            }

            EmployeeCargo employee = null;
            bool foundNoIdentifier = false;

            if (identity.EmployeeId is null && identity.PositionId is null)
            {
                foundNoIdentifier = true;
            }

            if (!foundNoIdentifier && identity.EmployeeId.HasValue)
            {
                employeeMap.TryGetValue(identity.EmployeeId.Value, out employee);
            }

            if (!foundNoIdentifier && employee == null && identity.PositionId is not null)
            {
                positionMap.TryGetValue(identity.PositionId.Value, out employee);
            }

            if (employee == null)
            {
                foundNoIdentifier = true;
            }

            if (foundNoIdentifier)
            {
                throw new InvalidOperationException("Log cargo corrupted - has employee type log entry without employee or position id attached");
            }

            display.DisplayName = employee.Name;
            display.ExternalEmpId = employee.ExternalEmployeeId;

            AttachIdentityPositionData(display, identity, employee);
        }

        /// <summary>
        /// Adds the position id and description when the identity has a real position, and the
        /// employee found must hold that position or InvalidOperationException is thrown. A null or
        /// resigned position leaves both fields as they were.
        /// </summary>
        private static void AttachIdentityPositionData(AuditIdentityDisplay display, AuditIdentity identity, EmployeeCargo employee)
        {
            if (identity.PositionId == null || identity.PositionId == ResignedPositionId)
            {
                //Cant use this data on resign position
                return;
            }

            display.PositionId = identity.PositionId.Value;

            var position = employee.GetPositionByPositionId(identity.PositionId.Value);

            if (position == null)
            {
                throw new InvalidOperationException("Log cargo corrupted - has employee type where the employee does not contain the position");
            }

            display.PositionDescription = position.Description;
        }

        /// <summary>
        /// Runs for every list query. A reversed date range or a negative CurrentIndex throws
        /// InvalidOperationException, while equal dates pass. Ordering by AppliesToDate is refused
        /// with ValidationException when the data filter is in use.
        /// </summary>
        private static void ValidateFilterData(AuditLogFilter filter)
        {
            if (filter.AuditFromDate != null && filter.AuditToDate != null && filter.AuditFromDate > filter.AuditToDate)
            {
                throw new InvalidOperationException("Filter from date must be before to date");
            }

            if (filter.CurrentIndex < 0)
            {
                throw new InvalidOperationException("Number of rows to skip cant be below 0");
            }

            var invalidDateSortingOptions = filter.OrderType == AuditLogOrderTypeEnum.AppliesToDate;

            if (filter.UsesDataFilter && invalidDateSortingOptions)
            {
                throw new ValidationException("You can only order by audit time or applies to date in data filter format");
            }
        }

        /// <summary>
        /// Validates that position IDs are not invalid values (MinValue or the resigned position id).
        /// </summary>
        /// <param name="restrictToPositionIds">List of position IDs to validate</param>
        /// <exception cref="ValidationException">Thrown when position IDs are null or invalid</exception>
        private static void ValidateRestrictedModePositionIds(List<long> restrictToPositionIds)
        {
            if (restrictToPositionIds == null)
            {
                throw new ValidationException("Position IDs list cannot be null");
            }

            foreach (var positionId in restrictToPositionIds)
            {
                // long.MinValue and the resigned sentinel are refused, so restricted queries never
                // filter on placeholder or resigned ids.
                if (positionId == long.MinValue || positionId == ResignedPositionId)
                {
                    throw new ValidationException("Invalid position ID used for restricted mode filtering");
                }
            }
        }

        /// <summary>
        /// Validates that all event types in restricted mode are employee-scoped and safe for employee-level audit views.
        /// </summary>
        /// <param name="eventTypes">List of event types to validate</param>
        /// <exception cref="ValidationException">Thrown when event types contain non-employee-scoped events</exception>
        private static void ValidateRestrictedModeEventTypes(List<AuditEventType> eventTypes)
        {
            if (eventTypes == null || eventTypes.Count == 0)
            {
                return; // No event types to validate
            }

            foreach (var eventType in eventTypes)
            {
                if (!IsEmployeeScopedEventType(eventType))
                {
                    throw new ValidationException($"Event type {eventType} is not allowed in restricted view mode");
                }
            }
        }

        /// <summary>
        /// Subject and target are both required; a missing one throws ValidationException before
        /// its contents are checked.
        /// </summary>
        private static void ValidateAuditSubject(AuditLogCargo log)
        {
            var identity = log.Subject ?? throw new ValidationException("A log entry must always contain info about its creator");
            ValidateAuditIdentity(identity);
        }

        private static void ValidateAuditTarget(AuditLogCargo log)
        {
            var identity = log.Target ?? throw new ValidationException("A log entry requires a target");
            ValidateAuditIdentity(identity);
        }

        /// <summary>
        /// An identity needs a SystemName or at least one of user id, employee id or position id;
        /// the type-specific rule then decides which of them may appear. For example, a superuser
        /// with a user id and an employee id passes the first check but fails
        /// ValidateSuperuserType.
        /// </summary>
        private static void ValidateAuditIdentity(AuditIdentity identity)
        {
            var noSpecialChangedIdentifiers = string.IsNullOrEmpty(identity.BrukerId) && identity.EmployeeId is null && identity.PositionId is null;

            if (string.IsNullOrEmpty(identity.SystemName) && noSpecialChangedIdentifiers)
            {
                throw new ValidationException("Log identity must always contain a name or identifier");
            }

            switch (identity.Type)
            {
                case IdentityType.Employee:
                    ValidateEmployeeType(identity);
                    break;
                case IdentityType.Superuser:
                    ValidateSuperuserType(identity);
                    break;
                case IdentityType.Internal:
                case IdentityType.External:
                    ValidateInternalExternalType(identity);
                    break;
            }
        }

        /// <summary>
        /// A superuser carries only a user id; a system name or any numeric id throws.
        /// </summary>
        private static void ValidateSuperuserType(AuditIdentity identity)
        {
            if (string.IsNullOrEmpty(identity.BrukerId))
            {
                throw new ValidationException("Log identity with a superuser type must have userId attached");
            }

            if (!string.IsNullOrEmpty(identity.SystemName) || identity.PositionId != null || identity.EmployeeId != null)
            {
                throw new ValidationException("Log identity with a superuser type cannot contain info about system name, position or employee ids");
            }
        }

        /// <summary>
        /// Internal and external identities carry only a system name; any user, position or
        /// employee id throws.
        /// </summary>
        private static void ValidateInternalExternalType(AuditIdentity identity)
        {
            if (string.IsNullOrEmpty(identity.SystemName))
            {
                throw new ValidationException("Log identity of external/internal type must have system name attached");
            }

            if (!string.IsNullOrEmpty(identity.BrukerId) || identity.PositionId != null || identity.EmployeeId != null)
            {
                throw new ValidationException("Log identity with an employee type cannot contain info about user or system name");
            }
        }

        /// <summary>
        /// Employee identities may not carry a user id or a system name. Whether an employee or
        /// position id is present is left to the first check in ValidateAuditIdentity and to the
        /// lookups at save time.
        /// </summary>
        private static void ValidateEmployeeType(AuditIdentity identity)
        {
            if (!string.IsNullOrEmpty(identity.BrukerId) || !string.IsNullOrEmpty(identity.SystemName))
            {
                throw new ValidationException("Log identity with an employee type cannot contain info about user or system name");
            }
        }

        /// <summary>
        /// Null data is allowed. Each non-null item is length checked, and a key with more than one
        /// item needs distinct suffixes; null lists and null items are skipped.
        /// </summary>
        private static void ValidateAuditData(AuditLogCargo log)
        {
            if (log.Data == null)
            {
                return;
            }

            foreach (var dataType in log.Data)
            {
                if (dataType.Value != null)
                {
                    //The before and after value CAN be null - so skip potential nulls 
                    foreach (var dataItem in dataType.Value)
                    {
                        if (dataItem != null)
                        {
                            ValidateAuditDataItem(dataItem);
                        }
                    }

                    //If we use multiple data items for the same data type, none of them can use the same suffix
                    if (dataType.Value.Count > 1 && HasDataItemsWithSameSuffixes(dataType.Value))
                    {
                        throw new ValidationException("Data item suffixes for the same data type must be different if there are multiple items!");
                    }
                }
            }
        }

        /// <summary>
        /// HashSet.Add returns false on a repeat, which ends the scan early. A null suffix counts
        /// as a value, so two items that both lack a suffix are duplicates. For example, suffixes
        /// "a", "b", "a" return true at the third item.
        /// </summary>
        private static bool HasDataItemsWithSameSuffixes(List<AuditLogCargoData> data)
        {
            var existingSuffixes = new HashSet<string>();

            foreach (var dataItem in data)
            {
                if (dataItem != null && !existingSuffixes.Add(dataItem.Suffix))
                {
                    return true;
                }
            }

            return false;
        }

        // Simply validation to stop development code to do silly things - dont copy this way of validating data in real code !
        private static void ValidateAuditDataItem(AuditLogCargoData dataItem)
        {
            // A length over MaxCharLimitInDataValue throws. A null side passes, because ?. yields
            // null and the comparison is then false.
            if (dataItem.BeforeData?.Length > MaxCharLimitInDataValue || dataItem.AfterData?.Length > MaxCharLimitInDataValue)
            {
                throw new ValidationException($"Audit log data cant exceed {MaxCharLimitInDataValue} chars in one data instance!");
            }
        }

        /// <summary>
        /// Treats a value as JSON only if it is non-empty, starts with { and ends with }, parses
        /// with Json.NET, and has at least one member. "{}" gives false, and so does malformed
        /// text, through the caught JsonReaderException.
        /// </summary>
        private static bool HasJsonData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return false;
            }

            if (!data.StartsWith("{") || !data.EndsWith("}"))
            {
                return false;
            }

            try
            {
                var token = JToken.Parse(data);

                if (token != null && token.HasValues && (token.Type == JTokenType.Object || token.Type == JTokenType.Array))
                {
                    return true;
                }
            }
            catch (JsonReaderException)
            {
            }

            return false;
        }

        /// <summary>
        /// The four overtime zones share one resource format, filled with zone numbers 1 to 4.
        /// Unlisted members throw NotImplementedException.
        /// </summary>
        private static string GetAuditDataTranslationForCalculationTimeType(CalculationTimesTypes calculationTimesType)
        {
            var translations = new Dictionary<CalculationTimesTypes, string>()
            {
                { CalculationTimesTypes.Normaltime, WinTid.WinTid_Generell_NormalTid },
                { CalculationTimesTypes.OvertimeZone1, string.Format(WinTid.OvertimeZone, 1) },
                { CalculationTimesTypes.OvertimeZone2, string.Format(WinTid.OvertimeZone, 2) },
                { CalculationTimesTypes.OvertimeZone3, string.Format(WinTid.OvertimeZone, 3) },
                { CalculationTimesTypes.OvertimeZone4, string.Format(WinTid.OvertimeZone, 4) },
                { CalculationTimesTypes.NormaltimePlussMoretime, WinTid.NormaltimePlussMoretime },
                { CalculationTimesTypes.MoretimeZone, WinTid.ExtraHoursZone },
                { CalculationTimesTypes.AbsenceStart, WinTid.AbsenceZoneStart },
                { CalculationTimesTypes.AbsenceEnd, WinTid.AbsenceZoneEnd },
                { CalculationTimesTypes.CoretimeStart, WinTid.CoreTimeStart },
                { CalculationTimesTypes.CoretimeEnd, WinTid.CoreTimeEnd },
                { CalculationTimesTypes.BreakStart, WinTid.BreakStart },
                { CalculationTimesTypes.BreakEnd, WinTid.BreakEnd },
                { CalculationTimesTypes.AutomaticInStemp, WinTid.AutomaticInRegistration },
                { CalculationTimesTypes.AutomaticOutStemp, WinTid.AutomaticOutRegistration },
                { CalculationTimesTypes.RoundingBeforeAfter, WinTid.RoundingTimeTypeBeforeAfter },
                { CalculationTimesTypes.OvertimeAfterWorkingtimeEnd, WinTid.OvertimeAfterWorkhoursEnd },
                { CalculationTimesTypes.LimitedFlextimeStart,  WinTid.LimitedFlextimeStart },
                { CalculationTimesTypes.LimitedFlextimeEnd,  WinTid.LimitedFlextimeEnd },
                { CalculationTimesTypes.BreakDeductionStart,  WinTid.BreakDeductionStart }
            };

            if (translations.TryGetValue(calculationTimesType, out string retVar))
            {
                return retVar;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Covers three day choices relative to the calculation day; any other value throws
        /// NotImplementedException.
        /// </summary>
        private static string GetAuditDataTranslationForTypeOfWorkingHours(CalculationFormDaysEnum calculationFormDaysType)
        {
            var translations = new Dictionary<CalculationFormDaysEnum, string>()
            {
                { CalculationFormDaysEnum.Yesterday, WinTid.LastDay },
                { CalculationFormDaysEnum.Today, WinTid.TodayDay },
                { CalculationFormDaysEnum.Tomorrow, WinTid.NextDay },
            };

            if (translations.TryGetValue(calculationFormDaysType, out string retVar))
            {
                return retVar;
            }
            throw new NotImplementedException();
        }

        private static string GetAuditDataTranslationForTimeType(WorkingTimeTypeEnum workingTimeType)
        {
            var translations = new Dictionary<WorkingTimeTypeEnum, string>()
            {
                { WorkingTimeTypeEnum.FlexiTimeWorkingtimeLength, WinTid.FelxTimeWorkHours },
                { WorkingTimeTypeEnum.FlexiTimeWithZones, WinTid.FelxTimeWithSone },
                { WorkingTimeTypeEnum.FixedWorkingtime, WinTid.RegularWorkHours }
            };

            if (translations.TryGetValue(workingTimeType, out string retVar))
            {
                return retVar;
            }
            throw new NotImplementedException();
        }

        private static string GetAuditDataTranslationForFlexiTimeUpdateEnum(AbsenceCodeFlexitimeUpdateTypeEnum flexTimeUpdateType)
        {
            var translations = new Dictionary<AbsenceCodeFlexitimeUpdateTypeEnum, string>()
            {
                { AbsenceCodeFlexitimeUpdateTypeEnum.FlexPresent, WinTid.AbsenceCodeFlexPresent },
                { AbsenceCodeFlexitimeUpdateTypeEnum.FlexNotPlussTime, WinTid.AbsenceCodeFlexNotPlussTime },
                { AbsenceCodeFlexitimeUpdateTypeEnum.AbsenceRemovesFlexTime, WinTid.AbsenceCodeAbsenceRemovesFlexTime }
            };

            if (translations.TryGetValue(flexTimeUpdateType, out string retVar))
            {
                return retVar;
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Maps only the int codes 0, 1 and 2. Any other int throws, so the matching case in
        /// GetAuditLogDataAsReadableFormat handles only these codes without an exception.
        /// </summary>
        private static string GetAuditDataTranslationForMusteringType(int musteringType)
        {
            var translations = new Dictionary<int, string>()
            {
                { 0, WinTid.AttendanceResultForOnplaceCalculationSchema },
                { 1, WinTid.AttendanceResultForOnplaceInStemp},
                { 2, WinTid.AttendanceResultForOnplaceFixedCategory}
            };

            if (translations.TryGetValue(musteringType, out string retVar))
            {
                return retVar;
            }

            throw new NotImplementedException();
        }

        private static string GetAuditDataTranslationForResultCategoryBeyondAttendanceType(int categoryType)
        {
            var translations = new Dictionary<int, string>()
            {
                { 0, WinTid.BrukFastkategori },
                { 1, WinTid.BrukSoneSkifte},
            };

            if (translations.TryGetValue(categoryType, out string retVar))
            {
                return retVar;
            }

            throw new NotImplementedException();
        }

        private static string GetAuditDataTranslationCalculationSchemeNegativeDayExtension(int extensionType)
        {
            var translations = new Dictionary<int, string>()
            {
                { 0, WinTid.SchemaNextDay },
                { 1, WinTid.SchemaLastDay},
            };

            if (translations.TryGetValue(extensionType, out string retVar))
            {
                return retVar;
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Keyed by single uppercase letters; a lowercase letter or any other character throws
        /// NotImplementedException.
        /// </summary>
        private static string GetAuditDataTranslationForRoundingTimeType(char roundingTimeType)
        {
            var translations = new Dictionary<char, string>()
            {
                { 'I', WinTid.AutomaticInRegistration },
                { 'K', WinTid.CoreTime },
                { 'P', WinTid.RoundingTimeTypeBreakTime},
                { 'U', WinTid.AutomaticOutRegistration },
                { 'O', WinTid.OvertimeAfterWorkhoursEnd },
                { 'F', WinTid.LimitedAbsence},
                { 'T', WinTid.BreakDeductionStart},
                { 'A', WinTid.RoundingTimeTypeBeforeAfter}
            };

            if (translations.TryGetValue(roundingTimeType, out string retVar))
            {
                return retVar;
            }
            throw new NotImplementedException();
        }

        private static string GetAuditDataTranslationForCalculationSchemeAbsence(AbsenceHandlingEnum absenceHandling)
        {
            var translations = new Dictionary<AbsenceHandlingEnum, string>()
            {
                { AbsenceHandlingEnum.AbsenceLimitsByNormaltime, WinTid.AbsenceNormalTimeStartAndEnd },
                { AbsenceHandlingEnum.SumOfAbsenceAndNormaltimeLimit, WinTid.SumAbsenceAndNormalTime }
            };

            if (translations.TryGetValue(absenceHandling, out string retVar))
            {
                return retVar;
            }

            throw new NotImplementedException();
        }

        private static string GetAuditDataTranslationForResultCategoryType(int resultCategoryType)
        {
            var translations = new Dictionary<int, string>()
            {
                { 0, WinTid.AttendanceResultCalculationSchema },
                { 1, WinTid.AttendanceResultInStemptTime},
                { 2, WinTid.AttendanceResultFixedCategory}
            };

            if (translations.TryGetValue(resultCategoryType, out string retVar))
            {
                return retVar;
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Shared by all four sum-update keys; two methods have text and any other value throws.
        /// </summary>
        private static string GetAuditDataTranslationForUpdateSum(OppdateringsmetodeSum sumType)
        {
            var translations = new Dictionary<OppdateringsmetodeSum, string>()
            {
                { OppdateringsmetodeSum.OppdaterUtFraTilstedeTid, WinTid.OppdatertUtfraTilstedetid },
                { OppdateringsmetodeSum.ResultatLikOppmoteresultat, WinTid.ResultatLikOppmoteresultat}
            };

            if (translations.TryGetValue(sumType, out string retVar))
            {
                return retVar;
            }

            throw new NotImplementedException();
        }

        private static string GetAuditDataTranslationForUpdateExtra(OppdateringsmetodeTillegg extraType)
        {
            var translations = new Dictionary<OppdateringsmetodeTillegg, string>()
            {
                { OppdateringsmetodeTillegg.TilleggresultatLikOppmoteresultat, WinTid.TilleggresultatLikOppmoteresultat },
                { OppdateringsmetodeTillegg.TilleggsresultatLikTilstedetiden, WinTid.TilleggsresultatLikTilstedetiden}
            };

            if (translations.TryGetValue(extraType, out string retVar))
            {
                return retVar;
            }

            throw new NotImplementedException();
        }

        private static string GetAuditDataTranslationForUpdateProduction(OppdateringsmetodeProdukjson updateMethodProduction)
        {
            var translations = new Dictionary<OppdateringsmetodeProdukjson, string>()
            {
                { OppdateringsmetodeProdukjson.OppdatertJobbenDagenStarterMed, WinTid.OppdatertJobbenDagenStarterMed},
                { OppdateringsmetodeProdukjson.OppdatertSistBrukteJobb, WinTid.OppdatertSistBrukteJobb},
                { OppdateringsmetodeProdukjson.OppdatertVaktJobb, WinTid.OppdatertVaktJobb}
            };

            if (translations.TryGetValue(updateMethodProduction, out string retVar))
            {
                return retVar;
            }

            throw new NotImplementedException();
        }

        private static string GetAuditDataTranslationForUpdateCostCenter(OppdateringsmetodeKostnadsted updateMethodCostCenter)
        {
            var translations = new Dictionary<OppdateringsmetodeKostnadsted, string>()
            {
                { OppdateringsmetodeKostnadsted.OppdatertKstedDagenStarterMed, WinTid.OppdatertKstedDagenStarterMed},
                { OppdateringsmetodeKostnadsted.OppdatertSistBrukteKsted, WinTid.OppdatertSistBrukteKsted},
                { OppdateringsmetodeKostnadsted.OppdatertVaktKsted, WinTid.OppdatertVaktKsted}
            };

            if (translations.TryGetValue(updateMethodCostCenter, out string retVar))
            {
                return retVar;
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Only category 0 gets the regular-overtime text appended, as in "0 (text)"; any other id
        /// is shown as the bare number.
        /// </summary>
        private static string GetAuditDataTranslationForOvertimeCategory(int categoryId)
        {
            if (categoryId == 0)
            {
                return $"{categoryId} ({WinTid.RegularOvertime})";
            }

            return $"{categoryId}";
        }

        /// <summary>
        /// -2 and -1 have text and any other value is shown as its number, so this translator never
        /// throws.
        /// </summary>
        private static string GetAuditDataTranslationForOvertimeCodeMinMax(int otCodeRule)
        {
            var translations = new Dictionary<int, string>()
            {
                { -2, WinTid.NotInUse },
                { -1, WinTid.UseSchemaRule },
            };

            if (translations.TryGetValue(otCodeRule, out string retVar))
            {
                return retVar;
            }
            return otCodeRule.ToString();
        }

        //Translations for dashboards

        private static string GetAuditDataTranslationForOrderEnum(OrderType orderType)
        {
            var translations = new Dictionary<OrderType, string>()
            {
                { OrderType.Asc, WinTid.SortedAscending },
                { OrderType.Desc, WinTid.SortedDescending },
            };

            if (translations.TryGetValue(orderType, out string retVar))
            {
                return retVar;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds a WidgetManager with null arguments on each call and returns the Name of the
        /// widget service for the given type.
        /// </summary>
        private static string GetAuditDataTranslationForWidgetType(WidgetType widgetType)
        {
            var manager = new WidgetManager(null, null);
            var widget = manager.GetWidgetServiceFromType(widgetType);

            return widget.Name;
        }

        private static string GetAuditDataTranslationForWidgetDisplayType(WidgetDisplayType displayType)
        {
            var translations = new Dictionary<WidgetDisplayType, string>
            {
                { WidgetDisplayType.Table, WinTid.Table },
                { WidgetDisplayType.Chart, WinTid.Chart }
            };

            if (translations.TryGetValue(displayType, out string retVar))
            {
                return retVar;
            }
            throw new NotImplementedException();
        }

        //Files

        private static string GetAuditDataTranslationForExportType(ExportTypeEnum exportType)
        {
            // F, P, C and L have entries, with P, C and L sharing one text. Every other export
            // type falls back to the schema time export text instead of throwing.
            var translations = new Dictionary<ExportTypeEnum, string>
            {
                {ExportTypeEnum.F, WinTid.Absence },
                {ExportTypeEnum.P, WinTid.Various },
                {ExportTypeEnum.C, WinTid.Various },
                {ExportTypeEnum.L, WinTid.Various }
            };

            var match = translations.TryGetValue(exportType, out string retVar);
            if (match)
            {
                return retVar;
            }
            // If none of the matching filetypes, then it is Attendance for SchemaResult, TimeType, Statistics and Employee
            return WinTid.Wintid_Export_Schematimeexportsetup;
        }

        /// <summary>
        /// Sets the current thread identity for audit logging
        /// </summary>
        /// <param name="auditIdentity">The audit identity to set for the current thread</param>
        [Log]
        public static void SetCurrentThreadIdentity(AuditIdentity auditIdentity)
        {
            // Writes through the static provider set by SetIdentityProvider, which has to be set
            // before this is called.
            _auditIdentityProvider.SetIdentity(auditIdentity);
        }

        /// <summary>
        /// Gets the current thread identity for audit logging
        /// </summary>
        /// <returns>The audit identity for the current thread</returns>
        [Log]
        public static AuditIdentity GetIdentity()
        {
            // Reads from AuditIdentityContext, not from the provider. CreateAuditLogEntry uses
            // this value as the subject of every new entry.
            return AuditIdentityContext.GetIdentity();
        }

        /// <summary>
        /// Gets the default audit identity for unit tests and other scenarios
        /// </summary>
        /// <returns>The default audit identity</returns>
        public static AuditIdentity GetDefaultIdentity()
        {
            // Throws until SetIdentityProvider has been called; after that, it asks the provider.
            if (_auditIdentityProvider == null)
            {
                throw new InvalidOperationException("Unable to return Identity since No AuditIdentityProvider has been set in AuditLogService.\r\n                                                    Set by calling AuditLogService.SetIdentityProvider() before attempting to retrieve identity.");
            }
            return _auditIdentityProvider.GetIdentity();
        }

        /// <summary>
        /// Sets the audit identity provider for production code
        /// </summary>
        /// <param name="provider">The identity provider implementation</param>
        public static void SetIdentityProvider(IAuditIdentityProvider provider)
        {
            _auditIdentityProvider = provider;
        }

        // Simple method to create new entry in the logs. Use only this method to create new audit log entries!
        // Minimal validity chekings are done. This service will be responsible for assigning any nulls if needed
         public static AuditLogCargo CreateAuditLogEntry(AuditIdentity target, AuditChangeResult auditChangeResult, DateTime? eventAppliesToDate = null)
         {
             // The event type comes from the change result, and a result without one throws
             // NotSupportedException. The changed data is passed on as the entry's data.
             if (!auditChangeResult.EventType.HasValue)
             {
                 throw new NotSupportedException();
             }

             return CreateAuditLogEntry(target, auditChangeResult.EventType.Value, auditChangeResult.ChangedData, eventAppliesToDate);
         }

        /// <summary>
        /// The subject is always the identity from GetIdentity(); callers supply only the target,
        /// event type, data and an optional applies-to date.
        /// </summary>
        public static AuditLogCargo CreateAuditLogEntry(AuditIdentity target, AuditEventType eventType, Dictionary<AuditLogDataKey, List<AuditLogCargoData>> logData, DateTime? eventAppliesToDate = null)
        {
            return AuditLogCargo.CreateNewEntry(GetIdentity(), target, eventType, logData, eventAppliesToDate);
        }

        /// <summary>
        /// Static, so one provider serves all instances and threads; it stays null until
        /// SetIdentityProvider runs.
        /// </summary>
        private static IAuditIdentityProvider _auditIdentityProvider;

        #endregion
    }
}
