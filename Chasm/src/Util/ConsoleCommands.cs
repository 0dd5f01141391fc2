/*
 * Extends the command console base with the game's own console commands, key-binding path and
 * keyboard handling. InitializeCustomCommands first registers the base commands, then the
 * debug-only set, then its own, storing each CmdObject in ms_commands under its command word, so a
 * later entry with the same word replaces an earlier one. Each handler receives the typed line
 * split into words, with the command word at index 0 and its arguments from index 1. Most handlers
 * act on GlobalShare's world, local player and save state, and the cheat commands also set the
 * world's disable_achievements flag. TextBoxOutputter is a TextWriter that turns written
 * characters into console log lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Chasm.Gameplay;
using Chasm.Platforms.Steam;
using Chasm.Reporting;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Debug;
using welsalor.common.Scripting;
using welsalor.common.Scripting.ScriptEditor;


namespace Chasm.Util
{
    public class ConsoleCommands : CommandConsoleBase
    {
        /// <summary>
        /// Expose the key translation lists held in m_xlateAllKeysShifted and m_xlateAllKeys, with
        /// and without shift applied.
        /// </summary>
        public List<String> ShiftKeys { get { return m_xlateAllKeysShifted; } }
        public List<String> AllKeys { get { return m_xlateAllKeys; } }

        /// <summary>
        /// Key bindings are read from and written to Bindings.cfg inside the platform's user
        /// directory.
        /// </summary>
        public override string BindingPath
        {
            get
            {
                    return Path.Combine(ChasmGame.Platform.ChasmUserDir, "Bindings.cfg");
            }


        }

        public ConsoleCommands(Game game) : base(game) { }
        /// <summary>
        /// Both constructors only forward to the base; this overload lets the caller choose the
        /// console font.
        /// </summary>
        public ConsoleCommands(Game game, SpriteFont fontToUse)
            : base(game, fontToUse)
        {

        }
        /// <summary>
        /// Because of the Conditional attribute, calls to this method are removed at compile time
        /// unless DEBUG_COMMANDS_ENABLED is defined where the call is made, so these commands exist
        /// only in such builds.
        /// </summary>
        [Conditional("DEBUG_COMMANDS_ENABLED")]
        public void InitializeDebugCustomCammands()
        {
            // Every command follows the same pattern: a fresh CmdObject, its word, its help text
            // and its handler, then storage in ms_commands under that word.
            CmdObject cmd = new CmdObject();
            cmd.Command = "list";
            cmd.CommandHelp = "list scripts";
            cmd.CmdEvent += cmd_list;
            ms_commands[cmd.Command] = cmd;


            cmd = new CmdObject();
            cmd.Command = "set";
            cmd.CommandHelp = "set varibles";
            cmd.CmdEvent += cmd_set;
            ms_commands[cmd.Command] = cmd;

            cmd = new CmdObject();
            cmd.Command = "give";
            cmd.CommandHelp = "give [item Id] [count]";
            cmd.CmdEvent += cmd_give;
            ms_commands[cmd.Command] = cmd;

            cmd = new CmdObject();
            cmd.Command = "kill";
            cmd.CommandHelp = "kill the player";
            // Kills the player by applying 1000 Cut damage with the player as its own source; the
            // Point passed is the default (0,0).
            cmd.CmdEvent += strings => GlobalShare.LocalPlayer.Hit(GlobalShare.LocalPlayer, DamageType.Cut, 1000, new Point());
            ms_commands[cmd.Command] = cmd;

            cmd = new CmdObject();
            cmd.Command = "hardcore";
            cmd.CommandHelp = "change type to hardcore";
            // Marks the running game as hardcore by setting IsMortal on its save state; no command
            // here sets it back.
            cmd.CmdEvent += strings => GlobalShare.WorldSaveState.IsMortal = true;
            ms_commands[cmd.Command] = cmd;


            cmd = new CmdObject();
            cmd.Command = "nextroom";
            cmd.CommandHelp = "cycle through maps";
            // Walks RoomInstances.Values in enumeration order and enters the room right after the
            // current one. If the current room is last, or is never found, the loop ends and the
            // first room is chosen, so repeated use wraps around. With rooms A, B, C: from B it
            // goes to C, from C it goes to A.
            cmd.CmdEvent += delegate (string[] strings)
            {
                if (GlobalShare.World != null)
                {
                    bool chooseNext = false;
                    foreach (RoomInstance instance in GlobalShare.World.OverWorldManager.RoomInstances.Values)
                    {
                        if (chooseNext)
                        {
                            GlobalShare.World.ChangeRoom(instance, true);
                            return;
                        }

                        if (instance == GlobalShare.World.CurrentRoom)
                        {
                            chooseNext = true;
                        }
                    }

                    //choose the first value
                    GlobalShare.World.ChangeRoom(GlobalShare.World.OverWorldManager.RoomInstances.Values.First(), true);
                }

            };
            ms_commands[cmd.Command] = cmd;


            cmd = new CmdObject();
            cmd.Command = "prevroom";
            cmd.CommandHelp = "cycle through maps";
            // Remembers the room seen just before the current one and enters it. When the current
            // room is the first, prevInstance is still null, the loop breaks and the last room is
            // chosen; the same happens if the current room is never found. With rooms A, B, C:
            // from B it goes to A, from A it goes to C.
            cmd.CmdEvent += delegate (string[] strings)
            {
                if (GlobalShare.World != null)
                {
                    RoomInstance prevInstance = null;
                    foreach (RoomInstance instance in GlobalShare.World.OverWorldManager.RoomInstances.Values)
                    {
                        if (instance == GlobalShare.World.CurrentRoom)
                        {
                            if (prevInstance == null)
                            {
                                break;
                            }

                            GlobalShare.World.ChangeRoom(prevInstance, true);
                            return;
                        }

                        prevInstance = instance;

                    }

                    //choose the last value
                    GlobalShare.World.ChangeRoom(GlobalShare.World.OverWorldManager.RoomInstances.Values.Last(), true);
                }

            };
            ms_commands[cmd.Command] = cmd;

            cmd = new CmdObject();
            cmd.Command = "resetstats";
            cmd.CommandHelp = "reset steam achievements";
            // Only this command reaches ResetAchievements, which handles both the Steam and the
            // local side.
            cmd.CmdEvent += ResetAchievements;

            ms_commands[cmd.Command] = cmd;

            cmd = new CmdObject();
            cmd.Command = "note";
            cmd.CommandHelp = "note , make a room note";
            cmd.CmdEvent += RoomNote;
            ms_commands[cmd.Command] = cmd;


            cmd = new CmdObject();
            cmd.Command = "unexplored";
            cmd.CommandHelp = "list of ids not fully explored";
            // Logs one line per room id returned by FindUnExploredRooms.
            cmd.CmdEvent += delegate (string[] strings)
            {
                foreach (int Id in GlobalShare.World.OverWorldManager.FindUnExploredRooms())
                {
                    AddToLog(Id.ToString());
                }
            };
            ms_commands[cmd.Command] = cmd;

        }

        /// <summary>
        /// Steam stats are reset only when the platform is a SteamPlatform; on every platform the
        /// UserInfo held by GlobalShare is replaced with a new instance.
        /// </summary>
        private void ResetAchievements(string[] obj)
        {
            SteamPlatform steamPlatform = ChasmGame.Platform as SteamPlatform;
            if (steamPlatform != null)
            {
                //reset steam achievements
                steamPlatform.ResetStats();
            }

            //reset achievement tracking
            GlobalShare.UserInfo = new UserInfo();
            AddToLog("Stats Achievements");
        }






        /// <summary>
        /// Registration order matters: base commands first, then the debug set, then the commands
        /// below, so any word reused here overrides the earlier handler in ms_commands.
        /// </summary>
        public override void InitializeCustomCommands()
        {
            //bring in default commands from base class(Chasm uses all of them, must call base)
            base.InitializeCustomCommands();
            // This call is removed unless DEBUG_COMMANDS_ENABLED is defined, leaving only the base
            // commands and the ones below.
            InitializeDebugCustomCammands();


            CmdObject cmd = new CmdObject();
            cmd.Command = "reveal";
            cmd.CommandHelp = "reveal map";
            // Needs a world with a current room; calls RevealOutPost(true) and then sets the
            // achievements flag. Outside a game only an error line is logged.
            cmd.CmdEvent += delegate (string[] strings)
            {
                if (GlobalShare.World != null && GlobalShare.World.CurrentRoom != null)
                {
                    GlobalShare.World.OverWorldManager.RevealOutPost(true);
                    // The flag is stored in WorldSaveState, not on the console, so it belongs to
                    // the game currently loaded.
                    GlobalShare.WorldSaveState.SetBoolean("disable_achievements", true);
                    base.AddErrorToLog("achievements - disabled for this game.(dont save this game if you want achievements)");
                }
                else
                    base.AddErrorToLog("Must be in Game");
            };
            ms_commands[cmd.Command] = cmd;


            cmd = new CmdObject();
            cmd.Command = "hidemap";
            cmd.CommandHelp = "hide map";
            cmd.CmdEvent += delegate (string[] strings)
            {
                GlobalShare.World.OverWorldManager.HideMap();
            };
            ms_commands[cmd.Command] = cmd;


            cmd = new CmdObject();
            cmd.Command = "gimme";
            cmd.CommandHelp = "give all items and powerups";
            // Runs Database.GiveAllItems under the same in-game guard as reveal and sets the same
            // achievements flag.
            cmd.CmdEvent += delegate (string[] strings)
            {
                if (GlobalShare.World != null && GlobalShare.World.CurrentRoom != null)
                {
                    Database.GiveAllItems();
                    GlobalShare.WorldSaveState.SetBoolean("disable_achievements", true);
                    base.AddErrorToLog("achievements - disabled for this game.(dont save this game if you want achievements)");
                }
                else
                    base.AddErrorToLog("Must be in Game");
            };
            ms_commands[cmd.Command] = cmd;




            cmd = new CmdObject();
            cmd.Command = "resetlights";
            cmd.CommandHelp = "reset all lights in the room";
            cmd.CmdEvent += delegate (string[] strings)
            {
                if (GlobalShare.World != null && GlobalShare.World.CurrentRoom != null)
                {
                    // Calls ResetHangingLights on the current room; outside a game nothing
                    // happens.
                    GlobalShare.World.CurrentRoom.ResetHangingLights();
                }
            };
            ms_commands[cmd.Command] = cmd;


            cmd = new CmdObject();
            cmd.Command = "refill";
            cmd.CommandHelp = "refill health and mana";
            cmd.CmdEvent += delegate (string[] strings)
            {
                if (GlobalShare.World != null && GlobalShare.World.CurrentRoom != null)
                {
                    // Calls Refill(true, true) on the local player; unlike reveal and gimme it
                    // logs nothing when the in-game guard fails.
                    GlobalShare.LocalPlayer.Refill(true, true);
                    GlobalShare.WorldSaveState.SetBoolean("disable_achievements", true);
                    base.AddErrorToLog("achievements - disabled for this game.(dont save this game if you want achievements)");
                }
            };
            ms_commands[cmd.Command] = cmd;


            cmd = new CmdObject();
            cmd.Command = "godmode";
            cmd.CommandHelp = "toggle godmode";
            cmd.CmdEvent += delegate (string[] strings)
            {
                // Flips the global flag on each use; the set godmode command sets an explicit
                // value instead.
                GlobalShare.Godmode = !GlobalShare.Godmode;
                GlobalShare.WorldSaveState.SetBoolean("disable_achievements", true);
                base.AddErrorToLog("achievements - disabled for this game.(dont save this game if you want achievements)");
            };
            ms_commands[cmd.Command] = cmd;



            cmd = new CmdObject();
            cmd.Command = "freeze";
            cmd.CommandHelp = "freeze the world";
            cmd.CmdEvent += delegate (string[] strings)
            {
                // Toggles World.Frozen on each use, so a second freeze unfreezes.
                GlobalShare.World.Frozen = !GlobalShare.World.Frozen;
                GlobalShare.WorldSaveState.SetBoolean("disable_achievements", true);
                base.AddErrorToLog("achievements - disabled for this game.(dont save this game if you want achievements)");
            };
            ms_commands[cmd.Command] = cmd;


            cmd = new CmdObject();
            cmd.Command = "slow";
            cmd.CommandHelp = "slow the world";
            cmd.CmdEvent += delegate (string[] strings)
            {
                if (GlobalShare.World == null)
                {
                    return;
                }

                float FifthSpeed = .20f;
                float TenthSpeed = .1f;
                float FiftiethSpeed = .05f;
                // Each use steps SlowTime through 0, 0.05, 0.1, 0.2 and back to 0. The float
                // comparisons match because the same literals are assigned each time; any other
                // value falls to the final branch and becomes 0.
                if (GlobalShare.World.SlowTime == 0f)
                {
                    GlobalShare.World.SlowTime = FiftiethSpeed;
                }
                else if (GlobalShare.World.SlowTime == FiftiethSpeed)
                {
                    GlobalShare.World.SlowTime = TenthSpeed;
                }

                else if (GlobalShare.World.SlowTime == TenthSpeed)
                {
                    GlobalShare.World.SlowTime = FifthSpeed;
                }

                else
                {
                    GlobalShare.World.SlowTime = 0f;
                }

                // SlowPlayer is decided afresh on each use and is true only when the first
                // argument is exactly "all". E.g. "slow all" while SlowTime is 0.05 sets SlowTime
                // to 0.1 and SlowPlayer to true; a plain "slow" afterwards sets 0.2 and SlowPlayer
                // false.
                if (strings.Length > 1 && strings[1]== "all")
                {
                    GlobalShare.World.SlowPlayer = true;
                }
                else
                { 
                    GlobalShare.World.SlowPlayer = false;
                }

                GlobalShare.WorldSaveState.SetBoolean("disable_achievements", true);
                base.AddErrorToLog("achievements - disabled for this game.(dont save this game if you want achievements)");
            };
            ms_commands[cmd.Command] = cmd;


            cmd = new CmdObject();
            cmd.Command = "aqc";
            cmd.CommandHelp = "Animation Que Count";
            cmd.CmdEvent += delegate (string[] strings)
            {
                // Prints how many entries Database.QuedAnimations holds at this moment.
                AddOutputToLog("AnimationsQued:  " + Database.QuedAnimations.Count);
            };
            ms_commands[cmd.Command] = cmd;


            cmd = new CmdObject();
            cmd.Command = "play";
            cmd.CommandHelp = "play [songname]";
            cmd.CmdEvent += cmd_play;
            ms_commands[cmd.Command] = cmd;

            cmd = new CmdObject();
            cmd.Command = "nettest";
            cmd.CommandHelp = "netest , sends test to server";
            // Sends a test error report; see CmdStructOnCmdEvent.
            cmd.CmdEvent += this.CmdStructOnCmdEvent;
            ms_commands[cmd.Command] = cmd;

            cmd = new CmdObject();
            cmd.Command = "config";
            cmd.CommandHelp = "show config values";
            cmd.CmdEvent += delegate (string[] strings)
            {
                // Prints each string from ConfigReader.GetConfigValues as its own log line.
                foreach (string value in ConfigReader.GetConfigValues())
                {
                    AddToLog(value);
                }
            };
            ms_commands[cmd.Command] = cmd;

        }

        /// <summary>
        /// Joins every word after the command word with single spaces and trims the trailing one,
        /// e.g. "note door is stuck" gives "door is stuck", then sends it through
        /// NetSystem.SendRoomNote. With no arguments it returns silently.
        /// </summary>
        private void RoomNote(string[] strings)
        {
            if (strings.Length <= 1)
            {
                return;
            }
            string Note = string.Empty;
            for (int i = 1; i < strings.Length; i++)
            {
                Note += strings[i] + " ";
            }
            if (string.IsNullOrEmpty(Note))
            {
                return;
            }

            Note = Note.TrimEnd(' ');
            // World, CurrentRoom and Template must all exist because the note carries the
            // template's Id and Name.
            if (GlobalShare.World != null && GlobalShare.World.CurrentRoom != null && GlobalShare.World.CurrentRoom.Template != null)
            {
                NetSystem.SendRoomNote(new RoomNote()
                            {
                                Note = Note,
                                RoomId = GlobalShare.World.CurrentRoom.Template.Id,
                                RoomName = GlobalShare.World.CurrentRoom.Template.Name
                            });
            }
            else
            {
                AddErrorToLog("Must be in a room to make a note.");
            }
        }



        /// <summary>
        /// Loads the save named by the first argument after adding the .sav extension, e.g. "slot1"
        /// becomes slot1.sav in the platform save directory. Nothing happens when there is no
        /// argument or the file is not there.
        /// </summary>
        private void loadGame(string[] strings)
        {
            if (strings.Length <= 1)
            {
                return;
            }

            string filename = strings[1];


            if (string.IsNullOrEmpty(filename))
            {
                return;
            }
            filename += ".sav";

            if (SaveExists(filename))
            {
                //do this here because LoadGame does deactive in the background
                //might lead to thread issues
                if (GlobalShare.World != null && GlobalShare.World.CurrentRoom != null)
                {
                    GlobalShare.World.CurrentRoom.Deactivate();
                }

                //reset input..avoids button to be stuck
                if (GlobalShare.LocalPlayer != null)
                {
                    GlobalShare.LocalPlayer.ResetInput();
                }


                // The main menu is loaded first, then LoadGame is called with the file name and
                // false.
                GlobalShare.Game.LoadMainMenu();
                GlobalShare.Game.LoadGame(filename, false);
            }
        }

        /// <summary>
        /// Expects a file name that already carries its extension and checks it under
        /// ChasmUserSaveDir; it does not add .sav itself.
        /// </summary>
        public static bool SaveExists(string filename)
        {
            string path = Path.Combine(ChasmGame.Platform.ChasmUserSaveDir, filename);
            return File.Exists(path);
        }

        /// <summary>
        /// Writes a named save, e.g. "mysave" to mysave.sav, and returns early without a World.
        /// Several values are swapped only around the Save call and restored right after it
        /// returns, so the player's save room and the save state's slot and new-game flag are
        /// unchanged for later saves.
        /// </summary>
        private void saveGame(string[] strings)
        {
            if (strings.Length <= 1)
            {
                return;
            }

            string filename = strings[1];


            if (string.IsNullOrEmpty(filename))
            {
                return;
            }


            if (GlobalShare.World == null)
            {
                return;
            }

            filename += ".sav";


            GlobalShare.Menus.ShowSavingGUI = true;

            //SAVE ROOINTED CHANGED
            int cachedId = GlobalShare.LocalPlayer.SaveRoomId;
            // The named save records the current room as the save room; the cached id is put back
            // once Save returns.
            GlobalShare.LocalPlayer.SaveRoomId = GlobalShare.World.CurrentRoom.Id;



            //this sets up the data for saving before going to async.
            //SetData will be ran again in async for incase it changed in the middle of saving.
            GlobalShare.WorldSaveState.SetData();
            int cachedSaveSlot = GlobalShare.WorldSaveState.SaveSlot;
            bool cachedIsNew = GlobalShare.WorldSaveState.IsNewGame;
            GlobalShare.WorldSaveState.IsNewGame = false;
            // SaveSlot is set to -1 and IsNewGame to false only around the Save call; the cached
            // values are restored straight after it.
            GlobalShare.WorldSaveState.SaveSlot = -1;
            GlobalShare.WorldSaveState.Save(filename, success =>
                                                                   {
                                                                       // The callback hides the saving indicator and passes
                                                                       // on whether the save succeeded.
                                                                       GlobalShare.Menus.
                                                                           HideSavingIndicator(true,
                                                                                               success);
                                                                   }, true, true);
            //reset back for next save
            GlobalShare.WorldSaveState.SaveSlot = cachedSaveSlot;
            GlobalShare.WorldSaveState.IsNewGame = cachedIsNew;


            //RESET SAVE ROOM
            GlobalShare.LocalPlayer.SaveRoomId = cachedId;

            GlobalShare.Menus.SavingFadeout = 2.5f;
        }

        private void CmdStructOnCmdEvent(string[] strings)
        {
            // Sends a test exception whose message includes the current OS user name through
            // NetSystem.ReportError.
            NetSystem.ReportError(new Exception("Test Error:" + Environment.UserName), true);
        }

        /// <summary>
        /// Usage: give id [count] [replace]. Count defaults to 1, but a count that fails to parse
        /// becomes 0 because TryParse sets its out value to 0 on failure. The item is added only
        /// when the player does not own it unless replace is 1, e.g. "give key 3 1" adds three even
        /// if owned, while "give key 3" adds nothing when one is owned. Any exception from the
        /// ownership check or AddItem is logged as Invalid id.
        /// </summary>
        public void cmd_give(string[] strings)
        {
            if (strings != null && strings.Length >= 2)
            {
                try
                {
                    string id = strings[1];
                    int amount = 1;
                    if (strings.Length > 2)
                    {
                        int.TryParse(strings[2], out amount);
                    }

                    int replace = 0;
                    if (strings.Length > 3)
                    {
                        int.TryParse(strings[3], out replace);
                    }

                    if (replace == 1 || !GlobalShare.LocalPlayer.IsItemOwned(id))
                    {
                        GlobalShare.LocalPlayer.AddItem(id, amount);
                    }
                }
                catch
                {
                    AddErrorToLog("Invalid id");
                }
            }
        }

        /// <summary>
        /// Queues the song named by the first argument, passing 0 as QueueSong's second value;
        /// without an argument it does nothing.
        /// </summary>
        public static void cmd_play(string[] strings)
        {
            if (strings != null && strings.Length > 1)
            {
                GlobalShare.MusicPlayer.QueueSong(strings[1], 0f);
            }
        }

        /// <summary>
        /// With four or more words it handles stat, variable and player settings; with exactly
        /// three it handles godmode. Values that fail to parse leave state unchanged, and unknown
        /// keys return silently.
        /// </summary>
        public static void cmd_set(string[] strings)
        {
            if (strings != null)
            {
                if (strings.Length > 3)
                {
                    switch (strings[1])
                    {
                        case "stat":
                            int intValue = 0;
                            if (int.TryParse(strings[3], out intValue))
                            {
                                // set stat name value writes an integer stat on UserInfo.
                                GlobalShare.UserInfo.SetStat(strings[2], intValue);
                            }
                            return;
                        case "varible":
                        case "variable":
                            int intValue2 = 0;
                            if (int.TryParse(strings[3], out intValue2))
                            {
                                // Both spellings, "varible" and "variable", set the same world
                                // variable.
                                GlobalShare.WorldSaveState.SetVarible(strings[2], intValue2);
                            }
                            return;
                        case "player":
                            switch (strings[2])
                            {
                                case "spells":
                                    int level = 1;
                                    if (int.TryParse(strings[3], out level))
                                    {
                                        GlobalShare.LocalPlayer.SetSpellsDebug(level);
                                    }
                                    return;
                                case "maxhp":
                                    int hp = 0;
                                    if (int.TryParse(strings[3], out hp))
                                    {
                                        // Setting both the stat and the current value leaves the
                                        // player full at the new amount, e.g. set player maxhp 200
                                        // gives 200 of 200.
                                        GlobalShare.LocalPlayer.Stats.HP = hp;
                                        GlobalShare.LocalPlayer.HPCurrent = hp;
                                    }
                                    return;
                                case "maxmp":
                                    int mp = 1;
                                    if (int.TryParse(strings[3], out mp))
                                    {
                                        GlobalShare.LocalPlayer.Stats.MP = mp;
                                        GlobalShare.LocalPlayer.MPCurrent = mp;
                                    }
                                    return;
                                case "gold":
                                    int goldvalue = 0;
                                    if (int.TryParse(strings[3], out goldvalue))
                                    {
                                        // Replaces the gold amount outright rather than adding to
                                        // it.
                                        GlobalShare.LocalPlayer.Stats.Gold = goldvalue;
                                    }
                                    return;
                                case "level":
                                    int levelval = 0;
                                    if (!int.TryParse(strings[3], out levelval))
                                    {
                                        return;
                                    }

                                    // Only raises the level. For each level i from current+1 up to
                                    // the target it adds just enough experience to pass
                                    // GetXpForLevel(i) by one, measured after the previous step.
                                    // E.g. going from 2 to 4 with 120 experience and 150 needed
                                    // for level 3 adds 31, leaving 151, then repeats for level 4.
                                    // Targets at or below the current level do nothing.
                                    int currentLevel = GlobalShare.LocalPlayer.Stats.Level;
                                    if (levelval > currentLevel)
                                    {
                                        for (int i = currentLevel + 1; i <= levelval; i++)
                                        {
                                            int currentExp = GlobalShare.LocalPlayer.Stats.Experience;
                                            int nextLevelExp = (int)PlayerStats.GetXpForLevel((uint)i);
                                            int expNeeded = nextLevelExp - GlobalShare.LocalPlayer.Stats.Experience + 1;

                                            GlobalShare.LocalPlayer.AddExperience(expNeeded);
                                        }
                                    }
                                    return;
                            }
                            return;
                    }
                }
                else
                {
                    if (strings.Length > 2)
                    {
                        switch (strings[1])
                        {
                            case "godmode":
                                bool val = false;
                                // Checks run in order: any "0" or "off" turns godmode off, then
                                // any "1" or "on" turns it on, then true/false parsing. So "set
                                // godmode 10" turns it off, because it contains a 0.
                                if (strings[2].Contains("0") || strings[2].ToLower().Contains("off"))
                                {
                                    GlobalShare.Godmode = false;
                                }
                                else if (strings[2].Contains("1") || strings[2].ToLower().Contains("on"))
                                {
                                    GlobalShare.Godmode = true;
                                }
                                else if (bool.TryParse(strings[2], out val))
                                {
                                    GlobalShare.Godmode = val;
                                }
                                return;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// "list scripts" prints the current room template's script objects that have triggers;
        /// "list wv" prints every world variable as id: value; "list items" prints each item ID
        /// from Database.Items. Any other argument prints nothing.
        /// </summary>
        private void cmd_list(string[] obj)
        {
            if (obj != null && obj.Length > 1)
            {
                switch (obj[1])
                {
                    case "scripts":
                        if (GlobalShare.World.CurrentRoom.Template.ScriptObjects != null)
                        {
                            bool showTag;
                            foreach (ScriptObject scriptObject in GlobalShare.World.CurrentRoom.Template.ScriptObjects)
                            {
                                if (scriptObject.Triggers.Count > 0)
                                {
                                    showTag = true;
                                    foreach (ScriptEvent scriptEvent in scriptObject.Triggers)
                                    {
                                        // Each trigger prints an ObjectType:ObjectId header, then
                                        // its name indented 6 spaces, its conditions at 10 and
                                        // their actions at 14.
                                        if (showTag)
                                        {
                                            AddOutputToLog(string.Format("{0}:{1}", scriptEvent.ObjectType, scriptEvent.ObjectId));
                                            scriptEvent.ToString();
                                        }
                                        AddOutputToLog(string.Format("      {0}", scriptEvent.Name));
                                        foreach (ScriptConditions conditions in scriptEvent.Conditions)
                                        {
                                            AddOutputToLog(string.Format("          {0}", conditions.Name));
                                            foreach (ScriptAction action in conditions.Actions)
                                            {
                                                AddOutputToLog(string.Format("              {0}", action.Name));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break; 
                    case "wv":
                        if (GlobalShare.WorldSaveState != null)
                        {
                            foreach (string varilbeId in GlobalShare.WorldSaveState.Variables.Keys)
                            {
                                AddOutputToLog(string.Format("{0}:  {1}", varilbeId, GlobalShare.WorldSaveState.Variables[varilbeId]));
                            }
                        }
                        break;
                    case "items":
                        foreach (Item item in Database.Items)
                        {
                            AddOutputToLog(item.ID);
                        }
                        break;
                }
            }
        }

        #region EAT INPUT
        /// <summary>
        /// NOTE, this can be disabled in case we want the console to have an input processor
        /// </summary>
        public override void UpdateKeyboardState(Microsoft.Xna.Framework.Input.KeyboardState state)
        {
            // The base update runs first so the console still sees this frame's keys. While the
            // console is active the shared InputState then gets an empty KeyboardState, so code
            // reading it afterwards sees no keys pressed.
            base.UpdateKeyboardState(state);
            if (Active)
            {
                GlobalShare.InputState.CurrentKeyboardState = new Microsoft.Xna.Framework.Input.KeyboardState();
            }
        }
        #endregion



        /// <summary>
        /// Overwrites the newest log entry in place; with an empty log it does nothing.
        /// </summary>
        public void UpdateLastLine(string s)
        {
            if (m_log.Count > 0)
            {
                m_log[m_log.Count - 1] = s;
            }
        }
    }



    /// <summary>
    /// Routes text written through a TextWriter into the console log, one log entry per line.
    /// </summary>
    public class TextBoxOutputter : TextWriter
    {

        /// <summary>
        /// The console whose log receives each finished line.
        /// </summary>
        ConsoleCommands consoleCommand;
        /// <summary>
        /// Holds the characters of the current unfinished line.
        /// </summary>
        StringBuilder builder = new StringBuilder();


        public TextBoxOutputter(ConsoleCommands output)
        {
            consoleCommand = output;
        }

        /// <summary>
        /// Characters accumulate until a '\r' or '\n', which emits the buffer as one log line and
        /// clears it. Empty lines are dropped, so writing "ok\r\n" logs "ok" at the '\r' and skips
        /// the '\n'. Text without a trailing newline stays buffered. TextWriter's default string
        /// and array writes fall back to Write(char), so this override sees all of that text.
        /// </summary>
        public override void Write(char value)
        {
            base.Write(value);
            bool isNewLine = value == '\r' || value == '\n';
            if (isNewLine)
            {
                if (builder.Length > 0)
                {
                    consoleCommand.AddOutputToLog(builder.ToString());
                    builder.Clear();
                }

            }
            else
            {
                builder.Append(value);
            }
        }

        // Return a UTF8 Encoding since that's what we're dealing with here.
        public override Encoding Encoding { get { return System.Text.Encoding.UTF8; } }


    }
}
