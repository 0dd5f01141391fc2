/*
 * Holds one downloaded leaderboard row, including the player's avatar pixels.
 */
using Microsoft.Xna.Framework.Graphics;

namespace SteamManager
{
	public class LeaderEntry
	{
		public ulong User;
		public string Name;
		public int Score;
		public int Rank;
		public Texture2D Avatar;
		/// <summary>
		/// Sized for a 64x64 avatar, four bytes per pixel.
		/// </summary>
		public byte[] RGBA;
	}
}
