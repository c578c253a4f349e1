namespace Fenvivel.Shared.Utils
{
    //provide a simple, user-friendly interface to our lock-free object pool (managed by a ConcurrentBag)
    using System;
    using System.Collections.Concurrent;

    //the lock-free object pool itself; stores many copies of a given type of object that can be retrieved, used, and returned
    public class ObjectPool<T>
    {
        //store our internal ConcurrentBag which actually stores the objects for us
        private ConcurrentBag<T> _objects;

        //store the lambda factory function that we must use in order to generate more objects (can generate more on-demand)
        private Func<T> _objectGenerator;

        //provide lock-free object pool load with a function that generates objects to fill it with
        public ObjectPool(Func<T> objectGenerator)
        {
            //validate our object generator
            if (objectGenerator == null)
                throw new ArgumentNullException("objectGenerator");

            //setup our initial ConcurrentBag and store our object generator for later
            _objects = new ConcurrentBag<T>();
            _objectGenerator = objectGenerator;
        }

        //gets an object; we'll try to retrieve a prexisting item from the internal ConcurrentBag via TryTake(); if no items
        //are present then we'll generate a new object using _objectGenerator() and return that instead
        public T GetObject()
        {
            T item;

            //try to fetch an existing instance out of the pool
            if (_objects.TryTake(out item))
                return item;

            //if pool is empty, run the object generator function and create a new one
            return _objectGenerator();
        }

        //return an object back to the pool for future use; it stays referenced by the pool until it is taken again
        public void PutObject(T item)
        {
            // A pooled item is not reset, so whatever state it had when returned is still there
            // when taken again.
            _objects.Add(item);
        }
    }
}
