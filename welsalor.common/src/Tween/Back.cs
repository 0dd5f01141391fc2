namespace welsalor.common.Tween
{
    /// <summary>
    /// Easing that overshoots a little past each end.
    /// Each function takes the time elapsed, the start value, the change and the duration (the
    /// TweeningFunction signature) and returns the value at that time.
    /// </summary>
    public static class Back
    {
        private const float Overshoot = 1.70158f * 1.525f;

        public static float EaseInOut(float t, float b, float c, float d)
        {
            const float s = Overshoot;
            t /= d / 2;
            if (t < 1)
                return c / 2 * (t * t * ((s + 1) * t - s)) + b;
            t -= 2;
            return c / 2 * (t * t * ((s + 1) * t + s) + 2) + b;
        }
    }
}
