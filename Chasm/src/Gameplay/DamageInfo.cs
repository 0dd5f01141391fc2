/*
 * Bundles what one hit carries: who sent it, an int MAT amount, its DamageType, where it landed
 * and which Weapon, if any. The three constructors fill more fields in turn and set the rest to
 * Vector2.Zero and null.
 */
using Microsoft.Xna.Framework;
using Chasm.Graphics;
using Chasm.Gameplay.Weapons;

namespace Chasm.Gameplay
{
    public struct DamageInfo
    {
        public object Sender;
        public int MAT;
        public DamageType DmgType;
        public Vector2 Hitpoint;
        public Weapon Weapon;

        public DamageInfo(object sender, int mat, DamageType type)
        {
            Sender = sender;
            MAT = mat;
            DmgType = type;
            Hitpoint = Vector2.Zero;
            Weapon = null;
        }

        public DamageInfo(object sender, int mat, DamageType type, Vector2 hitpoint)
        {
            Sender = sender;
            MAT = mat;
            DmgType = type;
            Hitpoint = hitpoint;
            Weapon = null;
        }

        public DamageInfo(object sender, int mat, DamageType type, Vector2 hitpoint, Weapon w)
        {
            Sender = sender;
            MAT = mat;
            DmgType = type;
            Hitpoint = hitpoint;
            Weapon = w;
        }

        /// <summary>
        /// Every field at its default value: null Sender and Weapon, zero MAT, DmgType at its zero
        /// value, Hitpoint at the origin.
        /// </summary>
        public static DamageInfo Empty = new DamageInfo();
    }
}
