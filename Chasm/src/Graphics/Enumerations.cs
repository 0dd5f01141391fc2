/*
 * Defines the graphics enumerations for animated effects, looping, trails, mass, blend modes, hit
 * boxes, particle keyframes, shaders and tile rotation. Most are plain ordered lists; BlendType,
 * HitboxType and ShaderType fix their numbers explicitly.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Chasm.Graphics
{
    public enum AnimatedEffectType
    {
        /// <summary>
        /// None is zero, so an unset effect field holds no effect.
        /// </summary>
        None,
        Dust_Large,
        Hit,
        Elixir_hp,
        Elixir_mp,
        Gold_Pickup,
        KeyItem_Pickup,
        Item_Pickup,
        Mana_Pickup,
        Levelup_Effect,
        Healing_Effect,
        Restore_HP,
        Restore_MP,
        Restore_ALL,
        EnemyDeath_Effect,
        EnemyLargeDeath_Effect,
        Cold_Breath,
        Wallslide,
        Land,
        Jump,
        Watersplash,
        WatersplashOut,
        WendigoImpact,
        WendigoLand,
        Water_Bubble,
        EnemyAshes,
        XP_Pickup,
        Spell_groundfire,
        Shrine_buff,
        CriticalHit,
    }

    #region Animated Sprite Enumerations

    /// <summary>
    /// Effects applied to all animations loaded
    /// </summary>
    public enum LoopType
    {
        /// <summary>
        /// Inherit is zero and therefore the default.
        /// </summary>
        Inherit,
        None
    }

    public enum AnimationEffect
    {
        None,
        Trail
    }

    public enum MassType
    {
        HeavyWeight,
        Floating,
        LightWeight
    }

    /// <summary>
    /// Backed by int with explicit values 0 to 6, so each number stays fixed even if entries are
    /// reordered.
    /// </summary>
    public enum BlendType : int
    {
        Normal = 0,
        Additive = 1,
        Screen = 2,
        Darken = 3,
        Lighten = 4,
        Multiply = 5,
        Multiply2x = 6
    }

    #endregion

    #region Hit Bounds Enumerations

    /// <summary>
    /// Defines who should be checking a bounds set for hits
    /// </summary>
    public enum HitboxType : byte
    {
        /// <summary>
        /// Body boxes take 0x00 to 0x02, attacks start at 0x20 and projectiles at 0x40, so the kind
        /// sits in the high bits: Attack2 is 0x21, and 0x21 &amp; 0x60 gives 0x20.
        /// </summary>
        Body1 = 0x00,
        Body2 = 0x01,
        Body3 = 0x02,
        
        Attack1 = 0x20,
        Attack2 = 0x21,
        Attack3 = 0x22,

        Projectile1 = 0x40,
        Projectile2 = 0x41,
        Projectile3 = 0x42
    }

    #endregion

    #region Particle Engine Enumerations
    // These enumerations are used by the particle engine

    public enum KeyFrameType
    {
        Refrence,
        Sound,
    }

    public enum ParticleType
    {
        Pixel,
        Animation
    }

    #endregion

    #region Effects Enumerations

    public enum ShaderType
    {
        /// <summary>
        /// Explicit numbers, so None stays 0 and Heat stays 1.
        /// </summary>
        None = 0,
        Heat = 1,
    }

    #endregion

    public enum TileRotation : byte
    {
        /// <summary>
        /// Four quarter-turn steps stored in a byte, Zero through TwoSeventy numbered 0 to 3.
        /// </summary>
        Zero,
        Ninty,
        OneEighty,
        TwoSeventy
    }
}
