/*
 * Plain data record of a projectile's animation key, collide sound, damage type, name, size and
 * speed.
 */
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay
{
    public class ProjectileDescription
    {
        public string AnimationKey;
        public string CollideSound;
        public DamageType DmgType;
        public string Name;
        public Point Size;
        public float Speed;
    }
}
