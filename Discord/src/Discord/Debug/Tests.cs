/*
 * Declares the Tests enum, whose only member, Player, is explicitly set to 1.
 */
using Microsoft.Xna.Framework;

namespace Discord.Debug
{
    public enum Tests { Player = 1 }
}
