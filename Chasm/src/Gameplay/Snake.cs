/*
 * Drives a snake that sits facing the player and, once provoked, either spits venom or slithers
 * toward the player. The attack is a chain of four animations. UpdateState steps through it by
 * checking CurrentAnimation together with ElapsedStateTime. A successful contact hit sets hitWait,
 * which holds the snake in Idle for 1.5 s. Leaving Attack sets AlertTime, and while it is positive
 * each Idle lasts only 0.5 s, so the snake acts again quickly.
 */
using System;
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Graphics;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay
{
    [Category("Catacombs")]
    public class Snake : Enemy
    {
        private Animation2D _idleAnimation,
                            _attackTellAnimation,
                            _attackTellLoopAnimation,
                            _attackAnimation,
                            _attackRecoverAnimation,
                            _walkAnimation;

        protected override SoundDescription DeathSound { get { return new SoundDescription(SoundNames.COBRA_DIE, .40f, 0.3f); } }

        protected override void LoadAnimations()
        {
            _idleAnimation = Database.GetAnimationPooled("snake_idle");
            _attackTellAnimation = Database.GetAnimationPooled("snake_attack_tell");
            _attackTellLoopAnimation = Database.GetAnimationPooled("snake_attack_tell_loop");
            _attackAnimation = Database.GetAnimationPooled("snake_attack");
            _attackRecoverAnimation = Database.GetAnimationPooled("snake_attack_recover");
            DeathAnimation = Database.GetAnimationPooled("snake_die");
            _walkAnimation = Database.GetAnimationPooled("snake_walk");
        }

        public Snake()
        {
            InitializeBody(10, 10);
            DefaultState = EnemyState.Idle;

            PatrolTimeMin = 1.5f;
            PatrolTimeMax = 3f;
            PatrolDistance = 80;
        }
        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);
            // Cleared so a reused snake does not start under a leftover hit delay.
            hitWait = 0;
        }
        public void Fire()
        {
            var target = new Vector2();
            var start = new Vector2();
            // The venom starts 21 px ahead and 7 px up, and aims 200 px ahead and 20 px up, so the
            // shot climbs slightly. Any facing other than Left or Right throws.
            switch (Facing)
            {
                case Direction.Right:
                    start = new Vector2(Position.X + 21, Position.Y - 7);
                    target = new Vector2(Position.X + 200, Position.Y - 20);
                    break;
                case Direction.Left:
                    start = new Vector2(Position.X - 21, Position.Y - 7);
                    target = new Vector2(Position.X - 200, Position.Y - 20);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            var animation = GlobalShare.World.ProjectileManager.GetProjectile(ProjectileCategory.Enemy, Database.GetAnimationPooled("snake_venom"), target, start, SpawnData.ProjectileDamage1, 40, 6, rotation: Rotation);
            animation.KillOnCollision = true;
        }
        float hitWait;
        /// <summary>
        /// Only a hit that base.HitPlayer reports as landed starts the 1.5 s wait.
        /// </summary>
        protected override bool HitPlayer(HitboxStats box, Point collisionPoint)
        {
            var value = base.HitPlayer(box, collisionPoint);
            if (value)
            {
                hitWait = 1.5f;
            }
            return value;
        }
        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:
                    FacePlayer();
                    // hitWait counts down only while idling.
                    if (hitWait > 0)
                        hitWait -= elapsed;
                    if (ElapsedStateTime > IdleTimeNext && hitWait <= 0)
                    {
                        // Once idle time and hit wait are both over, a provoked snake attacks when
                        // CanAttackNew allows and the random roll is 0. Otherwise it seeks if it
                        // has a path.
                        if ((IsPlayerInRangeNew || HasPlayerDamaged))
                        {
                            if (CanAttackNew && Utility.RandomBetween(0, 2) == 0)
                                return EnemyState.Attack;
                            if (CanPath)
                                return EnemyState.Seek;
                        }
                    }
                    break;
                case EnemyState.Attack:
                    // Sequence: the wind-up plays once, then the loop holds until 0.7 s after
                    // entering Attack. Then the strike fires and the timer resets, the recovery
                    // starts after HitTimeMax, and the snake returns to Idle when the recovery
                    // finishes. Because the 0.7 s includes the wind-up, a wind-up longer than that
                    // moves to the strike on the next tick.
                    if (CurrentAnimation == _attackTellAnimation && CurrentAnimation.IsFinished)
                    {
                        PlayAnimation(_attackTellLoopAnimation);
                    }
                    else if (CurrentAnimation == _attackTellLoopAnimation && ElapsedStateTime > .7f)
                    {
                        PlayAnimation(_attackAnimation);
                        Fire();
                        ElapsedStateTime = 0;
                    }
                    else if (CurrentAnimation == _attackAnimation && ElapsedStateTime > HitTimeMax)
                    {
                        PlayAnimation(_attackRecoverAnimation);
                    }
                    else if (CurrentAnimation == _attackRecoverAnimation && CurrentAnimation.IsFinished)
                    {
                        return EnemyState.Idle;
                    }
                    break;
                case EnemyState.Seek:
                    // The chase is dropped when there is no path, or when the player is more than
                    // twice SightDistance away horizontally and has not hurt the snake.
                    if (!CanPath || (DistanceToPlayerXY.X > SightDistance * 2 && !HasPlayerDamaged))
                    {
                        return EnemyState.Idle;
                    }
                    // Once the player is behind the snake, it stops for a short 0.5 s idle. Idle
                    // then turns it around with FacePlayer.
                    if ((Facing == Direction.Left && Position.X < GlobalShare.LocalPlayer.Position.X) ||
                        (Facing == Direction.Right && Position.X > GlobalShare.LocalPlayer.Position.X))
                    {
                        IdleTimeNext = .5f;
                        return EnemyState.Idle;
                    }
                    if (!IsStunned)
                    {
                        // A stunned snake keeps whatever velocity it already has.
                        Velocity.X = (Facing == Direction.Left ? -1 : 1) * Speed;
                    }
                    break;
            }
            return State;
        }
        protected override void EnterState()
        {
            base.EnterState();
            switch (State)
            {
                case EnemyState.Attack:
                    SoundHelper.PlayPositional(SoundNames.COBRA_ATTACK, Position, .8f, 0, 400);
                    PlayAnimation(_attackTellAnimation);
                    break;
                case EnemyState.Idle:
                    PlayAnimation(_idleAnimation);
                    // AlertTime is set to 4 on leaving Attack. While it is positive, Idle waits
                    // only 0.5 s before the next decision.
                    if (AlertTime > 0)
                    {
                        IdleTimeNext = .5f;
                    }
                    break;
                case EnemyState.Seek:
                    PlayAnimation(_walkAnimation);
                    SoundHelper.PlayPositional(SoundNames.COBRA_HISS, Position, .40f, Utility.RandomBetween(.25f, .4f), 400);
                    FacePlayer();
                    break;
            }
        }
        protected override void ExitState()
        {
            switch (State)
            {
                case EnemyState.Attack:
                    AlertTime = 4f;
                    break;
            }
            base.ExitState();
        }
    }
}
