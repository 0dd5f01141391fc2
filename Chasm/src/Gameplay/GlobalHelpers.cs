using System;
using Chasm.Platforms;
using welsalor.common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using welsalor.common.Scripting.ScriptEditor;

namespace Chasm.Gameplay
{
    /// <summary>
    /// The default value (0) is Blood.
    /// </summary>
    public enum BloodType
    {
        /// <summary>
        ///       red blood for the humanoid look
        /// </summary>
        Blood,
        //green blood for aliens or monsters.
        Other,
        None,

    }

    public enum BranchDirection
    {
        Left,
        Right,
        Random,
    }

    /// <summary>
    /// For IInteractable objects to define what type of conversation they are requesting.
    /// </summary>
    public enum ConversationType
    {
        None,
        Intialization,
    }

    public enum ConveyorDirection
    {
        None,
        Left,
        Right,
    }

    /// <summary>
    /// Ordered from easiest to hardest, so numeric comparisons follow difficulty.
    /// </summary>
    public enum Difficulty
    {
        Easy,
        Normal,
        Hard,
        Nightmare
    }

    /// <summary>
    /// Simple class to keep track  of killing a certain count of a type of enemie
    /// eg. spawn a new enemies when all the rats are killed
    /// 
    /// </summary>
    public struct EnemyCounter
    {
        public int Current;
        public int Needed;
        public bool Unlocked;
        public bool DroppedUncommon;
        public bool DroppedRare;
    }

    public enum EnemyState
    {
        Idle,
        Patrol,
        Seek,
        Attack,
        Attack2,
        Attack3,
        Attack4,
        Defend,
        Flee,
        Jump,
        Fall,
        Hover,
        KnockedBack,
        Dead,
        IdleTransition,
        Vulnerable,
        Strafing,
        Block,
        Spawning,
        Despawning,
    }

    public enum ExplosionType
    {
        Normal,
        Gas,
        Columns,
        ColumnsTall,
        GroundFire,
        FlameColumn,
        Molotov1,
        Molotov2,
        Molotov3,
    }
}
