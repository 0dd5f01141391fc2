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

    /// <summary>
    /// Kind of an editor link. Only Normal links are followed when fixed rooms are instanced
    /// recursively.
    /// </summary>
    public enum LinkType
    {
        Normal
    }

    /// <summary>
    /// Marks on a room instance, combined with |. The map colours a room by them.
    /// </summary>
    [System.Flags]
    public enum RoomFlags
    {
        None = 0,
        Secret = 1,
        HubConnector = 2,
        DoorConnections = 4,
        NormalDoors = 8,
        Portal = 16,
        Shrine = 32,
        CampFire = 64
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
