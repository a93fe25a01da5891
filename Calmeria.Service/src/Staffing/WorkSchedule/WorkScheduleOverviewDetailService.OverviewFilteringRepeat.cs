/*
 * Builds the shift-summary-group overview of a work schedule and handles a few overview-only shift
 * status and planned-absence lookups. The public ListShiftSummaryGroups wraps the internal
 * overload in a transaction. That overload picks a prefetch strategy and records cache-warming
 * intent with TimeCacheMonitor. It then loads groups using either the request's own options or a
 * page-one prefetch copy, and runs pre-pagination filtering, overview cache population and row
 * enrichment in that order. Filtering fills row employments and user properties from caches before
 * evaluating each row. Enrichment reads the shared UsersOverviewCaches, keyed by user id and
 * request date, to fill position employment, qualification and skill data.
 */
using Ical.Net.DataTypes;
using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Staffing;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Service.Fravaer;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core.Tokenizer;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        /// <summary>
        /// Removes rows that fail the request's filters from each group, but only when employment
        /// data types or dynamic property types are requested, since those are the inputs this
        /// method reloads before re-evaluating rows.
        /// </summary>
        private void ApplyPrePaginationOverviewFilters(WorkScheduleFetchOptions options, List<WorkScheduleGroup> groupsBase, UsersOverviewCaches usersCaches, ITransactionHelper transaction)
        {
            // A null or empty list has nothing to filter, and the final removal of empty groups is
            // skipped as well.
            if (groupsBase == null || groupsBase.Count == 0)
            {
                return;
            }

            // A filter counts as active only when its list is non-null and has at least one entry;
            // an empty list means no filtering on that dimension.
            var shouldFilterEmployment = options.EmploymentDataTypes != null && options.EmploymentDataTypes.Count > 0;
            var shouldFilterUserProperties = options.DynamicPropertyTypes != null && options.DynamicPropertyTypes.Count > 0;

            // With neither filter active the method returns here, so rows are not re-checked
            // against statuses or other flags and empty groups are not removed.
            if (!shouldFilterEmployment && !shouldFilterUserProperties)
            {
                return;
            }

            // This one date is passed to DoesRowPassFilters for every row in every group.
            var filterDate = options.ScheduleDate.DateTime;

            foreach (var groupBase in groupsBase)
            {
                // Groups without rows are skipped here, but they are still subject to the
                // empty-group removal at the end.
                if (groupBase?.Rows == null || groupBase.Rows.Count == 0)
                {
                    continue;
                }

                foreach (var row in groupBase.Rows)
                {
                    // Rows without a position, and vacant positions, keep whatever employment and
                    // property data they already had; they are still evaluated by the filter
                    // below.
                    if (row?.Position == null || row.Position.IsVacantPosition())
                    {
                        continue;
                    }

                    if (shouldFilterEmployment)
                    {
                        // Replaces the row's employments with the cached ones for the position's
                        // user so the employment-type filter sees data for that user.
                        row.Employments = GetEmploymentsFromUserCache(row.Position.UserId, transaction);
                    }

                    if (shouldFilterUserProperties)
                    {
                        // Replaces the row's user properties with cached values so dynamic
                        // property filters are evaluated against them.
                        row.UserProperties = UserPropertyCache.GetUserPropertiesFromUserCache(row.Position.UserId, transaction);
                    }
                }

                // Remove rows that do not pass the new filters
                var rowsFilteredOut = groupBase.Rows.Where(row =>
                    !row.DoesRowPassFilters(
                        userStatuses: options.UserStatusList.Count > 0 ? options.UserStatusList : null,
                        dynamicPropertyTypes: options.DynamicPropertyTypes?.Count > 0 ? options.DynamicPropertyTypes : null,
                        isFiltered: options.IsFiltered,
                        includeVacantPositions: options.IncludeVacantPositions,
                        includeHiddenEmployees: options.IncludeHiddenEmployees,
                        isFilteredByEmploymentType: options.IsFilteredByEmploymentType,
                        employmentDataTypes: options.EmploymentDataTypes?.Count > 0 ? options.EmploymentDataTypes : null,
                        date: filterDate)
                ).ToList();

                // Failing rows are collected into a list first and removed afterwards, so the Rows
                // list is not modified while the Where query is still enumerating it.
                if (rowsFilteredOut.Count > 0)
                {
                    // Rows are matched for removal through Contains on the collected list, so the
                    // removed count equals the number of rows collected.
                    var rowsRemoved = groupBase.Rows.RemoveAll(row => rowsFilteredOut.Contains(row));
                    if (rowsRemoved > 0 && groupBase.SummaryGroupType != null)
                    {
                        // Counts removed rows per shift summary type; removing two rows of type A
                        // and one of type B gives {A: 2, B: 1}, so a stored A count of 5 becomes
                        // 3.
                        var removedPerType = rowsFilteredOut.GroupBy(row => row.Shift.ShiftTypeSummaryGroup).ToDictionary(s => s.Key, s => s.Count());
                        foreach (var countOfRemovedPerType in removedPerType)
                        {
                            // Types with no stored count are skipped rather than added, so counts
                            // are only ever lowered for existing keys.
                            if (groupBase.SummaryGroupRowCounts.TryGetValue(countOfRemovedPerType.Key, out var rowCount))
                            {
                                groupBase.SummaryGroupRowCounts[countOfRemovedPerType.Key] = rowCount - countOfRemovedPerType.Value;
                            }
                        }
                    }
                }
            }

            // After all rows are fetched and calculated, there is a possibility that there are no more rows left, so group should not be shown.
            if (options.IncludeGroupsWithoutDisplayedRows == false)
            {
                // Runs only when the option is explicitly false; otherwise groups whose rows were
                // all filtered out are still returned.
                groupsBase.RemoveAll(group => group.Rows.Count == 0);
            }
        }

        /// <summary>
        /// Re-enrich displayed rows with request-matching date/user data when caller options differ
        /// from optionsForPrefetch. This keeps cache prefetch stable while returning correct request data.
        /// </summary>
        private void EnrichDisplayedRowsWithOverviewData(WorkScheduleFetchOptions options, List<WorkScheduleGroup> groupsBase, UsersOverviewCaches usersCaches, ITransactionHelper transaction)
        {
            // With no groups there is nothing to enrich.
            if (groupsBase == null || groupsBase.Count == 0)
            {
                return;
            }

            // The date part is the key for every UsersOverviewCaches lookup below, while the full
            // DateTime is kept for the employment time calculation.
            var requestDateKey = options.ScheduleDate.Date.Date;
            var requestDate = options.ScheduleDate.DateTime;
            // A null or empty user scope puts every row's user in scope for the cache-resolved
            // data; rule profile descriptions are the exception and need the user listed
            // explicitly.
            var requestUserScope = options.UserIds;

            foreach (var groupBase in groupsBase)
            {
                if (groupBase?.Rows == null || groupBase.Rows.Count == 0)
                {
                    continue;
                }

                foreach (var row in groupBase.Rows)
                {
                    if (row?.Position == null || row.Position.IsVacantPosition())
                    {
                        continue;
                    }
                    var rowUserId = row.Position.UserId;
                    if ((usersCaches?.UserDetailsPerUserIdAndDate != null))
                    {
                        // A user with no cached detail rows for the request date gets the
                        // MissingDefaultUserDetail facet, which is assigned rather than combined,
                        // and ApplyToLegacyList is called after it is set.
                        var hasCachedUserRow = usersCaches.UserDetailsPerUserIdAndDate.TryGetValue(rowUserId, requestDateKey, out List<UserDetailRow?> userDetailRows);
                        if (!hasCachedUserRow || userDetailRows.Count == 0)
                        {
                            row.Warnings.Facets = WorkScheduleRowFacets.MissingDefaultUserDetail;
                            row.Warnings.ApplyToLegacyList();
                        }
                    }


                    // For example, with UserIds {7, 9}, a row for user 8 skips the cached history
                    // flag, employments and qualifications, and falls back to the row's own data.
                    var shouldResolveUserDataFromCache = requestUserScope == null || requestUserScope.Count == 0 || requestUserScope.Contains(rowUserId);

                    // A position whose workplace user id is zero or negative takes it from the
                    // local user cache when that user has one; otherwise the value stays
                    // unchanged.
                    if (row.Position.WorkplaceUserId <= 0)
                    {
                        var localUser = UserCache.GetLocalUserFromRowUserIdUsingCacheMemory(rowUserId, transaction);
                        if (localUser.WorkplaceUserId.HasValue)
                        {
                            row.Position.WorkplaceUserId = localUser.WorkplaceUserId.Value;
                        }
                    }

                    // The flag changes only for an in-scope user with a cached non-null value on
                    // the request date; otherwise it keeps its earlier value.
                    if (shouldResolveUserDataFromCache
                        && usersCaches?.HistoryActivePerUserIdAndDate != null
                        && usersCaches.HistoryActivePerUserIdAndDate.TryGetValue(rowUserId, requestDateKey, out bool? historyActive)
                        && historyActive.HasValue)
                    {
                        row.UserIsNotAllowedToWorkWithPartitioningModules = historyActive.Value == true;
                    }

                    // Overview enrichment must NOT populate row.RuleProfiles.
                    // Rule-profile assignment is sourced from the Qualifications table only
                    // (refe_Qualifications.ruleProfileId). PopulateRuleProfilesOnRow reads from
                    // caches that derive data from roster.vw_employment and misrepresents which
                    // profile an employee actually has. Legitimate non-null profiles are
                    // assigned in QualificationService.LoadAndPopulateRows.

                    if (shouldResolveUserDataFromCache
                        && usersCaches?.EmploymentsPerUserIdAndDate != null
                        && usersCaches.EmploymentsPerUserIdAndDate.TryGetValue(rowUserId, requestDateKey, out IEnumerable<Employment?> cachedEmployments))
                    {
                        // Components come from the row's current Employments, while the time
                        // totals come from the cached employments; a null Employments list gives
                        // an empty component list.
                        List<EmploymentComponent?> employmentComponents = row.Employments?
                            .Select(e => e?.EmploymentComponent)
                            .Where(c => c != null)
                            .ToList() ?? [];
                        (int? weeklyHours, decimal? fte, decimal? totalHours) = WorkScheduleRowCompact.CalculateEmploymentTimeFromCache(cachedEmployments, requestDate, transaction);
                        row.Position.CachedEmploymentComponents = employmentComponents;
                        // Null entries are dropped, and a null cached sequence yields an empty
                        // list instead of null.
                        row.Position.CachedEmployments = cachedEmployments?.Where(e => e != null).Cast<Employment>().ToList()
                                                         ?? [];
                        row.Position.TotalNormWeeklyHoursFromEmploymentApproach = weeklyHours;
                        row.Position.TotalFullTimeEquivalentFromEmploymentApproach = fte;
                        row.Position.TotalNormHoursDuringAPeriodFromEmploymentApproach = totalHours;
                    }
                    else if (row.Employments != null && row.Employments.Count > 0)
                    {
                        // Reached when the user is out of scope or the cache has no employments
                        // for the user and date, so the row's own employments drive the totals.
                        var employmentComponents = row.Employments
                            .Select(e => e?.EmploymentComponent)
                            .Where(c => c != null)
                            .ToList();
                        (int? weeklyHours, decimal? fte, decimal? totalHours) = WorkScheduleRowCompact.CalculateEmploymentTime(
                            row.Employments, requestDate);
                        row.Position.CachedEmploymentComponents = employmentComponents;
                        row.Position.CachedEmployments = row.Employments.Where(e => e != null).Cast<Employment>().ToList();
                        row.Position.TotalNormWeeklyHoursFromEmploymentApproach = weeklyHours;
                        row.Position.TotalFullTimeEquivalentFromEmploymentApproach = fte;
                        row.Position.TotalNormHoursDuringAPeriodFromEmploymentApproach = totalHours;
                        // The loop upserts at the first non-null employment and then breaks, so
                        // the row's whole Employments list is written to the cache at most once,
                        // and not at all when every entry is null.
                        foreach (var employment in row.Employments)
                        {
                            if (employment != null)
                            {
                                usersCaches.EmploymentsPerUserIdAndDate.UpsertRow(
                                    row.Position.UserId,
                                    requestDateKey,
                                    row.Employments
                                );
                                break;
                            }
                        }
                    }
                    else
                    {
                        // With no employment data from either source, weekly hours become 0 while
                        // full-time equivalent and period hours become null.
                        row.Position.CachedEmploymentComponents = [];
                        row.Position.CachedEmployments = [];
                        row.Position.TotalNormWeeklyHoursFromEmploymentApproach = 0;
                        row.Position.TotalFullTimeEquivalentFromEmploymentApproach = null;
                        row.Position.TotalNormHoursDuringAPeriodFromEmploymentApproach = null;
                    }

                    // Rule profile descriptions are merged only for users listed explicitly in
                    // UserIds; a null or empty scope skips this step, unlike the other cached
                    // lookups.
                    if (
                        usersCaches?.RuleProfileDescriptionsPerUserIdAndDate != null &&
                        requestUserScope != null && requestUserScope.Contains(rowUserId))
                    {
                        if (usersCaches?.RuleProfileDescriptionsPerUserIdAndDate.HasOverview(rowUserId, requestDateKey) == true)
                        {
                            // Every cached description for the user and date is considered, in the
                            // order the cache returns them.
                            UserOverviewRowResult<string>[] cachedRuleProfileDescriptions = usersCaches.RuleProfileDescriptionsPerUserIdAndDate.GetRowResults(rowUserId, requestDateKey);

                            foreach (var cachedRuleProfileDescription in cachedRuleProfileDescriptions)
                            {
                                // Null results and blank descriptions are ignored so they add no
                                // empty separators.
                                if (cachedRuleProfileDescription == null || string.IsNullOrWhiteSpace(cachedRuleProfileDescription.Description))
                                {
                                    continue;
                                }

                                // Descriptions build a comma-separated list; Rotation "Day" plus
                                // "Night" becomes "Day, Night", and a later "Day" is skipped
                                // because the text already contains it.
                                if (row.Rotation == null)
                                {
                                    row.Rotation = cachedRuleProfileDescription.Description;
                                }
                                else if (row.Rotation.Contains(cachedRuleProfileDescription.Description) ==
                                         false)
                                {
                                    row.Rotation = row.Rotation.SafeConcat(", ").SafeConcat(cachedRuleProfileDescription.Description);
                                }
                            }
                        }
                    }

                    // Cached qualifications only fill a null or empty list, so qualifications
                    // already on the position are kept.
                    if (shouldResolveUserDataFromCache
                        && usersCaches?.QualificationsPerUserIdAndDate != null
                        && usersCaches.QualificationsPerUserIdAndDate.TryGetValue(rowUserId, requestDateKey, out IEnumerable<Qualification?> cachedQualifications))
                    {
                        if (row.Position.Qualifications == null
                            || row.Position.Qualifications.Count() == 0)
                        {
                            row.Position.Qualifications = cachedQualifications?.Where(q => q != null).Cast<Qualification>().ToList();
                        }
                    }
                    else if (row.Position.Qualifications == null || row.Position.Qualifications.Count == 0)
                    {
                        // When nothing is cached or the user is out of scope, a null or empty list
                        // becomes an empty list so later readers never see null.
                        row.Position.Qualifications = [];
                    }

                    // The skills step needs both the skills cache and the active-flags cache;
                    // without either, relevant and position skills from this block are left as
                    // they are.
                    if (usersCaches?.SkillsPerUserIdAndDate != null && usersCaches.SkillsPerUserIdActiveAndDate != null)
                    {
                        {
                            if (usersCaches.SkillsPerUserIdAndDate.TryGetValue(rowUserId, requestDateKey, out IEnumerable<Calmeria.Cargo.Skill> cachedSkills))
                            {
                                // The lookup result is not checked; when no flags are cached,
                                // isActive stays null and the else branch below applies.
                                usersCaches.SkillsPerUserIdActiveAndDate.TryGetValue(rowUserId, requestDateKey, out List<bool> isActive);

                                // Relevant skills are taken from the user's rows stored under
                                // ScheduleCalendarDate.Empty, ordered by skill id, keeping only
                                // skills whose FromDate has a row in the active-flags cache.
                                Skill[] skillsRelevant = usersCaches
                                    .SkillsPerUserIdAndDate
                                    .GetRowResults(rowUserId, ScheduleCalendarDate.Empty)
                                    .OrderBy(skill => skill.Row.Id)
                                    .Where(skill => usersCaches.SkillsPerUserIdActiveAndDate.CanGetRow(rowUserId, skill.Row.FromDate) == true)
                                    .Select(skill => skill.Row)
                                    .ToArray();

                                // Relevant skills are filled only when active flags exist, cached
                                // skills are non-null and the position has none yet.
                                if ((isActive != null && isActive.Count > 0)
                                    && cachedSkills != null)
                                {
                                    if ((row.Position.RelevantSkills == null
                                         ) || (row.Position.RelevantSkills.Count == 0))
                                    {
                                        row.Position.RelevantSkills = skillsRelevant
                                            .ToList();
                                    }
                                }
                                else if (row.Position.RelevantSkills == null
                                         )
                                {
                                    // Only a null list is replaced here; an existing empty list is
                                    // left as is.
                                    row.Position.RelevantSkills = [];
                                }
                            }

                            // Cached position skills fill a null or empty list with null entries
                            // dropped; with no cache entry, a null or empty list becomes empty.
                            if (usersCaches.PositionSkillsPerUserIdAndDate.TryGetValue(rowUserId, requestDateKey, out PositionSkill[] cachedPositionSkills))
                            {
                                if ((row.Position.PositionSkills == null
                                     ) || (row.Position.PositionSkills.Count == 0))
                                {
                                    row.Position.PositionSkills = cachedPositionSkills
                                        .Where(ps => ps != null)
                                        .ToList();
                                }
                            }
                            else if (row.Position.PositionSkills == null
                                     || row.Position.PositionSkills.Count == 0)
                            {
                                row.Position.PositionSkills = [
                                ];
                            }
                        }
                    }

                    // Runs whether or not the skills caches exist.
                    // PopulatePositionSkillSetRowsOnRow is called only when the position-skill
                    // cache has an entry for the user and date.
                    if (usersCaches?.PositionSkillsPerUserIdAndDate != null
                        && usersCaches.PositionSkillsPerUserIdAndDate.TryGetValue(rowUserId, requestDateKey, out PositionSkill[] cachedPositionSkillsForSkillSet))
                    {
                        if ((row.Position.PositionSkills == null
                             ) || (row.Position.PositionSkills.Count == 0))
                        {
                            row.Position.PositionSkills = cachedPositionSkillsForSkillSet
                                .Where(ps => ps != null)
                                .ToList();
                        }
                        PopulatePositionSkillSetRowsOnRow(row, usersCaches, transaction);
                    }
                    else if (row.Position.PositionSkills == null)
                    {
                        // An empty non-null list is kept; only null is replaced.
                        row.Position.PositionSkills = [];
                    }
                }
            }
        }

        /// <summary>
        /// Single backend entrypoint for Shift summary groups.
        /// This method handles optional internal prefetch and enrichment when direct
        /// page/position counts exceed the thresholds.
        /// </summary>
        public List<WorkScheduleGroup> ListShiftSummaryGroups(WorkScheduleFetchOptions options)
        {
            // Any exception, including one raised while opening the connection, ends in the outer
            // catch, so callers receive null instead of an exception.
            try
            {

                using (var transaction = new TransactionHelper())
                {

                    // The load runs on the write connection named in the application settings.
                    transaction.SetTransaction(transaction.GetDatamodelManager().GetConnection(Settings.ApplicationSettings.WriteConnection));


                    try
                    {

                        var result = ListShiftSummaryGroups(options, transaction);


                        // The commit happens only after loading, filtering and enrichment all
                        // succeed; a failure rolls back before the exception reaches the outer
                        // catch.
                        transaction.SafeCommit();


                        return result;


                    }
                    catch (Exception caught)
                    {

                        transaction.SafeRollback();

                        throw caught;


                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Transaction-aware overload centralizing prefetch policy and request-matching
        /// re-enrichment to preserve correctness without changing callers.
        /// </summary>
        internal List<WorkScheduleGroup> ListShiftSummaryGroups(WorkScheduleFetchOptions options, ITransactionHelper transaction)
        {
            // The prefetch copy asks for page 1 with DefaultPrefetchPositionCount rows, warms
            // caches, disables distinct loading and is marked as a prefetch, so its cache key
            // usually differs from the request's key.
            var optionsForPrefetch = options.Clone();
            optionsForPrefetch.MarkAsPrefetchRequest();
            optionsForPrefetch.Page = 1;
            optionsForPrefetch.PageSize = TimeCacheConfiguration.DefaultPrefetchPositionCount;
            optionsForPrefetch.WarmCaches = true; // Always warm caches for Overview.
            optionsForPrefetch.IsDistinctLoad = false;

            // Decide between background prefetch vs internal enrich-only prefetch.
            var (shouldTriggerBackgroundPrefetch, shouldInternalEnrichOnlyPrefetch, pagesPerPredictedResultSet) = DecidePrefetchStrategy(options);

            // The two branches only log which strategy DecidePrefetchStrategy selected; when
            // neither is chosen nothing is logged.
            if (shouldInternalEnrichOnlyPrefetch)
            {
                Logger.Information($"{LogSystem.TimeCache}[INTERNAL PREFETCH] [Overview Get.] Begins for PositionType: {options.PositionType}.");
            }
            else if (shouldTriggerBackgroundPrefetch)
            {
                Logger.Information($"{LogSystem.TimeCache}[BACKGROUND CACHING] [Overview Get.] Started for PositionType: {options.PositionType}.");
            }

            // One key is built from the prefetch options and one from the request options, both
            // with the ListShiftSummaryGroups load granularity.
            var cacheKeyHashForPrefetch = MemoryCache.CreateCacheKeyForLoads(typeof(WorkScheduleFetchOptions), nameof(ListShiftSummaryGroups), optionsForPrefetch, LoadGranularity.ListShiftSummaryGroups);
            var cacheKeyHashForCurrentRequest = MemoryCache.CreateCacheKeyForLoads(typeof(WorkScheduleFetchOptions), nameof(ListShiftSummaryGroups), options, LoadGranularity.ListShiftSummaryGroups);

            // 1) Track IntentToWarm (only for background prefetch / cold misses)
            if (shouldTriggerBackgroundPrefetch)
            {
                // Page was set to 1 above, so this block runs every time the background prefetch
                // is chosen.
                if (optionsForPrefetch.Page == 1)
                {
                    var isPredictedCacheWarmed = TimeCacheMonitor.IsPreviouslyWarmedAndOverlaps(cacheKeyHashForCurrentRequest, options.ScheduleDate, options.ScheduleDateRange, options.UserIds, TimelineGranularity.ShiftSummaryGroup);
                    var isAnyPreviousCacheWarmed = TimeCacheMonitor.IsAnyPreviouslyWarmed(cacheKeyHashForPrefetch);

                    // When nothing was warmed under the prefetch key, a miss is recorded against
                    // the request key; when the request key's warmed range does not overlap, a
                    // miss is recorded against the prefetch key.
                    if (isAnyPreviousCacheWarmed == false)
                    {
                        TimeCacheMonitor.ApplyCacheResult(false, options.ScheduleDate, cacheKeyHashForCurrentRequest, options.UserIds, pagesPerPredictedResultSet, LoadGranularity.ListShiftSummaryGroups);
                    }
                    if (isPredictedCacheWarmed == false)
                    {
                        TimeCacheMonitor.ApplyCacheResult(false, options.ScheduleDate, cacheKeyHashForPrefetch, options.UserIds, pagesPerPredictedResultSet, LoadGranularity.ListShiftSummaryGroups);
                    }
                }

                // This key is built from the same arguments as the request key, but its overlap
                // check uses TimelineGranularity.ListShiftSummaryGroups instead of
                // ShiftSummaryGroup.
                var cacheKeyForGranularity = MemoryCache.CreateCacheKeyForLoads(typeof(WorkScheduleFetchOptions), nameof(ListShiftSummaryGroups), options, LoadGranularity.ListShiftSummaryGroups);
                bool wasCacheWarmed = TimeCacheMonitor.IsPreviouslyWarmedAndOverlaps(cacheKeyForGranularity, options.ScheduleDate, options.ScheduleDateRange, options.UserIds, TimelineGranularity.ListShiftSummaryGroups);
                // Records intent to warm the request's own page; the second intent below is added
                // only when the granularity check found no overlapping warm.
                TimeCacheMonitor.IntentToWarm(options.ScheduleDate, cacheKeyHashForCurrentRequest, options.UserIds, options.Page, pagesPerPredictedResultSet, LoadGranularity.ListShiftSummaryGroups);
                if (wasCacheWarmed == false)
                {
                    TimeCacheMonitor.IntentToWarm(options.ScheduleDate, cacheKeyForGranularity, options.UserIds, options.Page, pagesPerPredictedResultSet, LoadGranularity.ListShiftSummaryGroups);
                }


                // Queue NEXT page for background prefetch.
                var optionsForPrefetchNextPage = options.Clone();
                optionsForPrefetchNextPage.MarkAsPrefetchRequest();
                // The next page is the request page plus one, so a request for page 3 queues page
                // 4; its key is built without a load granularity argument.
                optionsForPrefetchNextPage.Page += 1;

                var cacheKeyHashForPrefetchNextPage = MemoryCache.CreateCacheKeyForLoads(typeof(WorkScheduleFetchOptions), nameof(ListShiftSummaryGroups), optionsForPrefetchNextPage);
                TimeCacheMonitor.IntentToWarm(options.ScheduleDate, cacheKeyHashForPrefetchNextPage, options.UserIds, optionsForPrefetchNextPage.Page, pagesPerPredictedResultSet, LoadGranularity.ListShiftSummaryGroups);

                // When the keys differ, the request key is also marked for the next page number,
                // so both keys carry the intent for that page.
                if (cacheKeyHashForCurrentRequest != cacheKeyHashForPrefetchNextPage)
                {
                    TimeCacheMonitor.IntentToWarm(options.ScheduleDate, cacheKeyHashForCurrentRequest, options.UserIds, optionsForPrefetchNextPage.Page, pagesPerPredictedResultSet, LoadGranularity.ListShiftSummaryGroups);
                }
            }

            // 2) Load either original request (direct) or prefetch dataset (internal)
            List<WorkScheduleGroup> groupsBase;
            // The internal path loads the prefetch dataset, page 1 at the prefetch page size,
            // while still passing the request's SkipCacheLoad, ShouldBeUpdated and cache key.
            if (shouldInternalEnrichOnlyPrefetch)
            {

                // Built from the same arguments as cacheKeyHashForCurrentRequest, so both keys are
                // equal.
                var cacheKeyHashScheduleDateUserIdForCurrentRequest = MemoryCache.CreateCacheKeyForLoads(typeof(WorkScheduleFetchOptions), nameof(ListShiftSummaryGroups), options, LoadGranularity.ListShiftSummaryGroups);

                groupsBase = LoadWorkSchedule(
                        userIds: optionsForPrefetch.UserIds,
                        scheduleDate: optionsForPrefetch.ScheduleDate,
                        scheduleDateRange: optionsForPrefetch.ScheduleDateRange,
                        dateViewMode: optionsForPrefetch.DateViewMode,
                        cachingToken: optionsForPrefetch.CachingToken,
                        isLoadingSingleGroup: optionsForPrefetch.PositionType != null,
                        skipLoadOfCache: options.SkipCacheLoad,
                        shouldBeUpdated: options.ShouldBeUpdated,
                        options: optionsForPrefetch,
                        transaction: transaction,
                        pageRequest: optionsForPrefetch.Page,
                        cacheKeyHashOriginal: cacheKeyHashScheduleDateUserIdForCurrentRequest
                    );

            }
            else
            {
                // The direct path loads exactly the requested page with the request's own options
                // and key.
                groupsBase = LoadWorkSchedule(
                    userIds: options.UserIds,
                    scheduleDate: options.ScheduleDate,
                    scheduleDateRange: options.ScheduleDateRange,
                    dateViewMode: options.DateViewMode,
                    cachingToken: options.CachingToken,
                    isLoadingSingleGroup: options.PositionType != null,
                    skipLoadOfCache: options.SkipCacheLoad,
                    shouldBeUpdated: options.ShouldBeUpdated,
                    options: options,
                    transaction: transaction,
                    pageRequest: options.Page,
                    cacheKeyHashOriginal: cacheKeyHashForCurrentRequest
                );
            }

            // Filtering runs first, so cache population sees only the groups and rows that passed;
            // enrichment runs last and reads UsersOverviewCaches for the request date.
            ApplyPrePaginationOverviewFilters(options, groupsBase, this.UsersOverviewCaches, transaction);
            PopulateOverviewCachesForGroups(groupsBase, this.UsersOverviewCaches, options, transaction);
            EnrichDisplayedRowsWithOverviewData(options, groupsBase, this.UsersOverviewCaches, transaction);



            // The same list instance that was filtered and enriched in place is returned.
            return groupsBase;
        }

        /// <summary>
        /// Overview-only guard: marks a shift as not to be replaced when a replacement was requested for it,
        /// it is a covering or ad hoc shift and its aggregated state is RequestCreated.
        /// </summary>
        public void SetShiftNotToBeReplacedStatus(long shiftId)
        {
            // A missing shift is logged and ignored rather than thrown.
            var shift = GetShiftForOverview(shiftId);

            if (shift == null)
            {
                Logger.Error($"Did not find a shift based on shiftId = {shiftId}");
                return;
            }

            // Looks for up-to-date statuses on the shift's start date that are compatible with the
            // shift's user and tied to this shift row and the ReplacementRequested category.
            var filter = IWorkScheduleStatusFilter.CreateBuilder()
                .SetIsUpToDateOnly(true)
                .SetDate(shift.From)
                .SetIsCompatibleWith(shift.UserId)
                .SetShiftId(shift.RowId)
                .AddCategoryId(RequestStatusCategory.ReplacementRequested);

            // NotApplicableForReplacement is removed from the filter's categories, so only
            // statuses still waiting for replacement count.
            filter.RemoveCategoryId(RequestStatusCategory.NotApplicableForReplacement);

            filter.ApplyFilter(
                    IWorkScheduleStatusFilter
                            .WorkScheduleRow(shift) ==
                    false);

            // Silently return if the required conditions are not met.
            if (filter.MatchesAny() != MatchesAny.True || HasShiftTypeCategory(shift, StaffingShiftTypeSummaryGroup.CoveringShiftPeriod, StaffingShiftTypeSummaryGroup.AdHocShiftPeriod) == false
                || shift.Statuses.HasState(Calmeria.Cargo.Staffing.EmploymentRequestState.RequestCreated) == false)
            {
                // The shift is left unchanged unless a matching status exists, the shift is a
                // covering or ad hoc shift and a request was created.
                return;
            }

            // The category is swapped from ReplacementRequested to NotApplicableForReplacement on
            // the shift's statuses and only then saved.
            shift.Statuses.AddClass(RequestStatusCategory.NotApplicableForReplacement);
            shift.Statuses.RemoveClass(RequestStatusCategory.ReplacementRequested);
            Save(shift);
        }

        public void RemoveShiftStatus(long shiftId)
        {
            // A missing shift is logged and ignored, as in the method above.
            var shift = GetShiftForOverview(shiftId);

            if (shift == null)
            {
                Logger.Error($"Did not find a shift based on shiftId = {shiftId}");
                return;
            }

            var filter = IWorkScheduleStatusFilter.CreateBuilder()
                .SetIsUpToDateOnly(true)
                .SetDate(shift.From)
                .SetIsCompatibleWith(shift.UserId)
                .SetShiftId(shift.RowId);

            // Each of these categories is looked up in its own clone of the base filter, so one
            // lookup's category does not carry into the next, and a category with no status
            // contributes Guid.Empty.
            var statuses = new[] {
                RequestStatusCategory.NotApplicableForReplacement,
                RequestStatusCategory.SpareRequested,
                RequestStatusCategory.StandardRequested,
                RequestStatusCategory.ReplacementRequested
            };

            List<Guid> ids = new List<Guid>();
            foreach (var status in statuses) { ids.Add(filter.Clone().AddCategoryId(status).FirstOrDefault()?.GetScheduleStatusIdKey() ?? Guid.Empty); }

            // Silently return if the required conditions are not met.
            if (ids.Distinct().Count() == 0 || HasShiftTypeCategory(shift, StaffingShiftTypeSummaryGroup.CoveringShiftPeriod, StaffingShiftTypeSummaryGroup.AdHocShiftPeriod) == false)
            {
                return;
            }
        }

        /// <summary>
        /// Overview-only variant for work-schedule-detail pages,
        /// using a single existence check against the position-scoped leave cache.
        ///
        /// Returns a <c>ValueTuple&lt;List&lt;FravaersPlanCargo&gt;, bool&gt;</c>:
        /// <c>Item1</c> – leaves for the position on <paramref name="date"/>.
        /// <c>Item2</c> – <c>true</c> when the position-scoped cache has been loaded for the
        ///                position (regardless of whether any leaves exist), so the
        ///                caller can fall back to the standard un-scoped load.
        /// </summary>
        public (List<FravaersPlanCargo>, bool) ListPlannedAbsencesOnDateForPosition(
            long positionId,
            DateTime date)
        {
            // Opens a transaction on the connection GetConnection returns when given no name,
            // unlike the overview load that names the write connection.
            using (ITransactionHelper transaction = new TransactionHelper())
            {
                transaction.SetTransaction(transaction.GetDatamodelManager().GetConnection());
                try
                {
                    // The commit follows a successful lookup; any exception rolls back and is
                    // rethrown to the caller.
                    var result = ListPlannedAbsencesOnDateForPosition(positionId, date, transaction);
                    transaction.SafeCommit();
                    return result;
                }
                catch (Exception caught)
                {
                    transaction.SafeRollback();
                    throw caught;
                }
            }
        }

        /// <summary>
        /// Transaction-aware overload preserving the public return shape.
        /// Single existence check replaces the old gate check.
        /// </summary>
        internal (List<FravaersPlanCargo>, bool) ListPlannedAbsencesOnDateForPosition(
            long positionId,
            DateTime date,
            ITransactionHelper transaction)
        {
            // This list is returned empty in both early-return cases.
            List<FravaersPlanCargo> plannedLeaves = new List<FravaersPlanCargo>();

            // Single existence check — parity with internal/public form.
            bool isCacheLoaded = FravaerCacheLookup.TryGetPlannedAbsencesOnDateForPositionId(
                positionId: positionId,
                date: date,
                transaction: transaction,
                rows: out LocalFravaerCache[] localLeaveEntries,
                trackingInformationLeadingToCacheMiss: out string trackingInformation);

            // An unloaded cache gives an empty list and false, telling the caller to use the
            // un-scoped load.
            if (isCacheLoaded == false)
            {
                return (plannedLeaves, false);
            }

            var entries = localLeaveEntries;
            // A loaded cache with no entries gives an empty list and true, meaning the position
            // has no planned leave on the date.
            if (entries == null || entries.Length == 0)
            {
                return (plannedLeaves, true);
            }

            // Each entry's key is used as the user id, and each of its leave rows becomes one
            // cargo, so an entry with three rows adds three objects.
            foreach (var entry in entries)
            {
                foreach (var row in entry?.ValuePrLeaveIds)
                {
                    FravaersPlanCargo cargo = new FravaersPlanCargo();

                    cargo.Id = row.LocalLeaveRecord.LeaveId;
                    cargo.UserId = entry.Key;
                    cargo.From = row.LocalLeaveRecord.FromDate;
                    cargo.To = row.LocalLeaveRecord.ToDate;
                    cargo.FravaerType = row.LocalLeaveRecord.FravaerType;
                    // Both text lines are rebuilt from stored keys with
                    // RestString.CreateFromRestDataString.
                    cargo.FirstLineText = RestString.CreateFromRestDataString(row.LocalLeaveRecord.FirstLineTextKey);
                    cargo.SecondLineText = RestString.CreateFromRestDataString(row.LocalLeaveRecord.SecondLineTextKey);
                    cargo.FravaerKategoryId = row.LocalLeaveRecord.FravaerKategoryId;
                    cargo.StillingsId = row.LocalLeaveRecord.StillingsId;

                    plannedLeaves.Add(cargo);
                }
            }

            // Leaves keep the entry and row order of the cache lookup result.
            return (plannedLeaves, true);
        }
    }
}
