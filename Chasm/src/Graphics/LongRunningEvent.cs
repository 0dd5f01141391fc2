/*
 * Abstract contract for multi-frame world events: a per-tick update, a room-change notice, and two
 * draw layers.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Graphics
{
	public abstract class LongRunningEvent
	{
		public bool IsActive { get; set; }

		public abstract void RoomChanged();

		public abstract void Update(float elapsed);

		public abstract void DrawBackground(SpriteBatch sb);

		public abstract void DrawForeground(SpriteBatch sb);
	}
}
