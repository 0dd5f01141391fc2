/*
 * Armor whose defense grows with world exploration: the eased explored fraction, scaled by 20, is
 * added to DEF and truncated.
 */
using welsalor.common.Tween;
using System;

namespace Chasm.Gameplay
{
    [Serializable]
    public class TravelersCape : Item
    {
        public override int CalcDef
        {
            get
            {
                return (int)(DEF + Exponential.EaseIn(GlobalShare.World.OverWorldManager.ExploredP, 0,1, 1) * 20);
            }
        }

        internal override Item Clone()
        {
            return Clone(new TravelersCape());
        }
    }
}
