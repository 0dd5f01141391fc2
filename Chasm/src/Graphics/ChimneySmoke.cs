/*
 * Emits a dense column of small chimney smoke particles from Position, as long as the world save
 * flag "rescued_blacksmith" was set at the last Reset. A particle spawns about every 0.05 seconds
 * into the first free one of 20 slots, with random X jitter, rise speed and playback speed. It
 * then rises and drifts against SnowEffect.WindSpeed until its pooled animation finishes and is
 * handed back. Initialize calls Reset, which reads the flag and clears every slot.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.IO;
using welsalor.common;
using Chasm.Gameplay;

namespace Chasm.Graphics
{
    public class ChimneySmoke : ILayerEffect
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
        /// If all 20 slots are busy when a spawn falls due, that spawn is skipped.
        /// </summary>
        const int maxParticles = 20;
        /// <summary>
        /// Update divides this by 6, giving an effective interval of 0.05 seconds, so at most about
        /// 20 spawns per second.
        /// </summary>
        const float spawnRate = 0.3f;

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

        public ChimneySmoke()
        {

        }

        public void Initialize(Layer parent)
        {
            _parentLayer = parent;

            Reset();
        }

        public void Reset()
        {
            // Read only here; a later change to the flag takes effect at the next Reset.
            active = GlobalShare.WorldSaveState.GetBoolVarible("rescued_blacksmith");

            if(particles == null)
                particles = new ChimneyParticle[maxParticles];

            //Reset
            for (int i = 0; i < maxParticles; i++)
            {
                // Only IsActive is cleared; Animation references stay in inactive slots until the
                // next spawn overwrites them.
                particles[i].IsActive = false;              
            }

            spawnElapsed = 0f;
        }

        public void Update(float elapsedTime)
        {
            if (!active)
                return;

            // Allocates the array if Update runs before any Reset.
            if (particles == null)
                Reset();

            spawnElapsed += elapsedTime;

            //Spawn
            if (spawnElapsed > spawnRate / 6)
            {
                spawnElapsed = 0f;

                for (int i = 0; i < maxParticles; i++)
                {
                    if (!particles[i].IsActive)
                    {
                        particles[i].IsActive = true;
                        // X is jittered up to two pixels either side of Position so the column is
                        // not a single line.
                        particles[i].Position = new Vector2(Utility.RandomBetween(Position.X - 2, Position.X + 2), Position.Y);
                        particles[i].VerticalSpeed = Utility.RandomBetween(0.25f, 0.45f);
                        particles[i].Animation = Database.GetAnimationPooled("fx_chimney_particle", false);
                        // A random playback speed between 0.5 and 2.2 also varies each particle's
                        // lifetime, since a particle is freed when its animation finishes.
                        particles[i].Animation.PlaybackSpeed = Utility.RandomBetween(0.5f, 2.2f);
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
                    // Example: a WindSpeed of 1 moves each particle a quarter pixel left per
                    // frame; rise and drift are per frame and not scaled by elapsedTime.
                    particles[i].Position.X -= SnowEffect.WindSpeed * 0.25f;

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
            // Nothing is drawn if the flag was unset at the last Reset.
            if (!active)
                return;

            Color color = Color.White;

            if (particles != null)
            {
                for (int i = 0; i < maxParticles; i++)
                {
                    if (particles[i].IsActive)
                    {
                        particles[i].Animation.Draw(sb, new Vector2((int)particles[i].Position.X, (int)particles[i].Position.Y), false, 0f, color);
                    }
                }
            }
        }
    }
}
