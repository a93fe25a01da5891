/*
 * Combines separate date and time-of-day values into single in and out timestamps; a side missing
 * either its date or its time becomes null.
 */
using System;

namespace Calmeria.Cargo.AML
{
    /// <summary>
    /// Klasse til å ikke beholde DateTime objekter om null eller ikke null ved setting av In og Ut tider.
    /// </summary>
    [Serializable]
    public class InOutTimesCargo
    {
        public InOutTimesCargo(DateTime? inDate, DateTime? inTime, DateTime? outDate, DateTime? outTime)
        {
            if (inTime != null && inDate != null)
            {
                InTime = ConcatDateAndTime((DateTime)inDate, (DateTime)inTime);
            }
            else
            {
                InTime = null;
            }

            if (outTime != null && outDate != null)
            {
                OutTime = ConcatDateAndTime((DateTime)outDate, (DateTime)outTime);
            }
            else
            {
                OutTime = null;
            }
        }

        public DateTime? OutTime { get; set; }
        public DateTime? InTime { get; set; }

        /// <summary>
        /// Keeps only the date part of dato and adds the hour, minute and second of tid, so the
        /// date and milliseconds of tid are dropped. For example, a tid of 14:30:15.750 yields dato
        /// at 14:30:15.
        /// </summary>
        private static DateTime ConcatDateAndTime(DateTime dato, DateTime tid)
        {
            var tempDato = dato.Date;

            tempDato = tempDato.AddHours(tid.Hour);
            tempDato = tempDato.AddMinutes(tid.Minute);
            tempDato = tempDato.AddSeconds(tid.Second);

            return tempDato;
        }
    }
}
