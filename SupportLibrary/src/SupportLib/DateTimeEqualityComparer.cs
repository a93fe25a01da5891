/*
 * Compares DateTime values using only the parts selected by a DateTimeParts flag set. Equals and
 * GetHashCode both read the same flags, so values that compare equal also hash equally. This lets
 * the comparer group values in hash-based collections.
 */
using System;
using System.Collections.Generic;

namespace SupportLibrary.SupportLib
{
    public class DateTimeEqualityComparer : IEqualityComparer<DateTime>
    {
        /// <summary>
        /// Created on first access without locking, so concurrent first calls may build separate
        /// but equivalent instances.
        /// </summary>
        private static DateTimeEqualityComparer _default;
        private readonly DateTimeParts _comparedParts;

        public DateTimeEqualityComparer(DateTimeParts comparedParts = DateTimeParts.All)
        {
            _comparedParts = comparedParts;
        }

        public static DateTimeEqualityComparer Default => _default ?? (_default = new DateTimeEqualityComparer(DateTimeParts.All));

        public bool Equals(DateTime x, DateTime y)
        {
            return Equals(x, y, _comparedParts);
        }

        /// <summary>
        /// Each flagged part is compared on its own. Kind and anything finer than a millisecond are
        /// ignored. For example, with Year|Month, 2020-03-01 and 2020-03-31 are equal.
        /// </summary>
        public bool Equals(DateTime x, DateTime y, DateTimeParts comparedParts)
        {
            if (comparedParts.HasFlag(DateTimeParts.Year) && x.Year != y.Year) return false;
            if (comparedParts.HasFlag(DateTimeParts.Month) && x.Month != y.Month) return false;
            if (comparedParts.HasFlag(DateTimeParts.Day) && x.Day != y.Day) return false;
            if (comparedParts.HasFlag(DateTimeParts.Hour) && x.Hour != y.Hour) return false;
            if (comparedParts.HasFlag(DateTimeParts.Minute) && x.Minute != y.Minute) return false;
            if (comparedParts.HasFlag(DateTimeParts.Second) && x.Second != y.Second) return false;
            if (comparedParts.HasFlag(DateTimeParts.Millisecond) && x.Millisecond != y.Millisecond) return false;
            return true;
        }

        public int GetHashCode(DateTime obj)
        {
            // Only flagged parts are mixed in. For Year|Month and March 2020: 17*31+2020=2547,
            // then 2547*31+3=78960. Large values wrap silently in the default unchecked context.
            var hash = 17;
            if (_comparedParts.HasFlag(DateTimeParts.Year)) hash = hash * 31 + obj.Year;
            if (_comparedParts.HasFlag(DateTimeParts.Month)) hash = hash * 31 + obj.Month;
            if (_comparedParts.HasFlag(DateTimeParts.Day)) hash = hash * 31 + obj.Day;
            if (_comparedParts.HasFlag(DateTimeParts.Hour)) hash = hash * 31 + obj.Hour;
            if (_comparedParts.HasFlag(DateTimeParts.Minute)) hash = hash * 31 + obj.Minute;
            if (_comparedParts.HasFlag(DateTimeParts.Second)) hash = hash * 31 + obj.Second;
            if (_comparedParts.HasFlag(DateTimeParts.Millisecond)) hash = hash * 31 + obj.Millisecond;
            return hash;
        }
    }
}
