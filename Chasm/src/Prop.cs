/*
 * An abstract base for world props. It holds a position, a Bounds rectangle that subclasses use
 * for overlap checks, and an IsUsable flag. Subclasses must supply Draw, while the other hooks
 * default to doing nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Chasm.Graphics;
using Chasm.Gameplay;

namespace Chasm
{
    public abstract class Prop
    {
        public Vector2 Position;
        public Rectangle Bounds;

        public bool IsUsable;

        public abstract void Draw(SpriteBatch sb);

        public virtual void Initialize(){}
        public virtual void Deactivate(){}
        public virtual void Reset(){}

        public virtual void Update(float elapsedTime){}
    }
}
