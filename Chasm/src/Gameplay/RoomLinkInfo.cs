/*
 * Carries the state of one pending link during a build: the room instance, its link and
 * definition, plus flags for end caps and room size limits.
 */
using Chasm.Gameplay.OverWorld;

namespace Chasm.Gameplay {
    public class RoomLinkInfo {
        public RoomInstance Instance;
        public int InteriorCount;
        public bool IsEndCap;
        public RoomLink Link;
        public bool NoTallRooms;
        public RoomDefinition RoomDefinition;
        public bool UseBigRoom;

        /// <summary>
        /// With an instance, prints the instance's text, the cap flag and its Y. Without one, falls
        /// back to the type name.
        /// </summary>
        public override string ToString() {
            if (Instance != null) return string.Format("{0} Cap:{1} Y:{2}", Instance, IsEndCap, Instance.Y);
            return base.ToString();
        }
    }
}
