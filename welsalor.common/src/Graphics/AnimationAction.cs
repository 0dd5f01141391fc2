/*
 * Names two animation actions, Play and PlayWait, with implicit values zero and one.
 */
namespace welsalor.common.Graphics
{
    public enum AnimationAction
    {
        Play,
        PlayWait,
    }
}
