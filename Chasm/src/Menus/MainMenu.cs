/*
 * Runs the title menu: a UI stack of centred, outlined entries whose confirm action dispatches to
 * the selected item. When no input type is known yet, a press-any-button prompt is shown first.
 * Show rebuilds the core list from a per-instance item cache and reselects the remembered index,
 * and Extras swaps in a sub-list whose cancel action calls Show again. Update drives the prompt
 * and enables the list once the shared input state reports an input type. ActivateMenu gates
 * confirms behind a one-second wait and the world-pause flag.
 */
using Chasm.Gameplay;
using Chasm.Menus.UI;
using Chasm.UpdateSystems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Chasm.Menus
{
    
public class MainMenu : UIComponentList
{
/// <summary>
/// Static, so it is shared by all MainMenu instances. LoadSettings sets it.
/// </summary>
private static bool _settingsLoaded;

private const float MenuWaitTime = 1f;

private UIStack<MainMenuItem> _mainMenuList;

private PressAnyButtonScreen _anyButtonScreen;

/// <summary>
/// Seconds accumulated by Update while the menu is enabled and active. ActivateMenu ignores
/// confirms until this exceeds one second.
/// </summary>
private float _stateElapsed;

private readonly float screenHalfWidth = GlobalShare.NativeResolution.X / 2f;

private readonly float screenHalfHeight = GlobalShare.NativeResolution.Y / 2f;

/// <summary>
/// True while the extras sub-list is shown. It hides the footer text in Draw and is cleared by
/// Show.
/// </summary>
private bool extrasSelection;

/// <summary>
/// Static: once any confirm has passed the one-second gate, later confirms on any instance skip
/// that wait.
/// </summary>
private static bool skip;

private bool ShowLoadingScreen;

/// <summary>
/// Built on the first Show of each instance, so the localized names are looked up once. Its keys
/// pick the entries for the core and extras lists.
/// </summary>
private Dictionary<string, MainMenuItem> _itemsCache;

public override bool DrawCovered
{
get { return false; }
}

/// <summary>
/// The core-list entry to reselect when Show rebuilds the list. Options and Extras store the
/// current selection here, and StartGame resets it to 0.
/// </summary>
private int coreMenuIndex;

/// <summary>
/// The stack starts active with no border, background or highlight and 17-pixel rows. Confirm calls
/// ActivateMenu with the stack's own sound off, because ActivateMenu plays the select sound itself.
/// </summary>
public MainMenu()
{
var flag = false;
this.extrasSelection = flag;
this._mainMenuList = new UIStack<MainMenuItem>();
this._mainMenuList.Active = true;
this._mainMenuList.ShowBackGround = false;
this._mainMenuList.DrawItem = new UIStack<MainMenuItem>.ListViewDrawMethod(this.DrawItem);
this._mainMenuList.ShowBorder = false;
this._mainMenuList.ShowHighlight = false;
this._mainMenuList.ItemHeight = 17;
this._mainMenuList.Width = 80;
this._mainMenuList.Height = 100;
var vector2 = new Vector2((float)(GlobalShare.NativeResolution.X / 2 - 50), 99f);
this._mainMenuList.RelativePosition = vector2;
var uiStack1 = this._mainMenuList;
var uiStack2 = this._mainMenuList;
uiStack2.Action1Action = new Action(this.ActivateMenu);
var flag1 = false;
uiStack2.PlayAction1Sound = flag1;
var flag2 = true;
uiStack1.ShowButtons = flag2;
var uiStack3 = this._mainMenuList;
var flag3 = true;
uiStack3.showActivate1 = flag3;
var uiStack4 = this._mainMenuList;
var database1 = Database.GetString("label_confirm");
uiStack4.Action1Text = database1;
var uiStack5 = this._mainMenuList;
var database2 = Database.GetString("label_back");
uiStack5.CancelText = database2;
this.Children.Add(this._mainMenuList);
}

private void DrawItem(UIStack<MainMenuItem> listview, int index, SpriteBatch sb, MainMenuItem type, Vector2 position, bool isselected, float alpha)
{
// A length of 0 means the width was never measured, as the two-argument MainMenuItem constructor
// leaves it. It is measured once here and stored on the item.
if (type.length == 0)
type.length = (int)GlobalShare.Font_Large_Bold.MeasureString(type.Name).X;
var color1 = new Color(234, 218, 190);
var color2a = new Color(46, 21, 18);
// The pulse factor is |sin(3t)|, in 0..1, and repeats about every 1.05 seconds. Only the selected
// entry uses it, blending between orange and red.
var num = MathHelper.Clamp(Math.Abs((float)Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 3.0)), 0f, 1f);
if (isselected)
color1 = Color.Lerp(new Color(byte.MaxValue, 182, 44), new Color(226, 36, 12), num);
// Centres on the screen and ignores position.X. With a half width of 200 and an entry 60 pixels
// wide, x = 170.
var num2 = screenHalfWidth - type.length / 2f;
// Four copies offset one pixel up, down, left and right in the dark colour form an outline. The
// fifth copy, drawn last, puts the fill colour on top.
sb.DrawString(GlobalShare.Font_Large_Bold, type.Name, Extensions.Truncate(new Vector2(num2, position.Y + 1f)), color2a * alpha);
sb.DrawString(GlobalShare.Font_Large_Bold, type.Name, Extensions.Truncate(new Vector2(num2, position.Y - 1f)), color2a * alpha);
sb.DrawString(GlobalShare.Font_Large_Bold, type.Name, Extensions.Truncate(new Vector2(num2 + 1f, position.Y)), color2a * alpha);
sb.DrawString(GlobalShare.Font_Large_Bold, type.Name, Extensions.Truncate(new Vector2(num2 - 1f, position.Y)), color2a * alpha);
sb.DrawString(GlobalShare.Font_Large_Bold, type.Name, Extensions.Truncate(new Vector2(num2, position.Y)), color1 * alpha);
}

private void FadeToNext()
{
// The loading screen is shown before the world is built. The overworld file name comes from the
// configuration key OverworldTemplate.
GlobalShare.Menus.ShowLoading(true, true, true);
var worldSaveState = ChasmGame.GenerateNewWorldState();
var database = ConfigReader.ReadString("OverworldTemplate");
worldSaveState.OverworldFileName = database;
worldSaveState.IsNewGame = true;
GlobalShare.Game.LoadNewWorld(worldSaveState);
}

public void Close()
{
if (!Active)
return;
Enabled = false;
Active = false;
}

public override void Update(float elapsedTime, bool focused)
{
// While the loading message is up, nothing is updated, including child components.
if (ShowLoadingScreen)
return;
base.Update(elapsedTime, focused);
if (!Enabled || !Active)
return;
_stateElapsed += elapsedTime;
if (_anyButtonScreen == null)
return;
_anyButtonScreen.Update(elapsedTime, focused);
// The prompt stays until the shared input state reports a non-zero input type. Then the select
// sound plays, the list is enabled and activated, and the prompt is dropped so this block stops
// running.
if (GlobalShare.InputState.InputType == 0)
return;
SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select, 0f);
var active = true;
_mainMenuList.Enabled = active;
var active1 = true;
_mainMenuList.Active = active1;
_anyButtonScreen = null;
}

