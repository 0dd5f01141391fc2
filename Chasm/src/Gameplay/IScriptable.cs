/*
 * Declares an object with a settable integer Id and a read-only Name.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    public interface IScriptable
    {
        int Id { get; set; }
        string Name { get; }
    }
}
