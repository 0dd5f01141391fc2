/*
 * Shows a 3-by-4 grid of save slots. From it the player loads a saved world, starts a new game in
 * an empty slot, or deletes, copies, uploads and downloads saves. Show reloads every .sav file
 * from the save mount into a dictionary keyed by slot, holding the shared save lock while it does
 * so. Update moves the cursor, turns the grid position into a slot index and rebinds the panel's
 * action buttons to load, new game or manage. Draw renders the grid and a detail panel for the
 * chosen save. Copying is a two-step mode: the manage overlay records a source slot, then the
 * first action button writes a duplicate into an empty target slot.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.IO;
using welsalor.common;
using Chasm.Gameplay;
using Chasm.Menus.UI;
using Chasm.Platforms;
using Chasm.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Chasm.Menus
{
    public class SaveSlotScreen : UIPanelList
    {
        #region Fields

        /// <summary>
        /// Pixel size of one grid cell. GetGridXY and the frame size in Draw both add a small gap
        /// to this value.
        /// </summary>
        private const int GridCellSize = 16;
        /// <summary>
        /// Top-left of the grid in native-resolution pixels. Copy mode shifts it right by
        /// GridLocationXOffset.
        /// </summary>
        private const int GridLocationX = 65;
        private const int GridLocationY = 80;
        /// <summary>
        /// Button handlers are built once in the constructor and swapped in and out of
        /// Action1Action, Action2Action and CancelAction as the selection or mode changes.
        /// </summary>
        private readonly Action _activateNewGame;
        private readonly Action _cancelToMainMenu;
        private readonly Action _copyGameAccept;
        private readonly Action _copyGameBegin;
        private readonly Action _deleteGame;
        private readonly Action _exitCopyMode;
        private Action _showManage;
        private readonly Action<WorldSaveState> _nameEntryCallback;
        /// <summary>
        /// Loaded saves keyed by SaveSlot. Keys 0 to 11 match grid cells through index = x + y *
        /// MaxX, and a missing key means the cell is an empty slot.
        /// </summary>
        private readonly Dictionary<int, WorldSaveState> _worldSaveStates;
        /// <summary>
        /// Slot that was selected when copy mode began. _copyGameAccept reads it as the source of
        /// the duplicate.
        /// </summary>
        private int _copyIndex;
        /// <summary>
        /// While true, Update skips rebinding the buttons, so Action1 keeps the copy-accept
        /// handler, and Draw shifts the grid and shows the copy instruction.
        /// </summary>
        private bool _copyMode;
        private int _gridX;
        private int _gridY;
        /// <summary>
        /// Grid is 3 columns by 4 rows, giving 12 slots. Input wraps around at each edge.
        /// </summary>
        private readonly int MaxX = 3;
        private readonly int MaxY = 4;
        /// <summary>
        /// Seed of the selected save as uppercase hex, cached so the string is only built when the
        /// selection changes. For example, a seed value of 255 is stored as "FF".
        /// </summary>
        private string _selectedHex;
        private int _selectedIndex;

        /// <summary>
        /// Save under the cursor, or null for an empty slot. Update sets it each frame outside copy
        /// mode, and DeleteGame, LoadStoryMode and Draw read it.
        /// </summary>
        public WorldSaveState SelectedWorldState;


        private SaveSlotManageOverlay _manageOverlay;
        /// <summary>
        /// Extra x shift for the grid: 0 normally, 97 in copy mode. Update sets it and GetGridXY
        /// and Draw add it.
        /// </summary>
        private int GridLocationXOffset;
        /// <summary>
        /// Set when the cursor moves, while the overlay is open, or on leaving copy mode. Update
        /// then rebuilds _selectedHex once and clears the flag.
        /// </summary>
        private bool _selectionChanged = true;

        #endregion

        #region Initialization

        /// <summary>
        /// Creates the screen inactive with an empty save table and builds the button handlers as
        /// closures over this instance's fields. Show must run before the screen does anything.
        /// </summary>
        public SaveSlotScreen()
        {
            Children = new List<UIComponent>();
            Active = false;
            _worldSaveStates = new Dictionary<int, WorldSaveState>();
            _cancelToMainMenu = () => { GlobalShare.Menus.ShowMainMenu(); };

            // Disables the screen so Update stops reading input while the new-game wizard is open.
            // The wizard reports back through NameEntryCallback.
            _activateNewGame = () =>
            {
                Enabled = false;
                GlobalShare.Menus.ShowNewGameWiz(_nameEntryCallback);
            };
            // Assigned after _activateNewGame is created, but the lambda reads the field only when
            // invoked, by which time it holds the callback.
            _nameEntryCallback = NameEntryCallback;

            // Asks for confirmation first. DeleteGame runs only on the yes answer, and the no
            // answer does nothing.
            _deleteGame = () =>
            {
                MenuManager.Confirmation.Show(Database.GetString("saveload_deleteprompt"),
                                              Database.GetString("label_yes"),
                                              Database.GetString("label_no"),
                                              DeleteGame,
                                              () => { },
                                              true);
            };

            // Accepts a copy only when the source slot still holds a save and the target slot is
            // empty. Any other case plays the error sound and stays in copy mode.
            _copyGameAccept = () =>
            {
                if (_worldSaveStates.ContainsKey(_copyIndex))
                {
                    if (!_worldSaveStates.ContainsKey(_selectedIndex))
                    {
                        var copySave = _worldSaveStates[_copyIndex];
                        // Writing the source save into memory and reading it back produces a
                        // separate WorldSaveState object. Changing its SaveSlot below therefore
                        // leaves the source entry untouched.
                        using (MemoryStream memStream = new MemoryStream())
                        {
                            using (BinaryWriter writer = new BinaryWriter(memStream))
                            {
                                copySave.Save(writer);
                                // Rewinds the stream so Load reads from the first byte written.
                                memStream.Position = 0;
                                using (BinaryReader reader = new BinaryReader(memStream))
                                {
                                    WorldSaveState worldSaveState = WorldSaveState.Load(reader);
                                    if (worldSaveState != null)
                                    {
                                        // The duplicate takes the target slot before it is saved.
                                        // Its file is then written under whatever Filename reports
                                        // for that slot.
                                        worldSaveState.SaveSlot = _selectedIndex;
                                        worldSaveState.Save(worldSaveState.Filename, null, true, false);
                                        // Added to the table straight away so the new cell draws
                                        // as occupied without reloading from disk.
                                        _worldSaveStates.Add(_selectedIndex, worldSaveState);
                                    }
                                }
                            }
                        }
                        _exitCopyMode.Invoke();
                    }
                    else
                    {
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error, 0f);
                    }
                }
                else
                {
                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error, 0f);
                }
            };

            // Enters copy mode. Action1 becomes "copy to", the other buttons are hidden and cancel
            // leaves copy mode, and the current slot is recorded as the source. The cursor can
            // then move to pick a target.
            _copyGameBegin = () =>
                {
                    Action1Text = Database.GetString("saveload_action_copyto");
                    Action1Action = _copyGameAccept;
                    Action2Action = null;
                    showActivate3 = false;
                    showActivate2 = false;
                    _copyIndex = _selectedIndex;
                    _copyMode = true;
                    CancelAction = _exitCopyMode;
                };
            // Leaves copy mode and restores cancel to the main menu. Setting _selectionChanged
            // makes the next Update rebind the buttons and rebuild the seed text for the current
            // slot.
            _exitCopyMode = () =>
                {
                    _copyMode = false;
                    _selectionChanged = true;
                    CancelAction = _cancelToMainMenu;
                };

            // Opens the manage overlay next to the selected cell. GetGridXY gives the cell's
            // top-left, and the overlay sits 22 px right and 5 px up from it. Both entries are
            // passed hasSave, so on an empty slot they are presumably disabled.
            _showManage = () =>
                {
                    if (_manageOverlay == null)
                        _manageOverlay = new SaveSlotManageOverlay();
                    _manageOverlay.Clear();
                    _manageOverlay.Options.RelativePosition = GetGridXY(_gridX, _gridY).ToVector2().Add(
                        22,
                        -5);
                    bool hasSave = _worldSaveStates.ContainsKey(_selectedIndex);
                    _manageOverlay.AddAction(Database.GetString("label_delete"),
                                             _deleteGame,
                                             Database.GetString("saveload_fileoptions"),
                                             hasSave);
                    _manageOverlay.AddAction(Database.GetString("saveload_action_copy"), _copyGameBegin, null,
                                             hasSave);
                    _manageOverlay.Options.Height = 40;

                    // Once the overlay is visible, Update stops cursor movement and hands updates
                    // to the overlay until it is hidden.
                    _manageOverlay.Visible = true;
                    showActivate3 = false;
                    showActivate2 = false;
                };
        }


        /// <summary>
        /// Pulls the cloud save into the selected slot. If that slot already holds a save, the
        /// player must confirm the overwrite first, otherwise the download runs straight away.
        /// </summary>
        private void btnDownloadActivate()
        {
            var complete = new Action(() =>
                {
                    CloudData worldSaveState = ChasmGame.Platform.GetCloudSaveSlotData();
                    // A null result is treated as Unknown. Unknown, NotOnline and Error show the
                    // general cross-save error, NotFound shows the no-data message, and every
                    // failure plays the error sound.
                    if (worldSaveState == null || worldSaveState.Result != CloudStorageResult.Success)
                    {
                        Console.WriteLine("cloud result:" + (worldSaveState != null ? worldSaveState.Result : CloudStorageResult.Unknown));
                        switch (worldSaveState != null ? worldSaveState.Result : CloudStorageResult.Unknown)
                        {
                            case CloudStorageResult.Unknown:
                            case CloudStorageResult.NotOnline:
                            case CloudStorageResult.Error:
                                MenuManager.Confirmation.Show(Database.GetString("saveload_crosssave_error"), false,
                                                              null);
                                break;
                            case CloudStorageResult.NotFound:
                                MenuManager.Confirmation.Show(Database.GetString("saveload_crosssave_nodata"), false,
                                                              null);
                                break;
                        }
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error, 0f);
                        return;
                    }

                    bool success = false;
                    // The world stream is read from the start. The loaded world is re-slotted to
                    // the cursor position and saved locally before the user data is touched.
                    using (var worldDataStream = worldSaveState.WorldData)
                    {
                        worldDataStream.Position = 0;
                        using (var reader = new BinaryReader(worldDataStream))
                        {
                            WorldSaveState worldState = WorldSaveState.Load(reader);

                            if (worldState != null)
                            {
                                worldState.SaveSlot = _selectedIndex;
                                worldState.Save(worldState.Filename, null, true, false);
                                Console.WriteLine("World SaveComplete");
                                using (var userDataStream = worldSaveState.UserData)
                                {
                                    userDataStream.Position = 0;
                                    // User data from the cloud is loaded into a fresh UserInfo,
                                    // merged into the global one and saved on another thread.
                                    // Success is only reported once both parts have been handled.
                                    using (var userReader = new BinaryReader(userDataStream))
                                    {
                                        UserInfo usrInfo = new UserInfo();
                                        UserInfo.Load(usrInfo, userReader);
                                        UserInfo.Merge(usrInfo);
                                        GlobalShare.UserInfo.SaveThreaded();
                                        success = true;
                                    }
                                }
                            }
                        }
                    }
                    // Reloads the slot table from disk and keeps the cursor position
                    // (fromTitleScreen is false), so the downloaded world appears in the grid.
                    Show(false);
                    if (success)
                        MenuManager.Confirmation.Show(Database.GetString("saveload_crosssave_dlcomplete"), false, null);
                    else MenuManager.Confirmation.Show(Database.GetString("saveload_crosssave_nodata"), false, null);
                });



            if (_worldSaveStates.ContainsKey(_selectedIndex))
                MenuManager.Confirmation.Show(Database.GetString("saveload_crosssave_overwrite"), Database.GetString("label_yes"),
                                              Database.GetString("label_no"), complete,
                                              () => { }, true);
            else complete();
        }

        /// <summary>
        /// Sends the selected save and the current user data to the cloud as two memory streams.
        /// With an empty slot nothing is sent and only the error sound plays.
        /// </summary>
        private void btnUploadActivate()
        {
            if (_worldSaveStates.ContainsKey(_selectedIndex))
            {
                var worldSaveState = _worldSaveStates[_selectedIndex];

                using (MemoryStream memStreamWorldState = new MemoryStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(memStreamWorldState))
                    {
                        worldSaveState.Save(writer);
                        using (MemoryStream memStreamUserState = new MemoryStream())
                        {
                            using (BinaryWriter writerUserState = new BinaryWriter(memStreamUserState))
                            {
                                // User data is copied into a byte array and written raw, without a
                                // length prefix, into its own stream.
                                byte[] userData = GlobalShare.UserInfo.GetUserSaveData().ToArray();
                                writerUserState.Write(userData);
                                var result = ChasmGame.Platform.SetCloudSaveSlotData(memStreamWorldState,
                                                                                     memStreamUserState);
                                // On success the method returns before reaching the error sound.
                                // Every other result shows a message from the switch and then
                                // plays the error sound.
                                if (result == CloudStorageResult.Success)
                                {
                                    MenuManager.Confirmation.Show(Database.GetString("saveload_crosssave_upcomplete"),
                                                                  false, null);
                                    return;
                                }
                                else
                                    switch (result)
                                    {
                                        case CloudStorageResult.Unknown:
                                        case CloudStorageResult.NotOnline:
                                        case CloudStorageResult.Error:
                                            MenuManager.Confirmation.Show(Database.GetString("saveload_crosssave_error"),
                                                                          false, null);
                                            break;
                                        case CloudStorageResult.NotFound:
                                            MenuManager.Confirmation.Show(Database.GetString("saveload_crosssave_nodata"),
                                                                          false, null);
                                            break;
                                    }
                            }
                        }
                    }
                }
                
            }
            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error, 0f);
        }

        #endregion

        #region Save / Load

        /// <summary>
        /// Deletes the selected save's file and its table entry, then rebinds the buttons for an
        /// empty slot. It holds the shared save lock for the whole time. Any exception is logged,
        /// and the lock is still set again afterwards.
        /// </summary>
        private void DeleteGame()
        {
            try
            {
                // Waits until no other save work holds the lock, then resets it so other waiters
                // block until Set is called below.
                GlobalShare.SaveLock.WaitOne();
                GlobalShare.SaveLock.Reset();
                string fullPath = Path.Combine(ChasmGame.Platform.ChasmUserSaveDir, SelectedWorldState.Filename);
                ChasmGame.Platform.DeleteSaveFile(fullPath);

                // Removes by the save's own SaveSlot, which Show and the copy and new-game paths
                // keep equal to its dictionary key.
                _worldSaveStates.Remove(SelectedWorldState.SaveSlot);
                SelectedWorldState = null;
                Action1Action = _activateNewGame;
                Action1Text = Database.GetString("saveload_action_new");

                Action2Action = null;
                Action3Action = null;
                showActivate2 = false;
                showActivate3 = false;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            GlobalShare.SaveLock.Set();
        }

        #endregion



        #region Public Methods

        /// <summary>
        /// Turns the screen off only when it is active. Calling it on an inactive screen has no
        /// effect.
        /// </summary>
        public void Close()
        {
            if (Active)
            {
                Enabled = false;
                Active = false;
            }
        }

        public void IntializeAnimations()
        {
        }

        /// <summary>
        /// Activates the screen and rebuilds the slot table from disk. With fromTitleScreen true
        /// the cursor goes back to slot 0, otherwise it stays where it was, as after a download.
        /// </summary>
        public void Show(bool fromTitleScreen)
        {
            Active = true;
            Enabled = true;
            showCancel = showActivate1 = true;
            if (fromTitleScreen)
            {
                _selectedIndex = 0;
                _gridX = 0;
                _gridY = 0;
            }
            CancelAction = _cancelToMainMenu;
            Action1Action = _activateNewGame;
            IntializeAnimations();
            // The table is rebuilt from scratch on each Show, so any change made on disk since the
            // last call is picked up.
            _worldSaveStates.Clear();
            _selectionChanged = true;

            // Closes any open confirmation so Update does not stay blocked and Draw does not dim
            // the screen.
            MenuManager.Confirmation.Active = false;

            // The save lock guards the mount and the directory scan against concurrent saving. It
            // is set again after the mount closes, even if the scan throws.
            GlobalShare.SaveLock.WaitOne();
            GlobalShare.SaveLock.Reset();
            try
            {
                // A null mount only logs a message. The table stays empty and every cell draws as
                // a new-game slot.
                var mount = ChasmGame.Platform.OpenSaveMount(false);
                if (mount == null)
                {
                    Console.WriteLine("Invalid mount");
                }
                else
                {
                    string loadPath = Path.Combine(mount, ChasmGame.Platform.ChasmUserSaveDir);
                    if (!Directory.Exists(loadPath))
                    {
                        Directory.CreateDirectory(loadPath);
                    }



                    var files = Directory.GetFiles(loadPath, "*.sav");
                    // Each file is handled in its own try block, so one unreadable file is logged
                    // and skipped without stopping the rest of the scan.
                    foreach (var file in files.Unique())
                    {
                        try
                        {
                        using (var worldDataStream = File.OpenRead(file))
                        {
                            var state = WorldSaveState.Load(new BinaryReader(worldDataStream));
                            if (state != null)
                            {
                                // When two files claim the same slot, the later one moves to the
                                // next free number. For example, a second file with slot 0 becomes
                                // slot 1, or slot 2 if 1 is also taken. A number above 11 has no
                                // grid cell.
                                while (_worldSaveStates.ContainsKey(state.SaveSlot))
                                {
                                    state.SaveSlot++;
                                }
                                // Saves whose UniqueId is in the user's dead-game list are flagged
                                // Died. Together with IsMortal, this blocks loading and draws the
                                // X and "D E A D" marks.
                                if (GlobalShare.UserInfo.DeadGames.Contains(state.UniqueId))
                                {
                                    state.Died = true;
                                }
                                _worldSaveStates.Add(state.SaveSlot, state);
                            }
                            else
                            {
                                // A file that Load cannot parse is closed first so it can be
                                // moved. It then goes to an Old folder, under a random name if a
                                // file with its name is already there.
                                worldDataStream.Close();
                                
                                string oldFolderPath = ChasmGame.Platform.ChasmUserSaveDir + "/Old/";
                                if (!Directory.Exists(oldFolderPath))
                                    Directory.CreateDirectory(oldFolderPath);
                                string oldFile = oldFolderPath + Path.GetFileName(file);
                                if(File.Exists(oldFile))
                                    oldFile = oldFolderPath + Path.GetRandomFileName();
                                if(File.Exists(oldFile))
                                    File.Delete(oldFile);
                                File.Move(file, oldFile);
                                Console.WriteLine("Moved :"+file);
                            }
                        }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            ChasmGame.Platform.CloseSaveMount();

            GlobalShare.SaveLock.Set();

            // Runs one update straight away with zero elapsed time, so buttons and the selected
            // save are bound before the first frame is drawn.
            Update(0, true);
        }

        /// <summary>
        /// Receives the new-game wizard's result. Null means the wizard was left, and the slot
        /// screen is shown again with the cursor kept. Otherwise the new world takes the selected
        /// slot, is saved with the saving indicator, and is loaded.
        /// </summary>
        private void NameEntryCallback(WorldSaveState savestate)
        {
            if(savestate != null)
            {
                savestate.SaveSlot = _selectedIndex;
                GlobalShare.Menus.ShowSavingGUI = true;
                // The saving indicator is hidden from the save's completion callback, with the
                // success flag it reports.
                savestate.Save(savestate.Filename, success => GlobalShare.Menus.HideSavingIndicator(false, success), true, true);
                GlobalShare.Menus.ShowLoading(true, true, true);
                GlobalShare.Game.LoadNewWorld(savestate);
            } else 
            {
                GlobalShare.Menus.ShowSaveSlot(false);
            }
            
        }

        #endregion

        #region Overrides of UIPanelList

        /// <summary>
        /// Handles input and rebinds buttons only when the screen is enabled and active and no
        /// confirmation is open. base.Update always runs, so the panel's own buttons still work.
        /// </summary>
        public override void Update(float elapsedTime, bool focused)
        {
            if (Enabled && Active && !MenuManager.Confirmation.Active)
            {
                GridLocationXOffset = 0;
                // Copy mode moves the grid 97 px right. Setting the offset each frame means it
                // drops back to 0 as soon as copy mode ends.
                if (_copyMode)
                {
                    GridLocationXOffset = 97;
                }
                // The arrows move the cursor only while the manage overlay is closed. At most one
                // direction is handled per frame, and each axis wraps: right from column 2 goes
                // back to column 0.
                if (_manageOverlay == null || !_manageOverlay.Visible)
                {
                    if (GlobalShare.InputState.MenuRight)
                    {
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move, 0);
                        _gridX++;
                        if (_gridX >= MaxX)
                        {
                            _gridX = 0;
                        }
                        _selectionChanged = true;
                    }
                    else if (GlobalShare.InputState.MenuLeft)
                    {
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move, 0);

                        _gridX--;
                        if (_gridX < 0)
                        {
                            _gridX = MaxX - 1;
                        }
                        _selectionChanged = true;
                    }

                    else if (GlobalShare.InputState.MenuUp)
                    {
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move, 0);

                        _gridY--;
                        if (_gridY < 0)
                        {
                            _gridY = MaxY - 1;
                        }
                        _selectionChanged = true;
                    }
                    else if (GlobalShare.InputState.MenuDown)
                    {
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move, 0);

                        _gridY++;
                        if (_gridY >= MaxY)
                        {
                            _gridY = 0;
                        }
                        _selectionChanged = true;
                    }
                    // Turns the grid position into a slot key, row-major. For example, column 2,
                    // row 1 gives 2 + 1 * 3 = 5.
                    _selectedIndex = _gridX + _gridY*MaxX;
                }
                else
                {
                    // Keeps the flag raised while the overlay is open, so the seed text is rebuilt
                    // after the overlay closes.
                    _selectionChanged = true;
                }
                // Copy mode skips everything below, so the buttons set by _copyGameBegin stay
                // bound until it ends.
                if (!_copyMode)
                {
                    foreach (var key in _worldSaveStates.Keys)
                    {
                        // Each profile icon animates every frame and is told whether it is the one
                        // under the cursor.
                        _worldSaveStates[key].ProfileIcon.Update(elapsedTime, key == _selectedIndex);
                    }

                    // While the overlay is open it receives the updates, and the method returns
                    // before calling base.Update, so the panel's buttons are not processed that
                    // frame.
                    if (_manageOverlay != null && _manageOverlay.Visible)
                    {
                        _manageOverlay.Update(elapsedTime);
                        return;
                    }
                    else
                    {
                        //And is there even a save slot?
                        if (_worldSaveStates.ContainsKey(_selectedIndex))
                        {
                            SelectedWorldState = _worldSaveStates[_selectedIndex];

                            // An occupied slot binds confirm to loading the world and the second
                            // button to the manage overlay.
                            Action1Action = () =>
                                {
                                    LoadStoryMode();
                                };
                            Action1Text = Database.GetString("label_confirm");

                            Action2Action = _showManage;
                            Action2Text = Database.GetString("saveload_manage");
                            showActivate2 = true;
                            if (_selectionChanged)
                            {
                                _selectionChanged = false;

                                _selectedHex = SelectedWorldState.Seed.ToString("X");
                            }
                        }
                        else
                        {
                            // An empty slot binds confirm to starting a new game and hides the
                            // other buttons.
                            SelectedWorldState = null;
                            Action1Text = Database.GetString("label_confirm");
                            showActivate1 = true;
                            Action1Action = _activateNewGame;
                            Action2Action = null;
                            Action3Action = null;
                            showActivate2 = false;
                            showActivate3 = false;
                        }
                    }
                }

            }
            base.Update(elapsedTime, focused);

        }
        /// <summary>
        /// Refuses to load a mortal save whose player has died and plays the error sound. Any other
        /// save shows the loading screen and loads the world.
        /// </summary>
        private void LoadStoryMode()
        {
            if (SelectedWorldState.IsMortal && SelectedWorldState.Died)
            {
                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error, 0f);
            }
            else
            {
                GlobalShare.Menus.ShowLoading(true, true, true);
                GlobalShare.Game.LoadNewWorld(SelectedWorldState);
            }
        }

        /// <summary>
        /// Gives the top-left pixel of a cell. The pitch is 20 px across (16 plus 4) and 18 px down
        /// (16 plus 2). For example, cell (2, 1) with no offset is at x = 65 + 32 + 8 = 105 and y =
        /// 80 + 16 + 2 = 98.
        /// </summary>
        private Point GetGridXY(int x, int y)
        {
            int xPos = GridLocationX + GridLocationXOffset + x*(GridCellSize) + (x*4);
            int yPos = GridLocationY + y*(GridCellSize) + (y*2);
            return new Point(xPos, yPos);
        }

        /// <summary>
        /// Draws only while active: the copy instruction, the framed grid, and outside copy mode
        /// the title, the detail panel and the overlay. A dark layer is drawn over everything when
        /// a confirmation is open.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, float opacity)
        {
            int menuOffsetX = GridLocationX + GridLocationXOffset;
            int menuOffsetY = GridLocationY;

            if (Active)
            {
                float totalOpacity = opacity;
                Color texColor = Color.White*totalOpacity;

                // True while the manage overlay is open. It dims unselected cells and triggers
                // drawing the overlay.
                bool testy = _manageOverlay != null && _manageOverlay.Visible;
                int blah = 0;

                if (_copyMode)
                {
                    var measure = Database.GetString("saveload_copyinstruction");
                    // Centers the copy instruction across the native width, 28 px above the grid.
                    var startdraw = (GlobalShare.NativeResolution.X/2) -
                                    ((int) GlobalShare.Font_Large.MeasureString(measure).X/2);
                    spriteBatch.DrawString(GlobalShare.Font_Large, measure,
                                           new Vector2(startdraw,
                                                       menuOffsetY - 28), texColor);
                }

                // The frame starts 7 px above and left of the grid and matches its pitch. It is 3
                // * 16 + 12 + 10 = 70 px wide and 4 * 16 + 8 + 12 = 84 px tall.
                MessageBox.DrawModel(spriteBatch, new Point(menuOffsetX - 7, menuOffsetY - 7),
                                     new Point(MaxX*GridCellSize + (MaxX*4) + 10, MaxY*GridCellSize + (MaxY*2) + 12),
                                     false, totalOpacity, true, true);



                for (int x = 0; x < MaxX; x++)
                {
                    for (int y = 0; y < MaxY; y++)
                    {
                        // Same row-major slot key that Update uses for _selectedIndex.
                        blah = x + (y*(MaxX));

                        bool selected = blah == _selectedIndex;

                        float cellOpacity = totalOpacity;
                        // With the overlay open, only the selected cell keeps full opacity, and
                        // the others drop to 40%.
                        if (testy && !selected)
                        {
                            cellOpacity *= 0.4f;
                        }

                        Color col = new Color(160, 150, 209)*totalOpacity;
                        col = col*0.5f;

                        var pos = GetGridXY(x, y);
                        var xPos = pos.X;
                        var yPos = pos.Y;

                        if (_worldSaveStates.ContainsKey(blah))
                        {
                            _worldSaveStates[blah].ProfileIcon.Draw(spriteBatch, new Vector2(xPos, yPos), texColor*cellOpacity, selected);
                            if (_worldSaveStates[blah].IsMortal && _worldSaveStates[blah].Died)
                            {
                                spriteBatch.DrawString(GlobalShare.Font_Large_Bold, "X",
                                    new Vector2(xPos + 5, yPos + 2), Color.Red*cellOpacity);
                            }
                        }
                        else
                        {
                            if (selected)
                            {
                                // In this branch the slot is empty, so the test depends on
                                // _copyMode alone. An empty selected cell pulses white to green as
                                // a copy target, and uses the normal color otherwise.
                                if(!_copyMode || _worldSaveStates.ContainsKey(blah))
                                {
                                    col = texColor*cellOpacity;
                                }
                                else
                                {
                                    col = GraphicUtil.ColorPulse(Color.White, ColorPalette.UIGreen, 5.0f)*cellOpacity;
                                }
                            }

                            Extensions.DrawRectangle(spriteBatch, new Rectangle(xPos, yPos, GridCellSize, GridCellSize),
                                                     col, false);

                            if (selected)
                            {
                                // The dots' alpha scale is |sin(3t)| * 0.25 + 0.2, so it swings
                                // between 0.2 and 0.45 as game time advances.
                                var seconds = ChasmGame.GameTime.TotalGameTime;
                                float alphaDistortion = (float)Math.Abs(Math.Sin(seconds.TotalSeconds * 3));
                                alphaDistortion = alphaDistortion*0.25f;

                                var subcollor = col*(alphaDistortion + 0.2f);

                                // Five dots draw a small plus shape centered about 7 px into the
                                // cell, marking the empty slot under the cursor.
                                spriteBatch.DrawString(GlobalShare.Font_BubbleNames, ".",
                                                       new Vector2(xPos + 7, yPos - 4), subcollor);
                                spriteBatch.DrawString(GlobalShare.Font_BubbleNames, ".",
                                                       new Vector2(xPos + 5, yPos - 2), subcollor);
                                spriteBatch.DrawString(GlobalShare.Font_BubbleNames, ".",
                                                       new Vector2(xPos + 7, yPos - 2), subcollor);
                                spriteBatch.DrawString(GlobalShare.Font_BubbleNames, ".",
                                                       new Vector2(xPos + 9, yPos - 2), subcollor);
                                spriteBatch.DrawString(GlobalShare.Font_BubbleNames, ".",
                                                       new Vector2(xPos + 7, yPos), subcollor);



                            }
                            else
                            {
                                // Unselected empty cells show just the center dot at 40% of the
                                // cell color.
                                spriteBatch.DrawString(GlobalShare.Font_BubbleNames, ".",
                                                       new Vector2(xPos + 7, yPos - 2), col * 0.4f);
                            }

                        }

                    }
                }

                if (!_copyMode)
                {
                    MenuManager.DrawMenuTitle(spriteBatch, Database.GetString("saveload_gameselection"), totalOpacity);
                    // Detail panel bounds in native pixels. The frame is drawn 2 px smaller than
                    // these values.
                    var rectX = 140;
                    var rectY = 54;
                    var rectXX = 180;
                    var rectYY = 123;

                    MessageBox.DrawModelLarge(spriteBatch, new Point(rectX, rectY),
                                              new Point(rectXX - 2,
                                                        rectYY - 2),
                                              false, totalOpacity, true);

                    if (SelectedWorldState == null)
                    {

                        // An empty slot shows only the new-game label, centered in the panel and
                        // snapped to whole pixels.
                        var drawstr = Database.GetString("saveload_action_new");
                        var dms = GlobalShare.Font_Large_Bold.MeasureString(drawstr);
                        var dp = new Vector2(rectX, rectY) + new Vector2(rectXX / 2, rectYY / 2) -
                                 new Vector2(dms.X / 2, dms.Y / 2);
                        var drawpos = dp.Truncate();

                        spriteBatch.DrawString(GlobalShare.Font_Large_Bold, drawstr, drawpos, texColor,
                                               ColorPalette.TextShadowColor);

                    }
                    else
                    {
                        // Stat rows start 50 px into the panel and are 12 px apart. Labels are
                        // drawn at the left column and values right-aligned at x = startRightX.
                        var rowY = rectY + 50;
                        var startLeftX = rectX + 18;
                        var startRightX = startLeftX + 145;
                        var grayColor = ColorPalette.UILightBlueText*totalOpacity;

                        spriteBatch.DrawString(GlobalShare.Font_Regular, Database.GetString("pausemenu_time"),
                                               new Vector2(startLeftX, rowY), grayColor, ColorPalette.TextShadowColor);
                        DrawStringHelper.DrawRightAligned(spriteBatch, GlobalShare.Font_Regular,
                                                          Utility.ConvertSecondstoDisplay(
                                                              (float) SelectedWorldState.PlayerSaveData.TimePlayed.
                                                                         TotalSeconds), new Vector2(startRightX, rowY),
                                                          texColor, ColorPalette.TextShadowColor);

                        rowY += 12;

                        spriteBatch.DrawString(GlobalShare.Font_Regular, Database.GetString("saveload_explored"),
                                               new Vector2(startLeftX, rowY), grayColor, ColorPalette.TextShadowColor);
                        DrawStringHelper.DrawRightAligned(spriteBatch, GlobalShare.Font_Regular,
                                                          SelectedWorldState.PlayerSaveData.Explored,
                                                          new Vector2(startRightX, rowY), texColor,
                                                          ColorPalette.TextShadowColor);
                        rowY += 12;

                        spriteBatch.DrawString(GlobalShare.Font_Regular, Database.GetString("pausemenu_kills"),
                                               new Vector2(startLeftX, rowY), grayColor, ColorPalette.TextShadowColor);
                        DrawStringHelper.DrawRightAligned(spriteBatch, GlobalShare.Font_Regular,
                                                          ((int) SelectedWorldState.PlayerSaveData.Stats.Kills).ToStringBuilder
                            (), new Vector2(startRightX, rowY), texColor, ColorPalette.TextShadowColor);
                        rowY += 12;


                        spriteBatch.DrawString(GlobalShare.Font_Regular, Database.GetString("label_seed"),
                                               new Vector2(startLeftX, rowY), grayColor, ColorPalette.TextShadowColor);
                        // Uses the cached hex string rather than formatting the seed on every
                        // frame.
                        DrawStringHelper.DrawRightAligned(spriteBatch, GlobalShare.Font_Regular, _selectedHex,
                                                          new Vector2(startRightX, rowY), texColor,
                                                          ColorPalette.TextShadowColor);
                        rowY += 12;


                        spriteBatch.DrawString(GlobalShare.Font_Regular, Database.GetString("newgame_difficulty"),
                                               new Vector2(startLeftX, rowY), grayColor, ColorPalette.TextShadowColor);
                        int offset = 0;
                        // Mortal saves get an indicator icon, and the difficulty text shifts 10 px
                        // left to leave room for it.
                        if (SelectedWorldState.IsMortal)
                        {
                            var trect = Database.TextureAtlas["UI/ui_mortalindicator"];
                            spriteBatch.Draw(
                                trect.Wrap.Texture,
                                new Vector2(rectX + 154, rectY + 99),
                                    trect.SrcRect, Color.White * opacity);
                            offset = 10;
                        }
                        DrawStringHelper.DrawRightAligned(spriteBatch, GlobalShare.Font_Regular,
                                                          SelectedWorldState.DifficultyString,
                                                          new Vector2(startRightX - offset, rowY), texColor,
                                                          ColorPalette.TextShadowColor);


                        int boxStartPosX = startLeftX;
                        int boxStartPosY = rectY + 20;

                        int posX = boxStartPosX;
                        int posY = boxStartPosY + 1;
                        int lineHeight = 11;
                        // The name box is 153 px wide. Its center places the player name, and its
                        // width sets the two 1 px divider lines under the gold row.
                        Rectangle drawBox = new Rectangle(posX - 5, boxStartPosY, 153, 172);

                        DrawStringHelper.DrawCenterAligned(spriteBatch, GlobalShare.Font_Large_Bold,
                                                           SelectedWorldState.PlayerSaveData.Name,
                                                           new Vector2(drawBox.Center.X, posY - 14), texColor,
                                                           ColorPalette.TextShadowColor);

                        spriteBatch.DrawString(GlobalShare.Font_Regular, Database.GetString("pausemenu_level"),
                                               new Vector2(posX, posY), grayColor, ColorPalette.TextShadowColor);
                        DrawStringHelper.DrawRightAligned(spriteBatch, GlobalShare.Font_Regular,
                                                          SelectedWorldState.PlayerSaveData.Stats.Level.ToString(),
                                                          new Vector2(startRightX, posY), texColor,
                                                          ColorPalette.TextShadowColor);
                        posY += lineHeight;
                        var trectx = Database.TextureAtlas["UI/ui_pause_icon_money"];
                        spriteBatch.Draw(
                            trectx.Wrap.Texture,
                            new Vector2(posX, posY + 2),
                            trectx.SrcRect, texColor);
                        spriteBatch.DrawString(GlobalShare.Font_Regular, Database.GetString("label_gold"),
                                               new Vector2(posX + 11, posY), grayColor, ColorPalette.TextShadowColor);
                        DrawStringHelper.DrawRightAligned(spriteBatch, GlobalShare.Font_Regular,
                                                          SelectedWorldState.PlayerSaveData.Stats.Gold.ToString("N0"),
                                                          new Vector2(startRightX, posY), texColor,
                                                          ColorPalette.TextShadowColor);


                        spriteBatch.Draw(GlobalShare.WhitePixel,
                                         new Rectangle(drawBox.X + 1, posY + 14, drawBox.Width - 2, 1),
                                         ColorPalette.UIBlack*(0.5F*totalOpacity));
                        spriteBatch.Draw(GlobalShare.WhitePixel,
                                         new Rectangle(drawBox.X + 1, posY + 13, drawBox.Width - 2, 1),
                                         ColorPalette.UIBlueOutlines*(0.5F*totalOpacity));
                        if (SelectedWorldState.IsMortal && SelectedWorldState.Died)
                        {
                            // Dead mortal saves get a large red "D E A D", rotated -0.5 radians
                            // and scaled 3 times, drawn over the stats.
                            spriteBatch.DrawString(GlobalShare.Font_Large_Bold, "D E A D",
                                new Vector2(startLeftX + 20, rowY - 40), Color.Red, -0.5f, Vector2.Zero, 3, SpriteEffects.None, 1f);
                        }
                        
                    }

                    // The overlay is drawn after the panel so it sits on top of the grid and the
                    // details.
                    if (testy)
                    {
                        _manageOverlay.Draw(spriteBatch);
                    }
                }
                if (MenuManager.Confirmation.Active)
                {
                    // Darkens the whole screen to 40% brightness behind an open confirmation.
                    // base.Draw runs afterwards, so the panel's own elements are drawn over this
                    // layer.
                    spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), Color.Black * 0.6f);
                }
                base.Draw(spriteBatch, opacity);
            }

        }

        #endregion
    }
}
