/*
 * Declares the contracts for playable animations, drawable items, global effects and layer
 * effects. Each is driven by an Update that takes elapsed time and a Draw that takes a
 * SpriteBatch.
 */
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Chasm.Graphics
{
    public interface IAnimation
    {
        bool IsPlaying { get; }
        void Play();
        void Update(float elapsed);
        void Draw(SpriteBatch sb, Vector2 position);
        void Draw(SpriteBatch sb, Vector2 position, bool flip, float rotation, Color color);
    }

    public interface IDrawableItem
    {
        void Draw(SpriteBatch spriteBatch);
    }

    public interface IGlobalEffect
    {
        /// <summary>
        /// Unlike IAnimation.Update, this returns a bool to its caller.
        /// </summary>
        bool Update(float elapsed);
        void Draw(SpriteBatch spriteBatch);
    }

    public interface ILayerEffect
    {
        Rectangle Bounds { get; set; }
        Vector2 Position { get; set; }
        Vector2 Offset { get; set; }
        /// <summary>
        /// Read-only capability flags, alongside the settable Position and Bounds.
        /// </summary>
        bool IsPositionable { get; }
        bool IsSizeable { get; }
        /// <summary>
        /// Receives the owning Layer. Save and Load use a BinaryWriter and BinaryReader, so an
        /// implementation must read its fields in the order it writes them.
        /// </summary>
        void Initialize(Layer parent);
        void Reset();
        void Save(BinaryWriter writer);
        void Update(float elapsed);
        void Draw(SpriteBatch spriteBatch);
        void Load(BinaryReader reader);
    }
}
