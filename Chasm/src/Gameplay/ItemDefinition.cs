/*
 * Describes an item condition that names either one item or a whole ItemType, with a count and
 * flags for equipped and not held. Save and Load write and read the fields in matching order.
 */
using System;

namespace Chasm.Gameplay
{
    public struct ItemDefinition
    {
        public string Item { get; set; }
        public int Count { get; set; }
        public bool IsType { get; set; }
        public ItemType ItemType { get; set; }
        public bool Equipped { get; set; }
        public bool NotHave { get; set; }

        public void Save(System.IO.BinaryWriter writer)
        {
            // IsType is written first because Load reads it to decide whether the next string is
            // an ItemType name or an item name. Only one of Item and ItemType is ever stored.
            writer.Write(IsType);
            if(IsType)
                writer.Write(ItemType.ToString());
            else
                writer.Write(Item);
            writer.Write(Count);
            writer.Write(Equipped);
            writer.Write(NotHave);
        }

        public void Load(System.IO.BinaryReader reader)
        {
            IsType = reader.ReadBoolean();
            if (IsType)
                ItemType = (ItemType) Enum.Parse(typeof (ItemType), reader.ReadString());
            else
                Item = reader.ReadString();
            Count = reader.ReadInt32();
            Equipped = reader.ReadBoolean();
            NotHave = reader.ReadBoolean();
        }

        public override string ToString()
        {
            // Example: NotHave and Equipped with Item "key" and Count 1 give "No EQ key :1". With
            // neither flag set the result starts with a space, as in " key :1".
            string desc;
            if (NotHave)
                desc = "No";
            else desc = "";
            if (Equipped)
                desc += " EQ";
            if (IsType)
                return string.Format("{0} {1} :{2}", desc, ItemType, Count);
            else
                return string.Format("{0} {1} :{2}", desc, Item, Count);
        }
    }
}
