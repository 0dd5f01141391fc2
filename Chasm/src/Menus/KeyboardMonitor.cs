using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using welsalor.common.Debug;

namespace Chasm.Menus
{
    /// <summary>
    /// Tracks the keyboard between updates: keys down now but not on the previous update are newly
    /// pressed, keys down on both are held.
    /// </summary>
    public class KeyboardMonitor : IConsoleKeyboard
    {
        private readonly List<Keys> _newlyPressedKeys = new List<Keys>();
        private readonly List<Keys> _heldKeys = new List<Keys>();

        public KeyboardState CurrentKeyboardState { get; private set; }

        public KeyboardState OldKeyboardState { get; private set; }

        public IList<Keys> NewlyPressedKeys
        {
            get { return _newlyPressedKeys; }
        }

        public IList<Keys> HeldKeys
        {
            get { return _heldKeys; }
        }

        /// <summary>
        /// The state given becomes current and the previous current state becomes old. With
        /// refreshKeys false the key lists keep what the last refresh found.
        /// </summary>
        public void Update(KeyboardState state, bool refreshKeys)
        {
            OldKeyboardState = CurrentKeyboardState;
            CurrentKeyboardState = state;
            if (!refreshKeys)
                return;

            _newlyPressedKeys.Clear();
            _heldKeys.Clear();
            foreach (Keys key in state.GetPressedKeys())
            {
                if (OldKeyboardState.IsKeyDown(key))
                    _heldKeys.Add(key);
                else
                    _newlyPressedKeys.Add(key);
            }
        }

        public bool IsKeyDownOnce(Keys k)
        {
            return CurrentKeyboardState.IsKeyDown(k) && OldKeyboardState.IsKeyUp(k);
        }
    }
}
