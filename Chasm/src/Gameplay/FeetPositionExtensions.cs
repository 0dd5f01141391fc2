namespace Chasm.Gameplay
{
    /// <summary>
    /// Converts between the surface a crawler's feet rest on and the Direction stored in SpawnData
    /// and EnemyInfo: feet on the floor face Down, on the ceiling Up, on a wall toward that wall.
    /// </summary>
    public static class FeetPositionExtensions
    {
        public static Direction ToDirection(this FeetPosition feet)
        {
            switch (feet)
            {
                case FeetPosition.Top:
                    return Direction.Up;
                case FeetPosition.Right:
                    return Direction.Right;
                case FeetPosition.Left:
                    return Direction.Left;
                default:
                    return Direction.Down;
            }
        }

        public static FeetPosition ToFeetPosition(this Direction direction)
        {
            switch (direction)
            {
                case Direction.Up:
                    return FeetPosition.Top;
                case Direction.Right:
                    return FeetPosition.Right;
                case Direction.Left:
                    return FeetPosition.Left;
                default:
                    return FeetPosition.Bottom;
            }
        }
    }
}
