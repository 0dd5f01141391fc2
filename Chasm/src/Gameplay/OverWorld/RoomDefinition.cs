namespace Chasm.Gameplay.OverWorld
{
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.Xna.Framework;
    using welsalor.common;

    /// <summary>
    /// Editor data for one fixed room or one generated dungeon of the overworld: its template,
    /// where it sits, its links and, for dungeons, the generation rules.
    /// </summary>
    public class RoomDefinition
    {
        public int Id { get; set; }

        /// <summary>
        /// Map file name under Content/maps, without ".map.bin".
        /// </summary>
        public string RoomName { get; set; }

        /// <summary>
        /// Must equal the Id stored in the map file named by RoomName.
        /// </summary>
        public int RoomTemplateId { get; set; }

        public string Area { get; set; }

        /// <summary>
        /// Position in editor pixels; int.MaxValue on X means not placed.
        /// </summary>
        public Point EditorLocation { get; set; }

        public RoomDefinitionType RoomDefinitionType { get; set; }

        public bool IsDisabled { get; set; }

        public bool IsLocked { get; set; }

        public bool IsStartingRoom { get; set; }

        public bool IsHub { get; set; }

        public bool IsEndCap { get; set; }

        public int? DungeonId { get; set; }

        public int Length { get; set; }

        public List<RoomLink> LeftLinks { get; set; }

        public List<RoomLink> RightLinks { get; set; }

        public List<RoomLink> CustomLinks { get; set; }

        public DungeonDefinition DungeonDefinition { get; set; }

        /// <summary>
        /// Creates whatever link lists and dungeon rules are still missing.
        /// </summary>
        public void Initilaize()
        {
            if (LeftLinks == null)
            {
                LeftLinks = new List<RoomLink>();
            }
            if (RightLinks == null)
            {
                RightLinks = new List<RoomLink>();
            }
            if (CustomLinks == null)
            {
                CustomLinks = new List<RoomLink>();
            }
            if (DungeonDefinition == null)
            {
                DungeonDefinition = new DungeonDefinition();
            }
        }

        public void Load(BinaryReader reader)
        {
            Id = reader.ReadInt32();
            RoomName = reader.ReadString();
            RoomTemplateId = reader.ReadInt32();
            Area = reader.ReadString();
            EditorLocation = reader.ReadPoint();
            RoomDefinitionType = (RoomDefinitionType)reader.ReadInt32();
            IsDisabled = reader.ReadBoolean();
            IsLocked = reader.ReadBoolean();
            IsStartingRoom = reader.ReadBoolean();
            IsHub = reader.ReadBoolean();
            IsEndCap = reader.ReadBoolean();
            DungeonId = null;
            if (reader.ReadBoolean())
            {
                DungeonId = reader.ReadInt32();
            }
            Length = reader.ReadInt32();
            LeftLinks = LoadLinks(reader);
            RightLinks = LoadLinks(reader);
            CustomLinks = LoadLinks(reader);
            DungeonDefinition = new DungeonDefinition();
            DungeonDefinition.Load(reader);
        }

        /// <summary>
        /// Writes int32 Id, string RoomName, int32 RoomTemplateId, string Area, Point
        /// EditorLocation, int32 RoomDefinitionType, bools IsDisabled, IsLocked, IsStartingRoom,
        /// IsHub, IsEndCap, bool hasDungeonId (+ int32 DungeonId), int32 Length, the left, right
        /// and custom links (each int32 n and n RoomLink) and the DungeonDefinition.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            Initilaize();
            writer.Write(Id);
            writer.Write(RoomName.NullCheck());
            writer.Write(RoomTemplateId);
            writer.Write(Area.NullCheck());
            writer.Write(EditorLocation);
            writer.Write((int)RoomDefinitionType);
            writer.Write(IsDisabled);
            writer.Write(IsLocked);
            writer.Write(IsStartingRoom);
            writer.Write(IsHub);
            writer.Write(IsEndCap);
            writer.Write(DungeonId != null);
            if (DungeonId != null)
            {
                writer.Write(DungeonId.Value);
            }
            writer.Write(Length);
            SaveLinks(writer, LeftLinks);
            SaveLinks(writer, RightLinks);
            SaveLinks(writer, CustomLinks);
            DungeonDefinition.Save(writer);
        }

        private static List<RoomLink> LoadLinks(BinaryReader reader)
        {
            var links = new List<RoomLink>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var link = new RoomLink();
                link.Load(reader);
                links.Add(link);
            }
            return links;
        }

        private static void SaveLinks(BinaryWriter writer, List<RoomLink> links)
        {
            writer.Write(links.Count);
            foreach (var link in links)
            {
                link.Save(writer);
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", Id, RoomName);
        }
    }
}
