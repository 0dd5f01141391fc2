/*
 * Ties a named variation to dungeon IDs, tags and a room limit. Serialization order: name, dungeon
 * count and IDs, tag count and tags, then MaxRooms.
 */
namespace Chasm.Gameplay.OverWorld
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using welsalor.common;

    public class WorldTagVariation
    {
        public string Name { get; set; }
        public List<int> DungeonIds { get; set; }
        public List<string> Tags { get; set; }
        public int MaxRooms { get; set; }

        public WorldTagVariation()
        {
            DungeonIds = new List<int>();
            Tags = new List<string>();
        }

        /// <summary>
        /// Appends to the existing lists rather than replacing them. Loading into a used instance
        /// therefore keeps its earlier entries.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            Name = reader.ReadString();
            int numDungeon = reader.ReadInt32();
            for(int i = 0; i < numDungeon; ++i)
            {
                DungeonIds.Add(reader.ReadInt32());
            }

            int numTags = reader.ReadInt32();
            for(int i = 0; i < numTags; ++i)
            {
                Tags.Add(reader.ReadString());
            }

            MaxRooms = reader.ReadInt32();
        }

        /// <summary>
        /// Each count is written before its items so Load knows how many to read back.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(Name.NullCheck());
            writer.Write(DungeonIds.Count);
            foreach(int i in DungeonIds)
            {
                writer.Write(i);
            }

            writer.Write(Tags.Count);
            foreach(String s in Tags)
            {
                writer.Write(s.NullCheck());
            }

            writer.Write(MaxRooms);
        }
    }
}
