/*
 * Extension methods on SpriteBatch that place text by its measured width. Right-aligned draws
 * subtract the full width from the given x, centred draws subtract half of it, and y is used as
 * given. Shadowed overloads draw the shadow one pixel lower first and then the text over it, and
 * the string and StringBuilder forms measure the same way.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
	/// <summary>
	/// Text drawn right-aligned or centred on a position, with an optional one-pixel drop shadow.
	/// Right-aligned draws return the x where the text starts; centred draws return where it was
	/// drawn.
	/// </summary>
	public static class DrawStringHelper
	{
		/// <summary>
		/// The left edge is not rounded before drawing, but the result is cast to int, which drops
		/// the fraction: x 100 and width 37.5 put the text at 62.5 and return 62.
		/// </summary>
		public static int DrawRightAligned(this SpriteBatch sb, SpriteFont font, string text, Vector2 position, Color color)
		{
			var left = new Vector2(position.X - font.MeasureString(text).X, position.Y);
			sb.DrawString(font, text, left, color);
			return (int)left.X;
		}

		/// <summary>
		/// The shadow goes through the Extensions DrawString overload, which draws it one pixel
		/// below and then draws the text.
		/// </summary>
		public static int DrawRightAligned(this SpriteBatch sb, SpriteFont font, string text, Vector2 position, Color color, Color shadow)
		{
			var left = new Vector2(position.X - font.MeasureString(text).X, position.Y);
			sb.DrawString(font, text, left, color, shadow);
			return (int)left.X;
		}

		public static int DrawRightAligned(this SpriteBatch sb, SpriteFont font, StringBuilder text, Vector2 position, Color color)
		{
			var left = new Vector2(position.X - font.MeasureString(text).X, position.Y);
			sb.DrawString(font, text, left, color);
			return (int)left.X;
		}

		public static int DrawRightAligned(this SpriteBatch sb, SpriteFont font, StringBuilder text, Vector2 position, Color color, Color shadow)
		{
			var left = new Vector2(position.X - font.MeasureString(text).X, position.Y);
			sb.DrawString(font, text, left, color, shadow);
			return (int)left.X;
		}

		public static Vector2 DrawCenterAligned(this SpriteBatch sb, SpriteFont font, string text, Vector2 position, Color color)
		{
			// The x is cast to int before drawing, so centred text lands on a whole pixel: x 100
			// and width 37 give 81.5, which is drawn at 81.
			var left = new Vector2((int)(position.X - font.MeasureString(text).X / 2f), position.Y);
			sb.DrawString(font, text, left, color);
			return left;
		}

		public static Vector2 DrawCenterAligned(this SpriteBatch sb, SpriteFont font, string text, Vector2 position, Color color, Color shadow)
		{
			var left = new Vector2((int)(position.X - font.MeasureString(text).X / 2f), position.Y);
			sb.DrawString(font, text, left, color, shadow);
			return left;
		}

		public static int DrawRightAligned(this SpriteBatch sb, SpriteFont font, StringBuilder text, Vector2 position, Color color, Color shadow,
			float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
		{
			// The width is multiplied by scale before it is subtracted, so at scale 2 a 30-pixel
			// text starts 60 pixels left of x. The shadow is drawn first, at y + 1 with the same
			// rotation, origin and scale, and the text goes over it.
			var left = new Vector2(position.X - font.MeasureString(text).X * scale, position.Y);
			sb.DrawString(font, text, new Vector2(left.X, left.Y + 1), shadow, rotation, origin, scale, effects, layerDepth);
			sb.DrawString(font, text, left, color, rotation, origin, scale, effects, layerDepth);
			return (int)left.X;
		}

		public static int DrawRightAligned(this SpriteBatch sb, SpriteFont font, string text, Vector2 position, Color color, Color shadow,
			float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
		{
			var left = new Vector2(position.X - font.MeasureString(text).X * scale, position.Y);
			sb.DrawString(font, text, new Vector2(left.X, left.Y + 1), shadow, rotation, origin, scale, effects, layerDepth);
			sb.DrawString(font, text, left, color, rotation, origin, scale, effects, layerDepth);
			return (int)left.X;
		}

		public static Vector2 DrawCenterAligned(this SpriteBatch sb, SpriteFont font, string text, Vector2 position, Color color,
			float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
		{
			// Half the scaled width is taken off before the cast, and this overload draws no
			// shadow.
			var left = new Vector2((int)(position.X - font.MeasureString(text).X * scale / 2f), position.Y);
			sb.DrawString(font, text, left, color, rotation, origin, scale, effects, layerDepth);
			return left;
		}
	}
}
