/*
 * Per-day approval outcome; Unhandled is -1 and Approved 0, so a default-initialized value reads
 * as Approved.
 */
namespace Calmeria.Cargo.Approval
{
    public enum DayApprovalStatus
    {
        Unhandled = -1,
        Approved = 0,
        NotApproved,
        InvalidApprovalOrder,
        DayNotCalculated,
        DayNotProjectAllocated,
        MissingOutReg,
        MissingInAndOutReg,
        PartiallyApproved,
        MissingApprovalPrivileges,
    }
}
