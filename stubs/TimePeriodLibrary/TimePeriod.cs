// Stand-in for the TimePeriodLibrary package (Itenso.TimePeriod, not served by any registry),
// written from this code's callers: time ranges, collections of them, and combining, subtracting
// and intersecting such collections.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Itenso.TimePeriod
{
    /// <summary>
    /// A span of time from Start to End.
    /// </summary>
    public interface ITimePeriod
    {
        DateTime Start { get; }
        DateTime End { get; }
        TimeSpan Duration { get; }
        bool IsReadOnly { get; }

        /// <summary>Same start and same end.</summary>
        bool IsSamePeriod(ITimePeriod test);

        /// <summary>The periods share more than a boundary moment.</summary>
        bool OverlapsWith(ITimePeriod test);

        /// <summary>The periods overlap or touch at a boundary.</summary>
        bool IntersectsWith(ITimePeriod test);
    }

    /// <summary>
    /// A time period with a start and an end. When the end given comes before the start, the two
    /// are swapped, so Start is never after End.
    /// </summary>
    public class TimeRange : ITimePeriod
    {
        private DateTime _start;
        private DateTime _end;

        public TimeRange() : this(DateTime.MinValue, DateTime.MaxValue, false)
        {
        }

        public TimeRange(DateTime start, DateTime end) : this(start, end, false)
        {
        }

        public TimeRange(DateTime start, DateTime end, bool isReadOnly)
        {
            Setup(start, end);
            IsReadOnly = isReadOnly;
        }

        /// <summary>
        /// A negative duration gives the range that ends at start.
        /// </summary>
        public TimeRange(DateTime start, TimeSpan duration) : this(start, duration, false)
        {
        }

        public TimeRange(DateTime start, TimeSpan duration, bool isReadOnly)
            : this(start, start.Add(duration), isReadOnly)
        {
        }

        public bool IsReadOnly { get; }

        public DateTime Start
        {
            get { return _start; }
        }

        public DateTime End
        {
            get { return _end; }
        }

        public TimeSpan Duration
        {
            get { return _end - _start; }
        }

        /// <summary>
        /// Sets both ends at once; a read-only range cannot be changed.
        /// </summary>
        public void Setup(DateTime newStart, DateTime newEnd)
        {
            if (IsReadOnly)
            {
                throw new NotSupportedException("TimeRange is read-only");
            }
            if (newEnd < newStart)
            {
                _start = newEnd;
                _end = newStart;
            }
            else
            {
                _start = newStart;
                _end = newEnd;
            }
        }

        public bool IsSamePeriod(ITimePeriod test)
        {
            return test != null && _start == test.Start && _end == test.End;
        }

        public bool OverlapsWith(ITimePeriod test)
        {
            return test != null && _start < test.End && test.Start < _end;
        }

        public bool IntersectsWith(ITimePeriod test)
        {
            return test != null && _start <= test.End && test.Start <= _end;
        }

        public override string ToString()
        {
            return _start + " - " + _end;
        }
    }

    /// <summary>
    /// A list of time periods.
    /// </summary>
    public interface ITimePeriodCollection : IList<ITimePeriod>
    {
        void AddAll(IEnumerable<ITimePeriod> periods);

        /// <summary>Any two periods in the list overlap.</summary>
        bool HasOverlaps();
    }

    public class TimePeriodCollection : ITimePeriodCollection
    {
        private readonly List<ITimePeriod> _periods = new List<ITimePeriod>();

        public TimePeriodCollection()
        {
        }

        public TimePeriodCollection(IEnumerable<ITimePeriod> periods)
        {
            AddAll(periods);
        }

        public int Count => _periods.Count;

        public bool IsReadOnly => false;

        public ITimePeriod this[int index]
        {
            get => _periods[index];
            set => _periods[index] = value ?? throw new ArgumentNullException(nameof(value));
        }

        public void Add(ITimePeriod item)
        {
            _periods.Add(item ?? throw new ArgumentNullException(nameof(item)));
        }

        public void AddAll(IEnumerable<ITimePeriod> periods)
        {
            if (periods == null)
            {
                throw new ArgumentNullException(nameof(periods));
            }
            foreach (var period in periods)
            {
                Add(period);
            }
        }

        public bool HasOverlaps()
        {
            for (int i = 0; i < _periods.Count; i++)
            {
                for (int j = i + 1; j < _periods.Count; j++)
                {
                    if (_periods[i].OverlapsWith(_periods[j]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void Clear() => _periods.Clear();
        public bool Contains(ITimePeriod item) => _periods.Contains(item);
        public void CopyTo(ITimePeriod[] array, int arrayIndex) => _periods.CopyTo(array, arrayIndex);
        public int IndexOf(ITimePeriod item) => _periods.IndexOf(item);
        public void Insert(int index, ITimePeriod item) => _periods.Insert(index, item ?? throw new ArgumentNullException(nameof(item)));
        public bool Remove(ITimePeriod item) => _periods.Remove(item);
        public void RemoveAt(int index) => _periods.RemoveAt(index);
        public IEnumerator<ITimePeriod> GetEnumerator() => _periods.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Shared work of the combiner, subtractor and intersector: sorting and merging periods, and
    /// building result periods of type T.
    /// </summary>
    internal static class PeriodMath
    {
        internal static ITimePeriod Create<T>(DateTime start, DateTime end) where T : TimeRange, new()
        {
            var period = new T();
            period.Setup(start, end);
            return period;
        }

        /// <summary>
        /// Sorted by start; periods that overlap or touch are joined into one.
        /// </summary>
        internal static List<(DateTime Start, DateTime End)> Merge(IEnumerable<ITimePeriod> periods)
        {
            var merged = new List<(DateTime Start, DateTime End)>();
            foreach (var period in periods.OrderBy(p => p.Start).ThenBy(p => p.End))
            {
                if (merged.Count > 0 && period.Start <= merged[merged.Count - 1].End)
                {
                    var last = merged[merged.Count - 1];
                    if (period.End > last.End)
                    {
                        merged[merged.Count - 1] = (last.Start, period.End);
                    }
                }
                else
                {
                    merged.Add((period.Start, period.End));
                }
            }
            return merged;
        }

        internal static ITimePeriodCollection ToCollection<T>(IEnumerable<(DateTime Start, DateTime End)> ranges) where T : TimeRange, new()
        {
            var result = new TimePeriodCollection();
            foreach (var range in ranges)
            {
                result.Add(Create<T>(range.Start, range.End));
            }
            return result;
        }
    }

    /// <summary>
    /// Joins the periods that overlap or touch.
    /// </summary>
    public class TimePeriodCombiner<T> where T : TimeRange, new()
    {
        public ITimePeriodCollection CombinePeriods(IEnumerable<ITimePeriod> periods)
        {
            if (periods == null)
            {
                throw new ArgumentNullException(nameof(periods));
            }
            return PeriodMath.ToCollection<T>(PeriodMath.Merge(periods));
        }
    }

    /// <summary>
    /// What is left of the source periods after the subtracting periods are taken out of them.
    /// </summary>
    public class TimePeriodSubtractor<T> where T : TimeRange, new()
    {
        /// <summary>
        /// With combinePeriods the source periods are joined first, so the result holds no
        /// overlapping pieces; without it each source period is cut on its own. Pieces of no
        /// length are left out.
        /// </summary>
        public ITimePeriodCollection SubtractPeriods(IEnumerable<ITimePeriod> sourcePeriods, IEnumerable<ITimePeriod> subtractingPeriods, bool combinePeriods = true)
        {
            if (sourcePeriods == null)
            {
                throw new ArgumentNullException(nameof(sourcePeriods));
            }
            if (subtractingPeriods == null)
            {
                throw new ArgumentNullException(nameof(subtractingPeriods));
            }
            var sources = combinePeriods
                ? PeriodMath.Merge(sourcePeriods)
                : sourcePeriods.Select(p => (p.Start, p.End)).ToList();
            var holes = PeriodMath.Merge(subtractingPeriods);

            var result = new List<(DateTime Start, DateTime End)>();
            foreach (var source in sources)
            {
                var pieceStart = source.Start;
                foreach (var hole in holes)
                {
                    if (hole.End <= pieceStart || hole.Start >= source.End)
                    {
                        continue;
                    }
                    if (hole.Start > pieceStart)
                    {
                        result.Add((pieceStart, hole.Start));
                    }
                    if (hole.End > pieceStart)
                    {
                        pieceStart = hole.End;
                    }
                }
                if (pieceStart < source.End)
                {
                    result.Add((pieceStart, source.End));
                }
            }
            return PeriodMath.ToCollection<T>(result);
        }
    }

    /// <summary>
    /// The time covered by at least two of the periods.
    /// </summary>
    public class TimePeriodIntersector<T> where T : TimeRange, new()
    {
        /// <summary>
        /// With combinePeriods, intersections that overlap or touch are joined into one.
        /// </summary>
        public ITimePeriodCollection IntersectPeriods(IEnumerable<ITimePeriod> periods, bool combinePeriods = true)
        {
            if (periods == null)
            {
                throw new ArgumentNullException(nameof(periods));
            }
            // Sweep over the start and end moments, counting how many periods are open; ends sort
            // before starts at the same moment, so periods that only touch do not intersect.
            var moments = periods
                .SelectMany(p => new[] { (Moment: p.Start, Delta: 1), (Moment: p.End, Delta: -1) })
                .OrderBy(m => m.Moment).ThenBy(m => m.Delta)
                .ToList();

            var pieces = new List<(DateTime Start, DateTime End)>();
            int open = 0;
            DateTime pieceStart = DateTime.MinValue;
            foreach (var moment in moments)
            {
                int before = open;
                open += moment.Delta;
                if (before < 2 && open >= 2)
                {
                    pieceStart = moment.Moment;
                }
                else if (before >= 2 && open < 2 && moment.Moment > pieceStart)
                {
                    pieces.Add((pieceStart, moment.Moment));
                }
            }
            var result = combinePeriods ? PeriodMath.Merge(pieces.Select(p => (ITimePeriod)new TimeRange(p.Start, p.End))) : pieces;
            return PeriodMath.ToCollection<T>(result);
        }
    }
}
