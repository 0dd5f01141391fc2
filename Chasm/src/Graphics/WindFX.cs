/*
 * Plays occasional wind gust animations at random points inside Bounds. Initialize fetches two
 * animation instances and calls Reset, which sets a random first delay of up to 2.5 seconds. Each
 * time the delay runs out, Update picks a new point, restarts one of the two gusts at random, and
 * waits another 0.7 to 2.5 seconds. Draw renders whichever gusts are still playing.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.IO;
using welsalor.common;
using Chasm.Gameplay;

namespace Chasm.Graphics
{
    public class WindFX : ILayerEffect
    {
        [JsonIgnore]
        Layer _parentLayer;

        /// <summary>
        /// Fetched once in Initialize, which must run before Update or Draw.
        /// </summary>
        Animation2D windFX1, windFX2;
        /// <summary>
        /// Shared by both animations, so a gust still playing jumps to the new point when the next
        /// one spawns.
        /// </summary>
        Vector2 spawnPosition;

        float waitTime;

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

        public bool IsSizeable
        {
            get { return true; }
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

        public void Initialize(Layer parent)
        {
            windFX1 = Database.GetAnimation("fx_keep_vista_wind1", false);
            windFX2 = Database.GetAnimation("fx_keep_vista_wind2", false);

            _parentLayer = parent;

            Reset();
        }

        public void Reset()
        {
            //Don't spawn wind on the first frame so that all wind doesn't spawn all at once
            waitTime = Utility.RandomBetween(0f, 2.5f);
        }

        public void Update(float elapsedTime)
        {
            // Both animations are updated every frame, whichever one was started last.
            windFX1.Update(elapsedTime);
            windFX2.Update(elapsedTime);

            waitTime -= elapsedTime;

            if (waitTime <= 0)
            {
                //Spawn randomly in bounds
                spawnPosition = new Vector2(Utility.RandomBetween(Bounds.Left, Bounds.Right), Utility.RandomBetween(Bounds.Top, Bounds.Bottom));

                if (Utility.RandomBetween(0, 2) == 0)
                {
                    windFX1.Play(true, null);
                }
                else
                {
                    windFX2.Play(true, null);
                }

                //Wait before spawing more wind
                waitTime = Utility.RandomBetween(0.7f, 2.5f);
            }
        }

        public void Draw(SpriteBatch sb)
        {
            if(windFX1.IsPlaying)
                windFX1.Draw(sb, spawnPosition);

            if(windFX2.IsPlaying)
                windFX2.Draw(sb, spawnPosition);
        }
    }
}
