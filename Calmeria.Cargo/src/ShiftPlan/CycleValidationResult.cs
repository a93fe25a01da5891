/*
 * Reports one validation finding for a cycle, located by week and optionally by day.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.ShiftPlan
{
    public class CycleValidationResult
    {
        #region Public properties

        public int? DayNr { get; set; }
        public int WeekNr { get; set; }

        public List<string> ValidationIssues { get; set; }

        #endregion

        /// <summary>
        /// Starts the issue list with the given message; the parameterless constructor leaves
        /// ValidationIssues null.
        /// </summary>
        public CycleValidationResult(int? dayNr, int weekNr, string issue)
        {
            DayNr = dayNr;
            WeekNr = weekNr;
            ValidationIssues = new List<string> { issue };
        }

        public CycleValidationResult()
        {}
    }
}
