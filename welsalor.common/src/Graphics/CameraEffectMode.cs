namespace welsalor.common.Graphics
{
    /// <summary>
    /// Current camera behaviour mode.
    /// </summary>
    public enum CameraEffectMode
    {
        None,
        Idle,
        TweenToPosition,
        TweenToTracking,
        MoveToPosition,
        Shake,
        /// <summary>
        /// The shake mode under the name the game checks before rumbling the pad.
        /// </summary>
        Rumble = Shake,
    }
}
