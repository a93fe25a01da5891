/*
 * Checks that ReminderService.CalculateFilteredDeadlinesAndPeriodInterval keeps a setup whose
 * days-after-deadline warning is due for a deadline in the previous period. It also checks that
 * the returned FromDate is that period's start.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo;
using Calmeria.Cargo.Konfigurasjon.DeadlineSetup;
using Calmeria.Service.Reminders;
using SupportLibrary.SupportLib;
using Xunit;

namespace Backend.Tests.Service.Reminders
{
    public class DeadlineReminderFilterTests
    {
        [Fact]
        public void WarningAfterADeadlineInThePreviousPeriodIsDue()
        {
            var today = new DateTime(2026, 3, 3);
            var feb = new DateTimeInterval(new DateTime(2026, 2, 1), new DateTime(2026, 2, 28));
            var mar = new DateTimeInterval(new DateTime(2026, 3, 1), new DateTime(2026, 3, 31));
            // The warning fires 3 days after the deadline, and 28 February 2026 plus 3 days is 3
            // March, the date used as today.
            var warning = new DeadlineSetupNotifItem(1, 1, true, false, 3, DeadlineNotifType.DaysAfterDeadline);
            var data = new DeadlineSetupDataCargo(1, 1, new DateTime(2026, 2, 28), feb.Start, feb.End, new List<DeadlineSetupNotifItem> { warning });
            // Period set 7 matches the key in the periods dictionary and the first argument of the
            // DeadlineSetupCargo built below.
            var type = new DeadlineSetupTypeCargo(1, 7, DeadlineType.EmployeeApproval, PeriodTypeEnum.Period, PeriodSettingEnum.Previous, 5,
                new List<DeadlineSetupDataCargo> { data });
            var periods = new Dictionary<int, List<KeyValuePair<string, DateTimeInterval>>>
            {
                { 7, new List<KeyValuePair<string, DateTimeInterval>> { new KeyValuePair<string, DateTimeInterval>("Feb", feb), new KeyValuePair<string, DateTimeInterval>("Mar", mar) } }
            };

            var result = new ReminderService(today).CalculateFilteredDeadlinesAndPeriodInterval(
                new List<DeadlineSetupCargo> { new DeadlineSetupCargo(7, "Setup", new List<DeadlineSetupTypeCargo> { type }) },
                DeadlineType.EmployeeApproval, today, periods, true, false);

            Assert.Single(result.FilteredSetups);
            // FromDate is the start of February, the period that holds the deadline.
            Assert.Equal(feb.Start, result.FromDate);
        }
    }
}
