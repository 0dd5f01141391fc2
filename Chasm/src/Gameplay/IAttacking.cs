namespace Chasm.Gameplay
{
    /// <summary>
    /// Marks an object that deals damage to the player by itself, such as a boss pattern, so it
    /// can be handed to Player.Hit as the sender.
    /// </summary>
    public interface IAttacking
    {
    }
}
