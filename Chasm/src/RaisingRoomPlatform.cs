/*
 * Generic prop in the Interactive category whose only change from its base is reporting itself as
 * non-collidable.
 */
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Graphics;

using Chasm.Graphics;
using Chasm.Gameplay;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    [Category("Interactive")]
    public class RaisingRoomPlatform : GenericProp
    {
        public override bool IsCollidable
        {
            get
            {
                return false;
            }
        }
    }
}
