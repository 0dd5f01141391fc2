/*
 * Runs the in-game pause menu: it freezes the world and music, shows a fixed list of sub-menu
 * entries, and routes input either to that list or to the one sub-menu that has focus. Loaded
 * builds the entries once and resets the selection on every open. Update sends input to
 * CurrentMenu when it is set, otherwise to the list, and copies the child's button labels into the
 * panel's prompts each frame. CancelButton, ExitFromChild and Exit step back from child to list to
 * gameplay, and Exit undoes what Loaded paused. The public static helpers draw shared pieces
 * without needing an instance: stat panes with up and down comparison arrows, stretched shop
 * frames, quantity panels and description boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Chasm.Menus.UI;
using Chasm.Gameplay;
using Chasm.Graphics;
using welsalor.common;
using welsalor.common.Graphics;
using welsalor.common.Tween;
using MessageBox = Chasm.Menus.UI.MessageBox;

namespace Chasm.Menus
{
    /// <summary>
    /// The base panel supplies the prompt fields used below (showActivate1, Action1Text,
    /// PlayAction1Sound and the rest), Enabled and Active, and the base Update and Draw that run
    /// after this class's own work.
    /// </summary>
    public class PlayerMenuScreen : UIPanel, MenuScreen
    {
        /// <summary>
        /// Static, but assigned only by the constructor, so an instance must exist before
        /// DrawEQStatComparison or DrawStatPane reads it.
        /// </summary>
        public static AtlasTexture TextureStatArrows;

        /// <summary>
        /// Stays null until the first Loaded and is reused on every later open. It holds the rows
        /// the player moves through.
        /// </summary>
        private UIStack<PlayerMenuItem> MenuItems;
        /// <summary>
        /// Holds the eight top-level entries in display order. CancelButton uses it to rebuild the
        /// list, and Exit uses it to reset every entry.
        /// </summary>
        private List<PlayerMenuItem> _mainItems = new List<PlayerMenuItem>();
        /// <summary>
        /// Null means the list has focus. Otherwise it names the child that receives Update, Draw
        /// and the activate and back presses.
        /// </summary>
        public PlayerMenuItem CurrentMenu;
        /// <summary>
        /// Stored as text once per open so DrawStats does not ask the world for the count every
        /// frame.
        /// </summary>
        private string _roomsExplored;
        /// <summary>
        /// When set, CancelButton puts the main entries back into the list instead of closing the
        /// menu.
        /// </summary>
        private bool _isExtraMenu;
        /// <summary>
        /// The list index CancelButton selects after it puts the main entries back.
        /// </summary>
        private int _extraIndex = -1;

        /// <summary>
        /// The arrow position actually drawn last frame, which may sit between two rows while the
        /// arrow moves.
        /// </summary>
        private Vector2 _selectionPosition;
        /// <summary>
        /// The arrow's Y position when the selection last changed, used as the starting point of
        /// the ease. Zero makes DrawStats place the arrow without easing.
        /// </summary>
        private float _arrowYStart;
        /// <summary>
        /// Seconds since the selection last changed. SelectionChanged sets it to zero and Update
        /// adds to it.
        /// </summary>
        private float _arrowElapsedMove;

        public PlayerMenuScreen()
        {
            // Fetches the arrow sprite that both stat-pane drawers draw upright for a gain and
            // rotated half a turn for a loss.
            TextureStatArrows = Database.TextureAtlas["UI/statarrow-up"];
        }

        /// <summary>
        /// Called each time the pause menu opens. The first call also builds the entries and wires
        /// the actions, and every call starts the selection again at the top entry.
        /// </summary>
        public void Loaded()
        {
            Enabled = true;
            // Read once per open, so the count stays fixed while the menu is showing.
            _roomsExplored = GlobalShare.World.OverWorldManager.GetRoomsExplored().ToString();

            // Fade-in and fade-out are turned off on the music player before its volume is lowered
            // below.
            GlobalShare.MusicPlayer.doFadeIn = false;
            GlobalShare.MusicPlayer.doFadeOut = false;

            // Turns the music down only if it is louder than 0.2, for example from 0.8 to 0.2, and
            // leaves a volume of 0.1 as it is. Exit later sets it back to
            // Ghettoblaster.UserVolume.
            if (Ghettoblaster.UserVolume > 0.2f)
            {
                GlobalShare.MusicPlayer.SetVolume(0.2f);
            }

            // Every open starts on the top-level list even if a child had focus last time.
            CurrentMenu = null;
            // The global pause flag, the spawn manager and the current room are all paused here.
            // Exit undoes all three.
            GlobalShare.IsPaused = true;
            Active = true;
            SoundHelper.Play(SoundHelper.SoundEffectType.Pause);
            GlobalShare.World.SpawnManager.Pause(true);
            GlobalShare.World.CurrentRoom.Pause(true);

            // Building only when MenuItems is null keeps _mainItems from getting duplicate entries
            // on later opens.
            if (MenuItems == null)
            {
                // Sets a default icon key when the save state has none yet.
                if (GlobalShare.WorldSaveState.ProfileIconKey == null)
                {
                    GlobalShare.WorldSaveState.ProfileIconKey = "player";
                }

                MenuItems = new UIStack<PlayerMenuItem>();

                var gear = new GearMenuItem(this);
                var inventory = new InventoryMenuItem(this);
                var journal = new JournalMenuItem(this);
                var ability = new AbilityMenuItem(this);
                // The map, options and bestiary entries wrap screens that already exist in
                // GlobalShare.Menus. The other entries take only this screen.
                var map = new MapMenuItem(GlobalShare.Menus.mapMenu, this);
                var options = new PlayerMenuOptionsItem(GlobalShare.Menus.Options, this);
                // Only the options entry gets its name set here from the localized strings.
                options.Name = Database.GetString("pausemenu_options");
                var bestiary = new BestiaryMenuItem(GlobalShare.Menus.BestiaryScreen, this);
                var exit = new ExitMenuItem(this);

                _mainItems.Add(gear);
                _mainItems.Add(inventory);
                _mainItems.Add(journal);
                _mainItems.Add(ability);
                _mainItems.Add(map);
                _mainItems.Add(options);
                _mainItems.Add(bestiary);
                _mainItems.Add(exit);

                //order matters!
                foreach (var item in _mainItems)
                {
                    // Each entry is added to the list before its Intialize runs, and the list
                    // index follows _mainItems order, so index 0 is the gear entry.
                    MenuItems.AddItem(item);
                    item.Intialize();
                }

                // The height of 13 per item matches the 13-pixel row stride DrawStats uses when it
                // draws the names and the arrow.
                MenuItems.Width = 85;
                MenuItems.Height = 97;
                MenuItems.ItemHeight = 13;
                MenuItems.Active = true;
                // Places the list centred on x 192, the same centre DrawStats uses for the list
                // frame.
                MenuItems.RelativePosition = new Vector2(192 - MenuItems.Width / 2, 63);
                // Confirming on the list calls ConfirmationButton, which gives focus to the
                // selected entry.
                MenuItems.Action1Action = ConfirmationButton;
                MenuItems.Padding = new Point(0, 0);
                // Each move of the cursor starts the arrow ease over again from where the arrow is
                // drawn now.
                MenuItems.SelectionChanged += SelectionChanged;

                // Both prompts are shown from the start. The panel's own activate press goes to
                // the focused child, and cancel is handled by CancelButton.
                showActivate1 = true;
                showCancel = true;
                this.Action1Action = ActivateButton;
                this.CancelAction = CancelButton;
            }

            // Back at the first entry on every open. Refresh then lets the list pick up the new
            // index.
            MenuItems.SelectedIndex = 0;
            MenuItems.Refresh();
        }

        /// <summary>
        /// Starts a new 0.18-second ease toward the new row. Using the arrow's drawn Y means a move
        /// made mid-ease starts from where the arrow is, so it does not jump back.
        /// </summary>
        private void SelectionChanged()
        {
            //move the cursor
            _arrowElapsedMove = 0f;
            _arrowYStart = _selectionPosition.Y;
        }

        /// <summary>
        /// Gives input to the selected entry. From the next Update, the list stops receiving input
        /// until the child is released.
        /// </summary>
        private void ConfirmationButton()
        {
            CurrentMenu = MenuItems.SelectedItem;
            CurrentMenu.Focused();
        }

        /// <summary>
        /// Forwards the panel's activate press to the child, but only while Update has left prompt
        /// 1 showing, that is while the child reports activate text.
        /// </summary>
        private void ActivateButton()
        {
            if (showActivate1)
            {
                CurrentMenu.ActivateButton();
            }
        }

        /// <summary>
        /// Handles three cases. With the list focused it either puts the main entries back or
        /// closes the menu. With a child focused it asks the child whether to give up focus.
        /// </summary>
        public void CancelButton()
        {
            if (CurrentMenu == null)
            {
                // Refills the list from _mainItems and restores the saved index, leaving the menu
                // open.
                if (_isExtraMenu)
                {
                    _isExtraMenu = false;
                    MenuItems.Clear();

                    foreach (var item in _mainItems)
                    {
                        MenuItems.AddItem(item);
                    }
                    MenuItems.SelectedIndex = _extraIndex;
                }
                else
                {
                    // Cancel on the top-level list closes the whole pause menu.
                    Exit();
                }
                return;
            }

            // The child decides: only when BackButton returns true does focus go back to the list
            // and the confirm prompt return.
            if (CurrentMenu.BackButton())
            {
                CurrentMenu = null;

                // Puts back the prompt state the list expects, since Update may have changed or
                // hidden it while the child was focused.
                showActivate1 = true;
                PlayAction1Sound = true;
                Action1Text = Database.GetString("label_confirm");
            }
        }

        /// <summary>
        /// Used when Start is pressed while a child has focus. It resets that child and the prompts
        /// first, then runs the normal Exit.
        /// </summary>
        public void ExitFromChild()
        {
            CurrentMenu.Reset();
            CurrentMenu = null;

            showActivate1 = true;
            PlayAction1Sound = true;
            Action1Text = Database.GetString("label_confirm");
            Exit();
        }

        /// <summary>
        /// Closes the menu. Enabled goes false at once so Update ignores further presses during the
        /// fade, but Active only goes false when the fade's callback runs, so the screen still
        /// draws while it fades.
        /// </summary>
        public void Exit()
        {
            Enabled = false;
            // Sets back the user's own music volume, which Loaded may have lowered to 0.2.
            GlobalShare.MusicPlayer.SetVolume(Ghettoblaster.UserVolume);

            GlobalShare.IsPaused = false;

            // Every top-level entry is reset, so each open starts with no state left from the last
            // one.
            foreach (var item in _mainItems)
            {
                item.Reset();
            }

            GlobalShare.World.SpawnManager.Pause(false);
            GlobalShare.World.CurrentRoom.Pause(false);
            // The callback sets Active to false only when the fade finishes. The Active setter
            // below does not change Enabled when set to false.
            GlobalShare.Menus.Fade(1f, 0f, 0.5f, () => { Active = false; });
        }

        /// <summary>
        /// Always true, so the world stays paused while this screen is up.
        /// </summary>
        public override bool PausesWorld
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Setting Active to true also turns Enabled back on, which Exit turned off. Setting it to
        /// false leaves Enabled as it is.
        /// </summary>
        public override bool Active
        {
            get
            {
                return base.Active;
            }
            set
            {
                base.Active = value;

                if (!value)
                {
                    return;
                }

                Enabled = true;
            }
        }

        /// <summary>
        /// Runs once per frame. Start closes everything, then input goes to the child or the list,
        /// then the child's prompts are copied, then the arrow clock advances.
        /// </summary>
        public override void Update(float elapsedTime, bool focused)
        {
            // Skips all work while another screen has focus or while Exit's fade is running with
            // Enabled false.
            if (!focused || !Enabled)
            {
                return;
            }

            // Start closes the menu from either level. The cancel sound plays after the close
            // begins.
            if (GlobalShare.InputState.MenuStartButton)
            {
                if (CurrentMenu == null)
                {
                    Exit();
                }
                else
                {
                    ExitFromChild();
                }

                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Cancel);
            }

            if (CurrentMenu != null)
            {
                // Input goes only to the child while it has focus. The list does not move
                // underneath it.
                CurrentMenu.Update(elapsedTime, focused);

                // Checked again because the child's own Update can clear CurrentMenu through this
                // screen, and then there are no prompts to copy.
                if (CurrentMenu != null)
                {
                    // Prompt 1 follows the child's text. Empty or null text hides it and mutes
                    // both prompt sounds, which also stops ActivateButton from forwarding presses.
                    if (!string.IsNullOrEmpty(CurrentMenu.ActivateButtonText))
                    {
                        showActivate1 = true;
                        PlayAction1Sound = CurrentMenu.PlayActivateSound;
                        Action1Text = CurrentMenu.ActivateButtonText;
                        // The second prompt's sound follows the same child flag as the first.
                        PlayAction2Sound = CurrentMenu.PlayActivateSound;
                    }
                    else
                    {
                        showActivate1 = false;
                        PlayAction1Sound = false;
                        PlayAction2Sound = false;
                    }

                    // Prompt 2 appears only when the child gives a second label, and pressing it
                    // calls the child's ActivateButton2 directly. Otherwise the text and action
                    // are cleared.
                    if (!CurrentMenu.ActivateButtonText2.IsNull())
                    {
                        showActivate2 = true;
                        Action2Text = CurrentMenu.ActivateButtonText2;
                        Action2Action = CurrentMenu.ActivateButton2;
                    }
                    else
                    {
                        showActivate2 = false;
                        Action2Text = null;
                        Action2Action = null;
                    }
                }
            }
            else
            {
                // With no child, the list owns navigation and confirm, and prompt 1 is always
                // shown.
                showActivate1 = true;
                MenuItems.Update(elapsedTime, focused);
            }

            if (CurrentMenu != null)
            {
                // A child that has made itself inactive is dropped here, so the list gets input
                // again from the next frame.
                if (!CurrentMenu.Active)
                {
                    CurrentMenu = null;
                }
            }

            // Advances the arrow ease clock that DrawStats compares with its 0.18-second duration.
            _arrowElapsedMove += elapsedTime;

            // The base panel update runs last, after the prompt fields for this frame have been
            // set.
            base.Update(elapsedTime, focused);
        }

        /// <summary>
        /// Turns the local player's status into a localized label. Cursed and Poisoned have their
        /// own strings, and every other status shows as normal.
        /// </summary>
        public static string GetPlayerStatusString()
        {
            switch (GlobalShare.LocalPlayer.Status)
            {
                case PlayerStatus.Cursed:
                    return Database.Strings["status_cursed"];
                case PlayerStatus.Poisoned:
                    return Database.Strings["status_poisoned"];
                default:
                    return Database.Strings["status_normal"];
            }
        }

        /// <summary>
        /// Draws the difficulty name and, for a mortal save, an indicator just after it. The icon
        /// sits at the measured text width plus 2 pixels, one pixel lower than the text.
        /// </summary>
        public static void DrawDifficulty(SpriteBatch sb, Vector2 position, Difficulty diff, bool isMortal, float opacity)
        {
            int width = (int)GlobalShare.Font_Regular.MeasureString(WorldSaveState.GetDifficultyString(diff)).X + 2;

            sb.DrawString(GlobalShare.Font_Regular, WorldSaveState.GetDifficultyString(diff), position, ColorPalette.UIWhite * opacity, ColorPalette.TextShadowColor * opacity);

            if (isMortal)
            {
                sb.Draw(Database.TextureAtlas["UI/ui_mortalindicator"].Wrap.Texture, position.Add(width, 1), Database.TextureAtlas["UI/ui_mortalindicator"].SrcRect, Color.White * opacity);
            }
        }

        /// <summary>
        /// Draws the menu background sprite at the screen origin at layer depth 1, tinted only by
        /// opacity.
        /// </summary>
        public static void DrawBackground(SpriteBatch sb, float opacity)
        {
            sb.Draw(Database.TextureAtlas["UI/ui_menubg"].Wrap.Texture, Vector2.Zero, Database.TextureAtlas["UI/ui_menubg"].SrcRect, Color.White * opacity, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
        }

        /// <summary>
        /// Draws the background, then either the stats and list or the focused child, then the base
        /// panel, then the title.
        /// </summary>
        public override void Draw(SpriteBatch sb, float opacity)
        {
            // The background fades using the opacity as given, before the change below.
            DrawBackground(sb, opacity);

            // Maps opacity o to 3o − 2 and clamps at zero, so the content stays hidden until the
            // background is two-thirds in. For example, 0.5 gives 0, 0.9 gives 0.7, and 1 stays 1.
            if (opacity < 1f)
            {
                var shadowedOpacity = MathHelper.Lerp(-2f, 1f, opacity);

                if (shadowedOpacity < 0)
                {
                    shadowedOpacity = 0f;
                }

                opacity = shadowedOpacity;
            }

            string title = null;

            // A child with DrawParent set draws over the stats pane and shows no title. Otherwise
            // the child draws alone and its name becomes the title.
            if (CurrentMenu != null)
            {
                if (CurrentMenu.DrawParent)
                {
                    DrawStats(sb, opacity);
                }
                else
                {
                    title = CurrentMenu.Name;
                }

                CurrentMenu.Draw(sb, opacity);
            }
            else
            {
                // With the list focused, the title is the localized paused label and the stats
                // pane is drawn behind it.
                title = Database.GetString("pausemenu_paused");
                DrawStats(sb, opacity);
            }

            base.Draw(sb, opacity);

            if (title != null)
            {
                // A title equal to the literal text Map is not drawn by this screen.
                if (title != "Map")
                    MenuManager.DrawMenuTitle(sb, title, opacity);
            }
        }

        /// <summary>
        /// Draws a 282×22 box starting 12 pixels left of baseX, with the item icon over a 70%-blue
        /// square and the description to its right. A null item is drawn as Item.Empty.
        /// </summary>
        public static void DrawEQDescriptionBar(SpriteBatch sb, int baseX, int baseY, Item item, bool showValue)
        {
            Point cellSize = new Point(282, 22);
            Point subBoxSize = new Point(18, 16);
            int x = baseX - 12;

            int y = baseY;

            // Whatever the caller passes, the divider line below is never drawn.
            showValue = false;

            MessageBox.DrawModel(sb, new Point(x, baseY), cellSize, false);

            if (showValue)
            {
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(x + 238, y + 1, 1, cellSize.Y - 1), ColorPalette.UILightBlueText);
            }

            sb.Draw(GlobalShare.WhitePixel, new Rectangle(x+4, y+3, 18, 16), ColorPalette.UIBlueOutlines * 0.7f);

            if (item == null)
            {
                // Item.Empty stands in for null, so Texture, SourceRectangle and Description can
                // be read without a check.
                item = Item.Empty;
            }

            sb.Draw(item.Texture.Wrap.Texture, new Vector2(x + 5, y + 3), item.SourceRectangle, Color.White);
            // The description is drawn on one line without wrapping, 25 pixels in from the box
            // edge.
            sb.DrawString(GlobalShare.Font_Regular, item.Description, new Vector2(x + 25, y + 5), ColorPalette.UIWhite);
        }

        /// <summary>
        /// Builds a frame from the shop-window sprite: 5-pixel corners, a 14-pixel top strip, a
        /// 6-pixel bottom strip and 2-pixel sides, with the inside filled by stretching one pixel.
        /// For a 100×60 size the top middle is 90 wide, the sides are 40 tall and the fill is
        /// 96×40. The size must be at least 10×20 for the stretched parts to have a non-negative
        /// size.
        /// </summary>
        public static void DrawShop(SpriteBatch spriteBatch, Vector2 position, Point size)
        {
            var wrap = Database.TextureAtlas["UI/ui_shop_window"];
            int addWidth = 0;

            //draw top
            spriteBatch.Draw(wrap.Wrap.Texture, new Rectangle((int)position.X, (int)position.Y, 5, 14), new Rectangle(wrap.SrcRect.X, wrap.SrcRect.Y, 5, 14), Color.White);
            // The top middle stretches source column 6, between the left cap at columns 0–4 and
            // the right cap at columns 10–14.
            spriteBatch.Draw(wrap.Wrap.Texture, new Rectangle((int)position.X + 5, (int)position.Y, size.X - 10 + addWidth, 14), new Rectangle(wrap.SrcRect.X + 6, wrap.SrcRect.Y, 1, 14), Color.White);
            spriteBatch.Draw(wrap.Wrap.Texture, new Rectangle((int)position.X + size.X - 5, (int)position.Y, 5, 14), new Rectangle(wrap.SrcRect.X + 10, wrap.SrcRect.Y, 5, 14), Color.White);
            // The bottom corners come from source rows 17–22. The left one uses columns 0–4 and
            // the right one columns 8–12.
            spriteBatch.Draw(wrap.Wrap.Texture, new Rectangle((int)position.X, (int)position.Y + size.Y - 6, 5, 6), new Rectangle(wrap.SrcRect.X, wrap.SrcRect.Y + 17, 5, 6), Color.White);
            spriteBatch.Draw(wrap.Wrap.Texture, new Rectangle((int)position.X + size.X - 5, (int)position.Y + size.Y - 6, 5, 6), new Rectangle(wrap.SrcRect.X + 8, wrap.SrcRect.Y + 17, 5, 6), Color.White);
            //draw middle
            spriteBatch.Draw(wrap.Wrap.Texture, new Rectangle((int)position.X, (int)position.Y + 14, 2, size.Y - 14 - 6 + addWidth), new Rectangle(wrap.SrcRect.X, wrap.SrcRect.Y + 15, 2, 1), Color.White);
            // The side borders stretch a single row, source row 15, over the height between the
            // top strip and the bottom strip.
            spriteBatch.Draw(wrap.Wrap.Texture, new Rectangle((int)position.X + size.X - 2, (int)position.Y + 14, 2, size.Y - 14 - 6 + addWidth), new Rectangle(wrap.SrcRect.X + 11, wrap.SrcRect.Y + 15, 2, 1), Color.White);
            spriteBatch.Draw(wrap.Wrap.Texture, new Rectangle((int)position.X + 5, (int)position.Y + size.Y - 6, size.X - 10 + addWidth, 6), new Rectangle(wrap.SrcRect.X + 6, wrap.SrcRect.Y + 17, 1, 6), Color.White);
            // Fills the inside with source pixel (6,15), stretched to cover everything inside the
            // 2-pixel sides.
            spriteBatch.Draw(wrap.Wrap.Texture, new Rectangle((int)position.X + 2, (int)position.Y + 14, size.X - 4 + addWidth, size.Y - 14 - 6 + addWidth), new Rectangle(wrap.SrcRect.X + 6, wrap.SrcRect.Y + 15, 1, 1), Color.White);


        }

        /// <summary>
        /// Draws a 1×14 column taken from source column 8 of the shop-window sprite at the given
        /// point, to split the 14-pixel header strip.
        /// </summary>
        public static void DrawShopHeaderDivider(SpriteBatch spriteBatch, Vector2 position)
        {
            var wrap = Database.TextureAtlas["UI/ui_shop_window"];

            spriteBatch.Draw(wrap.Wrap.Texture, new Rectangle((int)position.X, (int)position.Y, 1, 14), new Rectangle(wrap.SrcRect.X + 8, wrap.SrcRect.Y, 1, 14), Color.White);
        }

        /// <summary>
        /// Draws the trading action followed by the NPC name in a box at (56,17). The box width is
        /// the width of the action plus a space, plus the width of the name, plus 10. The action
        /// text is white and the name pink, placed right after the space.
        /// </summary>
        public static void DrawShopTradingWith(SpriteBatch spriteBatch, string tradingAction, NPC npc)
        {
            int actionWidth = (int)GlobalShare.Font_Large.MeasureString(tradingAction + ' ').X;
            MessageBox.DrawModel(spriteBatch, new Point(56, 17), new Point(actionWidth + (int)GlobalShare.Font_Large.MeasureString(npc.Name).X + 10, 17), false);
            spriteBatch.DrawString(GlobalShare.Font_Large, tradingAction, new Vector2(62, 18), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
            spriteBatch.DrawString(GlobalShare.Font_Large, npc.Name, new Vector2(62 + actionWidth, 18), ColorPalette.UIPinkText, ColorPalette.TextShadowColor);
        }

        public static void DrawShopPlayerGold(SpriteBatch spriteBatch)
        {
            // The format adds group separators, so under a culture that groups with commas 12345
            // shows as 12,345.
            var gold = GlobalShare.LocalPlayer.Stats.Gold.ToString("#,##0");
            int width = (int)GlobalShare.Font_Large.MeasureString(gold).X;
            int iconWidth = 13;
            // The box width is the text width plus 13 for the coin icon plus 8 for padding. The
            // box is anchored so its right edge stays at x 327 whatever the amount.
            int showWidth = width + iconWidth + 8;
            MessageBox.DrawModel(spriteBatch, new Point(327 - showWidth, 17), new Point(showWidth, 17), false);
            // The coin sits 16 pixels left of where the right-aligned text begins, and the text
            // ends 4 pixels inside the box edge.
            spriteBatch.Draw(Database.TextureAtlas["UI/ui_pause_icon_money"].Wrap.Texture, new Vector2(327 - width - 16, 21), Database.TextureAtlas["UI/ui_pause_icon_money"].SrcRect, Color.White);
            spriteBatch.DrawRightAligned(GlobalShare.Font_Large, gold, new Vector2(327 - 4, 19), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
        }

        /// <summary>
        /// Draws a frame that fits the given rectangle from a highlight sprite with 3-pixel corners
        /// taken at source offsets 0 and 6. The edges and the fill stretch the pixels at offset 4,
        /// so the rectangle must be at least 6×6.
        /// </summary>
        public static void DrawShopHighlight(SpriteBatch spriteBatch, Rectangle rect)
        {
            var wrap = Database.TextureAtlas["UI/ui_shop_itemactive_sizeable"];
            //draw top
            spriteBatch.Draw(wrap.Wrap.Texture, new Vector2(rect.X, rect.Y), new Rectangle(wrap.SrcRect.X, wrap.SrcRect.Y, 3, 3), Color.White);
            spriteBatch.Draw(wrap.Wrap.Texture, new Rectangle(rect.X + 3, rect.Y, rect.Width - 6, 3), new Rectangle(wrap.SrcRect.X + 4, wrap.SrcRect.Y, 1, 3), Color.White);
            spriteBatch.Draw(wrap.Wrap.Texture, new Rectangle(rect.X + rect.Width - 3, rect.Y, 3, 3), new Rectangle(wrap.SrcRect.X + 6, wrap.SrcRect.Y, 3, 3), Color.White);
            spriteBatch.Draw(wrap.Wrap.Texture, new Rectangle(rect.X, rect.Y + 3, 3, rect.Height - 6), new Rectangle(wrap.SrcRect.X, wrap.SrcRect.Y + 4, 3, 1), Color.White);
            spriteBatch.Draw(wrap.Wrap.Texture, new Rectangle(rect.X + rect.Width - 3, rect.Y + 3, 3, rect.Height - 6), new Rectangle(wrap.SrcRect.X + 6, wrap.SrcRect.Y + 4, 3, 1), Color.White);
            spriteBatch.Draw(wrap.Wrap.Texture, new Vector2(rect.X, rect.Y + rect.Height - 3), new Rectangle(wrap.SrcRect.X, wrap.SrcRect.Y + 6, 3, 3), Color.White);
            spriteBatch.Draw(wrap.Wrap.Texture, new Rectangle(rect.X + 3, rect.Y + rect.Height - 3, rect.Width - 6, 3), new Rectangle(wrap.SrcRect.X + 4, wrap.SrcRect.Y + 6, 1, 3), Color.White);
            spriteBatch.Draw(wrap.Wrap.Texture, new Vector2(rect.X + rect.Width - 3, rect.Y + rect.Height - 3), new Rectangle(wrap.SrcRect.X + 6, wrap.SrcRect.Y + 6, 3, 3), Color.White);

            // The inside stretches the single source pixel (4,4) over the rectangle less 3 pixels
            // on each side.
            spriteBatch.Draw(wrap.Wrap.Texture, new Rectangle(rect.X + 3, rect.Y + 3, rect.Width - 6, rect.Height - 6), new Rectangle(wrap.SrcRect.X + 4, wrap.SrcRect.Y + 4, 1, 1), Color.White);
        }

        /// <summary>
        /// Draws the quantity column of a buy or sell dialog: the count, the total price, and up
        /// and down arrows that pulse red when that direction is allowed and turn grey when it is
        /// not.
        /// </summary>
        public static void DrawShopTransactionPanelQuantity(SpriteBatch sb, int offsetX, int offsetY, Item item, int transactionCount, int maxTransactionCount, NpcMenuOption menu, float opacity)
        {
            Point cellSize = new Point(200, 22);
            int centerX = GlobalShare.NativeResolution.X / 2;

            // The box starts 95 pixels left of the screen centre at y 64, before the caller's
            // offsets move it.
            Point drawPos = new Point(centerX - cellSize.X / 2 + 5, 64);
            //move box
            drawPos = drawPos.Add(offsetX, offsetY);

            Point shopMenuSize = new Point(74, 80);

            // A half-transparent vertical divider 74 pixels in from the left of the box, 73 pixels
            // tall.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(drawPos.X + shopMenuSize.X, drawPos.Y + 3, 1, shopMenuSize.Y - 7), ColorPalette.UILightBlueText * 0.5f);

            int widthStart = drawPos.X + 5;

            // Gives a pulse value between 0 and 1 that peaks about every 0.79 seconds, because
            // |sin 4t| repeats every π/4 seconds. It drives every red pulse in this method.
            float red = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 4));

            bool highlightValue = true;

            // Highlighting is on only when buying and the total costs more than the player's gold.
            // For example, with a value of 50, a count of 3 and 120 gold, the total of 150 turns
            // the count grey and makes the total pulse red.
            if (menu == NpcMenuOption.Sell || (item.Value * transactionCount) <= GlobalShare.LocalPlayer.Stats.Gold)
            {
                highlightValue = false;
            }

            sb.DrawString(GlobalShare.Font_Large, Database.GetString("npc_shop_quantity"), new Vector2(widthStart, drawPos.Y + 3), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
            sb.DrawString(GlobalShare.Font_Large, transactionCount.ToStringBuilder(), new Vector2(widthStart + 21, drawPos.Y + 19), menu == NpcMenuOption.Buy && highlightValue ? new Color(70, 70, 70) : Color.White, ColorPalette.TextShadowColor);

            sb.DrawString(GlobalShare.Font_Large, Database.GetString("npc_shop_total"), new Vector2(widthStart, drawPos.Y + 40), ColorPalette.UIWhite, ColorPalette.TextShadowColor);

            Color valueColor = menu == NpcMenuOption.Buy && highlightValue ? Color.Lerp(ColorPalette.UIWhite, ColorPalette.UIRed2, red) : ColorPalette.UIWhite;
            // Buying totals use the item's Value and every other option uses its SellValue.
            sb.DrawString(GlobalShare.Font_Large, (transactionCount * (menu == NpcMenuOption.Buy ? item.Value : item.SellValue)).ToStringBuilder(), new Vector2(widthStart + 21, drawPos.Y + 55), valueColor, ColorPalette.TextShadowColor);
            sb.Draw(Database.TextureAtlas["UI/ui_pause_icon_money"].Wrap.Texture, new Vector2(widthStart + 10, drawPos.Y + 57), Database.TextureAtlas["UI/ui_pause_icon_money"].SrcRect, Color.White);

            int arrowOffsetX = widthStart + 8;
            int arrowOffsetY = drawPos.Y + 17;
            Color borderColor = Color.White;

            // Up is allowed below the maximum and, when buying, only if one more unit is still
            // affordable. For example, with a value of 50, a count of 2 and 120 gold, 3 units
            // would cost 150, so the arrow goes grey.
            bool up = transactionCount < maxTransactionCount;
            //purchase, check value
            if (menu == NpcMenuOption.Buy)
            {
                if (up)
                {
                    up = (item.Value * (transactionCount + 1)) <= GlobalShare.LocalPlayer.Stats.Gold;
                }
            }

            if (up)
            {
                borderColor = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, red);
            }
            else
            {
                borderColor = new Color(70, 70, 70);
            }

            //draw up arrow
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowOffsetX + 5, arrowOffsetY + 4, 1, 1), borderColor);
            // The up arrow is four 1-pixel rows, 1, 3, 5 and 7 pixels wide, centred on the same
            // column with the point at the top.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowOffsetX + 4, arrowOffsetY + 5, 3, 1), borderColor);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowOffsetX + 3, arrowOffsetY + 6, 5, 1), borderColor);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowOffsetX + 2, arrowOffsetY + 7, 7, 1), borderColor);
            //draw down arrow

            int arrowDownOffsetY = drawPos.Y + 23;

            // Down is allowed only above 1, so the count shown never suggests going below one
            // unit.
            borderColor = Color.White;

            if (transactionCount > 1)
            {
                borderColor = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, red);
            }
            else
            {
                borderColor = new Color(70, 70, 70);
            }

            // The down arrow uses the same rows in reverse order, 6 pixels lower, with the point
            // at the bottom.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowOffsetX + 5, arrowDownOffsetY + 7, 1, 1), borderColor);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowOffsetX + 4, arrowDownOffsetY + 6, 3, 1), borderColor);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowOffsetX + 3, arrowDownOffsetY + 5, 5, 1), borderColor);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowOffsetX + 2, arrowDownOffsetY + 4, 7, 1), borderColor);
        }

        /// <summary>
        /// Draws the footer prompts along the bottom of the safe zone. Back is always shown. The
        /// second prompt says purchase only if the gold covers count × value, and sell for selling,
        /// so buying more than the player can afford shows back alone.
        /// </summary>
        public static void DrawShopTransactionPanelButtons(SpriteBatch sb, Item item, int transactionCount, NpcMenuOption menu)
        {
            int offsetX = 24;
            int buttonOffsetX = 6;

            offsetX = GlobalShare.Safezone.X;
            // DrawButton returns the width it used, which is added to the running x, followed by a
            // 6-pixel gap and then 2 more pixels for the second button.
            offsetX += ButtonHelper.DrawButton(sb, new Vector2(offsetX, GlobalShare.Safezone.Bottom - 9), InputAction.RightHand, GlobalShare.Font_Regular, Color.White, Database.GetString("label_back"));
            offsetX += buttonOffsetX;

            if (menu == NpcMenuOption.Buy && GlobalShare.LocalPlayer.Stats.Gold >= (transactionCount * item.Value))
            {
                offsetX += ButtonHelper.DrawButton(sb, new Vector2(offsetX + 2, GlobalShare.Safezone.Bottom - 9), InputAction.Jump, GlobalShare.Font_Regular, Color.White, Database.GetString("label_purchase"));
                return;
            }

            if (menu == NpcMenuOption.Sell)
            {
                offsetX += ButtonHelper.DrawButton(sb, new Vector2(offsetX + 2, GlobalShare.Safezone.Bottom - 9), InputAction.Jump, GlobalShare.Font_Regular, Color.White, Database.GetString("label_sell"));
            }
        }

        /// <summary>
        /// Draws the centred item dialog: a 200×22 name bar, an 85-pixel box below it, the stat
        /// comparison inside that box, and the description under it. Stat changes are shown only
        /// for items that are not in the inventory spot.
        /// </summary>
        public static void DrawShopTransactionPanel(SpriteBatch sb, int offsetX, int offsetY, Item item, int transactionCount, float opacity)
        {
            Point cellSize = new Point(200, 22);
            // The horizontal offset moves the centre itself, so the name, the boxes and the
            // comparison all shift together.
            int centerX = GlobalShare.NativeResolution.X / 2 + offsetX;
            Point drawPos = new Point(centerX - cellSize.X / 2, 38);
            drawPos = drawPos.Add(0, offsetY);

            //outline main border
            MessageBox.DrawModel(sb, drawPos, cellSize, false, 1f, true, true);
            //model below for EQ display
            MessageBox.DrawModel(sb, new Point(drawPos.X, drawPos.Y + 23), new Point(cellSize.X, 85), false, 1f, true, true);

            var itemName = item.Name;
            var nameWidth = (int)GlobalShare.Font_Large.MeasureString(itemName).X;
            var sourceRectWidth = 19;
            // Centres the 19-pixel icon and the name as one unit. For a name 61 pixels wide the
            // unit is 80 wide, so the icon starts at centreX − 40 and the name at centreX − 21.
            var offsetWidth = nameWidth + sourceRectWidth;
            sb.DrawString(GlobalShare.Font_Large, itemName, new Vector2(centerX - offsetWidth / 2 + sourceRectWidth, drawPos.Y + 4), item.NameColor, ColorPalette.TextShadowColor);

            //draw image
            sb.Draw(item.Texture.Wrap.Texture, new Vector2(centerX - offsetWidth / 2, drawPos.Y + 3), item.SourceRectangle, Color.White);
            // The comparison is placed 106 pixels in and 30 down. Its own attack buttons draw 12
            // pixels further left.
            DrawEQStatComparison(sb, drawPos.X + 106, drawPos.Y + 30, item.PlayerSpot, item.Spot != ItemSpot.Inventory, item, opacity);

            // The description overload moves x back by 10, so passing drawPos.X + 10 lines the
            // description box up with the left edge of the dialog.
            DrawEQDescriptionBarNew(sb, drawPos.X + 10, drawPos.Y + 109, 200, 41, item, opacity, true);
        }

        /// <summary>
        /// Null and Item.Empty are both drawn as Item.Empty's description through the string
        /// overload.
        /// </summary>
        public static void DrawEQDescriptionBarNew(SpriteBatch sb, int baseX, int baseY, int width, int height, Item item, float opacity, bool transparent = false)
        {
            if (item == null || Item.Empty == item)
            {
                item = Item.Empty;
            }

            DrawEQDescriptionBarNew(sb, baseX, baseY, width, height, item.Description, opacity, transparent);
        }

        /// <summary>
        /// Draws a box one pixel shorter than the height given, starting 10 pixels left of baseX,
        /// and wraps the text to the box width less 3 before drawing it 5 pixels in.
        /// </summary>
        public static void DrawEQDescriptionBarNew(SpriteBatch sb, int baseX, int baseY, int width, int height, string description, float opacity, bool transparent = false)
        {
            Point cellSize = new Point(width, height);
            int x = baseX - 10;

            int y = baseY;

            // The transparent flag goes on to MessageBox.DrawModel, and the opacity fades both the
            // box and the text.
            MessageBox.DrawModel(sb, new Point(x, y), new Point(cellSize.X, cellSize.Y - 1), false, opacity, true, transparent);

            //draw description
            int padding = 3;
            string text = Utility.WrapText((description), GlobalShare.Font_Regular, cellSize.X - padding, true);

            sb.DrawString(GlobalShare.Font_Regular, text, new Vector2(x + 5, y + 2), ColorPalette.UIWhite * opacity, ColorPalette.TextShadowColor * opacity);
        }

        /// <summary>
        /// Draws seven stat rows, 10 pixels apart: left attack, right attack, DEF, STR, INT, CON
        /// and LCK. The current value is right-aligned at x + 45 and a second value at x + 75. With
        /// showPossibles the second value is what the player would have with possibleItem in the
        /// given spot. It is green with an up arrow for a gain, red with an arrow turned half a
        /// turn for a loss, and white with no arrow when equal. Without showPossibles the second
        /// column repeats the current value in white.
        /// </summary>
        public static void DrawEQStatComparison(SpriteBatch sb, int x, int y, PlayerEQSpot spot, bool showPossibles, Item possibleItem, float opacity)
        {
            int baseX = x;
            int baseY = y;

            int valueX = baseX + 45;
            int valueXPossible = baseX + 75;
            // Arrows sit 6 pixels right of the second column. Their origin is the sprite centre
            // (4,4), so turning by π flips them in place.
            int arrowX = valueXPossible + 6;
            Color possibleColor = Color.White;

            int offset = baseY - 1;

            int strideY = 10;

            //left atk
            ButtonHelper.DrawButton(sb, new Vector2(x - 12, offset + 2), InputAction.LeftHand, GlobalShare.Font_Regular, ColorPalette.UIPinkText * opacity, Chasm.Gameplay.Database.GetString("stat_atk"), opacity, true);
            // The attack labels are button glyphs for each hand, drawn 12 pixels left of the other
            // labels.
            sb.DrawRightAligned(GlobalShare.Font_Regular, GlobalShare.LocalPlayer.ATT_Left.ToStringBuilder(), new Vector2(valueX, offset), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            if (showPossibles)
            {
                if (GlobalShare.LocalPlayer.ATT_Left < GlobalShare.LocalPlayer.GetPossibleATT_Left(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIGreen;
                    // Only the attack rows draw a shadow copy of the up arrow one pixel below it.
                    // The other rows draw the arrow alone.
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX, offset + 6), TextureStatArrows.SrcRect, ColorPalette.TextShadowColor * opacity, 0f, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, 0f, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
                else if (GlobalShare.LocalPlayer.ATT_Left > GlobalShare.LocalPlayer.GetPossibleATT_Left(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIRed2;
                    // A down arrow is drawn one pixel further left than an up arrow, with the
                    // rotation turning it half a turn about its centre.
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX - 1, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, (float)Math.PI, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
            }

            sb.DrawRightAligned(GlobalShare.Font_Regular, (showPossibles ? GlobalShare.LocalPlayer.GetPossibleATT_Left(possibleItem, spot) : GlobalShare.LocalPlayer.ATT_Left).ToStringBuilder(), new Vector2(valueXPossible, offset), possibleColor * opacity, ColorPalette.TextShadowColor * opacity);
            offset = offset + strideY;

            // The colour is reset to white before each row, so one row's green or red does not
            // carry into the next.
            possibleColor = Color.White;
            //right attack
            ButtonHelper.DrawButton(sb, new Vector2(x - 12, offset + 2), InputAction.RightHand, GlobalShare.Font_Regular, ColorPalette.UIPinkText * opacity, Chasm.Gameplay.Database.GetString("stat_atk"), opacity, true);
            sb.DrawRightAligned(GlobalShare.Font_Regular, GlobalShare.LocalPlayer.ATT_Right.ToStringBuilder(),  new Vector2(valueX, offset), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            if (showPossibles)
            {
                if (GlobalShare.LocalPlayer.ATT_Right < GlobalShare.LocalPlayer.GetPossibleATT_Right(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIGreen;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX, offset + 6), TextureStatArrows.SrcRect, ColorPalette.TextShadowColor * opacity, 0f, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, 0f, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
                else if (GlobalShare.LocalPlayer.ATT_Right > GlobalShare.LocalPlayer.GetPossibleATT_Right(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIRed2;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX - 1, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, (float)Math.PI, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
            }

            sb.DrawRightAligned(GlobalShare.Font_Regular, (showPossibles ? GlobalShare.LocalPlayer.GetPossibleATT_Right(possibleItem, spot) : GlobalShare.LocalPlayer.ATT_Right).ToStringBuilder(), new Vector2(valueXPossible, offset), possibleColor * opacity, ColorPalette.TextShadowColor * opacity);
            offset = offset + strideY;

            possibleColor = Color.White;
            //def
            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("stat_def"), new Vector2(baseX, offset), ColorPalette.UIPinkText * opacity, ColorPalette.TextShadowColor * opacity);
            sb.DrawRightAligned(GlobalShare.Font_Regular, GlobalShare.LocalPlayer.DEF.ToStringBuilder(), new Vector2(valueX, offset), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            if (showPossibles)
            {
                if (GlobalShare.LocalPlayer.DEF < GlobalShare.LocalPlayer.GetPossibleDEF(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIGreen;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, 0f, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
                else if (GlobalShare.LocalPlayer.DEF > GlobalShare.LocalPlayer.GetPossibleDEF(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIRed2;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX - 1, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, (float)Math.PI, new Vector2(4, 4), 1f, SpriteEffects.None, 1f); 
                }
            }

            sb.DrawRightAligned(GlobalShare.Font_Regular, (showPossibles ? GlobalShare.LocalPlayer.GetPossibleDEF(possibleItem, spot) : GlobalShare.LocalPlayer.DEF).ToStringBuilder(), new Vector2(valueXPossible, offset), possibleColor * opacity, ColorPalette.TextShadowColor * opacity);
            offset = offset + strideY;

            possibleColor = Color.White;
            //str
            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("stat_str"), new Vector2(baseX, offset), ColorPalette.UILightBlueText * opacity, ColorPalette.TextShadowColor * opacity);
            sb.DrawRightAligned(GlobalShare.Font_Regular, GlobalShare.LocalPlayer.STR.ToStringBuilder(), new Vector2(valueX, offset), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            if (showPossibles)
            {
                if (GlobalShare.LocalPlayer.STR < GlobalShare.LocalPlayer.GetPossibleSTR(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIGreen;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, 0f, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
                else if (GlobalShare.LocalPlayer.STR > GlobalShare.LocalPlayer.GetPossibleSTR(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIRed2;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX - 1, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, (float)Math.PI, new Vector2(4, 4), 1f, SpriteEffects.None, 1f); 
                }
            }

            sb.DrawRightAligned(GlobalShare.Font_Regular, (showPossibles ? GlobalShare.LocalPlayer.GetPossibleSTR(possibleItem, spot) : GlobalShare.LocalPlayer.STR).ToStringBuilder(), new Vector2(valueXPossible, offset), possibleColor * opacity, ColorPalette.TextShadowColor * opacity);
            offset = offset + strideY;

            possibleColor = Color.White;
            //int
            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("stat_int"), new Vector2(baseX, offset), ColorPalette.UILightBlueText * opacity, ColorPalette.TextShadowColor * opacity);
            sb.DrawRightAligned(GlobalShare.Font_Regular, GlobalShare.LocalPlayer.INT.ToStringBuilder(), new Vector2(valueX, offset), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            if (showPossibles)
            {
                if (GlobalShare.LocalPlayer.INT < GlobalShare.LocalPlayer.GetPossibleINT(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIGreen;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, 0f, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
                else if (GlobalShare.LocalPlayer.INT > GlobalShare.LocalPlayer.GetPossibleINT(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIRed2;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX - 1, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, (float)Math.PI, new Vector2(4, 4), 1f, SpriteEffects.None, 1f); 
                }
            }

            sb.DrawRightAligned(GlobalShare.Font_Regular, (showPossibles ? GlobalShare.LocalPlayer.GetPossibleINT(possibleItem, spot) : GlobalShare.LocalPlayer.INT).ToStringBuilder(),  new Vector2(valueXPossible, offset), possibleColor * opacity, ColorPalette.TextShadowColor * opacity);
            offset = offset + strideY;

            possibleColor = Color.White;
            //con
            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("stat_con"), new Vector2(baseX, offset), ColorPalette.UILightBlueText * opacity, ColorPalette.TextShadowColor * opacity);
            sb.DrawRightAligned(GlobalShare.Font_Regular, GlobalShare.LocalPlayer.CON.ToStringBuilder(), new Vector2(valueX, offset), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            if (showPossibles)
            {
                if (GlobalShare.LocalPlayer.CON < GlobalShare.LocalPlayer.GetPossibleCON(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIGreen;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, 0f, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
                else if (GlobalShare.LocalPlayer.CON > GlobalShare.LocalPlayer.GetPossibleCON(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIRed2;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX - 1, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, (float)Math.PI, new Vector2(4, 4), 1f, SpriteEffects.None, 1f); 
                }
            }

            sb.DrawRightAligned(GlobalShare.Font_Regular, (showPossibles ? GlobalShare.LocalPlayer.GetPossibleCON(possibleItem, spot) : GlobalShare.LocalPlayer.CON).ToStringBuilder(), new Vector2(valueXPossible, offset), possibleColor * opacity, ColorPalette.TextShadowColor * opacity);
            offset = offset + strideY;

            // LCK is the last row. The offset is still moved on after it, but nothing further is
            // drawn.
            possibleColor = Color.White;
                                            //lck
            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("stat_lck"), new Vector2(baseX, offset), ColorPalette.UILightBlueText * opacity, ColorPalette.TextShadowColor * opacity);
            sb.DrawRightAligned(GlobalShare.Font_Regular, GlobalShare.LocalPlayer.LCK.ToStringBuilder(), new Vector2(valueX, offset), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            if (showPossibles)
            {
                if (GlobalShare.LocalPlayer.LCK < GlobalShare.LocalPlayer.GetPossibleLCK(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIGreen;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, 0f, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
                else if (GlobalShare.LocalPlayer.LCK > GlobalShare.LocalPlayer.GetPossibleLCK(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIRed2;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX - 1, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, (float)Math.PI, new Vector2(4, 4), 1f, SpriteEffects.None, 1f); 
                }
            }

            sb.DrawRightAligned(GlobalShare.Font_Regular, (showPossibles ? GlobalShare.LocalPlayer.GetPossibleLCK(possibleItem, spot) : GlobalShare.LocalPlayer.LCK).ToStringBuilder(), new Vector2(valueXPossible, offset), possibleColor * opacity, ColorPalette.TextShadowColor * opacity);
            offset = offset + strideY;
        }

        /// <summary>
        /// Draws the fixed left-hand character pane in a 105×140 outline at (30,45). It holds the
        /// name and level, gold, HP and MP as current over max, status, then attack and defence, a
        /// divider, and the five base stats. Rows are 11 pixels apart with 6 extra pixels after
        /// each divider. The comparison colours and arrows work as in DrawEQStatComparison.
        /// </summary>
        public static void DrawStatPane(SpriteBatch sb, PlayerEQSpot spot, bool showPossibles, Item possibleItem, float opacity)
        {
            int x = 35;
            int y = 45;
            int valueX = x + 60;
            int valueXPossible = x + 85;
            int arrowX = valueXPossible + 6;
            Color possibleColor = Color.White;

            int offset = y + 1;
            int strideY = 11;
            int divStrideY = 6;

            Rectangle statRect = new Rectangle(x - 5, y, 105, 140);
            // Right-aligned values in the upper block end at x 130: the box width of 105, plus 35,
            // less 10.
            int rightX = statRect.Width + x - 10;

            MessageBox.DrawOutlineMenu(sb, new Point(statRect.X, statRect.Y), new Point(statRect.Width, statRect.Height), ColorPalette.UIBlueOutlines * opacity);
            // The header sits 20 pixels above the first row, so the name and level are drawn at y
            // 33, inside the top of the outline.
            int titleOffset = offset - 20;

            //name
            int tabX = statRect.X + 5;
            sb.DrawString(GlobalShare.Font_Large_Bold, GlobalShare.LocalPlayer.Name, new Vector2(tabX - 2, titleOffset + 7), Color.White * opacity, ColorPalette.TextShadowColor * opacity);

            // The shared Utility.Stringbuilder is cleared before each use because the HP and MP
            // rows below reuse it. The level is cast to int before it is appended.
            Utility.ClearStringbuilder();
            Utility.Stringbuilder.Append(Database.GetString("pausemenu_level"));
            Utility.Stringbuilder.Append(' ');
            Utility.Stringbuilder.AppendWithoutGarbage((int)GlobalShare.LocalPlayer.Stats.Level);
            sb.DrawRightAligned(GlobalShare.Font_Large, Utility.Stringbuilder, new Vector2(tabX + 96, titleOffset + 7), ColorPalette.UIPinkText * opacity, ColorPalette.TextShadowColor * opacity);

            offset = offset + 2;

            //gold
            sb.Draw(Database.TextureAtlas["UI/ui_pause_icon_money"].Wrap.Texture, new Vector2(x, offset + 2), Database.TextureAtlas["UI/ui_pause_icon_money"].SrcRect, Color.White * opacity);
            sb.DrawString(GlobalShare.Font_Regular, Database.GetString("label_gold"), new Vector2(x + 13, offset), ColorPalette.UILightBlueText * opacity, ColorPalette.TextShadowColor * opacity);
            sb.DrawRightAligned(GlobalShare.Font_Regular, GlobalShare.LocalPlayer.Stats.Gold.ToStringBuilder(), new Vector2(rightX, offset), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            offset = offset + strideY;

            possibleColor = Color.White;
            // HP and MP have no arrows. Only the colour of the max value shows whether
            // possibleItem would raise or lower it.
            if (showPossibles)
            {
                if (GlobalShare.LocalPlayer.HPMax < GlobalShare.LocalPlayer.GetPossibleHP(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIGreen;
                }
                else if (GlobalShare.LocalPlayer.HPMax > GlobalShare.LocalPlayer.GetPossibleHP(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIRed2;
                }
            }
            //hp
            sb.Draw(Database.TextureAtlas["UI/ui_pause_icon_hp"].Wrap.Texture, new Vector2(x, offset + 1), Database.TextureAtlas["UI/ui_pause_icon_hp"].SrcRect, Color.White * opacity);
           
            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("stat_hp"), new Vector2(x + 13, offset), ColorPalette.UILightBlueText * opacity, ColorPalette.TextShadowColor * opacity);
            // The value returned by DrawRightAligned is used as the x where the text for the
            // current value and the slash must end, so for example 45 / 60 reads as one piece
            // right-aligned at x 130.
            int widthValue = sb.DrawRightAligned(GlobalShare.Font_Regular, (showPossibles ? GlobalShare.LocalPlayer.GetPossibleHP(possibleItem, spot) : GlobalShare.LocalPlayer.HPMax).ToStringBuilder(), new Vector2(rightX, offset), possibleColor * opacity, ColorPalette.TextShadowColor * opacity);
            Utility.ClearStringbuilder();
            Utility.Stringbuilder.AppendWithoutGarbage(GlobalShare.LocalPlayer.HPCurrent);
            Utility.Stringbuilder.Append(" / ");
            sb.DrawString(GlobalShare.Font_Regular, Utility.Stringbuilder, new Vector2(widthValue - GlobalShare.Font_Regular.MeasureString(Utility.Stringbuilder).X, offset), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            offset = offset + strideY;

            possibleColor = Color.White;
            if (showPossibles)
            {
                if (GlobalShare.LocalPlayer.MPMax < GlobalShare.LocalPlayer.GetPossibleMP(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIGreen;
                }
                else if (GlobalShare.LocalPlayer.MPMax > GlobalShare.LocalPlayer.GetPossibleMP(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIRed2;
                }
            }

            //mp
            sb.Draw(Database.TextureAtlas["UI/ui_pause_icon_mp"].Wrap.Texture, new Vector2(x, offset + 1), Database.TextureAtlas["UI/ui_pause_icon_mp"].SrcRect, Color.White * opacity);
            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("stat_mp"), new Vector2(x + 13, offset), ColorPalette.UILightBlueText * opacity, ColorPalette.TextShadowColor * opacity);
            int widthValueMP = sb.DrawRightAligned(GlobalShare.Font_Regular, (showPossibles ? GlobalShare.LocalPlayer.GetPossibleMP(possibleItem, spot) : GlobalShare.LocalPlayer.MPMax).ToStringBuilder(), new Vector2(rightX, offset), possibleColor * opacity, ColorPalette.TextShadowColor * opacity);
            Utility.ClearStringbuilder();
            Utility.Stringbuilder.AppendWithoutGarbage(GlobalShare.LocalPlayer.MPCurrent);
            Utility.Stringbuilder.Append(" / ");
            sb.DrawString(GlobalShare.Font_Regular, Utility.Stringbuilder, new Vector2(widthValueMP - GlobalShare.Font_Regular.MeasureString(Utility.Stringbuilder).X, offset), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            offset = offset + strideY;



            //STATUS
            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("pausemenu_status"), new Vector2(x + 13, offset), ColorPalette.UILightBlueText * opacity, ColorPalette.TextShadowColor * opacity);
            sb.DrawRightAligned(GlobalShare.Font_Regular, GetPlayerStatusString(), new Vector2(rightX, offset), Color.White * opacity, ColorPalette.TextShadowColor * opacity);


            // A one-pixel divider across the inside of the box, 3 pixels into the gap. The offset
            // then moves by 11 + 6 to leave room for it.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(statRect.X + 1, offset + strideY + 3, statRect.Width - 2, 1), ColorPalette.UIBlueOutlines * opacity);


            offset = offset + strideY + divStrideY;


            //ATTACK
            possibleColor = Color.White;
                                            //left atk
            ButtonHelper.DrawButton(sb, new Vector2(x, offset + 2), InputAction.LeftHand, GlobalShare.Font_Regular, ColorPalette.UIPinkText * opacity, Chasm.Gameplay.Database.GetString("stat_atk"), opacity, true);
            // Only the left-hand attack goes through TruncateMaxAtk, in both columns, so it never
            // shows more than 999. The right-hand attack is printed as it is.
            sb.DrawRightAligned(GlobalShare.Font_Regular, TruncateMaxAtk(GlobalShare.LocalPlayer.ATT_Left), new Vector2(valueX, offset), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            if (showPossibles)
            {
                if (GlobalShare.LocalPlayer.ATT_Left < GlobalShare.LocalPlayer.GetPossibleATT_Left(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIGreen;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, 0f, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
                else if (GlobalShare.LocalPlayer.ATT_Left > GlobalShare.LocalPlayer.GetPossibleATT_Left(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIRed2;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX - 1, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, (float)Math.PI, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
            }

            sb.DrawRightAligned(GlobalShare.Font_Regular, TruncateMaxAtk((showPossibles ? GlobalShare.LocalPlayer.GetPossibleATT_Left(possibleItem, spot) : GlobalShare.LocalPlayer.ATT_Left)), new Vector2(valueXPossible, offset), possibleColor * opacity, ColorPalette.TextShadowColor * opacity);
            offset = offset + strideY;

            possibleColor = Color.White;
            
            //right atk
            ButtonHelper.DrawButton(sb, new Vector2(x, offset + 2), InputAction.RightHand, GlobalShare.Font_Regular, ColorPalette.UIPinkText * opacity, Chasm.Gameplay.Database.GetString("stat_atk"), opacity, true);
            sb.DrawRightAligned(GlobalShare.Font_Regular, GlobalShare.LocalPlayer.ATT_Right.ToStringBuilder(), new Vector2(valueX, offset), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            if (showPossibles)
            {
                if (GlobalShare.LocalPlayer.ATT_Right < GlobalShare.LocalPlayer.GetPossibleATT_Right(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIGreen;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, 0f, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
                else if (GlobalShare.LocalPlayer.ATT_Right > GlobalShare.LocalPlayer.GetPossibleATT_Right(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIRed2;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX - 1, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, (float)Math.PI, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
            }

            sb.DrawRightAligned(GlobalShare.Font_Regular, (showPossibles ? GlobalShare.LocalPlayer.GetPossibleATT_Right(possibleItem, spot) : GlobalShare.LocalPlayer.ATT_Right).ToStringBuilder(), new Vector2(valueXPossible, offset), possibleColor * opacity, ColorPalette.TextShadowColor * opacity);
            offset = offset + strideY;

            possibleColor = Color.White;
            //def
            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("stat_def"), new Vector2(x + 12, offset), ColorPalette.UIPinkText * opacity, ColorPalette.TextShadowColor * opacity);
            sb.DrawRightAligned(GlobalShare.Font_Regular, GlobalShare.LocalPlayer.DEF.ToStringBuilder(), new Vector2(valueX, offset), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            if (showPossibles)
            {
                if (GlobalShare.LocalPlayer.DEF < GlobalShare.LocalPlayer.GetPossibleDEF(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIGreen;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, 0f, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
                else if (GlobalShare.LocalPlayer.DEF > GlobalShare.LocalPlayer.GetPossibleDEF(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIRed2;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX - 1, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, (float)Math.PI, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
            }

            sb.DrawRightAligned(GlobalShare.Font_Regular, (showPossibles ? GlobalShare.LocalPlayer.GetPossibleDEF(possibleItem, spot) : GlobalShare.LocalPlayer.DEF).ToStringBuilder(), new Vector2(valueXPossible, offset), possibleColor * opacity, ColorPalette.TextShadowColor * opacity);
            offset = offset + strideY;


            // The second divider is drawn 2 pixels into its gap, a pixel higher than the first.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(statRect.X + 1, offset + strideY + 2, statRect.Width - 2, 1), ColorPalette.UIBlueOutlines * opacity);


            offset = offset + strideY + divStrideY;


            possibleColor = Color.White;
            //str
            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("stat_str"), new Vector2(x + 12, offset), ColorPalette.UILightBlueText * opacity, ColorPalette.TextShadowColor * opacity);
            sb.DrawRightAligned(GlobalShare.Font_Regular, (GlobalShare.LocalPlayer.STR).ToStringBuilder(), new Vector2(valueX, offset), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            if (showPossibles)
            {
                if (GlobalShare.LocalPlayer.STR < GlobalShare.LocalPlayer.GetPossibleSTR(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIGreen;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, 0f, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
                else if (GlobalShare.LocalPlayer.STR > GlobalShare.LocalPlayer.GetPossibleSTR(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIRed2;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX - 1, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, (float)Math.PI, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
            }

            sb.DrawRightAligned(GlobalShare.Font_Regular, (showPossibles ? GlobalShare.LocalPlayer.GetPossibleSTR(possibleItem, spot) : GlobalShare.LocalPlayer.STR).ToStringBuilder(), new Vector2(valueXPossible, offset), possibleColor * opacity, ColorPalette.TextShadowColor * opacity);
            offset = offset + strideY;

            possibleColor = Color.White;
            //int
            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("stat_int"), new Vector2(x + 12, offset), ColorPalette.UILightBlueText * opacity, ColorPalette.TextShadowColor * opacity);
            sb.DrawRightAligned(GlobalShare.Font_Regular, (GlobalShare.LocalPlayer.INT).ToStringBuilder(), new Vector2(valueX, offset), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            if (showPossibles)
            {
                if (GlobalShare.LocalPlayer.INT < GlobalShare.LocalPlayer.GetPossibleINT(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIGreen;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, 0f, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
                else if (GlobalShare.LocalPlayer.INT > GlobalShare.LocalPlayer.GetPossibleINT(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIRed2;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX - 1, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, (float)Math.PI, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
            }

            sb.DrawRightAligned(GlobalShare.Font_Regular, (showPossibles ? GlobalShare.LocalPlayer.GetPossibleINT(possibleItem, spot) : GlobalShare.LocalPlayer.INT).ToStringBuilder(), new Vector2(valueXPossible, offset), possibleColor * opacity, ColorPalette.TextShadowColor * opacity);
            offset = offset + strideY;

            possibleColor = Color.White;
            //con
            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("stat_con"), new Vector2(x + 12, offset), ColorPalette.UILightBlueText * opacity, ColorPalette.TextShadowColor * opacity);
            sb.DrawRightAligned(GlobalShare.Font_Regular, (GlobalShare.LocalPlayer.CON).ToStringBuilder(), new Vector2(valueX, offset), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            if (showPossibles)
            {
                if (GlobalShare.LocalPlayer.CON < GlobalShare.LocalPlayer.GetPossibleCON(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIGreen;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, 0f, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
                else if (GlobalShare.LocalPlayer.CON > GlobalShare.LocalPlayer.GetPossibleCON(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIRed2;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX - 1, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, (float)Math.PI, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
            }

            sb.DrawRightAligned(GlobalShare.Font_Regular, (showPossibles ? GlobalShare.LocalPlayer.GetPossibleCON(possibleItem, spot) : GlobalShare.LocalPlayer.CON).ToStringBuilder(), new Vector2(valueXPossible, offset), possibleColor * opacity, ColorPalette.TextShadowColor * opacity);
            offset = offset + strideY;

            possibleColor = Color.White;
            //lck
            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("stat_lck"), new Vector2(x + 12, offset), ColorPalette.UILightBlueText * opacity, ColorPalette.TextShadowColor * opacity);
            sb.DrawRightAligned(GlobalShare.Font_Regular, (GlobalShare.LocalPlayer.LCK).ToStringBuilder(), new Vector2(valueX, offset), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            if (showPossibles)
            {
                if (GlobalShare.LocalPlayer.LCK < GlobalShare.LocalPlayer.GetPossibleLCK(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIGreen;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, 0f, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
                else if (GlobalShare.LocalPlayer.LCK > GlobalShare.LocalPlayer.GetPossibleLCK(possibleItem, spot))
                {
                    possibleColor = ColorPalette.UIRed2;
                    sb.Draw(TextureStatArrows.Wrap.Texture, new Vector2(arrowX - 1, offset + 5), TextureStatArrows.SrcRect, possibleColor * opacity, (float)Math.PI, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                }
            }

            sb.DrawRightAligned(GlobalShare.Font_Regular, (showPossibles ? GlobalShare.LocalPlayer.GetPossibleLCK(possibleItem, spot) : GlobalShare.LocalPlayer.LCK).ToStringBuilder(), new Vector2(valueXPossible, offset), possibleColor * opacity, ColorPalette.TextShadowColor * opacity);
            offset = offset + strideY;
        }

        /// <summary>
        /// Caps the number shown at 999, so 1250 is shown as 999. Values of 999 or less, negatives
        /// included, are passed through unchanged.
        /// </summary>
        private static System.Text.StringBuilder TruncateMaxAtk(int value)
        {
            if (value > 999)
            {
                value = 999;
            }

            return value.ToStringBuilder();
        }

        /// <summary>
        /// Draws the pause overview: the character pane with no comparison, a run-info column on
        /// the right, and the framed list of menu entries in the centre with an animated selection
        /// arrow.
        /// </summary>
        public void DrawStats(SpriteBatch sb, float opacity)
        {
            int x = 256;
            int y = 46;
            int strideY = 11;
            // Each label is 9 pixels above its value and each value 11 pixels above the next
            // label, so one entry takes 20 pixels. The first entry starts at y 46, its value at 55
            // and the next label at 66.
            int divStrideY = 9;
 
            DrawStatPane(sb, PlayerEQSpot.WeaponHand, false, null, opacity);

            // The run-info outline starts 4 pixels left of and 1 pixel above the first label, and
            // is 101×142.
            Rectangle experienceBox = new Rectangle(x - 4, y - 1, 101, 142);
            MessageBox.DrawOutlineMenu(sb, new Point(experienceBox.X, experienceBox.Y), new Point(experienceBox.Width, experienceBox.Height), ColorPalette.UIBlueOutlines * opacity);

            var strokeColor = ColorPalette.TextShadowColor * opacity;
            var labelColor = ColorPalette.UIWhite * opacity;
            var fillColor = ColorPalette.UILightBlueText * opacity;

            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("pausemenu_experience"), new Vector2(x, y), fillColor, strokeColor);
            y = y + divStrideY;
            sb.DrawString(GlobalShare.Font_Regular, GlobalShare.LocalPlayer.Stats.Experience.ToStringBuilder(), new Vector2(x + 3, y), labelColor, strokeColor);
            y = y + strideY;
            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("pausemenu_nextlevel"), new Vector2(x, y), fillColor, strokeColor);
            y = y + divStrideY;
            // The experience still needed is the total for the next level less the current
            // experience, worked out as a long and then cast to int. For example, 1000 needed and
            // 750 held shows 250.
            sb.DrawString(GlobalShare.Font_Regular, ((int)((long)PlayerStats.GetXpForLevel(GlobalShare.LocalPlayer.Stats.Level + 1) - GlobalShare.LocalPlayer.Stats.Experience)).ToStringBuilder(), new Vector2(x + 3, y), labelColor, strokeColor);
            y = y + strideY;
            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("pausemenu_kills"), new Vector2(x, y), fillColor, strokeColor);
            y = y + divStrideY;
            sb.DrawString(GlobalShare.Font_Regular, ((int)GlobalShare.LocalPlayer.Stats.Kills).ToStringBuilder(), new Vector2(x + 3, y), labelColor, strokeColor);
            y = y + strideY;
            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("pausemenu_rooms"), new Vector2(x, y), fillColor, strokeColor);
            y = y + divStrideY;
            // Uses the room count stored as text when the menu was last opened.
            sb.DrawString(GlobalShare.Font_Regular, _roomsExplored, new Vector2(x + 3, y), labelColor, strokeColor);
            y = y + strideY;
            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("pausemenu_time"), new Vector2(x, y), fillColor, strokeColor);
            y = y + divStrideY;
            sb.DrawString(GlobalShare.Font_Regular, Utility.ConvertSecondstoDisplay(GlobalShare.PlayTime), new Vector2(x + 3, y), Color.White * opacity, strokeColor);
            y = y + strideY;

            //difficulty
            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("newgame_difficulty"), new Vector2(x, y), fillColor, strokeColor);
            y = y + divStrideY;
            // Shows the save's difficulty with the mortal indicator through DrawDifficulty, at the
            // same 3-pixel indent as the other values.
            DrawDifficulty(sb, new Vector2(x + 3, y), GlobalShare.WorldSaveState.Difficulty, GlobalShare.WorldSaveState.IsMortal, opacity);
            y = y + strideY;

            sb.DrawString(GlobalShare.Font_Regular, Chasm.Gameplay.Database.GetString("label_seed"), new Vector2(x, y), fillColor, strokeColor);
            y = y + divStrideY;
            sb.DrawString(GlobalShare.Font_Regular, GlobalShare.WorldSaveState.SeedHex, new Vector2(x + 3, y), labelColor, strokeColor);



            //MENU items

            int yy = 55;
            // The list frame is centred on x 192. With integer division 85 / 2 is 42, so the frame
            // starts at x 150, and the 85×115 frame is drawn from y 54.
            int xx = 192;


            int stride = 13;
            int width = 85;
            int height = 115;

            int left = xx - width / 2;

            MessageBox.DrawModelLarge(sb, new Point(left, yy - 1), new Point(width, height), false, opacity, false);

            int current = 0;

            // Row i is drawn 13·i pixels below the first, matching the item height set in Loaded.
            // Its name is at y 58 + 13·i and its arrow target at y 62 + 13·i.
            for (int i = 0; i < MenuItems.Items.Count; i++)
            {
                if (MenuItems.SelectedIndex == i)
                {
                    // The arrow target is 6 pixels inside the frame's left edge. Names start 9
                    // pixels further right.
                    var vec = new Vector2(left + 6, yy + 7 + current);

                    //smooth it out

                    float animationTime = 0.18f;

                    // The arrow eases only when its last drawn position is within 20 pixels of the
                    // target, which covers a move to the next row, 13 pixels away. A longer jump,
                    // such as from row 0 to row 7 at 91 pixels, puts it straight at the target.
                    if (Vector2.Distance(_selectionPosition, vec) <= 20)
                    {
                        // _arrowYStart is zero before any selection change, and in that case the
                        // arrow is placed straight at the target with no ease.
                        if (_arrowYStart != 0)
                        {
                            if (_arrowElapsedMove <= animationTime)
                            {
                                if (vec.Y != _selectionPosition.Y)
                                {
                                    // A quadratic ease-in-out from the start Y toward the target
                                    // over 0.18 seconds. Moving from 62 to 75, the arrow is at
                                    // 68.5 halfway through, at 0.09 seconds.
                                    var easedY = Quadratic.EaseInOut(_arrowElapsedMove, _arrowYStart, vec.Y - _arrowYStart, animationTime);
                                    _selectionPosition = new Vector2(vec.X, easedY);
                                }
                            }
                            else
                            {
                                // Once the 0.18 seconds have passed, the arrow is set exactly on
                                // the target, so any rounding left over from the ease is removed.
                                _selectionPosition = vec;
                            }
                        }
                        else
                        {
                            _selectionPosition = vec;
                        }
                    }
                    else
                    {
                        _selectionPosition = vec;
                    }

                    // The same |sin 4t| pulse as the shop arrows makes the selection arrow move
                    // between two reds.
                    var red = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 4));
                    var lerp = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, red);

                    // A black copy at 20% is drawn at the arrow's position and the coloured arrow
                    // one pixel above it, which looks like a drop shadow.
                    sb.Draw(Database.TextureAtlas["UI/npc_interact_arrow"].Wrap.Texture, _selectionPosition, Database.TextureAtlas["UI/npc_interact_arrow"].SrcRect, Color.Black * 0.2f * opacity);
                    sb.Draw(Database.TextureAtlas["UI/npc_interact_arrow"].Wrap.Texture, _selectionPosition.Add(0, -1), Database.TextureAtlas["UI/npc_interact_arrow"].SrcRect, lerp * opacity);
                }

                var menu = MenuItems.Items[i];

                float baseOpacity = 1f;

                // Disabled entries are still listed and can be moved to, but are drawn at half the
                // current opacity.
                if (!menu.Enabled)
                {
                    baseOpacity = 0.5f;
                }

                // Each name is drawn twice, a shadow copy one pixel below and the white text above
                // it.
                sb.DrawString(GlobalShare.Font_Large, menu.Name, new Vector2(left + 15, yy + 4 + current), ColorPalette.TextShadowColor * baseOpacity * opacity);
                sb.DrawString(GlobalShare.Font_Large, menu.Name, new Vector2(left + 15, yy + 3 + current), Color.White * baseOpacity * opacity);

                // Moves on by 13 pixels per row, the same stride as the list's item height, so the
                // arrow and the names stay lined up with the list's index.
                current = current + 13;
            }
        }
    }
}
