namespace Chasm.Gameplay.OverWorld
{
    using System.IO;
    using welsalor.common;

    /// <summary>
    /// A rule that picks room templates for a dungeon from a RoomManager tag.
    /// </summary>
    public class TagDefinition
    {
        public string Tag { get; set; }

        public TagCondition Condition { get; set; }

        /// <summary>
        /// MinMax takes between Min and Max rooms of the tag, both inclusive.
        /// </summary>
        public int Min { get; set; }

        public int Max { get; set; }

        /// <summary>
        /// Percent chance that a Chance rule removes each room of the tag.
        /// </summary>
        public int Chance { get; set; }

        /// <summary>
        /// For end caps: 0 or less is a true end cap, more makes a corridor of that length.
        /// </summary>
        public int Length { get; set; }

        public void Load(BinaryReader reader)
        {
            Tag = reader.ReadString();
            Condition = (TagCondition)reader.ReadInt32();
            Min = reader.ReadInt32();
            Max = reader.ReadInt32();
            Chance = reader.ReadInt32();
            Length = reader.ReadInt32();
        }

        /// <summary>
        /// Writes string Tag, then int32 Condition, Min, Max, Chance and Length.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(Tag.NullCheck());
            writer.Write((int)Condition);
            writer.Write(Min);
            writer.Write(Max);
            writer.Write(Chance);
            writer.Write(Length);
        }
    }
}
