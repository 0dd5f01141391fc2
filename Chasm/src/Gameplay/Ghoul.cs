/*
 * Drives one enemy through a state machine of Idle, Patrol, Seek, Flee and Attack. UpdateState
 * runs each frame for the current State. It returns the next state when a transition fires, sets
 * Velocity.X while moving, and otherwise defers to base.UpdateState. EnterState starts the
 * matching animation and resets timers for the state just entered. An attack is staged by which
 * animation is playing: a tell, then a dash, then a recovery that hands off to Flee. The dashForce
 * and lastSlideFXpos fields carry dash progress across frames.
 */
using Chasm.Graphics;
using welsalor.common;
using welsalor.common.Debug;
using Microsoft.Xna.Framework;

using System;
namespace Chasm.Gameplay
{
    [Category("Catacombs")]
    public class Ghoul : Enemy
    {
        #region Field Region

        protected Animation2D idleAnimation;
        protected Animation2D walkAnimation;
        protected Animation2D strafeAnimation;
        protected Animation2D attackTellAnimation;
        protected Animation2D attackAnimation;
        protected Animation2D attackRecoverAnimation;

        /// <summary>
        /// Push added to Velocity.X on each dash frame. It is set to 8 when the dash starts and
        /// reduced by 0.65 before every use, so it pushes 7.35, 6.7 … 0.2 for 12 frames and is then
        /// held at 0.
        /// </summary>
        private float dashForce;
        /// <summary>
        /// X position, truncated to int, where the last slide effect was spawned. It spaces dash
        /// effects at least 4 units apart.
        /// </summary>
        private int lastSlideFXpos;
        #endregion

        #region Property Region

        protected override SoundDescription DeathSound
        {
            get { return new SoundDescription(SoundNames.GHOUL_DIE, 0.4f, -0.2f); }
        }

        #endregion

        #region Constructor Region

        public Ghoul()
        {
            InitializeBody(10, 20);

            DefaultState = EnemyState.Patrol;

            IdleTimeMin = 1.0f;
            IdleTimeMax = 2.0f;

            // Patrol legs end 32 units either side of SpawnPosition.X. With a spawn X of 100, a
            // right-facing ghoul idles once X reaches 132.
            PatrolDistance = 32;

            SightRange = new Vector2(150f, 60f);
        }

        #endregion

        #region Method Region

