/*
 * Five notification kinds, implicit values 0 to 4 in declaration order.
 */
namespace Calmeria.Cargo
{
    public enum ShiftSmsNotification
    {
        AvailableShift,
        OptIn,
        Assigned,
        Removed,
        AvailableShiftsInInterval
    }
}
