/*
 * Groups one employee's project allocations for a single date with a day status string. The
 * constructor stores its arguments as given: the date is not truncated and the list reference is
 * shared, not copied.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.ExternalProjectsIntegration
{
    [Serializable]
    public class ProjectAllocationDayCargo
    {
        public long EmployeeId { get; set; }
        public DateTime Date { get; set; }
        public string DayStatus { get; set; }
        public List<ProjectAllocationCargo> ProjectAllocations { get; set; }

        public ProjectAllocationDayCargo(long employeeId, DateTime date, string dayState, List<ProjectAllocationCargo> projectAllocations)
        {
            EmployeeId = employeeId;
            Date = date;
            DayStatus = dayState;
            ProjectAllocations = projectAllocations;
        }
    }
}
