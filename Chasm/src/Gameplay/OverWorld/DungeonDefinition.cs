namespace Chasm.Gameplay.OverWorld
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Generation rules of a dungeon definition: its flags, the tag rules for main, interior and
    /// end-cap rooms, and its difficulty.
    /// </summary>
    public class DungeonDefinition
    {
        public List<DungeonFlags> Flags { get; set; }

        public List<TagDefinition> Tags { get; set; }

        public List<TagDefinition> RandomTags { get; set; }

        public List<TagDefinition> EndCapTags { get; set; }

        public float Difficulty { get; set; }

        public bool NoSpecialDrops { get; set; }

        public DungeonDefinition()
        {
            Flags = new List<DungeonFlags>();
            Tags = new List<TagDefinition>();
            RandomTags = new List<TagDefinition>();
            EndCapTags = new List<TagDefinition>();
            Difficulty = 1f;
        }

        /// <summary>
        /// Reads into the lists made by the constructor, so call it on a fresh object.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Flags.Add((DungeonFlags)reader.ReadInt32());
            }
            LoadTags(reader, Tags);
            LoadTags(reader, RandomTags);
            LoadTags(reader, EndCapTags);
            Difficulty = reader.ReadSingle();
            NoSpecialDrops = reader.ReadBoolean();
        }

        /// <summary>
        /// Writes int32 n and n int32 flags, then Tags, RandomTags and EndCapTags (each int32 n and
        /// n TagDefinition), float Difficulty and bool NoSpecialDrops.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(Flags.Count);
            foreach (var flag in Flags)
            {
                writer.Write((int)flag);
            }
            SaveTags(writer, Tags);
            SaveTags(writer, RandomTags);
            SaveTags(writer, EndCapTags);
            writer.Write(Difficulty);
            writer.Write(NoSpecialDrops);
        }

        private static void LoadTags(BinaryReader reader, List<TagDefinition> tags)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var tag = new TagDefinition();
                tag.Load(reader);
                tags.Add(tag);
            }
        }

        private static void SaveTags(BinaryWriter writer, List<TagDefinition> tags)
        {
            writer.Write(tags.Count);
            foreach (var tag in tags)
            {
                tag.Save(writer);
            }
        }
    }
}
