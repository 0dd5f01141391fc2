/*
 * Runs a sweeping flame attack. Enter picks a random sweep direction and starts Phase1, where the
 * inner head plays its tell, tell-loop and start animations in turn while a charge effect draws at
 * FirePosition. Phase2 turns the aim by 0.03 per update between 316 and 224 degrees and fires an
 * enemy projectile along it every 0.04 seconds. Reaching the far angle moves to Phase3, which
 * plays the recover animation and sets PatternFinished after one second. UpdatePattern reports
 * that flag, and Exit returns a living boss to Idle.
 */
using System;
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Chasm.Gameplay
{
	public class UlakFlame : BossPattern
	{
		private Ulak ulak;
		/// <summary>
		/// Aim angle in radians; it is negated when turned into the projectile direction.
		/// </summary>
		private float rotation;
		private float nextFire;
		/// <summary>
		/// Chosen in Enter; false sweeps from 316 down to 224 degrees, true sweeps from 224 up to
		/// 316.
		/// </summary>
		private bool flip;

		private Animation2D chargeAnimation;
		private Animation2D innerHeadAttackFlameTell;
		private Animation2D innerHeadAttackFlameTellLoop;
		private Animation2D innerHeadAttackFlameStart;
		private Animation2D innerHeadAttackFlameLoop;
		private Animation2D innerHeadAttackFlameRecover;

		private const float rotationSpeed = 0.03f;
		private const float fireSpeed = 0.04f;
		private bool PatternFinished;

		public UlakFlame(Ulak boss) : base(boss)
		{
			ulak = boss;
		}

		public override void LoadAnimation()
		{
			chargeAnimation = Database.GetAnimationPooled("ulak_innerhead_attackflame_charge", true);
			innerHeadAttackFlameTell = Database.GetAnimationPooled("ulak_innerhead_attackflame_tell", false);
			innerHeadAttackFlameTellLoop = Database.GetAnimationPooled("ulak_innerhead_attackflame_tell_loop", false);
			innerHeadAttackFlameStart = Database.GetAnimationPooled("ulak_innerhead_attackflame_start", false);
			innerHeadAttackFlameLoop = Database.GetAnimationPooled("ulak_innerhead_attackflame_loop", false);
			innerHeadAttackFlameRecover = Database.GetAnimationPooled("ulak_innerhead_attackflame_recover", false);

			base.LoadAnimation();
		}

		public override void Initialize()
		{
		}

		public override bool PatternReady()
		{
			return true;
		}

		public override bool UpdatePattern(float elapsed)
		{
			return PatternFinished;
		}

		/// <summary>
		/// Follows the boss's SceneOffset, 10 units lower on Y than the shifted position.
		/// </summary>
		public Vector2 FirePosition
		{
			get
			{
				return Position.Add(ulak.SceneOffset).Add(0, 10);
			}
		}

		public override PatternPhase UpdatePhase(float elapsed)
		{
			switch (CurrentPhase)
			{
				case PatternPhase.Phase1:
					chargeAnimation.Update(elapsed);
					if (ulak.CurrentInnerHeadAnimation == innerHeadAttackFlameTell)
					{
						if (ulak.CurrentInnerHeadAnimation.IsFinished)
						{
							ulak.PlayInnerHeadAnimation(innerHeadAttackFlameTellLoop);
						}
					}
					else if (ulak.CurrentInnerHeadAnimation == innerHeadAttackFlameTellLoop)
					{
						if (ElapsedPhaseTime > 0.7f)
						{
							SoundHelper.PlayPositional(SoundNames.ULAK_HEAD_FLAME_ATTACK, Position, 0.9f, 0.2f, 400f);
							ulak.PlayInnerHeadAnimation(innerHeadAttackFlameStart);
						}
					}
					else if(ulak.CurrentInnerHeadAnimation == innerHeadAttackFlameStart && ulak.CurrentInnerHeadAnimation.IsFinished)
					{
						ulak.PlayInnerHeadAnimation(innerHeadAttackFlameLoop);
						return PatternPhase.Phase2;
					}
					break;
				case PatternPhase.Phase2:
					// Wrapping keeps the angle in -pi..pi to match the wrapped limits: 316 degrees
					// becomes -44 and 224 becomes -136, a 92 degree sweep of about 54 updates.
					rotation = MathHelper.WrapAngle(rotation);
					rotation -= (flip ? -1 : 1) * rotationSpeed;
					if (flip)
					{
						if (rotation >= MathHelper.WrapAngle(Utility.ConvertDegreesToRadians(316)))
						{
							return PatternPhase.Phase3;
						}
					}
					else
					{
						if (rotation <= MathHelper.WrapAngle(Utility.ConvertDegreesToRadians(224)))
						{
							return PatternPhase.Phase3;
						}
					}

					// Each projectile is aimed along the current angle at speed 45, deals 50
					// damage and dies on collision with a hit effect.
					nextFire -= elapsed;
					if (nextFire <= 0f)
					{
						nextFire = fireSpeed;
						var projectile = GlobalShare.World.ProjectileManager.GetProjectile();
						var dir = Utility.RadiansToVector2(-rotation);
						projectile.Initialize(ProjectileCategory.Enemy, 
							Database.GetAnimationPooled("ulak_innerhead_attackflame_projectile", false), 
							FirePosition, 
							dir * 45, null);
						projectile.Id = 0;
						projectile.Damage = 50;
                        projectile.KillOnCollision = true;
						projectile.DeathAnimationKey = "fx_hit_nonsharp";
                        projectile.DisposeAnimation = true;
					}
					break;
				case PatternPhase.Phase3:
                    // The recover animation hands back to idle once finished, while the phase
                    // itself ends on time.
                    if (ulak.CurrentInnerHeadAnimation == innerHeadAttackFlameRecover && ulak.CurrentInnerHeadAnimation.IsFinished)
                    {
                        ulak.PlayInnerHeadAnimation(ulak.innerHeadIdleAnimation);
                    }
					if(ElapsedPhaseTime > 1f)
					{
						PatternFinished = true;
					}
					break;
				case PatternPhase.Phase4:
				case PatternPhase.Phase5:
					break;
				default:
					// Unhandled phases throw, so this pattern only supports Phase1 to Phase5.
					throw new ArgumentOutOfRangeException();
			}

			return base.UpdatePhase(elapsed);
		}

		public override void EnterPhase()
		{
			switch (CurrentPhase)
			{
				case PatternPhase.Phase1:
					ulak.OpenEye(false);
					rotation = Utility.ConvertDegreesToRadians((float)(flip ? 224 : 316));
					ulak.PlayInnerHeadAnimation(innerHeadAttackFlameTell);
					break;
				case PatternPhase.Phase3:
					ulak.PlayInnerHeadAnimation(innerHeadAttackFlameRecover);
					break;
				case PatternPhase.Phase2:
				case PatternPhase.Phase4:
				case PatternPhase.Phase5:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public override void Enter()
		{
			flip = Utility.RandomBetween(0, 2) == 0;
			PatternFinished = false;
			IntializePhase1();
		}

		public override void Exit()
		{
			// The boss is returned to Idle only if it is still alive.
			if (ulak.IsAlive)
			{
				ulak.ChangeState(EnemyState.Idle);
			}
		}

		public override void Draw(SpriteBatch sb)
		{
			switch (CurrentPhase)
			{
				case PatternPhase.Phase1:
					// The charge effect draws only during Phase1; later phases rely on the base
					// draw.
					chargeAnimation.Draw(sb, FirePosition);
					break;
				case PatternPhase.Phase2:
				case PatternPhase.Phase3:
				case PatternPhase.Phase4:
				case PatternPhase.Phase5:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			base.Draw(sb);
		}
	}
}
