using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm
{
	/// <summary>
	/// Helpers on the framework types: vector, point and rectangle arithmetic, debug drawing on a
	/// sprite batch, shadowed text, colour pulses, number formatting without garbage, and the
	/// binary read/write of points and rectangles (Point = 2 x int32, Rectangle = X, Y, Width,
	/// Height as int32; vectors are read and written by welsalor.common.Extentions).
	/// </summary>
	public static class Extensions
	{
		#region Vector2

		/// <summary>
		/// Drops the fractions, so sprites land on whole pixels.
		/// </summary>
		public static Vector2 Truncate(this Vector2 v)
		{
			return new Vector2((int)v.X, (int)v.Y);
		}

		public static Vector2 Round(Vector2 v)
		{
			return new Vector2((float)Math.Round(v.X), (float)Math.Round(v.Y));
		}

		public static Vector2 Add(this Vector2 v, float x, float y)
		{
			return new Vector2(v.X + x, v.Y + y);
		}

		public static Vector2 Add(this Vector2 v, Vector2 other)
		{
			return v + other;
		}

		public static Vector2 Subtract(this Vector2 v, float x, float y)
		{
			return new Vector2(v.X - x, v.Y - y);
		}

		public static Vector2 Subtract(this Vector2 v, Vector2 other)
		{
			return v - other;
		}

		/// <summary>
		/// The unit vector in the same direction (zero stays zero).
		/// </summary>
		public static Vector2 Normalized(this Vector2 v)
		{
			return v == Vector2.Zero ? v : Vector2.Normalize(v);
		}

		public static Vector2 Half(this Vector2 v)
		{
			return v / 2f;
		}

		/// <summary>
		/// Adds a random offset between the minimum and maximum on each axis.
		/// </summary>
		public static Vector2 AddRandom(this Vector2 v, float maxX, float maxY, float minX, float minY)
		{
			return new Vector2(v.X + Utility.RandomBetween(minX, maxX), v.Y + Utility.RandomBetween(minY, maxY));
		}

		public static float Distance(this Vector2 a, Vector2 b)
		{
			return Vector2.Distance(a, b);
		}

		public static float DistanceX(this Vector2 a, Vector2 b)
		{
			return Math.Abs(a.X - b.X);
		}

		public static float DistanceY(this Vector2 a, Vector2 b)
		{
			return Math.Abs(a.Y - b.Y);
		}

		/// <summary>
		/// The direction of the vector in radians.
		/// </summary>
		public static float ToRadians(this Vector2 v)
		{
			return (float)Math.Atan2(v.Y, v.X);
		}

		/// <summary>
		/// The direction from source to target in radians.
		/// </summary>
		public static float Angle(this Vector2 source, Vector2 target)
		{
			return (float)Math.Atan2(target.Y - source.Y, target.X - source.X);
		}

		public static Point ToPoint(Vector2 v)
		{
			return new Point((int)v.X, (int)v.Y);
		}

		/// <summary>
		/// A rectangle of the size centred on the position; with no size, a 1-pixel square.
		/// </summary>
		public static Rectangle ToRectangle(this Vector2 v, int width = 1, int height = 1)
		{
			return new Rectangle((int)v.X - width / 2, (int)v.Y - height / 2, width, height);
		}

		/// <summary>
		/// The floor below the position, in the room given or else the current room.
		/// </summary>
		public static Vector2 FindFloor(this Vector2 v, RoomInstance instance = null)
		{
			return instance == null ? GlobalShare.World.FindFloor(v) : GlobalShare.World.FindFloor(instance, v);
		}

		/// <summary>
		/// Debug marker: a small cross at the position.
		/// </summary>
		public static void DrawPosition(this Vector2 v, SpriteBatch sb, Color color)
		{
			sb.DrawPosition(v, color);
		}

		#endregion

		#region Point

		public static Point Add(this Point p, Point other)
		{
			return new Point(p.X + other.X, p.Y + other.Y);
		}

		public static Point Add(this Point p, int x, int y)
		{
			return new Point(p.X + x, p.Y + y);
		}

		#endregion

		#region Rectangle

		public static bool Collides(this Rectangle a, Rectangle b)
		{
			return a.Intersects(b);
		}

		public static bool Contains(Rectangle r, Vector2 v)
		{
			return r.Contains(v);
		}

		public static Rectangle Union(this Rectangle a, Rectangle b)
		{
			return Rectangle.Union(a, b);
		}

		public static Rectangle Deflate(this Rectangle r, int amount)
		{
			r.Inflate(-amount, -amount);
			return r;
		}

		public static Point Dimensions(this Rectangle r)
		{
			return new Point(r.Width, r.Height);
		}

		public static Vector2 TopLeftV(this Rectangle r)
		{
			return new Vector2(r.Left, r.Top);
		}

		public static Vector2 BottomLeftV(this Rectangle r)
		{
			return new Vector2(r.Left, r.Bottom);
		}

		public static Point BottomLeft(Rectangle r)
		{
			return new Point(r.Left, r.Bottom);
		}

		public static Point BottomRight(Rectangle r)
		{
			return new Point(r.Right, r.Bottom);
		}

		public static Vector2 BottomCenter(Rectangle r)
		{
			return new Vector2(r.Center.X, r.Bottom);
		}

		/// <summary>
		/// A random point inside the rectangle.
		/// </summary>
		public static Vector2 RandomPosition(this Rectangle r)
		{
			return new Vector2(Utility.RandomBetween((float)r.Left, (float)r.Right), Utility.RandomBetween((float)r.Top, (float)r.Bottom));
		}

		/// <summary>
		/// The rectangle part way from start to target: each edge eased over duration seconds,
		/// elapsed seconds in.
		/// </summary>
		public static Rectangle Ease(this Rectangle start, Rectangle target, float elapsed, float duration, Func<float, float, float, float, float> easing)
		{
			var t = Math.Min(elapsed, duration);
			return new Rectangle(
				(int)easing(t, start.X, target.X - start.X, duration),
				(int)easing(t, start.Y, target.Y - start.Y, duration),
				(int)easing(t, start.Width, target.Width - start.Width, duration),
				(int)easing(t, start.Height, target.Height - start.Height, duration));
		}

		/// <summary>
		/// Debug outline: only the corners, each arm length pixels long.
		/// </summary>
		public static void DrawCorners(this Rectangle r, SpriteBatch sb, Color color, int length)
		{
			var w = Math.Min(length, r.Width);
			var h = Math.Min(length, r.Height);
			sb.DrawRectangleFill(new Rectangle(r.Left, r.Top, w, 1), color);
			sb.DrawRectangleFill(new Rectangle(r.Left, r.Top, 1, h), color);
			sb.DrawRectangleFill(new Rectangle(r.Right - w, r.Top, w, 1), color);
			sb.DrawRectangleFill(new Rectangle(r.Right - 1, r.Top, 1, h), color);
			sb.DrawRectangleFill(new Rectangle(r.Left, r.Bottom - 1, w, 1), color);
			sb.DrawRectangleFill(new Rectangle(r.Left, r.Bottom - h, 1, h), color);
			sb.DrawRectangleFill(new Rectangle(r.Right - w, r.Bottom - 1, w, 1), color);
			sb.DrawRectangleFill(new Rectangle(r.Right - 1, r.Bottom - h, 1, h), color);
		}

		#endregion

		#region Tiles

		/// <summary>
		/// The 45 and 22.5 degree ground, ceiling and one-way shapes.
		/// </summary>
		public static bool IsSlope(this TileShape shape)
		{
			switch (shape) {
				case TileShape.Ground45Left:
				case TileShape.Ground45Right:
				case TileShape.Ground22TopLeft:
				case TileShape.Ground22BottomLeft:
				case TileShape.Ground22BottomRight:
				case TileShape.Ground22TopRight:
				case TileShape.Ceiling45Left:
				case TileShape.Ceiling45Right:
				case TileShape.Ceiling22BottomLeft:
				case TileShape.Ceiling22TopLeft:
				case TileShape.Ceiling22TopRight:
				case TileShape.Ceiling22BottomRight:
				case TileShape.Oneway45Left:
				case TileShape.Oneway45Right:
				case TileShape.Oneway22TopLeft:
				case TileShape.Oneway22BottomLeft:
				case TileShape.Oneway22BottomRight:
				case TileShape.Oneway22TopRight:
					return true;
				default:
					return false;
			}
		}

		#endregion

		#region SpriteBatch

		public static void DrawRectangle(this SpriteBatch sb, Rectangle r, Color color, bool filled = false)
		{
			if (filled) {
				sb.DrawRectangleFill(r, color);
				return;
			}
			sb.DrawRectangleFill(new Rectangle(r.Left, r.Top, r.Width, 1), color);
			sb.DrawRectangleFill(new Rectangle(r.Left, r.Bottom - 1, r.Width, 1), color);
			sb.DrawRectangleFill(new Rectangle(r.Left, r.Top + 1, 1, r.Height - 2), color);
			sb.DrawRectangleFill(new Rectangle(r.Right - 1, r.Top + 1, 1, r.Height - 2), color);
		}

		public static void DrawRectangleFill(this SpriteBatch sb, Rectangle r, Color color)
		{
			sb.Draw(GlobalShare.WhitePixel, r, color);
		}

		/// <summary>
		/// A filled rectangle drawn in one sprite, for overlays.
		/// </summary>
		public static void DrawRectangleFill2(this SpriteBatch sb, Rectangle r, Color color)
		{
			sb.Draw(GlobalShare.WhitePixel, new Vector2(r.X, r.Y), null, color, 0f, Vector2.Zero, new Vector2(r.Width, r.Height), SpriteEffects.None, 0f);
		}

		/// <summary>
		/// Debug marker: a 5-pixel cross at the position.
		/// </summary>
		public static void DrawPosition(this SpriteBatch sb, Vector2 position, Color color)
		{
			var p = position.Truncate();
			sb.DrawRectangleFill(new Rectangle((int)p.X - 2, (int)p.Y, 5, 1), color);
			sb.DrawRectangleFill(new Rectangle((int)p.X, (int)p.Y - 2, 1, 5), color);
		}

		/// <summary>
		/// A line of single pixels from a to b (thickness 0 or 1 is one pixel wide).
		/// </summary>
		public static void DrawPixelLine(this SpriteBatch sb, Point a, Point b, Color color, int thickness)
		{
			var size = Math.Max(1, thickness);
			int dx = Math.Abs(b.X - a.X), dy = -Math.Abs(b.Y - a.Y);
			int sx = a.X < b.X ? 1 : -1, sy = a.Y < b.Y ? 1 : -1;
			int error = dx + dy;
			int x = a.X, y = a.Y;
			while (true) {
				sb.Draw(GlobalShare.WhitePixel, new Rectangle(x, y, size, size), color);
				if (x == b.X && y == b.Y) {
					break;
				}
				var e2 = 2 * error;
				if (e2 >= dy) {
					error += dy;
					x += sx;
				}
				if (e2 <= dx) {
					error += dx;
					y += sy;
				}
			}
		}

		/// <summary>
		/// Switches the running batch to additive blending, keeping the current camera matrix.
		/// </summary>
		public static void StartAdditive(this SpriteBatch sb, Effect effect = null)
		{
			sb.End();
			sb.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, null, null, effect, GlobalShare.CurrentMatrix);
		}

		/// <summary>
		/// Back to alpha blending after StartAdditive.
		/// </summary>
		public static void EndAdditive(this SpriteBatch sb)
		{
			sb.End();
			sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, GlobalShare.CurrentMatrix);
		}

		/// <summary>
		/// Text with a one-pixel drop shadow below it.
		/// </summary>
		public static void DrawString(this SpriteBatch sb, SpriteFont font, string text, Vector2 position, Color color, Color shadow)
		{
			sb.DrawString(font, text, new Vector2(position.X, position.Y + 1), shadow);
			sb.DrawString(font, text, position, color);
		}

		public static void DrawString(this SpriteBatch sb, SpriteFont font, StringBuilder text, Vector2 position, Color color, Color shadow)
		{
			sb.DrawString(font, text, new Vector2(position.X, position.Y + 1), shadow);
			sb.DrawString(font, text, position, color);
		}

		#endregion

		#region Colour

		/// <summary>
		/// The colour with its alpha pulsing between min and 1, speed times per second.
		/// </summary>
		public static Color AlphaPulse(this Color color, float speed = 4f, float min = 0f)
		{
			var seconds = ChasmGame.GameTime == null ? 0 : ChasmGame.GameTime.TotalGameTime.TotalSeconds;
			var pulse = (float)Math.Abs(Math.Sin(seconds * speed));
			return color * MathHelper.Lerp(min, 1f, pulse);
		}

		/// <summary>
		/// Blends between the colour and target as the timer runs (advanced by the elapsed time
		/// times speed).
		/// </summary>
		public static Color Pulse(this Color color, Color target, ref float timer, float speed)
		{
			timer += ChasmGame.ElapsedTime * speed;
			return Color.Lerp(color, target, (float)Math.Abs(Math.Sin(timer)));
		}

		#endregion

		#region Numbers and text

		static readonly StringBuilder m_numberBuilder = new StringBuilder(16);

		/// <summary>
		/// The number in a shared builder, without making a string; valid until the next call.
		/// </summary>
		public static StringBuilder ToStringBuilder(this int value)
		{
			m_numberBuilder.Clear();
			return m_numberBuilder.AppendWithoutGarbage(value);
		}

		public static StringBuilder Concat(this StringBuilder sb, int value)
		{
			return sb.AppendWithoutGarbage(value);
		}

		public static StringBuilder Concat(this StringBuilder sb, float value, int decimals)
		{
			return sb.AppendWithoutGarbage(value, decimals);
		}

		/// <summary>
		/// One key for a pair of ids, the same whichever order they come in.
		/// </summary>
		public static int ChasmHash(this int a, int b)
		{
			var low = Math.Min(a, b);
			var high = Math.Max(a, b);
			return unchecked(low * 486187739 + high);
		}

		public static List<T> ToList<T>(IEnumerable<T> values)
		{
			return new List<T>(values);
		}

		/// <summary>
		/// The items without repeats, in their first order.
		/// </summary>
		public static T[] Unique<T>(this T[] items)
		{
			return items.Distinct().ToArray();
		}

		public static int[] ToIntArray(this string[] items)
		{
			return items.Select(i => int.Parse(i.Trim(), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
		}

		public static bool IsNull(this string s)
		{
			return string.IsNullOrEmpty(s);
		}

		public static bool IsNullOrEmpty(this string s)
		{
			return string.IsNullOrEmpty(s);
		}

		#endregion

		#region Binary

		public static Point ReadPoint(this BinaryReader reader)
		{
			return new Point(reader.ReadInt32(), reader.ReadInt32());
		}

		public static Rectangle ReadRectangle(this BinaryReader reader)
		{
			return new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
		}

		public static void Write(this BinaryWriter writer, Point p)
		{
			writer.Write(p.X);
			writer.Write(p.Y);
		}

		public static void Write(this BinaryWriter writer, Rectangle r)
		{
			writer.Write(r.X);
			writer.Write(r.Y);
			writer.Write(r.Width);
			writer.Write(r.Height);
		}

		/// <summary>
		/// Everything left in the stream.
		/// </summary>
		public static byte[] ReadAllBytes(this BinaryReader reader)
		{
			return reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
		}

		#endregion
	}
}
