/*
 * Declares enums, small structs and interfaces shared across the game: directions, damage and
 * movement states, input actions, equipment slots, tile shapes and types, and the contracts for
 * collidable, throwable and asynchronous objects. None of them holds logic; other code stores and
 * compares their values, so member order sets each enum's numeric value and its default.
 */
using welsalor.common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Chasm
{
    /// <summary>
    /// None is 0, so an unset ActionState means no action.
    /// </summary>
    public enum ActionState
    {
        None,
        Attacking,
        UsingItem,
    }

    public enum CrateDropType
    {
        Predetermined, //this is default lets the crate determine what is on it.
        HealthPickup,
    }

    public enum DamageType
    {
        None, //HealthZappers will fall in this category
        Hit,
        Cut,
        Fire,
        Poison,
        Holy,
        Lightning,
        Ice,
    }

    /// <summary>
    /// Right is 0, so an unset Direction, such as IPositionable.Facing left at its default, reads
    /// as Right.
    /// </summary>
    public enum Direction
    {
        Right,
        Left,
        Up,
        Down,
    }

    public enum GameMode
    {
        Normal,
        Arcade,
    }

    /// <summary>
    /// Success and Failed are separate flags, so both can be false, as in default(GenericResult);
    /// Ex can carry an exception alongside them.
    /// </summary>
    public struct GenericResult
    {
        public bool Success;
        public bool Failed;
        public System.Exception Ex;
    }

    /// <summary>
    /// Started and Done report progress, while Begin and Conclude are the two calls an operation
    /// exposes.
    /// </summary>
    public interface IAsyncOperation
    {
        bool Started { get; }
        bool Done { get; }
        void Begin();
        void Conclude();
    }

    public interface ICollidable
    {
        /// <summary>
        /// object is alive
        /// </summary>
        bool IsAlive { get; }
        /// <summary>
        /// able to collide
        /// </summary>
        bool IsCollidable { get; }
        /// <summary>
        /// it is a one way platform
        /// </summary>
        bool IsOneWay { get; }
        /// <summary>
        /// should the body part be ignored(bombs/explosions will not have damage area, only "body" area)
        /// </summary>
        bool IgnoreBody { get; }
        Rectangle BoundingBox { get; }
    }

    /// <summary>
    /// Every member except Bounds is settable, so code handling a thrown object can move it, change
    /// its velocity and bounce limit, and end it with Kill.
    /// </summary>
    public interface IThrowable
    {
        Rectangle Bounds { get; }
        Vector2 CenterPosition { get; set; }
        bool HitGround { get; set; }
        int MaxBounceCount { get; set; }
        Vector2 Velocity { get; set; }
        void Kill();
    }

    public enum InputAction
    {
        MoveLeft,
        MoveRight,
        MoveUp,
        MoveDown,
        Jump,
        LeftHand,
        RightHand,
        Backdash,
        CharacterMenu,
        Map,
        BumperLeft,
        BumperRight,
    }

    public enum InputType
    {
        None,
        Keyboard,
        Gamepad,
    }

    /// <summary>
    /// Dead is the first member, so the default MovementState value is Dead.
    /// </summary>
    public enum MovementState
    {
        Dead,
        Falling,
        Standing,
        Walking,
        Jumping,
        Flipping,
        Hanging,
        Climbing,
        KnockedBack,
        WallSlide,
        WallJump,
        Crouch,
        Sliding,
        Parachuting,
        Divekick,
        Swimming,
        Elevator,
        GetSpecialItem,
        OpenChest,
        Sleeping,
        Grabbed,
        Tangled,
        Strafing,
        Sitting,
        DoorEntering,
        DoorExiting,
        BackDash,
        CanaryTransport,
        HardLanding,
        Pushing,
        Digging,
        IntroWait,
        Saving,
        EndingLay,
        Warping,
    }

    public enum NPCBehaviour
    {
        None,
        AlwaysFace,//face the left or right but do nothing
        Patrol,
    }

    public enum PlayerEQSpot
    {
        WeaponHand,
        ItemHand,
        Head,
        Body,
        Feet,
        Acc1,
        Acc2,
    }

    /// <summary>
    /// The two flags are independent, so a hit can be recorded as blocked, landed, both or neither.
    /// </summary>
    public struct PlayerHitInfo
    {
        public bool WasBlocked;
        public bool WasHit;
    }

    public enum PlayerStatus
    {
        Normal,
        Poisoned,
        Cursed,
    }

    /// <summary>
    /// Byte-backed, so each value fits in one byte.
    /// </summary>
    public enum ShrineType : byte
    {
        FortuneBuff,
        ExperienceBuff,
        Protection,
        Healing,
        Mana,
        Gem,
        Spell,
    }

    /// <summary>
    /// None is 0, so a default Side means no side; the others run clockwise from Top.
    /// </summary>
    public enum Side : byte
    {
        None,
        Top,
        Right,
        Bottom,
        Left,
    }

    public enum SpecialAction
    {
        None,
        SpecialAction1,
        SpecialAction2,
        SpecialAction3,
        SpecialAction4,
        SpecialAction5,
    }

    /// <summary>
    /// None takes 0, so each TierN has the numeric value N, e.g. Tier3 is 3.
    /// </summary>
    public enum Tier
    {
        None,
        Tier1,
        Tier2,
        Tier3,
        Tier4,
        Tier5,
        Tier6,
        Tier7,
        Tier8,
    }

    /// <summary>
    /// Byte-backed and grouped into ground, ceiling and one-way shapes; None is 0, so an empty tile
    /// is the default.
    /// </summary>
    public enum TileShape : byte
    {
        None,
        //Ground
        Solid,
        GroundHalfSolid,//ignore
        Ground45Left,
        Ground45Right,
        Ground22TopLeft,
        Ground22BottomLeft,
        Ground22BottomRight,
        Ground22TopRight,
        //Ceiling
        CeilingHalfSolid, //ignore
        Ceiling45Left,
        Ceiling45Right,
        Ceiling22BottomLeft,
        Ceiling22TopLeft,
        Ceiling22TopRight,
        Ceiling22BottomRight,


        //OneWay
        Oneway,
        OnewayLeftCorner,
        OnewayRightCorner,
        Oneway45Left,
        Oneway45Right,
        Oneway22TopLeft,
        Oneway22BottomLeft,
        Oneway22BottomRight,
        Oneway22TopRight,

    }

    /// <summary>
    /// Each member is a distinct power of two, so a tile can combine types, e.g. Water | Spikes is
    /// 0x5, and a bitwise AND or HasFlag tests one of them. CeilingSpikes = 8 is the same bit as
    /// 0x8. Normal is 0, meaning no flags set, so testing it with AND always yields 0.
    /// </summary>
    [System.Flags]
    public enum TileType
    {
        Normal = 0,
        Spikes = 0x1,
        Ladder = 0x2,
        Water = 0x4,
        CeilingSpikes = 8,
        WallSpikes = 0x10,
        BoilingBlood = 0x20,
        Sand = 0x40,
        WaterSpike = 0x80,
        Gas = 0x100,
        Sludge = 0x200,
        ElectricRail = 0x400,
        Lava = 0x800,
        Oil = 0x1000,
    }

    /// <summary>
    /// Pixel is 0 and so the default style.
    /// </summary>
    public enum VisualStyle
    {
        Pixel,
        CRT,
    }
}
