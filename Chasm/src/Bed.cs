/*
 * A bed that has no visuals of its own. When the player overlaps its 25x10 bounds and newly
 * presses action, it starts the world's Rest transition.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Chasm.Graphics;
using Chasm.Gameplay;
using welsalor.common;

namespace Chasm
{
	public class Bed : Prop
	{
		public bool Activatable;
		public Bed(int x, int y)
		{
			IsUsable = true;
			Position = new Vector2(x, y);
			Bounds = new Rectangle(x+10, y, 25, 10);
		}

		public override void Update(float elapsedTime)
		{
			// The flag is reset each frame, so it reflects only the current overlap.
			Activatable = false;

			if (GlobalShare.LocalPlayer.CanInteract && Utility.CollideRectangles(GlobalShare.LocalPlayer.HitBox, Bounds))
			{
				GlobalShare.LocalPlayer.IsActionAvailable = true;
				Activatable = true;
			}

			// Requiring no running transition keeps a second Rest from being queued while one is
			// still in progress.
			if (Activatable && GlobalShare.LocalPlayer.Input.IsPressingAction && !GlobalShare.LocalPlayer.LastInput.IsPressingAction
				&& GlobalShare.World.CurrentTransition == TransitionAction.None)
			{
				GlobalShare.World.DoTransition(TransitionAction.Rest);
			}
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
		}
	}
}
