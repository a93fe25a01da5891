/*
 * Calls the private AddPastViolation26Or52WeeksOvertimeIfAny through reflection. It checks that a
 * violation already handled still gets carried into the period's list with its 26-week overtime
 * flag set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Calmeria.Cargo.AML;
using Calmeria.Service.AML;
using Xunit;

namespace Backend.Tests.Service.AML
{
    public class AmlViolationsHandlingServiceTests
    {
        [Fact]
        public void AddPastViolation26Or52WeeksOvertimeIfAny_CarriesAHandledBreachWhenResolvedAreIncluded()
        {
            var handled = new AmlCalculationViolationsCargo { EmployeeId = 1, CalculatedDate = new DateTime(2024, 2, 1), HandledDateTime = new DateTime(2024, 2, 2) };
            var inPeriod = new List<AmlCalculationViolationsCargo>();

            // The method is found by name as a non-public instance member. Its arguments are the
            // handled violation, the list to add to, a setup with Overtime26Weeks 200, and true as
            // the last flag.
            typeof(AmlViolationsHandlingService).GetMethod("AddPastViolation26Or52WeeksOvertimeIfAny", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new AmlViolationsHandlingService(), new object[] { handled, inPeriod, new AMLSetupCargo { Overtime26Weeks = 200 }, true });

            // Exactly one entry must be added, and that entry must be flagged as a 26-week
            // overtime violation.
            Assert.True(Assert.Single(inPeriod).ViolationOvertime26Weeks);
        }
    }
}
