/*
 * Tracks keyboard and gamepad state across polls and turns it into game and menu actions. Each
 * Update copies every Current state into its Last field before reading the device again, and every
 * query compares the two: a new press is down now and up on the previous poll, and a hold is down
 * on both. InputType picks the polling branch. Gamepad and Keyboard modes read their own device
 * and also watch the other one, the pad only when enabled. None scans the four pads and then the
 * keyboard until one shows input while InputCheckScreen is set. Keyboard keys per action come from
 * configuration at construction, while pad buttons are fixed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Chasm
{
	public class InputState
	{
		/// <summary>
		/// Stick axes with a magnitude under this are snapped to zero before the menu stick tests,
		/// so 0.4 counts as centred and 0.6 as pushed.
		/// </summary>
		public const float ThumbstickDeadzone = 0.5f;

		/// <summary>
		/// Pad read in Gamepad and Keyboard modes; GamePadChanged replaces it with the pad that
		/// produced button input while InputCheckScreen was on.
		/// </summary>
		public PlayerIndex ControllerIndex;
        /// <summary>
        /// Selects the polling branch in Update; None makes Update scan for whichever device shows
        /// input next.
        /// </summary>
        public InputType InputType { get; set; }

		public GamePadState CurrentGamePadState;
		public KeyboardState CurrentKeyboardState;

		/// <summary>
		/// The previous poll's states; Update fills these from Current before reading new state, so
		/// every edge test assumes Update runs once per poll.
		/// </summary>
		public GamePadState LastGamePadState;
		public KeyboardState LastKeyboardState;

        public Dictionary<InputAction, Keys> KeyboardMappings;
        public Dictionary<InputAction, Buttons> ControllerMappings;

        /// <summary>
        /// Cleared from configuration at construction; when false, Update moves Gamepad and None
        /// modes to Keyboard and UpdateKeyboard stops reading the pad.
        /// </summary>
        public bool GamePadEnabled = true;
		/// <summary>
		/// Pad or keyboard input can change InputType only while this is set.
		/// </summary>
		public bool InputCheckScreen;
		public bool RumbleEnabled;

        /// <summary>
        /// A state with no keys down, used by KeyboardChanged so an idle keyboard never claims
        /// input.
        /// </summary>
        private KeyboardState emptykeyboardState = new KeyboardState();

        public InputState()
        {
            KeyboardMappings = new Dictionary<InputAction, Keys>();
            // Adds one configured key per value the utility returns; Dictionary.Add throws on a
            // repeated value, and a bad configured name throws from LoadKey, so construction fails
            // either way.
            foreach (InputAction action in welsalor.common.Utility.GetValues<InputAction>(typeof(InputAction)))
                AddKeyboardMapping(action);

            ControllerMappings = new Dictionary<InputAction, Buttons>();
            // Fixed pad layout; an action missing here never fires through IsNewPress, not even
            // from its keyboard key.
            ControllerMappings.Add(InputAction.MoveLeft, Buttons.DPadLeft);
            ControllerMappings.Add(InputAction.MoveRight, Buttons.DPadRight);
            ControllerMappings.Add(InputAction.MoveDown, Buttons.DPadDown);
            ControllerMappings.Add(InputAction.Jump, Buttons.A);
            ControllerMappings.Add(InputAction.LeftHand, Buttons.X);
            ControllerMappings.Add(InputAction.RightHand, Buttons.B);
            ControllerMappings.Add(InputAction.Backdash, Buttons.Y);
            ControllerMappings.Add(InputAction.Map, Buttons.Back);
            ControllerMappings.Add(InputAction.BumperLeft, Buttons.LeftShoulder);
            ControllerMappings.Add(InputAction.BumperRight, Buttons.RightShoulder);
            
            if (ConfigReader.ReadBoolean("GamePadDisabled")) GamePadEnabled = false;
            RumbleEnabled = ConfigReader.ReadBoolean("RumbleEnabled");
        }

        private void AddKeyboardMapping(InputAction action)
        {
            KeyboardMappings.Add(action, LoadKey(action));
        }

        private Keys LoadKey(InputAction action)
        {
            // The config name is built from the action, so MoveLeft reads "Mapping_MoveLeft";
            // Enum.Parse ignores case, so "space" gives Keys.Space, and a name that isn't a Keys
            // member throws.
            string key = "Mapping_" + action.ToString();
            string getKey = ConfigReader.ReadString(key);
            return (Keys)Enum.Parse(typeof(Keys), getKey, true);
        }

        public Keys GetKey(InputAction action)
        {
            // The dictionary indexer throws KeyNotFoundException for an action with no keyboard
            // mapping.
            return KeyboardMappings[action];
        }

        #region Menu Input

        public bool MenuUp
        {
            get
            {
                // Fires once per push, from the key edge, a D-pad edge, or the stick leaving the
                // deadzone; the Hold variants below instead need the input down on both polls.
                return IsNewKeyPress(GetKey(InputAction.MoveUp))
                    || (CurrentGamePadState.DPad.Up == ButtonState.Pressed
                    && LastGamePadState.DPad.Up == ButtonState.Released)
                    || IsNewLeftThumbstickPress(Buttons.LeftThumbstickUp);
            }
        }

        public bool MenuUpHold
        {
            get
            {
                return IsKeyHold(GetKey(InputAction.MoveUp))
                    || (CurrentGamePadState.DPad.Up == ButtonState.Pressed
                    && LastGamePadState.DPad.Up == ButtonState.Pressed)
                    || IsLeftThumbstickHold(Buttons.LeftThumbstickUp);
            }
        }

        public bool MenuDown
        {
            get
            {
                return IsNewKeyPress(GetKey(InputAction.MoveDown))
                    || (CurrentGamePadState.DPad.Down == ButtonState.Pressed
                    && LastGamePadState.DPad.Down == ButtonState.Released)
                    || IsNewLeftThumbstickPress(Buttons.LeftThumbstickDown);
            }
        }

        public bool MenuDownHold
        {
            get
            {
                return IsKeyHold(GetKey(InputAction.MoveDown))
                    || (CurrentGamePadState.DPad.Down == ButtonState.Pressed
                    && LastGamePadState.DPad.Down == ButtonState.Pressed)
                    || IsLeftThumbstickHold(Buttons.LeftThumbstickDown);
            }
        }

        public bool MenuLeft
        {
            get
            {
                return IsNewKeyPress(GetKey(InputAction.MoveLeft))
                    || (CurrentGamePadState.DPad.Left == ButtonState.Pressed
                    && LastGamePadState.DPad.Left == ButtonState.Released)
                    || IsNewLeftThumbstickPress(Buttons.LeftThumbstickLeft);
            }
        }

        public bool MenuLeftHold
        {
            get
            {
                return IsKeyHold(GetKey(InputAction.MoveLeft))
                    || (CurrentGamePadState.DPad.Left == ButtonState.Pressed
                    && LastGamePadState.DPad.Left == ButtonState.Pressed)
                    || IsLeftThumbstickHold(Buttons.LeftThumbstickLeft);
            }
        }

        public bool MenuRight
        {
            get
            {
                return IsNewKeyPress(GetKey(InputAction.MoveRight))
                    || (CurrentGamePadState.DPad.Right == ButtonState.Pressed
                    && LastGamePadState.DPad.Right == ButtonState.Released)
                    || IsNewLeftThumbstickPress(Buttons.LeftThumbstickRight);
            }
        }

        public bool MenuRightHold
        {
            get
            {
                return IsKeyHold(GetKey(InputAction.MoveRight))
                    || (CurrentGamePadState.DPad.Right == ButtonState.Pressed
                    && LastGamePadState.DPad.Right == ButtonState.Pressed)
                    || IsLeftThumbstickHold(Buttons.LeftThumbstickRight);
            }
        }
        #endregion

        public bool PressedAnyButton
        {
            get
            {
                // True when any of these six actions has a fresh press on its pad button or
                // keyboard key, as tested by IsNewPress.
                if (IsNewPress(InputAction.Jump)
                    || IsNewPress(InputAction.Backdash)
                    || IsNewPress(InputAction.LeftHand)
                    || IsNewPress(InputAction.RightHand)
                    || IsNewPress(InputAction.CharacterMenu)
                    || IsNewPress(InputAction.Map)) return true;
                return false;
            }
        }

        public bool MenuSelect
        {
            get
            {
                // Reads the InputType of the shared GlobalShare instance, not this object's, to
                // choose between the pad A button and the Jump key; Enter is accepted in either
                // mode.
                if (GlobalShare.InputState.InputType == InputType.Gamepad)
                {
                    if (CurrentGamePadState.Buttons.A == ButtonState.Pressed
                        && LastGamePadState.Buttons.A == ButtonState.Released) return true;
                }
                else
                {
                    if (IsNewKeyPress(GetKey(InputAction.Jump))) return true;
                }
                if (IsNewKeyPress(Keys.Enter))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Both polls are deadzone-filtered first, so a press registers only when the axis goes
        /// from centred to past the deadzone in that direction. With last Y 0.3 (snapped to 0) and
        /// current Y 0.7, Up is true; a flip from -0.8 to 0.8 in one poll is not, because the last
        /// value is nonzero.
        /// </summary>
        private bool IsNewLeftThumbstickPress(Buttons direction)
        {
            Vector2 lastStick = LastGamePadState.ThumbSticks.Left;
            if (Math.Abs(lastStick.X) < ThumbstickDeadzone) lastStick.X = 0;
            if (Math.Abs(lastStick.Y) < ThumbstickDeadzone) lastStick.Y = 0;
            Vector2 currentStick = CurrentGamePadState.ThumbSticks.Left;
            if (Math.Abs(currentStick.X) < ThumbstickDeadzone) currentStick.X = 0;
            if (Math.Abs(currentStick.Y) < ThumbstickDeadzone) currentStick.Y = 0;

            switch (direction)
            {
                case Buttons.LeftThumbstickLeft:
                    if (currentStick.X < 0.0f && lastStick.X == 0.0f)
                        return true;
                    break;
                case Buttons.LeftThumbstickRight:
                    if (currentStick.X > 0.0f && lastStick.X == 0.0f)
                        return true;
                    break;
                case Buttons.LeftThumbstickUp:
                    if (currentStick.Y > 0.0f && lastStick.Y == 0.0f)
                        return true;
                    break;
                case Buttons.LeftThumbstickDown:
                    if (currentStick.Y < 0.0f && lastStick.Y == 0.0f)
                        return true;
                    break;
            }
            return false;
        }

        /// <summary>
        /// True while the axis is past the deadzone on the same side in both polls; on the first
        /// poll after leaving centre it reports a new press, not a hold.
        /// </summary>
        private bool IsLeftThumbstickHold(Buttons direction)
        {
            Vector2 lastStick = LastGamePadState.ThumbSticks.Left;
            if (Math.Abs(lastStick.X) < ThumbstickDeadzone) lastStick.X = 0;
            if (Math.Abs(lastStick.Y) < ThumbstickDeadzone) lastStick.Y = 0;
            Vector2 currentStick = CurrentGamePadState.ThumbSticks.Left;
            if (Math.Abs(currentStick.X) < ThumbstickDeadzone) currentStick.X = 0;
            if (Math.Abs(currentStick.Y) < ThumbstickDeadzone) currentStick.Y = 0;

            switch (direction)
            {
                case Buttons.LeftThumbstickLeft:
                    if (currentStick.X < 0.0f && lastStick.X < 0.0f)
                        return true;
                    break;
                case Buttons.LeftThumbstickRight:
                    if (currentStick.X > 0.0f && lastStick.X > 0.0f)
                        return true;
                    break;
                case Buttons.LeftThumbstickUp:
                    if (currentStick.Y > 0.0f && lastStick.Y > 0.0f)
                        return true;
                    break;
                case Buttons.LeftThumbstickDown:
                    if (currentStick.Y < 0.0f && lastStick.Y < 0.0f)
                        return true;
                    break;
            }
            return false;
        }

        public bool MenuBumperRight
        {
            get
            {
                // Gamepad mode reads only the shoulder button; any other mode reads only the
                // BumperRight key.
                if (GlobalShare.InputState.InputType == InputType.Gamepad)
                {
                    if (CurrentGamePadState.Buttons.RightShoulder == ButtonState.Pressed
                        && LastGamePadState.Buttons.RightShoulder == ButtonState.Released) return true;
                }
                else
                {
                    if (IsNewKeyPress(GetKey(InputAction.BumperRight))) return true;
                }
                return false;
            }
        }

        public bool MenuBumperLeft
        {
            get
            {
                if (GlobalShare.InputState.InputType == InputType.Gamepad)
                {
                    if (CurrentGamePadState.Buttons.LeftShoulder == ButtonState.Pressed
                        && LastGamePadState.Buttons.LeftShoulder == ButtonState.Released) return true;
                }
                else
                {
                    if (IsNewKeyPress(GetKey(InputAction.BumperLeft))) return true;
                }
                return false;
            }
        }

        public bool MenuInteract
        {
            get
            {
                // Pad Y in Gamepad mode, else the Backdash key.
                if (GlobalShare.InputState.InputType == InputType.Gamepad)
                {
                    if (CurrentGamePadState.Buttons.Y == ButtonState.Pressed
                        && LastGamePadState.Buttons.Y == ButtonState.Released) return true;
                }
                else
                {
                    if (IsNewKeyPress(GetKey(InputAction.Backdash))) return true;
                }
                return false;
            }
        }

        public bool CopyButton
        {
            get
            {
                // Control only has to be down now while C must be a fresh press, so tapping C
                // repeatedly with Control held fires on each tap.
                bool controlDown = CurrentKeyboardState.IsKeyDown(Keys.LeftControl)
                                || CurrentKeyboardState.IsKeyDown(Keys.RightControl);
                return controlDown && IsNewKeyPress(Keys.C);
            }
        }

        public bool PasteButton
        {
            get
            {
                bool controlDown = CurrentKeyboardState.IsKeyDown(Keys.LeftControl)
                                || CurrentKeyboardState.IsKeyDown(Keys.RightControl);
                return controlDown && IsNewKeyPress(Keys.V);
            }
        }

        public bool MenuCancel
        {
            get
            {
                // && binds tighter than ||, so the last two lines form one B-button edge test; the
                // RightHand key and Escape count in any mode, with Escape read through the shared
                // instance.
                return IsNewKeyPress(GetKey(InputAction.RightHand))
                    || GlobalShare.InputState.IsNewKeyPress(Keys.Escape)
                    || CurrentGamePadState.Buttons.B == ButtonState.Pressed
                    && LastGamePadState.Buttons.B == ButtonState.Released;
            }
        }

        public bool MenuStartButton
        {
            get
            {
                // Start edge only; there is no keyboard equivalent here.
                return CurrentGamePadState.Buttons.Start == ButtonState.Pressed
                    && LastGamePadState.Buttons.Start == ButtonState.Released;
            }
        }

        public bool MenuXButton
        {
            get
            {
                return IsNewKeyPress(GetKey(InputAction.LeftHand))
                    || CurrentGamePadState.Buttons.X == ButtonState.Pressed
                    && LastGamePadState.Buttons.X == ButtonState.Released;
            }
        }
        
        public bool PauseGame
        {
            get
            {
                // Escape satisfies both this and MenuCancel on the same poll.
                return IsNewKeyPress(GetKey(InputAction.CharacterMenu))
                    || GlobalShare.InputState.IsNewKeyPress(Keys.Escape)
                    || CurrentGamePadState.Buttons.Start == ButtonState.Pressed
                    && LastGamePadState.Buttons.Start == ButtonState.Released;
            }
        }

		public void Update(float elapsed)
		{
            if (InputType == InputType.Gamepad)
            {
                // A disabled pad switches to keyboard mode for later polls, but this poll still
                // reads the pad.
                if (!GamePadEnabled) InputType = InputType.Keyboard;
                UpdateGamePad(elapsed);
                return;
            }
            else if (InputType == InputType.Keyboard)
            {
                UpdateKeyboard(elapsed);
                return;
            }
            else
            {
                // Last is saved once, then each connected pad overwrites Current in turn; the
                // first pad with a button down while InputCheckScreen is set takes over, and the
                // keyboard isn't read on that poll.
                if (GamePadEnabled)
                {
                    LastGamePadState = CurrentGamePadState;
                    if (GamePadChanged(PlayerIndex.One)) return;
                    if (GamePadChanged(PlayerIndex.Two)) return;
                    if (GamePadChanged(PlayerIndex.Three)) return;
                    if (GamePadChanged(PlayerIndex.Four)) return;
                }
                else InputType = InputType.Keyboard;

                // Reached when no pad claimed input; KeyboardChanged may still switch to keyboard
                // mode.
                LastKeyboardState = CurrentKeyboardState;
                KeyboardChanged();
            }
		}

		private void UpdateGamePad(float elapsed)
		{
			// The keyboard is read too so KeyboardChanged can switch to keyboard mode; a
			// disconnected pad sets None, so the next Update rescans all four pads.
			LastGamePadState = CurrentGamePadState;
			LastKeyboardState = CurrentKeyboardState;
			KeyboardChanged();
			CurrentGamePadState = GamePad.GetState(ControllerIndex);
			if (!CurrentGamePadState.IsConnected) InputType = InputType.None;
		}

		private void UpdateKeyboard(float elapsed)
		{
			LastKeyboardState = CurrentKeyboardState;
			CurrentKeyboardState = Keyboard.GetState();
			// When enabled, the current pad is still read, so its button press with
			// InputCheckScreen set switches back to Gamepad.
			if (!GamePadEnabled) return;
			LastGamePadState = CurrentGamePadState;
			GamePadChanged(ControllerIndex);
		}

		private bool KeyboardChanged()
		{
			KeyboardState newState = Keyboard.GetState();
            CurrentKeyboardState = newState;
            // Switches only when some key is down, the state's hash differs from the last poll's,
            // and InputCheckScreen is set; a key held across polls gives matching states and no
            // switch.
            if (newState != emptykeyboardState
				&& LastKeyboardState.GetHashCode() != newState.GetHashCode()
				&& InputCheckScreen)
			{
				InputType = InputType.Keyboard;
				return true;
			}
			return false;
		}

		private bool GamePadChanged(PlayerIndex index)
		{
			GamePadState padState = GamePad.GetState(index);
			// A disconnected pad leaves Current untouched; only D-pad, A, B, X, Y, Back and Start
			// count as activity, not sticks, shoulders or triggers.
			if (padState.IsConnected)
			{
				CurrentGamePadState = padState;
				if (CurrentGamePadState.DPad.Left == ButtonState.Pressed
					|| CurrentGamePadState.DPad.Right == ButtonState.Pressed
					|| CurrentGamePadState.DPad.Up == ButtonState.Pressed
					|| CurrentGamePadState.DPad.Down == ButtonState.Pressed
					|| CurrentGamePadState.IsButtonDown(Buttons.A)
					|| CurrentGamePadState.IsButtonDown(Buttons.B)
					|| CurrentGamePadState.IsButtonDown(Buttons.Y)
					|| CurrentGamePadState.IsButtonDown(Buttons.X)
					|| CurrentGamePadState.IsButtonDown(Buttons.Back)
					|| CurrentGamePadState.IsButtonDown(Buttons.Start))
				{
					if (InputCheckScreen)
					{
						ControllerIndex = index;
						InputType = InputType.Gamepad;
						return true;
					}
				}
			}
			return false;
		}

		public void Reset()
		{
			// One poll with zero elapsed time, so Last takes the old Current and Current the
			// device's present state.
			Update(0.0f);
		}

		public bool IsNewKeyPress(Keys key)
		{
			return (CurrentKeyboardState.IsKeyDown(key)
					&& LastKeyboardState.IsKeyUp(key));
		}

		public bool IsKeyHold(Keys key)
		{
			return (CurrentKeyboardState.IsKeyDown(key)
					&& LastKeyboardState.IsKeyDown(key));
		}

        public bool IsNewPress(InputAction action)
        {
            // Checks the stick shortcut for horizontal moves, then the mapped pad button edge,
            // then the keyboard key.
            if (!ControllerMappings.ContainsKey(action)) return false;
            Buttons button = ControllerMappings[action];
            if (button == Buttons.DPadLeft)
            {
                // Uses a 0.2 threshold, looser than ThumbstickDeadzone; X going from -0.1 to -0.3
                // counts as a MoveLeft press.
                if (CurrentGamePadState.ThumbSticks.Left.X < -0.2f
                    && LastGamePadState.ThumbSticks.Left.X > -0.2f) return true;
            }
            else if (button == Buttons.DPadRight)
            {
                if (CurrentGamePadState.ThumbSticks.Left.X > 0.2f
                    && LastGamePadState.ThumbSticks.Left.X < 0.2f) return true;
            }

            if (CurrentGamePadState.IsButtonDown(button)
                    && LastGamePadState.IsButtonUp(button)) return true;
            
            // Throws if the action has no keyboard mapping.
            Keys key = KeyboardMappings[action];
            return IsNewKeyPress(key);
        }
    }
}
