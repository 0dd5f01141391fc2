namespace welsalor.common.Tween
{
    /// <summary>
    /// Easing along t to the fourth.
    /// Each function takes the time elapsed, the start value, the change and the duration (the
    /// TweeningFunction signature) and returns the value at that time.
    /// </summary>
    public static class Quartic
    {
        public static float EaseInOut(float t, float b, float c, float d)
        {
            t /= d / 2;
            if (t < 1)
                return c / 2 * t * t * t * t + b;
            t -= 2;
            return -c / 2 * (t * t * t * t - 2) + b;
        }
    }
}
