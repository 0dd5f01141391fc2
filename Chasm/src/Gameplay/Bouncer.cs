/*
 * Launches the local player upward when a rider is added, and otherwise stands as a solid two-way
 * platform that enemies do not activate. Loaded fetches the idle and bounce animations and starts
 * the idle one. Update advances both animations every frame. Draw shows the bounce animation while
 * it plays and the idle one otherwise.
 */
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Tween;

namespace Chasm.Gameplay
{
    [Category("Platforming")]
    public class Bouncer : GenericProp, IRideController
    {
        private Animation2D idleAnimation;
        private Animation2D bounceAnimation;

        public override bool IsCollidable
        {
            get { return true; }
        }

        public override bool IsOneWay
        {
            get { return false; }
        }

        public override bool EnemyActivated
        {
            get { return false; }
        }

        public override void Initialize()
        {
            base.Initialize();
            // The box is 22 px wide, centred on Position.X, and spans 6 to 16 px below Position.
            // Bounds is computed only here, so it follows the placement position and is never
            // refreshed.
            CollisionBox = new Rectangle(-11, 6, 22, 10);
            Bounds = new Rectangle((int)(CollisionBox.X + Position.X),
                               (int)(CollisionBox.Y + Position.Y),
                               CollisionBox.Width,
                               CollisionBox.Height);
        }

        public override void Loaded()
        {
            idleAnimation = Database.GetAnimationPooled("prop_gardens_bouncer_idle", false);
            bounceAnimation = Database.GetAnimationPooled("prop_gardens_bouncer_bounce", false);
            idleAnimation.Play();
            base.Loaded();
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
            idleAnimation.Update(elapsedTime);
            bounceAnimation.Update(elapsedTime);
        }

        public Vector2 Velocity
        {
            get;
            set;
        }

        /// <summary>
        /// The launch goes to GlobalShare.LocalPlayer rather than the passed body, and only while
        /// that player is alive. It forces the jump state, sets JumpVelocityY to -6.8 (negative Y
        /// is up) with a JumpDecrementY of 0.22, ignores held jump input and allows a double jump
        /// again.
        /// </summary>
        public void AddRider(Body body)
        {
            if (GlobalShare.LocalPlayer.IsAlive)
            {
                GlobalShare.LocalPlayer.ChangeState(MovementState.Jumping);
                GlobalShare.LocalPlayer.JumpVelocityY = -6.8f;
                GlobalShare.LocalPlayer.JumpDecrementY = 0.22f;
                GlobalShare.LocalPlayer.IgnoreJumpInput = true;
                GlobalShare.LocalPlayer.CanDoubleJump = true;
                bounceAnimation.Play();
                SoundHelper.PlayPositional(SoundNames.BOUNCY_FLOWER, Position, 0.3f, -0.1f, 400);
            }
        }

        /// <summary>
        /// No rider is ever kept: RemoveRider does nothing and ContainsRider always returns false.
        /// </summary>
        public void RemoveRider(Body body)
        {
        }

        public bool ContainsRider(Body body)
        {
            return false;
        }

        public override void Draw(SpriteBatch sb)
        {
            Vector2 drawPos = new Vector2(Position.X, Position.Y+16);
            if (bounceAnimation.IsPlaying)
            {
                bounceAnimation.Draw(sb, drawPos, false, 0.0f, Color.White, 1.0f);
            }
            else
            {
                idleAnimation.Draw(sb, drawPos, false, 0.0f, Color.White, 1.0f);
            }

            base.Draw(sb);
        }
    }
}
