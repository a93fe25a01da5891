/*
 * Checks that when a birthday's month and day match the current date, the next birthday is today,
 * not a year later, and zero days remain, even at noon.
 */
using System;
using SupportLibrary.SupportLib;
using Xunit;

namespace Backend.Tests.SupportLibrary
{
    public class DatoHelperTests
    {
        [Fact]
        public void BirthdayOnTheCurrentDayIsTodayNotNextYear()
        {
            var now = new DateTime(2024, 5, 10, 12, 0, 0);

            Assert.Equal(new DateTime(2024, 5, 10), DatoHelper.GetNextBirthday(new DateTime(1990, 5, 10), now));
            Assert.Equal(0, DatoHelper.GetDaysUntilBirthday(new DateTime(1990, 5, 10), now));
        }
    }
}
