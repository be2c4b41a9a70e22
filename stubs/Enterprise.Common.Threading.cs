// Replacement of outside code that can't be had: the product's common library.
using System;
using System.Collections.Concurrent;

namespace Enterprise.Common.Threading
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConcurrentAttribute : Attribute
    {
    }

    public sealed class ConcurrentMemoizer<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, TValue> _values = new ConcurrentDictionary<TKey, TValue>();

        public TValue GetValue(TKey key, Func<TValue> createValue)
        {
            return _values.GetOrAdd(key, _ => createValue());
        }
    }
}
