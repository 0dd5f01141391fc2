using System;

namespace welsalor.common.Tween
{
    /// <summary>
    /// Easing that springs around the end value like a plucked string.
    /// Each function takes the time elapsed, the start value, the change and the duration (the
    /// TweeningFunction signature) and returns the value at that time.
    /// </summary>
    public static class Elastic
    {
        public static float EaseOut(float t, float b, float c, float d)
        {
            if (t == 0)
                return b;
            t /= d;
            if (t == 1)
                return b + c;
            float p = d * 0.3f;
            float s = p / 4;
            return c * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t * d - s) * (2 * Math.PI) / p) + c + b;
        }

        public static float EaseInOut(float t, float b, float c, float d)
        {
            if (t == 0)
                return b;
            t /= d / 2;
            if (t == 2)
                return b + c;
            float p = d * (0.3f * 1.5f);
            float s = p / 4;
            t -= 1;
            if (t < 0)
                return -0.5f * (c * (float)Math.Pow(2, 10 * t) * (float)Math.Sin((t * d - s) * (2 * Math.PI) / p)) + b;
            return c * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t * d - s) * (2 * Math.PI) / p) * 0.5f + c + b;
        }
    }
}
