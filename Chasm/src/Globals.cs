namespace Chasm
{
	/// <summary>
	/// Fixed sizes of the world grid.
	/// </summary>
	public static class Globals
	{
		/// <summary>
		/// Pixels per collision tile.
		/// </summary>
		public const int TileSize = 16;
	}
}
