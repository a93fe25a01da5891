/*
 * Tests ForgottenInOutCalculator for one position on one day. A day with an IN stamp and no OUT is
 * flagged as forgotten. A day with an IN at 07 and an OUT at 15 is not flagged, even though the
 * stamps are passed with the OUT first.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo;
using Calmeria.Service.Varsling;
using Xunit;

namespace Backend.Tests.Service.Varsling
{
    public class ForgottenInOutCalculatorTests
    {
        private const long PositionId = 70;
        private static readonly DateTime Day = new DateTime(2024, 3, 4);

        private static RegistreringCargo Stamp(string type, int hour)
        {
            return new RegistreringCargo { RegistrationType = type, RegistrationDateAndTime = Day.AddHours(hour) };
        }

        private static bool Forgotten(params RegistreringCargo[] stamps)
        {
            var registrations = new Dictionary<long, Dictionary<DateTime, List<RegistreringCargo>>>
            {
                { PositionId, new Dictionary<DateTime, List<RegistreringCargo>> { { Day, new List<RegistreringCargo>(stamps) } } }
            };
            // The helper wraps the stamps in the position-to-day-to-list map the calculator reads.
            // It passes null or empty collections for the other lookups and false for the final
            // flag.
            return new ForgottenInOutCalculator().PositionHasForgottenInOrOutRegistrationsOnDay(Day, PositionId, null,
                registrations, null, new Dictionary<int, BeregningsskjemaCargo>(),
                new Dictionary<long, Dictionary<DateTime, AnsattDatoCargo>>(), false);
        }

        [Fact]
        public void DayWithInStampAndNoOutStamp_IsForgotten()
        {
            Assert.True(Forgotten(Stamp(RegistrationTypes.IN, 7)));
        }

        [Fact]
        public void DayEndingWithOutStamp_IsNotForgotten()
        {
            Assert.False(Forgotten(Stamp(RegistrationTypes.OUT, 15), Stamp(RegistrationTypes.IN, 7)));
        }
    }
}
