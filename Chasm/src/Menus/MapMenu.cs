using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using welsalor.common.Linq;
using welsalor.common;
using Chasm.Gameplay;
using Chasm.Gameplay.OverWorld;
using Chasm.Graphics;

namespace Chasm.Menus
{
    public class MapMenu : MenuScreen
    {
        private const float keypressHoldTimeoutMax = 0.08f;

        private float keypressHoldTimeout;

        private List<int> _currentSubAreas = new List<int>();

        private Animation2D mapArrowDown;

        private Animation2D mapArrowLeft;

        private Animation2D mapArrowRight;

        private Animation2D mapArrowUp;

        private Animation2D mapMarker;
        private Animation2D gamepad_bumper_l;
        private Animation2D gamepad_bumper_r;
        private Animation2D gamepad_sony_bumper_l;
        private Animation2D gamepad_sony_bumper_r;
        private Animation2D gamepad_sonyv_bumper_l;
        private Animation2D gamepad_sonyv_bumper_r;
        private Animation2D gamepad_switch_bumper_l;
        private Animation2D gamepad_switch_bumper_r;
        private Animation2D keyboardkey_flash;

        private static int mapXOffset;

        private static int mapYOffset;

        public int CurrentArea = -1;

        public static Color BorderColor = new Color(220, 220, 220);

        private int cellWidth = 5;

        public int currentSubArea = -1;

        private List<RoomInstance> ConnectingRoom = new List<RoomInstance>();

        private MouseHandler _mouseHandler;

        private RoomInstance roomUnderMouse;

        private string title;

        private bool _isHub;

        private bool _active;

        public bool Active
        {
            get { return _active; }
            set
            {
                _active = value;

                if (_active == false && _mouseHandler != null)
                    _mouseHandler.MouseVisible = false;
            }
        }

        public bool DisableMapButton = false;

        private RoomInstance CurrentRoom;

        private bool isTransition = false;

        private bool isPlayerMenu;

        private bool IsSecret;

        private Vector2 subCenter;

        public MapMenu()
            : base()
        {
            this.mapMarker = Database.GetAnimation("map_marker", true);
            
            this.mapArrowLeft = Database.GetAnimation("ui_map_arrowleft", true);
            this.mapArrowRight = Database.GetAnimation("ui_map_arrowright", true);
            this.mapArrowUp = Database.GetAnimation("ui_map_arrowup", true);
            this.mapArrowDown = Database.GetAnimation("ui_map_arrowdown", true);

            this.gamepad_bumper_l = Database.GetAnimation("ui_gamepad_lb_flash", true);
            this.gamepad_bumper_r = Database.GetAnimation("ui_gamepad_rb_flash", true);

            this.gamepad_sonyv_bumper_l = Database.GetAnimation("ui_gamepad_lb_sonyv_flash", true);
            this.gamepad_sonyv_bumper_r = Database.GetAnimation("ui_gamepad_rb_sonyv_flash", true);
            this.gamepad_sony_bumper_l = Database.GetAnimation("ui_gamepad_lb_sony_flash", true);
            this.gamepad_sony_bumper_r = Database.GetAnimation("ui_gamepad_rb_sony_flash", true);
            this.gamepad_switch_bumper_l = Database.GetAnimation("ui_gamepad_lb_switch_flash", true);
            this.gamepad_switch_bumper_r = Database.GetAnimation("ui_gamepad_rb_switch_flash", true);

            this.keyboardkey_flash = Database.GetAnimation("ui_keyboardkey_flash", true);
        }

        private bool IsAreaUnknown
        {
            get
            {
                // The -1 check must come first, because it stops AreasExplored from being indexed
                // with -1.
                return CurrentArea == -1 || GlobalShare.WorldSaveState.AreasExplored[CurrentArea] == "Unknown";
            }
        }

        private bool IsTemplateAreaUnknown
        {
            get
            {
                return this.CurrentRoom != null && this.CurrentRoom.Area == "Unknown";
            }
        }

        public bool DrawCovered { get { return true; } }
        public bool PausesWorld { get { return true; } }

        public void Exit() { }

        public void Update(float elapsedTime, bool focused)
        {
            #region MouseUpdate

            // only allowed to teleport in normal game
            if (!IsAreaUnknown && GlobalShare.EnableTeleport)
            {
                Rectangle mouseRect = Rectangle.Empty;

                if (_mouseHandler == null)
                    _mouseHandler = new MouseHandler();

                // need to set this here cause it won't be set if this menu screen wasn't set from MenuManager
                _mouseHandler.MouseVisible = true;

                _mouseHandler.UpdateMouse(elapsedTime);
                mouseRect = _mouseHandler.MouseRect; 


                string areaId = GlobalShare.WorldSaveState.AreasExplored[CurrentArea];
                Point centerOffset = GetCenterOffset();

                roomUnderMouse = null;
                Dictionary<string, Area> areaList = GlobalShare.World.OverWorldManager.Areas;
                foreach (int i in _currentSubAreas)
                {
                    bool breakOut = false;
                    for (int j = 0; j < areaList[areaId][i].Count; j++)
                    {
                        RoomInstance instance = areaList[areaId][i][j];
                        Dungeon d = areaList[areaId][i];
                        Point mapPos = TranslateMapToScreen(instance.X, instance.Y, d.Location.ToPoint(), centerOffset);
                        // A room W cells wide spans W cells plus W-1 gaps. A 3-wide room is 3*5+2
                        // = 17 pixels, and this must match the width used when drawing, or
                        // hovering misses the room's edge.
                        int width = instance.Template.Width * cellWidth + (instance.Template.Width - 1);
                        int height = (instance.Template.Height) * cellWidth + (instance.Template.Height - 1);
                        Rectangle rec = new Rectangle(mapPos.X, mapPos.Y, width, height);

                        if (mouseRect.Intersects(rec))
                        {
                            roomUnderMouse = instance;
                            breakOut = true;
                            break;
                        }
                    }

                    if (breakOut)
                        break;
                }

                if (roomUnderMouse != null)
                {
                    if (GlobalShare.InputState.CurrentGamePadState.Buttons.Y == ButtonState.Pressed && GlobalShare.InputState.LastGamePadState.Buttons.Y == ButtonState.Released || (_mouseHandler != null && _mouseHandler.MouseClick == true))
                    {
                        Dungeon d = areaList[areaId][roomUnderMouse.DungeonId];
                        Point mapPos = TranslateMapToScreen(roomUnderMouse.X, roomUnderMouse.Y, d.Location.ToPoint(), centerOffset);
                        int width = roomUnderMouse.Template.Width * cellWidth + (roomUnderMouse.Template.Width - 1);
                        int height = (roomUnderMouse.Template.Height) * cellWidth + (roomUnderMouse.Template.Height - 1);
                        Rectangle rec = new Rectangle(mapPos.X, mapPos.Y, width, height);

                        Rectangle overlap = new Rectangle();
                        int maxX = roomUnderMouse.Template.CollisionMapWidth * 16;
                        int maxY = roomUnderMouse.Template.CollisionMapHeight * 16;

                        if (Utility.RectangleIntersect(mouseRect, rec, out overlap))
                        {
                            float overlapX = overlap.X - rec.X;
                            float overlapY = overlap.Y - rec.Y;

                            // This maps the click's offset inside the room rectangle to a position
                            // in the room's collision space of 16-pixel tiles. Clicking 8 of 17
                            // pixels into a room 40 tiles wide gives (int)(8/17*640) = 301.
                            Vector2 tpPosition = new Vector2((int)(overlapX / width * maxX), (int)(overlapY / height * maxY));
                            
                            // set tp position based on left and right doors available
                            if (tpPosition.X > maxX / 2)
                            {
                                // go left
                                foreach (var kvp in roomUnderMouse.RightDoors)
                                {
                                    if (kvp.Value.DestinationRoomId != -1)
                                    {
                                        tpPosition = DungeonGenerator.GetDoorPosition(roomUnderMouse, Side.Right, kvp.Key);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // go right
                                foreach (var kvp in roomUnderMouse.LeftDoors)
                                {
                                    if (kvp.Value.DestinationRoomId != -1)
                                    {
                                        tpPosition = DungeonGenerator.GetDoorPosition(roomUnderMouse, Side.Left, kvp.Key);
                                        break;
                                    }
                                }
                            }

                            // CurrentRoom is updated after the move so the marker and room marking
                            // follow the room the player was just moved into.
                            GlobalShare.World.ChangeRoomImmediate(roomUnderMouse, tpPosition, null);
                            CurrentRoom = roomUnderMouse;
                        }
                    }
                }
            }

            #endregion

            int moveSpeed = 2;

            if (GlobalShare.InputState.MenuDown)
            {
                mapYOffset -= moveSpeed;
                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);

                keypressHoldTimeout = 0.16f;
            }
            else if (GlobalShare.InputState.MenuUp)
            {
                mapYOffset += moveSpeed;
                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);

                keypressHoldTimeout = 0.16f;
            }

            if (GlobalShare.InputState.MenuLeft)
            {
                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);

                keypressHoldTimeout = 0.08f;
                mapXOffset += moveSpeed;
            }
            else if (GlobalShare.InputState.MenuRight)
            {
                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);

