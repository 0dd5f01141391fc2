/*
 * Bundles reusable lists, queues, sets and a room grid that dungeon building fills and reads as
 * scratch state. Reset empties most of them between builds. Because Clear keeps a list's capacity,
 * the sizes given at construction serve only as starting capacities and the storage is reused
 * across builds.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

#region Using

#endregion

namespace Chasm.Gameplay {
    /// <summary>
    /// Convenience wrapper class for the DungeonBuilder. This class contains link sets, as well as other
    /// resource lists used to manually construct dungeons and cache them for use. This class is bound to
    /// the DungeonBuilder and reset after each dungeon is built.
    /// </summary>
    public class DungeonBuildLists {
        /// <summary>
        /// Clears every collection except DungeonGrid, RoomCache and RoomsCreated, which keep their
        /// contents across Reset calls. Code that needs a fresh grid or an empty cache must clear
        /// those itself.
        /// </summary>
        public void Reset() {
            R1x1DoorRooms.Clear();
            L1x1DoorRooms.Clear();
            PreFilterdTemplates.Clear();
            RightBoundaries.Clear();
            LeftBoundaries.Clear();
            LeftBoundaries.Clear();
            LeftLinks.Clear();
            RightLinks.Clear();
            EndCaps.Clear();
            UniqueDungeons.Clear();
            AvailableBranches.Clear();
            MatchingTemplates.Clear();
            InstanceLookUp.Clear();
            RoomIstancesAdded.Clear();
            PlacedLinks.Clear();
            MustUseTemplates.Clear();
            tempRoomCache.Clear();
            HashedInteriors.Clear();
            removeDungeon2.Clear();
            tempdoors.Clear();
            doorsRightTemp.Clear();
            doorsLeftTemp.Clear();
            tempRoomList.Clear();
            leftDoors.Clear();
            rightDoors.Clear();
            placeCache.Clear();
            TmpLinkInfo.Clear();
            rightTemplates.Clear();
            leftTemplate.Clear();
            removeDungeon3.Clear();
            DungeonRooms.Clear();
        }

        #region Public Members

        public List<RoomInstance> AvailableBranches = new List<RoomInstance>(10);
        /// <summary>
        /// The two door-id sets ignore duplicate adds, while tempdoors below is a list that keeps
        /// them.
        /// </summary>
        public HashSet<int> doorsLeftTemp = new HashSet<int>();
        public HashSet<int> doorsRightTemp = new HashSet<int>();
        /// <summary>
        /// Fixed at 550 by 450; indices outside that range throw IndexOutOfRangeException. Reset
        /// does not clear it.
        /// </summary>
        public RoomInstance[,] DungeonGrid = new RoomInstance[550, 450];

        public HashSet<RoomInstance> DungeonRooms = new HashSet<RoomInstance>();

        /// <summary>
        /// EndCaps, LeftLinks and RightLinks are queues, so links come out in the order they were
        /// added.
        /// </summary>
        public Queue<RoomLinkInfo> EndCaps = new Queue<RoomLinkInfo>(5);

        public HashSet<int> HashedInteriors = new HashSet<int>();

        /// <summary>
        /// Dictionary.Add on this map throws on a repeated key, while its indexer overwrites.
        /// </summary>
        public Dictionary<int, RoomInstance> InstanceLookUp = new Dictionary<int, RoomInstance>();

        public List<RoomTemplate> L1x1DoorRooms = new List<RoomTemplate>();
        public List<Point> LeftBoundaries = new List<Point>(5);
        public List<Vector2> leftDoors = new List<Vector2>(5);

        public Queue<RoomLinkInfo> LeftLinks = new Queue<RoomLinkInfo>();

        public List<RoomTemplate> MatchingTemplates = new List<RoomTemplate>(40);

        public List<RoomTemplate> MustUseTemplates = new List<RoomTemplate>(4);
        public List<SetupDoorInfo> placeCache = new List<SetupDoorInfo>();

        public List<RoomLinkInfo> PlacedLinks = new List<RoomLinkInfo>(5);
        public List<RoomTemplate> PreFilterdTemplates = new List<RoomTemplate>(60); //1 Conn side only list of primed templates.

        public List<RoomTemplate> R1x1DoorRooms = new List<RoomTemplate>();


        /// <summary>
        /// removeDungeon2 is a set that drops duplicate rooms, while removeDungeon3 is a list that
        /// keeps order and duplicates.
        /// </summary>
        public HashSet<RoomInstance> removeDungeon2 = new HashSet<RoomInstance>();
        public List<RoomInstance> removeDungeon3 = new List<RoomInstance>();

        public List<Point> RightBoundaries = new List<Point>(5);
        public List<Vector2> rightDoors = new List<Vector2>(5);

        public Queue<RoomLinkInfo> RightLinks = new Queue<RoomLinkInfo>();

        /// <summary>
        /// Starts with room for 100 items, and Reset never empties it.
        /// </summary>
        public Stack<RoomInstance> RoomCache = new Stack<RoomInstance>(100);

        public List<RoomInstance> RoomIstancesAdded = new List<RoomInstance>(15);

        /// <summary>
        /// Not cleared by Reset, so rooms added here build up across builds until a caller clears
        /// it.
        /// </summary>
        public List<RoomInstance> RoomsCreated = new List<RoomInstance>();

        public List<int> tempdoors = new List<int>();

        public HashSet<int> tempRoomCache = new HashSet<int>();

        public List<RoomInstance> tempRoomList = new List<RoomInstance>();

        public List<RoomLinkInfo> TmpLinkInfo = new List<RoomLinkInfo>(5);

        public List<RoomTemplate> leftTemplate = new List<RoomTemplate>(); //actually a temp list, but I need it to stick around.

        public List<RoomTemplate> rightTemplates = new List<RoomTemplate>(); //actually a temp list, but I need it to stick around.

        public HashSet<int> UniqueDungeons = new HashSet<int>();

        #endregion
    }
}
