/*
 * Makes an invisible, non-colliding area that slowly restores the local player while the player's
 * hitbox overlaps the prop bounds. Two separate timers gain time only during that overlap: one
 * adds a single MP point every 0.6 seconds and the other a single HP point every 0.8 seconds, up
 * to the player's maximums. Partial progress is kept when the player steps out, and it is reset
 * only by Loaded or by a tick.
 */
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    [Category("Special")]
    public class HotSpring : GenericProp
    {
        /// <summary>
        /// Intervals in seconds between single-point restores.
        /// </summary>
        private const float maxHealthReplenishTime = 0.8f;
        private const float maxManaReplenishTime = 0.6f;

        /// <summary>
        /// Time accumulated while overlapping. It is kept when the player leaves and reset by
        /// Loaded and after each tick.
        /// </summary>
        private float elapsedHealthReplenish;
        private float elapsedManaReplenish;

        public override bool EnemyActivated
        {
            get { return false; }
        }

        public override bool FlipTexture
        {
            get { return false; }
        }

        public override bool FlipTextureVertically
        {
            get { return false; }
        }

        public override bool IsCollidable
        {
            get { return false; }
        }

        public override bool IsOneWay
        {
            get { return false; }
        }

        public override void Loaded()
        {
            elapsedManaReplenish = 0f;
            elapsedHealthReplenish = 0f;
            base.Loaded();
        }

        public override void Update(float elapsedTime)
        {
            if (GlobalShare.LocalPlayer.HitBox.Intersects(Bounds))
            {
                elapsedManaReplenish += elapsedTime;
                elapsedHealthReplenish += elapsedTime;
                // A tick sets the timer back to zero instead of subtracting the interval, so
                // leftover time is dropped; with 0.25 second frames, mana reaches 0.75, ticks, and
                // the real interval becomes 0.75 seconds.
                if (elapsedManaReplenish >= maxManaReplenishTime)
                {
                    // The timer resets even when MP is already full, so ticks are not saved up
                    // while the bar is full.
                    if (GlobalShare.LocalPlayer.MPCurrent < GlobalShare.LocalPlayer.MPMax)
                    {
                        GlobalShare.LocalPlayer.MPCurrent += 1;
                    }
                    elapsedManaReplenish = 0f;
                }
                if (elapsedHealthReplenish >= maxHealthReplenishTime)
                {
                    if (GlobalShare.LocalPlayer.HPCurrent < GlobalShare.LocalPlayer.HPMax)
                    {
                        GlobalShare.LocalPlayer.HPCurrent++;
                    }
                    elapsedHealthReplenish = 0f;
                }
            }
        }

        /// <summary>
        /// The empty override means the spring draws nothing itself.
        /// </summary>
        public override void Draw(SpriteBatch sb)
        {
            
        }
    }
}
