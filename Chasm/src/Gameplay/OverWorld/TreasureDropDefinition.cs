/*
 * Describes a possible treasure drop: either a set of item types or one fixed item ID, with a
 * treasure class and a dropped flag.
 */
namespace Chasm.Gameplay.OverWorld
{
    using System;
    using System.Collections.Generic;

    public class TreasureDropDefinition
    {
        public List<ItemType> Types;
        public int TreasureClass;
        public bool IsDropped;
        public String ItemId;

        /// <summary>
        /// Leaves ItemId null; the other constructor leaves Types null, so callers must check which
        /// one was used.
        /// </summary>
        public TreasureDropDefinition(int treasureClass, params ItemType[] types)
        {
            TreasureClass = treasureClass;
            Types = new List<ItemType>(types);
        }

        public TreasureDropDefinition(int treasureClass, String id)
        {
            TreasureClass = treasureClass;
            ItemId = id;
        }
    }
}
