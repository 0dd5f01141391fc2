namespace Chasm.Gameplay
{
    /// <summary>
    /// The player's base stats, level and run totals. Equipment and status effects are added on
    /// top by Player (STR, INT, HPMax, ...). The abilities are the power-ups picked up in this
    /// world, kept as world variables named after the power-up item.
    /// </summary>
    public class PlayerStats
    {
        public int HP = 20;
        public int MP = 10;
        public int STR = 5;
        public int INT = 5;
        public int CON = 5;
        public int LCK = 5;

        public byte Level = 1;
        public int Experience;
        public int Gold;

        public uint Kills;
        public uint DamageTaken;

        public bool HasSlide
        {
            get { return GlobalShare.WorldSaveState.GetBoolValue("pu_slide"); }
        }

        public bool HasLedgegrab
        {
            get { return GlobalShare.WorldSaveState.GetBoolValue("pu_ledgegrab"); }
        }

        public bool HasWalljump
        {
            get { return GlobalShare.WorldSaveState.GetBoolValue("pu_walljump"); }
        }

        public bool HasFlip
        {
            get { return GlobalShare.WorldSaveState.GetBoolValue("pu_flip"); }
        }

        public bool HasParachute
        {
            get { return GlobalShare.WorldSaveState.GetBoolValue("pu_parachute"); }
        }

        public bool HasSnorkel
        {
            get { return GlobalShare.WorldSaveState.GetBoolValue("pu_snorkel"); }
        }

        public bool HasLantern
        {
            get { return GlobalShare.WorldSaveState.GetBoolValue("pu_lantern"); }
        }

        /// <summary>
        /// Total experience needed to reach a level: 0 for level 1, then 100, 300, 600, ... (50 ×
        /// level × (level - 1)).
        /// </summary>
        public static long GetXpForLevel(long level)
        {
            if (level <= 1)
                return 0;
            return 50L * level * (level - 1);
        }

        /// <summary>
        /// The highest level whose experience total is reached, at least 1.
        /// </summary>
        public static int GetLevelForXp(int xp)
        {
            int level = 1;
            while (GetXpForLevel(level + 1) <= xp)
                level++;
            return level;
        }
    }
}
