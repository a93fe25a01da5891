using Newtonsoft.Json;
using Calmeria.Cargo;
using Calmeria.Cargo.AsyncContext;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Service.AML;
using Calmeria.Service.Beregning;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        /// <summary>
        /// Create dictionary of sums calculated from change of schemes with a residual time shift type.
        /// To check residual time shift, it needs the list of positions from employees and the list of schemes where the shift is used.
        /// Only the sums calculated between start and end are kept, and errors are collected per position.
        /// </summary>
        /// <returns>AmlSumsAndErrorsResult: a list of calculated sums and eventual errors</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        AmlSumsAndErrorsResult GetCalculatedSumsFromSchemeChanges(
            DateTime today,
            UsersOverviewCaches usersCache,
            Dictionary<long, (WorkScheduleRowForAml Row, List<WorkScheduleDayForAml> Days)> positionRowDictionary,
            DateTime start,
            DateTime end)
        {
            var rows = positionRowDictionary.Values.Select(x => x.Row);
            var employeeIds = ListDistinctEmployeeIds(rows);
            var schemeIds = ListAllSchemeIdsUsedByRows(rows, usersCache);
            var amlCalculationService = new AMLCalculationService(employeeIds, schemeIds, today, _taskHandler);

            // Errors from calculating the sum between users
            var errorsMap = new ConcurrentDictionary<long, string>();
            // Concurrent collections are needed because the body below runs in parallel across
            // positions.
            var sumsMap = new ConcurrentBag<AmlAccumulatedSumsCargo>();
            _taskHandler.ParallelForeach(positionRowDictionary.Values.ToList(), positionInfo =>
            {
                try
                {
                    var daysWithScheme = positionInfo.Days.Where(x => GetSchemeIdFromAmlDay(x, usersCache) != null);
                    // ToDictionary throws when two days of a position share a date; the catch
                    // below then records that as the position's error and no sums are added for
                    // it.
                    var daysWithSchemeChanges = daysWithScheme.ToDictionary(x => x.OverviewData.Date, x => GetSchemeIdFromAmlDay(x, usersCache).Value);
                    if (daysWithSchemeChanges.Any())
                    {
                        // each one of the sums are used to update the users sums
                        var sumsForWorkSchemes = amlCalculationService.CalculateChangeOfWorkSchemes(
                            positionInfo.Row.EmployeeId,
                            positionInfo.Row.PositionId,
                            daysWithSchemeChanges);
                        // Only sums whose calculated date falls inside start..end are kept, even
                        // though the calculation may produce dates outside it.
                        sumsForWorkSchemes.Where(x => x.CalculatedDate.IsBetween(start, end)).ToList().ForEach(sum => sumsMap.Add(sum));
                    }
                }
                catch (Exception ex)
                {
                    var message = ErrorUtility.GetUserMessage(ex);
                    // One message per position. Any later error for the same position is ignored.
                    errorsMap.TryAdd(positionInfo.Row.PositionId, message);
                }
            });

            return new AmlSumsAndErrorsResult
            {
                Errors = errorsMap.ToDictionary(x => x.Key, x => x.Value),
                Sums = sumsMap.ToList()
            };
        }

        /// <summary>
        /// Gets the scheme id from shift type or return the ScheduleData scheme id
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static int? GetSchemeIdFromAmlDay(WorkScheduleDayForAml day, UsersOverviewCaches usersCache)
        {
            var hasShiftTypes = day.ShiftTypeIds?.Any() == true;
            if (hasShiftTypes)
            {
                // The first shift type decides the scheme. ShiftTypeMap is indexed directly, so a
                // shift type id missing from the cache throws rather than falling back. In the
                // parallel path that exception becomes the position's error.
                var isShiftTypeIdFound = usersCache.ShiftTypeMap[day.ShiftTypeIds[0]].Scheme?.SchemeId;
                if (isShiftTypeIdFound != null)
                    return isShiftTypeIdFound.Value;
            }
            // Used when there are no shift types, or when the first shift type has no scheme. This
            // may still be null, which excludes the day from scheme-change calculation.
            return day.OverviewData.SchemeId;
        }

        /// <summary>
        /// Combine the sums from what's defined in staffing for users (shifts and absences) and from shifts with residual times, which needs
        /// calculation in server.
        /// The sums from the list are the priority, if a duplicate date is found from the list created from residual shifts
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        AmlSumsAndErrorsResult GetAmlSumsAndErrorsForRows(
            List<WorkScheduleRowForAml> rows,
            UsersOverviewCaches usersCache,
            AmlViolationsOptions options,
            ITransactionHelper t)
        {
            var employeeIds = ListDistinctEmployeeIds(rows);
            // Stored sums are read for the buffered interval, and calculated sums below use that
            // same interval.
            var interval = GetDateIntervalWithBuffer(options);
            var storedSums = _amlService.GetAmlAccumulatedSumsForEmployeesInListBetweenDates(employeeIds, interval.Start, interval.End, t).Values.SelectMany(x => x.Values);
            var positionIdsFromRows = rows.Select(x => x.PositionId).ToHashSet();
            // Stored sums of the same employees on positions not shown in these rows are
            // discarded.
            var sumsForRowPositions = storedSums.Where(x => positionIdsFromRows.Contains(x.PositionId)).ToList();

            var sumsFromShiftTypes = GetAmlWithSchemeChangesFromShiftTypesOrSchemes(rows, usersCache, interval.Start, interval.End);
            return CombineStipulatedAndCalculatedSums(sumsForRowPositions, sumsFromShiftTypes);
        }

        /// <summary>
        /// Given two sets of sums, merges all the sums from setS with A if it's does not contain the sum made from
        /// the list of residual shifts change.
        /// Retain priority from the sums stipulated from the shifts terms, because they're more important then the
        /// ones calculated from work shemes
        /// </summary>
        /// <param name="sumsForRowPositions">Sums already stipulated</param>
        /// <param name="sumsStipulatedFromShiftTypes">sUms with residual shifts and changes in schemes</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        AmlSumsAndErrorsResult CombineStipulatedAndCalculatedSums(List<AmlAccumulatedSumsCargo> sumsForRowPositions, AmlSumsAndErrorsResult sumsStipulatedFromShiftTypes)
        {
            Dictionary<(long PositionId, DateTime CalculatedDate), AmlAccumulatedSumsCargo> sumMap = new Dictionary<(long PositionId, DateTime CalculatedDate), AmlAccumulatedSumsCargo>();

            // Add sums already calculated
            foreach (var item in sumsForRowPositions)
                sumMap[(item.PositionId, item.CalculatedDate)] = item;

            // Add/update with onches calculated, keeping priority
            foreach (var sum in sumsStipulatedFromShiftTypes.Sums)
                sumMap[(sum.PositionId, sum.CalculatedDate)] = sum;

            var newResult = sumMap.Values.ToList();
            return new AmlSumsAndErrorsResult
            {
                Sums = newResult,
                Errors = sumsStipulatedFromShiftTypes.Errors
            };
        }

        /// <summary>
        /// Getting and creating caches for user. There are three main cache routes. One for the logged user with emloyee (not admin service),
        /// one for the admins service and one for public page. All of them need to control the cache for the employees that he has access at (this
        /// means must filter the positions by employee or by available positions for API call
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        UsersOverviewCaches GetUsersCacheOrAdd(bool emptyCache, ITransactionHelper t, EmployeeAccessToPositionsType employeeAccessToPositionsType = EmployeeAccessToPositionsType.Self, bool hideWorkData = false)
        {
            var userId = GetUserIdFromIdentity();
            string cacheName = GetListingCacheNameForUser(CacheName, userId);
            // Clearing before the lookup forces the factory below to rebuild the cache for this
            // user.
            if (emptyCache)
                RemoveListingMemoryCacheForUser(userId);

            // The builder runs only when no cache entry exists under this user's name.
            return GetOrCreateToCache(cacheName, () => BuildUsersOverviewCaches(userId, t, employeeAccessToPositionsType, hideWorkData));
        }

        /// <summary>
        /// Member in users cache, user can be public or logged
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static string GetUserIdFromIdentity()
        {
            AuditIdentity auditIdentity = AuditLogService.GetIdentity();
            switch (auditIdentity.Type)
            {
                //support and system both are system user
                case IdentityType.Support:
                case IdentityType.Internal:
                    return auditIdentity.SystemName;
                case IdentityType.Employee:
                    // Employee identities must carry an EmployeeId, or this throws.
                    return $"Employee_id_{auditIdentity.EmployeeId!.Value}";
                case IdentityType.Superuser:
                    return auditIdentity.BrukerId;
                default:
                    // Any other identity type has no cache key and fails here.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Filter by rows only
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static List<WorkScheduleRow> GetOverviewWithFilteredRowsFromCache(UsersOverviewCaches usersCaches, WorkScheduleFetchOptions options)
        {
            var rows = usersCaches.RowsWithAccess;
            var newRowsList = new List<WorkScheduleRow>();
            foreach (var row in rows)
            {
                // A row without LocationId never counts as coming from another location.
                var isFromOtherLocation = row.LocationId.HasValue && row.LocationId != options.Filters.LocationId;
                // With OnlyUnassignedRows set, only unassigned rows from the filtered location, or
                // with no location, pass. Otherwise every row with access passes.
                var canUseRow = !options.Filters.OnlyUnassignedRows || (row.IsUnassigned && !isFromOtherLocation);
                if (canUseRow == false)
                    continue;

                var newDays = GetFilteredDays(row, usersCaches, options);
                // Copies are filled, so the rows held in the per-user cache keep their full day
                // lists.
                var newRow = row.GetCopyWithoutDays();
                newRow.Days = newDays;
                // Assigned rows are kept even when every day is filtered out. Unassigned rows are
                // kept only if at least one day survives.
                if (newRow.IsUnassigned == false || newDays.Count > 0)
                    newRowsList.Add(newRow);
            }
            return newRowsList;
        }

        /// <summary>
        /// Filter by days
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static List<WorkScheduleDay> GetFilteredDays(WorkScheduleRow row, UsersOverviewCaches usersCaches, WorkScheduleFetchOptions options)
        {
            return row.Days
                .Where(x =>
                {
                    if (options.Filters.StartDate.HasValue && x.OverviewData.Date < options.Filters.StartDate.Value)
                        return false;
                    if (options.Filters.EndDate.HasValue && x.OverviewData.Date > options.Filters.EndDate.Value)
                        return false;
                    if (!CanUseDayFromWorkHourFilter(x, usersCaches, options))
                        return false;
                    return true;
                }).Select(CloneDayForOverviewRead).ToList();
        }

        /// <summary>
        /// This can be replaced for mapper usage
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static WorkScheduleDay CloneDayForOverviewRead(WorkScheduleDay day)
        {
            return new WorkScheduleDay
            {
                Id = day.Id,
                RowId = day.RowId,
                Shifts = new List<WorkScheduleShift>(day.Shifts),
                TemplateData = day.TemplateData,
                OverviewData = CloneDayOverviewData(day.OverviewData),
                SummaryData = day.SummaryData
            };
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static DayOverviewData? CloneDayOverviewData(DayOverviewData? overviewData)
        {
            if (overviewData == null)
                return null;

            return new DayOverviewData
            {
                Date = overviewData.Date,
                Holiday = overviewData.Holiday,
                ReserveInfo = overviewData.ReserveInfo,
                SchemeId = overviewData.SchemeId,
                ProductionSchemeId = overviewData.ProductionSchemeId,
                ApprovalStatus = overviewData.ApprovalStatus,
                Absences = overviewData.Absences == null ? null : new List<OverviewAbsence>(overviewData.Absences)
            };
        }

        /// <summary>
        /// When only work days are requested, days without shifts are kept only if their scheme has work hours
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static bool CanUseDayFromWorkHourFilter(WorkScheduleDay day, UsersOverviewCaches usersCaches, WorkScheduleFetchOptions options)
        {
            // Days that have shifts always pass this filter. Only shift-less days depend on their
            // scheme.
            if (options.Filters.OnlyUseWorkDays && day.Shifts.Count == 0)
            {
                var showDay = false;
                if (day.OverviewData?.SchemeId != null)
                {
                    // A day whose scheme id is not in the cache is hidden, the same as a day with
                    // no scheme.
                    if (usersCaches.Schemes.TryGetValue(day.OverviewData.SchemeId.Value, out SchemeWithDetailedWorkHours scheme))
                    {
                        //scheme with work hours == 0.0 exclused
                        if (scheme.WorkHours.IsEqualToWithinTolerance(0.0, 0.001) == false)
                            showDay = true;
                    }
                }
                if (showDay == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Populate each row with overview data for every date in the filtered period, including absences and non-staffing data.
        /// Optionally removes the rows without absences
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void PopulateRowOverviewData(List<WorkScheduleGroup> departmentGroups, List<long> positionIdList, WorkScheduleFetchOptions options, UsersOverviewCaches usersCaches, ITransactionHelper? t, bool removeRowsWithoutAbsences)
        {
            var today = GetToday();
            var startDate = options.Filters.StartDate ?? today;
            // A missing EndDate gives DateTime.MinValue here, which is never >= startDate, so the
            // period collapses to the single start day. An EndDate earlier than startDate
            // collapses the same way.
            var endDate = options.Filters.EndDate.GetValueOrDefault() >= startDate ? options.Filters.EndDate!.Value : startDate;

            // Mainly used to validate test
            NonStaffingDataMapsCreatedForTesting?.Invoke(positionIdList.ToList());

            // Built before the empty-period check, so non-staffing data is loaded even when the
            // method returns early below.
            NonStaffingDataMaps nonStaffingDataMaps = new NonStaffingDataMaps(positionIdList, startDate, endDate, options, t);

            // Inclusive day count. For example, start 1 March and end 3 March gives 2 + 1 = 3
            // days.
            var totalDays = (endDate - startDate).Days + 1;
            if (totalDays <= 0)
                return;

            departmentGroups.ForEach(group =>
            {
                for (int i = 0; i < group.Rows.Count; i++)
                {
                    var row = group.Rows[i];
                    if (row.IsUnassigned)
                        continue;

                    PopulateRowWithOverviewData(options, usersCaches, startDate, nonStaffingDataMaps, totalDays, row, today);
                }

                if (removeRowsWithoutAbsences)
                    RemoveRowsWithoutAbsences(group);
            });
        }

        /// <summary>
        /// Populate overview data to the row sended for parameter
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void PopulateRowWithOverviewData(WorkScheduleFetchOptions options, UsersOverviewCaches usersCaches, DateTime startDate, NonStaffingDataMaps nonStaffingDataMaps, int totalDays, WorkScheduleRow row, DateTime today)
        {
            // Check if employee has access to work data for this position
            var canAccessWorkData = CanAccessWorkData(options.Filters.HideWorkData, new List<long> { row.PositionId!.Value }, usersCaches.PositionAssignments);

            // Maps each existing day's date to its position so each generated date can find its
            // stored day in constant time. OverviewData must be non-null here. If two days share a
            // date, the last one wins.
            var dateIndexMap = new Dictionary<DateTime, int>(row.Days.Count);
            for (int i = 0; i < row.Days.Count; i++)
                dateIndexMap[row.Days[i].OverviewData!.Date] = i;

            // Capacity covers either the existing days or the full period, whichever is larger.
            var updatedDays = new List<WorkScheduleDay>(Math.Max(row.Days.Count, totalDays));
            for (int dayIndex = 0; dayIndex < totalDays; dayIndex++)
            {
                var currentDate = startDate.AddDays(dayIndex);

                // Sometimes exists dates without an underlying database object, so this date wasn't populated when getting.
                // For better reports and filtering, we need to populate those days with the information about non-staffing data.
                ReplaceDayByDayWithNonStaffingData(row, currentDate, nonStaffingDataMaps, usersCaches, canAccessWorkData, dateIndexMap, updatedDays, options, today);
            }
            // The row ends up holding only days inside the period. Stored days outside
            // startDate..endDate are dropped.
            row.Days = updatedDays;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void RemoveRowsWithoutAbsences(WorkScheduleGroup group)
        {
            var filteredRows = new List<WorkScheduleRow>();
            for (int i = 0; i < group.Rows.Count; i++)
            {
                var row = group.Rows[i];
                var hasAbsences = false;
                var days = row.Days;
                for (int j = 0; j < days.Count; j++)
                {
                    var absences = days[j].OverviewData?.Absences;
                    // A row is kept as soon as one day has at least one absence. Null and empty
                    // absence lists both count as none.
                    if (absences != null && absences.Count > 0)
                    {
                        hasAbsences = true;
                        break;
                    }
                }
                if (hasAbsences)
                {
                    filteredRows.Add(row);
                }
            }
            group.Rows = filteredRows;
        }

        /// <summary>
        /// Only two roles are able to see calculations
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static bool CanSeeAmlCalculation()
        {
            // Local users always see calculations. Everyone else sees them only on the admin page.
            if (AuditLogService.GetIdentity().Type == IdentityType.Superuser)
                return true;

            var context = AsyncContextHelper.GetPageTypeFromContext();
            return context == WebHovedMenyEnum.WorkScheduleOverview;
        }

        /// <summary>
        /// Create day data for each row, using days from non-staffing events creating a map for all the dates. For dates where employee
        /// has no staffing data, creates empty underlying objects. Handles scheme coloring, notes, absences, and work data visibility
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void ReplaceDayByDayWithNonStaffingData(WorkScheduleRow row, DateTime currentDate, NonStaffingDataMaps nonStaffingDataMaps, UsersOverviewCaches usersCaches, bool canAccessWorkData, Dictionary<DateTime, int> dateIndexMap, List<WorkScheduleDay> updatedDays, WorkScheduleFetchOptions options, DateTime today)
        {
            WorkScheduleDay day;
            if (dateIndexMap.TryGetValue(currentDate, out int existingIndex))
                day = row.Days[existingIndex];
            else
                day = new WorkScheduleDay { OverviewData = new DayOverviewData { Date = currentDate }, RowId = row.Id };

            // Add in staffing metadata
            var updatedDay = BuildWorkScheduleDay(day, row.PositionId!.Value, nonStaffingDataMaps, usersCaches, canAccessWorkData, options, today);
            // A null result leaves this date out of the row entirely.
            if (updatedDay == null)
                return;

            updatedDays.Add(updatedDay);
        }
    }
}
