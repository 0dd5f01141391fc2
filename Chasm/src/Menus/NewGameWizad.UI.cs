/*
 * Builds the new-game setup panel and the animated save icon it assigns. Show resets the option
 * list, creates a fresh WorldSaveState with empty equipment, a random seed and an icon picked from
 * the loaded world's progress, then opens name entry straight away. The list view sends its change
 * button to ChangeGameOption, which edits that shared state in place, and sends selection moves to
 * SelectionChanged, which swaps the help text. The caller's callback gets the configured state
 * when Start is chosen, or null on any cancel path, including an empty name seen during Update.
 */
using Chasm.Gameplay;
using Chasm.Graphics;
using Chasm.Menus.UI;
using Chasm.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using welsalor.common;

namespace Chasm.Menus
{
    /// <summary>
    /// Holds one save icon animation; the key is checked against the animation database and
    /// replaced by a progress-based pick when it is unknown.
    /// </summary>
    public class ProfileIcon {
        private readonly string iconKey;
        public Animation2D Icon;
        /// <summary>
        /// Static, so every ProfileIcon draws and advances the same border animation; only the
        /// first constructor call loads it.
        /// </summary>
        public static Animation2D Border;
        public ProfileIcon(string icon)
        {
            // An unrecognised key is swapped for a pick from GetIcon, so the lookup below uses a
            // key from the known icon lists.
            if (!Database.Animations.ContainsKey(icon))
            {
                icon = GetIcon();
            }
            iconKey = icon;
            Icon = Database.GetAnimation(iconKey, false);
            if (Border == null) { Border = Database.GetAnimation("ui_saveicon_border", false); }
            // Both animations are started here; Update only advances them afterwards.
            Icon.Play();
            Border.Play();
        }

        public void Update(float elapsed, bool selected)
        { 
            Icon.Update(elapsed);
            // The border advances only while this icon is selected; because it is shared, each
            // selected instance updated in a frame advances it again.
            if (selected) { Border.Update(elapsed); }
        }

        public void Draw(SpriteBatch sb, Vector2 position, Color c, bool selected)
        {
            // Offset by (8, 8) before the icon and, when selected, the border are drawn at the
            // same spot.
            position = position.Add(8, 8);
            Icon.Draw(sb, position, false, 0f, c);
            if (selected) { Border.Draw(sb, position, false, 0f, c); }
        }

        /// <summary>
        /// Maps an area name to three candidate icon keys; filled on the first GetIcon call and
        /// reused afterwards.
        /// </summary>
        public static Dictionary<string, List<string>> _iconCache;
        /// <summary>
        /// Returns a random icon key for the area the loaded world has reached, defaulting to the
        /// Outpost set.
        /// </summary>
        public static string GetIcon()
        {
            //find the current zone from the world state
            var map = "Outpost";
            // Every one of these must be non-null and the current room must be outside the
            // Outpost; otherwise the Outpost set is used.
            if (GlobalShare.World != null && GlobalShare.World.CurrentRoom != null && GlobalShare.World.CurrentRoom.Area != "Outpost" && GlobalShare.WorldSaveState != null && GlobalShare.WorldSaveState.EnemiesKilled != null)
            {
                // Checked in this fixed order, so the first boss with at least one kill wins: with
                // Trell and Wendigo killed but no Shaman, the result is Temple. With no boss
                // kills, Mines is used if explored, else the Outpost default stays.
                if (GlobalShare.WorldSaveState.EnemiesKilled.ContainsKey(typeof(Shaman)) && GlobalShare.WorldSaveState.EnemiesKilled[typeof(Shaman)].Current > 0) { map = "Magma"; }
                else if (GlobalShare.WorldSaveState.EnemiesKilled.ContainsKey(typeof(Trell)) && GlobalShare.WorldSaveState.EnemiesKilled[typeof(Trell)].Current > 0) { map = "Temple"; }
                else if (GlobalShare.WorldSaveState.EnemiesKilled.ContainsKey(typeof(BossStatue)) && GlobalShare.WorldSaveState.EnemiesKilled[typeof(BossStatue)].Current > 0) { map = "Keep"; }
                else if (GlobalShare.WorldSaveState.EnemiesKilled.ContainsKey(typeof(BossMaggot)) && GlobalShare.WorldSaveState.EnemiesKilled[typeof(BossMaggot)].Current > 0) { map = "Gardens"; }
                else if (GlobalShare.WorldSaveState.EnemiesKilled.ContainsKey(typeof(Wendigo)) && GlobalShare.WorldSaveState.EnemiesKilled[typeof(Wendigo)].Current > 0) { map = "Catacombs"; }
                else if (GlobalShare.WorldSaveState.AreasExplored.Contains("Mines")) { map = "Mines"; }
            }

            //lazy init
            if (_iconCache == null)
            {
                _iconCache = new Dictionary<string, List<string>>();
                _iconCache.Add("Outpost", new List<string>() { "ui_saveicon_outpost_bird", "ui_saveicon_outpost_mopping", "ui_saveicon_outpost_player"});
                _iconCache.Add("Mines", new List<string>() { "ui_saveicon_mines_bat", "ui_saveicon_mines_kobold", "ui_saveicon_mines_wallwalker" });
                _iconCache.Add("Catacombs", new List<string>() { "ui_saveicon_catacombs_fly", "ui_saveicon_catacombs_mummy", "ui_saveicon_catacombs_skeleton"});
                _iconCache.Add("Gardens", new List<string>() { "ui_saveicon_gardens_nymph", "ui_saveicon_gardens_plant", "ui_saveicon_gardens_toad"});
                _iconCache.Add("Keep", new List<string>() { "ui_saveicon_keep_archer", "ui_saveicon_keep_swordsman", "ui_saveicon_keep_witch"});
                _iconCache.Add("Temple", new List<string>() { "ui_saveicon_temple_acolyte", "ui_saveicon_temple_chimera", "ui_saveicon_temple_guardian"});
                _iconCache.Add("Magma", new List<string>() { "ui_saveicon_magma_demon", "ui_saveicon_magma_fireball", "ui_saveicon_magma_grell"});
            }

            // A map name missing from the cache falls back to the Mines set.
            if (string.IsNullOrWhiteSpace(map) || !_iconCache.ContainsKey(map)) { map = "Mines"; }
            var choice = _iconCache[map];
            // Random index into the chosen list, so repeated calls for the same progress can
            // return different icons.
            var icon = Utility.RandomBetween(0, choice.Count);
            return choice[icon];
        }
    }