private void ActivateMenu()
{
if (GlobalShare.Menus.PausingWorld)
return;
// Confirms are rejected until _stateElapsed exceeds 1.0 seconds, unless skip was already set by an
// earlier accepted confirm.
if (!(_stateElapsed > 1.0) && !skip)
return;
var flag = true;
skip = flag;
SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select, 0f);
// Input is reset before the item's action runs, so the same press is not read again by later input
// checks.
GlobalShare.InputState.Reset();
// In demo mode the list holds no items, so confirming starts a new game instead of reading
// SelectedItem.
if (GlobalShare.DemoMode)
{
FadeToNext();
}
else
{
_mainMenuList.SelectedItem.Action();
}
}

public override void Draw(SpriteBatch spriteBatch, float opacity)
{
if (!Active)
return;
var relativePosition = RelativePosition;
var y = relativePosition.Y;
if (ShowLoadingScreen)
{
// Loading-message branch: a black fill and a centred localized line at mid-height. The menu's
// children are not drawn in this branch.
spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), ColorPalette.UIBlack);
var text = Database.GetString("mainmenu_loadingdata");
var num = (int)GlobalShare.Font_Large.MeasureString(text).X / 2;
spriteBatch.DrawString(GlobalShare.Font_Large, text, Extensions.Round(new Vector2(screenHalfWidth - num, GlobalShare.NativeResolution.Y / 2f)), Color.White * opacity);
}
else
{
var opacity1 = MathHelper.Clamp(Math.Abs((float)Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 3.0)), 0f, 1f) * opacity;
// The logo is centred using its atlas source width and placed 8 pixels below the safe-zone top,
// shifted by the menu's relative Y.
var position = new Vector2(GlobalShare.NativeResolution.X / 2 - Database.TextureAtlas["UI/ui_logo"].SrcRect.Width / 2, GlobalShare.Safezone.Y + 8 + y);
var white = Color.White * opacity;
spriteBatch.Draw(Database.TextureAtlas["UI/ui_logo"].Wrap.Texture, position, Database.TextureAtlas["UI/ui_logo"].SrcRect, white, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
if (GlobalShare.DemoMode)
{
// The black copy one pixel lower gives the demo prompt a shadow. The jump-button icon is drawn
// separately at a fixed x of 183.
var num = (int)GlobalShare.Font_Large.MeasureString("PRESS     TO PLAY").X / 2;
spriteBatch.DrawString(GlobalShare.Font_Large, "PRESS     TO PLAY", new Vector2(screenHalfWidth - num, 131f + y), Color.Black * opacity1);
spriteBatch.DrawString(GlobalShare.Font_Large, "PRESS     TO PLAY", new Vector2(screenHalfWidth - num, 130f + y), Color.White * opacity1);
ButtonHelper.DrawButton(spriteBatch, new Vector2(183f, 132f + y), InputAction.Jump, GlobalShare.Font_Regular, Color.White, string.Empty, opacity1, false);
}
else if (_anyButtonScreen != null)
{
_anyButtonScreen.Draw(spriteBatch, opacity);
}
if (!extrasSelection)
{
// Footer: one string right-aligned to the safe zone and one centred line, both 11 pixels above the
// safe-zone bottom.
spriteBatch.DrawString(GlobalShare.Font_Regular, "1.031", new Vector2(GlobalShare.Safezone.Right - (int)GlobalShare.Font_Regular.MeasureString("1.031").X, GlobalShare.Safezone.Bottom - 11), ColorPalette.MainMenuWhite * opacity);
var num = (int)GlobalShare.Font_Regular.MeasureString("© 2018 NORTHWIND GAMES").X / 2;
spriteBatch.DrawString(GlobalShare.Font_Regular, "© 2018 NORTHWIND GAMES", new Vector2(screenHalfWidth - num, GlobalShare.Safezone.Bottom - 11 + y), ColorPalette.MainMenuWhite * opacity, Color.Black);
}
base.Draw(spriteBatch, opacity);
}
}

