/*
 * Holds the criteria for selecting notifications. The id lists are get-only properties whose
 * contents are filled after construction, and the other members are plain switches and bounds. The
 * static helpers build common filters.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Notification
{
    public class NotificationFilter
    {
        public List<int> RecipientEmployeeIdFilter { get; } = new List<int>();
        public List<int> SenderEmployeeIdFilter { get; } = new List<int>();

        public List<string> RecipientBrukerIdFilter { get; } = new List<string>();
        public List<string> SenderBrukerIdFilter { get; } = new List<string>();

        public List<NotificationTypeEnum> NotificationTypes { get; set; } = new List<NotificationTypeEnum>();

        public bool IncludeDeleted { get; set; }
        public DateTime? MaxDate { get; set; }
        public DateTime? MinDate { get; set; }
        public bool UnreadOnly { get; set; }
        public NotificationPushStatus? Status { get; set; }
        public bool ShouldBePushedOnly { get; set; }
        /// <summary>
        /// Expired notifications are included unless this is turned off.
        /// </summary>
        public bool IncludeExpired { get; set; } = true;
        public List<string> Metadata { get; set; }

        /// <summary>
        /// Employee id wins over manager id: when both are given, only the employee filter is
        /// added, and with neither no recipient filter is added.
        /// </summary>
        public static NotificationFilter UnreadFilter(bool includeExpired, int? employeeId = null, string managerId = null)
        {
            NotificationFilter result = new NotificationFilter()
            {
                UnreadOnly = true,
                IncludeExpired = includeExpired
            };
            if (employeeId.HasValue)
            {
                result.RecipientEmployeeIdFilter.Add(employeeId.Value);
            }
            else if (!string.IsNullOrEmpty(managerId))
            {
                result.RecipientBrukerIdFilter.Add(managerId);
            }
            return result;
        }

        /// <summary>
        /// These are properties, so each read creates a new filter and changes to one never leak
        /// into another.
        /// </summary>
        public static NotificationFilter DefaultFilter => new NotificationFilter();
        public static NotificationFilter ShouldBePushedOnlyFilter => new NotificationFilter()
        {
            ShouldBePushedOnly = true
        };
    }
}
