/*
 * Contract for any object exposing a read-write two-dimensional Position vector.
 */
using Microsoft.Xna.Framework;



namespace welsalor.common.Scripting
{
    public interface IPositional
    {
        Vector2 Position { get; set; }
    }
}
