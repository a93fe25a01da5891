/*
 * Serializable carriers for per-position contact and notification settings, and for lists of those
 * or of ShiftNotificationCargo entries bounded by a from date and a to date.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.ShiftPlan
{
    [Serializable]
    public class NotificationCargo
    {
        #region public properties

        public int EmployeeId { get; set; }
        public long PositionId { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public bool SendNotifsOnWorkDays { get; set; }
        public int DepartmentId { get; set; }
        public int DaysToGetMsgsFor { get; set; }
        public DateTime PositionEndDate { get; set; }
        public DateTime PositionStartDate { get; set; }
        /// <summary>
        /// Pairs of ints. The list has no initializer, so it stays null until assigned, as do the
        /// lists below.
        /// </summary>
        public List<KeyValuePair<int, int>> SkillKeyValuePairs { get; set; }

        #endregion
    }

    [Serializable]
    public class NotificationCargoListForDate
    {
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public List<NotificationCargo> NotificationCargos { get; set; }
    }

    /// <summary>
    /// Mirrors NotificationCargoListForDate but holds ShiftNotificationCargo entries.
    /// </summary>
    [Serializable]
    public class ShiftNotificationCargoListForDate
    {
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public List<ShiftNotificationCargo> ShiftNotificationCargos { get; set; }
    }
}
