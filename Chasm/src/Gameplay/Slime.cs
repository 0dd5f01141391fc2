/*
 * A hopping enemy and base class for other slimes. In Idle it waits a random time, then, if on the
 * ground and either over 16 px from its spawn or alerted, it crouches briefly and jumps. Jump and
 * KnockedBack turn engine gravity off and move along their own arc: a vertical step starts
 * negative and grows each update, and gravity is handed back once the step reaches zero. Landing
 * returns to Idle. Subclasses change the animations and the public tuning fields such as jump
 * height, knockback and speed boost.
 */
using Microsoft.Xna.Framework;
using welsalor.common;
using Chasm.Graphics;

namespace Chasm.Gameplay
{
    [welsalor.common.Debug.Category("Mines")]
    public class Slime : Enemy
    {
        /// <summary>
        /// jumpDecrementY is added to jumpVelocityY on every update, and jumpVelocityY is added to
        /// Velocity.Y. lastSpeed is the horizontal speed fixed when the jump starts.
        /// </summary>
        private float jumpDecrementY;
        private float jumpVelocityY;
        private float lastSpeed;

        internal Animation2D IdleAnimation;
        internal Animation2D JumpAnimation;
        internal Animation2D LandAnimation;
        internal Animation2D PrepareAnimation;

        /// <summary>
        /// A negative value means upward. Larger magnitudes give higher and longer jumps.
        /// </summary>
        internal float MaxVerticalJump = -2.5f;
        /// <summary>
        /// Multiplies Speed when the jump starts while CanAttack is true.
        /// </summary>
        internal float attackSpeedBoost = 1.25f;
        /// <summary>
        /// X is the horizontal push away from the player, Y the first vertical step of the
        /// knockback arc.
        /// </summary>
        internal Vector2 KnockbackSpeed = new Vector2(0.8f, -2.5f);
        /// <summary>
        /// Seconds of crouch before a jump.
        /// </summary>
        internal float jumpPrepMax = 0.20f;

        private bool knockbackRight;
        /// <summary>
        /// Set when the crouch starts, so later Idle updates count it down instead of restarting
        /// it. Cleared on entering Idle.
        /// </summary>
        private bool jumpPrep;
        private float jumpPrepTime;

        /// <summary>
        /// Centre pitches for the jump and hit sounds; each use picks a pitch within ±0.15 of them.
        /// </summary>
        internal float jumpPitch = -0.3f;
        internal float hitPitch = 0.7f;

        internal bool disableGroundKnockback;
        public float Ignoreplayer;

        public Slime()
        {
            InitializeBody(14, 16);
            IdleTimeMin = 0.15f;
            IdleTimeMax = 0.45f;
            BloodType = BloodType.Other;
            this.BloodColor1 = new Color(125, 225, 135);
            this.BloodColor2 = new Color(125, 225, 135);
        }

        protected override void LoadAnimations()
        {
            IdleAnimation = Database.GetAnimationPooled("iceslime_idle");
            JumpAnimation = Database.GetAnimationPooled("iceslime_jump");
            LandAnimation = Database.GetAnimationPooled("iceslime_land");
            PrepareAnimation = Database.GetAnimationPooled("iceslime_jumpprep");
        }

