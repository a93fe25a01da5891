using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Fravaer
{
    /// <summary>
    /// Gantt data together with totals of employees, including how many have issues.
    /// </summary>
    [Serializable]
    public class AbsenceGanttResult
    {
        public AbsenceGanttResult() { }

        /// <summary>
        /// One page of Gantt data; the total counts all rows, not only those on the page.
        /// </summary>
        public AbsenceGanttResult(List<AbsenceGanttTask> absenceGanttData, int nrOfEmployeesTotal)
        {
            AbsenceGanttData = absenceGanttData;
            NrOfEmployeesTotal = nrOfEmployeesTotal;
        }

        public bool HasAbsencesRequiringOverride { get; set; }
        public List<AbsenceGanttTask> AbsenceGanttData { get; set; }
        public int NrOfEmployeesTotal { get; set; }
        public int NrOfEmployeesWithIssues { get; set; }
    }
}
