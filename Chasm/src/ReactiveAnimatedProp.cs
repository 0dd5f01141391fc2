/*
 * Makes an editable prop that loops an idle animation and plays a one-off reaction when the local
 * player passes across it. Entered records the player's X and starts tracking. Update waits until
 * the player is on the other side of the prop's X, then React picks the right or left reaction
 * from the player's horizontal velocity and stops tracking until the next Entered. When the
 * current animation is missing or finished, Update returns to idle. The three keys are saved
 * before the base data, and each new animation resizes the collision box and bounds to its frame.
 */
using System.IO;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Microsoft.Xna.Framework;

namespace Chasm
{
    [Category("FX")]
    public class ReactiveAnimatedProp : AnimatedProp
    {
        [AllowEdit(ParameterType.String)]
        public string IdleKey { get; set; }

        [AllowEdit(ParameterType.String)]
        public string ReactLeftKey { get; set; }

        [AllowEdit(ParameterType.String)]
        public string ReactRightKey { get; set; }

        private bool trackPlayer;
        /// <summary>
        /// The player's X at entry, truncated to an int. It sets which side a crossing must end on.
        /// </summary>
        private int enterX;

        public override bool PlayOnStart
        {
            get { return true; }
        }

        public override string AnimationKey
        {
            get { return IdleKey; }
        }

        public override void Entered()
        {
            base.Entered();
            trackPlayer = true;
            enterX = (int)GlobalShare.LocalPlayer.Position.X;
        }

        public override void Exited()
        {
            base.Exited();
            trackPlayer = false;
        }

        public override void Load(BinaryReader reader)
        {
            // The read order must match Save: idle, left, right, then the base data.
            IdleKey = reader.ReadString();
            ReactLeftKey = reader.ReadString();
            ReactRightKey = reader.ReadString();
            base.Load(reader);
        }

        public override void Save(BinaryWriter writer)
        {
            writer.Write(IdleKey.NullCheck());
            writer.Write(ReactLeftKey.NullCheck());
            writer.Write(ReactRightKey.NullCheck());
            base.Save(writer);
        }

        public override void InitializeAnimation(string key, bool play)
        {
            base.InitializeAnimation(key, play);
            
            if (Animation != null)
            {
                // The box is 80% of the frame width and the full frame height, starting at -0.8 of
                // origin X and -0.6 of origin Y. For example, a 40x32 frame with origin (20, 32)
                // gives X -16, Y -19, width 32, height 32.
                CollisionBox = new Rectangle((int)(-Animation.Info.Origin.X * .8f),
                    (int)(-Animation.Info.Origin.Y * .6f),
                    (int)(Animation.Info.FrameSize.X * 0.8f),
                    Animation.Info.FrameSize.Y);
                // Bounds is the same box moved to the prop's world position.
                Bounds = new Rectangle((int)(CollisionBox.X + Position.X), (int)(CollisionBox.Y + Position.Y),
                    CollisionBox.Width, CollisionBox.Height);
            }
        }

        public override void Update(float elapsedTime)
        {
            if (Animation == null || Animation.IsFinished)
            {
                // With no idle key, the left reaction is loaded without playing instead of
                // restarting an idle loop.
                if (string.IsNullOrWhiteSpace(IdleKey))
                {
                    InitializeAnimation(ReactLeftKey, false);
                }
                else
                {
                    InitializeAnimation(IdleKey, true);
                }
            }

            if (trackPlayer)
            {
                // If enterX equals Position.X, neither branch runs, so nothing reacts until the
                // player enters again. For example, with the prop at 100 and entry at 80, the
                // reaction fires once the player's X goes above 100.
                if (enterX < Position.X)
                {
                    if (GlobalShare.LocalPlayer.Position.X > Position.X)
                    {
                        React();
                    }
                }
                else if (enterX > Position.X)
                {
                    if (GlobalShare.LocalPlayer.Position.X < Position.X)
                    {
                        React();
                    }
                }
            }

            base.Update(elapsedTime);
        }

        private void React()
        {
            trackPlayer = false;
            var animKey = ReactLeftKey;
            // A velocity of zero or less keeps the left reaction.
            if (GlobalShare.LocalPlayer.Velocity.X > 0)
            {
                animKey = ReactRightKey;
            }

            InitializeAnimation(animKey, true);
        }
    }
}
