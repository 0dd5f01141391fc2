/*
 * Defines a ground enemy that waits idle and, once alerted, either charges in a series of short
 * hops when the player is close or leaps in an arc toward a player further away. While idle, most
 * projectile hits switch it into a short block that absorbs damage. UpdateState returns the next
 * state, EnterState sets up the animation and starting values for the new state, and ExitState
 * starts the attack cooldown after either attack. The hop fields (_currentSpeed, _elapsedJumpTime,
 * _isJumping, _maxJumpTime, _maxPauseTime, _passedPlayer) are reset on entering Seek and change
 * every frame in Seek.
 */
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Graphics;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay
{
    [Category("Gardens")]
	public class Ohgrilla : Enemy
	{
		private Animation2D _idleAnimation;
		private Animation2D _blockAnimation;
		private Animation2D _chargeLandAnimation;
		private Animation2D _chargeAnimation;
		private Animation2D _chargeTellAnimation;
		private Animation2D attackAnimation;
		private Animation2D attackTellAnimation;
		private Animation2D hitAnimation;
		
		private const float EffectXSpeed = 4.8f;
		/// <summary>
		/// Target pause length between hops. It is also the rate at which hop speed ramps up toward
		/// Speed.
		/// </summary>
		private const float EffectMax = .2f;
		private float _currentSpeed;
		private float _elapsedJumpTime;
		private bool _isJumping;
		private float _maxJumpTime;
		private float _maxPauseTime;
		private bool _passedPlayer;
        /// <summary>
        /// Extra downward pull used in the leap while normal gravity is off. It starts at 0 and
        /// grows each frame.
        /// </summary>
        private float gravity;

        protected override SoundDescription DeathSound
        {
            get { return new SoundDescription(SoundNames.GORILLA_DIE, .65f, .1f); }
        }

		public Ohgrilla()
		{
            // The collision body is a fixed 10 by 20.
            InitializeBody(10, 20);

			DefaultState = EnemyState.Idle;
			IdleTimeMin = 1f;
			IdleTimeMax = 1.8f;
		}

        public bool HasArrivedForSeek
        {
            get
            {
                // Uses the straight-line distance to the player and compares it with AttackRange.
                float distanceToPlayerX = Vector2.Distance(GlobalShare.LocalPlayer.Position, Position);
                return (distanceToPlayerX <= AttackRange);
            }
        }

		#region System

		protected override void LoadAnimations()
		{
			_idleAnimation = Database.GetAnimationPooled("ohgrilla_idle");
			_blockAnimation = Database.GetAnimationPooled("ohgrilla_block");
			hitAnimation = Database.GetAnimationPooled("ohgrilla_hit");
			_chargeAnimation = Database.GetAnimationPooled("ohgrilla_charge");
			_chargeTellAnimation = Database.GetAnimationPooled("ohgrilla_charge_tell");
			_chargeLandAnimation = Database.GetAnimationPooled("ohgrilla_charge_land");
			attackAnimation = Database.GetAnimationPooled("ohgrilla_attack");
			attackTellAnimation = Database.GetAnimationPooled("ohgrilla_attack_tell");
			DeathAnimation = Database.GetAnimationPooled("ohgrilla_die");
		}

		protected override void PostHitFX()
		{
			base.PostHitFX();

			// The hit animation is played only while idle, so it doesn't interrupt a charge, leap
			// or block. Idle switches back to the idle animation once it finishes.
			if (State == EnemyState.Idle)
			{
				hitAnimation.Reset();
				PlayAnimation(hitAnimation);
			}
		}

		public override bool Hit(DamageInfo info)
		{
			// Only hits from projectiles can be blocked, and any such hit on a live enemy counts
			// as player damage and triggers pursuit.
			if (IsAlive && info.Sender is Projectile)
            {
				HasPlayerDamaged = true;
                if (State == EnemyState.Block)
                {
                    return false;
                }
                else if (State == EnemyState.Idle && Utility.RandomBetween(0, 3) > 0)
                {
					FacePlayer();
					ChangeState(EnemyState.Block);
					return false;
				}
			}
			return base.Hit(info);
		}
		#endregion

		#region Engine

		protected override EnemyState UpdateState(float elapsed)
		{
			switch (State)
			{
				case EnemyState.Idle:
                    if (CurrentAnimation == hitAnimation && hitAnimation.IsFinished)
                        PlayAnimation(_idleAnimation);

                    if (CanAttackNew)
                    {
                        var distance = DistanceToPlayerXY;
                        // Alert time, prior damage, or a player within 250 horizontally and 64
                        // vertically starts an attack. Within 80 horizontally it charges with
                        // hops, otherwise it leaps.
                        if (AlertTime > 0 || HasPlayerDamaged || (distance.X < 250 && distance.Y < 64))
                        {
                            if (distance.X < 80)
                                return EnemyState.Seek;
                            else
                                return EnemyState.Attack;
                        }
                    }
                    break;
				case EnemyState.Seek:

					Vector2 direction = new Vector2();
					if (IsWallInPath || IsOnEdgeOfMap)
						return EnemyState.Idle;
					// grilla will be on falloff as he jumps this gets cancelled
					bool onGround = IsOnGround;
					// Off the ground mid-hop it may be over a drop-off, so the falloff check only
					// stops the charge while grounded.
					if (onGround && IsNextBlockFalloff)
						return EnemyState.Idle;
					if (Facing == Direction.Right)
					{
						direction.X = 1;
					}
					else
					{
						direction.X = -1;
					}
					// After it has run past the player, it brakes at 0.08 a frame. The charge tell
					// plays once speed drops below 0.5, and the charge ends when speed is zero and
					// the tell has finished.
					if (_passedPlayer)
					{
						_currentSpeed = Utility.HeadToFloat(_currentSpeed, 0f, .08f);
						_maxJumpTime = 0f;
						_isJumping = false;
						IgnoreGravity = false;
						if (_currentSpeed < .5f && CurrentAnimation != _chargeTellAnimation)
							PlayAnimation(_chargeTellAnimation, restart: true);
						if (_currentSpeed <= 0f && CurrentAnimation == _chargeTellAnimation && CurrentAnimation.IsFinished)
						{
							return EnemyState.Idle;
						}
					}
					else
					{
						if (CurrentAnimation == _chargeTellAnimation && CurrentAnimation.IsFinished)
						{
							PlayAnimation(_chargeAnimation);
						}

						// The pause between hops eases from 0.4 toward 0.2, and the hop length
						// from 0 toward 0.12, so hops become longer and more frequent as the
						// charge goes on.
						_maxPauseTime = Utility.HeadToFloat(_maxPauseTime, EffectMax, 0.002f);
						_maxJumpTime = Utility.HeadToFloat(_maxJumpTime, 0.12f, 0.008f);

						// Speed only builds while airborne in a hop. It starts at 0.4 from
						// EnterState.
						if (_isJumping)
						{
							_currentSpeed = Utility.HeadToFloat(_currentSpeed, Speed, EffectMax);
						}

						// Turning away from the player, for example by running past them, switches
						// to the braking branch for the rest of the charge.
						if (!IsFacingPlayer)
						{
							_passedPlayer = true;
						}
					}
					Velocity.X = direction.X * _currentSpeed;

					// During a hop it rises at a fixed 2 units a frame with gravity off until the
					// hop time runs out. It then waits grounded until the pause time has passed
					// before hopping again.
					if (_isJumping)
					{
						IgnoreGravity = true;
						Velocity.Y = -2f;

						if (_elapsedJumpTime > _maxJumpTime)
						{
							_elapsedJumpTime = 0f;
							_isJumping = false;
                            SoundHelper.PlayPositional(SoundNames.GORILLA_LANDING, Position, .8f, .1f);
						}
					}
					else
					{
						IgnoreGravity = false;
						Velocity.Y = 0f;

						if (onGround && _elapsedJumpTime > _maxPauseTime)
						{
							_elapsedJumpTime = 0f;
							_isJumping = true;
						}
					}
					_elapsedJumpTime += elapsed;
					break;
				case EnemyState.Attack:
                    if (!IsOnGround)
                    {
						if (CurrentAnimation == _chargeTellAnimation)
							PlayAnimation(_chargeAnimation);
                    }
					// Starts each frame from LastVelocity, which EnterState seeds with the launch
					// vector.
					Velocity = LastVelocity;

					// While normal gravity is off, the custom pull grows toward 15 and slows the
					// rise. Once vertical velocity turns positive it is set to 0 and normal
					// gravity takes over.
					if (IgnoreGravity)
					{
						Velocity.Y += gravity;
						gravity = Utility.HeadToFloat(gravity, 15f, .01f);
					}
					if (Velocity.Y > 0)
					{
						IgnoreGravity = false;
						Velocity.Y = 0f;
					}
					if (IsOnGround)
					{
						// The landing animation and sound play only on the first grounded frame
						// after the leap.
						if (!WasOnGround)
                        {
							PlayAnimation(_chargeLandAnimation);
                            SoundHelper.PlayPositional(SoundNames.GORILLA_LANDING, Position);
                        }
						// Once grounded it slides to a stop, and it returns to Idle only when
						// horizontal speed reaches exactly zero.
						Velocity.X = Utility.HeadToFloat(Velocity.X, 0f, .3f);
						if (Velocity.X == 0f)
							return EnemyState.Idle;
					}
					break;
				case EnemyState.Block:
					if ( CurrentAnimation.IsFinished )
					{
						return EnemyState.Idle;
					}
					break;
			}

			return State;
		}
		protected override void ExitState()
		{
			// State is still the one being left, so the cooldown starts after either attack no
			// matter which state comes next.
			switch (State)
			{
				case EnemyState.Seek:
				case EnemyState.Attack:
					AttackCooldown = AttackCooldownMax;
					break;
			}

			base.ExitState();
		}


		protected override void EnterState()
		{
			base.EnterState();
			switch (State)
			{
				case EnemyState.Idle:
					PlayAnimation(_idleAnimation);
					IdleTimeNext = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);
					break;
				case EnemyState.Patrol:
					PlayAnimation( _chargeAnimation);
					PatrolTimeNext = Utility.RandomBetween(PatrolTimeMin, PatrolTimeMax);
					break;
				case EnemyState.Block:
                    SoundHelper.PlayPositional(SoundNames.PROJECTILE_EXPLOSION_SMALL, Position, .4f, .3f);
                    SoundHelper.PlayPositional(SoundNames.BLOCK_DULL, Position, .4f, .1f);
					PlayAnimation(_blockAnimation);
					break;
				case EnemyState.Seek:
                    SoundHelper.PlayPositional(SoundNames.GORILLA_GROWL_C, Position, .4f);
					FacePlayer();
					PlayAnimation(_chargeTellAnimation);
					_currentSpeed = .4f;
					_elapsedJumpTime = 0f;
					_isJumping = true;
					_maxJumpTime = 0f;
					_maxPauseTime = .4f;
					_passedPlayer = false;
					break;
				case EnemyState.Attack:
					FacePlayer();
                    SoundHelper.PlayPositional(SoundNames.GORILLA_JUMP, Position, .75f);
                    SoundHelper.PlayPositional(SoundNames.GORILLA_GROWL_A, Position, .4f, .1f);
					PlayAnimation(_chargeTellAnimation);
					// The leap launches at 60° or 120° with a magnitude of 4.5, negated, and the
					// angle is chosen by which side the player is on. Example: at 60° the unit
					// vector is about (0.5, 0.87), so the launch is about (−2.25, −3.9).
					if (PlayerDirection == Direction.Left)
					{
						LastVelocity = -Utility.RadiansToVector2(Utility.Radians60) * 4.5f;
						Velocity = -Utility.RadiansToVector2(Utility.Radians60) * 4.5f;
					}
					else
					{
						LastVelocity = -Utility.RadiansToVector2(Utility.Radians120) * 4.5f;
						Velocity = -Utility.RadiansToVector2(Utility.Radians120) * 4.5f;
					}
					// Normal gravity is off at launch and the custom pull restarts at 0, so the
					// arc is shaped by the growing pull in UpdateState.
					IgnoreGravity = true;
					gravity = 0;
					break;
			}
		}
		#endregion
	}
}
