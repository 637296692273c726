using System;
using System.Collections.Generic;

namespace Sollavo.Etl
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Returns the value stored under key, first storing the one that create makes when the
        /// key is missing.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> create)
        {
            TValue value;
            if (!dictionary.TryGetValue(key, out value))
            {
                value = create();
                dictionary.Add(key, value);
            }
            return value;
        }
    }
}
