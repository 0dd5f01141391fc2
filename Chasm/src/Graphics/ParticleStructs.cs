/*
 * Defines small value types for a coloured pixel at integer coordinates, a timed particle keyframe
 * callback, and an indexed rock.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Graphics;
using welsalor.common;

namespace Chasm.Graphics
{
    public struct PixelEffectInfo
    {
        public Color Color;
        public int X;
        public int Y;
    }

    public struct ParticleKeyFrame
    {
        public float Time;
        /// <summary>
        /// A parameterless Action delegate.
        /// </summary>
        public Action Method;
        public bool UIElement;       
    }

    public struct Rock
    {
        public Vector2 Position;
        public int Index;
        public bool Active;
    }
}
