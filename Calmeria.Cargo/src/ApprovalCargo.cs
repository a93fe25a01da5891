/*
 * Plain data holder for one approval of a position on a date: its status, its level, the approver,
 * and flags for what may be approved or unapproved. The single constructor sets every value, and
 * all properties stay publicly settable with no change tracking.
 */
using System;

namespace Calmeria.Cargo {
    [Serializable]
    public class ApprovalCargo {
        public ApprovalCargo(long positionId, DateTime date, ApprovalStatusEnum approvalStatus, ApprovalLevelEnum approvalLevel,
                             bool approveCostCenters, bool approveProjects, bool canUnapproveTransferredResults, string approversUserId, long? costCenterNr, bool positionIsLoanedIn) {
            PositionId = positionId;
            Date = date;
            ApprovalStatus = approvalStatus;
            ApprovalLevel = approvalLevel;
            // The parameter approversUserId fills ApproversUsername, and approveCostCenters fills
            // CanApproveCostCentersAndMustering. The names differ, so match the arguments by
            // position.
            ApproversUsername = approversUserId;
            CanApproveCostCentersAndMustering = approveCostCenters;
            CanApproveProjects = approveProjects;
            CanUnapproveProjectTransferredResults = canUnapproveTransferredResults;
            CostCenterNr = costCenterNr;
            PositionIsLoanedIn = positionIsLoanedIn;
        }

        public bool PositionIsLoanedIn { get; set; }

        public long? CostCenterNr { get; set; }
        public long PositionId { get; set; }
        public DateTime Date { get; set; }
        public ApprovalStatusEnum ApprovalStatus { get; set; }

        public ApprovalLevelEnum ApprovalLevel { get; set; }

        public string ApproversUsername { get; set; }

        public bool CanApproveCostCentersAndMustering { get; set; }
        public bool CanApproveProjects { get; set; }

        public bool CanUnapproveProjectTransferredResults { get; set; }
    }
}
