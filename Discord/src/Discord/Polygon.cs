/*
 * Stores a polygon as local points plus derived edge vectors and maps them into world space,
 * through a position, rotation, flip and scale, for collision and drawing. The edges must be
 * rebuilt with Intialize after the points change. Replacing the Points list clears the flag, but
 * editing the list in place does not. The center and bounds come from SetCenter, which runs once
 * on demand and is not refreshed afterward. Points are saved and loaded as a count followed by
 * float pairs.
 */
using Discord.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
namespace Discord
{
	[Serializable]
	public class Polygon
	{
		public Polygon()
		{
			this.Points = new List<Vector2>();
			this.Edges = new List<Vector2>();
		}

		/// <summary>
		/// Edge i is Points[i+1]-Points[i], and the last edge wraps to Points[0]. For example,
		/// points (0,0),(4,0),(4,3) give edges (4,0),(0,3),(-4,-3).
		/// </summary>
		public void Intialize()
		{
			this.Intialized = true;
			this.Edges.Clear();
			for (int i = 0; i < this.Points.Count; i++)
			{
				Vector2 start = this.Points[i];
				Vector2 end;
				if (i + 1 >= this.Points.Count)
				{
					end = this.Points[0];
				}
				else
				{
					end = this.Points[i + 1];
				}
				this.Edges.Add(end - start);
			}
		}

		public List<Vector2> Points
		{
			get
			{
				return this._points;
			}
			set
			{
				this._points = value;
				this.Intialized = false;
			}
		}

		public bool IsColliding { get; set; }

		public void SetCenter()
		{
			// The bounds start at the float extremes, so the first point replaces all four.
			float minX = 3.40282347E+38f;
			float minY = 3.40282347E+38f;
			float maxX = -3.40282347E+38f;
			float maxY = -3.40282347E+38f;
			foreach (Vector2 vector in this.Points)
			{
				if (vector.X > maxX)
				{
					maxX = vector.X;
				}
				if (vector.Y > maxY)
				{
					maxY = vector.Y;
				}
				if (vector.X < minX)
				{
					minX = vector.X;
				}
				if (vector.Y < minY)
				{
					minY = vector.Y;
				}
			}
			// The center uses integer truncation and integer division. For example, x values from
			// 1 to 6 give 1 + 5/2 = 3, not 3.5.
			this.Center = new Vector2((float)((int)minX + (int)(maxX - minX) / 2), (float)((int)minY + (int)(maxY - minY) / 2));
			this.centered = true;
			this.Bounds = new Rectangle((int)minX, (int)minY, (int)(maxX - minX), (int)(maxY - minY));
		}

		public Vector2 GetTransform(int index)
		{
			// A scale of 0, which is the default of an unset transform, is treated as 1 and
			// written back into Transform.
			if (this.Transform.Scale == 0f)
			{
				this.Transform.Scale = 1f;
			}
			if (this.Transform.Rotation == 0f)
			{
				if (this.Transform.Flip)
				{
					if (!this.centered)
					{
						this.SetCenter();
					}
					// With flip and no rotation, the point still goes through RotatePoint, using
					// angle 0, so that it is mirrored.
					return this.RotatePoint(this.Points[index], this.Center, 0.0, true, this.Transform.Scale) + this.Transform.Position;
				}
				// Simple path: scale about the origin, then translate.
				return this.Points[index] * this.Transform.Scale + this.Transform.Position;
			}
			else
			{
				if (!this.centered)
				{
					this.SetCenter();
				}
				Vector2 result = this.RotatePoint(this.Points[index], this.Center, (double)this.Transform.Rotation, this.Transform.Flip, this.Transform.Scale) + this.Transform.Position;
				return result;
			}
		}

		public Vector2 GetTransformEdge(int index)
		{
			if (this.Transform.Scale == 0f)
			{
				this.Transform.Scale = 1f;
			}
			// Edges are direction vectors, so they are rotated about the origin and the position
			// is never added.
			if (this.Transform.Rotation == 0f && !this.Transform.Flip)
			{
				return this.Edges[index] * this.Transform.Scale;
			}
			Vector2 result = this.RotatePoint(this.Edges[index], Vector2.Zero, (double)this.Transform.Rotation, this.Transform.Flip, this.Transform.Scale);
			return result;
		}

