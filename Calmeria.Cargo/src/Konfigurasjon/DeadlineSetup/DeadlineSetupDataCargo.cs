/*
 * Holds one dated entry of a deadline setup type: the selected date, the notifications for that
 * day and a period start and end. The period dates have private setters, so outside code sets them
 * only through the full constructor or SetCalculatedPeriodStartEnd. A DataId of -1 marks an entry
 * not yet stored.
 */
using System;
using System.Collections.Generic;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Konfigurasjon.DeadlineSetup
{
    [Serializable]
    public class DeadlineSetupDataCargo
    {
        public int TypeId { get; set; }

        public int DataId { get; set; }

        public DateTime SelectedDate { get; set; }

        public DateTime PeriodStartDate { get; private set; }

        public DateTime PeriodEndDate { get; private set; }

        public DateTimeInterval PeriodInterval
        {
            get
            {
                return new DateTimeInterval(this.PeriodStartDate, this.PeriodEndDate, false);
            }
        }

        public bool IsNew
        {
            get
            {
                return this.DataId == -1;
            }
        }

        public List<DeadlineSetupNotifItem> NotificationsOnDay { get; set; }

        public DeadlineSetupDataCargo() { }

        public DeadlineSetupDataCargo(int typeId, int dataId, DateTime selectedDate, DateTime periodStartDate, DateTime periodEndDate, List<DeadlineSetupNotifItem> notificationsOnDay)
        {
            this.TypeId = typeId;
            this.DataId = dataId;
            this.SelectedDate = selectedDate;
            this.PeriodStartDate = periodStartDate;
            this.PeriodEndDate = periodEndDate;
            this.NotificationsOnDay = notificationsOnDay;
        }

        /// <summary>
        /// Overwrites both period dates from the interval's Start and End; PeriodInterval then
        /// rebuilds an interval from them on each read.
        /// </summary>
        public void SetCalculatedPeriodStartEnd(DateTimeInterval interval)
        {
            this.PeriodStartDate = interval.Start;
            this.PeriodEndDate = interval.End;
        }
    }
}
