/*
 * Extends Itenso.TimePeriod types with a first-day helper and an overlap test that is stricter
 * than the library's own HasOverlaps.
 */
using System;
using System.Linq;
using Itenso.TimePeriod;

namespace SupportLibrary.Extensions
{
    public static class TimePeriodExtensions
    {
        public static DateTime FirstDateInPeriod(this ITimePeriod timePeriod)
        {
            // Returns the day after Start, not Start itself.
            return timePeriod.Start.AddDays(1);
        }

        public static bool HasOverlapsInclusive(this TimePeriodCollection timePeriods)
        {
            if (timePeriods.HasOverlaps())
            {
                return true;
            }

            var periods = timePeriods.ToArray();

            for (var i = 0; i < periods.Length; i++)
            {
                var outerPeriod = periods[i];
                // Catches pairs that intersect without overlapping, such as one period ending
                // exactly where another starts. IsSamePeriod keeps a period from being matched
                // against itself.
                var anyIntersecting = timePeriods.Any(x => !x.IsSamePeriod(outerPeriod)
                    && !x.OverlapsWith(outerPeriod)
                    && x.IntersectsWith(outerPeriod));

                if (anyIntersecting)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
