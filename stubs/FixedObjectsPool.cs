// Stand-in for the product's objects pool: a fixed set of objects, each taken by one caller at a time.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Enterprise.Common.Patterns.ObjectsPooling
{
    public sealed class FixedObjectsPool<T> : IObjectsPool<T>
    {
        private readonly BlockingCollection<T> _objects;

        public FixedObjectsPool(IEnumerable<T> objects)
        {
            _objects = new BlockingCollection<T>(new ConcurrentQueue<T>(objects));
        }

        public bool TryTake(TimeSpan timeout, out T pooledObject)
        {
            return _objects.TryTake(out pooledObject, timeout);
        }

        public void Return(T pooledObject)
        {
            _objects.Add(pooledObject);
        }
    }
}
