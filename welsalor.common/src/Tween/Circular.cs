using System;

namespace welsalor.common.Tween
{
    /// <summary>
    /// Easing along a quarter circle.
    /// Each function takes the time elapsed, the start value, the change and the duration (the
    /// TweeningFunction signature) and returns the value at that time.
    /// </summary>
    public static class Circular
    {
        public static float EaseOut(float t, float b, float c, float d)
        {
            t = t / d - 1;
            return c * (float)Math.Sqrt(1 - t * t) + b;
        }

        public static float EaseInOut(float t, float b, float c, float d)
        {
            t /= d / 2;
            if (t < 1)
                return -c / 2 * ((float)Math.Sqrt(1 - t * t) - 1) + b;
            t -= 2;
            return c / 2 * ((float)Math.Sqrt(1 - t * t) + 1) + b;
        }
    }
}
