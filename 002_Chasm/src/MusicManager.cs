using System.Collections.Generic;

namespace Chasm.Audio
{
	/// <summary>
	/// The music tracks found in Content/music, listed when a world starts.
	/// </summary>
	public class MusicManager
	{
		public List<string> Songs;

		public static MusicManager Load()
		{
			return new MusicManager { Songs = Loader.LoadMusicNames() };
		}
	}
}
