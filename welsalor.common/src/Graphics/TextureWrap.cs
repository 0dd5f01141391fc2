using Microsoft.Xna.Framework.Graphics;

namespace welsalor.common.Graphics
{
    /// <summary>
    /// Holds an atlas page's texture. Every AtlasTexture cut from the page shares one wrap, so
    /// replacing Texture here changes them all.
    /// </summary>
    public class TextureWrap
    {
        public Texture2D Texture;

        public TextureWrap(Texture2D texture)
        {
            Texture = texture;
        }
    }
}
