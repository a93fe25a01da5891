/*
 * Base for dashboard milestones: stores the employee, name, milestone type, date, department and
 * display description. Derived constructors compute the description themselves and pass everything
 * in through the protected constructor.
 */
using System;

namespace Calmeria.Cargo.Enhet
{
    public abstract class MilestoneCargo
    {

        protected MilestoneCargo(int employeeId, string name, MilestoneWidgetType milestoneType, DateTime date, string department, string description)
        {
            EmployeeId = employeeId;
            Name = name;
            MilestoneType = milestoneType;
            Date = date;
            Department = department;
            Description = description;
        }

        public int EmployeeId { get; set; }

        public string Name { get; set; }

        public MilestoneWidgetType MilestoneType { get; set; }

        public DateTime Date { get; set; }

        public string Department { get; set; }

        public string Description { get; set; }
    }
}
