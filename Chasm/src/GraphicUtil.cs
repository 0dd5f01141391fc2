using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Discord;
using Discord.Graphics;

namespace Chasm
{
    /// <summary>
    /// Colour and drawing helpers that work from the graphics device's current blend state.
    /// </summary>
    public static class GraphicUtil
    {
        /// <summary>
        /// retrieve a version of the color c that has been adjusted by Alpha amount
        /// </summary>
        /// <param name="c">Color to get alpha version of</param>
        /// <param name="Alpha">A value between 0 and 1 representing how "visible" the color is</param>
        /// <returns></returns>
        public static Color GetAlpha(Color c, float Alpha)
        {
            // Full transparency always returns transparent black, whatever the input colour.
            if (Alpha == 0)
                return new Color(0, 0, 0, 0);
            if (GlobalShare.GraphicsDevice.BlendState == BlendState.AlphaBlend)
            {
                // Under alpha blending the colour has to be premultiplied, so the RGB channels are
                // scaled and the input alpha is discarded; 0.5 turns (200,100,0) into
                // (100,50,0,128).
                Color color = new Color((int)c.R, (int)c.G, (int)c.B) * Alpha;
                return color;
            }
            else
            {
                // Non-premultiplied states take the straight alpha byte; 0.5 gives 127 after
                // truncation.
                byte Alpha255 = (byte)(Alpha / 1f * 255);
                c.A = Alpha255;
                return c;
            }
        }
        
        /// <summary>
        /// retrieve a version of the color c that has been adjusted by Alpha amount
        /// </summary>
        /// <param name="c">Color to get alpha version of</param>
        /// <param name="Alpha">A value between 0 and 255 representing how "visible" the color is</param>
        /// <returns></returns>
        public static Color GetAlpha(Color c, byte Alpha)
        {
            if (Alpha == 0)
                return new Color(0, 0, 0, 0);
            
            if (GlobalShare.GraphicsDevice.BlendState == BlendState.AlphaBlend)
            {
                // The byte is turned into a fraction first, so 255 keeps the colour unchanged and
                // 128 roughly halves it.
                Color color = new Color((int)c.R, (int)c.G, (int)c.B) * ((float)Alpha / 255f);
                return color;
            }
            else
            {
                c.A = Alpha;

                return c;
            }
        }

        public static Color GetAlpha(Color c, int Alpha)
        {
            if (Alpha == 0)
                return new Color(0, 0, 0, 0);
            
            if (GlobalShare.GraphicsDevice.BlendState == BlendState.AlphaBlend)
            {
                Color color = new Color((int)c.R, (int)c.G, (int)c.B) * ((float)Alpha / 255f);
                return color;
            }
            else
            {
                // The cast keeps only the low byte, so values outside 0 to 255 wrap instead of
                // clamping.
                c.A = (byte)Alpha;

                return c;
            }
        }
        
        public static void DrawRectangle(SpriteBatch spriteBatch, Rectangle rect, Color c)
        {
            // Stretches the one-pixel white texture over the rectangle, tinted by c.
            spriteBatch.Draw(GlobalShare.WhitePixel, rect, null, c);
        }

        public static void Load(GraphicsDevice gd)
        {
        }

        public static CircleBrush CircleBrush5 = new CircleBrush(5, Color.White, Color.Black);
        public static CircleBrush CircleBrush10 = new CircleBrush(10, Color.White, Color.Black);
        public static LineBrush LineBrush1 = new LineBrush(1, Color.White);
        /// <summary>
        /// This brush is six pixels wide, despite the number in its name.
        /// </summary>
        public static LineBrush LineBrush2 = new LineBrush(6, Color.White);
        
        public static RectangleDrawer RectangleDrawer;
    }
}
