/*
 * Defines bestiary entry data, gear menu kinds and the interface each menu screen implements.
 */
using Microsoft.Xna.Framework.Graphics;
using Chasm.Gameplay;

namespace Chasm.Menus
{
    public struct BestiaryItem
    {
        public EnemySpawnData SpawnData;
        public EnemyCounter EnemyCounter;
    }

    public enum GearMenuType : byte
    {
        /// <summary>
        /// Byte-backed bit values 1 and 2, so both kinds combined give 3.
        /// </summary>
        OffensiveGear = 1 << 0,
        DefensiveGear = 1 << 1,
    }

    public interface MenuScreen
    {
        bool DrawCovered { get; }
        bool PausesWorld { get; }
        bool Active { get; set; }
        void Update(float elapsedTime, bool focused);
        void Draw(SpriteBatch sb, float opacity);
    }
}
