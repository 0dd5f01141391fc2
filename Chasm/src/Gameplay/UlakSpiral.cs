/*
 * Fires three rings of spiral projectiles from the boss once its state turns to Attack, on
 * entering Phase2, Phase3 and Phase4, 0.85 s apart. Every projectile carries the Killed callback,
 * which counts down currentCount. Phase5 starts only when that count reaches zero, so the pattern
 * waits in Phase4 until all 30 projectiles are gone, then 1 s more before it reports done. Enter
 * resets the count and the ring speed.
 */
using System;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
	public class UlakSpiral : BossPattern
	{
		private Ulak ulak;
		/// <summary>
		/// Killed is wrapped once in the constructor, so every projectile gets the same delegate
		/// instance.
		/// </summary>
		private Action<Projectile> _killed;

		/// <summary>
		/// Number of live projectiles: raised for each spawn in CreateWave and lowered in Killed.
		/// </summary>
		private int currentCount;

		private bool PatternFinished;
		private float speed;
		private int flameParticles = 10;

		public UlakSpiral(Ulak boss)
			: base(boss)
		{
			this.ulak = boss;
			this._killed = Killed;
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
					if (this.ElapsedPhaseTime > 0.85f)
					{
						this.ChangePhase(PatternPhase.Phase3);
					}
					break;

				case PatternPhase.Phase3:
					if (this.ElapsedPhaseTime > 0.85f)
					{
						this.ChangePhase(PatternPhase.Phase4);
					}
					break;

				// No timer here: Phase4 ends only through Killed.
				case PatternPhase.Phase4:
					break;

				case PatternPhase.Phase5:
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
					this.CreateWave();
					break;

				case PatternPhase.Phase3:
					this.CreateWave();
					break;

				case PatternPhase.Phase4:
					this.CreateWave();
					break;

				case PatternPhase.Phase1:
				case PatternPhase.Phase5:
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}
		private void CreateWave()
		{
			// Angles start at -Pi and step by Utility.Radians45, wrapping back to -Pi once past
			// Pi. Every ring uses the same starting angle.
			float angle = -MathHelper.Pi;
			bool flipAnimation = false;
			for (int i = 0; i < flameParticles; i++)
			{
				var projectile = GlobalShare.World.ProjectileManager.GetProjectile();
				var anim2 = Database.GetAnimationPooled("ulak_spiral_projectile", false);
				anim2.AnimationEffect = AnimationEffect.Trail;
				anim2.TrailConfig = new TrailConfig
				{
					ElapsedTime = 0f,
					SpawnRate = 0.04f,
					FadeTime = 0.3f
				};
				projectile.Initialize(ProjectileCategory.Enemy, anim2, this.ulak.Position, Vector2.Zero, this._killed);
				// Velocity is set straight from the angle with no multiplier, alongside Angle and
				// the Spiral projectile type. Speed rises by 0.005 per ring from 0.03.
				projectile.Velocity = welsalor.common.Utility.RadiansToVector2(angle);
				projectile.ProjectileType = ProjectileType.Spiral;
				projectile.Angle = angle;
				projectile.IgnoreCollisions = true;
				projectile.DisposeAnimation = true;
				projectile.Speed = this.speed;
				projectile.DeathTimer = 3f;
				projectile.Scale = 1;
				projectile.TargetPosition = ulak.Position;
				projectile.FlipAnimation = flipAnimation;
				// Damage comes from the boss's spawn data rather than a fixed value.
				projectile.Damage = ulak.SpawnData.ProjectileDamage2;
				projectile.DmgType = DamageType.Fire;
				projectile.DeathAnimationKey = string.Empty;

				flipAnimation = !flipAnimation;
				currentCount++;
				angle += welsalor.common.Utility.Radians45;
				if (angle > MathHelper.Pi)
				{
					angle = -MathHelper.Pi;
				}
			}

			speed += 0.005f;
		}

		/// <summary>
		/// Runs through the callback passed to each projectile. The call that brings the count to 0
		/// or below moves the pattern to Phase5.
		/// </summary>
		private void Killed(Projectile projectile)
		{
			currentCount--;
			if (currentCount <= 0)
			{
				this.ChangePhase(PatternPhase.Phase5);
			}
		}
		#endregion

		#region Enter Exit
		public override void Enter()
		{
			this.speed = 0.03f;
			this.currentCount = 0;
			this.PatternFinished = false;
			this.IntializePhase1();
		}

		public override void Exit()
		{
			// Returns the boss to Idle only while it is still alive.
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
					base.Draw(sb);
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
