/*
 * A boss pattern that fires homing projectiles from the statue's eyes. Phase1 lights the eyes,
 * moves the statue to the room centre at its original height and clears old projectiles. Once a
 * second has passed and the statue is idle, Phase2 begins. It fires a pair of projectiles, one
 * from each eye, once per second for three pairs. For their first two seconds the projectiles
 * steer toward the player, then they fly straight. After 5 s Phase3 hides the eyes, and a second
 * later the pattern reports finished. Projectiles are drawn only during Phase2.
 */
using System;
using System.Collections.Generic;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
	public class StatueStarEyes : BossPattern
	{
		public StatueStarEyes(BossStatue boss) : base(boss)
		{
			statue = boss;
			projectiles = new List<EyeProjectile>();
		}

		/// <summary>
		/// A struct, so list entries are copies; the update loop reads each one out, changes it and
		/// writes it back.
		/// </summary>
		struct EyeProjectile
		{
			public Animation2D Animation;
			public Vector2 Position;
			public float Angle;
			public float Lifetime;
		}

		private List<EyeProjectile> projectiles;
		private BossStatue statue;
        /// <summary>
        /// Countdown to the next pair; it is set to 0 when Phase2 is entered, so the first pair
        /// fires on the first Phase2 frame.
        /// </summary>
        private float nextSpawnTime;
        /// <summary>
        /// Pairs fired so far in this Phase2; capped at 3, giving pairs at about 0, 1 and 2 s.
        /// </summary>
        private int spawnCount;

        public override void LoadAnimation()
        {
			base.LoadAnimation();
        }

        public override void Initialize()
        {
        }

        public override bool PatternReady()
        {
			return true;
        }

		bool PatternFinished;
		public override bool UpdatePattern(float elapsed)
		{
			return PatternFinished;
		}

		public override PatternPhase UpdatePhase(float elapsed)
		{
			switch (CurrentPhase)
			{
				case PatternPhase.Phase1:
					if ((ElapsedPhaseTime > 1.0f) && statue.State == EnemyState.Idle)
						return PatternPhase.Phase2;
					break;

				case PatternPhase.Phase2:
					if (spawnCount < 3)
					{
						nextSpawnTime -= elapsed;
						if (nextSpawnTime <= 0f)
						{
							nextSpawnTime = 1f;
							spawnCount++;

							// The launch sound is placed midway between the eyes at the left eye's
							// height, using an integer half-gap.
							var xdiff = (int)(statue.RightEye.X - statue.LeftEye.X);
							SoundHelper.PlayPositional(SoundNames.GOLUM_LIGHT_BALLOON, new Vector2(statue.LeftEye.X + xdiff / 2, statue.LeftEye.Y), 0.75f, 0.5f, 400.0f);
							EyeProjectile proj;
							proj = default(EyeProjectile);
							proj.Position = statue.LeftEye;
							// The initial heading points at the player's position at launch.
							proj.Angle = welsalor.common.Utility.AngleBetweenVectors(proj.Position, GlobalShare.LocalPlayer.Position);
							proj.Animation = Database.GetAnimationPooled("boss_statue_homingprojectile", true);
							proj.Animation.AnimationEffect = AnimationEffect.Trail;
							proj.Animation.TrailConfig = new TrailConfig()
							{
								ElapsedTime = 0f,
								FadeTime = 0.09f,
								SpawnRate = 0.02f,
							};
							this.projectiles.Add(proj);
							proj = default(EyeProjectile);
							proj.Position = statue.RightEye;
							proj.Angle = welsalor.common.Utility.AngleBetweenVectors(proj.Position, GlobalShare.LocalPlayer.Position);
							proj.Animation = Database.GetAnimationPooled("boss_statue_homingprojectile", true);
							proj.Animation.AnimationEffect = AnimationEffect.Trail;
							proj.Animation.TrailConfig = new TrailConfig()
							{
								ElapsedTime = 0f,
								FadeTime = 0.09f,
								SpawnRate = 0.02f,
							};
							this.projectiles.Add(proj);
						}
					}

					// Runs every Phase2 frame, including after spawning stops, so existing
					// projectiles keep moving until the phase ends.
					for (int i = 0; i < projectiles.Count; i++)
					{
						var speed = 1.4f;
						EyeProjectile proj = projectiles[i];
						proj.Lifetime += elapsed;
						// Homing lasts 2 s of lifetime, with a turn step of 0.01 toward the
						// current bearing to the player each frame; after that the heading is
						// fixed.
						if (proj.Lifetime < 2f)
						{
							proj.Angle = welsalor.common.Utility.TurnToFace(welsalor.common.Utility.AngleBetweenVectors(proj.Position, GlobalShare.LocalPlayer.Position), proj.Angle, 0.01f);
						}

						// Moves 1.4 units per frame, not scaled by elapsed.
						proj.Position += welsalor.common.Utility.RadiansToVector2(proj.Angle) * speed;
						proj.Animation.Update(elapsed);


						var res = proj.Animation.HitTest(proj.Position, GlobalShare.LocalPlayer.HitBox, false, 0f, 1f);
						// Projectiles stay in the list after a hit; the list is only cleared when
						// Phase1 is entered.
						if (res.IsHit)
							GlobalShare.LocalPlayer.Hit(Boss, DamageType.Cut, Boss.SpawnData.ProjectileDamage1, res.Overlap.Center, true);
						// Writing the copy back is what keeps the new position, angle and
						// lifetime.
						projectiles[i] = proj;
					}

					if (ElapsedPhaseTime > 5.0f)
					{
						// The phase change is requested here, and the method still falls through
						// to base.UpdatePhase below.
						ChangePhase(PatternPhase.Phase3);
					}
					break;

				case PatternPhase.Phase3:
					// Ends the pattern 1 s into Phase3 once the statue is idle.
					if ((statue.State == EnemyState.Idle || statue.State == EnemyState.Idle) && ElapsedPhaseTime > 1.0f)
					{
						PatternFinished = true;
					}
					break;

				case PatternPhase.Phase4:
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
			return base.UpdatePhase(elapsed);
		}

		public override void EnterPhase()
		{
			switch (CurrentPhase)
			{
				case PatternPhase.Phase1:
					statue.ShowGlowingEyes = true;
					var offsetPos = new Vector2(Boss.RoomBounds.X + Boss.RoomBounds.Width / 2, statue.OriginalY);
					// The trailing flags of GotoPosition differ from Phase2 of the ceiling stomp
					// and are passed as they stand.
					statue.GotoPosition(offsetPos, 0.5f, 4.0f, 0.03f, 5f, true, false, true);
					projectiles.Clear();
					break;

				case PatternPhase.Phase2:
					nextSpawnTime = 0f;
					spawnCount = 0;
					break;

				case PatternPhase.Phase3:
					statue.ShowGlowingEyes = false;
					break;

				case PatternPhase.Phase4:
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public override void Enter()
		{
			PatternFinished = false;

			IntializePhase1();
		}

		public override void Exit()
		{
			statue.ChangeState(EnemyState.Idle);
		}

		public override void Draw(SpriteBatch sb)
        {
			// Nothing is drawn, not even base.Draw, once the boss is dead.
			if (!Boss.IsAlive)
				return;
			switch (CurrentPhase)
			{
				case PatternPhase.Phase2:
					for (int i = 0; i < projectiles.Count; i++)
					{
						projectiles[i].Animation.Draw(sb, projectiles[i].Position);
					}
					break;

				case PatternPhase.Phase1:
				case PatternPhase.Phase3:
				case PatternPhase.Phase4:
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}

			base.Draw(sb);
        }
	}
}
