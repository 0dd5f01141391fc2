/*
 * Keeps a group of dungeons keyed by integer id, with two private helpers that stamp a room's
 * footprint into a byte grid. The public members pass straight through to one dictionary, so
 * adding, looking up, counting and listing dungeons follow dictionary rules. Each BlockInstance
 * overload finds the room's grid origin by adding the dungeon location, the room position and a
 * caller offset, and writes only cells that fall inside the grid.
 */
#region Using

using System;
using System.Collections.Generic;
using Chasm.Gameplay.OverWorld;
using Microsoft.Xna.Framework;

#endregion

namespace Chasm.Gameplay {
    public class Area {
        /// <summary>
        /// Keys are dungeon ids; the indexer, Keys, Values and Count all read this one dictionary.
        /// </summary>
        private readonly Dictionary<int, Dungeon> Dungeons = new Dictionary<int, Dungeon>();

        public byte[,] DebugGrid;

        #region Public Members

        /// <summary>
        /// Throws ArgumentException if the index is already present, whereas the indexer setter
        /// replaces the existing entry.
        /// </summary>
        public void Add(int index, Dungeon d) {
            Dungeons.Add(index, d);
        }

        public bool ContainsKey(int key) {
            return Dungeons.ContainsKey(key);
        }

        /// <summary>
        /// Writes value into every cell of the room rectangle and padValue into a ring around it.
        /// padding.X and padding.Y widen the ring to the left and top, and Width and Height widen
        /// it to the right and bottom. Example: a 3x2 rectangle with padding (1,1,1,1) walks x from
        /// -1 to 3 and y from -1 to 2, giving 20 cells: 6 get value and 14 get padValue.
        /// </summary>
        private void BlockInstance(Dungeon dungeon, byte[,] grid, RoomInstance instance, byte value, Rectangle padding, byte padValue,
                                   Vector2 offset) {
            // The float sum is cast to int, so a fractional total is truncated toward zero.
            int dungeonXoffset = (int)(dungeon.Location.X + instance.X + offset.X);
            int dungeonYoffset = (int)(dungeon.Location.Y + instance.Y + offset.Y);

            // A NaN location is rejected before any grid cell is written.
            if(float.IsNaN(dungeon.Location.X) || float.IsNaN(dungeon.Location.Y)) throw new Exception("Invalid number");

            Rectangle rectangle = DungeonGenerator.GetRoomDemensions(instance);

            // The grid is indexed [x, y], so dimension 0 bounds x and dimension 1 bounds y.
            for(int x = -padding.X; x < rectangle.Width + padding.Width; x++) {
                for(int y = -padding.Y; y < rectangle.Height + padding.Height; y++) {
                    if(x < 0 || y < 0 || y >= rectangle.Height || x >= rectangle.Width) {
                        // Ring cells need strictly positive indices, so column 0 and row 0 never
                        // receive padValue; interior cells below may be written at index 0.
                        if(dungeonYoffset + y > 0 && dungeonXoffset + x > 0 && grid.GetLength(1) > dungeonYoffset + y &&
                           grid.GetLength(0) > dungeonXoffset + x) {
                            grid[dungeonXoffset + x, dungeonYoffset + y] = padValue;
                        }
                    }
                    else {
                        if(dungeonXoffset + x >= 0 && dungeonYoffset + y >= 0 && grid.GetLength(0) > dungeonXoffset + x &&
                           grid.GetLength(1) > dungeonYoffset + y) {
                            grid[dungeonXoffset + x, dungeonYoffset + y] = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses only the absolute size of each vector component. When the horizontal part is
        /// larger, it writes value into the row above and the row below the room, from one column
        /// left of the room to one column past its width. Example: vector (-3,1), origin (10,5),
        /// template 4x2 gives cells x 9..14 on rows 4 and 7. A vertical or tied vector writes
        /// nothing.
        /// </summary>
        private void BlockInstance(Dungeon dungeon, byte[,] grid, RoomInstance instance, byte value, Vector2 vector, Vector2 offset) {
            int dungeonXoffset = (int)(dungeon.Location.X + instance.X + offset.X);
            int dungeonYoffset = (int)(dungeon.Location.Y + instance.Y + offset.Y);

            bool horz = false;

            // Vector2 is a struct passed by value, so flipping signs here does not change the
            // caller's vector.
            if(vector.X < 0) {
                vector.X = vector.X * -1;
            }

            if(vector.Y < 0) {
                vector.Y = vector.Y * -1;
            }

            // When |X| equals |Y| the vector counts as vertical and nothing is written.
            if(vector.X != 0 && vector.X > vector.Y) {
                horz = true;
            }

            if(horz) {
                for(int x = -1; x <= instance.Template.Width; x++) {
                    int tx = dungeonXoffset + x;

                    // y1 holds the column index, so it is checked against dimension 0. y2 and y3
                    // are the rows just outside the room, and all three must be above 0.
                    int y1 = tx;
                    int y2 = dungeonYoffset - 1;
                    int y3 = dungeonYoffset + instance.Template.Height;

                    if(y1 > 0 && y1 <= grid.GetUpperBound(0) && y2 > 0 && y2 <= grid.GetUpperBound(1) && y3 > 0 && y3 <= grid.GetUpperBound(1)){
                        grid[tx, dungeonYoffset - 1] = value;
                        grid[tx, dungeonYoffset + instance.Template.Height] = value;
                    }
                }
            }
        }

        #endregion

        #region Indexers

        public Dungeon this[int index] {
            get {
                return Dungeons[index];
            }
            set {
                Dungeons[index] = value;
            }
        }

        #endregion

        /// <summary>
        /// Returns live views of the dictionary, so later Add or indexer writes show up in them.
        /// </summary>
        public Dictionary<int, Dungeon>.KeyCollection Keys {
            get {
                return Dungeons.Keys;
            }
        }

        public Dictionary<int, Dungeon>.ValueCollection Values {
            get {
                return Dungeons.Values;
            }
        }

        public int Count {
            get {
                return Dungeons.Count;
            }
        }
    }
}
