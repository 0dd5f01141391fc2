using System;

namespace welsalor.common
{
    /// <summary>
    /// A small xorshift random number generator. The same seed always gives the same sequence,
    /// which the world generator relies on to rebuild a world from its seed.
    /// </summary>
    public class FastRandom
    {
        private const double IntToUnit = 1.0 / (uint.MaxValue + 1.0);

        /// <summary>
        /// Hands out seeds to generators created without one, so two made at once still differ.
        /// </summary>
        private static readonly System.Random SeedSource = new System.Random();

        private uint _x, _y, _z, _w;

        public FastRandom()
        {
            int seed;
            lock (SeedSource)
            {
                seed = SeedSource.Next();
            }
            Reinitialise(seed);
        }

        public FastRandom(int seed)
        {
            Reinitialise(seed);
        }

        /// <summary>
        /// Restarts the sequence from the given seed.
        /// </summary>
        public void Reinitialise(int seed)
        {
            // Each of the four words of state is spread from the seed, so nearby seeds part at once;
            // w must never be zero.
            _x = (uint)seed * 1431655781u + 1013904223u;
            _y = _x * 1664525u + 1013904223u;
            _z = _y * 1664525u + 1013904223u;
            _w = (_z * 1664525u + 1013904223u) | 1u;
        }

        private uint NextUInt()
        {
            uint t = _x ^ (_x << 11);
            _x = _y;
            _y = _z;
            _z = _w;
            _w = (_w ^ (_w >> 19)) ^ (t ^ (t >> 8));
            return _w;
        }

        /// <summary>
        /// A number from min up to but not including max. Throws if max is less than min.
        /// </summary>
        public int Next(int min, int max)
        {
            if (max < min)
            {
                throw new ArgumentOutOfRangeException("max", "max must be at least min");
            }
            long range = (long)max - min;
            return (int)(min + (long)(NextUInt() * IntToUnit * range));
        }

        /// <summary>
        /// A number from 0 up to but not including 1.
        /// </summary>
        public double NextDouble()
        {
            return NextUInt() * IntToUnit;
        }

        /// <summary>
        /// A number from 0 up to but not including 1; 24 bits, so the cast never rounds up to 1.
        /// </summary>
        public float NextFloat()
        {
            return (NextUInt() >> 8) * (1f / 16777216f);
        }
    }
}
