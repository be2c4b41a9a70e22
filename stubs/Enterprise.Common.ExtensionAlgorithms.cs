// Replacement of outside code that can't be had: the product's common library.
using System;
using System.Collections.Generic;

namespace Enterprise.Common.ExtensionAlgorithms
{
    public static class DictionaryExtensions
    {
        public static TValue GetOrCreateValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> createValue)
        {
            if (!dictionary.TryGetValue(key, out var value))
            {
                value = createValue();
                dictionary.Add(key, value);
            }

            return value;
        }
    }
}
