/*
 * Scripts the boss's death as a chain of pattern phases. UpdatePhase advances from Phase1 to
 * Phase15 on phase timers, player animation state and hit tests, while EnterPhase does the one-off
 * setup for the phase just entered, such as camera shakes, rock-spawn rates and fades. Enter
 * resets the flags, builds the light rays and starts Phase1, and UpdatePattern only reports
 * PatternFinished, which is set in Phase15 after the world has faded out. Fields such as
 * _rockPosition, LavaOffset, WatcherOpacity and DisolveTimer carry state from the update methods
 * to Draw, DrawRays and DrawTenctacles, which read CurrentPhase to choose what to render.
 */
using System.Collections.Generic;
using welsalor.common;
using welsalor.common.Graphics;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Chasm.Gameplay.Magma.Boss
{
	class UlakDeath : BossPattern
	{
		private Ulak ulak;

		/// <summary>
		/// Light rays fanned around the lantern: built in Enter, spun and widened in Phase11, drawn
		/// by DrawRays.
		/// </summary>
		private List<Ray> rays = new List<Ray>();
		/// <summary>
		/// Seconds between explosion bursts: Phase2 counts nextFlame up to this value, Phase5
		/// counts it down from it.
		/// </summary>
		const float maxFlameTime = 0.12f;

		Animation2D _rockAnimation;
		Animation2D _watcherGhost;
		Vector2 _lanternPosition;
		AtlasTexture Beam;
		public bool PatternFinished;

		private float nextFlame = 0f;
		/// <summary>
		/// Grows by 0.05 per update in Phase4 until it reaches GameSettings.Gravity, so the head
		/// starts sinking slowly and speeds up.
		/// </summary>
		private float moveSceneSpeed = 0f;
		/// <summary>
		/// Set to (0, 100) on entering Phase1; Phase4 steps ulak.SceneOffset toward it.
		/// </summary>
		private Vector2 targetSceneOffset;

		/// <summary>
		/// Position of the falling rock in Phase8 and Phase9; it drops by GameSettings.Gravity each
		/// update.
		/// </summary>
		private Vector2 _rockPosition;
		/// <summary>
		/// Rises toward 1 by 0.006 per update in Phase11 and scales the ghost's colour in Draw.
		/// </summary>
		public float WatcherOpacity;
		/// <summary>
		/// Lava rise handed to every falling-rock effect as SplashHitOffset in Phase13 and Phase14.
		/// </summary>
		public float LavaOffset = 0f;

		private SoundEmitter rumbleSound;

		/// <summary>
		/// Stays false for the first 4 seconds of Phase2; the explosions and the exit check only
		/// run once it is set.
		/// </summary>
		private bool doneRoar;
		private bool _rocksActive;

		private Texture2D _cloudTexture;
		private Texture2D _tentacle;

		/// <summary>
		/// Dissolve level passed to the shader as _Level; Phase3 raises it by DissolveSpeed per
		/// update and ends at 1.
		/// </summary>
		public float DisolveTimer;

		public UlakDeath(Ulak boss) : base(boss)
		{
			ulak = boss;
			// Played on entering Phase7, faded in Phase14, stopped once the world has faded, and
			// deactivated in CleanUp.
			rumbleSound = new SoundEmitter(SoundNames.ULAK_RUMBLEROX1, 1, 0, true, false, 400);
		}

		public override bool PatternReady()
		{
			return true;
		}

		/// <summary>
		/// Completion is driven by PatternFinished; all phase logic runs in UpdatePhase.
		/// </summary>
		public override bool UpdatePattern(float elapsed)
		{
			return PatternFinished;
		}

		public override void Initialize()
		{
		}

		public override void Exit()
		{
		}

		public override void LoadAnimation()
		{
			rumbleSound.Loaded(false);

			_rockAnimation = Database.GetAnimationPooled("prop_magma_fallingrock4", false);
			_watcherGhost = Database.GetAnimationPooled("fx_watcherghost", true);
			Beam = Database.TextureAtlas["FX/fx_watcherspirit_lightray"];


			// The cloud map is the noise texture bound to slot 1 for the dissolve shader, and the
			// tentacle texture's size is measured against it.
			_cloudTexture = GlobalShare.SharedContent.Load<Texture2D>("textures/tiles/magma_tentacles_cloudmap");
			_tentacle = GlobalShare.SharedContent.Load<Texture2D>("textures/tiles/magma_tentacles");

			base.LoadAnimation();
		}

		public override void CleanUp()
		{
			rumbleSound.Deactivate();
			base.CleanUp();
		}

		private class Ray
		{
			public float rotation;

			public float height;
			public float width;

			public Color color;
		}

		/// <summary>
		/// One-off setup for the phase now current; the per-update work for the same phases is in
		/// UpdatePhase.
		/// </summary>
		public override void EnterPhase()
		{
			switch (CurrentPhase)
			{
				case PatternPhase.Phase1:
					targetSceneOffset = new Vector2(0f, 100f);
					break;
				case PatternPhase.Phase6:
					// The win is recorded as soon as the head has sunk, before the collapse scenes
					// play.
					GlobalShare.UserInfo.GameWon();
					break;
				case PatternPhase.Phase7:
					rumbleSound.Play();
					GlobalShare.Camera.StartCameraShake(80f, 2, true);
					GlobalShare.LocalPlayer.PlayAnimation(GlobalShare.LocalPlayer.animation_lookup, false);
					_rocksActive = false;
					break;
				case PatternPhase.Phase8:
					// The first rock starts 230 units above the player and falls straight onto
					// them.
					_rockPosition.Y = LocalPlayer.Position.Y - 230f;
					_rockPosition.X = LocalPlayer.Position.X;
					break;
				case PatternPhase.Phase9:
					GlobalShare.LocalPlayer.PlayAnimation(GlobalShare.LocalPlayer.animation_ko_hit1, false);
					// The second rock starts 1300 units up, so it lands only after the knock-down
					// animations have had time to play.
					_rockPosition.Y = LocalPlayer.Position.Y - 1300f;
					_rockPosition.X = LocalPlayer.Position.X;
					break;
				case PatternPhase.Phase10:
					foreach (RockFallingEffect fallingRock in ulak.RockFallingEffect)
					{
						fallingRock.Visible = true;
						fallingRock.MinRockSpawn = 0.01f;
						fallingRock.MaxRockSpawn = 0.06f;
					}
					break;
				case PatternPhase.Phase11:
					GlobalShare.World.CurrentRoom.Template.TileLayersForeground[0].IsVisible = true;
					// The lantern point comes from the ghost animation's "lantern" reference at
					// the player's ground point; DrawRays fans the rays from here.
					_lanternPosition = _watcherGhost.GetReference(LocalPlayer.GroundHitPoint, "lantern", false, null);
					foreach (RockFallingEffect fallingRock in ulak.RockFallingEffect)
					{
						fallingRock.MinRockSpawn = 0.005f;
						fallingRock.MaxRockSpawn = 0.01f;
						if (fallingRock.Layer == 1)
						{
							// Only layer-1 rocks get the ghost animation as their hit check;
							// Phase12 clears it for all of them.
							fallingRock.AnimationHitCheck = _watcherGhost;
						}
					}
					break;
				case PatternPhase.Phase12:
					// The player is hidden during the white strobe while rock spawns speed up to
					// their fastest range.
					GlobalShare.World.StrobeManager.Add(Color.White, 3, 6);
					GlobalShare.LocalPlayer.IsVisible = false;
					foreach (RockFallingEffect fallingRock in ulak.RockFallingEffect)
					{
						fallingRock.Visible = true;
						fallingRock.MinRockSpawn = 0.001f;
						fallingRock.MaxRockSpawn = 0.005f;
						fallingRock.AnimationHitCheck = null;
					}
					break;
				case PatternPhase.Phase13:
					// Restarting at 0 makes the Phase13 rise begin from the base level.
					LavaOffset = 0;
					break;
				case PatternPhase.Phase14:
					// The camera pans to the origin over 4.5 while the world and music fade over
					// 3; Phase14's update waits for the world fade to finish.
					GlobalShare.Camera.UpdateWorldbounds(new Rectangle(0, -4, 384, 1048));
					GlobalShare.Camera.MoveToPosition(new Vector2(0f, 0f), 4.5f, null);
					LavaOffset += 4f;
					int time = 3;
					GlobalShare.World.FadeOut(time);
					GlobalShare.MusicPlayer.FadeOut(time);
					break;
				default:
					break;
			}
		}

		public override PatternPhase UpdatePhase(float elapsed)
		{
			// Updated in every phase, so the ghost animation is already running when it appears in
			// Phase11.
			_watcherGhost.Update(elapsed);
			switch (CurrentPhase)
			{
				case PatternPhase.Phase1:
					ChangePhase(PatternPhase.Phase2);
					break;
				case PatternPhase.Phase2:
					if (doneRoar)
					{
						// Every maxFlameTime seconds four explosions appear at random points with
						// X in 40..340 and Y in 885..993; only the first plays the death sound.
						nextFlame += elapsed;
						if (nextFlame > maxFlameTime)
						{
							nextFlame = 0f;
							GlobalShare.Camera.CameraShake(0.1f, 100, 2);

							var pos = new Vector2(Utility.RandomBetween(40, 340), Utility.RandomBetween(885, 993));
							SoundHelper.PlayPositional(SoundNames.DIE, pos, 0.5f, 0f, 400f);
							GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_bigexplosion"), pos);
							GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_bigexplosion"), new Vector2(Utility.RandomBetween(40, 340), Utility.RandomBetween(885, 993)));
							GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_bigexplosion"), new Vector2(Utility.RandomBetween(40, 340), Utility.RandomBetween(885, 993)));
							GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_bigexplosion"), new Vector2(Utility.RandomBetween(40, 340), Utility.RandomBetween(885, 993)));
						}
						// Leaves for Phase3 only 5 seconds after the roar, and only while the
						// player is alive, grounded, out of lava and with ground Y at most 1008;
						// user input is then locked for the cutscene.
						if (ElapsedPhaseTime > 5f && GlobalShare.LocalPlayer.IsAlive && GlobalShare.LocalPlayer.IsOnGround && !GlobalShare.LocalPlayer.IsInLava && GlobalShare.LocalPlayer.GroundHitPoint.Y <= 1008)
						{
							GlobalShare.LocalPlayer.IgnoreUserInput(true);
							SoundHelper.PlayPositional(SoundNames.ULAK_DIE_TENTACLE_SHRINK, Position);
							return PatternPhase.Phase3;
						}
					}
					else if (ElapsedPhaseTime > 4f)
					{
						// Resetting the timer makes the 5 second check count from the end of the
						// roar, so Phase2 lasts at least 4 + 5 = 9 seconds.
						ElapsedPhaseTime = 0;
						doneRoar = true;
					}
					break;

				case PatternPhase.Phase3:
					// With the default DissolveSpeed of 0.005 the level reaches 1 after 200
					// updates.
					DisolveTimer += DissolveSpeed;
					if (DisolveTimer >= 1)
					{
						ulak.CurrentInnerHeadAnimation.Stop();
						return PatternPhase.Phase4;
					}
					break;
				case PatternPhase.Phase4:
					if (moveSceneSpeed < GameSettings.Gravity)
					{
						moveSceneSpeed += 0.05f;
					}
					// The phase ends only when SceneOffset equals the target exactly, and then the
					// splash, sound and particles fire once.
					ulak.SceneOffset = Utility.HeadToPosition(ulak.SceneOffset, targetSceneOffset, moveSceneSpeed);
					if (ulak.SceneOffset == targetSceneOffset)
					{
						ChangePhase(PatternPhase.Phase5);

						ulak.LavaSplash.Play();
						SoundHelper.Play(SoundNames.ULAK_DIE_HEAD_SPLASH, 0.85f, 0f);
						// 40 lava particles spawn at Y 994 across the boss's bounding-box width,
						// each with a random negative Y velocity.
						for (int i = 0; i < 40; i++)
						{
							GlobalShare.World.ParticleManager.AddAnimatedParticle("prop_magma_lavageyser_particle" + Utility.RandomBetween(0, 3),
								new Vector2(Utility.RandomBetween(ulak.BoundingBox.Left, ulak.BoundingBox.Right), 994),
								new Vector2(Utility.RandomBetween(-1.8f, 1.8f), Utility.RandomBetween(-2.7f, -1.5f)));
						}
					}
					break;

				case PatternPhase.Phase5:
					ulak.LavaSplash.Update(elapsed);
					if (ElapsedPhaseTime > 1.4f)
					{
						// After 1.4 seconds an explosion is spawned each time the countdown
						// expires, and the head sinks 0.13 per update.
						nextFlame -= elapsed;
						if (nextFlame <= 0f)
						{
							int maxY = 995;
							var hitbox = ulak.BoundingBox;
							hitbox.Offset(ulak.SceneOffset.ToPoint());
							// Only the part of the offset hitbox above Y 995 is used; e.g. a top
							// at 950 gives height 45, while a top at or below 995 spawns nothing
							// but still resets the timer.
							if (maxY > hitbox.Y)
							{
								hitbox.Height = maxY - hitbox.Y;
								SoundHelper.PlayPositional(SoundNames.DIE, Position, 0.5f, 0f, 400f);
								GlobalShare.Camera.CameraShake(0.1f, 100, 2);
								GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_bigexplosion"), new Vector2(Utility.RandomBetween(hitbox.Left, hitbox.Right), Utility.RandomBetween(hitbox.Top, hitbox.Bottom)));
							}

							nextFlame = maxFlameTime;
						}
						ulak.SceneOffset.Y += 0.13f;
					}
					// Starting from Y 100 after Phase4, the 0.13 step needs about 408 updates to
					// pass 153.
					if (ulak.SceneOffset.Y > 153)
					{
						ChangePhase(PatternPhase.Phase6);
					}
					break;
				case PatternPhase.Phase6:
					if (ElapsedPhaseTime > 2.5f)
					{
						ChangePhase(PatternPhase.Phase7);
					}
					break;
				case PatternPhase.Phase7:
					// After 0.75 seconds the rock effects are shown and given a 0.05..0.2 spawn
					// range.
					if (!_rocksActive && ElapsedPhaseTime > 0.75f)
					{
						foreach (RockFallingEffect fallingRock in ulak.RockFallingEffect)
						{
							fallingRock.Visible = true;
							fallingRock.MinRockSpawn = 0.05f;
							fallingRock.MaxRockSpawn = 0.2f;
						}
					}
					// The protect pose replaces the look-up pose only if look-up is still the
					// current animation.
					if (ElapsedPhaseTime > 2.25f && GlobalShare.LocalPlayer.CurrentAnimation == GlobalShare.LocalPlayer.animation_lookup)
					{
						GlobalShare.LocalPlayer.PlayAnimation(GlobalShare.LocalPlayer.animation_lookup_protect, false);
					}
					if (ElapsedPhaseTime > 2.5f)
					{
						ChangePhase(PatternPhase.Phase8);
					}
					break;
				case PatternPhase.Phase8:
					_rockPosition = _rockPosition.Add(0, GameSettings.Gravity);

					// The phase ends when the rock's animation touches the player's hitbox.
					if (_rockAnimation.HitTest(_rockPosition, LocalPlayer.HitBox, false, 0f, 1f).IsHit)
					{
						SoundHelper.Play(SoundNames.ULAK_ROCK_IMPACT2, 1f, 0f);
						GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Dust_Large, _rockPosition);
						ChangePhase(PatternPhase.Phase9);
					}
					break;
				case PatternPhase.Phase9:
					_rockPosition = _rockPosition.Add(0, GameSettings.Gravity);
					// The KO animations chain on phase time: hit1 to struggle1 after 1 s,
					// struggle1 to struggle2 after 2.5 s, struggle2 to struggle3 after 4 s, each
					// only from the animation before it.
					if (GlobalShare.LocalPlayer.CurrentAnimation == GlobalShare.LocalPlayer.animation_ko_hit1)
					{
						if (ElapsedPhaseTime > 1f)
						{
							GlobalShare.LocalPlayer.PlayAnimation(GlobalShare.LocalPlayer.animation_ko_struggle1, false);
						}
					}
					else if (GlobalShare.LocalPlayer.CurrentAnimation == GlobalShare.LocalPlayer.animation_ko_struggle1)
					{
						if (ElapsedPhaseTime > 2.5f)
						{
							GlobalShare.LocalPlayer.PlayAnimation(GlobalShare.LocalPlayer.animation_ko_struggle2, false);
						}
					}
					else if (GlobalShare.LocalPlayer.CurrentAnimation == GlobalShare.LocalPlayer.animation_ko_struggle2)
					{
						if (ElapsedPhaseTime > 4f)
						{
							GlobalShare.LocalPlayer.PlayAnimation(GlobalShare.LocalPlayer.animation_ko_struggle3, false);
						}
					}

					// The second hit switches to the second KO animation, regardless of which
					// struggle pose was showing.
					if (_rockAnimation.HitTest(_rockPosition, LocalPlayer.HitBox, false, 0f, 1f).IsHit)
					{
						SoundHelper.Play(SoundNames.ULAK_ROCK_IMPACT2, 1f, 0.2f);
						GlobalShare.LocalPlayer.PlayAnimation(GlobalShare.LocalPlayer.animation_ko_hit2, false);
						GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Dust_Large, _rockPosition);
						ChangePhase(PatternPhase.Phase10);
					}
					break;
				case PatternPhase.Phase10:
					if (ElapsedPhaseTime > 2f)
					{
						SoundHelper.Play(SoundNames.WATCHER_GLOW, 0.5f, 0f);
						ChangePhase(PatternPhase.Phase11);
					}
					break;

				case PatternPhase.Phase11:
					WatcherOpacity = Utility.HeadToFloat(WatcherOpacity, 1f, 0.006f);

					// Rays turn 0.008 per update until 4.25 seconds, then 0.15, just before the
					// 4.4 second exit; their width is held at 400.
					var rotationSpeed = ElapsedPhaseTime >= 4.25f ? 0.15f : 0.008f;
					foreach (var ray in rays)
					{
						ray.width = 400;
						ray.rotation += rotationSpeed;
					}

					// Both conditions must hold, and opacity must equal exactly 1; rising from 0
					// at 0.006 per update takes about 167 updates.
					if (WatcherOpacity == 1 && ElapsedPhaseTime > 4.4f)
					{
						ChangePhase(PatternPhase.Phase12);
					}
					break;

				case PatternPhase.Phase12:
					if (ElapsedPhaseTime > 0.5f)
					{
						ChangePhase(PatternPhase.Phase13);
					}
					break;

				case PatternPhase.Phase13:
					const float speed = 20;
					// Lava rises 20 units per second here; over the 1.5 second phase that is about
					// 30 before Phase14 adds 4 on entry.
					var dist = elapsed * speed;
					LavaOffset += dist;
					foreach (var fallingRock in ulak.RockFallingEffect)
					{
						fallingRock.SplashHitOffset = LavaOffset;
					}

					if (ElapsedPhaseTime > 1.5f)
					{
						ChangePhase(PatternPhase.Phase14);
					}
					break;

				case PatternPhase.Phase14:
					// Lava now rises 320 units per second.
					LavaOffset += elapsed * (speed * 16);
					foreach (var fallingRock in ulak.RockFallingEffect)
					{
						fallingRock.SplashHitOffset = LavaOffset;
					}
					// The rumble volume drops toward 0 by 0.005 per update while the fade runs.
					rumbleSound.SetVolume(Utility.HeadToFloat(rumbleSound.Volume, 0, 0.005f));

					if(GlobalShare.World.FadeState == FadeState.Faded)
					{
						rumbleSound.Stop();
						GlobalShare.Camera.StopCameraShake();
						ChangePhase(PatternPhase.Phase15);
					}
					break;
				case PatternPhase.Phase15:
					if (ElapsedPhaseTime > 3f)
					{
						// The flag makes UpdatePattern report completion in the same update that
						// starts the ending.
						PatternFinished = true;
						GlobalShare.World.StartGameEnding();
					}
					break;
			}

			return base.UpdatePhase(elapsed);
		}

		public override void Enter()
		{
			DisolveTimer = 0;
			doneRoar = false;
			PatternFinished = false;
			// Seven rays 0.88 rad apart span 5.28 rad, each 50..80 high with a blue channel of
			// 0.8..1, so their colour ranges from white to slightly yellow.
			const int rayCount = 7;
			float rotation = 0f;
			for (int i = 0; i < rayCount; i++)
			{
				var color = Utility.RandomBetween(0.8f, 1);
				var ray = new Ray()
				{
					rotation = rotation,
					height = Utility.RandomBetween(50, 80),
					color = new Color(1f, 1f, color)
				};
				rays.Add(ray);
				rotation += 0.88f;
			}

			IntializePhase1();
		}

		public void DrawRays(SpriteBatch sb)
		{
			sb.StartAdditive(null);
			// Each ray stretches the beam's source rect to width by height at the lantern and
			// rotates it around the middle of its right edge, drawn additively at 80% of its
			// colour.
			var linearGradient = Beam.SrcRect;
			var pos = _lanternPosition.ToPoint();
			foreach (var ray in rays)
			{
				sb.Draw(Beam.Wrap.Texture, new Rectangle(pos.X, pos.Y, (int)ray.width, (int)ray.height), linearGradient,
					ray.color * 0.8f, ray.rotation, new Vector2(linearGradient.Width, linearGradient.Height / 2f), SpriteEffects.None, 1);
			}

			sb.EndAdditive();
		}

		protected virtual bool Dissolve
		{
			get { return false; }
		}

		/// <summary>
		/// Edge colours and speed for the dissolve shader; subclasses can override them.
		/// </summary>
		protected virtual Color DissolveColor1
		{
			get { return Color.Black; }
		}

		protected virtual Color DissolveColor2
		{
			get { return new Color(220, 80, 0); }
		}

		protected virtual float DissolveSpeed
		{
			get { return 0.005f; }
		}

		/// <summary>
		/// The tentacles draw plainly in Phase0 and Phase2, through the dissolve shader in Phase3,
		/// and not at all in later phases.
		/// </summary>
		public void DrawTenctacles(SpriteBatch sb)
		{
			if (CurrentPhase == PatternPhase.Phase0 ||
				CurrentPhase == PatternPhase.Phase2)
			{
				sb.Draw(_tentacle, new Vector2(0f, 828f), Color.White);
			}
			else if (CurrentPhase == PatternPhase.Phase3)
			{
				DisolveEffectStart(sb);
				sb.Draw(_tentacle, new Vector2(-1f, 827), Color.White);
				DisolveEffectEnd(sb);
			}
		}

		internal void DisolveEffectStart(SpriteBatch spriteBatch)
		{
			// Apply the dissolve effect shader
			if(GlobalShare.DissolveEffect != null)
			{
				// The current batch is ended so the noise texture and shader parameters can be set
				// before a new Immediate batch with the effect begins.
				spriteBatch.End();
				spriteBatch.GraphicsDevice.Textures[1] = _cloudTexture;
				spriteBatch.GraphicsDevice.SamplerStates[1] = SamplerState.PointWrap;

				GlobalShare.DissolveEffect.Parameters["_Edges"].SetValue(0.01f);
				GlobalShare.DissolveEffect.Parameters["_Level"].SetValue(DisolveTimer);
				GlobalShare.DissolveEffect.Parameters["_EdgeColour1"].SetValue(DissolveColor1.ToVector4());
				GlobalShare.DissolveEffect.Parameters["_EdgeColour2"].SetValue(DissolveColor2.ToVector4());

				// Scales the tentacle's coordinates into cloud-map space; e.g. a 512-wide tentacle
				// over a 256-wide cloud map gives 2, tiling the noise twice with PointWrap.
				float fX = (float)_tentacle.Width / _cloudTexture.Width;
				float fY = (float)_tentacle.Height / _cloudTexture.Height;
				GlobalShare.DissolveEffect.Parameters["_xMulti"].SetValue(fX);
				GlobalShare.DissolveEffect.Parameters["_yMulti"].SetValue(fY);

				var viewport = GlobalShare.GraphicsDevice.Viewport;
				Matrix ProjectionMatrix;
				// The effect's transform is an orthographic viewport projection combined with the
				// camera matrix, so the tentacles land in world space.
				Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0, 0f, -1f, out ProjectionMatrix);
				var trans = GlobalShare.Camera.CameraMatrix;
				Matrix.Multiply(ref trans, ref ProjectionMatrix, out ProjectionMatrix);
				GlobalShare.DissolveEffect.Parameters["MatrixTransform"].SetValue(ProjectionMatrix);

				spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, GlobalShare.DissolveEffect, GlobalShare.CurrentMatrix);
			}
		}

		internal void DisolveEffectEnd(SpriteBatch spriteBatch)
		{
			// Restores a Deferred batch with the same CurrentMatrix; with no dissolve effect
			// loaded, both bracketing calls do nothing and the tentacles draw unshaded.
			if(GlobalShare.DissolveEffect != null)
			{
				spriteBatch.End();
				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, GlobalShare.CurrentMatrix);
			}
		}

		public override void Draw(SpriteBatch sb)
		{
			base.Draw(sb);

			// The rock is drawn in Phase8 and Phase9, and the ghost is drawn additively at
			// WatcherOpacity in Phase11.
			var renderRays = false;
			switch (CurrentPhase)
			{
				case PatternPhase.Phase8:
				case PatternPhase.Phase9:
					_rockAnimation.Draw(sb, _rockPosition, false, 0f, Color.White);
					break;
				case PatternPhase.Phase11:
					renderRays = true;
					break;
			}

			if (renderRays)
			{
				sb.StartAdditive(null);
				_watcherGhost.Draw(sb, GlobalShare.LocalPlayer.GroundHitPoint, false, 0, Color.White * WatcherOpacity);
				sb.EndAdditive();
			}
		}
	}
}
