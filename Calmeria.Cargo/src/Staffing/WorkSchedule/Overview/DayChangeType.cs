namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    /// <summary>
    /// What was changed on a published shift day.
    /// </summary>
    public enum DayChangeType
    {
        ShiftType = 0,             // Changed the shift type for day on an existing published shift
        Scheme = 1                 // Changed the scheme/day scheme for a day on an existing published shift
    }
}
