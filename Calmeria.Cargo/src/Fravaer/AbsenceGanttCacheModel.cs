/*
 * Holds a set of absence Gantt rows together with the date range, position ids and absence code
 * they were fetched for.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Fravaer
{
    [Serializable]
    public class AbsenceGanttCacheModel
    {
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public List<long> PositionIds { get; set; }
        public int AbsenceCode { get; set; }
        public List<AbsenceGanttTask> AbsenceGanttData { get; set; }
    }
}