        protected override void LoadAnimations()
        {
            // UpdateState and EnterState compare CurrentAnimation against these references to know
            // the attack phase, so they must be loaded before any state runs.
            idleAnimation   = Database.GetAnimationPooled("ghoul_idle");
            walkAnimation   = Database.GetAnimationPooled("ghoul_walk");
            strafeAnimation = Database.GetAnimationPooled("ghoul_strafe");

            DeathAnimation  = Database.GetAnimationPooled("ghoul_die");

            attackAnimation   = Database.GetAnimationPooled("ghoul_attack");
            attackRecoverAnimation  = Database.GetAnimationPooled("ghoul_attack_recover");
            attackTellAnimation  = Database.GetAnimationPooled("ghoul_attack_tell");
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:

                    // Idle after a patrol leg waits and turns around. Idle reached from any other
                    // state is the combat pause handled in the else branch.
                    if (LastState == EnemyState.Patrol)
                    {
                        if (IsPlayerInRangeNew || HasPlayerDamaged)
                        {
                            if (CanAttack) return EnemyState.Attack;

                            return EnemyState.Seek;
                        }
                        else if (ElapsedStateTime >= IdleTimeNext)
                        {
                            // Flipping Facing here makes the next patrol leg head back toward the
                            // other end.
                            Facing = Facing == Direction.Left ? Direction.Right : Direction.Left;

                            return EnemyState.Patrol;
                        }
                    }
                    else
                    {
                        // Not even near player, return to patrol
                        if (!IsPlayerInRangeNew) return EnemyState.Patrol;

                        if (CanAttack) return EnemyState.Attack;
                        
                        // If near to player, check if we can flee && where to go
                        if (DistanceToPlayerXY.X < 40f)
                        {
                            // The side away from the player is Right when the player is on the
                            // left. Flee is chosen only if that side has no wall and no drop.
                            if (!CheckForWallInPath(PlayerSide == Side.Left ? Direction.Right : Direction.Left))
                            {
                                if (!IsBlockFalloff(PlayerSide == Side.Left ? Direction.Right : Direction.Left))
                                {
                                    return EnemyState.Flee;
                                }
                            }   
                        }

                        // Seek the player
                        if (CanAttackNew || DistanceToPlayerXY.X > 64f)
                        {
                            return EnemyState.Seek;
                        } 
                    }

                    // With the player between 40 and 64 units away and CanAttackNew false, Idle
                    // holds and the frame falls through to base.UpdateState.
                    break;

                case EnemyState.Patrol:

                    if (IsPlayerInRangeNew || HasPlayerDamaged) return EnemyState.Seek;

                    // The target X is the leg's end point, chosen by Facing. Y is kept at the
                    // current height so only X is compared.
                    Vector2 dir = new Vector2();

                    // Go right
                    Vector2 pos = new Vector2(Facing == Direction.Right ? SpawnPosition.X + PatrolDistance
                        : SpawnPosition.X - PatrolDistance, Position.Y);

                    if (Facing == Direction.Right)
                    {
                        // With PatrolDistance at zero or below, the end-point test is skipped and
                        // only walls, map edges or drops end the leg.
                        if ((PatrolDistance > 0 && Position.X >= pos.X) || 
                            (IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff))
                        {
                            return EnemyState.Idle;
                        }

                        dir.X = 1;
                    }
                    // Go left
                    else
                    {
                        if ((PatrolDistance > 0 && Position.X <= pos.X) ||
                            (IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff))
                        {
                            return EnemyState.Idle;
                        }

                        dir.X = -1;
                    }

                    // Patrol walks at 80% of Speed, slower than the 1.2 times Speed used when
                    // seeking.
                    Velocity.X = dir.X * (Speed * 0.8f);

                    break;

                case EnemyState.Flee:

                    FacePlayer();

                    if (CanAttack) return EnemyState.Attack;

                    // Fleeing ends at a drop on the side opposite Facing or at a wall on the side
                    // away from the player.
                    if (IsBlockFalloff((Facing == Direction.Left ? Direction.Right : Direction.Left)) ||
                        CheckForWallInPath(PlayerSide == Side.Left ? Direction.Right : Direction.Left))
                    {
                        return EnemyState.Idle;
                    }
                    else
                    {
                        // Flee lasts at most 0.75 seconds of state time before returning to Idle.
                        if (ElapsedStateTime < 0.75f)
                        {
                            Velocity.X = PlayerSide == Side.Left ? Speed : -Speed;
                        }
                        else return EnemyState.Idle;
                    }

                    break;

                case EnemyState.Seek:

                    if (!IsPlayerInRangeNew && !HasPlayerDamaged) return EnemyState.Patrol;

                    FacePlayer();

                    // Outside AttackRange, the ghoul chases. If a wall or drop blocks the chase,
                    // it attacks from where it stands instead of waiting.
                    if (DistanceToPlayerXY.X > AttackRange)
                    {
                        if (IsWallInPath || IsNextBlockFalloff)
                        {
                            return EnemyState.Attack;
                        }
                        else
                        {
                            // Direction comes from the local player's X position, not from
                            // PlayerSide.
                            Velocity.X = (GlobalShare.LocalPlayer.Position.X < Position.X) ? -Speed * 1.2f : Speed * 1.2f;
                        }
                    }
                    else return EnemyState.Attack;

                    break;

                case EnemyState.Attack:

                    if (CurrentAnimation == attackTellAnimation)
                    {
                        const float tellTime = 0.65f;
                        if (ElapsedStateTime > tellTime)
                        {
                            // Resetting state time here makes the dash's 0.5 second limit count
                            // from the start of the dash, not from the tell.
                            ElapsedStateTime = 0;

                            SoundHelper.PlayPositional(SoundNames.GHOUL_ATTACK, Position,
                                0.6f, 0.1f, 400f);
                            SoundHelper.PlayPositional(SoundNames.SWING, Position,
                                0.9f, -0.1f, 400f);
                            SoundHelper.PlayPositional(SoundNames.SLIDE_02, Position, 
                                0.2f, 0.2f, 400f);

                            GlobalShare.World.ParticleManager.AddAnimatedDustEffect(GroundPosition);

                            PlayAnimation(attackAnimation);

                            // No FacePlayer call runs during Attack, so the dash direction is the
                            // Facing set on entering Attack.
                            dashForce = 8f;
                        }
                    }

                    else if (CurrentAnimation == attackAnimation)
                    {
                        dashForce -= 0.65f;
                        if (dashForce < 0f) dashForce = 0f;

                        // No push is added while the next block is a drop, but the decay of
                        // dashForce still runs.
                        if (!IsNextBlockFalloff) Velocity.X += 
                            dashForce * (Facing == Direction.Right ? 1 : -1);

                        // Slide effects appear only while the dash still pushes, the ghoul is
                        // grounded and it has moved more than 4 units since the last effect.
                        if (dashForce > 0 && Math.Abs(Position.X - lastSlideFXpos) > 4f && IsOnGround)
                        {
                            lastSlideFXpos = (int)Position.X;

                            // The effect sits 3 units ahead in the facing direction, at foot
                            // height plus a small random drop.
                            int offsetX = (int)Position.X + (Facing == Direction.Left ? -3 : 3);

                            GlobalShare.World.AnimatedEffectManager.Add(
                                AnimatedEffectType.Wallslide,
                                new Vector2(offsetX,
                                Position.Y + HalfHeight + Utility.RandomBetween(0, 2)));
                        }

                        // After 0.5 seconds of dash the recovery starts. This can happen before
                        // dashForce has reached 0.
                        if (ElapsedStateTime > 0.5f)
                            PlayAnimation(attackRecoverAnimation);
                    }

                    else if (CurrentAnimation == attackRecoverAnimation)
                    {
                        // From Flee, CanAttack is checked first, so a ready ghoul can go straight
                        // back into another attack.
                        if (CurrentAnimation.IsFinished) return EnemyState.Flee;
                    }

                    break;
            }

            return base.UpdateState(elapsed);
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Idle:

                    PlayAnimation(idleAnimation);
                    // The idle wait that ends a patrol pause is set to AttackCooldownMax on each
                    // entry to Idle.
                    IdleTimeNext = AttackCooldownMax;

                    break;

                case EnemyState.Patrol:

                    PlayAnimation(walkAnimation);

                    break;

                case EnemyState.Flee:

                    PlayAnimation(strafeAnimation);

                    break;

                case EnemyState.Seek:

                    PlayAnimation(walkAnimation);
                    // Entering Seek or Attack sets AlertTime to 5 each time.
                    AlertTime = 5f;

                    break;

                case EnemyState.Attack:
                    
                    // Facing is fixed here for the whole attack, and the dash pushes along it.
                    FacePlayer();
                    AlertTime = 5f;

                    PlayAnimation(attackTellAnimation);

                    break;
            }
        }

        #endregion
    }
}
