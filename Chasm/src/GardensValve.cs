/*
 * A valve wheel the player can use once, which runs a timed sequence: the wheel turns, a pause, a
 * camera shake and clunk, a waterfall sliding down from above, and then water rising to a fixed
 * depth. Input is blocked from activation until the water is full. The ValveState value drives
 * Update, and the order of its members lets drawing test state >= Filling for the water layers.
 * SaveKey is written as soon as the valve is used. Loaded reads it back and skips straight to Open
 * with the waterfall sound playing. Loaded also passes this prop to the room's GardensValveFG via
 * SetParent, and DrawForeground draws separate front water layers.
 */
using welsalor.common.Debug;
using Chasm.Gameplay;
using Chasm.Graphics;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using welsalor.common.Graphics;

namespace Chasm
{
	[Category("Quest")]
	public class GardensValve : AnimatedProp
	{
		#region Private Fields

        readonly SoundEmitter waterfallSfx;

		// Waterfall vars
		const int WaterfallGroundY = 47;
		/// <summary>
		/// The water height starts at 6 in Loaded and rises one pixel per step to this value. That
		/// is 8 steps from 6 to 14.
		/// </summary>
		const int MaxWaterDepth = 14;
		/// <summary>
		/// The order of the members matters: Draw and DrawForeground treat every state from Filling
		/// onward as having water.
		/// </summary>
		enum ValveState { Closed, Opening, OpenWait, Shaking, Falling, Filling, Open }
		ValveState state;
		/// <summary>
		/// A single timer, elapsed, serves every timed state. The waterfall and water heights are
		/// in pixels relative to the drawing formulas below.
		/// </summary>
		float elapsed, waterfallY, waterHeight;
		Animation2D waterFallAnimation, waterFallFoamAnimation, waterFallPouringAnimation;
		Animation2D waterBGAnimation, waterFGAnimation;
		AtlasTexture waterTexture;

		#endregion

		#region Public Fields

        public override bool IsUsable { get { return true; } }
        public override bool IsCollidable { get { return false; } }
        /// <summary>
        /// Only Closed shows the still wheel. Every other state, Open included, uses the turning
        /// animation.
        /// </summary>
        public override string AnimationKey { get { return this.state == ValveState.Closed ? "bg_gardens_valveroom_wheel" : "bg_gardens_valveroom_wheel_turn"; } }

        /// <summary>
        /// This is false once the valve is Open, so a reloaded open valve gets the turning
        /// animation without playing it.
        /// </summary>
        public override bool PlayOnStart { get { return this.state == ValveState.Closed; } }
        
		/// <summary>
		/// Key for things that happen in this room.
		/// </summary>
		[AllowEdit]
		public string SaveKey { get; set; }

		#endregion

		public GardensValve()
		{
            // 0.09 matches the level the Falling state fades the volume up toward.
            this.waterfallSfx = new SoundEmitter(SoundNames.VALVEROOM_WATERFALL, 0.09f, 0.1f, true, false, 400f);
		}

		#region Read/Write Methods

        public override void Save(BinaryWriter writer)
		{
			// This write must stay in step with Load, which reads the key before the base data.
			writer.Write(this.SaveKey.NullCheck());
			base.Save(writer);
		}
		public override void Load(BinaryReader reader)
		{
			SaveKey = reader.ReadString();
			base.Load(reader);
		}

		#endregion

		#region Game Flow Methods

		public override void Initialize()
		{
			base.Initialize();
			Origin = new Vector2(11,11);
		}
		public override void Loaded()
		{
            base.Loaded();

			bool key = false;

            // These are reset on every load: the waterfall starts 122 pixels above the top, and
            // the water starts 6 pixels high.
            this.waterfallY = -122f;
            this.waterHeight = 6f;
            this.waterFallAnimation = Database.GetAnimationPooled("bg_gardens_waterfall");
			this.waterFallFoamAnimation = Database.GetAnimationPooled("bg_gardens_waterfall_foam");
			this.waterFallPouringAnimation = Database.GetAnimationPooled("bg_gardens_valveroom_pouring");
			this.waterBGAnimation = Database.GetAnimationPooled("water_surface_layer2");
			this.waterFGAnimation = Database.GetAnimationPooled("water_surface_layer1");
			this.waterTexture = Database.TextureAtlas["Background/background_gardens_valveroom_water"];
			
			// If SaveKey is empty, the valve always loads Closed.
			if (!string.IsNullOrEmpty(this.SaveKey))
				key = GlobalShare.WorldSaveState.GetBoolVarible(this.SaveKey);
			
			// The emitter is loaded before Play can be called on it below.
			this.waterfallSfx.Loaded();
			
            if (key)
			{
                // Restoring a completed valve jumps past the whole sequence to the final depth,
                // waterfall position and state.
                this.waterHeight = MaxWaterDepth;
                this.waterfallY = WaterfallGroundY;
                this.state = ValveState.Open;
                this.waterfallSfx.Play();
				InitializeAnimation(this.AnimationKey, this.PlayOnStart);
			}
			
            ( ( GardensValveFG )GlobalShare.World.CurrentRoom.GetPropByType( typeof( GardensValveFG ), -1 ) ).SetParent( this );
		}

