/*
 * A patrolling rat enemy, driven by a state machine in which UpdateState picks the next state each
 * update and EnterState and ExitState set up and tear down animation, gravity and sound for each
 * state. It walks back and forth around its spawn point. When it sees the player, or has already
 * damaged them, it hops, pauses, then lunges at double speed. Any hit, or a successful player
 * contact check after a second in one state, sends it into a short knockback arc away from the
 * player, and then it idles before patrolling again.
 */
using System;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Debug;
using welsalor.common;

namespace Chasm.Gameplay
{
    [Category("Mines")]
    public class DireRat : Enemy
    {
        protected Animation2D NewIdleAnimation, NewPatrolAnimation, NewHitAnbimation;
        const float knockbackTime = 0.2f;
        const float alertHopTime = 0.06f;
        private bool knockBackRight;
        private Vector2 targetPosition;
        private bool doneHop;

        /// <summary>
        /// Uses a 16 by 10 body and starts in Patrol; IdleTimeMin equals IdleTimeMax, so ordinary
        /// idles always last 0.3 seconds, and patrols turn around 64 pixels either side of the
        /// spawn point.
        /// </summary>
        public DireRat()
        {
            InitializeBody(16, 10);
            DefaultState = EnemyState.Patrol;
            IdleTimeMin = 0.3f;
            IdleTimeMax = 0.3f;
            PatrolDistance = 64;

        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();
            NewIdleAnimation = Database.GetAnimationPooled("direrat_idle");
            NewPatrolAnimation = Database.GetAnimationPooled("direrat_walk");
            DeathAnimation = Database.GetAnimationPooled("direrat_die");
            NewHitAnbimation = Database.GetAnimationPooled("direrat_hit");
        }

        protected override void PostHitFX()
        {
            base.PostHitFX();
            // Skipping the change while already knocked back keeps repeated hits from restarting
            // the knockback timer and recomputing its direction.
            if (IsAlive && State != EnemyState.KnockedBack)
            {
                this.ChangeState(EnemyState.KnockedBack);
            }
        }

        protected override bool CheckForPlayerHits()
        {
            bool output = base.CheckForPlayerHits();
            // The one-second ElapsedStateTime guard stops a fresh state, such as Idle right after
            // a knockback, from being knocked back again at once by the same contact.
            if (IsAlive && State != EnemyState.KnockedBack && ElapsedStateTime > 1)
            {
                if (output)
                {
                    this.StunTime = 0;
                    this.ChangeState(EnemyState.KnockedBack);
                }
            }
            return output;
        }
       
        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:
                    // The IdleTimeNext > 0 guard keeps an unset timer from ending Idle on its
                    // first update.
                    if (IdleTimeNext > 0 && ElapsedStateTime >= IdleTimeNext) return EnemyState.Patrol;
                    break;

                case EnemyState.Patrol:
                    if (this.HasPlayerDamaged && this.CanPath) return EnemyState.Attack;
                    // PATROL
                    int distance = PatrolDistance;

                    // Attacks only start from the ground, facing the player and more than 16
                    // pixels away, so the lunge always has room to travel.
                    if (IsPlayerInRange && IsPlayerInSight && this.IsOnGround && this.CanPath && this.IsFacingPlayer && (Vector2.Distance(Position, GlobalShare.LocalPlayer.Position) > 16))
                    {
                        return EnemyState.Attack;
                    }

                    Vector2 newVelocity = new Vector2();
                    // The turn point is measured from the spawn, not the current position; with
                    // spawn X 200 the rat turns left at X 264 or more and right again at X 136 or
                    // less.
                    targetPosition = new Vector2(this.Facing == Direction.Right ? this.SpawnPosition.X + distance : this.SpawnPosition.X - distance, this.Position.Y);
                    if (this.Facing == Direction.Right)
                    {
                        // Walls, map edges and drops also turn the rat, and these still apply when
                        // PatrolDistance is zero or less and the range check is skipped.
                        if ((distance > 0 && this.Position.X >= targetPosition.X) || (this.IsWallInPath || this.IsOnEdgeOfMap || this.IsNextBlockFalloff))
                        {
                            Facing = Direction.Left;
                        }
                        else
                        {
                            newVelocity.X = 1;
                        }
                    }
                    else
                    {
                        if ((distance > 0 && this.Position.X <= targetPosition.X) || (this.IsWallInPath || this.IsOnEdgeOfMap || IsNextBlockFalloff))
                        {
                            Facing = Direction.Right;
                        }
                        else
                        {
                            newVelocity.X = -1;
                        }
                    }
                    
                    // On a turning update newVelocity stays zero, so the rat pauses one update
                    // before walking the new way.
                    this.Velocity.X = newVelocity.X * this.Speed;
                    break;
                case EnemyState.Attack:

