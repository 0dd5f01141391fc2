/*
 * Declares TweeningFunction, which maps elapsed time, start value, change and duration to a float.
 */
namespace Discord.Tween
{
    public delegate float TweeningFunction(float timeElapsed, float start, float change, float duration);
}
