/*
 * Defines animation facing values and the list of spell kinds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay.Weapons
{
    public enum AnimationDirection
    {
        /// <summary>
        /// Null is zero and so is the default; None is a separate value.
        /// </summary>
        Null,
        None,
        Left,
        Right,
    }

    /// <summary>
    /// Defines a list of spells.
    /// </summary>
    public enum SpellType
    {
        /// <summary>
        /// Unknown is zero; each spell family then has a base entry and two numbered entries.
        /// </summary>
        Unknown,
        Blades,
        Blades1,
        Blades2,
        Axes,
        Axes1,
        Axes2,
        Shuriken,
        Shuriken1,
        Shuriken2,
        Boomerang,
        Boomerang1,
        Boomerang2,
        ProjectileShield,
        ProjectileShield1,
        ProjectileShield2,
        Molotov,
        Molotov1,
        Molotov2,
    }
}
