/*
 * Punch weapon. PerformAction plays a lowered punch sound, switches to the attacking state and
 * calls SetAnimation. SetAnimation picks crouch, jump or standing player animations for windup,
 * strike and cooldown, along with a matching weapon offset. It then loads the weapon's own strike
 * and cooldown animations and an optional strike effect.
 */
using System;
using Microsoft.Xna.Framework;
using Chasm.Graphics;

namespace Chasm.Gameplay.Weapons
{
    public class Fist : Weapon
    {
        public Fist()
        {
            Type = ItemType.Fist;
        }

        internal override void PerformAction()
        {
            // The random pitch between -0.2 and -0.1 keeps repeated punches slightly different and
            // always below normal pitch.
            SoundHelper.Play(SoundNames.SWING_PUNCH, 0.5f, welsalor.common.Utility.RandomBetween(-0.2f, -0.1f));
            ActionMachine = ActionState.Attacking;
            SetAnimation();
        }

        internal override void SetAnimation()
        {
            // Records the ground state that these animations were chosen for.
            wasOnGround = IsOnGround;
            WeaponOffset = Vector2.Zero;
            // Crouch is checked first, so a crouching player gets crouch animations whatever
            // IsOnGround says.
            if (Movement == MovementState.Crouch)
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_fist_crouch_windup");
                PlayerStrikeAnimation = Database.GetAnimationPooled("player_fist_crouch_strike");
                PlayerCooldownAnimation = Database.GetAnimationPooled("player_fist_crouch_cooldown");
                WeaponOffset = new Vector2(-1, 6);
            }
            else if (!IsOnGround) //jumping
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_fist_jump_windup");
                PlayerStrikeAnimation = Database.GetAnimationPooled("player_fist_jump_strike");
                PlayerCooldownAnimation = Database.GetAnimationPooled("player_fist_jump_cooldown");
                WeaponOffset = new Vector2(0, -3);
            }
            else
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_fist_windup");
                PlayerStrikeAnimation = Database.GetAnimationPooled("player_fist_strike");
                PlayerCooldownAnimation = Database.GetAnimationPooled("player_fist_cooldown");
            }

            // No weapon windup animation is loaded here, unlike Knife and Rod.
            WeaponStrikeAnimation = Database.GetAnimationPooled(AnimationStrike);
            WeaponCooldownAnimation = Database.GetAnimationPooled(AnimationCooldown);

            // The strike effect is loaded only when one is named. Otherwise WeaponStrikeFX keeps
            // its earlier value.
            if (!string.IsNullOrEmpty(AnimationStrikeFX))
                WeaponStrikeFX = Database.GetAnimationPooled(AnimationStrikeFX);
        }
    }
}
