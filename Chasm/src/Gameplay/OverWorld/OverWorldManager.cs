/*
 * Builds, saves and restores the game's over-world: room instances grouped by area and dungeon,
 * plus the random content placed in them. BuildWorld either reads a saved byte stream through
 * LoadBeta, or runs LoadTemplates and then CreateInstances, which repeats GenerateInstance until
 * no dungeon definition fails. GenerateInstance places the fixed rooms, grows dungeons through
 * BuildDungeon and BuildTags, then wires up spawn points, secrets, transitions, puzzle variables,
 * crates, treasure, shops, bestiary and starting gear. Generation shares scratch state across
 * calls (_genConfig, _nameToId, tagWraps, rooms and the template count map) and sets
 * RoomDefinitions and RoomTransitionTagsRev2 to null when it finishes, so another generation needs
 * fresh definitions and a call to ResetCollections. The explored-screen methods read and write the
 * global save state to reveal the map and work out completion figures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using welsalor.common;
using welsalor.common.Scripting;
using Chasm.Gameplay.Props;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;
using welsalor.common.Linq;
using System.Threading;
using System.Globalization;
using welsalor.common.Lists;
using Chasm.UpdateSystems;


namespace Chasm.Gameplay.OverWorld
{
    public class OverWorldManager
    {
        /// <summary>
        /// Save-state variable name for the id taken from DungeonGenerator at the end of
        /// generation; GetSavedId reads it and decrements it.
        /// </summary>
        const string dungenIdSaveKey = "DungeonGenUniqueId";

        /// <summary>
        /// Editor room definitions keyed by definition id, filled by Load from the over-world file.
        /// They are the input to generation. GenerateInstance sets this field to null at its end,
        /// but not on the early return for a failed dungeon, so CreateInstances can retry with the
        /// same definitions.
        /// </summary>
        public Dictionary<int, RoomDefinition> RoomDefinitions = new Dictionary<int, RoomDefinition>();

        /// <summary>
        /// Live rooms keyed by id. Fixed rooms from definitions, generated dungeon rooms, end-cap
        /// side rooms and transition rooms all land here. The JsonIgnore attribute keeps it out of
        /// JSON serialization; Save and LoadBeta persist it in binary form instead.
        /// </summary>
        [JsonIgnore]
        public Dictionary<int, RoomInstance> RoomInstances = new Dictionary<int, RoomInstance>();
        /// <summary>
        /// Loaded templates keyed by template id. LoadTemplates, BuildTags, BuildWorldTagVariations
        /// and CreateRoomInstance add to it. BuildDungeon and CreateInstance index it directly, so
        /// a template must be registered before any definition that uses it is instantiated.
        /// </summary>
        [JsonIgnore]
        public Dictionary<int, RoomTemplate> RoomTemplates = new Dictionary<int, RoomTemplate>();

        /// <summary>
        /// Maps a trimmed, lower-cased room name to its template id, so BuildTags and
        /// CreateRoomInstance reuse a template already in RoomTemplates instead of loading it
        /// again. Entries are added with Dictionary.Add, which throws on a repeated name.
        /// </summary>
        [JsonIgnore]
        private Dictionary<string, int> _nameToId = new Dictionary<string, int>();

        /// <summary>
        /// Transition rooms keyed by the id AddTransition derives from a pair of room ids. The same
        /// instances also sit in RoomInstances, which is why LoadBeta can rebuild this map from the
        /// saved keys alone.
        /// </summary>
        [JsonIgnore]
        public Dictionary<int, RoomInstance> RoomTransitions = new Dictionary<int, RoomInstance>();

        /// <summary>
        /// Read from the over-world file. Each Point holds two room ids in X and Y, mapped to the
        /// tags from which a transition room is picked. GenerateInstance consumes it and then sets
        /// it to null; Save doesn't write it.
        /// </summary>
        public Dictionary<Point, List<string>> RoomTransitionTagsRev2 = new Dictionary<Point, List<string>>();

        /// <summary>
        /// Share of explorable screens seen, from 0 to 1, updated by RefreshExploreValue.
        /// </summary>
        [JsonIgnore]
        public float ExploredP { get; set; }
        //Cached explored number, resets
        public int Explored { get; set; }

        /// <summary>
        /// Added to every instance's scaled editor position in CreateInstance, shifting map
        /// coordinates by 30 on both axes.
        /// </summary>
        private int offset = 30;

        /// <summary>
        /// Per-dungeon working set for BuildDungeon. It is Reset with each dungeon definition, set
        /// to null after generation, and made again only by ResetCollections.
        /// </summary>
        private DungeonGenConfig _genConfig = new DungeonGenConfig();

        /// <summary>
        /// Start-of-game settings read from the over-world file: variable presets, player level,
        /// gold, inventory, equipped gear and the world tag variation rules, all applied during
        /// GenerateInstance.
        /// </summary>
        public WorldSettings WorldSettings = new WorldSettings();
        /// <summary>
        /// Area name to Area. An Area maps a dungeon id to a Dungeon, and each Dungeon enumerates
        /// its RoomInstances. It is built during generation or LoadBeta and walked by Save,
        /// RevealOutPost and the secret and special-drop passes.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, Area> Areas;
        /// <summary>
        /// Room the player starts in. CreateInstance sets it from the definition flags,
        /// GenerateInstance falls back to the first instance, and LoadBeta takes it from the saved
        /// current room.
        /// </summary>
        [JsonIgnore]
        public RoomInstance StartingRoom;

        /// <summary>
        /// The two transition end rooms are created together when transition tags exist. Save
        /// writes the right end whenever the left one is set. LoadBeta always creates both, but
        /// reads them only when the saved flag is true.
        /// </summary>
        [JsonIgnore]
        public RoomInstance TransitionLeftEnd;
        [JsonIgnore]
        public RoomInstance TransitionRightEnd;

        [JsonIgnore]
        public RoomInstance TransitionVertLeftBotEnd;
        [JsonIgnore]
        public RoomInstance TransitionVertRightTopEnd;
        [JsonIgnore]
        public RoomInstance TransitionVertLeftTopEnd;
        [JsonIgnore]
        public RoomInstance TransitionVertRightBotEnd;

        [JsonIgnore]
        public Vector2 CenterPoint;
        /// <summary>
        /// Invoked, when set, once all dungeons are built and before the report early return, so
        /// listeners see the instances even on a report run.
        /// </summary>
        public Action InstancesCreated;
        /// <summary>
        /// Builds the world either inline or through AsyncOperationManager, and runs
        /// ResetCollections first on the calling thread in both paths. The callback runs after a
        /// successful build. On the queued path, a failure is rethrown when a debugger is attached;
        /// otherwise it is passed to the platform handler and the game is told to exit.
        /// </summary>
        public void BuildWorld(bool loadSaveData, bool usethread, Action callback, Action<string, int> progress)
        {
            ResetCollections();

            if (usethread)
            {
                Console.WriteLine("Using Thread");

                // Completion handler for the queued path: it checks the result, then collects
                // garbage and calls back. The callback is reached only when the exception is not
                // rethrown.
                Action<GenericResult> completed = (res) =>
                 {
                     Console.WriteLine("Thread Finished");
                     if (res.Failed)
                     {
                         Exception ex = res.Ex;

                         if (Debugger.IsAttached)
                         {
                             throw ex;
                         }
                         else
                         {
                             ChasmGame.Platform.UnhandledException(ex);
                             GlobalShare.Game.Exit();
                         }
                     }

                     GC.Collect();
                     callback();
                 };

                // Runs BuildWorldWork with the same arguments as the inline path. The thread
                // culture is set before any generation code does case conversion on room names.
                Action work = () =>
                {
                    Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;//Fixing issue where tolower/toupper failed on turkish language
                    BuildWorldWork(loadSaveData, progress);
                };
                Console.WriteLine("Running Build Thread");
                AsyncOperationManager.Use.AddPending(work, completed);
            }
            else
            {
                Console.WriteLine("No Thread");
                BuildWorldWork(loadSaveData, progress);
                GC.Collect();
                callback();
            }
        }

        /// <summary>
        /// Does the actual build. With loadSaveData it restores rooms from the saved byte array;
        /// otherwise it generates a new world. Both branches store a fresh crate count in the save
        /// state, and both end by recording the maximum explorable screen count.
        /// </summary>
        protected virtual void BuildWorldWork(bool loadSaveData, Action<string, int> progress)
        {
            DateTime a = DateTime.Now;

            SoundHelper.PreLoadSounds();

            GlobalShare.World.SpawnManager.LoadEnemies();

            if (loadSaveData)
            {
                // The saved over-world bytes are read back in the order Save wrote them.
                using (var ms = new MemoryStream(GlobalShare.WorldSaveState.OverWorldSaveState))
                using (var br = new BinaryReader(ms))
                {
                    LoadBeta(br, progress);
                }
                //Reload Crates, Because of any beta crate speedups etc
                var c = GetCrateCount();

                Console.WriteLine("Gen Build:" + GlobalShare.WorldSaveState.GameBuildVersion);

                GlobalShare.WorldSaveState.CrateCount = c;
                // Dropping the byte array after a successful read means a second load from the
                // same save state would find nothing to read.
                GlobalShare.WorldSaveState.OverWorldSaveState = null;
            }
            else
            {
                // Templates must be loaded before CreateInstances, because instance creation
                // indexes RoomTemplates by each definition's template id.
                LoadTemplates();

                CreateInstances(progress);

                GlobalShare.WorldSaveState.CrateCount = GetCrateCount();
                // Stamping a build version here keeps FlipFix from acting on newly generated
                // worlds, since FlipFix only runs when the version is blank.
                GlobalShare.WorldSaveState.GameBuildVersion = "1.031";
            }

            // Replacing the loader's template dictionary with an empty one drops the templates
            // held there, so later LoadRoomTemplate calls start from an empty cache.
            Loader.Templates = new Dictionary<string, RoomTemplate>();
            Console.WriteLine("total Time:" + DateTime.Now.Subtract(a).TotalSeconds + " Seconds");
            GlobalShare.WorldSaveState.MaxScreensExplored = GetMaxScreensExplored();
        }

        /// <summary>
        /// Grants the pu_flip item on saves whose GameBuildVersion is blank and that lack the
        /// pu_flip flag. It does so only when a temple_hub room's left door 3 leads to an existing
        /// room built from temple_teleporter_left. The break stops the search after the first
        /// grant.
        /// </summary>
        public void FlipFix()
        {
            if (string.IsNullOrWhiteSpace(GlobalShare.WorldSaveState.GameBuildVersion))
            {
                if (!GlobalShare.WorldSaveState.GetBoolValue("pu_flip"))
                {
                    //Check for upgrader 
                    foreach (var i in RoomInstances.Values)
                    {
                        if (i.Template.Name == "temple_hub")
                        {
                            if (i.LeftDoors.ContainsKey(3))
                            {
                                var link = i.LeftDoors[3];
                                // -1 marks an unconnected door everywhere in this class.
                                if (link.DestinationRoomId != -1)
                                {
                                    if (RoomInstances.ContainsKey(link.DestinationRoomId))
                                    {
                                        var upgraderInstance = RoomInstances[link.DestinationRoomId];
                                        if (upgraderInstance.Template.Name == "temple_teleporter_left")
                                        {
                                            GlobalShare.LocalPlayer.AddItem(Database.GetItem("pu_flip"));
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clears per-world state before a build. RoomDefinitions is left alone because it is the
        /// generation input. DungeonGenerator and the global enemy counter are reset too. This must
        /// run before a second generation, because GenerateInstance leaves _genConfig null and
        /// BuildDungeon needs it.
        /// </summary>
        public void ResetCollections()
        {
            RoomInstance.EnemyCountGlobal.Clear();
            RoomTemplates = new Dictionary<int, RoomTemplate>();
            RoomInstances = new Dictionary<int, RoomInstance>();
            _genConfig = new DungeonGenConfig();
            Areas = new Dictionary<string, Area>();
            _nameToId = new Dictionary<string, int>();
            DungeonGenerator.Reset(false);
        }
        //Process A
        public void LoadTemplates(bool IgnoreDisabled = true)
        {
            // Loads one template per distinct template id among the enabled fixed-room
            // definitions. Dungeon-type definitions are skipped because their rooms come from tags
            // in BuildDungeon. Definitions that share a template id load it once. Two different
            // template ids whose names match after trimming and lower-casing make _nameToId.Add
            // throw.
            Console.WriteLine("Load Templates");
            var a = DateTime.Now;

            foreach (var i in RoomDefinitions.Values)
            {
                if (IgnoreDisabled && i.IsDisabled)
                {
                    continue;
                }
                if (i.RoomDefinitionType == RoomDefinitionType.Dungeon)
                {
                    continue;
                }

                if (RoomTemplates.ContainsKey(i.RoomTemplateId))
                {
                    continue;
                }

                var load = Loader.LoadRoomTemplate(i.RoomName);
                RoomTemplates.Add(i.RoomTemplateId, load);
                _nameToId.Add(i.RoomName.Trim().ToLower(), i.RoomTemplateId);
            }

            var ts = DateTime.Now.Subtract(a);
            Console.WriteLine("Complete_" + ts.TotalSeconds + " Sec");
        }
        /// <summary>
        /// Deactivates every room instance; the collections themselves are kept.
        /// </summary>
        public void CleanUp()
        {
            foreach (var r in RoomInstances)
            {
                r.Value.Deactivate();
            }
        }

        /// <summary>
        /// Repeats whole-world generation until GenerateInstance reports no failed dungeon
        /// definition, with no limit on attempts. GenerateInstance clears RoomInstances and Areas
        /// at its start, and a failed run returns before RoomDefinitions is set to null, so each
        /// attempt starts again from the same definitions.
        /// </summary>
        public void CreateInstances(Action<string, int> progress)
        {
            //PUC: Could do into work theard if I use non-random data for the save state
            while (true)
            {
                Console.WriteLine("Building World");

                var genResult = GenerateInstance(false, progress);
                if (genResult.FailedDefinition == null)
                    break;
                // Collecting and waiting for finalizers between attempts frees the discarded
                // attempt's rooms before the next attempt allocates its own.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Generates the world from RoomDefinitions. Fixed rooms are instantiated first, then each
        /// dungeon is grown with progress 0 to 50; a failed dungeon returns at once with
        /// FailedDefinition set. With isReport the method stops after dungeon building. Otherwise
        /// it fills in spawn points, areas, secret links, transitions, puzzle variables, crates,
        /// treasure, shops and gear, reports 50 to 100, and finally releases RoomDefinitions.
        /// </summary>
        public GenerationResults GenerateInstance(bool isReport, Action<string, int> progress)
        {
            var GeneraionResult = new GenerationResults();
            // Clearing here lets CreateInstances call this again after a failed attempt without
            // leftover rooms; the RoomInstances.ContainsKey checks below rely on it.
            RoomInstances.Clear();

            if (this.Areas == null)
            {
                this.Areas = new Dictionary<string, Area>();
            }

            Areas.Clear();

            DateTime startTime = DateTime.Now;

            // Template use counts shared by every BuildDungeon call in this run. After each
            // dungeon the map keeps only unique templates, so a unique room used by one dungeon is
            // refused by the next.
            var templateCount = new Dictionary<RoomTemplate, int>();

            List<RoomDefinition> roomDefinitionsOrdered = new List<RoomDefinition>();
            foreach (var d in RoomDefinitions.Values)
            {
                if (!d.IsDisabled)
                {
                    roomDefinitionsOrdered.Add(d);
                }
            }

            // The shuffle supplies the random order for definitions the sort below ranks as equal.
            // List.Sort is not stable, so that order is not guaranteed to come through untouched.
            roomDefinitionsOrdered.Shuffle();

            // Area prefixes whose position sets the dungeon order. The loop scans from the end, so
            // the later, longer prefix "ma" wins over "m": "Magma" gets 7 and "Mines" gets 3. An
            // area starting with "c" matches the entry at 4 before reaching the one at 2.
            var areaFirstLetter = new List<string>() {"k","g","c","m","c","t","o","ma"};
            // Returns the area's index in areaFirstLetter. It returns 0 when the definition has no
            // area or no prefix matches, which ranks it with the first group.
            Func<RoomDefinition, int> sortByAreaIndex = (x) =>
            {
                //No Area, highest priority
                var area = x.Area;
                if (area == null)
                    return 0;

                for (var i =areaFirstLetter.Count - 1; i >=0; i--)
                {
                    if (area.StartsWith(areaFirstLetter[i], StringComparison.CurrentCultureIgnoreCase))
                    {
                        return i;
                    }
                }

                return 0;
            };

            //Sort to match place in list
            roomDefinitionsOrdered.Sort(delegate (RoomDefinition a, RoomDefinition b)
            {
                // Puts dungeon definitions ahead of all others, then orders dungeons by area index
                // and, within an area, by editor X and then Y. Two non-dungeon definitions compare
                // equal. Example: two "Mines" dungeons at editor (100,0) and (50,20) sort with the
                // one at X 50 first.
                if (a == b)
                    return 0;

                if (a.RoomDefinitionType != RoomDefinitionType.Dungeon && b.RoomDefinitionType != RoomDefinitionType.Dungeon)
                    return 0;

                if (a.RoomDefinitionType == RoomDefinitionType.Dungeon && b.RoomDefinitionType != RoomDefinitionType.Dungeon)
                {
                    return -1;
                }
                if (b.RoomDefinitionType == RoomDefinitionType.Dungeon && a.RoomDefinitionType != RoomDefinitionType.Dungeon)
                {
                    return 1;
                }

                //Area allocation
                var areaIndexA = sortByAreaIndex(a);
                var areaIndexB = sortByAreaIndex(b);

                var areaCom = areaIndexA.CompareTo(areaIndexB);
                if (areaCom == 0)
                {
                    var rxCom = a.EditorLocation.X.CompareTo(b.EditorLocation.X);
                    if (rxCom != 0) return rxCom;
                    return a.EditorLocation.Y.CompareTo(b.EditorLocation.Y);
                }
                else
                {
                    return areaCom;
                }
            });

            //Lock placement
            foreach (var r in roomDefinitionsOrdered)
            {
                // Locked definitions get instances before the rest. RoomTemplates[...] throws for
                // a definition whose template LoadTemplates skipped, such as a dungeon-type
                // definition.
                if (r.IsLocked)
                {
                    var template = RoomTemplates[r.RoomTemplateId];
                    CreateInstance(r, template);
                }
            }

            int totalCount = 0;

            // Creates the remaining fixed rooms and counts the dungeon definitions; totalCount is
            // only used to scale progress in the dungeon loop.
            foreach (var r in roomDefinitionsOrdered)
            {
                if (r.RoomDefinitionType != RoomDefinitionType.Dungeon)
                {
                    //Create instances & Assign links
                    if (!RoomInstances.ContainsKey(r.Id))
                    {
                        var template = RoomTemplates[r.RoomTemplateId];
                        CreateInstance(r, template);
                    }
                }
                else
                {
                    totalCount++;
                }
            }
            // Rooms reached through a hub's custom doors are flagged as hub connectors. Doors
            // whose destination has no instance yet are passed over, because dungeon rooms don't
            // exist until the next loop.
            foreach (var inst in RoomInstances.Values)
            {
                if (!inst.IsHub)
                {
                    continue;
                }

                foreach (var cust in inst.CustomDoors.Values)
                {
                    if (cust.DestinationRoomId != -1 && RoomInstances.ContainsKey(cust.DestinationRoomId))
                    {
                        var endInst = RoomInstances[cust.DestinationRoomId];
                        endInst.AddFlag(RoomFlags.HubConnector);
                    }
                }
            }
            GC.Collect();

            // Must run before the dungeon loop, because BuildDungeon reads
            // _worldDungeonTagVariations by dungeon definition id.
            BuildWorldTagVariations();

            int loadingPercentage = 1;
            foreach (var r in roomDefinitionsOrdered)
            {
                if (r.RoomDefinitionType == RoomDefinitionType.Dungeon)
                {
                    //Dungeons should never lock Right now
                    var set = BuildDungeon(r, templateCount, GeneraionResult.Settings);

                    // A null or empty set means this definition failed. The early return skips
                    // every later pass and leaves RoomDefinitions intact for the retry in
                    // CreateInstances.
                    if (set == null || set.Count == 0)
                    {
                        GeneraionResult.FailedDefinition = r;
                        return GeneraionResult;
                    }

                    // Dungeon flags go on every generated room. They also go on each room at the
                    // far end of the definition's left and right links that has exactly one door.
                    // Those destinations are looked up with the indexer, which relies on
                    // BuildDungeon having created them.
                    if (r.DungeonDefinition.Flags != null)
                    {
                        foreach (var flag in r.DungeonDefinition.Flags)
                        {
                            foreach (var inst in set)
                            {
                                SetDungeonFlag(inst, flag);
                            }

                            foreach (var link in r.LeftLinks)
                            {
                                if (link.DestinationRoomId != -1)
                                {
                                    var dest = RoomInstances[link.DestinationRoomId];
                                    if (dest.TotalDoors == 1)
                                    {
                                        SetDungeonFlag(dest, flag);
                                    }
                                }
                            }
                            foreach (var link in r.RightLinks)
                            {
                                if (link.DestinationRoomId != -1)
                                {
                                    var dest = RoomInstances[link.DestinationRoomId];
                                    if (dest.TotalDoors == 1)
                                    {
                                        SetDungeonFlag(dest, flag);
                                    }
                                }
                            }
                        }
                    }

                    // Generated rooms join RoomInstances only when their id is not already
                    // present, so a room CreateInstance already registered keeps its entry.
                    foreach (var inst in set)
                    {
                        if (!RoomInstances.ContainsKey(inst.Id))
                        {
                            RoomInstances.Add(inst.Id, inst);
                        }
                    }

                    // Registers a Dungeon under this definition's id in its area, creating the
                    // area if needed. The grouping loop after generation adds instances by each
                    // instance's DungeonId. ContainsKey throws if the definition has no area,
                    // since a null key is not allowed.
                    if (!Areas.ContainsKey(r.Area))
                    {
                        Areas.Add(r.Area, new Area());
                    }

                    if (!Areas[r.Area].ContainsKey(r.Id))
                    {
                        var dungeon = new Dungeon(this);
                        dungeon.NoSpecialDrops = r.DungeonDefinition.NoSpecialDrops;
                        Areas[r.Area].Add(r.Id, dungeon);
                    }

                    //Generation start = 45;
                    //World Start = 50;
                    //Initialize 80;
                    //Finish 100;
                    if (progress != null)
                    {
                        // Dungeon building covers 0 to 50 percent. Example: with 10 dungeon
                        // definitions, the third reports 3 / 10 × 50 = 15.
                        progress(Database.GetString("loading_creatingworld"), (int)((loadingPercentage / (float)totalCount) * 50));
                    }

                    loadingPercentage++;
                }
            }

            var generationTime = DateTime.Now;

            var d1 = generationTime.Subtract(startTime);
            Console.WriteLine("Generation Time:" + d1.TotalSeconds + " Seconds");

            if (InstancesCreated != null)
            {
                InstancesCreated();
            }

            // A report run stops here, after dungeon generation, before seeding, items or room
            // initialization.
            if (isReport)
            {
                return GeneraionResult;
            }

            // When no definition was flagged as the start, the first enumerated instance is used.
            // Dictionary enumeration order is not a documented guarantee.
            if (StartingRoom == null)
            {
                RoomInstance first = null;
                foreach (var v in RoomInstances.Values)
                {
                    first = v;
                    break;
                }
                StartingRoom = first;
            }
            // Groups every instance, fixed or generated, into Areas by area name and DungeonId,
            // creating missing areas and dungeons along the way.
            foreach (var v in RoomInstances.Values)
            {
                if (!Areas.ContainsKey(v.Area))
                {
                    Areas.Add(v.Area, new Area());
                }

                if (!Areas[v.Area].ContainsKey(v.DungeonId))
                {
                    Areas[v.Area].Add(v.DungeonId, new Dungeon(this));
                }
                Areas[v.Area][v.DungeonId].Add(v);
            }

            // Restarts the seeded random sequence from the save's seed, so the seeded draws that
            // follow start from the same state for a given seed.
            Utility.ResetSeed(GlobalShare.WorldSaveState.Seed);

            // Only settings whose value parses as an integer are written to the save state; the
            // rest are ignored.
            foreach (var i in WorldSettings.OWVariableSettings)
            {
                int value = 0;
                if (int.TryParse(i.Value, out value))
                {
                    GlobalShare.WorldSaveState.SetVarible(i.Variable, value);
                }
            }

            // Levels the player one level at a time. For each level from 1 to the target, the
            // missing experience is computed and one more point is added. Example: if
            // GetXpForLevel(2) were 100 and the player held 40, AddExperience would receive 61.
            // Targets of 1 or less are ignored, and the player is refilled afterwards.
            if (this.WorldSettings.PlayerLevel != null)
            {
                if (this.WorldSettings.PlayerLevel.Value > 1)
                {
                    for (int lvl = 1; lvl <= this.WorldSettings.PlayerLevel.Value; lvl++)
                    {

                        var remainingXp = (long)PlayerStats.GetXpForLevel((uint)lvl) - (long)GlobalShare.LocalPlayer.Stats.Experience;
                        GlobalShare.LocalPlayer.AddExperience((int)remainingXp + 1, false);
                    }
                    GlobalShare.LocalPlayer.Refill(true, true);
                }
            }

            // Gold from the settings replaces the player's gold only when it is above 1.
            if (this.WorldSettings.Gold != null)
            {
                if (this.WorldSettings.Gold.Value > 1)
                {
                    GlobalShare.LocalPlayer.Stats.Gold = this.WorldSettings.Gold.Value;
                }
            }


            foreach (var i in this.WorldSettings.InventoryItems)
            {
                GlobalShare.LocalPlayer.AddItem(Database.GetItem(i));
            }

            int linkCount = 0;
            //Set the spawnpoint of any locked connection
            foreach (var i in RoomInstances.Values)
            {
                // Doors are found by probing every index below the template height, so a door key
                // at or above Height never gets a spawn point here. A spawn point still at
                // Vector2.Zero counts as unset. Custom and secret doors get their spawn points in
                // CreateInstance and SetupSecretDoorConnection instead.
                for (int j = 0; j < i.Template.Height; j++)
                {
                    if (i.RightDoors.ContainsKey(j))
                    {
                        var door = i.RightDoors[j];
                        if (RoomInstances.ContainsKey(door.DestinationRoomId))
                        {
                            if (door.SpawnPoint == Vector2.Zero)
                            {
                                var dest = RoomInstances[door.DestinationRoomId];
                                // A right door enters its destination near the left edge. The
                                // search starts at x 32 and at a y equal to the destination door
                                // index times the screen height; with a screen height of 360, door
                                // 2 starts at y 720.
                                var point = GlobalShare.World.FindSpawn(dest, new Vector2(32, door.DestinationDoorId * GlobalShare.NativeResolution.Y), Direction.Down);
                                door.SpawnPoint = point.Value;
                                // Writing the door back keeps the new spawn point whether
                                // LinkDefinition is a struct or a class.
                                i.RightDoors[j] = door;
                                linkCount++;
                            }
                        }
                        else if (RoomDefinitions.ContainsKey(door.DestinationRoomId))
                        {
                            // A destination missing from RoomInstances is only logged. Nothing is
                            // printed when its definition exists but is disabled; every other case
                            // prints an error line.
                            if (!RoomDefinitions[door.DestinationRoomId].IsDisabled)
                            {
                                Console.WriteLine("Error: Missing Link, Room:" + door.DestinationRoomId);
                            }
                        }
                        else
                        {
                            Console.WriteLine("Error: Missing Link, Room:" + door.DestinationRoomId);
                        }
                    }
                }
                for (int j = 0; j < i.Template.Height; j++)
                {
                    if (i.LeftDoors.ContainsKey(j))
                    {
                        var door = i.LeftDoors[j];
                        if (door.SpawnPoint == Vector2.Zero)
                        {
                            if (RoomInstances.ContainsKey(door.DestinationRoomId))
                            {
                                var dest = RoomInstances[door.DestinationRoomId];

                                // A left door enters its destination near the right edge. The
                                // collision map width is multiplied by 16 and 24 is taken off, so
                                // a width of 40 starts the search at 616.
                                var w = dest.Template.CollisionMapWidth * 16;
                                var point = GlobalShare.World.FindSpawn(dest, new Vector2(w - 24, door.DestinationDoorId * GlobalShare.NativeResolution.Y), Direction.Down);
                                door.SpawnPoint = point.Value;
                                i.LeftDoors[j] = door;
                                linkCount++;
                            }
                            else if (RoomDefinitions.ContainsKey(door.DestinationRoomId))
                            {
                                if (!RoomDefinitions[door.DestinationRoomId].IsDisabled)
                                {
                                    Console.WriteLine("Error: Missing Link, Room:" + door.DestinationRoomId);
                                }
                            }
                            else
                            {
                                Console.WriteLine("Error: Missing Link, Room:" + door.DestinationRoomId);
                            }
                        }
                    }
                }
            }

            Console.WriteLine("Build Areas");
            // Initializes each Dungeon and lays out connections. It runs after every instance has
            // been grouped into Areas above.
            BuildAreas();

            //Create secret doors, Build secret connections
            var secretConnectedInstances = new List<RoomInstance>();
            // Secret candidates are rooms tagged "secret" or flagged Secret that have no custom
            // doors yet and whose constant template holds a GenericDoor. A secret_side room that
            // is not flagged Secret or backtrack is then paired with an unlinked, Secret-flagged
            // room in the same area that lacks that tag.
            var hasSecrets = new List<RoomInstance>();
            foreach (var a in Areas.Keys)
            {
                //Getting dungeon info
                var dlist = Areas[a].Values;
                foreach (var ds in dlist)
                {
                    foreach (var v in ds)
                    {
                        if (v.Template.Tags.Contains("secret") || v.ContainsFlag(RoomFlags.Secret))
                        {
                            //IF it has no custom links, and contains a auto door. it has to place one
                            if (v.CustomDoors.Count == 0 && v.Template.ConstantTemplate.GetFirstDerivedProp<GenericDoor>() != null)
                            {
                                hasSecrets.Add(v);
                            }
                        }
                    }
                }
            }
            // Shuffling keeps the pairing order from following area or dungeon order.
            hasSecrets.Shuffle();

            for (int i = 0; i < hasSecrets.Count; i++)
            {
                var secret = hasSecrets[i];

                //If not already linked
                if (secret.CustomDoors.Count != 0)
                {
                    continue;
                }

                //Only link the a, dont link link the b
                if (!secret.Template.Tags.Contains("secret_side"))
                {
                    continue;
                }

                if (secret.ContainsFlag(RoomFlags.Secret))
                {
                    continue;
                }

                if (secret.IsBacktrack)
                {
                    continue;
                }

                //find instance in the list that isn't itself
                var canLink = false;
                foreach (var inst in hasSecrets)
                {
                    if (inst == secret)
                        continue;

                    if (inst.Area != secret.Area)
                        continue;

                    //if linked or spawned, it wont' work
                    if (inst.CustomDoors.Count != 0)
                        continue;

                    //if link to, it wont' work
                    if (inst.Template.Tags.Contains("secret_side"))
                        continue;

                    if (!inst.ContainsFlag(RoomFlags.Secret))
                        continue;

                    // Once SetupSecretDoorConnection succeeds, both rooms have a custom door, so
                    // neither can be paired again later. A false result moves on to the next
                    // candidate.
                    canLink = SetupSecretDoorConnection(secret, inst);
                    if (canLink)
                    {
                        secretConnectedInstances.Add(secret);
                        break;
                    }
                }
            }

            //Set area string defintions after dungeon gen

            foreach (var i in RoomInstances.Values)
            {
                // A room tagged ban_l puts a boss banner in the room behind its first left door,
                // 24 left of and 47 above that door's spawn point. ban_r does the same through the
                // first right door, but always at x 24.
                if (i.Template.Tags.Contains("ban_l"))
                {
                    var first = i.LeftDoors.Values.FirstOrDefault();
                    var inst = RoomInstances[first.DestinationRoomId];
                    var p = new SaveableProp();
                    p.AtlasKey = "Prop/prop_bossbanner";
                    p.Position = new Vector2(first.SpawnPoint.X - 24, first.SpawnPoint.Y - 47);
                    p.IsAlive = true;
                    inst.RandomProps.Add(p);
                }
                else if (i.Template.Tags.Contains("ban_r"))
                {
                    var first = i.RightDoors.Values.FirstOrDefault();
                    var inst = RoomInstances[first.DestinationRoomId];
                    var p = new SaveableProp();
                    p.AtlasKey = "Prop/prop_bossbanner";
                    p.Position = new Vector2(24, first.SpawnPoint.Y - 47);
                    p.IsAlive = true;
                    inst.RandomProps.Add(p);
                }
                // Each door whose destination lies in another area records an AreaConnectionDef
                // with the side the door leaves from. A room with two doors into another area gets
                // two entries.
                foreach (var key in i.LeftDoors.Keys)
                {
                    var val = i.LeftDoors[key];
                    if (RoomInstances.ContainsKey(val.DestinationRoomId))
                    {
                        var dest = RoomInstances[val.DestinationRoomId];

                        if (dest.Area != i.Area)
                        {
                            i.AreaConnections.Add(new AreaConnectionDef() { Area = dest.Area, LinkSide = Direction.Left });
                        }
                    }
                }
                foreach (var key in i.RightDoors.Keys)
                {
                    var val = i.RightDoors[key];
                    if (RoomInstances.ContainsKey(val.DestinationRoomId))
                    {
                        var dest = RoomInstances[val.DestinationRoomId];
                        if (dest.Area != i.Area)
                        {
                            i.AreaConnections.Add(new AreaConnectionDef() { Area = dest.Area, LinkSide = Direction.Right });
                        }
                    }
                }
                foreach (var key in i.CustomDoors.Keys)
                {
                    var val = i.CustomDoors[key];
                    if (RoomInstances.ContainsKey(val.DestinationRoomId))
                    {
                        var dest = RoomInstances[val.DestinationRoomId];
                        if (dest.Area != i.Area)
                        {
                            // A custom door's side is taken from the room's other doors. Only
                            // right doors gives Left, only left doors gives Right, and any other
                            // mix, including none, gives Up.
                            Direction dir = Direction.Up;
                            if (i.RightDoors.Count > 0 && i.LeftDoors.Count == 0)
                            {
                                dir = Direction.Left;
                            }
                            else if (i.LeftDoors.Count > 0 && i.RightDoors.Count == 0)
                            {
                                dir = Direction.Right;
                            }
                            i.AreaConnections.Add(new AreaConnectionDef() { Area = dest.Area, LinkSide = dir });
                        }
                    }
                }
            }

            //Const trans are not set, because positions arent loaded
            if (RoomTransitionTagsRev2.Keys.Count > 0)
            {
                // The two transition end rooms take fresh ids from DungeonGenerator. Transitions
                // are added only for key pairs whose two room ids both exist as instances.
                TransitionLeftEnd = CreateRoomInstance("special_trans_left", DungeonGenerator.GetId());
                TransitionLeftEnd.IsRoomTransition = true;

                TransitionRightEnd = CreateRoomInstance("special_trans_right", DungeonGenerator.GetId());
                TransitionRightEnd.IsRoomTransition = true;
                RoomTransitions.Clear();

                foreach (var key in RoomTransitionTagsRev2.Keys)
                {
                    if (RoomInstances.ContainsKey(key.X) && RoomInstances.ContainsKey(key.Y))
                    {
                        AddTransition(key, RoomTransitionTagsRev2[key]);
                    }
                }
            }
            // Set to null once consumed; Save does not write it.
            RoomTransitionTagsRev2 = null;

            //Random keylock target & selected
            var cata_star_target = Utility.RandomBetweenSeq(2, 10);
            // Each catacomb lock stores a target every time. The selected value is redrawn until
            // it differs from the target, so the lock never starts solved. Selected is written
            // only while the saved value is still -1, so a selection already in the save is kept.
            GlobalShare.WorldSaveState.SetVarible("cata_star_target", cata_star_target);
            var cata_star_selected = cata_star_target;
            while (cata_star_selected == cata_star_target)
            {
                cata_star_selected = Utility.RandomBetweenSeq(1, 10);
            }
            if (GlobalShare.WorldSaveState.GetVarible("cata_star_selected") == -1)
            {
                GlobalShare.WorldSaveState.SetVarible("cata_star_selected", cata_star_selected);
            }

            var cata_cup_target = Utility.RandomBetweenSeq(2, 8);
            GlobalShare.WorldSaveState.SetVarible("cata_cup_target", cata_cup_target);
            var cata_cup_selected = cata_cup_target;
            while (cata_cup_selected == cata_cup_target)
            {
                cata_cup_selected = Utility.RandomBetweenSeq(1, 10);
            }
            if (GlobalShare.WorldSaveState.GetVarible("cata_cup_selected") == -1)
            {
                GlobalShare.WorldSaveState.SetVarible("cata_cup_selected", cata_cup_selected);
            }

            var cata_sword_target = Utility.RandomBetweenSeq(2, 9);
            GlobalShare.WorldSaveState.SetVarible("cata_sword_target", cata_sword_target);
            var cata_sword_selected = cata_sword_target;
            while (cata_sword_selected == cata_sword_target)
            {
                cata_sword_selected = Utility.RandomBetweenSeq(1, 10);
            }
            if (GlobalShare.WorldSaveState.GetVarible("cata_sword_selected") == -1)
            {
                GlobalShare.WorldSaveState.SetVarible("cata_sword_selected", cata_sword_selected);
            }

            // Icons 1, 2 and 3 are star, cup and sword. Each cata_lockhint_1, _2 or _3 room takes
            // one at random and removes it, so up to three such rooms get distinct icons. When one
            // icon remains, it is taken without a draw. The draw is used as a list index, so it
            // must stay below the remaining count.
            var remainingIcons = new List<int>() {1, 2, 3 };

            //Single Hint locks
            foreach (var kvp in RoomInstances)
            {
                if (kvp.Value.Template.Name == "cata_lockhint_1" || kvp.Value.Template.Name == "cata_lockhint_2" ||
                kvp.Value.Template.Name == "cata_lockhint_3")
                {
                    var index = 0;
                    if (remainingIcons.Count > 1)
                    {
                        index = Utility.RandomBetweenSeq(0, remainingIcons.Count);
                    }
                    switch (remainingIcons[index])
                    {
                        case 1:
                            {
                                //Star
                                var star = new ComboLockHintStar();
                                star.Position = new Vector2(48, 48);
                                star.LayerName = "BG";
                                kvp.Value.RandomProps.Add(star);
                            }
                            break;
                        case 2:
                            {
                                var cup = new ComboLockHintCup();
                                cup.Position = new Vector2(48, 48);
                                cup.LayerName = "BG";
                                kvp.Value.RandomProps.Add(cup);
                            }
                            break;
                        case 3:
                            {
                                //Sword
                                var sword = new ComboLockHintSword();
                                sword.Position = new Vector2(48, 48);
                                sword.LayerName = "BG";
                                kvp.Value.RandomProps.Add(sword);
                            }
                            break;
                    }
                    //if lockhint_1 flip
                    if (kvp.Value.Template.Name == "cata_lockhint_1")
                    {
                        // Flips the first random prop in the room.
                        kvp.Value.RandomProps[0].FlipTexture = true;
                    }
                    remainingIcons.RemoveAt(index);
                }
            }
            //BaseLockHint drawstuff
            foreach (var kvp in RoomInstances)
            {
                // The base hint room shows all three icons in a row 48 down, at x 112, 432 and
                // 752, in the order star, sword, cup.
                if (kvp.Value.Template.Name == "cata_lockhint")
                {
                    //star
                    var s = new ComboLockHintStar();
                    s.Position = new Vector2(112, 48);
                    s.LayerName = "BG";
                    kvp.Value.RandomProps.Add(s);
                    var sw = new ComboLockHintSword();
                    sw.Position = new Vector2(432, 48);
                    sw.LayerName = "BG";
                    kvp.Value.RandomProps.Add(sw);
                    var cup = new ComboLockHintCup();
                    cup.Position = new Vector2(752, 48);
                    cup.LayerName = "BG";
                    kvp.Value.RandomProps.Add(cup);
                }
            }
            // Six bell values are stored under keep_bell_0 to keep_bell_5, and the count is stored
            // as keep_bell_rings.
            var keep_bell_rings = 6;
            GlobalShare.WorldSaveState.SetVarible("keep_bell_rings", keep_bell_rings);

            var idinfo = "";
            for (int i = 0; i < keep_bell_rings; i++)
            {
                var val = Utility.RandomBetweenSeq(1, 5);
                GlobalShare.WorldSaveState.SetVarible("keep_bell_" + i, val);
                idinfo += " " + val;
            }

            //Temple Hub - Gate Combo
            var nums = new List<int>();
            // Draws until nine distinct values are collected, skipping repeats, then stores them
            // as temple_gatecombo_0 to temple_gatecombo_8.
            while (nums.Count < 9)
            {
                var random = Utility.RandomBetweenSeq(0, 25);
                if (!nums.Contains(random))
                {
                    nums.Add(random);
                }
            }

            for (int j = 0; j < nums.Count; j++)
            {
                GlobalShare.WorldSaveState.SetVarible("temple_gatecombo_" + j, nums[j]);
            }

            Console.WriteLine("Intializing Rooms");

            ChasmGame.Consoled.AddToLog("");
            //PC: Covers generated, outposts, dunegen 
            var genRooms = Extensions.ToList<RoomInstance>(RoomInstances.Values);
            // Rooms are initialized and spawned in id order rather than dictionary order, giving a
            // fixed sequence for a given set of ids. Every room finishes Intialize before
            // InitializeSpawnZoneCount and before any SpawnEnemies call.
            genRooms.Sort((RoomInstance a, RoomInstance b) =>
            {
                return a.Id.CompareTo(b.Id);
            });
            for (int i = 0; i < genRooms.Count; i++)
            {
                var value = genRooms[i];
                value.Intialize();
            }

            RoomInstance.InitializeSpawnZoneCount(genRooms);
            for (int i = 0; i < genRooms.Count; i++)
            {
                var room = genRooms[i];
                room.SpawnEnemies();
                // Enemy spawning covers 50 to 80 percent. Progress is called without a null check
                // here and below, so a non-report run needs a progress delegate.
                progress(Database.GetString("loading_initializingrooms"), 50 + (int)((i / (float)genRooms.Count) * 30));
            }

            var crates = new List<Crate>();

            //Setup Presets
            var dungeonPresetItems = new Dictionary<int, List<Item>>();
            // For each room, the crates from its template are tagged with the room's DungeonId and
            // filed per area in DungeonGenerator.Crates. Rooms whose behaviour implements
            // ICrateSpawn add preset items to a list per dungeon id; those items are given to that
            // dungeon's crates later.
            foreach (var instance in genRooms)
            {
                crates.Clear();
                instance.GetProps<Crate>(crates);

                if (instance.RoomBehavior is ICrateSpawn)
                {
                    int dId = instance.DungeonId;
                    if (!dungeonPresetItems.ContainsKey(dId))
                    {
                        dungeonPresetItems.Add(dId, new List<Item>());
                    }
                    var items = dungeonPresetItems[dId];

                    var spawn = (instance.RoomBehavior as ICrateSpawn);
                    spawn.GetCrateSpawnsList(items);
                }

                foreach (var crate in crates)
                {
                    if (!DungeonGenerator.Crates.ContainsKey(instance.Area))
                    {
                        DungeonGenerator.Crates.Add(instance.Area, new List<Crate>());
                    }

                    crate.SubSectionId = instance.DungeonId;
                    DungeonGenerator.Crates[instance.Area].Add(crate);
                    instance.CrateCount++;
                }

                // Extra crates go in free nooks of rooms that are not marked NoCrates, have fewer
                // than three crates and are larger than one screen. The loop breaks once the count
                // reaches 2. So a room with 0 crates gains two, a room with 1 gains one, and a
                // room with 2 still gains one, reaching 3. Nooks that collide with a prop are
                // skipped.
                if (!instance.Template.NoCrates)
                {
                    //Add crates to empty rooms
                    if (instance.CrateCount < 3)
                    {
                        if (instance.Template.Width > 1 || instance.Template.Height > 1)
                        {
                            var nooks = instance.FindNooks(3);
                            nooks.Shuffle();
                            for (int i = 0; i < nooks.Count; i++)
                            {
                                var nook = nooks[i];
                                if (instance.RectCollidesWithProp(nook, 64))
                                {
                                    continue;
                                }

                                // The crate sits 12 left of the nook's centre and 3 above its top
                                // edge.
                                var pos = new Vector2(nook.Center.X - 12, nook.Y - 3);
                                var crate = Crate.Create(instance, pos);

                                if (!DungeonGenerator.Crates.ContainsKey(instance.Area))
                                {
                                    DungeonGenerator.Crates.Add(instance.Area, new List<Crate>());
                                }
                                DungeonGenerator.Crates[instance.Area].Add(crate);
                                instance.CrateCount++;

                                if (instance.CrateCount >= 2)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            //For each secret side, place a shrine and crates
            hasSecrets.Shuffle();
            // amounts counts the secret_side rooms handled so far in each area. The switch picks
            // the shrine from the count before it is raised: 0 gives experience, 1 fortune, 2
            // protection. Only rooms whose raised count is 3 or less get a shrine, so a fourth
            // room, which selects Mana, receives none. Rooms flagged Secret get no shrine but
            // still use up a slot.
            var amounts = new DynDictionary<string, int>();
            foreach (var instance in hasSecrets)
            {
                //Only add to ones with secret_side
                if (!instance.Template.Tags.Contains("secret_side"))
                    continue;

                var area = instance.Area;
                var num = amounts[area];

                var connectType = ShrineType.ExperienceBuff;
                switch (num)
                {
                    case 0:
                        connectType = ShrineType.ExperienceBuff;
                        break;
                    case 1:
                        connectType = ShrineType.FortuneBuff;
                        break;
                    case 2:
                        connectType = ShrineType.Protection;
                        break;
                    case 3:
                        connectType = ShrineType.Mana;
                        break;
                }
                num++;
                amounts[area] = num;
                //Adding of spawns
                if (num <= 3)
                {
                    if (!instance.ContainsFlag(RoomFlags.Secret))
                    {
                        // The shrine goes at the floor position FindFloor returns for the
                        // template's player spawn point, with the next chest id from
                        // DungeonGenerator, and the room is flagged as having a shrine.
                        var p = Extensions.ToPoint(GlobalShare.World.FindFloor(instance, instance.Template.PlayerSpawnPoint, false));
                        var shrine = new Shrine(connectType, p.X, p.Y, DungeonGenerator.NextChestId);
                        shrine.IsAlive = true;
                        instance.AddFlag(RoomFlags.Shrine);
                        instance.RandomProps.Add(shrine);
                        instance.AddDrawItem(shrine, true);
                    }
                }

                //Adding crates and chests
                if (!DungeonGenerator.Crates.ContainsKey(instance.Area))
                {
                    DungeonGenerator.Crates.Add(instance.Area, new List<Crate>());
                }

                // These crates go into the area's crate list but do not raise the room's
                // CrateCount.
                var placingAmount = Utility.RandomBetweenSeq(1, 3);

                // Crates are centred on a point 16 left of and 18 above the floor below the spawn
                // point. The start x moves left by 28 times the count, halved, and each crate
                // steps 24 to the right. Example: two crates from x 200 start at 172 and sit at
                // 172 and 196.
                var position = Extensions.ToPoint(Extensions.Subtract(GlobalShare.World.FindFloor(instance, instance.Template.PlayerSpawnPoint, false), 16, 18));

                int itemx = position.X;

                int itemSizeW = 4;

                if (placingAmount > 0)
                {
                    itemx -= ((20 + (itemSizeW * 2)) * placingAmount) / 2;
                }

                for (int i = 0; i < placingAmount; i++)
                {
                    var placedCrate = Crate.Create(instance, new Vector2(itemx, position.Y));
                    DungeonGenerator.Crates[instance.Area].Add(placedCrate);
                    itemx += itemSizeW + 20;
                }
            }

            var dungenLockeditems = new List<Dungeon>();
            dungenLockeditems.Clear();

            // Each SpecialDrop prop in the five listed areas spawns one gem picked at random from
            // this list, with each prop drawing separately.
            var specialDrops_gems = new List<string>();
            specialDrops_gems.Add("gem_topaz");
            specialDrops_gems.Add("gem_ruby");
            specialDrops_gems.Add("gem_sapphire");
            specialDrops_gems.Add("gem_emerald");
            specialDrops_gems.Add("gem_diamond");

            var specialDrops = new List<SpecialDrop>();
            //Special Drops,
            List<string> availableAreas = new List<string>() { "Mines", "Catacombs", "Gardens", "Keep", "Temple" };
            foreach (var a in availableAreas)
            {
                if (Areas.ContainsKey(a))
                {
                    foreach (var d in Areas[a].Values)
                    {
                        foreach (var i in d)
                        {
                            specialDrops.Clear();
                            i.GetProps(specialDrops);

                            foreach (var s in specialDrops)
                            {
                                var drop = specialDrops_gems.Random();
                                s.SpawnItem(drop);
                            }
                        }
                    }
                }
            }

            //Secret Wall Hints
            foreach (var s in secretConnectedInstances)
            {
                // In each linked secret_side room, the first SecretWall is opened. It is made
                // non-collidable, removed from the collidables and recorded in the room's local
                // variables under the wall's key with an empty value. LocalVaribles.Add throws if
                // that key is already present.
                var wall = s.GetFirstProp<SecretWall>();
                if (wall != null)
                {
                    wall.IsCollidable = false;
                    s.LocalVaribles.Add(wall.GetKey(s), "");
                    s.Collidables.Remove(wall);
                }
            }

            var secret_walls = new Dictionary<string, List<KeyValuePair<RoomInstance, SecretWall>>>();
            // Reseeding here means the Random5050Seq draws below don't depend on how many seeded
            // draws came before.
            Utility.ResetSeed(GlobalShare.WorldSaveState.Seed);
            var secretcount = 0;
            genRooms.Shuffle();
            // Each room that is neither tagged secret_side nor flagged Secret contributes its
            // first SecretWall, grouped by area.
            foreach (var i in genRooms)
            {
                if (i.Template.Tags.Contains("secret_side"))
                {
                    continue;
                }

                if (i.ContainsFlag(RoomFlags.Secret))
                {
                    continue;
                }

                var w = i.GetFirstProp<SecretWall>();
                if (w != null)
                {
                    if (!secret_walls.ContainsKey(i.Area))
                    {
                        secret_walls.Add(i.Area, new List<KeyValuePair<RoomInstance, SecretWall>>());
                    }
                    secret_walls[i.Area].Add(new KeyValuePair<RoomInstance, SecretWall>(i, w));
                }
            }
            var count4area = 0;
            // In each area, the first two walls after a shuffle are opened and hide an elixir,
            // life or mana on a coin flip. The choice is stored in the room's local variables
            // under the wall key. Walls after the first two stay closed.
            foreach (var a in secret_walls.Keys)
            {
                secret_walls[a].Shuffle();
                count4area = 0;
                foreach (var v in secret_walls[a])
                {
                    var inst = v.Key;
                    var secretWall = v.Value;

                    if (count4area < 2)
                    {
                        var key = Utility.Random5050Seq() ? "elixir_life" : "elixir_mana";

                        inst.LocalVaribles.Add(secretWall.GetKey(inst), key);
                        secretWall.SpawnSecret(inst, key);
                        secretWall.IsCollidable = false;
                        inst.Collidables.Remove(secretWall);
                        secretcount++;
                        count4area++;
                    }
                }
            }

            var crateDrops = new List<Item>();
            var tempS = new List<TreasureDropDefinition>();

            // The first drop is armour or head at random. The option variables hold the other
            // kind, and the Acc variables hold the first kind again. Both option pairs get the
            // same values.
            var drop1type = Utility.RandomBetweenSeq(0, 2) == 0 ? ItemType.Armor : ItemType.Head;

            ItemType drop1option1;
            ItemType drop1option1Acc;
            ItemType drop1option2;
            ItemType drop1option2Acc;

            if (drop1type == ItemType.Armor)
            {
                drop1option1 = ItemType.Head;
                drop1option1Acc = ItemType.Armor;

                drop1option2 = ItemType.Head;
                drop1option2Acc = ItemType.Armor;
            }
            else
            {
                drop1option1 = ItemType.Armor;
                drop1option1Acc = ItemType.Head;

                drop1option2 = ItemType.Armor;
                drop1option2Acc = ItemType.Head;
            }

            // These weapon types use RandomBetween, not the seeded RandomBetweenSeq. drop4type and
            // drop5type are the complements of drop2type and drop3type, so across the groups both
            // one- and two-handed weapons appear, and both pole and whip.
            ItemType[] drop2type = new ItemType[] { Utility.RandomBetween(0, 2) == 0 ? ItemType.TwoHanded : ItemType.OneHanded };
            ItemType[] drop3type = new ItemType[] { Utility.RandomBetween(0, 2) == 0 ? ItemType.Pole : ItemType.Whip };
            ItemType[] drop4type = new ItemType[] { drop2type[0] == ItemType.TwoHanded ? ItemType.OneHanded : ItemType.TwoHanded };
            ItemType[] drop5type = new ItemType[] { drop3type[0] == ItemType.Pole ? ItemType.Whip : ItemType.Pole };
            ItemType[] drop6type = new ItemType[] { Utility.RandomBetween(0, 2) == 0 ? ItemType.Accessory : ItemType.Fist };

            // Entries are grouped by their leading number, 1 to 5, as the dungeon comments mark.
            // Every group gets a weapon type and an accessory. Group 1 also gets drop1type, and
            // groups 2 to 5 each get one head or armour option.
            tempS.Add(new TreasureDropDefinition(1, drop1type));

            //Dungeon 1
            tempS.Add(new TreasureDropDefinition(1, drop2type));
            tempS.Add(new TreasureDropDefinition(1, ItemType.Accessory));
            tempS.Add(new TreasureDropDefinition(2, drop1option1));
            //Dungeon 2
            tempS.Add(new TreasureDropDefinition(2, drop3type));
            tempS.Add(new TreasureDropDefinition(2, ItemType.Accessory));
            tempS.Add(new TreasureDropDefinition(3, drop1option1Acc));
            //Dungeon 3
            tempS.Add(new TreasureDropDefinition(3, drop4type));
            tempS.Add(new TreasureDropDefinition(3, ItemType.Accessory));
            tempS.Add(new TreasureDropDefinition(4, drop1option2));
            //Dungeon 4
            tempS.Add(new TreasureDropDefinition(4, drop5type));
            tempS.Add(new TreasureDropDefinition(4, ItemType.Accessory));
            tempS.Add(new TreasureDropDefinition(5, drop1option2Acc));
            //Dungeon 5
            tempS.Add(new TreasureDropDefinition(5, drop6type));
            tempS.Add(new TreasureDropDefinition(5, ItemType.Accessory));

            // Per-area item names passed to GenerateTreasure; rooms in areas without a list get
            // null. Gardens and Keep get extra names after their first block, and armor_mithril is
            // listed for both Magma and Temple.
            var _custom = new Dictionary<string, List<string>>();
            _custom.Add("Catacombs", new List<string>());
            _custom.Add("Gardens", new List<string>());
            _custom.Add("Keep", new List<string>());
            _custom.Add("Mines", new List<string>());
            _custom.Add("Temple", new List<string>());
            _custom.Add("Magma", new List<string>());

            _custom["Catacombs"].Add("rod_warclub");
            _custom["Catacombs"].Add("head_goggles");
            _custom["Catacombs"].Add("head_turban");
            _custom["Catacombs"].Add("whip_spine");
            _custom["Catacombs"].Add("sword_swift");
            _custom["Catacombs"].Add("accessory_hermitring");
            _custom["Catacombs"].Add("accessory_terrtalisman");
            _custom["Catacombs"].Add("fist_boxingglove");
            _custom["Catacombs"].Add("accessory_sacpendant");

            _custom["Gardens"].Add("accessory_medallionbelt");
            _custom["Gardens"].Add("whip_thorn");
            _custom["Gardens"].Add("accessory_featherwristlet");
            _custom["Gardens"].Add("accessory_martialbelt");
            _custom["Gardens"].Add("head_darkhelm");
            _custom["Gardens"].Add("head_foxmask");

            _custom["Keep"].Add("rod_handax");
            _custom["Keep"].Add("knife_emerald");
            _custom["Keep"].Add("accessory_jeweledring");
            _custom["Keep"].Add("sword_practice");
            _custom["Keep"].Add("head_goldhelm");
            _custom["Keep"].Add("sword_assassins");
            _custom["Keep"].Add("armor_dark");

            _custom["Gardens"].Add("accessory_firestone");
            _custom["Keep"].Add("armor_travelercape");
            _custom["Keep"].Add("twohanded_executionerax");
            _custom["Keep"].Add("accessory_dragonring");
            _custom["Gardens"].Add("armor_scale");

            _custom["Magma"].Add("whip_cat");
            _custom["Magma"].Add("armor_mithril");

            _custom["Mines"].Add("twohanded_club");
            _custom["Mines"].Add("armor_vest");
            _custom["Mines"].Add("pole_spear");

            _custom["Temple"].Add("armor_mithril");
            _custom["Temple"].Add("knife_ritual");
            _custom["Temple"].Add("pole_trident");
            _custom["Temple"].Add("rod_scepter");

            _custom["Temple"].Add("accessory_crystalbrooch");
            _custom["Temple"].Add("rod_crystal");
            var fragment_id = "elixir_life";

            // fragment_id is passed by reference, so one room's GenerateTreasure can change the
            // value the next room sees. crateDrops goes to every room's GenerateTreasure and then
            // to NPC.PickItems below.
            foreach (var i in RoomInstances)
            {
                i.Value.GenerateTreasure(tempS, crateDrops, ref fragment_id, _custom.ContainsKey(i.Value.Area) ? _custom[i.Value.Area] : null);
            }

            //Set Presets
            foreach (var cList in DungeonGenerator.Crates.Values)
            {
                // Preset items from ICrateSpawn behaviours go to the non-backtrack crates of the
                // same dungeon id, in list order, one item per crate. A dungeon's entry is removed
                // once empty, and the outer loop stops once no presets remain. Presets are set
                // before the area rewards, so PlaceItemInCrates then skips these crates.
                if (dungeonPresetItems.Count == 0)
                {
                    break;
                }

                foreach (var crate in cList)
                {
                    if (crate.IsBacktrack)
                        continue;

                    if (!dungeonPresetItems.ContainsKey(crate.SubSectionId))
                        continue;

                    if (dungeonPresetItems[crate.SubSectionId].Count <= 0)
                        continue;

                    var giveItem = dungeonPresetItems[crate.SubSectionId][0];
                    if (giveItem != null)
                    {
                        dungeonPresetItems[crate.SubSectionId].Remove(giveItem);
                        crate.DropType = CrateDropType.Predetermined;
                        crate.PreDeterminedDrop = giveItem;

                        if (dungeonPresetItems[crate.SubSectionId].Count == 0)
                        {
                            dungeonPresetItems.Remove(crate.SubSectionId);
                        }
                    }
                }
            }

            //Crate Reward Gen
            foreach (var area in DungeonGenerator.Crates.Keys)
            {
                // In each area the crates are shuffled and then filled in order. First come the
                // area's food, ores and scrolls. Then, outside Magma, three tokens and three of
                // the area's gem, which may land in backtrack crates. Last, the area's gold is
                // split across crates that still have no drop.
                var gold = 0;
                var gemKey = string.Empty;
                var cratesForDrop = DungeonGenerator.Crates[area];
                cratesForDrop.Shuffle();

                switch (area)
                {
                    case "Mines":
                        {
                            gold = 250;
                            gemKey = "gem_topaz";
                            PlaceItemInCrates("food_apple", 2, ref cratesForDrop, false);
                            PlaceItemInCrates("food_grapes", 1, ref cratesForDrop, false);
                            PlaceItemInCrates("ing_iron", 2, ref cratesForDrop, false);
                            PlaceItemInCrates("scroll_learn", 1, ref cratesForDrop, false);
                        }
                        break;
                    case "Catacombs":
                        {
                            gemKey = "gem_ruby";
                            PlaceItemInCrates("food_turkey", 2, ref cratesForDrop, false);
                            PlaceItemInCrates("food_bread", 1, ref cratesForDrop, false);
                            PlaceItemInCrates("ing_iron", 2, ref cratesForDrop, false);
                            PlaceItemInCrates("material_flour", 1, ref cratesForDrop, false);
                            PlaceItemInCrates("scroll_learn", 1, ref cratesForDrop, false);
                            PlaceItemInCrates("scroll_town", 1, ref cratesForDrop, false);
                        }
                        break;
                    case "Gardens":
                        {
                            gold = 750;
                            gemKey = "gem_sapphire";
                            PlaceItemInCrates("food_salmon", 2, ref cratesForDrop, false);
                            PlaceItemInCrates("food_pie", 1, ref cratesForDrop, false);
                            PlaceItemInCrates("ing_silver", 2, ref cratesForDrop, false);
                            PlaceItemInCrates("material_flour", 1, ref cratesForDrop, false);
                            PlaceItemInCrates("scroll_learn", 1, ref cratesForDrop, false);
                        }
                        break;
                    case "Keep":
                        {
                            gold = 1500;
                            gemKey = "gem_emerald";
                            PlaceItemInCrates("food_steak", 1, ref cratesForDrop, false);
                            PlaceItemInCrates("food_coffee", 1, ref cratesForDrop, false);
                            PlaceItemInCrates("food_venison", 1, ref cratesForDrop, false);
                            PlaceItemInCrates("material_flour", 1, ref cratesForDrop, false);
                            PlaceItemInCrates("ing_silver", 2, ref cratesForDrop, false);
                            PlaceItemInCrates("ing_gold", 1, ref cratesForDrop, false);
                            PlaceItemInCrates("scroll_learn", 1, ref cratesForDrop, false);
                            PlaceItemInCrates("scroll_town", 1, ref cratesForDrop, false);
                        }
                        break;
                    case "Temple":
                        {
                            gemKey = "gem_diamond";
                            gold = 2000;
                            PlaceItemInCrates("food_ham", 2, ref cratesForDrop, false);
                            PlaceItemInCrates("food_cheese", 1, ref cratesForDrop, false);
                            PlaceItemInCrates("ing_platinum", 1, ref cratesForDrop, false);
                            PlaceItemInCrates("ing_gold", 1, ref cratesForDrop, false);
                            PlaceItemInCrates("scroll_learn", 1, ref cratesForDrop, false);
                        }
                        break;
                    case "Magma":
                        {
                            gold = 2500;
                            PlaceItemInCrates("food_beefstew", 2, ref cratesForDrop, false);
                            PlaceItemInCrates("food_lambchop", 1, ref cratesForDrop, false);
                            PlaceItemInCrates("scroll_learn", 1, ref cratesForDrop, false);
                        }
                        break;
                    default:

                        break;
                }

                if (area != "Magma")
                {
                    PlaceItemInCrates("token", 3, ref cratesForDrop, true);
                    PlaceItemInCrates(gemKey, 3, ref cratesForDrop, true);
                }

                //Gold
                var nonPreCrates = 0;
                for (int i = 0; i < cratesForDrop.Count; i++)
                {
                    if (cratesForDrop[i].PreDeterminedDrop == null)
                    {
                        nonPreCrates++;
                    }
                }
                // Gold is divided by the crates still without a drop and turned into one bag size
                // for all of them: 50 or more per crate gives moneybag_50, 25 or more moneybag_25,
                // 10 or more moneybag_10, otherwise moneybag_5. Example: Mines with 250 gold and
                // 20 free crates gets 12 per crate and moneybag_10. Catacombs sets no gold, so its
                // free crates get moneybag_5.
                if (nonPreCrates > 0)
                {
                    //Fix Gold amount so there is only crates with preset drop
                    var goldDropPer = gold / nonPreCrates;
                    var key = "moneybag_5";
                    if (goldDropPer >= 50)
                    {
                        key = "moneybag_50";
                    }
                    else if (goldDropPer >= 25)
                    {
                        key = "moneybag_25";
                    }
                    else if (goldDropPer >= 10)
                    {
                        key = "moneybag_10";
                    }

                    for (int i = 0; i < cratesForDrop.Count; i++)
                    {
                        var instance = cratesForDrop[i];
                        if (instance.PreDeterminedDrop == null)
                        {
                            instance.DropType = CrateDropType.Predetermined;
                            instance.PreDeterminedDrop = Database.GetItem(key, false);
                        }
                    }
                }
            }
            // NPC stock is rebuilt from scratch. Every NPC among a room's generic props picks from
            // crateDrops, then the Innkeeper's tier 1 stock is registered.
            NPC.NPCInventory.Clear();
            foreach (var instance in RoomInstances)
            {
                if (instance.Value.GenericProps != null)
                {
                    for (int i = 0; i < instance.Value.GenericProps.Count; i++)
                    {
                        var npc = instance.Value.GenericProps[i] as NPC;
                        if (npc != null)
                        {
                            npc.PickItems(crateDrops);
                        }
                    }
                }
            }

            NPC.NPCShopTiers.Clear();
            NPC.AddNpcTeirInventory("Innkeeper", Tier.Tier1, "food_muffin", 3);
            NPC.AddNpcTeirInventory("Innkeeper", Tier.Tier1, "food_cupcake", 1);
            NPC.AddNpcTeirInventory("Innkeeper", Tier.Tier1, "food_eclair", 2);
            NPC.AddNpcTeirInventory("Innkeeper", Tier.Tier1, "food_tart", 1);
            NPC.AddNpcTeirInventory("Innkeeper", Tier.Tier1, "food_baguette", 3);
            NPC.AddNpcTeirInventory("Innkeeper", Tier.Tier1, "food_donut", 2);
            // Stores an id from DungeonGenerator in the save so GetSavedId can continue from it
            // after loading. DungeonGenerator.Reset(true) and clearing _genConfig close the
            // generation pass, so BuildDungeon can't run again until ResetCollections.
            var storeGenIdForSave = DungeonGenerator.GetId();
            GlobalShare.WorldSaveState.SetVarible(dungenIdSaveKey, storeGenIdForSave);

            DungeonGenerator.Reset(true);
            _genConfig = null;

            var seed = Utility.RandomBetweenSeq(0, 1000000);

            // Marks the Outpost area, or every area in god mode, as explored.
            RevealOutPost();

            // Outside demo mode, pre-unlocks bestiary entries for enemy types that have spawn info
            // but got no spawn in this world. Bosses, types with BestiaryUnlockMax of 1, the
            // listed types and types missing from EnemiesKilled are skipped. A Nymph unlock also
            // unlocks ThornPlant, which is otherwise skipped.
            if (!GlobalShare.DemoMode)
            {
                //If we are on finshed secret, exclude Wisp/gohost because its broke
                Action<Type> unlockType = (Type t) =>
                {
                    //If spawns generic props, can't unlock them without making a full bestiairy
                    EnemyCounter en = GlobalShare.WorldSaveState.EnemiesKilled[t];
                    // The counter is read, changed and written back, so the change is kept even if
                    // EnemyCounter is a value type.
                    en.Unlocked = true;
                    GlobalShare.WorldSaveState.EnemiesKilled[t] = en;
                };
                foreach (var t in Database.EnemyTypeList)
                {
                    if (!Database.EnemySpawnInfo.ContainsKey(t))
                        continue;

                    var spawnInfo = Database.EnemySpawnInfo[t];
                    if (spawnInfo.IsBoss)
                        continue;
                    if (spawnInfo.BestiaryUnlockMax == 1)
                        continue;

                    if (t == typeof(BigFly))
                        continue;
                    if (t == typeof(BigFlyPod))
                        continue;
                    if (t == typeof(ThornPlant))
                        continue;
                    if (t == typeof(Ghost))
                        continue;
                    if (t == typeof(GhostWorker))
                        continue;
                    if (t == typeof(VineCrawler))
                        continue;

                    if (RoomInstance.EnemyCount.ContainsKey(t) && RoomInstance.EnemyCount[t] > 0)
                        continue;

                    if (!GlobalShare.WorldSaveState.EnemiesKilled.ContainsKey(t))
                        continue;

                    if (t == typeof(Nymph))
                    {
                        unlockType(typeof(ThornPlant));
                    }
                    unlockType(t);
                }
            }

            //Reveal Gear
            if (!string.IsNullOrEmpty(WorldSettings.Head))
            {
                // Each gear name set in WorldSettings is equipped in its slot and added to the
                // matching owned list; an empty name leaves that slot as it is.
                GlobalShare.LocalPlayer.EQHead = Database.GetItem(WorldSettings.Head);
                GlobalShare.LocalPlayer.ItemsHead.Add(GlobalShare.LocalPlayer.EQHead);
            }
            if (!string.IsNullOrEmpty(WorldSettings.Armor))
            {
                GlobalShare.LocalPlayer.EQBody = Database.GetItem(WorldSettings.Armor);
                GlobalShare.LocalPlayer.ItemsBody.Add(GlobalShare.LocalPlayer.EQBody);
            }
            if (!string.IsNullOrEmpty(WorldSettings.LeftHand))
            {
                GlobalShare.LocalPlayer.WeaponHand = Database.GetItem(WorldSettings.LeftHand);
                GlobalShare.LocalPlayer.ItemsWeaponHand.Add(GlobalShare.LocalPlayer.WeaponHand);
            }
            if (!string.IsNullOrEmpty(WorldSettings.RightHand))
            {
                GlobalShare.LocalPlayer.ItemHand = Database.GetItem(WorldSettings.RightHand);
                GlobalShare.LocalPlayer.ItemsActiveHand.Add(GlobalShare.LocalPlayer.ItemHand);
            }
            if (!string.IsNullOrEmpty(WorldSettings.Accessory1))
            {
                GlobalShare.LocalPlayer.EQAcc1 = Database.GetItem(WorldSettings.Accessory1);
                GlobalShare.LocalPlayer.ItemsAccessories.Add(GlobalShare.LocalPlayer.EQAcc1);
            }
            if (!string.IsNullOrEmpty(WorldSettings.Accessory2))
            {
                GlobalShare.LocalPlayer.EQAcc2 = Database.GetItem(WorldSettings.Accessory2);
                GlobalShare.LocalPlayer.ItemsAccessories.Add(GlobalShare.LocalPlayer.EQAcc2);
            }

            // The final pass covers 80 to 100 percent: every room processes its flags and, unless
            // memory is low, loads its tile layers.
            var total = RoomInstances.Values.Count;
            int c = 0;
            foreach (var i in RoomInstances.Values)
            {
                c++;
                i.ProcessFlags();
                if (!GlobalShare.LowMemory)
                {
                    i.LoadLayers();
                }
                progress(Database.GetString("loading_loadingtiles"), 80 + (int)((c / (float)total) * 20));
            }
            //Yikes Memory
            RoomDefinitions = null;
            // RoomDefinitions is now null, so LoadTemplates or another generation on this manager
            // needs definitions supplied again.
            return GeneraionResult;
        }


        /// <summary>
        /// ConditionalAttribute keeps calls to this method only in builds that define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        void PrintEnemies()
        {
            var allEnemies = new List<Type>();
            foreach (var key in RoomInstance.EnemyCount.Keys)
            {
                allEnemies.Add(key);
            }

            //Print SpawnGroups
            foreach (var spawnOverKey in RoomInstance.EnemyWhitelist.Keys)
            {
                allEnemies.Clear();
                foreach (var prcnt in RoomInstance.EnemyWhitelist[spawnOverKey].Keys)
                {
                    foreach (var weight in RoomInstance.EnemyWhitelist[spawnOverKey][prcnt])
                    {
                        if (!allEnemies.Contains(weight.EnemyType))
                        {
                            allEnemies.Add(weight.EnemyType);
                        }
                    }
                }

                allEnemies.Sort((a, b) =>
                {
                    return a.Name.CompareTo(b.Name);
                });

                foreach (var e in allEnemies)
                {
                    int count = 0;
                    int rooms = 0;
                    if (RoomInstance.EnemyCount.ContainsKey(e))
                    {
                        count = RoomInstance.EnemyCount[e];
                    }
                    if (RoomInstance.SpawnPointCount.ContainsKey(e))
                    {
                        rooms = RoomInstance.SpawnPointCount[e];
                    }
                    var roomTotal = 0;
                    if (RoomInstance.SpawnPointRooms.ContainsKey(e))
                    {
                        roomTotal = RoomInstance.SpawnPointRooms[e].Count;
                    }
                }
            }
        }

        #region World Tag Variations
        //Tag variations are match based on the area for now,
        //Use this value to spawn area themed tag rooms, that have more to do with spawning usefull pickups
        Dictionary<int, List<WorldtagWrap>> _worldDungeonTagVariations = new Dictionary<int, List<WorldtagWrap>>();
        /// <summary>
        /// Wraps a template chosen for a world tag variation. IsEndCap is true when the template
        /// has exactly one door, and BuildDungeon then places it as an end cap rather than an
        /// interior room.
        /// </summary>
        private struct WorldtagWrap
        {
            public RoomTemplate template { get; set; }
            public bool IsEndCap { get; set; }
        }
        /// <summary>
        /// For each world tag variation, gathers the room names for its tags, shuffles the names
        /// and the dungeon ids, then deals names round-robin over the dungeon ids until MaxRooms is
        /// reached or the names run out. Example: with MaxRooms 3, dungeons A and B and five names,
        /// A gets the first and third names and B the second. Lists are keyed by the original
        /// dungeon definition id.
        /// </summary>
        void BuildWorldTagVariations()
        {
            _worldDungeonTagVariations.Clear();
            var possibleTags = new List<string>();
            foreach (var v in WorldSettings.WorldTagVariations)
            {
                possibleTags.Clear();
                foreach (var tag in v.Tags)
                {
                    possibleTags.AddRange(RoomManager.RoomManager1.RoomTags[tag]);
                }

                possibleTags.Shuffle();
                v.DungeonIds.Shuffle();

                var maxCount = v.MaxRooms;
                var i = 0;
                while (i < maxCount && i < possibleTags.Count)
                {
                    // With no dungeon ids the inner loop would never advance i, so the while loop
                    // breaks instead.
                    if (v.DungeonIds.Count == 0)
                    {
                        break;
                    }
                    foreach (var d in v.DungeonIds)
                    {
                        if (!_worldDungeonTagVariations.ContainsKey(d))
                        {
                            _worldDungeonTagVariations.Add(d, new List<WorldtagWrap>());
                        }

                        var key = possibleTags[i].Trim().ToLower();
                        var template = Loader.LoadRoomTemplate(key);

                        if (!RoomTemplates.ContainsKey(template.Id))
                        {
                            RoomTemplates.Add(template.Id, template);
                        }

                        var tag = new WorldtagWrap() { template = template };

                        tag.IsEndCap = template.TotalDoors == 1;

                        _worldDungeonTagVariations[d].Add(tag);
                        i++;
                        if (i >= maxCount)
                        {
                            break;
                        }
                        if (i >= possibleTags.Count)
                        {
                            break;
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Gives item to the first count crates in list order that have no predetermined drop yet,
        /// skipping backtrack crates unless includebacktrack is true. If too few crates qualify,
        /// fewer copies are placed without notice. Callers shuffle the list first, so the crates
        /// chosen vary.
        /// </summary>
        private void PlaceItemInCrates(string item, int count, ref List<Crate> crates, bool includebacktrack = true)
        {
            var placeCount = count;
            for (int i = 0; i < crates.Count; i++)
            {
                if (placeCount <= 0)
                {
                    break;
                }

                var crate = crates[i];
                if (crate.PreDeterminedDrop != null)
                {
                    continue;
                }

                if (crate.IsBacktrack)
                {
                    if (!includebacktrack)
                    {
                        continue;
                    }
                }

                crate.DropType = CrateDropType.Predetermined;
                crate.PreDeterminedDrop = Database.GetItem(item);
                placeCount--;
            }
        }

        /// <summary>
        /// Initializes every Dungeon with its own key, then builds connections area by area,
        /// clearing the shared lookup set for each area. Only the Temple area gets the layout pass
        /// below.
        /// </summary>
        private void BuildAreas()
        {
            foreach (var a in Areas.Keys)
            {
                var dlist = Areas[a];
                foreach (var key in dlist.Keys)
                {
                    var d = dlist[key];
                    d.Intialize(key);

                }
            }

            //Build Dungeon Connections
            var lookup = new HashSet<int>();

            //Area specific
            var dungeonConnections = new Dictionary<Dungeon, List<DungeonConnection>>();
            foreach (var a in Areas.Keys)
            {
                var dlist = Areas[a];
                lookup.Clear();
                foreach (var d in dlist.Values)
                {
                    d.BuildConnections(Areas[a], lookup, dungeonConnections);
                }

                var list = Areas[a].Values;

                // Temple layout starts from the dungeon nearest the corner made of the smallest X
                // and smallest Y among dungeon locations. recursiveAdd orders dungeons depth-first
                // from there, and any not reached are appended. Then each unlocked destination is
                // shifted by its connection vector until it no longer overlaps a dungeon already
                // marked positioned. Example: locations (10,5) and (3,9) give the corner (3,5).
                if (a == "Temple")
                {
                    int minX = int.MaxValue;
                    int minY = int.MaxValue;
                    var minDis = (float)int.MaxValue;
                    Dungeon start = null;
                    foreach (var d in list)
                    {
                        if (d.Location.X < minX) minX = (int)d.Location.X;
                        if (d.Location.Y < minY) minY = (int)d.Location.Y;
                    }

                    foreach (var d in list)
                    {
                        var ds = Extensions.Distance(d.Location, new Vector2((int)minX, (int)minY));
                        if (ds < minDis)
                        {
                            minDis = ds;
                            start = d;
                        }
                    }

                    var result = new List<Dungeon>();
                    var resultLookup = new HashSet<int>();
                    recursiveAdd(start, result, resultLookup, dungeonConnections);
                    foreach (var d in list)
                    {
                        if (!resultLookup.Contains(d.Id))
                        {
                            result.Add(d);
                        }
                    }

                    foreach(var i in result)
                    {
                        i.hasBeenPositioned = false;
                    }
                    resultLookup.Clear();
                    bool change = true;
                    while (change)
                    {
                        change = false;
                        foreach (var d in result)
                        {
                            // dungeonConnections needs an entry for every dungeon in result, or
                            // this indexer throws.
                            var connections = dungeonConnections[d];
                            foreach (var c in connections)
                            {
                                var dest = c.DungeonB;
                                if(!dest.IsLocked)
                                    if (!dest.hasBeenPositioned)
                                    {
                                        // Each retry adds the vector again, so a colliding dungeon
                                        // moves one vector step per pass until it fits. NaN
                                        // coordinates abort with an exception.
                                        dest.Location = new Vector2(dest.Location.X + c.Vector.X, dest.Location.Y + c.Vector.Y);
                                        if (Single.IsNaN(dest.Location.X) || Single.IsNaN(dest.Location.Y))
                                        {
                                            throw new Exception("Invalid number");
                                        }
                                        dest.hasBeenPositioned = !CollidesWith(dest, result);
                                        if (!dest.hasBeenPositioned)
                                        {
                                            change = true;
                                        }
                                    }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a dungeon flag onto a room. Dark and Backtrack set room properties, Secret ORs in
        /// the Secret room flag, and any other value is ignored.
        /// </summary>
        private void SetDungeonFlag(RoomInstance instance, DungeonFlags flag)
        {
            switch (flag)
            {
                case DungeonFlags.Dark:
                    instance.IsDark = true;
                    break;
                case DungeonFlags.Backtrack:
                    instance.IsBacktrack = true;
                    break;
                case DungeonFlags.Secret:
                    instance.RoomFlags = instance.RoomFlags | RoomFlags.Secret;
                    break;

            }
        }

        /// <summary>
        /// Tests d's bounds against every other dungeon already marked positioned. Unpositioned
        /// ones are ignored, so a dungeon checked while no others are positioned never collides.
        /// </summary>
        private bool CollidesWith(Dungeon d, IEnumerable<Dungeon> ds)
        {
            var bounds = d.Bounds;
            foreach (var dd in ds)
            {
                if (d == dd) continue;
                if (!dd.hasBeenPositioned) continue;

                if (Extensions.Collides(dd.Bounds, bounds))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Depth-first walk. It adds dungeon if not yet seen, sorts its connections by the
        /// destination's X location and appends every destination to dlist, then recurses into the
        /// ones not yet in the lookup. Destinations are appended before the seen check, so dlist
        /// can hold a dungeon more than once. The sort reorders the connection lists the caller
        /// shares.
        /// </summary>
        public void recursiveAdd(Dungeon dungeon, List<Dungeon> dlist, HashSet<int> dungeonlookup, Dictionary<Dungeon, List<DungeonConnection>> allConnections)
        {
            if (!dungeonlookup.Contains(dungeon.Id))
            {
                dungeonlookup.Add(dungeon.Id);
                dlist.Add(dungeon);
            }

            var connections = allConnections[dungeon];
            connections.Sort((a, b) =>
            {
                return a.LocationB.X.CompareTo(b.LocationB.X);
            });

            foreach (var d in connections)
            {
                var dest = d.DungeonB;
                dlist.Add(dest);
            }

            //Get inital location list
            foreach (var d in connections)
            {
                var dest = d.DungeonB;
                if (!dungeonlookup.Contains(dest.Id))
                {
                    dungeonlookup.Add(dest.Id);

                    recursiveAdd(dest, dlist, dungeonlookup, allConnections);
                }
            }
        }

        /// <summary>
        /// Prepares and runs the generator for one dungeon definition. It instantiates the fixed
        /// rooms beyond each left and right link, disconnects their doors that point back at the
        /// dungeon, and picks interior, end-cap and tagged templates through BuildTags. It adds
        /// this dungeon's world tag variations, attaches end caps on alternating sides, then calls
        /// DungeonGenerator.Generate. The last BuildTags call clears tagWraps, so end caps must be
        /// placed before it.
        /// </summary>
        public HashSet<RoomInstance> BuildDungeon(RoomDefinition dungeonDefinition, Dictionary<RoomTemplate, int> templatCount
            , DungeonGenSettings settings = null)
        {
            _genConfig.Reset(dungeonDefinition);

            var flipCoin = Utility.Random5050Seq();
            // Keeps the original id, because the loops below may overwrite dungeonDefinition.Id
            // with a neighbour's DungeonId; the tag-variation lookup needs the original.
            int ogId = dungeonDefinition.Id;

            //setting room link in dg
            for (int i = 0; i < dungeonDefinition.LeftLinks.Count; i++)
            {
                // A left link leads to a fixed room on the dungeon's left. If that room has no
                // instance yet, it and its chain of fixed neighbours are created first. Its right
                // doors that still name the dungeon are then disconnected, leaving the join to the
                // generator through the link info.
                var link = dungeonDefinition.LeftLinks[i];
                if (link.DestinationRoomId == -1)
                    continue;

                var info = new RoomLinkInfo();
                var definition = RoomDefinitions[link.DestinationRoomId];
                if (!RoomInstances.ContainsKey(definition.Id))
                {
                    var template = RoomTemplates[definition.RoomTemplateId];
                    CreateInstance(definition, template);
                    RecurrsivlyCreate(dungeonDefinition, definition);
                }

                // When the neighbour already belongs to a dungeon, the definition's Id is replaced
                // by that DungeonId. This changes the shared RoomDefinition object itself.
                if (RoomInstances[definition.Id].DungeonId != -1)
                {
                    dungeonDefinition.Id = RoomInstances[definition.Id].DungeonId;
                }

                info.Instance = RoomInstances[definition.Id];
                info.RoomDefinition = definition;
                info.Link = link;
                //Clear
                clearRightDoors(info, _genConfig);
                _genConfig.RoomLinks.Add(info);

                if (definition.IsEndCap)
                {
                    info.IsEndCap = true;
                }
            }

            foreach (var link in dungeonDefinition.RightLinks)
            {
                if (link.DestinationRoomId == -1)
                    continue;

                var info = new RoomLinkInfo();
                var definition = RoomDefinitions[link.DestinationRoomId];
                if (!RoomInstances.ContainsKey(definition.Id))
                {
                    var template = RoomTemplates[definition.RoomTemplateId];
                    CreateInstance(definition, template);
                    RecurrsivlyCreate(dungeonDefinition, definition);
                }

                if (RoomInstances[definition.Id].DungeonId != -1)
                {
                    dungeonDefinition.Id = RoomInstances[definition.Id].DungeonId;
                }

                info.Instance = RoomInstances[definition.Id];
                info.RoomDefinition = definition;
                info.Link = link;

                clearLeftDoors(info, _genConfig);
                _genConfig.RoomLinks.Add(info);

                if (definition.IsEndCap)
                {
                    info.IsEndCap = true;
                }
            }

            // Interior templates come from RandomTags and go into the config's interior list. The
            // EndCapTags call passes null, so its picks go into tagWraps along with their lengths.
            BuildTags(_genConfig.interiors, dungeonDefinition.DungeonDefinition.RandomTags, templatCount);
            BuildTags(null, dungeonDefinition.DungeonDefinition.EndCapTags, templatCount);

            if (_worldDungeonTagVariations.ContainsKey(ogId))
            {
                foreach (var w in _worldDungeonTagVariations[ogId])
                {
                    if (w.IsEndCap)
                    {
                        tagWraps.Add(new TagWrap() { Length = 0, Template = w.template });
                    }
                    else
                    {
                        _genConfig.interiors.Add(w.template);
                    }
                }
            }

            // A fresh coin flip picks the side for the first end cap, and each placement switches
            // the side for the next. A template without doors on the chosen side is tried on the
            // other side; one with doors on neither side is dropped.
            flipCoin = Utility.Random5050Seq();
            //Build end caps
            for (int i = 0; i < tagWraps.Count; i++)
            {
                var template = tagWraps[i].Template;
                var length = tagWraps[i].Length;


                if (flipCoin)
                {
                    flipCoin = false;
                    if (!checkLeft(dungeonDefinition, length, template, _genConfig))
                    {
                        flipCoin = true;
                        checkRight(dungeonDefinition, length, template, _genConfig);
                    }
                }
                else
                {
                    flipCoin = true;
                    if (!checkRight(dungeonDefinition, length, template, _genConfig))
                    {
                        checkLeft(dungeonDefinition, length, template, _genConfig);
                        flipCoin = false;
                    }
                }
            }

            // Main tagged templates go into the config's template list. This call clears tagWraps,
            // which is why it runs after the end caps are placed.
            BuildTags(_genConfig.templates, dungeonDefinition.DungeonDefinition.Tags, templatCount);


            // Every unique template counted so far is recorded in the config. The count map is
            // then reset to just those uniques at 1, carrying them to the next BuildDungeon call
            // while dropping non-unique counts.
            foreach (var k in templatCount.Keys)
            {
                if (k.IsUnique)
                {
                    _genConfig.Uniques.Add(k);
                }
            }

            templatCount.Clear();
            foreach (var u in _genConfig.Uniques)
                templatCount.Add(u, 1);

            var set = DungeonGenerator.Generate(this, _genConfig.DungeonDefinition, _genConfig.RoomLinks, _genConfig.templates, _genConfig.interiors, templatCount, settings);
            return set;
        }

        /// <summary>
        /// Attaches endCapRoom where its right doors can reach the dungeon. A length of 0 or less
        /// makes it an end cap; a positive length is stored on the new room definition and tall
        /// rooms are disallowed. Returns false, placing nothing, when the template has no right
        /// doors.
        /// </summary>
        bool checkRight(RoomDefinition r, int length, RoomTemplate endCapRoom, DungeonGenConfig config)
        {
            if (endCapRoom.RightDoors.Count > 0)
            {
                //Setup a room
                var info = createRightSideInstance(endCapRoom, r, config);
                if (length <= 0)
                {
                    info.IsEndCap = true;
                }
                else
                {
                    info.RoomDefinition.Length = length;
                    info.NoTallRooms = true;
                }
                return true;
            }

            return false;
        }
        /// <summary>
        /// Mirror of checkRight, using the template's left doors.
        /// </summary>
        bool checkLeft(RoomDefinition r, int length, RoomTemplate endCapRoom, DungeonGenConfig config)
        {
            if (endCapRoom.LeftDoors.Count > 0)
            {
                var info = createLeftSideInstance(endCapRoom, r, config);
                if (length <= 0)
                {
                    info.IsEndCap = true;
                }
                else
                {
                    info.RoomDefinition.Length = length;
                    info.NoTallRooms = true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scratch copy of door keys, so the loops below can write into a door dictionary without
        /// enumerating that same dictionary.
        /// </summary>
        List<int> tempIntList = new List<int>();
        /// <summary>
        /// Sets to -1 the left doors of the linked room that point at the config's dungeon
        /// definition id, writing each changed door back.
        /// </summary>
        private void clearLeftDoors(RoomLinkInfo info, DungeonGenConfig config)
        {
            tempIntList.Clear();
            tempIntList.AddRange(info.Instance.LeftDoors.Keys);
            foreach (var k in tempIntList)
            {
                var link = info.Instance.LeftDoors[k];
                if (link.DestinationRoomId == config.DungeonDefinition.Id)
                {
                    //Bad links to other one
                    link.DestinationRoomId = -1;
                    info.Instance.LeftDoors[k] = link;
                }
            }
        }

        /// <summary>
        /// Same as clearLeftDoors, for right doors.
        /// </summary>
        private void clearRightDoors(RoomLinkInfo info, DungeonGenConfig config)
        {
            tempIntList.Clear();
            tempIntList.AddRange(info.Instance.RightDoors.Keys);
            foreach (var k in tempIntList)
            {
                var link = info.Instance.RightDoors[k];
                if (link.DestinationRoomId == config.DungeonDefinition.Id)
                {
                    //Bad links to other one
                    link.DestinationRoomId = -1;
                    info.Instance.RightDoors[k] = link;
                }
            }
        }

        /// <summary>
        /// Builds a definition with a fresh generator id, an editor location of int.MaxValue and
        /// one right link from the template's first right door to def, then instantiates it.
        /// checkRight calls this only when RightDoors is not empty, so the door id is a real one.
        /// The door CreateInstance makes toward the dungeon is disconnected again by
        /// clearRightDoors when def.Id matches the config's dungeon id. CreateInstance throws
        /// unless def.Id is a key of RoomDefinitions.
        /// </summary>
        RoomLinkInfo createRightSideInstance(RoomTemplate inst, RoomDefinition def, DungeonGenConfig config)
        {
            int doorFom = inst.RightDoors.FirstOrDefault();

            var info = new RoomLinkInfo();
            var definition = new RoomDefinition()
            {
                CustomLinks = new List<RoomLink>(),
                DungeonDefinition = def.DungeonDefinition,
                EditorLocation = new Point(int.MaxValue, int.MaxValue),
                Id = DungeonGenerator.GetId(),
                IsLocked = false,
                IsStartingRoom = false,
            };
            definition.Initilaize();

            var link = new RoomLink()
            {
                DestinationLinkId = doorFom,
                DestinationRoomId = def.Id,
                Id = doorFom,
                LinkDirection = LinkDirection.Left
            };
            definition.RightLinks.Add(link);
            var template = inst;
            CreateInstance(definition, template);

            info.Instance = RoomInstances[definition.Id];
            info.RoomDefinition = definition;
            info.Link = link;
            clearRightDoors(info, config);
            config.RoomLinks.Add(info);

            return info;
        }
        /// <summary>
        /// Mirror of createRightSideInstance, using left doors. CreateInstance indexes
        /// RoomDefinitions with def.Id for the left link and throws if it is absent.
        /// </summary>
        RoomLinkInfo createLeftSideInstance(RoomTemplate inst, RoomDefinition def, DungeonGenConfig config)
        {
            int doorFom = inst.LeftDoors.FirstOrDefault();

            var info = new RoomLinkInfo();
            var definition = new RoomDefinition()
            {
                CustomLinks = new List<RoomLink>(),
                DungeonDefinition = def.DungeonDefinition,
                EditorLocation = new Point(int.MaxValue, int.MaxValue),
                Id = DungeonGenerator.GetId(),
                IsLocked = false,
                IsStartingRoom = false,
            };
            definition.Initilaize();

            var link = new RoomLink()
            {
                DestinationLinkId = doorFom,
                Id = doorFom,
                DestinationRoomId = def.Id,
                LinkDirection = LinkDirection.Right
            };
            definition.LeftLinks.Add(link);
            var template = inst;
            CreateInstance(definition, template);

            info.Instance = RoomInstances[definition.Id];
            info.RoomDefinition = definition;
            info.Link = link;
            clearLeftDoors(info, config);
            config.RoomLinks.Add(info);

            return info;
        }

        /// <summary>
        /// Turns tag rules into templates. MinMax picks a count in its range and takes that many
        /// names from the tag, least used first; MustHave takes every name of the tag. MustNotHave
        /// then removes names, and Chance may remove chosen ones. Each remaining template is
        /// registered if new and added to set, or to tagWraps with its rule's length when set is
        /// null. rooms and tagWraps are cleared on entry.
        /// </summary>
        private void BuildTags(List<RoomTemplate> set, List<TagDefinition> tags, Dictionary<RoomTemplate, int> templatCount)
        {
            tagWraps.Clear();
            rooms.Clear();

            foreach (var t in tags)
            {
                if (t.Condition == TagCondition.MinMax)
                {
                    var value = 0;

                    value = Utility.RandomBetweenSeq(t.Min, t.Max + 1);

                    var i = 0;

                    // i starts at 0, so a drawn count of 0 skips the rule.
                    if (i != value)
                    {
                        buildTagRoomNames.Clear();
                        buildTagRoomNames.AddRange(RoomManager.RoomManager1.RoomTags[t.Tag]);
                        buildTagRoomNames.Shuffle();

                        bool swap = false;
                        // Bubble sort by use count, lowest first, applied after the shuffle.
                        // Neighbours swap only when both templates have a count and the left count
                        // is higher, so uncounted names keep their shuffled place. Example: counts
                        // 2 and 0 swap; a counted name next to an uncounted one stays put.
                        do
                        {
                            swap = false;
                            for (int j = 1; j < buildTagRoomNames.Count; j++)
                            {
                                var key = buildTagRoomNames[j].Trim().ToLower();

                                var template = Loader.LoadRoomTemplate(buildTagRoomNames[j - 1].Trim().ToLower());
                                var templateCheck = Loader.LoadRoomTemplate(key);

                                var left = buildTagRoomNames[j - 1];
                                var right = buildTagRoomNames[j];
                                if (templatCount.ContainsKey(template) && templatCount.ContainsKey(templateCheck))
                                {
                                    var lCount = templatCount[template];
                                    var rCount = templatCount[templateCheck];

                                    if (lCount > rCount)
                                    {
                                        buildTagRoomNames[j - 1] = right;
                                        buildTagRoomNames[j] = left;
                                        swap = true;
                                    }
                                }
                            }
                        } while (swap);

                        // Takes names in sorted order until value names are chosen. It skips names
                        // an earlier rule already chose and unique templates already used in this
                        // run.
                        foreach (var currentTag in buildTagRoomNames)
                        {
                            if (i >= value)
                            {
                                break;
                            }

                            if (rooms.ContainsKey(currentTag))
                            {
                                continue;
                            }

                            var key = currentTag.Trim().ToLower();
                            var template = Loader.LoadRoomTemplate(key);

                            var allow = true;
                            if (template.IsUnique)
                            {
                                if (templatCount.ContainsKey(template))
                                {
                                    if (templatCount[template] > 0)
                                    {
                                        allow = false;
                                    }
                                }
                            }

                            if (allow)
                            {
                                rooms.Add(currentTag, t);
                                i++;
                            }
                        }
                    }
                }
                else if (t.Condition == TagCondition.MustHave)
                {
                    foreach (var currentTag in RoomManager.RoomManager1.RoomTags[t.Tag])
                    {
                        if (rooms.ContainsKey(currentTag))
                            continue;

                        rooms.Add(currentTag, t);
                    }
                }
            }

            foreach (var t in tags)
            {
                if (t.Condition == TagCondition.MustNotHave)
                {
                    foreach (var currentTag in RoomManager.RoomManager1.RoomTags[t.Tag])
                    {
                        if (rooms.ContainsKey(currentTag))
                        {
                            rooms.Remove(currentTag);
                        }
                    }
                }
            }

            foreach (var t in tags)
            {
                if (t.Condition == TagCondition.Chance)
                {
                    foreach (var currentTag in RoomManager.RoomManager1.RoomTags[t.Tag])
                    {
                        if (rooms.ContainsKey(currentTag))
                        {
                            // Only names already chosen are affected. The cutoff is 100 minus
                            // Chance, and a roll above it removes the name. If rolls run from 1 to
                            // 100, a Chance of 30 gives a cutoff of 70 and removes the name on 71
                            // to 100.
                            var chance = 100 - t.Chance;
                            if (Utility.RandomBetweenSeq(1, 101) > chance)
                            {
                                rooms.Remove(currentTag);
                            }
                        }
                    }
                }
            }

            // Only a name not yet in _nameToId loads its template and raises its use count. Names
            // registered earlier, such as fixed-room templates from LoadTemplates, are added to
            // the output without being counted.
            foreach (var currentTag in rooms.Keys)
            {
                var key = currentTag.Trim().ToLower();

                if (!_nameToId.ContainsKey(key))
                {
                    var template = Loader.LoadRoomTemplate(key);
                    if (!RoomTemplates.ContainsKey(template.Id))
                    {
                        RoomTemplates.Add(template.Id, template);
                    }
                    if (templatCount.ContainsKey(template))
                    {
                        templatCount[template]++;
                    }
                    else
                    {
                        templatCount.Add(template, 1);
                    }
                    _nameToId.Add(key, template.Id);
                }
                var value = _nameToId[key];
                if (set == null)
                {
                    tagWraps.Add(new TagWrap() { Length = rooms[currentTag].Length, Template = RoomTemplates[value] });
                }
                else
                {
                    set.Add(RoomTemplates[value]);
                }
            }

        }

        /// <summary>
        /// Scratch state shared by BuildTags calls. rooms maps each chosen room name to the rule
        /// that chose it, tagWraps holds end caps with their lengths for BuildDungeon, and
        /// buildTagRoomNames is the working name list.
        /// </summary>
        Dictionary<string, TagDefinition> rooms = new Dictionary<string, TagDefinition>();
        private struct TagWrap
        {
            public RoomTemplate Template;
            public int Length;
        }
        List<TagWrap> tagWraps = new List<TagWrap>();

        List<string> buildTagRoomNames = new List<string>();

        /// <summary>
        /// Builds one transition room for a pair of room ids. It collects names from those of the
        /// given tags that exist in RoomManager's tag table, picks one at random, and uses a hash
        /// of the two ids as the instance id. RoomTransitions.Add throws if that id is already
        /// present.
        /// </summary>
        private void AddTransition(Point key, List<string> tags)
        {
            var possibleTags = new List<string>();

            foreach (var tag in tags)
            {
                if (RoomManager.RoomManager1.RoomTags.ContainsKey(tag))
                {
                    foreach (var str in RoomManager.RoomManager1.RoomTags[tag])
                    {
                        possibleTags.Add(str);
                    }
                }
            }

            var t = possibleTags.Random();
            var name = t.ToLower().Trim();
            int id = Extensions.ChasmHash(key.X, key.Y);
            var instance = CreateRoomInstance(name, id);
            instance.IsRoomTransition = true;
            RoomTransitions.Add(id, instance);
        }

        /// <summary>
        /// Gets the template by name, loading and registering it on first use, then makes an
        /// instance in area "Unknown". IsValidExploreInstance rejects that area, so these rooms
        /// never count toward exploration. RoomInstances.Add throws on a repeated id, and the doors
        /// are reset through DungeonGenerator.
        /// </summary>
        private RoomInstance CreateRoomInstance(string name, int id)
        {
            RoomInstance instance = null;

            RoomTemplate temp = null;
            if (!_nameToId.ContainsKey(name))
            {
                temp = Loader.LoadRoomTemplate(name);
                RoomTemplates.Add(temp.Id, temp);
                _nameToId.Add(name, temp.Id);
            }
            else
            {
                var key = _nameToId[name];
                temp = RoomTemplates[key];
            }

            instance = new RoomInstance(temp);

            instance.Id = id;
            instance.Area = "Unknown";

            RoomInstances.Add(id, instance);

            DungeonGenerator.ResetDoors(instance, null);
            return instance;
        }

        /// <summary>
        /// Creates instances for the fixed rooms linked from room, walking left and right links
        /// depth-first. It skips unconnected links, dungeon-type destinations and the step straight
        /// back to parent, and left links must also be Normal. Rooms that already exist are not
        /// recreated but are still walked.
        /// </summary>
        public void RecurrsivlyCreate(RoomDefinition parent, RoomDefinition room)
        {
            foreach (var link in room.LeftLinks)
            {
                if (link.DestinationRoomId == -1)
                    continue;

                if (link.LinkType != LinkType.Normal)
                {
                    continue;
                }

                var ld = RoomDefinitions[link.DestinationRoomId];

                if (ld.RoomDefinitionType == RoomDefinitionType.Dungeon)
                {
                    continue;
                }

                if (parent != null && ld == parent)
                {
                    continue;
                }

                if (!RoomInstances.ContainsKey(ld.Id))
                {
                    var templ = RoomTemplates[ld.RoomTemplateId];
                    CreateInstance(ld, templ);
                }
                RecurrsivlyCreate(room, ld);
            }
            foreach (var link in room.RightLinks)
            {
                if (link.DestinationRoomId == -1)
                    continue;

                var ld = RoomDefinitions[link.DestinationRoomId];

                if (ld.RoomDefinitionType == RoomDefinitionType.Dungeon)
                    continue;

                if (parent != null && ld == parent)
                    continue;

                if (!RoomInstances.ContainsKey(ld.Id))
                {
                    var templ = RoomTemplates[ld.RoomTemplateId];
                    CreateInstance(ld, templ);
                }
                RecurrsivlyCreate(room, ld);
            }
        }


        #region Explored
        /// <summary>
        /// Reveals the map around the current room, up to four doors away, then refreshes the
        /// explored share.
        /// </summary>
        public void RevealDungeon()
        {
            RevealConnections(GlobalShare.World.CurrentRoom, 4);
            RefreshExploreValue();
        }

        /// <summary>
        /// Recurses through left and right doors with one level fewer at each step, reaching rooms
        /// up to level doors away; at level 0 only the room itself is marked. A room reachable by
        /// several paths is visited once per path. Each visited room's area gets an empty
        /// DungeonsExplored entry if missing, and all its screens are marked explored.
        /// </summary>
        void RevealConnections(RoomInstance room, int level)
        {
            if (level > 0)
            {
                foreach (var door in room.RightDoors.Values)
                {
                    if (RoomInstances.ContainsKey(door.DestinationRoomId))
                    {
                        RevealConnections(RoomInstances[door.DestinationRoomId], level - 1);
                    }
                }
                foreach (var door in room.LeftDoors.Values)
                {
                    if (RoomInstances.ContainsKey(door.DestinationRoomId))
                    {
                        RevealConnections(RoomInstances[door.DestinationRoomId], level - 1);
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(room.Area))
            {
                if (!GlobalShare.WorldSaveState.DungeonsExplored.ContainsKey(room.Area))
                {
                    GlobalShare.WorldSaveState.DungeonsExplored.Add(room.Area, new SortedList<int>());
                }
            }

            AddScreenExplored(room);
        }

        /// <summary>
        /// Forgets map progress: only the current area and its current dungeon stay explored, and
        /// every explored screen is cleared.
        /// </summary>
        public void HideMap()
        {
            GlobalShare.WorldSaveState.AreasExplored.Clear();
            GlobalShare.WorldSaveState.DungeonsExplored.Clear();

            GlobalShare.WorldSaveState.AreasExplored.Add(GlobalShare.World.CurrentRoom.Area);
            GlobalShare.WorldSaveState.DungeonsExplored.Add(GlobalShare.World.CurrentRoom.Area, new List<int>() { GlobalShare.World.CurrentRoom.DungeonId });
            GlobalShare.WorldSaveState.ScreensExplored.Clear();
        }
        /// <summary>
        /// Marks areas explored: normally only Outpost, but every area with god mode or forceAll.
        /// AreasExplored is cleared first. An area that already has a DungeonsExplored entry keeps
        /// it, with no screens marked and no portals unlocked. Otherwise all its dungeon ids are
        /// added, every room not built from template 15 has its screens marked, and hub rooms
        /// unlock their first portal.
        /// </summary>
        public void RevealOutPost(bool forceAll = false)
        {
            GlobalShare.WorldSaveState.AreasExplored.Clear();
            if (Areas != null)
            {
                foreach (var area in Areas.Keys)
                {
                    if (GlobalShare.Godmode || forceAll || area == "Outpost")
                    {
                        if (!GlobalShare.WorldSaveState.AreasExplored.Contains(area))
                        {
                            GlobalShare.WorldSaveState.AreasExplored.Add(area);
                        }
                        if (!GlobalShare.WorldSaveState.DungeonsExplored.ContainsKey(area))
                        {
                            GlobalShare.WorldSaveState.DungeonsExplored.Add(area, new SortedList<int>());
                            foreach (var dungeonKeys in Areas[area].Keys)
                            {
                                GlobalShare.WorldSaveState.DungeonsExplored[area].Add(dungeonKeys);
                                foreach (var inst in Areas[area][dungeonKeys])
                                {
                                    if (inst.Template.Id == 15)
                                    {
                                        continue;
                                    }
                                    if (inst.IsHub)
                                    {
                                        var portal = inst.GetFirstProp<Portal>();
                                        if (portal != null)
                                        {
                                            portal.Unlock();
                                        }
                                    }

                                    AddScreenExplored(inst);
                                }
                            }
                        }
                    }
                }
            }
            RefreshExploreValue();
            GlobalShare.WorldSaveState.MaxScreensExplored = GetMaxScreensExplored();
        }

        /// <summary>
        /// Adds one coordinate for each screen of the room's template, Width by Height; a 3 by 2
        /// room adds six.
        /// </summary>
        void AddScreenExplored(RoomInstance source)
        {
            for (int u = 0; u < source.Template.Width; u++)
            {
                for (int v = 0; v < source.Template.Height; v++)
                {
                    var cord = new RoomCordinate(source.Id, u, v);
                    GlobalShare.WorldSaveState.ScreensExplored.Add(cord);
                }
            }
        }
        #endregion explored


        /// <summary>
        /// Makes a RoomInstance from a definition and template and registers it under the
        /// definition id. Dictionary.Add throws if the id exists, so callers check first. Left and
        /// right doors start with zero spawn points for GenerateInstance to fill in later. Custom
        /// doors get their spawn point and editor offset here.
        /// </summary>
        public void CreateInstance(RoomDefinition roomDefinition, RoomTemplate template)
        {
            var instance = new RoomInstance(template);

            // With the SkipIntro setting, the definition with id 24 becomes the start instead of
            // the one flagged IsStartingRoom.
            if (ConfigReader.ReadBoolean("SkipIntro"))
            {
                if (roomDefinition.Id == 24)
                {
                    StartingRoom = instance;
                }
            }
            else
            {
                if (roomDefinition.IsStartingRoom)
                {
                    StartingRoom = instance;
                }
            }

            instance.Id = roomDefinition.Id;

            // The map position is the editor position divided by a quarter of the native
            // resolution, plus offset. Example: if NativeResolution.X were 640, an editor X of 320
            // would give 320 / 160 + 30 = 32.
            instance.X = roomDefinition.EditorLocation.X / (GlobalShare.NativeResolution.X / 4) + offset;
            instance.Y = roomDefinition.EditorLocation.Y / (GlobalShare.NativeResolution.Y / 4) + offset;

            // The definition's area wins; the template's area is used only when the definition's
            // is empty.
            if (!string.IsNullOrEmpty(roomDefinition.Area))
            {
                instance.Area = roomDefinition.Area;
            }
            else
            {
                instance.Area = template.Area;
            }

            if (roomDefinition.DungeonId != null)
            {
                if (roomDefinition.DungeonId.Value >= 0)
                {
                    instance.DungeonId = roomDefinition.DungeonId.Value;
                }
            }
            RoomInstances.Add(roomDefinition.Id, instance);

            if (roomDefinition.IsHub)
            {
                instance.IsHub = true;
            }

            // A right link throws "Missing room" if its destination definition doesn't exist. Left
            // links index RoomDefinitions directly and throw there instead.
            foreach (var link in roomDefinition.RightLinks)
            {
                if (link.DestinationRoomId != -1)
                {
                    if (RoomDefinitions.ContainsKey(link.DestinationRoomId))
                    {
                        var destinationLink = new LinkDefinition();
                        destinationLink.DestinationRoomId = link.DestinationRoomId;
                        destinationLink.DestinationDoorId = link.DestinationLinkId;
                        destinationLink.SpawnPoint = Vector2.Zero;
                        instance.RightDoors.Add(link.Id, destinationLink);
                    }
                    else
                    {
                        throw new Exception("Missing room");
                    }
                }
            }
            foreach (var link in roomDefinition.LeftLinks)
            {
                if (link.DestinationRoomId != -1)
                {
                    var destinationRoom = RoomDefinitions[link.DestinationRoomId];

                    var destinationLink = new LinkDefinition();
                    destinationLink.DestinationRoomId = link.DestinationRoomId;
                    destinationLink.DestinationDoorId = link.DestinationLinkId;
                    destinationLink.SpawnPoint = Vector2.Zero;
                    instance.LeftDoors.Add(link.Id, destinationLink);
                }
            }

            // A custom link targets a prop by id in the destination template. Spawn templates are
            // searched first, then the constant template, and a missing prop throws. The spawn
            // point is the bottom centre of an AutoDoor or the centre of any other prop, and
            // Vector is the editor offset from this room to the destination.
            foreach (var link in roomDefinition.CustomLinks)
            {

                if (link.DestinationRoomId != -1)
                {
                    var destId = RoomDefinitions[link.DestinationRoomId].RoomTemplateId;
                    var destinationTemplate = RoomTemplates[destId];
                    var foundProp = false;
                    GenericProp foundTargetProp = null;
                    foreach (var spawnTemplate in destinationTemplate.SpawnTemplates)
                    {
                        if (spawnTemplate.GenericProps != null)
                        {
                            foreach (var s in spawnTemplate.GenericProps)
                            {
                                if (s.Id == link.DestinationLinkId)
                                {
                                    foundTargetProp = s;
                                    foundProp = true;
                                    break;
                                }
                            }
                        }
                        if (foundProp)
                        {
                            break;
                        }
                    }

                    if (!foundProp)
                    {
                        if (destinationTemplate.ConstantTemplate != null && destinationTemplate.ConstantTemplate.GenericProps != null)
                        {
                            foreach (var s in destinationTemplate.ConstantTemplate.GenericProps)
                            {
                                if (s.Id == link.DestinationLinkId)
                                {
                                    foundTargetProp = s;
                                    break;
                                }
                            }
                        }
                    }

                    var spawnPoint = Vector2.Zero;

                    if (foundTargetProp == null)
                    {
                        throw new Exception("Couldn't Find Door");
                    }

                    if (foundTargetProp is AutoDoor)
                    {
                        var bounds = foundTargetProp.Bounds;
                        spawnPoint = new Vector2(bounds.Center.X, foundTargetProp.Bounds.Bottom);
                    }
                    else
                    {
                        spawnPoint = foundTargetProp.Bounds.Center.ToVector2();
                    }

                    var destinationLink = new LinkDefinition();
                    destinationLink.DestinationRoomId = link.DestinationRoomId;
                    destinationLink.DestinationDoorId = link.DestinationLinkId;
                    destinationLink.SpawnPoint = spawnPoint;
                    destinationLink.Vector = RoomDefinitions[link.DestinationRoomId].EditorLocation.ToVector2() - roomDefinition.EditorLocation.ToVector2();
                    instance.CustomDoors.Add(link.Id, destinationLink);
                }

            }
        }

        /// <summary>
        /// Links two rooms both ways through the first GenericDoor in each one's constant template,
        /// keyed by that door's prop id. Each side's spawn point is set at the other room's door:
        /// bottom centre for an AutoDoor, centre otherwise. Returns false without changes when
        /// either room lacks a constant template, generic props or such a door.
        /// </summary>
        private static bool SetupSecretDoorConnection(RoomInstance a, RoomInstance b)
        {
            if (a.Template.ConstantTemplate == null || a.Template.ConstantTemplate.GenericProps == null)
            {
                return false;
            }
            if (b.Template.ConstantTemplate == null || b.Template.ConstantTemplate.GenericProps == null)
            {
                return false;
            }

            var a_doors = a.Template.ConstantTemplate.GetFirstDerivedProp<GenericDoor>();
            var b_doors = b.Template.ConstantTemplate.GetFirstDerivedProp<GenericDoor>();
            if (a_doors == null || b_doors == null)
            {
                return false;
            }

            var aprop = Vector2.Zero;
            var bprop = Vector2.Zero;

            //AutoProp vs Anyother type
            if (b_doors is AutoDoor)
            {
                var bounds = b_doors.Bounds;
                aprop = new Vector2(bounds.Center.X, b_doors.Bounds.Bottom);
            }
            else
            {
                aprop = b_doors.Bounds.Center.ToVector2();
            }

            //AutoProp vs Anyother type
            if (a_doors is AutoDoor)
            {
                var bounds = a_doors.Bounds;
                bprop = new Vector2(bounds.Center.X, a_doors.Bounds.Bottom);
            }
            else
            {
                bprop = a_doors.Bounds.Center.ToVector2();
            }

            var destinationLink = new LinkDefinition();
            destinationLink.DestinationRoomId = b.Id;
            destinationLink.DestinationDoorId = b_doors.Id;
            destinationLink.SpawnPoint = aprop;
            a.CustomDoors.Add(a_doors.Id, destinationLink);

            //BiDirectional link
            destinationLink = new LinkDefinition();
            destinationLink.DestinationRoomId = a.Id;
            destinationLink.DestinationDoorId = a_doors.Id;
            destinationLink.SpawnPoint = bprop;
            b.CustomDoors.Add(b_doors.Id, destinationLink);

            return true;
        }

        /// <summary>
        /// Reads the over-world definition file named by the save state, or "overworld" when none
        /// is set, and returns null after a warning if the file is missing. The file holds a count
        /// of id and RoomDefinition pairs, then a count of transition entries, each a Point and its
        /// tag strings, then WorldSettings.
        /// </summary>
        public static OverWorldManager Load(WorldSaveState savestate)
        {
            OverWorldManager data = null;

            var ext = "json.bin";

            var name = "overworld";
            if (!string.IsNullOrEmpty(savestate.OverworldFileName))
            {
                name = savestate.OverworldFileName;
            }

            var overworldFilename = string.Format("{0}/Content/databases/overworld/{1}.{2}", welsalor.common.Utility.GetDirectory(), name, ext);
            if (!File.Exists(overworldFilename))
            {
                Console.Write("Warning: Overworld file '{0}' does not exist.", overworldFilename);
            }
            else
            {
                Console.WriteLine("Template:" + overworldFilename);
                using (BinaryReader reader = new BinaryReader(File.Open(overworldFilename, FileMode.Open, FileAccess.Read)))
                {
                    data = new OverWorldManager();
                    var count = reader.ReadInt32();
                    for (var i = 0; i < count; i++)
                    {
                        var id = reader.ReadInt32();
                        var definition = new RoomDefinition();
                        definition.Load(reader);
                        data.RoomDefinitions.Add(id, definition);
                    }
                    Console.WriteLine("RoomDefinition:Loaded");

                    var transitionCount = reader.ReadInt32();
                    for (var i = 0; i < transitionCount; i++)
                    {
                        var key = reader.ReadPoint();
                        var tagCount = reader.ReadInt32();
                        var tags = new List<string>();
                        for (var j = 0; j < tagCount; j++)
                        {
                            tags.Add(reader.ReadString());
                        }
                        data.RoomTransitionTagsRev2.Add(key, tags);
                    }

                    Console.WriteLine("RoomDefinition Tags:Loaded");


                    data.WorldSettings = new WorldSettings(reader);
                }
            }

            return data;
        }

        /// <summary>
        /// Writes the generated world in the order LoadBeta reads it. The order is: template names,
        /// instances, a flag with the two transition end rooms, transition ids, and areas with
        /// their dungeons. Then come all dungeon connections, once every dungeon is declared, then
        /// chest state by room id, then NPC inventory. Areas must not be null here.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(RoomTemplates.Count);
            foreach (var i in RoomTemplates)
            {
                writer.Write(i.Value.Name);
            }

            writer.Write(RoomInstances.Values.Count);
            foreach (var instance in RoomInstances.Values)
            {
                instance.Save(writer);
            }

            if (TransitionLeftEnd != null)
            {
                writer.Write(true);
                TransitionLeftEnd.Save(writer);
                TransitionRightEnd.Save(writer);
            }
            else
            {
                writer.Write(false);
            }

            writer.Write(RoomTransitions.Count);
            foreach (var key in RoomTransitions.Keys)
            {
                writer.Write(key);
            }

            writer.Write(Areas.Keys.Count);
            foreach (var key in Areas.Keys)
            {
                writer.Write(key);
                writer.Write(Areas[key].Values.Count);
                foreach (var f in Areas[key].Values)
                {
                    f.Save(writer);
                }
            }
            //Connections (Everything declared)
            foreach (var key in Areas.Keys)
            {
                foreach (var f in Areas[key].Values)
                {
                    f.SaveConnections(writer);
                }
            }

            //Save Overworld State;
            writer.Write(RoomInstances.Values.Count);
            foreach (var o in RoomInstances.Values)
            {
                writer.Write(o.Id);
                o.SaveChests(writer);
            }

            NPC.SaveInventory(writer);
        }

        /// <summary>
        /// Restores a world written by Save, reading fields in the same order. Transition ids are
        /// looked up in RoomInstances, since transition rooms were saved as ordinary instances.
        /// After areas and connections are rebuilt, every instance with an area joins its dungeon;
        /// this throws if that area or dungeon wasn't saved. Rooms are initialized in id order with
        /// progress 0 to 100, then chests and the start room are restored.
        /// </summary>
        public void LoadBeta(BinaryReader reader, Action<string, int> progress)
        {
            if (this.Areas == null)
            {
                this.Areas = new Dictionary<string, Area>();
            }
            this.Areas.Clear();
            RoomInstances.Clear();
            RoomTransitions.Clear();
            RoomTemplates.Clear();


            var templates = reader.ReadInt32();
            for (var i = 0; i < templates; i++)
            {
                var name = reader.ReadString();
                var template = Loader.LoadRoomTemplate(name);
                RoomTemplates.Add(template.Id, template);
            }

            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var instance = new RoomInstance();
                instance.Load(reader, RoomTemplates);
                RoomInstances.Add(instance.Id, instance);
            }

            // Both end rooms are created even when the saved flag is false; they then stay
            // unloaded.
            TransitionLeftEnd = new RoomInstance();
            TransitionRightEnd = new RoomInstance();

            if (reader.ReadBoolean())
            {
                TransitionLeftEnd.Load(reader, RoomTemplates);
                TransitionRightEnd.Load(reader, RoomTemplates);
            }

            var transitionCount = reader.ReadInt32();
            for (var i = 0; i < transitionCount; i++)
            {
                var key = reader.ReadInt32();
                if (!RoomTransitions.ContainsKey(key))
                {
                    var val = RoomInstances[key];
                    RoomTransitions.Add(key, val);
                }
            }

            var areaCount = reader.ReadInt32();
            for (var i = 0; i < areaCount; i++)
            {
                var areaKey = reader.ReadString();
                var area = new Area();
                Areas.Add(areaKey, area);
                var dungeonCount = reader.ReadInt32();
                for (var j = 0; j < dungeonCount; j++)
                {
                    var dungeon = new Dungeon(this);
                    dungeon.Load(reader);
                    area.Add(dungeon.Id, dungeon);
                }
            }
            foreach (var key in Areas.Keys)
            {
                foreach (var f in Areas[key].Values)
                {
                    f.LoadConnections(reader, this.RoomInstances, this.Areas);
                }
            }

            foreach (var val in this.RoomInstances.Values)
            {
                if (string.IsNullOrWhiteSpace(val.Area))
                {
                    continue;
                }
                this.Areas[val.Area][val.DungeonId].Add(val);
            }

            foreach (var key in this.RoomTransitionTagsRev2.Keys)
            {
                if (this.RoomInstances.ContainsKey(key.X) && this.RoomInstances.ContainsKey(key.Y))
                {
                    this.AddTransition(key, this.RoomTransitionTagsRev2[key]);
                }
            }
            var l = 0;
            var limit = this.RoomInstances.Count;
            var instanceList = Extensions.ToList<RoomInstance>(RoomInstances.Values);
            instanceList.Sort((RoomInstance a, RoomInstance b) =>
            {
                return a.Id.CompareTo(b.Id);
            });
            foreach (var v in instanceList)
            {
                v.Intialize();
                if (!GlobalShare.LowMemory)
                {
                    v.LoadLayers();
                }
                l++;
                progress("Loading World", (int)((l / (float)limit) * 100));
            }

            count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var id = reader.ReadInt32();
                var inst = RoomInstances[id];
                inst.LoadChests(reader);
            }

            // If the saved current room is not among the loaded instances, the method only logs a
            // message and leaves StartingRoom as it was.
            if (RoomInstances.ContainsKey(GlobalShare.WorldSaveState.CurrentRoom.Id))
            {
                this.StartingRoom = RoomInstances[GlobalShare.WorldSaveState.CurrentRoom.Id];

                if (this.StartingRoom.IsRoomTransition)
                {
                    GenericDoor.SetupTransition(this.StartingRoom, GlobalShare.WorldSaveState.CurrentRoom.LeftDestId, GlobalShare.WorldSaveState.CurrentRoom.RightDestId);
                }
            }
            else
            {
                Console.WriteLine("***MISSING ROOM ID");
            }

            NPC.LoadInventory(reader, GlobalShare.WorldSaveState.OverworldFileVersion);

        }

        /// <summary>
        /// Unloads the tile layers of initialized rooms outside area, resets the tile texture list
        /// and unloads tile textures. Unless isCleanUp is set, it then loads layers for every room
        /// in area. The action runs at once on the calling thread.
        /// </summary>
        public void LoadAreaTiles(string area, bool isCleanUp = false)
        {
            Action action = () =>
            {
                foreach (var v in RoomInstances.Values)
                {
                    if (v.Area != null && v.Area != area && v.Template.TilesInitialized)
                    {
                        v.UnloadLayers();
                    }
                }

                Graphics.Tile.TEXTURES = new List<Texture2D>() { null };
                GlobalShare.TileTextures.Unload();
                

                if (!isCleanUp)
                {
                    var total = RoomInstances.Values.Count;
                    var current = 0f;
                    foreach (var i in RoomInstances.Values)
                    {
                        if (i.Area != null && i.Area == area)
                        {
                            i.LoadLayers();
                        }
                        current++;
                    }
                }
            };
            action.Invoke();
        }

        /// <summary>
        /// Lists the ids of explorable rooms that have at least one unexplored screen. A room whose
        /// template sets RoomCountOveride is left out once its explored screens reach that number.
        /// Example: a 2 by 2 room with an override of 2 and two screens seen is not listed.
        /// </summary>
        public List<int> FindUnExploredRooms()
        {
            var r = new List<int>();
            foreach (var v in RoomInstances.Values)
            {
                if (IsValidExploreInstance(v))
                {
                    var exploreAll = true;
                    var exploreAmount = 0;
                    for (int u = 0; u < v.Template.Width; u++)
                    {
                        for (int o = 0; o < v.Template.Height; o++)
                        {
                            var cord = new RoomCordinate(v.Id, u, o);
                            if (!GlobalShare.WorldSaveState.ScreensExplored.Contains(cord))
                            {
                                exploreAll = false;
                            }
                            else
                            {
                                exploreAmount++;
                            }
                        }
                    }

                    if (!exploreAll)
                    {
                        if (v.Template.RoomCountOveride == 0 || exploreAmount < v.Template.RoomCountOveride)
                        {
                            Console.WriteLine("Missing:" + v.Area + " id:" + v.Id);
                            r.Add(v.Id);
                        }
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// A room counts toward exploration only if it has an area other than "Unknown", a template
        /// whose id isn't 103301, and no Secret flag. The same filter drives the screen totals,
        /// crate totals and missing-room list.
        /// </summary>
        public static bool IsValidExploreInstance(RoomInstance v)
        {
            if (!string.IsNullOrEmpty(v.Area) && v.Area != "Unknown" && v.Template != null
                && v.Template.Id != 103301 && !v.ContainsFlag(RoomFlags.Secret))
            {
                return true;
            }
            return false;
        }
        #region Explored Percentages
        public void RefreshExploreValue()
        {
            ExploredP = GetScreenExploredPrecent();
        }
        /// <summary>
        /// Also stores the capped explored count in Explored. Example: 45 of 60 screens gives 0.75.
        /// A count above the total is cut down to the total, so the result never exceeds 1.
        /// </summary>
        float GetScreenExploredPrecent()
        {
            var total = GetMaxScreensExplored();
            Explored = GetScreensExplored();

            if (Explored > total)
            {
                Explored = total;
            }

            var percent = Explored / (float)total;

            return Math.Min(percent, 1);
        }

        /// <summary>
        /// Counts the crates among the random and generic props of explorable rooms, each SaveKey
        /// once; a repeated key is logged and skipped. The key set spans all rooms, so a key first
        /// seen in a room that doesn't count still stops a later room from counting it.
        /// </summary>
        int GetCrateCount()
        {
            int crates = 0;

            var uniqueCrates = new HashSet<string>();

            foreach (var v in RoomInstances.Values)
            {
                var instanceCrates = 0;
                for (var i = 0; i < v.RandomProps.Count; i++)
                {
                    if (v.RandomProps[i] is Crate)
                    {
                        var crate = v.RandomProps[i] as Crate;

                        if (uniqueCrates.Contains(crate.SaveKey))
                        {
                            if (!string.IsNullOrWhiteSpace(v.Template.Name))
                            {
                                Console.WriteLine("Duplicate Crate Found:" + v.Template.Name);
                            }
                            continue;
                        }
                        uniqueCrates.Add(crate.SaveKey);
                        instanceCrates++;
                    }
                }
                if (v.GenericProps != null)
                {
                    for (var i = 0; i < v.GenericProps.Count; i++)
                    {
                        if (v.GenericProps[i] is Crate)
                        {
                            var crate = v.GenericProps[i] as Crate;

                            if (uniqueCrates.Contains(crate.SaveKey))
                            {
                                if (!string.IsNullOrWhiteSpace(v.Template.Name))
                                {
                                    Console.WriteLine("Duplicate Crate Found:" + v.Template.Name);
                                }
                                continue;
                            }
                            uniqueCrates.Add(crate.SaveKey);
                            instanceCrates++;
                        }
                    }
                }
                if (IsValidExploreInstance(v))
                {
                    crates += instanceCrates;
                }
            }

            return crates;
        }
        /// <summary>
        /// Sums each explorable room's RoomCountOveride when it is non-zero, otherwise its Width
        /// times Height. A 3 by 2 room gives 6, or 4 with an override of 4.
        /// </summary>
        int GetMaxScreensExplored()
        {
            var max = 0;
            foreach (var v in RoomInstances.Values)
            {
                if (IsValidExploreInstance(v))
                {
                    if (v.Template.RoomCountOveride != 0)
                    {
                        max += v.Template.RoomCountOveride;
                    }
                    else
                    {
                        max += v.Template.Height * v.Template.Width;
                    }
                }
            }
            return max;
        }

        /// <summary>
        /// Counts explorable rooms with at least one explored screen, leaving both loops at the
        /// first hit.
        /// </summary>
        public int GetRoomsExplored()
        {
            int roomsExplored = 0;

            foreach (var v in RoomInstances.Values)
            {
                if (IsValidExploreInstance(v))
                {
                    var instanceCountAdded = false;
                    for (var i = 0; i < v.Template.Width; i++)
                    {
                        for (var j = 0; j < v.Template.Height; j++)
                        {
                            var cord = new RoomCordinate(v.Id, i, j);
                            if (GlobalShare.WorldSaveState.ScreensExplored.Contains(cord))
                            {
                                instanceCountAdded = true;
                                roomsExplored++;
                                break;
                            }
                        }
                        if (instanceCountAdded)
                        {
                            break;
                        }
                    }
                }
            }

            return roomsExplored;
        }
        /// <summary>
        /// Counts explored screens per explorable room, capped at the template's RoomCountOveride
        /// when set, so the sum matches GetMaxScreensExplored. Example: 4 of 6 screens seen with an
        /// override of 3 counts 3.
        /// </summary>
        int GetScreensExplored()
        {
            int screenExplored = 0;

            foreach (var v in RoomInstances.Values)
            {
                if (IsValidExploreInstance(v))
                {
                    var cueInstanceExplored = 0;
                    for (var i = 0; i < v.Template.Width; i++)
                    {
                        for (var j = 0; j < v.Template.Height; j++)
                        {
                            var cord = new RoomCordinate(v.Id, i, j);
                            if (GlobalShare.WorldSaveState.ScreensExplored.Contains(cord))
                            {
                                cueInstanceExplored++;
                            }
                        }
                    }
                    if (v.Template.RoomCountOveride != 0 && cueInstanceExplored > v.Template.RoomCountOveride)
                    {
                        cueInstanceExplored = v.Template.RoomCountOveride;
                    }

                    screenExplored += cueInstanceExplored;
                }
            }

            return screenExplored;
        }
        #endregion

        /// <summary>
        /// Returns an id below every id in use, a new one on each call. With the save key present,
        /// it decrements the stored value, saves it and returns it: a stored -501 yields -502.
        /// Otherwise it scans room ids, IdTranslations values, prop ids and script object ids for
        /// the lowest value, starting from 0, then subtracts one and stores the result. So the
        /// first result is at most -1.
        /// </summary>
        public int GetSavedId()
        {
            if (GlobalShare.WorldSaveState.Variables.ContainsKey(dungenIdSaveKey))
            {
                var v = GlobalShare.WorldSaveState.GetValue(dungenIdSaveKey);
                v--;
                GlobalShare.WorldSaveState.SetVarible(dungenIdSaveKey, v);
                Console.WriteLine("Found stored Id:" + v);
                return v;
            }

            int lowestCase = 0;


            foreach (var o in RoomInstances.Values)
            {
                if (o.Id < lowestCase)
                    lowestCase = o.Id;

                foreach (var k in o.IdTranslations)
                {
                    if (k.Value < lowestCase)
                    {
                        lowestCase = k.Value;
                    }
                }

                // innerHighest starts at 0 and keeps the lowest prop id, so only negative prop ids
                // can lower lowestCase.
                var innerHighest = 0;
                o.GetProps((prop) =>
                 {
                     if (prop.Id < innerHighest)
                     {
                         innerHighest = prop.Id;
                     }
                     return true;
                 });
                if (innerHighest < lowestCase)
                {
                    lowestCase = innerHighest;
                }

            }
            //Added when Script Id Changed
            foreach (var v in ((Dictionary<Type, Dictionary<int, object>>)ScriptEngine.ScriptObjectsById).Values)
            {
                foreach (var k in v.Keys)
                {
                    if (k < lowestCase)
                    {
                        lowestCase = k;
                    }
                }
            }

            lowestCase -= 1;
            GlobalShare.WorldSaveState.SetVarible(dungenIdSaveKey, lowestCase);
            Console.WriteLine("Least stored Id:" + lowestCase);

            return lowestCase;
        }
    }
}
