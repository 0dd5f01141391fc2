/*
 * Holds one map cell's collision data: a shape, a type, and two one-way pass-through flags. The
 * flags are excluded from JSON and are not written by Save, so a Save/Load round trip resets them
 * to false. FlipX and FlipY map a shape to its mirror image. Load reads fields in the same order
 * and widths that Save writes them.
 */
using System.IO;

namespace Chasm.Gameplay
{
    public struct CollisionTile
    {
        public TileShape CollisionShape;
        public TileType CollisionType;

        /// <summary>
        /// In one-way tiles, this will allow the player to pass through from left to right, but not from right to left.
        /// </summary>
        [global::welsalor.common.JsonIgnore]
        public bool IgnoreFromLeft;

        /// <summary>
        /// In one-way tiles, this will allow the player to pass through from right to left, but not from left to right.
        /// </summary>
        [global::welsalor.common.JsonIgnore]
        public bool IgnoreFromRight;

        /// <summary>
        /// True only when there is no shape and the type is Normal; a None shape with any other
        /// type does not count as empty.
        /// </summary>
        public bool IsNormalEmpty { get { return CollisionShape == TileShape.None && CollisionType == TileType.Normal; } }
        /// <summary>
        /// One-way tiles count as solid here alongside full Solid tiles, but only when the type is
        /// Normal.
        /// </summary>
        public bool IsNormalSolid { get { return (CollisionShape == TileShape.Solid || CollisionShape == TileShape.Oneway) && CollisionType == TileType.Normal; } }

        /// <summary>
        /// A struct constructor must assign every field, so the ignore flags are set explicitly
        /// even though callers only supply shape and type.
        /// </summary>
        public CollisionTile(TileShape shape, TileType type)
        {
            CollisionShape = shape;
            CollisionType = type;

            IgnoreFromLeft = false;
            IgnoreFromRight = false;
        }

        /// <summary>
        /// Mirrors a shape left-to-right, for example Ground22TopLeft becomes Ground22TopRight.
        /// Shapes not listed (None, Solid, the half-solids, and any other unlisted shape) are
        /// returned unchanged, and every listed pair swaps both ways, so flipping twice gives back
        /// the original.
        /// </summary>
        public static TileShape FlipX(TileShape collisionShape)
        {
            // apply the new shape based on inversion
            TileShape new_shape = collisionShape;

            switch (collisionShape)
            {
                case TileShape.Ground45Left: new_shape = TileShape.Ground45Right; break;
                case TileShape.Ground45Right: new_shape = TileShape.Ground45Left; break;
                case TileShape.Ground22TopLeft: new_shape = TileShape.Ground22TopRight; break;
                case TileShape.Ground22BottomLeft: new_shape = TileShape.Ground22BottomRight; break;
                case TileShape.Ground22BottomRight: new_shape = TileShape.Ground22BottomLeft; break;
                case TileShape.Ground22TopRight: new_shape = TileShape.Ground22TopLeft; break;
                case TileShape.Ceiling45Left: new_shape = TileShape.Ceiling45Right; break;
                case TileShape.Ceiling45Right: new_shape = TileShape.Ceiling45Left; break;
                case TileShape.Ceiling22BottomLeft: new_shape = TileShape.Ceiling22BottomRight; break;
                case TileShape.Ceiling22TopLeft: new_shape = TileShape.Ceiling22TopRight; break;
                case TileShape.Ceiling22TopRight: new_shape = TileShape.Ceiling22TopLeft; break;
                case TileShape.Ceiling22BottomRight: new_shape = TileShape.Ceiling22BottomLeft; break;
                case TileShape.OnewayLeftCorner: new_shape = TileShape.OnewayRightCorner; break;
                case TileShape.OnewayRightCorner: new_shape = TileShape.OnewayLeftCorner; break;
                case TileShape.Oneway45Left: new_shape = TileShape.Oneway45Right; break;
                case TileShape.Oneway45Right: new_shape = TileShape.Oneway45Left; break;
                case TileShape.Oneway22TopLeft: new_shape = TileShape.Oneway22TopRight; break;
                case TileShape.Oneway22BottomLeft: new_shape = TileShape.Oneway22BottomRight; break;
                case TileShape.Oneway22BottomRight: new_shape = TileShape.Oneway22BottomLeft; break;
                case TileShape.Oneway22TopRight: new_shape = TileShape.Oneway22TopLeft; break;
            }

            return new_shape;
        }

        /// <summary>
        /// Swaps ground and ceiling shapes. For 22-degree slopes the Top/Bottom half also swaps,
        /// because a vertical mirror moves the high part: Ground22TopLeft becomes
        /// Ceiling22BottomLeft, and the reverse case maps back. One-way and other unlisted shapes
        /// are returned unchanged.
        /// </summary>
        public static TileShape FlipY(TileShape collisionShape)
        {
            // reverse the shape based on inversion
            TileShape new_shape = collisionShape;

            switch (collisionShape)
            {
                case TileShape.GroundHalfSolid: new_shape = TileShape.CeilingHalfSolid; break;
                case TileShape.Ground45Left: new_shape = TileShape.Ceiling45Left; break;
                case TileShape.Ground45Right: new_shape = TileShape.Ceiling45Right; break;
                case TileShape.Ground22TopLeft: new_shape = TileShape.Ceiling22BottomLeft; break;
                case TileShape.Ground22BottomLeft: new_shape = TileShape.Ceiling22TopLeft; break;
                case TileShape.Ground22BottomRight: new_shape = TileShape.Ceiling22TopRight; break;
                case TileShape.Ground22TopRight: new_shape = TileShape.Ceiling22BottomRight; break;
                case TileShape.CeilingHalfSolid: new_shape = TileShape.GroundHalfSolid; break;
                case TileShape.Ceiling45Left: new_shape = TileShape.Ground45Left; break;
                case TileShape.Ceiling45Right: new_shape = TileShape.Ground45Right; break;
                case TileShape.Ceiling22BottomLeft: new_shape = TileShape.Ground22TopLeft; break;
                case TileShape.Ceiling22TopLeft: new_shape = TileShape.Ground22BottomLeft; break;
                case TileShape.Ceiling22TopRight: new_shape = TileShape.Ground22BottomRight; break;
                case TileShape.Ceiling22BottomRight: new_shape = TileShape.Ground22TopRight; break;
            }
            
            return new_shape;
        }

        /// <summary>
        /// Reads one byte for the shape, then a four-byte integer for the type, five bytes per
        /// tile. The casts do not check that the values are defined enum members.
        /// </summary>
        public static CollisionTile Load(BinaryReader reader)
        {
            TileShape shape = (TileShape)reader.ReadByte();
            TileType type = (TileType)reader.ReadInt32();
            return new CollisionTile(shape, type);
        }

        /// <summary>
        /// The shape is narrowed to a single byte, so Load can only restore shape values that fit
        /// in 0 to 255. The ignore flags are not written.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write((byte)CollisionShape);
            writer.Write((int)CollisionType);
        }
    }
}
