/*
 * A balloon prop that drifts left and is drawn with horizontal parallax plus a small vertical bob.
 * Update moves it while it is alive, and Draw works out the screen offset from the camera position
 * each frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Debug;
using Chasm.Graphics;

namespace Chasm.Gameplay
{
	[Category("Special")]
	public class OutpostBalloon : GenericProp
	{

		public override Rectangle GetBorder { get { return CollisionBox; } }
		public override bool IsCollidable { get { return false; } }
		public override bool IsOneWay { get { return false; } }
		public override bool EnemyActivated { get { return false; } }

		public override void Update (float elapsedTime)
		{
			if (!IsAlive)
			{
				return;
			}
			// A fixed step per Update call that is not scaled by elapsed time, so the drift speed
			// follows the frame rate.
			var moveSpeed = 0.2f;
			Position = new Vector2(this.Position.X - moveSpeed, this.Position.Y);
		}

		public override void Draw(SpriteBatch sb)
		{
			if (IsAlive)
			{
				// Only horizontal camera movement affects the balloon, at 0.8 of the camera's
				// offset from the world centre.
				var parallaxScale = new Vector2(0.8f, 0.0f);
				var worldCenter = new Vector2(
					GlobalShare.Camera.WorldBounds.X + (GlobalShare.Camera.WorldBounds.Width / 2f),
					GlobalShare.Camera.WorldBounds.Y + (GlobalShare.Camera.WorldBounds.Height / 2f));

				var cameraXDiff = (GlobalShare.Camera.Position.X - worldCenter.X) * parallaxScale.X;
				var cameraYDiff = (GlobalShare.Camera.Position.Y - worldCenter.Y) * parallaxScale.Y;
				// The absolute value of sin(2t) gives a downward bob of 0 to 1 unit, and the
				// result is rounded to whole pixels.
				var offset = Extensions.Round(Extensions.Add(Position.Add(
					0,
					(float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 2))), cameraXDiff, cameraYDiff));
				sb.Draw(AtlasTexture.Texture, offset, SourceRect, Color.White);
			}
		}
	}
}
