/*
 * Four message variables numbered 1 to 4; zero names no member.
 */
namespace Calmeria.Cargo
{
    public enum DeadlineMessageVariableEnum
    {
        DeadlineDate = 1,
        ApprovalPeriod = 2,
        DeadlineType = 3,
        ApprovalPeriodType = 4,
    }
}
