/*
 * Runs a two-level browser for a name list read from a binary CSV file. The names are bucketed by
 * their first letter into "#" plus A to Z. The letter list and the name list take turns being
 * enabled. Select on a letter that has names moves focus to the name list, and Cancel moves focus
 * back or closes the panel. Update records each list's index before and after its own update, and
 * lights the up or down arrow for a short time. Draw shows either the letter picker with a
 * directions box, or three name plates around the selected name with a position label.
 */
using welsalor.common;
using welsalor.common.Graphics;
using CSVProcessor = welsalor.common.CSVProcessor;
using Chasm.Gameplay;
using Chasm.Graphics;
using Chasm.Menus.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Chasm.Menus
{
	public class BackersTome : UIPanel
	{
		public override bool PausesWorld
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Both textures are fetched once here and read by DrawLetter and DrawPlate every frame.
		/// </summary>
		public BackersTome()
		{
			plateTexture = Database.TextureAtlas["UI/ui_backerstome_plate"];
			letterTexture = Database.TextureAtlas["UI/ui_backerstome_letterplaque"];
		}
		/// <summary>
		/// Refills the name list from the bucket of the selected letter. It is wired to the letter
		/// list's SelectionChanged and is also called at the end of Show.
		/// </summary>
		private void SelectionChanged()
		{
			_names.Clear();
			foreach (string value in _backers[menuLetters.SelectedItem])
			{
				_names.AddItem(value);
			}
		}
		public void Show()
		{
			Active = true;
			showCancel = true;
			showActivate1 = true;
			mapArrowUp = Database.GetAnimationPooled("ui_map_arrowup", true);
			mapArrowDown = Database.GetAnimationPooled("ui_map_arrowdown", true);
			// One-time setup, guarded by menuLetters being null. The dictionary keys and the file
			// contents are therefore added only once, however often Show runs.
			if (menuLetters == null)
			{
				// The directions text is wrapped 10 pixels narrower than the 200-pixel box that
				// Draw puts around it.
				dir1 = Utility.WrapText(Database.GetString("backerstome_directions"), GlobalShare.Font_Regular, directionsPanelWidth - 10, true);
				CancelAction = new Action(Cancel);
				_names = new UIListView<string>();
				_names.Height = GlobalShare.Safezone.Height - 50;
				_names.Width = 265;
				_names.RelativePosition = new Vector2(80f, 40f);
				// The name list starts disabled, so input goes to the letter list first.
				_names.Enabled = false;
				_names.Active = true;
				_names.ItemHeight = 10;
				menuLetters = new UIListView<string>();
				menuLetters.RelativePosition = new Vector2(179f, 70f);
				menuLetters.AddItem("#");
				_backers.Add("#", new List<string>());
				// Codes 65 to 90 give the letters A to Z. Together with "#" that makes 27 letter
				// items, each with an empty bucket.
				for (int i = 65; i < 91; i++)
				{
					string text = ((char)i).ToString().ToUpper();
					menuLetters.AddItem(text);
					_backers.Add(text, new List<string>());
				}
				menuLetters.Height = 15;
				menuLetters.Width = 30;
				menuLetters.ItemHeight = 10;
				menuLetters.ShowButtons = false;
				menuLetters.DrawItem = new UIListView<string>.ListViewDrawMethod(DrawLetter);
				menuLetters.Active = true;
				menuLetters.Enabled = true;
				menuLetters.ShowBorder = false;
				menuLetters.ShowScrollBar = false;
				menuLetters.ShowHighlight = false;
				menuLetters.SelectionChanged = new Action(SelectionChanged);
				CSVProcessor.CSVData csvdata = CSVProcessor.CSVUtility.LoadCSVBinary(Utility.GetDirectory() + "/Content/databases/backerstome.ser");
				// Only the first column of each row is used. Doubled quotes become single ones,
				// and the bucket comes from the first character, or from the second when the first
				// is a quote. For example, a row ""Ace"" becomes "Ace" and goes under A. A name
				// starting with a digit, such as "7th", matches no letter key and goes under "#".
				foreach (List<string> list in csvdata.values)
				{
					string text2 = list[0];
					if (text2.Contains("\"\""))
					{
						text2 = text2.Replace("\"\"", "\"");
					}
					string text3 = text2.Substring(0, 1).ToUpper();
					if (text3 == "\"")
					{
						text3 = text2.Substring(1, 1).ToUpper();
					}
					if (this._backers.ContainsKey(text3))
					{
						this._backers[text3].Add(text2);
					}
					else
					{
						this._backers["#"].Add(text2);
					}
				}
			}
			// Each Show resets to the "#" entry and refreshes its names.
			menuLetters.SelectedIndex = 0;
			menuLetters.InventoryLineOffset = 0;
			menuLetters.Refresh();
			SelectionChanged();
		}
		/// <summary>
		/// First press while browsing names returns focus to the letters and resets the name index
		/// to 0. A press while on the letters closes the panel.
		/// </summary>
		public void Cancel()
		{
			if (Active)
			{
				if (_names.Enabled)
				{
					menuLetters.Enabled = true;
					_names.Enabled = false;
					_names.SelectedIndex = 0;
					showActivate1 = true;
					return;
				}
				Active = false;
			}
		}
		public override void Update(float elapsedTime, bool focused)
		{
			base.Update(elapsedTime, focused);
			// Select is checked before the letter list updates. Selecting an empty bucket only
			// plays the error sound, so the name list is never entered with no items.
			if (GlobalShare.InputState.MenuSelect && menuLetters.Enabled)
			{
				if (this._backers[menuLetters.SelectedItem].Count > 0)
				{
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select, 0f);
					menuLetters.Enabled = false;
					_names.Enabled = true;
					showActivate1 = false;
				}
				else
				{
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error, 0f);
				}
			}
			// Letter list: a lower index, or a jump from 0 to the last letter, lights the up
			// arrow. Any other rise lights the down arrow.
			int selectedIndex = menuLetters.SelectedIndex;
			menuLetters.Update(elapsedTime, focused);
			if (selectedIndex != menuLetters.SelectedIndex)
			{
				if (menuLetters.SelectedIndex < selectedIndex || (menuLetters.SelectedIndex == menuLetters.Items.Count - 1 && selectedIndex == 0))
				{
					upHighlightTime = 0.15f;
				}
				else if (menuLetters.SelectedIndex > selectedIndex || (menuLetters.SelectedIndex == 0 && selectedIndex == menuLetters.Items.Count - 1))
				{
					downHighlightTime = 0.15f;
				}
			}
			// Name list: a higher index, or a jump from the last name to 0, lights the down arrow.
			// Any other drop lights the up arrow.
			int selectedIndex2 = this._names.SelectedIndex;
			this._names.Update(elapsedTime, focused);
			if (this._names.SelectedIndex != selectedIndex2)
			{
				if (this._names.SelectedIndex > selectedIndex2 || (this._names.SelectedIndex == 0 && selectedIndex2 == this._names.Items.Count - 1))
				{
					this.downHighlightTime = 0.15f;
				}
				else if (this._names.SelectedIndex < selectedIndex2 || (this._names.SelectedIndex == this._names.Items.Count - 1 && selectedIndex2 == 0))
				{
					this.upHighlightTime = 0.15f;
				}
			}
			// The timers count down each frame from 0.15 seconds. Draw shows an arrow at full
			// white while its timer is above 0, and at 25% otherwise.
			if (this.upHighlightTime > 0f)
			{
				this.upHighlightTime -= elapsedTime;
			}
			if (this.downHighlightTime > 0f)
			{
				this.downHighlightTime -= elapsedTime;
			}
			this.mapArrowUp.Update(elapsedTime);
			this.mapArrowDown.Update(elapsedTime);
		}
		public override void Draw(SpriteBatch sb, float opacity)
		{
			base.Draw(sb, opacity);
			MenuManager.DrawMenuTitle(sb, Database.GetString("mainmenu_backerstome"), opacity);
			if (this._names.Enabled)
			{
				// The label shows the letter and the 1-based position, for example "B - 3/12". Its
				// box is 12 pixels wider than the text and is centered on the screen.
				string text = this.menuLetters.SelectedItem + " - " + (this._names.SelectedIndex + 1) + "/" + this._names.Items.Count;
				int labelWidth = (int)GlobalShare.Font_Large.MeasureString(text).X;
				MessageBox.DrawModelLarge(sb, new Point(GlobalShare.NativeResolution.X / 2 - labelWidth / 2 - 6, 45), new Point(labelWidth + 12, 18), false, opacity, true);
				sb.DrawString(GlobalShare.Font_Large, text, new Vector2((float)(GlobalShare.NativeResolution.X / 2 - labelWidth / 2), 47f).Truncate(), Color.White, Color.Black);
				int nameWidth = (int)GlobalShare.Font_Large.MeasureString(this._names.Items[this._names.SelectedIndex]).X;
				// The plates above and below use 60% of the name's width. For a 100-pixel name:
				// the center plate is 100 + 2*23 + 8 = 154 wide and the side plates 60 + 46 + 8 =
				// 114. The side plates are drawn first so the selected plate at y 90 overlaps
				// them.
				int shortWidth = (int)((float)nameWidth * 0.6f);
				int capWidth = 23;
				int padding = 8;
				int size = nameWidth + capWidth * 2 + padding;
				int size2 = shortWidth + capWidth * 2 + padding;
				this.DrawPlate(sb, size2, 82, false, shortWidth, padding);
				this.DrawPlate(sb, size2, 98, false, shortWidth, padding);
				this.mapArrowUp.Draw(sb, new Vector2(190f, 75f), false, 0f, (this.upHighlightTime <= 0f) ? (Color.White * 0.25f) : Color.White);
				this.DrawPlate(sb, size, 90, true, nameWidth, padding);
				this.mapArrowDown.Draw(sb, new Vector2(190f, 138f), false, 0f, (this.downHighlightTime <= 0f) ? (Color.White * 0.25f) : Color.White);
				return;
			}
			// Letter mode: a centered directions box at y 135, with the arrows placed relative to
			// the letter list's origin.
			int width = this.directionsPanelWidth;
			int panelX = GlobalShare.NativeResolution.X / 2 - width / 2;
			int panelY = 135;
			int height = 45;
			MessageBox.DrawModelLarge(sb, new Point(panelX, panelY), new Point(width, height), false, opacity, true);
			sb.DrawString(GlobalShare.Font_Regular, this.dir1, new Vector2((float)(panelX + 8), (float)(panelY + 5)), Color.White, Color.Black);
			this.mapArrowUp.Draw(sb, new Vector2(190f, this.menuLetters.RelativePosition.Y - 19f), false, 0f, (this.upHighlightTime <= 0f) ? (Color.White * 0.25f) : Color.White);
			this.menuLetters.Draw(sb, opacity);
			this.mapArrowDown.Draw(sb, new Vector2(190f, this.menuLetters.RelativePosition.Y + 36f), false, 0f, (this.downHighlightTime <= 0f) ? (Color.White * 0.25f) : Color.White);
		}
		/// <summary>
		/// Ignores the given row position and draws at the list's own origin, under a plaque at x
		/// 171. The letter is drawn at 2x scale, so starting it one unscaled width left of the
		/// screen center centers it. A black copy 2 pixels lower acts as a shadow.
		/// </summary>
		private void DrawLetter(UIListView<string> listview, int index, SpriteBatch sb, string type, Vector2 position, int column, bool isDetail, float alpha)
		{
			int shadowOffset = 2;
			Vector2 letterPosition = Vector2.Zero;
			letterPosition.Y = this.menuLetters.RelativePosition.Y;
			letterPosition.X = GlobalShare.NativeResolution.X / 2 - GlobalShare.Font_Large_Bold.MeasureString(type).X;
			sb.Draw(this.letterTexture.Wrap.Texture, new Vector2(171f, this.menuLetters.RelativePosition.Y - 6f), new Rectangle?(this.letterTexture.SrcRect), Color.White);
			sb.DrawString(GlobalShare.Font_Large_Bold, type, letterPosition.Add(0f, (float)shadowOffset), Color.Black * alpha, 0f, Vector2.Zero, 2f, SpriteEffects.None, 1f);
			sb.DrawString(GlobalShare.Font_Large_Bold, type, letterPosition, Color.White * alpha, 0f, Vector2.Zero, 2f, SpriteEffects.None, 1f);
		}
		/// <summary>
		/// Builds a plate from three slices of the atlas region, each 41 pixels tall: a 23-pixel
		/// left cap, a 1-pixel middle column stretched to nameLength + padding, and a 23-pixel
		/// right cap. The total width equals size, which is centered on the screen.
		/// </summary>
		private void DrawPlate(SpriteBatch sb, int size, int y, bool selected, int nameLength, int padding)
		{
			Vector2 vector = new Vector2((float)(GlobalShare.NativeResolution.X / 2 - size / 2), (float)y);
			Rectangle rectangle = new Rectangle(this.plateTexture.SrcRect.X, this.plateTexture.SrcRect.Y, 23, 41);
			Rectangle rectangle2 = new Rectangle(this.plateTexture.SrcRect.X + 24, this.plateTexture.SrcRect.Y, 1, 41);
			Rectangle rectangle3 = new Rectangle(this.plateTexture.SrcRect.X + 26, this.plateTexture.SrcRect.Y, 23, 41);
			// The absolute sine at 3 rad/s pulses the selected plate between its color and one 30
			// darker per channel. The unselected plates keep a flat grey.
			float pulse = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 3.0));
			Color color = selected ? Color.White : new Color(110, 110, 110);
			Color color2 = Color.Lerp(color, new Color(color.R - 30, color.G - 30, color.B - 30), pulse);
			sb.Draw(this.plateTexture.Wrap.Texture, vector, new Rectangle?(rectangle), selected ? color2 : color);
			sb.Draw(this.plateTexture.Wrap.Texture, new Rectangle((int)vector.X + 23, (int)vector.Y, nameLength + padding, 41), new Rectangle?(rectangle2), selected ? color2 : color);
			sb.Draw(this.plateTexture.Wrap.Texture, vector + new Vector2((float)(23 + nameLength + padding), 0f), new Rectangle?(rectangle3), selected ? color2 : color);
			if (selected)
			{
				// Only the selected plate carries text: the current name, centered at y 103, with
				// a black copy 1 pixel lower.
				Vector2 namePosition = new Vector2((float)(GlobalShare.NativeResolution.X / 2) - GlobalShare.Font_Large.MeasureString(this._names.Items[this._names.SelectedIndex]).X / 2f, 103f).Truncate();
				sb.DrawString(GlobalShare.Font_Large, this._names.Items[this._names.SelectedIndex], namePosition.Add(0f, 1f), Color.Black);
				sb.DrawString(GlobalShare.Font_Large, this._names.Items[this._names.SelectedIndex], namePosition, color);
			}
		}
		private UIListView<string> menuLetters;
		private UIListView<string> _names;
		/// <summary>
		/// Keys are "#" and A to Z. Each value holds the names whose first character falls under
		/// that key.
		/// </summary>
		private Dictionary<string, List<string>> _backers = new Dictionary<string, List<string>>();
		private AtlasTexture plateTexture;
		private AtlasTexture letterTexture;
		private Animation2D mapArrowUp;
		private Animation2D mapArrowDown;
		/// <summary>
		/// Used both as the wrap width (less 10) in Show and as the box width in Draw.
		/// </summary>
		private int directionsPanelWidth = 200;
		private string dir1;
		private float upHighlightTime;
		private float downHighlightTime;
	}
}
