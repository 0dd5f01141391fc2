/*
 * Runs a large ground enemy as a per-frame state machine. UpdateState counts down its timers and
 * then runs the current state's logic, which may return a new state. EnterState sets the animation
 * and starting values for the state just entered, and ExitState sets a movement delay after Seek
 * ends. Idle chooses between Seek, Flee, a jab (Attack) and a superswipe (Attack2, at most once
 * per 6 s), and each of these returns to Idle when it ends. Hit turns projectile hits into a Block
 * while idle or moving. Flee, Seek and both attacks share dashForce as a horizontal speed that
 * drops a fixed step each update.
 */
#region using directives
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using welsalor.common;
using welsalor.common.Debug;
#endregion

namespace Chasm.Gameplay
{
	[Category("Gardens")]
	public class Wolfbeast : Enemy
	{
		/// <summary>
		/// UpdateState compares CurrentAnimation against these references to tell which phase of a
		/// multi-part state is running, so phase detection relies on reference equality with the
		/// instances fetched in LoadAnimations.
		/// </summary>
		protected Animation2D idleAnimation;
		protected Animation2D blockAnimation;
		protected Animation2D blockRecoverAnimation;
		protected Animation2D attackTellAnimation;
		protected Animation2D attackTellLoopAnimation;
		protected Animation2D attackAnimation;
		protected Animation2D attackRecoverAnimation;
		protected Animation2D superswipeAnimation;
		protected Animation2D superswipeTellAnimation;
		protected Animation2D superswipeRecoverAnimation;

		protected Animation2D stepback1Animation;
		protected Animation2D stepback2Animation;
		protected Animation2D stepforward1Animation;
		protected Animation2D stepforward2Animation;

        protected Animation2D deathStartAnimation;
        protected Animation2D deathLoopAnimation;

		/// <summary>
		/// Horizontal speed that drops each update: set to 2.5 on entering Flee or Seek, 7 at the
		/// jab strike and 8 at the swipe strike, then reduced by a fixed step per update rather
		/// than per second.
		/// </summary>
		private float dashForce;
		/// <summary>
		/// Truncated X where the last slide dust effect was spawned; a new one appears only after
		/// moving more than 4 px from it.
		/// </summary>
		private int lastSlideFXpos;
		/// <summary>
		/// Seconds before Idle may choose Seek again; set in ExitState when Seek ends and counted
		/// down at the start of UpdateState.
		/// </summary>
		private float moveDelay;
		/// <summary>
		/// Remaining wind-up before a strike: 0.5 s for the jab, 0.8 s for the superswipe.
		/// </summary>
		private float tellLength;
        /// <summary>
        /// Time gathered in the Dead state; each time it passes 0.15 s an explosion burst fires and
        /// it restarts from zero.
        /// </summary>
        private float deathSoundElapsed;
        /// <summary>
        /// Cooldown until Idle may pick Attack2. It starts at 0, so the first attack in range is a
        /// superswipe; after that it restarts at 6 s.
        /// </summary>
        private float nextSuperSwipe;

        protected override SoundDescription DeathSound
        {
            get
            {
                return new SoundDescription(SoundNames.WOLFBEAST_DIE, 0.8f);
            }
        }

		/// <summary>
		/// This gates only Seek; Flee and both attacks ignore it.
		/// </summary>
		bool CanMove { get { return moveDelay <= 0f; } }

		public Wolfbeast()
		{
			InitializeBody( 10, 20 );
			DefaultState = EnemyState.Idle;
			IdleTimeMin = 1f;
			IdleTimeMax = 2f;

			// The Dead case of UpdateState calls PlayDeathFlames itself, 2.3 s into the state.
			DeathFlamesDisabled = true;
			PatrolDistance = 32;

			SightRange = new Vector2( 150f, 60f );
		}

