using Microsoft.Xna.Framework;
using Discord;

namespace Discord.Scripting
{
    /// <summary>
    /// Interface to expand script tasks that are set to have
    /// child tasks
    /// </summary>
    public interface IKeyFrame
    {
        #region Properties

        /// <summary>
        /// Implements a behavior where this task will stop the game from updating other tasks
        /// </summary>
        bool IsBlocking { get; }

        /// <summary>
        /// Implements an interface to establish when child tasks will
        /// have their update methods called in the game update loop
        /// </summary>
        int QueTime { get; set; }

        /// <summary>
        /// Implements an interface to establish how long this task should live
        /// </summary>
        int Duration { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Used to change behaviors based on real time in the context of the scripttask
        /// </summary>
        /// <returns></returns>
        bool Update(float elapsedTime);

        /// <summary>
        /// Sets up the keyframe before its first Update call. QueTime and Duration are integer
        /// counts, while Update receives elapsed time as a float.
        /// </summary>
        void Intialize();
        #endregion
    }
}
