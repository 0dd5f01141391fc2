/*
 * A hopping slime enemy whose UpdateState and EnterState run idle, jump, ranged attack and
 * knockback states. From Idle it hops in arcs toward the player when alerted, or back toward its
 * spawn when more than 16 pixels away. When it can see the player, it can attack and nextFireTime
 * has run out, it charges and fires a fan of five projectiles while rising and hovering. Jump,
 * Attack and KnockedBack all build their vertical motion in jumpVelocityY, which each state's
 * entry resets. Gravity is switched off for the rising part of each arc and restored on exit.
 */
using System;
using System.Linq;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Debug;

namespace Chasm.Gameplay
{
    [Category("Mines")]
    public class PurpleSlime : Enemy
    {

        private float jumpDecrementY = 0;
        private float  jumpVelocityY = 0;
        private float lastSpeed = 0;

        /// <summary>
        /// Internal tuning values: the initial jump speed (negative is upward), the horizontal
        /// multiplier used when CanAttack is true, knockback velocity, pre-jump delay and sound
        /// pitches.
        /// </summary>
        internal float MaxVerticalJump = -2.2f;
        internal float attackSpeedBoost = 1.5f;
        internal Vector2 KnockbackSpeed = new Vector2(0.8f, -2.5f);
        internal Animation2D IdleAnimation, JumpAnimation, LandAnimation, PrepareAnimation, AttackTellAnimation, AttackAnimation, AttackTellLoopAnimation;
        internal float jumpPrepMax = 0.2f;
        internal float jumpPitch = -0.3f;
        internal float hitPitch = 0.7f;

        private bool knockbackRight;
        bool jumpPrep;
        float jumpPrepTime;

        float nextFireTime;
        public float Ignoreplayer = 0;

        public PurpleSlime()
        {
            InitializeBody(14, 16);
            IdleTimeMin = 0.15f;
            IdleTimeMax = 0.35f;
            
            BloodType = BloodType.Other;
            BloodColor1 = new Color(161, 119, 213);
            BloodColor2 = new Color(161, 119, 213);
        }

        protected override void LoadAnimations()
        {
            IdleAnimation = Database.GetAnimationPooled("purplegloop_idle");
            JumpAnimation = Database.GetAnimationPooled("purplegloop_jump");
            LandAnimation = Database.GetAnimationPooled("purplegloop_jump_land");
            PrepareAnimation = Database.GetAnimationPooled("purplegloop_jump_tell");
            AttackTellAnimation = Database.GetAnimationPooled("purplegloop_attack_tell");
            AttackAnimation = Database.GetAnimationPooled("purplegloop_attack");
            AttackTellLoopAnimation = Database.GetAnimationPooled("purplegloop_attack_tell_loop");
        }

