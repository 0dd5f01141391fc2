using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Scripting;
using welsalor.common.Scripting.Interfaces;
using Chasm.Graphics;

namespace Chasm.Gameplay
{
    /// <summary>
    /// Defines an object that has an child sapwned for it and notifies it when the child dies.
    /// </summary>
    public interface IEnemyParent
    {
        void ChildKilled(Enemy child);
    }

    public interface IBoss
    {
        void ActivateBoss();
    }

    /// <summary>
    /// This interface is used to declare an object that contains a CameraBounds property.
    /// </summary>
    public interface ICameraBounds
    {
        /// <summary>
        /// Exposes the camera bounds and the camera offset switch, both marked AllowEdit.
        /// </summary>
        [AllowEdit]
        Rectangle CameraBounds { get; set; }
        [AllowEdit]
        bool OffsetCamera { get; set; }
    }

    public interface ICrateSpawn
    {
        /// <summary>
        /// Takes a list owned by the caller instead of returning a new one.
        /// </summary>
        void GetCrateSpawnsList(List<Item> item);
    }

    /// <summary>
    /// Riders are registered per Body, and ContainsRider allows a check before adding or removing
    /// one.
    /// </summary>
    public interface IRideController
    {
        Vector2 Velocity { get; set; }
        void AddRider(Body body);
        void RemoveRider(Body body);
        bool ContainsRider(Body body);
    }

    /// <summary>
    /// Used to tell scripts in a room aboput various tiles
    /// </summary>
    public struct RaycastResult
    {
        /// <summary>
        /// Weather or not the cast hit something
        /// </summary>
        public bool Hit;
        /// <summary>
        /// The shape of the selected tile
        /// </summary>
        public TileShape Shape;
        /// <summary>
        /// The side of the tile that was hit when catsing the ray
        /// </summary>
        public Direction SideHit;
        /// <summary>
        /// Denotes the type of collision found
        /// </summary>
        public TileType Type;

        /// <summary>
        /// Weather or not the cast hit a prop
        /// </summary>
        public bool IsProp;
        /// <summary>
        /// In a default RaycastResult, Prop and RideController are null and Hit, IsProp and
        /// IsOneWay are false.
        /// </summary>
        public ICollidable Prop;

        public bool IsOneWay;

        public IRideController RideController;
    }

    /// <summary>
    /// A default HitResult has Blocked and IsHit false and an empty Overlap.
    /// </summary>
    public struct HitResult
    {
        public bool Blocked;
        public bool IsHit;
        public Rectangle Overlap;
        public HitboxStats Stat;
    }

    /// <summary>
    /// Sides run clockwise from Top = 0 to Left = 3.
    /// </summary>
    public enum FeetPosition
    {
        Top,
        Right,
        Bottom,
        Left
    }

    /// <summary>
    /// this enum is used when spawning an enemy and allows you to change the flip state
    /// of the enemy to face a certain direction.
    /// </summary>
    public enum ForceFlip
    {
        /// <summary>
        /// None is zero, so it is the value when nothing is set.
        /// </summary>
        None,
        Vert,
        NotVert
    }

    public enum NpcMenuOption
    {
        Talk,
        Top,
        Buy,
        Sell,
        ShopMenu
    }

    #region Item Information Enumerations

    /// <summary>
    /// Defines a list of gem types.
    /// </summary>
    public enum GemType
    {
        Topaz,
        Amethyst,
        Ruby,
        Sapphire,
        Emerald,
        Diamond,
    }

    public enum ItemRarity
    {
        Common,
        Unique,
        Legendary
    }

    public enum PotionType
    {
        Health,
        Mana,
        Elixir,
        PoisonAntidote,
        CurseAntidote,
        Shield,
        Fury,
        Sight,
        SlowTime,
        Speed,
        Empty
    }

    #endregion

    #region Animation Enumerations

    public enum FamiliarState
    {
        Idle,
        Attack,
        Pickup,
        Seek,
        Attack2,
    }

    public enum ShamanSpawns
    {
        Left,
        Right,
        Mid
    }

    #endregion

    #region Enemy Flow Enumerations

