/*
 * A list of polygons with a cached bounding rectangle over all their untransformed points. It
 * saves and loads in binary by writing the count and then each polygon in turn. The bounds are
 * computed on first access and never recomputed, so polygons added or changed later do not affect
 * them.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;
namespace Discord
{
	[Serializable]
	public class PolygonList : List<Polygon>
	{
		[JsonIgnore]
		public Rectangle Bounds
		{
			get
			{
				if (!this._boundsIntialized)
				{
					this.CalculateBounds();
				}
				return this._bounds;
			}
		}

		/// <summary>
		/// Uses each polygon's raw Points and ignores its Transform. Casting truncates: a minimum
		/// of 0.7 and a maximum of 10.2 give x 0 and width (int)9.5 = 9.
		/// </summary>
		private void CalculateBounds()
		{
			float minX = 3.40282347E+38f;
			float minY = 3.40282347E+38f;
			float maxX = -3.40282347E+38f;
			float maxY = -3.40282347E+38f;
			using (List<Polygon>.Enumerator enumerator = base.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Polygon polygon = enumerator.Current;
					using (List<Vector2>.Enumerator enumerator2 = polygon.Points.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							Vector2 vector = enumerator2.Current;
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
					}
				}
			}
			this._bounds = new Rectangle((int)minX, (int)minY, (int)(maxX - minX), (int)(maxY - minY));
			this._boundsIntialized = true;
		}

		public void Save(BinaryWriter writer)
		{
			writer.Write(this.Count);
			using (List<Polygon>.Enumerator enumerator = base.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.Save(writer);
				}
			}
		}

		/// <summary>
		/// The polygons are appended to any existing entries. Their edges are not built, and the
		/// cached bounds are left as they were.
		/// </summary>
		public void Load(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				Polygon polygon = new Polygon();
				polygon.Load(reader);
				this.Add(polygon);
			}
		}

		private Rectangle _bounds;

		private bool _boundsIntialized;
	}
}