    public class NewGameInfo
    {
        public string Name;
        public string Icon;
        public string Seed;
        public GameMode Mode;
    }

    /// <summary>
    /// Modal new-game panel; it stays inactive until Show is called and is driven by its inner
    /// option list.
    /// </summary>
    public class NewGameWizad : UIPanel
    {
        /// <summary>
        /// Holds option keys rather than display text; Show, ChangeGameOption, SelectionChanged and
        /// DrawGameOptions all match these strings, so they must stay identical in each.
        /// </summary>
        private readonly UIListView<string> _gameOptions;
        private string Description;
        /// <summary>
        /// Set by Show; CancelAction and the Start option both call it, so neither may fire before
        /// Show has run.
        /// </summary>
        private Action<WorldSaveState> gameModeCallback;
        private int iconIndex;
        /// <summary>
        /// The state being built, created fresh by each Show and edited in place by the option
        /// handlers and by the name and seed entry menus it is passed to.
        /// </summary>
        private WorldSaveState worldSaveState;

        public NewGameWizad()
        {
            _gameOptions = new UIListView<string>();
            _gameOptions.DrawItem = DrawGameOptions;
            _gameOptions.Height = 140;
            _gameOptions.Width = 500;
            _gameOptions.ShowScrollBar = false;
            _gameOptions.BackgroundColor = ColorPalette.MenuBackground * .7f;
            _gameOptions.ShowHighlight = false;
            // The left edge sits 69 px left of the screen centre; Draw frames it from 4 px further
            // left with width 147, so the frame spans centre - 73 to centre + 74.
            _gameOptions.RelativePosition = new Vector2((GlobalShare.NativeResolution.X / 2) - 69, 49);
            _gameOptions.Padding = Point.Zero;
            _gameOptions.ShowBorder = false;
            _gameOptions.ItemHeight = 14;
            // Overrides the height of row index 1 to 25, while other rows use ItemHeight 14.
            _gameOptions.RowHeights.Add(1, 25);
            _gameOptions.Active = true;
            _gameOptions.Action1Text = Database.GetString("label_change");
            // The list's primary action edits the selected option; the panel's own Action1Action
            // is set to null below.
            _gameOptions.Action1Action = ChangeGameOption;
            _gameOptions.SelectionChanged = SelectionChanged;

            Active = false;
            Action1Action = null;
            // Reports cancellation with null; it does not clear Active itself, leaving that to the
            // caller's callback.
            CancelAction = () =>
            {
                gameModeCallback(null);
            };
            ShowButtons = true;
            showCancel = true;
            showActivate1 = true;
        }

