using System;

namespace welsalor.common.Tween
{
    /// <summary>
    /// Easing along powers of two.
    /// Each function takes the time elapsed, the start value, the change and the duration (the
    /// TweeningFunction signature) and returns the value at that time.
    /// </summary>
    public static class Exponential
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            if (t == 0)
                return b;
            return c * (float)Math.Pow(2, 10 * (t / d - 1)) + b;
        }

        public static float EaseInOut(float t, float b, float c, float d)
        {
            if (t == 0)
                return b;
            if (t == d)
                return b + c;
            t /= d / 2;
            if (t < 1)
                return c / 2 * (float)Math.Pow(2, 10 * (t - 1)) + b;
            t -= 1;
            return c / 2 * (-(float)Math.Pow(2, -10 * t) + 2) + b;
        }
    }
}
