/*
 * Holds a sick leave's name and its percentage.
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class OverviewSickLeave
    {
        public string Name { get; set; }
        public double Percent { get; set; }
    }
}
