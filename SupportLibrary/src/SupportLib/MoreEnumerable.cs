/*
 * Removes items whose selected key was already seen, lazily and in source order, keeping the first
 * item for each key.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace SupportLibrary.SupportLib
{
    public static class MoreEnumerable
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector)
        {
            // A null comparer makes the HashSet use the default equality comparer for TKey.
            return DistinctBy(source, keySelector, null);
        }

        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector,
            IEqualityComparer<TKey> comparer)
        {
            // The checks sit outside the iterator method, so bad arguments throw at the call
            // instead of at the first enumeration.
            if (source == null) throw new ArgumentNullException("source");
            if (keySelector == null) throw new ArgumentNullException("keySelector");
            return DistinctByImpl(source, keySelector, comparer);
        }

        private static IEnumerable<TSource> DistinctByImpl<TSource, TKey>(
            IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector,
            IEqualityComparer<TKey> comparer)
        {
            // A new set is made for each enumeration and holds every distinct key seen so far.
            var knownKeys = new HashSet<TKey>(comparer);
            foreach (TSource element in source)
            {
                // Add returns false for a repeated key. For keys 1,2,1,3, the elements with keys
                // 1, 2 and 3 are yielded.
                if (knownKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
