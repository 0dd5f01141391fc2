/*
 * Double-buffers a list. Reads and index writes go to Current. AddSwapList stages items in the
 * other list, and Swap makes that list current.
 */
using System.Collections.Generic;

namespace welsalor.common.Lists
{
	public class SwapList<T>
	{
		public List<T> Current;
		public bool List1Active;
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

		public SwapList()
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

		/// <summary>
		/// The item is not visible through Current or Count until the next Swap.
		/// </summary>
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
		/// Clears the list that was current, so staged items survive and the previous contents are
		/// dropped.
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

		/// <summary>
		/// Current and List1Active are left as they are, so Current points at an emptied list
		/// afterwards.
		/// </summary>
		public void Reset()
		{
			List1.Clear();
			List2.Clear();
		}

	}
}
