/*
 * Tests two convex polygons for overlap with the separating axis theorem, and finds the point
 * where two line segments cross. The normal of each transformed edge of either polygon serves as
 * an axis, and both polygons are projected onto it. The smallest gap or overlap across the axes
 * gives the push-out vector. A rectangle is turned into a single shared static polygon whose
 * points and edges are overwritten on every call.
 */
using Microsoft.Xna.Framework;
using System;
namespace Discord
{
	public class Collisions
	{
		/// <summary>
		/// Projects every transformed vertex onto the axis. min and max start from vertex 0, so the
		/// interval covers only real points.
		/// </summary>
		private static void ProjectPolygon(Vector2 axis, Polygon polygon, ref float min, ref float max)
		{
			float dotProduct = Extentions.DotProduct(axis, polygon.GetTransform(0));
			min = dotProduct;
			max = dotProduct;
			for (int i = 0; i < polygon.Points.Count; i++)
			{
				dotProduct = Extentions.DotProduct(polygon.GetTransform(i), axis);
				if (dotProduct < min)
				{
					min = dotProduct;
				}
				else if (dotProduct > max)
				{
					max = dotProduct;
				}
			}
		}

		/// <summary>
		/// Returns the gap between the intervals: positive when apart, zero when touching, negative
		/// when overlapping. For example, A=[0,2] and B=[3,5] give 3-2=1, while B=[1,5] gives
		/// 1-2=-1.
		/// </summary>
		private static float IntervalDistance(float minA, float maxA, float minB, float maxB)
		{
			if (minA >= minB)
			{
				return minA - maxB;
			}
			return minB - maxA;
		}

		public static Collisions.PolygonCollisionResult PolygonCollision(Polygon polygonA, Rectangle polygonB)
		{
			// The polygon is built once with four placeholder points, so Intialize creates four
			// Edges entries that can then be set by index.
			if (Collisions.rectTest == null)
			{
				Collisions.rectTest = new Polygon();
				Collisions.rectTest.Points.Add(default(Vector2));
				Collisions.rectTest.Points.Add(default(Vector2));
				Collisions.rectTest.Points.Add(default(Vector2));
				Collisions.rectTest.Points.Add(default(Vector2));
				Collisions.rectTest.Intialize();
			}
			Collisions.rectTest.Points[0] = new Vector2((float)polygonB.X, (float)polygonB.Y);
			Collisions.rectTest.Points[1] = new Vector2((float)polygonB.Right, (float)polygonB.Y);
			Collisions.rectTest.Points[2] = new Vector2((float)polygonB.Right, (float)polygonB.Bottom);
			Collisions.rectTest.Points[3] = new Vector2((float)polygonB.X, (float)polygonB.Bottom);
			// The edges are written directly in the same order as the points. rectTest's Transform
			// is left at its default, and GetTransform treats a scale of 0 as 1, so the raw
			// rectangle coordinates are used.
			Collisions.rectTest.Edges[0] = new Vector2((float)polygonB.Width, 0f);
			Collisions.rectTest.Edges[1] = new Vector2(0f, (float)polygonB.Height);
			Collisions.rectTest.Edges[2] = new Vector2((float)(-(float)polygonB.Width), 0f);
			Collisions.rectTest.Edges[3] = new Vector2(0f, (float)(-(float)polygonB.Height));
			return Collisions.PolygonCollision(polygonA, Collisions.rectTest);
		}

		public static Collisions.PolygonCollisionResult PolygonCollision(Polygon polygonA, Polygon polygonB)
		{
			Collisions.PolygonCollisionResult result = default(Collisions.PolygonCollisionResult);
			// Both flags start true, and any axis with a positive gap clears them. Both are tested
			// against the same distance here, so they always end equal.
			result.Intersect = true;
			result.WillIntersect = true;
			if (!polygonA.Intialized)
			{
				polygonA.Intialize();
			}
			if (!polygonB.Intialized)
			{
				polygonB.Intialize();
			}
			int edgeCountA = polygonA.Edges.Count;
			int edgeCountB = polygonB.Edges.Count;
			float minIntervalDistance = float.PositiveInfinity;
			Vector2 translationAxis = default(Vector2);
			for (int i = 0; i < edgeCountA + edgeCountB; i++)
			{
				Vector2 edge;
				if (i < edgeCountA)
				{
					edge = polygonA.GetTransformEdge(i);
				}
				else
				{
					edge = polygonB.GetTransformEdge(i - edgeCountA);
				}
				// The axis is the perpendicular (-y, x) of the edge. Normalizing it makes the
				// interval distances real lengths.
				Vector2 axis = new Vector2(-edge.Y, edge.X);
				axis.Normalize();
				float minA = 0f;
				float minB = 0f;
				float maxA = 0f;
				float maxB = 0f;
				Collisions.ProjectPolygon(axis, polygonA, ref minA, ref maxA);
				Collisions.ProjectPolygon(axis, polygonB, ref minB, ref maxB);
				if (Collisions.IntervalDistance(minA, maxA, minB, maxB) > 0f)
				{
					result.Intersect = false;
				}
				float intervalDistance = Collisions.IntervalDistance(minA, maxA, minB, maxB);
				if (intervalDistance > 0f)
				{
					result.WillIntersect = false;
				}
				if (!result.Intersect && !result.WillIntersect)
				{
					break;
				}
				// A negative overlap becomes a positive depth. For example, overlaps of -3 and -1
				// on two axes select the second axis, with depth 1.
				intervalDistance = Math.Abs(intervalDistance);
				if (intervalDistance < minIntervalDistance)
				{
					minIntervalDistance = intervalDistance;
					translationAxis = axis;
					Vector2 value = polygonA.Center - polygonB.Center;
					// The axis is flipped so the vector points from B's center toward A's, which
					// pushes A away from B.
					if (Extentions.DotProduct(value, translationAxis) < 0f)
					{
						translationAxis = -translationAxis;
					}
				}
			}
			if (result.WillIntersect)
			{
				// A depth below 1 is raised to 1, so a pair that barely overlaps is still pushed
				// by one unit.
				minIntervalDistance = MathHelper.Max(minIntervalDistance, 1f);
				result.MinimumTranslationVector = translationAxis * minIntervalDistance;
			}
			return result;
		}