        public override bool DrawCovered
        {
            get { return false; }
        }

        /// <summary>
        /// Only hides the panel; unlike cancel, the callback is not invoked.
        /// </summary>
        public void Close()
        {
            if (Active)
            {
                Active = false;
            }
        }

        /// <summary>
        /// Resets and reopens the wizard; each call discards the previous WorldSaveState.
        /// </summary>
        public void Show(Action<WorldSaveState> callback)
        {
            //setup the options again
            _gameOptions.Clear();
            _gameOptions.AddItem("Name");
            _gameOptions.AddItem("Seed");
            _gameOptions.AddItem("Difficulty");
            //if mortal mode is unlocked as well, add that option here
            if (GlobalShare.UserInfo.CompletedHardGame || GlobalShare.UserInfo.CompletedNormalGame)
            {
                _gameOptions.AddItem("Mortal");
            }
            _gameOptions.AddItem("Start");
            // Selecting the first item and calling SelectionChanged below makes the description
            // show the Name help at once.
            _gameOptions.SelectedIndex = 0;
            Description = string.Empty;
            gameModeCallback = callback;
            iconIndex = 0;
            Active = true;

            //create a new worldsavestate to pass as the newgame info
            worldSaveState = new WorldSaveState();
            // An empty name is what Update treats as cancellation, so name entry has to fill it
            // for the wizard to stay open.
            worldSaveState.PlayerSaveData.Name = "";
            worldSaveState.PlayerSaveData.ItemHand = Item.Empty;
            worldSaveState.PlayerSaveData.WeaponHand = Item.Empty;
            worldSaveState.PlayerSaveData.EQHead = Item.Empty;
            worldSaveState.PlayerSaveData.EQBody = Item.Empty;
            worldSaveState.PlayerSaveData.EQAcc1 = Item.Empty;
            worldSaveState.PlayerSaveData.EQAcc2 = Item.Empty;
            // The icon key comes from the progress of the world currently loaded, not of the game
            // being created.
            worldSaveState.ProfileIconKey = ProfileIcon.GetIcon();
            worldSaveState.ProfileIcon = new ProfileIcon(worldSaveState.ProfileIconKey);
            worldSaveState.OverworldFileName = "overworld";
            // Random seed with a lower bound of 1; the Seed option lets the player replace it.
            worldSaveState.Seed = Utility.RandomBetween(1, int.MaxValue);
            SelectionChanged();
            Active = true;
            // Name entry opens immediately; cancelling it closes the panel and reports null to the
            // caller.
            GlobalShare.Menus.ShowNameEntry(worldSaveState, () =>
            {
                Active = false;
                callback(null);
            });
        }

        private void ChangeGameOption()
        {
            // Acts on the selected key; each case changes the shared worldSaveState, and only
            // Start hands it back.
            switch (_gameOptions.SelectedItem)
            {
                case "Name":
                    GlobalShare.Menus.ShowNameEntry(worldSaveState, null);
                    break;
                case "Icon":
                    break;
                case "Seed":
                    GlobalShare.Menus.ShowSeedEntry(worldSaveState);
                    break;
                case "Mortal":
                    // Flipped on each press; the value column shows the new yes or no on the next
                    // draw.
                    worldSaveState.IsMortal = !worldSaveState.IsMortal;
                    break;
                case "Difficulty":
                    // Each press steps Easy, Normal, Hard, then Nightmare only if the user has
                    // completed a Hard game, otherwise back to Easy; Nightmare or any other value
                    // goes to Easy. Example: Hard without that completion goes straight to Easy.
                    if (worldSaveState.Difficulty == Difficulty.Easy) { worldSaveState.Difficulty = Difficulty.Normal; }
                    else if (worldSaveState.Difficulty == Difficulty.Normal) { worldSaveState.Difficulty = Difficulty.Hard; }
                    else if (worldSaveState.Difficulty == Difficulty.Hard) { if (GlobalShare.UserInfo.CompletedHardGame) { worldSaveState.Difficulty = Difficulty.Nightmare; } else { worldSaveState.Difficulty = Difficulty.Easy; } }
                    else { worldSaveState.Difficulty = Difficulty.Easy; }
                    break;
                case "Start":
                    // Hands the finished state to the caller; the panel stays active here, so
                    // closing it is up to the callback.
                    gameModeCallback(worldSaveState);
                    break;
            }
        }

