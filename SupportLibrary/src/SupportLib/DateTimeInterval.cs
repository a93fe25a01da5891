using System;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;

namespace SupportLibrary.SupportLib
{
    /// <summary>
    /// A mutable struct: changing Start or End on a copy, such as a list element, leaves the
    /// original unchanged.
    /// </summary>
    [Serializable]
    public struct DateTimeInterval
    {
        private DateTime _start;
        private DateTime _end;
        private bool _isOpenEnded;

        public DateTimeInterval(DateTime start, DateTime end, bool isOpenEnded = false)
        {
            _start = start;
            _end = end;
            _isOpenEnded = isOpenEnded;
        }

        /// <summary>
        /// Create a DateTimeInterval indicating a start and endtime where noOfDays are included in this interval.
        ///
        /// This is probably not so useful for intervals in the future, unless of course you are a time traveler !!!! ;)
        /// </summary>
        /// <param name="dato">DateTime used as a known date for the specified interval.</param>
        /// <param name="noOfDays">Positive integer represents days forward in the interval, Negative integer represents days backward in the interval.</param>
        public DateTimeInterval(DateTime dato, int noOfDays, bool isOpenEnded = false)
        {
            // A negative count puts dato at the end, so Start <= End always holds; for example,
            // dato 10 Jan with -3 gives 7 Jan to 10 Jan.
            if (noOfDays < 0)
            {
                _end = dato;
                _start = dato.AddDays(noOfDays);
            }
            else
            {
                _start = dato;
                _end = dato.AddDays(noOfDays);
            }
            _isOpenEnded = isOpenEnded;
        }

        public DateTime Start
        {
            get { return _start; }
            set { _start = value; }
        }

        public DateTime End
        {
            get { return _end; }
            set { _end = value; }
        }

        public bool IsOpenEnded
        {
            get { return _isOpenEnded; }
            set { _isOpenEnded = value; }
        }

        /// <summary>
        /// Sjekker om en gitt dato finnes i intervallet (end<=>start)=true, ellers false.
        /// </summary>
        /// <param name="dato">Datoen som skal sjekkes.<param>
        public bool FinnesIIntervall(DateTime dato)
        {
            // Inclusive at both ends and compares full ticks, so an End at midnight leaves out
            // later times on that day.
            return ((dato.CompareTo(_start) >= 0) &&
                    (dato.CompareTo(_end) <= 0));
        }

        /// <summary>
        /// The date lies between Start and End, both included.
        /// </summary>
        public bool DateExistsInsideIntervalInclusive(DateTime date)
        {
            return DateTimeHelper.DateExistsInsideIntervalInclusive(this, date);
        }

        /// <summary>
        /// The intervals share at least one moment; intervals that only touch overlap.
        /// </summary>
        public bool DateIntervalsHaveOverlapInclusive(DateTimeInterval interval)
        {
            return DateTimeHelper.DateIntervalsHaveOverlapInclusive(this, interval);
        }

        public bool IsSame(DateTimeInterval interval)
        {
            // Ignores IsOpenEnded.
            return _start == interval.Start && _end == interval.End;
        }

        public override string ToString()
        {
            return Start.ToShortDateTimeString() + " - " + End.ToShortDateTimeString();
        }

        public int DurationDaysIncludingStartAndEnd
        {
            // Counts whole days plus one; 1 Jan 08:00 to 3 Jan 07:00 is 1 day 23 hours, giving 2
            // and not 3.
            get { return (_end - _start).Days + 1; }
        }

        public bool EndDateIsOpenEnded
        {
            get
            {
                // Compares only the year with the application's maximum date, unlike IsOpenEnded,
                // which is a stored flag.
                return _end.Year >= PublicConstants.DATETIME_MAXVALUE_FOR_WINTID().Year;
            }
        }
    }
}
