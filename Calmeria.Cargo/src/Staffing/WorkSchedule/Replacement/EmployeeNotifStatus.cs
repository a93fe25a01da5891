/*
 * Employee notification states, where Enabled is 0 and the three disabled variants are 1 to 3.
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule.Replacement
{
    public enum EmployeeNotifStatus
    {
        Enabled = 0,
        Disabled = 1,
        DisabledOnWorkingDays = 2,
        DisabledThisFarInTheFuture = 3
    }
}
