using Microsoft.Xna.Framework;

namespace Chasm.Graphics
{
    /// <summary>
    /// Keeps the configuration for trail effects
    /// </summary>
    public struct TrailConfig
    {
        /// <summary>
        /// Being a struct, a copied config keeps its own ElapsedTime.
        /// </summary>
        public float SpawnRate;
        public float FadeTime;
        public float ElapsedTime;
    }
}
