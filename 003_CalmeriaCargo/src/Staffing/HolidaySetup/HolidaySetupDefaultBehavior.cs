namespace Calmeria.Cargo.Staffing.HolidaySetup
{
    /// <summary>
    /// Stored as a byte.
    /// </summary>
    public enum HolidaySetupDefaultBehavior : byte
    {
        None = 0,
        NoShiftTypeOnDay = 1,
        AlwaysUseShiftType = 2,
        // The names below are the ones the callers use for the members above.
        NoDefault = None,
        NoShift = NoShiftTypeOnDay,
        AlwaysShiftType = AlwaysUseShiftType,
    }
}
