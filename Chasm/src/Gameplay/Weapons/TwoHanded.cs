/*
 * Base for two-handed weapons. PerformAction enters Attacking and calls SetAnimation, which picks
 * the player windup by stance (crouching, airborne or standing) with a matching weapon offset.
 * SetAnimation also loads the weapon windup and its FX, slows "twohanded_trells" to 0.6 playback
 * speed, then applies the elemental animation. UpdatePostMove plays the swing sound on frame 3.
 * When the wielder lands mid-swing, it reruns SetAnimation and resumes all three animations at the
 * same frame, so the pose switches without losing timing.
 */
using System;
using Chasm.Graphics;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay.Weapons
{
    public class TwoHanded : Weapon
    {
        public TwoHanded()
        {
            Type = ItemType.TwoHanded;
        }

        internal override void PerformAction()
        {
            ActionMachine = ActionState.Attacking;
            SetAnimation();
        }

        internal override void SetAnimation()
        {
            // Recording the ground state here lets UpdatePostMove detect a landing that happens
            // during the swing.
            wasOnGround = IsOnGround;
            WeaponOffset = Vector2.Zero;

            if (Movement == MovementState.Crouch)
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_twohanded_crouch");
                WeaponWindupAnimation = Database.GetAnimationPooled(AnimationWindup);
                // Crouching shifts the weapon by +5 on Y and a jump by -3. Standing keeps the zero
                // offset set above.
                WeaponOffset = new Vector2(0, 5);
            }
            else if (!IsOnGround)
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_twohanded_jump");
                WeaponWindupAnimation = Database.GetAnimationPooled(AnimationWindup);
                WeaponOffset = new Vector2(0, -3);
            }
            else
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_twohanded");
                WeaponWindupAnimation = Database.GetAnimationPooled(AnimationWindup);
            }
            WeaponWindupFX = Database.GetAnimationPooled(AnimationWindupFX, true);

            if (ID == "twohanded_trells")
            {
                PlayerWindupAnimation.PlaybackSpeed = 0.6f;
                WeaponWindupAnimation.PlaybackSpeed = 0.6f;
                WeaponWindupFX.PlaybackSpeed = 0.6f;
            }

            SetElementalAnimation();
        }

        public override void UpdatePostMove(float elapsed)
        {
            // The IsNewFrame check makes the sound play once when frame 3 begins, not on every
            // tick that frame is shown.
            if (PlayerWindupAnimation.IsPlaying && PlayerWindupAnimation.IsNewFrame && PlayerWindupAnimation.CurrentFrame == 3)
            {
                SoundHelper.Play(SoundNames.SWING_GREATWEAPON, 0.4f, welsalor.common.Utility.RandomBetween(0f, 0.1f));
            }

            // SetAnimation sets wasOnGround to true again, so this swap runs only once per
            // landing.
            if (!wasOnGround && IsOnGround && PlayerWindupAnimation != null)
            {
                // The frame is read before SetAnimation replaces the animations with the grounded
                // ones.
                int frame = PlayerWindupAnimation.CurrentFrame;
                SetAnimation();
                PlayerWindupAnimation.Play(frame);
                if (WeaponWindupAnimation != null) WeaponWindupAnimation.Play(frame);
                if (WeaponWindupFX != null) WeaponWindupFX.Play(frame);
            }
        }
    }
}
