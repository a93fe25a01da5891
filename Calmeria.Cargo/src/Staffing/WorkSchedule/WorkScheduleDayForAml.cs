/*
 * Holds the AML-relevant view of a schedule day and attaches the AML result for its date.
 * SetAmlInfo takes the date straight from the overview data. For template days it instead finds
 * which date in the given map carries the same template day number. It then reads that date's sums
 * and violation messages into AmlInfo.
 */
using SupportLibrary.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Cargo.Staffing.WorkSchedule.Template;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public class WorkScheduleDayForAml
    {
        public WorkScheduleAmlInfo AmlInfo { get; set; }

        public List<int> ShiftTypeIds { get; set; }
        public DayOverviewData OverviewData { get; set; }
        public DayTemplateData TemplateData { get; set; }

        public WorkScheduleDayForAml() { }

        public WorkScheduleDayForAml(WorkScheduleDay day)
        {
            OverviewData = day.OverviewData;
            TemplateData = day.TemplateData;
            ShiftTypeIds = day.Shifts.Select(shift => shift.ShiftTypeId).ToList();
        }

        private DateTime? SetAmlInfoForTemplate(Dictionary<DateTime, WorkScheduleDayForAml> datesAndWorkScheduleDays)
        {
            // Throws if two entries share a DayNr or if any entry lacks TemplateData. Example:
            // with map {D → day with DayNr 3}, own DayNr 3 gives D and own DayNr 4 gives null.
            var datesAndDayNrs = datesAndWorkScheduleDays.ToDictionary(d => d.Value.TemplateData.DayNr, d => d.Key);
            if (!datesAndDayNrs.TryGetValue(TemplateData.DayNr, out var date))
            {
                return null;
            }

            return date;
        }

        public void SetAmlInfo(Dictionary<DateTime, AML.AmlAccumulatedSumsCargo> amlResults, Dictionary<DateTime, WorkScheduleDayForAml> datesAndWorkScheduleDays)
        {
            DateTime? date;
            if (OverviewData != null)
            {
                date = !amlResults.ContainsKey(OverviewData.Date) ? null : OverviewData.Date;
            }
            else
            {
                date = SetAmlInfoForTemplate(datesAndWorkScheduleDays);
            }

            if (date == null)
            {
                return;
            }

            // When no result exists the method returns early, and any earlier AmlInfo is left in
            // place rather than cleared.
            if (!amlResults.TryGetValue(date.Value, out var sum))
            {
                return;
            }

            AmlInfo = new WorkScheduleAmlInfo
            {
                Violations = sum.ViolationMessages,
                Sums = sum
            };
        }
    }
}
