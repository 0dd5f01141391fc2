namespace Chasm.Gameplay.OverWorld
{
    using System.Collections.Generic;
    using System.IO;
    using welsalor.common;

    /// <summary>
    /// Start conditions of an overworld: world variables, the player's level, gold, items and
    /// gear, and the tag variations spread over the dungeons.
    /// </summary>
    public class WorldSettings
    {
        public List<OWVariable> OWVariableSettings { get; set; }

        public int? PlayerLevel { get; set; }

        public int? Gold { get; set; }

        public List<string> InventoryItems { get; set; }

        public List<WorldTagVariation> WorldTagVariations { get; set; }

        /// <summary>
        /// Item ids of the starting gear; empty or null means nothing.
        /// </summary>
        public string Head { get; set; }

        public string Armor { get; set; }

        public string LeftHand { get; set; }

        public string RightHand { get; set; }

        public string Accessory1 { get; set; }

        public string Accessory2 { get; set; }

        public WorldSettings()
        {
            OWVariableSettings = new List<OWVariable>();
            InventoryItems = new List<string>();
            WorldTagVariations = new List<WorldTagVariation>();
        }

        /// <summary>
        /// Reads the fields in the order Save writes them.
        /// </summary>
        public WorldSettings(BinaryReader reader) : this()
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                OWVariableSettings.Add(new OWVariable(reader));
            }
            PlayerLevel = ReadNullable(reader);
            Gold = ReadNullable(reader);
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                InventoryItems.Add(reader.ReadString());
            }
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var variation = new WorldTagVariation();
                variation.Load(reader);
                WorldTagVariations.Add(variation);
            }
            Head = reader.ReadString();
            Armor = reader.ReadString();
            LeftHand = reader.ReadString();
            RightHand = reader.ReadString();
            Accessory1 = reader.ReadString();
            Accessory2 = reader.ReadString();
        }

        /// <summary>
        /// Writes int32 n and n OWVariable, PlayerLevel and Gold (each bool hasValue + int32),
        /// int32 n and n item id strings, int32 n and n WorldTagVariation, then the strings Head,
        /// Armor, LeftHand, RightHand, Accessory1 and Accessory2.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(OWVariableSettings.Count);
            foreach (var variable in OWVariableSettings)
            {
                variable.Save(writer);
            }
            WriteNullable(writer, PlayerLevel);
            WriteNullable(writer, Gold);
            writer.Write(InventoryItems.Count);
            foreach (var item in InventoryItems)
            {
                writer.Write(item);
            }
            writer.Write(WorldTagVariations.Count);
            foreach (var variation in WorldTagVariations)
            {
                variation.Save(writer);
            }
            writer.Write(Head.NullCheck());
            writer.Write(Armor.NullCheck());
            writer.Write(LeftHand.NullCheck());
            writer.Write(RightHand.NullCheck());
            writer.Write(Accessory1.NullCheck());
            writer.Write(Accessory2.NullCheck());
        }

        private static int? ReadNullable(BinaryReader reader)
        {
            if (reader.ReadBoolean())
            {
                return reader.ReadInt32();
            }
            return null;
        }

        private static void WriteNullable(BinaryWriter writer, int? value)
        {
            writer.Write(value != null);
            if (value != null)
            {
                writer.Write(value.Value);
            }
        }
    }
}
