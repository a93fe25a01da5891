/*
 * Checks that a replacement's schedule row becomes one AML day per schedule day, including days
 * without shifts. The calculator's private method is reached by reflection on an instance built
 * without running any constructor, so the result depends only on the arguments: the replacement
 * and a map from position id to schedule row.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Cargo.Staffing.WorkSchedule.Replacement;
using Calmeria.Service.Staffing.WorkSchedule;
using Xunit;

namespace Backend.Tests.Service.Staffing
{
    public class ReplacementAmlCalculatorTests
    {
        [Fact]
        public void ASubstitutesDayWithoutShiftsIsSentWithNoShiftTypes()
        {
            var type = typeof(WorkScheduleOverviewService).Assembly.GetType("Calmeria.Service.Staffing.WorkSchedule.ReplacementAmlCalculator");
            var schedule = new WorkScheduleRow
            {
                Days = new List<WorkScheduleDay>
                {
                    new WorkScheduleDay { OverviewData = new DayOverviewData { Date = new DateTime(2024, 3, 4) }, Shifts = new List<WorkScheduleShift> { new WorkScheduleShift { ShiftTypeId = 9 } } },
                    new WorkScheduleDay { OverviewData = new DayOverviewData { Date = new DateTime(2024, 3, 5) } }
                }
            };

            // GetUninitializedObject skips constructors, so instance fields stay at their defaults
            // during the call; the dictionary key 7 matches PositionId 7, which is how the method
            // finds this schedule.
            var days = (List<WorkScheduleDayForAml>)type.GetMethod("GetDaysForReplacementAmlRow", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(
                FormatterServices.GetUninitializedObject(type),
                new object[] { new ReplacementModel { PositionId = 7 }, new Dictionary<long, WorkScheduleRow> { { 7, schedule } } });

            Assert.Equal(2, days.Count);
            Assert.Equal(new[] { 9 }, days[0].ShiftTypeIds);
            Assert.Equal(new DateTime(2024, 3, 5), days[1].OverviewData.Date);
            // The second day never sets Shifts, and the method must still give it an empty
            // ShiftTypeIds list rather than skipping the day.
            Assert.Empty(days[1].ShiftTypeIds);
        }
    }
}
