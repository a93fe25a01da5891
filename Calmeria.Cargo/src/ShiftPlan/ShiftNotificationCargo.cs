/*
 * Data for shift notifications sent by phone: one cargo per position holds the phone, a custom
 * message, accept and decline URLs, the schema number, the shift times and the notification type,
 * and a wrapper groups such cargos with per-date lists of position ids.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.ShiftPlan
{
    [Serializable()]
    public class PositionIdListOnDate
    {
        public DateTime Date { get; set; }

        /// <summary>
        /// Position ids that belong to the single Date of this entry.
        /// </summary>
        public List<long> PositionIdList { get; set; }
    }

    [Serializable()]
    public class ShiftNotificationDataForIntervals
    {
        public List<ShiftNotificationCargo> UniqueShiftNotificationCargos { get; set; }

        public List<PositionIdListOnDate> DateInfo { get; set; }
    }

    [Serializable()]
    public class ShiftNotificationCargo
    {
        public long PositionId { get; set; }

        public string Phone { get; set; }

        public string CustomMessage { get; set; }

        public string AcceptUrl { get; set; }

        public string DeclineUrl { get; set; }

        public int Mschema { get; set; }

        public DateTime ShiftStartTime { get; set; }

        public DateTime ShiftEndTime { get; set; }

        public ShiftSmsNotification Type { get; set; }
    }
}
