/*
 * Defines entity kinds and the delegate signatures scripts use to lock the camera, change
 * direction or run a transition.
 */
using welsalor.common.Graphics;
using Chasm.Gameplay;

namespace Chasm.Scripting
{
    public enum EntityType
    {
        None,
        Player,
        Enemy
    }

    public static class ScriptDelegates
    {
        public delegate void CameraDelage(CameraLock l);
        public delegate void ChangeDirection(Direction direction);
        public delegate void DoTransition(TransitionAction action);
    }
}
