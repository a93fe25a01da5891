using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.Resources;
using Calmeria.Service.AML;
using Xunit;

namespace Backend.Tests.Service.AML
{
    public class CycleAMLValidatorTests
    {
        private const int Late = 1, Early = 2, Off = 3, Long = 4, Day = 5;

        // Scheme times as the validator reads them: 100 starts the absence zone, 101 ends it.
        private static readonly List<CalculationTimesCargo> Times = new List<CalculationTimesCargo>
        {
            Time(Late, 100, 6), Time(Late, 101, 22),
            Time(Early, 100, 7), Time(Early, 101, 15),
            Time(Long, 100, 7), Time(Long, 101, 19),
            Time(Day, 100, 7), Time(Day, 101, 15)
        };

        // The work lengths the weekly hours are summed from; a scheme not listed here is a day off.
        private static readonly BeregningsskjemaListe Schemes = new BeregningsskjemaListe
        {
            { Long, new BeregningsskjemaCargo { SkjemaNr = Long, SkjemaArbLengde = new DateTime(1900, 1, 1, 12, 0, 0) } },
            { Day, new BeregningsskjemaCargo { SkjemaNr = Day, SkjemaArbLengde = new DateTime(1900, 1, 1, 8, 0, 0) } }
        };

        private static CalculationTimesCargo Time(int scheme, int timeType, int hour) =>
            new CalculationTimesCargo(new DateTime(1900, 1, 1, hour, 0, 0), timeType, scheme, 1, 1, "", DateTime.MinValue, DateTime.MinValue);

        private static List<CycleValidationResult> Validate(AMLSetupCargo setup, params int[] schemes) =>
            new CycleAMLValidator().ListAllCycleValidationResults(
                schemes.Select((scheme, i) => new CycleDay(i + 1, scheme, int.MinValue)).ToList(),
                setup, Schemes, Times);

        [Fact]
        public void ListAllCycleValidationResults_ReportsTheDayWithTooShortDailyRest()
        {
            // 22:00 to 07:00 the next day is 9 hours of rest, where the setup asks for 11.
            var setup = new AMLSetupCargo { WeekStarts = DayOfWeek.Monday, RestBetweenDays = 11, RestBetweenWeeks = 35 };

            var result = Validate(setup, Late, Early, Off, Off, Off, Off, Off);

            var violation = Assert.Single(result);
            Assert.Equal(2, violation.DayNr);
            Assert.Equal(1, violation.WeekNr);
            Assert.Equal(new[] { string.Format(WinTid.CycleValidationMessageRestHoursDaily, 11.0) }, violation.ValidationIssues.ToArray());
        }

        [Fact]
        public void ListAllCycleValidationResults_ReportsAWeekWithoutItsWeeklyRest()
        {
            // Every day 06:00-22:00 leaves 8 hours between days: enough daily rest, no weekly rest.
            var setup = new AMLSetupCargo { WeekStarts = DayOfWeek.Monday, RestBetweenDays = 8, RestBetweenWeeks = 35 };

            var result = Validate(setup, Late, Late, Late, Late, Late, Late, Late);

            var violation = Assert.Single(result);
            Assert.Null(violation.DayNr);
            Assert.Equal(1, violation.WeekNr);
            Assert.Equal(new[] { string.Format(WinTid.CycleValidationMessageRestHoursWeekly, 35.0) }, violation.ValidationIssues.ToArray());
        }

        [Fact]
        public void ListAllCycleValidationResults_ChecksTheWeekThatEndsOnDaysOff()
        {
            // 4 x 12 h and 8 h make 56 hours, 16 over the 40 before overtime, where 10 are allowed.
            var setup = new AMLSetupCargo { WeekStarts = DayOfWeek.Monday, RestBetweenDays = 11, RestBetweenWeeks = 35,
                HoursBeforeOvertimeDaily = 9, HoursBeforeOvertime1WeekMax = 40, OvertimeWeekly = 10, Overtime4WeekWindow = 25, PauseHours = 0.5 };

            var result = Validate(setup, Long, Long, Long, Long, Day, Off, Off);

            var violation = Assert.Single(result);
            Assert.Null(violation.DayNr);
            Assert.Equal(1, violation.WeekNr);
            Assert.Equal(new[] { WinTid.CycleWillBreakMaximumHoursPerWeek }, violation.ValidationIssues.ToArray());
        }

        [Fact]
        public void ListAllCycleValidationResults_KeepsTheLongRestMidweekOverAShorterOneIntoTheNextWeek()
        {
            // 22:00 Monday to 06:00 Thursday is 56 hours of rest; the Sunday off gives only 32 up to Monday 06:00.
            var setup = new AMLSetupCargo { WeekStarts = DayOfWeek.Monday, RestBetweenDays = 8, RestBetweenWeeks = 35 };

            Assert.Empty(Validate(setup, Late, Off, Off, Late, Late, Late, Off));
        }

        [Fact]
        public void ListAllCycleValidationResults_KeepsTheLongRestOverALaterShorterRunOfDaysOff()
        {
            // 56 hours from Monday 22:00 to Thursday 06:00; the Friday off later gives only 32.
            var setup = new AMLSetupCargo { WeekStarts = DayOfWeek.Monday, RestBetweenDays = 8, RestBetweenWeeks = 35 };

            Assert.Empty(Validate(setup, Late, Off, Off, Late, Off, Late, Late));
        }
    }
}
