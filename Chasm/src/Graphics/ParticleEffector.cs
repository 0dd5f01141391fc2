/*
 * Declares plain data holders: a list of PixelEffectInfo with size and offsets, an empty
 * ParticlePack, and a start time paired with a ParticleType.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Chasm.Graphics;
using welsalor.common;

namespace Chasm.Graphics
{
    public class PixelEffectList : List<PixelEffectInfo>
    {
        public int Width;
        public int Height;
        public Vector2 Offset;
        public Vector2 FlipOffset;
    }

    public class ParticlePack
    {
        
    }

    public class ParticleIntializer
    {
        public float StartTime;
        public ParticleType ParticleType;
    }
}
