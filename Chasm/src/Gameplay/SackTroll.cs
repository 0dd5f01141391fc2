/*
 * Drives a melee troll through a three-state loop. Patrol walks away from the spawn point, Idle
 * pauses and then turns around, and Seek charges at the player. UpdateState runs each frame and
 * returns the next state. EnterState sets the animation and timers when a state begins. hitWait,
 * set by a successful hit on the player, holds the troll in Idle before it may charge again.
 * nextIdle, rolled on each entry to Idle, sets how long that pause lasts.
 */
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Graphics;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay {
	[Category("Mines")]
	public class SackTroll : Enemy
	{
		internal Animation2D newPatrolAnimation;
		internal Animation2D newHitAnimation;
		internal Animation2D idleAnimation;
		/// <summary>
		/// Seconds Idle lasts before the troll turns and patrols again; rolled between 0.5 and 1.2
		/// on every entry to Idle.
		/// </summary>
		private float nextIdle;
		/// <summary>
		/// Cooldown after hitting the player. It only counts down while Idle, and while it is
		/// positive Idle makes no transition at all.
		/// </summary>
		private float hitWait;

		public SackTroll ()
		{
			this.InitializeBody (16, 25);
			this.PatrolDistance = 48;
			this.DefaultState = EnemyState.Patrol;
		}

		public override void Initialize (EnemyInfo info)
		{
			// Cleared before base initialization so a new spawn starts with no pending cooldown.
			this.hitWait = 0f;
			base.Initialize (info);
		}

		protected override void LoadAnimations ()
		{
			base.LoadAnimations ();
			this.idleAnimation = Database.GetAnimationPooled ("knifetroll_idle", false);
			this.newPatrolAnimation = Database.GetAnimationPooled ("knifetroll_walk", false);
			this.DeathAnimation = Database.GetAnimationPooled ("knifetroll_die", false);
			this.newHitAnimation = Database.GetAnimationPooled ("knifetroll_hit", false);
		}

		protected override void PostHitFX ()
		{
			base.PostHitFX ();
			// After a fatal hit the hit animation is skipped, so it does not replace whatever the
			// death handling plays.
			if (!this.IsAlive)
				return;
			this.PlayAnimation (this.newHitAnimation);
		}

		protected override bool HitPlayer (HitboxStats box, Point collisionPoint)
		{
			bool flag = base.HitPlayer (box, collisionPoint);
			// Only a hit that the base reports as landed starts the 1.5 second pause.
			if (flag)
				this.hitWait = 1.5f;
			return flag;
		}

		protected override EnemyState UpdateState (float elapsed)
		{
			switch (this.State) {
			case EnemyState.Idle:
				if ((double)this.hitWait > 0.0)
					this.hitWait -= elapsed;
				if ((double)this.hitWait <= 0.0) {
					// Checks are ordered: having been damaged by the player wins first, then
					// sighting the player, and only then the timed turn-around.
					if (this.HasPlayerDamaged && (double)this.SideChangeDelay <= 0.0 && this.CanPath)
						return EnemyState.Seek;
					if (this.IsPlayerInRangeNew && (this.IsFacingPlayer || (double)this.AlertTime > 0.0) && this.CanPath)
						return EnemyState.Seek;
					// Facing is flipped before returning Patrol, so each patrol leg heads back the
					// way the troll came.
					if ((double)this.ElapsedStateTime > (double)this.nextIdle) {
						this.Facing = this.Facing == Direction.Left ? Direction.Right : Direction.Left;
						return EnemyState.Patrol;
					}
				}
				break;
			case EnemyState.Patrol:
				if (this.HasPlayerDamaged && (double)this.SideChangeDelay <= 0.0 && this.CanPath)
					return EnemyState.Seek;
				// Unlike Idle, Patrol ignores a sighted player while the local player is climbing.
				if (this.IsPlayerInRangeNew && (this.IsFacingPlayer || (double)this.AlertTime > 0.0) && this.CanPath && GlobalShare.LocalPlayer.Movement != MovementState.Climbing)
					return EnemyState.Seek;
				Vector2 zero = Vector2.Zero;
				// Patrol endpoint. For example, with spawn X 100 and PatrolDistance 48, it is X
				// 148 when facing right and X 52 when facing left.
				Vector2 vector2 = new Vector2 (this.Facing == Direction.Right ? this.SpawnPosition.X + (float)this.PatrolDistance : this.SpawnPosition.X - (float)this.PatrolDistance, Position.Y);
				if (this.Facing == Direction.Right) {
					// && binds tighter than ||, so a wall, map edge or drop ahead stops the troll
					// at any PatrolDistance, while a PatrolDistance of zero or less removes only
					// the distance limit.
					if (this.PatrolDistance > 0 && (double)Position.X >= (double)vector2.X || (this.IsWallInPath || this.IsOnEdgeOfMap || this.IsNextBlockFalloff))
						return EnemyState.Idle;
					zero.X = 1f;
				} else {
					if (this.PatrolDistance > 0 && (double)Position.X <= (double)vector2.X || (this.IsWallInPath || this.IsOnEdgeOfMap || this.IsNextBlockFalloff))
						return EnemyState.Idle;
					zero.X = -1f;
				}
				// The animation check avoids restarting the walk cycle every frame, and the walk
				// is not started while stunned.
				if (this.CurrentAnimation != this.newPatrolAnimation && !this.IsStunned)
					this.PlayAnimation (this.newPatrolAnimation);
				this.Velocity.X = zero.X * Speed;
				break;
			case EnemyState.Seek:
				// The troll gives up the charge when it can no longer path or when
				// DistanceToPlayerXY.X exceeds twice SightRange.X.
				if (!this.CanPath || (double)this.DistanceToPlayerXY.X > (double)this.SightRange.X * 2.0)
					return EnemyState.Idle;
				if (this.CurrentAnimation == this.newHitAnimation && this.CurrentAnimation.IsFinished)
					this.PlayAnimation (this.newPatrolAnimation);
				// Facing is fixed on entering Seek and never turned mid-charge. Once the player is
				// behind the troll it drops to Idle with IdleTimeNext of 0.5, and may then seek
				// again facing the right way.
				if (this.Facing == Direction.Left && (double)Position.X < (double)GlobalShare.LocalPlayer.Position.X || this.Facing == Direction.Right && (double)Position.X > (double)GlobalShare.LocalPlayer.Position.X) {
					this.IdleTimeNext = 0.5f;
					return EnemyState.Idle;
				}
				// While stunned no horizontal velocity is set here.
				if (!this.IsStunned)
					this.Velocity.X = (float)((this.Facing == Direction.Left ? -1 : 1) * Speed);
				break;
			}
			return this.State;
		}

		protected override void EnterState ()
		{
			base.EnterState ();
			switch (this.State) {
			case EnemyState.Idle:
				this.nextIdle = Utility.RandomBetween (0.5f, 1.2f);
				this.PlayAnimation (this.idleAnimation);
				break;
			case EnemyState.Patrol:
				this.PlayAnimation (this.newPatrolAnimation);
				break;
			case EnemyState.Dead:
				SoundHelper.PlayPositional (SoundNames.TROLL_DIE, Position, 0.5f, Utility.RandomBetween (0.1f, 0.2f), 400f);
				break;
			case EnemyState.Seek:
				this.PlayAnimation (this.newPatrolAnimation);
				// This is the only place Seek chooses a direction; UpdateState keeps this facing
				// until it leaves Seek.
				this.Facing = this.PlayerDirection;
				break;
			}
		}
	}
}
