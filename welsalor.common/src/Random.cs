namespace welsalor.common
{
    /// <summary>
    /// A generator made from a seed for results that must come out the same every time for that
    /// seed, such as a level-up's stat pick in one world.
    /// </summary>
    public class Random : FastRandom
    {
        public Random(int seed) : base(seed)
        {
        }
    }
}
