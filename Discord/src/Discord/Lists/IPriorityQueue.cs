using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Discord.Lists
{
    /// <summary>
    /// A priority que implementation designed as a binary heap where we store the top element at index 0
    /// </summary>
    public interface IPriorityQueue: IList
    {
        #region Public Methods
        /// <summary>
        /// Adds an element to the bottom of the heap, and moves it up until the top of the heap is the smallest element
        /// </summary>
        /// <param name="O"></param>
        int Push(QueueElement O);

        /// <summary>
        /// Removes and returns the element at the 0 position, then reorders the heap to reconstruct the structure
        /// </summary>
        /// <returns></returns>
        object Pop();

        /// <summary>
        /// Returns the element at the top of the heap without changing the structure of the heap
        /// </summary>
        /// <returns></returns>
        object Peek();

        /// <summary>
        /// Restores heap order for the element at index i after its priority changes, moving it up
        /// or down. Call this after editing a queued element in place, or Pop and Peek may return
        /// the wrong element.
        /// </summary>
        void Update(int i);
        #endregion
    }
}
