/*
 * Shows a readable note item as a paged, scrollable document screen. Initialize groups every
 * Note-type item in the database by its Description, so notes that share a Description become
 * pages of one document, and opens on the page of the chosen item. SelectPage loads the current
 * page's text, title, page counter and ownership flag. Draw lays out the visible lines and sets
 * the up and down arrow flags, and the next Update reads those flags to decide whether scrolling
 * is allowed. Draw must therefore run between Updates for scrolling to work, and Initialize must
 * run before either.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Graphics;
using Chasm.Graphics;
using Chasm.Gameplay;

namespace Chasm.Menus
{
	/// <summary>
	/// Pages, CurrentPage, item, note and PlayerHas always describe the same page; change them only
	/// through SelectPage so they stay in step.
	/// </summary>
	public class NoteMenu : MenuScreen
	{
		/// <summary>
		/// Left and right turn pages, up and down scroll one line with key repeat, and cancel
		/// closes the screen.
		/// </summary>
		public void Update(float elapsed, bool focused)
		{
			// Counts down the delay before a held direction key scrolls again.
			this._keypressHoldTimeout -= elapsed;
			// Paging is only possible with more than one page, and the arrow animations only
			// advance in that case because Draw only shows them then.
			if (this.Pages.Count > 1)
			{
				if (GlobalShare.InputState.MenuLeft && this.CurrentPage > 0)
				{
					this.CurrentPage--;
					this.SelectPage();
				}
				if (GlobalShare.InputState.MenuRight && this.CurrentPage < this.Pages.Count - 1)
				{
					this.CurrentPage++;
					this.SelectPage();
				}
				this.mapArrowLeft.Update(elapsed);
				this.mapArrowRight.Update(elapsed);
			}
			// A fresh press scrolls at once, while a held key scrolls only after the timeout runs
			// out. ShowUpArrow and ShowDownArrow come from the previous Draw, and the else means
			// only one direction scrolls per frame.
			if (this.ShowUpArrow && this.ScrollOffset > 0 && (GlobalShare.InputState.MenuUp || (GlobalShare.InputState.MenuUpHold && this._keypressHoldTimeout <= 0f)))
			{
				// Each repeated step passes the repeat interval through Utility.HeadToFloat with
				// 0.08 and 0.006, and the result becomes the next wait.
				this._currentkeypressHoldTimeout = Utility.HeadToFloat(this._currentkeypressHoldTimeout, 0.08f, 0.006f);
				this._keypressHoldTimeout = this._currentkeypressHoldTimeout;
				this.ScrollOffset--;
				SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move, 0f);
			}
			else if (this.ShowDownArrow && (GlobalShare.InputState.MenuDown || (GlobalShare.InputState.MenuDownHold && this._keypressHoldTimeout <= 0f)))
			{
				this._currentkeypressHoldTimeout = Utility.HeadToFloat(this._currentkeypressHoldTimeout, 0.08f, 0.006f);
				this._keypressHoldTimeout = this._currentkeypressHoldTimeout;
				// No upper bound is checked here; ShowDownArrow is only set by Draw when lines
				// remain below the visible ones.
				this.ScrollOffset++;
				SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move, 0f);
			}
			// Once both keys are released, the next hold waits about 0.3 seconds before repeating,
			// then starts from a 0.12 second interval.
			if (!GlobalShare.InputState.MenuDownHold && !GlobalShare.InputState.MenuUpHold)
			{
				this._keypressHoldTimeout = 0.29999998f;
				this._currentkeypressHoldTimeout = 0.12f;
			}
			this.mapArrowUp.Update(elapsed);
			this.mapArrowDown.Update(elapsed);
			// Cancel only clears Active; no state is reset, so the next Initialize sets up the
			// pages again.
			if (GlobalShare.InputState.MenuCancel)
			{
				SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Cancel, 0f);
				this.Active = false;
			}
		}

        /// <summary>
        /// The text origin (82, 52) anchors the paper, the debug box and the up and down arrows.
        /// </summary>
        public void Draw(SpriteBatch sb, float opacity)
        {
            Vector2 vector = new Vector2(82f, 52f);
            PlayerMenuScreen.DrawBackground(sb, opacity);
            MenuManager.DrawMenuTitle(sb, this.title, 1f);
            if (this.note.Style == NoteStyle.Note)
            {
                sb.Draw(Database.TextureAtlas["UI/ui_document_note"].Wrap.Texture, new Vector2(vector.X - 17f, vector.Y - 13f), new Rectangle?(Database.TextureAtlas["UI/ui_document_note"].SrcRect), Color.White);
            }
            else
            {
                sb.Draw(Database.TextureAtlas["UI/ui_document_journal"].Wrap.Texture, new Vector2(vector.X - 18f, vector.Y - 13f), new Rectangle?(Database.TextureAtlas["UI/ui_document_journal"].SrcRect), Color.White);
            }
            if (GlobalShare.Debug)
            {
                // The 220 by 120 debug box matches twelve visible lines at 10 pixels each.
                sb.DrawRectangleFill2(new Rectangle((int)vector.X, (int)vector.Y, 220, 120), Color.Orange * 0.5f);
            }
            int num = 0;
            // Both flags are rebuilt on every draw from the current ScrollOffset.
            this.ShowUpArrow = false;
            this.ShowDownArrow = false;
            // This one item ID draws a staff from world save variables instead of text, and it
            // ignores PlayerHas and scrolling.
            if (this.item.ID == "note_other_sheetmusic")
            {
                Vector2 p = new Vector2(124f, 100f);
                sb.Draw(Database.TextureAtlas["UI/ui_sheetmusic_bar"].Wrap.Texture, p.Add(-8f, 1f), new Rectangle?(Database.TextureAtlas["UI/ui_sheetmusic_bar"].SrcRect), ColorPalette.TextNoteShadowColor);
                sb.Draw(Database.TextureAtlas["UI/ui_sheetmusic_bar"].Wrap.Texture, p.Add(-8f, 0f), new Rectangle?(Database.TextureAtlas["UI/ui_sheetmusic_bar"].SrcRect), ColorPalette.TextColor);
                int varible = GlobalShare.WorldSaveState.GetVarible("keep_bell_rings");
                int num2 = 18;
                int num3 = 6;
                // Note i goes 18 pixels further right, and its stored value picks the row, 6
                // pixels apart. For example, i = 2 with value 3 draws at p + (40, 13), and its
                // shadow 1 pixel to the right.
                for (int i = 0; i < varible; i++)
                {
                    int varible2 = GlobalShare.WorldSaveState.GetVarible("keep_bell_" + i);
                    sb.Draw(Database.TextureAtlas["UI/ui_sheetmusic_note"].Wrap.Texture, p + new Vector2((float)(5 + i * num2), (float)(1 + (varible2 - 1) * num3)), new Rectangle?(Database.TextureAtlas["UI/ui_sheetmusic_note"].SrcRect), ColorPalette.TextNoteShadowColor);
                    sb.Draw(Database.TextureAtlas["UI/ui_sheetmusic_note"].Wrap.Texture, p + new Vector2((float)(4 + i * num2), (float)(1 + (varible2 - 1) * num3)), new Rectangle?(Database.TextureAtlas["UI/ui_sheetmusic_note"].SrcRect), ColorPalette.TextColor);
                }
            }
            else if (this.PlayerHas)
            {
                // num4 counts lines drawn, while num is the y offset in pixels.
                int num4 = 0;
                for (int j = 0; j < this.note.StringLines.Count; j++)
                {
                    StringLine stringLine = this.note.StringLines[j];
                    // Any line above the scroll offset means there is hidden text above, so the up
                    // arrow is shown.
                    if (j >= this.ScrollOffset)
                    {
                        foreach (StringInline stringInline in stringLine.Inlines)
                        {
                            sb.DrawString(GlobalShare.Font_Regular, stringInline.Text, new Vector2(vector.X + (float)stringInline.Offset, vector.Y + (float)num - 2f).Truncate(), stringInline.Color, StringStore.ParseColor("Shadow Color", this.note));
                        }
                        num += 10;
                        num4++;
                    }
                    else
                    {
                        this.ShowUpArrow = true;
                    }
                    if (this.MaxHeight != 0 && num4 > this.MaxHeight && j < this.note.StringLines.Count - 1)
                    {
                        this.ShowDownArrow = true;
                        break;
                    }
                }
            }
            else
            {
                // An unowned note shows only "???" near the screen centre, with a shadow one pixel
                // below.
                sb.DrawString(GlobalShare.Font_Regular, "???", new Vector2((float)(GlobalShare.NativeResolution.X / 2 - 10), (float)(GlobalShare.NativeResolution.Y / 2)), ColorPalette.TextShadowColor);
                sb.DrawString(GlobalShare.Font_Regular, "???", new Vector2((float)(GlobalShare.NativeResolution.X / 2 - 10), (float)(GlobalShare.NativeResolution.Y / 2 - 1)), ColorPalette.TextColor);
            }
            ButtonHelper.DrawButton(sb, new Vector2((float)GlobalShare.Safezone.Left, (float)(GlobalShare.Safezone.Bottom - 9)), InputAction.RightHand, GlobalShare.Font_Regular, Color.White, Database.GetString("label_back"), 1f, false);
            Vector2 p2 = new Vector2((float)GlobalShare.Safezone.Right, (float)(GlobalShare.Safezone.Bottom - 12));
            DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Regular, this.pageText, p2, ColorPalette.UIWhite);
            if (this.Pages.Count > 1)
            {
                if (this.CurrentPage > 0)
                {
                    // Page arrows appear only when there is a page in that direction, and they are
                    // faint unless that direction is held.
                    this.mapArrowLeft.Draw(sb, new Vector2(51f, 110f), false, 0f, Color.White * (GlobalShare.InputState.MenuLeftHold ? 1f : 0.2f));
                }
                if (this.CurrentPage < this.Pages.Count - 1)
                {
                    this.mapArrowRight.Draw(sb, new Vector2(323f, 110f), false, 0f, Color.White * (GlobalShare.InputState.MenuRightHold ? 1f : 0.2f));
                }
            }
            int num5 = GlobalShare.NativeResolution.X / 2;
            if (this.ShowUpArrow)
            {
                this.mapArrowUp.Draw(sb, new Vector2((float)num5, vector.Y - 6f), false, 0f, Color.White * (GlobalShare.InputState.MenuUpHold ? 1f : 0.7f));
            }
            if (this.ShowDownArrow)
            {
                this.mapArrowDown.Draw(sb, new Vector2((float)num5, vector.Y + 125f), false, 0f, Color.White * (GlobalShare.InputState.MenuDownHold ? 1f : 0.7f));
            }
        }

        /// <summary>
        /// The item list and arrow animations are set up only on the first call and reused after
        /// that, but the page list is rebuilt on every call.
        /// </summary>
        public void Initialize(Item readable)
        {
            this.item = readable;
            if (!this.Intialized)
            {
                this.Intialized = true;
                for (int i = 0; i < Database.Items.Count; i++)
                {
                    Item item = Database.Items[i];
                    if (item.Type == ItemType.Note)
                    {
                        // Items are grouped by Description, so all notes with the same Description
                        // become pages of one document, kept in database order.
                        if (!this.NoteGroup.ContainsKey(item.Description))
                        {
                            this.NoteGroup.Add(item.Description, new List<Item>());
                        }
                        this.NoteGroup[item.Description].Add(item);
                    }
                }
                this.mapArrowLeft = Database.GetAnimation("ui_map_arrowleft", false);
                this.mapArrowRight = Database.GetAnimation("ui_map_arrowright", false);
                this.mapArrowLeft.Play();
                this.mapArrowRight.Play();
                this.mapArrowUp = Database.GetAnimation("ui_document_arrowup", false);
                this.mapArrowUp.Play();
                this.mapArrowDown = Database.GetAnimation("ui_document_arrowdown", false);
                this.mapArrowDown.Play();
            }
            this.Pages.Clear();
            // "Misc." items are never grouped; each one stands alone as a single page.
            if (this.item.Description != "Misc." && this.NoteGroup.ContainsKey(this.item.Description))
            {
                this.CurrentPage = 0;
                bool flag = false;
                List<Item> list = this.NoteGroup[this.item.Description];
                for (int j = 0; j < list.Count; j++)
                {
                    Item item2 = list[j];
                    this.Pages.Add(item2);
                    // CurrentPage counts the entries before the first one whose ID matches the
                    // item, so it ends as that item's index. For example, a match at index 2 gives
                    // CurrentPage 2.
                    if (item2.ID != this.item.ID && !flag)
                    {
                        this.CurrentPage++;
                    }
                    else
                    {
                        flag = true;
                    }
                }
            }
            else
            {
                this.CurrentPage = 0;
                this.Pages.Add(this.item);
            }
            this.SelectPage();
        }

        /// <summary>
        /// Turning a page always returns to the top and recomputes everything that depends on the
        /// current page.
        /// </summary>
        private void SelectPage()
        {
            this.ScrollOffset = 0;
            this.MaxHeight = 11;
            // The same StringBuilder is cleared and refilled, giving text such as "2 / 5".
            if (this.pageText.Length > 0)
            {
                this.pageText.Remove(0, this.pageText.Length);
            }
            this.pageText.AppendWithoutGarbage(this.CurrentPage + 1);
            this.pageText.Append(" ");
            this.pageText.Append("/");
            this.pageText.Append(" ");
            this.pageText.AppendWithoutGarbage(this.Pages.Count);
            this.item = this.Pages[this.CurrentPage];
            this.padding = new Point(4, 8);
            string iD = this.item.ID;
            if (this.item.Description == "Misc.")
            {
                this.title = this.item.Name;
            }
            else
            {
                this.title = this.item.Description + " - " + this.item.Name;
            }
            // Looked-up stores are cached in the static dictionary, which all instances share. An
            // ID missing from both places gets an empty store, so nothing is drawn and no arrows
            // appear.
            if (NoteMenu._legacyStore.ContainsKey(iD))
            {
                this.note = NoteMenu._legacyStore[iD];
            }
            else if (Database.StringStores.ContainsKey(iD))
            {
                this.note = Database.StringStores[iD];
                NoteMenu._legacyStore.Add(iD, this.note);
            }
            else
            {
                this.note = new StringStore();
            }
            SoundHelper.Play(SoundNames.DOCUMENT, 0.6f, 0.3f);
            // Decides whether Draw shows the text or "???".
            this.PlayerHas = GlobalShare.LocalPlayer.IsItemOwned(this.item.ID);
        }

        public NoteMenu()
        {
        }

        public bool Active { get; set; }

        public bool DrawCovered
        {
            get
            {
                return true;
            }
        }

        public bool PausesWorld
        {
            get
            {
                return true;
            }
        }

        private const float keypressHoldTimeoutMax = 0.12f;

        private int CurrentPage;

        private Item item;

        private StringStore note;

        private Point padding;

        private string title;

        /// <summary>
        /// Maps a Description to its note items in database order; it is filled once and never
        /// cleared.
        /// </summary>
        public Dictionary<string, List<Item>> NoteGroup = new Dictionary<string, List<Item>>();

        private Animation2D mapArrowLeft;

        private Animation2D mapArrowRight;

        /// <summary>
        /// Seconds left before a held scroll key repeats.
        /// </summary>
        private float _keypressHoldTimeout;

        /// <summary>
        /// The current repeat interval, which is reset to 0.12 when keys are released.
        /// </summary>
        private float _currentkeypressHoldTimeout;

        public bool ShowUpArrow;

        public bool ShowDownArrow;

        /// <summary>
        /// Lines past the first one before the down-arrow check breaks; SelectPage sets it to 11
        /// for every page.
        /// </summary>
        private int MaxHeight;

        /// <summary>
        /// Index of the first visible line; it goes back to 0 on every page change.
        /// </summary>
        private int ScrollOffset;

        private readonly StringBuilder pageText = new StringBuilder();

        private Animation2D mapArrowDown;

        private Animation2D mapArrowUp;

        private bool Intialized;

        private List<Item> Pages = new List<Item>();

        private bool PlayerHas;

        /// <summary>
        /// Static, so cached notes stay for the life of the process across all NoteMenu instances.
        /// </summary>
        private static readonly Dictionary<string, StringStore> _legacyStore = new Dictionary<string, StringStore>();
	}
}
