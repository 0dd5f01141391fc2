using Microsoft.Xna.Framework;



namespace Chasm.Gameplay
{
    /// <summary>
    /// A helper class for each enemy class to choose its proper spawn location
    /// </summary>
    
    public struct SpawnData
    {
        /// <summary>
        /// The direction the enemy will face at spawn
        /// </summary>
        public Direction Facing;
        /// <summary>
        /// True if the spawn location is valid for the enemy
        /// </summary>
        public bool Found;
        /// <summary>
        /// The spawn position
        /// </summary>
        public Vector2 Position;
        /// <summary>
        /// If true, will randomize the facing direction upon spawn
        /// </summary>
        public bool RandomFacing;
        /// <summary>
        /// If true, the enemy will be able to move as soon as the spawn animation is completed
        /// </summary>
        public bool CanMove;
        
        /// <summary>
        /// Sets Found true and RandomFacing true, so Facing Down is randomised at spawn. A
        /// parameterless SpawnData leaves Found false, which FindSpawnPosition returns to mean no
        /// spot.
        /// </summary>
        public SpawnData(Vector2 position)
        {
            Position = position;
            Facing = Direction.Down;
            Found = true;
            RandomFacing = true;
            CanMove = false;
        }

        /// <summary>
        /// Keeps the given facing with no randomisation.
        /// </summary>
        public SpawnData(Vector2 position, Direction facing)
        {
            Position = position;
            Facing = facing;
            Found = true;
            RandomFacing = false;
            CanMove = false;
        }
    }
}
