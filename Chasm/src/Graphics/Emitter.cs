/*
 * Holds the per-run state of one emitter, which ParticleEngine takes from a pool, resets in
 * IntializeEmitter and advances in Update until ParticleCount particles are released.
 */
namespace Chasm.Graphics
{
    using Chasm.Gameplay;
    using Microsoft.Xna.Framework;

    public class Emitter
    {
        public int AmountReleased;
        public float CustomDirection;
        public float ElapsedTime;
        public int GroupId;
        public bool Loop;
        public float ParticleCount;
        public ParticlePresets Presets;
        /// <summary>
        /// Seconds between releases, the inverse of the preset rate; zero means no wait between
        /// releases.
        /// </summary>
        public float ReleaseRate;
        public float ReleaseTime;
        public float ReleaseTimer;
        public Vector2 SpawnPosition;
        public Rectangle SpawnRect;
        public IPositionable TrackingBody;
        public bool UIElement;

        public bool IsForeground { get; set; }

        public ColorParam ColorParam;


    }

}
