/*
 * Carries one milestone row for the dashboard with no logic: employee id and name, milestone type,
 * date, department and description.
 */
using System; 

namespace  Calmeria.Cargo.DashboardWidgets.WidgetData.Milestones {
public class MilestonesResult : IWidgetData
    {
        public int EmployeeId { get; set; }
        public string Name { get; set; }
        public string MilestoneType { get; set; }
        public DateTime Date { get; set; }
        public string Department { get; set; }
        public string Description { get; set; }
    }
}
