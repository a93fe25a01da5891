/*
 * Checks that PeriodService.GeneratePeriods numbers monthly periods across a year boundary. Also
 * checks how CalculationRule.RuleText treats inserted text when the rule is in inserted mode.
 */
using System;
using System.Linq;
using Calmeria.Cargo.Grunndata;
using Calmeria.Service.Grunndata;
using Xunit;

namespace Backend.Tests.Service.Grunndata
{
    public class PeriodServiceTests
    {
        [Fact]
        public void MonthlyPeriodsFromMarchRollOverAfterDecember()
        {
            var settings = new GeneratePeriodSettingCargo
            {
                PeriodeType = (int)Calmeria.Cargo.PeriodTypeEnum.Month,
                StartPeriod = 202503,
                NamingPeriodMonth = NamingPeriodMonth.YearMonthJanuary,
                FromDate = new DateTime(2025, 3, 1),
                ToDate = new DateTime(2026, 2, 28)
            };

            var periods = new PeriodService().GeneratePeriods(settings, 1);

            // Twelve months from March 2025 to February 2026 are expected. After 202512 the number
            // moves to 202601, not 202513.
            Assert.Equal(new[] { 202503, 202504, 202505, 202506, 202507, 202508, 202509, 202510, 202511, 202512, 202601, 202602 },
                periods.Select(p => p.PeriodeNr).ToArray());
        }

        [Fact]
        public void InsertingAnEmptyTextKeepsTheCalculationRule()
        {
            var rule = new CalculationRule();
            // This first call sets the rule text before RuleInserted is turned on.
            rule.RuleText("SUM()", 0, 0, "A");
            rule.RuleInserted = true;

            // Inserting an empty string returns the current text "A SUM()" unchanged.
            Assert.Equal("A SUM()", rule.RuleText("", 0, 0, "A SUM()"));
            // Inserting "B" places it inside the parentheses, preceded by a space, giving "A SUM(
            // B)".
            Assert.Equal("A SUM( B)", rule.RuleText("B", 0, 0, "A SUM()"));
        }
    }
}
