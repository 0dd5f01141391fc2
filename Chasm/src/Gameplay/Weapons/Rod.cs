/*
 * Rod weapon. PerformAction plays a lowered swing sound, switches to the attacking state and picks
 * animations by pose. For "rod_crystal", it then checks the input buffer within 0.25 for a
 * back-and-forth move ending in LeftHand and stores the result in ComboAttack. SetAnimation loads
 * crouch, jump or standing player animations with offsets, plus the rod's windup, strike and
 * cooldown and an optional strike effect.
 */
using System;
using Microsoft.Xna.Framework;
using Chasm.Graphics;

namespace Chasm.Gameplay.Weapons
{
    public class Rod : Weapon
    {
        /// <summary>
        /// The sequence is left, then right, then attack. It is checked when facing right.
        /// </summary>
        InputAction[] cr_combo_left = new InputAction[] 
        { 
            InputAction.MoveLeft, 
            InputAction.MoveRight,
            InputAction.LeftHand
        };

        InputAction[] cr_combo_right = new InputAction[]
        {
            InputAction.MoveRight,
            InputAction.MoveLeft,
            InputAction.LeftHand
        };

        public Rod()
        {
            Type = ItemType.Rod;
        }

        internal override void PerformAction()
        {
            // Pitch is randomized between -0.2 and -0.1, so each swing is lower than normal.
            SoundHelper.Play(SoundNames.SWING_ROD, 0.7f, welsalor.common.Utility.RandomBetween(-0.2f, -0.1f));
            ActionMachine = ActionState.Attacking;
            // Animations are picked before ComboAttack is recomputed below, and SetAnimation here
            // does not read it.
            SetAnimation();

            // Cleared on every swing, so only the crystal rod can have it set.
            ComboAttack = false;
            if (ID == "rod_crystal")
            {
                // Facing right expects a step away and then toward before the attack. Facing left
                // mirrors this with the other array.
                if (this.Facing == Direction.Right)
                    ComboAttack = Player.InputBufferContainsCombo(cr_combo_left, 0.25f);
                else
                    ComboAttack = Player.InputBufferContainsCombo(cr_combo_right, 0.25f);
            }
        }

        internal override void SetAnimation()
        {
            wasOnGround = IsOnGround;
            WeaponOffset = Vector2.Zero;

            if (Movement == MovementState.Crouch)
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_rod_crouch_windup");
                PlayerStrikeAnimation = Database.GetAnimationPooled("player_rod_crouch_strike");
                PlayerCooldownAnimation = Database.GetAnimationPooled("player_rod_crouch_cooldown");
                // The crouch offset is 5 lower here, while Knife and Pole use 6.
                WeaponOffset = new Vector2(0, 5);
            }
            else if (!IsOnGround) //jumping
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_rod_jump_windup");
                PlayerStrikeAnimation = Database.GetAnimationPooled("player_rod_jump_strike");
                PlayerCooldownAnimation = Database.GetAnimationPooled("player_rod_jump_cooldown");
                WeaponOffset = new Vector2(0, -4);
            }
            else
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_rod_windup");
                PlayerStrikeAnimation = Database.GetAnimationPooled("player_rod_strike");
                PlayerCooldownAnimation = Database.GetAnimationPooled("player_rod_cooldown");
            }

            WeaponWindupAnimation = Database.GetAnimationPooled(AnimationWindup);
            WeaponStrikeAnimation = Database.GetAnimationPooled(AnimationStrike);
            WeaponCooldownAnimation = Database.GetAnimationPooled(AnimationCooldown);

            // The strike effect is loaded only when named. Otherwise the earlier value stays.
            if (!string.IsNullOrEmpty(AnimationStrikeFX))
                WeaponStrikeFX = Database.GetAnimationPooled(AnimationStrikeFX);
        }
    }
}