                keypressHoldTimeout = 0.08f;
                mapXOffset -= moveSpeed;
            }

            // Holding a direction first waits out the timeout set on the initial press, 0.16s
            // vertically and 0.08s horizontally. It then scrolls 5 pixels every 0.08s, against 2
            // pixels for a single press.
            if (GlobalShare.InputState.MenuDownHold
                || GlobalShare.InputState.MenuUpHold
                || GlobalShare.InputState.MenuRightHold
                || GlobalShare.InputState.MenuLeftHold)
            {
                keypressHoldTimeout -= elapsedTime;
                if (keypressHoldTimeout <= 0)
                {
                    int moveSpeedHold = 5;
                    if (GlobalShare.InputState.MenuDownHold)
                    {
                        mapYOffset -= moveSpeedHold;
                    }
                    else if (GlobalShare.InputState.MenuUpHold)
                    {
                        mapYOffset += moveSpeedHold;
                    }

                    if (GlobalShare.InputState.MenuLeftHold)
                    {
                        mapXOffset += moveSpeedHold;
                    }
                    else if (GlobalShare.InputState.MenuRightHold)
                    {
                        mapXOffset -= moveSpeedHold;
                    }

                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);

                    keypressHoldTimeout = 0.08f;
                }
            }

            // This wraps the sub-area index both ways. It goes below zero after InitializeSubArea
            // resets it to -1 for another area, or when IndexOf does not find the room.
            if (currentSubArea < 0)
                currentSubArea = _currentSubAreas.Count - 1;

            if (currentSubArea > _currentSubAreas.Count - 1)
                currentSubArea = 0;

            // The player's own area can be "Unknown" while the screen is showing a known area, and
            // this steps off that entry. It only applies when the current room's own area is not
            // "Unknown".
            if (IsAreaUnknown && !IsTemplateAreaUnknown)
                this.ShowPreviousArea();

            if ((GlobalShare.InputState.CurrentGamePadState.Buttons.LeftShoulder == ButtonState.Pressed && GlobalShare.InputState.LastGamePadState.Buttons.LeftShoulder == ButtonState.Released)
                || GlobalShare.InputState.IsNewPress(InputAction.BumperLeft))
            {
                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                // One extra step skips a single "Unknown" entry, so switching areas never stops on
                // one unless the player's room is itself in the unknown area.
                this.ShowPreviousArea();

                if (!IsTemplateAreaUnknown && IsAreaUnknown)
                    this.ShowPreviousArea();
            }

            if ((GlobalShare.InputState.CurrentGamePadState.Buttons.RightShoulder == ButtonState.Pressed
                && GlobalShare.InputState.LastGamePadState.Buttons.RightShoulder == ButtonState.Released) 
                || GlobalShare.InputState.IsNewPress(InputAction.BumperRight))
            {
                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                this.ShowNextArea();

                if (!IsTemplateAreaUnknown && IsAreaUnknown)
                    this.ShowNextArea();
            }

            // The embedded player menu handles its own closing, and only the standalone map closes
            // here.
            if (!isPlayerMenu)
            {
                if (GlobalShare.InputState.MenuCancel || (!DisableMapButton
                    && GlobalShare.InputState.IsNewPress(InputAction.Map)))
                {
                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Cancel);

                    // Closing the map clears CurrentArea and releases the world and music pause
                    // that Initialize applied.
                    CurrentArea = -1;
                    Active = false;

                    GlobalShare.IsPaused = false;

                    GlobalShare.MusicPlayer.SetVolume(Ghettoblaster.UserVolume);

                    GlobalShare.World.SpawnManager.Pause(false);
                    GlobalShare.World.CurrentRoom.Pause(false);
                }
            }

            //Roomstance Marking (for treasure maps)
            if (CurrentArea >= 0 && CurrentArea < GlobalShare.WorldSaveState.AreasExplored.Count)
            {
                if (GlobalShare.WorldSaveState.AreasExplored[CurrentArea] == CurrentRoom.Area)
                {
                    if (GlobalShare.InputState.MenuXButton)
                    {
                        RoomMark mark = CurrentRoom.GetRoomMark(GlobalShare.LocalPlayer.Position);

                        // The same button toggles the mark. A room holds at most one mark, placed
                        // at the screen where the player stands.
                        if (!GlobalShare.WorldSaveState.RoomMarks.ContainsKey(CurrentRoom.Id))
                            GlobalShare.WorldSaveState.RoomMarks.Add(CurrentRoom.Id, mark);
                        else
                        {
                            GlobalShare.WorldSaveState.RoomMarks.Remove(CurrentRoom.Id);
                        }
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Input);
                    }
                    GlobalShare.Menus.ButtonDisplay.Activate2Text = GlobalShare.WorldSaveState.RoomMarks.ContainsKey(CurrentRoom.Id)
                        ? Database.GetString("pausemenu_map_unsetmarker")
                        : Database.GetString("pausemenu_map_setmarker");
                }
            }

            mapArrowLeft.Update(elapsedTime);
            mapArrowUp.Update(elapsedTime);
            mapArrowRight.Update(elapsedTime);
            mapArrowDown.Update(elapsedTime);

            mapMarker.Update(elapsedTime);

            this.gamepad_bumper_l.Update(elapsedTime);
            this.gamepad_bumper_r.Update(elapsedTime);
            this.gamepad_sony_bumper_l.Update(elapsedTime);
            this.gamepad_sony_bumper_r.Update(elapsedTime);
            this.gamepad_sonyv_bumper_l.Update(elapsedTime);
            this.gamepad_sonyv_bumper_r.Update(elapsedTime);
            this.gamepad_switch_bumper_l.Update(elapsedTime);
            this.gamepad_switch_bumper_r.Update(elapsedTime);
            this.keyboardkey_flash.Update(elapsedTime);

            UpdateDebug();
        }

        private void DrawPath(SpriteBatch sb, int x, int y, Color c)
        {
            sb.Draw(GlobalShare.WhitePixel, new Vector2(x + 2, y + 2), c);
            sb.Draw(GlobalShare.WhitePixel, new Vector2(x + 5, y + 2), c);
            sb.Draw(GlobalShare.WhitePixel, new Vector2(x + 2, y + 5), c);
            sb.Draw(GlobalShare.WhitePixel, new Vector2(x + 5, y + 5), c);
        }

        private void DrawPathRec(SpriteBatch sb, int x, int y, Color c)
        {
            Color fill = Color.Lerp(c, Color.Black, 0.3f);
            sb.DrawRectangleFill2(new Rectangle(x + 2, y + 2, 4, 4), fill);
            sb.DrawRectangle(new Rectangle(x + 2, y + 2, 4, 4), c, false);
        }

        private void DrawPathTri(SpriteBatch sb, int x, int y, Color c)
        {
            sb.Draw(GlobalShare.WhitePixel, new Vector2(x + 4, y + 3), c);
            sb.Draw(GlobalShare.WhitePixel, new Vector2(x + 2, y + 5), c);
            sb.Draw(GlobalShare.WhitePixel, new Vector2(x + 6, y + 5), c);
        }

        public void Draw(SpriteBatch sb, float opacity)
        {
            PlayerMenuScreen.DrawBackground(sb, opacity);


            if (CurrentArea != -1)
            {
                if (IsAreaUnknown)
                    title = Database.GetString("area_unknown");
                else
                    title = GetFriendlyAreaName(GlobalShare.WorldSaveState.AreasExplored[CurrentArea]);
            }
            else
                return;

            MenuManager.DrawMenuTitle(sb, title, opacity);

            string areaId = GlobalShare.WorldSaveState.AreasExplored[CurrentArea];

            Point centerOffset = GetCenterOffset();

            if (IsAreaUnknown)
            {
                DrawBackgrounds(sb, CurrentRoom, new Point(), centerOffset);
                DrawForegrounds(sb, CurrentRoom, new Point(), centerOffset);
            }
            else
            {
                Dictionary<string, Area> areaList = GlobalShare.World.OverWorldManager.Areas;
                foreach (int currentSubArea in _currentSubAreas)
                {
                    Dungeon d = areaList[areaId][currentSubArea];

                    if (!d.IsVisible)
                        continue;

                    for (int i = 0; i < areaList[areaId][currentSubArea].Count; i++)
                    {
                        RoomInstance instance = areaList[areaId][currentSubArea][i];
                        // The map shows either only secret rooms or only normal ones, picked by
                        // whether the current room is secret.
                        if (IsSecret != instance.ContainsFlag(RoomFlags.Secret))
                            continue;

                        DrawDropShadows(sb, instance, d.Location.ToPoint(), centerOffset);
                    }
                }

                foreach (int currentSubArea in _currentSubAreas)
                {
                    Dungeon d = areaList[areaId][currentSubArea];

                    if (!d.IsVisible)
                        continue;

                    for (int i = 0; i < areaList[areaId][currentSubArea].Count; i++)
                    {
                        RoomInstance instance = areaList[areaId][currentSubArea][i];
                        if (instance.IsHub)
                            continue;

                        if (IsSecret != instance.ContainsFlag(RoomFlags.Secret))
                            continue;

                        DrawBackgrounds(sb, instance, d.Location.ToPoint(), centerOffset);
                    }

                    for (int i = 0; i < areaList[areaId][currentSubArea].Count; i++)
                    {
                        RoomInstance instance = areaList[areaId][currentSubArea][i];
                        if (instance.IsHub)
                            continue;

                        if (IsSecret != instance.ContainsFlag(RoomFlags.Secret))
                            continue;

                        DrawForegrounds(sb, instance, d.Location.ToPoint(), centerOffset);
                    }

                    // debug marks
                    if (GlobalShare.Debug && areaId == "Temple")
                    {
                        Point p = TransformPosition(new Point(d.Bounds.X, d.Bounds.Y), centerOffset.ToVector2(), Vector2.Zero).ToPoint();

                        sb.DrawRectangle(new Rectangle(p.X, p.Y, d.Bounds.Width * cellWidth, d.Bounds.Height * cellWidth), Color.Red, false);
                    }
                }

                // draw current room marker
                bool markerDrawn = isTransition;
                if (!markerDrawn)
                {
                    foreach (int currentSubArea in _currentSubAreas)
                    {
                        Dungeon d = areaList[areaId][currentSubArea];

                        if (!d.IsVisible)
                            continue;

                        for (int i = 0; i < areaList[areaId][currentSubArea].Count; i++)
                        {
                            RoomInstance instance = areaList[areaId][currentSubArea][i];
                            if (instance.IsHub)
                                continue;

                            if (!markerDrawn)
                            {
                                if (instance == CurrentRoom)
                                {
                                    // map marker animation
                                    float frameSpeed = 1f / mapMarker.Info.FPS;
                                    float totalAnimLength = mapMarker.Info.TotalFrames * frameSpeed;
                                    float currentTime = (mapMarker.CurrentFrame * frameSpeed) + mapMarker.ElapsedTime;
                                    // The marker's opacity eases from 1 down to 0 over one full
                                    // play of the animation, so it fades once per loop.
                                    float PosVal = welsalor.common.Tween.Cubic.EaseInOut(currentTime, 1f, -1f, totalAnimLength);

                                    // A local cellWidth shadows the field with the same value,
                                    // because RoomToMapPosition is static and takes the width as
                                    // an argument.
                                    int cellWidth = 5;
                                    // In a hub the marker uses the position in the last room,
                                    // because CurrentRoom points into the area the player came
                                    // from.
                                    Vector2 worldPos = _isHub ? GlobalShare.World.LastRoomPosition : GlobalShare.LocalPlayer.Position;
                                    Vector2 mapPos = RoomToMapPosition(instance, d.Location.ToPoint(), worldPos, cellWidth, centerOffset);

                                    mapMarker.Draw(sb, mapPos.Truncate(), false, 0f, Color.White * PosVal);

                                    markerDrawn = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }


            #region MapSwitchCtrlArrows

            int numPossibles = 0;

            if (IsTemplateAreaUnknown)
                numPossibles =  GlobalShare.WorldSaveState.AreasExplored.Count;
            else
            {
                for (int i = 0; i < GlobalShare.WorldSaveState.AreasExplored.Count; i++)
                {
                    string name = GlobalShare.WorldSaveState.AreasExplored[i];
                    if (name != "Unknown")
                        numPossibles++;
                }
            }
            
            if (numPossibles > 1)
            {
                int titleWidth = (int)GlobalShare.Font_Large_Bold.MeasureString(title).X;
                int offy = titleWidth / 2 + 18;
                int Yheight = 20;

                #region LeftArrow

                // This walks backwards with wrap-around to the previous area shown beside the
                // title. It skips "Unknown" entries unless the player's room is itself in the
                // unknown area.
                int prefixIndex = CurrentArea;
                do
                {
                    // if less than zero then loop to the back
                    prefixIndex -= 1;
                    if (prefixIndex < 0)
                        prefixIndex = GlobalShare.WorldSaveState.AreasExplored.Count - 1;
                } while (!IsTemplateAreaUnknown && IsAreaUnknownByIndex(prefixIndex));

                int space = 11;

                if (GlobalShare.InputState.InputType == InputType.Gamepad)
                {
                    switch (ButtonHelper.Style)
                    {
                        case ButtonHelper.ButtonStyle.Microsoft: space = 17; break;
                        case ButtonHelper.ButtonStyle.Sony: space = 12; break;
                        case ButtonHelper.ButtonStyle.SonyVita: space = 12; break;
                        case ButtonHelper.ButtonStyle.Nintendo: space = 18; break;
                    }
                }

                // The extra spacing depends on the controller style, so the bumper glyph sits
                // clear of the title. The right glyph has no such offset.
                Vector2 arrowPosLeft = new Vector2(GlobalShare.NativeResolution.X / 2 - offy - space - 1, Yheight);


                if (GlobalShare.InputState.InputType == InputType.Gamepad)
                {
                    switch (ButtonHelper.Style)
                    {                        
                        case ButtonHelper.ButtonStyle.Microsoft: this.gamepad_bumper_l.Draw(sb, arrowPosLeft); break;
                        case ButtonHelper.ButtonStyle.SonyVita: this.gamepad_sonyv_bumper_l.Draw(sb, arrowPosLeft); break;
                        case ButtonHelper.ButtonStyle.Sony: this.gamepad_sony_bumper_l.Draw(sb, arrowPosLeft); break;
                        case ButtonHelper.ButtonStyle.Nintendo: this.gamepad_switch_bumper_l.Draw(sb, arrowPosLeft); break;
                    }
                }
                else
                {
                    this.keyboardkey_flash.Draw(sb, arrowPosLeft);
                    ButtonHelper.DrawKeyLabel(sb, arrowPosLeft.Add(1, 1), InputAction.BumperLeft, GlobalShare.Font_Regular, 1);
                }
                #endregion

                #region RightArrow

                int suffixIndex = CurrentArea;
                do
                {
                    //  if greater than number of areas, restart from 0
                    suffixIndex += 1;
                    if (suffixIndex > GlobalShare.WorldSaveState.AreasExplored.Count - 1)
                        suffixIndex = 0;
                } while (!IsTemplateAreaUnknown && IsAreaUnknownByIndex(suffixIndex));


                Vector2 arrowPosRight = new Vector2(GlobalShare.NativeResolution.X / 2 + offy, Yheight);

                if (GlobalShare.InputState.InputType == InputType.Gamepad)
                {
                    switch (ButtonHelper.Style)
                    {
                        case ButtonHelper.ButtonStyle.Microsoft: this.gamepad_bumper_r.Draw(sb, arrowPosRight); break;
                        case ButtonHelper.ButtonStyle.SonyVita: this.gamepad_sonyv_bumper_r.Draw(sb, arrowPosRight); break;
                        case ButtonHelper.ButtonStyle.Sony: this.gamepad_sony_bumper_r.Draw(sb, arrowPosRight); break;
                        case ButtonHelper.ButtonStyle.Nintendo: this.gamepad_switch_bumper_r.Draw(sb, arrowPosRight); break;
                    }
                }
                else
                {
                    this.keyboardkey_flash.Draw(sb, arrowPosRight);
                    ButtonHelper.DrawKeyLabel(sb, arrowPosRight.Add(1, 1), InputAction.BumperRight, GlobalShare.Font_Regular, 1);
                }

                #endregion

                // title is reused to hold the neighbouring area names. Draw sets it again on the
                // next frame before it is used.
                title = string.Empty;

                int spacer = 6;

                if (IsAreaUnknownByIndex(prefixIndex))
                    title = Database.GetString("area_unknown");
                else
                    title = GetFriendlyAreaName(GlobalShare.WorldSaveState.AreasExplored[prefixIndex]);

                DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Small, title, new Vector2(GlobalShare.NativeResolution.X / 2 - offy - space - spacer, Yheight),
                    Color.White, ColorPalette.UIBlack);

                if (IsAreaUnknownByIndex(suffixIndex))
                    title = Database.GetString("area_unknown");
                else
                    title = GetFriendlyAreaName(GlobalShare.WorldSaveState.AreasExplored[suffixIndex]);

                sb.DrawString(GlobalShare.Font_Small, title, new Vector2(GlobalShare.NativeResolution.X / 2 + offy + space + spacer, Yheight),
                    Color.White, ColorPalette.UIBlack);
            }
            #endregion

            mapArrowDown.Draw(sb, new Vector2(192f, 185f), false, 0f, Color.White * (GlobalShare.InputState.MenuDownHold ? 1f : 0.2f));
            mapArrowUp.Draw(sb, new Vector2(192f, 40f), false, 0f, Color.White * (GlobalShare.InputState.MenuUpHold ? 1f : 0.2f));
            mapArrowLeft.Draw(sb, new Vector2(76f, 110f), false, 0f, Color.White * (GlobalShare.InputState.MenuLeftHold ? 1f : 0.2f));
            mapArrowRight.Draw(sb, new Vector2(308f, 110f), false, 0f, Color.White * (GlobalShare.InputState.MenuRightHold ? 1f : 0.2f));


            if (!IsAreaUnknown && GlobalShare.EnableTeleport && roomUnderMouse != null)
            {
                Dictionary<string, Area> areaList = GlobalShare.World.OverWorldManager.Areas;
                if (areaList[areaId].ContainsKey(roomUnderMouse.DungeonId))
                {
                    Dungeon d = areaList[areaId][roomUnderMouse.DungeonId];
                    Point mapPos = TranslateMapToScreen(roomUnderMouse.X, roomUnderMouse.Y, d.Location.ToPoint(), centerOffset);
                    int width = roomUnderMouse.Template.Width * cellWidth + (roomUnderMouse.Template.Width - 1);
                    int height = (roomUnderMouse.Template.Height) * cellWidth + (roomUnderMouse.Template.Height - 1);
                    Rectangle rec = new Rectangle(mapPos.X, mapPos.Y, width, height);

                    sb.Draw(GlobalShare.WhitePixel, rec, Color.OrangeRed * 0.5f);
                    sb.DrawString(GlobalShare.Font_Small, roomUnderMouse.ToString(), new Vector2(mapPos.X, mapPos.Y - 10), Color.White);
                }
            }
        }

        public void Initialize(bool playerMenu)
        {
            _isHub = false;
            isPlayerMenu = playerMenu;

            DisableMapButton = false;
            isTransition = false;
            CurrentRoom = null;

            // Areas are put in a fixed world order before any index is taken. "Unknown" and any
            // unlisted name sort to 0, which places them first.
            GlobalShare.WorldSaveState.AreasExplored.Sort(this.Sort);
            GlobalShare.IsPaused = true;
            ConnectingRoom.Clear();

            mapXOffset = 0;
            mapYOffset = 0;

            if (!playerMenu)
            {
                GlobalShare.World.SpawnManager.Pause(true);
                GlobalShare.World.CurrentRoom.Pause(true);

                GlobalShare.MusicPlayer.doFadeIn = false;
                GlobalShare.MusicPlayer.doFadeOut = false;

                // Music is only turned down to 0.2, never up. A quieter user volume is left as it
                // is.
                if (Ghettoblaster.UserVolume > 0.2f)
                    GlobalShare.MusicPlayer.SetVolume(0.2f);
            }

            #region NewMapTeleportSchema
            // special treatment for teleporting out the overworld
            if (GlobalShare.World.CurrentRoom.IsHub)
            {
                if (GlobalShare.World.LastRoom != null)
                {
                    if (GlobalShare.World.LastRoom.Area != GlobalShare.World.CurrentRoom.Area)
                    {
                        CurrentRoom = GlobalShare.World.CurrentRoom;
                        CurrentArea = GlobalShare.WorldSaveState.AreasExplored.IndexOf(GlobalShare.World.LastRoom.Area);
                    }
                    else
                    {
                        CurrentRoom = GlobalShare.World.LastRoom;
                        CurrentArea = GlobalShare.WorldSaveState.AreasExplored.IndexOf(CurrentRoom.Area);
                    }
                    
                }
                _isHub = true;

                // Every custom-door destination out of the hub is listed as a connecting room so
                // it flashes. The first one becomes current only when no last room was available.
                foreach (var definition in GlobalShare.World.CurrentRoom.CustomDoors.Values)
                {
                    if (CurrentRoom == null)
                        CurrentRoom = GlobalShare.World.OverWorldManager.RoomInstances[definition.DestinationRoomId];
                    
                    ConnectingRoom.Add(GlobalShare.World.OverWorldManager.RoomInstances[definition.DestinationRoomId]);
                }
            }
            else if (GlobalShare.World.CurrentRoom.IsRoomTransition)
            {
                isTransition = true;

                RoomInstance instance = GlobalShare.World.CurrentRoom;
                bool isTransitionEnd = instance == GlobalShare.World.OverWorldManager.TransitionVertLeftTopEnd
                        || instance == GlobalShare.World.OverWorldManager.TransitionVertRightBotEnd
                        || instance == GlobalShare.World.OverWorldManager.TransitionVertLeftBotEnd
                        || instance == GlobalShare.World.OverWorldManager.TransitionVertRightTopEnd
                        || instance == GlobalShare.World.OverWorldManager.TransitionLeftEnd
                        || instance == GlobalShare.World.OverWorldManager.TransitionRightEnd;

                // only interest in area temple connecting places
                if (!isTransitionEnd && instance.CustomDoors.Count > 0)
                {
                    foreach (var kvp in GlobalShare.World.CurrentRoom.CustomDoors.Values)
                    {
                        if (CurrentRoom == null)
                            CurrentRoom = GlobalShare.World.OverWorldManager.RoomInstances[kvp.DestinationRoomId];
                        else
                        {
                            ConnectingRoom.Add(GlobalShare.World.OverWorldManager.RoomInstances[kvp.DestinationRoomId]);
                        }
                    }

                    // If the chosen room's area has not been explored yet, it is swapped with the first
                    // connecting room, if there is one, but only when that room's area has been explored.
                    // This way the map opens on an area the player knows.
                    if (GlobalShare.WorldSaveState.AreasExplored.IndexOf(CurrentRoom.Area) == -1)
                    {
                        var connecting = ConnectingRoom.FirstOrDefault();

                        if (connecting != null && GlobalShare.WorldSaveState.AreasExplored.IndexOf(connecting.Area) != -1)
                        {
                            RoomInstance tmp = CurrentRoom;
                            CurrentRoom = connecting;
                            ConnectingRoom[0] = tmp;
                        }
                    }
                }
                else
                {
                    // On a transition end room, the map first steps through its left door, or else
                    // its right door, to the adjacent room, and then resolves links from there.
                    if (isTransitionEnd)
                    {
                        // see if there is anything on the left
                        if (instance.LeftDoors.Count > 0)
                        {
                            var connecting = instance.LeftDoors.Values.FirstOrDefault();
                            instance = GlobalShare.World.OverWorldManager.RoomInstances[connecting.DestinationRoomId];
                        }
                        else if (instance.RightDoors.Count > 0)
                        {
                            var connecting = instance.RightDoors.Values.FirstOrDefault();
                            instance = GlobalShare.World.OverWorldManager.RoomInstances[connecting.DestinationRoomId];
                        }
                    }


                    // special treatment for hub room connecting places
                    if (instance.LeftDoors.Count > 0)
                    {
                        // This path expects the room to have both a left and a right door, and the
                        // rooms behind them to have custom doors. A missing one fails on a null.
                        var connectingLeft = instance.LeftDoors.Values.FirstOrDefault();
                        var connectingRight = instance.RightDoors.Values.FirstOrDefault();

                        RoomInstance leftInstance = GlobalShare.World.OverWorldManager.RoomInstances[connectingLeft.DestinationRoomId];
                        RoomInstance rightInstance = GlobalShare.World.OverWorldManager.RoomInstances[connectingRight.DestinationRoomId];


                        var definition = leftInstance.CustomDoors.Values.FirstOrDefault();

                        CurrentRoom = GlobalShare.World.OverWorldManager.RoomInstances[definition.DestinationRoomId];

                        var connectedDef = rightInstance.CustomDoors.Values.FirstOrDefault();
                        ConnectingRoom.Add(GlobalShare.World.OverWorldManager.RoomInstances[connectedDef.DestinationRoomId]);
                    }
                    else
                    {
                        // find the left most door and right most door within this rooms doors, if
                        // this room actually has any left or right doors.. 
                        int minScreenX = int.MaxValue, maxScreenX = int.MinValue;
                        GenericDoor leftDoor = null, rightDoor = null;

                        foreach (GenericProp prop in instance.GenericProps)
                        {
                            if (prop is GenericDoor)
                            {
                                GenericDoor door = prop as GenericDoor;
                                if (door.Position.X < minScreenX)
                                {
                                    minScreenX = (int)door.Position.X;
                                    leftDoor = door;
                                }

                                if (door.Position.X > maxScreenX)
                                {
                                    maxScreenX = (int)door.Position.X;
                                    rightDoor = door;
                                }
                            }
                        }

                        // access the left and right area definitions within the original room instance,
                        // and get the desitnation rooms
                        LinkDefinition leftDef = instance.CustomDoors[leftDoor.Id];
                        LinkDefinition rightDef = instance.CustomDoors[rightDoor.Id];

                        CurrentRoom = GlobalShare.World.OverWorldManager.RoomInstances[leftDef.DestinationRoomId];
                        ConnectingRoom.Add(GlobalShare.World.OverWorldManager.RoomInstances[rightDef.DestinationRoomId]);
                    }

                    if (GlobalShare.WorldSaveState.AreasExplored.IndexOf(CurrentRoom.Area) == -1)
                    {
                        if (GlobalShare.WorldSaveState.AreasExplored.IndexOf(ConnectingRoom[0].Area) != -1)
                        {
                            RoomInstance tmp = CurrentRoom;
                            CurrentRoom = ConnectingRoom[0];
                            ConnectingRoom[0] = tmp;
                        }
                    }
                }
            }
            else
                CurrentRoom = GlobalShare.World.CurrentRoom;
            #endregion

            IsSecret = false;

            if (CurrentRoom != null)
            {
                // "Outpost" is dropped from the list once two or more areas are known. Because
                // this happens before IndexOf below, CurrentArea is computed against the trimmed
                // list.
                if (GlobalShare.WorldSaveState.AreasExplored.Count >= 2)
                    GlobalShare.WorldSaveState.AreasExplored.Remove("Outpost");

                if (CurrentRoom.ContainsFlag(RoomFlags.Secret))
                    IsSecret = true;

                CurrentArea = GlobalShare.WorldSaveState.AreasExplored.IndexOf(CurrentRoom.Area);
                this.InitializeSubArea();

                // This looks up a room id in a list of dungeon ids. It yields -1 when the id is
                // not there, and Update then wraps that value.
                currentSubArea = _currentSubAreas.IndexOf(CurrentRoom.Id);
            }
            else
                CurrentArea = 0;


        }

        private int Sort(string a, string b)
        {
            int aVal = GetRoomNameOrderValue(a);
            int bVal = GetRoomNameOrderValue(b);

            return aVal.CompareTo(bVal);
        }

        private int GetRoomNameOrderValue(string s)
        {
            switch (s)
            {
                case "Surface": return 1;
                case "Mines": return 2;
                case "Catacombs": return 3;
                case "Gardens": return 4;
                case "Keep": return 5;
                case "Temple": return 6;
                case "Magma": return 7;

                case "Unknown": return 0;
            }

            return 0;
        }

        private void ShowPreviousArea()
        {
            // With a single area there is nothing to switch to, and the scroll is left untouched.
            if (GlobalShare.WorldSaveState.AreasExplored.Count == 1)
                return;

            mapXOffset = 0;
            mapYOffset = 0;

            CurrentArea--;

            if (CurrentArea < 0)
                CurrentArea = GlobalShare.WorldSaveState.AreasExplored.Count - 1;

            this.InitializeSubArea();
        }

        private void ShowNextArea()
        {
            if (GlobalShare.WorldSaveState.AreasExplored.Count == 1)
                return;

            mapXOffset = 0;
            mapYOffset = 0;

            this.CurrentArea++;

            if (CurrentArea >= GlobalShare.WorldSaveState.AreasExplored.Count)
                CurrentArea = 0;

            this.InitializeSubArea();
        }

        private void InitializeSubArea()
        {
            if (GlobalShare.WorldSaveState.AreasExplored.Count == 0)
                return;

            if (CurrentArea >= 0 && CurrentArea < GlobalShare.WorldSaveState.AreasExplored.Count)
            {
                string example = GlobalShare.WorldSaveState.AreasExplored[CurrentArea];
                _currentSubAreas.Clear();

                foreach (int value in GlobalShare.WorldSaveState.DungeonsExplored[example])
                    _currentSubAreas.Add(value);

                if (example != "Unknown")
                {
                    Dictionary<string, Area> areaList = GlobalShare.World.OverWorldManager.Areas;

                    // CurrentRoom is dereferenced here, so InitializeSubArea needs it set whenever
                    // the area is not "Unknown".
                    int currentRoomAreaIndex = GlobalShare.WorldSaveState.AreasExplored.IndexOf(CurrentRoom.Area);
                    if (CurrentArea == currentRoomAreaIndex)
                    {
                        if (CurrentRoom.ContainsFlag(RoomFlags.Secret))
                            IsSecret = true;

                        // In the player's area, the view centers on the current room's top-left
                        // cell.
                        if (areaList[example].ContainsKey(CurrentRoom.DungeonId))
                        {
                            Dungeon d = areaList[example][CurrentRoom.DungeonId];
                            subCenter = this.TranslateMapToScreen(CurrentRoom.X,
                                CurrentRoom.Y, d.Location.ToPoint(), Point.Zero).ToVector2();
                        }
                    }
                    else
                    {
                        IsSecret = false;
                        currentSubArea = -1;

                        // calculate center
                        Vector2 subMin = new Vector2(float.MaxValue, float.MaxValue);
                        Vector2 subMax = new Vector2(float.MinValue, float.MinValue);

                        foreach (int i in _currentSubAreas)
                        {
                            Dungeon d = areaList[example][i];
                            RoomInstance instance = d.FirstOrDefault();

                            if (!d.IsVisible)
                                continue;

                            if (instance == null || instance.ContainsFlag(RoomFlags.Secret))
                                continue;

                            Rectangle bounds = d.Bounds;

                            if (subMin.X > bounds.Center.X)
                                subMin.X = bounds.Center.X;
                            if (subMin.Y > bounds.Center.Y)
                                subMin.Y = bounds.Center.Y;

                            if (subMax.X < bounds.Center.X)
                                subMax.X = bounds.Center.X;
                            if (subMax.Y < bounds.Center.Y)
                                subMax.Y = bounds.Center.Y;
                        }

                        subCenter = new Vector2(subMin.X + ((subMax.X - subMin.X) / 2),
                            subMin.Y + ((subMax.Y - subMin.Y) / 2));

                        // The center is passed as location with a room position of 0,0, so the
                        // grid-to-pixel scaling applies to it. Point.Zero keeps the center offset
                        // out, but the current scroll still gets added.
                        subCenter = this.TranslateMapToScreen((int)0,
                                (int)0, subCenter.ToPoint(), Point.Zero).ToVector2();
                    }
                }
                else
                {
                    IsSecret = false;
                    subCenter = new Vector2();
                }
            }
        }

        private string GetFriendlyAreaName(string area)
        {
            switch(area)
            {
                case "Outpost": return Database.Strings["area_outpost"];
                case "Surface": return Database.Strings["area_surface"];
                case "Mines": return Database.Strings["area_mines"];
                case "Catacombs": return Database.Strings["area_catacombs"];
                case "Gardens": return Database.Strings["area_gardens"];
                case "Keep": return Database.Strings["area_keep"];
                case "Temple": return Database.Strings["area_temple"];
                case "Magma": return Database.Strings["area_magma"];
            }

            return string.Empty;
        }

        private Point GetCenterOffset()
        {
            Point p = new Point((int)(GlobalShare.NativeResolution.X / 2f),
                (int)(GlobalShare.NativeResolution.Y / 2f));

            // This indexes AreasExplored with CurrentArea, so it throws when CurrentArea is -1 or
            // out of range. Callers must only use it once an area is selected.
            string areaId = GlobalShare.WorldSaveState.AreasExplored[CurrentArea];

            // The offset is the sub-area center minus half the native resolution, so subtracting
            // it in TranslateMapToScreen puts subCenter at the middle of the screen.
            Point subCenter = this.subCenter.ToPoint();
            p.X = subCenter.X - p.X;
            p.Y = subCenter.Y - p.Y;

            return p;
        }

        public Point TranslateMapToScreen(int roomX, int roomY, Point location, Point centerOffset)
        {
            int xPos = roomX + location.X;
            int yPos = roomY + location.Y;

            // Each map cell is cellWidth pixels plus a one-pixel gap, so a grid coordinate maps to
            // coord*(cellWidth+1). With cellWidth 5, coordinate 10 lands at 60 before the center
            // offset and scroll are applied.
            int posX = (xPos * cellWidth) + xPos - centerOffset.X + mapXOffset;
            int posY = (yPos * cellWidth) + yPos - centerOffset.Y + mapYOffset;

            return new Point(posX, posY);
        }

        private void DrawDropShadows(SpriteBatch sb, RoomInstance roomInstance, Point location, Point centerOffset)
        {
            // Hub rooms cast no shadow. Draw also skips them for fills and outlines.
            if (roomInstance.IsHub)
                return;

            for (int i = 0; i < roomInstance.Template.Width; i++)
            {
                int j = roomInstance.Template.Height - 1;

                RoomCordinate cord = new RoomCordinate(roomInstance.Id, i, j);

                if (!GlobalShare.WorldSaveState.ScreensExplored.Contains(cord))
                    continue;

                Point pos = this.TranslateMapToScreen(roomInstance.X, roomInstance.Y, location, centerOffset);
                pos.X += (this.cellWidth * i) + i;
                pos.Y += (this.cellWidth * j) + j;

                // This is a one-pixel shadow line under the bottom row of each explored cell in a
                // room.
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(pos.X - 1, pos.Y + cellWidth + 1, cellWidth + 2, 1), ColorPalette.MapDropshadow);
            }
        }

        private void DrawBackgrounds(SpriteBatch sb, RoomInstance roomInstance, Point location, Point centerOffset)
        {
            // The current room flashes only during a transition. Connecting rooms always flash,
            // except on the surface.
            bool doFlash = isTransition && roomInstance == CurrentRoom;

            if (!doFlash)
            {
                foreach (var item in ConnectingRoom)
                {
                    if (roomInstance == item)
                    {
                        doFlash = true;
                        break;
                    }
                }
            }

            Color backgroundColor = Color.White;
            if (roomInstance.Area == "Mines")
                backgroundColor = ColorPalette.MapMinesBackground;
            else if (roomInstance.Area == "Temple")
                backgroundColor = ColorPalette.MapTempleBackground;
            else if (roomInstance.Area == "Gardens")
                backgroundColor = ColorPalette.MapGardensBackground;
            else if (roomInstance.Area == "Catacombs")
                backgroundColor = ColorPalette.MapCatacombsBackground;
            else if (roomInstance.Area == "Keep")
                backgroundColor = ColorPalette.MapKeepBackground;
            else if (roomInstance.Area == "Magma")
                backgroundColor = ColorPalette.MapMagmaBackground;
            else if (roomInstance.Area == "Outpost")
                backgroundColor = ColorPalette.MapOutpostBackground;
            else if (roomInstance.Area == "Surface")
            {
                doFlash = false;
                backgroundColor = ColorPalette.MapSurfaceBackground;
            }

            // overwrite with other colors....
            if (roomInstance.ContainsFlag(RoomFlags.HubConnector) && roomInstance.Area != "Surface")
                backgroundColor = new Color(215, 120, 0);
            else if (roomInstance.ContainsFlag(RoomFlags.Portal))
                backgroundColor = ColorPalette.ShortcutRoom;
            else if (roomInstance.ContainsFlag(RoomFlags.NormalDoors))
            {
                bool isDoorRoom = false;
                // no hidden doors on the surface, check templateid and if any special 
                // hidden doors need to be colored...

                // surface bridge
                if (roomInstance.Template.Id == 15
                    || roomInstance.Template.Id == 27
                    || roomInstance.Template.Id == 17)
                {
                    isDoorRoom = true;
                }

                if (!isDoorRoom)
                {
                    // mines hidden door
                    if (roomInstance.Template.Id == 104453
                        || roomInstance.Template.Id == 105171)
                    {
                        HiddenDoor door = (HiddenDoor)roomInstance.GetPropByType(typeof(HiddenDoor));
                        // if door is not null and not revealed, continue loop, nothing to do
                        if (door != null && !door.IsRevealed)
                        {
                            isDoorRoom = true;
                        }
                    }
                }

                // we still dont want to draw the connectivity here
                if(!isDoorRoom)
                    backgroundColor = ColorPalette.DoorRoom;
            }
            else if (roomInstance.ContainsFlag(RoomFlags.CampFire))
                backgroundColor = ColorPalette.SaveRoom;

            for (int i = 0; i < roomInstance.Template.Width; i++)
            {
                for (int j = 0; j < roomInstance.Template.Height; j++)
                {
                    RoomCordinate cord = new RoomCordinate(roomInstance.Id, i, j);

                    if (!GlobalShare.WorldSaveState.ScreensExplored.Contains(cord))
                        continue;

                    Color c = backgroundColor;

                    if (doFlash)
                    {
                        // |sin(5t)| peaks every pi/5 seconds, which is about 0.63s, and this sets
                        // the red pulse rate.
                        float blend = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5.0));
                        c = Color.Lerp(c, ColorPalette.UIRed2, blend);
                    }

                    Point pos = this.TranslateMapToScreen(roomInstance.X, roomInstance.Y, location, centerOffset);
                    pos.X += (this.cellWidth * i) + i;
                    pos.Y += (this.cellWidth * j) + j;

                    // Each explored cell is filled one pixel bigger on every side, so the fills
                    // close the one-pixel gaps between neighbouring cells.
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(pos.X - 1, pos.Y - 1,
                        this.cellWidth + 2, this.cellWidth + 2), c);
                }
            }
        }

        private void DrawForegrounds(SpriteBatch sb, RoomInstance roomInstance, Point location, Point centerOffset)
        {
            bool doFlash = isTransition && roomInstance == CurrentRoom;

            if (!doFlash && CurrentArea != -1)
            {
                string areaName = GlobalShare.WorldSaveState.AreasExplored[CurrentArea];

                // HAX see if the area group name is the "surface"
                if (areaName != "Surface")
                {
                    foreach (var item in ConnectingRoom)
                    {
                        if (roomInstance == item)
                        {
                            doFlash = true;
                            break;
                        }
                    }
                }
            }

            // isFirstLoop is always true, so the outline block below always runs.
            bool isFirstLoop = true;
            IMapDrawable walls;
            RoomCordinate cord;
            Vector2 mapPos;

            Color backgroundColor = Color.White, outlineColor = Color.White;
            if (roomInstance.Area == "Mines")
            {
                backgroundColor = ColorPalette.MapMinesBackground;
                outlineColor = ColorPalette.MapMinesOutline;
            }
            else if (roomInstance.Area == "Temple")
            {
                backgroundColor = ColorPalette.MapTempleBackground;
                outlineColor = ColorPalette.MapTempleOutline;
            }
            else if (roomInstance.Area == "Gardens")
            {
                backgroundColor = ColorPalette.MapGardensBackground;
                outlineColor = ColorPalette.MapGardensOutline;
            }
            else if (roomInstance.Area == "Catacombs")
            {
                backgroundColor = ColorPalette.MapCatacombsBackground;
                outlineColor = ColorPalette.MapCatacombsOutline;
            }
            else if (roomInstance.Area == "Keep")
            {
                backgroundColor = ColorPalette.MapKeepBackground;
                outlineColor = ColorPalette.MapKeepOutline;
            }
            else if (roomInstance.Area == "Magma")
            {
                backgroundColor = ColorPalette.MapMagmaBackground;
                outlineColor = ColorPalette.MapMagmaOutline;
            }
            else if (roomInstance.Area == "Outpost")
            {
                backgroundColor = ColorPalette.MapOutpostBackground;
                outlineColor = ColorPalette.MapOutpostOutline;
            }
            else if (roomInstance.Area == "Surface")
            {
                backgroundColor = ColorPalette.MapSurfaceBackground;
                outlineColor = ColorPalette.MapSurfaceOutline;
            }

            // isMap stays true only when every screen of the room is explored, and only then are
            // area links drawn.
            bool isMap = true;
            bool isMarked = GlobalShare.WorldSaveState.RoomMarks.ContainsKey(roomInstance.Id);
            RoomMark roommark = new RoomMark();

            if (isMarked)
                roommark = GlobalShare.WorldSaveState.RoomMarks[roomInstance.Id];

            if (isFirstLoop)
            {
                for (int i = 0; i < roomInstance.Template.Width; i++)
                {
                    for (int j = 0; j < roomInstance.Template.Height; j++)
                    {
                        cord = new RoomCordinate(roomInstance.Id, i, j);

                        if (GlobalShare.WorldSaveState.ScreensExplored.Contains(cord))
                        {
                            Point pos = this.TranslateMapToScreen(roomInstance.X, roomInstance.Y, location, centerOffset);
                            pos.X += (this.cellWidth * i) + i;
                            pos.Y += (this.cellWidth * j) + j;

                            if (j == 0)
                                sb.Draw(GlobalShare.WhitePixel, new Rectangle(pos.X - 1, pos.Y - 1, this.cellWidth + 2, 1), outlineColor);

                            if (j == roomInstance.Template.Height - 1)
                                sb.Draw(GlobalShare.WhitePixel, new Rectangle(pos.X - 1, pos.Y + this.cellWidth, this.cellWidth + 2, 1), outlineColor);

                            if (i == 0)
                            {
                                sb.Draw(GlobalShare.WhitePixel, new Rectangle(pos.X - 1, pos.Y - 1, 1, this.cellWidth + 2), outlineColor);

                                // A door is drawn as one pixel in the background colour, which
                                // cuts a gap into the outline halfway down the row.
                                if (roomInstance.LeftDoors.ContainsKey(j))
                                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(pos.X - 1, pos.Y + 2, 1, 1), backgroundColor);
                            }

                            if (i == roomInstance.Template.Width - 1)
                            {
                                sb.Draw(GlobalShare.WhitePixel, new Rectangle(pos.X + this.cellWidth, pos.Y - 1, 1, this.cellWidth + 2), outlineColor);

                                if (roomInstance.RightDoors.ContainsKey(j))
                                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(pos.X + this.cellWidth, pos.Y + 2, 1, 1), backgroundColor);
                            }

                            if (roomInstance.CheckScreenForPickups(i, j))
                                sb.Draw(GlobalShare.WhitePixel, new Rectangle(pos.X + 2, pos.Y + 2, 1, 1), outlineColor);

                            if (isMarked)
                            {
                                // A mark drawn after the pickup dot sits at the same pixel, so it
                                // covers the dot.
                                if (i == roommark.X && roommark.Y == j)
                                {
                                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(pos.X + 2, pos.Y + 2, 1, 1), ColorPalette.UIWhite);
                                }
                            }
                        }
                        else
                            isMap = false;
                    }
                }
            }

            foreach (GenericProp prop in roomInstance.RandomProps)
            {
                if (prop is IMapDrawable)
                {
                    walls = prop as IMapDrawable;
                    cord = roomInstance.GetScreenId(prop.Position);
                    if (!GlobalShare.WorldSaveState.ScreensExplored.Contains(cord))
                        continue;

                    mapPos = RoomToMapPosition(roomInstance, location, prop.Position, cellWidth, centerOffset);
                    walls.DrawMap(sb, mapPos);
                }
            }

            if (isMap)
            {
                foreach (AreaConnectionDef def in roomInstance.AreaConnections)
                {
                    AreaConnectionDef areaDefinition = def;

                    // surface doesnt need connection links to rooms
                    if (roomInstance.Area == "Surface")
                        continue;

                    if (roomInstance.Template.Id == 104453
                        || roomInstance.Template.Id == 105171)
                    {
                        HiddenDoor door = (HiddenDoor)roomInstance.GetPropByType(typeof(HiddenDoor));
                        // if door is not null and not revealed, continue loop, nothing to do
                        if (door != null && !door.IsRevealed)
                            continue;
                    }

                    if (!string.IsNullOrEmpty(areaDefinition.Area) && areaDefinition.Area != "Unknown" && GlobalShare.WorldSaveState.AreasExplored.Contains(areaDefinition.Area))
                    {
                        Color c = Color.White;
                        if (doFlash)
                        {
                            float blend = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5.0));
                            c = Color.Lerp(c, ColorPalette.UIRed2, blend);
                        }

                        Point pos = this.TranslateMapToScreen(roomInstance.X, roomInstance.Y, location, centerOffset);
                        pos.X += 1;
                        pos.Y -= 3;

                        int gap = 12;

                        // Magma links are always drawn pointing down, whatever side the definition
                        // gives.
                        if (areaDefinition.Area == "Magma")
                            areaDefinition.LinkSide = Direction.Down;

                        if (areaDefinition.LinkSide == Direction.Up)
                        {
                            // texture 14x32
                            sb.Draw(Database.TextureAtlas[@"UI/ui_map_connectionarrow"].Wrap.Texture, pos.ToVector2().Add(4, -6), Database.TextureAtlas[@"UI/ui_map_connectionarrow"].SrcRect, ColorPalette.DoorRoom, (float)Math.PI / 2f, Vector2.Zero, 1, SpriteEffects.None, 1);
                            pos.X -= (int)(GlobalShare.Font_Small.MeasureString(GetFriendlyAreaName(areaDefinition.Area)).X / 2);
                            sb.DrawString(GlobalShare.Font_Small, GetFriendlyAreaName(areaDefinition.Area), pos.ToVector2().Add(0, -16), c, Color.Black);
                        }
                        else if (areaDefinition.LinkSide == Direction.Down)
                        {
                            // texture 14x32
                            sb.Draw(Database.TextureAtlas[@"UI/ui_map_connectionarrow"].Wrap.Texture, pos.ToVector2().Add(-1, 18), Database.TextureAtlas[@"UI/ui_map_connectionarrow"].SrcRect, ColorPalette.DoorRoom, -(float)Math.PI / 2f, Vector2.Zero, 1, SpriteEffects.None, 1);
                            pos.X -= (int)(GlobalShare.Font_Small.MeasureString(GetFriendlyAreaName(areaDefinition.Area)).X / 2);
                            sb.DrawString(GlobalShare.Font_Small, GetFriendlyAreaName(areaDefinition.Area), pos.ToVector2().Add(0, 18), c, Color.Black);
                        }
                        else if (areaDefinition.LinkSide == Direction.Left)
                        {
                            // texture 14x32
                            sb.Draw(Database.TextureAtlas[@"UI/ui_map_connectionarrow"].Wrap.Texture, pos.ToVector2().Add(-10, 3), Database.TextureAtlas[@"UI/ui_map_connectionarrow"].SrcRect, ColorPalette.DoorRoom);
                            pos.X -= (int)(GlobalShare.Font_Small.MeasureString(GetFriendlyAreaName(areaDefinition.Area)).X + gap);
                            sb.DrawString(GlobalShare.Font_Small, GetFriendlyAreaName(areaDefinition.Area), pos.ToVector2(), c, Color.Black);
                        }
                        else if (areaDefinition.LinkSide == Direction.Right)
                        {
                            // texture 14x32
                            sb.Draw(Database.TextureAtlas[@"UI/ui_map_connectionarrow"].Wrap.Texture, pos.ToVector2().Add(7, 3), Database.TextureAtlas[@"UI/ui_map_connectionarrow"].SrcRect, ColorPalette.DoorRoom, 0f, Vector2.Zero, 1, SpriteEffects.FlipHorizontally, 0);
                            // A right-side label starts after the room's cell width. The gaps
                            // between cells are not counted.
                            pos.X += (roomInstance.Template.Width * cellWidth);
                            pos.X += gap;
                            sb.DrawString(GlobalShare.Font_Small, GetFriendlyAreaName(areaDefinition.Area), pos.ToVector2(), c, Color.Black);
                        }
                    }
                }
            }
        }

        public void UpdateDebug()
        {
            if (!GlobalShare.Debug)
                return;

            if (CurrentArea < 0 || CurrentArea >= GlobalShare.WorldSaveState.AreasExplored.Count)
                return;

            string mapName = GlobalShare.WorldSaveState.AreasExplored[CurrentArea];
            Dictionary<string, Area> areaList = GlobalShare.World.OverWorldManager.Areas;

            GlobalShare.DebugDrawer.ShowValue("Map", "sub-area count", areaList[mapName].Count);

            int totalRoomCount = 0;
            foreach (int key in areaList[mapName].Keys)
                totalRoomCount += areaList[mapName][key].Count;

            GlobalShare.DebugDrawer.ShowValue("Map", "total room count", totalRoomCount);

            Point centerOffset = GetCenterOffset();

            // roomUnderMouse is cleared here after the mouse pass in Update, so the hover
            // highlight does not show while debug is on.
            roomUnderMouse = null;
            int crateCount = 0, treasureCount = 0;

            foreach (int i in _currentSubAreas)
            {
                for (int j = 0; j < areaList[mapName][i].Count; j++)
                {
                    RoomInstance instance = areaList[mapName][i][j];

                    if (IsSecret != instance.ContainsFlag(RoomFlags.Secret))
                        continue;

                    Dungeon d = areaList[mapName][i];
                    Point mapPos = TranslateMapToScreen(instance.X, instance.Y, d.Location.ToPoint(), centerOffset);
                    int width = instance.Template.Width * cellWidth + (instance.Template.Width - 1);
                    int height = (instance.Template.Height) * cellWidth + (instance.Template.Height - 1);

                    // The label position is scaled by GlobalShare.Scaling, which suggests the
                    // debug drawer works in output pixels, not native-resolution ones.
                    Vector2 pos = new Rectangle(mapPos.X - 1, mapPos.Y - 1, width, height).TopLeftV() * GlobalShare.Scaling;

                    instance.GetProps(delegate(GenericProp prop)
                    {
                        if (prop is SecretWall)
                        {
                            SecretWall secret = prop as SecretWall;
                            if (!instance.Collidables.Contains(secret))
                            {
                                GlobalShare.DebugDrawer.ShowValue(pos, string.Format("Secret Wall"));
                            }
                        }

                        Crate crate = prop as Crate;
                        if (crate != null && !GlobalShare.WorldSaveState.GetBoolValue(crate.SaveKey))
                        {
                            crateCount++;
                            GlobalShare.DebugDrawer.ShowValue(pos, string.Format("Crate"));
                        }

                        TreasureChest chest = prop as TreasureChest;
                        if (chest != null && chest.State == TreasureChest.ChestState.Closed)
                        {
                            treasureCount++;
                            GlobalShare.DebugDrawer.ShowValue(pos, string.Format("Chest"));
                        }
                        GemChest gemChest = prop as GemChest;
                        if (gemChest != null && gemChest.State == GemChest.ChestState.Closed)
                        {
                            treasureCount++;
                            GlobalShare.DebugDrawer.ShowValue(pos, string.Format("GemChest"));
                        }

                        Journal journal = prop as Journal;
                        if (journal != null && journal.State == Journal.JournalState.Closed)
                        {
                            GlobalShare.DebugDrawer.ShowValue(pos, string.Format("Journal"));
                        }

                        return true;
                    });

                    if (instance.ItemSpawnPoints != null)
                    {
                        for (int count = 0; count < instance.ItemSpawnPoints.Count; count++)
                        {
                            SpawnPoint point = instance.ItemSpawnPoints[count];

                            if (point.SpawnType == SpawnType.Item)
                            {
                                string key = point.SaveKey;

                                Item item = Database.GetItemDefinition(point.Id);

                                // Power-ups, keys and spells are labelled with the item id, and
                                // other treasure with its save key.
                                if (item.Type == ItemType.PowerUp || item.Type == ItemType.Key || item.Type == ItemType.Spell)
                                    key = point.Id;

                                GlobalShare.DebugDrawer.ShowValue(pos, string.Format("Item-{0}", key));
                            }
                        }
                    }
                }
            }

            GlobalShare.DebugDrawer.ShowValue("Map", "Treasure count", treasureCount);
            GlobalShare.DebugDrawer.ShowValue("Map", "Crate count", crateCount);
        }

        public static Vector2 RoomToMapPosition(RoomInstance instance, Point location, Vector2 position, int cellWidth, Point centerOffset)
        {
            int xPos = instance.X + location.X;
            int yPos = instance.Y + location.Y;

            // This is the same grid-to-screen formula as TranslateMapToScreen, written out here
            // because this method is static. It must stay in step with that formula, or the player
            // marker drifts from the room cells.
            int posX = (xPos * cellWidth) - centerOffset.X + mapXOffset + xPos;
            int posY = (yPos * cellWidth) - centerOffset.Y + mapYOffset + yPos;

            int width = (cellWidth * instance.Template.Width) + (instance.Template.Width - 1);
            int height = (cellWidth * instance.Template.Height) + (instance.Template.Height - 1);

            // This gives the fraction of the room's collision width, in 16-pixel tiles, that the
            // position has crossed. With 0.5 across a 17-pixel-wide room, the point sits 8.5
            // pixels in from the room's left edge.
            float blendX = position.X / ((instance.Template.CollisionMapWidth * 16));
            float blendY = position.Y / ((instance.Template.CollisionMapHeight * 16));

            Vector2 p = new Vector2(posX + (width * (blendX)), posY + (height * (blendY)));
            return p;
        }

        private bool IsAreaUnknownByIndex(int index)
        {
            return GlobalShare.WorldSaveState.AreasExplored[index] == "Unknown";
        }

        private Vector2 TransformPosition(Point pos, Vector2 offset, Vector2 offset2)
        {
            int posX = (int)(pos.X * cellWidth - offset.X + mapXOffset + offset2.X) + pos.X;
            int posY = (int)(pos.Y * cellWidth - offset.Y + mapYOffset + offset2.Y) + pos.Y;

            return new Vector2(posX, posY);
        }
    }
}
