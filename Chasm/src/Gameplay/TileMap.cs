namespace Chasm.Gameplay
{
    /// <summary>
    /// Sizes of the room tile grid.
    /// </summary>
    public static class TileMap
    {
        /// <summary>
        /// Pixels per tile side, the same as World.TileSize.
        /// </summary>
        public const int TILE_SIZE = World.TileSize;
    }
}
