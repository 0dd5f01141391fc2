using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.IO;

namespace Chasm.Gameplay.OverWorld
{
    /// <summary>
    /// LoadGame must read the same values, types and order that SaveGame wrote.
    /// </summary>
    public interface ISaveGame
    {
        bool IsSavable { get; }
        void SaveGame(BinaryWriter writer);
        void LoadGame(BinaryReader reader);
    }

    /// <summary>
    /// Not flags: members count up from None = 0, so Dark | Backtrack gives TallHub (1 | 2 = 3).
    /// </summary>
    public enum DungeonFlags
    {
        None = 0,
        Dark,
        Backtrack,
        TallHub,
        BuildUp,
        BuildDown,
        Secret
    }

    public enum LinkDirection
    {
        Left,
        Right,
        Custom
    }

    public enum RoomDefinitionType
    {
        Room,
        Dungeon
    }

    public enum RoomLinkType
    {
        RoomToRoom,
        RoomToDungeon
    }

    public enum TagCondition
    {
        MinMax,
        MustHave,
        MustNotHave,
        Chance,
    }

    /// <summary>
    /// This event defines the behavior of the transition blend.
    /// </summary>
    public enum TransitionType
    {
        None,
        SlowFade,
        FastFade
    }
}
