/*
 * Groups room instances into one dungeon cluster on the map and tracks its position, size,
 * visibility and links to other dungeons. Intialize takes the union of the bounds of the ordinary
 * rooms, sets Location to its top-left corner and rewrites those rooms' coordinates relative to
 * it. BuildConnections then follows each room's custom doors into other dungeons of the same Area
 * and records DungeonConnection entries. Save/Load and SaveConnections/LoadConnections must keep
 * matching field orders. LoadConnections needs every referenced dungeon to be loaded into its Area
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using welsalor.common;
using welsalor.common.Linq;
using Chasm.Gameplay.OverWorld;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay {
    public class Dungeon : List<RoomInstance> {
        public bool hasBeenPositioned;

        private int height;
        public int Id;
        public bool IsLocked;
        public Vector2 Location;
        /// <summary>
        /// Set to (1, 1.2) by Intialize and kept only through Save and Load in this class.
        /// </summary>
        private Vector2 margin;
        public string Name;
        public bool NoSpecialDrops;
        private int width;

        #region Fields

        public bool IsSecret;
        private OverWorldManager _manager;

        #endregion

        #region Public Members

        /// <summary>
        /// Location is truncated for display; for example, id 7 at (12.0, 3.0) prints "7 : X:12
        /// Y:3".
        /// </summary>
        public override string ToString() {
            return string.Format("{0} : X:{1} Y:{2}", Id, (int)Location.X, (int)Location.Y);
        }

        #endregion

        public List<DungeonConnection> Connections = new List<DungeonConnection>();
        /// <summary>
        /// The manager's RoomInstances lookup resolves door destinations in BuildConnections.
        /// </summary>
        public Dungeon(OverWorldManager manager) {
            _manager = manager;
        }

        /// <summary>
        /// Should happen in loading process.
        /// </summary>
        public void BuildConnections(Area dungeonLookup, HashSet<int> connections,
                                     Dictionary<Dungeon, List<DungeonConnection>> allConnections) {
            // An entry for this dungeon is added before any early return, so callers can always
            // index allConnections by it. The connections set is shared across calls and holds one
            // hash per room pair. It stops the same pair from being added to Connections twice.
            if(!allConnections.ContainsKey(this)) allConnections.Add(this, new List<DungeonConnection>());

            // A dungeon whose first room is secret is marked secret and visible, and no door links
            // are built for it.
            if(Count > 0 && this.FirstOrDefault().ContainsFlag(RoomFlags.Secret)) {
                IsSecret = true;
                IsVisible = true;
                return;
            }

            // Muliple hubs is intentional
            if(Count == 1 && this[0].IsHub) {
                IsVisible = false;
                return;
            }

            IsVisible = true;

            foreach(var room in this) {
                // Hub and secret rooms never start a link, and rooms with no custom doors have
                // nothing to follow.
                if(room.IsHub || room.ContainsFlag(RoomFlags.Secret) || room.CustomDoors.Count <= 0) continue;
                foreach(int id in room.CustomDoors.Keys) {
                    var door = room.Template.GetPropById<GenericDoor>(id);
                    var customDoor = room.CustomDoors[id];
                    var destination = _manager.RoomInstances[customDoor.DestinationRoomId];

                    if(destination.IsHub || destination.ContainsFlag(RoomFlags.Secret)) continue;

                    // Doors that lead into another area are skipped, so every DungeonConnection
                    // stays inside one Area.
                    if(destination.Area != room.Area) continue;

                    // The Area indexer throws KeyNotFoundException if the destination's DungeonId
                    // is not in this area.
                    Dungeon connectingDungeon = dungeonLookup[destination.DungeonId];
                    // A dungeon reached through a door is made visible here. Its own
                    // BuildConnections call may later set IsVisible again.
                    connectingDungeon.IsVisible = true;

                    Vector2 vector = customDoor.Vector;

                    // Only the door's direction is kept, scaled to unit length. ConnectionPoint is
                    // the source room's position, which is relative to the dungeon once Intialize
                    // has run.
                    vector.Normalize();

                    var dungeonConnection = new DungeonConnection {
                        ConnectionA = room,
                        ConnectionB = destination,
                        DungeonA = this,
                        DungeonB = connectingDungeon,
                        ConnectionPoint = new Vector2(room.X, room.Y),
                        Vector = vector
                    };
                    // Both rooms are flagged even when the door disables line connections.
                    room.AddFlag(RoomFlags.DoorConnections);
                    destination.AddFlag(RoomFlags.DoorConnections);
                    // DisableLineConnections keeps the link out of Connections, which is what
                    // SaveConnections writes. The link is still added to allConnections below.
                    if(!door.DisableLineConnections) {
                        int hash = room.Id.ChasmHash(destination.Id);
                        if(!connections.Contains(hash)) {
                            connections.Add(hash);
                            Connections.Add(dungeonConnection);
                        }
                    }

                    allConnections[this].Add(dungeonConnection);
                }
            }
        }

        /// <summary>
        /// The rectangle sits at the room's current X and Y and is sized by its template.
        /// </summary>
        public Rectangle GetRoomDemensions(RoomInstance instance) {
            return GetRoomDemensions(instance, instance.X, instance.Y);
        }

        public Rectangle GetRoomDemensions(RoomInstance instance, int x, int y) {
            int rWidth = instance.Template.Width;
            int rX = x;
            int rY = y;
            int rHeight = instance.Template.Height;

            return new Rectangle(rX, rY, rWidth, rHeight);
        }

        /// <summary>
        /// Field order must match Load exactly. Name, IsLocked, IsSecret and NoSpecialDrops are not
        /// written here.
        /// </summary>
        public void Save(BinaryWriter writer) {
            writer.Write(Id);
            writer.Write(Location);
            writer.Write(height);
            writer.Write(width);
            writer.Write(margin);
            writer.Write(IsVisible);
        }

        /// <summary>
        /// Writes a count prefix, which LoadConnections reads to know how many entries follow.
        /// </summary>
        public void SaveConnections(BinaryWriter writer) {
            writer.Write(Connections.Count);
            foreach(var connection in Connections) {
                connection.Save(writer);
            }
        }

        public void Load(BinaryReader reader) {
            Id = reader.ReadInt32();
            Location = reader.ReadVector2();
            height = reader.ReadInt32();
            width = reader.ReadInt32();
            margin = reader.ReadVector2();
            IsVisible = reader.ReadBoolean();
        }

        /// <summary>
        /// Each connection resolves its room ids through roomInstances and its dungeons through
        /// areas. Rooms and dungeons must therefore already be loaded, or the lookups throw.
        /// </summary>
        public void LoadConnections(BinaryReader reader, Dictionary<int, RoomInstance> roomInstances, Dictionary<string, Area> areas) {
            int count = reader.ReadInt32();
            for(int i = 0; i < count; i++) {
                DungeonConnection con = new DungeonConnection();
                con.Load(reader, roomInstances, areas);
                Connections.Add(con);
            }
        }

        /// <summary>
        /// Applies the same single-hub rule as BuildConnections, but never sets IsVisible back to
        /// true.
        /// </summary>
        public void CheckHub() {
            if(Count == 1) {
                foreach(var room in this) {
                    if(room.IsHub) {
                        IsVisible = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Rooms' X and Y are changed in place, so after this call ordinary rooms hold coordinates
        /// relative to Location.
        /// </summary>
        public void Intialize(int id) {
            Id = id;
            int minX, minY;

            if(Count == 1) {
                // If the only room is a hub or secret, the dungeon is hidden and the method
                // returns. Location, size, the relative shift and the secret check below are all
                // skipped.
                RoomInstance instance = this.FWhere(c => !c.IsHub && !c.ContainsFlag(RoomFlags.Secret));
                if(instance == null) {
                    IsVisible = false; //all sub/hidden rooms.
                    return;
                }

                minX = instance.X;
                minY = instance.Y;
                width = instance.Template.Width;
                height = instance.Template.Height;
                Location = new Vector2(minX, minY).ToPoint().ToVector2();
                margin = new Vector2(1, 1.2f);
                // A single-room dungeon is always locked.
                IsLocked = true;
                instance.DungeonId = id;
            }
            else {
                // Example: rooms at (2,3) sized 4x2 and at (5,1) sized 3x3 give minx 2, miny 1,
                // maxX 8, maxY 5. That yields width 6, height 4 and a Location of (2.5,1.5)
                // converted to a Point, which is (2,1).
                int minx, maxX, miny, maxY;
                minx = int.MaxValue;
                maxX = int.MinValue;
                miny = int.MaxValue;
                maxY = int.MinValue;

                foreach(var room in this) {
                    // Only these non-hub, non-secret rooms get this DungeonId and count toward the
                    // bounds.
                    if(room.IsHub || room.ContainsFlag(RoomFlags.Secret)) continue;
                    Rectangle roomBounds = GetRoomDemensions(room);

                    if(roomBounds.Right > maxX) maxX = roomBounds.Right;
                    if(roomBounds.Bottom > maxY) maxY = roomBounds.Bottom;

                    if(roomBounds.X < minx) minx = roomBounds.X;
                    if(roomBounds.Y < miny) miny = roomBounds.Y;

                    room.DungeonId = id;
                }

                width = maxX - minx;
                height = maxY - miny;

                minX = minx;
                minY = miny;

                Location = new Vector2(minX + 0.5f, minY + 0.5f).ToPoint().ToVector2();
                margin = new Vector2(1, 1.2f);
            }


            // Hub and secret rooms keep their absolute coordinates.
            foreach(var room in this) {
                if(room.IsHub || room.ContainsFlag(RoomFlags.Secret)) continue;
                room.X -= (int)Location.X;
                room.Y -= (int)Location.Y;
            }

            // A secret first room marks the dungeon as both secret and locked.
            if(Count > 0 && this.FirstOrDefault().ContainsFlag(RoomFlags.Secret)) {
                IsSecret = true;
                IsLocked = true;
            }
        }

        /// <summary>
        /// Width and height come from Intialize or Load, so Bounds is only meaningful after one of
        /// them has run.
        /// </summary>
        public Rectangle Bounds {
            get {
                Point p = Location.ToPoint();
                return new Rectangle(p.X, p.Y, width, height);
            }
        }

        public bool IsVisible {
            get;
            set;
        }
    }
}
