/*
 * A melee weapon that picks its player and weapon animations from the player's stance when an
 * attack starts: crouching, airborne or standing. Crouching with left or right held, or holding
 * down in the air, selects the downwards strike for both the player and the weapon.
 */
using System;
using Microsoft.Xna.Framework;
using welsalor.common;
using Chasm.Graphics;

namespace Chasm.Gameplay.Weapons
{
    public class Sword : Weapon
    {
        public Sword()
        {
            this.Type = ItemType.Sword;
        }

        /// <summary>
        /// Replaces the base action and does not call it: a sword swing sound with arguments 0.6
        /// and a random value between 0.4 and 0.6, then SetAnimation.
        /// </summary>
        internal override void PerformAction()
        {
            SoundHelper.Play(SoundNames.SWING_SWORD, 0.6f, Utility.RandomBetween(0.4f, 0.6f) );
    
            ActionMachine = ActionState.Attacking;
            SetAnimation();
        }
        
        /// <summary>
        /// Does not call base, so it records wasOnGround itself; UpdatePostMove compares that value
        /// with IsOnGround to notice a landing mid-swing.
        /// </summary>
        internal override void SetAnimation()
        {
            wasOnGround = IsOnGround;

            // Reset first so a standing attack gets no offset left over from an earlier crouch or
            // jump.
            WeaponOffset = Vector2.Zero;

            bool downwards = false;

            // Crouch is tested before the airborne case, so a crouch state wins even when the
            // player is off the ground.
            if ( Movement == MovementState.Crouch )
            {
                PlayerWindupAnimation = Database.GetAnimationPooled( "player_sword_crouch_windup" );
                PlayerCooldownAnimation = Database.GetAnimationPooled( "player_sword_crouch_cooldown" );
                WeaponOffset = new Vector2( 0, 6 ); // hack: move the sword to better match animation

                if ( GlobalShare.LocalPlayer.Input.IsAttemptingMoveLeft || GlobalShare.LocalPlayer.Input.IsAttemptingMoveRight )
                {
                    downwards = true;
                    PlayerStrikeAnimation = Database.GetAnimationPooled( "player_sword_crouch_strike_downwards" );
                }
                else
                {
                    PlayerStrikeAnimation = Database.GetAnimationPooled( "player_sword_crouch_strike" );
                }
            }
            else if ( !IsOnGround )
            {
                PlayerWindupAnimation = Database.GetAnimationPooled( "player_sword_jump_windup" );
                PlayerCooldownAnimation = Database.GetAnimationPooled( "player_sword_jump_cooldown" );

                if ( GlobalShare.LocalPlayer.Input.IsAttemptingMoveDown )
                {
                    downwards = true;
                    PlayerStrikeAnimation = Database.GetAnimationPooled( "player_sword_jump_strike_downwards" );
                }
                else
                {
                    PlayerStrikeAnimation = Database.GetAnimationPooled( "player_sword_jump_strike" );
                }

                // Airborne attacks raise the weapon by 3 pixels; standing attacks keep the zero
                // offset.
                WeaponOffset = new Vector2( 0, -3 );
            }
            else
            {
                PlayerWindupAnimation = Database.GetAnimationPooled( "player_sword_windup" );
                PlayerStrikeAnimation = Database.GetAnimationPooled( "player_sword_strike" );
                PlayerCooldownAnimation = Database.GetAnimationPooled( "player_sword_cooldown" );
            }

            // Weapon animations come from the item's own keys, and only the strike key depends on
            // the downwards choice.
            WeaponWindupAnimation = Database.GetAnimationPooled( AnimationWindup );

            WeaponStrikeAnimation =
                Database.GetAnimationPooled( downwards ? AnimationStrikeDownwards : AnimationStrike );

            WeaponCooldownAnimation = Database.GetAnimationPooled( AnimationCooldown );

            // The strike FX is fetched only when the chosen key is non-empty; otherwise the field
            // keeps its value, which is null after DequeAnimations. The windup FX is never set
            // here.
            if ( !( downwards ? AnimationStrikeDownwardsFX : AnimationStrikeFX ).IsNullOrEmpty() )
            {
                WeaponStrikeFX = Database.GetAnimationPooled( downwards ? AnimationStrikeDownwardsFX : AnimationStrikeFX );
            }
        }

    }
}
