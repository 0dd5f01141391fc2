/*
 * Fires four rings of fire projectiles from the boss once its state turns to Attack, one ring on
 * entering each of Phase2 to Phase5, 0.65 s apart. It then waits 1 s and reports done. Rings
 * alternate between a zero angle offset and Utility.Radians22 so that consecutive rings
 * interleave. Each ring also starts a little faster than the last through the shared speed field,
 * which Enter resets.
 */
using System;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
	public class UlakProjectiles : BossPattern
	{
		private Ulak ulak;

		private int currentCount;

		private bool PatternFinished;
		private float speed;
		/// <summary>
		/// Number of projectiles in each ring.
		/// </summary>
		private int flameParticles = 10;

		public UlakProjectiles(Ulak boss)
			: base(boss)
		{
			this.ulak = boss;
		}

		#region Load
		public override void LoadAnimation()
		{
			base.LoadAnimation();
		}
		#endregion

		public override void Initialize()
		{

		}

		#region Update
		public override bool PatternReady()
		{
			return true;
		}

		public override bool UpdatePattern(float elapsed)
		{
			return this.PatternFinished;
		}

		public override PatternPhase UpdatePhase(float elapsed)
		{
			switch (this.CurrentPhase)
			{
				case PatternPhase.Phase1:
					// Wait for eyes layer to open
					if(ulak.State == EnemyState.Attack)
					{
						return PatternPhase.Phase2;
					}
					break;

				case PatternPhase.Phase2:
					// Phases 2 to 5 each last 0.65 s; each ring is fired in EnterPhase, not here.
					if (this.ElapsedPhaseTime > 0.65f)
					{
						this.ChangePhase(PatternPhase.Phase3);
					}
					break;

				case PatternPhase.Phase3:
					if (this.ElapsedPhaseTime > 0.65f)
					{
						this.ChangePhase(PatternPhase.Phase4);
					}
					break;

				case PatternPhase.Phase4:
					if (this.ElapsedPhaseTime > 0.65f)
					{
						this.ChangePhase(PatternPhase.Phase5);
					}
					break;

				case PatternPhase.Phase5:
					if (this.ElapsedPhaseTime > 0.65f)
					{
						this.ChangePhase(PatternPhase.Phase6);
					}
					break;

				case PatternPhase.Phase6:
					if (this.ElapsedPhaseTime > 1f)
					{
						this.PatternFinished = true;
					}
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}

			return base.UpdatePhase(elapsed);
		}
		#endregion

		#region Phases
		public override void EnterPhase()
		{
			switch (this.CurrentPhase)
			{
				case PatternPhase.Phase2:
					SoundHelper.PlayPositional(SoundNames.ULAK_SPIRAL_ATTACK, this.Position, 0.9f, 0, 400);
					this.CreateWave(0);
					break;

				case PatternPhase.Phase3:
					this.CreateWave(welsalor.common.Utility.Radians22);
					break;

				case PatternPhase.Phase4:
					this.CreateWave(0);
					break;

				case PatternPhase.Phase5:
					this.CreateWave(welsalor.common.Utility.Radians22);
					break;

				case PatternPhase.Phase1:
				case PatternPhase.Phase6:
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Spawns flameParticles projectiles at the boss position, stepping the angle by
		/// Utility.Radians45 from offset. Each projectile gets its own pooled animation with a
		/// trail, which the projectile disposes, plus a 3 s life, 40 Fire damage and a flip flag
		/// that alternates.
		/// </summary>
		private void CreateWave(float offset)
		{
			float randomAngle = offset;
			bool flipAnimation = false;

			for (int i = 0; i < flameParticles; i++)
			{
				var projectile = GlobalShare.World.ProjectileManager.GetProjectile();
				var anim2 = Database.GetAnimationPooled("ulak_head_burst_projectile", false);
				anim2.AnimationEffect = AnimationEffect.Trail;
				anim2.TrailConfig = new TrailConfig
				{
					ElapsedTime = 0f,
					SpawnRate = 0.04f,
					FadeTime = 0.3f
				};
				projectile.Initialize(ProjectileCategory.Enemy, anim2, this.ulak.Position, Vector2.Zero, null);
				// Velocity is scaled by 12 for zero-offset rings and by 14 for offset rings, while
				// Speed takes the shared ring speed.
				projectile.Velocity = welsalor.common.Utility.RadiansToVector2(randomAngle) * (offset == 0 ? 12 : 14);
				projectile.IgnoreCollisions = true;
				projectile.DisposeAnimation = true;
				projectile.Speed = this.speed;
				projectile.DeathTimer = 3f;
				projectile.TargetPosition = ulak.Position;
				projectile.FlipAnimation = flipAnimation;
				projectile.Damage = 40;
				projectile.DmgType = DamageType.Fire;

				flipAnimation = !flipAnimation;
				currentCount++;
				randomAngle += welsalor.common.Utility.Radians45;
			}

			// Ring speeds after Enter are 0.03, 0.035, 0.04 and 0.045.
			speed += 0.005f;
		}
		#endregion

		#region Enter Exit
		public override void Enter()
		{
			// Reset here so every run starts with the same speed sequence.
			this.speed = 0.03f;
			this.currentCount = 0;
			this.PatternFinished = false;
			this.IntializePhase1();
		}

		public override void Exit()
		{
			if (ulak.IsAlive)
			{
				this.ulak.ChangeState(EnemyState.Idle);
			}
		}
		#endregion

		public override void Draw(SpriteBatch sb)
		{
			// Every defined phase only draws the base; any other value throws.
			switch (this.CurrentPhase)
			{
				case PatternPhase.Phase1:
				case PatternPhase.Phase2:
				case PatternPhase.Phase3:
				case PatternPhase.Phase4:
				case PatternPhase.Phase5:
				case PatternPhase.Phase6:
					base.Draw(sb);
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
