/*
 * Holds the room templates and links used while generating one dungeon. Reset reuses the same list
 * objects for the next dungeon.
 */
namespace Chasm.Gameplay.OverWorld
{
    using System.Collections.Generic;

    public class DungeonGenConfig
    {
        public List<RoomLinkInfo> RoomLinks = new List<RoomLinkInfo>();
        public List<RoomTemplate> interiors = new List<RoomTemplate>();
        public List<RoomTemplate> templates = new List<RoomTemplate>();
        public List<RoomTemplate> Uniques = new List<RoomTemplate>();



        public RoomDefinition DungeonDefinition;

        /// <summary>
        /// Clears all four lists and swaps in the new definition; it allocates no new lists.
        /// </summary>
        public void Reset(RoomDefinition dungeon)
        {
            this.DungeonDefinition = dungeon;
            RoomLinks.Clear();
            templates.Clear();
            interiors.Clear();
            Uniques.Clear();
        }
    }
}
