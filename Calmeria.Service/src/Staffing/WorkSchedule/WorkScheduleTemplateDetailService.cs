/*
 * Serves a per-user cached view of work schedule templates. It builds the display for a day
 * interval, merges unsaved client rows into it, computes AML violations and produces shift summary
 * groups. Each entry point runs inside DataHelper.TransactionWrapper and first fetches the calling
 * user's UsersTemplateCaches from a static MemoryCache. The detail for a template id is built
 * lazily under a per-key semaphore and stored in that user's TemplateCacheMap. The static clear
 * methods drop one template id from every user's map, or drop one user's whole entry.
 */
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Staffing.ShiftType;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Template;
using Calmeria.Service.AML;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    [Log]
    public class WorkScheduleTemplateDetailService : WorkScheduleBaseDetailService
    {
        /// <summary>
        /// Static, so every instance reads and writes the same cache; the constructor hands it and
        /// the key collection to the base class.
        /// </summary>
        public static MemoryCache MemoryCache => _memoryCache;
        private readonly WorkScheduleTemplateService _workScheduleTemplateService = new WorkScheduleTemplateService(null);
        private readonly OppsettService _oppsettService = new OppsettService();
        /// <summary>
        /// Instance field, so these semaphores coordinate only callers of the same service
        /// instance. Entries are removed again after each build.
        /// </summary>
        private readonly ConcurrentDictionary<string, SemaphoreSlim> _usersCacheLocks = new ConcurrentDictionary<string, SemaphoreSlim>();
        private const string CacheName = "WorkScheduleTemplateDetailServiceCache";
        private static readonly MemoryCache _memoryCache = new MemoryCache(CacheName, null);
        /// <summary>
        /// Shared with the base class through the constructor, alongside the cache itself.
        /// </summary>
        private static readonly SynchronizedCollection<string> _memoryCacheKeys = new SynchronizedCollection<string>();

        public WorkScheduleTemplateDetailService() : base(MemoryCache, _memoryCacheKeys)
        {
        }

        public WorkScheduleTemplateDetailed GetWorkScheduleTemplateDisplay(WorkScheduleFetchOptions options)
        {
            return GetWorkScheduleTemplateDisplay(options, transaction: null);
        }

        /// <summary>
        /// The public overload passes a null transaction. Callers already inside a transaction pass
        /// theirs so every cache build and lookup below uses it.
        /// </summary>
        internal WorkScheduleTemplateDetailed GetWorkScheduleTemplateDisplay(
            WorkScheduleFetchOptions options,
            ITransactionHelper transaction)
        {
            // Order matters: the template detail must be in the user's cache before the filtered
            // copy is read, and unsaved rows are merged into that copy before grouping.
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                // Display always uses NrOfDays, whatever the caller passed in.
                options.ViewMode = ViewMode.NrOfDays;
                // With EmptyCache set, the cached detail for this template id is removed first, so
                // it is rebuilt from the database.
                UsersTemplateCaches usersCache = GetUsersTemplateCacheOrAdd(options.TemplateId, options.EmptyCache, t);
                // Returns a fresh template whose rows are copies holding only the days inside
                // Filters.DayStartNr..DayEndNr.
                WorkScheduleTemplateWithRows cacheTemplate = GetTemplateWithFilteredRowsFromCache(usersCache, options);
                List<WorkScheduleRow> allRows = GetRowsCombinedWithChangedRows(cacheTemplate.Rows, options);
                List<WorkScheduleGroup> workScheduleGroups = GroupRows(
                    allRows,
                    usersCache,
                    options,
                    t);

                // Only the template metadata is returned here; the rows reach the caller through
                // the groups.
                var workScheduleTemplate = cacheTemplate.GetCopyWithoutRows();

                // An override list from SummaryOptions takes precedence over the ids stored on the
                // cached template.
                return new WorkScheduleTemplateDetailed
                {
                    Template = workScheduleTemplate,
                    Groups = workScheduleGroups,
                    ActiveSummaryIds = options.SummaryOptions?.OverriddenActiveSummaryIds ?? cacheTemplate.ActiveSummaryIds
                };
            });
        }

        /// <summary>
        /// Unsaved rows win over cached ones. Assigned rows are matched by PositionId and
        /// unassigned rows by Id; cached rows without a match are appended after the unsaved rows.
        /// </summary>
        private static List<WorkScheduleRow> GetRowsCombinedWithChangedRows(
            List<WorkScheduleRow> rowsFromCache,
            WorkScheduleFetchOptions options)
        {
            if (options.UnsavedTemplateRows.IsNullOrEmpty())
            {
                return rowsFromCache;
            }

            // Mutates the Days of each row in options.UnsavedTemplateRows in place, keeping the
            // inclusive interval. Example: DayStartNr 8, DayEndNr 14 and days 1..28 leave days
            // 8..14; a row with days only at 20..28 is dropped. Options.Filters must be non-null
            // here.
            List<WorkScheduleRow> unsavedTemplateRowsWithDaysWithinDisplayInterval =
                options.UnsavedTemplateRows.Select(row =>
                {
                    row.Days = row.Days.Where(day =>
                        (!options.Filters.DayStartNr.HasValue || day.TemplateData.DayNr >= options.Filters.DayStartNr.Value) &&
                        (!options.Filters.DayEndNr.HasValue || day.TemplateData.DayNr <= options.Filters.DayEndNr.Value)).ToList();
                    return row;
                }).Where(x => x.Days.Count > 0).ToList();

            if (unsavedTemplateRowsWithDaysWithinDisplayInterval.IsNullOrEmpty())
            {
                return rowsFromCache;
            }

            List<WorkScheduleRow> combinedRows = new List<WorkScheduleRow>();

            combinedRows.AddRange(unsavedTemplateRowsWithDaysWithinDisplayInterval);
            // Example: an unsaved row for position 5 hides the cached row for position 5. A cached
            // unassigned row with Id -1 is never added. Because the Exists checks also see cached
            // rows already appended, a second cached row with the same PositionId is skipped.
            rowsFromCache.ForEach(row =>
            {
                bool assigned = row.PositionId.HasValue;
                bool assignedAndMissing = assigned && !combinedRows.Exists(x => x.PositionId == row.PositionId);
                bool unassignedAndMissing = !assigned && row.Id != -1L &&
                                            !combinedRows.Exists(x => x.Id == row.Id);
                if (assignedAndMissing || unassignedAndMissing)
                {
                    combinedRows.Add(row);
                }
            });

            return combinedRows;
        }

        public List<WorkScheduleRowForAml> GetAmlViolations(AmlViolationsOptions options)
        {
            return GetAmlViolations(options, transaction: null);
        }

        /// <summary>
        /// When options.Rows is empty, every assigned row of the cached template is validated.
        /// Cached days outside the requested day interval are added to each row before calculation.
        /// Only rows that end up with violation messages are returned.
        /// </summary>
        internal List<WorkScheduleRowForAml> GetAmlViolations(AmlViolationsOptions options, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                options.Rows = options.Rows ?? new List<WorkScheduleRowForAml>();
                if (options.Rows.Count == 0)
                {
                    AddMissingAmlRowsForValidation(options, t);
                }

                // This check runs after the missing rows are added, so it covers both the supplied
                // and the cached rows.
                ThrowIfValidatingUnassignedRowsForAml(options.Rows);

                UsersTemplateCaches usersCache =
                    GetUsersTemplateCacheOrAdd(options.TemplateOptions.TemplateId, false, t);
                // Must run before rows without days are filtered out, because it can give such
                // rows days from outside the interval.
                SupplementRowDataOutsideDayInterval(options, usersCache);
                Dictionary<long, WorkSchedulePosition> positionMap =
                    usersCache.GetPositionDataMapForPositionIdsAndAddMissing(options.Rows.Select(r => r.PositionId),
                        t);
                // Rows still without days after supplementing are left out of the calculation and
                // of the result.
                List<WorkScheduleRowForAml> rowsWithData = options.Rows.Where(x => x.Days.Count > 0).ToList();
                List<WorkScheduleRowForAml> rowsToCalculate =
                    GetRowsToCalculateForAml(positionMap, rowsWithData, usersCache.DepartmentMap);

                return CalculateAmlViolationsForRowsWithSetup(rowsToCalculate, options.TemplateOptions.AmlSetupId,
                    usersCache, t);
            });
        }

        public List<WorkScheduleGroup> ListShiftSummaryGroups(List<WorkScheduleRow> changedRows,
            WorkScheduleFetchOptions options)
        {
            return ListShiftSummaryGroups(changedRows, options, transaction: null);
        }

        /// <summary>
        /// The caller's changedRows list is extended in place with cached assigned rows that it
        /// does not already cover.
        /// </summary>
        internal List<WorkScheduleGroup> ListShiftSummaryGroups(List<WorkScheduleRow> changedRows,
            WorkScheduleFetchOptions options,
            ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                changedRows = changedRows ?? new List<WorkScheduleRow>();
                UsersTemplateCaches userCache =
                    GetUsersTemplateCacheOrAdd(options.TemplateId, emptyCache: false, t: t);
                AddDatabaseRows(changedRows, options.TemplateId, userCache);

                // The gate outputs and the number of position filters (0 when PositionIds is null)
                // decide how assigned positions are combined with the rows.
                EvaluateEarlyPositionIdsGate(options.Filters,
                    out List<long> earlyPositionIds,
                    out WorkScheduleEarlyPositionIdsGateDisabledReason gateDisabledReason);
                List<WorkScheduleRow> rows = CombineRowsWithAssignedPositions(changedRows, userCache.PositionAssignments,
                    earlyPositionIds, gateDisabledReason, options.Filters.PositionIds?.Count ?? 0);
                return GetSummaryGroupsIfPageTypeAndIdentityRoleSupportIt(rows, userCache, options, t);
            });
        }

        /// <summary>
        /// Calls GetUsersTemplateCacheOrAdd with emptyCache false, so the template detail is reused
        /// if it is already cached. Each missing assigned row is wrapped in a
        /// WorkScheduleRowForAml.
        /// </summary>
        private void AddMissingAmlRowsForValidation(AmlViolationsOptions options, ITransactionHelper t)
        {
            UsersTemplateCaches usersCache = GetUsersTemplateCacheOrAdd(options.TemplateOptions.TemplateId, emptyCache: false, t);
            WorkScheduleTemplateWithRows template = usersCache.GetTemplateFromCacheById(options.TemplateOptions.TemplateId);
            IEnumerable<WorkScheduleRow> missingRows = template.Rows
                .Where(x =>
                    !x.IsUnassigned &&
                    !options.Rows.Exists(y => y.PositionId == x.PositionId));
            options.Rows.AddRange(missingRows.Select(row => new WorkScheduleRowForAml(row)));
        }

        /// <summary>
        /// The cached row instances themselves are appended to changedRows, matched by PositionId;
        /// unassigned rows are not added.
        /// </summary>
        private static void AddDatabaseRows(List<WorkScheduleRow> changedRows, long? templateId,
            UsersTemplateCaches usersCache)
        {
            IEnumerable<WorkScheduleRow> missingRows = usersCache.GetTemplateFromCacheById(templateId).Rows
                .Where(row => !row.IsUnassigned && !changedRows.Exists(y => y.PositionId == row.PositionId));
            changedRows.AddRange(missingRows);
        }

        private static void SupplementRowDataOutsideDayInterval(AmlViolationsOptions options,
            UsersTemplateCaches usersCache)
        {
            // Assumes each assigned cached row has a distinct PositionId; ToDictionary throws on
            // duplicates.
            Dictionary<long?, WorkScheduleRow> cacheRowMap = usersCache.GetTemplateFromCacheById(options.TemplateOptions.TemplateId).Rows
                .Where(x => !x.IsUnassigned)
                .ToDictionary(x => x.PositionId, x => x);
            foreach (var row in options.Rows)
            {
                // Rows whose position is not in the cached template keep only the days they came
                // with.
                if (!cacheRowMap.TryGetValue(row.PositionId, out WorkScheduleRow cacheRow))
                {
                    continue;
                }
                HashSet<int> rowDayMap = new HashSet<int>(row.Days.Select(x => x.TemplateData.DayNr));
                List<WorkScheduleDay> cacheRowDays = GetWorkScheduleDaysForSupplementing(cacheRow, options, rowDayMap);

                if (cacheRowDays.Count > 0)
                {
                    row.Days.AddRange(cacheRowDays.Select(x => new WorkScheduleDayForAml(x)));
                }
            }
        }

        /// <summary>
        /// Picks cached days strictly outside StartDayNr..EndDayNr that the row does not already
        /// have. Example: Start 8 and End 14, a row holding 8..14 and 20, and cached days 1..28
        /// give 1..7, 15..19 and 21..28.
        /// </summary>
        private static List<WorkScheduleDay> GetWorkScheduleDaysForSupplementing(WorkScheduleRow cacheRow,
            AmlViolationsOptions options, HashSet<int> rowDayMap)
        {
            return cacheRow.Days
                .Where(x => !rowDayMap.Contains(x.TemplateData.DayNr) &&
                            (x.TemplateData.DayNr > options.TemplateOptions.EndDayNr ||
                             x.TemplateData.DayNr < options.TemplateOptions.StartDayNr))
                .ToList();
        }

        /// <summary>
        /// A null or -1 id yields an empty template carrying the default AML setup's OppsettId. Any
        /// other id loads the stored template with its relations.
        /// </summary>
        private WorkScheduleTemplateWithRows GetTemplate(WorkScheduleFetchOptions options, ITransactionHelper t)
        {
            if (options.TemplateId != null && options.TemplateId != -1)
            {
                return _workScheduleTemplateService.GetWorkScheduleTemplateWithRelationsById(options.TemplateId.Value,
                    options.Filters, t);
            }

            AMLSetupCargo defaultAmlSetup = _oppsettService.GetDefaultAmlSetup(t);
            if (defaultAmlSetup != null)
            {
                return new WorkScheduleTemplateWithRows(defaultAmlSetup.OppsettId);
            }

            throw new InvalidOperationException("No default WEA setup exists, it should!");
        }

        private List<WorkScheduleRowForAml> CalculateAmlViolationsForRowsWithSetup(
            List<WorkScheduleRowForAml> rows, int amlSetupId, UsersTemplateCaches usersCache, ITransactionHelper t)
        {
            // A null map means no row has any shift type. The rows are then returned unchanged,
            // including rows that have no violations.
            Dictionary<int, int> shiftTypeIdSchemeIdMap = GetShiftTypeIdSchemeIdDictionary(rows, usersCache);

            if (shiftTypeIdSchemeIdMap == null)
            {
                return rows;
            }

            List<int> distinctEmployeeIds = ListDistinctEmployeeIds(rows);
            List<int> distinctWorkSchemeIds =
                shiftTypeIdSchemeIdMap.Values.Distinct().ToList();

            // Employee and scheme ids are deduplicated before the calculation service is set up.
            // After calculating all rows, only those with at least one violation message are kept.
            return AMLCalculationService.ForFakeData(distinctEmployeeIds, distinctWorkSchemeIds, amlSetupId, t)
                .CalculateMultipleWorkSchemes(rows, shiftTypeIdSchemeIdMap, amlSetupId).ToList()
                .Where(x => x.GetViolationMessages().Count > 0).ToList();
        }

        /// <summary>
        /// Only shift types that have a Scheme are mapped. The result can therefore be an empty,
        /// non-null dictionary, which still goes on to the calculation.
        /// </summary>
        private static Dictionary<int, int> GetShiftTypeIdSchemeIdDictionary(List<WorkScheduleRowForAml> rows,
            UsersTemplateCaches usersCache)
        {
            List<int> shiftTypeIds = ListDistinctShiftTypeIds(rows);
            return shiftTypeIds.Count == 0
                ? null
                : usersCache.ShiftTypeMap.Values
                    .Where(x => x.Scheme != null && shiftTypeIds.Contains(x.Id))
                    .ToList()
                    .ToDictionary(shiftType => shiftType.Id, shiftType => shiftType.Scheme.SchemeId);
        }

        private static List<int> ListDistinctShiftTypeIds(List<WorkScheduleRowForAml> rows) =>
            rows.SelectMany(row => row.Days.SelectMany(day => day.ShiftTypeIds)).Distinct().ToList();

        /// <summary>
        /// A null template id is stored under key -1, the same key GetTemplate treats as the
        /// default-setup template. The emptyCache flag is also passed to the user's listing cache
        /// lookup.
        /// </summary>
        private UsersTemplateCaches GetUsersTemplateCacheOrAdd(
            long? templateId,
            bool emptyCache,
            ITransactionHelper t)
        {
            UsersTemplateCaches usersCaches = GetUsersTemplateListingCacheOrAdd(emptyCache, t);

            long templateMapKey = templateId ?? -1;
            if (emptyCache)
            {
                usersCaches.TemplateCacheMap.TryRemove(templateMapKey, out _);
            }

            GetOrCreateToConcurrentMap(usersCaches.UserId, templateMapKey, usersCaches.TemplateCacheMap,
                () => BuildTemplateDetailCacheForUser(templateId, usersCaches, t));

            return usersCaches;
        }

        /// <summary>
        /// Double-checked creation: a lock-free lookup first, then a second lookup under the
        /// semaphore. Concurrent callers of this instance for the same user and key therefore run
        /// createItem once. The result is not returned; callers read it from the map afterwards.
        /// </summary>
        private void GetOrCreateToConcurrentMap<T>(
            string userId,
            long mapKey,
            ConcurrentDictionary<long, T> concurrentMap,
            Func<T> createItem)
        {
            if (concurrentMap.TryGetValue(mapKey, out T item)) return;

            // Example: user "u1" and key 42 give the lock key "u1_template_42".
            string lockKey = userId + $"_template_{mapKey}";
            SemaphoreSlim sem = _usersCacheLocks.GetOrAdd(lockKey, _ => new SemaphoreSlim(1, 1));

            // Blocks the thread synchronously while another caller builds the same entry.
            sem.Wait();
            try
            {
                if (!concurrentMap.TryGetValue(mapKey, out item))
                {
                    item = createItem();
                    // TryAdd's result is ignored, because the entry was confirmed absent under the
                    // lock.
                    concurrentMap.TryAdd(mapKey, item);
                }
            }
            finally
            {
                sem.Release();
                // The semaphore entry is dropped after every use, so the next build for this key
                // gets a new SemaphoreSlim from GetOrAdd.
                _usersCacheLocks.TryRemove(lockKey, out _);
            }
        }

        /// <summary>
        /// Loads the full template with null filters, so the cache holds every day of every row.
        /// Position data for the template's assigned rows is then loaded into the user's shared
        /// maps.
        /// </summary>
        private TemplateDetailCache BuildTemplateDetailCacheForUser(long? templateId, UsersTemplateCaches usersCaches, ITransactionHelper t)
        {
            WorkScheduleFetchOptions fetchOptions = new WorkScheduleFetchOptions
            {
                Filters = null,
                TemplateId = templateId,
                ViewMode = ViewMode.NrOfDays
            };
            WorkScheduleTemplateWithRows template = GetTemplate(fetchOptions, t);
            TemplateDetailCache newCache = new TemplateDetailCache { Template = template };
            UpdateUsersCachePositionDataMapForUnassignedPositionsInTemplate(template, usersCaches, t);

            return newCache;
        }

        private static void UpdateUsersCachePositionDataMapForUnassignedPositionsInTemplate(
            WorkScheduleTemplateWithRows template, UsersTemplateCaches usersCaches, ITransactionHelper t)
        {
            // PositionId.Value assumes each assigned row has a PositionId. Only ids not yet in
            // PositionAssignments trigger a load.
            List<long> assignedPositionIdsThatDoNotExistInCache = template.Rows
                .FindAll(x => !x.IsUnassigned)
                .Select(x => x.PositionId.Value)
                .ToList()
                .FindAll(x => !usersCaches.PositionAssignments.ContainsKey(x));

            if (assignedPositionIdsThatDoNotExistInCache.Count > 0)
            {
                usersCaches.GetPositionDataMapForPositionIdsAndAddMissing(assignedPositionIdsThatDoNotExistInCache,
                    t);
            }
        }

        /// <summary>
        /// The cache key is derived from CacheName and the BrukerId of the current audit identity,
        /// so every user has a separate entry.
        /// </summary>
        private UsersTemplateCaches GetUsersTemplateListingCacheOrAdd(bool emptyCache, ITransactionHelper t)
        {
            var auditLog = AuditLogService.GetIdentity();
            string userId = auditLog.BrukerId;
            string userCacheKey = GetListingCacheNameForUser(CacheName, userId);
            return UsersTemplateCaches.FromBase(GetUsersListingCacheOrAdd(emptyCache, userCacheKey, t));
        }

        /// <summary>
        /// The cached template is never modified here. Each kept row is a copy whose Days list is a
        /// new list built by FindAll.
        /// </summary>
        private static WorkScheduleTemplateWithRows GetTemplateWithFilteredRowsFromCache(UsersTemplateCaches usersCaches,
            WorkScheduleFetchOptions options)
        {
            WorkScheduleTemplateWithRows templateFromCache =
                usersCaches.GetTemplateFromCacheById(options.TemplateId);
            WorkScheduleTemplateWithRows cacheTemplate = templateFromCache.GetCopyWithoutRows();

            foreach (WorkScheduleRow cacheRow in templateFromCache.Rows)
            {
                List<WorkScheduleDay> interval = cacheRow.Days.FindAll(x =>
                {
                    if (options.Filters.DayStartNr.HasValue)
                    {
                        if (x.TemplateData.DayNr < options.Filters.DayStartNr.Value)
                        {
                            return false;
                        }
                    }

                    if (options.Filters.DayEndNr.HasValue)
                    {
                        if (x.TemplateData.DayNr > options.Filters.DayEndNr.Value)
                        {
                            return false;
                        }
                    }

                    return true;
                });

                // The test uses the row's full day list, not the filtered interval. An assigned
                // row whose days all fall outside the interval is still kept, with empty Days; an
                // assigned row with no days at all is dropped.
                if (cacheRow.IsUnassigned || cacheRow.Days.Count > 0)
                {
                    WorkScheduleRow copyRow = cacheRow.GetCopyWithoutDays();
                    copyRow.Days = interval;
                    cacheTemplate.Rows.Add(copyRow);
                }
            }

            return cacheTemplate;
        }

        /// <summary>
        /// Negative ids, including the -1 default-setup key, are ignored. For other ids, every
        /// user's TemplateCacheMap entry for the template is removed, and entries that are not
        /// UsersTemplateCaches are skipped.
        /// </summary>
        public static void ClearCachesOnUpdatingTemplateOfId(long templateId)
        {
            if (templateId < 0)
            {
                return;
            }

            foreach (KeyValuePair<string, object> caches in MemoryCache)
            {
                (caches.Value as UsersTemplateCaches)?.TemplateCacheMap.TryRemove(templateId, out _);
            }
        }

        public static void ClearMemoryCacheListingEntriesForUser(string username)
        {
            RemoveListingMemoryCacheForUser(username);
        }

        /// <summary>
        /// Removes the user's whole entry under the key built by GetListingCacheNameForUser,
        /// together with every template detail cached inside it.
        /// </summary>
        private static void RemoveListingMemoryCacheForUser(string username)
        {
            string cacheKey = GetListingCacheNameForUser(CacheName, username);
            MemoryCache.Remove(cacheKey);
        }
    }
}
