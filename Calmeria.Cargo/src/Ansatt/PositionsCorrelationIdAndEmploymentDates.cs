/*
 * Pairs a correlation id with start and end dates; Interval builds a new DateTimeInterval from
 * them on every read.
 */
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Ansatt
{
    public class PositionsCorrelationIdAndEmploymentDates
    {
        public string CorrelationId { get; set; }
        public DateTimeInterval Interval => new DateTimeInterval(StartDate, EndDate, false);
        public System.DateTime StartDate { get; set; }
        public System.DateTime EndDate { get; set; }
    }
}
