/*
 * Runs a chest prop that opens once per save and scatters a random spray of food, money bags and
 * gems as world pickups. Initialize reads an opened flag from the world save state under
 * "chest_{Id}" to choose Closed or Opened, and Loaded then starts the animation or pins it to the
 * last frame. While Closed, Update replays a flashing animation every two seconds. Activated
 * switches to Opening, stores the opened flag at once and restarts the animation. Update then
 * spawns the treasure when frame 1 is first reached and settles into Opened at the last frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Linq;


namespace Chasm.Gameplay
{
	[Category("Interactive")]
	public class GemChest : AnimatedProp
	{
		public enum ChestState{Closed, Opening, Opened};
		public ChestState State;

		/// <summary>
		/// World-save key "chest_{Id}"; TreasureChest builds the same format, so chests of either
		/// kind with equal Id share one opened flag.
		/// </summary>
		private string saveKey;
		private int particleId;
		/// <summary>
		/// Countdown in seconds to the next replay of the closed flash animation; it starts at 0,
		/// so the first Closed update plays it immediately.
		/// </summary>
		private float flashplayElapsed;

		public GemChest()
		{
		}

		public override string AnimationKey
		{
			get
			{
				// The flash variant is used only while Closed; Opening and Opened use the opening
				// animation.
				if(State == ChestState.Closed)
					return "prop_chest_fancy_flash";

				return "prop_chest_fancy";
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

		public override void InitializeAnimation(string key, bool play)
		{
			base.InitializeAnimation(key, play);

			// The collision box is taken from the first hitbox of the first frame only while the
			// chest is unopened; an opened chest keeps its existing CollisionBox. Bounds is that
			// box offset by Position, truncated to whole pixels.
			bool opened = GlobalShare.WorldSaveState.GetBoolVarible(saveKey);
			if(!opened)
				CollisionBox = Animation.Info.Hitboxes[0][0].Rectangle;

			Bounds = new Rectangle((int)(CollisionBox.X + Position.X), (int)(CollisionBox.Y + Position.Y), CollisionBox.Width, CollisionBox.Height);
		}

		public override void Initialize()
		{
			// Built from Id before base.Initialize, then the saved flag picks the starting state.
			saveKey = string.Format("chest_{0}", Id);
			base.Initialize();
			bool opened = GlobalShare.WorldSaveState.GetBoolVarible(saveKey);
			State = opened ? ChestState.Opened : ChestState.Closed;
		}

		public override void Loaded()
		{
			InitializeAnimation(AnimationKey, true);
			// An already opened chest jumps straight to its last frame instead of replaying the
			// opening.
			if(State == ChestState.Opened)
				SetFrame(Animation.Info.TotalFrames - 1);
		}

		public override bool CanActivate
		{
			// Only a Closed chest can be used, so Opening or Opened chests cannot be triggered
			// twice.
			get { return (State == ChestState.Closed); }
		}

		[welsalor.common.Scripting.Attributes.ScriptMethod]
		public void Close()
		{
			// Only the in-memory state changes; the saved flag stays set, so Initialize restores
			// Opened later.
			State = ChestState.Closed;
		}

		private bool _isSavable = true;

		public override void Activated()
		{
			// State must change before AnimationKey is read below so the non-flash opening
			// animation is chosen.
			State = ChestState.Opening;

			SoundHelper.Play(SoundNames.CHEST_UNLOCK, 0.3f, 0.2f);

			base.InitializeAnimation(AnimationKey, true);

			// The opened flag is saved at activation, before the animation finishes.
			GlobalShare.WorldSaveState.SetVarible(saveKey, 1);

			base.Activated();
		}

		public override void Update(float elapsedTime)
		{
			if(State == ChestState.Opening)
			{
				// IsNewFrame limits this to the single update in which frame 1 is reached, so
				// treasure spawns once.
				if(Animation.CurrentFrame == 1 && Animation.IsNewFrame)
				{
					SoundHelper.Play(SoundNames.CHEST_SQUEAK, 0.15f, 0.3f);
					SpawnTreasure();
				}

				if(Animation.CurrentFrame == Animation.Info.TotalFrames - 1)
				{
					State = ChestState.Opened;
				}
			}
			else if(State == ChestState.Opened)
			{
				// Re-pinned every update so the chest stays on its open frame.
				SetFrame(Animation.Info.TotalFrames - 1);
				Stop();
			}
			else
			{
				// Between flashes the finished animation is rewound to frame 0 and waits for the
				// countdown.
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

		private void SpawnTreasure()
		{
			// Pickups alternate sides, each side fanning wider. Starting on the left with four
			// pickups the horizontal velocities are -0.2, 0.2, -0.5, 0.5; each spawns 8 pixels
			// outside Bounds at its top edge with upward velocity -1.
			int pickups = Utility.RandomBetween(2, 7);
			int side = Utility.RandomBetween(0, 2);

			//start near the middle
			float leftVelocity = -0.2f;
			float rightVelocity = 0.2f;

			for(int i = 0; i < pickups; i++)
			{
				Vector2 velocity = Vector2.Zero;
				Vector2 position = Vector2.Zero;
				if(side == 0)
				{
					//Left Side
					velocity = new Vector2(leftVelocity, -1);
					leftVelocity -= 0.3f;
					position = new Vector2(Bounds.Left - 8, Bounds.Y);
				}
				else
				{
					//Right Side
					velocity = new Vector2(rightVelocity, -1);
					rightVelocity += 0.3f;
					position = new Vector2(Bounds.Right + 8, Bounds.Y);
				}

				//flip the side for next time
				side++;
				// Any side value other than 0 counts as right, and the next drop wraps back to the
				// left.
				if(side > 1)
					side = 0;

				// Values 0–3 give random food and 4–12 each give one fixed money bag or gem; any
				// value outside 0–12 drops nothing.
				int selected = Utility.RandomBetween(0, 13);

				switch(selected)
				{
					case 0:
					case 1:
					case 2:
					case 3:
						GlobalShare.World.Pickups.Drop(Database.GetItem(Database.FoodItems.Random()), position, velocity);
						break;
					case 4:
						GlobalShare.World.Pickups.Drop(Database.GetItem("moneybag_5"), position, velocity);
						break;
					case 5:
						GlobalShare.World.Pickups.Drop(Database.GetItem("moneybag_50"), position, velocity);
						break;
					case 6:
						GlobalShare.World.Pickups.Drop(Database.GetItem("moneybag_25"), position, velocity);
						break;
					case 7:
						GlobalShare.World.Pickups.Drop(Database.GetItem("moneybag_10"), position, velocity);
						break;
					case 8:
						GlobalShare.World.Pickups.Drop(Database.GetItem("gem_Topaz"), position, velocity);
						break;
					case 9:
						GlobalShare.World.Pickups.Drop(Database.GetItem("gem_Ruby"), position, velocity);
						break;
					case 10:
						GlobalShare.World.Pickups.Drop(Database.GetItem("gem_Sapphire"), position, velocity);
						break;
					case 11:
						GlobalShare.World.Pickups.Drop(Database.GetItem("gem_Emerald"), position, velocity);
						break;
					case 12:
						GlobalShare.World.Pickups.Drop(Database.GetItem("gem_Diamond"), position, velocity);
						break;
				}
			}
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			base.Draw(spriteBatch);

			// Debug view shades the chest's Bounds in translucent yellow.
			if(GlobalShare.Debug)
				spriteBatch.Draw(GlobalShare.WhitePixel, Bounds, Color.Yellow * 0.4f);
		}
	}
}
