/*
 * Defines a familiar that attacks enemies and collects pickups, with a trailed attack animation
 * and chirp sounds. Its sounds are added on entering Attack, after the base hit effect and after
 * the base pickup effect.
 */
using Chasm.Graphics;
using Microsoft.Xna.Framework;
namespace Chasm.Gameplay
{
    public class BlueCanary : FloatingFamiliar
    {
        public override void Intialize()
        {
            CanPickUp = true;
            FlyingAnimation = Database.GetAnimation("npc_bluecanary_fly");
            AttackAnimation = Database.GetAnimation("npc_bluecanary_attack");
            AttackAnimation.AnimationEffect = AnimationEffect.Trail;
            // The trail shows copies that fade in 0.12 s, spawned every 0.01 s while the attack
            // animation plays.
            AttackAnimation.TrailConfig = new TrailConfig() { ElapsedTime = 0, FadeTime = 0.12f, SpawnRate = 0.01f };
            base.Intialize();
        }

        /// <summary>
        /// The chirp plays before base.EnterState restarts the attack animation.
        /// </summary>
        public override void EnterState()
        {
            switch (State)
            {
                case FamiliarState.Attack:
                    SoundHelper.Play(SoundNames.CHIRPY_FLAP, 0.75f, 0.6f);
                    break;
            }
            base.EnterState();
        }

        public override void HitEnemyFX(Vector2 hitpoint)
        {
            base.HitEnemyFX(hitpoint);
            SoundHelper.Play(SoundNames.CHIRPY_01, 0.6f, 0);
        }

        public override void PickupFX(Vector2 pickupPos)
        {
            base.PickupFX(pickupPos);
            SoundHelper.Play(SoundNames.CHIRPY_02, 0.6f, 0);
        }
    }
}
