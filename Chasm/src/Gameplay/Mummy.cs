using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MediaPlayer = Microsoft.Xna.Framework.Media.MediaPlayer;

namespace Chasm.Gameplay
{
	/// <summary>
	/// Walking enemy that patrols around its spawn point, chases the player once provoked or in
	/// range, and attacks with a poison cloud.
	/// </summary>
	[Category("Catacombs")]
	public class Mummy : Enemy
	{
		public Mummy()
		{
			//Normal collision box
			InitializeBody(16, 30);

			//States
			DefaultState = EnemyState.Patrol;

			//Other stats
			PatrolDistance = 64;
		}

		protected override void LoadAnimations()
		{
			base.LoadAnimations();
			newPatrolAnimation = Database.GetAnimationPooled("mummy_walk");
			DeathAnimation = Database.GetAnimationPooled("mummy_die");
			newHitAnimation = Database.GetAnimationPooled("mummy_hit");
			idleAnimation = Database.GetAnimationPooled("mummy_idle");
			flameAnimation = Database.GetAnimationPooled("mummy_breath_fx");
			attackAnimation = Database.GetAnimationPooled("mummy_breath");
			attackTellAnimation = Database.GetAnimationPooled("mummy_breath_tell");
		}

		Animation2D newPatrolAnimation;
		Animation2D newHitAnimation;
		Animation2D idleAnimation;
		Animation2D flameAnimation;
		Animation2D attackTellAnimation;
		Animation2D attackAnimation;
		Vector2 flamePosition;

		protected override void PostHitFX()
		{
			base.PostHitFX();
			if (IsAlive)
			{
				// During Attack the hit animation is skipped, because Attack advances by comparing
				// CurrentAnimation with the tell and breath animations and would never finish if
				// they were replaced.
				if (State != EnemyState.Attack)
				{
					PlayAnimation(newHitAnimation, null, false);
				}
			}
		}

		public override void Initialize(EnemyInfo info)
		{
			// Cleared before base.Initialize so a re-initialized mummy does not start with a
			// leftover wait from an earlier hit.
			hitWait = 0;
			base.Initialize(info);
		}

		public bool IsPlayerNear
		{
			get
			{
				// With the default PatrolDistance of 64, the player counts as near within 128
				// horizontally and under 32 vertically.
				return DistanceToPlayerXY.X < PatrolDistance * 2 && DistanceToPlayerXY.Y < 32;
			}
		}

		public override bool Hit(DamageInfo info)
		{
			var result = base.Hit(info);
			if (IsAlive)
			{
				if (result && State != EnemyState.Attack)
				{
					if (!IsFacingPlayer)
					{
						FacePlayer();
					}
				}
			}
			return result;
		}

		float hitWait = 0;

		protected override bool HitPlayer(HitboxStats box, Point collisionPoint)
		{
			var result = base.HitPlayer(box, collisionPoint);
			if (result)
			{
				// After landing a hit the mummy waits 1.2 s before attacking or seeking again;
				// this wait only counts down while in Idle.
				hitWait = 1.20f;
			}
			return result;
		}

		public override bool Update(float elapsed)
		{
			// The cloud is tested every update, not only in UpdateState, so poison is added on
			// every frame the cloud overlaps the player.
			if (flameAnimation.IsPlaying)
			{
				flameAnimation.Update(elapsed);
				if (flameAnimation.HitTest(flamePosition, GlobalShare.LocalPlayer.HitBox, (Facing == global::Chasm.Direction.Right), 0, 1).IsHit)
				{
					GlobalShare.LocalPlayer.StatusEffects.Add(StatusEffectType.Poison, 120);
				}
			}
			return base.Update(elapsed);
		}

