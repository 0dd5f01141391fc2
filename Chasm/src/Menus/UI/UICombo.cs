/*
 * Draws a labelled setting that cycles through a fixed list of strings. While it has focus and is
 * active, the left and right menu inputs step through the list with wraparound and raise
 * ValueChanged. Draw centres the current value at a fixed offset and, when focused, pulses its
 * colour and adds arrows on both sides. SetSelection sets the starting choice without raising the
 * event.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Chasm.Gameplay;
using Chasm.Graphics;

namespace Chasm.Menus.UI
{
	public class UICombo : UISetting
	{
		public override void Update(float elapsedTime, bool focused)
		{
			base.Update(elapsedTime, focused);
			if(!(IsFocused && Active))
			{
				return;
			}
			if(GlobalShare.InputState.MenuLeft)
			{
				// Wraps from the first item to the last; with 3 items, left at index 0 goes to 2.
				SelectedIndex--;
				if(SelectedIndex < 0)
				{
					SelectedIndex = _items.Count-1;
				}
				Value = _items[SelectedIndex];
				ValueModified();
			}
			else if(GlobalShare.InputState.MenuRight)
			{
				// Wraps past the end back to 0; with 3 items, right at index 2 gives 0.
				SelectedIndex++;
				if(SelectedIndex >= _items.Count)
				{
					SelectedIndex = 0;
				}
				Value = _items[SelectedIndex];
				ValueModified();
			}
		}

		public override void Draw(SpriteBatch spriteBatch, float opacity)
		{
			base.Draw(spriteBatch, opacity);
			Vector2 pos = RelativePosition;
			float onOpacity = opacity;
			Color fontColor = ColorPalette.UIRed*onOpacity;
			// |sin(5t)| repeats every π/5 s, about 0.63 s, and blends the two reds.
			float s = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds*5));
			fontColor = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, s)*onOpacity;
			spriteBatch.DrawString(
				GlobalShare.Font_Large,
				Name,
				new Vector2(pos.X, pos.Y),
				IsFocused?fontColor:ColorPalette.UILightBlueText*onOpacity
			);

			int valueLocation = (int)pos.X + ValueOffsetPosition;
			string val = Value.ToString();

			float valSize = GlobalShare.Font_Large.MeasureString(val).X;
			// The value is centred on valueLocation, so half its measured width is subtracted.
			float valOffset = valSize/2.0f;
			int valLoc = (int)(valueLocation - valOffset);
			spriteBatch.DrawString(GlobalShare.Font_Large, val, new Vector2(valLoc, pos.Y), IsFocused?fontColor:Color.White*onOpacity);

			if(IsFocused)
			{
				// The left arrow is flipped horizontally and sits 8 px before the text; the right
				// one starts 5 px after it.
				spriteBatch.Draw(
					Database.TextureAtlas["UI/npc_interact_arrow"].Wrap.Texture,
					new Vector2((int)(valueLocation - valOffset - 8), pos.Y + 3),
					Database.TextureAtlas["UI/npc_interact_arrow"].SrcRect,
					fontColor,
					0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 1.0f);
				spriteBatch.Draw(
					Database.TextureAtlas["UI/npc_interact_arrow"].Wrap.Texture,
					new Vector2((int)(valueLocation + valOffset + 5), pos.Y + 3),
					Database.TextureAtlas["UI/npc_interact_arrow"].SrcRect,
					fontColor);
			}
		}

		/// <summary>
		/// Items must be non-empty, because index 0 is read at once.
		/// </summary>
		public UICombo(List<string> items)
		{
			Name = Database.GetString("options_game_language");
			_items = items;
			SelectedIndex = 0;
			Value = _items[SelectedIndex];
			Active = true;
		}

		void ValueModified()
		{
			if(ValueChanged!=null)
			{
				ValueChanged();
			}
		}

		/// <summary>
		/// A blank or unknown item falls back to index 0. ValueChanged is not raised here.
		/// </summary>
		public void SetSelection(string item)
		{
			if(!String.IsNullOrWhiteSpace(item))
			{
				SelectedIndex = _items.IndexOf(item);
				if(SelectedIndex < 0)
				{
					SelectedIndex = 0;
				}
			}
			else
			{
				SelectedIndex = 0;
			}
			Value = _items[SelectedIndex];
		}

		public string Value;
		public Action ValueChanged;
		List<string> _items;
		public int SelectedIndex;
		public int ValueOffsetPosition = 115;
	}
	
}
