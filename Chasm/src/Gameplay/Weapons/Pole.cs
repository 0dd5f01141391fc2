/*
 * Pole weapon with a combo for the trident variant. In PerformAction, if there is enough MP and ID
 * is "pole_trident", the input buffer is checked within 0.25 for two presses toward the facing
 * side followed by LeftHand. A match sets ComboAttack and spends MP unless godmode is on. It also
 * makes GetATT add half the base attack and SetAnimation use the combo strike effect. No cooldown
 * animations are set.
 */
using System;
using Microsoft.Xna.Framework;
using Chasm.Graphics;

namespace Chasm.Gameplay.Weapons
{
    public class Pole : Weapon
    {
        /// <summary>
        /// A double tap left then an attack, checked when facing left.
        /// </summary>
        InputAction[] tr_combo_left = new InputAction[]
        {
            InputAction.MoveLeft,
            InputAction.MoveLeft,
            InputAction.LeftHand
        };

        InputAction[] tr_combo_right = new InputAction[]
        {
            InputAction.MoveRight,
            InputAction.MoveRight,
            InputAction.LeftHand
        };

        public Pole()
        {
            Type = ItemType.Pole;
        }

        public override int GetATT()
        {
            int att = base.GetATT();
            // For example, a base of 15 gives 15 + (int)7.5 = 22, because the cast truncates.
            if (this.ComboAttack && ID == "pole_trident")
                att += (int)(att * 0.5f); //bonus

            return att;
        }

        internal override void PerformAction()
        {
            SoundHelper.Play(SoundNames.SWING_POLE, 0.3f, welsalor.common.Utility.RandomBetween(0f, 0.1f));
            ActionMachine = ActionState.Attacking;

            // Reset on every swing so an earlier combo can't carry over into a plain attack.
            ComboAttack = false;
            // MP is checked before the combo is matched, so without enough MP the combo can't fire
            // and nothing is spent.
            bool mpCheck = MPHas(MP_Cost);
            if (mpCheck && ID == "pole_trident")
            {
                if (this.Facing == Direction.Right)
                    ComboAttack = Player.InputBufferContainsCombo(tr_combo_right, 0.25f);
                else
                    ComboAttack = Player.InputBufferContainsCombo(tr_combo_left, 0.25f);

                if (ComboAttack && !GlobalShare.Godmode)
                    MPUse(MP_Cost);
            }

            // This must run after ComboAttack is decided, because SetAnimation uses it to choose
            // the strike effect.
            SetAnimation();
        }

        internal override void SetAnimation()
        {
            wasOnGround = IsOnGround;
            WeaponOffset = Vector2.Zero;
            if (Movement == MovementState.Crouch)
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_polearms_crouch_windup");
                PlayerStrikeAnimation = Database.GetAnimationPooled("player_polearms_crouch_strike");
                WeaponOffset = new Vector2(0, 6);
            }
            else if (!IsOnGround) //jumping
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_polearms_jump_windup");
                PlayerStrikeAnimation = Database.GetAnimationPooled("player_polearms_jump_strike");
                WeaponOffset = new Vector2(0, -4);
            }
            else
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_polearms_windup");
                PlayerStrikeAnimation = Database.GetAnimationPooled("player_polearms_strike");
            }

            WeaponWindupAnimation = Database.GetAnimationPooled(AnimationWindup);
            WeaponStrikeAnimation = Database.GetAnimationPooled(AnimationStrike);

            if (!string.IsNullOrEmpty(AnimationWindupFX))
                WeaponWindupFX = Database.GetAnimationPooled(AnimationWindupFX, true);

            // The combo effect replaces the configured strike effect for this swing.
            if (ComboAttack && ID == "pole_trident")
            {
                WeaponStrikeFX = Database.GetAnimationPooled("weapon_polearms_trident_strike_combo_fx");
            }
            else
            {
                // With no combo and no named effect, WeaponStrikeFX keeps its earlier value.
                if (!string.IsNullOrEmpty(AnimationStrikeFX))
                    WeaponStrikeFX = Database.GetAnimationPooled(AnimationStrikeFX);
            }
        }
    }
}
