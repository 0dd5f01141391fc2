/*
 * Defines a ground enemy that walks back and forth around its spawn point, chases the player once
 * damaged, and, when the player is within 64 units, plays a spore wind-up and then rains arcing
 * spore projectiles on both sides of itself. State changes flow through UpdateState, which returns
 * the next state, and EnterState, which picks the animation for it. HitPlayer and the Idle state
 * share hitWait, so a successful contact hit holds the enemy idle before it resumes patrolling.
 * Update runs alongside and hit-tests the entries of _particles against the local player.
 */
using System.Collections.Generic;
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Graphics;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay
{
	[Category("Gardens")]
	public class MushBoom : Enemy
	{
		private Animation2D _explodeAnimation;
		private Animation2D _patrolAnimation;
		private Animation2D _chargeAnimation;
		private Animation2D _idleAnimation;
		private Animation2D _sporeTellAnimation;
		private Animation2D _sporeLoopAnimation;
		private Animation2D _sporeLaunchAnimation;
        private SoundEmitter explodeSound;
        /// <summary>
        /// Update only reads this list; each alive entry that overlaps the player's hitbox deals
        /// damage once and is then marked dead.
        /// </summary>
        private readonly List<AnimatedParticle> _particles = new List<AnimatedParticle>();
        /// <summary>
        /// Keeps InitializeBody to a single call even if LoadAnimations runs more than once, for
        /// example when pooled animations are fetched again.
        /// </summary>
        private bool _bodyIntialized;

		public MushBoom()
		{
			DefaultState = EnemyState.Patrol;
			PatrolDistance = 64;
            explodeSound = new SoundEmitter(SoundNames.MUSHABOOM_EXPLODE, 0.4f, 0.1f, false, true);
            BloodType = BloodType.Other;
            BloodColor1 = new Color(222, 209, 186);
            BloodColor2 = new Color(147, 135, 128);
		}

		#region System

		protected override void LoadAnimations()
		{
			base.LoadAnimations();

			_explodeAnimation = Database.GetAnimationPooled("mushboom_explode");
			_patrolAnimation = Database.GetAnimationPooled("mushboom_walk");
			DeathAnimation = Database.GetAnimationPooled("mushboom_die");
			_chargeAnimation = Database.GetAnimationPooled("mushboom_charge");
            _idleAnimation = Database.GetAnimationPooled("mushboom_idle");
            _sporeTellAnimation = Database.GetAnimationPooled("mushboom_spore_tell");
            _sporeLoopAnimation = Database.GetAnimationPooled("mushboom_spore_loop");
            _sporeLaunchAnimation = Database.GetAnimationPooled("mushboom_spore_launch");
            if (!_bodyIntialized)
            {
                _bodyIntialized = true;
                // The body size comes from the first hitbox of the walk animation's current frame,
                // so the collision box matches the walking sprite.
                var boxes = _patrolAnimation.Info.Hitboxes[_patrolAnimation.CurrentFrame];
                InitializeBody(boxes[0].Rectangle.Width, boxes[0].Rectangle.Height);
            }
            explodeSound.Loaded(false);
		}
		#endregion
        /// <summary>
        /// Seconds left before Idle may return to Patrol after a contact hit; HitPlayer sets it and
        /// Idle counts it down.
        /// </summary>
        float hitWait;
        protected override bool HitPlayer(HitboxStats box, Point collisionPoint)
        {
            bool result = base.HitPlayer(box, collisionPoint);
            if (result)
            {
                // Only a hit that landed starts the 1.5 s wait. Idle also requires more than 1 s
                // in the state, so the longer of the two wins.
                hitWait = 1.5f;
            }

            return result;
        }
		#region Engine

		public override void Deactivate()
		{
            explodeSound.Deactivate();
			base.Deactivate();
		}

		public override void Pause(bool paused)
		{
            explodeSound.TogglePause(paused);
			base.Pause(paused);
		}

		// States

		protected override void EnterState()
		{
			base.EnterState();

			switch (State)
			{
                case EnemyState.Idle:
                    PlayAnimation(_idleAnimation);
					break;
				case EnemyState.Patrol:
					PlayAnimation(_patrolAnimation);
					break;
                case EnemyState.Attack:
                    PlayAnimation(_sporeTellAnimation);
                    break;
				// Stopping the explosion sound here cuts off a spore barrage that is still playing
				// when the enemy dies.
				case EnemyState.Dead:                    
					explodeSound.Stop();
					break;
			}

			base.EnterState();
		}

		public override bool Update(float elapsed)
		{
            // Stays true when at least one particle is still alive, so the caller's update result
            // stays true even if the base update returns false.
            bool result = false;
            explodeSound.Update(elapsed, Position);

            foreach (var particle in _particles)
            {
                if (particle.IsAlive)
                {
                    result = true;
                    HitResult hit = particle.Animation.HitTest(particle.Position, GlobalShare.LocalPlayer.HitBox);
                    if (hit.IsHit)
                    {
                        // Each particle can damage the player only once, because it is marked dead
                        // right after the hit.
                        GlobalShare.LocalPlayer.Hit(this, DamageType.Cut, SpawnData.ProjectileDamage1, hit.Overlap.Center, true);
                        particle.IsAlive = false;
                    }
                }
            }

            return base.Update(elapsed) || result;
		}

        /// <summary>
        /// Seconds since the last spore launched during the charge phase. It accumulates across
        /// frames and resets to 0 on each launch.
        /// </summary>
        float nextSporeTime;
        /// <summary>
        /// Side used by the previous spore, compared with each new roll to limit long runs on one
        /// side.
        /// </summary>
        bool lastDirectionLeft;
        /// <summary>
        /// Counts repeated picks of the same side. When it goes past 2 the side is forced to flip,
        /// so no more than three spores in a row land on one side.
        /// </summary>
        int lastDirectionCount;

		protected override EnemyState UpdateState(float elapsed)
		{
			switch (State)
			{
                case EnemyState.Idle:
                    if (hitWait > 0)
                        hitWait -= elapsed;
                    if (hitWait <= 0 && ElapsedStateTime > 1f)
                    {
                        return EnemyState.Patrol;
                    }
                    break;
				case EnemyState.Patrol:
                    // A player who has damaged this enemy turns patrol into a chase, but only when
                    // it can path.
                    if (CanPath && HasPlayerDamaged)
                        return EnemyState.Seek;
                    if (CanAttack && Vector2.Distance(GlobalShare.LocalPlayer.Position, Position) <= 64)
                        return EnemyState.Attack;

					Vector2 direction = new Vector2();
					// The turn point lies PatrolDistance ahead of the spawn point in the facing
					// direction. Example: spawn X 100, distance 64, facing right gives 164; facing
					// left gives 36.
					Vector2 destination = new Vector2(Facing == Direction.Right ? SpawnPosition.X + PatrolDistance : SpawnPosition.X - PatrolDistance, Position.Y);
					if (Facing == Direction.Right)
					{
						// A PatrolDistance of 0 or less removes the range limit, so only walls,
						// map edges, drop-offs and slopes make it turn around.
						if (PatrolDistance <= 0 || Position.X < destination.X)
						{
							if (!IsWallInPath && !IsOnEdgeOfMap && !IsNextBlockFalloff && !IsNextBlockSlope)
								direction.X = 1;
							else
								Facing = Direction.Left;
						}
						else
							Facing = Direction.Left;
					}
					else
					{
						if (PatrolDistance <= 0 || Position.X > destination.X)
						{
							if (!IsWallInPath && !IsOnEdgeOfMap && !IsNextBlockFalloff && !IsNextBlockSlope)
								direction.X = -1;
							else
								Facing = Direction.Right;
						}
						else
							Facing = Direction.Right;
					}
					// On the frame it turns, direction stays zero, so it stands still for one
					// frame and moves the other way on the next.
					Velocity.X = direction.X * Speed;
					break;
				case EnemyState.Seek:
                    // It gives up the chase when it can't path, or when the player is more than
                    // twice the sight distance away horizontally and has not damaged it.
                    if (!CanPath || (DistanceToPlayerXY.X > SightDistance*2 && !HasPlayerDamaged))
                        return EnemyState.Patrol;

                    if (CanAttack && Vector2.Distance(GlobalShare.LocalPlayer.Position, Position) <= 64/*actual charge
                     distance*/)
                        return EnemyState.Attack;


                    // Within 8 units horizontally it goes idle rather than pushing into the
                    // player.
                    if (DistanceToPlayerXY.X <= 8)
                        return EnemyState.Idle;

                    FacePlayer();

                    Velocity.X = (PlayerSide == Side.Left ? -1 : 1) * (Speed * 1.5f); //gotta go fast

                    //we may have just left or range attack or whatever, if so, dont forget to start chasing again
                    if (CurrentAnimation != _patrolAnimation && !IsStunned)
                        PlayAnimation(_patrolAnimation);
					break;
                case EnemyState.Attack:

                    // The attack runs through three animations in order: the tell plays to its
                    // end, the loop holds until 0.6 s into the state, then the charge phase
                    // launches spores.
                    if (CurrentAnimation == _sporeTellAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(_sporeLoopAnimation);
                        }
                    }
                    else if (CurrentAnimation == _sporeLoopAnimation)
                    {
                        // ElapsedStateTime counts from entering Attack, so this threshold and the
                        // 2 s limit below are both measured from the start of the tell.
                        if (ElapsedStateTime > .6f)
                        {
                            explodeSound.Play();
                            PlayAnimation(_chargeAnimation, restart: true);
                        }
                    }
                    else if (CurrentAnimation == _chargeAnimation)
                    {
                        // With the charge starting around 0.6 s, this 2 s cutoff leaves roughly
                        // 1.4 s of launches at one spore per 0.1 s.
                        if (ElapsedStateTime > 2f)
                            return EnemyState.Idle;

                        nextSporeTime += elapsed;
                        if (nextSporeTime > .1f)
                        {
                            nextSporeTime = 0;
                            // Random offset from the enemy's centre plus a random side, giving a
                            // spread on both sides of the enemy.
                            int distanceFromCenter = Utility.RandomBetween(16, 72);
                            bool goLeft = Utility.RandomBetween(0, 2) == 0;
                            
                            // Example: three same-side rolls in a row push the count to 2. A
                            // fourth would make it 3, so that roll is flipped to the other side
                            // and the count resets.
                            if (goLeft == lastDirectionLeft)
                            {
                                lastDirectionCount++;
                                if (lastDirectionCount > 2)
                                {
                                    lastDirectionCount = 0;
                                    goLeft = !goLeft;
                                }
                            }
                            else
                                lastDirectionCount = 0;
                            
                            // A true goLeft adds the distance and a false one subtracts it.
                            // Example: distance 40, goLeft true, X 200 gives 240, then a jitter
                            // from RandomBetween(-2, 2) is added.
                            int spawnX = (int)(distanceFromCenter * (goLeft ? 1 : -1) + Position.X);
                            spawnX += Utility.RandomBetween(-2, 2);
                            // Spores start at the player's height rather than the enemy's, so they
                            // reach the player's level wherever the player stands.
                            int spawnY = (int)GlobalShare.LocalPlayer.Position.Y;

                            var p =  GlobalShare.World.ProjectileManager.GetProjectile();
                            // Each spore comes from the world's shared projectile pool as an
                            // Arch-type enemy projectile. It uses ProjectileDamage1 from the spawn
                            // data, the same value Update uses for particle hits.
                            p.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("mushboom_particle"), ProjectileType.Arch, this, new Vector2(spawnX, spawnY ),
                                new Vector2(0, 13f),
                                SpawnData.ProjectileDamage1, false, null);

                            p.IgnoreCollisions = false;
                            p.FadeTime = 1.5f;
                            p.FlipAnimation = Facing == Direction.Right;
                            // The pitch argument is randomised between 0.2 and 0.4 so the many
                            // small explosions don't all sound the same.
                            p.DeathSound = new SoundDescription(SoundNames.PROJECTILE_EXPLOSION_SMALL, .4f, Utility.RandomBetween(.2f, .4f));

                            // Stores the side actually used, after any forced flip, so the next
                            // roll compares against it.
                            lastDirectionLeft = goLeft;
                        }
                    }
                    break;
			}

			return State;
		}
		#endregion
	}
}
