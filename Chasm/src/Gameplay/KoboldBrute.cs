/*
 * Defines a heavier kobold variant that keeps all of Kobold's behaviour and changes only its
 * animation set, attack grunt and dash tuning.
 */
namespace Chasm.Gameplay
{
    using welsalor.common;
    using welsalor.common.Debug;
    using welsalor.common.Scripting.Attributes;
    using Chasm.Graphics;
    using Microsoft.Xna.Framework;

    [Category("Mines")]
    public class KoboldBrute : Kobold
    {

        public override SoundDescription AttackSFX
        {
            get
            {
                return new SoundDescription(SoundNames.KOBOLD_GRUNT2, 0.5f, Utility.RandomBetween(0.2f, 0.4f));
            }
        }

        /// <summary>
        /// Replaces Kobold's LoadAnimations without calling it, so every animation field the state
        /// machine uses is assigned here. It also assigns recoverAnimation, which makes the attack
        /// play a recovery before Flee.
        /// </summary>
        protected override void LoadAnimations()
        {
            this.attackAnimation = Database.GetAnimationPooled("koboldbrute_attack");
            this.recoverAnimation = Database.GetAnimationPooled("koboldbrute_attack_recover");
            this.attackTellAnimation = Database.GetAnimationPooled("koboldbrute_attack_tell");
            this.hitAnimation = Database.GetAnimationPooled("koboldbrute_hit");
            this.idleAnimation = Database.GetAnimationPooled("koboldbrute_idle");
            this.strafeAnimation = Database.GetAnimationPooled("koboldbrute_strafe");
            this.walkAnimation = Database.GetAnimationPooled("koboldbrute_walk");
            this.DeathAnimation = Database.GetAnimationPooled("koboldbrute_die");
            this.RetreatTime = 0.75f;
            // A DashForce of 9 with the 0.82 decay gives ten updates of push, one more than the
            // default of 8.
            this.DashForce = 9f;
        }
    }
}
