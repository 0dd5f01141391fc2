/*
 * Tracks per-user progress that outlives any single save: lifetime stat counters, play time and
 * dead-game ids keyed by save Guid, the email and the tier derived from it, and an achievement
 * table read from a binary CSV database. The static Load() builds a fresh instance into
 * GlobalShare.UserInfo, fills the achievements, can take unlock state from the platform, and then
 * reads the user file from the platform save mount, creating the file if it is absent. Stat
 * changes and CheckSaveVarible feed achievement checks, and RegisterAchievement performs the
 * unlocks through the platform. Saves serialize through GetUserSaveData, with GlobalShare.SaveLock
 * waited on, reset and set around each Save call.
 */
#region Using Statements

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using welsalor.common;
using welsalor.common.CSVProcessor;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;

#endregion

namespace Chasm
{
	public class UserInfo
	{
        /// <summary>
        /// Written first by GetUserSaveData; Load(UserInfo, BinaryReader) reads nothing more unless
        /// the stored string equals this exactly, so its read order must stay in step with the
        /// write order.
        /// </summary>
        const string Version = "1.6";

		/// <summary>
		/// Keyed by Achievement.Id. Achievement is a struct, so a fetched entry is a copy, and a
		/// changed IsUnlocked only takes effect once the value is written back, as
		/// RegisterAchievement and Load() do.
		/// </summary>
		public readonly Dictionary<string, Achievement> Achievements = new Dictionary<string, Achievement>(); //all achievements to skip alot of database loading
		
		/// <summary>
		/// Keys are seeded by the constructor; SetStat(string, bool) stores flags here as 0 or 1
		/// beside the counters.
		/// </summary>
		public Dictionary<string, int> UserStats = new Dictionary<string , int> ();

		/// <summary>
		/// Play time per save id; SetTimePlayed overwrites an entry, while Merge keeps the larger
		/// of two values.
		/// </summary>
		public Dictionary<System.Guid, float> FullTimePlayed = new Dictionary<System.Guid, float>();

        /// <summary>
        /// Save ids, appended by Load(UserInfo, BinaryReader) and unioned by Merge without
        /// duplicates.
        /// </summary>
        public List<System.Guid> DeadGames = new List<System.Guid>();

		/// <summary>
		/// The key is seeded in the constructor, and GameWon increments it on a Normal win.
		/// </summary>
		public bool CompletedNormalGame
		{
			get{ return UserStats["NormalGamesWon"] > 0; }
		}

		public bool CompletedHardGame 
		{
			get{ return UserStats["HardGamesWon"] > 0; }
		}

        /// <summary>
        /// Set true by IncrementStat and CheckVariableAchievements; this class never reads or
        /// clears it.
        /// </summary>
        public bool NeedsSaved = false;

        /// <summary>
        /// World-save flags, 11 in all, that GetRank and GetNPCsRescuedPercetange count and that
        /// must all be true for ACH_100_NPC.
        /// </summary>
        string[] _npcVariables = new string[]
        {
            "rescued_innkeeper",
            "rescued_blacksmith",
            "rescued_crone",
            "rescued_wynn",
            "rescued_duncan",
            "rescued_ash",
            "rescued_rupert",
            "rescued_dog",
            "rescued_jinx",
            "rescued_hunter",
            "rescued_inventor"
        };

        public static string[] PotionVariables = new string[]
        {
            "potion_mana",
            "potion_health_high",
            "potion_mana_high",
            "potion_antidote",
            "potion_fury",
            "potion_slow",
            "potion_sight",
            "potion_speed",
        };

        /// <summary>
        /// Every one must be true for ACH_100_POWER; CheckSaveVarible rechecks it for any variable
        /// starting with "pu_".
        /// </summary>
        string[] _powerUpVariables = new string[]
        {
            "pu_slide",
            "pu_ledgegrab",
            "pu_walljump",
            "pu_flip",
            "pu_parachute",
            "pu_snorkel",
            "pu_lantern",
            "pu_translationbook",
        };

        /// <summary>
        /// Every one must be true for ACH_100_SIDE; ContainsVariable matches these names exactly in
        /// CheckSaveVarible.
        /// </summary>
        string[] _npcQuests = new string[]
        {
            "crone_crystalball",
            "blacksmith_hammer",
            "innkeeper_flour",
            "minemanager_allrescued",
            "wynn_cards",
            "duncan_stashes",
            "ash_recipes",
            "rupert_toy",
            "hunter_meat",
            "jinx_thieves",
            "grant_platinum",        
        };

