using System;
using System.Collections.Generic;

namespace welsalor.common.Lists
{
    /// <summary>
    /// A pool of reusable objects. Items handed out by GetNextAvailable are kept in Actives until
    /// MakeUnusedAt or Reset returns them. GetNextAvailable returns null once every pooled item is
    /// active, unless LazyLoad is set, in which case a new item is created and added.
    /// </summary>
    public class PoolList<T> where T : class
    {
        public List<T> Actives = new List<T>();

        private readonly Queue<T> _available = new Queue<T>();

        /// <summary>
        /// When set, an empty pool creates a new T (which needs a public parameterless
        /// constructor) instead of returning null.
        /// </summary>
        public bool LazyLoad;

        /// <summary>
        /// The size the owner fills the pool to up front.
        /// </summary>
        public int Max = 100;

        public void AddToPool(T item)
        {
            _available.Enqueue(item);
        }

        public T GetNextAvailable()
        {
            T item;
            if (_available.Count > 0)
            {
                item = _available.Dequeue();
            }
            else if (LazyLoad)
            {
                item = Activator.CreateInstance<T>();
            }
            else
            {
                return null;
            }
            Actives.Add(item);
            return item;
        }

        /// <summary>
        /// The next item GetNextAvailable would hand out, without taking it; null if none is idle.
        /// </summary>
        public T Peek()
        {
            return _available.Count > 0 ? _available.Peek() : null;
        }

        /// <summary>
        /// Moves an active item back to the pool.
        /// </summary>
        public void MakeUnusedAt(T item)
        {
            if (Actives.Remove(item))
            {
                _available.Enqueue(item);
            }
        }

        /// <summary>
        /// Returns every active item to the pool.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < Actives.Count; i++)
            {
                _available.Enqueue(Actives[i]);
            }
            Actives.Clear();
        }
    }
}
