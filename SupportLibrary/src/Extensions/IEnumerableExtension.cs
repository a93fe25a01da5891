/*
 * Sequence helpers: one cuts a sequence into fixed-size lists, built lazily as the caller
 * iterates, and one pairs each element with its zero-based index.
 */
using System.Collections.Generic;
using System.Linq;

namespace SupportLibrary.Extensions
{
    public static class IEnumerableExtension
    {
        public static IEnumerable<IEnumerable<T>> Batch<T>(
            this IEnumerable<T> collection,
            int batchSize)
        {
            List<T> nextbatch = new List<T>(batchSize);
            foreach (T item in collection)
            {
                nextbatch.Add(item);
                if (nextbatch.Count == batchSize)
                {
                    yield return nextbatch;
                    // A fresh list is started here, so a batch already handed out is not changed
                    // later.
                    nextbatch = new List<T>(batchSize);
                }
            }

            // Leftover items form a short last batch: 7 items in batches of 3 give 3, 3 and 1.
            if (nextbatch.Count > 0)
                yield return nextbatch;
        }
        public static IEnumerable<(T item, int index)> WithIndex<T>(this IEnumerable<T> source)
        => source.Select((item, index) => (item, index));
    }
}
