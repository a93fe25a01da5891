/*
 * Pairs a sums-and-errors result with a list of schedule rows to calculate; both start null.
 */
using System.Collections.Generic;
using Calmeria.Cargo.Staffing.WorkSchedule;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public class AmlSumsWithRowsToCalculate
    {
        public AmlSumsAndErrorsResult SumsResult { get; set; }
        public List<WorkScheduleRowForAml> RowsToCalculate { get; set; }
    }
}
