/*
 * Defines a knife-wielding kobold variant that keeps Kobold's behaviour, leaves recoverAnimation
 * unset so it flees straight after its dash, and retunes its retreat and dash.
 */
namespace Chasm.Gameplay
{
    using Microsoft.Xna.Framework;
    using welsalor.common.Debug;
    using welsalor.common.Scripting.Attributes;

    [Category("Mines")]
    public class KoboldKnife : Kobold
    {
        protected override void LoadAnimations()
        {
            this.idleAnimation = Database.GetAnimationPooled("kobold_knife_idle");
            this.DeathAnimation = Database.GetAnimationPooled("kobold_knife_die");
            this.hitAnimation = Database.GetAnimationPooled("kobold_knife_hit");
            this.attackAnimation = Database.GetAnimationPooled("kobold_knife_attack");
            this.attackTellAnimation = Database.GetAnimationPooled("kobold_knife_attacktell");
            this.walkAnimation = Database.GetAnimationPooled("kobold_knife_walk");
            this.strafeAnimation = Database.GetAnimationPooled("kobold_knife_strafe");
            this.RetreatTime = 1f;
            // A DashForce of 7 with the 0.82 decay gives eight updates of push, and a RetreatTime
            // of 1 gives the longest Flee of the three kobolds.
            this.DashForce = 7f;

        }
    }
}
