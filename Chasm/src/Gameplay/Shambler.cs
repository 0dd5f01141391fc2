/*
 * A heavy ground enemy that never walks: it slides toward or away from the player, and attacks
 * with either a three-beam volley or a two-swing melee combo. Once the player is in range or has
 * hurt it, Idle slides it in (Seek) at 136 or more units horizontally and back (Flee) under 48.
 * Otherwise, when CanAttackNew allows, Idle picks melee (Attack2) within 80 units and the beam
 * (Attack) beyond. Leaving a slide or attack sets moveDelay, which blocks the next slide for 0.5 s
 * but not an attack. UpdateState returns State unless a case moves on, without consulting
 * base.UpdateState.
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
	public class Shambler : Enemy
	{
		/// <summary>
		/// MovementDelay is the pause in seconds before another slide; ProjectileTimeMax is the gap
		/// in seconds between beam projectiles.
		/// </summary>
		const float MovementDelay = 0.5f,
		           ProjectileTimeMax = 0.004f;

		Animation2D idleAnimation,
					strafeAnimation,
					beamTellAnimation, beamTellLoopAnimation, beamLoopAnimation, beamRecoverAnimation,
					meleeLeftAnimation,meleeLeftTellAnimation,meleeLeftTellLoopAnimation,
					meleeRightAnimation, meleeRightTellAnimation, meleeRightTellLoopAnimation;

		/// <summary>
		/// Looping charge sound for the beam attack. It is loaded in LoadAnimations, started on
		/// entering Attack, and stopped after the last beam or by Deactivate.
		/// </summary>
		SoundEmitter chargeSound;
		
		/// <summary>
		/// moveDelay counts down every update; slideForce is the current slide speed, set to 2.5
		/// when a slide starts.
		/// </summary>
		float moveDelay,
		      slideForce;

		/// <summary>
		/// beamCounter counts finished beams in the current Attack; projectileCounter counts
		/// projectiles within the current beam.
		/// </summary>
		int beamCounter,
		    projectileCounter;
		
		/// <summary>
		/// Countdown to the next projectile within a beam.
		/// </summary>
		float nextProjectileTime;
		/// <summary>
		/// Unit direction shared by every projectile of one beam, set by SetNextBeamTarget.
		/// </summary>
		Vector2 nextProjectileHeading;
		/// <summary>
		/// Pause left before the next beam starts firing.
		/// </summary>
		float nextBeamTime;
		
		#region Write Enemy Methods

		protected override SoundDescription DeathSound
		{
			get { return new SoundDescription(SoundNames.SHAMBLER_DIE, 0.5f, 0f); }
		}

		#endregion

		/// <summary>
		/// Default construtor
		/// </summary>
		public Shambler()
		{
			InitializeBody(38, 48);
			
			DefaultState = EnemyState.Idle;
			
			SightRange = new Vector2(160, 64);
			
			chargeSound = new SoundEmitter(SoundNames.SHAMBLER_ENERGY_CHARGE, 0.4f, 0f, true, true, 400f);
		}


		#region EnemyMethods
		
		protected override void LoadAnimations()
		{
			base.LoadAnimations();
			
			idleAnimation = Database.GetAnimationPooled("shambler_idle");
			strafeAnimation = Database.GetAnimationPooled("shambler_strafe");	
			beamTellAnimation = Database.GetAnimationPooled("shambler_beam_tell");
			beamTellLoopAnimation = Database.GetAnimationPooled("shambler_beam_tell_loop");
			beamLoopAnimation = Database.GetAnimationPooled("shambler_beam_loop");
			beamRecoverAnimation = Database.GetAnimationPooled("shambler_beam_recover");	
			meleeLeftAnimation = Database.GetAnimationPooled("shambler_meleeleft");
			meleeLeftTellAnimation = Database.GetAnimationPooled("shambler_meleeleft_tell");
			meleeLeftTellLoopAnimation = Database.GetAnimationPooled("shambler_meleeleft_tell_loop");
			meleeRightAnimation = Database.GetAnimationPooled("shambler_meleeright");
			meleeRightTellAnimation = Database.GetAnimationPooled("shambler_meleeright_tell");
			meleeRightTellLoopAnimation = Database.GetAnimationPooled("shambler_meleeright_tell_loop");
			DeathAnimation = Database.GetAnimationPooled("shambler_die");
			
			//Initialize sounds
			chargeSound.Loaded();
		}
		
		
		public override void Deactivate()
		{
			//assure charge sound stops before deactivating.
			chargeSound.Deactivate();
			
			base.Deactivate();
		}

		public override void Pause(bool paused)
		{
			//Toggle emitter sound to match pause state.
			chargeSound.TogglePause(paused);
			
			
			base.Pause(paused);
		}

		#endregion
		
		#region Public Properties
		
		private bool CanMove
		{
			get
			{
				// Slides are allowed only once moveDelay has counted down to zero or below.
				return moveDelay <= 0 ? true : false;
			}
		}
		
		#endregion

		#region Utilities
		
		private void Fire()
		{
			// The projectile starts at the current animation's Fire reference point, measured from
			// GroundPosition.
			Vector2 anchor = CurrentAnimation.GetReference(GroundPosition, "Fire", Facing == Direction.Right);

			Projectile p = GlobalShare.World.ProjectileManager.GetProjectile();
            
            // Each projectile gets its own pooled animation carrying a trail effect.
            Animation2D animation = Database.GetAnimationPooled("shambler_projectile");
            animation.AnimationEffect = AnimationEffect.Trail;
            animation.TrailConfig = new TrailConfig { SpawnRate = 0.01f, FadeTime = 0.08f, ElapsedTime = 0 };
            p.Initialize(ProjectileCategory.Enemy, animation,
                                                 nextProjectileHeading, anchor,
                                        		 SpawnData.ProjectileDamage1, false, 65f, null, 15f);

            p.Gravity = 0;
			p.IgnoreCollisions = false;
			p.KillOnCollision = true;
			p.FadeTime = 1.5f;
			p.Multiplier = 7.5f;
			
			// Every single shot resets AttackCooldown to its maximum.
			AttackCooldown = AttackCooldownMax;
		}
		
		private void SetNextBeamTarget()
		{
			Vector2 playerPos = new Vector2(GlobalShare.LocalPlayer.Position.X, GlobalShare.LocalPlayer.Position.Y);
			// Uses the beam loop animation's Fire point even when called during the tell loop, so
			// each beam aims from where its projectiles start toward the player's position at that
			// moment.
			nextProjectileHeading = playerPos - beamLoopAnimation.GetReference(GroundPosition, "Fire", Facing == Direction.Right);
			
			if (nextProjectileHeading != Vector2.Zero)
			{
				nextProjectileHeading.Normalize();
			}

		}
		
		
		#endregion

		protected override EnemyState UpdateState(float elapsed)
		{
			if (moveDelay > 0)
			{
				moveDelay -= elapsed;
			}
			
			switch (State)
			{
					case EnemyState.Idle:
						
						if (IsPlayerInRangeNew || HasPlayerDamaged)
						{
							// Both slides need CanMove. Between 48 and 136 units, or while
							// moveDelay is still running, the enemy attacks instead if
							// CanAttackNew allows.
							if (DistanceToPlayerXY.X >= 136 && CanMove)
							{
								return EnemyState.Seek;
							}			
							else if (DistanceToPlayerXY.X < 48 && CanMove)
							{
								return EnemyState.Flee;
							}
							else if (CanAttackNew)
							{
								if (DistanceToPlayer <= 80)
								{
									return EnemyState.Attack2;
								}
								else
								{
									return EnemyState.Attack;
								}
							
							}
							
						}
						
						break;
					
					
					//Slide backwards 
					//Strafe also never uses 'Fliped' in animation playback logic, so its like flipping twice!
					case EnemyState.Flee:
						
						// slideForce drops by 0.14 per update, not per second. From 2.5 it stays
						// positive for 17 updates and reaches about -0.02 on the 18th, which ends
						// the slide.
						slideForce -= 0.14f;
						// Idle faces the player, so fleeing moves opposite the facing while Seek
						// moves along it.
						Velocity.X = (Facing == Direction.Left) ? slideForce : -slideForce;
						
						if (slideForce <= 0)
						{
							return EnemyState.Idle;
						}
						
						break;
						
					case EnemyState.Seek:
						
						slideForce -= 0.14f;
						Velocity.X = (Facing == Direction.Left) ? -slideForce : slideForce;
						
						if (slideForce <= 0)
						{
							return EnemyState.Idle;
						}
						break;
					
					
					case EnemyState.Attack:
						
						chargeSound.Update(elapsed, Position);
						
						if (CurrentAnimation == beamTellAnimation)
						{
							if (CurrentAnimation.IsFinished)
							{
								PlayAnimation(beamTellLoopAnimation);
							}
						}
						else if (CurrentAnimation == beamTellLoopAnimation)
						{
							// The tell loop holds until 0.6 s of state time, then fixes the first
							// beam's heading and starts firing.
							if (ElapsedStateTime >= 0.6f)
							{
								SetNextBeamTarget();
								PlayAnimation(beamLoopAnimation);
							}
						}
						else if (CurrentAnimation == beamLoopAnimation)
						{
							int projectileDelay = 10;
							int maxBeams = 3;
							
							// During the gap between beams nothing fires; break leaves the switch
							// and the state is kept.
							if (nextBeamTime > 0)
							{
								nextBeamTime -= elapsed;
								break;
							}
							else
							{
								// At most one Fire happens per update. Whenever an update takes
								// longer than ProjectileTimeMax (0.004 s), a projectile fires
								// every update, so a beam of 10 spans about 10 updates.
								nextProjectileTime -= elapsed;
								
								if (nextProjectileTime <= 0)
								{
									Fire();
									projectileCounter++;
									
									// Each beam ends after 10 projectiles with a blast sound.
									// Beams 1 and 2 reset the projectile count, wait 0.5 s and
									// re-aim; the third stops the charge sound and plays the
									// recovery, for 30 projectiles in all.
									if (projectileCounter >= projectileDelay)
									{							
										beamCounter++;
										
										
										SoundHelper.PlayPositional(SoundNames.SHAMBLER_ENERGY_BLAST, Position, 0.6f, 0f, 400f);

										if (beamCounter < maxBeams)
										{
											projectileCounter = 0;
											
											nextBeamTime = 0.5f;
											
											SetNextBeamTarget();
										}
										else
										{
											chargeSound.Stop();
											
											PlayAnimation(beamRecoverAnimation);
										}
									}
									
									nextProjectileTime = ProjectileTimeMax;
								}
								
								
							}
							
						}
						else if (CurrentAnimation == beamRecoverAnimation)
						{
							if (CurrentAnimation.IsFinished)
							{
								return EnemyState.Idle;
							}
						}
						
						break;
					
					case EnemyState.Attack2:
						
						if (CurrentAnimation == meleeLeftAnimation || CurrentAnimation == meleeRightAnimation)
						{
							// During either swing, the enemy lunges in its facing direction at
							// three times Speed.
							Velocity.X = ((Facing == Direction.Right) ? 1 : -1) * Speed * 3f;
						}
						
						// The left tell is swapped for its loop on the first update it is seen,
						// and state time is zeroed so the 0.6 s wait starts there.
						if (CurrentAnimation == meleeLeftTellAnimation)
						{
							PlayAnimation(meleeLeftTellLoopAnimation);
							ElapsedStateTime = 0;
						}
						else if (CurrentAnimation == meleeLeftTellLoopAnimation)
						{
							if (ElapsedStateTime > 0.6f)
							{
								SoundHelper.PlayPositional(SoundNames.SHAMBLER_GROWL, Position, 1f, 0f, 400f);
								SoundHelper.PlayPositional(SoundNames.SWING, Position, 1f, -0.5f, 400f);
								PlayAnimation(meleeLeftAnimation);
							}
						}
						else if (CurrentAnimation == meleeLeftAnimation)
						{
							// State time is zeroed here, so the right side's 0.5 s wait covers
							// both its tell and its loop.
							if (CurrentAnimation.IsFinished)
							{
								ElapsedStateTime = 0;
								PlayAnimation(meleeRightTellAnimation);
							}
						}
						else if (CurrentAnimation == meleeRightTellAnimation)
						{
							if (CurrentAnimation.IsFinished)
							{
								PlayAnimation(meleeRightTellLoopAnimation);
							}
						}
						else if (CurrentAnimation == meleeRightTellLoopAnimation)
						{
							if (ElapsedStateTime > 0.5f)
							{
								SoundHelper.PlayPositional(SoundNames.SHAMBLER_GROWL, Position, 1f, 0f, 400f);
								SoundHelper.PlayPositional(SoundNames.SWING, Position, 1f, -0.5f, 400f);
								PlayAnimation(meleeRightAnimation);
							}
						}
						else if (CurrentAnimation == meleeRightAnimation)
						{
							if (CurrentAnimation.IsFinished)
							{
								return EnemyState.Idle;
							}
						}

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
						FacePlayer();
						PlayAnimation(idleAnimation);
						break;
					
					case EnemyState.Seek:
					case EnemyState.Flee:
							PlayAnimation(strafeAnimation);
							slideForce = 2.5f;
						break;
						
					case EnemyState.Attack:
							chargeSound.Play();
														
							FacePlayer();
							
							PlayAnimation(beamTellAnimation);
							
							// Resetting the counters, with nextBeamTime at 0, lets the first beam
							// fire as soon as the beam loop plays.
							projectileCounter = 0;
							beamCounter = 0;
							
							nextProjectileTime = ProjectileTimeMax;
							nextBeamTime = 0;
						break;
					
					case EnemyState.Attack2:
							FacePlayer();
							PlayAnimation(meleeLeftTellAnimation);
						break;
			}
		}
		
		protected override void ExitState()
		{
			// State is read before base.ExitState, so it is still the state being left. Leaving
			// Idle sets no delay, so an attack can follow a slide at once but another slide must
			// wait.
			switch (State)
			{
					case EnemyState.Flee:
					case EnemyState.Seek:
					case EnemyState.Attack:
					case EnemyState.Attack2:
							moveDelay = MovementDelay;	//Delay before moving again.
						break;
			}
			
			base.ExitState();
		}
		
		public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
		{
			base.Draw(spriteBatch);
		}
	}
}
