/*
 * Pairs a rectangle, given relative to a position, with a hitbox type and converts it into world
 * coordinates for collision checks. GetTranslated applies rotation, then scale, then the position,
 * and finally a horizontal mirror. Load and Save store the type by name, followed by the
 * rectangle.
 */
namespace Chasm.Graphics
{
    using System;
    using System.IO;
    using welsalor.common;
    using Microsoft.Xna.Framework;

    public struct Hitbox
    {
        public Rectangle Rectangle;
        public HitboxType Type;

        public Hitbox(HitboxType collisionClass, Rectangle rectangle)
        {
            this.Type = collisionClass;
            this.Rectangle = rectangle;
        }

        [JsonIgnore]
        public Color BoxColor => GetColor(this.Type);

        public override string ToString()
        {
            return this.Type.ToString();
        }

        /// <summary>
        /// Debug colour per type: three Body shades, three Attack shades, and white for any other
        /// value.
        /// </summary>
        public static Color GetColor(HitboxType colclass)
        {
            switch (colclass)
            {
                case HitboxType.Body1:
                    return Color.Green;
                case HitboxType.Body2:
                    return Color.Yellow;
                case HitboxType.Body3:
                    return Color.Turquoise;

                case HitboxType.Attack1:
                    return Color.Red;
                case HitboxType.Attack2:
                    return Color.Magenta;
                case HitboxType.Attack3:
                    return Color.Blue;

                default: return Color.White;
            }
        }

        public Rectangle GetTranslated(Vector2 position, bool flip = false, float rotation = 0f, int flipOffsetX = 0, float size = 1f)
        {
            var rX = this.Rectangle.X;
            var rY = this.Rectangle.Y;
            var rWidth = this.Rectangle.Width;
            var rHeight = this.Rectangle.Height;
            // Rotation is about the local origin. For exact quarter and half turns, the rotated
            // top-left corner is shifted so the box covers the turned area. Any other angle
            // rotates the centre and rebuilds the box around it. Only exact float equality with
            // the MathHelper constants selects the turn branches.
            if (rotation != 0f)
            {
                var rotmat = Matrix.CreateRotationZ(rotation);
                var pos = Vector2.Transform(new Vector2(rX, rY), rotmat);
                rX = (int)Math.Floor(pos.X);
                rY = (int)Math.Floor(pos.Y);

                if (rotation == MathHelper.PiOver2) // 90 deg clockwise
                {
                    rX -= rHeight;
                }
                else if (rotation == MathHelper.Pi) // 180 deg
                {
                    rY -= rHeight;
                    rX -= rWidth;
                    rX += flipOffsetX;
                }
                else if (rotation == 3 * MathHelper.PiOver2 || rotation == -MathHelper.PiOver2) // 90 deg counter-clockwise
                {
                    rY -= rWidth;
                }
                else
                {
                    var posCent = Vector2.Transform(this.Rectangle.Center.ToVector2(), rotmat);
                    rX = (int)Math.Floor(posCent.X);
                    rY = (int)Math.Floor(posCent.Y);
                    rX -= rWidth / 2;
                    rY -= rHeight / 2;
                }

                // A half turn keeps width and height; every other rotation swaps them.
                if (rotation != MathHelper.Pi)
                {
                    rWidth = this.Rectangle.Height;
                    rHeight = this.Rectangle.Width;
                }
            }
            var result = new Rectangle();
            // Scale multiplies the local offsets and the size before the position is added, with
            // the position's fraction truncated; at size 2, a box at X 3 lands at position.X plus
            // 6.
            if (size != 1f)
            {
                result.X = (int)(rX * size) + (int)position.X;
                result.Y = (int)(rY * size) + (int)position.Y;
                result.Width = (int)(rWidth * size);
                result.Height = (int)(rHeight * size);
            }
            else
            {
                result.X = rX + (int)position.X;
                result.Y = rY + (int)position.Y;
                result.Width = rWidth;
                result.Height = rHeight;
            }

            // Mirrors using the unscaled, unrotated rectangle: X 2 and width 6 at position.X 100
            // gives 102, then 102 - 9 = 93.
            if (flip)
            {
                var originalStartPosX = -this.Rectangle.X;
                result.X += (originalStartPosX + (originalStartPosX - this.Rectangle.Width) + 1);
            }

            return result;
        }

        /// <summary>
        /// Must match Save's order; Enum.Parse throws if the stored name is not a HitboxType.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            var text = reader.ReadString();
            this.Type = (HitboxType)Enum.Parse(typeof(HitboxType), text);
            this.Rectangle = reader.ReadRectangle();
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(this.Type.ToString());
            writer.Write(this.Rectangle);
        }
    }
}
