/*
 * Turns the rows of a schedule listing into summary groups. The shifts of all rows are gathered
 * per day and shift type, then the summaries are fetched, either the active ones or those chosen
 * on the page. For each summary a group is built with one row per shift type in it and a totals
 * row. A day is keyed by a long, which is the template day number for a template or the ticks of
 * the date in the overview. Work hours come from the shift type map, and targets come from custom
 * targets first, then the summary's defaults per weekday.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Staffing.ShiftType;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary;
using Calmeria.Cargo.Staffing.WorkSchedule.Template;
using SupportLibrary.Data;
using SupportLibrary.Helpers;

namespace Calmeria.Service.Staffing.WorkSchedule.Summary
{
    /// <summary>
    /// Builds the summary groups of a schedule listing: one group per active summary, holding a row
    /// per shift type in the summary and a totals row. Every row has one day per date (per day
    /// number in a template) with the number of shifts and their work hours; the totals row adds up
    /// the shift types that count towards totals and carries the day's target.
    /// </summary>
    public class SummaryGroupsBuilder
    {
        private readonly ShiftSummaryService _shiftSummaryService = new ShiftSummaryService();
        private readonly Dictionary<int, ShiftTypeCargo> _shiftTypeMap;
        private readonly WorkScheduleFetchOptions _options;
        private readonly List<WorkScheduleRow> _rows;
        private readonly ITransactionHelper _transaction;

        public SummaryGroupsBuilder(Dictionary<int, ShiftTypeCargo> shiftTypeMap, WorkScheduleFetchOptions options,
            IEnumerable<WorkScheduleRow> rows, ITransactionHelper transaction)
        {
            _shiftTypeMap = shiftTypeMap;
            _options = options;
            _rows = rows.ToList();
            _transaction = transaction;
        }

        public List<WorkScheduleGroup> GetGroupsForSummaries()
        {
            if (_options.Filters?.HideSummaries == true)
                return new List<WorkScheduleGroup>();

            // Shifts of all rows per day (date or template day number) and shift type.
            var shiftsPerDay = _rows
                .SelectMany(row => row.Days)
                .SelectMany(day => day.Shifts.Select(shift => new { Day = GetDayNr(day), shift.ShiftTypeId }))
                .ToLookup(x => x.Day, x => x.ShiftTypeId);

            // The lookup is built once and shared by every group; a day with no shifts yields an
            // empty sequence from it, not an error.
            return ListActiveSummaries()
                .Select(summary => BuildGroup(summary, shiftsPerDay))
                .ToList();
        }

        private List<ShiftSummary> ListActiveSummaries()
        {
            var fetchOptions = new SummaryFetchOptions
            {
                LocationId = _options.Filters?.LocationId,
                IsVisibleInGantt = true
            };

            // Summaries chosen on the page (not yet saved as active) replace the stored active ones.
            if (_options.SummaryOptions != null && !_options.SummaryOptions.UsingActiveSummaries)
            {
                // An empty override list means the page chose no summaries, so none are shown
                // instead of falling back to the stored active ones.
                if (_options.SummaryOptions.OverriddenActiveSummaryIds.Count == 0)
                    return new List<ShiftSummary>();
                fetchOptions.SummaryIds = _options.SummaryOptions.OverriddenActiveSummaryIds;
            }
            else
            {
                fetchOptions.IsActive = true;
                fetchOptions.TemplateId = _options.ForTemplate ? _options.TemplateId : null;
            }

            var summaries = _shiftSummaryService.ListShiftSummaries(fetchOptions, _transaction);

            // The filter only narrows the fetched list; a null or empty filter keeps every fetched
            // summary.
            var summaryFilter = _options.Filters?.SummaryIds;
            return summaryFilter == null || summaryFilter.Count == 0
                ? summaries
                : summaries.Where(x => summaryFilter.Contains(x.Id)).ToList();
        }

        private WorkScheduleGroup BuildGroup(ShiftSummary summary, ILookup<long, int> shiftsPerDay)
        {
            var dayNrs = ListDayNrs(shiftsPerDay);
            var customTargets = ListCustomTargets(summary.Id);
            var rows = new List<WorkScheduleRow>();

            // Each row counts only shifts of its own type: on a day with shifts of types 3, 3 and
            // 5, the row for type 3 gets a count of 2.
            foreach (var shiftTypeInSummary in summary.ShiftTypes)
            {
                rows.Add(new WorkScheduleRow
                {
                    Type = WorkScheduleRowType.SummaryShift,
                    SummaryData = new RowSummaryData { SummaryShift = shiftTypeInSummary, SummaryId = summary.Id, IsReadonly = summary.IsReadonly },
                    Days = dayNrs.Select(dayNr => CreateDay(dayNr, shiftsPerDay[dayNr].Where(x => x == shiftTypeInSummary.ShiftTypeId).ToList(), null)).ToList()
                });
            }

            // With types 3 and 5 in the summary and only 3 counting towards totals, a day with
            // shifts 3, 3 and 5 totals 2 shifts; shifts of types outside the summary are never
            // counted.
            var shiftTypesInTotals = summary.ShiftTypes.Where(x => x.CountsTowardsTotals).Select(x => x.ShiftTypeId).ToHashSet();
            rows.Add(new WorkScheduleRow
            {
                Type = WorkScheduleRowType.SummaryTotals,
                SummaryData = new RowSummaryData { SummaryId = summary.Id, IsReadonly = summary.IsReadonly },
                Days = dayNrs.Select(dayNr => CreateDay(dayNr, shiftsPerDay[dayNr].Where(shiftTypesInTotals.Contains).ToList(),
                    GetTarget(summary, customTargets, dayNr))).ToList()
            });

            return new WorkScheduleGroup
            {
                Id = summary.Id,
                Name = summary.Name,
                Type = WorkScheduleGroupType.Summary,
                Rows = rows,
                NrOfChildrenTotal = rows.Count
            };
        }

        /// <summary>
        /// Hours are the sum of each shift's scheme work hours, and a shift type missing from the
        /// map or without a scheme adds 0. Target is 0 on shift type rows and wherever neither a
        /// custom nor a default target exists.
        /// </summary>
        private WorkScheduleDay CreateDay(long dayNr, List<int> shiftTypeIds, double? target)
        {
            var day = new WorkScheduleDay
            {
                SummaryData = new DaySummaryData
                {
                    ShiftCount = shiftTypeIds.Count,
                    WorkHours = shiftTypeIds.Sum(id => _shiftTypeMap.TryGetValue(id, out var shiftType) ? shiftType.Scheme?.WorkHours ?? 0 : 0),
                    Target = target ?? 0
                }
            };

            // The key is read back the way GetDayNr built it: as the template day, or as ticks
            // turned into a midnight date.
            if (_options.ForTemplate)
                day.TemplateData = new DayTemplateData { DayNr = (int)dayNr };
            else
                day.OverviewData = new DayOverviewData { Date = new DateTime(dayNr) };

            return day;
        }

        /// <summary>
        /// A day is its template day number, or the ticks of its date in the overview.
        /// </summary>
        private long GetDayNr(WorkScheduleDay day) => _options.ForTemplate ? day.TemplateData.DayNr : day.OverviewData.Date.Date.Ticks;

        /// <summary>
        /// Every day of the filtered period; without a period, the days that have shifts.
        /// </summary>
        private List<long> ListDayNrs(ILookup<long, int> shiftsPerDay)
        {
            var filters = _options.Filters;
            // The template range is inclusive: DayStartNr 1 and DayEndNr 7 give the days 1 to 7,
            // seven in all.
            if (_options.ForTemplate && filters?.DayStartNr != null && filters.DayEndNr != null)
                return Enumerable.Range(filters.DayStartNr.Value, filters.DayEndNr.Value - filters.DayStartNr.Value + 1).Select(x => (long)x).ToList();

            if (!_options.ForTemplate && filters?.StartDate != null && filters.EndDate != null)
            {
                var days = new List<long>();
                // Times of day are dropped from both ends, so a period from one day's evening to
                // the next day's morning still gives two days.
                for (var date = filters.StartDate.Value.Date; date <= filters.EndDate.Value.Date; date = date.AddDays(1))
                    days.Add(date.Ticks);
                return days;
            }

            // Without a full period only days that hold at least one shift appear, in ascending
            // order, which for ticks is date order.
            return shiftsPerDay.Select(x => x.Key).OrderBy(x => x).ToList();
        }

        private Dictionary<long, double> ListCustomTargets(int summaryId)
        {
            if (_options.ForTemplate)
            {
                // Targets chosen on the page win over stored ones; without those and without a
                // template id there are no custom targets.
                var templateTargets = _options.SummaryOptions?.OverriddenCustomTargets
                    ?? (_options.TemplateId.HasValue ? _shiftSummaryService.ListCustomTemplateTargets(_options.TemplateId.Value, _transaction) : new List<ShiftSummaryTargetCustomTemplate>());
                // Several targets for the same day keep the first one listed.
                return templateTargets.Where(x => x.SummaryId == summaryId).GroupBy(x => (long)x.DayNr).ToDictionary(x => x.Key, x => x.First().Target);
            }

            // Overview targets are keyed by the ticks of their date with the time dropped,
            // matching the day keys from GetDayNr.
            return _shiftSummaryService.ListCustomTargets(summaryId, _transaction)
                .GroupBy(x => x.Date.Date.Ticks).ToDictionary(x => x.Key, x => x.First().Target);
        }

        /// <summary>
        /// A custom target for the day wins over the summary's default target for its weekday.
        /// </summary>
        private double? GetTarget(ShiftSummary summary, Dictionary<long, double> customTargets, long dayNr)
        {
            if (customTargets.TryGetValue(dayNr, out var customTarget))
                return customTarget;

            // A template day number maps to a weekday through DateTimeHelper, and an overview key
            // is turned back into a date to take its weekday; the result is null when the summary
            // has no default for that weekday.
            var dayOfWeek = _options.ForTemplate ? DateTimeHelper.GetDayOfWeekFromDayNumber1To7((int)dayNr) : new DateTime(dayNr).DayOfWeek;
            return summary.DefaultTargets.FirstOrDefault(x => x.DayOfWeek == dayOfWeek)?.Target;
        }
    }
}
