using System.Collections.Generic;
using Chasm.Gameplay;
using welsalor.common;
using welsalor.common.CSVProcessor;

namespace Chasm.Audio
{
	/// <summary>
	/// Which song plays in which area: read from Content/databases/music.ser (columns area, song;
	/// the song is a cue of the music sound bank). Entering a room of an area queues its song;
	/// an area with no row keeps the music that is playing.
	/// </summary>
	public class MusicManager
	{
		public Dictionary<string, string> AreaSongs = new Dictionary<string, string>();

		public static MusicManager Load()
		{
			var manager = new MusicManager();
			var data = CSVUtility.LoadCSVBinary(Utility.GetDirectory() + "/Content/databases/music.ser");
			if (data != null) {
				for (int row = 0; row < data.values.Count; row++) {
					manager.AreaSongs[data.GetData(row, "area")] = data.GetData(row, "song");
				}
			}
			return manager;
		}

		/// <summary>
		/// Fades over to the song of the room's area (the same song keeps playing).
		/// </summary>
		public void Play(RoomInstance room)
		{
			string song;
			if (room != null && room.Area != null && AreaSongs.TryGetValue(room.Area, out song)) {
				GlobalShare.MusicPlayer.QueueSong(song, 1f);
			}
		}
	}
}
