namespace Chasm.Gameplay
{
    public static class StatusEffectTypeExtensions
    {
        /// <summary>
        /// True for the effects that help the player (stat buffs, fortune, experience, protection,
        /// slow time, sight, speed); false for poison, curse, stun, charm and bleed.
        /// </summary>
        public static bool IsBuff(this StatusEffectType type)
        {
            switch (type)
            {
                case StatusEffectType.StatBuff:
                case StatusEffectType.Fortune:
                case StatusEffectType.Experience:
                case StatusEffectType.Protection:
                case StatusEffectType.SlowTime:
                case StatusEffectType.Sight:
                case StatusEffectType.Speed:
                    return true;
                default:
                    return false;
            }
        }
    }
}
