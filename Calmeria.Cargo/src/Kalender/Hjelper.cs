using System;
using System.Collections;
using System.Linq;

namespace Calmeria.Cargo.Kalender
{
    /// <summary>
    /// Hjelper
    /// </summary>
    [Serializable]
    public class Hjelper
    {
        /// <summary>
        /// Returns a comma-separated string representation of items in given enumerable
        /// </summary>
        /// <param name="liste">List of items</param>
        /// <returns>Items represented by a comma-separated string</returns>
        public static string ReturnerListeSomCSV(IEnumerable liste)
        {
            // Cast<object> lets any non-generic sequence be joined. Null items become empty
            // entries, an empty list gives an empty string, and a null list throws.
            return String.Join(",", liste.Cast<object>().ToArray());
        }
    }
}