        protected override void PostHitFX()
        {
            base.PostHitFX();
            // A hit plays the slime sound with a pitch between 0.55 and 0.85 and alerts the slime
            // for 3 seconds.
            SoundHelper.PlayPositional(SoundNames.SLIME, this.Position, 0.18f, Utility.RandomBetween(hitPitch - 0.15f, hitPitch + 0.15f), 400);
            AlertTime = 3;
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            if (nextFireTime > 0)
            {
                nextFireTime -= elapsed;
            }
            switch (State)
            {
                case EnemyState.Idle:
                    // Movement is only considered after the idle time has passed and while
                    // grounded; the attack check below runs on every idle update regardless.
                    if (ElapsedStateTime >= IdleTimeNext && IsOnGround)
                    {
                        if (IsPlayerInSight)
                        {
                            AlertTime = 3;
                        }
                        // only move when away from spawn or alerted
                        if (Vector2.Distance(Position, SpawnPosition) > 16 || AlertTime > 0)
                        {
                            if (IsPlayerInSight && SideChangeDelay > 0)
                            {
                                // player is in sight but we just changed directions
                                IdleTimeNext = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);
                            }
                            // do a new jump
                            else if (!jumpPrep)
                            {
                                // The first eligible update starts the 0.2 second jump tell; later
                                // updates count it down and jump once it drops below zero.
                                jumpPrep = true;
                                jumpPrepTime = jumpPrepMax;
                                PlayAnimation(PrepareAnimation);
                            }
                            else
                            {
                                jumpPrepTime -= elapsed;
                                if (jumpPrepTime < 0)
                                {
                                    return EnemyState.Jump;
                                }
                            }
                        }
                    }
                    if (IsPlayerInSight && nextFireTime <= 0 && this.CanAttackNew)
                    {
                        return EnemyState.Attack;
                    }
                    break;

                case EnemyState.Jump:
                    float decrement = GameSettings.Gravity;
                    // In water the downward cap is 15 percent of gravity and horizontal speed
                    // loses 2 percent per update.
                    if (IsInWater)
                    {
                        decrement *= 0.15f;
                        lastSpeed *= 0.98f;
                    }
                    // increment vertical jump
                    if (jumpDecrementY > 0.3f)
                    {
                        jumpDecrementY -= 0.01f;
                    }
                    // jumpVelocityY climbs from MaxVerticalJump by jumpDecrementY each update,
                    // capped at the gravity value, and is added to Velocity.Y; from -2.2 at 0.17
                    // per update it reaches zero after 13 updates.
                    jumpVelocityY += jumpDecrementY;
                    if (jumpVelocityY > decrement)
                    {
                        jumpVelocityY = decrement;
                    }
                    
                    Velocity.X = Facing == Direction.Right ? lastSpeed : -lastSpeed;
                    Velocity.Y += jumpVelocityY;
                    // Gravity returns at the top of the arc, and landing after that point ends the
                    // jump.
                    if (jumpVelocityY >= 0)
                    {
                        IgnoreGravity = false;
                        if (IsOnGround)
                            return EnemyState.Idle;
                    }
                    break;
                case EnemyState.Attack:
                    // ElapsedStateTime is reset when the looping tell starts, so the 0.5 second
                    // hold is timed from the loop rather than from entering Attack.
                    if (CurrentAnimation == AttackTellAnimation && CurrentAnimation.IsFinished)
                    {
                        ElapsedStateTime = 0;
                        PlayAnimation(AttackTellLoopAnimation);
                    }
                    else if (CurrentAnimation == AttackTellLoopAnimation)
                    {
                        if (ElapsedStateTime > 0.5f)
                        {
                            // Switching to AttackAnimation ends this branch, so the volley fires
                            // once per attack.
                            PlayAnimation(AttackAnimation);
                            SoundHelper.PlayPositional(SoundNames.PURPLE_SLIME_RELEASE, this.Position, 0.7f, 0.1f, 400);
                            jumpVelocityY = -3;
                            IgnoreGravity = true; // hang
                            int spreadCount = 5;
                            for (int i = 0; i < spreadCount; i++)
                            {
                                // The five angles are -π/2 plus -1.3, -0.65, 0, 0.65 and 1.3
                                // radians, a fan symmetric about -π/2, each shot at speed 10.
                                float rotation = -(float)Math.PI / 2f;
                                float spread = 0.65f;
                                rotation -= spread * 2;
                                rotation += spread * i;
                                Vector2 projectionDirection = Utility.RadiansToVector2(rotation);
                                var projectileA = GlobalShare.World.ProjectileManager.GetProjectile();
                                projectileA.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("purplegloop_projectile"), Position, projectionDirection * 10, null);
                                projectileA.Damage = this.SpawnData.ProjectileDamage1;
                                projectileA.KillOnCollision = true;
                                projectileA.DeathSound = new SoundDescription(SoundNames.PURPLE_SLIME_PROJECTILE_IMPACT, 0.5f, 0.1f);
                            }
                        }
                    }
                    else if (CurrentAnimation == AttackAnimation)
                    {
                        // After firing, the upward speed of -3 eases by 0.25 per update and
                        // reaches zero after 12 updates; Velocity.Y is set, not added to, then
                        // gravity returns.
                        if (jumpVelocityY < 0)
                        {
                            jumpVelocityY += 0.25f;
                        }
                        else
                        {
                            IgnoreGravity = false;
                        }
                        Velocity.Y = jumpVelocityY;
                        if (CurrentAnimation.IsFinished && IsOnGround)
                        {
                            return EnemyState.Idle;
                        }
                    }
                    break;
                case EnemyState.KnockedBack:
                    // The knockback arc starts at KnockbackSpeed.Y, which is -2.5 by default, and
                    // rises 0.28 per update, so it peaks after 9 updates; horizontal speed loses 2
                    // percent per update.
                    jumpVelocityY += 0.28f;
                    if (jumpVelocityY > GameSettings.Gravity)
                    {
                        jumpVelocityY = GameSettings.Gravity;
                    }
                    Velocity.X = LastVelocity.X * 0.98f;
                    Velocity.Y += jumpVelocityY;
                    if (jumpVelocityY >= 0)
                    {
                        IgnoreGravity = false;
                        if (IsOnGround)
                            return EnemyState.Idle;
                    }
                    break;
            }
            return State;
        }

        protected override void EnterState()
        {
            switch (State)
            {
                case EnemyState.Idle:
                    // Clearing jumpPrep makes every idle start a fresh jump tell.
                    jumpPrep = false;
                    PlayAnimation(IdleAnimation);
                    IdleTimeNext = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);
                    break;
                case EnemyState.Jump:
                    PlayAnimation(JumpAnimation);
                    IgnoreGravity = true;

                    // Face the player in some instance
                    if (CanAttack)
                    {
                        this.FacePlayer();
                    }
                    else
                    {
                        bool tracking = AlertTime > 0 || IsPlayerInSight;
                        if (tracking)
                        {
                            this.FacePlayer();
                        }
                        else
                        {
                            Facing = SpawnPosition.X < Position.X ? Direction.Left : Direction.Right;
                        }
                    }
                    // With CanAttack true the jump covers ground faster, 1.5 times Speed by
                    // default.
                    lastSpeed = this.CanAttack ? attackSpeedBoost * Speed : Speed;
                    jumpVelocityY = MaxVerticalJump;
                    jumpDecrementY = 0.17f;
                    // A water jump starts at 20 percent of the normal speed and slows at 5 percent
                    // of the usual rate, -0.44 and 0.0085 by default.
                    if (IsInWater)
                    {
                        jumpVelocityY *= 0.2f;
                        jumpDecrementY *= 0.05f;
                    }
                    SoundHelper.PlayPositional(SoundNames.SLIME, this.Position, 0.1f, Utility.RandomBetween(jumpPitch - 0.15f, jumpPitch + 0.15f), 400);
                    break;

                case EnemyState.Attack:
                    SoundHelper.PlayPositional(SoundNames.PURPLE_SLIME_CHARGE, this.Position, 0.8f, 0.1f, 400);
                    PlayAnimation(AttackTellAnimation);
                    break;

                case EnemyState.KnockedBack:
                    // The slime is pushed away from the player but turned to face them.
                    knockbackRight = GlobalShare.LocalPlayer.Position.X < Position.X;
                    IgnoreGravity = true;
                    Facing = knockbackRight ? Direction.Left : Direction.Right;
                    PlayAnimation(JumpAnimation);
                    Velocity.X = knockbackRight ? KnockbackSpeed.X : -KnockbackSpeed.X;
                    jumpVelocityY = KnockbackSpeed.Y;
                    break;
            }
        }

        protected override void ExitState()
        {
            // Every state exit restores gravity, which Jump, Attack and KnockedBack may have
            // turned off.
            IgnoreGravity = false;
            base.ExitState();
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
        }
    }
}
