/*
 * Plays an animation whose frames lie in one row of a texture, advancing at most one frame per
 * Update and drawing the current frame. Play must precede Update for frames to advance. Clone
 * gives a copy with the same layout but fresh playback state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Chasm.Graphics
{
    public class SpriteAnimation
    {
        public bool IsFinished
        {
            get
            {
                // This is true only after a non-looping run ends, because Update then leaves
                // CurrentFrame at TotalFrames, one past the last frame.
                return !IsPlaying && CurrentFrame == TotalFrames && !IsLoop;
            }
        }

        public Texture2D Texture;

        public int TotalFrames;
        public int FPS;
        public bool IsLoop;
        public bool IsPlaying;
        public int CurrentFrame;
        public Point FrameSize;
        public bool IsNewFrame;
        public float Speed;

        public float Elapsed; // current time elapsed since last frame
        private float timePerFrame; // calculated fps per frame
        private Rectangle sourceRect; // rect of current animation frame

        public Vector2 Origin;
        public Point Offset;

        public SpriteAnimation(Texture2D texture, Point frameSize, int totalFrames, int fps, bool loop, Vector2 origin, Point offset)
        {
            Texture = texture;
            FrameSize = frameSize;
            TotalFrames = totalFrames;
            FPS = fps;
            IsLoop = loop;
            Origin = origin;
            Offset = offset;

            sourceRect = new Rectangle(0, 0, FrameSize.X, FrameSize.Y);
            // An fps of 0 makes this infinity, so frames never advance.
            timePerFrame = 1f / fps;
        }

        public void Play() { Play(1f); }

        public void Play(float speed)
        {
            Reset();
            IsPlaying = true;
            // Marks the first frame as new, so callers react to it like any later frame.
            IsNewFrame = true;
            Speed = speed;
        }

        public void Reset()
        {
            Elapsed = 0f;
            CurrentFrame = 0;
            IsPlaying = false;
            sourceRect.X = 0;
            sourceRect.Y = 0;
        }

        /// <summary>
        /// Copies playback progress from another animation while keeping this one's texture. The
        /// frame index is used as it is, so both must share the same frame layout.
        /// </summary>
        public void SkipToRefAnimationTime(SpriteAnimation refAnimation)
        {
            CurrentFrame = refAnimation.CurrentFrame;
            Elapsed = refAnimation.Elapsed;
            sourceRect.X = CurrentFrame * FrameSize.X;
            IsNewFrame = refAnimation.IsNewFrame;
        }

        public void Update(float elapsedTime)
        {
            if (IsPlaying)
            {
                Elapsed += elapsedTime;
                IsNewFrame = false;

                
                // Speed multiplies the time per frame, so larger values play slower: at 10 fps and
                // Speed 2 each frame lasts 0.2 s. Leftover time is dropped when Elapsed resets.
                if (Elapsed >= (timePerFrame * (Speed + 0)) )
                {
                    Elapsed = 0;
                    CurrentFrame++;
                    IsNewFrame = true;
                    

                    if (CurrentFrame >= TotalFrames)
                    {
                        if (IsLoop) CurrentFrame = 0;
                        else IsPlaying = false;
                    }

                    // This is skipped once a non-looping run stops, so the last frame stays drawn
                    // instead of a region past the end.
                    if(IsPlaying) sourceRect.X = CurrentFrame * FrameSize.X;
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position, bool flip, float rotation, Color color)
        {
            
            // The X offset is mirrored when flipped so it stays on the same side of the sprite.
            int flipOffet = (flip) ? -Offset.X : Offset.X;

            
            spriteBatch.Draw(
                Texture, 
                new Vector2(position.X + flipOffet, position.Y + Offset.Y), 
                sourceRect, 
                color, 
                rotation,
                Origin,
                1f,
                (flip) ? SpriteEffects.FlipHorizontally : SpriteEffects.None,
                1f);
        }

        internal SpriteAnimation Clone()
        {
            return new SpriteAnimation(Texture, FrameSize, TotalFrames, FPS, IsLoop, Origin, Offset);
        }
    }
}
