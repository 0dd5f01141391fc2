/*
 * A record of a room at position X, Y, naming its template and whether it has been discovered.
 */
namespace Chasm.Gameplay
{
    public class RoomStorage
    {
        public string TemplateName;
        public int X, Y;
        public bool IsDiscovered;
        public RoomStorage(string key, int x, int y, bool isDiscovered)
        {
            TemplateName = key;
            X = x;
            Y = y;
            IsDiscovered = isDiscovered; 
        }
    }
}