		public static Vector2? lineSegmentsIntersect(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
		{
			return Collisions.Intersects(new Collisions.Segment(a1, a2), new Collisions.Segment(b1, b2));
		}

		/// <summary>
		/// Solves AB.Start + r*(AB direction) = CD.Start + s*(CD direction); the denominator is the
		/// cross product of the two directions. For example, AB (0,0)-(2,2) and CD (0,2)-(2,0) give
		/// denominator -8, numerator -4, r=0.5 and s=0.5, so the point is (1,1).
		/// </summary>
		public static Vector2? Intersects(Collisions.Segment AB, Collisions.Segment CD)
		{
			double startDeltaY = (double)AB.Start.Y - (double)CD.Start.Y;
			double cdDeltaX = (double)CD.End.X - (double)CD.Start.X;
			double startDeltaX = (double)AB.Start.X - (double)CD.Start.X;
			double cdDeltaY = (double)CD.End.Y - (double)CD.Start.Y;
			double abDeltaX = (double)AB.End.X - (double)AB.Start.X;
			double abDeltaY = (double)AB.End.Y - (double)AB.Start.Y;
			double denominator = abDeltaX * cdDeltaY - abDeltaY * cdDeltaX;
			double numerator = startDeltaY * cdDeltaX - startDeltaX * cdDeltaY;
			if (denominator == 0.0)
			{
				// Both values zero means the segments lie on one line. The first endpoint found
				// inside the other segment's bounding box is returned, not the whole overlap.
				if (numerator == 0.0)
				{
					if (Collisions.WithinBounds(AB.Start, CD))
					{
						return new Vector2?(AB.Start);
					}
					if (Collisions.WithinBounds(CD.Start, AB))
					{
						return new Vector2?(CD.Start);
					}
					if (Collisions.WithinBounds(AB.End, CD))
					{
						return new Vector2?(AB.End);
					}
					if (Collisions.WithinBounds(CD.End, AB))
					{
						return new Vector2?(CD.End);
					}
				}
				return default(Vector2?);
			}
			double r = numerator / denominator;
			// A value outside [0,1] means the lines cross beyond an end of a segment.
			if (r < 0.0 || r > 1.0)
			{
				return default(Vector2?);
			}
			double s = (startDeltaY * abDeltaX - startDeltaX * abDeltaY) / denominator;
			if (s < 0.0 || s > 1.0)
			{
				return default(Vector2?);
			}
			return new Vector2?(new Vector2((float)((double)AB.Start.X + r * abDeltaX), (float)((double)AB.Start.Y + r * abDeltaY)));
		}

		/// <summary>
		/// Bounding-box test with inclusive edges; it is only used for collinear points.
		/// </summary>
		private static bool WithinBounds(Vector2 p, Collisions.Segment s)
		{
			return p.X >= Math.Min(s.Start.X, s.End.X) && p.X <= Math.Max(s.Start.X, s.End.X) && p.Y >= Math.Min(s.Start.Y, s.End.Y) && p.Y <= Math.Max(s.Start.Y, s.End.Y);
		}

		private static Polygon rectTest;

		public struct PolygonCollisionResult
		{
			public bool WillIntersect;

			public bool Intersect;

			/// <summary>
			/// Set only when WillIntersect is true; otherwise it stays zero.
			/// </summary>
			public Vector2 MinimumTranslationVector;
		}

		public struct Segment
		{
			public Segment(Vector2 s, Vector2 e)
			{
				this.Start = s;
				this.End = e;
			}

			public Vector2 End;

			public Vector2 Start;
		}
	}
}
