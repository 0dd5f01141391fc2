/*
 * Builds a dungeon as a set of room instances laid out on a shared cell grid. Chains of rooms grow
 * from an anchor room, and each pre-linked room group passed in as a connection is attached at the
 * end of a chain. Whole attempts are retried until every group, end cap and required interior
 * template is placed, or null is returned after the last attempt. All state is static: Lists holds
 * the grid, queues, caches and scratch sets; TemplateCount steers template choice towards less
 * used templates; _overworldManager supplies template lookup and the existing rooms that the
 * recursive walkers follow through linked doors. After layout, rooms with leftover open doors are
 * swapped for matching templates, given side rooms, or sealed with wall props and crates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Chasm.Gameplay.OverWorld;
using static Chasm.Gameplay.OverWorld.RoomManager;
using Chasm.Gameplay.Props;
using welsalor.common;
using welsalor.common.Linq;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay
{
    /// <summary>
    /// All members are static, so two Generate calls running at the same time would overwrite each
    /// other's grid, queues and id counters.
    /// </summary>
    public static class DungeonGenerator
    {                      
        #region Fields
        /// <summary>
        /// Assigned only by Generate and cleared by Reset. CreateRoomInstance, GetRoomDemensions
        /// and the recursive walkers read templates and existing rooms through it, so they need a
        /// Generate call in progress or already made.
        /// </summary>
        private static OverWorldManager _overworldManager;

        /// <summary>
        /// Rooms placed by chains in the current attempt. Zero means the first chain, grown from
        /// the anchor, has not placed anything yet; that is how the chain loop knows to run its
        /// anchor pass. RemoveInstance decrements it and clamps it at zero.
        /// </summary>
        private static int _roomCount;
        #endregion

        #region Properties
        /// <summary>
        /// Backing counters for NextChestId and NextPropId. Each property read decrements before
        /// returning, so the first chest id handed out is -2 and the first prop id is int.MaxValue
        /// - 1. Merely reading the property, even for logging, uses up an id.
        /// </summary>
        private static int ChestId=-1;
        private static int PropId=int.MaxValue;
        public static int NextChestId {get{ChestId--;return ChestId;}}
        public static int NextPropId {get{PropId--;return PropId;}}        
        /// <summary>
        /// Next id that GetId hands out. Ids count down from -2 (-2, -3, -4...), so a room created
        /// later has a smaller id. Generate relies on this when it lets later chains branch only
        /// from lastBranch and rooms created after it. Reset sets it back to -2.
        /// </summary>
        public static int InstanceId = -2;

        public static Dictionary<string, List<Crate>> Crates = new Dictionary<string, List<Crate>>();      

        /// <summary>
        /// Per-template usage counts for the current attempt. They are seeded from the caller's
        /// templatesUsed at the start of every attempt and raised each time a chain places a
        /// template. CompareTempalte reads them so that SortTemplate moves less used templates to
        /// the front.
        /// </summary>
        private static Dictionary<RoomTemplate, int> TemplateCount =
            new Dictionary<RoomTemplate, int>();
        /// <summary>
        /// Counts RoomInstance objects newly allocated by CreateRoomInstance; instances recycled
        /// from Lists.RoomCache do not raise it.
        /// </summary>
        public static int RoomCount { get; set; }
        /// <summary>
        /// Running total of crates placed by CreateBlockages; Reset leaves it unchanged.
        /// </summary>
        public static int CrateCount = 0;
        /// <summary>
        /// Grid, queues and scratch collections shared by every method. Most are reused with Clear
        /// instead of being recreated. A helper that clears one must not run while a caller still
        /// needs that collection; for example, HasCustomDoors and CheckCustomDoorSpacing clear
        /// tempRoomCache when given no parent set.
        /// </summary>
        public static DungeonBuildLists Lists = new DungeonBuildLists();
        public static Action<Point, RoomInstance> StepAction;


        public enum StepType
        {
            FailFit = 0,FailedEndCap = 1
        }

        #endregion
        #region Static Methods
        #region GenerationMethods
        /// <summary>
        /// Lays out one dungeon and returns Lists.DungeonRooms itself, not a copy, so the next
        /// Generate call clears and refills the same set. Returns null after 201 failed attempts.
        /// Throws when troomTemplates is empty, when no connection has a set editor X, or when an
        /// end cap has no usable door. The caller's templatesUsed is updated in place. The
        /// RoomLinkInfo objects in connections are reordered, and flags such as UseBigRoom,
        /// InteriorCount, NoTallRooms and IsEndCap are changed on them.
        /// </summary>
        public static HashSet<RoomInstance> Generate(OverWorldManager overWorld,
           RoomDefinition roomDefinition, List<RoomLinkInfo> connections, List<RoomTemplate> troomTemplates,
           List<RoomTemplate> interiorTemplates, Dictionary<RoomTemplate, int> templatesUsed, DungeonGenSettings settings)
        {
            // Chain sections are drawn only from troomTemplates, so with none nothing could be
            // placed in any attempt.
            if (troomTemplates.Count == 0)
            {

                throw new Exception( "No Templates available for dungeon");
            }
            // resdef supplies the build flags and the difficulty; dungeonId and areaName are
            // stamped on the finished rooms at the end.
            var resdef = roomDefinition.DungeonDefinition;
            var dungeonId = roomDefinition.Id;
            var areaName = roomDefinition.Area;
            TemplateCount.Clear();
           
            _overworldManager = overWorld;
            DungeonStats dungeonStats = null;
         
            // Used only to log how many seconds generation took.
            DateTime startTime = DateTime.Now;

            _roomCount = 0;
            var totalScreens = 0;
            int attempt = 0;

            Lists.Reset();           
            // Starts true and is set back to true at the end of every attempt, so the
            // grid-clearing loop below runs once at the start of each attempt, before the anchor
            // group is drawn again.
            bool debug = true;
            // When SwapTemplates is set, the pass that swaps rooms with open doors for
            // better-fitting templates is skipped, and every such room goes straight to
            // CreateSideRooms.
            bool swapTemplates = false;
            if(settings!=null)
            {
                swapTemplates = settings.SwapTemplates;
            }

            // Sorts the templates into pools once per call. 1x1 templates are dropped. Templates
            // with exactly one door go to L1x1DoorRooms if they have a left door and to
            // R1x1DoorRooms otherwise. Everything else becomes PreFilterdTemplates, the pool that
            // chain sections are drawn from.
            for (int i = 0; i < troomTemplates.Count; i++)
            {
                var item = troomTemplates[i];
                if (item.Width == 1 && item.Height == 1)
                {
                    continue;
                }
                if(item.TotalDoors==1)
                {
                    if(item.LeftDoors.Count >0)
                    {
                        Lists.L1x1DoorRooms.Add(item);
                    }
                    else
                    {
                        Lists.R1x1DoorRooms.Add(item);
                    }
                }
                else
                {
                    Lists.PreFilterdTemplates.Add(item);
                }
            }
            // build is true only for BuildDown; needsBuildDown is true for BuildDown or BuildUp.
            // build also flips the direction in which a template's matching door is searched, and
            // needsBuildDown makes the end-cap check strict when choosing door rows.
            bool build = resdef.Flags.Contains(DungeonFlags.BuildDown);
            bool needsBuildDown = build || resdef.Flags.Contains(DungeonFlags.BuildUp);

            RoomInstance initial = null;

            // Ids of interior templates that must appear in the dungeon. Placing one of them
            // counts towards the link's InteriorCount; removing one puts its template back into
            // MustUseTemplates.
            foreach (var item in interiorTemplates)
            {
                Lists.HashedInteriors.Add(item.Id);
            }
            // Each pass is one full attempt. Apart from exceptions, the only exits are the null
            // return below and the break taken once every end cap is placed; any other outcome
            // starts a fresh attempt.
            while (true)
            {
                //Try 200 times

                if(attempt > 200)
                {
           
                    // attempt is incremented after this check, so 201 attempts run before giving
                    // up. Callers must handle a null result.
                    return null;
                }
                // Shuffling first makes the order among links that compare equal differ between
                // attempts. The sort itself only moves end-cap-like links to the end and then
                // orders by editor Y.
                connections.Shuffle();
                connections.Sort((a, b) => {

                    // Both checks use IsEndCaper, so a link that has doors on only one side is
                    // treated as end-cap-like on either side of the comparison.
                    if (IsEndCaper(a, false) && !IsEndCaper(b, false))
                    {
                        // A positive result places a after b, so end-cap-like links end up at the
                        // back of the list.
                        return 1;
                    }
                    else if (!IsEndCaper(a, false) && IsEndCaper(b, false))
                    {
                        return -1;
                    }

                    // Links of the same kind are ordered by editor Y, smallest first.
                    return a.RoomDefinition.EditorLocation.Y.CompareTo(b.RoomDefinition.EditorLocation.Y);
                });
                attempt++;
                // Per-attempt queues and sets are emptied here; PreFilterdTemplates and the
                // single-door lists filled above are kept for all attempts.
                Lists.LeftLinks.Clear();
                Lists.RightLinks.Clear();
                Lists.LeftBoundaries.Clear();
                Lists.RightBoundaries.Clear();
                Lists.UniqueDungeons.Clear();
                Lists.EndCaps.Clear();
                Lists.PlacedLinks.Clear();
                Lists.MustUseTemplates.Clear();
                // Every interior template starts each attempt as required. Successful placements
                // remove entries and rollbacks add them back.
                for (int i = 0; i < interiorTemplates.Count; i++)
                {
                    var item = interiorTemplates[i];
                    Lists.MustUseTemplates.Add(item);
                }
                // Unique templates already used by earlier dungeons (count above zero in
                // templatesUsed) are barred from this one.
                foreach (var item in templatesUsed.Keys)
                {

                    if (item.IsUnique &&
                        templatesUsed[item] > 0)
                    {
                        Lists.UniqueDungeons.Add(item.Id);
                    }
                }
                RoomLinkInfo rl = null;
                // Resets per-attempt link flags and picks the anchor: the first locked link whose
                // editor X is set. Int32.MaxValue marks an unset X.
                for (int i = 0; i < connections.Count; i++)
                {
                    var item = connections[i];
                    if (Lists.MustUseTemplates.Count > 0 &&
                       !item.IsEndCap && !item.NoTallRooms)
                    {
                        // While required interiors remain, a non-end-cap link without NoTallRooms
                        // asks for three required placements on the chain leading to it. The chain
                        // loop only keeps a chain going for this reason once at most one such link
                        // is still pending.
                        item.InteriorCount = 3;

                    }
                    // UseBigRoom is recalculated from scratch each attempt by the counting loop
                    // below.
                    item.UseBigRoom = false;
                    if (rl == null)
                    {
                        if (item.RoomDefinition.IsLocked &&
                            item.RoomDefinition.EditorLocation.X != Int32.MaxValue)
                            rl = item;
                    }
                }
                // Both counts start at 2 and drop by one for each link on that side, anchor
                // included. Interior templates with several doors on one side give some of the
                // count back. Whatever stays negative is how many links get UseBigRoom below.
                int leftToMatch = 2;
                int rightToMatch = 2;

                // Without a locked anchor, the first link with a set editor X becomes the anchor,
                // locked or not. Given the sort above, this favours non-end-cap links with the
                // smallest editor Y.
                if (rl == null)
                {
                    for (int i = 0; i < connections.Count; i++)
                    {
                        var item = connections[i];
                        if (item.RoomDefinition.EditorLocation.X != Int32.MaxValue)
                        {
                            rl = item;
                            break;
                        }
                    }
                }
                // Every other link is detached from the grid and queued. A Left link opens its
                // group's right door at DestinationLinkId, and a Right link opens its left door; a
                // chain end later connects there. Zero-length end caps wait in EndCaps until all
                // chains are done.
                for(int i=0;i<connections.Count;i++)
                {
                    var item = connections[i];
                    if(item != rl)
                    {
                        if (item.Link.LinkDirection == LinkDirection.Left)
                        {

                            // The door entry is copied out, changed and written back, so the
                            // dictionary keeps the change even if LinkDefinition is a value type.
                            var link = item.Instance.RightDoors[item.Link.DestinationLinkId];
                            link.DestinationRoomId = -1;
                            item.Instance.RightDoors[item.Link.DestinationLinkId] = link;
                            // Cleared so the walk starts with an empty visited set; rooms left in
                            // it from an earlier walk would be skipped and keep their grid cells.
                            Lists.tempRoomCache.Clear();
                            // Removes from the grid the cells of this group, found by following
                            // its linked doors, so chains can be laid out around it afresh this
                            // attempt.
                            RecRemove(Lists.tempRoomCache, item.Instance);
                            if (item.IsEndCap && item.RoomDefinition.Length == 0)
                            {
                                Lists.EndCaps.Enqueue(item);
                            }
                            else
                            {
                                // TmpLinkInfo collects the non-anchor, non-end-cap links from
                                // which UseBigRoom candidates are taken.
                                Lists.TmpLinkInfo.Add(item);
                                Lists.LeftLinks.Enqueue(item);
                            }
                            leftToMatch--;
                        }
                        else if (item.Link.LinkDirection == LinkDirection.Right)
                        {

                            var link = item.Instance.LeftDoors[item.Link.DestinationLinkId];
                            link.DestinationRoomId = -1;
                            item.Instance.LeftDoors[item.Link.DestinationLinkId] = link;
                            Lists.tempRoomCache.Clear();
                            RecRemove(Lists.tempRoomCache, item.Instance);
                            if (item.IsEndCap && item.RoomDefinition.Length == 0)
                            {
                                Lists.EndCaps.Enqueue(item);
                            }
                            else
                            {
                                Lists.TmpLinkInfo.Add(item);
                                Lists.RightLinks.Enqueue(item);
                            }
                            rightToMatch--;
                        }
                    }
                }

                // Reached only when no connection has a set editor X, which includes an empty
                // connections list.
                if(rl==null)
                {
                    throw new Exception("No connections");
                }
               // initial stays fixed for the whole attempt. It is the only earlier room skipped by
               // the reset below, and it is never part of a chain rollback.
               initial = rl.Instance;
                if(debug)
                {
                    for(int xx=0;xx<Lists.DungeonGrid.GetUpperBound(0);xx++)
                    {
                        for(int yy=0;yy<Lists.DungeonGrid.GetUpperBound(1);yy++)
                        {
                            Lists.DungeonGrid[xx, yy] = null;
                        }
                    }
                    debug = false;
                }
                int totalBranch = 1;
                // Bounding box, in grid cells, of the anchor and every chain room placed in this
                // attempt. On success its centre becomes overWorld.CenterPoint. Rooms of attached
                // link groups do not extend it.
                int minx = initial.X;
                int miny = initial.Y;
                int maxx = initial.X;
                int maxy = initial.Y;

                Lists.tempRoomCache.Clear();
                // Draws the anchor at its stored position, plus every room linked to it at
                // door-aligned positions, onto the freshly cleared grid.
                RecPlace(Lists.tempRoomCache, rl.Instance, rl.Instance.X, rl.Instance.Y);
                // Opens the anchor door that faces the dungeon, giving the first chain a free door
                // to grow from, and counts the anchor against its side.
                if (rl.Link.LinkDirection == LinkDirection.Left)
                {

                    var link = rl.Instance.RightDoors[rl.Link.DestinationLinkId];
                    link.DestinationRoomId = -1;
                    rl.Instance.RightDoors[rl.Link.DestinationLinkId] = link;
                    leftToMatch--;
                }
                else if (rl.Link.LinkDirection == LinkDirection.Right)
                {

                    var link = rl.Instance.LeftDoors[rl.Link.DestinationLinkId];
                    link.DestinationRoomId = -1;
                    rl.Instance.LeftDoors[rl.Link.DestinationLinkId] = link;
                    rightToMatch--;
                }
                // Each extra door on one side of an interior template lets one more link on that
                // side attach without a hub. For example, a template with three left doors adds 2
                // to leftToMatch.
                foreach (var room in interiorTemplates)
                {
                    if (room.RightDoorSum > 1)
                    {
                        rightToMatch += room.RightDoorSum - 1;
                    }
                    if (room.LeftDoorSum > 1)
                    {
                        leftToMatch += room.LeftDoorSum - 1;
                    }
                } 
                Lists.TmpLinkInfo.Shuffle();
                int idex = 0;
                // Marks links UseBigRoom while either count is negative, raising both counts each
                // time. With leftToMatch -2 and rightToMatch 1, two links are marked (counts go to
                // -1,2 and then 0,3). The break caps the number of marks at the number of
                // collected links.
                for (; (rightToMatch < 0 || leftToMatch < 0) && Lists.TmpLinkInfo.Count > 0; rightToMatch++, leftToMatch++)
                {
                    //Handle Room Hubs
                    Lists.TmpLinkInfo[idex].UseBigRoom = true;
                    idex++;
                    if (idex >= Lists.TmpLinkInfo.Count)
                    {
                        break;
                    }
                }
                Lists.TmpLinkInfo.Clear();
                // Undoes the previous attempt. Each earlier room except the anchor loses its grid
                // cells. Generated rooms (ids below 1) have their doors reopened, which also
                // reopens the matching doors of linked rooms through InstanceLookUp, so this must
                // run before the lookup is emptied below.
                foreach (var room in Lists.DungeonRooms)
                {
                    if (room != initial)
                    {
                        ResetGrid(room);
                        if (room.Id < 1)
                        {
                            ResetDoors(room, Lists.InstanceLookUp);
                        }
                    }
                }
                // Usage counts restart from the caller's numbers, so placements from a failed
                // attempt no longer bias the template sort.
                TemplateCount.Clear();
                foreach (var item in templatesUsed.Keys)
                {
                    TemplateCount.Add(item, templatesUsed[item]);
                }
                Lists.InstanceLookUp.Clear();
                // Instances created in the previous attempt go back into RoomCache so
                // CreateRoomInstance can reuse them instead of allocating.
                foreach (var item in Lists.RoomsCreated)
                {
                   Lists.RoomCache.Push(item);
                }
                Lists.RoomsCreated.Clear();                
                Lists.DungeonRooms.Clear();
                // DungeonRooms restarts with just the anchor room. Rooms of the anchor's linked
                // group stay on the grid but are not part of the set.
                Lists.DungeonRooms.Add(initial);
                Lists.InstanceLookUp.Add(initial.Id, initial);
                

                Lists.DungeonGrid[initial.X, initial.Y] = initial;
                Lists.PlacedLinks.Add(rl);
                _roomCount = 0;
                totalScreens=0;
                // The first chain grows in the anchor link's direction. If that maps to neither
                // Left nor Right, GetAvailableDoor picks a side at random.
                BranchDirection direction = rl.Link.LinkDirection.ToBranchDirection();

                // End room of the first chain. While it is set, a later chain may only branch from
                // it or from rooms created after it (ids at or below its id), unless the link
                // being served is end-cap-like.
                RoomInstance lastBranch = null;
                // Alternates the template pool between steps: after a step drawn from the general
                // pool, the next step may be limited to required interior templates.
                bool lastSmall = false;
                // If every remaining link is a zero-length end cap, one of them is promoted to a
                // normal link (IsEndCap cleared) so that at least one chain is built towards it.
                if(
                    Lists.LeftLinks.Count==0 
                    && Lists.RightLinks.Count==0
                    && Lists.EndCaps.Count > 0)
                {
                    RoomLinkInfo endcap = Lists.EndCaps.Dequeue();
                    endcap.IsEndCap = false;
                    if (endcap.Link.LinkDirection == LinkDirection.Left)
                    {
                        Lists.LeftLinks.Enqueue(endcap);
                    }
                    else
                    {
                        Lists.RightLinks.Enqueue(endcap);
                    }
                }
                // Caps the iterations of the chain loop. Attaching a Left group adds 4, attaching
                // a Right group resets it to 50, and hard failures set it to 0, which fails the
                // attempt.
                int limit = 50;
                RoomInstance lastRecursiveBranch = null;

                // Budget for chain starts whose chosen room had no free door on the needed side
                // while some other room did. Each such start costs one, and zero ends the loop.
                int recursionCount = 30;
                // Bias towards larger rooms. It starts at 1, or at 2 after 50 attempts and 3 after
                // 90. Each chain start subtracts 1 and each failed chain adds 1 back. While it
                // stays above 0 (after ten attempts), the template filter prefers taller rooms
                // from the third section of a chain on.
                int recMode = 1;
                
                if(attempt > 50)
                {
                    recMode = 2;
                }
                if (attempt > 90)
                {
                    recMode = 3;
                }
                while (limit > 0)
                {
                    limit--;
                    if (recursionCount <= 0)
                    {
                        break;
                    }
                    int mode = 0;
                    int sectionsLeft = 0;
                    int minLength = 0;
                    RoomLinkInfo rlTmp = null;
                    bool recurse = false;
                    bool limitProcess = false;
                    // The first pass grows a chain from the anchor with no link to attach. Its
                    // length comes from the anchor's definition, at least 1, and its final section
                    // may be a hub room.
                    if (_roomCount == 0)
                    {
                        recurse = true;
                        minLength = Math.Max(1, rl.RoomDefinition.Length);
                    }
                    else
                    {
                        // mode 0 serves the next Left link, 1 the next Right link, and 2 means
                        // nothing is pending, which ends the loop. Left links are always served
                        // before Right ones.
                        if (Lists.LeftLinks.Count == 0 && Lists.RightLinks.Count == 0)
                        {
                       
                            mode = 2;
                        }
                        else
                        {
                            if (mode == 0 && Lists.LeftLinks.Count == 0)
                            {
                                mode = 1;
                            }
                            if (mode == 1 && Lists.RightLinks.Count == 0)
                            {
                                mode = 2;
                            }
                        }
                        switch (mode)
                        {
                            case 0:
                                rlTmp = Lists.LeftLinks.Peek();
                                direction = BranchDirection.Left;
                            
                                // A link with a set length needs a chain of that many sections. An
                                // end-cap link is also marked NoTallRooms, which keeps its chain
                                // off the required-template-only steps and out of totalNotEndCap.
                                if (rlTmp.RoomDefinition.Length > 0)
                                {
                                    if (!rlTmp.NoTallRooms)
                                    {
                                        rlTmp.NoTallRooms = rlTmp.IsEndCap;
                                    }
                                    minLength = Math.Max(rlTmp.RoomDefinition.Length, 1);
                                }
                                else
                                {
                                    // Always 1: a zero-length link still needs one section.
                                    minLength = Math.Max(1, 0);
                                }
                                break;
                            case 1:
                                rlTmp = Lists.RightLinks.Peek();
                                direction = BranchDirection.Right;
                            
                                if (rlTmp.RoomDefinition.Length > 0)
                                {
                                    if (!rlTmp.NoTallRooms)
                                    {
                                        rlTmp.NoTallRooms = rlTmp.IsEndCap;
                                    }
                                    minLength = Math.Max(rlTmp.RoomDefinition.Length, 1);
                                }
                                else
                                {
                                    minLength = Math.Max(1, 0);
                                }
                                break;
                            case 2:
                                limitProcess = true;
                                break;
                        }
                        if (limitProcess)
                        {

                            break;
                        }
                    }

                    RoomInstance left = null;
                    Lists.AvailableBranches.Clear();
                    string name = "null";
                    if (rlTmp != null)
                    {
                        name = rlTmp.Instance.Template.Name;
                    }
                    else
                    {
                        name = initial.Template.Name;
                    }
                    
                    // Collects rooms with open doors as branch points. If lastBranch still has
                    // open doors, the scan stops at it and the chain continues from there. rlTmp
                    // being null counts as end-cap-like, so on the first pass every room with open
                    // doors qualifies.
                    foreach (var room in Lists.DungeonRooms)
                    {
                        int unused = GetNumberofUnusedDoors(room);
                        totalBranch += unused;
                        if (unused > 0)
                        {
                            if (IsEndCaper(rlTmp) || lastBranch == null || room.Id <= lastBranch.Id)
                            {
                                Lists.AvailableBranches.Add(room);
                            }
                            if (room != null && room == lastBranch)
                            {
                                left = lastBranch;
                                break;
                            }

                        }
                    }
                    // No room has an open door, so nothing can grow and the attempt fails.
                    if (Lists.AvailableBranches.Count == 0 && left == null)
                    {
                        limit = 0;
                        break;
                    }
                     
                    // Unless the chain continues from lastBranch, the branch room is chosen at
                    // random from the collected rooms.
                    if (left == null || (attempt > 400 && Utility.Random5050Seq()))
                    {
                        

                        int bn = Utility.RandomBetweenSeq(0, Lists.AvailableBranches.Count);
                        left = Lists.AvailableBranches[bn];
                    }
                    bool failed = true;
                    // Required templates placed by this chain, compared against the link's
                    // InteriorCount.
                    int mustUseSuccess = 0;
                    // Holds this chain's rooms so a failed chain can be rolled back as a whole.
                    Lists.RoomIstancesAdded.Clear();
                    if (minLength == 0)
                    {
                        minLength = Utility.RandomBetweenSeq(1, 3);
                    }
                    // Counts pending links that are neither end caps nor NoTallRooms. Once at most
                    // one remains, the chain for it must also place its InteriorCount of required
                    // templates.
                    int totalNotEndCap = 0;
                    foreach (var l in Lists.LeftLinks)
                    {
                        if (!l.IsEndCap && !l.NoTallRooms)
                        {
                            totalNotEndCap++;
                        }
                    }
                    foreach (var r in Lists.RightLinks)
                    {
                        if (!r.IsEndCap && !r.NoTallRooms)
                        {
                            totalNotEndCap++;
                        }
                    }
                    BranchDirection backupDir = direction;
                    recMode--;
                    bool skipFailedFits = false;
                    // Runs until minLength sections are placed and, where the required-template
                    // rule applies, until enough required templates are placed. Each pass adds at
                    // most one section; a pass that places nothing breaks out with failed still
                    // true.
                    while ((sectionsLeft < minLength || 
                        ( Lists.MustUseTemplates.Count > 0 && 
                            (totalNotEndCap <= 1 && 
                            rlTmp != null && 
                            rlTmp.InteriorCount > mustUseSuccess)) ))
                    {

                        failed = true;
                        direction = backupDir;
                        int position = 0;
                        // Before GetAvailableDoor, this names the side of the branch room to
                        // search; afterwards it names the opposite side, where the new room needs
                        // its door. For a Right branch, the branch room's open right door is
                        // found, the value becomes Side.Left, and the new template needs a left
                        // door and goes to the right.
                        Side leftDoorSide = Side.None;
                        if (direction == BranchDirection.Right)
                        {
                            leftDoorSide = Side.Right;
                        }
                        else if (direction == BranchDirection.Left)
                        {
                            leftDoorSide = Side.Left;
                        }
                        // First section only: if another pending link on the same side has a
                        // smaller editor Y, the branch door is searched from index Height
                        // downwards instead of from 0 upwards.
                        bool isBottom = sectionsLeft == 0 && rlTmp != null && IsBottomBranch(direction, rlTmp);
                        // If the branch room has no free door on that side, the chain is abandoned
                        // with failed still true, so any rooms it placed are rolled back.
                        // recursionCount drops by one when some other room has such a door; when
                        // none does, it goes to zero and the loop ends.
                        if (!GetAvailableDoor(left, ref position, ref leftDoorSide,isBottom))
                        {
                            lastBranch = null;
                            var found = false;

                            foreach (var room in Lists.DungeonRooms)
                            {
                                if (GetAvailableDoor(room, ref position, ref leftDoorSide,isBottom))
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                totalBranch++;
                                recursionCount = 0;

                                break;
                            }
                            if (Lists.AvailableBranches.Count == 0)
                            {
                                recursionCount = 0;
                                break;
                            }
                            recursionCount--;
                            break;
                        }

                        Lists.MatchingTemplates.Clear();

                        // The final section and NoTallRooms links always draw from the general
                        // pool.
                        if (sectionsLeft == minLength - 1 || (rlTmp != null && rlTmp.NoTallRooms))
                        {
                            lastSmall = false;
                        }
                        // Offers only required interior templates when the previous step used the
                        // general pool and the link still needs required placements. The next step
                        // then falls back to the general pool.
                        if (lastSmall && rlTmp != null && rlTmp.InteriorCount > mustUseSuccess && Lists.MustUseTemplates.Count > 0)
                        {
                            lastSmall = false;
                            foreach (var item in Lists.MustUseTemplates)
                            {
                                Lists.MatchingTemplates.Add(item);
                            }
                        }
                        else
                        {
                            lastSmall = true;
                            // Last section of the first chain: hub-tagged templates that are not
                            // barred as used uniques become the only candidates, if any exist.
                            if (sectionsLeft == minLength - 1)
                            {                               
                                if (recurse)
                                {
                                    for (int i = 0; i < Lists.PreFilterdTemplates.Count; i++)
                                    {
                                        var item = Lists.PreFilterdTemplates[i];
                                        if (item.Tags.Contains("hub"))
                                        {
                                            var valid = true;
                                            if (item.IsUnique)
                                            {
                                                if (Lists.UniqueDungeons.Contains(item.Id))
                                                {
                                                    valid = false;
                                                }
                                            }
                                            if (valid)
                                            {
                                                Lists.MatchingTemplates.Add(item);
                                            }
                                        }
                                    }
                                }
                            }
                            if (Lists.MatchingTemplates.Count == 0)
                            {
                                {
                                    // Required interior templates are always candidates here,
                                    // added without the size and uniqueness filters below.
                                    foreach (var item in Lists.MustUseTemplates)
                                    {
                                        Lists.MatchingTemplates.Add(item);
                                    }
                                    for (int i = 0; i < Lists.PreFilterdTemplates.Count; i++)
                                    {
                                        var item = Lists.PreFilterdTemplates[i];
                                        bool hubCandidate = false;
                                        // With no hub-tagged template available, the last section
                                        // of the first chain accepts only templates with at least
                                        // four doors, taller than 3 when the dungeon has TallHub.
                                        // These skip the size filters that follow.
                                        if (sectionsLeft == minLength - 1)
                                        {
                                            if (recurse)
                                            {

                                                skipFailedFits = (attempt > 10 ? true : false);
                                                if (item.TotalDoors < 4)
                                                {

                                                    continue;
                                                }
                                                if (resdef.Flags != null &&
                                                    resdef.Flags.Contains(DungeonFlags.TallHub) &&
                                                    item.Height <= 3)
                                                {
                                                    continue;
                                                }
                                                hubCandidate = true;
                                            }
                                        }

                                        if (!hubCandidate)
                                        {
                                            // Reads as (sectionsLeft > 1 && attempt > 10 &&
                                            // recMode > 0) || UseBigRoom. In that case, templates
                                            // as wide as the current room and 1-high templates are
                                            // skipped, and when both rooms are taller than 1 a
                                            // template is kept only if the random draw is 0.
                                            // Otherwise, only 1-high templates of a different
                                            // width than the current room pass.
                                            if (sectionsLeft > 1 && attempt>10 && recMode > 0 || (rlTmp != null && rlTmp.UseBigRoom == true))
                                            {
                                                if (item.Width == left.Template.Width)
                                                {
                                                    continue;
                                                }
                                                if (item.Height > 1 && left.Template.Height > 1)
                                                {
                                                    if (Utility.RandomBetweenSeq(0, 15) != 0)
                                                    {
                                                        continue;
                                                    }
                                                }
                                                else if (item.Height == 1)
                                                {
                                                    continue;
                                                }
                                                skipFailedFits = (attempt > 10 ? true : false);
                                            }
                                            else if (item.Width == left.Template.Width || item.Height > 1)
                                            {
                                                continue;
                                            }
                                        }

                                        // Only multi-door templates can continue a chain, and
                                        // unique templates already used in this or earlier
                                        // dungeons are barred.
                                        if (item.TotalDoors > 1)
                                        {
                                            var valid = true;
                                            if (item.IsUnique)
                                            {
                                                if (Lists.UniqueDungeons.Contains(item.Id))
                                                {
                                                    valid = false;
                                                }
                                            }
                                            if (valid)
                                            {
                                                Lists.MatchingTemplates.Add(item);
                                            }
                                        }
                                    }
                                }
                            }
                        }                      
                        // No candidate at all: the pass ends with failed still true and the chain
                        // is rolled back.
                        if (Lists.MatchingTemplates.Count == 0)
                        {
                            break;
                        }
                        // SortTemplate is a stable bubble sort, so after the shuffle, templates
                        // with equal usage counts keep a random order while less used ones move to
                        // the front.
                        if (Lists.MatchingTemplates.Count > 1)
                        {
                            Lists.MatchingTemplates.Shuffle();
                            if (attempt<1000 || Utility.Random5050Seq())
                            {
                                SortTemplate(Lists.MatchingTemplates);
                            }
                        }
                        // isLimit makes the template's matching door start at a random row and
                        // drops the rule that the template's exit door must not sit at a larger
                        // index than its entry door. It holds for end-cap-like links (checked
                        // strictly when a build flag is set), and once a hub or big-room step has
                        // set skipFailedFits, which only happens after ten attempts.
                        bool isLimit = (IsEndCaper(rlTmp, build || needsBuildDown) ? true : skipFailedFits);
                        for (int i = 0; i < Lists.MatchingTemplates.Count; i++)
                        {                           
                            RoomTemplate matchingTemplate = null;
                            matchingTemplate = Lists.MatchingTemplates[i];

                            int templateMatchingDoorPosition = 0;
                            if (leftDoorSide == Side.Left)
                            {
                                // Entry door: scanned from index Height downwards, from 0 upwards
                                // when building down, or from a random row when isLimit. Example
                                // without isLimit: left doors {0,2} and right door {3} give entry
                                // 2 and exit 3, and 3 > 2 rejects the template; a right door at
                                // {1} would be kept.
                                templateMatchingDoorPosition = GetLeftDoor(matchingTemplate, isLimit, !build);
                                if (!isLimit)
                                {
                                    int difr = GetRightDoor(matchingTemplate, false, true);
                                    if (difr > templateMatchingDoorPosition)
                                    {
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                templateMatchingDoorPosition = GetRightDoor(matchingTemplate, isLimit, !build);
                                if (!isLimit)
                                {
                                    int difl = GetLeftDoor(matchingTemplate, false, true);
                                    if (difl > templateMatchingDoorPosition)
                                    {
                                        continue;
                                    }
                                }
                            }
                            // Tries up to Height + 1 rows as the template's matching door,
                            // stepping up or down (chosen at random) from the first choice and
                            // wrapping between 0 and Height. Rows without a door on that side are
                            // passed over.
                            int yMax = matchingTemplate.Height;
                            int depth = 0;
                            bool isTop = Utility.Random5050Seq();
                            
                            bool success = false;                            

                            do
                            {
                                if (HasDoor(matchingTemplate, leftDoorSide, templateMatchingDoorPosition))
                                {
                                    // A new room whose matching door is on its left goes just
                                    // right of the branch room; otherwise its right edge touches
                                    // the branch room's left edge.
                                    Point position2 = new Point(left.X, left.Y);
                                    if (leftDoorSide == Side.Left)
                                    {
                                        position2.X += left.Template.Width;
                                    }
                                    else
                                    {
                                        position2.X -= matchingTemplate.Width;
                                    }
                                    // A new column below 2, or a branch room row below 2, ends the
                                    // whole attempt (limit set to 0), not just this template.
                                    if (position2.X < 2)
                                    {
                                        limit = 0;
                                        break;
                                    }
                                    if (position2.Y < 2)
                                    {
                                        limit = 0;
                                        break;
                                    }
                                    // Aligns the two doors on one grid row. Example: a branch room
                                    // at Y 10 with its door on row 2, and a template door on row
                                    // 1, put the new room at Y 11, so its row 1 is grid row 12,
                                    // the branch door's row.
                                    position2.Y += (position - templateMatchingDoorPosition);
                                    bool fits = Fits(matchingTemplate, position2, leftDoorSide,
                                        templateMatchingDoorPosition);
                                    if (fits)
                                    {
                                        RoomInstance instanceAdd =
                                            CreateRoomInstance(matchingTemplate.Id, Lists.InstanceLookUp);
                                        // With skipNonOpening, Place commits only if the new room
                                        // has a door facing an empty cell, so the chain can keep
                                        // growing from it; otherwise the room is not drawn and the
                                        // next offset is tried.
                                        if (Place(instanceAdd, position2.X, position2.Y, true))
                                        {

                                            failed = false;
                                            // A required interior placed here counts towards the
                                            // link's InteriorCount and is no longer required.
                                            if (Lists.HashedInteriors.Contains(matchingTemplate.Id))
                                            {
                                                Lists.MustUseTemplates.Remove(matchingTemplate);
                                                mustUseSuccess++;
                                            }
                                            if (leftDoorSide == Side.Left)
                                            {
                                                instanceAdd.PlayerEntersLeft = true;

                                            }
                                            else
                                            {
                                                instanceAdd.PlayerEntersLeft = false;

                                            }
                                            Lists.DungeonRooms.Add(instanceAdd);
                                            Lists.RoomIstancesAdded.Add(instanceAdd);
                                            // Recorded so the same unique template cannot appear
                                            // twice in this dungeon; a rollback removes it again.
                                            if (instanceAdd.Template.IsUnique)
                                            {
                                                Lists.UniqueDungeons.Add(instanceAdd.Template.Id);
                                            }

                                            sectionsLeft++;
                                            
                                            // The last section of the first chain becomes
                                            // lastBranch, where later chains start.
                                            if (recurse)
                                            {
                                                if (sectionsLeft == minLength)
                                                {
                                                    lastBranch = instanceAdd;
                                                }
                                            }
                                            // Later candidate sorts in this attempt see the raised
                                            // count and try this template later.
                                            if (!TemplateCount.ContainsKey(matchingTemplate))
                                            {
                                                TemplateCount.Add(matchingTemplate, 1);
                                            }
                                            else
                                            {
                                                TemplateCount[matchingTemplate]++;
                                            }


                                            _roomCount++;
                                            totalScreens += instanceAdd.Template.Height * instanceAdd.Template.Width;

                                            if (instanceAdd.X < minx)
                                            {
                                                minx = instanceAdd.X;
                                            }
                                            if ((instanceAdd.X + (instanceAdd.Template.Width - 1)) > maxx)
                                            {
                                                maxx = instanceAdd.X + (instanceAdd.Template.Width - 1);
                                            }
                                            if (instanceAdd.Y < miny)
                                            {
                                                miny = instanceAdd.Y;
                                            }
                                            if ((instanceAdd.Y + (instanceAdd.Template.Height - 1)) > maxy)
                                            {
                                                maxy = instanceAdd.Y + (instanceAdd.Template.Height - 1);
                                            }
                                            // The next section grows from the room just placed.
                                            left = instanceAdd;
                                            success = true;                                           
                                            break;
                                        }
                                    }
                                }
                                
                                if (isTop)
                                {
                                    templateMatchingDoorPosition++;
                                    if (templateMatchingDoorPosition > yMax)
                                    {
                                        templateMatchingDoorPosition = 0;
                                    }
                                }
                                else
                                {
                                    templateMatchingDoorPosition--;
                                    if (templateMatchingDoorPosition < 0)
                                    {
                                        templateMatchingDoorPosition = yMax;
                                    }

                                }
                                depth++;
                            } while (depth <= yMax && limit > 0 && success == false);
                            if (success)
                            {

                                break;
                            }
                        }

                        // No template fitted at any offset, so the chain stops here and is rolled
                        // back below.
                        if (failed)
                        {
                          
                            break;
                        }
                    }
                    // The chain reached its length; now the pending link's room group is attached
                    // to the chain's last room. Open doors on that room's facing side are tried
                    // from a random row, wrapping around, and the group is shifted so that its
                    // DestinationLinkId door lines up with the chosen door.
                    if (!failed)
                    {
                        if (rlTmp != null)
                        {
                            
                            failed = true;
                            if (direction == BranchDirection.Left)
                            {
                                int max = left.Template.Height;
                                int position = Utility.RandomBetweenSeq(0, left.Template.Height);
                                for (; max >= 0; max--)
                                {
                                    // Placement needs the editor ordering to hold (CheckBoundaries
                                    // false), the group's first room to fit beside at least one
                                    // facing neighbour door, and RecFits to find room for every
                                    // room linked to it.
                                    if (left.Template.LeftDoors.Contains(position) && left.LeftDoors[position].DestinationRoomId == -1)
                                    {
                                        // Example: a chain room at (30,8) with its open left door
                                        // on row 1, a group door on row 2 and a group width of 4
                                        // give (26,7).
                                        var grp  = new Point(left.X - rlTmp.Instance.Template.Width,
                                            (left.Y + (position - rlTmp.Link.DestinationLinkId)));
                                        // A group that would start left of column 1 cannot be
                                        // placed from this room. The search stops and the chain
                                        // counts as failed.
                                        if(grp.X < 1)
                                        {
                                            break;
                                        }
                                        if (!CheckBoundaries(Lists.PlacedLinks, rlTmp, grp))
                                        {
                                            if (Fits(rlTmp.Instance.Template,
                                                grp
                                                , Side.None))
                                            {
                                                Lists.tempRoomCache.Clear();
                                                if (RecFits(Lists.tempRoomCache, rlTmp.Instance, grp, 0))
                                                {
                                                    var lrd = rlTmp.Instance;
                                                    // Registered in InstanceLookUp so ResetDoors can
                                                    // later reopen doors that point at it.
                                                    Lists.InstanceLookUp.Add(lrd.Id, lrd);
                                                    Lists.tempRoomCache.Clear();
                                                    RecPlace(Lists.tempRoomCache, lrd, grp.X, grp.Y);
                                                    // Links the chain room's door and the group's door
                                                    // in both directions.
                                                    SetupInstanceDoors(left, Side.Left, position, lrd, rlTmp.Link.DestinationLinkId);
                                                    Lists.PlacedLinks.Add(rlTmp);
                                                    Lists.DungeonRooms.Add(lrd);
                                                    if (rlTmp.IsEndCap && rlTmp.RoomDefinition.Length == 0)
                                                    {
                                                        Lists.EndCaps.Dequeue();
                                                    }
                                                    else
                                                    {
                                                        Lists.LeftLinks.Dequeue();
                                                    }
                                                    failed = false;
                                                    rlTmp = null;
                                                    // Each successful Left attach extends the loop's
                                                    // budget by four iterations.
                                                    limit += 4;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    position++;
                                    if (position > left.Template.Height)
                                    {
                                        position = 0;
                                    }
                                }
                            }
                            else if (direction == BranchDirection.Right)
                            {
                                int max = left.Template.Height;
                                int position = Utility.RandomBetweenSeq(0, left.Template.Height);
                                for (; max >= 0; max--)
                                {
                                    if (left.Template.RightDoors.Contains(position) && left.RightDoors[position].DestinationRoomId == -1)
                                    {
                                        var grp = new Point((left.X + left.Template.Width),
                                            (left.Y + (position - rlTmp.Link.DestinationLinkId)));
                                        if(grp.X<1)
                                        {
                                            break;
                                        }

                                        if (!CheckBoundaries(Lists.PlacedLinks, rlTmp, grp))
                                        {
                                            if (Fits(rlTmp.Instance.Template,
                                                grp
                                                , Side.None))
                                            {
                                                Lists.tempRoomCache.Clear();
                                                if (RecFits(Lists.tempRoomCache, rlTmp.Instance, grp, 0))
                                                {
                                                    // A successful Right attach restores the full budget
                                                    // of 50 iterations.
                                                    limit = 50;
                                                    var rrd = rlTmp.Instance;
                                                    Lists.InstanceLookUp.Add(rrd.Id, rrd);
                                                    Lists.DungeonRooms.Add(rrd);
                                                    SetupInstanceDoors(left, Side.Right, position, rrd, rlTmp.Link.DestinationLinkId);
                                                    Lists.tempRoomCache.Clear();
                                                    RecPlace(Lists.tempRoomCache, rrd, grp.X, grp.Y);
                                                    if (rlTmp.IsEndCap && rlTmp.RoomDefinition.Length == 0)
                                                    {
                                                        Lists.EndCaps.Dequeue();
                                                    }
                                                    else
                                                    {
                                                        Lists.RightLinks.Dequeue();
                                                    }
                                                    failed = false;
                                                    Lists.PlacedLinks.Add(rlTmp);
                                                    break;
                                                }
                                            }
                                        }

                                    }
                                    position++;
                                    if (position >= left.Template.Height)
                                    {
                                        position = 0;
                                    }
                                }

                            }

                        }
                        else if (Lists.LeftLinks.Count == 0 && Lists.RightLinks.Count == 0 && Lists.MustUseTemplates.Count == 0)
                        {
                            break;
                        }
                    }
                    // Rolls back this chain. Its rooms leave DungeonRooms, the grid and
                    // InstanceLookUp; their doors and the neighbour doors pointing at them are
                    // reopened; required and unique templates become available again. A failed
                    // first chain ends the chain loop.
                    if (failed)
                    {
                        left = null;

                        if (recurse && lastBranch != null)
                        {
                            lastBranch = null;
                       
                        }
                        foreach(var added in Lists.RoomIstancesAdded)
                        {
                            Lists.DungeonRooms.Remove(added);
                            RemoveInstance(added, Lists.UniqueDungeons,Lists.InstanceLookUp,Lists.HashedInteriors, Lists.MustUseTemplates);
                        }
                        // Cancels the decrement made when this chain started, so the large-room
                        // bias is not used up by failed chains.
                        recMode++;
                        if (recurse)
                        {
                            break;
                        }

                    }
                    if (limit == 0)
                    {
                        break;
                    }
                }

                // The layout is incomplete if any interior template has no room in DungeonRooms.
                bool complete = true;
                bool missingTemplates = false;
                foreach (var item in interiorTemplates)
                {
                    complete = false;
                    foreach (var item2 in Lists.DungeonRooms)
                    {
                        if (item2.Template.Id == item.Id)
                        {
                            complete = true;
                            break;
                        }
                    }
                    if (!complete)
                    {
                        missingTemplates = true;
                        break;
                    }
                }
                debug = true;
                // An attempt succeeds only if all of these hold: limit did not reach zero, no Left
                // or Right links remain, every interior template is present, the final
                // editor-order check passes for every placed link, and every end cap finds a
                // place. Anything else starts a new attempt.
                if (limit != 0)
                {
                    if (Lists.LeftLinks.Count <= 0)
                    {
                        if (Lists.RightLinks.Count <= 0)
                        {
                            if(missingTemplates==false)
                            {
                                // CenterPoint is the middle of the bounding box. Example: minx 3,
                                // maxx 9, miny 4 and maxy 6 give w 6, h 2 and a centre of (6, 5).
                                int w = maxx - minx;
                                int h = maxy - miny;
                                overWorld.CenterPoint = new Vector2(minx + ((w) / 2f), miny + ((h) / 2f));
                                bool pfail = false;
                                 
                                foreach (var rld in Lists.PlacedLinks)
                                {
                                    if(CheckBoundaries(Lists.PlacedLinks, rld, new Point(rld.Instance.X,rld.Instance.Y)))
                                    {
                                        Console.WriteLine("Failed on final bounds check");
                                        pfail = true;
                                        break;
                                    }
                                }
                                if (!pfail)
                                {

                                    // End caps may attach only to rooms present before this loop.
                                    // End caps placed here are not in the snapshot, so an end cap
                                    // never hangs off another end cap.
                                    Lists.tempRoomList.Clear();
                                    Lists.tempRoomList.AddRange(Lists.DungeonRooms);
                                    pfail = false;
                                    int position = 0;
                                    while (Lists.EndCaps.Count > 0)
                                    {
                                        // Each end cap is peeked and only dequeued once placed. If
                                        // one cannot be placed on any room, the loop stops and the
                                        // attempt is retried.
                                        var newinfo = Lists.EndCaps.Peek();                                       
                                        pfail = true;                                       
                                        for (int i = 0; i < Lists.tempRoomList.Count; i++)
                                        {
                                            bool found = false;                                           
                                            var item = Lists.tempRoomList[i];
                                            if (GetNumberofUnusedDoors(item) > 0)
                                            {
                                                if (newinfo.Link.LinkDirection == LinkDirection.Left)
                                                {
                                                    // A Left end cap needs an open right door.
                                                    // GetRightDoor switches the side to Left when it
                                                    // finds one, so an unchanged side or a -1 row means
                                                    // the end cap cannot connect, and generation throws.
                                                    int leftScreenPosition = -1;
                                                    Side leftDoorSide = Side.Right;
                                                    GetRightDoor(newinfo.Instance, ref leftScreenPosition, ref leftDoorSide, false);
                                                    if(leftDoorSide == Side.Right || leftScreenPosition == -1)
                                                    {
                                                        throw new Exception("Door not available");
                                                    }

                                                    int maxBoundary2 = 0;
                                                    // Host left doors are tried from a random row,
                                                    // wrapping once around the room's height.
                                                    int positionBoundary2 = Utility.RandomBetweenSeq(0, item.Template.Height);
                                                    for (; maxBoundary2 < item.Template.Height; maxBoundary2++)
                                                    {
                                                        var boundary = item;
                                                        if (boundary.LeftDoors.ContainsKey(positionBoundary2) &&
                                                            boundary.LeftDoors[positionBoundary2].DestinationRoomId == -1)
                                                        {
                                                            // The end cap sits just left of the host, shifted so
                                                            // that its open door is on the host door's row.
                                                            Point placePosition=new Point(item.X - newinfo.Instance.Template.Width,
                                                                (item.Y + (positionBoundary2 - leftScreenPosition)));
                                                            if (placePosition.X < 1)
                                                            {
                                                                break;
                                                            }
                                                            if (!CheckBoundaries(Lists.PlacedLinks, newinfo, placePosition))
                                                            {
                                                                if (Fits(newinfo.Instance.Template,
                                                                    placePosition
                                                                    , Side.None))
                                                                {
                                                                    Lists.tempRoomCache.Clear();
                                                                    if (RecFits(Lists.tempRoomCache, newinfo.Instance,
                                                                        placePosition, 0))
                                                                    {
                                                                        var lrd = newinfo.Instance;
                                                                        Lists.DungeonRooms.Add(lrd);
                                                                        Lists.InstanceLookUp.Add(lrd.Id, lrd);
                                                                        Lists.tempRoomCache.Clear();
                                                                        SetupInstanceDoors(item, Side.Left,
                                                                            positionBoundary2, lrd, leftScreenPosition);
                                                                        RecPlace(Lists.tempRoomCache, lrd, placePosition.X,
                                                                            placePosition.Y);
                                                                        Lists.EndCaps.Dequeue();
                                                                        found = true;
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        positionBoundary2++;
                                                        if (positionBoundary2 >= item.Template.Height)
                                                        {
                                                            positionBoundary2 = 0;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    int leftScreenPosition = -1;
                                                    Side leftDoorSide = Side.Left;
                                                    // Mirror case for Right end caps: an open left door
                                                    // is required, and the end cap goes just right of
                                                    // the host.
                                                    GetLeftDoor(newinfo.Instance, ref leftScreenPosition, ref leftDoorSide, false);
                                                    
                                                    if (leftDoorSide == Side.Left || leftScreenPosition == -1)
                                                    {
                                                        throw new Exception("Door not available");
                                                    }

                                                    int maxBoundary2 = 0;
                                                    int positionBoundary2 = Utility.RandomBetweenSeq(0, item.Template.Height);
                                                    for (; maxBoundary2 < item.Template.Height; maxBoundary2++)
                                                    {
                                                        var boundary = item;
                                                        if (boundary.RightDoors.ContainsKey(positionBoundary2) &&
                                                            boundary.RightDoors[positionBoundary2].DestinationRoomId == -1)
                                                        {
                                                            Point placePosition=new Point(item.X + item.Template.Width,
                                                                (item.Y + (positionBoundary2 - leftScreenPosition)));
                                                            if (placePosition.X < 1)
                                                            {
                                                                break;
                                                            }
                                                            if (!CheckBoundaries(Lists.PlacedLinks, newinfo, placePosition))
                                                            {
                                                                if (Fits(newinfo.Instance.Template,
                                                                    placePosition
                                                                    , Side.None))
                                                                {
                                                                    Lists.tempRoomCache.Clear();
                                                                    if (RecFits(Lists.tempRoomCache, newinfo.Instance,
                                                                        placePosition, 0))
                                                                    {

                                                                        var lrd = newinfo.Instance;
                                                                        Lists.DungeonRooms.Add(lrd);
                                                                        Lists.tempRoomCache.Clear();
                                                                        SetupInstanceDoors(item, Side.Right,
                                                                            positionBoundary2, lrd, leftScreenPosition);
                                                                        RecPlace(Lists.tempRoomCache, lrd, placePosition.X,
                                                                            placePosition.Y);
                                                                        Lists.EndCaps.Dequeue();
                                                                        found = true;
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        positionBoundary2++;
                                                        if (positionBoundary2 >= item.Template.Height)
                                                        {
                                                            positionBoundary2 = 0;
                                                        }
                                                    }
                                                }
                                            }
                                            if (found)
                                            {
                                                position = i + 1;
                                                if(Lists.tempRoomList.Count <= position)
                                                {
                                                    position = 0;
                                                }
                                                pfail = false;
                                                break;
                                            }
                                        }
                                        if (pfail)
                                        {
                                            break;
                                        }
                                    }
                                    if (!pfail)
                                    {                                        
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            

            Lists.removeDungeon2.Clear();
            Lists.doorsLeftTemp.Clear();
            Lists.doorsRightTemp.Clear();
            Lists.tempRoomList.Clear();
            // tempRoomCache is refilled with the template ids already used in this dungeon. Here
            // it holds template ids, not room ids, and each swap below brings in a template not
            // yet in the set.
            Lists.tempRoomCache.Clear();
            foreach (var item in Lists.DungeonRooms)
            {
                if (!Lists.tempRoomCache.Contains(item.Template.Id))
                {
                    Lists.tempRoomCache.Add(item.Template.Id);
                }
            }

            Lists.removeDungeon2.Clear();
            Lists.doorsLeftTemp.Clear();
            Lists.doorsRightTemp.Clear();
            Lists.removeDungeon3.Clear();

            // Suspended Doors
            foreach (var item in Lists.DungeonRooms)
            {
                // For a room with open doors, looks for a template whose doors are exactly the
                // ones in use, leaving no open door. least is the first row with a used door, and
                // rows are renumbered from it. Example: a 3-high room using its left door on row 1
                // and its right door on row 2 gives least 1, left {0} and right {1}, so the
                // replacement must be 2 high and as wide as the room.
                if (GetNumberofUnusedDoors(item) > 0)
                {
                    bool success = false;
                    if (!swapTemplates)
                    {
                        Lists.doorsRightTemp.Clear();
                        Lists.doorsLeftTemp.Clear();
                        int least = -1;
                        for (int j = 0; j < item.Template.Height; j++)
                        {
                            if (item.LeftDoors.ContainsKey(j))
                            {
                                if (item.LeftDoors[j].DestinationRoomId != -1)
                                {
                                    Lists.doorsLeftTemp.Add(j);
                                    if (least == -1)
                                    {
                                        least = j;
                                    }
                                }
                            }
                            if (item.RightDoors.ContainsKey(j))
                            {
                                if (item.RightDoors[j].DestinationRoomId != -1)
                                {
                                    Lists.doorsRightTemp.Add(j);
                                    if (least == -1)
                                    {
                                        least = j;
                                    }
                                }
                            }
                        }
                        if (least != 0)
                        {
                            Lists.tempdoors.Clear();
                            Lists.tempdoors.AddRange(Lists.doorsRightTemp);
                            Lists.doorsRightTemp.Clear();
                            foreach (var d in Lists.tempdoors)
                            {
                                Lists.doorsRightTemp.Add(d - least);
                            }
                            Lists.tempdoors.Clear();
                            Lists.tempdoors.AddRange(Lists.doorsLeftTemp);
                            Lists.doorsLeftTemp.Clear();
                            foreach (var d in Lists.tempdoors)
                            {
                                Lists.doorsLeftTemp.Add(d - least);
                            }
                        }
                        // A side with no used doors counts as 0 here.
                        int mr = Lists.doorsRightTemp.Count > 0 ? Lists.doorsRightTemp.Max() : 0;
                        int ml = Lists.doorsLeftTemp.Count > 0 ? Lists.doorsLeftTemp.Max() : 0;
                        // Width is 1 unless used doors are on both sides, in which case the
                        // replacement keeps the room's width. With only right doors in use, the
                        // replacement moves to the room's rightmost column.
                        int width = 1;
                        int height = (mr > ml ? mr : ml) + 1;
                        int x = item.X;
                        if (Lists.doorsLeftTemp.Count == 0)
                        {
                            if (Lists.doorsRightTemp.Count > 0)
                            {
                                x += (item.Template.Width - 1);
                            }
                        }
                        else if (Lists.doorsRightTemp.Count == 0)
                        {
                        }
                        else
                        {
                            width = item.Template.Width;
                        }
                        success = false;
                        // A candidate must have more than one door, exactly the computed size, not
                        // be in use yet, and match the used door rows on both sides row by row.
                        // The first such template is taken.
                        foreach (var sub in troomTemplates)
                        {
                            if (sub.TotalDoors > 1 && sub.Height == height && sub.Width == width)
                            {
                                if (!Lists.tempRoomCache.Contains(sub.Id))
                                {
                                    success = false;
                                    for (int y = 0; y < height; y++)
                                    {
                                        if (sub.LeftDoors.Contains(y) == Lists.doorsLeftTemp.Contains(y) &&
                                            sub.RightDoors.Contains(y) == Lists.doorsRightTemp.Contains(y))
                                        {
                                            success = true;
                                        }
                                        else
                                        {
                                            success = false;
                                            break;
                                        }
                                    }
                                    if (success)
                                    {
                                        // The old room is removed from the grid and unlinked from
                                        // its neighbours, then the replacement is placed at the
                                        // shifted position, where Place relinks it to every
                                        // neighbour door that faces one of its doors. The
                                        // additions and removals are applied after this loop
                                        // because DungeonRooms is still being enumerated.
                                        Lists.removeDungeon2.Add(item);
                                        ResetGrid(item);
                                        ResetDoors(item, Lists.InstanceLookUp);
                                        var newInstance = CreateRoomInstance(sub.Id, Lists.InstanceLookUp);
                                        item.Y += least;
                                        item.X = x;
                                        Place(newInstance, item.X, item.Y);
                                        Lists.tempRoomList.Add(newInstance);
                                        success = true;
                                        Lists.tempRoomCache.Add(sub.Id);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Rooms with open doors that got no replacement go on to side rooms or
                    // blockages. When SwapTemplates is set, this is every room with open doors.
                    if (!success)
                    {
                        Lists.removeDungeon3.Add(item);
                    }
                }
            }

            // Runs after the enumeration above because CreateSideRooms adds rooms to DungeonRooms.
            for (int i = 0; i < Lists.removeDungeon3.Count; i++)
            {
                var item = Lists.removeDungeon3[i];
                CreateSideRooms(item, areaName);
            }

            foreach (var item in Lists.tempRoomList)
            {
                Lists.DungeonRooms.Add(item);
            }

            foreach (var item in Lists.removeDungeon2)
            {
                Lists.DungeonRooms.Remove(item);
            }

            // Clearing RoomsCreated keeps the finished rooms out of the recycling into RoomCache
            // that runs at the start of an attempt.
            Lists.RoomsCreated.Clear();
            foreach (var room in Lists.DungeonRooms)
            {
                // Stamps difficulty and area on every room, sets the dungeon id only on rooms
                // without one (-1), and adds each room's template to the caller's usage counts.
                // When the same dictionary is passed to a later call, those counts feed its
                // uniqueness bar and usage sort.
                room.DifficultyModifier = resdef.Difficulty;
                if (room.Id == -1020)
                {
                    Console.Write("found");
                }
                if (room.DungeonId == -1)
                {
                    room.DungeonId = dungeonId;
                }
                room.Area = areaName;
                if (templatesUsed.ContainsKey(room.Template))
                {
                    templatesUsed[room.Template]++;
                }
                else
                {
                    templatesUsed.Add(room.Template, 1);
                }
            }
            // Gives each link's room the difficulty, and spreads the dungeon id and area through
            // its linked group, again only where the id is still -1.
            foreach (var item in connections)
            {
                item.Instance.DifficultyModifier = resdef.Difficulty;
                Lists.tempRoomCache.Clear();
                SetDungeonIdRec(Lists.tempRoomCache, item.Instance, dungeonId, areaName);
            }
            var endTime = DateTime.Now.Subtract(startTime).TotalSeconds;
            Console.WriteLine("Dungeon({0}:{1}  {2} sec)", areaName, dungeonId, endTime);

            // The shared set is returned as it is; copy it before calling Generate again.
            return Lists.DungeonRooms;
        }
        private static void Step(StepType failFit,
           DungeonStats stat,
           RoomTemplate matchingTemplate, Point position, RoomInstance instance = null)
        {
        }       
        /// <summary>
        /// Orders templates by TemplateCount. Two counted templates compare by count. A counted
        /// template, even with a count of 0, sorts after an uncounted one. A null, or two uncounted
        /// templates, compare equal. Example: counts 2 and 1 give 1, so the first goes after the
        /// second.
        /// </summary>
        private static int CompareTempalte(RoomTemplate x, RoomTemplate y)
        {
            if (x == null)
            {
                return 0;
            }
            if (y == null)
            {
                return 0;
            }


            if (TemplateCount.ContainsKey(x))
            {
                if (TemplateCount.ContainsKey(y))
                {
                    int countX = TemplateCount[x];
                    int countY = TemplateCount[y];
                    if (countX > countY)
                    {
                        return 1;
                    }
                    else if (countX < countY)
                    {
                        return -1;
                    }
                }
                else
                {

                    return 1;
                }
            }
            else if (TemplateCount.ContainsKey(y))
            {
                return -1;
            }
            return 0;
        }
        /// <summary>
        /// Bubble sort by usage, least used first, stopping early once a pass makes no swap. It
        /// swaps only when the later template compares strictly lower, so templates that compare
        /// equal keep their relative order. The cost is quadratic in the number of candidates.
        /// </summary>
        private static void SortTemplate(List<RoomTemplate> instances)
        {
            bool flag = true;

            RoomTemplate temp;

            int size = instances.Count;
            for (int i = 1; (i <= (size - 1)) && flag != false; i++)
            {
                flag = false;
                for (int j = 0; j < (size - 1); j++)
                {

                    RoomTemplate a = instances[j];
                    RoomTemplate b = instances[j + 1];
                    if (CompareTempalte(b, a) < 0)
                    {
                        temp = instances[j];
                        instances[j] = instances[j + 1];
                        instances[j + 1] = temp;
                        flag = true;
                    }
                }

            }
        }
        /// <summary>
        /// Restarts the id counters and clears crates, template counts and the overworld reference.
        /// With freeup, Lists becomes null, and every method that touches it throws
        /// NullReferenceException until Reset(false) is called; otherwise a fresh DungeonBuildLists
        /// replaces it. CrateCount and RoomCount are left as they are.
        /// </summary>
        public static void Reset(bool freeup)
        {
            InstanceId = -2;
            ChestId=-1;
            PropId = Int32.MaxValue;
            Crates=new Dictionary<string, List<Crate>>();
            _overworldManager = null;
            TemplateCount = new Dictionary<RoomTemplate, int>();
            if (freeup)
            {
                Lists = null;
            }
            else
            {

                Lists = new DungeonBuildLists();
            }
        }

        
        
        /// <summary>
        /// Returns an instance of template id. When a lookup is given and RoomCache is not empty, a
        /// cached instance is reused, with its door maps cleared and its template replaced;
        /// otherwise a new instance is allocated. Either way it gets a fresh id from GetId, is
        /// recorded in RoomsCreated for later recycling, is added to lookup when one is given
        /// (Dictionary.Add throws on a duplicate id), and gets an open entry for every template
        /// door.
        /// </summary>
        public static RoomInstance CreateRoomInstance(int id, Dictionary<int, RoomInstance> lookup)
        {
            var template = _overworldManager.RoomTemplates[id];
            RoomInstance instanceAdd = null;
            if (lookup != null && Lists.RoomCache.Count > 0)
            {
                instanceAdd = Lists.RoomCache.Pop();
                instanceAdd.LeftDoors.Clear();
                instanceAdd.RightDoors.Clear();
                instanceAdd.CustomDoors.Clear();
                instanceAdd.Template = template;
            }
            else
            {
                RoomCount++;
                instanceAdd = new RoomInstance(template);
            }
            Lists.RoomsCreated.Add(instanceAdd);
            instanceAdd.Id = GetId();
            if (lookup != null)
            {
                lookup.Add(instanceAdd.Id, instanceAdd);
            }
            ResetDoors(instanceAdd, lookup);            
            return instanceAdd;
        }

        /// <summary>
        /// True when some pending link on the same side as the branch direction has a smaller
        /// editor Y than info. Any direction other than Left checks the Right queue.
        /// </summary>
        private static bool IsBottomBranch(BranchDirection branchDirection,RoomLinkInfo info)
        {
            if (branchDirection == BranchDirection.Left)
            {
                foreach (var item2 in Lists.LeftLinks)
                {
                    if(item2.RoomDefinition.EditorLocation.Y< info.RoomDefinition.EditorLocation.Y)
                    {
                        return true;
                    }
                }
            }
            else
            {
                foreach (var item2 in Lists.RightLinks)
                {
                    if (item2.RoomDefinition.EditorLocation.Y < info.RoomDefinition.EditorLocation.Y)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// A link is end-cap-like if it is flagged IsEndCap, or if its definition lacks links on
        /// one side and has no custom links. A null link counts as end-cap-like unless strict is
        /// set. Example: a definition with two right links, no left links and no custom links gives
        /// true.
        /// </summary>
        private static bool IsEndCaper(RoomLinkInfo info, bool strict = false)
        {
            if(info == null)
            {
                return !strict;
            }
            if (info.IsEndCap)
            {
                return true;
            }
            else if (info.RoomDefinition.RightLinks.Count > 0 && info.RoomDefinition.LeftLinks.Count > 0 || info.RoomDefinition.CustomLinks.Count > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes a start point beside a door to GlobalShare.World.FindSpawn and returns the Value
        /// of its result. The y start is the door row times NativeResolution.Y. Left doors start at
        /// 32 + offset from the left edge. Right doors start at 32 + offset in from
        /// CollisionMapWidth * 16, and a positive offset gets 16 more. Example: CollisionMapWidth
        /// 40 with offset 0 gives x 608; with offset 10, x is 582.
        /// </summary>
        public static Vector2 GetDoorPosition(
            RoomInstance source,
            Side sourceDoorSide,
            int sourceDoor,
            int offset = 0)
        {

            if (sourceDoorSide == Side.Left)
            {
                var position = GlobalShare.World.FindSpawn(source,
                    new Vector2(32 + offset,
                        (sourceDoor * GlobalShare.NativeResolution.Y)), Direction.Down, 0, false)
                    .Value;
                return position;
            }            
            else
            {
                var x = source.Template.CollisionMapWidth*16;
                if(offset > 0)
                {
                    offset += 16;
                }
                var position = GlobalShare.World.FindSpawn(source,
                    new Vector2(x -
                                (32 + offset),
                        (sourceDoor * GlobalShare.NativeResolution.Y)), Direction.Down, 0, false)
                    .Value;
                return position;
            }
        }

        /// <summary>
        /// Returns the current InstanceId and then decrements it, so consecutive calls after a
        /// Reset give -2, -3, -4.
        /// </summary>
        public static int GetId()
        {
            int id = InstanceId;
            InstanceId--;
            return id;
        }

        /// <summary>
        /// Footprint at the room's stored position.
        /// </summary>
        public static Rectangle GetRoomDemensions(RoomInstance instance)
        {
            return GetRoomDemensions(instance, instance.X, instance.Y);
        }
        /// <summary>
        /// Footprint in grid cells, widened for a non-hub room with custom doors. Only the first
        /// custom door whose destination exists among the overworld rooms counts. A destination in
        /// another area adds 5 cells on the doorless side, when exactly one side has doors. A
        /// destination in the same area adds 6 on the side the link vector points to, if that side
        /// has no doors. Example: x 10, width 2, only right doors and another area give x 5 and
        /// width 7.
        /// </summary>
        private static Rectangle GetRoomDemensions(RoomInstance instance, int x, int y)
        {
            int RoomWidth = instance.Template.Width;
            int x1 = x;
            int y1 = y;
            int RoomHeight = instance.Template.Height;
            if(instance.CustomDoors.Count > 0 && !instance.IsHub)
            {
                foreach (var item in instance.CustomDoors.Values)
                {
                    var link = item;
                    if (_overworldManager.RoomInstances.ContainsKey(link.DestinationRoomId))
                    {
                        var rm = _overworldManager.RoomInstances[link.DestinationRoomId];
                        if(rm.Area != instance.Area)
                        {
                            if(instance.RightDoors.Count >0 && instance.LeftDoors.Count == 0)
                            {
                                x1 -= 5;
                                RoomWidth += 5;
                            }
                            else if (instance.LeftDoors.Count > 0 && instance.RightDoors.Count == 0)
                            {
                                RoomWidth += 5;
                            }
                        }
                        else
                        {

                            int specialOffset = 6;
                            if (link.Vector.X < 0 && instance.LeftDoors.Count == 0)
                            {
                                x1 -= specialOffset;
                                RoomWidth += specialOffset;
                            }
                            else if (link.Vector.X > 0 && instance.RightDoors.Count == 0)
                            {
                                RoomWidth += specialOffset;
                            }
                        }             
                        break;
                    }
                }                
            }
            return new Rectangle(x1, y1, RoomWidth, RoomHeight);
        }
        /// <summary>
        /// Any side other than Left, including None, maps to Left.
        /// </summary>
        public static Side InvSide(Side s)
        {
            if (s == Side.Left)
            {
                return Side.Right;
            }

            return Side.Left;
        }
        /// <summary>
        /// Fills open doors whose adjacent cell is empty. While fewer than maxCap single caps are
        /// placed, the first such door of a room gets a single-door room. If a room one, two or
        /// three cells further along that row has a door facing back, a straight room of that
        /// length bridges the gap instead. Doors with neither stay open. New rooms join
        /// dungeonRooms only after the loop, since the set is being enumerated.
        /// </summary>
        public static void PlaceEndCaps(HashSet<RoomInstance> dungeonRooms,
            List<RoomTemplate> straightRoom3,
            List<RoomTemplate> straightRoom2,
            List<RoomTemplate> straightRoom,
            List<RoomTemplate> singleLeftRoom,
            List<RoomTemplate> singleRightRoom,
            int maxCap,
            Dictionary<int, RoomInstance> instanceLookUp)
        {
            int capCount = 0;
            Lists.tempRoomList.Clear();
            foreach (var item in dungeonRooms)
            {

                if (GetNumberofUnusedDoors(item) > 0)

                {
                    bool onlyOne = false;
                    for (int y = 0; y < item.Template.Height; y++)
                    {
                        var room = item;
                        if (room.LeftDoors.ContainsKey(y) &&
                            room.LeftDoors[y].DestinationRoomId == -1)
                        {
                            var loc = new Point(room.X - 1, (room.Y + y));
                            if (Lists.DungeonGrid[loc.X, loc.Y] != null)
                            {
                                continue;
                            }

                            int dif = -1;
                            if (capCount < maxCap)
                            {
                                if (!onlyOne)
                                {
                                    capCount++;
                                    onlyOne = true;
                                    dif = singleLeftRoom.Random().Id;
                                }
                            }
                            // The nearest occupied cell beyond the empty neighbour decides. Only
                            // when that room has a right door on this row does a straight room
                            // replace the single cap; otherwise the single-cap choice, if any,
                            // stands.
                            if (loc.X < 1 || Lists.DungeonGrid[loc.X - 1, loc.Y] == null)
                            {
                                if (loc.X < 2 || Lists.DungeonGrid[loc.X - 2, loc.Y] == null)
                                {
                                    if (loc.X >= 3 && Lists.DungeonGrid[loc.X - 3, loc.Y] != null)
                                    {
                                        var itemdif = Lists.DungeonGrid[loc.X - 3, loc.Y];
                                        if (straightRoom3.Count > 0 &&
                                            itemdif.RightDoors.ContainsKey(loc.Y - itemdif.Y))
                                        {
                                            dif = straightRoom3.Random().Id;
                                            onlyOne = false;
                                        }
                                    }
                                }
                                else
                                {
                                    var itemdif = Lists.DungeonGrid[loc.X - 2, loc.Y];
                                    if (straightRoom2.Count > 0 && itemdif.RightDoors.ContainsKey(loc.Y - itemdif.Y))
                                    {
                                        dif = straightRoom2.Random().Id;
                                        onlyOne = false;
                                    }
                                }
                            }
                            else
                            {
                                var itemdif = Lists.DungeonGrid[loc.X - 1, loc.Y];
                                if (straightRoom.Count > 0 && itemdif.RightDoors.ContainsKey(loc.Y - itemdif.Y))
                                {
                                    dif = straightRoom.Random().Id;
                                    onlyOne = false;
                                }
                            }

                            if (dif != -1)
                            {
                                var newInstance = CreateRoomInstance(dif, instanceLookUp);
                                // Placed so that its right edge touches the room. Place commits it
                                // and links it to every neighbour whose door faces one of its
                                // doors.
                                Place(newInstance, room.X - newInstance.Template.Width, loc.Y);
                                Lists.tempRoomList.Add(newInstance);
                            }
                        }
                    }
                    for (int y = 0; y < item.Template.Height; y++)
                    {
                        var room = item;
                        if (room.RightDoors.ContainsKey(y) &&
                            room.RightDoors[y].DestinationRoomId == -1)
                        {
                            var loc = new Point(room.X + room.Template.Width, (room.Y + y));
                            if (Lists.DungeonGrid[loc.X, loc.Y] != null)
                            {
                                continue;
                            }
                            int dif = -1;
                            // The single-cap budget is shared with the left-hand pass above, and
                            // onlyOne still holds from that pass, so a room that got a single cap
                            // on its left gets none on its right.
                            if (capCount < maxCap)
                            {
                                if (!onlyOne)
                                {
                                    capCount++;
                                    onlyOne = true;
                                    dif = singleRightRoom.Random().Id;
                                }
                            }
                            if (Lists.DungeonGrid[loc.X + 1, loc.Y] == null)
                            {
                                if (Lists.DungeonGrid[loc.X + 2, loc.Y] == null)
                                {
                                    if (Lists.DungeonGrid[loc.X + 3, loc.Y] != null)
                                    {
                                        var itemdif = Lists.DungeonGrid[loc.X + 3, loc.Y];
                                        if (straightRoom3.Count > 0 && itemdif.LeftDoors.ContainsKey(loc.Y - itemdif.Y))
                                        {
                                            dif = straightRoom3.Random().Id;
                                            onlyOne = false;
                                        }
                                    }
                                }
                                else
                                {
                                    var itemdif = Lists.DungeonGrid[loc.X + 2, loc.Y];
                                    if (straightRoom2.Count > 0 && itemdif.LeftDoors.ContainsKey(loc.Y - itemdif.Y))
                                    {
                                        dif = straightRoom2.Random().Id;
                                        onlyOne = false;
                                    }
                                }
                            }
                            else
                            {
                                var itemdif = Lists.DungeonGrid[loc.X + 1, loc.Y];
                                if (itemdif.LeftDoors.ContainsKey(loc.Y - itemdif.Y))
                                {
                                    dif = straightRoom.Random().Id;
                                    onlyOne = false;
                                }
                            }

                            if (dif != -1)
                            {
                                var template = _overworldManager.RoomTemplates[dif];
                                var newInstance = CreateRoomInstance(dif, instanceLookUp);
                                Place(newInstance, loc.X, loc.Y);
                                Lists.tempRoomList.Add(newInstance);
                            }
                        }
                    }
                }
            }
            foreach (var item in Lists.tempRoomList)
            {
                dungeonRooms.Add(item);
            }
        }
        /// <summary>
        /// Builds one cap instance per open door of room without putting any of them on the grid or
        /// into RoomsCreated. Left caps get X one cell left of the room and right caps the cell
        /// just right of it, each on the door's row and linked through its door 0. ResetDoors runs
        /// first with no lookup, so every template door of room is reopened without clearing
        /// neighbour links back to it.
        /// </summary>
        public static List<RoomInstance> PlaceEndCapsTest(RoomInstance room, RoomTemplate left, RoomTemplate right)
        {
            ResetDoors(room, null);
            var newInstances = new List<RoomInstance>();
            if (GetNumberofUnusedDoors(room) > 0)
            {
                for (int y = 0; y < room.Template.Height; y++)
                {

                    if (room.LeftDoors.ContainsKey(y) &&
                        room.LeftDoors[y].DestinationRoomId == -1)
                    {
                        var loc = new Point(room.X - 1, (room.Y + y));
                        var newInstance = new RoomInstance(left);
                        ResetDoors(newInstance, null);
                        newInstance.Id = GetId();
                        newInstance.Area = room.Area;
                        newInstances.Add(newInstance);
                        newInstance.X = loc.X;
                        newInstance.Y = loc.Y;
                        SetupInstanceDoors(room, Side.Left, y, newInstance, 0);
                    }
                }
                for (int y = 0; y < room.Template.Height; y++)
                {
                    if (room.RightDoors.ContainsKey(y) &&
                        room.RightDoors[y].DestinationRoomId == -1)
                    {
                        var loc = new Point(room.X + room.Template.Width, (room.Y + y));
                        var newInstance = new RoomInstance(right);
                        ResetDoors(newInstance, null);
                        newInstance.Id = GetId();
                        newInstance.Area = room.Area;
                        newInstances.Add(newInstance);
                        newInstance.X = loc.X;
                        newInstance.Y = loc.Y;
                        SetupInstanceDoors(room, Side.Right, y, newInstance, 0);
                    }
                }
            }
            return newInstances;
        }
        
        /// <summary>
        /// Gives room an open entry (destination -1, zero spawn point) for every door of its
        /// template. When an entry already existed and a lookup is given, every opposite-side door
        /// of the linked room that pointed back at room is reopened too, so no one-sided link
        /// remains. Entries for rows outside the template are left untouched.
        /// </summary>
        public static void ResetDoors(RoomInstance room, Dictionary<int,RoomInstance> instanceLookUp)
        {
            foreach (int item in room.Template.RightDoors)
            {
                var door = new LinkDefinition();
                var vector = Vector2.Zero;
                door.DestinationRoomId = -1;
                door.SpawnPoint = vector;
                if (!room.RightDoors.ContainsKey(item))
                {
                    room.RightDoors.Add(item, door);
                }  
                else
                {
                    var existingDoor = room.RightDoors[item];
                    if (instanceLookUp != null)
                    {
                        if(instanceLookUp.ContainsKey(existingDoor.DestinationRoomId))
                        {
                            var otherRoom = instanceLookUp[existingDoor.DestinationRoomId];

                            // Keys are copied first so the other room's doors can be rewritten
                            // without changing the dictionary while its key collection is being
                            // enumerated.
                            Lists.tempdoors.Clear();
                            Lists.tempdoors.AddRange(otherRoom.LeftDoors.Keys);
                            foreach (var y in Lists.tempdoors)
                            {
                                if (otherRoom.LeftDoors[y].DestinationRoomId == room.Id)
                                {
                                    otherRoom.LeftDoors[y] = door;
                                }
                            }
                        }
                    }

                    room.RightDoors[item] = door;
                }
                
            }
            foreach (int item in room.Template.LeftDoors)
            {
                var door = new LinkDefinition();
                var vector = Vector2.Zero;
                door.DestinationRoomId = -1;
                door.SpawnPoint = vector;
                if (!room.LeftDoors.ContainsKey(item))
                {
                    room.LeftDoors.Add(item, door);
                }
                else
                {
                    var existingDoor = room.LeftDoors[item];
                    if (instanceLookUp != null)
                    {
                        if (instanceLookUp.ContainsKey(existingDoor.DestinationRoomId))
                        {
                            var otherRoom = instanceLookUp[existingDoor.DestinationRoomId];
                            Lists.tempdoors.Clear();
                            Lists.tempdoors.AddRange(otherRoom.RightDoors.Keys);
                            foreach (var y in Lists.tempdoors)
                            {
                                if (otherRoom.RightDoors[y].DestinationRoomId == room.Id)
                                {
                                    otherRoom.RightDoors[y] = door;
                                }
                            }
                        }
                    }
                    room.LeftDoors[item] = door;
                }   
               
                
            }
        }
        /// <summary>
        /// Links source's door on sourceDoorSide at row sourceDoor to dest's opposite-side door at
        /// destDoor, writing both directions. A missing source entry, or a destDoor absent from
        /// dest's template, is logged and that half is skipped instead of throwing. With
        /// setupSpawn, each side's spawn point is the position beside the other room's door from
        /// GetDoorPosition. Any side other than Left is treated as Right. Returns dest.
        /// </summary>
        public static RoomInstance SetupInstanceDoors(RoomInstance source, Side sourceDoorSide, int sourceDoor, RoomInstance dest, int destDoor, bool setupSpawn = false)
        {
            
            var sourceLinkDef = new LinkDefinition();
            sourceLinkDef.DestinationRoomId = dest.Id;
            sourceLinkDef.DestinationDoorId = destDoor;
            var direction = sourceDoorSide;

            if (direction == Side.Left)
            {
                sourceLinkDef.SpawnPoint = Vector2.Zero;
                if (setupSpawn)
                {
                    sourceLinkDef.SpawnPoint = GetDoorPosition(dest, Side.Right, destDoor, 0);
                }
                if (source.LeftDoors.ContainsKey(sourceDoor))
                {
                    source.LeftDoors[sourceDoor] = sourceLinkDef;
                }
                else
                {
                    ChasmGame.Consoled.AddErrorToLog("Missing Left Door :" + sourceDoor + " Room Id: " + source.Id, true);
                }
            }
            else
            {
                sourceLinkDef.SpawnPoint = Vector2.Zero;
                if (setupSpawn)
                {
                    sourceLinkDef.SpawnPoint = GetDoorPosition(dest, Side.Left, destDoor, 0);
                }
                if (source.RightDoors.ContainsKey(sourceDoor))
                {
                    source.RightDoors[sourceDoor] = sourceLinkDef;
                }

                else
                {
                    ChasmGame.Consoled.AddErrorToLog("Missing Right Door :" + sourceDoor + " Room Id: " + source.Id, true);
                }
            }

            if (direction == Side.Left)
            {
                if (dest.Template.RightDoors.Contains(destDoor))
                {
                    var destinationLinkDef = new LinkDefinition();
                    destinationLinkDef.DestinationRoomId = source.Id;
                    destinationLinkDef.DestinationDoorId = sourceDoor;
                    destinationLinkDef.SpawnPoint = Vector2.Zero;
                    if (setupSpawn)
                    {
                        destinationLinkDef.SpawnPoint = GetDoorPosition(source, Side.Left, sourceDoor, 0);
                    }
                    dest.RightDoors[destDoor] = destinationLinkDef;
                }
                else
                {
                    ChasmGame.Consoled.AddErrorToLog("Missing Right Door :" + destDoor + " Room Id: " + dest.Id, true);
                }
            }
            else
            {
                if (dest.Template.LeftDoors.Contains(destDoor))
                {
                    var destinationLinkDef = new LinkDefinition();
                    destinationLinkDef.DestinationRoomId = source.Id;
                    destinationLinkDef.DestinationDoorId = sourceDoor;
                    destinationLinkDef.SpawnPoint = Vector2.Zero;
                    if (setupSpawn)
                    {
                        destinationLinkDef.SpawnPoint = GetDoorPosition(source, Side.Right, sourceDoor, 0);
                    }
                    dest.LeftDoors[destDoor] = destinationLinkDef;                   
                }
                else
                {
                    ChasmGame.Consoled.AddErrorToLog("Missing Left Door :" + destDoor + " Room Id: " + dest.Id, true);
                }
            }
            return dest;
        }

        private static bool AnyLeftDoors(RoomInstance room)
        {
            for (int y = 0; y < room.LeftDoors.Count; y++)
            {
                if (room.LeftDoors.ContainsKey(y) &&
                    room.LeftDoors[y].DestinationRoomId == -1)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool AnyRightDoors(RoomInstance room)
        {
            for (int y = 0; y < room.RightDoors.Count; y++)
            {
                if (room.RightDoors.ContainsKey(y) &&
                    room.RightDoors[y].DestinationRoomId == -1)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns true, meaning reject, when info's group and a placed group both have custom
        /// doors and the candidate breaks their editor layout. A group left of another in the
        /// editor must not be placed right of it, and the reverse; for links of the same direction,
        /// the vertical order must hold as well. Example: info at editor X 5 and a group at editor
        /// X 8 placed at grid X 20 give true for candidate X 25. Each HasCustomDoors call clears
        /// tempRoomCache.
        /// </summary>
        private static bool CheckBoundaries(List<RoomLinkInfo> PlacedLinks, RoomLinkInfo info, Point placePosition)
        {
            if (info != null)
            {                
                if (HasCustomDoors(null,info.Instance))
                {
                    foreach (var item in PlacedLinks)
                    {
                        if (HasCustomDoors(null, item.Instance))
                        {
                            if (info.RoomDefinition.EditorLocation.X < item.RoomDefinition.EditorLocation.X)
                            {
                                if (item.Instance.X < placePosition.X)
                                {
                                    return true;
                                }
                            }
                            else if (info.RoomDefinition.EditorLocation.X > item.RoomDefinition.EditorLocation.X)
                            {
                                if (item.Instance.X > placePosition.X)
                                {
                                    return true;
                                }
                            }
                            if (info.Link.LinkDirection == item.Link.LinkDirection)
                            {
                                if (info.RoomDefinition.EditorLocation.Y < item.RoomDefinition.EditorLocation.Y)
                                {
                                    if (placePosition.Y > item.Instance.Y)
                                    {
                                        return true;
                                    }
                                }
                                else if (info.RoomDefinition.EditorLocation.Y > item.RoomDefinition.EditorLocation.Y)
                                {
                                    if (placePosition.Y < item.Instance.Y)
                                    {
                                        return true;
                                    }
                                }
                            }                           
                          
                        }
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Walks room and every room reachable through linked overworld doors. Returns false if a
        /// room with a custom door into another area has an occupied cell right beside its top row
        /// on a doorless side: left when it has no left doors, otherwise right when it has no right
        /// doors. A null parent reuses and clears tempRoomCache.
        /// </summary>
        private static bool CheckCustomDoorSpacing(HashSet<int> parent, RoomInstance room)
        {
            if(parent == null)
            {
                parent = Lists.tempRoomCache;
                Lists.tempRoomCache.Clear();
            }
            parent.Add(room.Id);

            if (room.CustomDoors.Count > 0)
            {
                foreach (var item in room.CustomDoors.Values)
                {
                    var link = item;
                    if (_overworldManager.RoomInstances.ContainsKey(link.DestinationRoomId))
                    {
                        var rm = _overworldManager.RoomInstances[link.DestinationRoomId];
                        if (rm.Template.Area != room.Template.Area)
                        {

                            if (room.LeftDoors.Count == 0)
                            {
                                for (int i = 1; i < 2; i++)
                                {
                                    if (Lists.DungeonGrid[room.X - i, room.Y] != null)
                                    {
                                        return false;
                                    }
                                }
                            }
                            else if (room.RightDoors.Count == 0)
                            {
                                for (int i = 1; i < 2; i++)
                                {
                                    if (Lists.DungeonGrid[room.X + i, room.Y] != null)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            for (int y = 0; y < room.Template.Height; y++)
            {
                if (room.LeftDoors.ContainsKey(y))
                {
                    var link = room.LeftDoors[y];
                    if(link.DestinationRoomId != -1)
                    {
                        if (_overworldManager.RoomInstances.ContainsKey(link.DestinationRoomId))
                        {
                            var rm = _overworldManager.RoomInstances[link.DestinationRoomId];                            
                            if (!parent.Contains(rm.Id))
                            {

                                if (!CheckCustomDoorSpacing(parent, rm))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
                if (room.RightDoors.ContainsKey(y))
                {
                    var link = room.RightDoors[y];
                    if(link.DestinationRoomId != -1)
                    {
                        if (_overworldManager.RoomInstances.ContainsKey(link.DestinationRoomId))
                        {
                            var rm = _overworldManager.RoomInstances[link.DestinationRoomId];                            
                            if (!parent.Contains(rm.Id))
                            {

                                if (!CheckCustomDoorSpacing(parent, rm))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Adds a collidable DestructibleWall prop over one door and returns the door's spawn
        /// position from GetDoorPosition. Named areas get their own texture and origin; other areas
        /// get a generic texture with a zero origin. The wall sits at x -24 on the left, or at
        /// CollisionMapWidth * 16 - 24 on the right, 48 above the spawn point. breakable only sets
        /// MaxHealth to 1 instead of 0. Side.None adds nothing and returns Vector2.Zero.
        /// </summary>
        public static Vector2 CreateBlockage(
            RoomInstance dungeonRoom,
            string area,
            Side side, int y, bool breakable)
        { 
            Vector2 origin=new Vector2();
            Vector2 originRight=new Vector2();
            String texturePath = "";

            switch (area)
            {
                case "Mines":
                    texturePath = "Prop/prop_doorcollapse_mines";
                    origin=new Vector2(48,16);
                    originRight=new Vector2(32,16);
                    break;
                case "Catacombs":
                    texturePath = "Prop/prop_doorcollapse_catacombs";
                    origin = new Vector2(48, 16);
                    originRight = new Vector2(32, 16);
                    break;
                case "Gardens":
                    texturePath = "Prop/prop_doorcollapse_gardens";
                    origin = new Vector2(48, 16);
                    originRight = new Vector2(32, 16);
                    break;
                case "Keep":
                    texturePath = "Prop/prop_doorcollapse_keep";
                    origin = new Vector2(48, 16);
                    originRight = new Vector2(32, 16);
                    break;
                case "Temple":
                    texturePath = "Prop/prop_doorcollapse_temple";
                    origin = new Vector2(48, 16);
                    originRight = new Vector2(32, 16);
                    break;
                case "Magma":
                    texturePath = "Prop/prop_doorcollapse_magma";
                    origin = new Vector2(48, 16);
                    originRight = new Vector2(32, 16);
                    break;
                default:
                    texturePath = "Prop/blockage";
                    break;
            }
            if (side == Side.Left)
            {
                var position = GetDoorPosition(dungeonRoom, Side.Left,y,0);
                var prop = new DestructibleWall()
                {
                    SortIndex = -90,
                    MaxHealth = (breakable ? 1:0),                    
                    AtlasKey = texturePath,
                    CollisionBox = new Rectangle(0, 0, 48, 48),
                    Origin = origin,
                    IsCollidable = true,
                    Position = new Vector2(-24, position.Y - 48),
                    IsAlive = true
                };
                dungeonRoom.RandomProps.Add(prop);

                return position;
            }
            else if (side == Side.Right)
            {
                var position = GetDoorPosition(dungeonRoom, Side.Right,y,0);
                var prop = new DestructibleWall()
                {
                    SortIndex = -90,
                    AtlasKey = texturePath,
                    MaxHealth = (breakable ? 1 : 0),
                    CollisionBox = new Rectangle(0, 0, 48, 48),
                    Origin = originRight,
                    IsCollidable = true,

                    IsAlive = true
                };

                var dr =
                    dungeonRoom.Template.CollisionMapWidth * 16;
                prop.Position = new Vector2(dr-24 , position.Y-48);
                dungeonRoom.RandomProps.Add(prop);
                return position;
            }

            return Vector2.Zero;
        }
        /// <summary>
        /// Seals each door of the room that is open, or that exists in the template without an
        /// instance entry. Open entries are removed, and every sealed door gets a blockage. For
        /// rooms whose RoomFlags are not above 0, up to two crates then go on distinct sealed-door
        /// spots picked at random. Crate ids come from NextChestId, and both the room's and the
        /// global crate counts rise.
        /// </summary>
        public static void CreateBlockages(RoomInstance dungeonRoom, string area)
        {
            Lists.leftDoors.Clear();
            Lists.rightDoors.Clear();
            Lists.tempRoomCache.Clear();
            bool isHub = dungeonRoom.RoomFlags>0;

            for (int item = 0; item < dungeonRoom.Template.Height; item++)
            {
                bool left = false;
                if (dungeonRoom.LeftDoors.ContainsKey(item))
                {
                    if(dungeonRoom.LeftDoors[item].DestinationRoomId==-1)
                    {
                        dungeonRoom.LeftDoors.Remove(item);
                        left = true;
                    }
                }
                else if(dungeonRoom.Template.LeftDoors.Contains(item))
                {
                    left = true;
                }
                if (left)
                {
                   var place= CreateBlockage(dungeonRoom, area, Side.Left, item,false);
                   if (!isHub)
                   {
                       // Crate spots sit 18 above the door's spawn point, and right-door spots are
                       // also 20 further in.
                       Lists.leftDoors.Add(new Vector2(place.X, place.Y - 18f));
                   }
                }
                bool right = false;
                if (dungeonRoom.RightDoors.ContainsKey(item))
                {
                    if (dungeonRoom.RightDoors[item].DestinationRoomId == -1)
                    {
                        dungeonRoom.RightDoors.Remove(item);
                        right = true;
                    }
                }
                else if (dungeonRoom.Template.RightDoors.Contains(item))
                {
                    right = true;
                }
                if (right)
                {
                    var place = CreateBlockage(dungeonRoom, area, Side.Right, item,false);
                    if (!isHub)
                    {
                        Lists.rightDoors.Add(new Vector2(place.X - 20, place.Y - 18f));
                    }
                }
            }
            if (!isHub)
            {
                // Example: a room with three sealed doors gets two crates on two different door
                // spots; a room with one sealed door gets one.
                int loop = 2;
                do
                {
                    var targetLocation = Vector2.Zero;
                    // With both sides available, a coin flip picks the side, so each side is
                    // equally likely however many doors it has.
                    if (Lists.rightDoors.Count > 0 && Lists.leftDoors.Count > 0)
                    {
                        if(Utility.Random5050Seq())
                        {
                            targetLocation = Lists.rightDoors.Random();
                            Lists.rightDoors.Remove(targetLocation);
                        }
                        else
                        {
                            targetLocation = Lists.leftDoors.Random();
                            Lists.leftDoors.Remove(targetLocation);
                        }
                    }
                    else if (Lists.rightDoors.Count > 0)
                    {
                        targetLocation = Lists.rightDoors.Random();
                        Lists.rightDoors.Remove(targetLocation);
                    }
                    else if (Lists.leftDoors.Count > 0)
                    {
                        targetLocation = Lists.leftDoors.Random();
                        Lists.leftDoors.Remove(targetLocation);
                    }
                    else
                    {
                        return;
                    }

                    dungeonRoom.CrateCount++;
                    CrateCount++;
                    var crate = new Crate();
                    crate.Id = NextChestId;
                    
                    
                    crate.Position = targetLocation;
                    dungeonRoom.RandomProps.Add(crate);

                    loop--;
                    if (Lists.rightDoors.Count <=0 && Lists.leftDoors.Count <= 0)
                    {
                        break;
                    }
                } while (loop > 0);
            }
        }
        /// <summary>
        /// Checks whether template can stand at position. Y must be at least 2, every covered cell
        /// must be empty, and at least one neighbour just outside the left or right edge must have
        /// a door facing it on the same row. A door mismatch with a neighbour rejects only when the
        /// template has exactly one door on that side. A second facing door from the same neighbour
        /// on one side also rejects. With a source side, facing doors on that side count only from
        /// row sourceY on, and the other side's doors are not counted.
        /// </summary>
        private static bool Fits(RoomTemplate template, Point position, Side source=Side.None, int sourceY=-1)
        {
            if (position.Y < 2)
            {
                return false;
            }
            for (int x = 0; x < template.Width; x++)
            {
                for (int y = 0; y < template.Height; y++)
                {
                    var room = Lists.DungeonGrid[position.X + x, position.Y + y];
                    if (room != null)
                    {
                        return false;
                    }
                }
            }
            int startX = position.X;
            int endX = position.X+(template.Width-1);
            RoomInstance foundLeft = null;
            RoomInstance foundRight = null;
            // Example with no source: a template with left doors on rows 0 and 1, beside a single
            // neighbour with facing doors on both rows, is rejected, because that neighbour would
            // connect to it twice.
            for (int y = 0; y < template.Height; y++)
            { 
                int actualY = position.Y + y;          
                var left = Lists.DungeonGrid[startX - 1, actualY];
                if (left != null)
                {
                    int leftY = actualY - left.Y;
                    bool foundDoor = left.RightDoors.ContainsKey(leftY);
                    if (foundDoor != template.LeftDoors.Contains(y))
                    {
                        
                        if(template.LeftDoors.Count == 1)
                        {
                            
                            return false;
                        }
                    }
                    if (foundDoor)
                    {
                        if(foundLeft == null)
                        {
                            if (source != Side.None)
                            {
                                if (source == Side.Right || y != sourceY)
                                {
                                    continue;
                                }
                            }                           
                        }
                        else if (foundLeft == left)
                        {
                            return false;
                        }
                        foundLeft = left;
                    }
                }
                // Rejects positions whose right-hand neighbour column would reach the grid's last
                // index.
                if ((endX+1) >= Lists.DungeonGrid.GetUpperBound(0))
                {
                    return false;
                }
                var right = Lists.DungeonGrid[endX+1 , actualY];
                if (right != null)
                {
                    int leftY = actualY - right.Y;
                    bool foundDoor = right.LeftDoors.ContainsKey(leftY);
                    if (foundDoor != template.RightDoors.Contains(y))
                    {
                        if (template.RightDoors.Count == 1)
                        {
                            return false;
                        }
                    }
                    if(foundDoor)
                    {
                        if (foundRight == null)
                        {
                            if (source != Side.None)
                            {
                                if (source == Side.Left || y != sourceY)
                                {
                                    continue;
                                }
                            }
                        }
                        else if (foundRight == right)
                        {
                            return false;
                        }
                        foundRight = right;
                    }
                }

            }
            if(foundRight == null && foundLeft == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Finds an open door on side s of room and returns its row in p. s then names the opposite
        /// side, where a new room must connect. Side.None first picks Left or Right at random.
        /// Returns false, with p unchanged, when that side has no open door.
        /// </summary>
        private static bool GetAvailableDoor(RoomInstance room, ref int p, ref Side s, bool fromBottom)
        {
            if (s == Side.None)
            {
                if (Utility.RandSequential.Next(0, 2) == 0)
                {
                    s = Side.Left;
                }
                else
                {
                    s = Side.Right;
                }
            }
            if (s == Side.Left)
            {
                if(!GetLeftDoor(room, ref p,ref s, fromBottom))
                {
                    return false;
                }
                return true;
            }
            if (s == Side.Right)
            {
                if(!GetRightDoor(room, ref p,ref s, fromBottom))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scans Height + 1 indices, from 0 upwards, or from Height downwards when fromBottom,
        /// wrapping at the ends. Returns the first row with an open left door and sets s to
        /// Side.Right.
        /// </summary>
        private static bool GetLeftDoor(RoomInstance room, ref int position, ref Side s, bool fromBottom)
        {
            int y = 0;
            if (fromBottom)
            {
                y = room.Template.Height;
            }
            for (int loop = 0; loop <= room.Template.Height; loop++)
            {
                if (room.LeftDoors.ContainsKey(y) &&
                    room.LeftDoors[y].DestinationRoomId == -1)
                {
                    position = y;
                    s = Side.Right;
                    return true;
                }
                if (fromBottom)
                {
                    y--;
                    if (y < 0)
                    {
                        y = room.Template.Height;
                    }
                }
                else
                {
                    y++;
                    if (y > room.Template.Height)
                    {
                        y = 0;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns a left door row of the template, or -1 if it has none. The scan covers indices 0
        /// to Height once, starting at Height going down when isBottom, at 0 going up otherwise, or
        /// at a random index when random, wrapping at the ends.
        /// </summary>
        private static int GetLeftDoor(RoomTemplate room, bool random = false, bool isBottom= true)
        {
            int loop = 0;
            int i = room.Height;
            if (!isBottom)
            {
                i = 0;
            }

            if (random)
            {
                i = Utility.RandomBetweenSeq(0, room.Height + 1);
            }
            for (; loop <= room.Height; loop++)
            {
                if (room.LeftDoors.Contains(i))
                {
                    return i;
                }
                if (isBottom)
                {
                    i--;
                    if (i < 0)
                    {
                        i = room.Height;
                    }
                }
                else
                {
                    i++;
                    if (i > room.Height)
                    {
                        i = 0;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Counts open left doors on rows 0 to Height.
        /// </summary>
        private static int GetLeftDoors(RoomInstance room)
        {
            var count = 0;
            for (int i = 0; i < room.Template.Height + 1; i++)
            {
                if (room.LeftDoors.ContainsKey(i) &&
                    room.LeftDoors[i].DestinationRoomId == -1)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Sum of open left and right doors. Callers use a positive result to mean the room can
        /// still be branched from or needs sealing.
        /// </summary>
        private static int GetNumberofUnusedDoors(RoomInstance room)
        {
            var count = GetLeftDoors(room) + GetRightDoors(room);
            return count;
        }

        /// <summary>
        /// Right-door counterpart of the template search above; returns -1 when the template has no
        /// right door.
        /// </summary>
        private static int GetRightDoor(RoomTemplate room, bool random = false, bool isBottom= true)
        {
            int loop = 0;
            int i = room.Height;
            if (!isBottom)
            {
                i = 0;
            }

            if (random)
            {
                i = Utility.RandomBetweenSeq(0, room.Height + 1);
            }
            for (; loop <= room.Height; loop++)
            {
                if (room.RightDoors.Contains(i))
                {
                    return i;
                }
                if (isBottom)
                {
                    i--;
                    if (i < 0)
                    {
                        i = room.Height;
                    }
                }
                else
                {
                    i++;
                    if (i > room.Height)
                    {
                        i = 0;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Right-door counterpart of the instance search; on success s becomes Side.Left.
        /// </summary>
        private static bool GetRightDoor(RoomInstance room, ref int position, ref Side s, bool fromBottom)
        {
            int y = 0;
            if (fromBottom)
            {
                y = room.Template.Height;
            }

            for (int loop = 0; loop <= room.Template.Height; loop++)
            {
                if (room.RightDoors.ContainsKey(y) &&
                    room.RightDoors[y].DestinationRoomId == -1)
                {
                    position = y;
                    s = Side.Left;
                    return true;
                }
                if (fromBottom)
                {
                    y--;
                    if (y < 0)
                    {
                        y = room.Template.Height;
                    }
                }
                else
                {
                    y++;
                    if (y > room.Template.Height)
                    {
                        y = 0;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Counts open right doors on rows 0 to Height.
        /// </summary>
        private static int GetRightDoors(RoomInstance room)
        {
            var count = 0;
            for (int i = 0; i < room.Template.Height + 1; i++)
            {
                if (room.RightDoors.ContainsKey(i) &&
                   room.RightDoors[i].DestinationRoomId == -1)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Only the first GenericDoor among the template's constant props decides: true unless it
        /// has DisableLineConnections set. No GenericDoor gives false.
        /// </summary>
        private static bool HasNormalDoor(RoomInstance room)
        {
            GenericDoor door;
            foreach (var prop in room.Template.ConstantTemplate.GenericProps)
            {
                door = prop as GenericDoor;
                if (door != null)
                {
                    if (door.DisableLineConnections == true)
                    {
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks among the overworld's rooms first, then among this dungeon's rooms.
        /// </summary>
        private static RoomInstance GetRoomInstance(int id)
        {
            if (_overworldManager.RoomInstances.ContainsKey(id))
            {
                return _overworldManager.RoomInstances[id];
            }
            return Lists.DungeonRooms.FWhere(c => c.Id == id);
        }
        /// <summary>
        /// True if room, or any room reachable from it through linked doors that exist among the
        /// overworld rooms, is a non-hub room with custom doors whose template passes
        /// HasNormalDoor. parent is the visited set; passing null clears and reuses tempRoomCache,
        /// discarding whatever a caller kept there.
        /// </summary>
        private static bool HasCustomDoors(HashSet<int> parent, RoomInstance room)
        {
            if (parent == null)
            {
                parent = Lists.tempRoomCache;
                Lists.tempRoomCache.Clear();
            }
            parent.Add(room.Id);

            if (!room.IsHub)
            {
                if (room.CustomDoors.Count > 0)
                {
                    if (HasNormalDoor(room))
                    {
                        return true;
                    }
                }
            }

            for (int y = 0; y < room.Template.Height; y++)
            {
                if (room.LeftDoors.ContainsKey(y))
                {
                    var link = room.LeftDoors[y];
                    if (link.DestinationRoomId != -1)
                    {
                        if (_overworldManager.RoomInstances.ContainsKey(link.DestinationRoomId))
                        {
                            var rm = _overworldManager.RoomInstances[link.DestinationRoomId];
                            if (!parent.Contains(rm.Id))
                            {

                                if (HasCustomDoors(parent, rm))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                if (room.RightDoors.ContainsKey(y))
                {
                    var link = room.RightDoors[y];
                    if (link.DestinationRoomId != -1)
                    {
                        if (_overworldManager.RoomInstances.ContainsKey(link.DestinationRoomId))
                        {
                            var rm = _overworldManager.RoomInstances[link.DestinationRoomId];
                            if (!parent.Contains(rm.Id))
                            {

                                if (HasCustomDoors(parent, rm))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Side.None has no doors.
        /// </summary>
        private static bool HasDoor(RoomTemplate template, Side s, int yOffset)
        {
            if (s == Side.Left)
            {
                return template.LeftDoors.Contains(yOffset);
            }

            if (s == Side.Right)
            {
                return template.RightDoors.Contains(yOffset);
            }
            return false;
        }

        /// <summary>
        /// Sets room's position, then checks every door row from 0 to Height. A neighbour cell
        /// beside a door must hold a room with a door facing back on that row, or Place returns
        /// false with nothing linked or drawn. It commits when some door faces an empty cell, or
        /// when skipNonOpening is false, and returns whether any door faced an empty cell. The
        /// position is kept even on failure, and the room's own cells are not checked; callers use
        /// Fits for that.
        /// </summary>
        private static bool Place(RoomInstance room, int x, int y, bool skipNonOpening=false)
        {
                room.X = x;
                room.Y = y;
                
                // Door links are collected first and applied only after every door has passed, so
                // a rejected placement leaves no one-sided links.
                Lists.placeCache.Clear();
                bool newFound = false;
                for (int item = 0; item <= room.Template.Height; item++)
                {
                    if (room.LeftDoors.ContainsKey(item))
                    {
                        int actualDoor = y + item;
                        var otherRoom = Lists.DungeonGrid[x - 1, actualDoor];
                        if (otherRoom != null)
                        {
                            
                            int fakeDoor = actualDoor - otherRoom.Y;
                            bool found = otherRoom.RightDoors.ContainsKey(fakeDoor);
                            if (found)
                            {
                                var setupDoorInfo = new SetupDoorInfo();
                                setupDoorInfo.DestY = item;
                                setupDoorInfo.instance = otherRoom;
                                setupDoorInfo.ScreenY = fakeDoor;
                                setupDoorInfo.side = Side.Right;
                                Lists.placeCache.Add(setupDoorInfo);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            newFound = true;
                        }
                    }
                    if (room.RightDoors.ContainsKey(item))
                    {
                        int actualDoor = y + item;
                        int startX = x + room.Template.Width;
                        
                        var otherRoom = Lists.DungeonGrid[startX, actualDoor];
                        if (otherRoom != null)
                        {
                            int fakeDoor = actualDoor - otherRoom.Y;
                            var found = otherRoom.LeftDoors.ContainsKey(fakeDoor);
                            if (found)
                            {
                                 
                                var setupDoorInfo = new SetupDoorInfo();
                                setupDoorInfo.DestY = item;
                                setupDoorInfo.instance = otherRoom;
                                setupDoorInfo.ScreenY = fakeDoor;
                                setupDoorInfo.side = Side.Left;
                                Lists.placeCache.Add(setupDoorInfo);
                                
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            newFound = true;
                        }
                    }

                }
                // Example: a room whose doors all face existing rooms returns false. With
                // skipNonOpening false it is still linked and drawn; with true it stays off the
                // grid.
                if ( (newFound || !skipNonOpening))
                {
                    for (int l = 0; l < Lists.placeCache.Count; l++)
                    {
                        var d = Lists.placeCache[l];
                        SetupInstanceDoors(d.instance, d.side, d.ScreenY, room, d.DestY);
                    }

                    for (int x2 = 0; x2 < room.Template.Width; x2++)
                    {
                        for (int y2 = 0; y2 < room.Template.Height; y2++)
                        {

                            Lists.DungeonGrid[x + x2, y + y2] = room;
                        }
                    }
                }
                return newFound;
            
        }
        /// <summary>
        /// Checks space for a linked group at a trial position without moving anything. Each room's
        /// widened footprint must have non-negative coordinates and lie on empty cells. Rooms
        /// linked through doors found among the overworld rooms are tried at door-aligned
        /// positions. Example: a room tried at (20,10) whose left door on row 1 leads to door 0 of
        /// a 3-wide room tries that room at (17,11). parent must start empty.
        /// </summary>
        private static bool RecFits(HashSet<int> parent,RoomInstance roomInstance, Point position,int currentDepth)
        {
            parent.Add(roomInstance.Id);   
            var demensions = GetRoomDemensions(roomInstance, position.X, position.Y);
            if(demensions.X <0 || demensions.Y < 0)
            {
                return false;
            }
            for (int x = 0; x < demensions.Width; x++)
            {
                for (int y = 0; y < demensions.Height; y++)
                {
                    var hit = Lists.DungeonGrid[demensions.X + x, demensions.Y + y];
                    if (hit != null)
                    {
                        return false;
                    }
                }
            }
            // Rooms at depth 9 still get their footprint checked, but their links are not
            // followed, so rooms further away are not checked.
            if (currentDepth > DungeonGenerator.MaxRecDepth)
            {
                return true;
            }
            for (int y = 0; y < roomInstance.Template.Height; y++)
            {
                if (roomInstance.LeftDoors.ContainsKey(y))
                {
                    var link = roomInstance.LeftDoors[y];
                    if (link.DestinationRoomId != -1) 
                    {
                       if(_overworldManager.RoomInstances.ContainsKey(link.DestinationRoomId))
                       {
                           var rm = _overworldManager.RoomInstances[link.DestinationRoomId];
                           if (!parent.Contains(rm.Id))
                           {
                               int otherDoor = link.DestinationDoorId;
                               if (!RecFits(parent, rm,
                                       new Point(position.X - rm.Template.Width,
                                       position.Y + (y - otherDoor)),
                                   currentDepth + 1))
                               {
                                   return false;
                               }
                           }
                       } 
                    }
                }
                if (roomInstance.RightDoors.ContainsKey(y))
                {
                    var link = roomInstance.RightDoors[y];
                    if (link.DestinationRoomId != -1) 
                    {
                        if (_overworldManager.RoomInstances.ContainsKey(link.DestinationRoomId))
                        {
                            var rm = _overworldManager.RoomInstances[link.DestinationRoomId];
                            if (!parent.Contains(rm.Id))
                            {
                                int otherDoor = link.DestinationDoorId;
                                if (!RecFits(parent, rm,
                                    new Point(position.X + roomInstance.Template.Width,
                                    position.Y + (y - otherDoor)),
                                currentDepth + 1))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Moves a room, and every room of its group reached through linked doors among the
        /// overworld rooms, to door-aligned positions, using the same arithmetic as RecFits but
        /// with no depth limit. It marks their widened footprints on the grid. parent is the
        /// visited set and must start empty.
        /// </summary>
        private static void RecPlace(HashSet<int> parent, RoomInstance room,int x,int y)
        {
            room.X = x;
            room.Y = y;

            parent.Add(room.Id);
            Rectangle dimensions = GetRoomDemensions(room, x, y);
            for (int x1 = 0; x1 < dimensions.Width; x1++)
            {
                for (int y1 = 0; y1 < dimensions.Height; y1++)
                {
                    Lists.DungeonGrid[dimensions.X + x1, dimensions.Y + y1] = room;
                }
            }
            for (int doorY = 0; doorY < room.Template.Height; doorY++)
            {
                if (room.LeftDoors.ContainsKey(doorY))
                {
                    var link = room.LeftDoors[doorY];
                    if (link.DestinationRoomId != -1)
                    {
                        if (_overworldManager.RoomInstances.ContainsKey(link.DestinationRoomId))
                        {
                            var rm = _overworldManager.RoomInstances[link.DestinationRoomId];
                            if (!parent.Contains(rm.Id))
                            {
                                int otherDoor = link.DestinationDoorId;
                                RecPlace(parent, rm,
                                    (x - rm.Template.Width),
                                    y + (doorY - otherDoor));
                            }
                        }
                    }
                }
                if (room.RightDoors.ContainsKey(doorY))
                {
                    var link = room.RightDoors[doorY];
                    if (link.DestinationRoomId != -1)
                    {
                        if (_overworldManager.RoomInstances.ContainsKey(link.DestinationRoomId))
                        {
                            var rm = _overworldManager.RoomInstances[link.DestinationRoomId];
                            if (!parent.Contains(rm.Id))
                            {
                                int otherDoor = link.DestinationDoorId;
                                RecPlace(parent, rm,
                                    (x + room.Template.Width),
                                    y + (doorY - otherDoor));

                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clears from the grid the widened footprint, at its stored position, of a room and of
        /// every room linked to it among the overworld rooms. parent is the visited set.
        /// </summary>
        private static void RecRemove(HashSet<int> parent, RoomInstance room)
        {
            parent.Add(room.Id); 
            Rectangle dimensions = GetRoomDemensions(room);
            for (int x1 = 0; x1 < dimensions.Width; x1++)
            {
                for (int y1 = 0; y1 < dimensions.Height; y1++)
                {
                    int newx = dimensions.X + x1;
                    int newy = dimensions.Y + y1;
                    if (newx < Lists.DungeonGrid.GetUpperBound(0) &&
                        newy < Lists.DungeonGrid.GetUpperBound(1))
                        {
                            Lists.DungeonGrid[newx, newy] = null;
                        } 
                }
            }
            for (int y = 0; y < room.Template.Height; y++)
            {
                if (room.LeftDoors.ContainsKey(y))
                {
                    var link = room.LeftDoors[y]; 
                    if (link.DestinationRoomId != -1)
                    {
                        if (_overworldManager.RoomInstances.ContainsKey(link.DestinationRoomId))
                        {
                            var rm = _overworldManager.RoomInstances[link.DestinationRoomId];
                            if (rm != room && !parent.Contains(rm.Id))
                            {
                               RecRemove(parent, rm); 
                            }
                        }
                    }
                }
                if (room.RightDoors.ContainsKey(y))
                {
                    var link = room.RightDoors[y];
                    if (link.DestinationRoomId != -1)
                    {
                        if (_overworldManager.RoomInstances.ContainsKey(link.DestinationRoomId))
                        {
                            var rm = _overworldManager.RoomInstances[link.DestinationRoomId];
                            if (rm != room && !parent.Contains(rm.Id))
                            {
                                RecRemove(parent, rm);   
                            }
                        }
                    }
                }
            }
           
        }
        /// <summary>
        /// Reverses one chain placement, except removal from DungeonRooms, which the caller does.
        /// It lowers the room count (not below zero), frees its unique template, clears its cells,
        /// reopens its doors and the neighbour doors pointing back, drops it from the lookup, and
        /// makes a required interior template required again.
        /// </summary>
        private static void RemoveInstance(RoomInstance roomInstance,
            HashSet<int> uniqueDungeons,
            Dictionary<int, RoomInstance> instanceLookUp,
            HashSet<int> hashedInteriors,
            List<RoomTemplate> mustUseTemplates)
        {

            _roomCount--;
            if (_roomCount < 0)
            {
                _roomCount = 0;
            }
            
            
            if (roomInstance.Template.IsUnique)
            {
                uniqueDungeons.Remove(roomInstance.Template.Id);
            }
            ResetGrid(roomInstance);
            ResetDoors(roomInstance, instanceLookUp);
            instanceLookUp.Remove(roomInstance.Id);

            if (hashedInteriors.Contains(roomInstance.Template.Id))
            {
                mustUseTemplates.Add(roomInstance.Template);
            }
        }
        /// <summary>
        /// Clears the widened footprint at the stored position, so it must run before the room is
        /// moved; the swap pass in Generate calls it before shifting the room.
        /// </summary>
        private static void ResetGrid(RoomInstance room)
        {
            Rectangle dimensions = GetRoomDemensions(room);
            for (int x1 = 0; x1 < dimensions.Width; x1++)
            {
                for (int y1 = 0; y1 < dimensions.Height; y1++)
                {
                    Lists.DungeonGrid[dimensions.X + x1, dimensions.Y + y1] = null;
                }
            }
        }

        /// <summary>
        /// Walks the room's group through linked doors found among the overworld rooms and gives
        /// every room still at DungeonId -1 the dungeon id and area. Rooms that already have an id
        /// keep it but are still walked through.
        /// </summary>
        private static void SetDungeonIdRec(HashSet<int> parent, RoomInstance room, int id, string areaName)
        {
            parent.Add(room.Id);  
            if (room.DungeonId == -1)
            {
                room.DungeonId = id;
                room.Area = areaName;
            }
            for (int y = 0; y < room.Template.Height; y++)
            {
                if (room.LeftDoors.ContainsKey(y))
                {
                    var link = room.LeftDoors[y];
                    if (link.DestinationRoomId != -1)
                    {
                        if (_overworldManager.RoomInstances.ContainsKey(link.DestinationRoomId))
                        {
                            var rm = _overworldManager.RoomInstances[link.DestinationRoomId];
                            if (!parent.Contains(rm.Id))
                            {
                                SetDungeonIdRec(parent, rm, id,areaName);
                            }
                        }
                    }
                }
                if (room.RightDoors.ContainsKey(y))
                {
                    var link = room.RightDoors[y];
                    if (link.DestinationRoomId != -1)
                    {
                        if (_overworldManager.RoomInstances.ContainsKey(link.DestinationRoomId))
                        {
                            var rm = _overworldManager.RoomInstances[link.DestinationRoomId];
                            if (!parent.Contains(rm.Id))
                            {
                                SetDungeonIdRec(parent, rm, id,areaName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads every template tagged secret_side, registers those of this area in the overworld's
        /// template table, and sorts them by the side their doors are on; a template with doors on
        /// both sides lands in both lists. As soon as both lists hold something, the room's open
        /// doors get side rooms through the overload. If the tag is missing or one list stays
        /// empty, the doors are sealed with blockages instead.
        /// </summary>
        public static void CreateSideRooms(RoomInstance room,string area)
        {
            Lists.leftTemplate.Clear();
            Lists.rightTemplates.Clear();


            string tag = "secret_side";
            if (!String.IsNullOrWhiteSpace(tag))
            {
                if (RoomManager1.RoomTags.ContainsKey(tag))
                {
                    foreach (var x in RoomManager1.RoomTags[tag])
                    {
                        // Templates are loaded on every call, including those of other areas,
                        // which are then ignored.
                        RoomTemplate check = Loader.LoadRoomTemplate(x, true);
                        if (check.Area == area)
                        {
                            if (!_overworldManager.RoomTemplates.ContainsKey(check.Id))
                            {
                                _overworldManager.RoomTemplates.Add(check.Id, check);
                            }
                            if (check.LeftDoors.Count > 0)
                            {
                                Lists.leftTemplate.Add(check);
                            }
                            if (check.RightDoors.Count > 0)
                            {
                                Lists.rightTemplates.Add(check);
                            }
                        }

                        if (Lists.rightTemplates.Count > 0 && Lists.leftTemplate.Count > 0)
                        {
                            CreateSideRooms(room, area, Lists.leftTemplate, Lists.rightTemplates);
                            return;
                        }

                    }
                }
            }
            CreateBlockages(room, area);
        }

        /// <summary>
        /// For each row with an open door, or with a template door that has no instance entry (an
        /// entry is added), picks a random template from the opposite-side list and tries it beside
        /// the door, with its top row on the door's row. If it fits, the instance is created, added
        /// to DungeonRooms and linked through its door 0; otherwise the door entry is removed and a
        /// blockage seals it.
        /// </summary>
        public static void CreateSideRooms(RoomInstance room, string area, List<RoomTemplate> leftTemplate, List<RoomTemplate> rightTemplates)
        {
            Lists.tempRoomCache.Clear();
            for (int y = 0; y < room.Template.Height; y++)
            {
                bool left = false;
                if (room.LeftDoors.ContainsKey(y))
                {
                    if (room.LeftDoors[y].DestinationRoomId == -1)
                    {
                        left = true;
                    }
                }
                else if (room.Template.LeftDoors.Contains(y))
                {
                    room.LeftDoors.Add(y, new LinkDefinition());
                    left = true;
                }
                if (left)
                {
                    rightTemplates.Shuffle();
                    // Shuffling and taking index 0 picks at random. The two-argument overload only
                    // calls this with both lists non-empty; an empty list would throw here.
                    var tmp = rightTemplates[0];
                    var position = new Point((room.X - tmp.Width), (room.Y + y));
                    if (Fits(tmp, position))
                    {
                        Lists.tempRoomCache.Clear();
                        var instance = CreateRoomInstance(tmp.Id, Lists.InstanceLookUp);
                        Lists.DungeonRooms.Add(instance);
                        // Doors are linked before Place, which also links any other door of the
                        // side room that faces an existing room.
                        SetupInstanceDoors(room, Side.Left, y, instance, 0);
                        Place(instance, position.X, position.Y);
                    }
                    else
                    {
                        room.LeftDoors.Remove(y);
                        DungeonGenerator.CreateBlockage(room, area, Side.Left, y, false);
                    }
                }
                bool right = false;
                if (room.RightDoors.ContainsKey(y))
                {
                    if (room.RightDoors[y].DestinationRoomId == -1)
                    {
                        right = true;
                    }
                }
                else if (room.Template.RightDoors.Contains(y))
                {
                    right = true;
                    room.RightDoors.Add(y, new LinkDefinition());
                }
                if (right)
                {
                    leftTemplate.Shuffle();
                    var tmp = leftTemplate[0];
                    var position = new Point((room.X + room.Template.Width), (room.Y + y));
                    if (Fits(tmp, position))
                    {
                        Lists.tempRoomCache.Clear();
                        var instance = CreateRoomInstance(tmp.Id, Lists.InstanceLookUp);
                        Lists.DungeonRooms.Add(instance);
                        Lists.tempRoomCache.Clear();
                        SetupInstanceDoors(room, Side.Right, y, instance, 0);
                        Place(instance, position.X, position.Y);
                    }
                    else
                    {
                        room.RightDoors.Remove(y);
                        DungeonGenerator.CreateBlockage(room, area, Side.Right, y, false);
                    }
                }
            }
        }
        #endregion
        #endregion
        #region Constants
        /// <summary>
        /// Depth after which RecFits stops following links; see RecFits for which rooms still get a
        /// footprint check.
        /// </summary>
        private const int MaxRecDepth = 8;
        #endregion
    }
}
