using System;
using SupportLibrary.SupportLib;

namespace SupportLibrary.Helpers.CargoInterval
{
    /// <summary>
    /// A dated cargo that CargoIntervalSplitter can cut against date intervals. Each clone method
    /// returns a copy of the given cargo for one piece.
    /// </summary>
    public interface IDateIntervalSplittable<T>
    {
        DateTime FromDate { get; }

        DateTime ToDate { get; }

        /// <summary>The end date, with an open end given as DateTime.MaxValue.Date.</summary>
        DateTime SanitizedToDate { get; }

        /// <summary>The whole cargo moved to another position.</summary>
        IDateIntervalSplittable<T> GetCloneOfCargoUsingPosition(IDateIntervalSplittable<T> cargo, long positionId);

        /// <summary>The part of the cargo after the interval.</summary>
        IDateIntervalSplittable<T> GetCloneOfCargoOutsideIntervalFromStart(IDateIntervalSplittable<T> cargo, DateTimeInterval interval);

        /// <summary>The part of the cargo before the interval.</summary>
        IDateIntervalSplittable<T> GetCloneOfCargoOutsideIntervalFromEnd(IDateIntervalSplittable<T> cargo, DateTimeInterval interval);

        /// <summary>The part of the cargo inside the interval, moved to positionId when one is given.</summary>
        IDateIntervalSplittable<T> GetCloneOfCargoWithinInterval(IDateIntervalSplittable<T> cargo, DateTimeInterval interval, long? positionId = null);
    }
}
