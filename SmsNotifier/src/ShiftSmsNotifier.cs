/*
 * Builds the SMS text for a shift notification and sends it through SmsSender's static Send, so
 * SmsSender must already hold a configuration (through Configure or IsConfigured) before
 * NotifyShift is called. NotifyShift checks the notification and its phone, then
 * ComposeMessageAndCustomMessage puts any custom message first and appends a resource-formatted
 * text chosen by the notification type.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.Resources;
using SupportLibrary.Extensions;
using System;

namespace SmsNotifier
{
    /// <summary>
    /// Notifier used to notify employees of a shift proposed by sms.
    /// </summary>
    public class ShiftSmsNotifier : IShiftNotifier
    {
        /// <summary>
        /// Indicates whether any sms notifier settings are available in the app settings.
        /// </summary>
        public static bool IsAvailableInAppSettings => SmsNotifierConfiguration.IsAvailableInAppSettings();

        /// <summary>
        /// Notify the employee that a shift has been planned via SMS
        /// </summary>
        public void NotifyShift(ShiftNotificationCargo notification)
        {
            if (notification == null)
            {
                throw new ArgumentNullException(nameof(notification));
            }

            if (String.IsNullOrWhiteSpace(notification.Phone))
            {
                throw new ArgumentException("Phone must be set.");
            }

            var phoneNumber = notification.Phone;
            var message = ComposeMessageAndCustomMessage(notification);

            SmsSender.Send(phoneNumber, message);
        }

        public string ComposeMessageAndCustomMessage(ShiftNotificationCargo notification)
        {
            string message = "";

            // The trimmed value is written back onto the caller's notification, turning a null
            // custom message into an empty string.
            notification.CustomMessage = notification.CustomMessage?.Trim() ?? "";

            // A whitespace-only custom message trims to empty, so neither it nor the blank-line
            // separator is added.
            if (notification.CustomMessage.Length > 0)
            {
                message += notification.CustomMessage;
                message += "\n\n";
            }

            // Only the start carries a date; the end contributes its time of day alone, so a shift
            // ending after midnight shows just the start date.
            var day = notification.ShiftStartTime.ToShortDateTimeString() + " - " + notification.ShiftEndTime.ToShortTimeString();

            // A type not listed here adds nothing, leaving the message as the custom text alone or
            // empty.
            switch (notification.Type)
            {
                case ShiftSmsNotification.AvailableShift:
                    message += String.Format(WinTid.WinTid_ShiftPlan_NotificationSmsMessage, day, notification.AcceptUrl, notification.DeclineUrl);
                    break;
                case ShiftSmsNotification.OptIn:
                    message += String.Format(WinTid.WinTid_ShiftPlan_NotificationSmsMessageOptIn, day, notification.AcceptUrl);
                    break;
                case ShiftSmsNotification.Assigned:
                    message += String.Format(WinTid.WinTid_ShiftPlan_YouHaveBeenAssigned, day);
                    break;
                case ShiftSmsNotification.Removed:
                    message += String.Format(WinTid.WinTid_ShiftPlan_YouHaveBeenRemoved, day);
                    break;
                case ShiftSmsNotification.AvailableShiftsInInterval:
                    // Shows the start and end dates only, marking a span of days rather than one
                    // shift's times.
                    message += String.Format(WinTid.WinTid_ShiftPlan_AvailableShiftsInInterval, notification.ShiftStartTime.Date.ToShortDateString(), notification.ShiftEndTime.Date.ToShortDateString(), notification.AcceptUrl);
                    break;
            }

            return message;
        }
    }
}
