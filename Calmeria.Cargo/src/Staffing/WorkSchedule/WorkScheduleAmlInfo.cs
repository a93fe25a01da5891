/*
 * Pairs AML violation messages with accumulated sums. Violations starts as an empty list and Sums
 * as null.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public class WorkScheduleAmlInfo
    {
        public List<string> Violations { get; set; } = new List<string>();

        public AML.AmlAccumulatedSumsCargo Sums { get; set; }
    }
}
