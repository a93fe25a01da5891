/*
 * Builds reminder overview entries for one deadline type from raw deadline reminder data, and
 * gives the date window used to fetch calculated days. Reminder data first goes through a
 * combining step that groups entries by approval deadline and merges matched email and
 * notification pairs into one All entry. Each remaining entry then gets a localized label made
 * from the deadline name, the short date and the channel name, and overviews whose labels repeat
 * are dropped. Dates follow the current culture's short date pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DataAccess;
using Newtonsoft.Json;
using Calmeria.Cargo;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Konfigurasjon.DeadlineSetup;
using Calmeria.Cargo.Reminders;
using Calmeria.Cargo.Services;
using Calmeria.Resources;
using SupportLibrary;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Microsoft.Extensions.Configuration;
using System.ServiceModel;
using System.Collections.Concurrent;

namespace Calmeria.Service.Reminders
{
    public partial class ReminderService : AbstractService
    {
        /// <summary>
        /// One static logger, shared by every instance of this partial class.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ReminderService));

        /// <summary>
        /// Overviews come out in the order the combining step returns them, with one overview per
        /// combined reminder before labels are deduplicated.
        /// </summary>
        private List<ReminderOverview> ListReminderOverviewsFromReminderData(List<DeadlineReminderData> reminders, DeadlineType deadlineType)
        {
            var list = new List<ReminderOverview>();

            foreach (var reminder in ListCombinedReminderDataFromEmailAndNotifDifferences(reminders))
            {
                var label =
                    GetReminderOverviewLabel(deadlineType, reminder.NotificationType, reminder.ApprovalDeadline, reminder.Type);
                var reminderOverview = new ReminderOverview()
                {
                    Date = reminder.ApprovalDeadline,
                    DeadlineType = deadlineType,
                    Label = label,
                    ReminderType = reminder.Type
                };
                list.Add(reminderOverview);
            }

            // Only the first overview for each label text survives, so entries that would display
            // the same text appear once. Empty labels from unrecognized notification types also
            // collapse into one entry here.
            list = (list.DistinctBy(x => x.Label)).ToList();

            return list;
        }

        /// <summary>
        /// Entries stay in input order within each date. An entry without a partner is added as the
        /// same object, while a matched entry is copied so that Type can be set on the copy rather
        /// than on the input entry.
        /// </summary>
        private List<DeadlineReminderData> ListCombinedReminderDataFromEmailAndNotifDifferences(List<DeadlineReminderData> reminders)
        {
            var list = new List<DeadlineReminderData>();
            var groupedData = reminders.GroupBy(x => x.ApprovalDeadline).ToList();
            foreach (var dataPerDate in groupedData)
            {
                foreach (var reminder in dataPerDate)
                {
                    // A reminder counts as combined when another entry on the same date has the
                    // same notification type and the opposite channel (its IsNotif equals this
                    // one's IsEmail); both partners then produce an All copy.
                    if (dataPerDate.Where(x => x.NotificationType == reminder.NotificationType &&
                                                   x != reminder && x.IsNotif == reminder.IsEmail).ToList().Count > 0)
                    {
                        // Example: on one date an email entry (IsEmail true, IsNotif false) and a
                        // notification entry (IsNotif true, IsEmail false) both use
                        // DaysBeforeDeadline. For the email entry, the partner's IsNotif (true)
                        // equals its IsEmail (true). For the notification entry, the partner's
                        // IsNotif (false) equals its IsEmail (false). So both become All copies.
                        var reminderCopy = reminder.DeepCopy();
                        reminderCopy.Type = DeadlineReminderType.All;
                        list.Add(reminderCopy);
                    }
                    else
                    {
                        list.Add(reminder);
                    }
                }
            }

            // Both halves of a matched pair yield an identical All entry, and this keeps
            // only the first per date, notification type and reminder type.
            list = list.DistinctBy(x => new { x.ApprovalDeadline, x.NotificationType, x.Type }).ToList();

            return list;
        }

        /// <summary>
        /// Returns an empty string when notificationType is none of the three handled cases. Each
        /// format receives the deadline name, then the short date, then the channel name in
        /// parentheses.
        /// </summary>
        private string GetReminderOverviewLabel(DeadlineType deadlineType,
            DeadlineNotifType notificationType, DateTime deadlineDate, DeadlineReminderType reminderType)
        {
            var label = "";
            var deadlineName = GetDeadlineNameForType(deadlineType);
            var reminderName = GetDeadlineReminderTypeName(reminderType);
            reminderName = "(" + reminderName + ")";
            var shortDate = deadlineDate.ToShortDateString();

            switch (notificationType)
            {
                case DeadlineNotifType.DaysBeforeDeadline:
                    label = string.Format(WinTid.ReminderAForXDeadlineOnYDate, deadlineName, shortDate, reminderName);
                    break;
                case DeadlineNotifType.DaysAfterDeadline:
                    label = string.Format(WinTid.WarningForXDeadlineOnYDate, deadlineName, shortDate, reminderName);
                    break;
                case DeadlineNotifType.DaysAfterDeadlineRepeating:
                    label = string.Format(WinTid.RepeatingWarningForXDeadlineOnYDate, deadlineName, shortDate, reminderName);
                    break;
            }

            return label;
        }

        /// <summary>
        /// An All reminder is named by joining the email and notification words through the XAndY
        /// format. Any other unlisted value throws, and the exception reaches the label and
        /// overview callers.
        /// </summary>
        private string GetDeadlineReminderTypeName(DeadlineReminderType type)
        {
            switch (type)
            {
                case DeadlineReminderType.All:
                    return string.Format(WinTid.XAndY, WinTid.Wintid_Generell_Email.ToLowerInvariant(), WinTid.Notification.ToLowerInvariant());
                case DeadlineReminderType.Notification:
                    return WinTid.Notification.ToLowerInvariant();
                case DeadlineReminderType.Email:
                    return WinTid.Email.ToLowerInvariant();
            }

            throw new ArgumentOutOfRangeException(nameof(type));
        }

        /// <summary>
        /// Every deadline type except EmployeeApproval gets the manager approval name.
        /// </summary>
        private string GetDeadlineNameForType(DeadlineType type)
        {
            if (type == DeadlineType.EmployeeApproval)
            {
                return WinTid.EmployeeApproval.ToLowerInvariant();
            }

            return WinTid.ManagerApproval.ToLowerInvariant();
        }

        private DateTimeInterval GetEntirePeriodForCalculatedDays(DateTime today)
        {
            //method used for getting regsitrations or leaves (calculated days) that are from previous periods, current period or the next period
            var monthSubstract = today.AddMonths(-3);
            // Example: for today 15 May, three months back is 15 February, so the window starts on
            // 1 February.
            var startOfThreeMonthsAgo = new DateTime(monthSubstract.Year, monthSubstract.Month, 1);
            var monthAddOne = today.AddMonths(1);
            var startOfNextPeriodMonth = new DateTime(monthAddOne.Year, monthAddOne.Month, 1);
            var monthAddThree = startOfNextPeriodMonth.AddMonths(1);
            // One day before the first of the month after next. For today 15 May this is 30 June,
            // so the window is 1 February to 30 June.
            var endOfNextPeriodMonth = monthAddThree.AddDays(-1);
            return new DateTimeInterval(startOfThreeMonthsAgo, endOfNextPeriodMonth, false);
        }
    }
}
