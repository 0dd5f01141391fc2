/*
 * A plain value type holding a light's integer size and its position.
 */
using Microsoft.Xna.Framework;

namespace Chasm.Graphics
{
    public struct Light
    {
        public int Size;
        public Vector2 Position;
        public Light(int size, Vector2 position) 
        {
            Size = size;
            Position = position;
        }
    }
}
