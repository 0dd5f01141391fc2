using System.Collections;
using System.Collections.Generic;
namespace welsalor.common.Lists
{
	/// <summary>
	/// A list ordered by priority. Push returns an index, and Update takes an index, meant for
	/// re-placing that entry after its priority changes.
	/// </summary>
	public interface IPriorityQueue<T> : IList<T>
	{
		/// <summary>
		/// Pushes the specified O.
		/// </summary>
		/// <param name="O">The T to push.</param>
		int Push(T O);

		/// <summary>
		/// Pops this instance.
		/// </summary>
		T Pop();

		/// <summary>
		/// Peeks this instance.
		/// </summary>
		T Peek();

		/// <summary>
		/// Updates the specified i.
		/// </summary>
		/// <param name="i">The int to update.</param>
		void Update(int i);
	}

	/// <summary>
	/// Non-generic form whose Push takes a QueueElement.
	/// </summary>
	public interface IPriorityQueue : IList
	{
		/// <summary>
		/// Pushes the specified O.
		/// </summary>
		/// <param name="O">The O.</param>
		int Push(QueueElement O);

		/// <summary>
		/// Pops this instance.
		/// </summary>
		object Pop();

		/// <summary>
		/// Peeks this instance.
		/// </summary>
		object Peek();

		/// <summary>
		/// Updates the specified i.
		/// </summary>
		/// <param name="i">The i.</param>
		void Update(int i);
	}
}
