using Microsoft.Xna.Framework;
using welsalor.common.Scripting;

namespace welsalor.common.Graphics
{
    /// <summary>
    /// The point a Camera2D follows through TrackingPoly; the owner moves it every frame.
    /// </summary>
    public class CameraPosition : IPositional
    {
        public Vector2 Position { get; set; }
    }
}
