/*
 * A panel for entering a hexadecimal world seed. Show loads the save state's SeedHex into the
 * static NameEntryBuilder and wires the panel buttons: Action1 types the cell under the cursor, or
 * acts on two special cells, and Action2 deletes the last character. Cell 16 generates a random
 * seed, and cell 17 parses the text as hex into the save state's Seed and closes the panel. Update
 * moves the cursor over a grid of six columns by three rows, repeats moves while a direction is
 * held, and handles clipboard copy and paste. Draw lays out the cells with the same index order,
 * so cursor positions and drawn cells match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Graphics;
using SDL2;

using Chasm.Gameplay;
using Chasm.Menus.UI;

namespace Chasm.Menus
{
	/// <summary>
	/// Provides user interface for entering new hex values for
	/// world seed.
	/// </summary>
	public class SeedEntry : UIPanel
	{
		/// <summary>
		/// Number of characters per row
		/// </summary>
		private const int nameEntryCharsPerRow = 6;
		/// <summary>
		/// Number of rows
		/// </summary>
		private const int nameEntryRows = 3;
		/// <summary>
		/// Maximum characters in a name
		/// </summary>
		private const int nameEntryMaxChars = 8;
		/// <summary>
		/// Repeat delay restored whenever no direction is held; each repeat hands
		/// Utility.HeadToFloat a target 0.04 below it (0.08) and a step of 0.006.
		/// </summary>
		private const float keypressHoldTimeoutMax = 0.12f;

		/// <summary>
		/// Index on keyboard.
		/// </summary>
		private int nameEntryIndex;
		/// <summary>
		/// This string builder is shared so that other classes
		/// can access the new name entered,
		/// </summary>
		public static StringBuilder NameEntryBuilder;

		/// <summary>
		/// World save state being created or edited.
		/// </summary>
		private WorldSaveState _saveState;

		/// <summary>
		/// Countdown that a held direction must reach before the cursor moves again; pressing a
		/// direction moves the cursor regardless of it.
		/// </summary>
		private float _keypressHoldTimeout = 0f;
		/// <summary>
		/// Delay copied into the countdown on each move; every move replaces it with the result of
		/// HeadToFloat, and releasing all directions resets it to keypressHoldTimeoutMax.
		/// </summary>
		private float _currentkeypressHoldTimeout = 0f;

		public SeedEntry()
		{
			// The builder is static, so constructing another SeedEntry replaces the instance that
			// other code reads the text from.
			NameEntryBuilder = new StringBuilder();
		}

		public void Close()
		{
			if (Active)
			{
				this.Enabled = false;
				this.Active = false;
				GlobalShare.InputState.Reset();
			}
		}

		public void Show(WorldSaveState saveState)
		{
			this.Enabled = true;
			this.nameEntryIndex = 0;
			// Empties the text before appending the seed, so the pad opens with the save state's
			// current seed.
			NameEntryBuilder.Remove(0, NameEntryBuilder.Length);
			NameEntryBuilder.Append(saveState.SeedHex);

			this.Title = Database.GetString("newgame_seedentry");

			GlobalShare.InputState.Reset();
			_saveState = saveState;
			Action1Text = Database.GetString("label_input");
			Action2Text = Database.GetString("label_delete");
			Action1Action = Action1;
			Action2Action = Action2;
			CancelAction = Close;
			ShowButtons = true;
			ActionsEnabled = true;
			this.showActivate1 = true;
			this.showActivate2 = true;
			this.showCancel = true;
			Active = true;
		}

		private void Action2()
		{
			if (NameEntryBuilder.Length > 0)
			{
				// Removes only the last character; on empty text the error sound plays instead.
				NameEntryBuilder.Remove(NameEntryBuilder.Length - 1, 1);
				SoundHelper.Play(SoundHelper.SoundEffectType.NPC_Interact);
			}
			else
			{
				SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
			}
		}

		private void Action1()
		{
			// Cells 16 and 17 are the last two cells of the 6x3 grid (row 2, columns 4 and 5),
			// used as the random-seed and finish buttons instead of characters.
			if (nameEntryIndex == 16)
			{
				if (NameEntryBuilder.Length > 0)
				{
					NameEntryBuilder.Remove(0, NameEntryBuilder.Length);
				}
				// Replaces the whole text with a newly generated seed string.
				NameEntryBuilder.Append(GlobalShare.Game.GenerateSeed(true));
				SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
			}
			else if (nameEntryIndex == 17)
			{
				if (NameEntryBuilder.Length > 0)
				{
					// Parsed as hexadecimal into an int, so eight-digit values from 80000000
					// upward come back negative, e.g. FFFFFFFF gives -1.
					_saveState.Seed = int.Parse(NameEntryBuilder.ToString(),
						System.Globalization.NumberStyles.HexNumber);
					Close();
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
				}
				else
				{
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
				}
				GlobalShare.InputState.Reset();
			}
			else
			{
				if (NameEntryBuilder.Length < nameEntryMaxChars)
				{
					// Any other cell appends the character at that index of
					// CommonStrings.SeedChars, up to eight characters.
					NameEntryBuilder.Append(CommonStrings.SeedChars[nameEntryIndex]);
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Input);
				}
				else
				{
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
				}
			}
		}

		public override void Update(float elapsedTime, bool focused)
		{
			// Copy and paste go before the panel's buttons: C is also the cancel key, which would
			// close the pad instead.
			if (!GlobalShare.InputState.CopyButton && !GlobalShare.InputState.PasteButton)
				base.Update(elapsedTime, focused);

			// Grid input is handled only while the pad is both shown and enabled.
			if (Active && Enabled)
			{
				// The countdown runs every frame. The row bounds below are taken from the cursor
				// before any move, e.g. index 9 gives row 1, lowBound 6 and highBound 11.
				_keypressHoldTimeout -= elapsedTime;

				// Detect which row we are on.
				int row = nameEntryIndex / nameEntryCharsPerRow;
				// The lower bound of the current row.
				int lowBound = (row + 1) * nameEntryCharsPerRow - nameEntryCharsPerRow;
				// The upper bound of the current row.
				int highBound = (row + 1) * nameEntryCharsPerRow - 1;

				if (GlobalShare.InputState.CopyButton)
				{
					// Puts the current text on the system clipboard through SDL and skips cursor
					// movement this frame.
					SDL.SDL_SetClipboardText(NameEntryBuilder.ToString());
					return;
				}
				else if (GlobalShare.InputState.PasteButton)
				{
					// Pasting replaces the text: the builder is cleared even when the clipboard
					// returns null.
					NameEntryBuilder.Clear();
					string str = "";
					str = SDL.SDL_GetClipboardText();
					if (str != null)
					{
						str = str.Trim();
						// Truncation happens before filtering, so invalid characters still count
						// toward the eight. Each kept character is upper-cased and must appear in
						// SeedChars, so the result can be shorter than eight.
						if (str.Length > nameEntryMaxChars)
							str = str.Substring(0, nameEntryMaxChars);
						foreach (char c in str)
						{
							char x = char.ToUpper(c);
							// Validate each string
							if (CommonStrings.SeedChars.Contains(x.ToString()))
							{
								NameEntryBuilder.Append(x);
							}
						}
					}
					return;
				}
				else
				{
					// Move by one, if we are at the end of the
					// row, move to next.
					if (GlobalShare.InputState.MenuRight
						|| (GlobalShare.InputState.MenuRightHold
							&& _keypressHoldTimeout <= 0))
					{
						// Each move updates the repeat delay and restarts the countdown from it,
						// so a held direction keeps stepping at that pace.
						_currentkeypressHoldTimeout = Utility.HeadToFloat(_currentkeypressHoldTimeout,
							keypressHoldTimeoutMax - 0.04f, 0.006f);
						_keypressHoldTimeout = _currentkeypressHoldTimeout;
						SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
						nameEntryIndex++;
						// Right wraps within the row, e.g. from 11 back to 6.
						if (nameEntryIndex > highBound)
						{
							// Reset it to go back to the beginning of the row
							nameEntryIndex = lowBound;
						}
					}
					else if (GlobalShare.InputState.MenuLeft
						|| (GlobalShare.InputState.MenuLeftHold
							&& _keypressHoldTimeout <= 0))
					{
						_currentkeypressHoldTimeout = Utility.HeadToFloat(_currentkeypressHoldTimeout,
							keypressHoldTimeoutMax - 0.04f, 0.006f);
						_keypressHoldTimeout = _currentkeypressHoldTimeout;
						SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
						nameEntryIndex--;
						// Left wraps within the row, e.g. from 6 to 11.
						if (nameEntryIndex < lowBound)
						{
							// Reset it to go back to the end of the row
							nameEntryIndex = highBound;
						}
					}
					else if (GlobalShare.InputState.MenuUp
						|| (GlobalShare.InputState.MenuUpHold
							&& _keypressHoldTimeout <= 0))
					{
						_currentkeypressHoldTimeout = Utility.HeadToFloat(_currentkeypressHoldTimeout,
							keypressHoldTimeoutMax - 0.04f, 0.006f);
						_keypressHoldTimeout = _currentkeypressHoldTimeout;
						SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
						// Up from the top row jumps to the same column of the bottom row, e.g.
						// index 3 gives diff 3 and lands on 2*6+3 = 15.
						if (row == 0)
						{
							int diff = nameEntryIndex - lowBound;
							nameEntryIndex = (nameEntryRows - 1) * nameEntryCharsPerRow + diff;
						}
						else
						{
							nameEntryIndex -= nameEntryCharsPerRow;
						}
					}
					else if (GlobalShare.InputState.MenuDown
						|| (GlobalShare.InputState.MenuDownHold
							&& _keypressHoldTimeout <= 0))
					{
						_currentkeypressHoldTimeout = Utility.HeadToFloat(_currentkeypressHoldTimeout,
							keypressHoldTimeoutMax - 0.04f, 0.006f);
						_keypressHoldTimeout = _currentkeypressHoldTimeout;
						SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
						if (row == nameEntryRows - 1)
						{
							// Down from the bottom row subtracts lowBound (12), landing on the
							// same column of the top row, e.g. 15 becomes 3.
							nameEntryIndex -= lowBound;
						}
						else
						{
							nameEntryIndex += nameEntryCharsPerRow;
						}
					}
				}

				if (!GlobalShare.InputState.MenuDownHold
					&& !GlobalShare.InputState.MenuUpHold
					&& !GlobalShare.InputState.MenuLeftHold
					&& !GlobalShare.InputState.MenuRightHold)
				{
					// With no direction held, the countdown becomes about 0.3 s and the delay
					// returns to keypressHoldTimeoutMax, so the next hold starts from the slow end
					// again.
					_keypressHoldTimeout = 0.29999998f;
					_currentkeypressHoldTimeout = keypressHoldTimeoutMax;
				}
			}
		}

		public override void Draw(SpriteBatch spriteBatch, float opacity)
		{
			base.Draw(spriteBatch, opacity);

			if (Active)
			{
				float alpha = opacity;

				// Swings between 0 and 1, repeating every π/4 ≈ 0.79 s of game time; it drives the
				// caret blink and the selected cell's colour.
				float attentionEffect = Math.Abs(
					(float)Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 4));

				Color boarderCopy = new Color(108, 49, 81) * alpha;
				Color mainBodyCopy = new Color(232, 197, 131) * alpha;
				Color shadowCopy = new Color(25, 9, 26) * alpha;

				// Title
				MenuManager.DrawMenuTitle(spriteBatch, this.Title, alpha);

				// Name Full Draw
				Extensions.DrawRectangle(spriteBatch,
					new Rectangle(140, 41, 105, 16),
					boarderCopy, true);
				// Drawn one pixel above the border-coloured rectangle, so the border shows as a
				// one-pixel edge underneath.
				Extensions.DrawRectangle(spriteBatch,
					new Rectangle(140, 40, 105, 16),
					mainBodyCopy, true);

				// Name Text
				spriteBatch.DrawString(GlobalShare.Font_Large_Bold,
					NameEntryBuilder,
					new Vector2(144, 42),
					shadowCopy);
				// The white pass sits one pixel above the shadow pass to give the text a drop
				// shadow.
				spriteBatch.DrawString(GlobalShare.Font_Large_Bold,
					NameEntryBuilder,
					new Vector2(144, 41),
					Color.White * alpha);
				// Name Attention Marker
				// Get text dimension.
				int nameSize = (int)GlobalShare.Font_Large_Bold.MeasureString(NameEntryBuilder).X;
				// The caret after the text is hidden once the text reaches eight characters, since
				// no more can be typed.
				if (NameEntryBuilder.Length != nameEntryMaxChars)
				{
					spriteBatch.Draw(GlobalShare.WhitePixel,
						new Rectangle(143 + nameSize + 2, 50, 6, 1),
						Color.White * (attentionEffect * alpha));
				}

				// Keyboard Boarder
				MessageBox.DrawModelLarge(spriteBatch,
					new Point(107, 62),
					new Point(169, 82), false, opacity);
				// Keyboard chars.
				Vector2 pos = new Vector2(129, 70);

				int x = 0;
				// yRelativity is used as both the column step and the row step, 25 pixels each.
				int yRelativity = 25;
				// The cell index i is compared with nameEntryIndex, and every six cells start a
				// new row, matching the cursor grid in Update.
				for (int i = 0; i < CommonStrings.SeedChars.Length; i++)
				{
					var stringPos = pos;
					stringPos.X += (x * yRelativity);
					float measureSize = GlobalShare.Font_Large_Bold.MeasureString(
						CommonStrings.SeedChars[i]).X;
					// Selected character draw
					if (i == nameEntryIndex)
					{
						// Highlight box of 18 by 16 pixels starting (25-7)/2 = 9 pixels left of
						// the cell, coloured between orange and red by attentionEffect.
						Extensions.DrawRectangle(spriteBatch,
							new Rectangle((int)stringPos.X - (yRelativity - 7) / 2,
								(int)stringPos.Y - 1,
								18, 16),
							Color.Lerp(new Color(255, 182, 44),
								new Color(226, 36, 12), attentionEffect) * alpha,
							true);
					}
					// Glyphs are centred on the cell by shifting left half their measured width.
					stringPos.X -= (int)(measureSize / 2);
					// Cells 16 and 17 are drawn as the Rnd label and the end icon, matching the
					// special cases in Action1.
					if (i == 16)
					{
						spriteBatch.DrawString(GlobalShare.Font_Regular,
							"Rnd",
							new Vector2(stringPos.X - 6, stringPos.Y),
							Color.White * alpha);
					}
					else if (i == 17)
					{
						spriteBatch.Draw(Database.TextureAtlas["UI/ui_nameentry_end"].Wrap.Texture,
							new Vector2(stringPos.X - 7, stringPos.Y - 1),
							Database.TextureAtlas["UI/ui_nameentry_end"].SrcRect,
							Color.White * alpha);
					}
					else
					{
						spriteBatch.DrawString(GlobalShare.Font_Large_Bold,
							CommonStrings.SeedChars[i],
							new Vector2(stringPos.X, stringPos.Y + 1),
							shadowCopy);
						spriteBatch.DrawString(GlobalShare.Font_Large_Bold,
							CommonStrings.SeedChars[i],
							stringPos,
							Color.White * alpha);
					}
					x++;
					// Next row reset the x
					if (x > nameEntryCharsPerRow - 1)
					{
						x = 0;
						pos.Y += yRelativity;
					}
				}
			}
		}
	}
}
