/*
 * A ground enemy that patrols around its spawn point, pauses, turns back, and attacks with either
 * a melee slam or an arcing shot. UpdateState runs a state machine in which attacks step through
 * animations by their IsFinished flags and ElapsedStateTime. EnterState starts the first animation
 * of each state. ExitState starts the cooldowns: after a melee, a 3 s timeout forces the next
 * trigger to choose the shot; after a shot, AttackCooldown is set to its maximum. Each attack
 * returns to Idle or Patrol, depending on which state came before it.
 */
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using welsalor.common.Debug;


namespace Chasm.Gameplay
{
	[Category("Gardens")]
	public class StoneBreaker : Enemy
	{
		const float MeleeTimeoutMax = 3f;

		Animation2D idleAnimation;
		Animation2D walkAnimation;
		Animation2D attackTellAnimation;
		Animation2D attackTellLoopAnimation;
		Animation2D attackAnimation;
		Animation2D attackEndLoopAnimation;
		Animation2D attackRecoverAnimation;
		Animation2D shootTellAnimation;
		Animation2D shootTellLoopAnimation;
		Animation2D shootAnimation;
		Animation2D shootRecoverAnimation;

		/// <summary>
		/// Seconds until melee is allowed again; counted down at the top of UpdateState in every
		/// state. While it is above zero, attacks become Attack2.
		/// </summary>
		float meleeTimeout;

		protected override Chasm.SoundDescription DeathSound
		{
			get
			{
				return new SoundDescription(SoundNames.FLESH_SPAWN_DIE, 0.4f, 0.1f);
			}
		}

		public StoneBreaker()
		{
			InitializeBody(16, 30);
			this.DefaultState = Chasm.Gameplay.EnemyState.Patrol;
			this.PatrolDistance = 48;
		}

		protected override void LoadAnimations()
		{
			base.LoadAnimations();
			idleAnimation = Database.GetAnimationPooled("stonebreaker_idle");
			walkAnimation = Database.GetAnimationPooled("stonebreaker_walk");
			DeathAnimation = Database.GetAnimationPooled("stonebreaker_death");
			attackTellAnimation = Database.GetAnimationPooled("stonebreaker_attack_tell");
			attackTellLoopAnimation = Database.GetAnimationPooled("stonebreaker_attack_tell_loop");
			attackAnimation = Database.GetAnimationPooled("stonebreaker_attack");
			attackEndLoopAnimation = Database.GetAnimationPooled("stonebreaker_attack_endloop");
			attackRecoverAnimation = Database.GetAnimationPooled("stonebreaker_attack_recover");
			shootTellAnimation = Database.GetAnimationPooled("stonebreaker_shoot_tell");
			shootTellLoopAnimation = Database.GetAnimationPooled("stonebreaker_shoot_tell_loop");
			shootAnimation = Database.GetAnimationPooled("stonebreaker_shoot");
			shootRecoverAnimation = Database.GetAnimationPooled("stonebreaker_shoot_recover");
		}

		public bool IsPlayerNear
		{
			get
			{
				// With PatrolDistance 48, the player counts as near within 96 units on X and under
				// 32 on Y.
				bool result = DistanceToPlayerXY.X < (float)(this.PatrolDistance * 2) && DistanceToPlayerXY.Y < 32f;
				return result;
			}
		}

		public override bool Hit(DamageInfo info)
		{
			bool wasHit = base.Hit(info);
			// Turns toward the player only when damage landed on a living enemy outside a melee
			// swing, so an attack in progress keeps its direction.
			if (this.IsAlive && wasHit && this.State != EnemyState.Attack)
			{
				if (!this.IsFacingPlayer)
					this.FacePlayer();
			}
			return wasHit;
		}
		public void Fire()
		{
			this.FacePlayer();
			// Spawn point comes from the shoot animation's "Muzzle" reference at the ground
			// position, mirrored by facing.
			var muzzle = shootAnimation.GetReference(this.GroundPosition, "Muzzle", Facing == global::Chasm.Direction.Right);
			// Launches 30 units sideways toward the player and 9 units up; Gravity 4 then bends it
			// into an arc.
			var shootVel = new Vector2(30 * ((this.PlayerSide == Chasm.Side.Left) ? -1 : 1), -9f);
			Chasm.Gameplay.Projectile proj = GlobalShare.World.ProjectileManager.GetProjectile();
			var animation = Database.GetAnimationPooled("stonebreaker_projectile");
			animation.AnimationEffect = Chasm.Graphics.AnimationEffect.Trail;
			animation.TrailConfig = new TrailConfig()
			{
				ElapsedTime = 0f,
				FadeTime = 0.1f,
				SpawnRate = 0.04f,
			};
			proj.Initialize(ProjectileCategory.Enemy, animation, muzzle, shootVel, null);
			proj.Gravity = 4f;
			proj.Damage = this.SpawnData.ProjectileDamage1;
			proj.KillOnCollision = true;
			proj.DeathSound = new SoundDescription(SoundNames.PROJECTILE_EXPLOSION_SMALL, 0.4f, 0f);
			SoundHelper.PlayPositional(SoundNames.FLESHSPAWN_PROJECTILE, this.Position, 0.5f, 0.1f);
		}

