/*
 * Runs a chest that opens once per save and hands a single item straight into the player's
 * inventory. The chest can be hidden unless the player has the Sight status effect and blocked
 * until a named world flag is true. The item comes from the editable DroppedItem id, or is chosen
 * in advance by PickItem or PickSecretItem from lists the caller shares across chests. Opening
 * follows the same Closed, Opening and Opened cycle as the gem chest, raising OnOpen at frame 1.
 * Save and Load write the editor properties in a fixed order. SaveGame first copies the chosen
 * item's id into DroppedItem so a reload restores the same item.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Linq;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay.OverWorld;

namespace Chasm.Gameplay
{
	[Category("Interactive")]
	public class TreasureChest : AnimatedProp, ISaveGame
	{
		public enum ChestState{Closed, Opening, Opened};
		public ChestState State;

		private string saveKey;

		private float flashplayElapsed;
		/// <summary>
		/// The resolved item this chest gives; once set, both pick methods leave it unchanged.
		/// </summary>
		[JsonIgnore]
		public Item ItemDrop;

		public bool IsSavable
		{
			get
			{
				return _isSavable;
			}

			set
			{
				_isSavable = value;
			}
		}

		/// <summary>
		/// When true the chest is only drawn and usable while the player has the Sight status
		/// effect.
		/// </summary>
		[AllowEdit]
		public bool IsMagicallyHidden { get; set; }

		/// <summary>
		/// Optional world-save flag that must be true before the chest can be opened.
		/// </summary>
		[AllowEdit]
		public string BlockedKey { get; set; }

		[AllowEdit((welsalor.common.Scripting.Attributes.ParameterType) 7)]
		public string DroppedItem{get; set;}

		[AllowEdit]
		public int TreasureClass{get; set;}

		/// <summary>
		/// When true, opening gives no item and leaves the global input flag unchanged.
		/// </summary>
		[AllowEdit]
		public bool DisableSpawner{get; set;}

		[AllowEdit]
		public bool Elixir { get; set; }

		public TreasureChest()
		{
			base.IsAlive = true;
		}

		public override string AnimationKey
		{
			get
			{
				// Hidden chests use the ghost chest animations in both the flashing and opening
				// variants.
				if(State == ChestState.Closed)
				{
					if(IsMagicallyHidden)
						return "prop_ghostchest_flash";

					return "prop_chest_flash";
				}

				return (IsMagicallyHidden) ? "prop_ghostchest" : "prop_chest";
			}
		}

		public override bool PlayOnStart
		{
			get { return false; }
		}

		public override bool IsUsable
		{
			get { return true; }
		}

		public override bool IsCollidable
		{
			get { return false; }
		}

		[ScriptTrigger]
		public event Action OnOpen;

		public override bool AlwaysClone
		{
			get
			{
				return true;
			}
		}

		public override void InitializeAnimation(string key, bool play)
		{
			base.InitializeAnimation(key, play);

			// The collision box is taken from the first hitbox of the first frame only while
			// unopened; Bounds is that box offset by Position.
			bool opened = GlobalShare.WorldSaveState.GetBoolVarible(saveKey);
			if(!opened)
				CollisionBox = Animation.Info.Hitboxes[0][0].Rectangle;

			Bounds = new Rectangle((int)(CollisionBox.X + Position.X), (int)(CollisionBox.Y + Position.Y), CollisionBox.Width, CollisionBox.Height);
		}

		public override void Save(BinaryWriter writer)
		{
			// Load reads these fields back in exactly this order, then hands over to the base
			// class, so both lists must change together.
			writer.Write(DroppedItem.NullCheck());
			writer.Write(DisableSpawner);
			writer.Write(TreasureClass);
			writer.Write(Elixir);
			writer.Write(BlockedKey.NullCheck());
			writer.Write(IsMagicallyHidden);

			base.Save(writer);
		}

		public override void Load(BinaryReader reader)
		{
			DroppedItem = reader.ReadString();
			DisableSpawner = reader.ReadBoolean();
			TreasureClass = reader.ReadInt32();
			Elixir = reader.ReadBoolean();
			BlockedKey = reader.ReadString();
			IsMagicallyHidden = reader.ReadBoolean();
			base.Load(reader);
		}

		public override void Initialize()
		{
			// Uses the same "chest_{Id}" key format as GemChest.
			saveKey = string.Format("chest_{0}", Id);
			base.Initialize();
			bool opened = GlobalShare.WorldSaveState.GetBoolVarible(saveKey);
			State = opened ? ChestState.Opened : ChestState.Closed;


			// An unopened chest with a fixed DroppedItem resolves it here, which makes later pick
			// calls return early.
			if(!opened && !string.IsNullOrEmpty(DroppedItem))
				ItemDrop = Database.GetItem(DroppedItem);
		}

		public override void Loaded()
		{
			InitializeAnimation(AnimationKey, true);
			if(State == ChestState.Opened)
				SetFrame(Animation.Info.TotalFrames - 1);
		}

		public override bool CanActivate
		{
			get
			{
				// Checks run in order: hidden without Sight, then an unmet BlockedKey flag, then
				// the state.
				if(IsMagicallyHidden && !GlobalShare.LocalPlayer.StatusEffects.Contains(StatusEffectType.Sight))
					return false;

				if(!string.IsNullOrEmpty(BlockedKey) && GlobalShare.WorldSaveState.GetBoolValue(BlockedKey) == false)
					return false;

				return (State == ChestState.Closed);
			}
		}

		[welsalor.common.Scripting.Attributes.ScriptMethod]
		public void Close()
		{
			State = ChestState.Closed;
		}

		private bool _isSavable = true;

		public override void Activated()
		{
			State = ChestState.Opening;

			SoundHelper.Play(SoundNames.CHEST_UNLOCK, 0.3f, 0.2f);

			base.InitializeAnimation(AnimationKey, true);

			// Global input is ignored from here whenever treasure will be given.
			if(!DisableSpawner)
				GlobalShare.IgnoreInput = true;

			GlobalShare.WorldSaveState.SetVarible(saveKey, 1);

			base.Activated();
		}

		public override void Update(float elapsedTime)
		{
			if(State == ChestState.Opening)
			{
				if(Animation.CurrentFrame == 1 && Animation.IsNewFrame)
				{
					SoundHelper.Play(SoundNames.CHEST_SQUEAK, 0.15f, 0.3f);
					// OnOpen is raised at frame 1, before the item is added.
					if(OnOpen != null)
						OnOpen();

					if(!DisableSpawner)
						SpawnTreasure();
				}

				if(Animation.CurrentFrame == Animation.Info.TotalFrames - 1)
				{
					State = ChestState.Opened;
				}
			}
			else if(State == ChestState.Opened)
			{
				SetFrame(Animation.Info.TotalFrames - 1);
				Stop();
			}
			else
			{
				if(Animation.IsFinished)
					Animation.SetFrame(0);

				flashplayElapsed -= elapsedTime;
				if(flashplayElapsed <= 0)
				{
					Animation.Play();
					flashplayElapsed = 2.0f;
				}

			}

			base.Update(elapsedTime);
		}

		public void PickSecretItem(List<string> items, bool removePick)
		{
			if(ItemDrop != null)
				return;

			if(items == null || items.Count == 0)
				return;

			// The caller's list is shuffled even when this chest goes on to take an elixir or
			// keeps a fixed DroppedItem.
			items.Shuffle<string>();

			if(Elixir)
			{
				this.ItemDrop = Database.GetItem((Utility.Random5050()) ? "elixir_mana" : "elixir_life");
				return;
			}

			if(string.IsNullOrEmpty(DroppedItem))
			{
				// Takes the last entry after the shuffle; removePick stops other chests drawing
				// the same item from the shared list.
				string itemId = items[items.Count - 1];
				ItemDrop = Database.GetItem(itemId);

				if(removePick)
					items.RemoveAt(items.Count - 1);
			}
		}

		public void PickItem(List<TreasureDropDefinition> itemList, List<Item> usedList, ref string nextElixir)
		{
			if(ItemDrop != null)
				return;

			if(string.IsNullOrEmpty(DroppedItem))
			{
				if(!Elixir)
				{
					List<int> treasures = new List<int>();
					// Candidates are entries of this chest's TreasureClass that no chest has taken
					// yet.
					for(int i = 0; i < itemList.Count; i++)
					{
						if(itemList[i].TreasureClass == TreasureClass && !itemList[i].IsDropped)
							treasures.Add(i);
					}

					if(treasures.Count > 0)
					{
						int selected = Utility.RandomBetweenSeq(0, treasures.Count);
						var td = itemList[treasures[selected]];
						// Marked as dropped so later chests sharing itemList skip it.
						td.IsDropped = true;

						if(!string.IsNullOrEmpty(td.ItemId))
						{
							this.ItemDrop = Database.GetItem(td.ItemId);
						}
						else
						{
							// Entries without an ItemId give random equipment for the class and
							// types.
							this.ItemDrop = Database.GetRandomEQ(td.TreasureClass, td.Types);
						}
					}
				}
				else
				{
					ItemDrop = Database.GetItem(nextElixir);
					// Elixir chests alternate through the shared ref value; starting from
					// "elixir_life", three chests get life, mana and life. Any other starting
					// value gives that item and switches to life.
					nextElixir = (nextElixir == "elixir_life") ? "elixir_mana" : "elixir_life";
				}
			}

			// A fixed DroppedItem resolved in Initialize is also recorded here.
			if(ItemDrop != null)
				usedList.Add(this.ItemDrop);
		}

		private void SpawnTreasure()
		{
			// With no item chosen, the chest falls back to a life elixir.
			if(ItemDrop == null)
				ItemDrop = Database.GetItem("elixir_life");

			GlobalShare.LocalPlayer.AddItem(ItemDrop, true);
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			bool hidden = IsMagicallyHidden;
			if(IsMagicallyHidden)
			{
				// A hidden chest is drawn only while the player has Sight, using additive
				// blending.
				hidden = !GlobalShare.LocalPlayer.StatusEffects.Contains(StatusEffectType.Sight);
			}

			if(!hidden)
			{
				if(IsMagicallyHidden)
					spriteBatch.StartAdditive(null);
				base.Draw(spriteBatch);

				if(IsMagicallyHidden)
					spriteBatch.EndAdditive();
			}

			if(GlobalShare.Debug)
				spriteBatch.Draw(GlobalShare.WhitePixel, Bounds, Color.Yellow * 0.4f);
		}

		public void SaveGame(BinaryWriter writer)
		{
			// Records the chosen item so Initialize resolves the same one after loading.
			if(ItemDrop != null)
				DroppedItem = ItemDrop.ID;
			Save(writer);
		}

		public void LoadGame(BinaryReader reader)
		{
			Load(reader);
		}

	}
}
