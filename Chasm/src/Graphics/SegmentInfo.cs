/*
 * Holds a segment's id, Point position and integer X and Y ranges.
 */
using Microsoft.Xna.Framework;
using Chasm.Graphics;

namespace Chasm.Graphics
{
    public struct SegmentInfo
    {
        public int Id;
        public Point Position;
        public int MinX, MaxX;
        public int MinY, MaxY;
    }
}
