/*
 * Draws a dark, slightly see-through rectangle over the prop's collision box while the prop is
 * alive; it never collides.
 */
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Graphics;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    [Category("Special")]
    public class TavernBlackout : GenericProp
    {
        public override bool IsCollidable
        {
            get { return false; }
        }

        public override void Draw(SpriteBatch sb)
        {
            if (IsAlive)
            {
                // Multiplying by 0.9 scales every channel, alpha included, so the fill is slightly
                // translucent.
                sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)Position.X + CollisionBox.X, (int)Position.Y + CollisionBox.Y, 
                    CollisionBox.Width, CollisionBox.Height), new Color(21, 19, 28) * 0.9f);
            }
        }
    }
}
