/*
 * Controls an armored lancer that patrols around its spawn point, blocks projectiles, closes in on
 * the player, and attacks with either a forward dash or an upward thrust before backing off.
 * UpdateState forms a loop: Patrol pauses in Idle at each end, and a player who is spotted or has
 * caused damage leads to Seek or Attack. Seek becomes Attack within 70 units or when blocked,
 * finished attacks lead to Flee, and Flee ends in Idle, which picks the next move. Hit turns
 * projectiles into entering or staying in Block, and EnterState sets each state's animation,
 * sounds and timers.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
    [welsalor.common.Debug.Category("Keep")]
    public class UndeadLancer : Enemy
    {
        protected Animation2D idleAnimation;
        protected Animation2D walkAnimation;
        protected Animation2D strafeAnimation;
        protected Animation2D attackTellAnimation;
        protected Animation2D attackAnimation;
        protected Animation2D attackRecoverAnimation;
        protected Animation2D attackUpAnimation;
        protected Animation2D attackUpRecoverAnimation;
        protected Animation2D blockAnimation;
        /// <summary>
        /// lastSlideFXpos is the X where the last slide effect was spawned. dashForce is the extra
        /// horizontal push of the forward dash and decays each update.
        /// </summary>
        private int lastSlideFXpos;
        private float dashForce;

        protected override SoundDescription DeathSound
        {
            get { return new SoundDescription(SoundNames.UNDEAD_ARMY_DIE, 0.6f); }
        }

        public UndeadLancer()
            : base()
        {
            // The body is 10 by 20, the sight range is 150 across by 60 high, and PatrolDistance
            // 32 sets how far from the spawn X each patrol leg goes.
            InitializeBody(10, 20);
            DefaultState = EnemyState.Patrol;
            BloodType = BloodType.None;
            IdleTimeMin = 1f;
            IdleTimeMax = 2f;
            PatrolDistance = 32;
            SightRange = new Vector2(150, 60);
        }

        protected override void LoadAnimations()
        {
            idleAnimation = Database.GetAnimationPooled("undeadlancer_idle");
            DeathAnimation = Database.GetAnimationPooled("undeadlancer_die");
            attackAnimation = Database.GetAnimationPooled("undeadlancer_attack");
            attackRecoverAnimation = Database.GetAnimationPooled("undeadlancer_attack_recover");
            attackTellAnimation = Database.GetAnimationPooled("undeadlancer_attack_tell");
            attackUpAnimation = Database.GetAnimationPooled("undeadlancer_attackup");
            attackUpRecoverAnimation = Database.GetAnimationPooled("undeadlancer_attackup_recover");
            walkAnimation = Database.GetAnimationPooled("undeadlancer_walk");
            strafeAnimation = Database.GetAnimationPooled("undeadlancer_strafe");
            blockAnimation = Database.GetAnimationPooled("undeadlancer_block");
        }

        public override bool Hit(DamageInfo info)
        {
            // Projectile hits on a live lancer set HasPlayerDamaged. They are then ignored while
            // blocking, or turned into a block from Flee, Seek or Idle; in any other state they
            // reach base.Hit like every other hit.
            if (IsAlive)
            {
                if (info.Sender is Projectile)
                {
                    HasPlayerDamaged = true;
                    if (State == EnemyState.Block)
                        return false;
                    else if (State == EnemyState.Flee || State == EnemyState.Seek || State == EnemyState.Idle)
                    {
                        ChangeState(EnemyState.Block);
                        return false;
                    }
                }
            }
            return base.Hit(info);
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:
                    // Idle has two roles. After Patrol it is the pause at a patrol end; otherwise
                    // it is the decision point after combat moves.
                    if (LastState == EnemyState.Patrol)
                    {
                        // At a patrol end, a player who is spotted or has caused damage triggers
                        // an attack if CanAttack allows it, else a chase. Otherwise, once
                        // IdleTimeNext has passed, the lancer turns around and patrols the other
                        // way.
                        if (IsPlayerInRangeNew || HasPlayerDamaged)
                        {
                            if (CanAttack)
                                return EnemyState.Attack;
                            return EnemyState.Seek;
                        }
                        else if (ElapsedStateTime >= IdleTimeNext)
                        {
                            Facing = (Facing == Direction.Left) ? Direction.Right : Direction.Left;
                            return EnemyState.Patrol;
                        }
                    }
                    else
                    {
                        // In combat, losing the player sends it back to patrol, and an allowed
                        // attack takes priority over moving.
                        if (!IsPlayerInRangeNew)
                            return EnemyState.Patrol;
                        else if (CanAttack)
                            return EnemyState.Attack;

                        // When the player is within 40 units horizontally, it backs away, but only
                        // if the side away from the player has no wall and no drop.
                        if (DistanceToPlayerXY.X < 40f)
                        {
                            if (!CheckForWallInPath((PlayerSide == Side.Left ? Direction.Right : Direction.Left)))
                            {
                                if (!IsBlockFalloff((PlayerSide == Side.Left ? Direction.Right : Direction.Left)))
                                {
                                    return EnemyState.Flee;
                                }
                            }
                        }
                        // CanAttackNew or a horizontal gap over 64 starts a chase; otherwise it
                        // stays idle.
                        if (CanAttackNew || DistanceToPlayerXY.X > 64f)
                            return EnemyState.Seek;
                    }
                    break;
                case EnemyState.Patrol:
                    // if target is seen, seek target
                    if (IsPlayerInRangeNew || HasPlayerDamaged)
                        return EnemyState.Seek;

                    // handle patrol
                    Vector2 moveTarget = new Vector2();
                    // The turnaround point is PatrolDistance from the spawn X in the facing
                    // direction. With spawn X 100 and distance 32, it walks right until X ≥ 132,
                    // pauses, then walks left until X ≤ 68.
                    Vector2 patrolTo = new Vector2((Facing == Direction.Right) ? SpawnPosition.X + PatrolDistance : SpawnPosition.X - PatrolDistance, Position.Y);
                    if (Facing == Direction.Right)
                    {
                        // By operator precedence, the distance test applies only when
                        // PatrolDistance is positive, while walls, map edges and drops end the
                        // walk in any case.
                        if (PatrolDistance > 0 && Position.X >= patrolTo.X || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                            return EnemyState.Idle;
                        else
                            moveTarget.X = 1f;
                    }
                    else
                    {
                        if (PatrolDistance > 0 && Position.X <= patrolTo.X || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                            return EnemyState.Idle;
                        else
                            moveTarget.X = -1f;
                    }
                    Velocity.X = moveTarget.X * Speed;
                    break;
                case EnemyState.Flee:
                    // Flee faces the player and steps away at Speed for at most 0.75 of state
                    // time. It attacks as soon as CanAttack allows and stops at a drop or wall
                    // behind it.
                    FacePlayer();
                    
                    if (CanAttack)
                        return EnemyState.Attack;
                    else if (IsBlockFalloff(Facing == Direction.Left ? Direction.Right : Direction.Left) || CheckForWallInPath((PlayerSide == Side.Left ? Direction.Right : Direction.Left)))
                    {
                        return EnemyState.Idle;
                    }

                    if (ElapsedStateTime < 0.75f)
                    {
                        Velocity.X = (PlayerSide == Side.Left ? Speed : -Speed);
                    }
                    else
                        return EnemyState.Idle;
                    break;
                case EnemyState.Seek:
                    // A chase continues while the player is in range or has caused damage. Beyond
                    // 70 units the lancer closes at 1.2 × Speed; within 70 units, or when a wall
                    // or drop blocks the way, it attacks.
                    if (!IsPlayerInRangeNew && !HasPlayerDamaged)
                        return EnemyState.Patrol;
                    FacePlayer();
                    if (DistanceToPlayerXY.X > 70f)
                    {
                        if (IsWallInPath || IsNextBlockFalloff)
                            return EnemyState.Attack;
                        Velocity.X = GlobalShare.LocalPlayer.Position.X < Position.X ? -Speed * 1.2f : Speed * 1.2f;
                    }
                    else
                    {
                        return EnemyState.Attack;
                    }
                    break;
                case EnemyState.Attack:
                    if (CurrentAnimation == attackTellAnimation)
                    {
                        // The tell plays a sound on the first update of frame 2 and commits to a
                        // strike once 0.5 of state time has passed.
                        if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 2)
                            SoundHelper.PlayPositional(SoundNames.SWORD_TELL, Position, 0.35f);
                        if (ElapsedStateTime > 0.5f)
                        {
                            SoundHelper.PlayPositional(SoundNames.UNDEAD_LANCER_ATTACK, Position, 0.6f, 0.2f);
                            SoundHelper.PlayPositional(SoundNames.SWING, Position, 0.7f, 0.2f);
                            SoundHelper.PlayPositional(SoundNames.SLIDE_02, Position, 0.2f, 0.2f);
                            // With the player within 32 units across and a Y more than 8 less than
                            // its own, it thrusts upward. Otherwise it dashes forward with
                            // dashForce 8 and raises dust at GroundPosition.
                            if (DistanceToPlayerXY.X < 32 && GlobalShare.LocalPlayer.Position.Y < Position.Y - 8)
                            {
                                PlayAnimation(attackUpAnimation);
                            }
                            else
                            {
                                PlayAnimation(attackAnimation);
                                dashForce = 8f;
                                GlobalShare.World.ParticleManager.AddAnimatedDustEffect(GroundPosition);
                            }
                        }
                    }
                    if (CurrentAnimation == attackAnimation)
                    {
                        // dashForce drops by 0.75 per update and is clamped at 0, so from 8 it
                        // adds 7.25, 6.5, … 0.5 to Velocity.X over ten updates. The push is
                        // skipped while the next block is a drop.
                        dashForce -= 0.75f;
                        if (dashForce < 0)
                            dashForce = 0;
                        if (!IsNextBlockFalloff)
                            Velocity.X += dashForce * (Facing == Direction.Right ? 1 : -1);

                        // fx
                        if (dashForce > 0f && Math.Abs(Position.X - lastSlideFXpos) > 4f && IsOnGround)
                        {
                            // Slide effects spawn only on the ground while the dash still pushes,
                            // each after more than 4 units of travel. EnterState resets
                            // lastSlideFXpos to 0, so the first effect appears at once unless X is
                            // within 4 of 0.
                            lastSlideFXpos = (int)Position.X;
                            int wind = (int)Position.X + (Facing == Direction.Left ? -3 : 3);
                            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(wind, Position.Y + HalfHeight + Utility.RandomBetween(0, 2)));
                        }

                        // ElapsedStateTime includes the 0.5 tell, so each strike runs for about
                        // 0.4 before its recover animation.
                        if (ElapsedStateTime > 0.9f)
                        {
                            PlayAnimation(attackRecoverAnimation);
                        }
                    }
                    else if (CurrentAnimation == attackUpAnimation)
                    {
                        if (ElapsedStateTime > 0.9f)
                        {
                            PlayAnimation(attackUpRecoverAnimation);
                        }
                    }
                    else
                    {
                        // Once a recover animation finishes, the lancer moves to Flee.
                        if (CurrentAnimation == attackRecoverAnimation || CurrentAnimation == attackUpRecoverAnimation)
                            if (CurrentAnimation.IsFinished)
                                return EnemyState.Flee;
                    }

                    // In every attack phase, horizontal velocity is zeroed when the ground ends
                    // ahead in the facing direction.
                    if (IsBlockFalloff(Facing))
                        Velocity.X = 0f;
                    break;
                case EnemyState.Block:
                    if (CurrentAnimation.IsFinished)
                        return EnemyState.Idle;
                    break;
                default:
                    // States not handled here, and handled states that return nothing, both end
                    // with the base UpdateState result.
                    return base.UpdateState(elapsed);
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
                    // IdleTimeNext, which sets the length of the patrol-end pause, is set here to
                    // AttackCooldownMax.
                    IdleTimeNext = AttackCooldownMax;
                    break;
                case EnemyState.Block:
                    SoundHelper.PlayPositional(SoundNames.BLOCK_METAL, Position, 0.4f, 0.3f);
                    SoundHelper.PlayPositional(SoundNames.BLOCK_DULL, Position, 0.4f, 0.1f);
                    PlayAnimation(blockAnimation);
                    break;
                case EnemyState.Patrol:
                    PlayAnimation(walkAnimation);
                    break;
                case EnemyState.Flee:
                    PlayAnimation(strafeAnimation);
                    break;
                case EnemyState.Seek:
                    PlayAnimation(walkAnimation);
                    // Seek and Attack both set AlertTime to 5 on entry.
                    AlertTime = 5f;
                    break;
                case EnemyState.Attack:
                    FacePlayer();
                    AlertTime = 5f;
                    PlayAnimation(attackTellAnimation);
                    lastSlideFXpos = 0;
                    break;
                case EnemyState.Attack2:
                case EnemyState.Attack3:
                case EnemyState.Attack4:
                case EnemyState.Defend:
                default:
                    break;
            }
        }
    }
}
