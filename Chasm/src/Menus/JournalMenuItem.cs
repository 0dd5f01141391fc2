/*
 * Journal page of the player menu that lists collected notes in a scrolling list view grouped
 * under category headers. Focused resets the list to the top and calls SelectionChanged, which
 * refills it from four note groups in a fixed order. DrawItem renders each row, and the activate
 * button opens the selected note for reading.
 */
using Chasm.Gameplay;
using Chasm.Menus.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Chasm.Menus
{
	public class JournalMenuItem : PlayerMenuItem
	{
		private UIListView<Item> _notes;

		public JournalMenuItem(PlayerMenuScreen parent)
			: base(parent)
		{
			// The list view draws its rows through the DrawItem callback inside a 190 by 132 area
			// at (153, 45), with 16-pixel rows and headers.
			_notes = new UIListView<Item>();
			_notes.DrawItem += DrawItem;
			_notes.Width = 190;
			_notes.Height = 132;
			_notes.ItemHeight = 16;
			_notes.CategoryHeight = 16;
			_notes.Padding = new Point(1, 1);
			_notes.RelativePosition = new Vector2(153, 45);
			_notes.Active = true;
			_notes.ShowColumns = false;
			base.Name = Database.GetString("pausemenu_journal");
		}

		/// <summary>
		/// For each group the list count is recorded first; if the group added notes, a header is
		/// keyed at that start index and uses the first added note's Description in upper case. For
		/// example, three basden notes and two felix notes give headers at 0 and 3.
		/// </summary>
		private void SelectionChanged()
		{
			List<Item> items = _notes.Items;
			items.Clear();
			_notes.Categories.Clear();
			int num = items.Count;
			GlobalShare.LocalPlayer.GetNotesByGroup<Item>(items, "note_basden");
			if (num != items.Count)
			{
				_notes.Categories.Add(num, items[num].Description.ToUpper());
			}
			num = items.Count;
			GlobalShare.LocalPlayer.GetNotesByGroup<Item>(items, "note_felix");
			if (num != items.Count)
			{
				_notes.Categories.Add(num, items[num].Description.ToUpper());
			}
			num = items.Count;
			GlobalShare.LocalPlayer.GetNotesByGroup<Item>(items, "note_ankaro");
			if (num != items.Count)
			{
				_notes.Categories.Add(num, items[num].Description.ToUpper());
			}
			num = items.Count;
			GlobalShare.LocalPlayer.GetNotesByGroup<Item>(items, "note_other");
			if (num != items.Count)
			{
				_notes.Categories.Add(num, items[num].Description.ToUpper());
			}
			_notes.Refresh();
		}

		private void DrawItem(UIListView<Item> listview, int index, SpriteBatch sb, Item type, Vector2 position, int column, bool isselected, float alpha)
		{
			// Column 0 draws a 16 by 16 icon from the item's source rectangle, raised one pixel,
			// with the name 23 pixels to its right. Column 1 draws the description in the regular
			// font.
			switch (column)
			{
			case 0:
			{
				Color nameColor = type.NameColor;
				sb.DrawString(GlobalShare.Font_Large, type.DisplayName, new Vector2(position.X + 23f, position.Y), nameColor, Color.Black);
				sb.Draw(type.Texture.Wrap.Texture, new Rectangle((int)position.X, (int)position.Y - 1, 16, 16), type.SourceRectangle, Color.White);
				break;
			}
			case 1:
				sb.DrawString(GlobalShare.Font_Regular, type.Description, position, Color.White);
				break;
			}
		}

		public override void Intialize()
		{
			_notes.AddColumn("Notes", 80, true);
		}

		/// <summary>
		/// Every focus resets to the top and rebuilds the list, so newly collected notes appear.
		/// </summary>
		public override void Focused()
		{
			base.Enabled = true;
			_notes.SelectedIndex = 0;
			_notes.InventoryLineOffset = 0;
			SelectionChanged();
		}

		public override bool BackButton()
		{
			return true;
		}

		public override void ActivateButton()
		{
			GlobalShare.Menus.ShowReadable(_notes.SelectedItem);
		}

		/// <summary>
		/// Returns an empty label when the list is empty or has no selection.
		/// </summary>
		public override string ActivateButtonText
		{
			get
			{
				if (_notes.Items.Count > 0 && _notes.SelectedItem != null)
				{
					return Database.GetString("label_read");
				}
				return "";
			}
		}

		public override bool PlayActivateSound => true;

		public override void Update(float elapsedTime, bool focused)
		{
			base.Update(elapsedTime, focused);
			_notes.Update(elapsedTime, focused);
		}

		public override void Draw(SpriteBatch spriteBatch, float opacity)
		{
			// The stat pane is drawn first, so the list appears on top of it.
			PlayerMenuScreen.DrawStatPane(spriteBatch, PlayerEQSpot.ItemHand, false, null, opacity);
			base.Draw(spriteBatch, opacity);
			_notes.Draw(spriteBatch, opacity);
		}
	}
}
