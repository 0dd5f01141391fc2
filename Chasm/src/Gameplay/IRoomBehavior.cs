/*
 * Declares the contract for scripted behavior attached to a room. It also saves and loads binary
 * state through the inherited IBinarySaveLoad.
 */
namespace Chasm.Gameplay
{
    public interface IRoomBehavior : welsalor.common.Scripting.Interfaces.IBinarySaveLoad
    {
        void PreLoad(RoomInstance instance);
        void Intialize(RoomInstance instance);
        void Activate();
        void Deactivate();
        void Update(float elapsed);
        void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch);
        void DrawLightSources(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch);
        void DrawUI(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch);
        /// <summary>
        /// Read-only; each implementation reports whether enemies spawn.
        /// </summary>
        bool SpawnEnemies { get; }
    }
}