		protected override Chasm.Gameplay.EnemyState UpdateState(float elapsed)
		{
			if (meleeTimeout > 0)
				meleeTimeout -= elapsed;

			switch (State)
			{
				case Chasm.Gameplay.EnemyState.Idle:
					if (CurrentAnimation != idleAnimation && CurrentAnimation.IsFinished)
						PlayAnimation(idleAnimation);

					// && binds tighter than ||, so the trigger is (in range and facing) or
					// damaged, and CanAttackNew is needed in either case.
					if ((IsPlayerInRangeNew && IsFacingPlayer || HasPlayerDamaged) && CanAttackNew)
					{
						// Melee needs an expired timeout and a strike position; every other
						// trigger falls back to the shot.
						if (meleeTimeout <= 0 && this.IsInStrikePosition)
							return EnemyState.Attack;
						else
							return EnemyState.Attack2;
					}

					// After 2 s idle it flips facing and patrols back the other way.
					if (ElapsedStateTime > 2f)
					{
						Facing = (this.Facing == Direction.Left) ? Direction.Right : Direction.Left;
						return Chasm.Gameplay.EnemyState.Patrol;
					}
					break;

				case Chasm.Gameplay.EnemyState.Patrol:
					if ((IsPlayerInRangeNew && IsFacingPlayer || HasPlayerDamaged) && CanAttackNew)
					{
						if (meleeTimeout <= 0 && this.IsInStrikePosition)
							return EnemyState.Attack;
						else
							return EnemyState.Attack2;
					}

					Vector2 enemyDirection = default(Vector2);
					// Patrol target is the spawn X plus or minus PatrolDistance, e.g. spawn 200
					// facing right gives 248.
					Vector2 targetPosition = new Vector2(Facing == Direction.Right ? SpawnPosition.X + (float)PatrolDistance : SpawnPosition.X - (float)PatrolDistance, Position.Y);

					if (Facing == Direction.Right)
                    {
						// With PatrolDistance of 0 or less the distance check is skipped, and only
						// walls, map edges and drops stop the walk.
						if ((PatrolDistance > 0 && Position.X >= targetPosition.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
							return EnemyState.Idle;
						enemyDirection.X = 1f;
					}
					else
					{
						if ((PatrolDistance > 0 && Position.X <= targetPosition.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
							return EnemyState.Idle;
						enemyDirection.X = -1f;
					}

					// Velocity.X is set again every frame while patrolling.
					Velocity.X = enemyDirection.X * Speed;
					if (CurrentAnimation != walkAnimation && !IsStunned)
						PlayAnimation(walkAnimation);

					break;

				case Chasm.Gameplay.EnemyState.Seek:
					// Checks run in order: give up beyond twice SightDistance or without a path,
					// attack within AttackRange, stop within 40 units; otherwise chase at 1.5
					// times Speed.
					if (!CanPath || DistanceToPlayerXY.X > SightDistance * 2)
					{
						return Chasm.Gameplay.EnemyState.Patrol;
					}
					else if (DistanceToPlayerXY.X < AttackRange && CanAttackNew)
					{
						return EnemyState.Attack;
					}
					else if (DistanceToPlayerXY.X < 40)
					{
						return EnemyState.Idle;
					}

					FacePlayer();
					Velocity.X = ((PlayerSide == Chasm.Side.Left) ? -1 : 1) * (Speed * 1.5f);
					if (CurrentAnimation != walkAnimation && !IsStunned)
						PlayAnimation(walkAnimation);

					break;

				case Chasm.Gameplay.EnemyState.Attack:
					// Melee sequence: tell, then tell loop, strike, impact, end loop, recover, and
					// finally a return to the prior state.
					if (CurrentAnimation == attackTellAnimation)
					{
						if (CurrentAnimation.IsFinished)
						{
							PlayAnimation(attackTellLoopAnimation);
						}
					}
					else if (CurrentAnimation == attackTellLoopAnimation)
					{
						// ElapsedStateTime is not reset when the tell loop starts, so 0.7 s counts
						// from entering Attack, including the tell.
						if (ElapsedStateTime > 0.7f)
						{
							PlayAnimation(attackAnimation);
							SoundHelper.PlayPositional(SoundNames.FLESHSPAWN_ARM_STRIKE, this.Position, 0.75f, 0.2f);
						}
					}
					else if (CurrentAnimation == attackAnimation)
					{
						if (CurrentAnimation.IsFinished)
						{
							GlobalShare.World.ParticleManager.AddAnimatedDustEffect(CurrentAnimation.GetReference(this.GroundPosition, "Rock", Facing == Direction.Right));
							GlobalShare.Camera.CameraShake(0.3f, 60f, 2);
							SoundHelper.PlayPositional(SoundNames.FLESHSPAWN_ARM_IMPACT, this.Position, 0.6f, 0f, 400f);
							PlayAnimation(attackEndLoopAnimation);
							// Reset so the 0.4 s end loop is timed from the impact.
							this.ElapsedStateTime = 0f;
						}
					}
					else if (CurrentAnimation == attackEndLoopAnimation)
					{
						if (ElapsedStateTime > 0.4f)
						{
							PlayAnimation(attackRecoverAnimation);
						}
					}
					else if (CurrentAnimation == attackRecoverAnimation && CurrentAnimation.IsFinished)
					{
						// Returns to Idle only if Attack was entered from Idle; any other prior
						// state resumes patrol.
						if (this.LastState == EnemyState.Idle)
							return Chasm.Gameplay.EnemyState.Idle;
						else
							return Chasm.Gameplay.EnemyState.Patrol;
					}
					break;

				case EnemyState.Attack2:
					if (CurrentAnimation == shootTellAnimation && CurrentAnimation.IsFinished)
					{
						PlayAnimation(shootTellLoopAnimation);
						// Reset here and again at the shot, so the 0.4 s and 0.5 s waits are timed
						// from those animation starts.
						this.ElapsedStateTime = 0f;
					}
					else if (CurrentAnimation == shootTellLoopAnimation && ElapsedStateTime > 0.4f)
					{
						PlayAnimation(shootAnimation);
						this.ElapsedStateTime = 0f;
					}
					else if (CurrentAnimation == shootAnimation)
					{
						// IsNewFrame limits firing to the frame the shoot animation reaches frame
						// 1, giving one projectile per shot.
						if (CurrentAnimation.CurrentFrame == 1 && CurrentAnimation.IsNewFrame)
						{
							Fire();
						}

						if (ElapsedStateTime > 0.5f)
						{
							PlayAnimation(shootRecoverAnimation);
						}
					}
					else if (CurrentAnimation == shootRecoverAnimation && CurrentAnimation.IsFinished)
					{
						if (this.LastState == EnemyState.Idle)
							return Chasm.Gameplay.EnemyState.Idle;
						else
							return Chasm.Gameplay.EnemyState.Patrol;
					}
					break;
			}
			return this.State;
		}

		protected override void EnterState()
		{
			base.EnterState();
			switch (State)
			{
				case Chasm.Gameplay.EnemyState.Idle:
					PlayAnimation(idleAnimation);
					break;
				case Chasm.Gameplay.EnemyState.Patrol:
					PlayAnimation(walkAnimation);
					break;
				case Chasm.Gameplay.EnemyState.Attack:
					FacePlayer();
					PlayAnimation(attackTellAnimation);
					this.attackSide = this.PlayerSide;
					break;
				case Chasm.Gameplay.EnemyState.Attack2:
					PlayAnimation(shootTellAnimation);
					break;
			}
		}

		Side attackSide;

		/// <summary>
		/// The cooldowns are chosen from State before base.ExitState runs.
		/// </summary>
		protected override void ExitState()
		{
			switch (State)
			{
				case global::Chasm.Gameplay.EnemyState.Attack:
					// Blocks melee for 3 s, so the next trigger in that window shoots instead.
					meleeTimeout = 3f;
					break;
				case global::Chasm.Gameplay.EnemyState.Attack2:
					AttackCooldown = AttackCooldownMax;
					break;
				default:
					break;
			}
			base.ExitState();
		}

		public override void DrawDebug(SpriteBatch spriteBatch)
		{
			base.DrawDebug(spriteBatch);
			// Debug view prints the current state name at the enemy's position.
			spriteBatch.DrawString(GlobalShare.Font_Regular, State.ToString(), this.Position, Color.Red);
		}
	}
}
