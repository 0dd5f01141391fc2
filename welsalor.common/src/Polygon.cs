/*
 * Stores polygons as vertex lists, derives their edges, and maps vertices and edges through a
 * position, rotation, flip and scale transform for collision tests and line drawing. Intialize
 * fills Edges from Points. GetTransform and GetTransformEdge read Points and Edges through
 * Transform, and the rotated or flipped paths compute Center lazily with SetCenter. PolygonList
 * groups polygons, caches a bounding rectangle over their raw points, and saves or loads them as a
 * count followed by each polygon's point list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace welsalor.common
{
    [Serializable]
    public class PolygonList : List<Polygon>
    {
        /// <summary>
        /// Computed on the first read of Bounds and kept afterwards; adding polygons or moving
        /// points later does not change it.
        /// </summary>
        private Rectangle _bounds;
        private bool _boundsIntialized;
        [JsonIgnore]
        public Rectangle Bounds
        {
            get {
                if (!_boundsIntialized)
                    CalculateBounds();
                return _bounds; }
        }

        /// <summary>
        /// Uses untransformed points and truncates the result to int. Points from (0.5,1) to
        /// (10.9,4) give Rectangle(0,1,10,3).
        /// </summary>
        private void CalculateBounds()
        {
            float x = float.MaxValue, y = float.MaxValue;
            float r = float.MinValue, b = float.MinValue;
            foreach (Polygon poly in this)
            {
                foreach (Vector2 p in poly.Points)
                {
                    if (p.X > r)
                        r = p.X;
                    if (p.Y > b)
                        b = p.Y;
                    if (p.X < x)
                        x = p.X;
                    if (p.Y < y)
                        y = p.Y;
                }
            }

            _bounds = new Rectangle((int)x, (int)y, (int)(r - x), (int)(b - y));
            _boundsIntialized = true;
        }
        public void Save(BinaryWriter writer)
        {

            writer.Write(Count);
            foreach (var p in this)
            {
                p.Save(writer);
            }
        }
        /// <summary>
        /// Appends to the existing contents rather than replacing them.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            var c = reader.ReadInt32();
            for (int i = 0; i < c; i++)
            {
                var poly = new Polygon();
                poly.Load(reader);
                Add(poly);
            }
        }
    }
    [Serializable]
    public class Polygon
    {

        /// <summary>
        /// Used as the rotation pivot and the collision reference point; within this class it is
        /// set only by SetCenter.
        /// </summary>
        public Vector2 Center;
        private bool centered;
        /// <summary>
        /// Edge i is Points[i+1]-Points[i], wrapping from the last point to the first.
        /// </summary>
        public List<Vector2> Edges;
        private List<Vector2> _points;
        public PolygonTransform Transform;
        /// <summary>
        /// Cleared when Points is assigned a new list, but not when items inside the list change.
        /// </summary>
        [JsonIgnore]
        public bool Intialized;
        public Rectangle Bounds;

        public Polygon() {
            Points = new List<Vector2>();
            Edges = new List<Vector2>();
                }
        /// <summary>
        /// The square (0,0),(10,0),(10,10),(0,10) yields the edges (10,0),(0,10),(-10,0),(0,-10).
        /// </summary>
        public void Intialize()
        {
            Intialized = true;
            Edges.Clear();
            for (int i = 0; i < Points.Count; i++)
            {
                Vector2 p0 = Points[i];
                Vector2 p1;
                if (i + 1 >= Points.Count)
                {
                    p1 = Points[0];
                }
                else
                {
                    p1 = Points[i + 1];
                }
                Edges.Add(p1-p0);
            }
        }

        [Serializable]
        public struct PolygonTransform
        {

            public Vector2 Position;
            public float Rotation;
            public bool Flip;
            public float Scale;

        }

        public List<Vector2> Points { get
        {
            return _points;
        }
            set {_points=value;
                Intialized = false;}
        }
        public bool IsColliding { get; set; }

        /// <summary>
        /// Takes the midpoint of the bounding box using int math, so a minimum of (0,0) and a
        /// maximum of (9,5) give (4,2). Also fills Bounds and marks the center as computed.
        /// </summary>
        public void SetCenter()
        {
            //  find min/max of polygon
            float minX = float.MaxValue, minY = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue;
            foreach (Vector2 p in Points)
            {
                if (p.X > maxX)
                    maxX = p.X;
                if (p.Y > maxY)
                    maxY = p.Y;
                if (p.X < minX)
                    minX = p.X;
                if (p.Y < minY)
                    minY = p.Y;
            }

            //  center
            Center = new Vector2((int)minX + (int)(maxX - minX) / 2, (int)minY + (int)(maxY - minY) / 2);
            centered = true;
            Bounds = new Rectangle((int)minX, (int)minY, (int)(maxX - minX), (int)(maxY - minY));

        }

        /// <summary>
        /// A Scale of 0 is treated as 1 and stored that way. Without rotation or flip, the point is
        /// scaled about the origin and then offset. Otherwise it is rotated about Center, then
        /// scaled and offset.
        /// </summary>
        public Vector2 GetTransform(int index)
        {
            if (Transform.Scale == 0)
                Transform.Scale = 1.0f;

            if (Transform.Rotation == 0 && !Transform.Flip)
            {
                return Points[index] * Transform.Scale + Transform.Position;
            }
            if (!centered)
                SetCenter();
            Vector2 r = RotatePoint(Points[index], Center, Transform.Rotation, Transform.Flip, Transform.Scale) + Transform.Position;
            return r;
        }
        /// <summary>
        /// Edges are direction vectors, so they rotate about the origin and get no position offset.
        /// </summary>
        public Vector2 GetTransformEdge(int index)
        {
            if (Transform.Scale == 0)
                Transform.Scale = 1.0f;

            if (Transform.Rotation == 0 && !Transform.Flip)
            {
                return Edges[index] * Transform.Scale;
            }
            Vector2 r = RotatePoint(Edges[index], Vector2.Zero, Transform.Rotation, Transform.Flip, Transform.Scale);
            return r;
        }

        /// <summary>
        /// Rotated coordinates are truncated to int before scaling. With flip, the angle is negated
        /// and Y is mirrored about centerPoint.Y, so a center Y of 5 turns a Y of 8 into 2. With a
        /// zero center and angle 0, the edge (3,4) becomes (3,-4).
        /// </summary>
        private Vector2 RotatePoint(Vector2 pointToRotate, Vector2 centerPoint, double angleInRadians, bool flip, float size)
        {
            if (flip)
                angleInRadians = -angleInRadians;
            double cosTheta = Math.Cos(angleInRadians);
            double sinTheta = Math.Sin(angleInRadians);
            if (flip)
            {
                Vector2 pos = new Vector2()
                {
                    X = (int)
                        (cosTheta * (pointToRotate.X - centerPoint.X) -
                        sinTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.X),
                    Y = (int)
                        (sinTheta * (pointToRotate.X - centerPoint.X) +
                        cosTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.Y)
                };
                float cy = centerPoint.Y;

                pos = new Vector2(pos.X, cy * 2 - pos.Y) * size;
                return pos;
            }
            return new Vector2()
            {
                X = (int)
                    (cosTheta * (pointToRotate.X - centerPoint.X) -
                    sinTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.X),
                Y = (int)
                    (sinTheta * (pointToRotate.X - centerPoint.X) +
                    cosTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.Y)
            } *
                size;
        }

        /// <summary>
        /// Draws each edge between consecutive transformed vertices and closes back to the first.
        /// Lines are red while IsColliding is set.
        /// </summary>
        public void Draw(Texture2D pixel, SpriteBatch sb, Color c)
        {

            if (!centered)
                SetCenter();
            var offset = Transform.Position - Center;
            for (int i = 0; i < Points.Count; i++)
            {
                Vector2 p0 = GetTransform(i);
                Vector2 p1 = GetTransform(i == Points.Count - 1 ? 0 : i + 1);
                Graphics.Brushes.Brush.DrawLine(pixel, sb, p0, p1, IsColliding ? Color.Red : c, 2);
            }
        }
        /// <summary>
        /// Writes the point count, then each point through Write; Load reads the same layout.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
           
            writer.Write(Points.Count);
            foreach(var p in Points)
            {
                p.Write(writer);
            }
        }
        /// <summary>
        /// Points are added to the existing list without going through the Points setter, so
        /// Intialized and Edges keep their earlier state.
        /// </summary>
        public void Load(BinaryReader reader)
        {
           var c = reader.ReadInt32();
           for(int i = 0; i < c; i++)
           {
               var p = reader.ReadVector2();
               Points.Add(p);
           }
        }
    }
}