		protected override void LoadAnimations()
		{
			idleAnimation = Database.GetAnimationPooled( "enemy_beastquest_idle" );

			blockAnimation = Database.GetAnimationPooled( "enemy_beastquest_block" );
			blockRecoverAnimation = Database.GetAnimationPooled( "enemy_beastquest_block_recover" );

			attackTellAnimation = Database.GetAnimationPooled( "enemy_beastquest_jab_tell" );
			attackTellLoopAnimation = Database.GetAnimationPooled( "enemy_beastquest_jab_tell_loop" );
			attackAnimation = Database.GetAnimationPooled( "enemy_beastquest_jab" );
			attackRecoverAnimation = Database.GetAnimationPooled( "enemy_beastquest_jab_recover" );

			superswipeAnimation = Database.GetAnimationPooled( "enemy_beastquest_slash" );
			superswipeTellAnimation = Database.GetAnimationPooled( "enemy_beastquest_slash_tell" );
			superswipeRecoverAnimation = Database.GetAnimationPooled( "enemy_beastquest_slash_recover" );
			
			stepback1Animation = Database.GetAnimationPooled( "enemy_beastquest_stepback_1" );
			stepback2Animation = Database.GetAnimationPooled( "enemy_beastquest_stepback_2" );
			stepforward1Animation = Database.GetAnimationPooled( "enemy_beastquest_stepforward_1" );
            stepforward2Animation = Database.GetAnimationPooled("enemy_beastquest_stepforward_2");

            deathStartAnimation = Database.GetAnimationPooled("enemy_beastquest_death_start");
            deathLoopAnimation = Database.GetAnimationPooled("enemy_beastquest_death_loop");
		}

		/// <summary>
		/// While alive, projectile hits are absorbed. If already blocking, the method returns
		/// false. In Flee, Seek or Idle the beast switches to Block and returns false. In the
		/// attack states or any other state, and for a sender that is not a projectile, the base
		/// handler decides.
		/// </summary>
		public override bool Hit( DamageInfo info )
		{
			if ( IsAlive && info.Sender is Projectile )
			{
				// This alone satisfies Idle's response check, so a beast hit from out of sight
				// still reacts.
				HasPlayerDamaged = true;
				if ( State == EnemyState.Block )
				{
					return false;	// anyways
				}
				else if ( State == EnemyState.Flee || State == EnemyState.Seek || State == EnemyState.Idle )
				{
					ChangeState( EnemyState.Block );
					return false;
				}
			}

			return base.Hit( info );
		}

