/*
 * A walking enemy that patrols around its spawn point and switches to strafing once the player is
 * in range or has hurt it. From strafing it chooses between a ranged spit (Attack) and a close
 * bite (Attack2). Each attack runs a chain of animations inside UpdateState (tell, tell loop,
 * strike, and for the bite a hold and a recover) before returning to Strafing. ExitState then sets
 * the cooldowns that gate the next choice. Fire builds the projectile from the "Mouth" reference
 * of the shoot animation. Any state that does not return early falls through to the base
 * UpdateState.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Graphics;

namespace Chasm.Gameplay
{
    [Category("Gardens")]
    public class WalkingPlant : StrafingEnemy
    {
        protected Animation2D _attackAnimation;
        protected Animation2D _attackStopLoopAnimation;
        protected Animation2D _attackTellAnimation;
        protected Animation2D _attackTellLoopAnimation;
        protected Animation2D _attackRecoverAnimation;
        protected Animation2D IdleAnimation;
        protected Animation2D WalkAnimation;
        protected Animation2D _shootAnimation;
        protected Animation2D _shootTellAnimation;
        protected Animation2D _shootTellLoopAnimation;
        const float Attack2CooldownMax = 3f;
        /// <summary>
        /// Seconds until the bite can be chosen again; counts down each update and is set to 3 when
        /// a bite ends.
        /// </summary>
        float Attack2Cooldown;

        public WalkingPlant()
        {
            InitializeBody(12, 28);
            DefaultState = EnemyState.Patrol;
            PatrolDistance = 32;
            BloodType = BloodType.None;
            pivotDistance = 96;
            MinStrafeDistance = 64;
            MaxStrafeDistance = 128;
        }

        protected override void LoadAnimations()
        {
            IdleAnimation = Database.GetAnimationPooled("walkingplant_idle");
            DeathAnimation = Database.GetAnimationPooled("walkingplant_death");
            _attackAnimation = Database.GetAnimationPooled("walkingplant_attack");
            _attackTellAnimation = Database.GetAnimationPooled("walkingplant_attack_tell");
            _attackTellLoopAnimation = Database.GetAnimationPooled("walkingplant_attack_tell_loop");
            _attackStopLoopAnimation = Database.GetAnimationPooled("walkingplant_attack_stop_loop");
            _attackRecoverAnimation = Database.GetAnimationPooled("walkingplant_attack_recover");
            WalkAnimation = Database.GetAnimationPooled("walkingplant_walk");
            _shootAnimation = Database.GetAnimationPooled("walkingplant_shoot");
            _shootTellAnimation = Database.GetAnimationPooled("walkingplant_shoot_tell");
            _shootTellLoopAnimation = Database.GetAnimationPooled("walkingplant_shoot_tell_loop");
            // Fire is subscribed to the bite animation's action frame, so that frame also launches
            // a projectile.
            _attackAnimation.ActionFrame += Fire;
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch(State)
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
                    PlayAnimation(_shootTellAnimation);
                    break;

                case EnemyState.Attack2:
                    FacePlayer();
                    PlayAnimation(_attackTellAnimation);
                    break;
            }

            base.EnterState();
        }

        public override EnemyState NextAttack
        {
            get
            {
                // The bite is chosen only when the player is under 55 px away horizontally and the
                // bite cooldown has run out; otherwise it picks the spit.
                if (DistanceToPlayerXY.X < 55 && Attack2Cooldown <= 0)
                   return EnemyState.Attack2;

                return EnemyState.Attack;
            }
        }

        protected override void ExitState()
        {
            switch(State)
            {
                case EnemyState.Attack:
                    // After a spit the shared attack cooldown becomes 3 seconds. After a bite it
                    // becomes 1 second, and the bite's own cooldown 3 seconds, so a spit can
                    // follow a bite soon but another bite cannot.
                    AttackCooldown = Attack2CooldownMax;
                    break;

                case EnemyState.Attack2:
                    AttackCooldown = 1f;
                    Attack2Cooldown = Attack2CooldownMax;
                    break;
            }
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            // Counted down in every state, so the bite cooldown also runs out while patrolling or
            // strafing.
            if (Attack2Cooldown > 0)
            {
                Attack2Cooldown -= elapsed;
            }

            switch(State)
            {
                case EnemyState.Idle:
                    if (IsPlayerInRangeNew || HasPlayerDamaged)
                        return EnemyState.Strafing;

                    // Pauses one second, then turns around and patrols the other way.
                    if (ElapsedStateTime > 1f)
                    {
                        Facing = Facing == Direction.Left ? Direction.Right : Direction.Left;
                        return EnemyState.Patrol;
                    }

                    break;

                case EnemyState.Strafing:    
                       
                    // While strafing, the walk animation plays backwards whenever the plant moves
                    // opposite to the way it faces.
                    if ((Facing == Direction.Left && LastVelocity.X > 0) || (Facing == Direction.Right && LastVelocity.X < 0))
                    {
                        CurrentAnimation.IsReverse = true;
                    }
                    else
                    {
                        CurrentAnimation.IsReverse = false;
                    }

                    break;

                case EnemyState.Patrol:

                    if (IsPlayerInRangeNew || HasPlayerDamaged)
                        return EnemyState.Strafing;

                    Vector2 result = new Vector2();

                    Vector2 target;

                    if (Facing == Direction.Right)
                    {
                        // With spawn X 200 and PatrolDistance 32, a right-facing plant stops at X
                        // 232 or beyond. Walls, map edges and drops end the walk earlier.
                        target = new Vector2(SpawnPosition.X + PatrolDistance, Position.Y);

                        // A PatrolDistance of 0 or less removes the distance limit, leaving only
                        // the obstacle checks.
                        if ((PatrolDistance > 0 && Position.X >= target.X) ||
                            IsWallInPath ||
                            IsOnEdgeOfMap ||
                            IsNextBlockFalloff)
                        {
                            return EnemyState.Idle;
                        }

                        result.X = 1;
                    }
                    else
                    {
                        target = new Vector2(SpawnPosition.X - PatrolDistance, Position.Y);

                        if ((PatrolDistance > 0 && Position.X <= target.X) ||
                            IsWallInPath ||
                            IsOnEdgeOfMap ||
                            IsNextBlockFalloff)
                        {
                            return EnemyState.Idle;
                        }

                        result.X = -1;
                    }

                    Velocity.X = result.X * Speed;
                    
                    break;

                case EnemyState.Attack:
                    if (CurrentAnimation == _shootTellAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(_shootTellLoopAnimation);
                        }
                    }
                    else if (CurrentAnimation == _shootTellLoopAnimation)
                    {
                        // ElapsedStateTime counts from entering Attack, so these 0.6 seconds cover
                        // the tell and its loop together.
                        if (ElapsedStateTime > 0.6f)
                        {
                            PlayAnimation(_shootAnimation);
                        }
                    }
                    else
                    {
                        // The projectile leaves once, on the update where the shoot animation
                        // first reaches frame 1.
                        if (_shootAnimation.IsNewFrame && _shootAnimation.CurrentFrame == 1)
                        {
                            Fire();
                        }
                        
                        if (_shootAnimation.IsFinished)
                        {
                            return EnemyState.Strafing;
                        }
                    }

                    break;

                case EnemyState.Attack2:
                    if (CurrentAnimation == _attackTellAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(_attackTellLoopAnimation);
                        }
                    }
                    else if (CurrentAnimation == _attackTellLoopAnimation)
                    {
                        // Measured from entering Attack2, so the tell and the loop share this 0.5
                        // seconds.
                        if (ElapsedStateTime >= 0.5f)
                        {
                            SoundHelper.PlayPositional(SoundNames.WALKING_PLANT_BITE, Position, 0.6f, 0f, 400);
                            PlayAnimation(_attackAnimation);
                        }
                    }
                    else if (CurrentAnimation == _attackAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(_attackStopLoopAnimation);
                            // Resetting the timer makes the 0.2 second hold count from the bite's
                            // end rather than from state entry.
                            ElapsedStateTime = 0;
                        }
                    }
                    else if (CurrentAnimation == _attackStopLoopAnimation)
                    {
                        if (ElapsedStateTime > 0.2f)
                        {
                            PlayAnimation(_attackRecoverAnimation);
                        }
                    }
                    else
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            return EnemyState.Strafing;
                        }
                    }

                    break;

                case EnemyState.Flee:

                    // Checks for a drop on the side opposite the facing, which is the side it
                    // backs toward while fleeing.
                    if (IsBlockFalloff(Facing == Direction.Left ? Direction.Right : Direction.Left))
                    {
                        return EnemyState.Idle;
                    }

                    if (ElapsedStateTime < 1)
                    {
                        // Moves away from the player, rightward when the player is on the left and
                        // leftward otherwise, for up to one second before strafing again.
                        Velocity.X = (PlayerSide == Side.Left ? Speed : -Speed);
                    }
                    else
                    {
                        return EnemyState.Strafing;
                    }
                    break;
            }

            return base.UpdateState(elapsed);
        }

        public void Fire()
        {
            SoundHelper.PlayPositional(SoundNames.WALKING_PLANT_PROJECTILE, Position, 0.4f, 0.4f, 400);
            
            // Horizontal speed 18, signed toward the player's side.
            Vector2 vel = new Vector2(18 * (PlayerSide == Side.Left ? -1 : 1), 0);
            Projectile p = GlobalShare.World.ProjectileManager.GetProjectile();
            Animation2D anim = Database.GetAnimationPooled("walkingplant_projectile");
            anim.AnimationEffect = AnimationEffect.Trail;
            anim.TrailConfig = new TrailConfig()
            {
                ElapsedTime = 0,
                FadeTime = 0.1f,
                SpawnRate = 0.04f
            };
            // The spawn point is the shoot animation's "Mouth" reference relative to the ground
            // position, with the facing-right flag passed for mirroring.
            p.Initialize(
                ProjectileCategory.Enemy,
                anim,
                _shootAnimation.GetReference(GroundPosition, "Mouth", Facing == Direction.Right),
                vel,
                null);
            // Damage comes from the spawn data, and the projectile is removed on its first
            // collision.
            p.Damage = SpawnData.ProjectileDamage1;
            p.KillOnCollision = true;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
        }
    }
}
