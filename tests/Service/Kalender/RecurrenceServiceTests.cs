/*
 * Checks that weekly recurrence with Interval 2 gives the selected weekdays in every second week,
 * counted from FromDate up to and including ToDate.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo;
using Calmeria.Cargo.Kalender;
using Calmeria.Service.Kalender;
using Xunit;

namespace Backend.Tests.Service.Kalender
{
    public class RecurrenceServiceTests
    {
        [Fact]
        public void WeeklyRecurrenceGivesTheSelectedDaysOfEveryOtherWeekUpToTheEndDate()
        {
            // Mondays and Thursdays every second week from Monday 2025-03-03 to Thursday 2025-03-27.
            var model = new CalendarRecurrenceModel
            {
                FromDate = new DateTime(2025, 3, 3),
                ToDate = new DateTime(2025, 3, 27),
                Interval = 2,
                RepeatType = RecurrenceOptions.Weekly,
                SelectedDays = new List<bool> { false, true, false, false, true, false, false }
            };

            var dates = RecurrenceService.GetRecurrencesDatesFromOptions(model);

            // The weeks of 3 and 17 March are included and the weeks of 10 and 24 March are
            // skipped. The end date of 27 March therefore falls in a skipped week and is not
            // returned.
            Assert.Equal(new[]
            {
                new DateTime(2025, 3, 3), new DateTime(2025, 3, 6),
                new DateTime(2025, 3, 17), new DateTime(2025, 3, 20)
            }, dates);
        }
    }
}