        private void SelectionChanged()
        {
            // Items without a case keep the previous description.
            switch (_gameOptions.SelectedItem)
            {
                case "Name":
                    Description = Database.GetString("newgame_desc_name");
                    break;
                case "Seed":
                    Description = Database.GetString("newgame_desc_seed");
                    break;
                case "Mortal":
                    Description = Database.GetString("newgame_desc_mortal");
                    break;
                case "Difficulty":
                    Description = Database.GetString("newgame_desc_difficulty");
                    break;
                case "Start":
                    Description = Database.GetString("newgame_desc_start");
                    break;
            }
        }

        public override void Update(float elapsedTime, bool focused)
        {
            if (Active)
            {
                // A blank name while active counts as cancellation; since CancelAction does not
                // clear Active, this repeats each update until the callback does.
                if (string.IsNullOrEmpty(worldSaveState.PlayerSaveData.Name)) { CancelAction(); }
                _gameOptions.Update(elapsedTime, focused);
                base.Update(elapsedTime, focused);
            }
        }

        /// <summary>
        /// Draws one option row: the label at the row position and its current value right-aligned
        /// 130 px to the right.
        /// </summary>
        private void DrawGameOptions(UIListView<string> listview, int index, SpriteBatch sb, string value, Vector2 position, int column, bool isdetail, float alpha)
        {
            var rpos = new Vector2((int)position.X + 130, position.Y);
            var alpha2 = alpha;
            var color1 = Color.White * alpha2;
            var color2 = ColorPalette.UILightBlueText * alpha2;
            // The selected row pulses between two reds for both label and value; other rows use
            // light blue labels and white values.
            if (index == listview.SelectedIndex) { color1 = GraphicUtil.ColorPulse(ColorPalette.UIRed, ColorPalette.UIRed2, 5) * alpha2; color2 = color1; }
            switch (value)
            {
                case "Name":
                    sb.DrawString(GlobalShare.Font_Regular, Database.GetString("newgame_name"), position, color2, Color.Black);
                    DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Regular, worldSaveState.PlayerSaveData.Name, rpos, color1, Color.Black);
                    break;
                case "Seed":
                    sb.DrawString(GlobalShare.Font_Regular, Database.GetString("label_seed"), position, color2, Color.Black);
                    DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Regular, worldSaveState.SeedHex, rpos, color1, Color.Black);
                    break;
                case "Mortal":
                    sb.DrawString(GlobalShare.Font_Regular, Database.GetString("label_mortal"), position, color2, Color.Black);
                    DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Regular, worldSaveState.IsMortal ? Database.GetString("label_yes") : Database.GetString("label_no"), rpos, color1, Color.Black);
                    break;
                case "Difficulty":
                    sb.DrawString(GlobalShare.Font_Regular, Database.GetString("newgame_difficulty"), position, color2, Color.Black);
                    DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Regular, worldSaveState.DifficultyString, rpos, color1, Color.Black);
                    break;
                case "Start":
                    // Start has a label only and no value column.
                    sb.DrawString(GlobalShare.Font_Regular, Database.GetString("mainmenu_startgame"), new Vector2(position.X, position.Y), color2, Color.Black);
                    break;
            }
        }

        /// <summary>
        /// Draws a ProfileIcon cell; with the (8, 8) offset inside ProfileIcon.Draw, the icon lands
        /// at (0, -2) from the cell position.
        /// </summary>
        private void DrawItem(UIStack<ProfileIcon> listview, int index, SpriteBatch sb, ProfileIcon type, Vector2 position, bool isselected, float alpha)
        {
            type.Draw(sb, new Vector2(position.X - 8, position.Y - 10), Color.White * alpha, isselected);
        }

        public override void Draw(SpriteBatch spriteBatch, float opacity)
        {
            // Nothing is drawn while inactive, including the base panel.
            if (!Active)
            {
                return;
            }

            MenuManager.DrawMenuTitle(spriteBatch, Database.GetString("newgame_newgame"), opacity);

            // The frame sits 4 px left of and 6 px above the list, at a fixed 147 by 83 size.
            MessageBox.DrawModelLarge(spriteBatch, new Point((int)_gameOptions.RelativePosition.X - 4, (int)_gameOptions.RelativePosition.Y - 6), new Point(147, 83), false, opacity, true);
            _gameOptions.Draw(spriteBatch, opacity);
            PlayerMenuScreen.DrawEQDescriptionBarNew(spriteBatch, 105, 142, 189, 42, Description, opacity, false);

            base.Draw(spriteBatch, opacity);
        }
    }
}
