/*
 * Drives a ground enemy through a state machine: it paces back and forth around its spawn point,
 * closes in on the player, makes a telegraphed dash attack, then backs off before deciding again.
 * UpdateState runs each update and returns the next state. EnterState runs on each change and sets
 * the animation, idle length and alert timer for the new state. The attack phases are told apart
 * by which animation is playing. The dash strength and the slide-dust position carry over between
 * Attack updates and are reset when Attack is entered.
 */
using System;
using welsalor.common.Debug;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    [Category("Catacombs")]
    public class Crusader : Enemy
    {
        protected Animation2D idleAnimation;
        protected Animation2D walkAnimation;
        protected Animation2D strafeAnimation;
        protected Animation2D hitAnimation;
        protected Animation2D attackTellAnimation;
        protected Animation2D attackAnimation;
        protected Animation2D attackRecoverAnimation;
        protected override SoundDescription DeathSound
        {
            get { return new SoundDescription(SoundNames.WIGHT_DEATH, 0.5f, 0.1f); }
        }

        /// <summary>
        /// X position where the last slide-dust effect was spawned. A new puff appears only after
        /// the body has moved more than 4 pixels from it. Reset to 0 on entering Attack.
        /// </summary>
        private int lastSlideFXpos;
        /// <summary>
        /// Dash strength, set to 6 when the attack animation starts and reduced by 0.65 each update
        /// down to 0. The sequence 6, 5.35, 4.7, … reaches 0.15 on the ninth cut and is clamped to
        /// 0 on the tenth.
        /// </summary>
        private float dashForce;

        public Crusader()
        {
            InitializeBody(10, 20);

            DefaultState = EnemyState.Patrol;
            BloodType = BloodType.None;

            IdleTimeMin = 1.0f;
            IdleTimeMax = 2.0f;
            PatrolDistance = 32;
            SightRange = new Vector2(150, 60);
        }

        protected override void LoadAnimations()
        {
            idleAnimation = Database.GetAnimationPooled("crusader_idle");
            hitAnimation = Database.GetAnimationPooled("crusader_hit");
            attackAnimation = Database.GetAnimationPooled("crusader_attack");
            attackTellAnimation = Database.GetAnimationPooled("crusader_attack_tell");
            attackRecoverAnimation = Database.GetAnimationPooled("crusader_attack_recover");
            walkAnimation = Database.GetAnimationPooled("crusader_walk");
            strafeAnimation = Database.GetAnimationPooled("crusader_strafe");
            DeathAnimation = Database.GetAnimationPooled("crusader_die");
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                // The Idle logic depends on how Idle was reached. After Patrol it is a pause
                // before turning around. After any other state it decides whether to attack, back
                // away, close in or resume patrolling.
                case EnemyState.Idle:
                    if (LastState == EnemyState.Patrol)
                    {
                        if (IsPlayerInRangeNew || HasPlayerDamaged)
                        {
                            return CanAttack ? EnemyState.Attack : EnemyState.Seek;
                        }

                        if (ElapsedStateTime >= IdleTimeNext)
                        {
                            // Flipping Facing here makes the next Patrol walk back toward the
                            // other end of the range. The length of the pause comes from
                            // IdleTimeNext, which EnterState sets to AttackCooldownMax.
                            Facing = (Facing == Direction.Left) ? Direction.Right : Direction.Left;
                            return EnemyState.Patrol;
                        }
                    }
                    else
                    {
                        if (!IsPlayerInRangeNew)
                        {
                            return EnemyState.Patrol;
                        }

                        if (CanAttack)
                        {
                            return EnemyState.Attack;
                        }

                        // When the player is closer than 40 pixels on X, it backs off in the
                        // direction away from the player, but only if that way has neither a wall
                        // nor a drop.
                        if (DistanceToPlayerXY.X < 40)
                        {
                            if (!CheckForWallInPath((PlayerSide == Side.Left) ? Direction.Right : Direction.Left))
                            {
                                if (!IsBlockFalloff((PlayerSide == Side.Left) ? Direction.Right : Direction.Left))
                                {
                                    return EnemyState.Flee;
                                }
                            }                            
                        }

                        // Between 40 and 64 pixels, with CanAttackNew false, no case matches and
                        // it stays idle until the next check.
                        if (CanAttackNew || DistanceToPlayerXY.X > 64)
                        {
                            return EnemyState.Seek;
                        }
                    }
                    break;
                case EnemyState.Patrol:
                    if (IsPlayerInRangeNew || HasPlayerDamaged)
                    {
                        return EnemyState.Seek;
                    }

                    Vector2 newVel = new Vector2();
                    // Only X matters for the patrol limit. Example: spawn X 100, PatrolDistance
                    // 32, facing right gives a target X of 132, and reaching 132 returns Idle so
                    // it turns around.
                    Vector2 target = new Vector2((Facing == Direction.Right) ? SpawnPosition.X + PatrolDistance : SpawnPosition.X - PatrolDistance, Position.Y);
                    if (Facing == Direction.Right)
                    {
                        // The PatrolDistance > 0 guard means a zero distance leaves only walls,
                        // map edges and drops to end a leg.
                        if ((PatrolDistance > 0 && Position.X >= target.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                        {
                            return EnemyState.Idle; // Turn around
                        }
                        newVel.X = 1;
                    }
                    else
                    {
                        if ((PatrolDistance > 0 && Position.X <= target.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                        {
                            return EnemyState.Idle; // Turn around
                        }
                        newVel.X = -1;
                    }
                    // Patrol walks at 80% of Speed. Seek uses 120%.
                    Velocity.X = (newVel.X * (Speed * 0.8f));
                    break;
                case EnemyState.Flee:
                    FacePlayer();

                    if (CanAttack)
                    {
                        return EnemyState.Attack;
                    }

                    // FacePlayer has just run, so the opposite of Facing is the direction away
                    // from the player, matching the wall check that uses PlayerSide. Hitting
                    // either obstacle ends the flee at once.
                    if (IsBlockFalloff(Facing == Direction.Left ? Direction.Right : Direction.Left) || CheckForWallInPath((PlayerSide == Side.Left) ? Direction.Right : Direction.Left))
                    {
                        return EnemyState.Idle;
                    }
                    else
                    {
                        if (ElapsedStateTime < 0.75f)
                        {
                            // A flee lasts at most 0.75 seconds. A player on the left gives
                            // +Speed, moving it right, away from the player.
                            Velocity.X = PlayerSide == Side.Left ? Speed : -Speed;
                        }
                        else
                        {
                            return EnemyState.Idle;
                        }
                    }
                    break;
                case EnemyState.Seek:
                    if (!IsPlayerInRangeNew && !HasPlayerDamaged)
                    {
                        return EnemyState.Patrol;
                    }

                    FacePlayer();

                    // Beyond 60 pixels it chases the player. Within 60 pixels it attacks. It also
                    // attacks from farther away when a wall or drop blocks the chase, rather than
                    // walking into it.
                    if (DistanceToPlayerXY.X > 60)
                    {
                        if (IsWallInPath || IsNextBlockFalloff)
                        {
                            return EnemyState.Attack;
                        }
                        Velocity.X = (GlobalShare.LocalPlayer.Position.X < Position.X) ? -Speed * 1.2f : Speed * 1.2f;
                    }
                    else {
                        return EnemyState.Attack;
                    }
                    break;

                case EnemyState.Attack:
                    // The attack runs tell, then dash, then recover, then Flee. IsNewFrame ensures
                    // the sword cue plays once when frame 2 begins, not on every update spent on
                    // that frame.
                    if (CurrentAnimation == attackTellAnimation)
                    {
                        if (CurrentAnimation.IsNewFrame)
                        {
                            if (CurrentAnimation.CurrentFrame == 2)
                            {
                                SoundHelper.PlayPositional(SoundNames.SWORD_TELL, Position, 0.35f, 0.0f, 400.0f);
                            }
                        }
                        if (CurrentAnimation.IsFinished)
                        {
                            float recoverTime = 0.7f;

                            // ElapsedStateTime is counted from entering Attack, so the tell's own
                            // length counts toward the 0.7 seconds. A tell longer than that goes
                            // straight into the dash.
                            if (ElapsedStateTime > recoverTime)
                            {
                                SoundHelper.PlayPositional(SoundNames.WIGHT_ATTACK, Position, 0.55f, 0.1f, 400.0f);
                                SoundHelper.PlayPositional(SoundNames.SLIDE_02, Position, 0.2f, 0.2f, 400.0f);
                                PlayAnimation(attackAnimation);
                                dashForce = 6.0f;
                            }
                        }
                    }

                    if (CurrentAnimation == attackAnimation)
                    {
                        dashForce -= 0.65f;

                        if (dashForce < 0)
                        {
                            dashForce = 0;
                        }

                        if (!IsNextBlockFalloff)
                        {
                            // The dash is not applied when the next block is a drop, so it does
                            // not carry the body off a ledge.
                            Velocity.X += dashForce * ((Facing == Direction.Right) ? 1 : -1);
                        }

                        // Dust is only left while the dash still pushes and the body is on the
                        // ground.
                        if (dashForce > 0 && Math.Abs(Position.X - lastSlideFXpos) > 4 && IsOnGround)
                        {
                            lastSlideFXpos = (int)Position.X;
                            int offsetX = (int)Position.X + (Facing == Direction.Right ? 3 : -3);

                            // The effect is placed 3 pixels ahead in the facing direction, at the
                            // feet, with a small random vertical jitter.
                            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(offsetX, Position.Y + HalfHeight + welsalor.common.Utility.RandomBetween(0, 2)));
                        }

                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(attackRecoverAnimation);
                        }
                    }
                    else if (CurrentAnimation == attackRecoverAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            return EnemyState.Flee;
                        }
                    }

                    // This stops the body at a ledge ahead during every attack phase, whatever the
                    // dash added.
                    if (IsBlockFalloff(Facing))
                    {
                        Velocity.X = 0;
                    }

                    break;
            }

            // States that fall through to here, without an early return, get the base class's
            // decision.
            return base.UpdateState(elapsed);
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Idle:
                    PlayAnimation(idleAnimation);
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
                    // Both Seek and Attack set AlertTime to 5 seconds.
                    AlertTime = 5.0f;
                    break;
                case EnemyState.Attack:
                    FacePlayer();
                    AlertTime = 5.0f;
                    PlayAnimation(attackTellAnimation);
                    lastSlideFXpos = 0;
                    break;
            }
        }
    }
}
