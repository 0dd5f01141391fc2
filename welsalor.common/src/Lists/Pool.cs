/*
 * Hands out reusable items: idle ones wait in a queue, items in use sit in a list, and a
 * caller-supplied function decides on each Update which items stay in use.
 */
using System;
using System.Collections.Generic;

namespace welsalor.common.Lists
{
    public class Pool<T>
    {
        public Queue<T> InActives = new Queue<T>();

        public List<T> Actives = new List<T>();

        private Func<T, float, bool> _updateFunction;

        public Pool(Func<T, float, bool> updateFunction)
        {
            _updateFunction = updateFunction;
        }

        public void Enqueue(T item)
        {
            InActives.Enqueue(item);
        }

        public T Dequeue()
        {
            if (InActives.Count == 0)
            {
                // When the queue is empty a new item is built, which needs T to be a value type or
                // have a public parameterless constructor; otherwise this throws.
                var newItem = Activator.CreateInstance<T>();
                Actives.Add(newItem);
                return newItem;
            }

            var itm = InActives.Dequeue();
            Actives.Add(itm);
            return itm;
        }

        public void Reset()
        {
            foreach (var active in Actives)
            {
                Enqueue(active);
            }

            Actives.Clear();
        }

        public void Update(float elapsed)
        {
            // Walks backwards so that RemoveAt only shifts entries already visited. An item whose
            // function returns false is dropped from Actives.
            for (var i = Actives.Count - 1; i >= 0; i--)
            {
                var itm = Actives[i];

                var needRemove = !_updateFunction(itm, elapsed);
                if (needRemove)
                {
                    Actives.RemoveAt(i);
                }
            }
        }
    }
}
