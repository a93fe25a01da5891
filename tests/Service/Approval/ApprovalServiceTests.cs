/*
 * Checks that ApprovalService.FindApprovalLevelForPeriod reduces a period's stored day statuses to
 * the highest approval level that every one of them reaches.
 */
using Calmeria.Cargo;
using Calmeria.Service.Approval;
using Xunit;

namespace Backend.Tests.Service.Approval
{
    public class ApprovalServiceTests
    {
        [Fact]
        public void APeriodTakesTheHighestLevelThatAllItsStoredDayStatusesReach()
        {
            var service = new ApprovalService();

            // Both statuses include the employee's approval, but only one includes the manager's,
            // so the period stays at Employee.
            Assert.Equal(ApprovalLevelEnum.Employee, service.FindApprovalLevelForPeriod(new[] { ApprovalStatusEnum.Employee, ApprovalStatusEnum.EmployeeAndManager }));
            Assert.Equal(ApprovalLevelEnum.Manager, service.FindApprovalLevelForPeriod(new[] { ApprovalStatusEnum.EmployeeAndManager, ApprovalStatusEnum.Manager }));
            // Each of the four statuses includes a transfer, so the period reaches TransferSystem.
            Assert.Equal(ApprovalLevelEnum.TransferSystem, service.FindApprovalLevelForPeriod(new[] {
                ApprovalStatusEnum.EmployeeAndManagerTransferred, ApprovalStatusEnum.ManagerAndTransferred, ApprovalStatusEnum.Transferred, ApprovalStatusEnum.EmployeeAndTransferred }));
            // One unapproved day holds the whole period at NotApproved.
            Assert.Equal(ApprovalLevelEnum.NotApproved, service.FindApprovalLevelForPeriod(new[] { ApprovalStatusEnum.NotApproved, ApprovalStatusEnum.Employee }));
        }
    }
}
