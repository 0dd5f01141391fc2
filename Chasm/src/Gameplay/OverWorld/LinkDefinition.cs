namespace Chasm.Gameplay.OverWorld
{
    using System.IO;
    using Microsoft.Xna.Framework;
    using welsalor.common;

    /// <summary>
    /// One door of a room instance: the room and door it leads to, where the player appears there,
    /// and for custom doors the editor vector between the two rooms. A value type, so a link read
    /// out of a door dictionary must be written back after it is changed.
    /// </summary>
    public struct LinkDefinition
    {
        /// <summary>
        /// -1 means the door leads nowhere.
        /// </summary>
        public int DestinationRoomId;

        public int DestinationDoorId;

        /// <summary>
        /// Zero means not worked out yet.
        /// </summary>
        public Vector2 SpawnPoint;

        public Vector2 Vector;

        /// <summary>
        /// Reads the fields in the order Save writes them.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            DestinationRoomId = reader.ReadInt32();
            DestinationDoorId = reader.ReadInt32();
            SpawnPoint = reader.ReadVector2();
            Vector = reader.ReadVector2();
        }

        /// <summary>
        /// Writes int32 DestinationRoomId, int32 DestinationDoorId, Vector2 SpawnPoint and Vector2
        /// Vector.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(DestinationRoomId);
            writer.Write(DestinationDoorId);
            writer.Write(SpawnPoint);
            writer.Write(Vector);
        }
    }
}