		#region Activateable

        /// <summary>
        /// The valve can be used only from Closed, so the sequence can't be restarted while it runs
        /// or once it is open.
        /// </summary>
        public override bool CanActivate { get { return this.state == ValveState.Closed; } }
        public override void Activated()
		{
            this.elapsed = 0f;
            this.state = ValveState.Opening;
			// The save flag is set at the start, so a reload in the middle of the sequence comes
			// back fully Open.
			GlobalShare.WorldSaveState.SetVarible( this.SaveKey, 1 );
			InitializeAnimation(this.AnimationKey, true);
			SoundHelper.PlayPositional(SoundNames.VALVEROOM_SPIN_HANDLE, Position, 0.2f, 0f, 400f);
			// Input stays blocked until the Filling state reaches full depth.
			GlobalShare.IgnoreInput = true;
			base.Activated();
		}
		
		#endregion

        public override void Deactivate()
        {
            this.waterfallSfx.Deactivate();
            base.Deactivate();
        }

		public override void Pause(bool paused)
		{
			this.waterfallSfx.TogglePause(paused);
		}

		public override void Update(float elapsedTime)
		{
            // Every effect animation advances in every state, whether or not it is drawn.
            this.waterFallAnimation.Update(elapsedTime);
            this.waterFallFoamAnimation.Update(elapsedTime);
            this.waterFallPouringAnimation.Update(elapsedTime);
            this.waterBGAnimation.Update(elapsedTime);
            this.waterFGAnimation.Update(elapsedTime);

            if (this.state == ValveState.Opening)
			{
                this.elapsed += elapsedTime;
                // This waits at least 0.8 s and then for the wheel animation to wrap back to frame
                // 0, so the wheel stops on its first frame.
                if (this.elapsed > 0.8f && Animation.CurrentFrame == 0)
				{
					Stop();
                    this.state = ValveState.OpenWait;
                    this.elapsed = 0f;
				}
			}
            else if (this.state == ValveState.OpenWait)
			{
                this.elapsed += elapsedTime;
                if (this.elapsed > 1f)
				{
                    this.state = ValveState.Shaking;
					GlobalShare.Camera.CameraShake(0.5f, 50f, 1);
					SoundHelper.PlayPositional(SoundNames.VALVEROOM_CLUNK, Position, 0.6f, 0f, 400f);
				}
			}
            else if (this.state == ValveState.Shaking)
			{
                this.elapsed += elapsedTime;
                // elapsed is not reset on entering Shaking and is already above 1, so this fires
                // about 0.5 s after the shake starts.
                if (this.elapsed > 1.5f)
                {
                    this.elapsed = 0f;
                    this.state = ValveState.Falling;
                    this.waterfallSfx.Play();
                    // The loop starts silent and is raised in the Falling state.
                    this.waterfallSfx.SetVolume(0f);
                }
            }
            else if (this.state == ValveState.Falling)
			{
                // This moves per frame, not per second. From -122 to 47 is 169 pixels, or 68
                // frames at 2.5. Meanwhile the volume gains 0.001 each frame while it is below
                // 0.09.
                this.waterfallY += 2.5f;
                if (this.waterfallSfx.Volume < 0.09f)
                    this.waterfallSfx.SetVolume(this.waterfallSfx.Volume + 0.001f);
                if (this.waterfallY >= WaterfallGroundY)
				{
                    // A splash at the waterfall's base, made from the blood particle effect tinted
                    // blue.
                    GlobalShare.World.ParticleManager.AddBloodEffect(new Rectangle((int)Position.X - 18, (int)Position.Y + 10, 32, 10), 40, new Color(21, 160, 255), new Color(95, 255, 255), 0f);
                    this.state = ValveState.Filling;
                    // The waterfall snaps to the ground line, because the last 2.5 step can
                    // overshoot it.
                    this.waterfallY = WaterfallGroundY;
                    this.elapsed = 0f;
				}
			}
            else if (this.state == ValveState.Filling)
			{
                this.elapsed += elapsedTime;
                // One pixel is added each time more than 0.14 s passes. From 6 to 14 takes 8
                // steps, a little over 1.1 s.
                if (this.elapsed > 0.14f)
				{
                    this.waterHeight += 1f;
                    this.elapsed = 0f;
                    if (this.waterHeight >= MaxWaterDepth)
					{
                        this.waterHeight = MaxWaterDepth;
                        this.state = ValveState.Open;
						GlobalShare.IgnoreInput = false;
					}
				}
			}
			
			base.Update(elapsedTime);
		}