private void LoadSettings(bool threaded)
{
var flag = true;
_settingsLoaded = flag;
}

public void Show()
{
LoadSettings(true);
// The menu song starts only when the loading message is not shown.
if (!ShowLoadingScreen)
{
Console.WriteLine("Play Intro Music");
GlobalShare.MusicPlayer.PlaySong("menu");
}
var flag1 = true;
Active = flag1;
var flag2 = true;
Enabled = flag2;
// Everything is reset each time the menu is shown, including the cancel action and text that
// Extras leaves on the list.
Reset();
var flag3 = false;
extrasSelection = flag3;
_mainMenuList.Reset();
var active = true;
_mainMenuList.Active = active;
var enabled = true;
_mainMenuList.Enabled = enabled;
Action action = null;
_mainMenuList.CancelAction = action;
var empty = string.Empty;
_mainMenuList.CancelText = empty;
var flag4 = false;
_mainMenuList.showCancel = flag4;
// Read before the list is cleared and rebuilt, then applied only if it is still a valid index for
// the new list.
var index = coreMenuIndex;
if (_itemsCache == null)
{
_itemsCache = new Dictionary<string, MainMenuItem>();
_itemsCache.Add("startgame", new MainMenuItem(Database.GetString("mainmenu_startgame"), StartGame));
_itemsCache.Add("options", new MainMenuItem(Database.GetString("mainmenu_options"), Options));
_itemsCache.Add("extras", new MainMenuItem(Database.GetString("mainmenu_extras"), Extras));
_itemsCache.Add("quit", new MainMenuItem(Database.GetString("mainmenu_quit"), Quit));
_itemsCache.Add("arcade", new MainMenuItem("ARCADE", ArcadeMode));
_itemsCache.Add("achievements", new MainMenuItem(Database.GetString("mainmenu_achievements"), Achievements));
_itemsCache.Add("mystats", new MainMenuItem(Database.GetString("mainmenu_mystats"), MyStats));
_itemsCache.Add("backerrewards", new MainMenuItem(Database.GetString("mainmenu_backerrewards"), MyProfile));
_itemsCache.Add("backerstome", new MainMenuItem(Database.GetString("mainmenu_backerstome"), BackersTome));
}
_mainMenuList.Clear();
if (!GlobalShare.DemoMode)
{
// With no input type known yet, the list is deactivated and a prompt is created, or the existing
// one is reused. Update enables the list once input arrives.
if (GlobalShare.InputState.InputType == 0)
{
var active1 = false;
_mainMenuList.Active = active1;

                    if (_anyButtonScreen == null)
                    {
                        _anyButtonScreen = new PressAnyButtonScreen();
                    }
                }

                _mainMenuList.AddItem(_itemsCache["startgame"]);
                _mainMenuList.AddItem(_itemsCache["options"]);
                _mainMenuList.AddItem(_itemsCache["extras"]);
                _mainMenuList.AddItem(_itemsCache["quit"]);
            }

            // A stored index of 1, for example, reselects Options. In demo mode the list is empty,
            // so no index is applied.
            if (index >= 0 && index < _mainMenuList.Items.Count)
                _mainMenuList.SelectedIndex = index;
        }

        private void ArcadeMode()
        {
            GlobalShare.Menus.ShowLoading(true, true, true);
            var worldSaveState = ChasmGame.GenerateNewWorldState();
            worldSaveState.Mode = GameMode.Arcade;
            var seed = GlobalShare.Game.GenerateSeed(true);
            // The generated seed string is read as hexadecimal, so "1A" becomes 26. Eight digits
            // can give a negative int, and more than eight throw OverflowException.
            worldSaveState.Seed = int.Parse(seed, System.Globalization.NumberStyles.HexNumber);
            GlobalShare.Game.LoadNewWorld(worldSaveState);
        }

        private void Quit()
        {
            GlobalShare.Game.Exit();
        }

        private void Options()
        {
            coreMenuIndex = _mainMenuList.SelectedIndex;
            GlobalShare.Menus.ShowOptions(true);
        }

        /// <summary>
        /// Replaces the core list with the extras entries and remembers the Extras index, so the
        /// back action, which calls Show, reselects it.
        /// </summary>
        private void Extras()
        {
            extrasSelection = true;
            coreMenuIndex = _mainMenuList.SelectedIndex;
            _mainMenuList.Clear();
            _mainMenuList.AddItem(_itemsCache["mystats"]);
            _mainMenuList.AddItem(_itemsCache["backerrewards"]);
            _mainMenuList.AddItem(_itemsCache["backerstome"]);
            var flag = true;
            _mainMenuList.showCancel = flag;
            _mainMenuList.CancelAction = Show;
            var database = Database.GetString("label_back");
            _mainMenuList.CancelText = database;
        }

        /// <summary>
        /// The list is disabled so it takes no input while the save-slot screen is shown.
        /// </summary>
        private void StoryMode()
        {
            var flag = false;
            _mainMenuList.Enabled = flag;
            GlobalShare.Menus.ShowSaveSlot(true);
        }

        private void BackersTome()
        {
            GlobalShare.Menus.ShowBackersTome();
        }

        private void Achievements()
        {
            GlobalShare.Menus.ShowAchievements();
        }

        private void MyProfile()
        {
            GlobalShare.Menus.ShowMyProfile();
        }

        private void MyStats()
        {
            GlobalShare.Menus.ShowMyStats();
        }

        private void StartGame()
        {
            coreMenuIndex = 0;
            StoryMode();
        }
    }
}
