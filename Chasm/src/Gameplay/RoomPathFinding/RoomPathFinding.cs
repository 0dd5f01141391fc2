/*
 * Declares the heuristic choices, node states and debug callback signature used by room path
 * finding.
 */
namespace Chasm.Gameplay.RoomPathFinding
{
    public enum HeuristicFormula
    {
        Manhattan = 1,
        MaxDXDY = 2,
        DiagonalShortCut = 3,
        Euclidean = 4,
        EuclideanNoSQR = 5,
        Custom1 = 6
    }

    /// <summary>
    /// Receives the origin and current coordinates, the node's state, and its total and own costs.
    /// </summary>
    public delegate void PathFinderDebugHandler(int fromX, int fromY, int x, int y, PathFinderNodeType type, int totalCost, int cost);

    public enum PathFinderNodeType
    {
        Start = 1,
        End = 2,
        Open = 4,
        Close = 8,
        Current = 16,
        Path = 32
    }
}
