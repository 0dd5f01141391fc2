/*
 * Contract for objects that expose a position vector and a facing direction.
 */
using Chasm;
using Microsoft.Xna.Framework;

public interface IPositionable
{
    Vector2 Position { get; }
    Direction Facing { get; }
}
