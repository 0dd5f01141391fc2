using System;

namespace welsalor.common.Tween
{
    /// <summary>
    /// Easing that bounces like a dropped ball.
    /// Each function takes the time elapsed, the start value, the change and the duration (the
    /// TweeningFunction signature) and returns the value at that time.
    /// </summary>
    public static class Bounce
    {
        public static float EaseInOut(float t, float b, float c, float d)
        {
            if (t < d / 2)
                return (c - BounceOut(d - t * 2, 0, c, d)) * 0.5f + b;
            return BounceOut(t * 2 - d, 0, c, d) * 0.5f + c * 0.5f + b;
        }

        private static float BounceOut(float t, float b, float c, float d)
        {
            t /= d;
            if (t < 1 / 2.75f)
                return c * (7.5625f * t * t) + b;
            if (t < 2 / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return c * (7.5625f * t * t + 0.75f) + b;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return c * (7.5625f * t * t + 0.9375f) + b;
            }
            t -= 2.625f / 2.75f;
            return c * (7.5625f * t * t + 0.984375f) + b;
        }
    }
}
