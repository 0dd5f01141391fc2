/*
 * Tests two convex polygons for overlap with the separating axis theorem, finds a push that moves
 * the first polygon off the second, and intersects line segments. The rectangle overload copies
 * the rectangle into one shared static polygon and passes it to the polygon overload. The polygon
 * overload projects both shapes onto the normal of every edge with ProjectPolygon and measures
 * each gap with IntervalDistance. It works on the transformed points and edges of each polygon.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace welsalor.common
{
    public class Collisions
    {
        public struct Segment
        {
            public Segment(Vector2 s,Vector2 e)
            {
                Start = s;
                End = e;
            }
            public Vector2 End;
            public Vector2 Start;
        }
        public struct PolygonCollisionResult
        {

            /// <summary>
            /// Both flags start true and are cleared by the same interval test, so they always end
            /// up equal.
            /// </summary>
            public bool WillIntersect;
            public bool Intersect;
            /// <summary>
            /// Points from polygonB toward polygonA; stays zero when the shapes are separated.
            /// </summary>
            public Vector2 MinimumTranslationVector;

        }
        /// <summary>
        /// One polygon, overwritten by every rectangle test.
        /// </summary>
        static Polygon rectTest;

        /// <summary>
        /// Min and max are the smallest and largest dot products of the transformed vertices with
        /// the axis.
        /// </summary>
        private static void ProjectPolygon(Vector2 axis, Polygon polygon, ref float min, ref float max)
        {
            float dotProduct = axis.DotProduct(polygon.GetTransform(0));
            min = dotProduct;
            max = dotProduct;
            for (int i = 0; i < polygon.Points.Count; i++)
            {
                dotProduct = polygon.GetTransform(i).DotProduct(axis);
                if (dotProduct < min)
                {
                    min = dotProduct;
                }
                else
                {
                    if (dotProduct > max)
                    {
                        max = dotProduct;
                    }
                }
            }
        }
        /// <summary>
        /// Negative when the intervals overlap, positive when there is a gap. [0,5] and [3,8] give
        /// 3-5=-2, an overlap of 2; [0,2] and [4,6] give 4-2=2.
        /// </summary>
        private static float IntervalDistance(float minA, float maxA, float minB, float maxB)
        {
            if (minA < minB)
            {
                return minB - maxA;
            }
            return minA - maxB;
        }

        public static PolygonCollisionResult PolygonCollision(Polygon polygonA, Rectangle polygonB)
        {
            if (rectTest == null)
            {
                rectTest = new Polygon();
                rectTest.Points.Add(new Vector2());
                rectTest.Points.Add(new Vector2());
                rectTest.Points.Add(new Vector2());
                rectTest.Points.Add(new Vector2());
                // Intialize runs once on four zero points, and the Points and Edges assigned below
                // replace its output on each call.
                rectTest.Intialize();
            }
            rectTest.Points[0] = new Vector2(polygonB.X, polygonB.Y);
            rectTest.Points[1] = new Vector2(polygonB.Right, polygonB.Y);
            rectTest.Points[2] = new Vector2(polygonB.Right, polygonB.Bottom);
            rectTest.Points[3] = new Vector2(polygonB.X, polygonB.Bottom);
            // These edges equal Points[i+1]-Points[i] for the corners above, wrapping from the
            // last corner to the first.
            rectTest.Edges[0] = new Vector2(polygonB.Width, 0);
            rectTest.Edges[1] = new Vector2(0, polygonB.Height);
            rectTest.Edges[2] = new Vector2(-polygonB.Width, 0);
            rectTest.Edges[3] = new Vector2(0, -polygonB.Height);
            return PolygonCollision(polygonA, rectTest);
        }

        /// <summary>
        /// An axis with a positive gap separates the shapes, and the loop stops there. Otherwise
        /// the axis with the smallest overlap becomes the push direction, and that overlap becomes
        /// its length.
        /// </summary>
        public static PolygonCollisionResult PolygonCollision(Polygon polygonA, Polygon polygonB)
        {

            PolygonCollisionResult result = new PolygonCollisionResult();
            result.Intersect = true;
            result.WillIntersect = true;

            if (!polygonA.Intialized)
                polygonA.Intialize();
            if (!polygonB.Intialized)
                polygonB.Intialize();


            int edgeCountA = polygonA.Edges.Count;
            int edgeCountB = polygonB.Edges.Count;
            float minIntervalDistance = float.PositiveInfinity;
            Vector2 translationAxis = new Vector2();
            Vector2 edge;

            for (int edgeIndex = 0; edgeIndex < edgeCountA + edgeCountB; edgeIndex++)
            {
                if (edgeIndex < edgeCountA)
                {
                    edge = polygonA.GetTransformEdge(edgeIndex);
                }
                else
                {
                    edge = polygonB.GetTransformEdge(edgeIndex - edgeCountA);
                }

                // The perpendicular of the edge is the axis tested for that edge.
                Vector2 axis = new Vector2(-edge.Y, edge.X);
                axis.Normalize();

                float minA = 0;
                float minB = 0;
                float maxA = 0;
                float maxB = 0;
                ProjectPolygon(axis, polygonA, ref minA, ref maxA);
                ProjectPolygon(axis, polygonB, ref minB, ref maxB);

                if (IntervalDistance(minA, maxA, minB, maxB) > 0)
                    result.Intersect = false;

                var currentIntervalDistance = IntervalDistance(minA, maxA, minB, maxB);
                if (currentIntervalDistance > 0)
                    result.WillIntersect = false;

                if (!result.Intersect && !result.WillIntersect)
                    break;

                // Overlaps come back negative, so the absolute value gives the overlap size.
                currentIntervalDistance = Math.Abs(currentIntervalDistance);
                if (currentIntervalDistance < minIntervalDistance)
                {
                    minIntervalDistance = currentIntervalDistance;
                    translationAxis = axis;

                    // The axis is turned to point from polygonB's Center toward polygonA's. The
                    // stored Center fields are used as they are and are not recomputed here.
                    Vector2 d = polygonA.Center - polygonB.Center;
                    if (d.DotProduct(translationAxis) < 0)
                        translationAxis = -translationAxis;
                }

            }

            if (result.WillIntersect)
            {
                // The push is at least one unit long: an overlap of 0.3 on a unit axis gives a
                // vector of length 1.
                minIntervalDistance = MathHelper.Max(minIntervalDistance, 1.0f);
                result.MinimumTranslationVector = translationAxis * minIntervalDistance;
            }
            return result;
        }
        public static Vector2? lineSegmentsIntersect(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2) {
            return Intersects(new Segment(a1,a2),new Segment(b1,b2));
        }
        /// <summary>
        /// Solves AB.Start + r*(AB.End-AB.Start) = CD.Start + s*(CD.End-CD.Start), and a hit needs
        /// both r and s in [0,1]. For AB (0,0)-(2,2) and CD (0,2)-(2,0), the denominator is -8 and
        /// the numerator -4. That gives r=0.5 and s=0.5, so the point is (1,1).
        /// </summary>
        public static Vector2? Intersects(Segment AB, Segment CD)
        {
            double deltaACy = AB.Start.Y - CD.Start.Y;
            double deltaDCx = CD.End.X - CD.Start.X;
            double deltaACx = AB.Start.X - CD.Start.X;
            double deltaDCy = CD.End.Y - CD.Start.Y;
            double deltaBAx = AB.End.X - AB.Start.X;
            double deltaBAy = AB.End.Y - AB.Start.Y;

            double denominator = deltaBAx * deltaDCy - deltaBAy * deltaDCx;
            double numerator = deltaACy * deltaDCx - deltaACx * deltaDCy;

            // A zero denominator means the segments are parallel; a zero numerator as well means
            // they lie on one line.
            if (denominator == 0)
            {
                // For AB (0,0)-(2,0) and CD (1,0)-(3,0), AB.Start lies outside CD but CD.Start
                // lies inside AB, so (1,0) is returned.
                if (numerator == 0)
                {
                    // collinear. Potentially infinite intersection points.
                    // Check and return one of them.
                    if (WithinBounds(AB.Start, CD))
                    {
                        return AB.Start;
                    }
                    else if (WithinBounds(CD.Start, AB))
                    {
                        return CD.Start;
                    }
                    else if (WithinBounds(AB.End, CD))
                    {
                        return AB.End;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    // parallel
                    return null;
                }
            }

            double r = numerator / denominator;
            if (r < 0 || r > 1)
            {
                return null;
            }

            double s = (deltaACy * deltaBAx - deltaACx * deltaBAy) / denominator;
            if (s < 0 || s > 1)
            {
                return null;
            }

            return new Vector2((float)(AB.Start.X + r * deltaBAx), (float)(AB.Start.Y + r * deltaBAy));
        }

        /// <summary>
        /// Inclusive bounding-box test of the segment; it matches an on-segment test only for
        /// points already on the segment's line.
        /// </summary>
        private static bool WithinBounds(Vector2 p, Segment s)
        {
            return p.X >= Math.Min(s.Start.X, s.End.X) && p.X <= Math.Max(s.Start.X, s.End.X)
                && p.Y >= Math.Min(s.Start.Y, s.End.Y) && p.Y <= Math.Max(s.Start.Y, s.End.Y);
        }
    }
}
