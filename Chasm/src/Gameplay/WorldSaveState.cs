/*
 * Holds one save slot's world progress (variables, explored areas and screens, bestiary counters,
 * player snapshot, difficulty, seed and overworld data) and moves it between the live game and a
 * binary save file. Saving runs SetData to copy the live player into PlayerSaveData, then
 * Save(BinaryWriter) writes a fixed field order into memory, and the platform layer writes it out,
 * optionally on a background task guarded by GlobalShare.SaveLock. Loading reads the same order
 * back, branching on the stored version string, and IntializeWorldData then pushes the loaded
 * state into the local player and fills in missing bestiary counters. Scripts read and write the
 * Variables dictionary through the ScriptMethod members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using Chasm.Menus;

namespace Chasm.Gameplay
{
	[ScriptEntity(true)]
	public class WorldSaveState
	{
		public enum VersionInfo
		{
			Legacy,
			Unknown,
			Current
		}

		/// <summary>
		/// Kept on the instance so the completion delegate built in SaveThread reads it when the
		/// save finishes; each SaveThread call replaces it.
		/// </summary>
		private Action _saveThreadCallback;

		private int _seed;

		/// <summary>
		/// Raw overworld block kept from Load, so a save made while GlobalShare.World is null can
		/// write the same bytes back unchanged.
		/// </summary>
		public byte[] OverWorldSaveState;

		public List<string> AreasExplored { get; set; }

		public CurrentRoomData CurrentRoom { get; set; }

		/// <summary>
		/// Keyed by enemy Type; it is written by type name and resolved with Type.GetType on load,
		/// so it only holds types that resolved.
		/// </summary>
		public Dictionary<Type, EnemyCounter> EnemiesKilled = new Dictionary<Type, EnemyCounter>();

		public CurrentRoomData PerchRoom { get; set; }

		public Dictionary<string, List<int>> DungeonsExplored { get; set; }

		public bool IsNewGame { get; set; }

		public GameMode Mode { get; set; }

		public PlayerSaveData PlayerSaveData { get; set; }

		public string ProfileIconKey { get; set; }

		public Chasm.Menus.ProfileIcon ProfileIcon { get; set; }

		public int SaveSlot { get; set; }

		public HashSet<RoomCordinate> ScreensExplored { get; set; }

		public Dictionary<int, RoomMark> RoomMarks { get; set; }

		public int MaxScreensExplored { get; set; }

		public Difficulty Difficulty { get; set; }

		public string DifficultyString
		{
			get
			{
				return GetDifficultyString(Difficulty);
			}
		}

		/// <summary>
		/// Any value not matched, Normal included, falls through to the normal label.
		/// </summary>
		public static string GetDifficultyString(Difficulty diff)
		{
			switch (diff)
			{
			case Difficulty.Easy:
				return Database.GetString("label_easy", null);
			case Difficulty.Hard:
				return Database.GetString("label_hard", null);
			case Difficulty.Nightmare:
				return Database.GetString("label_nightmare", null);
			case Difficulty.Normal:
			default:
				return Database.GetString("label_normal", null);
			}
		}

		public bool IsMortal { get; set; }

		public bool Died { get; set; }

		/// <summary>
		/// Setting the seed also refreshes SeedHex as upper-case hex, e.g. 255 gives "FF".
		/// </summary>
		public int Seed
		{
			get
			{
				return _seed;
			}
			set
			{
				SeedHex = value.ToString("X");
				_seed = value;
			}
		}

		public Guid UniqueId { get; set; }

		public bool UniqueIdSaved { get; set; }

		public string OverworldFileName { get; set; }

		public float OverworldFileVersion { get; set; }

		public string GameBuildVersion { get; set; }

		public string LastKnownArea { get; set; }

		public string LastKnownSubArea { get; set; }

		/// <summary>
		/// t must already be a key, as IntializeWorldData ensures for each type in
		/// Database.EnemyTypeList, because the dictionary indexer throws for a missing key. The
		/// counter is stored back after each change. It unlocks once Current reaches Needed or when
		/// unlock is passed; with Needed 4 the fourth kill unlocks it.
		/// </summary>
		public void KilledEnemy(Type t, bool unlock)
		{
			GlobalShare.UserInfo.EnemyKilled(t);
			var enemyCounter = EnemiesKilled[t];
			enemyCounter.Current += 1;
			EnemiesKilled[t] = enemyCounter;
			// Already unlocked entries skip this block, so the sound, message and completion check
			// happen once per type.
			if (!enemyCounter.Unlocked && (enemyCounter.Current >= enemyCounter.Needed || unlock))
			{
				enemyCounter.Unlocked = true;
				EnemiesKilled[t] = enemyCounter;
				SoundHelper.Play(SoundNames.UNLOCK_EXTRA, 0.5f, 0f);
				var enemyData = Database.GetEnemyData(t);
				GlobalShare.World.MessageDisplay.AddStatusMessage(enemyData.Name + " " + Database.GetString("bestiary_unlocked", null));
				// Scans every counter; only when none is still locked is ACH_100_BESTIARY checked.
				var isAllUnlocked = true;
				foreach (var keyValuePair in EnemiesKilled)
				{
					if (!keyValuePair.Value.Unlocked)
					{
						isAllUnlocked = false;
						break;
					}
				}
				if (isAllUnlocked)
				{
					GlobalShare.UserInfo.CheckSaveVarible("ACH_100_BESTIARY");
				}
			}
		}

		public void DebugEnemyUnlock(bool random)
		{
			// Iterates a copied key list so that writing values back does not alter the collection
			// being enumerated.
			foreach (var type in EnemiesKilled.Keys.ToList<Type>())
			{
				var enemyCounter = EnemiesKilled[type];
				// random picks unlock state separately per type; otherwise every type is unlocked.
				enemyCounter.Unlocked = (random ? Utility.RandomBetween(0, 3) < 2 : true);
				EnemiesKilled[type] = enemyCounter;
			}
		}

		/// <summary>
		/// Sets the rare or uncommon drop flag for the type; t must already be a key.
		/// </summary>
		public void SetItemDropped(Type t, bool rare)
		{
			var enemyCounter = EnemiesKilled[t];
            if (rare)
            {
                enemyCounter.DroppedRare = true;
            }
            else
            {
                enemyCounter.DroppedUncommon = true;
            }
			EnemiesKilled[t] = enemyCounter;
		}

		public Dictionary<string, int> Variables { get; set; }

		public string SeedHex { get; private set; }

		public DebugParameters DebugParameters = new DebugParameters();

		public int CratesKilled { get; set; }

		public int CrateCount { get; set; }

		public string Filename
		{
			get
			{
				// Name depends only on the slot, e.g. SaveSlot 2 gives "slot2.sav".
				return string.Format("slot{0}.sav", SaveSlot);
			}
		}

		/// <summary>
		/// Allocates every collection so a fresh state can be saved straight away; UniqueIdSaved
		/// stays false until this state is written or loaded.
		/// </summary>
		public WorldSaveState()
		{
			Variables = new Dictionary<string, int>();
			AreasExplored = new List<string>();
			DungeonsExplored = new Dictionary<string, List<int>>();
			ScreensExplored = new HashSet<RoomCordinate>();
			RoomMarks = new Dictionary<int, RoomMark>();
			IsNewGame = true;
			PlayerSaveData = new PlayerSaveData();
			PlayerSaveData.Stats = new PlayerStats();
			this.CurrentRoom = new CurrentRoomData();
			UniqueId = Guid.NewGuid();
			PlayerSaveData.Explored = "0%";
			UniqueIdSaved = false;
			this.Difficulty = Difficulty.Normal;
			GameBuildVersion = string.Empty;
		}

		/// <summary>
		/// A missing name reads as -1, and only exactly 1 counts as true, so a stored 2 reads as
		/// false.
		/// </summary>
		public bool GetBoolValue(string name)
		{
			int num = -1;
			if (Variables.ContainsKey(name))
			{
				num = Variables[name];
			}
			return num == 1;
		}

		[ScriptMethod("Get World variable", (ParameterType)5)]
		public bool GetBoolVarible(string name)
		{
			int num = -1;
			if (Variables.ContainsKey(name))
			{
				num = Variables[name];
			}
			return num == 1;
		}

		/// <summary>
		/// Returns true only for the listed reward names when GlobalShare.UserInfo.BackerTeir
		/// reaches the tier each one needs; null or any other name gives false.
		/// </summary>
		[ScriptMethod]
		public bool ValidateReward(string reward)
		{
			if (reward != null)
			{
				if (reward == "sword_gildian")
				{
					if (GlobalShare.UserInfo.BackerTeir >= Tier.Tier2)
					{
						return true;
					}
				}
				else if (reward == "sword_vipera")
				{
					if (GlobalShare.UserInfo.BackerTeir >= Tier.Tier3)
					{
						return true;
					}
				}
				else if ((reward == "sword_elven" || reward == "accessory_elvennecklace" || reward == "bluecanary") && GlobalShare.UserInfo.BackerTeir >= Tier.Tier4)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns -1 for a missing name, so a stored -1 cannot be told apart from an absent one.
		/// </summary>
		public int GetValue(string name)
		{
			if (Variables.ContainsKey(name))
			{
				return Variables[name];
			}
			return -1;
		}

		[ScriptMethod("Get World Varible", (ParameterType)5)]
		public int GetVarible(string name)
		{
			if (Variables.ContainsKey(name))
			{
				return Variables[name];
			}
			return -1;
		}

		/// <summary>
		/// Seeds Utility.RandSequential from the saved seed, then either restores the player from
		/// the loaded snapshot or sets up a new game; the bestiary fill at the end runs in both
		/// cases.
		/// </summary>
		public static void IntializeWorldData(WorldSaveState worldData)
		{
			Utility.RandSequential = new FastRandom(worldData.Seed);
			if (!worldData.IsNewGame)
			{
				var localPlayer = GlobalShare.LocalPlayer;
				localPlayer.PositionF = worldData.PlayerSaveData.PositionF;
				localPlayer.SavePosition = worldData.PlayerSaveData.PositionF;
				localPlayer.SaveRoomId = worldData.CurrentRoom.Id;
				// Null equipment slots become Item.Empty so the Intialize calls below and
				// UpdateItemRef have an item to work on.
				localPlayer.EQAcc1 = worldData.PlayerSaveData.EQAcc1 ?? Item.Empty;
				localPlayer.EQAcc2 = worldData.PlayerSaveData.EQAcc2 ?? Item.Empty;
				localPlayer.EQBody = worldData.PlayerSaveData.EQBody ?? Item.Empty;
				localPlayer.EQHead = worldData.PlayerSaveData.EQHead ?? Item.Empty;
				localPlayer.ItemHand = worldData.PlayerSaveData.ItemHand ?? Item.Empty;
				localPlayer.WeaponHand = worldData.PlayerSaveData.WeaponHand ?? Item.Empty;
				localPlayer.EQAcc1.Intialize();
				localPlayer.EQAcc2.Intialize();
				localPlayer.EQBody.Intialize();
				localPlayer.EQHead.Intialize();
				localPlayer.ItemHand.Intialize();
				localPlayer.WeaponHand.Intialize();
				// Only Nightmare keeps the saved current HP; other difficulties start with full HP
				// from the stats.
				if (worldData.Difficulty == Difficulty.Nightmare)
				{
					localPlayer.HPCurrent = worldData.PlayerSaveData.HPCurrent;
				}
				else
				{
					localPlayer.HPCurrent = worldData.PlayerSaveData.Stats.HP;
				}
				if (!string.IsNullOrEmpty(worldData.PlayerSaveData.Name))
				{
					localPlayer.Name = worldData.PlayerSaveData.Name;
				}
				// Copies a saved list into a fresh player list and initialises each item; a null
				// saved list leaves the player list empty.
				Action<List<Item>, List<Item>> action = delegate (List<Item> items, List<Item> list)
				{
					if (list != null)
					{
						foreach (var item in list)
						{
							items.Add(item);
							item.Intialize();
						}
					}
				};
				localPlayer.ItemsAccessories = new List<Item>();
				localPlayer.ItemsBody = new List<Item>();
				localPlayer.ItemsFeet = new List<Item>();
				localPlayer.ItemsWeaponHand = new List<Item>();
				localPlayer.ItemsActiveHand = new List<Item>();
				localPlayer.ItemsHead = new List<Item>();
				localPlayer.ItemsInventory = new List<Item>();
				action(localPlayer.ItemsAccessories, worldData.PlayerSaveData.ItemsAccessories);
				action(localPlayer.ItemsBody, worldData.PlayerSaveData.ItemsBody);
				action(localPlayer.ItemsWeaponHand, worldData.PlayerSaveData.ItemsWeaponHand);
				action(localPlayer.ItemsActiveHand, worldData.PlayerSaveData.ItemsActiveHand);
				action(localPlayer.ItemsHead, worldData.PlayerSaveData.ItemsHead);
				action(localPlayer.ItemsInventory, worldData.PlayerSaveData.ItemsInventory);
				// Rebinds each equipped slot to the matching instance in the rebuilt lists, so an
				// equipped item and its list entry are the same object. EQAcc1 runs before EQAcc2
				// so that two accessories with the same ID bind to different entries.
				WorldSaveState.UpdateItemRef(ref localPlayer.ItemHand, ref localPlayer.ItemsActiveHand);
				WorldSaveState.UpdateItemRef(ref localPlayer.WeaponHand, ref localPlayer.ItemsWeaponHand);
				WorldSaveState.UpdateItemRef(ref localPlayer.EQHead, ref localPlayer.ItemsHead);
				WorldSaveState.UpdateItemRef(ref localPlayer.EQBody, ref localPlayer.ItemsBody);
				WorldSaveState.UpdateItemRef(ref localPlayer.EQAcc1, ref localPlayer.ItemsAccessories);
				WorldSaveState.UpdateItemRef(ref localPlayer.EQAcc2, ref localPlayer.ItemsAccessories);
				localPlayer.MPCurrent = worldData.PlayerSaveData.MPCurrent;
				localPlayer.Stats = worldData.PlayerSaveData.Stats;
				GlobalShare.PlayTime = (float)worldData.PlayerSaveData.TimePlayed.TotalSeconds;
			}
			else
			{
				if (!string.IsNullOrEmpty(worldData.PlayerSaveData.Name))
				{
					GlobalShare.LocalPlayer.Name = worldData.PlayerSaveData.Name;
				}
				// A new game starts with armor_quilted added to the inventory and equipped on the
				// body.
				var localPlayer = Database.GetItem("armor_quilted", true);
				GlobalShare.LocalPlayer.AddItem(localPlayer);
				GlobalShare.LocalPlayer.EQBody = localPlayer;
			}
			// Adds a counter for each enemy type not already present, which also covers loaded
			// saves that lack an entry for a type.
			foreach (Type enemyType in Database.EnemyTypeList)
			{
				if (!worldData.EnemiesKilled.ContainsKey(enemyType))
				{
					if (Database.EnemySpawnInfo[enemyType].BestiaryUnlockMax == 1)
					{
						worldData.EnemiesKilled.Add(enemyType, new EnemyCounter
						{
							Current = 0,
							Needed = 1
						});
					}
					else
					{
						// A BestiaryUnlockMax above 1 bounds the random kill target; zero or less
						// falls back to 15. For example, a max of 8 draws Needed from
						// RandomBetween(4, 8).
						var max = Database.EnemySpawnInfo[enemyType].BestiaryUnlockMax > 1 ? Database.EnemySpawnInfo[enemyType].BestiaryUnlockMax : 15;
						worldData.EnemiesKilled.Add(enemyType, new EnemyCounter
						{
							Current = 0,
							Needed = Utility.RandomBetween(4, max)
						});
					}
				}
			}
		}

		/// <summary>
		/// Maps only the recognised version strings to floats; anything else, null included, gives
		/// -1, which Load rejects.
		/// </summary>
		public static float GetVersion(string v)
		{
			if (v != null)
			{
				if (v == "1.79")
				{
					return 1.79f;
				}
				if (v == "1.78")
				{
					return 1.78f;
				}
				if (v == "1.77")
				{
					return 1.77f;
				}
				if (v == "1.76")
				{
					return 1.76f;
				}
				if (v == "1.75")
				{
					return 1.75f;
				}
			}
			return -1f;
		}

		/// <summary>
		/// Reads fields in the order Save(BinaryWriter) writes them, branching on the file's
		/// version. Any exception, such as a truncated stream or an unparsable Guid, makes it
		/// return null.
		/// </summary>
		public static WorldSaveState Load(BinaryReader read)
		{
			WorldSaveState result;
			try
			{
				var worldSaveState = new WorldSaveState();
				worldSaveState.Variables = new Dictionary<string, int>();
				var v = read.ReadString();
				var version = GetVersion(v);
				if (version <= 0f)
				{
					Console.WriteLine("Invalid save data current:{0} file:{1}", WorldSaveState.CurrentSaveVersion, v);
					result = null;
					return result;
				}
				worldSaveState.SaveSlot = read.ReadInt32();
				worldSaveState.ProfileIconKey = read.ReadString();
				if (string.IsNullOrEmpty(worldSaveState.ProfileIconKey))
				{
					worldSaveState.ProfileIconKey = "";
				}
				worldSaveState.ProfileIcon = new Chasm.Menus.ProfileIcon(worldSaveState.ProfileIconKey);
				worldSaveState.IsNewGame = read.ReadBoolean();
				// Before 1.77 difficulty was a single flag: true maps to Hard, false to Normal.
				if (version < 1.77f)
				{
					if (read.ReadBoolean())
					{
						worldSaveState.Difficulty = Difficulty.Hard;
					}
					else
					{
						worldSaveState.Difficulty = Difficulty.Normal;
					}
				}
				else
				{
					worldSaveState.Difficulty = (Difficulty)read.ReadByte();
				}
				worldSaveState.IsMortal = read.ReadBoolean();
				worldSaveState.Died = read.ReadBoolean();
				// Variable count followed by that many name and value pairs.
				int num = read.ReadInt32();
				for (int i = 0; i < num; i++)
				{
					var key = read.ReadString();
					var value = read.ReadInt32();
					worldSaveState.Variables.Add(key, value);
				}
				worldSaveState.PlayerSaveData = new PlayerSaveData();
				worldSaveState.PlayerSaveData.Load(read, version);
				worldSaveState.Seed = read.ReadInt32();
				worldSaveState.SeedHex = worldSaveState.Seed.ToString("X");
				worldSaveState.CurrentRoom = new CurrentRoomData();
				worldSaveState.CurrentRoom.Load(read);
				worldSaveState.Mode = (GameMode)read.ReadInt32();
				worldSaveState.AreasExplored = new List<string>();
				int num2 = read.ReadInt32();
				for (int j = 0; j < num2; j++)
				{
					worldSaveState.AreasExplored.Add(read.ReadString());
				}
				worldSaveState.DungeonsExplored = new Dictionary<string, List<int>>();
				num2 = read.ReadInt32();
				for (int j = 0; j < num2; j++)
				{
					var key2 = read.ReadString();
					var num3 = read.ReadInt32();
					var list = new List<int>();
					worldSaveState.DungeonsExplored.Add(key2, list);
					for (int j2 = 0; j2 < num3; j2++)
					{
						var item = read.ReadInt32();
						list.Add(item);
					}
				}
				worldSaveState.ScreensExplored = new HashSet<RoomCordinate>();
				num2 = read.ReadInt32();
				for (int j = 0; j < num2; j++)
				{
					worldSaveState.ScreensExplored.Add(RoomCordinate.Load(read));
				}
				// The perch room and bestiary sections are read only while bytes remain in the
				// stream; Save always writes both.
				if (read.BaseStream.Position < read.BaseStream.Length)
				{
					worldSaveState.PerchRoom = new CurrentRoomData();
					worldSaveState.PerchRoom.Load(read);
				}
				if (read.BaseStream.Position < read.BaseStream.Length)
				{
					num2 = read.ReadInt32();
					for (int j = 0; j < num2; j++)
					{
						var name = read.ReadString();
						var type = Type.GetType(name);
						var current = read.ReadInt32();
						var needed = read.ReadInt32();
						var unlocked = read.ReadBoolean();
						var droppedUncommon = read.ReadBoolean();
						var droppedRare = read.ReadBoolean();
						// An unresolved type name is dropped, but its five fields are still read
						// so the stream stays aligned.
						if (type != null)
						{
							worldSaveState.EnemiesKilled.Add(type, new EnemyCounter
							{
								Current = current,
								Needed = needed,
								Unlocked = unlocked,
								DroppedUncommon = droppedUncommon,
								DroppedRare = droppedRare
							});
						}
					}
				}
				worldSaveState.OverworldFileName = read.ReadString();
				var s = read.ReadString();
				worldSaveState.UniqueId = Guid.Parse(s);
				worldSaveState.UniqueIdSaved = true;
				worldSaveState.CratesKilled = read.ReadInt32();
				worldSaveState.CrateCount = read.ReadInt32();
				// Room marks exist only from 1.77, and the build version string only from 1.79.
				if (version >= 1.77f)
				{
					num = read.ReadInt32();
					for (int i = 0; i < num; i++)
					{
						var key7 = read.ReadInt32();
						var roomMark = RoomMark.Load(read);
						worldSaveState.RoomMarks.Add(key7, roomMark);
					}
					if (version >= 1.79f)
					{
						worldSaveState.GameBuildVersion = read.ReadString();
					}
				}
				var flag = read.ReadBoolean();
				if (flag)
				{
					// Files older than 1.76 store the overworld block with no version or length
					// prefix, so the file version is reused as the overworld version.
					if (version < 1.76f)
					{
						worldSaveState.OverworldFileVersion = version;
						worldSaveState.OverWorldSaveState = read.ReadAllBytes();
						result = worldSaveState;
						return result;
					}
					worldSaveState.OverworldFileVersion = read.ReadSingle();
					var num4 = read.ReadInt32();
					worldSaveState.OverWorldSaveState = read.ReadBytes(num4);
				}
				result = worldSaveState;
			}
			catch (Exception)
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Opens the platform save mount, combines it with the user save directory and filename,
		/// and parses the file; a missing mount or file gives null.
		/// </summary>
		public static WorldSaveState Load(string filename)
		{
			var text = ChasmGame.Platform.OpenSaveMount(false);
			if (text == null)
			{
				Console.WriteLine("Invalid Mount Point");
				return null;
			}
			var path = Path.Combine(text, ChasmGame.Platform.ChasmUserSaveDir, filename);
			if (File.Exists(path))
			{
				WorldSaveState result;
				using (var fileStream = File.OpenRead(path))
				{
					var reader = new BinaryReader(fileStream);
					var worldSaveState = WorldSaveState.Load(reader);
					if (worldSaveState == null)
					{
						result = null;
					}
					else
					{
						result = worldSaveState;
					}
				}
				return result;
			}
			else
			{
				ChasmGame.Platform.CloseSaveMount();
				return null;
			}
		}

		/// <summary>
		/// The writer is left undisposed because disposing it would close the stream being
		/// returned.
		/// </summary>
		private MemoryStream GetSaveMemoryStream()
		{
			var memoryStream = new MemoryStream();
			var binaryWriter = new BinaryWriter(memoryStream);
			Save(binaryWriter);
			binaryWriter.Flush();
			return memoryStream;
		}

		/// <summary>
		/// block runs the save on the caller's thread; otherwise it runs on a task and shows the
		/// saving GUI. User data is saved only after a successful write. The callback is queued on
		/// the game with the success flag.
		/// </summary>
		public void Save(string filename, Action<bool> callback, bool block, bool saveUserData = true)
		{
			// Cleared before the write starts.
			GlobalShare.UserInfo.NeedsSaved = false;
			// The wait blocks until any earlier save has signalled, and Reset claims the lock for
			// this save. The task sets it again whether the save succeeded or failed.
			GlobalShare.SaveLock.WaitOne();
			GlobalShare.SaveLock.Reset();
			var task = new Task(delegate ()
			{
				var success = false;
				try
				{
					if (!block)
					{
						GlobalShare.Menus.ShowSavingGUI = true;
					}
					using (var saveMemoryStream = GetSaveMemoryStream())
					{
						success = ChasmGame.Platform.WriteSave(Path.Combine(ChasmGame.Platform.ChasmUserSaveDir, filename), saveMemoryStream);
					}
					if (saveUserData && success)
					{
						GlobalShare.UserInfo.Save();
					}
					if (!block)
					{
						GlobalShare.Menus.ShowSavingGUI = false;
					}
				}
				catch (Exception arg)
				{
					Console.WriteLine("**************");
					Console.WriteLine("ERROR:" + arg.Message);
					Console.WriteLine("**************");
				}
				// Released before the callback is queued, so the next save can go ahead.
				GlobalShare.SaveLock.Set();
				if (callback != null)
				{
					GlobalShare.Game.AddActionToQue(delegate
					{
						callback(success);
					});
				}
			});
			if (block)
			{
				task.RunSynchronously();
				return;
			}
			task.Start();
		}

		/// <summary>
		/// Writes fields in the order Load reads them; new fields must be added to both in the same
		/// position. Room marks and build version are always written because CurrentSaveVersion is
		/// the newest format.
		/// </summary>
		public void Save(BinaryWriter writer)
		{
			writer.Write(WorldSaveState.CurrentSaveVersion);
			writer.Write(SaveSlot);
			writer.Write(Extentions.NullCheck(ProfileIconKey));
			writer.Write(IsNewGame);
			writer.Write((byte)Difficulty);
			writer.Write(IsMortal);
			writer.Write(Died);
			writer.Write(Variables.Keys.Count);
			foreach (var key in Variables.Keys)
			{
				writer.Write(key);
				writer.Write(Variables[key]);
			}
			PlayerSaveData.Save(writer);
			writer.Write(Seed);
			CurrentRoom.Save(writer);
			writer.Write((int)Mode);
			writer.Write(AreasExplored.Count);
			foreach (var value in AreasExplored)
			{
				writer.Write(value);
			}
			writer.Write(DungeonsExplored.Keys.Count);
			foreach (var key2 in DungeonsExplored.Keys)
			{
				writer.Write(key2);
				writer.Write(DungeonsExplored[key2].Count);
				foreach (var value2 in DungeonsExplored[key2])
				{
					writer.Write(value2);
				}
			}
			writer.Write(ScreensExplored.Count);
			foreach (var roomCordinate in ScreensExplored)
			{
				roomCordinate.Save(writer);
			}
			// Always writes a perch room, an empty one if none was set, so a reader finds the
			// section present.
			if (PerchRoom == null)
			{
				PerchRoom = new CurrentRoomData();
			}
			PerchRoom.Save(writer);
			writer.Write(EnemiesKilled.Count);
			foreach (var type in EnemiesKilled.Keys)
			{
				writer.Write(type.ToString());
				writer.Write(EnemiesKilled[type].Current);
				writer.Write(EnemiesKilled[type].Needed);
				writer.Write(EnemiesKilled[type].Unlocked);
				writer.Write(EnemiesKilled[type].DroppedUncommon);
				writer.Write(EnemiesKilled[type].DroppedRare);
			}
			writer.Write(Extentions.NullCheck(OverworldFileName));
			writer.Write(UniqueId.ToString());
			writer.Write(CratesKilled);
			writer.Write(CrateCount);
			writer.Write(RoomMarks.Count);
			foreach (var keyValuePair in RoomMarks)
			{
				writer.Write(keyValuePair.Key);
				keyValuePair.Value.Save(writer);
			}
			writer.Write(Extentions.NullCheck(GameBuildVersion));
			UniqueIdSaved = true;
			// With no live world the previously loaded overworld bytes are written back with their
			// original version, or a false flag if there are none.
			if (GlobalShare.World == null)
			{
				if (this.OverWorldSaveState != null && this.OverWorldSaveState.Length > 0)
				{
					writer.Write(true);
					writer.Write(OverworldFileVersion);
					writer.Write(OverWorldSaveState.Length);
					writer.Write(OverWorldSaveState);
					return;
				}
				writer.Write(false);
				return;
			}
			else
			{
				// With a live world the overworld manager is serialised into a separate buffer
				// first, so its length can be written before its bytes.
				writer.Write(true);
				writer.Write(GetVersion(WorldSaveState.CurrentSaveVersion));
				using (var memoryStream = new MemoryStream())
				{
					using (var writer2 = new BinaryWriter(memoryStream))
					{
						GlobalShare.World.OverWorldManager.Save(writer2);
					}
					var array = memoryStream.ToArray();
					writer.Write(array.Length);
					writer.Write(array);
				}
			}
		}

		/// <summary>
		/// Refreshes the snapshot from the live game and starts a non-blocking save that also saves
		/// user data. The completion delegate hides the saving indicator with the result and then
		/// runs the stored callback. Does nothing when GlobalShare.WorldSaveState is null.
		/// </summary>
		[ScriptMethod("Save The Game")]
		public void SaveThread(Action callback)
		{
			Console.WriteLine("Saving");

			if (GlobalShare.WorldSaveState == null) {
				return;

			}

			this._saveThreadCallback = callback;
			GlobalShare.WorldSaveState.SetData();
			Action<bool> callback2 = new Action<bool>(delegate (bool success) {
				Console.WriteLine("Save Complete");
				GlobalShare.Menus.HideSavingIndicator(true, success);
				if (this._saveThreadCallback != null) {
					this._saveThreadCallback();
				}
			});

			// PlayTimeFull is only ever raised to PlayTime, never lowered, before it is recorded
			// against this save's UniqueId.
			if (GlobalShare.PlayTimeFull < GlobalShare.PlayTime) {
				GlobalShare.PlayTimeFull = GlobalShare.PlayTime;
			}

			GlobalShare.UserInfo.SetTimePlayed(GlobalShare.WorldSaveState.UniqueId, GlobalShare.PlayTimeFull);
			this.Save(GlobalShare.WorldSaveState.Filename, callback2, false, true);
		}

		[ScriptMethod("Set World Variable", (ParameterType)5)]
		public void SetBoolean(string name, bool variable)
		{
			if (variable)
			{
				this.SetVarible(name, 1);
				return;
			}
			this.SetVarible(name, 0);
		}

		/// <summary>
		/// Rebuilds CurrentRoom from the player's save room and the player snapshot, then the
		/// profile icon. Needs GlobalShare.LocalPlayer and a live GlobalShare.World for
		/// SetPlayerData.
		/// </summary>
		public void SetData()
		{
			Console.WriteLine("Setting Data");
			this.CurrentRoom = new CurrentRoomData();
			this.CurrentRoom.SetData(GlobalShare.LocalPlayer.SaveRoomId);
			SetPlayerData();
			if (GlobalShare.World != null && GlobalShare.World.CurrentRoom != null)
			{
				var area = GlobalShare.World.CurrentRoom.Area;
			}
			this.ProfileIconKey = Chasm.Menus.ProfileIcon.GetIcon();
			this.ProfileIcon = new Chasm.Menus.ProfileIcon(this.ProfileIconKey);
		}

		[ScriptMethod("Set World Varible", (ParameterType)5)]
		public void SetVarible(string name, int variable)
		{
			if (!Variables.ContainsKey(name))
			{
				Variables.Add(name, variable);
			}
			else
			{
				Variables[name] = variable;
			}
			if (GlobalShare.UserInfo != null && variable > 0)
			{
				GlobalShare.UserInfo.CheckSaveVarible(name);
			}
		}

		[ScriptMethod("Set World Varible", (ParameterType)5)]
		public void SetVarible(string name, bool variable)
		{
			if (variable)
			{
				this.SetVarible(name, 1);
				return;
			}
			this.SetVarible(name, 0);
		}

		/// <summary>
		/// Replaces PlayerSaveData with a new snapshot. The position comes from SavePosition rather
		/// than the current position.
		/// </summary>
		private void SetPlayerData()
		{
			var localPlayer = GlobalShare.LocalPlayer;
			PlayerSaveData = new Gameplay.PlayerSaveData();
			PlayerSaveData.Name = localPlayer.Name;
			PlayerSaveData.SaveDateTime = DateTime.Now;
			PlayerSaveData.PositionF = localPlayer.SavePosition;
			PlayerSaveData.EQAcc1 = localPlayer.EQAcc1;
			PlayerSaveData.EQAcc2 = localPlayer.EQAcc2;
			PlayerSaveData.EQBody = localPlayer.EQBody;
			PlayerSaveData.EQHead = localPlayer.EQHead;
			PlayerSaveData.ItemHand = localPlayer.ItemHand;
			PlayerSaveData.WeaponHand = localPlayer.WeaponHand;
			PlayerSaveData.HPCurrent = localPlayer.HPCurrent;
			// Whole seconds only: a PlayTime of 125.9 becomes 2 minutes 5 seconds.
			PlayerSaveData.TimePlayed = new TimeSpan(0, 0, 0, (int)GlobalShare.PlayTime);
			// Clears a snapshot list and refills it with the player's items; a null player list
			// leaves it empty.
			var action = new Action<List<Item>, List<Item>>(delegate (List<Item> items, List<Item> list)
			{
				list.Clear();
				if (items != null)
				{
					foreach (var item in items)
					{
						list.Add(item);
					}
				}
			});
			action(localPlayer.ItemsAccessories, PlayerSaveData.ItemsAccessories);
			action(localPlayer.ItemsBody, PlayerSaveData.ItemsBody);
			action(localPlayer.ItemsActiveHand, PlayerSaveData.ItemsActiveHand);
			action(localPlayer.ItemsWeaponHand, PlayerSaveData.ItemsWeaponHand);
			action(localPlayer.ItemsHead, PlayerSaveData.ItemsHead);
			action(localPlayer.ItemsInventory, PlayerSaveData.ItemsInventory);
			PlayerSaveData.MPCurrent = localPlayer.MPCurrent;
			PlayerSaveData.Stats = localPlayer.Stats;
			GlobalShare.World.OverWorldManager.RefreshExploreValue();
			// ExploredP is a fraction shown with one decimal, e.g. 0.4567 becomes "45.7%".
			PlayerSaveData.Explored = string.Format("{0}%", (GlobalShare.World.OverWorldManager.ExploredP * 100f).ToString("F1"));
		}

		/// <summary>
		/// Empty placeholders are left alone. Otherwise the slot takes the first list entry with
		/// the same ID. Two-handed items take that match directly; other items skip entries already
		/// held by ItemHand, WeaponHand, EQAcc1 or EQAcc2.
		/// </summary>
		private static void UpdateItemRef(ref Item spot, ref List<Item> list)
		{
			if (spot.IsEmptyPlaceholder)
			{
				return;
			}
			for (var i = 0; i < list.Count; i++)
			{
				if (spot.ID == list[i].ID && (spot.Type == ItemType.TwoHanded || ((GlobalShare.LocalPlayer.ItemHand != list[i] && GlobalShare.LocalPlayer.WeaponHand != list[i] && GlobalShare.LocalPlayer.EQAcc1 != list[i]) && GlobalShare.LocalPlayer.EQAcc2 != list[i])))
				{
					spot = list[i];
					spot.Intialize();
					return;
				}
			}
		}

		/// <summary>
		/// Scales attack by difficulty (0.5, 1, 1.5 or 2), truncates it and raises results below 1
		/// to 1. For example, 1 on Easy gives 0 before the clamp, so 1, and 7 on Hard gives 10.
		/// </summary>
		public void GetDamageMultiplyer(ref int atk)
		{
			var num = 1f;
			if (Difficulty == Difficulty.Easy)
			{
				num = 0.5f;
			}
			else if (Difficulty == Difficulty.Hard)
			{
				num = 1.5f;
			}
			else if (Difficulty == Difficulty.Nightmare)
			{
				num = 2f;
			}
			atk = (int)((float)atk * num);
			if (atk < 1)
			{
				atk = 1;
			}
		}

		/// <summary>
		/// Scales enemy HP by 0.85, 1, 1.15 or 1.3 by difficulty, truncates it and keeps at least
		/// 1; for example, 10 on Easy gives 8 and 10 on Nightmare gives 13.
		/// </summary>
		public void GetEnemyHPMultiplyer(ref int hp)
		{
			var num = 1f;
			if (Difficulty == Difficulty.Easy)
			{
				num = 0.85f;
			}
			else if (Difficulty == Difficulty.Hard)
			{
				num = 1.15f;
			}
			else if (Difficulty == Difficulty.Nightmare)
			{
				num = 1.3f;
			}
			hp = (int)((float)hp * num);
			if (hp < 1)
			{
				hp = 1;
			}
		}

		/// <summary>
		/// Written at the head of every save and read back through GetVersion, so it must be one of
		/// the strings GetVersion recognises or new saves fail to load.
		/// </summary>
		public static string CurrentSaveVersion = "1.79";
	}
}
