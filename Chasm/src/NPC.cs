/*
 * Runs a non-player character prop and the shop stock shared by every NPC with the same id.
 * Initialize finds the CSV row whose id matches NPCId and copies its settings, including the
 * animation keys. Loaded then builds the pooled animations from those keys and the two script
 * series, so Initialize must run first or no animation appears. Each Update advances the
 * animation, handles the delayed auto-activation, checks collisions and turns the NPC toward the
 * player. Stock lives in two static dictionaries keyed by NPC id, filled by PickItems,
 * AddNpcInventory and UnlockTeir, and written and read as a whole by SaveInventory and
 * LoadInventory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using welsalor.common;
using welsalor.common.CSVProcessor;
using welsalor.common.Debug;
using welsalor.common.Scripting;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay;
using Chasm.Graphics;
using Chasm.Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
	/// <summary>
	/// When added to either the map or to <see cref="NPC.NPCInventory"/>, will be saved for each game. No other NPCs should be able to be saved.
	/// 
	/// To add an item to the dictionary, use <see cref="NPC.AddNpcInventory"/>, ie <c>NPC.AddNpcInventory("Crone", "spell_Blades");</c>
	/// 
	/// For the innkeeper's dialog, grab GetInventory and modify it.
	/// </summary>
	/// <example>
	/// <code>NPC.AddNpcInventory("Crone", "spell_Blades");</code>
	/// <code>NPC.AddNpcInventory("Blacksmith", "sword_sabre");</code>
	/// <code>NPC.AddNpcInventory("Innkeeper", "food_apple");</code>
	/// </example>
	[Category("NPC")]
	public class NPC : GenericProp
	{
		[JsonIgnore]
		internal List<MainMenuItem> CustomMenuItems = new List<MainMenuItem>();
		private static readonly List<Item> ItemsToRemove = new List<Item>();
		[JsonIgnore]
		protected static welsalor.common.CSVProcessor.CSVData _data;
		internal Animation2D IdleAnimation { get; set; }
		internal Animation2D FlipAnimation { get; set; }
		internal Animation2D WalkAnimation { get; set; }
		internal Animation2D TalkStartAnimation { get; set; }
		internal Animation2D TalkLoopAnimation { get; set; }
		internal Animation2D TalkStopAnimation { get; set; }

		[AllowEdit] public virtual string NPCId { get; set; }
		[JsonIgnore] public List<ItemType> ItemTypesForTrade;
		/// <summary>
		/// Static and keyed by NPC id, so every instance with the same NPCId edits the same list.
		/// It is marked JsonIgnore but is persisted through SaveInventory.
		/// </summary>
		[JsonIgnore] public static Dictionary<string, List<Item>> NPCInventory = new Dictionary<string, List<Item>>();
		/// <summary>
		/// Maps NPC id to tier to a list of item ids held back until UnlockTeir is called for that
		/// tier. An id may repeat; each copy adds one unit when unlocked.
		/// </summary>
		public static Dictionary<string, Dictionary<Tier, List<string>>> NPCShopTiers = new Dictionary<string, Dictionary<Tier, List<string>>>();
		internal string IdleAnimationKey;
		internal string FlipAnimationKey;
		internal string WalkAnimationKey;
		internal string TalkStartAnimationKey;
		internal string TalkLoopAnimationKey;
		internal string TalkStopAnimationKey;

		public override string AtlasKey { get { return null; } }

		/// <summary>
		/// Uses the idle animation's frame origin when there is one, otherwise zero.
		/// </summary>
		public override Vector2 BorderOffset
		{
			get
			{
				if (IdleAnimation != null)
				{
					var point = IdleAnimation.Info.Origin;
					return point;
				}

				return Vector2.Zero;
			}
		}

		public override bool CanActivate { get { return IsAlive; } }
		public override bool EnemyActivated { get { return false; } set { base.EnemyActivated = value;}}
		public override bool FlipTextureVertically { get { return base.FlipTextureVertically; } set { base.FlipTextureVertically = value; } }

		/// <summary>
		/// Places the frame so its origin sits at (0,0). For example, origin (16,32) and frame
		/// 32x48 give (-16,-32,32,48). Without an idle animation it falls back to CollisionBox.
		/// </summary>
		public override Rectangle GetBorder
		{
			get
			{
				if (IdleAnimation != null)
				{
					var point = IdleAnimation.Info.Origin;
					return new Rectangle((int) -point.X, (int) -point.Y, IdleAnimation.Info.FrameSize.X,
						IdleAnimation.Info.FrameSize.Y);
				}

				return CollisionBox;
			}
		}

		public override bool IsCollidable {
			get { return base.IsCollidable; }
			set { base.IsCollidable = value; }
		}

		public override bool IsOneWay {
			get { return base.IsOneWay; }
			set { base.IsOneWay = value; }
		}

		/// <summary>
		/// The getter ignores the base value and always reports true. The setter still stores the
		/// value on the base.
		/// </summary>
		public override bool TriggerEnabled { get { return true; } set { base.TriggerEnabled = value; } }

		public NPCBehaviour Behaviour { get; set; }
		public Vector2 BubbleOffset { get; set; }
		public Animation2D CurrentAnimation { get; set; }

		[EditLabel("Dialog Key"), AllowEdit]
		public string DialogueKeyOverride { get; set; }
		public string DialogueKey { get; set; }
		[AllowEdit] public override bool FlipTexture { get; set; }
		public Vector2 MenuOffset { get; set; }
		public bool PlayOnStart { get; set; }
		public bool ShowShadow { get; set; }
		public bool ShowBuy { get; set; }
		public bool ShowSell { get; set; }

		/// <summary>
		/// True only for the NPC with id Wynn, and only after the world save flag wynn_cards is
		/// set.
		/// </summary>
		public bool ShowPlay
		{
			get { return NPCId == "Wynn" && GlobalShare.WorldSaveState.GetBoolValue("wynn_cards"); }
		}

		[EditLabel("OnLoad"),AllowEdit]
		[EditGroup("Auto Activate")]
		public bool ActivateOnLoad { get; set; }
		[EditGroup("Auto Activate")]
		[EditLabel("OnlyOnce"), AllowEdit]
		public bool AutoActivateOnce { get; set; }
		#region OnSpecial

		[ScriptTrigger]
		public event Action OnSpecial1;

		[ScriptTrigger]
		public event Action OnSpecial2;

		[ScriptTrigger]
		public event Action OnSpecial3;

		[ScriptTrigger]
		public event Action OnSpecial4;

		[ScriptTrigger]
		public event Action OnSpecial5;

		#endregion
		/// <summary>
		/// Does nothing when no idle key was parsed. The other keys are only read after the idle
		/// one, so FlipAnimation is never set without IdleAnimation. Playing idle first makes
		/// CurrentAnimation non-null before the Blacksmith case writes its SoundPosition.
		/// </summary>
		public virtual void InitializeAnimations()
		{
			if (IdleAnimationKey == null) return;

			IdleAnimation = Database.GetAnimationPooled(IdleAnimationKey, false);
			PlayAnimation(IdleAnimation);

			if (FlipAnimationKey != null)
				FlipAnimation = Database.GetAnimationPooled(FlipAnimationKey);

			if (WalkAnimationKey != null)
				WalkAnimation = Database.GetAnimationPooled(WalkAnimationKey);

			if (TalkStartAnimationKey != null)
				TalkStartAnimation = Database.GetAnimationPooled(TalkStartAnimationKey);

			if (TalkLoopAnimationKey != null)
				TalkLoopAnimation = Database.GetAnimationPooled(TalkLoopAnimationKey);

			if (TalkStopAnimationKey != null)
				TalkStopAnimation = Database.GetAnimationPooled(TalkStopAnimationKey);

			switch (NPCId)
			{
				case "Blacksmith":
					CurrentAnimation.SoundPosition = Position;
					break;

				case "Innkeeper":
				case "Crone":
				case "Scavenger":
					break;
			}
		}

		/// <summary>
		/// Replaces the current animation and starts it. The argument must not be null, since Play
		/// is called on it straight away.
		/// </summary>
		public virtual void PlayAnimation(Animation2D animation, bool reverse = false)
		{
			CurrentAnimation = animation;
			CurrentAnimation.Play(reverse, null);
		}

		#region Private Functions

		/// <summary>
		/// Each series is built only when its field is null, so repeated Loaded calls reuse the
		/// same series. Leave-screen fades the music out over 4 seconds, fades the world out,
		/// disables the NPC, waits 0.4 seconds, fades back in and then releases input. Rescue locks
		/// input, queues the rescue song, waits 1.5 seconds and then calls Activate, which opens
		/// the NPC menu.
		/// </summary>
		private void InitializeScripts()
		{
			if (_leaveScreenScript == null)
			{
				_leaveScreenScript = new ScriptSeries();
				_leaveScreenScript.Scripts.Add(new ScriptActionTask(() => GlobalShare.MusicPlayer.FadeOut(4f)));
				// using reflection here because ScriptTask requests a specific delegate which requires the method it will invoke to exist at compile time
				var fadeOutMethod = typeof(World).GetMethod("FadeOut");
				var fadeInMethod = typeof(World).GetMethod("FadeIn");
				var actionFadeOut = Delegate.CreateDelegate(ScriptingUtil.GetDelgateType(fadeOutMethod), GlobalShare.World, fadeOutMethod);
				var actionFadeIn = Delegate.CreateDelegate(ScriptingUtil.GetDelgateType(fadeInMethod), GlobalShare.World, fadeInMethod);
				// The same single argument array is passed to both FadeOut and FadeIn.
				object[] fadeParams = {1f};
				_leaveScreenScript.Scripts.Add(new ScriptTask(actionFadeOut, fadeParams));
				_leaveScreenScript.Scripts.Add(new ScriptActionTask(() =>
				                                                    {
					                                                    Disable();
				                                                    }));
				_leaveScreenScript.Scripts.Add(new ScriptTimeout(0.4f));
				_leaveScreenScript.Scripts.Add(new ScriptTask(actionFadeIn, fadeParams));
				_leaveScreenScript.Scripts.Add(new ScriptActionTask(() => GlobalShare.IgnoreInput = false));
			}
			if (_rescueScript == null)
			{
				_rescueScript = new ScriptSeries();
				_rescueScript.Scripts.Add(new ScriptActionTask(() => GlobalShare.IgnoreInput = true));
				_rescueScript.Scripts.Add(new ScriptActionTask(() =>
				                                               {
					                                               GlobalShare.MusicPlayer.QueueSong("rescue", 0.4f);
				                                               }));
				_rescueScript.Scripts.Add(new ScriptTimeout(1.5f));
				_rescueScript.Scripts.Add(new ScriptActionTask(() => Activate()));
			}
		}

		#endregion

		/// <summary>
		/// Resets the trade types and behaviour before parsing, so an id with no matching row keeps
		/// these defaults. The scan stops at the first row whose id equals NPCId. Bounds is in
		/// world space: a CollisionBox of (-8,-16,16,16) at Position (100,200) gives
		/// (92,184,16,16).
		/// </summary>
		public override void Initialize()
		{
			ItemTypesForTrade = new List<ItemType>();
			Behaviour = NPCBehaviour.AlwaysFace;

			if (_data == null)
				_data = CSVUtility.LoadCSVBinary(Utility.GetDirectory() + "/Content/databases/npcs.ser");

			if (!string.IsNullOrEmpty(NPCId))
			{
				for (int i = 0; i < _data.values.Count; i++)
				{
					string cId = _data.GetData(i, "id");

					if (cId == NPCId)
					{
						ParseData(i);
						break;
					}
				}
			}
			IsScripted = true;
			PlayOnStart = true;
			Bounds = new Rectangle((int)(CollisionBox.X + Position.X), (int)(CollisionBox.Y + Position.Y), CollisionBox.Width, CollisionBox.Height);
		}

		/// <summary>
		/// Directly called via the script
		/// </summary>
		/// <param name="tier"></param>
		public void UnlockTeir(Tier tier)
		{
			// For Duncan, Tier1 pays 500 gold and returns early, so Tier1 stock is never unlocked.
			// His other tiers fall through to the stock step.
			if (NPCId == "Duncan")
			{
				if (tier == Tier.Tier1)
				{
					int gold = 500;
					GlobalShare.LocalPlayer.AddGold(gold, GlobalShare.LocalPlayer.Position);
					SoundHelper.Play(SoundNames.PICKUP_GOLD);
					GlobalShare.World.MessageDisplay.AddGoldMessage(gold);
					return;
				}
			}
			else if (NPCId == "Ash")
			{
				// The tier's integer value minus one indexes PotionVariables, so that value must
				// be at least 1 and within the array. ash_allfound is set once every potion
				// variable is held.
				var variable = UserInfo.PotionVariables[(int)tier - 1];
				GlobalShare.WorldSaveState.SetVarible(variable, true);
				if (GlobalShare.UserInfo.HasAllVariables(UserInfo.PotionVariables))
				{
					GlobalShare.WorldSaveState.SetBoolean("ash_allfound", true);
				}
			}
			// Merges by ID alone, whatever the rarity. A matching entry gains one unit; a missing
			// one is fetched from the database. A repeated id therefore adds once and then
			// increments the added entry. GetInventory throws if NPCInventory has no list for this
			// NPCId.
			if (NPCShopTiers.ContainsKey(NPCId) && NPCShopTiers[NPCId].ContainsKey(tier))
			{
				var currentInventory = GetInventory();
				foreach (var id in NPCShopTiers[NPCId][tier])
				{
					bool found = false;
					foreach (var item in currentInventory)
					{
						if (item.ID == id)
						{
							item.Count++;
							found = true;
							break;
						}
					}
					if (!found)
					currentInventory.Add(Database.GetItem(id));
				}
			}
		}

		/// <summary>
		/// The series is built in InitializeScripts, so it is null until Loaded has run.
		/// </summary>
		[ScriptMethod]
		public void Rescue()
		{
			ScriptEngine.RunScriptSeries(_rescueScript);
		}

		[ScriptMethod]
		public void LeaveScreen()
		{
			ScriptEngine.RunScriptSeries(_leaveScreenScript);
		}

		[ScriptMethod]
		public void Activate()
		{
			Activated();
		}

		[ScriptMethod]
		public void FacePlayer()
		{
			FlipTexture = GlobalShare.LocalPlayer.Position.X > Position.X;
		}

        /// <summary>
        /// Setting _hasActivated stops the auto-activation in Update from firing again during this
        /// load.
        /// </summary>
        public override void Activated()
        {
            base.Activated();
			_hasActivated = true;
			GlobalShare.Menus.ShowNpcMenu(this, false);
        }

		/// <summary>
		/// Writes NPCId and DialogueKeyOverride before the base data. Load reads them back in the
		/// same order, so both sides must change together. The debugger break makes a missing id
		/// visible while debugging.
		/// </summary>
		public override void Save(BinaryWriter writer)
		{
			if (NPCId == null && System.Diagnostics.Debugger.IsAttached)
			{
				System.Diagnostics.Debugger.Break();
			}
			writer.Write(NPCId.NullCheck());
			writer.Write(DialogueKeyOverride.NullCheck());
			base.Save(writer);
		}

		public override void Load(BinaryReader reader)
		{
			NPCId = reader.ReadString();
			DialogueKeyOverride = reader.ReadString();
			base.Load(reader);
		}

		/// <summary>
		/// Resetting the timer and flag means auto-activation waits another 2 seconds after every
		/// load.
		/// </summary>
		public override void Loaded()
		{
			_hasActivated = false;
			_elapsedTime = 0f;
			base.Loaded();
			InitializeAnimations();
			InitializeScripts();
		}

		/// <summary>
		/// Saves the NPC's inventory to be used again on a new load.
		/// </summary>
		/// <param name="writer"></param>
		public static void SaveInventory(BinaryWriter writer)
		{
			writer.Write(NPCInventory.Count);

			foreach (var id in NPCInventory.Keys)
			{
				writer.Write(id);
				var list = NPCInventory[id];

				writer.Write(list.Count);
				foreach (var item in list)
				{
					item.Save(writer);
				}
			}

			writer.Write(NPCShopTiers.Count);
			foreach (var id in NPCShopTiers.Keys)
			{
				writer.Write(id);
				var dict = NPCShopTiers[id];
				writer.Write(dict.Count);

				foreach (var tier in dict.Keys)
				{
					writer.Write((int)tier);
					var list = dict[tier];
					writer.Write(list.Count);
					foreach (var item in list)
					{
						writer.Write(item);
					}
				}
			}
		}

		/// <summary>
		/// Loads the NPC's inventory to be used again on a new save.
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="saveVersion"></param>
		public static void LoadInventory(BinaryReader reader, float saveVersion)
		{
			NPCInventory.Clear();
			var inventoryCount = reader.ReadInt32();
			for (int i = 0; i < inventoryCount; i++)
			{
				var id = reader.ReadString();
				var itemCount = reader.ReadInt32();
				var list = new List<Item>();
				for (int b = 0; b < itemCount; b++)
				{
					var item = Item.Load(reader, saveVersion);
					list.Add(item);
				}
				NPCInventory.Add(id, list);
			}

			NPCShopTiers.Clear();
			var tierCount = reader.ReadInt32();
			for (int i = 0; i < tierCount; i++)
			{
				var npcId = reader.ReadString();
				var dictCount = reader.ReadInt32();
				var dict = new Dictionary<Tier, List<string>>();
				NPCShopTiers.Add(npcId, dict);
				for (int b = 0; b < dictCount; b++)
				{
					Tier tier = (Tier)reader.ReadInt32();
					int listCount = reader.ReadInt32();
					List<string> list = new List<string>();
					dict.Add(tier, list);
					for (int c = 0; c < listCount; c++)
					{
						list.Add(reader.ReadString());
					}
				}
			}
		}

		public virtual void ActivateTalk()
		{
			
		}

		/// <summary>
		/// Any action other than None locks input, and this method never unlocks it. It stays
		/// locked until something sets IgnoreInput false, such as the last step of the leave-screen
		/// series, even when no handler is subscribed. None unlocks input. A value outside the
		/// listed cases throws.
		/// </summary>
		public void PerformAction(SpecialAction action)
		{
			if (action != SpecialAction.None)
			{
				GlobalShare.IgnoreInput = true;
			}
			switch (action)
			{
				case SpecialAction.None:
					GlobalShare.IgnoreInput = false;
					break;

				case SpecialAction.SpecialAction1:
					if (OnSpecial1 != null) OnSpecial1();
					break;

				case SpecialAction.SpecialAction2:
					if (OnSpecial2 != null) OnSpecial2();
					break;

				case SpecialAction.SpecialAction3:
					if (OnSpecial3 != null) OnSpecial3();
					break;

				case SpecialAction.SpecialAction4:
					if (OnSpecial4 != null) OnSpecial4();
					break;

				case SpecialAction.SpecialAction5:
					if (OnSpecial5 != null) OnSpecial5();
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// The chosen special action runs before the ConversationComplete hook.
		/// </summary>
		public void FinishedTalking(SpecialAction action)
		{
			PerformAction(action);
			ConversationComplete();
		}

		internal virtual void ConversationComplete()
		{
			
		}

		/// <summary>
		/// Returns the live shared list, so changes made by callers change the stock directly.
		/// Throws KeyNotFoundException until PickItems or AddNpcInventory has created the entry.
		/// </summary>
		public List<Item> GetInventory()
		{
			return NPCInventory[NPCId];
		}

		/// <summary>
		/// Overwrites the item's Count with count before merging.
		/// </summary>
		public void AddItem(Item item, int count)
		{
			item.Count = count;
			AddItem(item, false, false);
		}

		/// <summary>
		/// A Common item merges into the first entry with the same ID and rarity by adding counts;
		/// for example, 3 apples plus 2 gives one entry of 5. Items of any other rarity, or with no
		/// match, are appended as new entries.
		/// </summary>
		public virtual void AddItem(Item item, bool fromPlayer, bool saveInventory)
		{
			bool found = false;
			var inventory = GetInventory();
			// Only Common rarity items stack by matching ID and rarity; any other rarity is always
			// added as its own entry.
			if (item.Rarity == ItemRarity.Common)
			{
				for (int i = 0; i < inventory.Count; i++)
				{
					if (inventory[i].ID == item.ID && inventory[i].Rarity == item.Rarity)
					{
						found = true;
						inventory[i].Count += item.Count;
						break;
					}
				}
			}
			if (!found)
				inventory.Add(item);
		}

		/// <summary>
		/// Stocks an id only while its list is empty, so the defaults are added once per id and
		/// then persist through saves. An id already given items by AddNpcInventory or
		/// LoadInventory gets no default stock.
		/// </summary>
		public void PickItems(List<Item> usedList)
		{
			if (!NPCInventory.ContainsKey(NPCId))
			{
				NPCInventory.Add(NPCId, new List<Item>());
			}

			var items = GetInventory();
			if (items.Count > 0) return;
			switch (NPCId)
			{
				case "Crone":
					{
						AddItem(Database.GetItem("spell_Blades"), 1);
						AddItem(Database.GetItem("spell_Axes"), 1);
						AddItem(Database.GetItem("spell_Molotov"), 1);
						AddItem(Database.GetItem("spell_Boomerang"), 1);
						AddItem(Database.GetItem("spell_Shuriken"), 1);
						AddItem(Database.GetItem("spell_ProjectileShield"), 1);
						AddItem(Database.GetItem("accessory_silverring"), 2);
						AddItem(Database.GetItem("accessory_medallionbelt"), 1);
						AddItem(Database.GetItem("head_turban"), 2);
						AddItem(Database.GetItem("armor_monksrobe"), 1);
						AddItem(Database.GetItem("head_priestshat"), 1);
						AddItem(Database.GetItem("head_silvercrown"), 1);
						AddItem(Database.GetItem("accessory_onyxring"), 1);
						AddItem(Database.GetItem("scroll_town"), 5);
						AddItem(Database.GetItem("scroll_learn"), 2);
						if (GlobalShare.UserInfo.BackerTeir == Tier.Tier4)
							AddItem(Database.GetItem("accessory_elvennecklace"), 1);
					} break;
				case "Blacksmith":
					{
						AddItem(Database.GetItem("head_bandana"), 3);
						AddItem(Database.GetItem("accessory_liftingbelt"), 1);
						AddItem(Database.GetItem("armor_chain"), 2);
						AddItem(Database.GetItem("sword_long"), 2);
						AddItem(Database.GetItem("knife_iron"), 2);
						AddItem(Database.GetItem("pole_spear"), 1);
						AddItem(Database.GetItem("rod_handax"), 1);
						AddItem(Database.GetItem("armor_bronze"), 1);
						AddItem(Database.GetItem("head_brasshelm"), 1);
						AddItem(Database.GetItem("armor_silver"), 1);
						AddItem(Database.GetItem("fist_pushdagger"), 1);
						AddItem(Database.GetItem("sword_sabre"), 1);
						AddItem(Database.GetItem("twohanded_broadsword"), 1);
						AddItem(Database.GetItem("head_scalehelm"), 1);
					} break;
				case "Innkeeper":
					{
						AddItem(Database.GetItem("food_apple"), 3);
						AddItem(Database.GetItem("food_grapes"), 2);
						AddItem(Database.GetItem("food_carrot"), 2);
						AddItem(Database.GetItem("food_bread"), 3);
						AddItem(Database.GetItem("food_potpie"), 2);
					} break;
				case "Duncan":
					{
						AddItem(Database.GetItem("gem_topaz"), 3);
						AddItem(Database.GetItem("gem_ruby"), 2);
						AddItem(Database.GetItem("gem_sapphire"), 2);
						AddItem(Database.GetItem("ing_iron"), 2);
						AddItem(Database.GetItem("ing_silver"), 3);
						AddItem(Database.GetItem("ing_gold"), 2);
						AddItem(Database.GetItem("ing_platinum"), 1);
					} break;
				case "Scavenger":
					{
						//add random items
						int originalCount = items.Count;
						// The loop picks between 4 and 6 unique items and gives up after 100
						// draws. A draw is skipped if this stock or usedList already has its ID,
						// and usedList is the caller's list, shared across calls. These items are
						// added directly, not through AddItem, so they never stack.
						int loops = 100;
						int randAmount = Utility.RandomBetweenSeq(4, 6);
						while (loops > 0 && items.Count - originalCount < randAmount)
						{
							loops--;
							var itemRand = Database.GetRandomEQ(Utility.RandomBetweenSeq(1, 3), ItemTypesForTrade);
							if (ListContainsItem(items, itemRand.ID) || ListContainsItem(usedList, itemRand.ID)) continue;
							items.Add(itemRand);
							usedList.Add(itemRand);
						}
						if (GlobalShare.UserInfo.BackerTeir == Tier.Tier4)
							AddItem(Database.GetItem("accessory_elvennecklace"), 1);
					} break;
			}

			// Sorted by ascending Value, cheapest first.
			items.Sort(compare);
		}

		/// <summary>
		/// Orders by Value only; items with equal Value keep no guaranteed order, since List.Sort
		/// is not stable.
		/// </summary>
		int compare(Item a, Item b)
		{
			return a.Value.CompareTo(b.Value);
		}

		private bool ListContainsItem(List<Item> list, string id)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].ID == id) return true;
			}
			return false;
		}

		/// <summary>
		/// Called by ParseData with the same row index after the animation keys are read and before
		/// the offsets, so subclasses can read extra columns of that row.
		/// </summary>
		internal virtual void CustomParse(int index)
		{
			
		}

		/// <summary>
		/// A non-empty DialogueKeyOverride, which is editable and saved, takes precedence over the
		/// CSV dialogue_key.
		/// </summary>
		private void ParseData(int index)
		{
			ItemTypesForTrade.Clear();
			Name = _data.GetData(index, "name");
			if (string.IsNullOrEmpty(DialogueKeyOverride))
			{
				DialogueKey = _data.GetData(index, "dialogue_key");
			}
			else
			{
				DialogueKey = DialogueKeyOverride;
			}

			{
				// item_types is a comma-separated list of ItemType names; Enum.Parse throws on any
				// name that does not match.
				var type = _data.GetData(index, "item_types");
				if (!type.IsNullOrEmpty())
				{
					var data = type.Split(',');

					foreach (string s in data)
					{
						ItemType temp = (ItemType)Enum.Parse(typeof(ItemType), s);
						ItemTypesForTrade.Add(temp);
					}
				}

				{
					// bounds holds four integers, x,y,width,height, for example "-8,-16,16,16". It
					// replaces CollisionBox before Initialize computes Bounds.
					var bounds = _data.GetData(index, "bounds");
					if (!bounds.IsNullOrEmpty())
					{
						var data = bounds.Split(',').ToIntArray();
						CollisionBox = new Rectangle(data[0], data[1], data[2], data[3]);
					}
					// These columns are assigned whether or not they hold a value.
					ShowShadow = _data.GetData<bool>(index, "show_shadow");
					Behaviour = _data.GetData<NPCBehaviour>(index, "behaviour");
					ShowBuy = _data.GetData<bool>(index, "show_buy");
					ShowSell = _data.GetData<bool>(index, "show_sell");
					IdleAnimationKey = _data.GetData(index, "idle_animation");
					FlipAnimationKey = _data.GetData(index, "flip_animation");
					WalkAnimationKey = _data.GetData(index, "walk_animation");
					TalkStartAnimationKey = _data.GetData(index, "talk_start_animation");
					TalkLoopAnimationKey = _data.GetData(index, "talk_loop_animation");
					TalkStopAnimationKey = _data.GetData(index, "talk_stop_animation");
					CustomParse(index);

					{
						// bubble_offset and menu_offset each hold two integers, x,y, and are left
						// unchanged when the column is empty.
						var offset = _data.GetData(index, "bubble_offset");
						if (!offset.IsNullOrEmpty())
						{
							var data = offset.Split(',').ToIntArray();
							BubbleOffset = new Vector2(data[0], data[1]);
						}

						{
							var offset2 = _data.GetData(index, "menu_offset");
							if (!offset2.IsNullOrEmpty())
							{
								var data = offset2.Split(',').ToIntArray();
								MenuOffset = new Vector2(data[0], data[1]);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Only AlwaysFace does anything. FlipTexture becomes true when the player is to the right:
		/// with player X 150 and NPC X 100, the flip animation plays and FlipTexture is set once it
		/// finishes. Any other current animation, including a talk animation, is replaced by the
		/// flip when facing is wrong. Equal X causes no change.
		/// </summary>
		protected virtual void UpdateBehaviour(float elapsed)
		{
			if (Behaviour == NPCBehaviour.AlwaysFace)
			{
				if (FlipAnimation != null)
				{
					if (CurrentAnimation == FlipAnimation)//we're flipping
					{
						if (CurrentAnimation.IsFinished)
						{
							FlipTexture = GlobalShare.LocalPlayer.Position.X > Position.X;
							PlayAnimation(IdleAnimation, false);
						}
					}
					else//we're not flipping and we're not facing the right way
					{
						if (GlobalShare.LocalPlayer.Position.X > Position.X && !FlipTexture)
						{
							PlayAnimation(FlipAnimation);
						}
						else if (GlobalShare.LocalPlayer.Position.X < Position.X && FlipTexture)
						{
							PlayAnimation(FlipAnimation);
						}
					}
				}
				else //there's no animation to play
				{	
					FlipTexture = GlobalShare.LocalPlayer.Position.X > Position.X;
				}
			}
		}

		/// <summary>
		/// Seconds since the last Loaded; used only for the 2 second auto-activation delay.
		/// </summary>
		private float _elapsedTime;
		/// <summary>
		/// Set by Activated and cleared by Loaded.
		/// </summary>
		private bool _hasActivated;
		private ScriptSeries _leaveScreenScript;
		private ScriptSeries _rescueScript;
		/// <summary>
		/// Auto-activation fires once more than 2 seconds have passed since Loaded. With
		/// AutoActivateOnce, the world save flag NPCId_AutoActivate limits it to once per save and
		/// ActivateOnLoad is cleared either way. Without AutoActivateOnce, it fires once per load
		/// because Activated sets _hasActivated.
		/// </summary>
		public override void Update(float elapsedTime)
		{
			_elapsedTime += elapsedTime;
			UpdateAnimation(elapsedTime);
			if (ActivateOnLoad && !_hasActivated && _elapsedTime > 2f)
			{
				if (AutoActivateOnce)
				{
					var id = string.Format("{0}_AutoActivate", NPCId);
					if (!GlobalShare.WorldSaveState.GetBoolValue(id))
					{
						GlobalShare.WorldSaveState.SetBoolean(id, true);
						Activated();
						ActivateOnLoad = false;
					}
					else
					{
						ActivateOnLoad = false;
					}
				}
				else
				{
					Activated();
				}
			}

			//if we have triggers
			if (IsScripted || CanActivate || TriggerEnabled)
			{
				CheckCollisions(elapsedTime);
			}
			UpdateBehaviour(elapsedTime);
		}

		/// <summary>
		/// The sound position follows the NPC even when it is not alive, but the animation stops
		/// advancing.
		/// </summary>
		internal void UpdateAnimation(float elapsed)
		{
			if (CurrentAnimation != null)
			{
				CurrentAnimation.SoundPosition = Position;
			}
			if (!IsAlive) return;

			if (CurrentAnimation != null && !CurrentAnimation.Equals(Animation2D.Empty))
			{
				CurrentAnimation.Update(elapsed);
			}
		}

		/// <summary>
		/// Draws the shadow at 30% opacity with origin (7,2) at Position. The Showman is drawn with
		/// additive blending. Debug mode overlays Bounds. With no animation, a grey rectangle is
		/// drawn at Bounds instead.
		/// </summary>
		public override void Draw(SpriteBatch sb)
		{
			if (!IsAlive) return;
			if (ShowShadow)
			{
				sb.Draw(Database.TextureAtlas["FX/fx_shadow"].Wrap.Texture,
						new Vector2(Position.X, Position.Y),
						Database.TextureAtlas["FX/fx_shadow"].SrcRect,
						Color.White * 0.3f,
						0f,
						new Vector2(7, 2),
						1f,
						SpriteEffects.None,
						0
				);
			}
			if (CurrentAnimation != null && !CurrentAnimation.Equals(Animation2D.Empty))
			{
				var is2D = (NPCId == "Showman");
				if (is2D)
				{
					sb.StartAdditive();
				}
				CurrentAnimation.Draw(sb, Position, FlipTexture, Rotation, Color.White);
				if(is2D)
				{
					sb.EndAdditive();
				}
				if (GlobalShare.Debug)
				{
					sb.Draw(GlobalShare.WhitePixel, Bounds, Color.Blue * 0.5f);
				}
			}
			else
				sb.DrawRectangle(Bounds, new Color(50, 50, 50), false);
		}

		/// <summary>
		/// Adds an item to the npc's inventory that will be saved between game saves.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="item"></param>
		public static void AddNpcInventory(string id, string item)
		{
			if (!NPCInventory.ContainsKey(id))
			{
				NPCInventory.Add(id, new List<Item>());
			}
			NPCInventory[id].Add(Database.GetItem(item));
		}

		/// <summary>
		/// Adds an item to the npc's inventory that will be saved between game saves only after they've "unlocked" after the player completes X
		/// </summary>
		/// <param name="id"></param>
		/// <param name="item"></param>
		public static void AddNpcTeirInventory(string id, Tier tier, string item, int count = 1)
		{
			if (!NPCShopTiers.ContainsKey(id))
			{
				NPCShopTiers.Add(id, new Dictionary<Tier, List<string>>());
			}
			if (!NPCShopTiers[id].ContainsKey(tier))
			{
				NPCShopTiers[id].Add(tier, new List<string>());
			}
			for (int i = 0; i < count; i++)
			{
				NPCShopTiers[id][tier].Add(item);
			}
		}
	}
}
