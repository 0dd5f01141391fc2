/*
 * Stores the drawing settings for one region of a texture and builds a horizontally stretchable
 * box from such a region. Sprite holds the texture, source rectangle, tint, origin, position,
 * scale and flip effects. Its Draw overloads pass these to SpriteBatch.Draw, and each overload can
 * replace some of them with its own arguments. SpriteBox treats a Sprite's source rectangle as an
 * end cap. It draws the cap on the left, a mirrored copy on the right, and a one-pixel column of
 * it stretched across the gap between them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Discord.Graphics
{
    /// <summary>
    /// A drawable region of a texture with its own tint, pivot, scale and flip. Every Draw overload
    /// forwards to SpriteBatch.Draw with a layer depth of 0.
    /// </summary>
    public class Sprite
    {

        public Texture2D Texture;
        /// <summary>
        /// Pivot in source-rectangle pixels. It is the point placed at the draw position, and
        /// rotation and scaling happen around it.
        /// </summary>
        public Vector2 Origin;
        public Color Color;
        /// <summary>
        /// Region of Texture that is drawn. ScaledWidth, ScaledHeight and SpriteBox also read it.
        /// </summary>
        public Rectangle SourceRect;
        public Vector2 Position;
        /// <summary>
        /// Per-axis scale passed to the vector-scale Draw overloads. Only the uniform-scale
        /// overloads skip it.
        /// </summary>
        public Vector2 ScaleXY;
        /// <summary>
        /// Flip flags applied by every overload except the one that takes an explicit SpriteEffects
        /// argument.
        /// </summary>
        public SpriteEffects effects;

        #region ctors

        /// <summary>
        /// Uses the whole texture as the source rectangle, tints with white and places the sprite
        /// at the world origin.
        /// </summary>
        public Sprite(Texture2D texure)
            : this(texure, Color.White, new Rectangle(0, 0, texure.Width, texure.Height))
        {
            Position = Vector2.Zero;
        }

        public Sprite(Texture2D texure, Vector2 postion, Rectangle sourceRect)
            : this(texure, Color.White, sourceRect)
        {
            Position = postion;
        }

        public Sprite(Texture2D texure, Rectangle sourceRect)
            : this(texure, Color.White, sourceRect)
        {
        }

        /// <summary>
        /// The default origin is the centre of the source rectangle, found by integer division. For
        /// example, a 15x9 region gets origin (7, 4).
        /// </summary>
        public Sprite(Texture2D texure, Color color, Rectangle sourceRect)
            : this(texure, new Vector2(sourceRect.Width/2, sourceRect.Height/2), color, sourceRect)
        {
        }

        /// <summary>
        /// Every other constructor ends here. It starts the sprite at position zero with a scale of
        /// 1 on both axes.
        /// </summary>
        public Sprite(Texture2D texure, Vector2 origin, Color color, Rectangle sourceRect)
        {
            Position = Vector2.Zero;
            Origin = origin;
            SourceRect = sourceRect;
            Texture = texure;
            Scale = 1f;
            Color = color;
        }

        #endregion

        #region props

        /// <summary>
        /// Write-only. Assigning a value sets ScaleXY to that value on both axes, so assigning 2
        /// gives (2, 2).
        /// </summary>
        public float Scale
        {
            set { ScaleXY = new Vector2(value, value); }
        }

        /// <summary>
        /// Width after scaling. A 32-pixel-wide source at ScaleXY.X 1.5 gives 48.
        /// </summary>
        public float ScaledWidth
        {
            get { return SourceRect.Width*ScaleXY.X; }
        }

        public float ScaledHeight
        {
            get { return SourceRect.Height*ScaleXY.Y; }
        }

        #endregion

        #region methods
        /// <summary>
        /// The position argument is used for this call only; the Position field is not changed.
        /// </summary>
        public void Draw(SpriteBatch sb, Vector2 position)
        {
            sb.Draw(Texture, position, SourceRect, Color, 0, Origin, ScaleXY, effects, 0);
        }

        public void Draw(SpriteBatch sb)
        {
            sb.Draw(Texture, Position, SourceRect, Color, 0, Origin, ScaleXY, effects, 0);
        }

        /// <summary>
        /// The tint argument overrides the Color field for this call only.
        /// </summary>
        public void Draw(SpriteBatch sb, Color color)
        {
            sb.Draw(Texture, Position, SourceRect, color, 0, Origin, ScaleXY, effects, 0);
        }

        /// <summary>
        /// Rotation is in radians and turns the sprite around Origin.
        /// </summary>
        public void Draw(SpriteBatch sb, Vector2 position, Color color, float rotation)
        {
            sb.Draw(Texture, position, SourceRect, color, rotation, Origin, ScaleXY, effects, 0);
        }

        /// <summary>
        /// A uniform scale that replaces ScaleXY for this call.
        /// </summary>
        public void Draw(SpriteBatch sb, Vector2 position, Color color, float rotation, float scale)
        {
            sb.Draw(Texture, position, SourceRect, color, rotation, Origin, scale, effects, 0);
        }

        public void Draw(SpriteBatch sb, Vector2 position, Color color, float rotation, Vector2 scale)
        {
            sb.Draw(Texture, position, SourceRect, color, rotation, Origin, scale, effects, 0);
        }

        /// <summary>
        /// Draws a different region of the same texture without rotation. The stored Origin still
        /// applies, so it is measured within the new region.
        /// </summary>
        public void Draw(SpriteBatch sb, Vector2 position, Rectangle sourceRect, Color color, float scale)
        {
            sb.Draw(Texture, position, sourceRect, color, 0, Origin, scale, effects, 0);
        }

        /// <summary>
        /// Stretches the source region to fill the destination rectangle. The origin is zero, so
        /// the rectangle's top-left is the drawn corner, and ScaleXY and Origin are ignored.
        /// </summary>
        public void Draw(SpriteBatch sb, Rectangle Desination, Rectangle sourceRect, Color color)
        {
            sb.Draw(Texture, Desination, sourceRect, color, 0, Vector2.Zero, effects, 0);
        }

        /// <summary>
        /// Same as the destination-rectangle overload above, but the flip flags come from the
        /// argument instead of the effects field.
        /// </summary>
        public void Draw(SpriteBatch sb, Rectangle Desination, Rectangle sourceRect, Color color, SpriteEffects spriteEffects)
        {
            sb.Draw(Texture, Desination, sourceRect, color, 0, Vector2.Zero, spriteEffects, 0);
        }

        /// <summary>
        /// Ignores the Color and Origin fields: it tints with white and uses a zero origin, so the
        /// position is the top-left corner.
        /// </summary>
        public void Draw(SpriteBatch sb, Vector2 position, Rectangle sourceRect)
        {
            sb.Draw(Texture, position, sourceRect, Color.White, 0, Vector2.Zero, ScaleXY, effects, 0);
        }

        #endregion
    }

    /// <summary>
    /// Represenst a sprite cut into 3
    /// a Left side, a Right Side and a scalable mid-section.
    /// Useful for making scrollable containters of numerous widths.
    /// </summary>
    public class SpriteBox
    {
        /// <summary>
        /// Lays out three destination rectangles. The left cap is the source's size at TopLeft, the
        /// middle starts at the cap's right edge and is Width minus the cap width wide, and the
        /// right cap starts where the middle ends. Example: cap 16 wide, TopLeft.X 0, Width 100
        /// gives left 0-16, middle 16-100, right 100-116.
        /// </summary>
        public SpriteBox(Sprite sprite, Vector2 TopLeft, int Width)
        {
            _sprite = sprite;
            int boxWidth = Width - sprite.SourceRect.Width;
            _destinationLeft = new Rectangle((int) TopLeft.X, (int) TopLeft.Y, sprite.SourceRect.Width,
                sprite.SourceRect.Height);
            _destinationMid = new Rectangle(_destinationLeft.Right, _destinationLeft.Y,
                boxWidth, _destinationLeft.Height);
            // The middle piece samples a single pixel column, two pixels in from the cap's right
            // edge and as tall as the cap, and the destination rectangle stretches it.
            _sorceRectMid = new Rectangle(sprite.SourceRect.Right - 2, sprite.SourceRect.Top, 1,
                _destinationLeft.Height);

            // Copying the left rectangle keeps the right cap the same size as the left; only its
            // position changes.
            _destinationRight = _destinationLeft;
            _destinationRight.X = _destinationMid.Right;
            _destinationRight.Y = _destinationMid.Top;
            _sourceRect = sprite.SourceRect;
        }

        /// <summary>
        /// Recomputes the layout from the arguments on every call and overwrites the stored
        /// rectangles. A later parameterless Draw therefore reuses the most recent layout.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 TopLeft, int Width, Color color)
        {
            int boxWidth = Width - _sprite.SourceRect.Width;
            _destinationLeft = new Rectangle((int) TopLeft.X, (int) TopLeft.Y, _sprite.SourceRect.Width,
                _sprite.SourceRect.Height);
            _destinationMid = new Rectangle(_destinationLeft.Right, _destinationLeft.Y,
                boxWidth, _destinationLeft.Height);
            _sorceRectMid = new Rectangle(_sprite.SourceRect.Right - 2, _sprite.SourceRect.Top, 1,
                _destinationLeft.Height);

            _destinationRight = _destinationLeft;
            _destinationRight.X = _destinationMid.Right;
            _destinationRight.Y = _destinationMid.Top;

            _sprite.Draw(spriteBatch, _destinationLeft, _sourceRect, color);
            // The right cap reuses the left cap's pixels, mirrored horizontally, so the source
            // only needs to contain one end.
            _sprite.Draw(spriteBatch, _destinationRight, _sourceRect, color, SpriteEffects.FlipHorizontally);
            _sprite.Draw(spriteBatch, _destinationMid, _sorceRectMid, color);
        }

        /// <summary>
        /// Draws with the layout from the constructor or from the last parameterised Draw, tinted
        /// white.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            _sprite.Draw(spriteBatch, _destinationLeft, _sourceRect, Color.White);
            _sprite.Draw(spriteBatch, _destinationRight, _sourceRect, Color.White, SpriteEffects.FlipHorizontally);
            _sprite.Draw(spriteBatch, _destinationMid, _sorceRectMid, Color.White);
        }

        #region Fields

        private Sprite _sprite;

        private Rectangle _destinationMid;
        private Rectangle _destinationLeft;
        private Rectangle _destinationRight;
        private Rectangle _sorceRectMid;
        private Rectangle _sourceRect;

        #endregion
    }
}
