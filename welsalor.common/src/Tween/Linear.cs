namespace welsalor.common.Tween
{
    /// <summary>
    /// Constant-speed easing.
    /// Each function takes the time elapsed, the start value, the change and the duration (the
    /// TweeningFunction signature) and returns the value at that time.
    /// </summary>
    public static class Linear
    {
        public static float EaseNone(float t, float b, float c, float d)
        {
            return c * t / d + b;
        }

        public static float EaseInOut(float t, float b, float c, float d)
        {
            return c * t / d + b;
        }
    }
}