        protected override void PostHitFX()
        {
            base.PostHitFX();
            SoundHelper.PlayPositional(SoundNames.SLIME, this.Position, 0.18f, Utility.RandomBetween(hitPitch - .15f, hitPitch + .15f), 400);
            // Being hit alerts the slime for 3 s, so it hops toward the player even when they are
            // out of sight.
            AlertTime = 3;
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            switch (this.State)
            {
                case EnemyState.Idle:
                    {
                        if (this.ElapsedStateTime >= this.IdleTimeNext)
                        {
                            if (IsOnGround)
                            {
                                if (IsPlayerInSight)
                                {
                                    AlertTime = 3;
                                }
                                // For example, a slime 20 px from its spawn hops even when not
                                // alerted, and EnterState then faces it back toward the spawn.
                                if (Vector2.Distance(Position, SpawnPosition) > 16 || AlertTime > 0)
                                {
                                    // With the player in sight during a side-change delay, it
                                    // picks a new wait instead of jumping. ElapsedStateTime is not
                                    // reset, so the check can pass again on the next update.
                                    if (IsPlayerInSight && SideChangeDelay > 0)
                                    {
                                        this.IdleTimeNext = Utility.RandomBetween(this.IdleTimeMin, this.IdleTimeMax);
                                        break;
                                    }

                                    // The crouch spans several updates. The first pass starts it,
                                    // and later passes count jumpPrepTime down until it drops
                                    // below zero.
                                    if (!jumpPrep)
                                    {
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
                        }
                        break;
                    }
                case EnemyState.Jump:
                    {
                        float gravity = GameSettings.Gravity;
                        if (IsInWater)
                        {
                            // In water the fall cap becomes 15% of gravity and the horizontal
                            // speed loses 2% per update.
                            gravity = gravity * 0.15f;

                            lastSpeed = lastSpeed * 0.98f;
                        }
                        if (jumpDecrementY > 0.3f)
                        {
                            jumpDecrementY = jumpDecrementY - 0.01f;
                        }
                        // With MaxVerticalJump -2.5 and a step of 0.17, the rise lasts 15 updates
                        // (-2.5 + 15 × 0.17 = 0.05). With -4 it lasts 24.
                        this.jumpVelocityY = this.jumpVelocityY + this.jumpDecrementY;
                        if (this.jumpVelocityY > gravity)
                        {
                            this.jumpVelocityY = gravity;
                        }
                        // Horizontal speed stays at its launch value, so the jump covers a fixed
                        // distance per update.
                        this.Velocity.X = (this.Facing == Direction.Right ? this.lastSpeed : -this.lastSpeed);
                        this.Velocity.Y += jumpVelocityY;
                        // Engine gravity returns only once the arc turns downward. Landing is
                        // accepted only then, so the takeoff update, still on the ground, does not
                        // end the jump.
                        if (jumpVelocityY >= 0)
                        {
                            IgnoreGravity = false;
                            if (IsOnGround)
                            {
                                return EnemyState.Idle;
                            }
                        }
                        break;
                    }
                case EnemyState.KnockedBack:
                    {
                        // Knockback follows the same arc with a fixed 0.28 step. From -2.5 it
                        // turns downward after 9 updates.
                        this.jumpVelocityY = this.jumpVelocityY + 0.28f;
                        if (this.jumpVelocityY > GameSettings.Gravity)
                        {
                            this.jumpVelocityY = GameSettings.Gravity;
                        }
                        // Horizontal speed decays by 2% per update from the previous update's
                        // velocity.
                        this.Velocity.X = LastVelocity.X * 0.98f;
                        this.Velocity.Y = this.Velocity.Y + this.jumpVelocityY;
                        if (jumpVelocityY >= 0)
                        {
                            IgnoreGravity = false;
                            if (IsOnGround)
                            {
                                return EnemyState.Idle;
                            }
                        }
                        break;
                    }
            }
            return this.State;
        }

        protected override void EnterState()
        {
            switch (this.State)
            {
                case EnemyState.Idle:
                    {
                        jumpPrep = false;
                        PlayAnimation(IdleAnimation);
                        IdleTimeNext = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);
                        break;
                    }
                case EnemyState.Jump:
                    {
                        PlayAnimation(JumpAnimation);
                        IgnoreGravity = true;
                        // It faces the player when it can attack or is chasing; otherwise it turns
                        // toward its spawn point, facing Left if the spawn lies to its left.
                        if (CanAttack)
                        {
                            FacePlayer();
                        }
                        else
                        {
                            bool playerChase = AlertTime > 0 || IsPlayerInSight;
                            if (playerChase)
                            {
                                FacePlayer();
                            }
                            else
                            {
                                this.Facing = SpawnPosition.X < this.Position.X ? Direction.Left : Direction.Right;
                            }
                        }
                        // For example, with Speed 1 and the default boost, an attacking hop moves
                        // at 1.25 per update.
                        lastSpeed = CanAttack ? attackSpeedBoost * Speed : Speed;
                        jumpVelocityY = MaxVerticalJump;
                        jumpDecrementY = 0.17f;
                        // In water the jump starts at 20% strength and its step shrinks to 5%
                        // (0.0085), so the rise is slow and floaty.
                        if (IsInWater)
                        {
                            jumpVelocityY = jumpVelocityY * 0.2f;
                            jumpDecrementY = jumpDecrementY * 0.05f;
                        }

                        SoundHelper.PlayPositional(SoundNames.SLIME, this.Position, 0.10f, Utility.RandomBetween(jumpPitch - .15f, jumpPitch + .15f), 400);
                        break;
                    }
                case EnemyState.KnockedBack:
                    {
                        // True when the player is to the left, so the slime is pushed right while
                        // turning to face the player.
                        knockbackRight = GlobalShare.LocalPlayer.Position.X < Position.X;
                        IgnoreGravity = true;
                        this.Facing = knockbackRight ? Direction.Left : Direction.Right;
                        PlayAnimation(JumpAnimation);

                        this.Velocity.X = knockbackRight ? KnockbackSpeed.X : -KnockbackSpeed.X;
                        jumpVelocityY = KnockbackSpeed.Y;
                        break;
                    }
            }
        }

        protected override void ExitState()
        {
            // Gravity is restored on leaving any state, so an interrupted jump or knockback cannot
            // leave the slime floating.
            IgnoreGravity = false;
        }
    }
}
