using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace welsalor.common.Graphics.Brushes
{
    /// <summary>
    /// Draws simple shapes by stretching a one-pixel texture.
    /// </summary>
    public static class Brush
    {
        /// <summary>
        /// Draws a line of the given width from start to end, centred on the line.
        /// </summary>
        public static void DrawLine(Texture2D pixel, SpriteBatch sb, Vector2 start, Vector2 end, Color color, int width)
        {
            Vector2 delta = end - start;
            float angle = (float)Math.Atan2(delta.Y, delta.X);
            // The origin is the middle of the pixel's left edge, so the width spreads to both
            // sides of the line.
            sb.Draw(pixel, start, null, color, angle, new Vector2(0, 0.5f), new Vector2(delta.Length(), width), SpriteEffects.None, 0);
        }
    }
}
