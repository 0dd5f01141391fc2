/*
 * Digging tool that works only on the ground. In the air it cancels the action and plays an error
 * sound. UpdatePreMove advances the dig animation and leaves the action when it finishes.
 */
using System;
using Microsoft.Xna.Framework;
using Chasm.Graphics;

namespace Chasm.Gameplay.Weapons
{
    public class Shovel : Weapon
    {
        public Shovel()
        {
            Type = ItemType.Shovel;
        }

        internal override void PerformAction()
        {
            if (GlobalShare.LocalPlayer.IsOnGround)
            {
                // The dig sound is played positionally at the player's position.
                SoundHelper.PlayPositional(SoundNames.SHOVEL_DIG, Player.Position, 0.4f, 0f, 400f);
                GlobalShare.LocalPlayer.ChangeState(MovementState.Digging);
                SetAnimation();
            }
            else
            {
                // Cancelling here means no animation is set and no dig state is entered.
                ActionMachine = ActionState.None;
                SoundHelper.Play(SoundNames.MENU_ERROR, 0.5f, 0f);
            }
        }

        internal override void SetAnimation()
        {
            wasOnGround = IsOnGround;
            WeaponOffset = Vector2.Zero;
            PlayerWindupAnimation = Database.GetAnimationPooled("player_dig");
        }

        public override ActionState UpdatePreMove(float elapsed)
        {
            Vector2 player_grounded = GroundPosition;

            // Only the windup animation is advanced. When it finishes, Exit runs and None is
            // returned. Until then the current ActionMachine is returned.
            PlayerWindupAnimation.Update(elapsed);
           
            if (PlayerWindupAnimation.IsFinished)
            {
                Exit();
                return ActionState.None;
            }


            return ActionMachine;
        }
    }
}
