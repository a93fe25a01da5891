/*
 * Holiday default behaviors stored in a byte, with values 0 to 2.
 */
namespace Calmeria.Cargo.Staffing.HolidaySetup
{
    public enum HolidaySetupDefaultBehavior : byte
    {
        None = 0,
        NoShiftTypeOnDay = 1,
        AlwaysUseShiftType = 2
    }
}
