/*
 * Foreground layer for a GardensValve. It draws nothing until SetParent links it to a valve and
 * enables drawing; after that, each Draw hands off to that valve's DrawForeground.
 */
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Graphics;

using Chasm.Graphics;
using Chasm.Gameplay;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Scripting.Attributes;

namespace Chasm
{
    [Category("Quest")]
    public class GardensValveFG : GenericProp
    {
        private GardensValve parent;

        public bool DrawEnabled;

        public void SetParent(GardensValve parent)
        {
            this.parent = parent;
            DrawEnabled = true;
        }

        public override void Draw(SpriteBatch sb)
        {
            if (DrawEnabled)
            {
                parent.DrawForeground(sb);
            }
        }
    }
}
