/*
 * Groups the AML violation messages found for one date; the constructor sets the date and the
 * list.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Replacement
{
    public class AmlDateViolations
    {
        public AmlDateViolations(DateTime date, List<string> violations)
        {
            Date = date;
            Violations = violations;
        }

        public DateTime Date { get; set; }
        public List<string> Violations { get; set; }
    }
}
