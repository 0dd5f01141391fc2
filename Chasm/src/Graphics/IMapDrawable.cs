/*
 * Declares an object that draws itself onto the map at a given position.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Chasm.Graphics
{
    public interface IMapDrawable
    {
        void DrawMap( SpriteBatch sb, Vector2 pos );
    }
}
