/*
 * A sword enemy that patrols near its spawn point, chases the player, dashes forward after a short
 * tell, backs off afterward, and sometimes blocks hits. The constructor sets patrol and sight
 * tuning, and LoadAnimations fills the animation fields. EnterState picks the animation and timers
 * for each state, and UpdateState chooses transitions each update before passing control to
 * base.UpdateState. PreHitCheck can force the Block state, and Block returns to LastState once its
 * hit, hold and transition animations have played. dashForce and lastSlideFXpos are set on
 * entering Attack and consumed by the Attack case.
 */
using System;
using welsalor.common;
using Chasm.Gameplay;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace  Chasm.Gameplay
{
    [welsalor.common.Debug.Category("Keep")]
    public class UndeadSwordsman : Enemy
    {
        protected Animation2D idleAnimation;
        protected Animation2D walkAnimation;
        protected Animation2D strafeAnimation;
        protected Animation2D attackTellAnimation;
        protected Animation2D attackAnimation;
        protected Animation2D attackRecoverAnimation;
        protected Animation2D blockAnimation;
        protected Animation2D blockHitAnimation;
        protected Animation2D blockTransitionAnimation;

        /// <summary>
        /// X position where the last slide dust appeared. It is reset to 0 when Attack starts, so
        /// the first dash update far from X 0 spawns dust.
        /// </summary>
        private int lastSlideFXpos;
        /// <summary>
        /// Push added to Velocity.X on each attack update. It is set to 7 and the same update takes
        /// off 0.8, so the pushes run 6.2, 5.4, … 0.6 and then stop at 0.
        /// </summary>
        private float dashForce;

        protected override SoundDescription DeathSound
        {
            get
            {
                return new SoundDescription(SoundNames.UNDEAD_ARMY_DIE, 0.6f);
            }
        }

        /// <summary>
        /// Starts in Patrol. It walks 32 pixels either side of spawn and sees 150 pixels across and
        /// 60 up or down.
        /// </summary>
        public UndeadSwordsman()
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
            idleAnimation = Database.GetAnimationPooled("undeadswordsman_idle");
            DeathAnimation = Database.GetAnimationPooled("undeadswordsman_die");
            attackAnimation = Database.GetAnimationPooled("undeadswordsman_attack");
            attackTellAnimation = Database.GetAnimationPooled("undeadswordsman_attack_tell");
            attackRecoverAnimation = Database.GetAnimationPooled("undeadswordsman_attack_recover");

            walkAnimation = Database.GetAnimationPooled("undeadswordsman_walk");
            strafeAnimation = Database.GetAnimationPooled("undeadswordsman_strafe");

            blockAnimation = Database.GetAnimationPooled("undeadswordsman_block");
            blockTransitionAnimation = Database.GetAnimationPooled("undeadswordsman_block_transition");
            blockHitAnimation = Database.GetAnimationPooled("undeadswordsman_block_hit");
        }

        /// <summary>
        /// Getter with side effects. It marks the player as having attacked, so Idle and Patrol
        /// will react. It refuses the hit while blocking. In Flee, Seek or Attack it switches to
        /// Block and refuses the hit when RandomBetween(0, 3) yields 0. Otherwise the result is
        /// !IgnoreCollisions.
        /// </summary>
        protected override bool PreHitCheck
        {
            get
            {
                HasPlayerDamaged = true;

                if (State == EnemyState.Block)
                    return false;

                if (State == EnemyState.Flee ||
                    State == EnemyState.Seek ||
                    State == EnemyState.Attack)
                {
                    if (Utility.RandomBetween(0, 3) == 0)
                    {
                        ChangeState(EnemyState.Block);
                        return false;
                    }
                }

                return !IgnoreCollisions;
            }
        }

        /// <summary>
        /// Each case either returns the next state or breaks, and then base.UpdateState gets the
        /// last word.
        /// </summary>
        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:
                    // After a patrol leg the enemy reacts to the player or, once IdleTimeNext has
                    // passed, turns around and walks back. After combat it re-evaluates its
                    // distance to the player instead.
                    if (LastState == EnemyState.Patrol)
                    {
                        if (IsPlayerInRangeNew || HasPlayerDamaged)
                        {
                            if (CanAttack)
                            {
                                return EnemyState.Attack;
                            }
                            return EnemyState.Seek;
                        }

                        if (ElapsedStateTime >= IdleTimeNext)
                        {
                            Facing = Facing == Direction.Left ? Direction.Right : Direction.Left;
                            return EnemyState.Patrol;
                        }
                    }
                    else
                    {

                        if (!IsPlayerInRangeNew)
                            return EnemyState.Patrol;
                        if (CanAttack)
                        {


                            return EnemyState.Attack;
                        }
                       
                        // Backs off only when within 40 pixels and there is no wall or drop on the
                        // side away from the player. Between 40 and 64 pixels without CanAttackNew
                        // it stays Idle.
                        if (DistanceToPlayerXY.X < (40))
                        {
                            if (!CheckForWallInPath(PlayerSide == Side.Left ? Direction.Right : Direction.Left))
                            {
                                if (!IsBlockFalloff(PlayerSide == Side.Left ? Direction.Right : Direction.Left))
                                    return EnemyState.Flee;
                            }
                        }
                        if (CanAttackNew || DistanceToPlayerXY.X > 64)
                            return EnemyState.Seek;

                    }
                    break;

                // Walks toward a point PatrolDistance from spawn in the facing direction and stops
                // at it or at a wall, map edge or drop. For example, spawn X 100 facing right
                // stops at X 132, then Idle turns it to walk to 68. A PatrolDistance of 0 turns
                // off only the point check.
                case EnemyState.Patrol:
                        
                    if (IsPlayerInRangeNew || HasPlayerDamaged)
                        return EnemyState.Seek;

                    Vector2 dir = new Vector2();
                    Vector2 toPoint = new Vector2((Facing == Direction.Right) ? SpawnPosition.X + PatrolDistance : SpawnPosition.X - PatrolDistance, Position.Y);

                    if (Facing == Direction.Right)
                    {
                        if ((PatrolDistance > 0 && Position.X >= toPoint.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                        {
                            return EnemyState.Idle;
                        }

                        dir.X = 1;
                    }
                    else
                    {
                        if ((PatrolDistance > 0 && Position.X <= toPoint.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                        {
                            return EnemyState.Idle;
                        }

                        dir.X = -1;
                    }

                    Velocity.X = dir.X * (Speed * (0.8F));
                    break;

                // Keeps facing the player while moving away at full Speed for at most one second.
                // It attacks if it can and stops at a wall or drop behind it.
                case EnemyState.Flee:

                    FacePlayer();
                    


                    if (CanAttack)
                        return EnemyState.Attack;
                    if (IsBlockFalloff(Facing == Direction.Left ? Direction.Right : Direction.Left)
                        || CheckForWallInPath(PlayerSide == Side.Left ? Direction.Right : Direction.Left))
                        return EnemyState.Idle;
                    if (ElapsedStateTime < 1.0f)
                    {
                        Velocity.X = (PlayerSide == Side.Left) ? Speed : -Speed;
                    }
                    else
                    {
                        return EnemyState.Idle;
                    }
                    break;

                // Closes in at 1.2 times Speed until within 60 pixels. A blocked path triggers the
                // attack early rather than leaving the enemy stuck.
                case EnemyState.Seek:

                    if (IsPlayerInRangeNew != true && HasPlayerDamaged != true)
                        return EnemyState.Patrol;

                    FacePlayer();
                   

                    if (DistanceToPlayerXY.X > (60))
                    {
                        if (IsWallInPath||IsNextBlockFalloff)
                        {
                            return EnemyState.Attack;
                        }

                        Velocity.X = (GlobalShare.LocalPlayer.Position.X < Position.X) ? -Speed * 1.2f : Speed * 1.2f;
                    }
                    else
                    {
                        return EnemyState.Attack;
                    }
                    break;

                 case EnemyState.Attack:
                    // The tell sound plays once, on the update frame 2 begins. The dash starts
                    // after 0.5 seconds of state time, whatever the tell animation's length.
                    if (CurrentAnimation == attackTellAnimation)
                    {
                        if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 2)
                        {
                            SoundHelper.PlayPositional(SoundNames.SWORD_TELL, Position, 0.35f, 0.0f);
                        }

                        float attackDelay = 0.5f;

                        if (ElapsedStateTime > attackDelay)
                        {
                            SoundHelper.PlayPositional(SoundNames.UNDEAD_SWORDSMAN_ATTACK, Position, 0.6f, 0.1f);
                            SoundHelper.PlayPositional(SoundNames.SWING, Position, 0.8f, 0.2f);
                            SoundHelper.PlayPositional(SoundNames.SLIDE_02, Position, 0.2f, 0.2f);
                            PlayAnimation(attackAnimation, false);
                            dashForce = 7;
                        }
                    }
                    if (CurrentAnimation == attackAnimation)
                    {
                        dashForce -= 0.8f;
                        if (dashForce < 0)
                            dashForce = 0;
                        // No dash push is added when the next block is a drop.
                        if (!IsNextBlockFalloff)
                            Velocity.X += dashForce * (Facing == Direction.Right ? 1 : -1);

                        // Dust appears only while still dashing and on the ground, and only after
                        // moving more than 4 pixels since the last puff. It is placed 3 pixels
                        // ahead at foot height.
                        if (dashForce > 0 && Math.Abs(Position.X - lastSlideFXpos) > 4 && IsOnGround)
                        {
                            lastSlideFXpos = (int)Position.X;
                            int fromEdge = (int)Position.X + (Facing == Direction.Left ? -3 : 3);
                            GlobalShare.World.AnimatedEffectManager.Add(
                                AnimatedEffectType.Wallslide,
                                new Vector2(fromEdge, Position.Y + HalfHeight + Utility.RandomBetween(0, 2)));

                        }

                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(attackRecoverAnimation, false);
                        }
                    }
                    else
                    {
                        if (CurrentAnimation == attackRecoverAnimation)
                        {
                          
                            
                                // After recovering the enemy retreats.
                                if (CurrentAnimation.IsFinished)
                                    return EnemyState.Flee;
                            
                        }
                    }

                    // Also stops all horizontal movement when the facing side is a drop, whatever
                    // the attack phase.
                    if (IsBlockFalloff(Facing))
                        Velocity.X = 0;
                    break;

                // Steps through hit, hold and transition animations. The 0.3 second hold counts
                // from entering Block, so it includes the hit animation. When the transition ends
                // the enemy resumes the state it was in before blocking.
                case EnemyState.Block:
                    if (CurrentAnimation == blockHitAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(blockAnimation, false);
                        }
                    }
                    else
                    {
                        if (CurrentAnimation == blockAnimation)
                        {
                            if (ElapsedStateTime > 0.3f)
                            {
                                PlayAnimation(blockTransitionAnimation, true);
                            }
                        }
                        else
                        {
                            if (CurrentAnimation == blockTransitionAnimation)
                            {
                                if (CurrentAnimation.IsFinished)
                                {
                                    return LastState;
                                }
                            }
                        }
                    }
                    break;
            }
            return base.UpdateState(elapsed);
        }

        /// <summary>
        /// Starts the animation for the new state and sets its timers.
        /// </summary>
        protected override void EnterState()
        {
            base.EnterState();
            switch (State)
            {
                case EnemyState.Idle:
                    PlayAnimation(idleAnimation, false);
                    // The idle wait before the next patrol leg comes from AttackCooldownMax.
                    IdleTimeNext = AttackCooldownMax;
                    break;
                case EnemyState.Block:
                    SoundHelper.PlayPositional(SoundNames.BLOCK_METAL, Position, 0.4f, 0.0f);
                    SoundHelper.PlayPositional(SoundNames.BLOCK_DULL, Position, 0.5f, 0.1f);

                    PlayAnimation(blockHitAnimation, false);
                    break;
                case EnemyState.Patrol:
                    PlayAnimation(walkAnimation, false);
                    break;
                case EnemyState.Flee:
                    PlayAnimation(strafeAnimation, false);
                    break;
                case EnemyState.Seek:
                    PlayAnimation(walkAnimation, false);
                    AlertTime = 5;  
                    break;
                case EnemyState.Attack:
                    // Turns toward the player once, at the start, so the tell and the dash are
                    // aimed at where the player was when the attack began.
                    FacePlayer();
                    AlertTime = 5;
                    PlayAnimation(attackTellAnimation, false);
                    lastSlideFXpos = 0;
                    break;
            }
        }

    }
}
