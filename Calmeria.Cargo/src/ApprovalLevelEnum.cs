/*
 * Approval levels from -1 to 2; the zero default is Employee, not NotApproved.
 */
namespace Calmeria.Cargo
{
    public enum ApprovalLevelEnum
    {
        NotApproved = -1,
        Employee = 0,
        Manager = 1,
        TransferSystem = 2
    }
}
