using System;

namespace welsalor.common.Tween
{
    /// <summary>
    /// Easing along a half cosine wave.
    /// Each function takes the time elapsed, the start value, the change and the duration (the
    /// TweeningFunction signature) and returns the value at that time.
    /// </summary>
    public static class Sinusoidal
    {
        public static float EaseInOut(float t, float b, float c, float d)
        {
            return -c / 2 * ((float)Math.Cos(Math.PI * t / d) - 1) + b;
        }
    }
}