                    // A drop, wall or lost path cancels the lunge at any point and returns to
                    // patrol.
                    if (this.IsNextBlockFalloff || this.IsWallInPath || !CanPath)
                    {
                        return EnemyState.Patrol;
                    }

                    // EnterState turned gravity off, so for the first 0.06 seconds Velocity.Y of
                    // -1 lifts the rat in a small alert hop.
                    if (ElapsedStateTime < alertHopTime)
                    {
                        // hop
                        Velocity.Y = -1;
                    }
                    else if (ElapsedStateTime > 0.45f)
                    {
                        // jump foward
                        bool toNear = false;
                        if (Facing == Direction.Right && Position.X > GlobalShare.LocalPlayer.PositionF.X)
                        {
                            toNear = true;
                        }
                        else if (Facing == Direction.Left && Position.X < GlobalShare.LocalPlayer.PositionF.X)
                        {
                            toNear = true;
                        }

                        // toNear means the rat has already passed the player in its facing
                        // direction; once it is 40 or more pixels past, it gives up and idles, and
                        // that idle lasts 0.5 seconds.
                        if (toNear && Math.Abs(GlobalShare.LocalPlayer.Position.X - this.Position.X) >= 40)
                        {
                            return EnemyState.Idle; // fall back
                        }
                        Velocity.X = ((Facing == Direction.Left ? -1 : 1) * (this.Speed * 2));
                    }
                    else if (!doneHop)
                    {
                        doneHop = true;
                        IgnoreGravity = false;
                        PlayAnimation(NewPatrolAnimation);
                        NewPatrolAnimation.PlaybackSpeed = 0.6f;
                    }
                    break;

                case EnemyState.KnockedBack:
                    // Knockback lasts 0.2 seconds: it rises at -1 for the first 0.1 seconds, then
                    // holds Velocity.Y at 0 because gravity stays off until ExitState.
                    if (ElapsedStateTime > knockbackTime)
                    {
                        return EnemyState.Idle;
                    }

                    bool halfTime = ElapsedStateTime > knockbackTime / 2f;
                    // Horizontal push is skipped when the velocity would carry the rat off a drop.
                    if (!IsNextBlockFalloffVelocity)
                    {
                        Velocity.X = (knockBackRight) ? 1.5f : -1.5f;
                    }
                    Velocity.Y = (!halfTime) ? -1 : 0;
                    break;
            }
            return State;
        }

        // called after UpdateState if the current state does not equal the new state
        protected override void EnterState()
        {
            base.EnterState();
            switch (State)
            {
                case EnemyState.Idle:
                    IgnoreGravity = false;
                    this.PlayAnimation(NewIdleAnimation);
                    if (LastState == EnemyState.Attack)
                    {
                        // A fixed 0.5 second idle after an attack gives the player an opening
                        // before the next patrol.
                        IdleTimeNext = 0.5f;
                    }
                    else
                    {
                        IdleTimeNext = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);
                    }
                    break;

                case EnemyState.Patrol:
                    this.PlayAnimation(NewPatrolAnimation);
                    PatrolTimeNext = Utility.RandomBetween(PatrolTimeMin, PatrolTimeMax);
                    // Attack slows this animation to 0.6, so Patrol has to put it back to normal
                    // speed.
                    NewPatrolAnimation.PlaybackSpeed = 1f;
                    break;

                case EnemyState.Attack:
                    // Pitch is random between -0.1 and 0.2.
                    SoundHelper.PlayPositional(SoundNames.DIRERAT_SQUEAK, Position, 0.6f, Utility.RandomBetween(-0.1f, 0.2f), 400);
                    PlayAnimation(NewIdleAnimation);
                    IgnoreGravity = true;
                    doneHop = false;
                    // Gravity is off for the hop, and doneHop is cleared so the gravity restore
                    // and the wind-up animation run again for this attack.
                    FacePlayer();
                    break;

                case EnemyState.Dead: SoundHelper.PlayPositional(SoundNames.DIRERAT_DIE, Position, 0.8f, 0.3f, 400);
                    break;

                case EnemyState.KnockedBack:
                    IgnoreGravity = true;
                    // The direction is chosen once on entry: the rat is pushed right when the
                    // player is to its left.
                    knockBackRight = GlobalShare.LocalPlayer.Position.X < Position.X;
                    PlayAnimation(NewHitAnbimation);
                    break;
                
                case EnemyState.Seek:

                    break;
            }
        }

        protected override void ExitState()
        {
            // KnockedBack and Attack both turn gravity off on entry, so leaving either turns it
            // back on.
            switch (State)
            {
                case EnemyState.KnockedBack:
                    IgnoreGravity = false;
                    break;

                case EnemyState.Attack:
                    IgnoreGravity = false;
                    break;
            }
        }
        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            base.DrawDebug(spriteBatch);
        }
    }
}
