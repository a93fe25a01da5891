/*
 * Holds one weekly violation as an error text and the date it concerns.
 */
using System; 

namespace  Calmeria.Cargo.DashboardWidgets.WidgetData {
public class EmployeeWeeklyViolationDisplay
    {
        public string Error { get; set; }
        public DateTime Date { get; set; }
    }
}
