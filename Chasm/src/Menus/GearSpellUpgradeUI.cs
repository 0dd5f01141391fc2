/*
 * Lists the local player's spells, keeping one per base type, and lets the player scroll through
 * them in a window four rows tall. Show turns the panel on and calls RefreshDisplay, which
 * rebuilds items in a fixed order and selects the spell in hand. Update moves SelectedIndex on
 * menu up and down and adjusts inventoryLineOffset so the selection stays among the visible rows.
 * DrawInventory reads the same three fields to draw the scroll bar, the pulsing highlight, the
 * visible rows, the level line and the description bar.
 */
using Chasm.Gameplay;
using Chasm.Gameplay.Weapons;
using Chasm.Menus.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Chasm.Menus
{
	public class GearSpellUpgradeUI : UIPanelList
	{
		private const int ItemsTall = 4;

		private const int ItemSpacing = 8;

		private int SelectedIndex;

		/// <summary>
		/// Index of the first item in the visible window; SelectedIndex is kept between this value
		/// and this value plus three.
		/// </summary>
		private int inventoryLineOffset;

		private List<Item> items;

		/// <summary>
		/// The six spell fields hold the last spell found for each base type during RefreshDisplay
		/// and are cleared at the start of every refresh.
		/// </summary>
		private Spell _blade;

		private Spell _axes;

		private Spell _boomerang;

		private Spell _shuriken;

		private Spell _molotov;

		private Spell _shield;

		public string ActivateButtonText => Database.GetString("label_change");

		public bool BackButton()
		{
			base.Active = false;
			return false;
		}

		public GearSpellUpgradeUI()
		{
			items = new List<Item>();
		}

		public bool ActivateButton()
		{
			return true;
		}

		/// <summary>
		/// Opening through Show rather than setting Active alone matters, because only
		/// RefreshDisplay rebuilds items and the selection.
		/// </summary>
		public void Show()
		{
			base.Active = true;
			RefreshDisplay();
		}

		private void RefreshDisplay()
		{
			items.Clear();
			SelectedIndex = 0;
			inventoryLineOffset = 0;
			_blade = null;
			_axes = null;
			_boomerang = null;
			_shuriken = null;
			_shield = null;
			_molotov = null;
			// Non-spell items fail the as cast and are skipped.
			IEnumerator<Item> itemEnumerator = GlobalShare.LocalPlayer.GetItemEnumerator();

			Spell spell;
			while (itemEnumerator.MoveNext())
			{
				spell = (itemEnumerator.Current as Spell);
				if (spell != null)
				{
					// Spells are grouped by base type, so different SpellType values with the same
					// base fill one slot; if several share a base, the last one enumerated wins.
					SpellType spellBase = Spell.GetSpellBase(spell.SpellType);
					switch (spellBase)
					{
					case SpellType.ProjectileShield:
						_shield = spell;
						continue;
					case SpellType.Blades:
						_blade = spell;
						continue;
					case SpellType.Axes:
						_axes = spell;
						continue;
					case SpellType.Shuriken:
						_shuriken = spell;
						continue;
					case SpellType.Boomerang:
						_boomerang = spell;
						continue;
					}
					// Molotov is matched after the switch; spells with any other base reach this
					// point and are ignored.
					if (spellBase == SpellType.Molotov)
					{
						_molotov = spell;
					}
				}
			}

			// Display order is fixed as blade, axes, boomerang, shuriken, shield, molotov, with
			// missing kinds skipped, so the list holds zero to six entries.
			if (_blade != null)
			{
				items.Add(_blade);
			}
			if (_axes != null)
			{
				items.Add(_axes);
			}
			if (_boomerang != null)
			{
				items.Add(_boomerang);
			}
			if (_shuriken != null)
			{
				items.Add(_shuriken);
			}
			if (_shield != null)
			{
				items.Add(_shield);
			}
			if (_molotov != null)
			{
				items.Add(_molotov);
			}

			// Selects the spell in hand and scrolls so it becomes the bottom row once it lies
			// beyond the first four; with six items and the hand at index 5, the offset is
			// 5+1-4=2, showing rows 2 to 5. If nothing matches, the selection stays at 0.
			for (int i = 0; i < items.Count; i++)
			{
				if ((object)GlobalShare.LocalPlayer.ItemHand == items[i])
				{
					SelectedIndex = i;
					if (SelectedIndex >= 4)
					{
						inventoryLineOffset = SelectedIndex + 1 - 4;
					}
					else
					{
						inventoryLineOffset = 0;
					}
				}
			}
		}

		public Spell SelectedItem
		{
			get
			{
				// An empty list gives index 0 against count 0, so null is returned.
				if (SelectedIndex >= items.Count)
				{
					return null;
				}
				return items[SelectedIndex] as Spell;
			}
		}

		public bool PlayActivateSound
		{
			get
			{
				return false;
			}
		}

		public void Focused()
		{
		}

		public override void Update(float elapsedTime, bool focused)
		{
			// With no items, input is ignored.
			if (items.Count > 0)
			{
				if (GlobalShare.InputState.MenuDown)
				{
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move, 0f);
					// Moving past the last item wraps to the top and resets the window; otherwise
					// the window scrolls by one when the selection passes its last row, for
					// example from index 3 to 4 with offset 0.
					SelectedIndex++;
					if (SelectedIndex > items.Count - 1)
					{
						SelectedIndex = 0;
						inventoryLineOffset = 0;
					}
					int num = inventoryLineOffset + 4 - 1;
					if (SelectedIndex > num)
					{
						inventoryLineOffset++;
					}
				}
				if (GlobalShare.InputState.MenuUp)
				{
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move, 0f);
					// Wrapping up from index 0 jumps to the last item and shows it as the bottom
					// row; with six items this gives index 5 and offset 2.
					SelectedIndex--;
					if (SelectedIndex < 0)
					{
						SelectedIndex = items.Count - 1;
						inventoryLineOffset = 0;
						if (SelectedIndex >= 4)
						{
							inventoryLineOffset = SelectedIndex + 1 - 4;
						}
					}
					if (SelectedIndex < inventoryLineOffset)
					{
						inventoryLineOffset--;
					}
				}
			}
		}

		public void DrawInventory(SpriteBatch sb, float opacity)
		{
			// Layout: the panel's left x is 152, its size is 195 by 77, its top y is 45, and num3
			// is the 73-pixel scroll track.
			int num = 152;
			Point point = new Point(195, 77);
			int num2 = 45;
			int num3 = point.Y - 4;
			// The thumb height is the share of the list that is visible; six items give
			// floor(73*4/6)=48. It is clamped to the range 4 to 73, so two items, which give 146,
			// become 73.
			int num4 = (int)Math.Floor((float)num3 * (4f / (float)items.Count));
			MessageBox.DrawOutlineMenu(sb, new Point(num - 2, num2), point, ColorPalette.UIBlueOutlines);
			if (num4 > num3)
			{
				num4 = num3;
			}
			else if (num4 < 4)
			{
				num4 = 4;
			}
			// The thumb top follows the offset's share of the list; offset 2 of 6 gives 47+24=71.
			// It is then capped at num6, here 47+73-48=72, so the thumb never passes the track's
			// end.
			int num5 = num2 + 2 + (int)((float)num3 * ((float)inventoryLineOffset / (float)items.Count));
			int num6 = num2 + 2 + num3 - num4;
			if (num5 > num6)
			{
				num5 = num6;
			}
			sb.Draw(GlobalShare.WhitePixel, new Rectangle(num + point.X - 9, num5, 4, num4), ColorPalette.UILightBlueText * 1f);
			int num7 = num2 + 1;
			int num8 = num + 2;
			int num9 = 18;
			if (items.Count > 0)
			{
				int num10 = point.X - 15;
				int num11 = num9 - 1;
				// Rows are 18 pixels apart starting at y 46, and the highlight is 17 tall, which
				// leaves a one-pixel gap between rows.
				int num12 = num7 + (SelectedIndex - inventoryLineOffset) * num9 + 1;
				// Because |sin(5t)| runs from 0 to 1, the border colour blends between the two
				// reds and repeats about every 0.63 seconds.
				float value = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5.0));
				Color b = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, value);
				// A solid red fill is drawn first, then one-pixel left, top, right and bottom
				// edges in the pulsing colour.
				sb.Draw(GlobalShare.WhitePixel, new Rectangle(num8 - 1, num12, num10 + 2, num11), ColorPalette.UIRed);
				sb.Draw(GlobalShare.WhitePixel, new Rectangle(num8 - 2, num12 + 1, 1, num11 - 1), b);
				sb.Draw(GlobalShare.WhitePixel, new Rectangle(num8 - 1, num12, num10 + 3, 1), b);
				sb.Draw(GlobalShare.WhitePixel, new Rectangle(num8 + num10 + 1, num12 + 1, 1, num11 - 1), b);
				sb.Draw(GlobalShare.WhitePixel, new Rectangle(num8 - 1, num12 + num11, num10 + 3, 1), b);
			}
			// Only rows from offset to offset plus three are drawn, limited by the item count.
			int num13 = inventoryLineOffset;
			int num14 = num13 + 4;
			if (num14 > items.Count)
			{
				num14 = items.Count;
			}
			for (int i = num13; i < num14; i++)
			{
				int num15 = num7 + (i - inventoryLineOffset) * num9;
				Color nameColor = items[i].NameColor;
				items[i].DrawIcon(sb, new Vector2((float)(num8 + 4), (float)(num15 + 2)), nameColor, true, true);
				sb.DrawString(GlobalShare.Font_Large, items[i].DisplayName, new Vector2((float)(num8 + 26), (float)(num15 + 3)), nameColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
			}
			int num16 = 127;
			Point bg = new Point(196, 102);
			int num17 = num16;
			MessageBox.DrawModel(sb, new Point(num - 3, num17), new Point(bg.X + 1, 20), false, opacity, true, false);
			// item is null when the list is empty; the description bar is still drawn and receives
			// null.
			Item item = (items.Count > 0) ? items[SelectedIndex] : null;
			if (item != null)
			{
				// UpgradeLevel is shown one-based out of 3. The text is centred at x = 148 + 98
				// minus half its measured width.
				string text = Database.GetString("pausemenu_level") + "  " + (item.UpgradeLevel + 1) + " / 3";
				sb.DrawString(GlobalShare.Font_Large, text, new Vector2((float)(num - 4 + bg.X / 2 - (int)(GlobalShare.Font_Large.MeasureString(text).X / 2f)), (float)(num17 + 3)), ColorPalette.UIWhite, ColorPalette.TextShadowColor * opacity);
			}
			PlayerMenuScreen.DrawEQDescriptionBarNew(sb, num + 7, 151, 197, 36, item, opacity, false);
		}

		public override void Draw(SpriteBatch sb, float opacity)
		{
			DrawInventory(sb, opacity);
		}
	}
}
