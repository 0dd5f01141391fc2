/*
 * Drives a hopping ground enemy whose body is drawn additively over a separate "insides"
 * animation. The insides come from a variant set chosen at random when the animations load. Every
 * body change goes through the two-argument PlayAnimation so both layers stay in step. Idle waits
 * a random time and then jumps when the cube is alerted or away from its spawn. The jump turns
 * around first if needed, plays a tell, and then follows its own vertical velocity curve with
 * gravity off until the cube starts to fall. EnterState sets the jump speed and curve, UpdateState
 * advances the flip, tell and jump chain, and ExitState puts gravity back.
 */
using Chasm.Graphics;
using welsalor.common;
using welsalor.common.Debug;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    [Category("Keep")]
    public class GelatinousCube : Enemy
    {
        /// <summary>
        /// Starting vertical jump velocity; negative is upward. Initialize overwrites it with -1.8.
        /// </summary>
        internal float MaxVerticalJump = -3f;
        internal float JumpPitch = -.3f;
        /// <summary>
        /// Centre of the hit sound's pitch, which is randomised within plus or minus 0.15.
        /// </summary>
        internal float HitPitch = .7f;
        /// <summary>
        /// Multiplies Speed for attacking jumps, so with Speed 1 an attack jump moves 3.5 per
        /// update horizontally.
        /// </summary>
        internal float attackSpeedBoost;

        private Animation2D _gelatinouscube_idle;
        private Animation2D _gelatinouscube_idle_insides;

        private Animation2D _gelatinouscube_hit;
        private Animation2D _gelatinouscube_hit_insides;

        private Animation2D _gelatinouscube_flip;
        private Animation2D _gelatinouscube_flip_insides;

        private Animation2D _gelatinouscube_death_insides;

        private Animation2D _gelatinouscube_jump;
        private Animation2D _gelatinouscube_jump_insides;

        private Animation2D _gelatinouscube_jump_tell;
        private Animation2D _gelatinouscube_jump_tell_insides;

        private Animation2D _gelatinouscube_jump_tell_loop;
        private Animation2D _gelatinouscube_jump_tell_loop_insides;

        /// <summary>
        /// The insides layer in use. A PlayInsidesAnimation call must set it before UpdateState or
        /// Draw run, since both use it directly.
        /// </summary>
        private Animation2D CurrentInsidesAnimation;

        protected override SoundDescription DeathSound
        {
            get
            {
                return new SoundDescription(SoundNames.GELATINOUS_CUBE_DIE, 0.5f, 0f);
            }
        }

        public GelatinousCube()
        {
            this.InitializeBody(24, 12);
            this.IsForeground = true;
            this.IdleTimeMin = 0.25f;
            this.IdleTimeMax = 0.9f;

            BloodType = Gameplay.BloodType.Other;
            BloodColor1 = new Color(125, 225, 135);
            BloodColor2 = new Color(125, 225, 135);
        }
        public override void Initialize(EnemyInfo info, IEnemyParent parent)
        {
            base.Initialize(info, parent);
            this.Scale = 1f;
            this.MaxVerticalJump = -1.8f;
            this.attackSpeedBoost = 3.5f;
            this.JumpPitch = -.3f;
            this.HitPitch = .7f;

        }

        protected override void LoadAnimations()
        {
            // One variant number is shared by every insides animation, so a given cube keeps one
            // look through all its states.
            int r = welsalor.common.Utility.RandomBetween(1, 4);

            _gelatinouscube_idle = Database.GetAnimationPooled("gelatinouscube_idle", false);
            _gelatinouscube_idle_insides = Database.GetAnimationPooled("gelatinouscube_idle_insides" + r, false);

            _gelatinouscube_hit = Database.GetAnimationPooled("gelatinouscube_hit", false);
            _gelatinouscube_hit_insides = Database.GetAnimationPooled("gelatinouscube_hit_insides" + r, false);

            _gelatinouscube_flip = Database.GetAnimationPooled("gelatinouscube_flip", false);
            _gelatinouscube_flip_insides = Database.GetAnimationPooled("gelatinouscube_flip_insides" + r, false);

            DeathAnimation = Database.GetAnimationPooled("gelatinouscube_die", false);
            _gelatinouscube_death_insides = Database.GetAnimationPooled("gelatinouscube_die_insides" + r, false);

            _gelatinouscube_jump = Database.GetAnimationPooled("gelatinouscube_jump", false);
            _gelatinouscube_jump_insides = Database.GetAnimationPooled("gelatinouscube_jump_insides" + r, false);

            _gelatinouscube_jump_tell = Database.GetAnimationPooled("gelatinouscube_jump_tell", false);
            _gelatinouscube_jump_tell_insides = Database.GetAnimationPooled("gelatinouscube_jump_tell_insides" + r, false);

            _gelatinouscube_jump_tell_loop = Database.GetAnimationPooled("gelatinouscube_jump_tell_loop", false);
            _gelatinouscube_jump_tell_loop_insides = Database.GetAnimationPooled("gelatinouscube_jump_tell_loop_insides" + r, false);


            base.LoadAnimations();
        }

        /// <summary>
        /// Switches body and insides together. Calling base.PlayAnimation alone would leave the
        /// insides showing the previous state.
        /// </summary>
        void PlayAnimation(Animation2D animation, Animation2D insidesAnimation)
        {
            base.PlayAnimation(animation);
            PlayInsidesAnimation(insidesAnimation);
        }

        void PlayInsidesAnimation(Animation2D insidesAnimation)
        {
            CurrentInsidesAnimation = insidesAnimation;
            CurrentInsidesAnimation.Play();
        }

        protected override void PostHitFX()
        {
            base.PostHitFX();

            // A hit alerts the cube for 3 units of AlertTime, which Idle treats as reason to jump.
            AlertTime = 3;
            SoundHelper.PlayPositional(SoundNames.SLIME, Position, 0.18f, Utility.RandomBetween(HitPitch - 0.15f, HitPitch + 0.15f), 400);
            // The hit reaction replaces only the idle pair, so jumps and tells are not cut short.
            if (this.IsAlive && State == EnemyState.Idle)
            {
                PlayAnimation(_gelatinouscube_hit, _gelatinouscube_hit_insides);
            }
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            // The insides animation is advanced here every update, whatever the state.
            CurrentInsidesAnimation.Update(elapsed);

            switch (State)
            {
                case EnemyState.Idle:
                    // Replays the idle pair whenever the current body animation ends, which also
                    // returns the cube to idle after a hit animation.
                    if (CurrentAnimation.IsFinished)
                    {
                        PlayAnimation(_gelatinouscube_idle, _gelatinouscube_idle_insides);
                    }
                    if (ElapsedStateTime >= IdleTimeNext && IsOnGround)
                    {
                        if (IsPlayerInSight)
                            AlertTime = 3;

                        // The cube jumps if it has moved more than 16 units from spawn or is
                        // alerted. If the player is in sight while SideChangeDelay is still
                        // running, it rolls a new idle time and waits instead.
                        if (Vector2.Distance(Position, SpawnPosition) > 16 || AlertTime > 0)
                        {
                            if (IsPlayerInSight && SideChangeDelay > 0)
                            {
                                IdleTimeNext = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);
                            }
                            else return EnemyState.Jump;
                        }
                    }
                    break;
                case EnemyState.Jump:
                    // After the flip, Facing is toggled and the state timer reset, so the
                    // tell-loop wait is measured from the turn.
                    if (CurrentAnimation == _gelatinouscube_flip)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            ElapsedStateTime = 0;
                            PlayAnimation(_gelatinouscube_jump_tell, _gelatinouscube_jump_tell_insides);
                            Facing = (Facing == Direction.Left ? Direction.Right : Direction.Left);
                        }
                    }
                    else if (CurrentAnimation == _gelatinouscube_jump_tell)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(_gelatinouscube_jump_tell_loop, _gelatinouscube_jump_tell_loop_insides);
                        }
                    }
                    else if (CurrentAnimation == _gelatinouscube_jump_tell_loop)
                    {
                        // An attacking jump holds the tell loop for 0.7 seconds and a plain hop
                        // for 0.25.
                        if ((isAttacking && ElapsedStateTime > 0.7f) || (!isAttacking && ElapsedStateTime > 0.25f))
                        {
                            PlayAnimation(_gelatinouscube_jump, _gelatinouscube_jump_insides);
                            SoundHelper.PlayPositional(SoundNames.GELATINOUS_CUBE_LONG_JUMP, Position, isAttacking ? 0.3f : 0.2f, isAttacking ? 0 : 0.4f, 400);
                        }
                    }
                    else
                    {
                        // Downward jump speed is capped at 0.8 × gravity. In water the cap is cut
                        // to 15 percent of that and horizontal speed loses 2 percent each update.
                        float maxY = GameSettings.Gravity * 0.8f;

                        if (IsInWater)
                        {
                            maxY *= 0.15f;
                            lastSpeed *= 0.98f;
                        }

                        // The rise slows by jumpDecrementY each update. With -1.8 and 0.1,
                        // jumpVelocityY reaches zero after 18 updates.
                        if (jumpDecrementY > 0.3f) jumpDecrementY -= 0.01f;
                        jumpVelocityY += jumpDecrementY;
                        if (jumpVelocityY > maxY) jumpVelocityY = maxY;


                        Velocity.X = Facing == Direction.Right ? this.lastSpeed : -this.lastSpeed;
                        Velocity.Y += jumpVelocityY;

                        // Once the curve stops rising, gravity takes over again, and the jump ends
                        // with a landing sound as soon as the cube is on the ground.
                        if (jumpVelocityY >= 0)
                        {
                            IgnoreGravity = false;
                            if(IsOnGround)
                            {
                                SoundHelper.PlayPositional(SoundNames.GELATINOUS_CUBE_LAND, Position, 0.4f, 0, 400);
                                return EnemyState.Idle;
                            }
                        }
                    }
                    break;
            }
            return State;
        }

        float jumpDecrementY, jumpVelocityY;
        float lastSpeed;
        bool isAttacking;

        protected override void EnterState()
        {
            base.EnterState();
            // Cleared on every state entry. Only a Jump entry with an attack available sets it
            // again.
            isAttacking = false;
            switch (State)
            {
                case EnemyState.Idle:
                    // Landing from the air starts with the tell pair. The IsFinished check in
                    // UpdateState then swaps to the idle pair.
                    if (!WasOnGround)
                    {
                        PlayAnimation(_gelatinouscube_jump_tell, _gelatinouscube_jump_tell_insides);
                    }
                    else PlayAnimation(_gelatinouscube_idle, _gelatinouscube_idle_insides);

                    IdleTimeNext = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);

                    if (LastState == EnemyState.KnockedBack)
                    {
                        // Coming out of knockback halves the wait before the next hop.
                        IdleTimeNext *= 0.5f;
                    }
                    break;

                case EnemyState.Jump:
                    PlayAnimation(_gelatinouscube_jump_tell, _gelatinouscube_jump_tell_insides);
                    // Gravity stays off while the custom curve drives the rise.
                    IgnoreGravity = true;

                    // An attacking jump resets the cooldown and turns to face the player first if
                    // needed. Otherwise the cube turns toward the player when it has spotted one,
                    // or else toward its spawn. With spawn X 100 and position X 140, it faces
                    // Left.
                    if (CanAttack)
                    {
                        AttackCooldown = AttackCooldownMax;
                        isAttacking = true;

                        if (!IsFacingPlayer)
                        {
                            PlayAnimation(_gelatinouscube_flip, _gelatinouscube_flip_insides);
                        }
                    }
                    else
                    {
                        bool spotted = AlertTime > 0 || IsPlayerInSight;
                        if (spotted)
                        {
                            if (!IsFacingPlayer)
                            {
                                PlayAnimation(_gelatinouscube_flip, _gelatinouscube_flip_insides);
                            }
                        }
                        else
                        {
                            Direction toSpawn = (this.SpawnPosition.X < Position.X) ? Direction.Left : Direction.Right;

                            if (Facing != toSpawn)
                            {
                                PlayAnimation(_gelatinouscube_flip, _gelatinouscube_flip_insides);
                            }
                        }
                    }

                    lastSpeed = (isAttacking ? attackSpeedBoost * Speed : Speed);
                    jumpVelocityY = MaxVerticalJump;
                    jumpDecrementY = 0.1f;

                    // In water the jump starts at -0.36 with a step of 0.005, so the rise lasts 72
                    // updates.
                    if (IsInWater)
                    {
                        jumpVelocityY *= 0.2f;
                        jumpDecrementY *= 0.05f;
                    }
                    break;

                case EnemyState.Dead:
                    // Only the insides layer is switched here.
                    PlayInsidesAnimation(_gelatinouscube_death_insides);
                    break;

            }
        }

        protected override void ExitState()
        {
            // Gravity is turned back on whatever state is left, so a jump cut short does not leave
            // the cube floating.
            IgnoreGravity = false;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // The insides are drawn first with normal blending at GroundPosition. The body is then
            // drawn additively on top.
            CurrentInsidesAnimation.Draw(spriteBatch, GroundPosition, Facing == Direction.Right, Rotation, DrawColor * Opacity, Scale);


            spriteBatch.StartAdditive();
            base.Draw(spriteBatch);
            spriteBatch.EndAdditive();
        }
    }
}
