/*
 * Lets the player enter a name or other text through an on-screen character grid of nine columns
 * by four rows. The grid is driven by menu input, and the physical keyboard also types while the
 * textbox is focused. One Show overload edits the player name in a save state, with an
 * eight-character limit. The other takes a callback that judges the text, with a 256-character
 * limit and a wider box. Grid picks, typed keys, the finish cell and the start button all feed one
 * builder, and CheckForFinish either passes the text to the callback or writes it into the save
 * state.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Chasm.Menus.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using Chasm.Util;
using Microsoft.Xna.Framework.Input;
using Chasm.Gameplay;
using welsalor.common;
using MessageBox = Chasm.Menus.UI.MessageBox;

namespace Chasm.Menus
{
	public class NameEntry : UIPanelList
	{
		/// <summary>
		/// Together with nameEntryRows this gives a 36-cell grid. Index 35, the last cell, is the
		/// finish cell: Draw shows it with the end texture and Activate1 treats it as done.
		/// </summary>
		private const int nameEntryCharsPerRow = 9;
		private const int nameEntryRows = 4;

		private int nameEntryIndex;
		/// <summary>
		/// Set again by each Show: 8 for the player name, 256 for callback text.
		/// </summary>
		private int nameEntryMaxChars = 8;
		private StringBuilder NameEntryBuilder;
		private WorldSaveState _saveState;

		// Auto repeat timer variables
		private float _keypressHoldTimeout;
		/// <summary>
		/// Current repeat delay for held grid moves. It restarts at keypressHoldTimeoutMax whenever
		/// no direction is held, and it is adjusted on each move.
		/// </summary>
		private float _currentkeypressHoldTimeout;
		private const float keypressHoldTimeoutMax = 0.12f;

		public IList<Keys> NewlyPressedKeys = new List<Keys>();
		public IList<Keys> HeldKeys = new List<Keys>();
		/// <summary>
		/// Keys that were down at the previous ProcessKeys call. previousKeysLastHeld is only
		/// scratch space for the comparison and is emptied before the method ends.
		/// </summary>
		private HashSet<Keys> KeysLastHeld = new HashSet<Keys>();
		private HashSet<Keys> previousKeysLastHeld = new HashSet<Keys>();
		/// <summary>
		/// Earliest time a held key may repeat. A new press pushes it 250 ms out, and each repeat
		/// pushes it 100 ms out.
		/// </summary>
		protected DateTime m_keyRepeatTime = DateTime.MinValue;

		Action _cancelCallback;
		/// <summary>
		/// Set only by the text overload of Show. When it is null, CheckForFinish writes into
		/// _saveState instead.
		/// </summary>
		Func<string, bool> _callback;

		private bool textboxFocused;
		private string[] Characters;

		private int InputWidth = 105;

		public NameEntry() : base()
		{
			NameEntryBuilder = new StringBuilder();
			Action1Action = Activate1;
			Action1Text = Database.GetString("label_input");
			Action2Text = Database.GetString("label_delete");
			CancelAction = CancelButton;
			Action2Action = MenuXbutton;
			RightBumperAction = RightBumper;
			PlayAction3Sound = false;

			showActivate1 = true;
			showActivate2 = true;
			showActivate3 = false;
			showRightBumper = true;
			showCancel = true;
			PlayAction1Sound = false;
			PlayAction2Sound = false;
		}

		/// <summary>
		/// Compares array references, so when the set is AltChars it switches back to UpperChars.
		/// The label names the set that the next press will show.
		/// </summary>
		private void RightBumper()
		{
			if (Characters == CommonStrings.UpperChars)
			{
				RightBumperText = Database.GetString("label_abc");
				Characters = CommonStrings.AltChars;
			}
			else
			{
				RightBumperText = Database.GetString("label_symbols");
				Characters = CommonStrings.UpperChars;
			}
		}

		public void Show(WorldSaveState saveState, Action cancel)
		{
			// Intialize empties the builder, so the saved name must be appended after it.
			Intialize();

			_cancelCallback = cancel;
			// Clearing the callback makes CheckForFinish store the result as this save state's
			// player name.
			_callback = null;
			nameEntryMaxChars = 8;
			InputWidth = 105;

			// Clear string
			nameEntryIndex = 0;
			_saveState = saveState;
			NameEntryBuilder.Append(saveState.PlayerSaveData.Name);
			Title = Database.GetString("newgame_nameentry");
		}

		public void Show(Func<string, bool> callback, string title, string value)
		{
			_cancelCallback = null;
			_callback = callback;
			_saveState = null;
			nameEntryMaxChars = 256;
			Title = title;
			InputWidth = 250;

			// Runs after the limits are set and before the starting value is appended, because it
			// empties the builder.
			Intialize();
			NameEntryBuilder.Append(value);

		}

		private void Intialize()
		{
			Active = true;
			Enabled = true;

			NameEntryBuilder.Clear();
			// Reads the keyboard once so that keys already held when the panel opens are marked as
			// held, not new; what that read types (the select key that opened the panel) is dropped.
			// The input reset that follows drops any menu press left over from opening.
			ProcessKeys();
			NameEntryBuilder.Clear();
			GlobalShare.InputState.Reset();
			Characters = CommonStrings.UpperChars;
			RightBumperText = Database.GetString("label_symbols");
		}

		/// <summary>
		/// Unlike Intialize, this leaves Characters, Active and the input state untouched.
		/// </summary>
		internal override void Reset()
		{
			nameEntryIndex = 0;
			NameEntryBuilder.Remove(0, NameEntryBuilder.Length);
			base.Reset();
		}

		/// <summary>
		/// Splits the keys now down into new presses and keys that were already down at the last
		/// call. It types the first held key once its repeat time has passed, and the first new
		/// key, which restarts the wait at 250 ms. Holding one key thus types it once, again after
		/// 250 ms, and then every 100 ms.
		/// </summary>
		private void ProcessKeys()
		{
			var pressed = GlobalShare.InputState.CurrentKeyboardState.GetPressedKeys();

			NewlyPressedKeys.Clear();
			HeldKeys.Clear();
			//Determine which keys are held or newly pressed
			foreach (var key in KeysLastHeld)
				previousKeysLastHeld.Add(key);
			KeysLastHeld.Clear();

			foreach (var key in pressed)
			{
				if (!previousKeysLastHeld.Contains(key))
				{
					NewlyPressedKeys.Add(key);
					KeysLastHeld.Add(key);
				}
				else
				{
					HeldKeys.Add(key);
					KeysLastHeld.Add(key);
				}
			}
			previousKeysLastHeld.Clear();

			//Process how long keys are held.
			if (HeldKeys.Count > 0)
			{
				if (DateTime.Now > m_keyRepeatTime)
				{
					ProcessKey(HeldKeys[0]);
					m_keyRepeatTime = DateTime.Now.AddMilliseconds(100);
				}
			}

			if (NewlyPressedKeys.Count > 0)
			{
				ProcessKey(NewlyPressedKeys[0]);
				m_keyRepeatTime = DateTime.Now.AddMilliseconds(250);
			}
		}

		protected virtual void ProcessKey(Keys key)
		{
			// Space is taken only after at least one character and below the limit, so the text
			// cannot begin with a space.
			if (key == Keys.Space && NameEntryBuilder.Length > 0 && NameEntryBuilder.Length < nameEntryMaxChars)
			{
				NameEntryBuilder.Append(" ");
				GlobalShare.InputState.Reset();
				return;
			}

			// Arrow keys and Escape type nothing here.
			if (key == Keys.Up || key == Keys.Down || key == Keys.Left || key == Keys.Right || key == Keys.Escape)
				return;
			if (key == Keys.Back && NameEntryBuilder.Length > 0)
			{
				NameEntryBuilder = NameEntryBuilder.Remove(NameEntryBuilder.Length - 1, 1);
				GlobalShare.InputState.Reset();
				return;
			}
			// Enter with text finishes through the same path as picking index 35 on the grid. With
			// empty text it falls through to the typing below.
			if (key == Keys.Enter && NameEntryBuilder.Length > 0)
			{
				nameEntryIndex = 35;
				Activate1();
				GlobalShare.InputState.Reset();
				return;
			}

			if (NameEntryBuilder.Length >= nameEntryMaxChars)
			{
				GlobalShare.InputState.Reset();
				return;
			}
			// The character comes from the shift or plain table, indexed by the key's enum value.
			if (GlobalShare.InputState.CurrentKeyboardState.IsKeyDown(Keys.LeftShift) ||
				GlobalShare.InputState.CurrentKeyboardState.IsKeyDown(Keys.RightShift))
				NameEntryBuilder.Append(ChasmGame.Consoled.ShiftKeys[(int)key]);
			else
				NameEntryBuilder.Append(ChasmGame.Consoled.AllKeys[(int)key]);
			GlobalShare.InputState.Reset();
		}

		public override void Update(float elapsedTime, bool focused)
		{
			if (Active && Enabled)
			{
				// Counts down the wait before a held direction repeats.
				_keypressHoldTimeout -= elapsedTime;

				if (textboxFocused)
				{
					// The delete hint is hidden while the keyboard types into the box.
					showActivate2 = false;
					ProcessKeys();
				}
				else
				{
					showActivate2 = true;
				}

				// Left and right moves stay within the current row. min and max are the first and
				// last indices of that row, with max clamped to the last character. For index 13,
				// row is 1, min is 9 and max is 17, so right from 17 wraps to 9 and left from 9
				// wraps to 17.
				int row = nameEntryIndex / nameEntryCharsPerRow;
				int min = (row + 1) * nameEntryCharsPerRow - nameEntryCharsPerRow;
				int max = (row + 1) * nameEntryCharsPerRow - 1;
				int i;

				if (max >= Characters.Length)
					max = Characters.Length - 1;

				// A fresh press always moves. A held direction moves only once the countdown has
				// run out, and each move sets the next wait from HeadToFloat applied to the
				// current delay with 0.08 and 0.006.
				if (GlobalShare.InputState.MenuRight || (GlobalShare.InputState.MenuRightHold && _keypressHoldTimeout <= 0))
				{
					_currentkeypressHoldTimeout = Utility.HeadToFloat(_currentkeypressHoldTimeout, 0.08f, 0.006f);
					_keypressHoldTimeout = _currentkeypressHoldTimeout;
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
					nameEntryIndex++;

					if (nameEntryIndex > max || nameEntryIndex >= Characters.Length)
						nameEntryIndex = min;
				}
				else if (GlobalShare.InputState.MenuLeft || (GlobalShare.InputState.MenuLeftHold && _keypressHoldTimeout <= 0))
				{
					_currentkeypressHoldTimeout = Utility.HeadToFloat(_currentkeypressHoldTimeout, 0.08f, 0.006f);
					_keypressHoldTimeout = _currentkeypressHoldTimeout;
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
					nameEntryIndex--;

					if (nameEntryIndex < min)
						nameEntryIndex = max;
				}
				else if (GlobalShare.InputState.MenuUp || (GlobalShare.InputState.MenuUpHold && _keypressHoldTimeout <= 0))
				{
					_currentkeypressHoldTimeout = Utility.HeadToFloat(_currentkeypressHoldTimeout, 0.08f, 0.006f);
					_keypressHoldTimeout = _currentkeypressHoldTimeout;
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
					if (row == 0)
					{
						// From the top row, up goes to the same column of the bottom row (27
						// onward). If the bottom row has no character there, it goes to row 2 (18
						// onward) instead.
						i = nameEntryIndex - min;
						nameEntryIndex = 27 + i;
						if (nameEntryIndex >= Characters.Length)
							nameEntryIndex = 18 + i;
					}
					else
					{
						nameEntryIndex -= nameEntryCharsPerRow;
					}
				}
				else if (GlobalShare.InputState.MenuDown || (GlobalShare.InputState.MenuDownHold && _keypressHoldTimeout <= 0))
				{
					_currentkeypressHoldTimeout = Utility.HeadToFloat(_currentkeypressHoldTimeout, 0.08f, 0.006f);
					_keypressHoldTimeout = _currentkeypressHoldTimeout;
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
					// From the bottom row, down returns to the same column of the top row.
					if (row == (nameEntryRows - 1))
					{
						nameEntryIndex = nameEntryIndex - min;
					}
					else
						nameEntryIndex += nameEntryCharsPerRow;

					// If the target is past the last character, the index drops by (row + 1) * 9,
					// which lands in the same column of the top row. For example, with 30
					// characters, down from 24 gives 33, which becomes 6.
					if (nameEntryIndex >= Characters.Length)
						nameEntryIndex -= (row + 2) * nameEntryCharsPerRow - nameEntryCharsPerRow;
				}

				// With no direction held, the next held repeat waits about 0.3 seconds and the
				// delay starts again from 0.12.
				if (!GlobalShare.InputState.MenuDownHold && !GlobalShare.InputState.MenuUpHold &&
					!GlobalShare.InputState.MenuLeftHold && !GlobalShare.InputState.MenuRightHold)
				{
					_keypressHoldTimeout = 0.29999998f;
					_currentkeypressHoldTimeout = keypressHoldTimeoutMax;
				}

				// The start button finishes from anywhere in the grid, not only from the finish
				// cell.
				if (GlobalShare.InputState.MenuStartButton)
				{
					CheckForFinish();
				}
			}
			base.Update(elapsedTime, focused);
		}

		private void MenuXbutton()
		{
			// Removes the last character. On empty text it only plays the error sound.
			if (NameEntryBuilder.Length > 0)
			{
				NameEntryBuilder.Remove(NameEntryBuilder.Length - 1, 1);
				SoundHelper.Play(SoundHelper.SoundEffectType.NPC_Dialogue);
			}
			else
			{
				SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
			}
		}

		/// <summary>
		/// The cancel callback runs at most once per Show because it is cleared after use. The
		/// callback overload of Show sets none.
		/// </summary>
		private void CancelButton()
		{
			if (_cancelCallback != null)
			{
				_cancelCallback();
				_cancelCallback = null;
			}

			Active = false;
		}

		/// <summary>
		/// Empty text is refused with the error sound. With a callback, its answer decides: true
		/// closes the panel, while false keeps it open and shows the message stored under
		/// backerrewards_emailinvalid. Without a callback, the text becomes the save state's player
		/// name. Menu input is reset in every case.
		/// </summary>
		private void CheckForFinish()
		{
			if (NameEntryBuilder.Length > 0)
			{
				if (_callback != null)
				{
					if (_callback(NameEntryBuilder.ToString()))
					{
						SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
						Active = false;
					}
					else
					{
						SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
						MenuManager.Confirmation.Show(Database.GetString("backerrewards_emailinvalid"), true, null);
					}
				}
				else
				{
					_saveState.PlayerSaveData.Name = NameEntryBuilder.ToString();
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
					Active = false;
				}
			}
			else
			{
				SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
			}

			GlobalShare.InputState.Reset();
		}
		private void Activate1()
		{
			// Index 35 is the finish cell. Any other index appends that cell's character while the
			// text is under its limit.
			if (nameEntryIndex == 35)
			{
				CheckForFinish();
			}
			else if (NameEntryBuilder.Length < nameEntryMaxChars)
			{
				if (Characters.Length >= nameEntryIndex)
					NameEntryBuilder.Append(Characters[nameEntryIndex]);
				SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Input);
			}
			else
			{
				SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
			}
		}

		public override void Draw(SpriteBatch spriteBatch, float opacity)
		{
			if (Active)
			{
				float localOpacity = opacity;
				float pulse = Math.Abs((float)Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 4));
				Color messageBoxColor = new Color(108, 49, 81) * localOpacity;
				Color messageBoxColor2 = new Color(232, 197, 131) * localOpacity;
				Color messageBoxColorDropShadow = new Color(25, 9, 26) * localOpacity;

				MenuManager.DrawMenuTitle(spriteBatch, Title, localOpacity);

				// xPos centres the box horizontally for the current InputWidth.
				int xPos = GlobalShare.NativeResolution.X / 2 - InputWidth / 2;

				// Draw first textbox
				spriteBatch.DrawRectangle(new Rectangle(xPos, 41, InputWidth, 16), messageBoxColor, filled: true);
				// Drawn one pixel above the darker box, which leaves a shadow line below it. The
				// box pulses in colour while the keyboard types into it.
				spriteBatch.DrawRectangle(new Rectangle(xPos, 40, InputWidth, 16), textboxFocused ? GraphicUtil.ColorPulse(messageBoxColor2, new Color(226, 36, 12), 5) : messageBoxColor2, filled: true);

				// Draw text
				string tempString = NameEntryBuilder.ToString();
				int elapsedChars;
				// Drops leading characters until the text fits in InputWidth minus 10, so long
				// text shows its end. For example, a long entry in the 250-pixel box shows only
				// the last characters that fit in 240 pixels.
				for (elapsedChars = 0; GlobalShare.Font_Large_Bold.MeasureString(tempString).X > InputWidth - 10 && tempString.Length > 0; elapsedChars++, tempString = tempString.Substring(1))
				{ }
				spriteBatch.DrawString(GlobalShare.Font_Large_Bold, tempString, new Vector2(xPos + 4, 41), Color.White * localOpacity, messageBoxColorDropShadow);

				int txtWidth = (int)GlobalShare.Font_Large_Bold.MeasureString(tempString).X;

				// Draw line
				if (NameEntryBuilder.Length != nameEntryMaxChars)
				{
					spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(xPos + txtWidth + 5, 50, 6, 1), Color.White * (pulse * localOpacity));
				}

				// Draw Made up of big boxes
				MessageBox.DrawModelLarge(spriteBatch, new Point(77, 62), new Point(233, 106), false, opacity, true);

				// Draw keys
				Vector2 charPos = new Vector2(93, 70);
				// Cells are 25 pixels apart both across and down, starting at (93, 70). x counts
				// columns and wraps after nine, which moves the row down.
				int x = 0;
				const int charWidth = 25;

				for (int i = 0; i < Characters.Length; i++)
				{
					Vector2 charPos2 = charPos;
					charPos2.X += (x * charWidth);
					float sW = GlobalShare.Font_Large_Bold.MeasureString(Characters[i]).X;

					// The highlight is 18 pixels wide and starts 9 pixels left of the cell point.
					// The character is then shifted left by half its measured width, so both are
					// centred on the same point.
					if (i == nameEntryIndex)
					{
						spriteBatch.DrawRectangle(new Rectangle((int)charPos2.X - 9, (int)charPos2.Y - 1, 18, 16), Color.Lerp(new Color(255, 182, 44), new Color(226, 36, 12), pulse) * localOpacity, filled: true);
					}

					charPos2.X -= (int)(sW / 2.0f);

					if (i == 35)
					{
						spriteBatch.Draw(Database.TextureAtlas["UI/ui_nameentry_end"].Wrap.Texture, new Vector2(charPos2.X - 7, charPos2.Y - 1), Database.TextureAtlas["UI/ui_nameentry_end"].SrcRect, Color.White * localOpacity);
					}
					else
					{
						spriteBatch.DrawString(GlobalShare.Font_Large_Bold, Characters[i], new Vector2(charPos2.X, charPos2.Y + 1), messageBoxColorDropShadow);
						spriteBatch.DrawString(GlobalShare.Font_Large_Bold, Characters[i], charPos2, Color.White * localOpacity);
					}
					x++;

					if (x > 8)
					{
						x = 0;
						charPos.Y += charWidth;
					}
				}
			}
			base.Draw(spriteBatch, opacity);
		}
	}
}
