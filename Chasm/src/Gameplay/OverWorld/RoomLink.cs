namespace Chasm.Gameplay.OverWorld
{
    using System.IO;

    /// <summary>
    /// An editor link from one door of a room definition to a door of another definition.
    /// </summary>
    public class RoomLink
    {
        /// <summary>
        /// The door on this side: a screen row for side links, a prop id for custom links.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// -1 means the link is not connected.
        /// </summary>
        public int DestinationRoomId { get; set; }

        public int DestinationLinkId { get; set; }

        public LinkDirection LinkDirection { get; set; }

        public LinkType LinkType { get; set; }

        public void Load(BinaryReader reader)
        {
            Id = reader.ReadInt32();
            DestinationRoomId = reader.ReadInt32();
            DestinationLinkId = reader.ReadInt32();
            LinkDirection = (LinkDirection)reader.ReadInt32();
            LinkType = (LinkType)reader.ReadInt32();
        }

        /// <summary>
        /// Writes int32 Id, DestinationRoomId, DestinationLinkId, LinkDirection and LinkType.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(Id);
            writer.Write(DestinationRoomId);
            writer.Write(DestinationLinkId);
            writer.Write((int)LinkDirection);
            writer.Write((int)LinkType);
        }
    }
}
