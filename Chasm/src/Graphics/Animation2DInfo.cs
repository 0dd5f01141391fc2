namespace Chasm.Graphics
{
    using System.Collections.Generic;
    using Chasm.Gameplay;
    using Microsoft.Xna.Framework;
    using welsalor.common;
    using welsalor.common.Graphics;

    /// <summary>
    /// The definition of one animation, shared by every Animation2D that plays it: the atlas strip,
    /// frame layout and timing, and per-frame hitboxes, collision polygons, sounds and named
    /// reference points. Database fills it; Initialize runs once, when the first animation is
    /// built from it.
    /// </summary>
    public class Animation2DInfo
    {
        public string Name;

        /// <summary>
        /// The Database.TextureAtlas key of the strip; also the key of its pixels in
        /// Database.ColorData.
        /// </summary>
        public string AtlasKey;

        public AtlasTexture AtlasTexture;

        public Point FrameSize;
        public int TotalFrames;

        /// <summary>
        /// Frames in one row of the strip; the frames wrap to the next row after this many.
        /// </summary>
        public int FramesPerRow;

        public float TimePerFrame;
        public bool IsLoop;

        /// <summary>
        /// A looping animation stops after playing this many seconds; 0 loops without end.
        /// </summary>
        public float LoopMaxElapsed;

        public float DelayedStart;
        public bool RandomFrameStart;

        /// <summary>
        /// The frame that fires Animation2D.ActionFrame; -1 for none.
        /// </summary>
        public int ActionFrame = -1;

        public Vector2 Origin;
        public Point FlipOffset;

        public Dictionary<int, List<Hitbox>> Hitboxes;
        public Dictionary<int, List<Polygon>> Polygones;
        public Dictionary<int, SoundEvent> Sounds;
        public Dictionary<string, Vector2> ReferencePoints;

        [JsonIgnore]
        public bool Intialized;

        /// <summary>
        /// Frames per second of the clip.
        /// </summary>
        public float FPS => 1f / TimePerFrame;

        /// <summary>
        /// Looks up the atlas image when only its key is set and gives every per-frame table an
        /// empty dictionary when none was loaded, so playback can look frames up freely.
        /// </summary>
        public void Initialize()
        {
            if (AtlasTexture == null && AtlasKey != null)
                AtlasTexture = Database.GetAtlasTexture(AtlasKey);
            if (Hitboxes == null)
                Hitboxes = new Dictionary<int, List<Hitbox>>();
            if (Polygones == null)
                Polygones = new Dictionary<int, List<Polygon>>();
            if (Sounds == null)
                Sounds = new Dictionary<int, SoundEvent>();
            if (ReferencePoints == null)
                ReferencePoints = new Dictionary<string, Vector2>();
            Intialized = true;
        }
    }
}
