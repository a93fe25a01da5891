/*
 * Supplies ToHashSet extension methods that build a HashSet from a sequence, with a given equality
 * comparer or, in the shorter overload, a null comparer.
 */
using System.Collections.Generic;

namespace Calmeria.Service
{
    // Polyfill for LINQ extensions missing in .NET Standard 2.0 build
    internal static class LinqExtensions
    {
        internal static HashSet<T> ToHashSet<T>(this IEnumerable<T> source, IEqualityComparer<T> comparer)
        {
            return new HashSet<T>(source, comparer);
        }

        internal static HashSet<TSource> ToHashSet<TSource>(this IEnumerable<TSource> source)
        {
            return source.ToHashSet(null);
        }
    }
}
