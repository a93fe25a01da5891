/*
 * Bundles a published shift with the employees to notify about it. The second constructor also
 * adds the replacement recipients the shift was published to.
 */
using System.Collections.Generic;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Cargo.Staffing.WorkSchedule.Replacement;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Notification
{
    public class PublishedShiftForNotification
    {
        // Allows for generic message construction
        public PublishedShiftForNotification(
            WorkScheduleOverviewPublishedShift publishedShift,
            List<NotificationModel> positionsToNotify)
        {
            // Both are stored by reference, so later changes the caller makes to the list show
            // here.
            PublishedShift = publishedShift;
            EmployeesToNotify = positionsToNotify;
        }

        public PublishedShiftForNotification(
            WorkScheduleOverviewPublishedShift publishedShift,
            List<NotificationModel> positionsToNotify,
            List<ReplacementModel> publishedToRecipients) : this(publishedShift, positionsToNotify)
        {
            // The shorter constructor leaves PublishedToRecipients null, so readers must handle
            // null as well as an empty list.
            PublishedToRecipients = publishedToRecipients;
        }

        public WorkScheduleOverviewPublishedShift PublishedShift { get; set; }

        public List<NotificationModel> EmployeesToNotify { get; set; }

        public List<ReplacementModel> PublishedToRecipients { get; set; }
    }
}
