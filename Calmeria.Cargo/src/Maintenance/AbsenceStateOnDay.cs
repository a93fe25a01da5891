/*
 * Holds one absence as it applies to a given day: its name, percentage, date range, optional time
 * range and an all-day flag. The parameterless constructor leaves every property at its default,
 * and the other constructor assigns all seven values in argument order.
 */
using System;

namespace Calmeria.Cargo.Maintenance
{
    public class AbsenceStateOnDay
    {
        public string AbsenceName { get; set; }
        public double Percentage { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public DateTime? FromTime { get; set; }
        public DateTime? ToTime { get; set; }
        public bool IsAllDayAbsence { get; set; }

        public AbsenceStateOnDay()
        {
        }

        public AbsenceStateOnDay(string absenceName, double percentage, DateTime fromDate, DateTime toDate, DateTime? fromTime, DateTime? toTime, bool isAllDayAbsence)
        {
            AbsenceName = absenceName;
            Percentage = percentage;
            FromDate = fromDate;
            ToDate = toDate;
            FromTime = fromTime;
            ToTime = toTime;
            IsAllDayAbsence = isAllDayAbsence;
        }
    }
}
