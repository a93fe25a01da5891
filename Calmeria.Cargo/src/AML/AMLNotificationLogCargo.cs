/*
 * Mutable record of one AML notification: which employee and position, the violation type, when it
 * happened and when it was notified, whether the employee was told and how many managers were.
 * Unset dates start at a shared sentinel date.
 */
using SupportLibrary.SupportLib;
using System;

namespace Calmeria.Cargo.AML
{
    public class AMLNotificationLogCargo
    {
        public int Id { get; set; } = -1;
        public int EmployeeId { get; set; } = int.MinValue;
        public long PositionId { get; set; } = long.MinValue;
        public AMLViolationType ViolationType { get; set; }
        /// <summary>
        /// Taken from the local clock at construction time.
        /// </summary>
        public DateTime Created { get; set; } = DateTime.Now;
        public DateTime NotificationTimestamp { get; set; } = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        public DateTime ViolationTimeStamp { get; set; } = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        public DateTime ViolationDate { get; set; } = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        public DateTime NotificationSent { get; set; } = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        public bool EmployeeNotified { get; set; }
        public int ManagersNotifiedCount { get; set; }

        public AMLNotificationLogCargo()
        { }

        public override string ToString()
        {
            // The text uses ViolationTimeStamp, not ViolationDate.
            return $"{ViolationType} potential violation for employeeid:{EmployeeId} position:{PositionId} on {ViolationTimeStamp}.";
        }
    }
}
