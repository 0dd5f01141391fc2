using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Discord.Tween;

namespace Discord.Graphics
{
    /// <summary>
    /// Where is the camera focused
    /// </summary>
    public enum CameraEffectMode { None, Idle, TweenToPosition, TweenToTracking, MoveToPosition, Shake };
}
