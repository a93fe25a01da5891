/*
 * Gives monthly overtime hours for a firm as a widget data point; the date is always the first of
 * the month.
 */
using System;

using Calmeria.Cargo.DashboardWidgets;

namespace Calmeria.Cargo.Widgets.FirmOvertime
{
    /// <summary>
    /// Wrapper for overtime hours with month and firm information. 
    /// </summary>
    public class FirmDataItem : IWidgetData
    {
        public int FirmId { get; set; }
        public string FirmName { get; set; }
        public double OvertimeHours { get; set; }
        public int MonthNr { get; set; }
        public int YearNr { get; set; }

        public DateTime DateTime { get { return new DateTime(YearNr, MonthNr, 1); } }
        /// <summary>
        /// DateTime.Day is always 1 here, so 2013 and 4 give "2013-4-1".
        /// </summary>
        public string AxisValue { get { return string.Format("{0}-{1}-{2}", YearNr, MonthNr, DateTime.Day); } }
    }
}
