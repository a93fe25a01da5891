/*
 * List helpers for converting, null-tolerant checks, unordered comparison and diffing an original
 * list against an updated one with a caller-supplied equality function.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SupportLibrary.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Convert.ToInt64 throws FormatException for non-numeric text and turns a null element
        /// into 0.
        /// </summary>
        public static List<long> ToLongList(this List<string> source) => source.Select(x => Convert.ToInt64(x)).ToList();

        public static bool NullableListContains<T>(this List<T> source, T itemToContain) => source?.Contains(itemToContain) ?? false;

        public static bool ContainsSameElementsInAnyOrder<T>(this List<T> source, List<T> checkList)
        {
            if (source.Count != checkList.Count)
            {
                return false;
            }

            // This checks membership, not multiplicity. [a, a, b] and [a, b, b] have equal counts
            // and every item of the first is in the second, so the result is true.
            return source.All(checkList.Contains);
        }

        public static bool HasOneItem<T>(this List<T> source) => source?.Count == 1;

        public static bool IsNullOrEmpty<T>(this List<T> source) => source == null || source.Count == 0;

        public static (List<T> deleted, List<T> added) SplitListsIntoDeletedAndAdded<T>(this List<T> originalList, List<T> updatedList, Func<T, T, bool> areSame)
        {
            var deletedRecords = new List<T>();
            var addedRecords = new List<T>();

            // Only the both-empty case is short-circuited; if just one list is null, it is
            // treated as empty below.
            if (originalList.IsNullOrEmpty() && updatedList.IsNullOrEmpty())
            {
                return (deletedRecords, addedRecords);
            }

            originalList = originalList ?? new List<T>();
            updatedList = updatedList ?? new List<T>();

            // Each side scans the other with areSame, so the cost grows with the product of the
            // two lengths. For example, original [1, 2] and updated [2, 3] give deleted [1] and
            // added [3].
            deletedRecords = originalList
                .Where(x => !updatedList.Any(y => areSame(x, y)))
                .ToList();

            addedRecords = updatedList
                .Where(x => !originalList.Any(y => areSame(x, y)))
                .ToList();

            return (deletedRecords, addedRecords);
        }
    }
}
