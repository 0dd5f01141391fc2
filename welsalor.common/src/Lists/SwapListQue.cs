/*
 * Double-buffered list that also recycles items through a private queue. GetItem adds an item
 * straight to Current, taking one from InActives if possible. AddtoQue returns items to that
 * queue. Swap and AddSwapList work as in SwapList.
 */
using System.Collections.Generic;

namespace welsalor.common.Lists
{
	public class SwapListQue<T> where T : new()
	{
		public List<T> Current;
		public bool List1Active;
		public Queue<T> InActives = new Queue<T>();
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

		public SwapListQue()
		{
			Current = List1;
			List1Active = true;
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
		/// <summary>
		/// Dequeued items keep their old state.
		/// </summary>
		public T GetItem()
		{
			if (InActives.Count > 0)
			{
				var fromQue = InActives.Dequeue();
				Current.Add(fromQue);
				return fromQue;
			}
			// For value types default(T) is not null, so an int gives 0. Reference types get a new
			// T().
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

		public void Reset()
		{
			List1.Clear();
			List2.Clear();
		}

	}
}
