/*
 * Contract for a timed keyframe: queue time, duration, a blocking flag, an initializer, and a
 * per-frame Update that returns a bool.
 */
using Microsoft.Xna.Framework;

namespace welsalor.common.Scripting
{
    public interface IKeyFrame
    {
        bool IsBlocking { get; }
        int QueTime { get; set; }
        int Duration { get; set; }
        bool Update(float elapsedTime);
        void Intialize();
    }
}
