/*
 * Spider prop that regularly drops on a thread and climbs back up, driven by a timed five-state
 * cycle. Update adds elapsed time to one shared timer and, per state, moves the vertical offset y
 * one pixel per step. The cycle waits at the top, descends to maxDistance, does a one-pixel
 * bounce, pauses at the bottom, then climbs back to zero. Draw renders the thread as a
 * one-pixel-wide rectangle of height y from Position and places the sprite y pixels below it. The
 * animation restarts with each drop and stops on return to the top.
 */
#region Using Statements

using welsalor.common.Debug;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using welsalor.common.Scripting.Attributes;
using welsalor.common;

#endregion
namespace Chasm.Gameplay
{
    [Category("Animal")]
    public class OutpostSpider : Animal
    {
        private enum SpiderState
        {
            Idle,
            MoveDown,
            Bounce,
            IdleBottom,
            MoveUp
        }

        /// <summary>
        /// Lowest offset in pixels reached at the bottom of a drop.
        /// </summary>
        private int maxDistance = 10;
        /// <summary>
        /// Offset in pixels below Position; it is both the sprite's drop and the thread's height.
        /// </summary>
        private float y;
        private SpiderState state;
        /// <summary>
        /// One timer serves every state; each transition resets it, so every state times from its
        /// own start.
        /// </summary>
        private float elapsed;

        public override void Loaded()
        {
            base.Loaded();
            idleAnimation1 = Database.GetAnimationPooled("prop_outpost_spider");
            currentAnimation = idleAnimation1;
            currentAnimation.Play();
            state = SpiderState.Idle;
        }

        public override void Update(float elapsedTime)
        {

            currentAnimation.Update(elapsedTime);

            this.elapsed += elapsedTime;

            switch(state)
            {
                case SpiderState.Idle:
                {
                    // The spider waits three seconds at the top, and the clip restarts as it
                    // begins to drop.
                    if(elapsed > 3)
                    {
                        elapsed = 0;
                        state = SpiderState.MoveDown;
                        idleAnimation1.Play();
                    }
                    break;
                }
                case SpiderState.MoveDown:
                {
                    // A step fires on the first update past .05 and the leftover time is
                    // discarded, so each step takes at least that long.
                    if(elapsed > .05f)
                    {
                        y = y + 1;
                        // Trace: y reaches 10, is pulled back to 9 here, and Bounce then sets it
                        // to 10 again after .1, which gives the small bounce.
                        if(y >= maxDistance)
                        {
                            state = SpiderState.Bounce;
                            elapsed = 0;
                            y = y -1;
                        }
                        elapsed = 0;
                    }
                    break;
                }
                case SpiderState.Bounce:
                {
                    if(elapsed > .1f)
                    {

                        y = y +1;

                        this.elapsed = 0;

                        state = SpiderState.IdleBottom;
                    }
                    break;
                }
                case SpiderState.IdleBottom:
                {
                    // The spider hangs at the bottom for one second before climbing.
                    if(elapsed > 1)
                    {
                        elapsed = 0;
                        state = SpiderState.MoveUp;
                    }
                    break;
                }
                case SpiderState.MoveUp:
                {
                    // Climbing steps every .1, half the descent rate; from 10 back to 0 takes ten
                    // steps.
                    if(elapsed > .1f)
                    {
                        elapsed = 0;
                        y--;
                        // Clamping to 0 and stopping the clip keeps the spider still at the top
                        // until the next three-second wait ends.
                        if(y <= 0)
                        {
                            elapsed = 0;
                            y = 0;

                            state = SpiderState.Idle;
                            idleAnimation1.Stop();
                        }
                    }
                    break;
                }
            }

            base.Update(elapsedTime);
        }

        public override void Draw(SpriteBatch sb)
        {
            // The thread is drawn before the sprite so the sprite covers its lower end; at y = 0
            // the rectangle has zero height.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)Position.X, (int)Position.Y, 1, (int)y), new Color(72,58,62));

            currentAnimation.Draw(sb, new Vector2((int)Position.X, (int)Position.Y +y), FlipTexture, 0, Color.White);
        }
    }
}
