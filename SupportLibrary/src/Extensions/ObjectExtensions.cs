/*
 * Walks an object graph by reflection and re-labels every reachable DateTime as DateTimeKind.Utc
 * without changing its ticks; it also wraps FastCloner for deep copies. SpecifyDateTimesUtc is the
 * entry point. It tries the two DateTime list shapes first, then any other IEnumerable, and
 * otherwise recurses into each readable public property. One visitedNodes set is shared through
 * the whole walk, so objects reached by several paths or by cycles are handled once.
 */
using System.Collections;
using FastCloner;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SupportLibrary.Extensions
{
    public static class ObjectExtensions
    {
        public static T DeepCopy<T>(this T original) where T : class, new()
        {
            return FastCloner.FastCloner.DeepClone(original);
        }

        public static void SpecifyDateTimesUtc(
            this object obj,
            HashSet<object> visitedNodes = null)
        {
            if (obj == null)
            {
                return;
            }

            // Nodes are recorded before descending, so a cycle back to this object is skipped. The
            // set uses the objects' own Equals and GetHashCode, so distinct objects that compare
            // equal are also treated as visited.
            visitedNodes = visitedNodes ?? new HashSet<object>();
            visitedNodes.Add(obj);

            // The typed lists are tried before the general IEnumerable case because only indexed
            // assignment can write the re-labelled values back. A foreach would only see boxed
            // copies.
            if (TryMarkUtcForDateTimesList(obj))
            {
                return;
            }

            if (TryMarkUtcForNullableDateTimesList(obj))
            {
                return;
            }

            if (TryMarkUtcForSequence(obj, visitedNodes))
            {
                return;
            }

            MarkUtcForObjectProperties(obj, visitedNodes);
        }

        private static bool TryMarkUtcForDateTimesList(this object obj)
        {
            if (obj is IList<DateTime> dateTimes)
            {
                for (var i = 0; i < dateTimes.Count; i++)
                {
                    // SpecifyKind keeps the ticks: 10:00 with Kind Local becomes 10:00 with Kind
                    // Utc, not a converted time.
                    dateTimes[i] = DateTime.SpecifyKind(dateTimes[i], DateTimeKind.Utc);
                }

                return true;
            }

            return false;
        }

        private static bool TryMarkUtcForNullableDateTimesList(this object obj)
        {
            if (obj is IList<DateTime?> nullableDateTimes)
            {
                for (var i = 0; i < nullableDateTimes.Count; i++)
                {
                    // Null entries are left as null.
                    if (nullableDateTimes[i] != null)
                    {
                        nullableDateTimes[i] = DateTime.SpecifyKind(nullableDateTimes[i].Value, DateTimeKind.Utc);
                    }
                }

                return true;
            }

            return false;
        }

        private static bool TryMarkUtcForSequence(
            this object obj,
            HashSet<object> visitedNodes)
        {
            if (obj is IEnumerable sequence)
            {
                foreach (var item in sequence)
                {
                    if (visitedNodes.Contains(item))
                    {
                        continue;
                    }

                    item.SpecifyDateTimesUtc(visitedNodes);
                }

                return true;
            }

            return false;
        }

        private static void MarkUtcForObjectProperties(
            this object obj,
            HashSet<object> visitedNodes)
        {
            var properties = obj
                .GetType()
                .GetProperties()
                .Where(p => p.CanRead);

            foreach (var property in properties)
            {
                // DateTime properties are set in place when writable. Read-only ones are skipped,
                // and neither kind is descended into.
                if (property.PropertyType == typeof(DateTime)
                    || property.PropertyType == typeof(DateTime?))
                {
                    var dateValue = (DateTime?)property.GetValue(obj, null);

                    if (dateValue != null && property.CanWrite)
                    {
                        DateTime? dateValueWithKindUtc = DateTime.SpecifyKind(dateValue.Value, DateTimeKind.Utc);
                        property.SetValue(obj, null, null);
                        property.SetValue(obj, dateValueWithKindUtc, null);
                    }

                    continue;
                }

                var value = property.GetValue(obj, null);

                if (visitedNodes.Contains(value))
                {
                    continue;
                }

                // All other values, null ones included (which return at once), go through the full
                // entry point again.
                value.SpecifyDateTimesUtc(visitedNodes);
            }
        }
    }
}
