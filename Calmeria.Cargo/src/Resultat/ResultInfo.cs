/*
 * Summarises one position's result for one date: approval and calculation state, forgotten stamps,
 * distribution, correction, and who approved or transferred it and when. Three inputs can be set
 * but not read back directly. Callers see them only through the derived ApprovalStatus,
 * IsCalculated and IsCorrected.
 */
using System;

namespace Calmeria.Cargo.Resultat
{
    public class ResultInfo
    {
        public ApprovalStatusEnum AnsattDatoApprovalStatus
        {
            private get;
            set;
        }

        public BeregningVerdierEnum CalculationCode
        {
            private get;
            set;
        }

        public ApprovalStatusEnum ApprovalStatus
        {
            get
            {
                return this.AnsattDatoApprovalStatus;
            }
        }

        public bool IsCalculated
        {
            get
            {
                return CalculationCode == BeregningVerdierEnum.DagBeregnet;
            }
        }

        public DateTime Date
        {
            get;
            set;
        }

        public ApprovalStatusEnum MaxMusteringOrCostCenterResultApprovalStatus
        {
            get;
            set;
        }

        public bool IsPartiallyApproved
        {
            get {
                // Compares the enums' underlying numbers. It is true when the employee-date status
                // is at most 1 while the highest mustering or cost center status is above 1, so 1
                // and 2 give true, and 2 and 3 give false.
                return (int)AnsattDatoApprovalStatus <= 1 && (int)MaxMusteringOrCostCenterResultApprovalStatus > 1;
            }
        }

        public long PositionId
        {
            get;
            set;
        }

        public bool HasForgottenInOut
        {
            get;
            set;
        }

        public bool HasForgottenOut
        {
            get;
            set;
        }

        public bool IsDistributed
        {
            get;
            set;
        }

        public int StampVersion
        {
            private get;
            set;
        }

        public bool IsCorrected
        {
            get
            {
                // Any StampVersion above 0 counts as corrected; 0 or a negative version does not.
                return StampVersion > 0;
            }
        }

        public string ApprovedBy
        {
            get;
            set;
        }

        public DateTime ApprovalTime
        {
            get;
            set;
        }

        public string TransferredBy
        {
            get;
            set;
        }

        public DateTime TransferredTime
        {
            get;
            set;
        }
    }
}