		public void DrawForeground(SpriteBatch spriteBatch)
		{
			spriteBatch.StartAdditive(null);
			
			if (state >= ValveState.Filling)
			{
				// Only the bottom waterHeight rows of the water texture are taken. For example, at
				// height 10 the rectangle is the last 10 rows. They are drawn with their top at
				// Position.Y + 43 - 10, so the bottom edge stays fixed while the level rises.
				var rect = waterTexture.SrcRect;
				rect.Y = rect.Bottom - (int)waterHeight;
				rect.Height = (int)waterHeight;
				
				// Draw the chunks of water on this valve
				spriteBatch.Draw(waterTexture.Wrap.Texture, new Vector2(Position.X - 64, Position.Y + 43 - waterHeight), rect, Color.White);
				spriteBatch.Draw(waterTexture.Wrap.Texture, new Vector2(Position.X + 16, Position.Y + 43 - waterHeight), rect, Color.White);
				
				// Draw each animated line of water on this valve
				for (int i = 0; i < 3; i++)
				{
					// Three 16-pixel surface tiles per side span 48 pixels from X - 64 and from X
					// + 16. They sit one pixel above the top of the water block.
					waterFGAnimation.Draw(spriteBatch, new Vector2(Position.X - 64 + i * 16, Position.Y + 42 - waterHeight), false, 0f, Color.White);
					waterFGAnimation.Draw(spriteBatch, new Vector2(Position.X + 16 + i * 16, Position.Y + 42 - waterHeight), false, 0f, Color.White);
				}
			}
			
			spriteBatch.EndAdditive();
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			base.Draw(spriteBatch);

			spriteBatch.StartAdditive(null);
			
			// A 2 by 5 grid of 16-pixel tiles makes a 32 by 80 waterfall whose top is at
			// waterfallY. The bottom row also gets foam.
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < 5; j++)
				{
					var point = new Vector2(Position.X - 16, this.waterfallY).Truncate();
					point.X += i * 16;
					point.Y += j * 16;
					this.waterFallAnimation.Draw(spriteBatch, point, false, 0f, Color.White);
					if (j == 4)
						this.waterFallFoamAnimation.Draw(spriteBatch, point.Add(-2f, 9f), false, 0f, Color.White);
				}
			}
			
			if (this.state >= ValveState.Filling)
			{
                this.waterFallPouringAnimation.Draw(spriteBatch, Position.Add(-24f, 11f), false, 0f, Color.White);
                // The second stream is flipped horizontally, so the two pours mirror each other on
                // either side.
                this.waterFallPouringAnimation.Draw(spriteBatch, Position.Add(15f, 11f), true, 0f, Color.White);
			}
			
			if (state >= ValveState.Filling)
			{
				// Draw each animated water line behind the valve
				for (int i = 0; i < 3; i++)
				{
					// These back surface lines sit 13 pixels above the front ones drawn in
					// DrawForeground (29 here, 42 there).
					waterBGAnimation.Draw(spriteBatch, new Vector2(Position.X - 64 + i * 16, Position.Y + 29 - waterHeight), false, 0f, Color.White);
					waterBGAnimation.Draw(spriteBatch, new Vector2(Position.X + 16 + i * 16, Position.Y + 29 - waterHeight), false, 0f, Color.White);
				}
			}
			
			spriteBatch.EndAdditive();
			
			if (GlobalShare.Debug)
				spriteBatch.Draw(GlobalShare.WhitePixel, Bounds, Color.Yellow * 0.4f);
		}
		
		#endregion
	}
}
