/*
 * Draws fading afterimages of sprites. AddTrail takes a pooled TrailDefinition and records the
 * draw parameters. Update ages each trail, keeping it while its ElapsedTime is within FadeTime and
 * recycling it after that. Draw renders each remaining trail with a white tint that falls from 0.6
 * toward 0 as it ages. Freeze pauses every trail, and Reset recycles them all.
 */
namespace Chasm.Graphics {
    using welsalor.common;
    using welsalor.common.Lists;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class TrailManager {
        private SwapListQue<TrailDefinition> TrailDefinitions = new SwapListQue<TrailDefinition>();

        /// <summary>
        /// Sends every trail back to the pool, then clears both halves of the swap list so none
        /// stays current.
        /// </summary>
        public void Reset() {
            for (int i = 0; i < TrailDefinitions.Count; i++) {
                var define = TrailDefinitions[i];
                TrailDefinitions.AddtoQue(define);
            }
            TrailDefinitions.List1.Clear();
            TrailDefinitions.List2.Clear();
        }

        public void Update(float elapsedTime, bool freeze) {
            for (int i = 0; i < TrailDefinitions.Count; i++) {
                var define = TrailDefinitions[i];
                if (freeze) {
                    TrailDefinitions.AddSwapList(define);
                    continue;
                }
                define.ElapsedTime += elapsedTime;
                // The less-than-or-equal keeps a trail through the frame where ElapsedTime equals
                // FadeTime, when its tint has reached zero.
                if (define.ElapsedTime <= define.FadeTime) {
                    TrailDefinitions.AddSwapList(define);
                }
                else {
                    TrailDefinitions.AddtoQue(define);
                }
            }
            // Makes the kept trails current for the next Update and Draw.
            TrailDefinitions.Swap();
        }

        public void Draw(SpriteBatch sb) {
            for (var i = 0; i < TrailDefinitions.Count; i++) {
                var define = TrailDefinitions[i];
                sb.Draw(define.Texture,
                    define.Position,
                    define.Source,
                    Color.White * ((1f - define.ElapsedTime / define.FadeTime) * .6f),
                    define.Rotation,
                    define.Origin,
                    define.Scale,
                    define.Effect,
                    1f);
            }
        }

        public void AddTrail(Animation2D animation, bool flip, Vector2 position, float fadeTime) {
            var flipOffset = Vector2.Zero;
            var effect = SpriteEffects.None;
            // A flipped trail is mirrored horizontally and moved by the animation's FlipOffset, so
            // it lines up with the flipped sprite.
            if (flip) {
                effect = SpriteEffects.FlipHorizontally;
                flipOffset = animation.Info.FlipOffset.ToVector2();
            }
            // Uses the current frame's source rectangle with no rotation and a scale of 1.
            AddTrail(animation.Info.AtlasTexture.Wrap.Texture, flipOffset + position,
                animation.SourceRect,
                0, animation.Info.Origin, 1, effect, fadeTime);
        }

        public void AddTrail(Texture2D texture, Vector2 position, Rectangle source, float rotation,
            Vector2 origin, float scale, SpriteEffects effect, float fadeTime) {
            // The pooled instance is a class, so these assignments fill it in place and no fields
            // keep stale values.
            var newTrail = TrailDefinitions.GetItem();
            newTrail.Texture = texture;
            newTrail.ElapsedTime = 0;
            newTrail.FadeTime = fadeTime;
            newTrail.Position = position;
            newTrail.Source = source;
            newTrail.Rotation = rotation;
            newTrail.Origin = origin;
            newTrail.Scale = scale;
            newTrail.Effect = effect;
        }
    }

    /// <summary>
    /// Draw parameters and fade timing of one afterimage; instances are reused through the pool.
    /// </summary>
    public class TrailDefinition {
        public Texture2D Texture;
        public Vector2 Position;
        public Rectangle Source;
        public float Rotation;
        public float Scale;
        public SpriteEffects Effect;
        public Vector2 Origin;

        public float FadeTime;
        public float ElapsedTime;
    }
}
