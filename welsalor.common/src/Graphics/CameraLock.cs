/*
 * Camera lock states with explicit values; Locked (3) equals LockedVert (1) plus LockedHorz (2).
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace welsalor.common.Graphics
{
	public enum CameraLock
	{
		None = 0,
		LockedVert = 1,
		LockedHorz = 2,
		Locked = 3,
		Unlocked = 4,
	}
}