		/// <summary>
		/// If no case returns early, the result of base.UpdateState is returned. The timers may end
		/// slightly below zero, which is why every check uses &lt;= 0.
		/// </summary>
		protected override EnemyState UpdateState( float elapsed )
		{
			if ( moveDelay > 0f )
			{
				moveDelay -= elapsed;
			}

            if (nextSuperSwipe > 0f)
            {
                nextSuperSwipe -= elapsed;
            }

			switch ( State )
			{
				case EnemyState.Idle:

					// Facing stays toward the player while idle; Flee and Seek derive their
					// direction from it.
					FacePlayer();

                    // The beast reacts when the player is in range, when AlertTime is positive
                    // (Seek and both attacks set it to 5), or after it has taken a projectile hit.
                    if (IsPlayerInRangeNew || AlertTime > 0f || HasPlayerDamaged)
					{
						// We see the player, respond in some way		
						if ( DistanceToPlayerXY.X > 150f )
						{
							if ( CanMove )
							{
								return EnemyState.Seek;
							}
						}
						else if ( CanAttackNew )
						{
                            if (nextSuperSwipe <= 0f)
                            {
                                // The cooldown restarts here, so superswipes are at least 6 s
                                // apart and jabs fill the gap.
                                nextSuperSwipe = 6f;
                                return EnemyState.Attack2;
                            }
                            else
                            {
							    return EnemyState.Attack;
                            }
						}

						// The beast backs away only if there is no wall on the side away from the
						// player and no drop there. With Facing toward the player, Flee moves to
						// that side, so these checks guard the backward step.
						if ( DistanceToPlayerXY.X < 64f && !CheckForWallInPath( PlayerSide==Side.Left ? Direction.Right : Direction.Left ) )
						{
							// Back away
							if ( !IsBlockFalloff( PlayerSide==Side.Left ? Direction.Right : Direction.Left ) )
							{
								return EnemyState.Flee;
							}
						}
						// From 96 to 150 px the beast steps forward. Between 64 and 96 px, with no
						// attack available, it holds its position.
						if ( CanMove && DistanceToPlayerXY.X >= 96f )
						{
							return EnemyState.Seek;
						}
					}
					break;

				case EnemyState.Block:

					// Block has two phases: blockAnimation holds for 0.2 s of state time, then the
					// recovery plays, and Idle follows once it finishes.
					if ( CurrentAnimation == blockAnimation )
					{
						if ( ElapsedStateTime > 0.2f )
						{
							PlayAnimation( blockRecoverAnimation );
						}
					}
					else if ( CurrentAnimation.IsFinished )
					{
						return EnemyState.Idle;
					}

					break;

				case EnemyState.Flee:

					// The step back chains two animations; the second starts when the first
					// finishes.
					if ( CurrentAnimation == stepback1Animation && CurrentAnimation.IsFinished )
					{
						PlayAnimation( stepback2Animation );
					}

					// Starting from 2.5 and dropping 0.12 per update, the speed first reaches zero
					// or below on about the 21st update (2.5 / 0.12 ≈ 20.8), which ends the
					// retreat.
					dashForce -= 0.12f;

					// The beast moves against Facing: facing left gives a positive X speed, so it
					// retreats from the player it faces.
					Velocity.X = ( Facing == Direction.Left ) ? dashForce : -dashForce;

					if ( dashForce <= 0f )
					{
						return EnemyState.Idle;
					}

					if ( CurrentAnimation.IsNewFrame )
					{
                        // IsNewFrame makes the footstep sound play once when frames 1, 4 or 8
                        // begin, not on every update spent in them.
                        if (CurrentAnimation.CurrentFrame == 1 || CurrentAnimation.CurrentFrame == 4 || CurrentAnimation.CurrentFrame == 8)
						{
                            SoundHelper.PlayPositional(SoundNames.ENEMY_LARGE_MOVE, Position, Utility.RandomBetween(0.3f, 0.5f), Utility.RandomBetween(0f, 0.1f));
						}
					}

					break;

				case EnemyState.Seek:

					if ( CurrentAnimation == stepforward1Animation && CurrentAnimation.IsFinished )
					{
						PlayAnimation( stepforward2Animation );
					}

					// Unlike Flee, the speed is clamped at zero, and Idle waits for the current
					// step animation to finish, so the step plays out after motion stops.
					dashForce -= 0.12f;

                    if (dashForce <= 0f)
                    {
                        dashForce = 0f;
                    }

					// The beast moves along Facing, toward the player.
					Velocity.X = ( Facing == Direction.Left ) ? -dashForce : dashForce;

                    if (dashForce <= 0f && CurrentAnimation.IsFinished)
                    {
                        return EnemyState.Idle;
                    }

					if ( CurrentAnimation.IsNewFrame )
					{
						if ( CurrentAnimation.CurrentFrame == 1 || CurrentAnimation.CurrentFrame == 4 || CurrentAnimation.CurrentFrame == 8 )
						{
							SoundHelper.PlayPositional( SoundNames.ENEMY_LARGE_MOVE, Position, Utility.RandomBetween( 0.3f, 0.5f ), Utility.RandomBetween( 0f, 0.1f ) );
						}
					}
					break;

				case EnemyState.Attack:
					// The jab chains four animations: the tell, a looping tell held for tellLength
					// seconds, the strike with a lunge, and recovery.
					if ( CurrentAnimation == attackTellAnimation )
					{
						if ( CurrentAnimation.IsFinished )
						{
							PlayAnimation( attackTellLoopAnimation );
						}
					}
					else if ( CurrentAnimation == attackTellLoopAnimation )
					{

						tellLength -= elapsed;
						if ( tellLength <= 0f )
						{
							PlayAnimation( attackAnimation );
							// Resetting ElapsedStateTime makes the 0.65 s strike window below
							// count from the strike instead of from the start of the tell.
							dashForce = 7f;
							ElapsedStateTime = 0f;

							SoundHelper.PlayPositional( SoundNames.WOLFBEAST_BITE_STRIKE, Position );
						}
					}
					else if ( CurrentAnimation == attackAnimation )
					{
						// The lunge drops by 0.7 per update (7, 6.3, 5.6 …) and reaches zero after
						// about 10 updates.
						dashForce -= 0.7f;

						if ( dashForce < 0f )
						{
							dashForce = 0f;
						}

						// The lunge is added to Velocity.X instead of replacing it, and it is
						// skipped while IsNextBlockFalloff is true.
						if ( !IsNextBlockFalloff )
						{
							Velocity.X += dashForce * ( Facing == Direction.Right ? 1 : -1 );
						}

						// While lunging on the ground, dust spawns every 4 px or more of travel.
						// It is placed 3 px ahead in the facing direction, at foot height
						// (Position.Y + HalfHeight), with 0–2 px of jitter.
						if ( dashForce > 0f && Math.Abs( Position.X - lastSlideFXpos ) > 4f && IsOnGround )
						{
							lastSlideFXpos = (int)Position.X;
							int relX = (int)Position.X + ( Facing == Direction.Left ? -3 : 3 );
							GlobalShare.World.AnimatedEffectManager.Add( AnimatedEffectType.Wallslide, new Vector2( relX, Position.Y + HalfHeight + Utility.RandomBetween( 0, 2 ) ) );
						}

						// The strike ends 0.65 s after it began, whether or not the lunge has
						// stopped.
						if ( ElapsedStateTime > 0.65f )
						{
							PlayAnimation( attackRecoverAnimation );
						}
					}
					else if ( CurrentAnimation.IsFinished )
					{
						return EnemyState.Idle;
					}
					break;

                case EnemyState.Attack2:
                    // The superswipe has the same shape as the jab, but it has no looping tell: it
                    // waits 0.8 s on the tell, lunges from 8 dropping 0.6 per update, and strikes
                    // for 0.7 s.
                    if (CurrentAnimation == superswipeTellAnimation)
                    {

                        tellLength -= elapsed;
                        if (tellLength <= 0f)
                        {
                            PlayAnimation(superswipeAnimation);
                            dashForce = 8f;
                            ElapsedStateTime = 0f;

                            SoundHelper.PlayPositional(SoundNames.WOLFBEAST_SWIPE_STRIKE, Position, 0.7f);
                        }
                    }
                    else if (CurrentAnimation == superswipeAnimation)
                    {
                        dashForce -= 0.6f;

                        if (dashForce < 0f)
                        {
                            dashForce = 0f;
                        }

                        if (!IsNextBlockFalloff)
                        {
                            Velocity.X += dashForce * (Facing == Direction.Right ? 1 : -1);
                        }

                        if (dashForce > 0f && Math.Abs(Position.X - lastSlideFXpos) > 4f && IsOnGround)
                        {
                            lastSlideFXpos = (int)Position.X;
                            int relX = (int)Position.X + (Facing == Direction.Left ? -3 : 3);
                            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(relX, Position.Y + HalfHeight + Utility.RandomBetween(0, 2)));
                        }

                        if (ElapsedStateTime > 0.7f)
                        {
                            PlayAnimation(superswipeRecoverAnimation);
                        }
                    }
                    else if (CurrentAnimation.IsFinished)
                    {
                        return EnemyState.Idle;
                    }
                    break;

                case EnemyState.Dead:
                    // For the first 2 s, every 0.15 s plays a sound, shakes the camera and adds an
                    // explosion within ±20 px of the body, which gives about 13 bursts.
                    if (CurrentAnimation == deathStartAnimation && CurrentAnimation.IsFinished)
                    {
                        PlayAnimation(deathLoopAnimation);
                    }
                    if (ElapsedStateTime < 2f)
                    {
                        deathSoundElapsed += elapsed;
                        if (deathSoundElapsed > 0.15f)
                        {
                            deathSoundElapsed = 0f;
                            SoundHelper.PlayPositional(SoundNames.DIE, Position, 0.5f);
                            GlobalShare.Camera.CameraShake(0.1f, 100f, 2);

                            GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_bigexplosion"), new Vector2(Utility.RandomBetween(-20, 20) + Position.X, Utility.RandomBetween(-20, 20) + Position.Y));
                        }
                    }
                    else
                    {
                        // The two-sided test fires PlayDeathFlames exactly once, on the update
                        // whose state time crosses 2.3 s.
                        if (ElapsedStateTime >= 2.3f && ElapsedStateTime - elapsed < 2.3f)
                        {
                            PlayDeathFlames();
                        }
                        if (ElapsedStateTime > 2.5f)
                        {
                            // OverrideRemoval was set true on entering Dead; it is cleared 2.5 s
                            // in, once the flames have started.
                            OverrideRemoval = false;
                        }
                    }
                    break;
				default:
					break;
			}

