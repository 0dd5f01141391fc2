namespace Chasm.Graphics
{
    using System;
    using welsalor.common;
    using Chasm.Gameplay;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Plays one Animation2DInfo from a sprite atlas. It moves SourceRect from frame to frame and
    /// fires sounds, FrameChanged, ActionFrame and FinishEvent. Instances are pooled through
    /// Database, which is why Intialize clears the events.
    /// </summary>
    public class Animation2D : IAnimation
    {
        /// <summary>
        /// The event function that is called when a specific frame is set as the Info.ActionFrame value
        /// </summary>
        [JsonIgnore]
        public Action ActionFrame;
        /// <summary>
        /// The current frame that is being rendered to the screen
        /// </summary>
        public int CurrentFrame;
        [JsonIgnore]
        public float DelayedStart;
        /// <summary>
        /// Set to True when the animation has been disposed to the position pool. This is set in lieu of using the .Dispose() method so we dont have to deal with the null object exceptions as much.
        /// </summary>
        public bool Disposed;
        /// <summary>
        /// The local target elapsed time that will trim the ElapsedTime variable back to accomodate for longer and shorter frame times from the TimePerFrame target. 
        /// </summary>
        public float ElapsedTime;
        /// <summary>
        /// The total amount of time that this animation has been playing in the game clock.
        /// </summary>
        public float TotalElapsedTime;
        /// <summary>
        /// The event function that is called when the animation has stopped playing.
        /// </summary>
        [JsonIgnore]
        public System.Action FinishEvent;
        /// <summary>
        /// The event function that is called when a new frame is set. The int argument is the frame that has been set.
        /// </summary>
        public Action<int> FrameChanged;
        /// <summary>
        /// The animation info record that holds the original definition of this animation.
        /// </summary>
        public Animation2DInfo Info;
        /// <summary>
        /// A boolean determining if the current frame changed in the last game cycle.
        /// </summary>
        public bool IsNewFrame;
        public bool IsReverse;
        public float PlaybackSpeed;

        /// <summary>
        /// The position in the world to play any sounds from.
        /// </summary>
        [JsonIgnore]
        public Vector2 SoundPosition;

        /// <summary>
        /// The current source rect being used to draw the current frame. The X and Y values may be set outside the
        /// AtlasTexture (Info.AtlasTexture) bounds if the animation has multiple rows. The row that the source rect is 
        /// allowed to draw from is defined in the Animation2DInfo.FramesPerRow property. If this value is set to -1, then
        /// rows are not taken into account and the frames must stay within the AtlasTexture bounds
        /// </summary>
        public Rectangle SourceRect;

        /// <summary>
        /// The amount of X and Y pixels that this animation should be drawn after flipping.
        /// </summary>
        private Point flipOffset;

        public TrailConfig TrailConfig;

        public AnimationEffect AnimationEffect;

        public int GameFrames
        {
            get
            {
                // converts the TotalElapsedTime into a game frame count
                var exactFrames = this.TotalElapsedTime / 0.016666668f;
                return (int)Math.Round(exactFrames, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// The current time of this animation playback
        /// </summary>
        public float CurrentTime => this.ElapsedTime * (this.CurrentFrame + 1);

        /// <summary>
        /// Whether or not the animation has reached the final frame
        /// </summary>
        public bool IsFinished
        {
            get
            {
                // True only once playback has stopped on the end frame for its direction and the
                // clip does not loop. A looping clip ended by LoopMaxElapsed still reports false.
                if (!this.IsPlaying)
                {
                    if ((!this.IsReverse && this.CurrentFrame == this.Info.TotalFrames - 1)
                        || (this.IsReverse && this.CurrentFrame == 0))
                    {
                        return !this.Info.IsLoop;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The total amount of time that it takes this animation to complete the clip once
        /// </summary>
        public float TotalTime => this.Info.TimePerFrame * this.Info.TotalFrames;

        /// <summary>
        /// Determines if the animation should continue playing after it finishes
        /// </summary>
        public bool IsPlaying { get; set; }

        /// <summary>
        /// The atlas image the frames are cut from; frame 0 sits at its top-left corner.
        /// </summary>
        public welsalor.common.Graphics.AtlasTexture Texture => this.Info.AtlasTexture;

        public Animation2D() { }

        public Animation2D(Animation2DInfo info)
        {
            this.Info = info;

            // Initialize runs on the info the first time an animation is built from it.
            if (!info.Intialized)
            {
                info.Initialize();
            }

            this.AnimationEffect = AnimationEffect.None;
            this.ElapsedTime = 0.0f;
            this.PlaybackSpeed = 1.0f;
            this.CurrentFrame = 0;
            this.TotalElapsedTime = 0.00f;
            this.IsPlaying = false;
            this.IsNewFrame = false;
            this.IsReverse = false;
            this.SourceRect = new Rectangle(info.AtlasTexture.SrcRect.X, info.AtlasTexture.SrcRect.Y, info.FrameSize.X, info.FrameSize.Y);
            this.flipOffset = Point.Zero;
            this.DelayedStart = 0.0f;
            this.SoundPosition = Vector2.Zero;
        }

        [JsonIgnore]
        public static Animation2D Empty = new Animation2D();

        public void Play()
        {
            this.Play(false, null);
        }

        /// <summary>
        /// Shallow copy: the clone calls the same event handlers as the source until they are
        /// reassigned.
        /// </summary>
        public Animation2D Clone()
        {
            return (Animation2D)this.MemberwiseClone();
        }

        public Vector2 GetReference(Vector2 Position, string name, bool flip = false, float? rotate = null)
        {
            // With rotate, a flip mirrors Y instead of X and adds FlipOffset plus 4 pixels down
            // before rotating around zero. Without rotate, a flip only negates X.
            var v = this.Info.ReferencePoints[name];
            if (rotate.HasValue)
            {
                var rotation = Vector2.Zero;
                if (flip)
                {
                    v = new Vector2(v.X, v.Y * -1f) + this.Info.FlipOffset.ToVector2().Add(0, 4);
                }
                var rotatedVector = Utility.RotateVector2(v, rotation, rotate.Value);
                return Position + rotatedVector;
            }
            if (flip)
            {
                v = new Vector2(v.X = v.X * -1, v.Y);
            }
            return Position + v;
        }

        /// <summary>
        /// Hittest method. Position is the middle bottom position that the entity is standing on (fighters position in room/world).
        /// </summary>
        public HitResult HitTest(Vector2 position, Rectangle bounds, bool flip = false, float rotation = 0f, float scale = 1f)
        {
            // Boxes for the current frame are tested last to first, and the first overlap wins.
            // Overlap holds only that box's intersection. A frame with no entry in Hitboxes never
            // hits.
            var hitResult = new HitResult();

            if ((this.Info != null) && this.Info.Hitboxes.ContainsKey(this.CurrentFrame))
            {
                var current = new Rectangle();

                for (var i = this.Info.Hitboxes[this.CurrentFrame].Count - 1; i > -1; i--)
                {
                    current = this.Info.Hitboxes[this.CurrentFrame][i].GetTranslated(position, flip, rotation, this.Info.FlipOffset.X, scale);

                    var overlap = new Rectangle();

                    if (Utility.RectangleIntersect(bounds, current, out overlap))
                    {
                        hitResult.IsHit = true;
                        hitResult.Overlap = overlap;
                        return hitResult;
                    }
                }
            }
            return hitResult;
        }

        /// <summary>
        /// Set the animation up to be played a second time with a new speed and reset definition
        /// </summary>
        public void Intialize(Animation2DInfo info)
        {
            // Used to reuse pooled instances. Event delegates and SoundPosition are cleared so
            // handlers from a former owner do not fire. DelayedStart is left as it was, and Play
            // sets it again.
            this.Info = info;

            if (!info.Intialized)
            {
                info.Initialize();
            }
            this.AnimationEffect = AnimationEffect.None;
            this.ElapsedTime = 0.0f;
            this.TotalElapsedTime = 0.00f;
            this.PlaybackSpeed = 1.0f;
            this.CurrentFrame = 0;
            this.IsPlaying = false;
            this.IsNewFrame = false;
            this.IsReverse = false;
            this.SourceRect = new Rectangle(info.AtlasTexture.SrcRect.X, info.AtlasTexture.SrcRect.Y, info.FrameSize.X, info.FrameSize.Y);
            this.flipOffset = Point.Zero;
            this.SoundPosition = Vector2.Zero; // With the allowed use of animation pooling, these may carry over if not cleaned up.
            this.FrameChanged = null;
            this.ActionFrame = null;
            this.FinishEvent = null;
        }

        public void Play(bool reverse, Action finishedCallback = null)
        {
            // Reset must run before IsPlaying is set, since Reset stops playback.
            this.IsReverse = reverse;
            this.Reset();
            this.IsPlaying = true;
            this.IsNewFrame = true;

            var randomFrame = 0;
            if (this.Info.RandomFrameStart)
            {
                randomFrame = Utility.RandomBetween(0, this.Info.TotalFrames);
                this.SetFrame(randomFrame);
            }
            // Events for frame 0, or for the random start frame, fire at once. A sound keyed to
            // frame 0 therefore plays on the call rather than after the first frame time.
            this.HandleFrameEvents(randomFrame);

            this.DelayedStart = this.Info.DelayedStart;
            // The callback replaces any earlier one, and passing null clears it.
            this.FinishEvent = finishedCallback;
        }

        /// <summary>
        /// Starts at the given frame in the current IsReverse direction without firing that frame's
        /// events.
        /// </summary>
        public void Play(int frame)
        {
            this.Reset();
            this.CurrentFrame = frame;
            this.IsPlaying = true;
            this.IsNewFrame = true;

            this.ElapsedTime = 0f;
            this.DelayedStart = this.Info.DelayedStart;
            this.SetFrame(frame);
            this.TotalElapsedTime = 0f;
        }

        /// <summary>
        /// reset the animation to the first frame
        /// </summary>
        public void Reset()
        {
            this.TotalElapsedTime = 0.00f;
            this.ElapsedTime = 0.0f;
            this.CurrentFrame = this.IsReverse ? this.Info.TotalFrames - 1 : 0;
            this.IsPlaying = false;
            this.SetFrame(this.CurrentFrame);
        }

        public void SetFrame(int frame)
        {
            // Throws only when frame exceeds TotalFrames, so TotalFrames itself passes.
            if (frame > this.Info.TotalFrames)
            {
                throw new Exception();
            }

            // The X and Y positions for the incoming frame
            var frameX = frame * this.Info.FrameSize.X;
            if (this.Info.FramesPerRow > 0)
            {
                // Example: frame 7 with FramesPerRow 4, 32 by 32 frames, and an atlas at 0,0 that
                // is 128 wide gives row 1, Y 32, and X 224 - 128 = 96. X is right only when each
                // row is exactly SrcRect.Width wide.
                var row = frame == 0 ? 0 : frame / this.Info.FramesPerRow;

                // there are multiple rows on this atlas...
                this.SourceRect.Y = this.Info.AtlasTexture.SrcRect.Y + row * this.Info.FrameSize.Y;

                // Set the source X by taking the actual X position of the frame,
                // then remove the number of pixels that are present on lesser row indexes
                this.SourceRect.X = this.Info.AtlasTexture.SrcRect.X + (frameX - row * this.Info.AtlasTexture.SrcRect.Width);

                this.CurrentFrame = frame;
            }
            else
            {
                // single row atlas: frames run left to right within the AtlasTexture bounds
                this.SourceRect.X = this.Info.AtlasTexture.SrcRect.X + frameX;
                this.CurrentFrame = frame;
            }
        }

        /// <summary>
        /// Turn off the updating of this specific animation
        /// </summary>
        public void Stop()
        {
            this.IsPlaying = false;
        }

        /// <summary>
        /// Returns the draw position after flip offset and origin, and also overwrites flipOffset.
        /// </summary>
        public Vector2 TransformPosition(Vector2 position, bool flip)
        {
            if (flip)
            {
                this.flipOffset = this.Info.FlipOffset;
            }
            else
            {
                this.flipOffset = Point.Zero;
            }
            return new Vector2(position.X + this.flipOffset.X - this.Info.Origin.X, position.Y + this.flipOffset.Y - this.Info.Origin.Y);
        }

        /// <summary>
        /// Order is sound, then FrameChanged, then ActionFrame. Pitch is randomized only when the
        /// range is nonzero.
        /// </summary>
        private void HandleFrameEvents(int frame)
        {
            if (this.Info.Sounds.ContainsKey(frame))
            {
                var sound = this.Info.Sounds[frame];
                float pp;
                if (sound.PitchMin == sound.PitchMax)
                {
                    pp = sound.PitchMin;
                }
                else
                {
                    pp = Utility.RandomBetween(sound.PitchMin, sound.PitchMax);
                }
                // A zero SoundPosition means no position, so a sound placed exactly at the world
                // origin plays without positioning.
                if (this.SoundPosition != Vector2.Zero)
                {
                    SoundHelper.PlayPositional(sound.Name, this.SoundPosition, sound.Volume, pp, 400f);
                }
                else
                {
                    SoundHelper.Play(sound.Name, sound.Volume, pp);
                }
            }
            if (this.FrameChanged != null)
            {
                this.FrameChanged(frame);
            }
            if (this.Info.ActionFrame == frame && this.ActionFrame != null)
            {
                this.ActionFrame();
            }
        }

        /// <summary>
        /// Update the current playback progress of the animation
        /// </summary>
        public void Update(float elapsed)
        {
            if (this.IsPlaying)
            {
                // A disposed instance stops and parks CurrentFrame at TotalFrames, one past the
                // last frame, after breaking into an attached debugger.
                if (this.Disposed)
                {
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        System.Diagnostics.Debugger.Break();
                    }

                    this.IsPlaying = false;
                    this.CurrentFrame = this.Info.TotalFrames;
                    return;
                }
                // The update that finishes the countdown is spent entirely on it. Leftover time is
                // not carried into the first frame.
                if (this.DelayedStart > 0)
                {
                    this.DelayedStart -= elapsed;
                    return;
                }
                this.ElapsedTime += elapsed;
                this.IsNewFrame = false;
                this.TotalElapsedTime += elapsed;
                // PlaybackSpeed scales frame time, so larger is slower: 0.1 s per frame at speed 2
                // takes 0.2 s. At most one frame advances per call, and the remainder stays in
                // ElapsedTime.
                if (this.ElapsedTime >= this.Info.TimePerFrame * this.PlaybackSpeed)
                {
                    this.ElapsedTime -= this.Info.TimePerFrame * this.PlaybackSpeed;
                    if (this.IsReverse)
                    {
                        this.CurrentFrame--;
                    }
                    else
                    {
                        this.CurrentFrame++;
                    }
                    this.IsNewFrame = true;
                    // Events fire before the wrap check, so FrameChanged can receive TotalFrames
                    // or -1 at the end of a pass.
                    this.HandleFrameEvents(this.CurrentFrame);

                    if ((!this.IsReverse && this.CurrentFrame >= this.Info.TotalFrames)
                        || (this.IsReverse && this.CurrentFrame < 0))
                    {
                        // Each loop restart waits the info's DelayedStart again.
                        if (this.Info.IsLoop)
                        {
                            this.CurrentFrame = !this.IsReverse ? 0 : this.Info.TotalFrames - 1;
                            this.DelayedStart = this.Info.DelayedStart;
                        }
                        else
                        {
                            this.CurrentFrame = !this.IsReverse ? this.Info.TotalFrames - 1 : 0;
                            this.IsPlaying = false;
                            if (this.FinishEvent != null)
                            {
                                this.FinishEvent();
                            }
                        }
                    }

                    // A stopped animation keeps the SourceRect of the last frame it set.
                    if (this.IsPlaying)
                    {
                        this.SetFrame(this.CurrentFrame);
                    }
                }
                // LoopMaxElapsed caps a looping clip by total playing time. Time spent in
                // DelayedStart does not count.
                if (this.Info.IsLoop && this.Info.LoopMaxElapsed > 0f && this.TotalElapsedTime > this.Info.LoopMaxElapsed)
                {
                    this.CurrentFrame = !this.IsReverse ? this.Info.TotalFrames - 1 : 0;
                    this.IsPlaying = false;
                    if (this.FinishEvent != null)
                    {
                        this.FinishEvent();
                    }
                }
            }

            // Trail time advances even while stopped.
            if (this.AnimationEffect == AnimationEffect.Trail)
            {
                this.TrailConfig.ElapsedTime += elapsed;
            }
        }

        public void Draw(SpriteBatch sb, Vector2 position)
        {
            this.Draw(sb, position, false, 0f, Color.White);
        }

        public void Draw(SpriteBatch sb, Vector2 position, bool flip, float rotation = 0f)
        {
            this.Draw(sb, position, flip, rotation, Color.White, 1f);
        }

        public void Draw(SpriteBatch sb, Vector2 position, bool flip, float rotation, Color color)
        {
            this.Draw(sb, position, flip, rotation, color, 1f);
        }

        public void Draw(SpriteBatch sb, Vector2 position, SpriteEffects effects)
        {
            this.Draw(sb, position, effects, Vector2.Zero, 0f, Color.White);
        }

        public void Draw(SpriteBatch sb, Vector2 position, bool flip, float rotation, Color color, float scale)
        {
            if (this.Info != null)
            {
                var effects = SpriteEffects.None;
                if (flip)
                {
                    effects = SpriteEffects.FlipHorizontally;
                    this.flipOffset = this.Info.FlipOffset;
                }
                else
                {
                    this.flipOffset = Point.Zero;
                }

                this.Draw(
                    sb,
                    position,
                    effects,
                    this.flipOffset.ToVector2(),
                    rotation,
                    color,
                    scale);
            }
        }

        /// <summary>
        /// This overload has no Info or texture check and spawns no trail.
        /// </summary>
        public void Draw(SpriteBatch sb, Rectangle destRect, bool flip, Color color)
        {
            sb.Draw(this.Info.AtlasTexture.Wrap.Texture, destRect, this.SourceRect, color, 0, Vector2.Zero, flip ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 1f);
        }

        public void Draw(SpriteBatch sb, Vector2 position, Rectangle source, Vector2 origin, float rotation, Color color, float scale, SpriteEffects effects)
        {
            if (this.Info != null)
            {
                // A trail copy is spawned at most once per draw, and resetting to zero drops any
                // time beyond SpawnRate.
                if (this.AnimationEffect == AnimationEffect.Trail && this.TrailConfig.ElapsedTime > this.TrailConfig.SpawnRate)
                {
                    this.TrailConfig.ElapsedTime = 0f;

                    GlobalShare.World.TrailManager.AddTrail(
                        this.Info.AtlasTexture.Wrap.Texture,
                        position,
                        source,
                        rotation,
                        origin,
                        scale,
                        effects,
                        this.TrailConfig.FadeTime);
                }

                sb.Draw(this.Info.AtlasTexture.Wrap.Texture, position, source, color, rotation, origin, scale, effects, 1f);
            }
        }

        public void Draw(SpriteBatch sb, Vector2 position, SpriteEffects effects, Vector2 offset, float rotation, Color color, float scale = 1f)
        {
            // Nothing is drawn and no trail is spawned while the texture is not loaded.
            if (this.Info.AtlasTexture.Wrap == null || this.Info.AtlasTexture.Wrap.Texture == null)
            {
                return;
            }

            if (this.AnimationEffect == AnimationEffect.Trail && this.TrailConfig.ElapsedTime > this.TrailConfig.SpawnRate)
            {
                this.TrailConfig.ElapsedTime = 0f;

                GlobalShare.World.TrailManager.AddTrail(
                    this.Info.AtlasTexture.Wrap.Texture,
                    offset + position,
                    this.SourceRect,
                    rotation,
                    this.Info.Origin,
                    scale,
                    effects,
                    this.TrailConfig.FadeTime);
            }

            sb.Draw(
                this.Info.AtlasTexture.Wrap.Texture,
                offset + position,
                this.SourceRect,
                color,
                rotation,
                this.Info.Origin,
                scale,
                effects,
                1f);
        }

        /// <summary>
        /// Returns the instance to the Database pool rather than freeing anything. Disposed is not
        /// set here.
        /// </summary>
        public void Dispose()
        {
            Database.EnqueueAnimation(this);
        }
    }
}
