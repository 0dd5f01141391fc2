/*
 * Polls the mouse, keeps the previous and current states, and converts the cursor to game
 * coordinates. A press followed by a release becomes a click that lasts one poll. The cursor hides
 * after a stretch with no mouse change and shows again on any change. UpdateMouse has to run each
 * poll for MouseClick and LastMouseState to make sense.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
	public class MouseHandler
	{
		public MouseState LastMouseState;
		public MouseState CurrentMouseState;

		public bool UseScaling = true;

		public bool MouseClick { get; set; }
        
		private bool _mouseDown;
		private float _elapsedMouseMove;

		private Vector2 _mousePos;
		public bool MouseVisible
		{
			get
            {
                return GlobalShare.Game.IsMouseVisible;
            }
			set
			{
				if (GlobalShare.Game.IsMouseVisible != value)
                    GlobalShare.Game.IsMouseVisible = value;
			}
		}

		public Rectangle MouseRect
		{
			get
			{
				// A 2x2 box next to the cursor; position (100.7, 50.2) gives x 99 and y 49.
				return new Rectangle((int)_mousePos.X - 1, (int)_mousePos.Y - 1, 2, 2);
			}
		}

		public void UpdateMouse(float elapsed)
		{
			LastMouseState = CurrentMouseState;
			CurrentMouseState = Mouse.GetState();
			if (UseScaling)
			{
				// Divides by GlobalShare.Scaling, so raw X 640 at scaling 2 gives 320.
				_mousePos = new Vector2((float)CurrentMouseState.X / GlobalShare.Scaling,
					(float)CurrentMouseState.Y / GlobalShare.Scaling);
			}
			else
			{
				_mousePos = new Vector2((float)CurrentMouseState.X, (float)CurrentMouseState.Y);
			}

			// A click is raised only on release and lasts one poll; press tracking happens only
			// while the cursor is visible.
			MouseClick = false;
			if (MouseVisible)
			{
				_elapsedMouseMove += elapsed;

				if (!_mouseDown && CurrentMouseState.LeftButton == ButtonState.Pressed)
				{
					_mouseDown = true;
				}
				else if (_mouseDown && CurrentMouseState.LeftButton == ButtonState.Released)
				{
					_mouseDown = false;
					MouseClick = true;
				}
				// The cursor hides once the accumulated idle time passes 3.0 with unchanged
				// states, and any change resets the timer.
				if (CurrentMouseState.Equals(LastMouseState))
				{
					_elapsedMouseMove += elapsed;
					if (_elapsedMouseMove > 3.0f)
					{
						MouseVisible = false;
						_elapsedMouseMove = 0.0f;
					}
				}
				else _elapsedMouseMove = 0.0f;
			}
			else
			{
				// Any difference between the two states shows the cursor again.
				if (!CurrentMouseState.Equals(LastMouseState))
					MouseVisible = true;
			}
		}

		/// <summary>
		/// Turns the right stick into unit steps and inverts Y for screen coordinates, so (0.7,
		/// 0.8) gives (1, -1), while an axis at 0.4 counts as zero.
		/// </summary>
		private Vector2 UpdateRightStick()
		{
			Vector2 lastJoyMove = Vector2.Zero;
			Vector2 currentMove = GlobalShare.InputState.CurrentGamePadState.ThumbSticks.Right;
			if (Math.Abs(currentMove.X) < 0.5f) currentMove.X = 0;
			if (Math.Abs(currentMove.Y) < 0.5f) currentMove.Y = 0;
			if (currentMove.X < 0)
			{
				lastJoyMove -= new Vector2(1, 0);
			}
			else if (currentMove.X > 0)
			{
				lastJoyMove += new Vector2(1, 0);
			}
			if (currentMove.Y > 0)
			{
				lastJoyMove -= new Vector2(0, 1);
			}
			else if (currentMove.Y < 0)
			{
				lastJoyMove += new Vector2(0, 1);
			}
            
			return lastJoyMove;
		}

		public void Reset()
		{
			MouseClick = false;
			_mouseDown = false;
			// Clears click tracking first so the poll starts with no pending press.
			UpdateMouse(0.0f);
		}
	}
}
