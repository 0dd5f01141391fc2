/*
 * Keeps a fixed array of MaxSnowflakes one-pixel flakes inside Bounds and moves each by a clamped
 * random sideways drift, a shared wind value and its own fall speed. Wind is static and shared by
 * every SnowEffect: Draw and Initialize raise a flag, and the next Update that doesn't ignore
 * global wind advances WindSpeed one random step and clears the flag. Initialize must run before
 * Update or Draw, since it creates the random source and the flake array, and changing
 * MaxSnowflakes afterwards runs it again. Flakes that leave the sides or bottom are wrapped back
 * in when RenewFlakes is set, and are otherwise only counted out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Gameplay;
using System.IO;
using welsalor.common;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using welsalor.common.Scripting.Attributes;

namespace Chasm.Graphics
{
	/// <summary>
	/// One particle: RandomVelocity is its current sideways drift, only Velocity.Y is used, and
	/// ConfettiEffect keeps a colour index in Color.R.
	/// </summary>
	public struct Snowflake
	{
		public float RandomVelocity;
		public Vector2 Position;
		public Vector2 Velocity;
		public Color Color;
	}

	public class SnowEffect : ILayerEffect
	{
		[AllowEdit(100)]
		public int MaxSnowflakes
		{
			get => _maxSnowflakes;
			// Once initialized, a new count rebuilds the array and scatters every flake again.
			set { _maxSnowflakes = value; if (_initalized) { Initialize(_parentLayer); } }
		}
		[AllowEdit(0.4f)]
		public float MaxRandomSpeed { get; set; }
		public Rectangle Bounds { get; set; }
		public Vector2 Position { get; set; }
		public Vector2 Offset { get; set; }
		[AllowEdit(1.0f)]
		public float WindDampening { get; set; }
		[AllowEdit(1.0f)]
		public float Opacity { get; set; } = 1;
		[AllowEdit(0.55f)]
		public float FallVelocityMin { get; set; } = 0.55f;
		[AllowEdit(0.65f)]
		public float FallVelocityMax { get; set; } = 0.65f;


		[JsonIgnore]
		private bool _initalized = false;
		private int _maxSnowflakes;
		[JsonIgnore]
		private FastRandom _random;
		[JsonIgnore]
		private Snowflake[] _snowflakes;
		public bool RenewFlakes = true;

        /// <summary>
        /// Only stops this effect from advancing WindSpeed; its flakes still move by WindSpeed *
        /// WindDampening.
        /// </summary>
        public bool IgnoreGlobalWind = false;

		public static float WindSpeed = 0f;
		/// <summary>
		/// Set by Draw and Initialize and cleared by UpdateWind, so the wind changes at most once
		/// between draws however many effects update.
		/// </summary>
		private static bool _updateWind = false;

        public int CountActiveFlakes = 0;

        [JsonIgnore]
        private Layer _parentLayer;
        public bool IsPositionable
        {
            get { return true; }
        }

        public bool IsSizeable
        {
            get { return true; }
        }

        private static void UpdateWind()
        {
            if (_updateWind)
            {
                // A value in 0..1 becomes a step in -0.5..0.5, so the wind moves by at most 0.04
                // per change and is held within ±1.5.
                float windChg = Utility.RandomFloat();
                if (windChg > 0.5f)
                    windChg -= 0.5f;
                else
                    windChg = -windChg;

                WindSpeed += windChg * 0.08f;
                if (WindSpeed > 1.5f)
                    WindSpeed = 1.5f;
                if (WindSpeed < -1.5f)
                    WindSpeed = -1.5f;

                _updateWind = false;
            }
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(MaxSnowflakes);
            writer.Write(MaxRandomSpeed);
            writer.Write(Bounds);
            writer.Write(Position);
            writer.Write(Offset);

            writer.Write(WindDampening);
            writer.Write(Opacity);
            writer.Write(FallVelocityMin);
            writer.Write(FallVelocityMax);
        }

        public void Load(BinaryReader reader)
        {
            // Read order matches Save. MaxSnowflakes goes through its setter, so on an initialized
            // effect Initialize runs here while Bounds, opacity and fall speeds still hold their
            // previous values.
            MaxSnowflakes = reader.ReadInt32();
            MaxRandomSpeed = reader.ReadSingle();
            Bounds = reader.ReadRectangle();
            Position = reader.ReadVector2();
            Offset = reader.ReadVector2();

            WindDampening = reader.ReadSingle();
            Opacity = reader.ReadSingle();
            FallVelocityMin = reader.ReadSingle();
            FallVelocityMax = reader.ReadSingle();
        }

		public void Initialize(Layer parent)
		{
			SnowEffect._updateWind = true;
            _parentLayer = parent;
            _initalized = true;
            // A negative count stops here after marking the effect initialized, so neither the
            // array nor the random source is created.
            if (MaxSnowflakes < 0)
            {
                return;
            }
			_random = new FastRandom();
			_snowflakes = new Snowflake[MaxSnowflakes];

			// A zero opacity or fall speed is treated as unset and replaced by its default.
			if(this.Opacity == 0)
			{
                this.Opacity = 1;
            }

			if(this.FallVelocityMax == 0)
			{
                this.FallVelocityMax = 0.65f;
            }

			if(this.FallVelocityMin == 0)
			{
                this.FallVelocityMin = 0.55f;
            }
            for (int i = 0; i < MaxSnowflakes; i++)
            {
                _snowflakes[i].Velocity = new Vector2(0, Utility.RandomBetween(FallVelocityMin, FallVelocityMax));
                int randColor = _random.Next(0, 10);
                // The shade offset darkens all channels equally, and multiplying by Opacity scales
                // alpha too: Opacity 0.5 turns (241, 255, 255, 255) into about (120, 127, 127,
                // 127).
                _snowflakes[i].Color = new Color(241 - randColor, 255 - randColor, 255 - randColor) * Opacity;
                // The first scatter uses Bounds without Offset, unlike the wrapping in Update and
                // MoveSnow.
                int randX = _random.Next((int)Bounds.X, (int)Bounds.Right);
                int randY = _random.Next((int)Bounds.Y, (int)Bounds.Bottom);
                _snowflakes[i].Position = new Vector2((float)randX, (float)randY);
            }
		}

        public void Update(float elapsedTime)
        {
            if (!IgnoreGlobalWind)
            {
                UpdateWind();
            }
            Vector2 topLeft = new Vector2((float)Bounds.X, (float)Bounds.Y) + Offset;
            Vector2 bottomRight = new Vector2((float)Bounds.Right, (float)Bounds.Bottom) + Offset;
            // The count is rebuilt on every update: it starts at MaxSnowflakes - 1 and loses one
            // for each flake flagged for removal this frame.
            CountActiveFlakes = MaxSnowflakes - 1;
            for (int i = 0; i < MaxSnowflakes; i++)
            {
                float num = _random.NextFloat();
                if (num > 0.5f)
                {
                    num -= 0.5f;
                }
                else
                {
                    num = -num;
                }
                _snowflakes[i].RandomVelocity += num * 0.2f;
                if (_snowflakes[i].RandomVelocity > MaxRandomSpeed)
                {
                    _snowflakes[i].RandomVelocity = MaxRandomSpeed;
                }
                else if (_snowflakes[i].RandomVelocity < -MaxRandomSpeed)
                {
                    _snowflakes[i].RandomVelocity = -MaxRandomSpeed;
                }
                // Positive wind pushes flakes left: with drift 0.1, WindSpeed 1.0 and
                // WindDampening 0.5 the flake moves by -0.4.
                _snowflakes[i].Position.X += _snowflakes[i].RandomVelocity - SnowEffect.WindSpeed * WindDampening;
                float num2 = _random.NextFloat();
                if (num2 > 0.5f)
                {
                    num2 -= 0.5f;
                }
                else
                {
                    num2 = -num2;
                }
                _snowflakes[i].Position.Y += _snowflakes[i].Velocity.Y + num2;

                bool remove = false;

                // Sideways wrapping allows 10 pixels of slack past the offset edges, and the flake
                // re-enters at the opposite edge.
                if (_snowflakes[i].Position.X < topLeft.X - 10f)
                {
                    if (RenewFlakes)
                    {
                        _snowflakes[i].Position.X = bottomRight.X;
                    }
                    else
                    {
                        remove = true;
                    }
                }
                else if (_snowflakes[i].Position.X > bottomRight.X + 10f)
                {
                    if (RenewFlakes)
                    {
                        _snowflakes[i].Position.X = topLeft.X;
                    }
                    else
                    {
                        remove = true;
                    }
                }
                // The bottom test uses Bounds without Offset, and a renewed flake restarts at the
                // top at a random X.
                if (_snowflakes[i].Position.Y > Bounds.Bottom)
                {
                    if (RenewFlakes)
                    {
                        _snowflakes[i].Position.X = _random.Next((int)topLeft.X, (int)bottomRight.X);
                        _snowflakes[i].Position.Y = Bounds.Y;
                    }
                    else
                    {
                        remove = true;
                    }
                }

                // Without RenewFlakes a flake is only counted out; it stays in the array and is
                // still moved and drawn.
                if (remove)
                {
                    CountActiveFlakes--;
                }
            }
        }

        public void Draw(SpriteBatch sb)
        {
            // Arms one wind step for the next update.
            SnowEffect._updateWind = true;
            for (int i = 0; i < MaxSnowflakes; i++)
            {
                sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)_snowflakes[i].Position.X, (int)_snowflakes[i].Position.Y, 1, 1), _snowflakes[i].Color);
            }
        }

		/// <summary>
		/// Scatters every flake uniformly over area shifted by Offset; Reset calls this with
		/// Bounds.
		/// </summary>
		public void MoveSnow(Rectangle area)
		{
			Vector2 topLeft = new Vector2((float)area.X, (float)area.Y) + Offset;
			Vector2 bottomRight = new Vector2((float)area.Right, (float)area.Bottom) + Offset;
			for (int i = 0; i < MaxSnowflakes; i++)
			{
				_snowflakes[i].Position = new Vector2((float)_random.Next((int)topLeft.X, (int)bottomRight.X), (float)_random.Next((int)topLeft.Y, (int)bottomRight.Y));
			}
		}

        public void Reset()
        {
            MoveSnow(Bounds);
        }
    }
}
