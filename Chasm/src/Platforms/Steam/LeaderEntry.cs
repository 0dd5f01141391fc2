/*
 * Holds one leaderboard row: player name, rank, score, user id, raw RGBA avatar bytes and avatar
 * texture.
 */
using Steamworks;
using Microsoft.Xna.Framework.Graphics;
using Texture2D = Microsoft.Xna.Framework.Graphics.Texture2D;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Chasm.Platforms.Steam
{
	public class LeaderEntry {
		public string Name;
		public int Rank;
		public int Score;
		public ulong User;
		public byte[] RGBA;
		public Texture2D Avatar;
	}

}
