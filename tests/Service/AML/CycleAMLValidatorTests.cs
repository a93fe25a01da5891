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
        private const int Late = 1, Early = 2, Off = 3;

        // Scheme times as the validator reads them: 100 starts the absence zone, 101 ends it.
        private static readonly List<CalculationTimesCargo> Times = new List<CalculationTimesCargo>
        {
            Time(Late, 100, 6), Time(Late, 101, 22),
            Time(Early, 100, 7), Time(Early, 101, 15)
        };

        private static CalculationTimesCargo Time(int scheme, int timeType, int hour) =>
            new CalculationTimesCargo(new DateTime(1900, 1, 1, hour, 0, 0), timeType, scheme, 1, 1, "", DateTime.MinValue, DateTime.MinValue);

        private static List<CycleValidationResult> Validate(AMLSetupCargo setup, params int[] schemes) =>
            new CycleAMLValidator().ListAllCycleValidationResults(
                schemes.Select((scheme, i) => new CycleDay(i + 1, scheme, int.MinValue)).ToList(),
                setup, new BeregningsskjemaListe(), Times);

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
    }
}
