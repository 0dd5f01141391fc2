/*
 * Spawns confetti pieces at random points along the top edge of Bounds, drifts them sideways and
 * down a little on each update, and drops a piece once it reaches Bounds.Bottom or a point where
 * the world's PointCheck reports a hit. Initialize must run first: it fetches and starts the five
 * colour animations and leaves the effect hidden until Visible is set. Update rebuilds the piece
 * set from _rocks.Current through AddSwapList and Swap, and Draw picks each piece's animation from
 * its Color.R value. Save and Load cover only Bounds, Position and Offset.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Gameplay;
using System.IO;
using welsalor.common;
using welsalor.common.Lists;
using Chasm;

namespace Chasm.Graphics
{
	public class ConfettiEffect : ILayerEffect
	{
        /// <summary>
        /// Spawn interval range, in the same units as Update's elapsedTime; after each spawn the
        /// countdown restarts at a random value between the two.
        /// </summary>
        public float MinSpawn = 0.03f;
        public float MaxSpawn = 0.1f;

		/// <summary>
		/// Limit on a piece's sideways drift; movement is applied per update and is not scaled by
		/// elapsedTime.
		/// </summary>
		public float MaxRandomSpeed = 0.4f;
		public bool RenewFlakes = true;

        public Rectangle Bounds { get; set; }
        public Vector2 Position { get; set; }
        public Vector2 Offset { get; set; }

        public int CountActiveFlakes = 0;

        public bool Visible;

        /// <summary>
        /// Counts down by elapsedTime, and one new piece spawns when it reaches zero or below.
        /// </summary>
        private float spawnTimer;

        /// <summary>
        /// Snowflake is a struct, so pieces read from this list are copies, and a change lasts only
        /// through the copy handed back to AddSwapList.
        /// </summary>
        [JsonIgnore]
        private SwapList<Snowflake> _rocks = new SwapList<Snowflake>();
        private FastRandom _random;

        [JsonIgnore]
        private Layer _parentLayer;

        private Animation2D confettiPurple, confettiRed, confettiYellow, confettiGreen, confettiBlue;

        public bool IsPositionable
        {
            get { return true; }
        }

        public bool IsSizeable
        {
            get { return true; }
        }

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

        public ConfettiEffect()
        {
            _random = new FastRandom();
        }

		public void Initialize(Layer parent)
		{
            _parentLayer = parent;

            // Starts hidden, and Update and Draw do nothing until Visible is set to true.
            Visible = false;

            confettiBlue = Database.GetAnimation("fx_confetti_blue");
            confettiPurple = Database.GetAnimation("fx_confetti_purple");
            confettiRed = Database.GetAnimation("fx_confetti_red");
            confettiYellow = Database.GetAnimation("fx_confetti_yellow");
            confettiGreen = Database.GetAnimation("fx_confetti_green");

            confettiBlue.Play();
            confettiPurple.Play();
            confettiRed.Play();
            confettiYellow.Play();
            confettiGreen.Play();
		}

		public void Update(float elapsedTime)
		{
            if (!Visible)
                return;

            // Each colour animation advances once per update, so all pieces of one colour show the
            // same frame.
            confettiBlue.Update(elapsedTime);
            confettiPurple.Update(elapsedTime);
            confettiRed.Update(elapsedTime);
            confettiYellow.Update(elapsedTime);
            confettiGreen.Update(elapsedTime);

            for (int i = 0; i < _rocks.Current.Count; i++)
            {
                var flake = _rocks.Current[i];
                // Maps a value in 0..1 to a signed step in -0.5..0.5: 0.8 becomes 0.3 and 0.2
                // becomes -0.2, and scaled by 0.2 these nudge the drift by +0.06 and -0.04.
                float num = _random.NextFloat();
                if (num > 0.5f)
                {
                    num -= 0.5f;
                }
                else
                {
                    num = -num;
                }
                flake.RandomVelocity += num * 0.2f;
                if (flake.RandomVelocity > MaxRandomSpeed)
                {
                    flake.RandomVelocity = MaxRandomSpeed;
                }
                else
                {
                    if (flake.RandomVelocity < -MaxRandomSpeed)
                    {
                        flake.RandomVelocity = -MaxRandomSpeed;
                    }
                }
                flake.Position.X += flake.RandomVelocity;
                float num2 = _random.NextFloat();
                if (num2 > 0.5f)
                {
                    num2 -= 0.5f;
                }
                else
                {
                    num2 = -num2;
                }
                // Fall step is Velocity.Y plus jitter in -0.5..0.5, so a piece with Velocity.Y 0.3
                // can rise by up to 0.2 on one update.
                flake.Position.Y += flake.Velocity.Y + num2;

                // Only pieces still above Bounds.Bottom and hitting nothing in the world are
                // passed to AddSwapList, and the rest are not carried over.
                if (flake.Position.Y < Bounds.Bottom && !GlobalShare.World.PointCheck(flake.Position).Hit)
                {
                    _rocks.AddSwapList(flake);
                }
            }

            spawnTimer -= elapsedTime;
            if (spawnTimer <= 0)
            {
                spawnTimer = Utility.RandomBetween(MinSpawn, MaxSpawn);

                Snowflake flake = new Snowflake();
                flake.Position = new Vector2(Utility.RandomBetween(Bounds.Left, Bounds.Right), Bounds.Y);
                // Color.R holds the colour index that Draw reads, not a real colour.
                flake.Color = new Color(Utility.RandomBetween(0, 5), 0, 0);
                flake.Velocity = new Vector2(0, Utility.RandomBetween(0.3f, 0.6f));
                _rocks.AddSwapList(flake);
            }

            _rocks.Swap();
		}

		public void Draw(SpriteBatch sb)
		{
            if (!Visible)
                return;

            for (int i = 0; i < _rocks.Count; i++)
            {
                var flake = _rocks[i];
                // R values 0 through 4 select blue, purple, red, yellow and green, and any other
                // value draws nothing. Positions are truncated to whole pixels.
                switch (flake.Color.R)
                {
                    case 0:
                        confettiBlue.Draw(sb, new Vector2((int)flake.Position.X, (int)flake.Position.Y), false, 0f, Color.White);
                        break;
                    case 1:
                        confettiPurple.Draw(sb, new Vector2((int)flake.Position.X, (int)flake.Position.Y), false, 0f, Color.White);
                        break;
                    case 2:
                        confettiRed.Draw(sb, new Vector2((int)flake.Position.X, (int)flake.Position.Y), false, 0f, Color.White);
                        break;
                    case 3:
                        confettiYellow.Draw(sb, new Vector2((int)flake.Position.X, (int)flake.Position.Y), false, 0f, Color.White);
                        break;
                    case 4:
                        confettiGreen.Draw(sb, new Vector2((int)flake.Position.X, (int)flake.Position.Y), false, 0f, Color.White);
                        break;
                }
            }
		}

        public void Reset()
        {
            // Clears pieces from Current only; the spawn timer and animations keep their state.
            _rocks.Current.Clear();
        }
	}
}
