/*
 * Pairs a shift id with the notification filters applied to it.
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule.Notification
{
    public class NotificationListingOptions
    {
        public long ShiftId { get; set; }

        public NotificationFilters Filters { get; set; }
    }
}
