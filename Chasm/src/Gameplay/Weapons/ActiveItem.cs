/*
 * Declares a Weapon subtype that adds no members of its own.
 */
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay.Weapons
{
    public class ActiveItem : Weapon
    {
    }
}
