/*
 * Builds a lookup of calculation schemes with their work times and display names, and narrows work
 * schedule rows and department groups down to what a fetch returns. The positions behind assigned
 * rows pass through a chain of filter steps, each taking the previous step's output. Surviving
 * rows get their cached position attached and, in week view, lose their empty days. Unassigned
 * rows are filtered by shift type and then by their index. Department groups are paged with skip
 * and take, and one employee budget passed by ref is shared across departments. A separate check
 * decides whether the position id filter may be used as an early gate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Service.Beregning;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Staffing.WorkSchedule;

public partial class WorkScheduleBaseDetailService
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal Dictionary<int, SchemeWithDetailedWorkHours> ListSchemesForWorkSchedule(ITransactionHelper transaction)
    {
        // Both listing calls run in the same transaction. Scheme numbers become the keys, so a
        // duplicate SkjemaNr or SchemeId makes ToDictionary throw ArgumentException.
        return transaction.TransactionWrapper(t =>
        {
            var schemes = _calculationSchemeService.ListCalculationSchemes(null, t);
            var schemeTimes = _calculationSchemeService
                .ListSchemeWithWorkingHoursById(null, t)
                .ToDictionary(x => x.SchemeId, x => x);

            return schemes.Values.ToDictionary(scheme => scheme.SkjemaNr,
                scheme => GetSchemeWithHours(scheme, schemeTimes));
        });
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private SchemeWithDetailedWorkHours GetSchemeWithHours(BeregningsskjemaCargo scheme,
        Dictionary<int, SchemeWithWorkingHoursCargo> schemeTimesMap)
    {
        // Start and end values are only filled for working schemes, so non-working schemes keep
        // them null.
        var shift = new SchemeWithDetailedWorkHours
        {
            Id = scheme.SkjemaNr,
            WorkHours = DatoHelper.GetHoursAndMinutesAsDouble(scheme.SkjemaArbLengde),
            Name = scheme.SkjemaNavn
        };
        if (scheme.IsWorkingSchema)
        {
            // A working scheme with no time entry is a data error, so this throws instead of
            // returning a scheme without hours.
            schemeTimesMap.TryGetValue(shift.Id, out var schemesWorkTimes);

            if (schemesWorkTimes == null)
                throw new InvalidOperationException("Scheme start end times not found for a scheme that should have hours for id " + shift.Id);

            // The start comes from the first zone and the end from the last. Zones of 07:00–11:00
            // and 12:00–15:30 give 07:00 to 15:30. An empty zone list leaves all four values null.
            var workZone = schemesWorkTimes.WorkingHoursZones.FirstOrDefault();
            var lastWorkZone = schemesWorkTimes.WorkingHoursZones.LastOrDefault();

            shift.EndDay = lastWorkZone?.EndDay;
            shift.StartDay = workZone?.StartDay;
            shift.EndTime = lastWorkZone?.EndTime;
            shift.StartTime = workZone?.StartTime;
        }

        shift.DisplayName = GetSchemeDisplayName(scheme, shift);
        return shift;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static string GetSchemeDisplayName(BeregningsskjemaCargo dayScheme, SchemeWithDetailedWorkHours shift)
    {
        // The short name wins. The full name is used when hours are about zero or both times are
        // missing. Otherwise the text is "start - end" in the current culture's short time format,
        // for example "07:00 - 15:30".
        if (!string.IsNullOrWhiteSpace(dayScheme.KortSkjemaNavn))
            return dayScheme.KortSkjemaNavn;

        if (shift.WorkHours.IsEqualToWithinTolerance(0) || (shift.StartTime == null && shift.EndTime == null))
            return dayScheme.SkjemaNavn;

        return shift.StartTime.Value.ToShortTimeString() + " - " + shift.EndTime.Value.ToShortTimeString();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Dictionary<long, WorkScheduleRow> GetUsableRowsByPositionId(IEnumerable<WorkScheduleRow> combinedRows,
        UsersWorkScheduleCaches usersCaches, WorkScheduleFetchOptions options, ITransactionHelper t)
    {
        // Every row must have a PositionId, because Value throws on null.
        var positionIdsInRows = combinedRows.Select(x => x.PositionId.Value).ToHashSet();

        // Only positions found in the cache enter the chain. A row whose position is not cached
        // never reaches usablePositionIds and is dropped.
        var positionsInRows = usersCaches.PositionDataMap.Where(x => positionIdsInRows.Contains(x.Key))
            .Select(x => x.Value).ToList();

        // Each stage narrows the previous stage's list. The shift-type stage also needs
        // combinedRows to find each position's row.
        var readOnlyFilteredPositions = FilterWorkScheduleForHideReadOnlyRows(options, positionsInRows);
        var usablePositionsDuringInterval = FilterPositionsWithinIntervals(options, readOnlyFilteredPositions);
        var usablePositionsBySkills = FilterWorkScheduleFiltersBySkillFilters(options, usersCaches, usablePositionsDuringInterval, t);
        var usablePositionsByParamFilter =
            FilterWorkScheduleFiltersByIdFilters(options, usablePositionsBySkills, usersCaches, t);
        var usablePositionsByFilteredShiftTypes =
            FilterPositionsByFilteredShiftTypes(combinedRows, usablePositionsByParamFilter, options, usersCaches);
        var usablePositionsByTextFilter =
            FilterWithUsersCargoAndWorkScheduleFilters(options, usablePositionsByFilteredShiftTypes, usersCaches);
        var usablePositionIds = usablePositionsByTextFilter.Select(x => x.Id).ToHashSet();

        // This query is lazy. It is materialized inside AddPositionsToRows.
        var usableRows = combinedRows.Where(x => usablePositionIds.Contains(x.PositionId.Value));

        usableRows = AddPositionsToRows(usersCaches, usableRows);

        // Only week view drops the days that have no shifts.
        if (options.PeriodSelectionType == PeriodSelectionType.Week)
            usableRows = RemoveDaysWithoutShifts(usableRows);

        // Enumerating here runs the lazy day removal exactly once. Two rows with the same position
        // id would make this throw.
        return usableRows.ToDictionary(x => x.PositionId.Value, x => x);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static IEnumerable<WorkScheduleRow> AddPositionsToRows(UsersWorkScheduleCaches usersCaches, IEnumerable<WorkScheduleRow> rowsToUse)
    {
        rowsToUse = rowsToUse.Select(row =>
        {
            // The rows reaching this point were filtered to positions taken from this map, so the
            // indexer finds them. The row object itself is mutated.
            var position = usersCaches.PositionDataMap[row.PositionId.Value];
            row.Position = position;
            return row;
        }).ToList();

        return rowsToUse;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static IEnumerable<WorkScheduleRow> RemoveDaysWithoutShifts(IEnumerable<WorkScheduleRow> rows)
    {
        return rows.Select(row =>
        {
            // A new Days list replaces the old one on the row. The mutation only happens when the
            // sequence is enumerated.
            row.Days = row.Days.Where(x => x.Shifts.Count > 0).ToList();
            return row;
        });
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private IEnumerable<WorkScheduleRow> FilterUnassignedRows(List<WorkScheduleRow> rows, WorkScheduleFetchOptions options,
        UsersWorkScheduleCaches usersCaches)
    {
        var rowsToUse = rows;

        if (OnlyShowRowsWithFilteredShiftTypes(options))
            rowsToUse = rows.Where(row => RowHasFilteredShiftType(row, options, usersCaches)).ToList();

        // The text filter sees only the row's index in the list left after shift-type filtering,
        // not the row's content. Removing rows earlier therefore shifts which indexes each row
        // gets.
        rowsToUse = rowsToUse.Where((row, index) => DoesUnassignedRowMatchTextFilter(index, options)).ToList();

        return rowsToUse;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool DoesUnassignedRowMatchTextFilter(int index, WorkScheduleFetchOptions options) =>
        new WorkScheduleTextFilter(options.Filters.TextFilter).DoesUnassignedRowMatchFilter(index);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private List<WorkSchedulePosition> FilterPositionsByFilteredShiftTypes(IEnumerable<WorkScheduleRow> rows, List<WorkSchedulePosition> positions,
        WorkScheduleFetchOptions options, UsersWorkScheduleCaches usersCaches)
    {
        if (!OnlyShowRowsWithFilteredShiftTypes(options))
            return positions;

        // Each position searches the rows linearly and uses the first row with its id. A position
        // with no row is removed.
        return positions.Where(position =>
            {
                var row = rows.FirstOrDefault(x => x.PositionId == position.Id);
                if (row == null)
                    return false;

                return RowHasFilteredShiftType(row, options, usersCaches);
            })
            .ToList();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool OnlyShowRowsWithFilteredShiftTypes(WorkScheduleFetchOptions options)
    {
        return options.Filters.OnlyShowEmployeesWithFilteredShifts &&
               !options.Filters.ShiftTypeIds.IsNullOrEmpty();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool RowHasFilteredShiftType(
        WorkScheduleRow row,
        WorkScheduleFetchOptions options,
        UsersWorkScheduleCaches usersCaches)
    {
        // Only days with shifts that fall inside the filter window count. The result is true if
        // any such day's first shift has a type in ShiftTypeIds. Shifts after the first are never
        // checked.
        return row.Days
            .Where(x => x.Shifts.Count > 0)
            .Where(day =>
            {
                // In template mode, day numbers map onto dates counted from DateTime.MinValue, and
                // the end goes through EndOfDay. These values are recomputed for each day but
                // never change.
                var filterStart = options.ForTemplate
                    ? ConvertTemplateDayNrToDate(options.Filters.DayStartNr.Value)
                    : options.Filters.StartDate.Value;
                var filterEnd = options.ForTemplate
                    ? ConvertTemplateDayNrToDate(options.Filters.DayEndNr.Value).EndOfDay()
                    : options.Filters.EndDate.Value;
                var dayDate = options.ForTemplate
                    ? ConvertTemplateDayNrToDate(day.TemplateData.DayNr)
                    : day.OverviewData.Date;

                // Every period type except Day uses an inclusive date comparison.
                if (options.PeriodSelectionType != PeriodSelectionType.Day)
                    return dayDate >= filterStart && dayDate <= filterEnd;

                return RowHasFilteredShiftTypeInDayMode(day, dayDate, filterStart, filterEnd, usersCaches);
            })
            .ToList()
            .Exists(day =>
                day.Shifts.Count > 0 &&
                !options.Filters.ShiftTypeIds.IsNullOrEmpty() &&
                options.Filters.ShiftTypeIds.Contains(day.Shifts[0].ShiftTypeId));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private DateTime ConvertTemplateDayNrToDate(int dayNr)
    {
        // Day 3 becomes three days after DateTime.MinValue. Only the ordering of these dates
        // matters to the comparisons.
        var firstDate = DateTime.MinValue;
        return firstDate.AddDays(dayNr);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool RowHasFilteredShiftTypeInDayMode(WorkScheduleDay day, DateTime dayDate, DateTime filterStart, DateTime filterEnd,
        UsersWorkScheduleCaches usersCaches)
    {
        // The window shrinks by one day at each end. With a start on day 10 and an end on day 12,
        // the window covers only day 11.
        var filteredStart = filterStart.AddDays(1.0);
        var filteredEnd = filterEnd.AddDays(-1.0);
        var shiftTypesMap = usersCaches.ShiftTypeMap;
        var schemesMap = usersCaches.Schemes;
        // Only days with shifts reach this point, so the first shift exists. Its type's scheme
        // takes priority over the day's own SchemeId.
        var shiftTypeId = day.Shifts?[0].ShiftTypeId;
        var shiftType = shiftTypeId.HasValue && shiftTypesMap.ContainsKey(shiftTypeId.Value)
            ? shiftTypesMap[shiftTypeId.Value]
            : null;
        var schemeId = shiftType?.SchemeId ?? day.OverviewData.SchemeId;

        if (schemeId.HasValue && schemesMap.ContainsKey(schemeId.Value))
        {
            var scheme = schemesMap[schemeId.Value];
            var workHours = GetNormalWorkHoursForScheme(dayDate, scheme);

            // A missing start or end of the scheme's normal hours falls back to the window bound.
            // That bound always overlaps the window.
            var schemeStart = workHours?.Start ?? filteredStart;
            var schemeEnd = workHours?.End ?? filteredEnd;

            return DateTimeHelper.DateIntervalsHaveOverlapInclusive(schemeStart, schemeEnd, filteredStart, filteredEnd);
        }

        // Without a known scheme, the day's date alone must lie inside the narrowed window.
        return dayDate >= filteredStart && dayDate <= filteredEnd;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static List<WorkScheduleGroup> FilterDepartmentGroups(List<WorkScheduleGroup> departmentGroups,
        WorkScheduleFetchOptions options)
    {
        // An empty input is returned as the same list instance.
        if (departmentGroups.Count == 0)
            return departmentGroups;

        var rowsWithAssignedEmployees = new List<WorkScheduleGroup>();

        // Departments are paged first. When no take count is set, all remaining departments are
        // taken.
        var departmentsFilteredByNumberOfDepartmentsAndSkip = departmentGroups
            .Skip(options.Filters.NrOfDepartmentsToSkip ?? 0)
            .Take(options.Filters.NrOfDepartmentsToTake ?? departmentGroups.Count)
            .ToList();

        // When no maximum is set, this large default works as an unlimited budget. Departments
        // draw from it in order, so later ones can end up with no rows.
        var nrOfEmployeesToKeep = options.Filters.MaxNrOfEmployeesToTake ?? 99999999;
        foreach (var deptGroup in departmentsFilteredByNumberOfDepartmentsAndSkip)
        {
            var rowForGroup = GetFilteredRowsInDepartment(deptGroup, options, ref nrOfEmployeesToKeep);
            // The result holds copies with new row lists. NotIncludedInResult, though, is set on
            // the input group.
            var group = deptGroup.GetCopyWithoutRows();
            group.Rows = rowForGroup;
            rowsWithAssignedEmployees.Add(group);
        }

        return rowsWithAssignedEmployees;
    }

    /// <summary>
    /// Order of operations is very important below.
    /// <br/>
    /// 1. Apply the normal Skip/Take filters.
    /// <br/>
    /// 2. Then, keep up to `nrOfEmployeesToKeep` from the remaining rows.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static List<WorkScheduleRow> GetFilteredRowsInDepartment(WorkScheduleGroup deptGroup, WorkScheduleFetchOptions options,
        ref int nrOfEmployeesToKeep)
    {
        var rows = deptGroup.Rows;

        // The same employee skip and take values apply inside every department.
        var rowForGroup = rows
            .Skip(options.Filters.NrOfEmployeesToSkip ?? 0)
            .Take(options.Filters.NrOfEmployeesToTake ?? deptGroup.Rows.Count)
            .ToList();


        // Rows are kept when the state is explicitly expanded, or when there is no state and
        // groups do not collapse by default.
        bool shouldKeepRows = deptGroup.RowState?.IsCollapsed == false
                              || (!options.Filters.ShouldCollapseByDefault && deptGroup.RowState == null);

        if (nrOfEmployeesToKeep > 0 && shouldKeepRows)
        {
            // MinNrOfEmployeesToTake can raise the cap above the remaining budget. With a budget
            // of 3 and a minimum of 5, up to 5 rows are taken. The budget then drops to -2, which
            // excludes every later department.
            var numberToShow = Math.Max(nrOfEmployeesToKeep,
                options.Filters.MinNrOfEmployeesToTake ?? nrOfEmployeesToKeep);
            rowForGroup = rowForGroup.Take(numberToShow).ToList();
            nrOfEmployeesToKeep -= rowForGroup.Count;
        }
        else
        {
            // Excluded groups keep their place in the result but with an empty row list.
            deptGroup.NotIncludedInResult = true;
            rowForGroup.Clear();
        }

        return rowForGroup;
    }

    // Used only as a performance optimization. NEVER validation of staffing access rights.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void EvaluateEarlyPositionIdsGate(WorkScheduleFilters filters, out List<long> earlyGatePositionIds,
        out WorkScheduleEarlyPositionIdsGateDisabledReason disabledReason)
    {
        // The checks run in a fixed precedence: missing position ids, then department or manager
        // selectors, then visible summaries. The first one that fails sets the reason.
        if (filters == null || filters.PositionIds == null || filters.PositionIds.Count == 0)
        {
            earlyGatePositionIds = null;
            disabledReason = WorkScheduleEarlyPositionIdsGateDisabledReason.NoPositionIds;
            return;
        }

        bool hasCombinedFilters = (filters.DepartmentIds != null && filters.DepartmentIds.Count > 0)
                                  || (filters.ManagerIds != null && filters.ManagerIds.Count > 0);
        if (hasCombinedFilters)
        {
            earlyGatePositionIds = null;
            disabledReason = WorkScheduleEarlyPositionIdsGateDisabledReason.CombinedSelectors;
            return;
        }

        if (!filters.HideSummaries)
        {
            earlyGatePositionIds = null;
            disabledReason = WorkScheduleEarlyPositionIdsGateDisabledReason.VisibleSummaries;
            return;
        }

        // The caller receives the filter's own list instance, not a copy.
        earlyGatePositionIds = filters.PositionIds;
        disabledReason = WorkScheduleEarlyPositionIdsGateDisabledReason.NotDisabled;
    }
}
