/*
 * Pairs an accumulated hour figure with its limit for one overview category and rounds both to two
 * decimals. GetHoursForTypeFromSetups finds the setup for the sum's SetupId, then picks the sum
 * field and the setup limit that match the requested category.
 */
using Calmeria.Cargo.AML; 
using System; 
using System.Collections.Generic; 

namespace  Calmeria.Cargo.DashboardWidgets.WidgetData.AmlWeekOverview {
public class AmlOverviewHours
{
        public AmlOverviewHours(double value, double limit, AmlOverviewType hourType)
        {
            // Math.Round uses banker's rounding by default, so 7.125 becomes 7.12.
            Value = Math.Round(value,2);
            Limit = Math.Round(limit,2);
            HourType = hourType;
        }

        public static AmlOverviewHours GetHoursForTypeFromSetups(AmlAccumulatedSumsCargo sum, Dictionary<int, AMLSetupCargo> amlSetups, AmlOverviewType type)
        {
            // Throws KeyNotFoundException when the sum's SetupId is not in amlSetups. Categories
            // without a case throw NotImplementedException.
            var setup = amlSetups[sum.SetupId];
            switch (type)
            {
                case AmlOverviewType.WorkHoursWeekly:
                    return new AmlOverviewHours(sum.WorkhoursCurrentWeek, setup.MaxHours1Week, type);
                case AmlOverviewType.OvertimeWeekly:
                    return new AmlOverviewHours(sum.OvertimeCurrentWeekStipulated, setup.OvertimeWeekly, type);
                case AmlOverviewType.Overtime4Weeks:
                    return new AmlOverviewHours(sum.Overtime4Weeks, setup.Overtime4WeekWindow, type);
                case AmlOverviewType.OvertimeYTD:
                    // A null or non-positive Overtime52Weeks limit switches to the 26-week sum and
                    // limit. For example, a limit of 200 selects Overtime52Weeks and 200, while
                    // null selects Overtime26Weeks with its limit, or 0 if that limit is null.
                    var use52 = setup.Overtime52Weeks > 0d;
                    return new AmlOverviewHours(use52 ? sum.Overtime52Weeks : sum.Overtime26Weeks, use52 ? setup.Overtime52Weeks.GetValueOrDefault() : setup.Overtime26Weeks.GetValueOrDefault(), type);
                default:
                    throw new NotImplementedException();
            }
        }

        public double Value { get; set; }

        public double Limit { get; set; }
        public AmlOverviewType HourType { get; set; }
    }
}
