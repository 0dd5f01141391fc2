using System.Collections.Generic;
using welsalor.common;
using welsalor.common.CSVProcessor;
using Microsoft.Xna.Framework.Input;


namespace welsalor.common.Debug
{
    /// <summary>
    /// Similar to <see cref="IInputMap"/>, repurposed for <see cref="ConsoleManager"/>.
    /// </summary>
    public interface IConsoleKeyboard
    {
        /// <summary>
        /// Get the current <see cref="Microsoft.Xna.Framework.Input.KeyboardState"/>. <see cref="ConsoleManager"/> handles this by itself. DO NOT USE THIS!
        /// </summary>
        KeyboardState CurrentKeyboardState { get; }

        /// <summary>
        /// Get the <see cref="Microsoft.Xna.Framework.Input.KeyboardState"/> in the last frame. <see cref="ConsoleManager"/> handles this by itself. DO NOT USE THIS!
        /// </summary>
        KeyboardState OldKeyboardState { get; }

        /// <remarks>Don't even bother with this property unless you know what you're doing!</remarks>
        IList<Keys> NewlyPressedKeys { get; }
        /// <remarks>Don't even bother with this property unless you know what you're doing!</remarks>
        IList<Keys> HeldKeys { get; }

        /// <summary>
        /// Updates the current keyboard state. <see cref="ConsoleManager"/> handles this by itself. DO NOT USE THIS!
        /// </summary>
        /// <param name="state">The current keyboard state.</param>
        /// <param name="refreshKeys">Set <c>true</c> if you want to refresh the pressed keys list.</param>
        void Update(KeyboardState state, bool refreshKeys);

        /// <summary>
        /// Returns <c>true</c> if the specified key is pressed only at one time.
        /// </summary>
        bool IsKeyDownOnce(Keys k);
    }
}
