using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using welsalor.common;

namespace Chasm.Gameplay
{
    /// <summary>
    /// The player's part of a save slot: name, position, gear, items, stats and time played.
    /// Load reads the fields in the order Save writes them.
    /// </summary>
    public class PlayerSaveData
    {
        public string Name;
        public DateTime SaveDateTime;
        public Vector2 PositionF;
        public int HPCurrent;
        public int MPCurrent;
        public TimeSpan TimePlayed;

        /// <summary>
        /// Explored share shown on the save slot, such as "45.7%".
        /// </summary>
        public string Explored;

        public PlayerStats Stats;

        public Item EQAcc1;
        public Item EQAcc2;
        public Item EQBody;
        public Item EQHead;
        public Item ItemHand;
        public Item WeaponHand;

        public List<Item> ItemsAccessories = new List<Item>();
        public List<Item> ItemsBody = new List<Item>();
        public List<Item> ItemsActiveHand = new List<Item>();
        public List<Item> ItemsWeaponHand = new List<Item>();
        public List<Item> ItemsHead = new List<Item>();
        public List<Item> ItemsInventory = new List<Item>();

        /// <summary>
        /// Writes string Name, int64 SaveDateTime (DateTime.ToBinary), Vector2 PositionF, int32
        /// HPCurrent and MPCurrent, int64 TimePlayed ticks, string Explored, the stats (int32 HP, MP,
        /// STR, INT, CON, LCK, byte Level, int32 Experience, Gold, uint32 Kills, DamageTaken), the six
        /// equipped items (EQAcc1, EQAcc2, EQBody, EQHead, ItemHand, WeaponHand) and the six item
        /// lists (accessories, body, active hand, weapon hand, head, inventory; each int32 n and n
        /// items). An item is written by Item.Save; a missing one as "null".
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(Name.NullCheck());
            writer.Write(SaveDateTime.ToBinary());
            writer.Write(PositionF);
            writer.Write(HPCurrent);
            writer.Write(MPCurrent);
            writer.Write(TimePlayed.Ticks);
            writer.Write(Explored.NullCheck());

            var stats = Stats ?? new PlayerStats();
            writer.Write(stats.HP);
            writer.Write(stats.MP);
            writer.Write(stats.STR);
            writer.Write(stats.INT);
            writer.Write(stats.CON);
            writer.Write(stats.LCK);
            writer.Write(stats.Level);
            writer.Write(stats.Experience);
            writer.Write(stats.Gold);
            writer.Write(stats.Kills);
            writer.Write(stats.DamageTaken);

            SaveItem(writer, EQAcc1);
            SaveItem(writer, EQAcc2);
            SaveItem(writer, EQBody);
            SaveItem(writer, EQHead);
            SaveItem(writer, ItemHand);
            SaveItem(writer, WeaponHand);

            SaveItems(writer, ItemsAccessories);
            SaveItems(writer, ItemsBody);
            SaveItems(writer, ItemsActiveHand);
            SaveItems(writer, ItemsWeaponHand);
            SaveItems(writer, ItemsHead);
            SaveItems(writer, ItemsInventory);
        }

        /// <summary>
        /// The save version is handed to Item.Load, which knows the item fields of older saves.
        /// </summary>
        public void Load(BinaryReader reader, float version)
        {
            Name = reader.ReadString();
            SaveDateTime = DateTime.FromBinary(reader.ReadInt64());
            PositionF = reader.ReadVector2();
            HPCurrent = reader.ReadInt32();
            MPCurrent = reader.ReadInt32();
            TimePlayed = new TimeSpan(reader.ReadInt64());
            Explored = reader.ReadString();

            Stats = new PlayerStats();
            Stats.HP = reader.ReadInt32();
            Stats.MP = reader.ReadInt32();
            Stats.STR = reader.ReadInt32();
            Stats.INT = reader.ReadInt32();
            Stats.CON = reader.ReadInt32();
            Stats.LCK = reader.ReadInt32();
            Stats.Level = reader.ReadByte();
            Stats.Experience = reader.ReadInt32();
            Stats.Gold = reader.ReadInt32();
            Stats.Kills = reader.ReadUInt32();
            Stats.DamageTaken = reader.ReadUInt32();

            EQAcc1 = Item.Load(reader, version);
            EQAcc2 = Item.Load(reader, version);
            EQBody = Item.Load(reader, version);
            EQHead = Item.Load(reader, version);
            ItemHand = Item.Load(reader, version);
            WeaponHand = Item.Load(reader, version);

            LoadItems(reader, version, ItemsAccessories);
            LoadItems(reader, version, ItemsBody);
            LoadItems(reader, version, ItemsActiveHand);
            LoadItems(reader, version, ItemsWeaponHand);
            LoadItems(reader, version, ItemsHead);
            LoadItems(reader, version, ItemsInventory);
        }

        private static void SaveItem(BinaryWriter writer, Item item)
        {
            if (item == null)
            {
                writer.Write("null");
            }
            else
            {
                item.Save(writer);
            }
        }

        private static void SaveItems(BinaryWriter writer, List<Item> items)
        {
            writer.Write(items.Count);
            foreach (var item in items)
            {
                SaveItem(writer, item);
            }
        }

        private static void LoadItems(BinaryReader reader, float version, List<Item> items)
        {
            items.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                items.Add(Item.Load(reader, version));
            }
        }
    }
}
