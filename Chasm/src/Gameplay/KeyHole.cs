/*
 * Declares a prop type that adds nothing beyond GenericProp's own behavior.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;

namespace Chasm.Gameplay
{
    public class KeyHole : GenericProp
    {
    }
}
