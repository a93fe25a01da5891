/*
 * Carries one reserve entry for a Date, with optional FromDate and ToDate bounds.
 */
using System;

namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// When employees put themselves on multiple reserve clients are passing info on
    /// this object.
    /// </summary>
    public class ShiftReserve
    {
        public ShiftReserve() { }
        public ShiftReserve(DateTime date, DateTime? fromDate, DateTime? toDate)
        {
            Date = date;
            FromDate = fromDate;
            ToDate = toDate;
        }
        public DateTime Date { get; set; }

        public DateTime? FromDate { get; set; }

        public DateTime? ToDate { get; set; }

        /// <summary>
        /// Left out of JSON because it is derived from FromDate and ToDate.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ReserveState ReserveState
        {
            get
            {
                // A missing bound counts as the whole day, so FromDate set with a null ToDate
                // gives AllDay; the order of the bounds is not checked.
                if (!FromDate.HasValue || !ToDate.HasValue)
                {
                    return ReserveState.AllDay;
                }

                return ReserveState.PartDay;
            }
        }
    }
}
