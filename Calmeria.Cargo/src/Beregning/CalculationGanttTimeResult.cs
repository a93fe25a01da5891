using System.Collections.Generic;

namespace Calmeria.Cargo.Beregning
{
    /// <summary>
    /// Contains the resulting list of GAnttimes as well as a possible list of issues.
    /// </summary>
    [System.Serializable]
    public class CalculationGanttTimeResult
    {
        /// <summary>
        /// List of all issues that occured while generating the gant chart.
        /// </summary>
        public List<string> IssueList
        {
            get;
            set;
        }
        /// <summary>
        /// List of result items which can be displayed in the gantt chart.
        /// </summary>
        public List<CalculationGantTimeCargo> GanttTimeCargos
        {
            get;
            set;
        }

        /// <summary>
        /// Both lists start empty so callers can append issues and items without a null check.
        /// </summary>
        public CalculationGanttTimeResult()
        {
            GanttTimeCargos = new List<CalculationGantTimeCargo>();
            IssueList = new List<string>();
        }
    }
}
