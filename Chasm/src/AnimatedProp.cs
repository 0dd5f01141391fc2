/*
 * Runs a pooled animation looked up by key, in place of the texture-atlas region the base prop
 * draws. Load reads its three fields before the base fields, and Loaded later builds the animation
 * from AnimationKey, starts it when PlayOnStart is set and, if RandomStart is set, jumps to a
 * random frame. Border queries use the animation's origin and frame size once it exists, and
 * otherwise fall back to zero or the collision box. Script calls drive playback after loading.
 */
namespace Chasm
{
    using System.IO;
    using welsalor.common;
    using welsalor.common.Scripting.Attributes;
    using Chasm.Gameplay;
    using Chasm.Graphics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class AnimatedProp : GenericProp
    {
        /// <summary>
        /// Stays null until InitializeAnimation gets a non-blank key, and Initialize clears it when
        /// the key is not registered.
        /// </summary>
        [JsonIgnore]
        private Animation2D _animation;

        [AllowEdit(ParameterType.Animation)]
        public virtual string AnimationKey { get; set; }

        [AllowEdit]
        public virtual bool PlayOnStart { get; set; }

        [AllowEdit]
        public virtual bool RandomStart { get; set; }

        /// <summary>
        /// Overridden to return null, so the base Save writes its "null" marker and the atlas path
        /// in the base class never applies.
        /// </summary>
        public override string AtlasKey => null;

        /// <summary>
        /// All three checks must pass: a key, a registered animation and a built instance;
        /// otherwise no offset is applied.
        /// </summary>
        public override Vector2 BorderOffset
        {
            get
            {
                if (AnimationKey != null && Database.Animations.ContainsKey(AnimationKey) && _animation != null)
                {
                    var chasmAnimationInfo = _animation.Info;
                    var origin = chasmAnimationInfo.Origin;
                    return origin;
                }
                return Vector2.Zero;
            }
        }

        /// <summary>
        /// The border is relative to Position and shifted back by the origin so it covers the drawn
        /// frame, e.g. origin (16,32) and frame size 32x32 give (-16,-32,32,32).
        /// </summary>
        public override Rectangle GetBorder
        {
            get
            {
                if (AnimationKey != null && Database.Animations.ContainsKey(AnimationKey) && _animation != null)
                {
                    var chasmAnimationInfo = _animation.Info;
                    var origin = chasmAnimationInfo.Origin;
                    var frameSize = chasmAnimationInfo.FrameSize;
                    return new Rectangle((int)-origin.X, (int)-origin.Y, frameSize.X, frameSize.Y);
                }
                return CollisionBox;
            }
        }

        [AllowEdit(false)]
        public override bool IsCollidable
        {
            get => base.IsCollidable;
            set => base.IsCollidable = value;
        }

        [JsonIgnore]
        public Animation2D Animation
        {
            get => _animation;
            set => _animation = value;
        }

        /// <summary>
        /// Unlike the base version, this does no atlas lookup and no one-way trimming; Intialized
        /// only reports whether the key is registered, and the animation itself is created later by
        /// InitializeAnimation.
        /// </summary>
        public override void Initialize()
        {
            Intialized = false;
            TriggerEnabled = true;
            Bounds = new Rectangle((int)(CollisionBox.X + Position.X), (int)(CollisionBox.Y + Position.Y),
                CollisionBox.Width, CollisionBox.Height);
            if (string.IsNullOrEmpty(AnimationKey) || !Database.Animations.ContainsKey(AnimationKey))
            {
                Intialized = false;
                Animation = null;
            }
            else
            {
                Intialized = true;
            }
        }

        /// <summary>
        /// A blank key leaves the prop without an animation, and Update and Draw then skip it.
        /// </summary>
        public virtual void InitializeAnimation(string key, bool play)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                _animation = null;
                return;
            }
            _animation = Database.GetAnimationPooled(key, false);
            if (play)
            {
                _animation.Play();
            }
            if (RandomStart)
            {
                _animation.SetFrame(Utility.RandomBetween(0, _animation.Info.TotalFrames));
            }
        }

        /// <summary>
        /// Must mirror Save: these fields come first, then the base fields.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            AnimationKey = reader.ReadString();
            PlayOnStart = reader.ReadBoolean();
            RandomStart = reader.ReadBoolean();
            base.Load(reader);
        }

        public override void Loaded()
        {
            // Base first, so OnLoaded handlers run before the animation is built.
            base.Loaded();
            InitializeAnimation(AnimationKey, PlayOnStart);
        }

        public override void Save(BinaryWriter writer)
        {
            writer.Write(AnimationKey.NullCheck());
            writer.Write(PlayOnStart);
            writer.Write(RandomStart);
            base.Save(writer);
        }

        [ScriptMethod]
        public void Play()
        {
            _animation.Play();
        }

        public void PlaybackSpeed(float frame)
        {
            _animation.PlaybackSpeed = frame;
        }

        /// <summary>
        /// Carries PlayWait's state from one poll to the next.
        /// </summary>
        private bool _isPlaying;

        [ScriptMethod]
        public bool PlayWait()
        {
            if (!_isPlaying)
            {
                _isPlaying = true;
                _animation.Play();
                return false;
            }
            if (_animation.IsFinished)
            {
                _isPlaying = false;
                return true;
            }
            return false;
        }

        public override bool Hit(object sender, DamageType type, int MAT)
        {
            return base.Hit(sender, type, MAT);
        }

        /// <summary>
        /// Rewinds to the first frame before the base reset.
        /// </summary>
        public override void Reset()
        {
            if (_animation != null)
            {
                _animation.SetFrame(0);
            }
            base.Reset();
        }

        [ScriptMethod]
        public void SetFrame(int frame)
        {
            if (_animation != null)
            {
                _animation.SetFrame(frame);
            }
        }

        [ScriptMethod]
        public void Stop()
        {
            _animation.Stop();
        }

        public override void Update(float elapsedTime)
        {
            if (!IsAlive)
            {
                return;
            }
            // Animation2D.Empty is treated like a missing animation and is not advanced.
            if (_animation != null && !_animation.Equals(Animation2D.Empty))
            {
                _animation.Update(elapsedTime);
            }
            if (IsScripted || CanActivate || TriggerEnabled)
            {
                CheckCollisions(elapsedTime);
            }
        }

        /// <summary>
        /// Position is rounded to whole pixels. Without an animation, a grey outline of Bounds is
        /// drawn even outside debug mode.
        /// </summary>
        public override void Draw(SpriteBatch sb)
        {
            if (!IsAlive)
            {
                return;
            }
            if (_animation != null && !_animation.Equals(Animation2D.Empty))
            {
                _animation.Draw(sb, Vector2.Round(Position), FlipTexture, Rotation, Color.White);
                if (GlobalShare.Debug)
                {
                    sb.Draw(GlobalShare.WhitePixel, Bounds, Color.Blue * 0.5f);
                }
            }
            else
            {
                sb.DrawRectangle(Bounds, new Color(50, 50, 50), false);
            }
        }
    }
}