    public enum Resistance
    {
        Normal,
        VeryWeak,
        Weak,
        Strong,
        Immune
    }

    /// <summary>
    /// The first six members are single bits from 1 to 32. Every member from Stunned on is a sum of
    /// two powers of two and shares bits with others: Stunned is 40, the bits of Fortune (8) and
    /// Protection (32) together.
    /// </summary>
    [Flags]
    public enum StatusEffectType
    {
        None = 0,
        StatBuff = (1 << 0),
        Poison = (1 << 1),
        Cursed = (1 << 2),
        Fortune = (1 << 3),
        Experience = (1 << 4),
        Protection = (1 << 5),
        Stunned = 8 + 32,
        Charmed = 16 + 64,
        /// <summary>
        /// SlowTime is 160 (32 + 128) and shares the Protection bit; Sight is 320 (64 + 256) and
        /// shares bit 64 with Charmed.
        /// </summary>
        SlowTime = 160,
        Sight = 320,
        Bleed = 640,
        Speed = 1280
    }

    #endregion

    public enum PickupType
    {
        None,
        Item,
        PowerUp,
        Mana,
        HealthSmall,
        HealthLarge,
        RandomFood,
    }

    public enum SpellSpawnType
    {
        None,
        Door,
        Platform,
        key,
    }

    #region Projectile Enumerations

    /// <summary>
    /// Defines the category of a projectile.
    /// </summary>
    public enum ProjectileCategory
    {
        Player,
        Enemy,
        Trap
    }

    /// <summary>
    /// List of available projectile types
    /// </summary>
    public enum ProjectileType
    {
        None,
        BoomeRang,
        Arch,
        LightArch,
        Homing,
        Rotating,
        Spiral,
        Sign,
        Simple,
    }

    #endregion
  
    #region Room Oriented Enumerations

    /// <summary>
    /// List of available room fade types.
    /// </summary>
    public enum FadeType
    {
        Normal,
        Circle,
    }

    #region Fade Enumerations

    /// <summary>
    /// Members follow the order of a fade: out, fully faded, then in.
    /// </summary>
    public enum FadeState
    {
        None,
        FadingOut,
        Faded,
        FadingIn,
    }
    /// <summary>
    /// List of available transition actions.
    /// </summary>
    public enum TransitionAction
    {
        None,
        ChangeRoom,
        ChangeSubArea,
        Hold,
        Callback
    }

    #endregion

    #endregion

    #region Feature Enumerations

    /// <summary>
    /// Defines where an item goes.
    /// </summary>
    public enum ItemSpot
    {
        /// <summary>
        /// Written in hex but counted as plain numbers, and no member uses 0x04.
        /// </summary>
        Unknown = 0x0,
        WeaponHand = 0x01,
        Head = 0x02,
        Body = 0x03,
        Accessory = 0x05,
        Inventory = 0x06,
        Gold = 0x07,
        ItemHand = 0x08
    }

    public enum IngredientType
    {
        Iron,
        Silver,
        Gold,
        Platinum,
        Meteorite
    }

    #endregion

    public enum SliceInfoType
    {
        None,
        Enemy,
        ColorArray
    }

    public enum SpikeState
    {
        Idle,
        Waiting,
        Raising,
        Retracting
    }

    #region Behavior Enumerations

    public enum PatternState
    {
        None,
        Seek,
    }

    #endregion 

    #region Transition Enumerations

    public struct SetupDoorInfo
    {
        public Side side;
        public int ScreenY;
        public RoomInstance instance;
        public int DestY;
    }

    #endregion

    /// <summary>
    /// Being a struct, a HitTime is copied on assignment, so changing time on a copy leaves the
    /// stored entry unchanged.
    /// </summary>
    public struct HitTime
    {
        public Enemy Enemy;
        public float time;
    }

    #region Spawn Enumerations

    public enum SpawnType
    {
        Item,
        Enemy,
        ProfilePicture
    }

    #endregion

    #region Features Enumerations

    /// <summary>
    /// None is zero and the tiers follow as 1 to 3, so Tier2 is 2.
    /// </summary>
    public enum UnlockTier
    {
        None,
        Tier1,
        Tier2,
        Tier3
    }

    #endregion
}
