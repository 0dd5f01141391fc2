/*
 * Groups debug settings: bypass flag, start room name, spawn variation.
 */
namespace Chasm.Gameplay
{
	public class DebugParameters
	{
		public bool BypassMode { get; set; }
		public string StartRoomName { get; set; }
		public int SpawnVariation { get; set; }
	}
}
