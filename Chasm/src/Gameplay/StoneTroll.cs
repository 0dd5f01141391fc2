/*
 * Drives a ranged troll that patrols near its spawn point and switches to strafing once the player
 * is in range or has hurt it. From Attack it throws an arcing projectile at a point toward the
 * player. EnterState does its own setup before the base's. UpdateState handles Idle, Patrol,
 * Attack and Flee itself and then still calls StrafingEnemy's UpdateState, whose result becomes
 * the returned state. Every other state, such as Strafing, is left entirely to the base. An attack
 * runs in order: tell animation, throw animation, projectile spawn on frame 1, and then a cooldown
 * and a return to Strafing.
 */
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay {
	[Category("Mines")]
	public class StoneTroll : StrafingEnemy
	{
		/// <summary>
		/// Holds the most recently thrown projectile, taken from the world's projectile manager.
		/// </summary>
		private Projectile _projectile;
		/// <summary>
		/// Fixed when Attack is entered, so the throw lands where the player was during the tell,
		/// not where they are on release.
		/// </summary>
		private Vector2 _targetPosition;
		protected Animation2D AttackAnimation;
		protected Animation2D AttackTellAnimation;
		protected Animation2D AxeAnimation;
		protected Animation2D IdleAnimation;
		protected Animation2D WalkAnimation;
		protected Animation2D StrafeAnimation;

		public StoneTroll ()
		{
			this.InitializeBody (12, 28);
			this.DefaultState = EnemyState.Patrol;
			this.PatrolDistance = 32;
		}

		protected override void LoadAnimations ()
		{
			this.IdleAnimation = Database.GetAnimationPooled ("stonetroll_idle", false);
			this.DeathAnimation = Database.GetAnimationPooled ("stonetroll_die", false);
			this.AttackAnimation = Database.GetAnimationPooled ("stonetroll_throw", false);
			this.AttackTellAnimation = Database.GetAnimationPooled ("stonetroll_throw_tell", false);
			this.StrafeAnimation = Database.GetAnimationPooled ("stonetroll_strafe", false);
			this.WalkAnimation = Database.GetAnimationPooled ("stonetroll_walk", false);
			this.AxeAnimation = Database.GetAnimationPooled ("stonetroll_projectile", false);
		}

		protected override void EnterState ()
		{
			switch (this.State) {
			case EnemyState.Idle:
				this.PlayAnimation (this.IdleAnimation);
				// Idle length is rolled here, but this class's Idle exit uses a fixed one-second
				// check and not this value.
				this.IdleTimeNext = Utility.RandomBetween (this.IdleTimeMin, this.IdleTimeMax);
				break;
			case EnemyState.Patrol:
				this.PlayAnimation (this.WalkAnimation);
				break;
			case EnemyState.Strafing:
				this.PlayAnimation (this.StrafeAnimation);
				break;
			case EnemyState.Flee:
				this.PlayAnimation (this.StrafeAnimation);
				break;
			case EnemyState.Attack:
				this.FacePlayer ();
				float num1 = Vector2.Distance (GlobalShare.LocalPlayer.Position, Position);
				// Euclidean distance, so vertical separation counts too. It is clamped to 20..96
				// and then used as a purely horizontal offset toward the player.
				int num2 = (int)MathHelper.Clamp (num1, 20f, 96f);
				// Example: with the troll at X 200 and the player 150 away on the left, the clamp
				// gives 96 and the target X is 104. A player 10 away on the right gives X 220. Y
				// is always the player's Y.
				this._targetPosition = new Vector2 (Position.X + (GlobalShare.LocalPlayer.Position.X < Position.X ? (float)-num2 : (float)num2), GlobalShare.LocalPlayer.Position.Y);
				this.PlayAnimation (this.AttackTellAnimation);
				break;
			case EnemyState.Dead:
				SoundHelper.PlayPositional (SoundNames.TROLL_DIE, Position, 0.5f, Utility.RandomBetween (0.1f, 0.2f), 400f);
				break;
			}
			base.EnterState ();
		}

		protected override EnemyState UpdateState (float elapsed)
		{
			switch (this.State) {
			case EnemyState.Idle:
				if (this.IsPlayerInRangeNew || this.HasPlayerDamaged)
					return EnemyState.Strafing;
				// This uses a fixed one-second pause rather than IdleTimeNext, then turns around
				// and patrols the other way.
				if (this.ElapsedStateTime > 1.0) {
					this.Facing = this.Facing == Direction.Left ? Direction.Right : Direction.Left;
					return EnemyState.Patrol;
				}
				break;
			case EnemyState.Patrol:
				if (this.IsPlayerInRangeNew || this.HasPlayerDamaged)
					return EnemyState.Strafing;
				Vector2 zero = Vector2.Zero;
				// Same endpoint rule as the sack troll. With spawn X 100 and PatrolDistance 32,
				// the troll walks to 132 or 68.
				Vector2 vector2 = new Vector2 (this.Facing == Direction.Right ? this.SpawnPosition.X + (float)this.PatrolDistance : this.SpawnPosition.X - (float)this.PatrolDistance, Position.Y);
				if (this.Facing == Direction.Right) {
					// Wall, edge and drop checks stop movement whatever the distance limit is,
					// because && binds before ||.
					if (this.PatrolDistance > 0 && (double)Position.X >= (double)vector2.X || (this.IsWallInPath || this.IsOnEdgeOfMap || this.IsNextBlockFalloff))
						return EnemyState.Idle;
					zero.X = 1f;
				} else {
					if (this.PatrolDistance > 0 && (double)Position.X <= (double)vector2.X || (this.IsWallInPath || this.IsOnEdgeOfMap || this.IsNextBlockFalloff))
						return EnemyState.Idle;
					zero.X = -1f;
				}
				this.Velocity.X = zero.X * Speed;
				break;
			case EnemyState.Attack:
				// The tell plays fully before the throw animation starts.
				if (this.CurrentAnimation == this.AttackTellAnimation && this.CurrentAnimation.IsFinished)
					this.PlayAnimation (this.AttackAnimation);
				else if (this.CurrentAnimation == this.AttackAnimation && this.CurrentAnimation.CurrentFrame == 1 && this.CurrentAnimation.IsNewFrame) {
					SoundHelper.PlayPositional (SoundNames.SWING, Position, 0.9f, Utility.RandomBetween (0.1f, 0.3f), 400f);
					SoundHelper.PlayPositional (SoundNames.STONETROLL_THROW, Position, 0.45f, Utility.RandomBetween (0.3f, 0.5f), 400f);
					float x;
					if (this.Facing == Direction.Right)
						x = 10f;
					else
						x = 9f;
					this._projectile = GlobalShare.World.ProjectileManager.GetProjectile ();
					// The projectile follows an arc toward _targetPosition and deals the spawn
					// data's first projectile damage.
					this._projectile.Initialize (ProjectileCategory.Enemy, this.AxeAnimation, ProjectileType.Arch, (Body)this, this._targetPosition, new Vector2 (x, 10f), this.SpawnData.ProjectileDamage1, true, (System.Action<Projectile>)null);
					this._projectile.IgnoreCollisions = true;
					this._projectile.DeathSound = new SoundDescription (SoundNames.WRAITH_EXTINGUISH, 1f, 0f);
					this._projectile.FadeTime = 1.5f;
				}
				// When the throw animation finishes, the cooldown is refilled and the state
				// changes directly through ChangeState. The break then still falls through to
				// base.UpdateState.
				if (this.CurrentAnimation == this.AttackAnimation && this.CurrentAnimation.IsFinished) {
					this.AttackCooldown = this.AttackCooldownMax;
					this.ChangeState (EnemyState.Strafing);
					break;
				} else
					break;
			case EnemyState.Flee:
				// The check looks at the side opposite Facing, which is where the troll is heading
				// while retreating from a player it faces. If that ground drops away, the retreat
				// is abandoned.
				if (this.IsBlockFalloff (this.Facing == Direction.Left ? Direction.Right : Direction.Left))
					return EnemyState.Idle;
				if ((double)this.ElapsedStateTime < 1.0) {
					// The troll moves away from the player: a player on the left gives +Speed, to
					// the right. The retreat lasts one second before Strafing resumes.
					this.Velocity.X = this.PlayerSide == Side.Left ? this.Speed : -this.Speed;
					break;
				} else
					return EnemyState.Strafing;
			default:
				// States not listed above are handled only by StrafingEnemy.
				return base.UpdateState (elapsed);
			}
			// Idle, Patrol and Attack reach here after their own logic, so the base update also
			// runs for them each frame.
			return base.UpdateState (elapsed);
		}
	}
}
