namespace Chasm.Gameplay
{
    /// <summary>
    /// Damage dealt to the player by the world rather than by enemies. The save's difficulty
    /// scales these like any other hit (WorldSaveState.GetDamageMultiplyer).
    /// </summary>
    public static class GameDamages
    {
        /// <summary>
        /// Fixed damage of a hit from a trap or hazard prop.
        /// </summary>
        public static class Props
        {
            public const int ArrowTrap = 8;
            public const int CatacombsSpikePlate = 8;
            public const int KeepSpikePlate = 12;
            public const int SawBlade = 12;
            public const int KeepMaceBall = 15;
            public const int DarkCataSawblade = 18;
            public const int Crusher = 20;
            public const int ElectricArc = 10;
            public const int SparkTube = 10;
            public const int EnergyGate = 10;
            public const int FlameVent = 10;
            public const int OilSkull = 10;
            public const int LavaBall = 12;
            public const int LavaDripper = 8;
            public const int LavaGeyser = 15;
        }

        /// <summary>
        /// Damage from the tiles the player stands or swims in. Each value is a fraction of HPMax
        /// taken per tick, except TempleElectricRail, which is a fixed amount.
        /// </summary>
        public static class Ooze
        {
            public const float MinesGas = 0.05f;
            public const float CataBlood = 0.05f;
            public const float GardensSludge = 0.05f;
            public const float KeepOil = 0.05f;
            public const float MagmaLava = 0.1f;
            public const float GardensThorns = 0.1f;
            public const int TempleElectricRail = 15;
        }
    }
}
