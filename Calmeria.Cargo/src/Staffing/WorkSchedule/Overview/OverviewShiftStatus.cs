namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public enum OverviewShiftStatus
    {
        None = 0,                   // No special status
        /// <summary>
        /// Set for a shift with the reserve list on whose length is at most the full day length.
        /// </summary>
        WontBeReplaced = 1          // Shift won't be replaced anyway (Shift has reservelist activated and the shift length is equal or less than the full day length)
    }
}
