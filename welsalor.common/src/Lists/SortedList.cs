/*
 * Keeps the list in order by re-sorting the whole list after each Add.
 */
using System.Collections.Generic;

namespace welsalor.common.Lists
{
	public class SortedList<T> : List<T> {
		public new void Add(T obj) {
			// Because Add hides the base method, calls made through a List<T> reference skip the
			// sort.
			base.Add(obj);
			Sort();
		}
	}
}