		/// <summary>
		/// Gets the state we should be in after updating
		/// </summary>
		/// <param name="elapsed"></param>
		/// <returns></returns>
		protected override EnemyState UpdateState(float elapsed)
		{
			switch (State)
			{
				case EnemyState.Idle:
					// Let a running animation, such as a hit, finish before switching to idle.
					if (CurrentAnimation != idleAnimation)
					{
						if (CurrentAnimation.IsFinished)
						{
							PlayAnimation(idleAnimation, null, false);
						}
					}

					if (hitWait > 0)
					{
						hitWait -= elapsed;
					}
					// This is a separate check after the decrement, so a wait that reaches zero
					// this frame allows a transition in the same frame.
					if (hitWait <= 0)
					{
						//Check the attack first
						if (CanAttack)
						{
							//See if the player is in our attack range, and we're facing them
							if (IsFacingPlayer)
							{
								return EnemyState.Attack;
							}
						}

						//See if we should start seeking if the player has damaged us
						if (HasPlayerDamaged && SideChangeDelay <= 0 && CanPath)
						{
							return EnemyState.Seek;
						}

						//See if we should start seeking the player
						//Otherwise, if the player is within the new range
						if (IsPlayerInRangeNew && CanPath)
						{
							return EnemyState.Seek;
						}

						//Otherwise, switch back to patrolling
						if (ElapsedStateTime > 1.5f)
						{
							Facing = Facing == Direction.Left ? Direction.Right : Direction.Left;
							return EnemyState.Patrol;
						}
					}
					break;
				case EnemyState.Patrol:
					{
						//Check the attack first
						if (CanAttack)
						{
							//See if the player is in our attack range, and we're facing them
							if (IsFacingPlayer)
							{
								return EnemyState.Attack;
							}
						}

						//See if we should start seeking if the player has damaged us
						if (HasPlayerDamaged && SideChangeDelay <= 0 && CanPath)
						{
							return EnemyState.Seek;
						}

						//See if we should start seeking the player
						//Otherwise, if the player is within the new range
						if (IsPlayerInRangeNew && CanPath)
						{
							return EnemyState.Seek;
						}

						//Otherwise patrol normally
						{
							var newVelocity = Vector2.Zero;
							// For example, spawn X 100 and PatrolDistance 64 give a limit of 164
							// facing right and 36 facing left; only X is compared.
							Vector2 patrolComparePosition = new Vector2(
								Facing == Direction.Right ? SpawnPosition.X + PatrolDistance : SpawnPosition.X - PatrolDistance,
								Position.Y);
							//Check for patrol distances
							//Go idle if we're at the patrol distance.
							if (Facing == Direction.Right)
							{
								// A PatrolDistance of zero or less removes the distance limit, so
								// only walls, the map edge or a drop stop the walk.
								if ((PatrolDistance > 0 && Position.X >= patrolComparePosition.X) ||
									IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
								{
									return EnemyState.Idle;
								}
								else
								{
									newVelocity.X = 1;
								}
							}
							else
							{
								if ((PatrolDistance > 0 && Position.X <= patrolComparePosition.X) ||
									IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
								{
									return EnemyState.Idle;
								}
								else
								{
									newVelocity.X = -1;
								}
							}
							Velocity.X = (newVelocity.X * Speed);

							//Adjust animation
							if (CurrentAnimation != newPatrolAnimation && !IsStunned)
							{
								PlayAnimation(newPatrolAnimation, null, false);
							}
						}
					}
					break;
				case EnemyState.Seek:
					//Check for a valid path
					if (!CanPath || (DistanceToPlayerXY.X > SightDistance * 2 && !HasPlayerDamaged))
					{
						return EnemyState.Patrol;
					}
					//Check the attack first
					else if (DistanceToPlayerXY.X < AttackRange && CanAttackNew)
					{
						return EnemyState.Attack;
					}
					//Check for the player being too close
					else if (DistanceToPlayerXY.X < 16)
					{
						return EnemyState.Idle;
					}
					//Otherwise, seek out the player
					else
					{
						//Update the direction
						FacePlayer();

						// Chasing runs at 1.5 times patrol speed.
						Velocity.X = (PlayerSide == Side.Left ? -1 : 1) * (Speed * 1.5f);

						//Adjust animation
						if (CurrentAnimation != newPatrolAnimation && !IsStunned)
						{
							PlayAnimation(newPatrolAnimation, null, false);
						}
					}
					break;
				case EnemyState.Attack:
					//Force other states to end first
					if (CurrentAnimation == attackTellAnimation)
					{
						//Wait a bit to start the projectile
						if (ElapsedStateTime > 0.6f)
						{
							//Setup the flames
							flamePosition = new Vector2((int)Position.X + (attackSide == Side.Right ? 9 : -9), (int)Position.Y - 11);
							flameAnimation.Play();

							//Play the breath sound, not the warning
							PlayAnimation(attackAnimation, null, false);
							SoundHelper.PlayPositional(SoundNames.MUMMY_CLOUD, Position, .3f, .1f, 400f);
						}
					}
					//Switch back when the attack ends
					if (CurrentAnimation == attackAnimation && CurrentAnimation.IsFinished && flameAnimation.IsFinished)
					{
						return EnemyState.Seek;
					}
					break;
				default:
					break;
			}
			return State;
		}

		protected override void EnterState()
		{
			base.EnterState();
			switch (State)
			{
				case EnemyState.Idle:
					PlayAnimation(idleAnimation, null, false);
					break;
				case EnemyState.Patrol:
					PlayAnimation(newPatrolAnimation, null, false);
					break;
				case EnemyState.Attack:
					SoundHelper.PlayPositional(SoundNames.MUMMY_BREATH, Position, .65f, 0, 400f);
					FacePlayer();
					PlayAnimation(attackTellAnimation);
					// Locked here so the cloud stays on this side even if the player crosses over
					// mid-attack.
					attackSide = PlayerSide;
					break;
			}
		}

		protected override void ExitState()
		{
			var state = State;
			switch (state)
			{
				case EnemyState.Attack:
					// Stopping the cloud on any exit from Attack, including death, ends its poison
					// checks and drawing.
					flameAnimation.Stop();
					break;
			}
			base.ExitState();
		}

		Side attackSide;

		public override void Draw(SpriteBatch spriteBatch)
		{
			base.Draw(spriteBatch);

			if (State == EnemyState.Attack && flameAnimation.IsPlaying)
			{
				flameAnimation.Draw(spriteBatch, flamePosition, Facing == global::Chasm.Direction.Right, 0, Color.White);
			}
		}

		public override void DrawDebug(SpriteBatch spriteBatch)
		{
			base.DrawDebug(spriteBatch);

			//Draw the state
			spriteBatch.DrawString(GlobalShare.Font_Regular, State.ToString(), Position, Color.Red);
		}
	}
}
