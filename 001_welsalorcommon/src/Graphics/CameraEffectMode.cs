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
    }
}
