/*
 * Drives a pool of up to 50 falling leaf sprites inside Bounds. Initialize and Reset only raise
 * needsReset, and the next Update rebuilds the pool through BuildParticles, prespawning four
 * leaves part-way down. Update then spawns one leaf at the top edge every 1.7 to 3.2 seconds. It
 * moves each airborne leaf down with a sine sway until the world point check reports true under
 * it, and returns the pooled animation three seconds after landing. Draw renders every active
 * slot, and Save and Load write and read Bounds, Position and Offset in the same order.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.IO;
using welsalor.common;
using Chasm.Gameplay;

namespace Chasm.Graphics
{
    public class CampfireTreeLeaves : ILayerEffect
    {
        /// <summary>
        /// State for one pool slot; IsActive marks the slot in use, and ElapsedTime drives the sway
        /// while airborne, then counts time spent on the ground after landing.
        /// </summary>
        struct LeafParticle
        {
            public Animation2D Animation;
            public Vector2 Position;
            public bool IsActive;
            public bool IsOnGround;
            public float ElapsedTime;
            public float VerticalSpeed;
        }

        public Rectangle Bounds 
        {
            get;
            set;
        }

        public Vector2 Position
        {
            get;
            set;
        }

        public Vector2 Offset
        {
            get;
            set;
        }

        /// <summary>
        /// Fixed pool size; when every slot is active, a spawn that falls due is skipped.
        /// </summary>
        const int maxParticles = 50;

        /// <summary>
        /// Spawn interval in seconds; it starts at zero, so the first Update with a positive
        /// elapsed time spawns a leaf, and after that it is redrawn between 1.7 and 3.2.
        /// </summary>
        float spawnRate;
        float spawnElapsed;
        /// <summary>
        /// X of the previous spawn, used to keep consecutive leaves at least 48 pixels apart.
        /// </summary>
        int lastX;

        LeafParticle[] particles;

        [JsonIgnore]
        Layer _parentLayer;

        /// <summary>
        /// Set by Initialize and Reset; the pool is rebuilt on the next Update rather than at once.
        /// </summary>
        bool needsReset;

        public bool IsSizeable
        {
            get { return true; }
        }

        public bool IsPositionable
        {
            get { return true; }
        }

        #region Save/Load

        /// <summary>
        /// Field order here must match Load.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(Bounds);
            writer.Write(Position);
            writer.Write(Offset);
        }

        public void Load(BinaryReader reader)
        {
            Bounds = reader.ReadRectangle();
            Position = reader.ReadVector2();
            Offset = reader.ReadVector2();
        }

        #endregion

        public CampfireTreeLeaves()
        {

        }

        public void Initialize(Layer parent)
        {
            _parentLayer = parent;

            needsReset = true;
        }

        public void Reset()
        {
            needsReset = true;
        }

        /// <summary>
        /// Allocates the array once and clears every slot. It then prespawns leaves in slots 0 to 3
        /// at random heights between 32 pixels below the top and 16 above the bottom, so the effect
        /// does not start empty.
        /// </summary>
        void BuildParticles()
        {
            if (particles == null)
                particles = new LeafParticle[maxParticles];

            //Reset
            for (int i = 0; i < maxParticles; i++)
            {
                particles[i].IsActive = false;
                particles[i].Animation = null;                
            }

            //Prespawn
            for (int i = 0; i < 4; i++)
            {
                SpawnParticle(i,  Utility.RandomBetween(Bounds.Top + 32, Bounds.Bottom - 16));
                // A random starting time puts the prespawned leaves at different phases of the
                // sine sway.
                particles[i].ElapsedTime = Utility.RandomBetween(0, 10);
            }

            spawnElapsed = 0f;

            needsReset = false;
        }

        public void Update(float elapsedTime)
        {
            if (needsReset)
                BuildParticles();

            spawnElapsed += elapsedTime;

            //Spawn
            if (spawnElapsed > spawnRate)
            {
                spawnRate = Utility.RandomBetween(1.7f, 3.2f);
                spawnElapsed = 0f;

                for (int i = 0; i < maxParticles; i++)
                {
                    if (!particles[i].IsActive)
                    {
                        SpawnParticle(i, Bounds.Top);
                        break;
                    }
                }
            }

            //Update particles
            for (int i = 0; i < maxParticles; i++)
            {
                if (particles[i].IsActive)
                {
                    // A slot whose animation was disposed elsewhere is released without handing
                    // the animation back to the pool.
                    if (particles[i].Animation.Disposed)
                    {
                        particles[i].Animation = null;
                        particles[i].IsActive = false;
                        continue;
                    }

                    particles[i].Animation.Update(elapsedTime);
                    particles[i].ElapsedTime += elapsedTime;

                    if (!particles[i].IsOnGround)
                    {
                        // Vertical movement is applied per frame and not scaled by elapsedTime, so
                        // fall speed follows frame rate.
                        particles[i].Position.Y += particles[i].VerticalSpeed;

                        // Sway of at most a quarter pixel per frame, following the sine of the
                        // leaf's own elapsed time; it is skipped while ChasmGame.GameTime is null.
                        if (ChasmGame.GameTime != null)
                            particles[i].Position.X += (float)Math.Sin(particles[i].ElapsedTime) / 4f;

                        // A true result from the world point check lands the leaf: its animation
                        // stops, and ElapsedTime restarts to time the wait on the ground.
                        bool falling = GlobalShare.World.PointCheckSimple(particles[i].Position, false, false, false, TileType.Normal);
                        if (falling)
                        {
                            particles[i].Animation.Stop();
                            particles[i].IsOnGround = true;
                            particles[i].ElapsedTime = 0f;
                        }
                    }
                    else
                    {
                        // After three seconds on the ground, the animation goes back to the pool
                        // and the slot is freed.
                        if (particles[i].ElapsedTime >= 3f)
                        {
                            Database.EnqueueAnimation(particles[i].Animation);
                            particles[i].Animation = null;
                            particles[i].IsActive = false;
                        }
                    }
                }
            }
        }

        void SpawnParticle(int i, int ypos)
        {
            particles[i].IsActive = true;
            particles[i].IsOnGround = false;
            particles[i].ElapsedTime = 0f;

            //Random X, but far enough away from last spawn
            int xPos = 0;
            // Precondition: Bounds must span X values lying at least 48 away from lastX, or this
            // loop never ends.
            do { xPos = Utility.RandomBetween(Bounds.X, Bounds.Right); } while (Math.Abs(xPos - lastX) < 48);
            lastX = xPos;

            //Random speed
            float randMin = 0.25f;
            float randMax = 0.45f;
            float randomSpeed = Utility.RandomBetween(randMin, randMax);

            //Random animation speed
            particles[i].Position = new Vector2(xPos, ypos);
            particles[i].VerticalSpeed = Utility.RandomBetween(0.45f, 0.25f);
            particles[i].Animation = Database.GetAnimationPooled("fx_redleaf", false);
            // randomSpeed only picks the playback speed, mapped from the 0.25 to 0.45 range onto
            // 0.8 to 1.2; VerticalSpeed is drawn separately above.
            float animSpeed = Utility.RemapValue(randomSpeed, randMin, randMax, 0.8f, 1.2f);
            particles[i].Animation.PlaybackSpeed = animSpeed;
            particles[i].Animation.Play(Utility.RandomBetween(0, 2) == 0, null);
        }

        public void Draw(SpriteBatch sb)
        {
            Color color = Color.White;

            // particles stays null until the first Update builds the pool, so Draw can run before
            // that.
            if (particles != null)
            {
                for (int i = 0; i < maxParticles; i++)
                {
                    if (particles[i].IsActive)
                    {
                        // Positions are cast to int so the sprites are drawn on whole pixels.
                        particles[i].Animation.Draw(sb, new Vector2((int)particles[i].Position.X, (int)particles[i].Position.Y), false, 0f, color);
                    }
                }
            }
        }
    }
}
