/*
 * Declares the debug console's keyboard contract: a current and an old KeyboardState, lists of
 * newly pressed and held keys, an Update that takes a state and a refresh flag, and a per-key
 * IsKeyDownOnce check.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace Discord.Debug
{
    /// <summary>
    /// Interface to perform the expected behaviors of
    /// any IConsoleKeyboard.
    /// </summary>
    public interface IConsoleKeyboard
    {
        #region Properties
        KeyboardState CurrentKeyboardState { get; }
        KeyboardState OldKeyboardState { get; }
        IList<Keys> NewlyPressedKeys { get; }
        IList<Keys> HeldKeys { get; }
        #endregion

        #region Public Mthods
        void Update(KeyboardState state, bool refreshKeys);
        bool IsKeyDownOnce(Keys k);
        #endregion
    }
}
