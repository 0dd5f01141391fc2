using System;

namespace Discord
{
    /// <summary>
    /// Flyweight pattern for enemies, projectiles, particles, and anything else
    /// </summary>
    public interface IPoolable
    {
        /// <summary>
        /// Slot position of this object inside its pool; the pool owns and assigns it.
        /// </summary>
        int Index { get; set; }
        bool Used { get; set; }
        bool Update(float Elapsed);
    }
}
