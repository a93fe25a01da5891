using System;
using System.Collections.Generic;
using System.Linq;
using Itenso.TimePeriod;
using SupportLibrary.SupportLib;


namespace SupportLibrary.Helpers.CargoInterval;
/// <summary>
/// Result of a split: items to insert as new rows, and pairs of an existing item with the version
/// that replaces it.
/// </summary>
public class CargoIntervalSplitResult<T>
{
    public List<T> CargosToAdd { get; set; }
    public List<(T OriginalItem, T UpdatedItem)> CargosToUpdate { get; set; }

    public CargoIntervalSplitResult()
    {
        CargosToAdd = [];
        CargosToUpdate = [];
    }
    /// <summary>
    /// The first piece produced from an original replaces it; any later piece for the same original
    /// is added as a new item. Matching uses Equals, so reference equality unless the item type
    /// overrides it.
    /// </summary>
    public void AddItem(T originalItem, T updatedItem)
    {
        if (!CargosToUpdate.Any(x => x.OriginalItem.Equals(originalItem)))
        {
            CargosToUpdate.Add((originalItem, updatedItem));
        }
        else
        {
            CargosToAdd.Add(updatedItem);
        }
    }
}

/// <summary>
/// Cuts dated items against date intervals, either reassigning the overlapping part to another
/// position or removing the overlapping part.
/// </summary>
public static class CargoIntervalSplitter
{
    /// <summary>  Splits items, splitted by overlapping dates/intervals, and sets PositionId to target item.
    /// This is specially for when we pull cargos from other positions, and we set positionId to target position Id for only the part of the cargo that overlaps with
    /// dateInterval.</summary>
    /// <param name="intervals">Intervals resulting from the overlapping of the other position.</param>
    /// <param name="splittableItems">The cargo, we access it using the interface.</param>
    /// <param name="targetPositionId">The target position.</param>
    /// <returns>Returns a CargoIntervalSplitResult, where usually it will be cargosToAdd.add(updatedItem) or cargosToUpdate.add(originalItem, updatedItem).</returns>
    public static CargoIntervalSplitResult<IDateIntervalSplittable<T>> SplitItemsPerIntervalsForPosition<T>(List<DateTimeInterval> intervals, List<IDateIntervalSplittable<T>> splittableItems, long targetPositionId)
    {
        // Every interval is checked against what is left of every item, so an item overlapping two
        // intervals is handled once for each of them, and the second cuts only the pieces left
        // outside the first.
        CargoIntervalSplitResult<IDateIntervalSplittable<T>> splitResult = new();
        var piecesLeft = splittableItems.Select(x => (OriginalItem: x, Piece: x)).ToList();
        foreach (var dateInterval in intervals)
        {
            foreach (var (originalItem, item) in piecesLeft.ToList())
            {
                DateTime fromDate_extractedToVariableForDebug = item.FromDate;
                // An open-ended item is treated as running to the last representable date so the
                // overlap tests below can compare it.
                DateTime toDate_extractedToVariableForDebug = IsIntervalOpenEnded(item.FromDate, item.ToDate) ? DateTime.MaxValue.Date : item.ToDate;

                if (DateTimeHelper.DateIntervalsHaveOverlapInclusive(dateInterval, new(fromDate_extractedToVariableForDebug, toDate_extractedToVariableForDebug)))
                {
                    CargoIntervalSplitResult<IDateIntervalSplittable<T>> pieceResult = new();
                    // The whole item lies inside the interval, so it is cloned onto the target
                    // position instead of being cut.
                    if (item.FromDate >= dateInterval.Start && toDate_extractedToVariableForDebug <= dateInterval.End) //it completely enveloped by DateInterval
                    {
                        IDateIntervalSplittable<T> updatedItem = item.GetCloneOfCargoUsingPosition(item, targetPositionId);
                        pieceResult.CargosToUpdate.Add((item, updatedItem));
                    }
                    else
                    {
                        HandlePartialOverlapsForTargetPosition(dateInterval, item, fromDate_extractedToVariableForDebug, toDate_extractedToVariableForDebug, targetPositionId, pieceResult);
                    }
                    // The cut piece gives way to its own pieces; those outside the interval are
                    // left for the next intervals to cut.
                    splitResult.CargosToAdd.Remove(item);
                    piecesLeft.Remove((originalItem, item));
                    piecesLeft.AddRange(pieceResult.CargosToAdd.Select(x => (originalItem, x)));
                    pieceResult.CargosToUpdate.Select(x => x.UpdatedItem).Concat(pieceResult.CargosToAdd).ToList().ForEach(x => splitResult.AddItem(originalItem, x));
                }
            }
        }
        return splitResult;
    }
    /// <summary>
    /// Returns what is left of each item after all intervals are removed from it. An item fully
    /// covered by the intervals yields no pieces and gets no entry at all.
    /// </summary>
    public static CargoIntervalSplitResult<IDateIntervalSplittable<T>> SplitItemsByRemovingPartsOfIntervals<T>(List<DateTimeInterval> intervals, List<IDateIntervalSplittable<T>> splittableItems)
    {
        CargoIntervalSplitResult<IDateIntervalSplittable<T>> splitResult = new();

        foreach (var item in splittableItems)
        {
            var itemStarts = item.FromDate;
            // Inclusive end dates become exclusive by adding a day, e.g. an item ending 10 Mar
            // becomes the range up to 11 Mar 00:00.
            var itemEnds = IsIntervalOpenEnded(item.FromDate, item.ToDate) ? PublicConstants.DATETIME_MAXVALUE_FOR_WINTID() : item.ToDate.Date.AddDays(1);

            ListIntervalResultsAfterRemovingIntervalsFromItem(intervals, itemStarts, itemEnds)
                .ForEach(interval =>
                {
                    var updatedItem = item.GetCloneOfCargoWithinInterval(item, interval, null);
                    splitResult.AddItem(item, updatedItem);
                });
        }

        return splitResult;
    }
    /// <summary>
    /// Subtracts the intervals from one item range. Inputs are converted to exclusive ends and the
    /// results back to inclusive ends, e.g. removing 5–6 Mar from 1–10 Mar leaves 1–4 Mar and 7–10
    /// Mar.
    /// </summary>
    static List<DateTimeInterval> ListIntervalResultsAfterRemovingIntervalsFromItem(List<DateTimeInterval> intervals, DateTime itemStarts, DateTime itemEnds)
    {
        TimePeriodCollection allPeriodsInHaystack = new()
        {
            new TimeRange(itemStarts, itemEnds, false)
        };
        TimePeriodCollection needlesCollectionToRemove = new(intervals
            .Select(x => new TimeRange(x.Start, x.End.Date == DateTime.MaxValue.Date ? DateTime.MaxValue : x.End.Date.AddDays(1), false)));

        return new TimePeriodSubtractor<TimeRange>()
            .SubtractPeriods(allPeriodsInHaystack, needlesCollectionToRemove)
            .Select(x => new DateTimeInterval(x.Start, x.End.AddDays(-1), false))
            .ToList();
    }
    /// <summary>
    /// An end date equal to DateTime.MaxValue, equal to the shared minimum-value constant, or
    /// earlier than the start all count as "no end".
    /// </summary>
    static bool IsIntervalOpenEnded(DateTime fromDate, DateTime toDate) =>
        toDate == DateTime.MaxValue || toDate < fromDate || toDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
    /// <summary>
    /// The interval lies inside the item, so the parts before and after it are kept as separate
    /// pieces. The part after is skipped when the item has no end or ends exactly with the
    /// interval.
    /// </summary>
    static void HandleCompleteOverlap<T>(DateTimeInterval dateInterval, IDateIntervalSplittable<T> item, CargoIntervalSplitResult<IDateIntervalSplittable<T>> splitResult, bool isOpenEnded)
    {
        if (dateInterval.Start != item.FromDate)
        {
            //start
            IDateIntervalSplittable<T> outsideItemFromStart = item.GetCloneOfCargoOutsideIntervalFromEnd(item, dateInterval);
            splitResult.AddItem(item, outsideItemFromStart);
        }

        bool isIntervalEndAtItemEnd = dateInterval.End == item.ToDate;
        if (!isOpenEnded && !isIntervalEndAtItemEnd)
        {
            //end
            IDateIntervalSplittable<T> outsideItemFromEnd = item.GetCloneOfCargoOutsideIntervalFromStart(item, dateInterval);
            splitResult.AddItem(item, outsideItemFromEnd);
        }
    }
    static void HandleEndsWithinInterval<T>(DateTimeInterval dateInterval, IDateIntervalSplittable<T> item, CargoIntervalSplitResult<IDateIntervalSplittable<T>> splitResult)
    {
        //only end before
        IDateIntervalSplittable<T> outsideItemFromEnd = item.GetCloneOfCargoOutsideIntervalFromEnd(item, dateInterval);
        splitResult.AddItem(item, outsideItemFromEnd);
    }
    /// <summary>
    /// When the interval runs to the last date, nothing is left after it, so no remainder piece is
    /// created.
    /// </summary>
    static void HandleStartsWithinInterval<T>(DateTimeInterval dateInterval, IDateIntervalSplittable<T> item, CargoIntervalSplitResult<IDateIntervalSplittable<T>> splitResult, bool isOpenEnded)
    {
        if (isOpenEnded)
        {
            return;
        }
        //only start after
        IDateIntervalSplittable<T> outsideItemFromStart = item.GetCloneOfCargoOutsideIntervalFromStart(item, dateInterval);
        splitResult.AddItem(item, outsideItemFromStart);
    }
    /// <summary>
    /// The part inside the interval always goes to the target position first, so it is the piece
    /// that replaces the original. Any leftover pieces are then added as new items.
    /// </summary>
    static void HandlePartialOverlapsForTargetPosition<T>(DateTimeInterval dateInterval, IDateIntervalSplittable<T> item, DateTime itemStarts, DateTime itemEnds, long targetPositionId, CargoIntervalSplitResult<IDateIntervalSplittable<T>> splitResult)
    {
        IDateIntervalSplittable<T> targetItem = item.GetCloneOfCargoWithinInterval(item, dateInterval, targetPositionId);
        splitResult.AddItem(item, targetItem);

        bool overlapsCompletely = itemStarts <= dateInterval.Start && itemEnds >= dateInterval.End;
        bool overlapsAtStart = itemStarts < dateInterval.Start && itemEnds <= dateInterval.End;
        bool overlapsAtEnd = itemStarts >= dateInterval.Start && itemStarts <= dateInterval.End && itemEnds > dateInterval.End;

        // The interval counts as open-ended when its end falls on DateTime.MaxValue's date.
        bool isIntervalOpenEnded = dateInterval.End.Date == DateTime.MaxValue.Date;
        if (overlapsCompletely)
        {
            HandleCompleteOverlap(dateInterval, item, splitResult, isIntervalOpenEnded);
        }
        else if (overlapsAtStart)
        {
            HandleEndsWithinInterval(dateInterval, item, splitResult);
        }
        else if (overlapsAtEnd)
        {
            HandleStartsWithinInterval(dateInterval, item, splitResult, isIntervalOpenEnded);
        }
        else
        {
            // Reached only if none of the three overlap shapes match.
            throw new NotImplementedException();
        }
    }
}
