/*
 * A small enemy that switches between Idle and Patrol. The constructor sets its stats, animations
 * and timer ranges. UpdateState returns the next state, ending each state when its timer runs out
 * and steering the patrol within range of the spawn point. EnterState resizes the body, starts the
 * animation and rolls a new random timer for whichever state is entered.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
    public class Rat : Enemy
    {
        public Rat()
            : base()
        {
            Type = EnemyType.Rat;
            // With MaxHP at 1, the rat has a single hit point.
            MaxHP = 1;
            ATT = 2;
            DEF = 0;
            Speed = 1.25f;

            InitializeBody(10, 10);
            DefaultState = EnemyState.Idle;
            XP = 3;
            MaxGoldDrop = 1;

            IdleTimeMin = 0.3f;
            IdleTimeMax = 1.5f;
            IdleAnimation = Database.GetAnimation("rat_idle");

            PatrolTimeMin = 0.5f;
            PatrolTimeMax = 2.5f;
            PatrolAnimation = Database.GetAnimation("rat_run");

            DeathAnimation = Database.GetAnimation("rat_die");
        }

        public override void Initialize(EnemyInfo info)
        {
            //Starting size when idling.
            ChangeBodySize(10, 10);

            base.Initialize(info);
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:
                    // A timer of zero or less never ends Idle; EnterState sets the timer to a
                    // value between 0.3 and 1.5.
                    if (IdleTimeNext > 0 && ElapsedStateTime >= IdleTimeNext)
                    {
                        // The rat only turns around before patrolling when the roll is 0;
                        // otherwise it keeps its last facing.
                        if (Utility.RandomBetween(0, 4) == 0)
                            Facing = Facing == Direction.Right ? Direction.Left : Direction.Right;
                        
                        return EnemyState.Patrol;
                    }
                    break;
                case EnemyState.Patrol:
                    // Patrol ends on its timer before any movement is applied in this frame.
                    if (PatrolTimeNext > 0 && ElapsedStateTime >= PatrolTimeNext)
                        return EnemyState.Idle;

                    Vector2 dir = Vector2.Zero;
                    // The end point is the spawn X plus or minus PatrolDistance. With a spawn X of
                    // 100 and a distance of 40, the rat turns at 140 going right and at 60 going
                    // left.
                    Vector2 patrolEnd = new Vector2(Facing == Direction.Right ? (SpawnPosition.X + PatrolDistance) : (SpawnPosition.X - PatrolDistance), Position.Y);

                    //It triggers right away if the spawn position is outside the range.
                    if (Facing == Direction.Right)
                    {
                        // A PatrolDistance of zero or less removes the range limit, but walls, the
                        // map edge and drop-offs still turn the rat.
                        if ((PatrolDistance > 0 && Position.X >= patrolEnd.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                            Facing = Direction.Left;
                        else
                            dir.X = 1.0f;
                    }
                    else
                    {
                        if ((PatrolDistance > 0 && Position.X <= patrolEnd.X) || IsWallInPath || IsOnEdgeOfMap  || IsNextBlockFalloff)
                            Facing = Direction.Right;
                        else
                            dir.X = -1.0f;
                    }

                    // On the frame the rat turns, dir stays zero, so it stops for one frame before
                    // moving the other way.
                    Velocity.X = dir.X * Speed;
                    break;
            }

            return State;
        }

        protected override void EnterState()
        {
            switch (State)
            {
                case EnemyState.Idle:
                    ChangeBodySize(10, 10);
                    PlayAnimation(IdleAnimation);
                    IdleTimeNext = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);
                    break;
                case EnemyState.Patrol:
                    // The running body is wider and flatter (12x7) than the idle body (10x10), and
                    // the dead body keeps that size.
                    ChangeBodySize(12, 7);
                    PlayAnimation(PatrolAnimation);
                    PatrolTimeNext = Utility.RandomBetween(PatrolTimeMin, PatrolTimeMax);
                    break;
                case EnemyState.Dead:
                    ChangeBodySize(12, 7);
                    PlayAnimation(DeathAnimation);
                    break;
            }
        }
    }
}
