using System;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay
{
    /// <summary>
    /// Describes one enemy to spawn: its type and position, and how the spawn is placed, scaled
    /// and remembered. SpawnManager.Spawn hands it to Enemy.Initialize, which keeps it as Info.
    /// </summary>
    public class EnemyInfo
    {
        /// <summary>
        /// The Enemy subclass to spawn; SpawnManager keeps one pool per type.
        /// </summary>
        public Type EnemyType;

        public Vector2 SpawnPosition;

        /// <summary>
        /// The direction chosen by FindSpawnPosition; for surface crawlers it is the side their
        /// feet rest on.
        /// </summary>
        public Direction Facing;

        /// <summary>
        /// Multiplies HP and XP. 0 or less counts as 1.
        /// </summary>
        public float Scaling;

        /// <summary>
        /// Spawn radius in pixels, shown by DrawDebug.
        /// </summary>
        public int SpawnRadius;

        /// <summary>
        /// True when a room spawn zone picked the position; ground enemies are then lifted onto the
        /// floor.
        /// </summary>
        public bool RandomPlaced;

        /// <summary>
        /// Spawns the enemy facing right.
        /// </summary>
        public bool FlipX;

        /// <summary>
        /// A world save variable set when the enemy is beaten (bosses and unique enemies).
        /// </summary>
        public string SaveKey;

        /// <summary>
        /// When true, a death is remembered under Id and the spawn stays away until its respawn
        /// time has passed.
        /// </summary>
        public bool SaveDeath;

        public int Id;
    }
}
