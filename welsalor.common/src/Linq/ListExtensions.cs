using System;
using System.Collections.Generic;

namespace welsalor.common.Linq
{
    /// <summary>
    /// List helpers for the world generator and games of chance. Shuffle and Random draw from
    /// Utility.RandSequential, so a world built from the same seed comes out the same.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Shuffles the list in place (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Utility.RandSequential.Next(0, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }

        /// <summary>
        /// A random element of the list; an empty list throws ArgumentOutOfRangeException.
        /// </summary>
        public static T Random<T>(this IList<T> list)
        {
            return list[Utility.RandSequential.Next(0, list.Count)];
        }

        /// <summary>
        /// The first element that matches, or default(T).
        /// </summary>
        public static T FWhere<T>(this IEnumerable<T> list, Predicate<T> match)
        {
            foreach (var item in list)
            {
                if (match(item))
                {
                    return item;
                }
            }
            return default(T);
        }
    }
}
