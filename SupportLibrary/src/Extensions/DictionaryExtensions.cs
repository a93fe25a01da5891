/*
 * Small IDictionary helpers that return a fallback or a cast value on lookup, or test for
 * emptiness, instead of throwing on a missing key.
 */
using System.Collections.Generic;

namespace SupportLibrary.Extensions
{
    public static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            if (dictionary.TryGetValue(key, out var value))
            {
                return value;
            }

            return defaultValue;
        }

        public static bool TryGetTypedValue<TKey, TValue, TActual> (this IDictionary<TKey, TValue> data, TKey key, out TActual value) where TActual : TValue
        {
            if (data.TryGetValue(key, out var originalValue))
            {
                // A plain cast: if the stored value is not a TActual, this throws
                // InvalidCastException rather than returning false.
                value = (TActual)originalValue;

                return true;
            }

            value = default;

            return false;
        }

        /// <summary>
        /// Can be called on a null reference, since extension methods are static calls.
        /// </summary>
        public static bool IsNullOrEmpty<TKey, TValue>(this IDictionary<TKey, TValue> dictionary) => dictionary == null ||  dictionary.Count == 0;
    }
}
