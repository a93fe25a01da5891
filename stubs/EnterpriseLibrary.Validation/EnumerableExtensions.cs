// Stand-in for the package EnterpriseLibrary.Common (namespace Microsoft.Practices.EnterpriseLibrary.Common.Utility),
// which no registry serves. Written from this code's callers: the ForEach they call on sequences.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Utility
{
    public static class EnumerableExtensions
    {
        /// <summary>Runs the action on each item of the sequence, in order.</summary>
        public static void ForEach<T>(this IEnumerable<T> sequence, Action<T> action)
        {
            foreach (var item in sequence) action(item);
        }
    }
}
