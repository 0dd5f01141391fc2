/*
 * A patrolling, strafing enemy with two attacks, chosen by NextAttack. It bites (Attack2) when the
 * player is under 60 units away horizontally and Attack2Cooldown has run out, and otherwise throws
 * an arching projectile (Attack). Entering Attack fixes a landing point, and the throw animation's
 * action frame calls Fire. Fire registers ProjectileKilled, so a throw that lands on the ground
 * spawns a second projectile along that ground row. Both projectiles are tagged with Id -1, which
 * is how entering Dead finds them, and UpdateState otherwise defers to the base class's result.
 */
using System;
using Chasm.Graphics;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay
{
	using welsalor.common;
	/// <summary>
	/// Magma enemy. Melee & projectile attack.
	/// </summary>
	
	[welsalor.common.Debug.Category("Magma")]
	public class FormlessSpawn : StrafingEnemy
	{
		/// <summary>
		/// Seconds the bite stays unavailable after leaving Attack2; UpdateState counts
		/// Attack2Cooldown down from this by elapsed time.
		/// </summary>
		const float Attack2CooldownMax = 2.5f;
		/// <summary>
		/// _projectile is the last projectile thrown by Fire; _groundProjectile is the one
		/// ProjectileKilled spawns when that throw lands on the ground.
		/// </summary>
		Projectile _projectile,
				   _groundProjectile;
		
		/// <summary>
		/// Landing point for the throw, fixed once on entering Attack, so the projectile aims where
		/// the player stood then rather than where they are when the action frame fires.
		/// </summary>
		Vector2 _targetPosition;

		protected Animation2D AttackAnimation,
							  AttackTellAnimation,
							  AxeAnimation,
							  IdleAnimation,
		                      BiteAnimation,
		                      BiteTellAnimation,
		                      BiteTellLoopAnimation,
		                      BiteRecoverAnimation,
							  WalkAnimation;

		/// <summary>
		/// Cached once in the constructor so each Fire call passes the same delegate instead of
		/// converting the method group again.
		/// </summary>
		Action<Projectile> _projectileKill;

		float Attack2Cooldown;

		/// <summary>
		/// Default construtor
		/// </summary>
		public FormlessSpawn()
		{
			InitializeBody(12, 28);
			
			DefaultState = EnemyState.Patrol;
			PatrolDistance = 32;
			
			//Blood
			BloodType = BloodType.Other;
			BloodColor1 = new Color(76, 81, 127);
			BloodColor2 = new Color(48, 46, 72);
			
			_projectileKill = ProjectileKilled;
		}
		
		#region Enemy Methods

		protected override void LoadAnimations()
		{
			IdleAnimation = Database.GetAnimationPooled("formlessspawn_idle");
			WalkAnimation = Database.GetAnimationPooled("formlessspawn_move");
			DeathAnimation = Database.GetAnimationPooled("formlessspawn_die");
			BiteAnimation = Database.GetAnimationPooled("formlessspawn_bite");
			BiteTellAnimation = Database.GetAnimationPooled("formlessspawn_bite_tell");
			BiteTellLoopAnimation = Database.GetAnimationPooled("formlessspawn_bite_tell_loop");
			BiteRecoverAnimation = Database.GetAnimationPooled("formlessspawn_bite_recover");
			AttackAnimation = Database.GetAnimationPooled("formlessspawn_throw");
			AttackTellAnimation = Database.GetAnimationPooled("formlessspawn_throw_tell");
			AxeAnimation = Database.GetAnimationPooled("formlessspawn_projectile");
			// Fire runs on the throw animation's action frame, so the projectile appears at that
			// point of the animation, not when Attack is entered.
			AttackAnimation.ActionFrame += Fire;
		}

		bool AxeInUse()
		{
			return (_projectile != null && _projectile.IsAlive);
		}

		protected override void EnterState()
		{
			base.EnterState();

			switch (State)
			{
					case EnemyState.Idle:
						PlayAnimation(IdleAnimation);
						IdleTimeNext = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);
						break;

					case EnemyState.Patrol:
						PlayAnimation(WalkAnimation);
						break;
					case EnemyState.Strafing:
						PlayAnimation(WalkAnimation);
						break;

					case EnemyState.Flee:
						PlayAnimation(WalkAnimation, null, true);
						break;

					case EnemyState.Attack:
						FacePlayer();
						float temp = Vector2.Distance(GlobalShare.LocalPlayer.Position, Position);
						// Throw range is the distance to the player, clamped to 20..128 and
						// truncated to a whole number: 200 units gives 128, 10 units gives 20, and
						// 57.6 units gives 57.
						float temp2 = (int)MathHelper.Clamp(temp, 20, 128);
						// The landing X lies that range away toward the player's side, at the
						// player's Y. For example, with the enemy at X 300 and the player at X 240
						// on the same row, the range is 60 and the target X is 240.
						_targetPosition = new Vector2(Position.X + ((GlobalShare.LocalPlayer.Position.X < Position.X) ? -temp2 : temp2),
						                              GlobalShare.LocalPlayer.Position.Y);
						PlayAnimation(AttackTellAnimation);
						break;
					case EnemyState.Attack2:
						PlayAnimation(BiteTellAnimation);
						break;
					// Only live projectiles still tagged Id -1 by Fire or ProjectileKilled are
					// killed when this enemy dies.
					case EnemyState.Dead:
						//Force kill projectile
						if (_projectile != null && _projectile.IsAlive && _projectile.Id == -1)
						{
							_projectile.Kill(false);
						}
						if (_groundProjectile != null && _groundProjectile.IsAlive && _groundProjectile.Id == -1)
						{
							_groundProjectile.Kill(false);
						}
						break;
			}
			
			base.EnterState();
		}

		protected override void ExitState()
		{
			// AttackCooldown is read before base.ExitState so it can be put back. When State is
			// Attack2, the bite then leaves the throw's cooldown as it was and gets its own
			// Attack2CooldownMax (2.5 s).
			var cooldown = AttackCooldown;
			base.ExitState();

			switch (State)
			{
					case EnemyState.Attack2:
						AttackCooldown = cooldown;
						Attack2Cooldown = Attack2CooldownMax;
						break;
			}
		}

		public override bool Hit(DamageInfo info)
		{
			// Damage from a projectile whose animation is named formlessspawn_blobette, the ground
			// projectile this class spawns, returns true without reaching base.Hit. All other
			// damage goes to the base class.
			if (info.Sender is Projectile)
			{
				var tmp = info.Sender as Projectile;
				if (tmp.Animation != null && tmp.Animation.Info != null && tmp.Animation.Info.Name == "formlessspawn_blobette")
				{
					return true;
				}
			}
			return base.Hit(info);
		}

		public void ProjectileKilled(Projectile projectile)
		{
			// The impact sound plays at this enemy's position, not at the projectile's.
			SoundHelper.PlayPositional(SoundNames.FORMLESS_SPAWN_PROJECTILE_IMPACT, Position, 0.7f, 0f, 400f);

			if (projectile._hitGround)
			{
				// The follow-up runs along the row one unit less than the impact Y, between this
				// enemy's X and the impact X. For example, an impact at (180, 96) with the enemy
				// at X 240 gives the points (240, 95) and (180, 95).
				int y = (int)projectile.Position.Y - 1;
				_groundProjectile = GlobalShare.World.ProjectileManager.GetProjectile(ProjectileCategory.Enemy, Database.GetAnimationPooled("formlessspawn_blobette"),
				                                                                     new Vector2(Position.X, y), new Vector2(projectile.Position.X, y), SpawnData.ProjectileDamage1, 10f, 15f, false, null);
				
				
				// Tagged Id -1 so that entering Dead kills it. It gets no gravity, and its sprite
				// flips when this enemy faces right.
				_groundProjectile.Id = -1;
				_groundProjectile.KillOnCollision = true;
				_groundProjectile.IgnoreEnemyCollisions = false;
				_groundProjectile.Gravity = 0;
				_groundProjectile.FlipAnimation = Facing == Direction.Right;
			}
		}
		#endregion

		#region Public Properties

		public override EnemyState NextAttack
		{
			get
			{
				// Example: at 40 units horizontally with Attack2Cooldown at 0 it picks the bite;
				// with 1.2 s of cooldown left, or at 80 units, it picks the throw.
				if (DistanceToPlayerXY.X < 60 && Attack2Cooldown <= 0)
				{
					return EnemyState.Attack2;	
				}
				else
				{
					return EnemyState.Attack;
				}
				
				
			}
		}

		#endregion

		#region Utilities
		
		private void Fire()
		{
			SoundHelper.PlayPositional(SoundNames.FORMLESS_SPAWN_PROJECTILE_THROW, Position, 0.7f, 0f, 400f);

			Vector2 anchor = CurrentAnimation.GetReference(GroundPosition, "Fire", Facing == Direction.Right) - Position;

			_projectile = GlobalShare.World.ProjectileManager.GetProjectile();
			_projectile.Initialize(ProjectileCategory.Enemy, AxeAnimation, ProjectileType.Arch,
			                       this, _targetPosition,anchor, SpawnData.ProjectileDamage1, true, _projectileKill);
			
			_projectile.Id = -1;
			_projectile.IgnoreCollisions = false;
			_projectile.KillOnCollision = true;
			_projectile.FadeTime = 1.5f;
			_projectile.Multiplier = 8;
			
			AttackCooldown = AttackCooldownMax;
		}


		#endregion

		protected override EnemyState UpdateState(float elapsed)
		{
			// The bite cooldown ticks in every state and may end slightly below zero, which
			// NextAttack still treats as ready.
			if (Attack2Cooldown > 0)
			{
				Attack2Cooldown -= elapsed;
			}
			
			switch (State)
			{
				case EnemyState.Idle:

						if (IsPlayerInRangeNew || HasPlayerDamaged)
						{
							return EnemyState.Strafing;
						}

						// After more than 1 s idle the enemy turns around and patrols the other
						// way, so Idle and Patrol together pace it back and forth around its spawn
						// point.
						if (ElapsedStateTime > 1)
						{
							Facing = Facing == Direction.Left ? Direction.Right : Direction.Left;
							return EnemyState.Patrol;
						}


						break;

				case EnemyState.Patrol:
						if (IsPlayerInRangeNew || HasPlayerDamaged)
						{
							return EnemyState.Strafing;
						}

						Vector2 InputMovement = new Vector2();
						
						// The turn point is SpawnPosition.X plus or minus PatrolDistance on the
						// facing side. Spawning at X 100 with distance 32, it walks right to X
						// 132, idles, turns, then walks left to X 68.
						Vector2 targetPatrol = (Facing == Direction.Right) ? new Vector2(SpawnPosition.X + PatrolDistance, Position.Y) :
															  				 new Vector2(SpawnPosition.X - PatrolDistance, Position.Y);

						
						if (Facing == Direction.Right)
						{					
							// A wall, the map edge or a drop ahead also ends the walk; with
							// PatrolDistance 0 or less, only these do.
							if ((PatrolDistance > 0 && Position.X >= targetPatrol.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
							{
								return EnemyState.Idle;
							}

							InputMovement.X = 1;
						}
						else
						{
							if ((PatrolDistance > 0 && Position.X <= targetPatrol.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)	
							{
								return EnemyState.Idle;
							}

							InputMovement.X = -1;
							
						}
					
						Velocity.X = InputMovement.X * Speed;
						
						break;


				case EnemyState.Attack:
						// The tell holds for 0.5 s of state time before the throw animation plays.
						// Once the throw finishes, the enemy returns to strafing.
						if (CurrentAnimation == AttackTellAnimation)
						{
							if (ElapsedStateTime > 0.5f)
							{
							PlayAnimation(AttackAnimation);
							}
						}
						else if (CurrentAnimation == AttackAnimation && CurrentAnimation.IsFinished)
						{
							return EnemyState.Strafing;
						}
						break;
					case EnemyState.Attack2:
						// Bite sequence: the tell plays through, the loop holds until 0.7 s of
						// state time, the bite runs until 1 s, then recovery plays through and the
						// enemy idles. These times are compared against ElapsedStateTime, which
						// this code does not reset between phases.
						if (CurrentAnimation == BiteTellAnimation)
						{
							if (CurrentAnimation.IsFinished)
							{
								PlayAnimation(BiteTellLoopAnimation);
							}
						}
						else if (CurrentAnimation == BiteTellLoopAnimation)
						{
							if (ElapsedStateTime > 0.7f)
							{
								SoundHelper.PlayPositional(SoundNames.FORMLESS_SPAWN_HEAD_STRIKE, Position, 0.8f, 0f, 400f);
								PlayAnimation(BiteAnimation);
							}
						}
						else if (CurrentAnimation == BiteAnimation)
						{
							if (ElapsedStateTime > 1)
							{
								PlayAnimation(BiteRecoverAnimation);
							}
						}
						else if (CurrentAnimation == BiteRecoverAnimation && CurrentAnimation.IsFinished)
						{
							return EnemyState.Idle;
						}
						break;

				case EnemyState.Flee:
						// Fleeing stops at once if the block behind it, opposite its facing, falls
						// away.
						if (IsBlockFalloff(Facing == Direction.Left ? Direction.Right : Direction.Left))
						{
							return EnemyState.Idle;
						}
						
						if (ElapsedStateTime < 1)
						{
							// For the first second it moves away from the player at Speed; with
							// the player on the left, Velocity.X is +Speed.
							Velocity.X = PlayerSide == Side.Left ? Speed : -Speed;
						}
						else
						{
							return EnemyState.Strafing;
						}

						break;

				case EnemyState.Dead:
						// IsNewFrame limits the death sound to the update on which frame 8 first
						// shows.
						if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 8)
						{
							SoundHelper.PlayPositional(SoundNames.FORMLESS_SPAWN_DIE, Position, 0.5f, 0f, 400f);
						}
						break;
			}

			// States that break out of the switch get their next state from the base class.
			return base.UpdateState(elapsed);
		}
		
		public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
		{
			base.Draw(spriteBatch);
		}
	}
}
