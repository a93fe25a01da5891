/*
 * Pairs a wage group id with a deadline setup id as a plain serializable value with settable
 * properties and two constructors.
 */
using System;

namespace Calmeria.Cargo.Grunndata {
    [Serializable]
    public class WageGroupDeadlineItem {
        public int WageGroupId { get; set; }
        public int DeadlineSetupId { get; set; }

        public WageGroupDeadlineItem() {
        }

        public WageGroupDeadlineItem(int wageGroupId, int deadlineSetupId) {
            WageGroupId = wageGroupId;
            DeadlineSetupId = deadlineSetupId;
        }
    }
}
