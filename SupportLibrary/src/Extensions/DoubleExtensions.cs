/*
 * Compares doubles, nullable or not, using an absolute tolerance of 0.001 unless an override is
 * passed.
 */
using System;

namespace SupportLibrary.Extensions
{
    public static class DoubleExtensions
    {
        public static bool IsEqualToWithinTolerance(this double? value, double? other, double? toleranceOverride = null)
        {
            // Two nulls count as equal, but a single null is never equal to a value.
            if (!value.HasValue && !other.HasValue)
            {
                return true;
            }

            if (!value.HasValue || !other.HasValue)
            {
                return false;
            }

            return value.Value.IsEqualToWithinTolerance(other.Value, toleranceOverride);
        }

        public static bool IsEqualToWithinTolerance(this double value, double other, double? toleranceOverride = null)
        {
            // The comparison is strict. 1.0 and 1.0005 differ by 0.0005 < 0.001, so they are
            // equal, while 1.0 and 1.002 are not.
            return Math.Abs(value - other) < (toleranceOverride ?? value.GetTolerance());
        }

        public static bool IsLargerThanWithinTolerance(this double value, double other, double? toleranceOverride = null)
        {
            return (value - other) > (toleranceOverride ?? value.GetTolerance());
        }

        /// <summary>
        /// The tolerance is fixed, and the value itself is not used.
        /// </summary>
        public static double GetTolerance(this double value) => 1E-3;
    }
}
