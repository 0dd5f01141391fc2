/*
 * A smaller Mines slime that sets its body size, idle timing, blob animations and jump and
 * knockback tuning when animations load, and is knocked back when hit.
 */
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Debug;

namespace Chasm.Gameplay
{
    [Category("Mines")]
    public class SmallSlime : Slime
    {
        protected override void LoadAnimations()
        {
            InitializeBody(14, 16);
            IdleTimeMin = 0.1f;
            IdleTimeMax = 0.2f;
            IdleAnimation = Database.GetAnimationPooled("blob_idle");
            JumpAnimation = Database.GetAnimationPooled("blob_jump");
            LandAnimation = Database.GetAnimationPooled("blob_prepare");
            PrepareAnimation = Database.GetAnimationPooled("blob_prepare");
            MaxVerticalJump = -2.3f;
            KnockbackSpeed = new Vector2(1.2f, -2.7f);
            attackSpeedBoost = 1f;
            jumpPrepMax = 0.25f;
            jumpPitch = 0.3f;
        }

        protected override void PostHitFX()
        {
            base.PostHitFX();
            if (IsAlive)
            {
                // Knockback applies whenever it is airborne, and on the ground only when
                // disableGroundKnockback is false; dead slimes skip it.
                if (!IsOnGround || !disableGroundKnockback)
                {
                    this.ChangeState(EnemyState.KnockedBack);
                }
            }
        }
    }
}
