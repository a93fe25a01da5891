/*
 * Exercises CreateStaticListFromCalulationTimes on a small set of calculation times. It checks
 * that an entry of time type 140, starting at the same hour as a zone, appears among the zones
 * built.
 */
using System.Collections.Generic;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Service.Beregning;
using SupportLibrary.SupportLib;
using Xunit;

namespace Backend.Tests.Service.Calculation
{
    /// <summary>
    /// Deriving from the service lets the test call CreateStaticListFromCalulationTimes directly.
    /// </summary>
    public class BeregningskjemaServiceTests : BeregningskjemaService
    {
        /// <summary>
        /// Every time is placed on day 1, offset by the given hours from the WinTid minimum date.
        /// </summary>
        private static CalculationTimesCargo Time(int type, int hour) =>
            new CalculationTimesCargo { TimeTypeNr = type, CalculationTimeFromTime = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(hour), CalculationTimeDayNumber = 1 };

        [Fact]
        public void AnOvertimeEntryAtTheStartOfAZoneIsMatchedOnTheSameDay()
        {
            // Types 11 and 140 both start at 15:00, so the type 140 entry sits exactly at the
            // start of that zone.
            var times = new List<CalculationTimesCargo> { Time(1, 7), Time(11, 15), Time(140, 15) };

            var zones = CreateStaticListFromCalulationTimes(times, new List<CalculationGantTimeCargo>(), CalculationFormStrechsEnum.OverNextDay, PublicConstants.DATETIME_MINVALUE_FOR_WINTID());

            Assert.Contains(zones, zone => zone.BerTidsTypeNr == 140);
        }
    }
}
