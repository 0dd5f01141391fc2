/*
 * Knife weapon. PerformAction plays a swing sound at normal or slightly raised pitch, switches to
 * the attacking state and calls SetAnimation. SetAnimation chooses crouch, jump or standing player
 * animations with an offset for each pose. It then loads the knife's windup, strike and cooldown
 * animations and an optional strike effect.
 */
using System;
using Microsoft.Xna.Framework;
using Chasm.Graphics;

namespace Chasm.Gameplay.Weapons
{
    public class Knife : Weapon
    {
        public Knife()
        {
            Type = ItemType.Knife;
        }

        internal override void PerformAction()
        {
            // Pitch is randomized between 0 and 0.1, so the swing is never lower than normal.
            SoundHelper.Play(SoundNames.SWING_KNIFE, 0.6f, welsalor.common.Utility.RandomBetween(0f, 0.1f));
            ActionMachine = ActionState.Attacking;
            SetAnimation();
        }

        internal override void SetAnimation()
        {
            wasOnGround = IsOnGround;
            WeaponOffset = Vector2.Zero;

            // Crouch takes precedence over being airborne, because the jump branch is checked only
            // after it.
            if (Movement == MovementState.Crouch)
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_knife_crouch_windup");
                PlayerStrikeAnimation = Database.GetAnimationPooled("player_knife_crouch_strike");
                PlayerCooldownAnimation = Database.GetAnimationPooled("player_knife_crouch_cooldown");
                // The crouch offset lowers the weapon by 6 with no horizontal shift, unlike the
                // fist's (-1, 6).
                WeaponOffset = new Vector2(0, 6);
            }
            else if (!IsOnGround) //jumping
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_knife_jump_windup");
                PlayerStrikeAnimation = Database.GetAnimationPooled("player_knife_jump_strike");
                PlayerCooldownAnimation = Database.GetAnimationPooled("player_knife_jump_cooldown");
                WeaponOffset = new Vector2(0, -3);
            }
            else
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_knife_windup");
                PlayerStrikeAnimation = Database.GetAnimationPooled("player_knife_strike");
                PlayerCooldownAnimation = Database.GetAnimationPooled("player_knife_cooldown");
            }

            // All three weapon phases are loaded from the names set on this weapon instance.
            WeaponWindupAnimation = Database.GetAnimationPooled(AnimationWindup);
            WeaponStrikeAnimation = Database.GetAnimationPooled(AnimationStrike);
            WeaponCooldownAnimation = Database.GetAnimationPooled(AnimationCooldown);

            // When no strike effect is named, WeaponStrikeFX is left as it was.
            if (!string.IsNullOrEmpty(AnimationStrikeFX))
                WeaponStrikeFX = Database.GetAnimationPooled(AnimationStrikeFX);
        }
    }
}
