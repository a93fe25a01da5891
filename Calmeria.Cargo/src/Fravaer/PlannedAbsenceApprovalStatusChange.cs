/*
 * Records one approval status change of a planned absence: the new status, its reason, who made
 * the change and when, linked to the plan through PlannedAbsenceId.
 */
using System;

namespace Calmeria.Cargo.Fravaer
{
    [Serializable]
    public class PlannedAbsenceApprovalStatusChange
    {
        public long Id { get; set; }
        public Guid PlannedAbsenceId { get; set; }
        public AbsenceApprovalStatus ApprovalStatus { get; set; }
        public string ApprovalChangeReason { get; set; }
        public string ChangedBy { get; set; }
        public DateTime ChangedDate { get; set; }
    }
}
