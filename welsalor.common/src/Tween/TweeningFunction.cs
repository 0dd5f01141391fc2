/*
 * Easing delegate shape: elapsed time, start value, change and duration go in, and the eased value
 * comes out.
 */
using Microsoft.Xna.Framework;

namespace welsalor.common.Tween
{
    public delegate float TweeningFunction(float timeElapsed, float start, float change, float duration);
}
