/*
 * Sets up a whip attack: PerformAction plays the swing sound, switches the action state to
 * attacking, then calls SetAnimation, which picks player animations and a weapon offset by stance
 * and loads the weapon and optional effect animations.
 */
using System;
using welsalor.common;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay.Weapons
{
    public class Whip : Weapon
    {        
        public Whip() : base() { Type = ItemType.Whip; }

        internal override void PerformAction()
        {
            SoundHelper.Play(SoundNames.SWING_WHIP, 0.4f, Utility.RandomBetween(0.0f, 0.1f));
            ActionMachine = ActionState.Attacking;
            SetAnimation();
        }

        internal override void SetAnimation()
        {
            // Keeps the ground contact state from the moment the animations are chosen.
            wasOnGround = IsOnGround;
            // Standing swings use a zero offset; the crouch and jump branches overwrite it.
            WeaponOffset = Vector2.Zero;
            // Crouch is checked first, so a crouching state wins even when not on the ground.
            if( Movement == MovementState.Crouch) 
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_whip_crouch_windup");
                PlayerStrikeAnimation = Database.GetAnimationPooled("player_whip_crouch_strike");
                WeaponOffset = new Vector2(0, 5);
            }
            else if (!IsOnGround)
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_whip_jump_windup");
                PlayerStrikeAnimation = Database.GetAnimationPooled("player_whip_jump_strike");
                WeaponOffset = new Vector2(0, -4);
            }
            else
            {
                PlayerWindupAnimation = Database.GetAnimationPooled("player_whip_windup");
                PlayerStrikeAnimation = Database.GetAnimationPooled("player_whip_strike");
            }

            WeaponWindupAnimation = Database.GetAnimationPooled(AnimationWindup);
            WeaponStrikeAnimation = Database.GetAnimationPooled(AnimationStrike);
            // Effects load only when a name is set; otherwise WeaponWindupFX and WeaponStrikeFX
            // keep their previous values.
            if (!AnimationWindupFX.IsNullOrEmpty())
            {
                WeaponWindupFX = Database.GetAnimationPooled(AnimationWindupFX, true);
            }
            if (!AnimationStrikeFX.IsNullOrEmpty())
            {
                WeaponStrikeFX = Database.GetAnimationPooled(AnimationStrikeFX);
            }
        }
    }    
}
