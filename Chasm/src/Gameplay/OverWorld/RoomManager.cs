namespace Chasm.Gameplay.OverWorld
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Lists the room templates under each tag, so dungeons and transitions can pick templates by
    /// tag.
    /// </summary>
    public class RoomManager
    {
        /// <summary>
        /// The loaded table. Empty until Load runs.
        /// </summary>
        public static RoomManager RoomManager1 = new RoomManager();

        /// <summary>
        /// Tag to template names (map file names under Content/maps).
        /// </summary>
        public Dictionary<string, List<string>> RoomTags = new Dictionary<string, List<string>>();

        /// <summary>
        /// Reads "&lt;path&gt;.bin", like the other ".json" databases, and makes it the table in
        /// RoomManager1.
        /// </summary>
        public static void Load(string path)
        {
            using (var reader = new BinaryReader(File.Open(path + ".bin", FileMode.Open, FileAccess.Read)))
            {
                var manager = new RoomManager();
                manager.Load(reader);
                RoomManager1 = manager;
            }
        }

        public void Load(BinaryReader reader)
        {
            RoomTags.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var tag = reader.ReadString();
                var names = new List<string>();
                int nameCount = reader.ReadInt32();
                for (int j = 0; j < nameCount; j++)
                {
                    names.Add(reader.ReadString());
                }
                RoomTags.Add(tag, names);
            }
        }

        /// <summary>
        /// Writes int32 n, then per tag the string tag, int32 m and m template names.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(RoomTags.Count);
            foreach (var pair in RoomTags)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value.Count);
                foreach (var name in pair.Value)
                {
                    writer.Write(name);
                }
            }
        }
    }
}
