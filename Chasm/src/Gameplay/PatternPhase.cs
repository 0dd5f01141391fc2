namespace Chasm.Gameplay
{
    /// <summary>
    /// The step a boss pattern is in. A pattern starts at Phase1 and moves through the later
    /// phases in order; Phase0 is the step before a pattern has started. Patterns compare phases
    /// with &lt; and &lt;=, so the values keep this order.
    /// </summary>
    public enum PatternPhase
    {
        Phase0,
        Phase1,
        Phase2,
        Phase3,
        Phase4,
        Phase5,
        Phase6,
        Phase7,
        Phase8,
        Phase9,
        Phase10,
        Phase11,
        Phase12,
        Phase13,
        Phase14,
        Phase15
    }
}
