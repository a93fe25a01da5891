/*
 * Two read-only snapshots of a day's approval and transfer state:
 * ManagerApprovalAndTransferStatusCargo for one date, and ManagerApprovalDaysCargo, which adds a
 * position id. The constructors set every value, and the private setters keep them fixed
 * afterwards. Only the first class derives anything: whether the day may still be changed, and
 * whether its status is one of the transferred ones. The first class types the day approval as
 * ApprovalStatusEnum; the second types it as ApprovalLevelEnum.
 */
using System;

namespace Calmeria.Cargo.Godkjenning
{
    [Serializable]
    public class ManagerApprovalAndTransferStatusCargo
    {
        public ManagerApprovalAndTransferStatusCargo(DateTime date, ApprovalStatusEnum ansattDatoApproved,
            bool transferredToSalary, bool transferredAbsences, bool transferredToProduction,
            ApprovalLevelEnum dagligResultatApproved, bool dagligResultatTransferred)
        {
            DagligResultatTransferred = dagligResultatTransferred;
            DagligResultatApproved = dagligResultatApproved;
            TransferredToProduction = transferredToProduction;
            TransferredAbsences = transferredAbsences;
            TransferredToSalary = transferredToSalary;
            AnsattDatoApproved = ansattDatoApproved;
            Date = date;
        }

        public DateTime Date { get; private set; }
        public ApprovalStatusEnum AnsattDatoApproved { get; private set; }
        public bool TransferredToSalary { get; private set; }
        public bool TransferredAbsences { get; private set; }
        public bool TransferredToProduction { get; private set; }
        public ApprovalLevelEnum DagligResultatApproved { get; private set; }
        public bool DagligResultatTransferred { get; private set; }
        /// <summary>
        /// This relies on the numeric order of the enums: both approval values must be at or below
        /// Employee, and none of the four transfer flags may be set. Example: both at Employee with
        /// all flags false gives true; any single flag true gives false.
        /// </summary>
        public bool IsChangeAllowed => (AnsattDatoApproved <= ApprovalStatusEnum.Employee)
            && (DagligResultatApproved <= ApprovalLevelEnum.Employee)
            && !TransferredToSalary
            && !TransferredAbsences
            && !TransferredToProduction
            && !DagligResultatTransferred;

        public bool IsTransferred
        {
            get
            {
                // This reads only AnsattDatoApproved; the four transfer flags play no part in it.
                return AnsattDatoApproved == ApprovalStatusEnum.Transferred || AnsattDatoApproved == ApprovalStatusEnum.ManagerAndTransferred ||
                       AnsattDatoApproved == ApprovalStatusEnum.EmployeeAndManagerTransferred || AnsattDatoApproved == ApprovalStatusEnum.EmployeeAndTransferred;
            }
        }
    }

    [Serializable]
    public class ManagerApprovalDaysCargo
    {
        public ManagerApprovalDaysCargo(long positionId, DateTime date, ApprovalLevelEnum ansattDatoApproved,
            bool transferredToSalary, bool transferredAbsences, bool transferredToProduction,
            ApprovalLevelEnum dagligResultatApproved, bool dagligResultatTransferred)
        {
            PositionId = positionId;
            DagligResultatTransferred = dagligResultatTransferred;
            DagligResultatApproved = dagligResultatApproved;
            TransferredToProduction = transferredToProduction;
            TransferredAbsences = transferredAbsences;
            TransferredToSalary = transferredToSalary;
            AnsattDatoApproved = ansattDatoApproved;
            Date = date;
        }

        public long PositionId { get; private set; }
        public DateTime Date { get; private set; }
        public ApprovalLevelEnum AnsattDatoApproved { get; private set; }
        public bool TransferredToSalary { get; private set; }
        public bool TransferredAbsences { get; private set; }
        public bool TransferredToProduction { get; private set; }
        public ApprovalLevelEnum DagligResultatApproved { get; private set; }
        public bool DagligResultatTransferred { get; private set; }
    }
}
