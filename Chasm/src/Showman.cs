/*
 * Runs a wheel-of-chance NPC. Script specials open the wheel menu or make the NPC vanish.
 * WheelFinished records the outcome in world save flags keyed by SaveKey and reactivates the NPC.
 * Update plays a longer idle after eight seconds of normal idle and hides the NPC once the vanish
 * animation ends. A saved SaveKey flag keeps the NPC hidden on later loads.
 */
using System;
using System.IO;
using Chasm.Graphics;
using Chasm.Gameplay;
using Chasm.Scripting;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using Microsoft.Xna.Framework.Input;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Debug;

namespace Chasm
{
	[Category("NPC")]
	public class Showman : NPC
	{
		/// <summary>
		/// Seconds of normal idle before the long idle animation plays.
		/// </summary>
		private const float IdleLongMax = 8f;
		private Animation2D idleLongAnimation;
		private Animation2D lantern;
		private bool vanishing;
		/// <summary>
		/// Countdown in seconds toward the long idle, reset to IdleLongMax when the long idle ends.
		/// </summary>
		private float idleLong;

		public override string NPCId
		{
			get { return "Showman"; }
		}

		[AllowEdit]
		public string SaveKey { get; set; }

		public override bool CanActivate
		{
			get
			{
				// The NPC cannot be activated while the vanish animation is playing.
				return IsAlive && !vanishing;
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			OnSpecial1 += ShowWheel;
			OnSpecial2 += Vanish;
		}
		
		public override void Loaded ()
		{
			// Both outcome flags are cleared on every load, so they only describe a spin from this
			// visit.
			GlobalShare.WorldSaveState.SetBoolean("showman_won", false);
			GlobalShare.WorldSaveState.SetBoolean("showman_lose", false);
			vanishing = false;
			idleLongAnimation = Database.GetAnimationPooled("npc_showman_idle2");
			lantern = Database.GetAnimationPooled("prop_jinxscene_lantern", false);
			lantern.Play();
			idleLong = IdleLongMax;
			if (!String.IsNullOrEmpty(SaveKey))
			{
				// A set SaveKey flag hides the NPC; with an empty key, IsAlive keeps its current
				// value.
				IsAlive =  !GlobalShare.WorldSaveState.GetBoolVarible(SaveKey);
			}
			if (IsAlive)
			{
				GlobalShare.MusicPlayer.QueueSong("showman", 0.5f);
			}
			// The base load runs after IsAlive and the music are settled.
			base.Loaded ();
			// When flipped, Bounds is shifted 18 units right of Position.X and keeps the collision
			// box's vertical offset and size.
			if (this.FlipTexture)
			{
                Bounds = new Microsoft.Xna.Framework.Rectangle(
                    (int)(this.Position.X + 18),
                    (int)(this.CollisionBox.Y + this.Position.Y),
                    this.CollisionBox.Width,
                    this.CollisionBox.Height);
			}
		}

        public override void PlayAnimation(Chasm.Graphics.Animation2D animation, bool reverse = false)
        {
            // Requests for idle are ignored while the long idle is still playing, so other code
            // cannot cut it short.
            if (animation == IdleAnimation)
            {
                if(CurrentAnimation == idleLongAnimation)
                    if (!idleLongAnimation.IsFinished)
                        return;
            }
            base.PlayAnimation(animation, reverse);
        }
        public override void Load(System.IO.BinaryReader reader)
        {
            SaveKey = reader.ReadString();
            // SaveKey is read before the base data, matching the order in Save.
            base.Load(reader);
        }

        public override void Save(System.IO.BinaryWriter writer)
        {
            // NullCheck stands in for a null key at write time, since Load reads a string back.
            writer.Write(SaveKey.NullCheck());
            base.Save(writer);
        }

		public override void Update (float elapsedTime)
		{
			// The lantern is updated before the alive check, so it keeps animating either way.
			lantern.Update(elapsedTime);
			base.Update (elapsedTime);
			if (IsAlive)
			{
				if(vanishing)
				{
					if(CurrentAnimation.IsFinished)
					{
						// When the vanish animation ends, the NPC is hidden and the global input
						// block is lifted.
						vanishing = false;
						IsAlive = false;
						GlobalShare.IgnoreInput = false;
					}
				}
				else if(CurrentAnimation == idleLongAnimation)
				{
					if(CurrentAnimation.IsFinished)
					{
						PlayAnimation(IdleAnimation);
						idleLong = IdleLongMax;
					}
				}
				else
				{
					// The countdown only runs when neither vanishing nor the long idle is active,
					// e.g. eight seconds of normal idle trigger the long idle.
					idleLong -= elapsedTime;
					if(idleLong <= 0)
					{
						PlayAnimation(idleLongAnimation);
					}
				}
			}
		}

		[ScriptMethod]
		public void ShowWheel()
		{
			GlobalShare.Menus.ShowWheelofFate(this);
		}

		[ScriptMethod]
		public void Vanish()
		{
			vanishing = true;
			var vanishAnimation = Database.GetAnimationPooled("npc_showman_vanish", true);
			PlayAnimation(vanishAnimation);
			// The music fades over two seconds while the vanish animation plays.
			GlobalShare.MusicPlayer.FadeOut(2f);
		}

		public void WheelFinished(bool won)
		{
			// Setting the SaveKey flag hides the NPC on later loads through Loaded.
			GlobalShare.WorldSaveState.SetBoolean(this.SaveKey, true);
			GlobalShare.WorldSaveState.SetBoolean(won ? "showman_won" : "showman_lose", true);
			// Activate is called again so that dialogue can react to the outcome flag set just
			// before.
			Activate();
		}

		public override void Draw (SpriteBatch sb)
		{
            // The wheel is drawn 21 units right when flipped and 41 units left otherwise, mirrored
            // to match the facing, and behind the base sprite because base.Draw comes last.
            sb.Draw(Database.TextureAtlas["Prop/prop_jinxscene_wheel"].Wrap.Texture, new Vector2(
                Position.X + (FlipTexture ? 21 : -41),
                Position.Y - 34),
                Database.TextureAtlas["Prop/prop_jinxscene_wheel"].SrcRect,
                Color.White,
                0f,
                Vector2.Zero,
                1f,
                FlipTexture ? SpriteEffects.FlipHorizontally : SpriteEffects.None,
                1f);
			lantern.Draw(sb, new Vector2(Position.X + (FlipTexture ? 16 : -16), Position.Y - 1f));
			base.Draw (sb);
		}
	}
}
