/*
 * Holds one employee's notification setting: its type, a day count and a workday flag. Every
 * setter raises IsChanged only when the new value differs from the stored one, so callers can see
 * edits made after construction. EmployeeNotificationTypes supplies the type string that is shown.
 */
using System;
using System.Xml.Serialization;

namespace Calmeria.Cargo.Ansatt
{
    [Serializable]
    public class EmployeeNotificationCargo
    {
        private string _notificationType;
        private int _employeeId;
        private int _numberOfDaysToGetMsgsFor;
        private bool _sendNotifsOnWorkDays;
        /// <summary>
        /// Starts at -1, so an object made with the parameterless constructor reports Id -1 until
        /// one is set.
        /// </summary>
        private int _id = -1;

        public EmployeeNotificationCargo() { }

        /// <summary>
        /// Writes the fields directly and bypasses the setters, so IsChanged stays false after
        /// construction.
        /// </summary>
        public EmployeeNotificationCargo(int id, int employeeId, string notificationType, int numberOfDaysToGetMsgsFor, bool sendWorkdayNotifs) {
            _id = id;
            _employeeId = employeeId;
            _notificationType = notificationType;
            _numberOfDaysToGetMsgsFor = numberOfDaysToGetMsgsFor;
            _sendNotifsOnWorkDays = sendWorkdayNotifs;
        }

        public int Id {
            get { return _id; }
            set {
                // Setting the same value, such as Id 5 to 5, returns early and leaves IsChanged
                // untouched.
                if (value == _id)
                    return;
                _id = value;
                IsChanged = true;
            }
        }
        public int EmployeeId {
            get { return _employeeId; }
            set {
                if (value == _employeeId)
                    return;
                _employeeId = value;
                IsChanged = true;
            }
        }
        public int NumberOfDaysToGetMsgsFor
        {
            get { return _numberOfDaysToGetMsgsFor; }
            set {
                if (value == _numberOfDaysToGetMsgsFor)
                    return;
                _numberOfDaysToGetMsgsFor = value;
                IsChanged = true;
            }
        }
        public bool SendNotifsOnWorkDays {
            get { return _sendNotifsOnWorkDays; }
            set {
                if (value == _sendNotifsOnWorkDays)
                    return;
                _sendNotifsOnWorkDays = value;
                IsChanged = true;
            }
        }
        public string NotificationType {
            get { return _notificationType; }
            set {
                // String == compares text, so an equal string, or null replaced by null, is not
                // treated as a change.
                if (value == _notificationType)
                    return;
                _notificationType = value;
                IsChanged = true;
            }
        }
        /// <summary>
        /// Nothing here clears this flag; once a setter raises it, it stays true until a caller
        /// sets it false.
        /// </summary>
        public bool IsChanged { get; set; }
    }

    [Serializable]
    public static class EmployeeNotificationTypes
    {
        public static string SMSOnPublishedShift { get { return "sms_on_published_shift"; } }
    }
}
