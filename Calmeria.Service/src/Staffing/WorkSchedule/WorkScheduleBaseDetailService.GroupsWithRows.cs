/*
 * Groups work schedule rows for display. Rows without an assignment form at most one unassigned
 * group. The other rows are combined with position assignments and grouped by department. Saved
 * row states are then attached to matching groups, and for two page types summary groups are
 * inserted after the unassigned group. GroupRows drives the flow and loads row states once before
 * any group set is built. Two optional hooks run, one before and one after FilterDepartmentGroups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.AsyncContext;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Service.Staffing.WorkSchedule.Summary;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleBaseDetailService
    {
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(WorkScheduleBaseDetailService));

        /// <summary>
        /// Throws InvalidOperationException if any row has a negative PositionId; an empty sequence
        /// passes without error.
        /// </summary>
        protected static void ThrowIfValidatingUnassignedRowsForAml(IEnumerable<WorkScheduleRowForAml> rows)
        {
            if (rows.Any(x => x.PositionId < 0))
                throw new InvalidOperationException(DontSupportAMLForUnassignedRows);
        }

        protected List<WorkScheduleGroup> GroupRows(IEnumerable<WorkScheduleRow> rows, UsersWorkScheduleCaches usersCaches, WorkScheduleFetchOptions options, ITransactionHelper t, Action<List<WorkScheduleGroup>> prePaginationFilter = null, Action<List<WorkScheduleGroup>> postPaginationEnrichment = null)
        {
            // With IgnoreRowStates set, the empty list makes AttachRowPropertiesForGroups return
            // at once, so no group gets a RowState.
            var rowStates = options.Filters.IgnoreRowStates ? new List<WorkScheduleRowState>() : _workScheduleRowStateService.ListRowStates(new WorkScheduleRowStateFilter(), t);

            var unassignedGroups = GetGroupsForUnassigned(rows, usersCaches, options);

            if (options.Filters.OnlyUnassignedRows)
            {
                //For unassigned positions we dont need to do extra work. Just return what we have so far
                AttachRowPropertiesForGroups(unassignedGroups, rowStates);
                // This early return skips department grouping, both hooks and summary groups, so
                // the result holds at most the single unassigned group.
                return unassignedGroups;
            }

            List<long> earlyPositionIds;
            WorkScheduleEarlyPositionIdsGateDisabledReason earlyPositionGateReason;
            // The gate fills both out values from the filters, and they go straight into
            // CombineRowsWithAssignedPositions. The requested PositionIds count passes 0 when that
            // list is null.
            EvaluateEarlyPositionIdsGate(
                options.Filters,
                out earlyPositionIds,
                out earlyPositionGateReason);

            var combinedRows = CombineRowsWithAssignedPositions(
                rows,
                usersCaches.PositionAssignments,
                earlyPositionIds,
                earlyPositionGateReason,
                options.Filters.PositionIds?.Count ?? 0);

            var groups = CombineUnassignedAndEmployeeRowsWithFilters(combinedRows, unassignedGroups, rowStates, usersCaches, options, t);

            //Hook to allow callers to filter before pagination is done.
            prePaginationFilter?.Invoke(groups);

            groups.ForEach(group =>
            {
                // The total is taken before FilterDepartmentGroups runs, so it counts each group's
                // rows as they stand after the pre-pagination hook.
                group.NrOfChildrenTotal = group.Rows.Count();
            });

            var result = FilterDepartmentGroups(groups, options);

            postPaginationEnrichment?.Invoke(result);

            // Summary groups are built from all combined rows, not from the filtered groups, so
            // filtering does not shrink them.
            var summaryGroups = GetSummaryGroupsIfPageTypeAndIdentityRoleSupportIt(combinedRows, usersCaches, options, t);

            AttachRowPropertiesForGroups(summaryGroups, rowStates);

            var unassignedGroupIndex = result.FindIndex(x => x.IsUnassignedGroup);

            // Example: with result [Unassigned, DeptA], the index is 0 and the summaries go in at
            // 1, giving [Unassigned, S1, S2, DeptA]. Without an unassigned group, they go at the
            // front.
            result.InsertRange(unassignedGroupIndex == -1 ? 0 : unassignedGroupIndex + 1, summaryGroups);

            return result;
        }

        private List<WorkScheduleGroup> CombineUnassignedAndEmployeeRowsWithFilters(
            IEnumerable<WorkScheduleRow> combinedRows,
            List<WorkScheduleGroup> unassignedGroups,
            List<WorkScheduleRowState> rowStates,
            UsersWorkScheduleCaches usersCaches,
            WorkScheduleFetchOptions options,
            ITransactionHelper t)
        {
            var employeeRows = GetUsableRowsByPositionId(combinedRows, usersCaches, options, t);
            var departmentGroups = BuildDepartmentRows(employeeRows, usersCaches);

            // Unassigned groups come first, ahead of the department groups.
            var groups = unassignedGroups.Concat(departmentGroups).ToList();

            AttachRowPropertiesForGroups(groups, rowStates);

            return groups;
        }

        /// <summary>
        /// For each row state, the first group with the same Type and Id receives it. A later state
        /// that matches the same group overwrites an earlier one, and states with no match are
        /// ignored.
        /// </summary>
        private static void AttachRowPropertiesForGroups(List<WorkScheduleGroup> groups, List<WorkScheduleRowState> rowStates)
        {
            if (groups.IsNullOrEmpty())
                return;

            if (rowStates.Count == 0)
            {
                return;
            }

            foreach (var rowState in rowStates)
            {
                var wsGroup = groups.Find(x => x.Type == rowState.GroupType && x.Id == rowState.GroupId);

                if (wsGroup != null)
                {
                    wsGroup.RowState = rowState;
                }
            }
        }

        protected static List<WorkScheduleGroup> GetSummaryGroupsIfPageTypeAndIdentityRoleSupportIt(
            IEnumerable<WorkScheduleRow> combinedRows,
            UsersWorkScheduleCaches usersCaches,
            WorkScheduleFetchOptions options,
            ITransactionHelper transactionHelper)
        {
            // Every early exit below returns this empty list, so callers never receive null.
            var summaryGroups = new List<WorkScheduleGroup>();
            // External systems (API key callers) never get summary groups.
            if (AuditLogService.GetIdentity().Type == Cargo.AuditLog.IdentityType.External)
                return summaryGroups;

            // A missing page type in the async context means no summaries.
            var pageTypeEnum = AsyncContextHelper.GetPageTypeFromContext();

            if (pageTypeEnum == null)
                return summaryGroups;

            // Summary groups are only built for the two page types that summaries are listed for.
            if (pageTypeEnum != Cargo.WebHovedMenyEnum.WorkScheduleOverview &&
                pageTypeEnum != Cargo.WebHovedMenyEnum.WorkScheduleTemplates)
                return summaryGroups;

            // Uses the shift type map from the caches together with the combined rows and the
            // options.
            SummaryGroupsBuilder builder = new SummaryGroupsBuilder(usersCaches.ShiftTypeMap, options, combinedRows, transactionHelper);

            summaryGroups = builder.GetGroupsForSummaries();

            return summaryGroups;
        }

        private List<WorkScheduleGroup> GetGroupsForUnassigned(
            IEnumerable<WorkScheduleRow> rows,
            UsersWorkScheduleCaches usersCache,
            WorkScheduleFetchOptions options)
        {
            var unassignedWorkScheduleGroups = new List<WorkScheduleGroup>();
            // Only rows flagged IsUnassigned are passed to FilterUnassignedRows.
            var unassignedWorkScheduleRows = rows.Where(x => x.IsUnassigned).ToList();

            var unassignedRows = FilterUnassignedRows(unassignedWorkScheduleRows.ToList(), options, usersCache);
            // If this returns null, the method returns an empty list.
            var unassignedGroup = CreateUnassignedGroupIfNeeded(unassignedRows, options);

            if (unassignedGroup != null)
                unassignedWorkScheduleGroups.Add(unassignedGroup);

            return unassignedWorkScheduleGroups;
        }

        /// <summary>
        /// Returns null when either time is missing. A day value of 1 means the given date itself.
        /// Example: date D, StartTime 22:00, StartDay 1, EndTime 06:00, EndDay 2 gives D 22:00 to
        /// D+1 06:00. A missing day value also means D.
        /// </summary>
        protected DateTimeInterval? GetNormalWorkHoursForScheme(DateTime date, SchemeWithDetailedWorkHours scheme)
        {
            if (scheme.StartTime == null || scheme.EndTime == null)
                return null;

            int startDay = !scheme.StartDay.HasValue ? 0 : (int)scheme.StartDay.Value - 1;
            int endDay = !scheme.EndDay.HasValue ? 0 : (int)scheme.EndDay.Value - 1;

            // Only the time of day from StartTime and EndTime is used, and it is added to the
            // midnight of the date.
            var schemeStart = date.Date.Add(scheme.StartTime == null ? TimeSpan.Zero : scheme.StartTime.GetValueOrDefault().TimeOfDay).AddDays(startDay);
            var schemeEnd = date.Date.Add(scheme.EndTime == null ? TimeSpan.Zero : scheme.EndTime.GetValueOrDefault().TimeOfDay).AddDays(endDay);

            return new DateTimeInterval(schemeStart, schemeEnd, false);
        }

        private Dictionary<int, SchemeWithDetailedWorkHours> ListWorkScheduleTimesFromScheme()
        {
            // Returns the scheme map from ListSchemesForWorkSchedule called with null, keyed by
            // int.
            return ListSchemesForWorkSchedule(null);
        }
    }
}
