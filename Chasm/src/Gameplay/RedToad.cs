/*
 * A hopping slime that adds a flame attack to the inherited jumping. When idle with its cooldown
 * expired and the player in its strike zone, it enters Attack. There it shows a 0.6 s tell, then
 * plays a flame in three stages (start, loop, end), drawn and hit-tested at a point fixed in front
 * of its mouth. UpdateState takes the Slime result as its default, counts the cooldown down and
 * then may return Attack or Idle instead. EnterState arms the tell and cooldown, ExitState stops
 * every flame stage when Attack ends, and Draw renders whichever stage is playing on top of the
 * body.
 */
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    [welsalor.common.Debug.Category("Gardens")]
    public class RedToad : Slime
    {
        /// <summary>
        /// Seconds left before another attack may start. It is set to 4 when Attack is entered and
        /// counted down in UpdateState, so the cooldown covers the attack's own length.
        /// </summary>
        private float _elapsedAttacktime;
        private Animation2D flameStartAnimation;
        private Animation2D flameEndAnimation;
        private Animation2D flameAnimation;
        private Animation2D attackAnimation;
        private Animation2D attackAnimationTell;
        private Animation2D attackAnimationTellLoop;
        private Animation2D fallAnimation;
        /// <summary>
        /// Where the flame is drawn and hit-tested. It is fixed once when the tell ends, so the
        /// flame stays put even if the body moves.
        /// </summary>
        private Vector2 flamePosition;
        /// <summary>
        /// Seconds of tell left. While above zero, Attack runs the tell animations; at or below
        /// zero it runs the flame stages.
        /// </summary>
        private float attackTellTime;

        public RedToad()
        {
            BloodColor1 = ColorPalette.Blood_1;
            BloodColor2 = ColorPalette.Blood_2;

            disableGroundKnockback = true; 
        }

        protected override void LoadAnimations()
        {
            // Base LoadAnimations is not called, so all four Slime animation fields are filled
            // here and none of the Slime's own animations are loaded.
            this.InitializeBody(14, 16);
            IdleTimeMin = 0.3f;
            IdleTimeMax = 0.9f;

            IdleAnimation = Database.GetAnimationPooled("redtoad_idle");
            JumpAnimation = Database.GetAnimationPooled("redtoad_jump");
            // Landing and jump preparation reuse the idle animation, so this toad has no separate
            // crouch or landing pose.
            LandAnimation = Database.GetAnimationPooled("redtoad_idle");
            fallAnimation = Database.GetAnimationPooled("redtoad_fall");
            PrepareAnimation = Database.GetAnimationPooled("redtoad_idle");
            attackAnimation = Database.GetAnimationPooled("redtoad_attack");
            attackAnimationTell = Database.GetAnimationPooled("redtoad_attack_tell");
            attackAnimationTellLoop = Database.GetAnimationPooled("redtoad_attack_tell_loop");
            flameAnimation = Database.GetAnimationPooled("redtoad_flame");
            flameStartAnimation = Database.GetAnimationPooled("redtoad_flame_start");
            flameEndAnimation = Database.GetAnimationPooled("redtoad_flame_end");

            // Starting jump height only; EnterState picks a new value on every jump.
            MaxVerticalJump = -4;
            // Used by Slime's KnockedBack state: X is the horizontal push away from the player, Y
            // the first upward step of the knockback arc.
            KnockbackSpeed = new Vector2(1.2f, -2.7f);
            // A factor of 1.0 makes jumps toward an attackable player no faster than normal ones.
            attackSpeedBoost = 1.0f;
            jumpPrepMax = 0.15f;
            jumpPitch = 0.4f;

            IdleTimeMin = 0.2f;
            IdleTimeMax = 0.6f;
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            // The Slime result is the default return value. In Attack the base switch has no case,
            // so it hands back the current state.
            EnemyState state = base.UpdateState(elapsed);
            if (this._elapsedAttacktime > 0)
            {
                this._elapsedAttacktime = this._elapsedAttacktime - elapsed;
            }
            switch (this.State)
            {
                case EnemyState.Idle:
                    {
                        // Both the cooldown and the strike zone must allow it; otherwise the Slime
                        // idle hopping continues.
                        if (this._elapsedAttacktime <= 0 && this.IsPlayerInStrikeZone)
                        {
                            return EnemyState.Attack;
                        }
                        break;
                    }
                case EnemyState.Attack:
                    {
                        // Flame phase. The stages run start, then loop, then end, and only the end
                        // stage's finish returns to Idle.
                        if (this.attackTellTime <= 0)
                        {
                            if (this.flameStartAnimation.IsPlaying)
                            {
                                this.flameStartAnimation.Update(elapsed);
                                this.CheckFlameHit(this.flameStartAnimation);
                                // When the start stage finishes, the loop begins in the same
                                // update, so no frame is left without a flame.
                                if (!this.flameStartAnimation.IsPlaying)
                                {
                                    this.flameAnimation.Play();
                                }
                                break;

                            }
                            else if (this.flameEndAnimation.IsPlaying)
                            {
                                this.flameEndAnimation.Update(elapsed);
                                this.CheckFlameHit(this.flameEndAnimation);
                                if (!this.flameEndAnimation.IsPlaying)
                                {
                                    return EnemyState.Idle;
                                }
                                break;

                            }
                            else
                            {
                                this.flameAnimation.Update(elapsed);
                                this.CheckFlameHit(this.flameAnimation);
                                // The loop runs until the body's attack animation finishes, not
                                // until the loop's own length, so the body animation sets the
                                // flame's length.
                                if (this.attackAnimation.IsFinished)
                                {
                                    this.flameAnimation.Stop();
                                    this.flameEndAnimation.Play();
                                }
                                break;

                            }
                        }
                        // The tell plays once, then the tell loop holds the pose for whatever
                        // remains of the 0.6 s.
                        if (this.CurrentAnimation == this.attackAnimationTell && this.CurrentAnimation.IsFinished)
                        {
                            this.PlayAnimation(this.attackAnimationTellLoop);
                        }
                        this.attackTellTime = this.attackTellTime - elapsed;
                        // When the tell runs out, the flame is placed and started in this same
                        // update, and the flame branch above takes over on the next one.
                        if (this.attackTellTime <= 0)
                        {
                            // The flame sits 8 px ahead and 3 px below the body. For example,
                            // facing left at (100, 50) gives (92, 53).
                            this.flamePosition = new Vector2(Position.X + (Facing == Direction.Left ? -8 : 8), Position.Y + 3);
                            this.flameStartAnimation.Play();
                            PlayAnimation(this.attackAnimation);
                            SoundHelper.PlayPositional(SoundNames.TOAD_FIRE, Position, 0.45f, 0.3f, 400);
                        }
                        break;
                    }
                case EnemyState.Jump:
                    {
                        // Positive Y velocity means descending, since jumps start with negative
                        // values, so the fall pose replaces the jump pose past the peak.
                        if (Velocity.Y > 0)
                        {
                            PlayAnimation(fallAnimation);
                        }
                        break;
                    }
                case EnemyState.Patrol:
                    break;
                case EnemyState.Seek:
                    break;
                case EnemyState.Attack2:
                    break;
                default:
                    return state;
            }
            return state;
        }

        private void CheckFlameHit(Animation2D anim)
        {
            // The hitbox is flipped when facing right, matching how Draw flips the flame sprite.
            HitResult hitResult = anim.HitTest(this.flamePosition, GlobalShare.LocalPlayer.HitBox, this.Facing == Direction.Right, 0f, 1f);
            if (hitResult.IsHit)
            {
                // This is called on every update in which the flame's hitbox overlaps the player.
                // Damage uses the Attack1 hitbox entry.
                GlobalShare.LocalPlayer.Hit(
                    this,
                    DamageType.Hit,
                    HitInfo[HitboxType.Attack1].MAT,
                    hitResult.Overlap.Center, true, false, false);
            }
        }

        protected override void ExitState()
        {
            base.ExitState();
            EnemyState state = this.State;
            // State still holds the state being left, so the flames are cleared only when leaving
            // Attack, for example when knocked back during the flame. Otherwise Draw would keep
            // showing them.
            if (state != EnemyState.Attack)
            {
                return;
            }
            this.flameAnimation.Stop();
            this.flameStartAnimation.Stop();
            this.flameEndAnimation.Stop();
        }

        protected override void EnterState()
        {
            base.EnterState();
            switch (this.State)
            {
                case EnemyState.Attack:
                    {
                        // The tell lasts 0.6 s. The 4 s cooldown starts now, at the start of the
                        // attack rather than its end.
                        this.attackTellTime = 0.6f;
                        this._elapsedAttacktime = 4f;
                        this.FacePlayer();
                        SoundHelper.PlayPositional(SoundNames.TOAD_CROAK, Position, 0.55f, 0.1f, 400);
                        this.PlayAnimation(this.attackAnimationTell);
                        break;
                    }
                case EnemyState.Jump:
                    {
                        // Picks one of three jump heights (-4, -2 or -3). Any other result leaves
                        // MaxVerticalJump at its previous value.
                        switch (Utility.RandomBetween(0, 3))
                        {
                            case 0:
                                MaxVerticalJump = -4f;
                                break;
                            case 1:
                                MaxVerticalJump = -2f;
                                break;
                            case 2:
                                MaxVerticalJump = -3f;
                                break;
                        }
                        break;
                    }
                case EnemyState.Idle:
                    {
                        break;
                    }
            }
            base.EnterState();
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            // Each stage is drawn only while playing. Drawing comes after base.Draw, so the flame
            // appears over the toad.
            if (this.flameStartAnimation.IsPlaying)
            {
                this.flameStartAnimation.Draw(spriteBatch, this.flamePosition, this.Facing == Direction.Right, 0f, Color.White);
            }
            if (this.flameEndAnimation.IsPlaying)
            {
                this.flameEndAnimation.Draw(spriteBatch, this.flamePosition, this.Facing == Direction.Right, 0f, Color.White);
            }
            if (this.flameAnimation.IsPlaying)
            {
                this.flameAnimation.Draw(spriteBatch, this.flamePosition, this.Facing == Direction.Right, 0f, Color.White);
                // In debug mode, the first hitbox of the loop stage's current frame is outlined in
                // red at the flame's position.
                if (GlobalShare.Debug && this.flameAnimation.Info.Hitboxes.ContainsKey(this.flameAnimation.CurrentFrame))
                {
                    spriteBatch.DrawRectangle(this.flameAnimation.Info.Hitboxes[this.flameAnimation.CurrentFrame][0].GetTranslated(this.flamePosition, this.Facing == Direction.Right, 0f, 0, 1f), Color.Red, false);
                }
            }
        }
    }
}
