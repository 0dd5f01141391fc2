/*
 * A chest-textured prop that opens the world's Locker by calling its Init. This happens when the
 * player overlaps the 20x10 bounds, presses action on a new frame, and no transition is running.
 * The chest is always drawn 3 pixels above its position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Chasm.Gameplay;
using Chasm.Graphics;
using welsalor.common;

namespace Chasm
{
	public class Locker : Prop
	{
		public Texture2D texture;
		public bool Activatable;

		public Locker(int x,int y)
		{
			IsUsable = true;
			Position = new Vector2(x,y);
			texture = GlobalShare.SharedContent.Load<Texture2D>("Textures\\Entities\\chest");

			// The trigger is inset 5 pixels from x and covers 20 of the sprite's 32-pixel width.
			Bounds = new Rectangle(x+5, y, 20, 10);
		}

		public override void Update(float elapsedTime)
		{
			Activatable = false;

			if (GlobalShare.LocalPlayer.CanInteract && Utility.CollideRectangles(GlobalShare.LocalPlayer.HitBox, Bounds))
			{
				GlobalShare.LocalPlayer.IsActionAvailable = true;
				Activatable = true;
			}

			if (Activatable && GlobalShare.LocalPlayer.Input.IsPressingAction && !GlobalShare.LocalPlayer.LastInput.IsPressingAction
				&& GlobalShare.World.CurrentTransition == TransitionAction.None)
			{
				// Opening happens only on the frame the press begins, so holding the button does
				// not call Init again.
				GlobalShare.World.Locker.Init();
			}
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			// Only the top-left 32x21 region of the texture is drawn.
			spriteBatch.Draw(texture,
				new Vector2(Position.X, Position.Y - 3),
				new Rectangle(0, 0, 32, 21),
				Color.White);
		}
	}
}
