/*
 * Gives monthly overtime hours for a department as a widget data point; the date is always the
 * first of the month.
 */
using System;

using Calmeria.Cargo.DashboardWidgets;

namespace Calmeria.Cargo.Widgets.DepartmentOvertime
{
    /// <summary>
    /// Wrapper for overtime hours with month and department information. 
    /// </summary>
    public class DepartmentDataItem : IWidgetData
    {
        public int DeptId { get; set; }
        public string DeptName { get; set; }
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
