namespace Chasm.Reporting
{
    /// <summary>
    /// A developer's note about a room, made by the console "note" command and posted by
    /// NetSystem.SendRoomNote, which fills in Email.
    /// </summary>
    public class RoomNote
    {
        public string Note;
        public int RoomId;
        public string RoomName;
        public string Email;
    }
}