		/// <summary>
		/// Rotates the point about centerPoint, truncates each coordinate to an integer, then
		/// scales the result about the origin by size. With flip, the angle is negated and Y is
		/// mirrored as 2*(-center.Y) - y. For edges the center is zero, so flip simply negates Y.
		/// For example, flip at angle 0 with center (0,5) turns point (2,3) into (2,-13) before
		/// scaling.
		/// </summary>
		private Vector2 RotatePoint(Vector2 pointToRotate, Vector2 centerPoint, double angleInRadians, bool flip, float size)
		{
			if (flip)
			{
				angleInRadians = -angleInRadians;
			}
			double cos = Math.Cos(angleInRadians);
			double sin = Math.Sin(angleInRadians);
			if (flip)
			{
				Vector2 rotated = default(Vector2);
				rotated.X = (int)(cos * (double)(pointToRotate.X - centerPoint.X) - sin * (double)(pointToRotate.Y - centerPoint.Y) + (double)centerPoint.X);
				rotated.Y = (int)(sin * (double)(pointToRotate.X - centerPoint.X) + cos * (double)(pointToRotate.Y - centerPoint.Y) + (double)centerPoint.Y);
				centerPoint = new Vector2(centerPoint.X, -centerPoint.Y);
				rotated = new Vector2(rotated.X, 2f * centerPoint.Y - rotated.Y) * size;
				return rotated;
			}
			Vector2 result = default(Vector2);
			result.X = (int)(cos * (double)(pointToRotate.X - centerPoint.X) - sin * (double)(pointToRotate.Y - centerPoint.Y) + (double)centerPoint.X);
			result.Y = (int)(sin * (double)(pointToRotate.X - centerPoint.X) + cos * (double)(pointToRotate.Y - centerPoint.Y) + (double)centerPoint.Y);
			return result * size;
		}

		public void Draw(Texture2D pixel, SpriteBatch sb, Color c)
		{
			// Center is computed here because GetTransform needs it whenever the polygon is
			// rotated or flipped.
			if (!this.centered)
			{
				this.SetCenter();
			}
			for (int i = 0; i < this.Points.Count; i++)
			{
				Vector2 start = this.GetTransform(i);
				Vector2 end = this.GetTransform((i == this.Points.Count - 1) ? 0 : (i + 1));
				// Each side runs from vertex i to the next vertex, and the last side wraps back to
				// vertex 0. The sides are drawn red while IsColliding is set.
				Brush.DrawLine(pixel, sb, start, end, this.IsColliding ? Color.Red : c, 2);
			}
		}

		public void Save(BinaryWriter writer)
		{
			// The layout is the point count, then X and Y as floats for each point; Load reads the
			// same layout.
			writer.Write(this.Points.Count);
			using (List<Vector2>.Enumerator enumerator = this.Points.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Vector2 vector = enumerator.Current;
					writer.Write(vector.X);
					writer.Write(vector.Y);
				}
			}
		}

		/// <summary>
		/// The points are appended to any existing ones. Edges are not rebuilt and the Intialized
		/// flag is left unchanged.
		/// </summary>
		public void Load(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				Vector2 item = new Vector2(reader.ReadSingle(), reader.ReadSingle());
				this.Points.Add(item);
			}
		}

		public Vector2 Center;

		/// <summary>
		/// True once SetCenter has run. It is never reset, so later changes to the points keep the
		/// old center and bounds.
		/// </summary>
		private bool centered;

		public List<Vector2> Edges;

		private List<Vector2> _points;

		/// <summary>
		/// Transform is a struct field, so the scale that GetTransform writes back stays on this
		/// polygon.
		/// </summary>
		public Polygon.PolygonTransform Transform;

		[JsonIgnore]
		public bool Intialized;

		public Rectangle Bounds;

		[Serializable]
		public struct PolygonTransform
		{
			public Vector2 Position;

			public float Rotation;

			public bool Flip;

			public float Scale;
		}
	}
}
