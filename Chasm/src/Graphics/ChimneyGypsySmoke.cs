/*
 * Emits one chimney smoke puff per second from Position, but only if the world save flag
 * "rescued_crone" was set at the last Reset. At most three puffs exist at once. Each rises 0.4
 * pixels per frame, drifts against SnowEffect.WindSpeed, and hands its pooled animation back when
 * the animation finishes. Initialize calls Reset, which reads the flag and clears the slots.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.IO;
using welsalor.common;
using Chasm.Gameplay;

namespace Chasm.Graphics
{
    public class ChimneyGypsySmoke : ILayerEffect
    {
        struct ChimneyParticle
        {
            public Animation2D Animation;
            public Vector2 Position;
            public bool IsActive;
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
        /// With a one-second spawn interval, three slots cap the puffs alive at once; a spawn that
        /// falls due is skipped if all of them are busy.
        /// </summary>
        const int maxParticles = 3;
        const float spawnRate = 1f;

        bool active;
        float spawnElapsed;

        ChimneyParticle[] particles;

        [JsonIgnore]
        Layer _parentLayer;

        public bool IsSizeable
        {
            get { return false; }
        }

        public bool IsPositionable
        {
            get { return true; }
        }

        #region Save/Load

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

        public ChimneyGypsySmoke()
        {

        }

        public void Initialize(Layer parent)
        {
            _parentLayer = parent;

            Reset();
        }

        public void Reset()
        {
            // The flag is read only here, so a change to it shows up after the next Reset.
            active = GlobalShare.WorldSaveState.GetBoolVarible("rescued_crone");

            if(particles == null)
                particles = new ChimneyParticle[maxParticles];

            //Reset
            for (int i = 0; i < maxParticles; i++)
            {
                particles[i].IsActive = false;              
            }

            spawnElapsed = 0f;
        }

        public void Update(float elapsedTime)
        {
            // An inactive effect neither spawns nor moves puffs; this return comes before the
            // particle array is checked.
            if (!active)
                return;

            // Allocates the array if Update is reached before any Reset.
            if (particles == null)
                Reset();

            spawnElapsed += elapsedTime;

            //Spawn
            if (spawnElapsed > spawnRate)
            {
                // The timer restarts whether or not a free slot is found.
                spawnElapsed = 0f;

                for (int i = 0; i < maxParticles; i++)
                {
                    if (!particles[i].IsActive)
                    {
                        particles[i].IsActive = true;
                        // Puffs start at Position itself; Bounds plays no part in this effect.
                        particles[i].Position = new Vector2(Position.X, Position.Y);
                        particles[i].VerticalSpeed = 0.4f;
                        particles[i].Animation = Database.GetAnimationPooled("fx_chimney", false);
                        particles[i].Animation.PlaybackSpeed = 1f;
                        particles[i].Animation.Play();
                        break;
                    }
                }
            }

            //Update particles
            for (int i = 0; i < maxParticles; i++)
            {
                if (particles[i].IsActive)
                {
                    particles[i].Animation.Update(elapsedTime);
                    particles[i].Position.Y -= particles[i].VerticalSpeed;
                    // Subtracting the wind means a positive WindSpeed pushes smoke left. Example:
                    // a WindSpeed of 2 moves a puff 0.5 pixels left per frame.
                    particles[i].Position.X -= SnowEffect.WindSpeed * 0.25f;

                    // A puff lives exactly as long as its animation plays; after that the
                    // animation is returned to the pool and the slot freed.
                    if (particles[i].Animation.IsFinished)
                    {
                        Database.EnqueueAnimation(particles[i].Animation);
                        particles[i].Animation = null;
                        particles[i].IsActive = false;
                    }
                }
            }
        }

        public void Draw(SpriteBatch sb)
        {
            if (!active)
                return;

            Color color = Color.White;

            if (particles != null)
            {
                for (int i = 0; i < maxParticles; i++)
                {
                    if (particles[i].IsActive)
                    {
                        // Cast to int so the sprites are drawn on whole pixels.
                        particles[i].Animation.Draw(sb, new Vector2((int)particles[i].Position.X, (int)particles[i].Position.Y), false, 0f, color);
                    }
                }
            }
        }
    }
}
