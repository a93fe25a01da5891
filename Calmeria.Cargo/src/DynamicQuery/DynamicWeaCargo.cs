/*
 * A plain result row for the Wea query, marked with IDynamicQueryResult. For one employee,
 * position and Date it holds overtime and work-hour totals over several spans, plus violation
 * fields and firm, department and custom text columns. Every numeric and flag field is a
 * non-nullable double, bool or int. An unassigned field therefore reads as 0 or false, not as
 * missing. Nothing in the class derives one value from another.
 */
using System;

namespace Calmeria.Cargo.DynamicQuery
{
    // Represents a query result of type DynamicWeaCargo
    public class DynamicWeaCargo : IDynamicQueryResult
    {
        public int EmployeeId { get; set; }
        public string PositionId { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// IsFutureSum is a plain flag with no logic attached; its meaning rests with whatever
        /// fills the row.
        /// </summary>
        public bool IsFutureSum { get; set; }
        /// <summary>
        /// The overtime totals cover today, the current week and rolling 4, 26 and 52 week spans,
        /// all stored as double.
        /// </summary>
        public double OvertimeToday { get; set; }
        public double OvertimeCurrentWeek { get; set; }
        public double OvertimeCurWeekStipulated { get; set; }
        public double Overtime4Weeks { get; set; }
        public double Overtime26Weeks { get; set; }
        public double Overtime52Weeks { get; set; }
        /// <summary>
        /// The four overtime violation fields are bools that line up with the 1 (current week), 4,
        /// 26 and 52 week totals above.
        /// </summary>
        public bool ViolationOvertime1Wk { get; set; }
        public bool ViolationOvertime4Wk { get; set; }
        public bool ViolationOvertime26Wk { get; set; }
        public bool ViolationOvertime52Wk { get; set; }
        public double WorkhoursToday { get; set; }
        public double WorkhoursCurrentWeek { get; set; }
        public double Workhours8WkAvgActual { get; set; }
        public double Workhours8WkAvgStipulated { get; set; }
        /// <summary>
        /// Several Violation fields are double rather than bool: the workhour ones for today, the
        /// week, the stipulated week and the 8-week average, plus the rest-day and rest-week hours.
        /// These carry an amount, while the bool fields only flag whether a violation exists.
        /// </summary>
        public double ViolationWorkhoursToday { get; set; }
        public double ViolationWorkhoursWeek { get; set; }
        public double ViolationWrkhWeekStipulated { get; set; }
        public bool ViolationRestDay { get; set; }
        public double ViolationRestDayHours { get; set; }
        public bool ViolationRestWeek { get; set; }
        public double ViolationRestWeekHours { get; set; }
        public double Workhours26WkAvg { get; set; }
        public double Workhours26WkAvgStipulated { get; set; }
        public double Workhours52WkAvg { get; set; }
        public double Workhours52WkAvgStipulated { get; set; }
        public bool Violation26WkAvg { get; set; }
        public bool Violation52WkAvg { get; set; }
        public double ViolationWorkhours8WkAvg { get; set; }
        /// <summary>
        /// ViolationAny is an independent auto-property. This class never sets it from the other
        /// violation fields, so whatever fills the row must keep it consistent.
        /// </summary>
        public bool ViolationAny { get; set; }
        public int SetupId { get; set; }
        public int FirmId { get; set; } 
        public string FirmName { get; set; }
        public int DepartmentId { get; set; } 
        public string DepartmentIdAlpha { get; set; }
        public string DepartmentName { get; set; }
        /// <summary>
        /// CustomField1 through CustomField15 are fifteen free-text columns, each null unless
        /// assigned.
        /// </summary>
        public string CustomField1 { get; set; }
        public string CustomField2 { get; set; }
        public string CustomField3 { get; set; }
        public string CustomField4 { get; set; }
        public string CustomField5 { get; set; }
        public string CustomField6 { get; set; }
        public string CustomField7 { get; set; }
        public string CustomField8 { get; set; }
        public string CustomField9 { get; set; }
        public string CustomField10 { get; set; }
        public string CustomField11 { get; set; }
        public string CustomField12 { get; set; }
        public string CustomField13 { get; set; }
        public string CustomField14 { get; set; }
        public string CustomField15 { get; set; }
    }
}