	/// <summary>
	/// Only keys added here survive a load, because Load ignores any stored stat that is not
	/// already present. IncrementStat and SetStat(string, int) also only log unknown keys.
	/// </summary>
	public UserInfo()
	{
        // The win counters below are the ones GameWon increments and the Completed properties
        // read.
        UserStats.Add("GamesPlayed", 0);
        UserStats.Add("TreasureCollected", 0);
        UserStats.Add("EasyGamesWon", 0);
        UserStats.Add("NormalGamesWon", 0);
        UserStats.Add("HardGamesWon", 0);
        UserStats.Add("NightmareGamesWon", 0);
        UserStats.Add("MortalGamesWon", 0);
        UserStats.Add("GoldSpent", 0);
        UserStats.Add("EnemiesSlain", 0);
        UserStats.Add("TimesSaved", 0);
        UserStats.Add("Deaths", 0);
        //bosses
        UserStats.Add("wendigo_drop", 0);
        UserStats.Add("catakiller_drop", 0);
        UserStats.Add("golem_drop", 0);
        UserStats.Add("trell_drop", 0);
        UserStats.Add("shaman_drop", 0);
	}
        /// <summary>
        /// Replaces the stored time rather than adding to it.
        /// </summary>
        public void SetTimePlayed(System.Guid id, float stat)
        {
                if (FullTimePlayed.ContainsKey(id))
                {
                    FullTimePlayed[id] = stat;
                }else
                {
                    FullTimePlayed.Add(id,stat);
                }
        }

		/// <summary>
		/// A missing key reads as false, and any value of 1 or more counts as true, so counters
		/// also work as flags.
		/// </summary>
		public bool GetBoolVarible(string id)
		{
            if (UserStats.ContainsKey(id) && UserStats[id] >= 1)
            {
				return true;
			}else{
				return false;
			}
		}

		/// <summary>
		/// Unlike the int overload and IncrementStat, this one adds a missing key; it does not set
		/// NeedsSaved.
		/// </summary>
		public void SetStat(string id, bool value)
		{
			int val = value ? 1 : 0;
            if (!UserStats.ContainsKey(id))
            {
				UserStats.Add(id, val);
            }else
            {
				UserStats[id] = val;
			}
		}

		public void IncrementStat(string id)
		{
            if (UserStats.ContainsKey(id))
            {
				UserStats[id] = UserStats[id] + 1;
				NeedsSaved = true;

                // Because of the else-if, only one threshold is tried per kill: at 150 kills
                // ACH_KILL_100 is attempted, at 1000 or more only ACH_KILL_1000.
                // RegisterAchievement returns early once an achievement is unlocked, so repeated
                // calls do nothing.
                if (id == "EnemiesSlain")
                {
                    if (UserStats[id] >= 1000)
                    {
                        RegisterAchievement("ACH_KILL_1000");
                    }else
                        if (UserStats[id] >= 100)
                        {
                            RegisterAchievement("ACH_KILL_100");
                        }
                }

			}else{
				System.Console.WriteLine("********MISSING STAT:" + id);
			}
		}


        /// <summary>
        /// Runs the queued checks once CheckSaveVarible has queued an id through
        /// WorldVariablesChanged.
        /// </summary>
        public void Update(float elapsed)
        {
            if (_worldVariablesChanged)
            {
                CheckVariableAchievements();
            }
        }

        /// <summary>
        /// Returns a copy, or the Achievement.Empty sentinel for an unknown id, which callers
        /// detect with Equals.
        /// </summary>
        public Achievement GetAcheivement(string id)
        {
            if (Achievements.ContainsKey(id))
            {
                return Achievements[id];
            }

            return Achievement.Empty;
        }

        /// <summary>
        /// The guards run in order: demo mode, then the world-save "disable_achievements" flag,
        /// then an unknown id (which is logged), then an already-unlocked entry, which returns
        /// before the platform is called again.
        /// </summary>
        public void RegisterAchievement(string id)
        {
            if (GlobalShare.DemoMode) return;

            if (GlobalShare.WorldSaveState.GetBoolVarible("disable_achievements")) return;

            var achievement = GetAcheivement(id);

            if (achievement.Equals(Achievement.Empty))
            {
                System.Console.WriteLine("Missing achievement:" + id);
                return;
            }

            if (achievement.IsUnlocked) return;

            achievement.IsUnlocked = true;

            // The local copy is flagged before the platform call and then stored back, because the
            // dictionary holds its own struct copy.
            ChasmGame.Platform.UnlockAchievement(achievement);

            Achievements[id] = achievement;
        }

