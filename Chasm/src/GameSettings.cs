namespace Chasm
{
	/// <summary>
	/// Movement constants shared by the player, NPCs and particles, in pixels per frame.
	/// </summary>
	public static class GameSettings
	{
		/// <summary>
		/// The most a fall speeds up by in one frame.
		/// </summary>
		public const float Gravity = 4f;
		public const float WalkSpeed = 2f;
		public const int TileSize = 16;
	}
}
