/*
 * Provides SpriteBatch drawing helpers: color pulses driven by game time, alpha application whose
 * result depends on the graphics device's current blend state, a one-pixel texture factory, and
 * rectangles, dotted lines and arrows. Every shape is drawn as GlobalShare.WhitePixel tinted and
 * placed into destination rectangles, so a shape's size comes from those rectangles.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


#endregion



namespace Chasm.Util
{
	public static class GraphicUtil
	{
	    /// <summary>
	    /// The blend factor is |sin(seconds × intensity)|, which runs from a to b and back every π
	    /// / intensity seconds: about 0.63 seconds at the default of 5.
	    /// </summary>
	    public static Color ColorPulse(Color a, Color b, float intensity = 5f)
	    {
            float lerp = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * intensity));
            return Color.Lerp(a, b, lerp);
	    }

        /// <summary>
        /// Alpha 0 returns transparent black. The blend state is compared by reference with the
        /// shared AlphaBlend instance, and that branch rebuilds c as opaque before scaling all four
        /// channels, so c's own alpha is ignored: at 0.5 every channel roughly halves. The other
        /// branch keeps the RGB values and sets only A, so 0.5 becomes (byte)127.5 = 127.
        /// </summary>
        public static Color GetAlpha(Color c, float Alpha)
        {
            if (Alpha == 0) return new Color(0, 0, 0, 0);
            if (GlobalShare.GraphicsDevice.BlendState == BlendState.AlphaBlend)
            {
                Color result = new Color((int)c.R, (int)c.G, (int)c.B) * Alpha;
                return result;
            }
            else
            {
                byte n = (byte)(Alpha / 1f * 255);
                c.A = n;
                return c;
            }
        }

        /// <summary>
        /// Creates a 1×1 texture holding the single color c; the caller owns the texture.
        /// </summary>
        public static Texture2D GeneratePixel(GraphicsDevice device, Color c)
        {
            var newTexture = new Texture2D(device, 1, 1);
            newTexture.SetData(new[] { c });
            return newTexture;
        }

        /// <summary>
        /// Follows the same rules as the float overload, with a scale of Alpha / 255, so 128 gives
        /// about 0.502.
        /// </summary>
        public static Color GetAlpha(Color c, byte Alpha)
        {
            if (Alpha == 0) return new Color(0, 0, 0, 0);
            if (GlobalShare.GraphicsDevice.BlendState == BlendState.AlphaBlend)
            {
                Color result = new Color((int)c.R, (int)c.G, (int)c.B) * ((float)Alpha / 255.0f);
                return result;
            }
            else
            {
                c.A = Alpha;
                return c;
            }
        }

        /// <summary>
        /// In the non-AlphaBlend path, the byte cast keeps the low 8 bits, so 300 becomes 44.
        /// </summary>
        public static Color GetAlpha(Color c, int Alpha)
        {
            if (Alpha == 0) return new Color(0, 0, 0, 0);
            if (GlobalShare.GraphicsDevice.BlendState == BlendState.AlphaBlend)
            {
                Color result = new Color((int)c.R, (int)c.G, (int)c.B) * ((float)Alpha / 255.0f);
                return result;
            }
            else
            {
                c.A = (byte)Alpha;
                return c;
            }
        }

	    /// <summary>
	    /// Offset shifts the phase before the multiply, and the result stays between 0 and 1,
	    /// repeating every π / multiplier units of ChasmGame.ElapsedTime.
	    /// </summary>
	    public static float GetPulse(float multiplier = 4.0f, float offset = 0f)
	    {
	        var pulse = (float)(Math.Abs(Math.Sin((ChasmGame.ElapsedTime +offset) * multiplier)));
	        return pulse;
	    }

	    public static void Load(GraphicsDevice gd)
		{

		}

	    /// <summary>
	    /// The direction is scaled to a step of length space, and the dot count is floor(length /
	    /// space): a line of length 10 with space 3 gives dots at 0, 3 and 6 from start. When start
	    /// equals end, the count is 0, so the undefined normalized vector is never drawn.
	    /// </summary>
	    public static void DrawDotLine(SpriteBatch sb, Vector2 start, Vector2 end, float space, Color color)
	    {
            var distance = end - start;
	        distance.Normalize();
	        distance = distance*space;

	        var dots = (int)(Vector2.Distance(start, end)/space);
	        for (int d = 0; d < dots; d++)
	        {
	            sb.Draw(GlobalShare.WhitePixel, start, color);
	            start += distance;
	        }
                       
	    }

		/// <summary>
		/// For rect (0,0,10,10), the fill covers (1,1,8,9), the top edge is row 0, the bottom edge
		/// is row 10 (one below the rect's last row), and the sides are columns 0 and 9 across rows
		/// 1–9. The four corner pixels stay undrawn.
		/// </summary>
		public static void DrawBlueRectangle(SpriteBatch spriteBatch, Rectangle rect)
		{
			spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(rect.X + 1, rect.Y  + 1, rect.Width - 2, rect.Height - 1), ColorPalette.UIBlueOutlines);
			spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(rect.X + 1, rect.Y, rect.Width - 2, 1), ColorPalette.UILightBlueText);
			spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(rect.X + 1, rect.Y + rect.Height, rect.Width - 2, 1), ColorPalette.UILightBlueText);
			spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(rect.X, rect.Y + 1, 1, rect.Height - 1), ColorPalette.UILightBlueText);
			spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(rect.X + rect.Width - 1, rect.Y + 1, 1, rect.Height - 1), ColorPalette.UILightBlueText);
		}

        /// <summary>
        /// Uses the same geometry as DrawBlueRectangle, with caller-chosen border and fill colors.
        /// </summary>
        public static void DrawPixelRectangle(SpriteBatch spriteBatch, Rectangle rect, Color border, Color Back)
		{
            spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(rect.X + 1, rect.Y + 1, rect.Width - 2, rect.Height - 1), Back);
            spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(rect.X + 1, rect.Y, rect.Width - 2, 1), border);
            spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(rect.X + 1, rect.Y + rect.Height, rect.Width - 2, 1), border);
            spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(rect.X, rect.Y + 1, 1, rect.Height - 1), border);
            spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(rect.X + rect.Width - 1, rect.Y + 1, 1, rect.Height - 1), border);
		}


	    public static void DrawRectangle(SpriteBatch spriteBatch, Rectangle rect, Color c)
	    {
            spriteBatch.Draw(GlobalShare.WhitePixel, rect, c);
	    }


        /// <summary>
        /// Left and Right draw five rows, y+2 to y+6, with widths 1, 2, 3, 2, 1: Right has its flat
        /// side at x+2 and its tip at x+4, and Left mirrors this with its tip at x−4. Up and Down
        /// draw rows of widths 1, 3, 5 and 7 centered on x+5, with the tip at y+4 for Up and y+7
        /// for Down. Other values throw.
        /// </summary>
        public static void DrawArrow(SpriteBatch sb, Vector2 pos, Color c, Direction direction)
        {
            var x = (int)pos.X;
            var y = (int)pos.Y;

            switch (direction)
            {
                case Direction.Right:
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(x + 2, y + 2, 1, 1), c);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(x + 2, y + 3, 2, 1), c);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(x + 2, y + 4, 3, 1), c);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(x + 2, y + 5, 2, 1), c);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(x + 2, y + 6, 1, 1), c);
                    break;
                case Direction.Left:
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(x - 2, y + 2, 1, 1), c);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(x - 3, y + 3, 2, 1), c);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(x - 4, y + 4, 3, 1), c);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(x - 3, y + 5, 2, 1), c);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(x - 2, y + 6, 1, 1), c);
                    break;
                case Direction.Up: 
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(x + 5, y + 4, 1, 1), c);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(x + 4, y + 5, 3, 1), c);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(x + 3, y + 6, 5, 1), c);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(x + 2, y + 7, 7, 1), c);
                    break;
                case Direction.Down:
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(x + 5, y + 7, 1, 1), c);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(x + 4, y + 6, 3, 1), c);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(x + 3, y + 5, 5, 1), c);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(x + 2, y + 4, 7, 1), c);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("direction");
            }
        }
    }
}
