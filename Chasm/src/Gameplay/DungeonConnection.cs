/*
 * Represents a link between a room in one dungeon and a room in another. Its end positions are
 * derived from each dungeon's Location plus the room's position. It counts as visible only once
 * both rooms appear in the world save's explored screens. Save writes room and dungeon ids, and
 * Load turns them back into objects, so every referenced room and dungeon must exist before
 * loading.
 */
using System;
using System.Collections.Generic;
using welsalor.common;
using Chasm.Gameplay.OverWorld;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay {
    public class DungeonConnection {
        /// <summary>
        /// Saved and restored point by point after a count prefix.
        /// </summary>
        public List<Vector2> PathList = new List<Vector2>();

        #region Public Members

        public RoomInstance ConnectionA;
        public RoomInstance ConnectionB;
        public Dungeon DungeonA;
        public Dungeon DungeonB;
        /// <summary>
        /// Builds a coordinate from each room id with both other values zero. Returns true only
        /// when both coordinates are in the explored set.
        /// </summary>
        public bool IsVisible {
            get {
                RoomCordinate aCord = new RoomCordinate(ConnectionA.Id, 0, 0);
                RoomCordinate bCord = new RoomCordinate(ConnectionB.Id, 0, 0);
                if(GlobalShare.WorldSaveState.ScreensExplored.Contains(aCord) &&
                   GlobalShare.WorldSaveState.ScreensExplored.Contains(bCord)) return true;

                return false;
            }
        }

        public RoomFlags IconType;
        public bool ShowIcon;

        /// <summary>
        /// The dungeon's Location is added to the room position, turning a dungeon-relative room
        /// position into a map position.
        /// </summary>
        public Vector2 LocationA {
            get {
                return DungeonA.Location + ConnectionA.Position.ToVector2();
            }
        }

        public Vector2 LocationB {
            get {
                return DungeonB.Location + ConnectionB.Position.ToVector2();
            }
        }

        /// <summary>
        /// ConnectionPoint and Vector are not written by Save, so a loaded connection has both at
        /// their zero defaults.
        /// </summary>
        public Vector2 ConnectionPoint {
            get;
            set;
        }

        public Vector2 Vector {
            get;
            set;
        }

        /// <summary>
        /// Order must match Load: room ids, dungeon ids, icon type, path count and points, then
        /// ShowIcon.
        /// </summary>
        public void Save(System.IO.BinaryWriter writer) {
            writer.Write(ConnectionA.Id);
            writer.Write(ConnectionB.Id);
            writer.Write(DungeonA.Id);
            writer.Write(DungeonB.Id);
            writer.Write((int)IconType);
            writer.Write(PathList.Count);
            foreach(var point in PathList) {
                writer.Write(point);
            }

            writer.Write(ShowIcon);
        }

        public void Load(System.IO.BinaryReader reader, Dictionary<int, RoomInstance> roomInstances, Dictionary<string, Area> areas) {
            int aId = reader.ReadInt32();
            int bId = reader.ReadInt32();
            // The dictionary indexer throws KeyNotFoundException if a saved room id is missing.
            ConnectionA = roomInstances[aId];
            ConnectionB = roomInstances[bId];
            int dIdA = reader.ReadInt32();
            int dIdB = reader.ReadInt32();
            DungeonA = FindDungeon(dIdA, areas);
            DungeonB = FindDungeon(dIdB, areas);
            IconType = (RoomFlags)reader.ReadInt32();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; i++) {
                PathList.Add(reader.ReadVector2());
            }

            ShowIcon = reader.ReadBoolean();
        }

        /// <summary>
        /// Areas are searched in dictionary order and the first one holding the id wins. If no area
        /// has it, the method throws.
        /// </summary>
        Dungeon FindDungeon(int id, Dictionary<string, Area> areas) {
            foreach(var area in areas.Values) {
                if(area.ContainsKey(id)) return area[id];
            }

            throw new Exception("Missing Dungeon");
        }


        #endregion
    }
}
