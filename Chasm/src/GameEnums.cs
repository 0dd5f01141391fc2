using Chasm.Gameplay;

namespace Chasm
{
    //This file is where all enums that measure game state should go

    public enum SliceType
    {
        /// <summary>
        /// How a defeated sprite is cut up; None means no slicing.
        /// </summary>
        None,
        Bisect,
        Shard
    }
}

namespace Chasm.Gameplay
{
    /// <summary>
    /// Pages of the in-game menu, stored as a byte.
    /// </summary>
    public enum MenuType : byte
    {
        Stats,
        Equipment,
        Inventory,
        Map
    }

    public enum NPCMenuOption
    {
        Talk,
        Top,
        Buy,
        Sell
    }
}
