using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace welsalor.common.Graphics
{
    /// <summary>
    /// One image inside a texture atlas: the shared page texture and the source rectangle on it.
    /// </summary>
    public class AtlasTexture
    {
        public TextureWrap Wrap;

        public Rectangle SrcRect;

        public AtlasTexture(TextureWrap wrap, Rectangle srcRect)
        {
            Wrap = wrap;
            SrcRect = srcRect;
        }

        /// <summary>
        /// Draws the image unscaled with its top-left corner at position.
        /// </summary>
        public void Draw(SpriteBatch sb, Vector2 position, Color color)
        {
            sb.Draw(Wrap.Texture, position, SrcRect, color);
        }
    }
}
