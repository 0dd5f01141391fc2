/*
 * Draws a prop only outside the normal pass: Draw renders nothing, so the sprite appears only when
 * a caller invokes DrawLightSource. That method draws the atlas frame at the prop's truncated
 * position, using its rotation, its origin and both flip settings.
 */
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay.Props;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    public class LightSourceProp : GenericProp
    {
        public virtual void DrawLightSource(SpriteBatch sb)
        {
            // Starts as SpriteEffects.None, and each enabled flip flag is OR-ed in.
            SpriteEffects flip = new SpriteEffects();
            if (FlipTexture)
                flip |= SpriteEffects.FlipHorizontally;
            if (FlipTextureVertically)
                flip |= SpriteEffects.FlipVertically;

            if (this.AtlasKey != null)
                sb.Draw(AtlasTexture.Texture, new Vector2((int)Position.X, (int)Position.Y), SourceRect, Color.White, Rotation, Origin, 1f, flip, 1f);
        }

        public override void Draw(SpriteBatch sb)
        {
            
        }
    }
}