		/// <summary>
		/// Replaces GlobalShare.UserInfo with a new instance, discarding anything the old one held.
		/// It returns false only when the save mount cannot be opened; a blank ChasmUserInfoPath is
		/// logged and still returns true with defaults.
		/// </summary>
		public static bool Load()
        {
			System.Console.WriteLine("Initialize Achievements");

            GlobalShare.UserInfo = new UserInfo();

		    var data = CSVUtility.LoadCSVBinary(Utility.GetDirectory() + "/Content/databases/achievements.ser");

		    for (int x = 0; x < data.values.Count; x++)
		    {
		        var key = new Achievement();

		        key.Id = data.GetData(x, "id");
		        key.Name = data.GetData(x, "name");
		        key.Message = data.GetData(x, "message");
		        
                // GetDataInt yields a nullable int; when it is null, CountToUnlock keeps its
                // default of 0.
                var count = data.GetDataInt(x, "maxcount");
		        if (count != null)
		        {
		            key.CountToUnlock = (int)count;
		        }

		        key.TextureName = "Achievements/" + data.GetData(x, "icon");
		        key.StatName = data.GetData(x, "stat_name");
		        // Hidden only when the column text is exactly "1".
		        key.IsHidden = (data.GetData(x, "hidden") == "1");
		        key.PlayStationId = data.GetDataInt(x, "ps_id");

                // Dictionary.Add throws on a duplicate id in the database.
                GlobalShare.UserInfo.Achievements.Add(key.Id, key);
		    }

            // The keys are copied with ToList before the loop, so the loop that writes each
            // updated struct back is not enumerating the dictionary it changes.
            if (ChasmGame.Platform.RemoteAchievements && ChasmGame.Platform.Initialized)
            {            
                foreach (var achievementId in GlobalShare.UserInfo.Achievements.Keys.ToList())
                {
                    var achievement = GlobalShare.UserInfo.GetAcheivement(achievementId);
                    achievement.IsUnlocked = ChasmGame.Platform.IsAchievementUnlocked(achievement);
                    GlobalShare.UserInfo.Achievements[achievement.Id] = achievement;
                }
            }            

			System.Console.WriteLine("Achievements:done");
		    System.Console.WriteLine("Loading UserInfo");

            if (!string.IsNullOrWhiteSpace(ChasmGame.Platform.ChasmUserInfoPath))
            {
                // Both branches below close the mount; the creating branch closes it before Save,
                // which writes through Platform.WriteSave.
                var mountPoint = ChasmGame.Platform.OpenSaveMount();

                if (mountPoint == null)
                {
                    System.Console.WriteLine("Invalid Mount Point");
                    return false;
                }

                var filePath = Path.Combine(mountPoint, ChasmGame.Platform.ChasmUserInfoPath);

                if (File.Exists(filePath))
                {
                    using (var stream = File.OpenRead(filePath))
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        UserInfo.Load(GlobalShare.UserInfo, reader);
                    }
                    ChasmGame.Platform.CloseSaveMount();
                }
                else
                {
                    System.Console.WriteLine("UserInfo: Doesn't Exist, Creating");
                    ChasmGame.Platform.CloseSaveMount();
                    // WaitOne blocks until the lock is signalled, Reset marks a save as in
                    // progress, and Set releases it; SaveThreaded and ClearData use the same
                    // pattern.
                    GlobalShare.SaveLock.WaitOne();
                    GlobalShare.SaveLock.Reset();
                    GlobalShare.UserInfo.Save();
                    GlobalShare.SaveLock.Set();
                }
            }
            else
            {
                System.Console.WriteLine("UserInfo: Failed ,Platform Invalid ChasmUserInfoPath");
            }

          
            return true;
        }

