/*
 * Same double buffer and recycling as SwapListQue, but the queue is passed in, so several lists
 * can draw on one pool.
 */
using System.Collections.Generic;

namespace welsalor.common.Lists
{
	public class SwapListSharedQue<T> where T : new()
	{
		public List<T> Current;
		public bool List1Active;
		public Queue<T> InActives;
		public bool InSwapPhase;
		public T this[int index]
		{
			get
			{
				return Current[index];
			}
			set
			{
				Current[index] = value;
			}
		}
		public List<T> List1 = new List<T>();
		public List<T> List2 = new List<T>();

		/// <summary>
		/// The queue is stored, not copied. Items queued by one instance can be returned by
		/// another's GetItem.
		/// </summary>
		public SwapListSharedQue(Queue<T> shared)
		{
			Current = List1;
			List1Active = true;
			InActives = shared;
		}

		public int Count
		{
			get
			{
				return Current.Count;
			}
		}

		public void AddtoQue(T item)
		{
			InActives.Enqueue(item);
		}
		public T GetItem()
		{
			if (InActives.Count > 0)
			{
				var fromQue = InActives.Dequeue();
				Current.Add(fromQue);
				return fromQue;
			}
			// A value type yields default(T), while a reference type is constructed with new T().
			var newItem = default(T) != null ? default(T) : new T();
			Current.Add(newItem);
			return newItem;
		}

		public void AddSwapList(T item)
		{
			if (List1Active)
			{
				List2.Add(item);
			}
			else
			{
				List1.Add(item);
			}
		}

		/// <summary>
		/// No Reset exists here. Both buffers are emptied only by two Swaps.
		/// </summary>
		public void Swap()
		{
			if (List1Active)
			{
				List1Active = false;
				Current = List2;
				List1.Clear();
			}
			else
			{
				List1Active = true;
				Current = List1;
				List2.Clear();
			}
		}
	}
}
