/*
 * A floating familiar that uses the canary animations, never collects pickups and otherwise keeps
 * all of FloatingFamiliar's behaviour.
 */
using Chasm.Graphics;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay
{
    public class Falcon : FloatingFamiliar
    {
        public override void Intialize()
        {
            CanPickUp = false;
            FlyingAnimation = Database.GetAnimation("npc_canary_fly");
            AttackAnimation = Database.GetAnimation("npc_canary_attack");
            base.Intialize();
        }
    }
}
