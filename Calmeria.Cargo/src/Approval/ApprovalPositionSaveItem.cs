/*
 * One approval level to be stored for a position on a date, with an optional job number; the
 * constructor sets all four properties, and they remain settable.
 */
using System;

namespace Calmeria.Cargo.Approval
{
    [Serializable]
    public class ApprovalPositionSaveItem
    {
        public ApprovalPositionSaveItem(long positionId, DateTime date, ApprovalStatusEnum approvalLevel, long? jobNr)
        {
            PositionId = positionId;
            Date = date;
            ApprovalLevel = approvalLevel;
            JobNr = jobNr;
        }

        public long? JobNr { get; set; }
        public long PositionId { get; set; }
        public DateTime Date { get; set; }
        public ApprovalStatusEnum ApprovalLevel { get; set; }
    }
}
