namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public enum EmployeeListingStatus
    {
        /// <summary>
        /// Relation of an employee to a shift in the overview; values 4 to 6 mark conflicts.
        /// </summary>
        OnlyInReserve = 0,          // Exists only in reserve lists, no interaction
        OnlyRequested = 1,          // Exists only as a shift request
        OnlyNotified = 2,           // Exists only as notification
        OnlyPublished = 3,          // Exists only as a published shift
        BreaksAml = 4,   // The day breaks AML rules for available days
        WorkingSameDayViaShiftType = 5, // The employee is working the same day (via same shifttype)
        WorkingSameDayViaScheme = 6     // The employee is working the same day (via same schedule/schedule per day)
    }
}
