/*
 * Pairs a damage type with MAT and DEF values; the two-argument constructor sets DEF to zero.
 */
using Microsoft.Xna.Framework;



namespace Chasm.Gameplay
{
    public struct HitboxStats
    {
        public DamageType DamageType;
        public int DEF, MAT;

        public HitboxStats(DamageType damageType, int mat, int def)
        {
            this.DamageType = damageType;
            this.MAT = mat;
            this.DEF = def;
        }

        public HitboxStats(DamageType damageType, int mat)
        {
            this.DamageType = damageType;
            this.MAT = mat;
            this.DEF = 0;
        }
    }
}
