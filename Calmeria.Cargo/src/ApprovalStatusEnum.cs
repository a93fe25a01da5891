/*
 * Approval states 0 to 7, plus IsPartiallyApproved set apart at 20; NotApproved is 0 and so the
 * default.
 */
namespace Calmeria.Cargo
{
    public enum ApprovalStatusEnum
    {
        NotApproved = 0,
        Employee = 1,
        EmployeeAndManager = 2,
        EmployeeAndManagerTransferred = 3,
        Manager = 4,
        ManagerAndTransferred = 5,
        Transferred = 6,
        EmployeeAndTransferred = 7,
        IsPartiallyApproved = 20,
    }
}