	    /// <summary>
	    /// Sets the world variable first, then increments the counter for the current difficulty;
	    /// other difficulty values increment no counter here. A mortal win also adds
	    /// MortalGamesWon, so a mortal Hard win raises both HardGamesWon and MortalGamesWon.
	    /// </summary>
	    public void GameWon()
	    {
			GlobalShare.WorldSaveState.SetVarible("GameWon", 1);

			switch (GlobalShare.WorldSaveState.Difficulty)
			{
				case Difficulty.Easy:
					IncrementStat("EasyGamesWon");
					break;
				case Difficulty.Normal:
					IncrementStat("NormalGamesWon");
					break;
				case Difficulty.Hard:
					IncrementStat("HardGamesWon");
					break;
				case Difficulty.Nightmare:
					IncrementStat("NightmareGamesWon");
					break;
			}

			if (GlobalShare.WorldSaveState.IsMortal)
			{
				IncrementStat("MortalGamesWon");
			}
	    }

        /// <summary>
        /// Set by WorldVariablesChanged and read by Update.
        /// </summary>
        bool _worldVariablesChanged = false;

        /// <summary>
        /// Reads in the exact order GetUserSaveData writes: version, stat pairs, a discarded string
        /// list, email, play-time pairs, the platform's custom block, and dead-game ids. On a
        /// version mismatch nothing more is read and info keeps its constructor defaults.
        /// </summary>
        public static void Load(UserInfo info, BinaryReader reader)
        {
            string version = reader.ReadString();
            System.Console.WriteLine(string.Format("UserInfo v{0}", version));
            if (version == UserInfo.Version)
            {
                int count = reader.ReadInt32();
                for (int x = 0; x < count; x++)
                {
                    string key = reader.ReadString();
                    int value = reader.ReadInt32();
                    // Unknown keys are skipped, but their value has already been read, so the
                    // stream stays aligned.
                    if (info.UserStats.ContainsKey(key))
                    {
                        info.UserStats[key] = value;
                    }
                }

                // Strings counted here are read and thrown away; GetUserSaveData always writes a
                // count of 0 at this point.
                count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    reader.ReadString();
                }

                info.Email = reader.ReadString();
                // The tier is not stored; it is recomputed from the email on every load.
                info.BackerTeir = Database.ValidateEmail(info.Email);

                // Cleared so the file's entries replace the ones in memory.
                info.FullTimePlayed.Clear();

                count = reader.ReadInt32();

                for (var x = 0; x < count; x++)
                {
                    // Guid.Parse throws FormatException on malformed text, and that exception
                    // leaves this method.
                    var key = System.Guid.Parse((reader.ReadString()));
                    
                    info.FullTimePlayed.Add(key, reader.ReadSingle());
                }

                // The platform must consume exactly the bytes UserInfoCustomSave wrote, or the
                // dead-game count that follows is misread.
                ChasmGame.Platform.UserInfoCustomLoad(info, reader);

                count = reader.ReadInt32();

                for (var x = 0; x < count; x++)
                {
                    var id = System.Guid.Parse((reader.ReadString()));

                    info.DeadGames.Add(id);
                }
                
                System.Console.WriteLine("UserInfo: Loaded");
              return;
            } else {
                System.Console.WriteLine("UserInfo: Failed Version Check");
            }
        }

        /// <summary>
        /// Folds another UserInfo into GlobalShare.UserInfo. Stats keep the larger value per key
        /// (local GamesPlayed 3 with incoming 5 gives 5, with incoming 2 stays 3), and unknown keys
        /// are added. Email and tier change only for a non-blank incoming email, play time keeps
        /// the larger value per id, and dead games are unioned. Achievements are not merged.
        /// </summary>
        public static void Merge(UserInfo info)
        {
            foreach (var s in info.UserStats)
            {
                var id = s.Key;
                if (GlobalShare.UserInfo.UserStats.ContainsKey(id))
                {
                    if (GlobalShare.UserInfo.UserStats[id] < s.Value)
                    {
                        GlobalShare.UserInfo.UserStats[id] = s.Value;
                    }
                }
                else
                {
                    GlobalShare.UserInfo.UserStats.Add(id, s.Value);
                }
            }

            if (!string.IsNullOrWhiteSpace(info.Email))
            {
                GlobalShare.UserInfo.Email = info.Email;
                GlobalShare.UserInfo.BackerTeir = Database.ValidateEmail(info.Email);
            }


            foreach (var id in info.FullTimePlayed)
            {
                var key = id.Key;
                if (GlobalShare.UserInfo.FullTimePlayed.ContainsKey(key))
                {
                    if (GlobalShare.UserInfo.FullTimePlayed[key] < id.Value)
                    {
                        GlobalShare.UserInfo.FullTimePlayed[key] = id.Value;
                    }
                }
                else
                {
                    GlobalShare.UserInfo.FullTimePlayed.Add(key,id.Value);
                }
            }


            foreach (var d in info.DeadGames)
            {
                if (!GlobalShare.UserInfo.DeadGames.Contains(d))
                {
                    GlobalShare.UserInfo.DeadGames.Add(d);
                }
            }
        }

        /// <summary>
        /// The BinaryWriter is not disposed, because disposing it closes the MemoryStream; the
        /// caller owns the returned stream, whose Position sits at its end after the writes.
        /// </summary>
        public MemoryStream GetUserSaveData()
        {

            var buffer = new MemoryStream();

            var writer = new BinaryWriter(buffer);
            // BinaryWriter.Write(string) writes a length prefix, which ReadString expects.
            writer.Write(UserInfo.Version);
            writer.Write(UserStats.Count);
            foreach (var s in UserStats.Keys)
            {
                writer.Write(s);
                int count = UserStats[s];
                writer.Write(count);
            }

            // Keeps the slot for the list that Load reads and discards.
            writer.Write(0);

            writer.Write(Email.NullCheck());

            writer.Write(FullTimePlayed.Count);

            foreach (var entry in FullTimePlayed)
            {
                // Guid.ToString uses the default hyphenated format, which Guid.Parse reads back.
                writer.Write(entry.Key.ToString());
                writer.Write(entry.Value);
            }

            ChasmGame.Platform.UserInfoCustomSave(this,writer);

            writer.Write(DeadGames.Count);

            foreach (var guid in DeadGames)
            {
                writer.Write(guid.ToString());
            }

            writer.Flush();

            return buffer;
        }        

        /// <summary>
        /// The lock is taken on the calling thread, so the caller blocks until any earlier save
        /// releases it. The save then runs on a Task, and the lock is set afterwards whether Save
        /// returns or throws; ShowSavingGUI is cleared on both paths.
        /// </summary>
        public void SaveThreaded()
        {
            GlobalShare.SaveLock.WaitOne();
            GlobalShare.SaveLock.Reset();
            var task = new Task(() =>
            {
                try
                {
                    GlobalShare.Menus.ShowSavingGUI = true;
                    Save();
                    GlobalShare.Menus.ShowSavingGUI = false;
                }catch(System.Exception ex)
                {
                    GlobalShare.Menus.ShowSavingGUI = false;
                }
                GlobalShare.SaveLock.Set();
            });

            task.Start();
        }

        /// <summary>
        /// Runs synchronously and does not touch SaveLock; Load(), ClearData and SaveThreaded take
        /// the lock around their calls.
        /// </summary>
        public void Save()
        {
            if (!string.IsNullOrWhiteSpace(ChasmGame.Platform.ChasmUserInfoPath))
            {
                using (var stream = GetUserSaveData())
                {
                    ChasmGame.Platform.WriteSave(ChasmGame.Platform.ChasmUserInfoPath, stream);
                }
            }
            else
            {
                System.Console.WriteLine("UserInfo:Save: Failed , ChasmGame.Platform.ChasmUserInfoPath is empty");
            }
        }

        public string Email { get; set; }
        public Tier BackerTeir { get; set; }

        /// <summary>
        /// Only existing keys are overwritten, and NeedsSaved is not set. The gold check is strict:
        /// 5000 does not trigger ACH_SPEND_5000, but 5001 does.
        /// </summary>
        public void SetStat(string s, int v)
        {
			if (UserStats.ContainsKey(s))
			{
                UserStats[s] = v;

                if (s == "GoldSpent" && UserStats[s] > 5000)
                {
                    RegisterAchievement("ACH_SPEND_5000");
                }

			}else{
				System.Console.WriteLine("********MISSING STAT:" + s);
			}
        }

        /// <summary>
        /// A missing key and a zero counter both return 0.
        /// </summary>
        public int GetStat(string id)
        {
            if (UserStats.ContainsKey(id))
            {
                return UserStats[id];
            }
            return 0;
        }

        /// <summary>
        /// Rank 1 needs all 11 flags set and PlayTime at or under 18000; rank 2 needs PlayTime at
        /// or under 36000 and at least 11 / 2 = 5 flags (integer division); anything else is 3. For
        /// example, all 11 rescued at 20000 gives rank 2, and 4 rescued at 10000 gives rank 3.
        /// </summary>
        public int GetRank()
        {
            var rank = 3;
            var count = 0;
            for (var x = 0; x < _npcVariables.Length; x++)
            {
                if (GlobalShare.WorldSaveState.GetBoolValue(_npcVariables[x]))
                {
                    count++;
                }
            }

            // The constants treat PlayTime as seconds.
            const int hour1 = 60 * 60 * 5; // 5 hours = 18000
            const int hour2 = 60 * 60 * 10; // 10 hours = 36000

            if (GlobalShare.PlayTime <= hour1 && _npcVariables.Length == count)
            {
                rank = 1;
            }
            else if (GlobalShare.PlayTime <= hour2 && count >= _npcVariables.Length / 2)
            {
                rank = 2;
            }
            return rank;
        }

        public float GetNPCsRescuedPercetange()
        {
            var percent = 0f;
            var count = 0;
            for (var x = 0; x < _npcVariables.Length; x++)
            {
                if (GlobalShare.WorldSaveState.GetBoolValue(_npcVariables[x]))
                {
                    count++;
                }
            }

            // The float cast avoids integer division: 4 of 11 gives about 36.36.
            percent = (count/(float)_npcVariables.Length)*100;    

            return percent;
        }

        /// <summary>
        /// Zeroes every stat value but keeps the keys; achievements, play time and dead games are
        /// left as they are. It then saves synchronously under SaveLock.
        /// </summary>
        internal void ClearData()
        {
            Email = string.Empty;
            BackerTeir = Tier.None;
            // Keys are copied to a list first, so the loop that writes values does not enumerate
            // the dictionary it changes.
            var stats = new List<string>();
            foreach (var s in UserStats.Keys)
            {
                stats.Add(s);
            }
            foreach (var s in stats)
            {
                UserStats[s] = 0;
            }

            GlobalShare.SaveLock.WaitOne();GlobalShare.SaveLock.Reset();
            Save();
            GlobalShare.SaveLock.Set();
        }

	    /// <summary>
	    /// Types are compared exactly, so a subclass of a boss type matches no branch. At most one
	    /// boss achievement is tried per call, besides the kill-count ones from IncrementStat.
	    /// </summary>
	    public void EnemyKilled(System.Type type)
	    {
			IncrementStat("EnemiesSlain");

            if (type == typeof(Wendigo))
            {
                RegisterAchievement("ACH_BOSS_WEN");
            }else
                if (type == typeof(Trell))
                {
                    RegisterAchievement("ACH_BOSS_KING");
                }
                else
                    if (type == typeof(BossMaggot))
                    {
                        RegisterAchievement("ACH_BOSS_CATA");
                    }
                    else
                        if (type == typeof(Shaman))
                        {
                            RegisterAchievement("ACH_BOSS_SHA");
                        }
                        else
                            if (type == typeof(Ulak))
                            {
                                RegisterAchievement("ACH_BOSS_ULAK");
                            }
                            else
                                if (type == typeof(BossStatue))
                                {
                                    RegisterAchievement("ACH_BOSS_GOL");
                                }else
                                if(type == typeof(ArenaMonster))
                                {
                                    RegisterAchievement("ACH_GLADIATOR");
                                }
	    }

        /// <summary>
        /// Ids queued by WorldVariablesChanged; entries may repeat, and the list is emptied after
        /// each check.
        /// </summary>
        List<string> _variableList = new List<string>();

        /// <summary>
        /// Unknown ids, such as plain variable names from CheckSaveVarible's fallback, come back as
        /// Empty and are skipped. A case that fails its condition continues to the next entry, and
        /// the final Clear drops it, so it is only checked again when queued again.
        /// </summary>
        public void CheckVariableAchievements()
        {
            for(var t = 0;t<_variableList.Count;t++)
            {
                var id = _variableList[t];

                var a = GetAcheivement(id);

                if (a.IsUnlocked) continue;
                if (a.Equals(Achievement.Empty)) continue;

                NeedsSaved = true;

                switch(a.Id)
                {
                    case "ACH_100_JOURNAL":
                        // Unlocks once the player's note count reaches the number of Note items in
                        // the database.
                        var count = GlobalShare.LocalPlayer.PlayerNoteCount();
                        var totalCount = Database.GetItemByType<Item>(ItemType.Note).Count;
                        if (count < totalCount) continue;
                        RegisterAchievement("ACH_100_JOURNAL");
                        break;
                    case "ACH_100_POWER":
                        if (!HasAllVariables(_powerUpVariables)) continue;
                        RegisterAchievement("ACH_100_POWER");
                        break;
                    // Crate, map and bestiary carry no condition here, so they unlock as soon as
                    // their id is queued, for instance by a world variable with exactly that name
                    // reaching the fallback in CheckSaveVarible.
                    case "ACH_100_CRATE":
                        RegisterAchievement("ACH_100_CRATE");
                        break;
                    case "ACH_100_NPC":
                        if (!HasAllVariables(_npcVariables)) continue;
                        RegisterAchievement("ACH_100_NPC");
                        break;
                    case "ACH_100_SIDE":
                        if (!HasAllVariables(_npcQuests)) continue;
                        RegisterAchievement("ACH_100_SIDE");
                        break;
                    case "ACH_100_MAP":
                        RegisterAchievement("ACH_100_MAP");
                        break;
                    case "ACH_100_BESTIARY":
                        RegisterAchievement("ACH_100_BESTIARY");
                        break;
                    case "ACH_BEAT_HARD":
                        // Checks the current save's difficulty when GameWon is set, and requires
                        // exactly Hard.
                        if (GlobalShare.WorldSaveState.Difficulty != Difficulty.Hard) continue;
                        RegisterAchievement("ACH_BEAT_HARD");
                        break;
                    case "ACH_BEAT_MORTAL":
                        if (!GlobalShare.WorldSaveState.IsMortal) continue;
                        RegisterAchievement("ACH_BEAT_MORTAL");
                        break;
                }
            }
            _variableList.Clear();
        }
        

        /// <summary>
        /// Returns true for an empty array.
        /// </summary>
        public bool HasAllVariables(string[] variables)
        {
            foreach (var name in variables)
            {
                if (!GlobalShare.WorldSaveState.GetBoolValue(name))
                {
                    return false;
                }
            }   
            return true;
        }

        /// <summary>
        /// Uses ordinal, case-sensitive string equality.
        /// </summary>
        public bool ContainsVariable(string[] variables, string variable)
        {
            for (var x = 0; x < variables.Length; x++)
            {
                if (variables[x] == variable)
                {
                    return true;
                }
            }  
            return false;
        }

        private void WorldVariablesChanged(string var)
        {
            _variableList.Add(var);
            _worldVariablesChanged = true;
        }

        /// <summary>
        /// The checks run in order, and each match returns. "pu_lantern" queues ACH_100_SIDE and
        /// ACH_100_POWER, "rescued_dog" queues ACH_100_NPC, "GameWon" queues both beat checks, and
        /// "wynn_cards" queues ACH_100_SIDE. Any other name is queued as is.
        /// </summary>
        public void CheckSaveVarible(string var)
        {
            if (var.StartsWith("pu_"))
            {
                WorldVariablesChanged("ACH_100_SIDE");
                WorldVariablesChanged("ACH_100_POWER");
                return;
            }
            if (var.StartsWith("rescued_"))
            {
                WorldVariablesChanged("ACH_100_NPC");
                return;
            }
            if (var == "GameWon")
            {
                WorldVariablesChanged("ACH_BEAT_MORTAL");
                WorldVariablesChanged("ACH_BEAT_HARD");
                return;
            }
            if (ContainsVariable(_npcQuests, var))
            {
                WorldVariablesChanged("ACH_100_SIDE");
                return;
            }

            WorldVariablesChanged(var);
        }
        
	}

    /// <summary>
    /// A value type, so every read from the dictionary yields an independent copy.
    /// </summary>
    public struct Achievement
    {
        /// <summary>
        /// Sentinel returned for unknown ids; the default Equals compares all fields, so only a
        /// value with Id "Empty" and all other fields at their defaults equals it.
        /// </summary>
        public static Achievement Empty = new Achievement()
        {
            Id = "Empty"
        };
        public string Id;
        public int CountToUnlock;
        public bool IsUnlocked;
        public string Name;
        public string StatName;
        public string TextureName;
        public bool IsHidden;
        public string Message;
        /// <summary>
        /// Taken from the "ps_id" column; it is null when that column yields no integer.
        /// </summary>
        public int? PlayStationId;
    }
}
