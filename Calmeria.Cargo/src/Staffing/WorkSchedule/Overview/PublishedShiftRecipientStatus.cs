namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public enum PublishedShiftRecipientStatus
    {
        /// <summary>
        /// Recipient's relation to a published shift.
        /// </summary>
        Published = 0,              // Shift is already published
        Notified = 1,               // Notified for shift
        Requested = 2               // Requested shift       
    }
}
