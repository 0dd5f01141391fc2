/*
 * Builds one frame's snapshot of the player's controls, from key bindings in
 * GlobalShare.InputState or from the gamepad, chosen by InputState.InputType. Movement is stored
 * in LeftStick, where the keyboard and D-pad give exactly -1, 0 or 1 per axis. The
 * IsAttemptingMove properties match only those exact values. The constructor compares against the
 * previous frame's snapshot to detect interaction, so callers should pass the prior result every
 * frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Chasm
{
	public struct PlayerInput
	{
		public GamePadState GamePadState;	// This is included to reduce poll counts

		public bool IsJumping;
		public bool IsUsingLeftHand;
		public bool IsUsingRightHand;
		public bool IsInteracting;
		public bool IsDashing;
		public Vector2 LeftStick;
		public Vector2 RightStick;

		/// <summary>
		/// Exact comparisons: a stick tilt left in analog range never counts as a move attempt.
		/// </summary>
		public bool IsAttemptingMoveLeft { get { return LeftStick.X==-1; } }
		public bool IsAttemptingMoveRight { get { return LeftStick.X==1; } }
		public bool IsAttemptingMoveUp { get { return LeftStick.Y==-1; } }
		public bool IsAttemptingMoveDown { get { return LeftStick.Y==1; } }

		public PlayerInput(ref PlayerInput previousInput,ref GamePadState gamePadState,ref KeyboardState keyboardState)
		{
			IsUsingLeftHand=false;
			IsUsingRightHand=false;
			IsInteracting=false;
			IsJumping=false;
			IsDashing=false;
			LeftStick=Vector2.Zero;
			RightStick=Vector2.Zero;

			// Left sets -1 and right adds 1, so holding both gives 0; up and down cancel the same
			// way.
			if(GlobalShare.InputState.InputType==InputType.Keyboard)	// Custom Keyboard Support
			{
				if(keyboardState.IsKeyDown(GlobalShare.InputState.GetKey(InputAction.MoveLeft)))
					LeftStick.X=-1;
				if(keyboardState.IsKeyDown(GlobalShare.InputState.GetKey(InputAction.MoveRight)))
					LeftStick+=Vector2.UnitX;
				if(keyboardState.IsKeyDown(GlobalShare.InputState.GetKey(InputAction.MoveUp)))
					LeftStick+=Vector2.Multiply(Vector2.UnitY,-1);
				if(keyboardState.IsKeyDown(GlobalShare.InputState.GetKey(InputAction.MoveDown)))
					LeftStick+=Vector2.UnitY;

				if(keyboardState.IsKeyDown(GlobalShare.InputState.GetKey(InputAction.Jump)))
					IsJumping=true;
				if(keyboardState.IsKeyDown(GlobalShare.InputState.GetKey(InputAction.Backdash)))
					IsDashing=true;
				if(keyboardState.IsKeyDown(GlobalShare.InputState.GetKey(InputAction.LeftHand)))
					IsUsingLeftHand=true;
				if(keyboardState.IsKeyDown(GlobalShare.InputState.GetKey(InputAction.RightHand)))
					IsUsingRightHand=true;

				RightStick=Vector2.Zero;
			}
			else	// Gamepad Support
			{
				// Gamepad actions use fixed face buttons and are not rebound through InputState.
				IsJumping=gamePadState.IsButtonDown(Buttons.A);
				IsDashing=gamePadState.IsButtonDown(Buttons.Y);
				IsUsingLeftHand=gamePadState.IsButtonDown(Buttons.X);
				IsUsingRightHand=gamePadState.IsButtonDown(Buttons.B);

				// rough circular dead zone
				#region Dead zone calculation
				LeftStick=gamePadState.ThumbSticks.Left;
				// Right-stick Y is negated so that pushing down gives a positive value.
				RightStick=new Vector2(gamePadState.ThumbSticks.Right.X,-gamePadState.ThumbSticks.Right.Y);
				// Only a stick pushed past 0.6 is processed. Scaling by r/max(|x|,|y|) maps the
				// circle onto a square: (0.5,0.5) becomes about (0.707,0.707). Each axis is then
				// snapped to ±1 past its threshold, with stick-up becoming -1. The vertical
				// threshold of 0.45 is higher than the horizontal 0.15, so (0.9,0.3) becomes about
				// (0.95,0.32): X snaps to 1 and Y keeps its raw 0.3.
				if(LeftStick.Length()>0.6f)
				{
					float x=LeftStick.X,y=LeftStick.Y;
					double r=Math.Sqrt((double)(x*x+y*y));
					var square=Math.Max(Math.Abs(x),Math.Abs(y));
					if(square>0)
					{
						x*=(float)(r/square);
						y*=(float)(r/square);
					}

					float xHorizontalMin=0.15f,yVerticalMin=0.45f;
					var xDiag=Math.Abs(x);
					var yDiag=Math.Abs(y);

					if(xDiag>xHorizontalMin)
					{
						if(LeftStick.X>0)
							LeftStick.X=1;
						else
							LeftStick.X=-1;
					}
					if(yDiag>yVerticalMin)
					{
						if(LeftStick.Y>0)
							LeftStick.Y=-1;
						else
							LeftStick.Y=1;
					}
				}
				#endregion
				// The D-pad is read only when the stick is exactly zero. Left wins over right and
				// down wins over up.
				if(LeftStick==Vector2.Zero)
				{
					if(gamePadState.IsButtonDown(Buttons.DPadLeft))
						LeftStick.X=-1;
					else if(gamePadState.IsButtonDown(Buttons.DPadRight))
						LeftStick.X=1;
					
					if(gamePadState.IsButtonDown(Buttons.DPadDown))
						LeftStick.Y=1;
					else if(gamePadState.IsButtonDown(Buttons.DPadUp))
						LeftStick.Y=-1;
				}
			}

			GamePadState=gamePadState;

			// Interaction fires only on the first frame of an up press, and only if the previous
			// frame had no left or right move. Rolling from a sideways press into up therefore
			// does not interact.
			IsInteracting=IsAttemptingMoveUp && 
				!previousInput.IsAttemptingMoveUp &&
				!previousInput.IsAttemptingMoveLeft &&
				!previousInput.IsAttemptingMoveRight;
		}

		/// <summary>
		/// Both bounds are inclusive.
		/// </summary>
		static bool BetweenAngle(float angle,float min,float max)
		{
			if(angle>=min && angle<=max)
				return true;
			return false;
		}
	}
}
