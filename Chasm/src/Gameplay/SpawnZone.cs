/*
 * Stores a rectangle where enemies may spawn and the enemy types allowed there, saved as type
 * names followed by the bounds, and converts the rectangle into tile units for a given room.
 */
using System;
using System.Collections.Generic;
using System.IO;
using welsalor.common;
using welsalor.common.Scripting.Interfaces;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay
{
    /// <summary>
    /// Area in which enemies can spawn
    /// </summary>
    public class SpawnZone : IBinarySaveLoad
    {
        public Rectangle Bounds { get; set; }

        /// <summary>
        /// What enemies to spawn
        /// </summary>
        public List<Type> Enemies { get; set; }

        public SpawnZone()
        {
            Enemies = new List<Type>();
            Bounds  = Rectangle.Empty;
        }


        /// <summary>
        /// Names that Type.GetType cannot resolve are added as null entries, which Save later
        /// drops.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            int enemyCount = reader.ReadInt32();
            Enemies = new List<Type>();
            for (int i = 0; i < enemyCount; i++)
            {
                var type = Type.GetType(reader.ReadString());
                Enemies.Add(type);
            }

            Bounds = reader.ReadRectangle();
        }

        public void Save(BinaryWriter writer)
        {
            // Null types are left out of the count first, so the written count matches the number
            // of names that follow.
            int enemyCount = 0;
            foreach (var enemy in Enemies)
            {
                if (enemy != null)
                    enemyCount++;
            }
            writer.Write(enemyCount);
            foreach (var enemy in Enemies)
            {
                if (enemy == null)
                    continue;
                writer.Write(enemy.ToString());
            }
            writer.Write(Bounds);
        }

        /// <summary>
        /// Projects the bounds onto 16 pixel tiles and keeps them clear of the left and right edges of the room.
        /// </summary>
        public Rectangle GetSpawnRect(RoomTemplate template)
        {
            // Example: Bounds (32, 48, 320, 64) projects to (2, 3, 21, 5). X is raised to 4,
            // giving a right edge of 25. With a 24 wide map the limit is 20, so the width shrinks
            // by 5 to 16, giving (4, 3, 16, 5). Raising X keeps the width, so the right edge moves
            // right before it is trimmed.
            int padding             = 4;
            Rectangle rectProjected = new Rectangle(Bounds.X/16, Bounds.Y/16, Bounds.Width/16 + 1, Bounds.Height/16 + 1);

            if (rectProjected.X < padding)
            {
                rectProjected = new Rectangle(padding, rectProjected.Y, rectProjected.Width, rectProjected.Height);
            }

            if (rectProjected.Right > template.CollisionMapWidth - padding)
            {
                rectProjected = new Rectangle(rectProjected.X, rectProjected.Y,
                                              rectProjected.Width -
                                              (rectProjected.Right - (template.CollisionMapWidth - padding)),
                                              rectProjected.Height);
            }
            return rectProjected;
        }
    }
}
