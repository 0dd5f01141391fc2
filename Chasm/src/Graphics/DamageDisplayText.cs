/*
 * Animates a floating damage number: Update counts down WaitTime first, then shows it for 0.7
 * seconds, fading from 0.3 seconds on, and returns false when done. Non-player numbers drift up a
 * quarter pixel per call, and both scale axes are eased toward 1.
 */
using Chasm.Gameplay;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using welsalor.common;

namespace Chasm.Graphics
{
    public class DamageDisplayText
    {
        public const float MaxDisplay = 0.7f;
        private const float waitTime = 0.3f;

        public Vector2 Position;

        public float ElapsedTime;

		public int Value;

        public Color Color;

        public float Alpha;

        public float WaitTime;

        public Vector2 Scale;

        /// <summary>
        /// This will tell the update method to act differently.
        /// </summary>
        public bool IsPlayer;

        public bool Update(float elapsedTime)
        {
            if (WaitTime > 0)
            {
                WaitTime -= elapsedTime;
                return true;
            }

            ElapsedTime += elapsedTime;
            if (ElapsedTime > MaxDisplay)
                return false;
            if (ElapsedTime > waitTime)
                Alpha = 1 - ((ElapsedTime - waitTime) / (MaxDisplay - waitTime));

            if(!IsPlayer)
                Position.Y -= 4 * (1/16f);

            if (Scale.X != 1)
                Scale.X = Utility.HeadToFloat(Scale.X, 1, IsPlayer ? .08f : .25f);

            if (Scale.Y != 1)                                                       //--- Ditto for Scale Y
                Scale.Y = Utility.HeadToFloat(Scale.Y, 1, IsPlayer ? .08f : .04f);

            return true;
        }
    }
}
