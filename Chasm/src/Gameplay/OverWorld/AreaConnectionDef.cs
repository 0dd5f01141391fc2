/*
 * Names a linked area and the side it connects on. Save and Load read and write the same order: a
 * string, then the direction as an int.
 */
namespace Chasm.Gameplay.OverWorld
{
    using System.IO;

    
    public struct AreaConnectionDef
    {
        public string Area;
        public Direction LinkSide;

        public void Save(BinaryWriter writer)
        {
            // BinaryWriter rejects a null string, so null or empty is written as "". A null Area
            // therefore loads back as "".
            if (string.IsNullOrEmpty(Area))
            {
                writer.Write("");
            }
            else
            {
                writer.Write(Area);
            }

            writer.Write((int)LinkSide);
        }

        public static AreaConnectionDef Load(BinaryReader reader)
        {
            return new AreaConnectionDef()
                       {
                           Area = reader.ReadString(),
                           LinkSide = (Direction)reader.ReadInt32()
                       };
        }
    }
}