			return base.UpdateState( elapsed );
		}

		/// <summary>
		/// The base runs first; then each state sets its animation and starting values.
		/// </summary>
		protected override void EnterState()
		{
			base.EnterState();

			switch ( State )
			{
				case EnemyState.Idle:
					PlayAnimation( idleAnimation );
					IdleTimeNext = AttackCooldownMax;
					break;

				case EnemyState.Flee:
					// Both steps start at 2.5 and lose speed in UpdateState.
					dashForce = 2.5f;
					PlayAnimation( stepback1Animation );
					break;

				case EnemyState.Seek:
					dashForce = 2.5f;
					PlayAnimation( stepforward1Animation );
					// A positive AlertTime by itself satisfies Idle's response check.
					AlertTime = 5f;
					break;

				case EnemyState.Block:
					SoundHelper.PlayPositional( SoundNames.BLOCK_DULL, Position, 0.5f, 0.1f );

					PlayAnimation( blockAnimation );
					break;

				case EnemyState.Attack:

					// The beast turns to the player once, when the wind-up starts.
					FacePlayer();
					AlertTime = 5f;

					tellLength = 0.5f;
					PlayAnimation( attackTellAnimation );

					break;

                case EnemyState.Attack2:

					FacePlayer();
					AlertTime = 5f;
					PlayAnimation( superswipeTellAnimation );
					tellLength = 0.8f;
					break;

                case EnemyState.Dead:
                    // This holds true until the Dead case of UpdateState clears it after 2.5 s.
                    OverrideRemoval = true;
                    PlayAnimation(deathStartAnimation);

                    // The kill is recorded in the world save state under this enemy's save key,
                    // when it has one.
                    if (Info.SaveKey != null)
                    {
                        GlobalShare.WorldSaveState.SetBoolean(Info.SaveKey, true);
                    }
                        break;
                    
			}
		}

		/// <summary>
		/// State still holds the state being left. Leaving Seek sets the delay before the next
		/// Seek: 0.4 s if the player is still beyond 150 px, otherwise 1.5 s.
		/// </summary>
		protected override void ExitState()
		{
			switch ( State )
			{
				case EnemyState.Seek:
					if ( DistanceToPlayerXY.X > 150f )
					{
						moveDelay = 0.4f;
					}
					else
					{
						moveDelay = 1.5f;
					}
					break;
			}

			base.ExitState();
		}

		public override void Draw( SpriteBatch spriteBatch )
		{
			base.Draw( spriteBatch );
		}
	}
}
