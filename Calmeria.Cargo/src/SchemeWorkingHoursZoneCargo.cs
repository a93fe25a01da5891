/*
 * Builds one span from two CalculationTimesCargo entries, taking the start clock time and day from
 * the first and the end from the second. The unadjusted clock times are copied, and day numbers
 * are cast to CalculationFormDaysEnum without a range check; a null argument throws
 * NullReferenceException.
 */
using System;

namespace Calmeria.Cargo
{
    public class SchemeWorkingHoursZoneCargo
    {
        public SchemeWorkingHoursZoneCargo(CalculationTimesCargo workHoursStart, CalculationTimesCargo workHoursEnd)
        {
            this.StartTime = workHoursStart.CalculationTimeFromTime;
            this.EndTime = workHoursEnd.CalculationTimeFromTime;
            this.StartDay = (CalculationFormDaysEnum)workHoursStart.CalculationTimeDayNumber;
            this.EndDay = (CalculationFormDaysEnum)workHoursEnd.CalculationTimeDayNumber;
        }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public CalculationFormDaysEnum StartDay { get; set; }
        public CalculationFormDaysEnum EndDay { get; set; }
    }
}
