/*
 * Groups deadline reminders by recipient and describes each reminder. The user-keyed holder keeps
 * a flat list, while the employee-keyed holder splits reminders by position id. Each reminder has
 * one Type that decides whether it is sent as email, as a notification or both, and EmailData and
 * NotifData build fresh delivery views from the shared Content on each read. The ForEmail and
 * ForNotif factories each create a single-channel reminder, so neither of them yields Type All.
 */
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Konfigurasjon.DeadlineSetup
{
    [Serializable]
    public class BrukerEmailReminders
    {
        public string BrukerId { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// List with all reminders for this user, according to belonging position and employee.
        /// </summary>
        public List<DeadlineReminderData> Reminders { get; set; }
    }

    [Serializable]
    public class EmployeeEmailReminders
    {
        public int EmployeeId { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Dictionary with position id as key and a list of all reminders for the position and employee.
        /// </summary>
        public Dictionary<long, List<DeadlineReminderData>> PositionReminders { get; set; }
    }

    [Serializable]
    public class DeadlineReminderData
    {
        public DeadlineReminderType Type { get; set; }

        /// <summary>
        /// True for Email and for All, so a reminder of type All counts as an email reminder too.
        /// </summary>
        public bool IsEmail
        {
            get { return Type == DeadlineReminderType.Email || Type == DeadlineReminderType.All; }
        }

        public bool IsNotif
        {
            get { return Type == DeadlineReminderType.Notification || Type == DeadlineReminderType.All; }
        }

        /// <summary>
        /// Returns null when IsEmail is false, as for a Notification-only reminder. Otherwise it
        /// builds a new object on every read, so edits to the returned object do not reach this
        /// reminder.
        /// </summary>
        public DeadlineReminderDataForEmail EmailData
        {
            get
            {
                if (!IsEmail)
                {
                    return null;
                }
                return new DeadlineReminderDataForEmail() { Content = Content, Subject = Subject };
            }
        }

        /// <summary>
        /// Same pattern as EmailData: null unless IsNotif, otherwise a fresh copy of Content and
        /// Category on each read; Subject is not carried over.
        /// </summary>
        public DeadlineReminderDataForNotification NotifData
        {
            get
            {
                if (!IsNotif)
                {
                    return null;
                }
                return new DeadlineReminderDataForNotification() { Content = Content, Category = Category };
            }
        }

        public string Content { get; set; }

        public NotificationCategory Category { get; set; }

        public string Subject { get; set; }

        public DateTime PeriodStart { get; set; }

        public DateTime PeriodEnd { get; set; }

        /// <summary>
        /// Rebuilt from PeriodStart and PeriodEnd on every read, so it always matches the current
        /// dates.
        /// </summary>
        public DateTimeInterval PeriodInterval
        {
            get
            {
                return new DateTimeInterval(this.PeriodStart, this.PeriodEnd, false);
            }
        }

        public DateTime ApprovalDeadline { get; set; }

        public DeadlineNotifType NotificationType { get; set; }

        /// <summary>
        /// Sets Type to Email only, so NotifData returns null; the category is still stored
        /// although EmailData does not carry it.
        /// </summary>
        public static DeadlineReminderData ForEmail(DateTime deadlineDate, DateTime periodStart, DateTime periodEnd, string content, string subject, DeadlineNotifType notifType, NotificationCategory category)
        {
            return new DeadlineReminderData()
            {
                PeriodStart = periodStart,
                PeriodEnd = periodEnd,
                NotificationType = notifType,
                ApprovalDeadline = deadlineDate,

                Content = content,
                Subject = subject,
                Type = DeadlineReminderType.Email,
                Category = category
            };
        }

        /// <summary>
        /// Sets Type to Notification only and leaves Subject null, so EmailData returns null for
        /// this reminder.
        /// </summary>
        public static DeadlineReminderData ForNotif(DateTime deadlineDate, DateTime periodStart, DateTime periodEnd, string content, DeadlineNotifType notifType, NotificationCategory category)
        {
            return new DeadlineReminderData()
            {
                PeriodStart = periodStart,
                PeriodEnd = periodEnd,
                NotificationType = notifType,
                ApprovalDeadline = deadlineDate,

                Content = content,
                Type = DeadlineReminderType.Notification,
                Category = category
            };
        }
    }

    [Serializable]
    public class DeadlineReminderDataForNotification
    {
        public string Content { get; set; }

        public NotificationCategory Category { get; set; }
    }

    [Serializable]
    public class DeadlineReminderDataForEmail
    {
        public string Subject { get; set; }

        public string Content { get; set; }
    }
}
