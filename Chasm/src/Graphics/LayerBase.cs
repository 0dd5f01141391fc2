using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Scripting.Attributes;

namespace Chasm.Graphics
{
    /// <summary>
    /// A drawable layer of a room (tiles, background textures, effects). Holds what every layer
    /// shares: name, visibility, tint, blending and parallax, and saves them after or before the
    /// derived layer's own data, as each derived Save/Load orders it.
    /// </summary>
    public abstract class Layer : IDrawableItem
    {
        /// <summary>
        /// Screen blending: 1 - (1 - src)(1 - dst), which only ever lightens.
        /// </summary>
        public static readonly BlendState Screen = new BlendState
        {
            ColorSourceBlend = Blend.One,
            ColorDestinationBlend = Blend.InverseSourceColor,
            AlphaSourceBlend = Blend.One,
            AlphaDestinationBlend = Blend.InverseSourceAlpha
        };

        /// <summary>
        /// Keeps the larger of source and destination per channel.
        /// </summary>
        public static readonly BlendState Lighten = new BlendState
        {
            ColorBlendFunction = BlendFunction.Max,
            ColorSourceBlend = Blend.One,
            ColorDestinationBlend = Blend.One,
            AlphaBlendFunction = BlendFunction.Max,
            AlphaSourceBlend = Blend.One,
            AlphaDestinationBlend = Blend.One
        };

        /// <summary>
        /// Keeps the smaller of source and destination per channel.
        /// </summary>
        public static readonly BlendState Darken = new BlendState
        {
            ColorBlendFunction = BlendFunction.Min,
            ColorSourceBlend = Blend.One,
            ColorDestinationBlend = Blend.One,
            AlphaBlendFunction = BlendFunction.Min,
            AlphaSourceBlend = Blend.One,
            AlphaDestinationBlend = Blend.One
        };

        /// <summary>
        /// src * dst; transparent source pixels leave the destination as it is.
        /// </summary>
        public static readonly BlendState Multiply = new BlendState
        {
            ColorSourceBlend = Blend.DestinationColor,
            ColorDestinationBlend = Blend.InverseSourceAlpha,
            AlphaSourceBlend = Blend.One,
            AlphaDestinationBlend = Blend.InverseSourceAlpha
        };

        /// <summary>
        /// 2 * src * dst, so mid grey leaves the destination unchanged.
        /// </summary>
        public static readonly BlendState Multiply2x = new BlendState
        {
            ColorSourceBlend = Blend.DestinationColor,
            ColorDestinationBlend = Blend.SourceColor,
            AlphaSourceBlend = Blend.One,
            AlphaDestinationBlend = Blend.InverseSourceAlpha
        };

        [AllowEdit]
        public string Name { get; set; }

        [AllowEdit]
        public bool IsVisible { get; set; }

        [AllowEdit]
        public bool IsParallax { get; set; }

        /// <summary>
        /// How far the layer moves per pixel the camera moves: 1 moves with the world, 0.5 at half
        /// its speed, 0 stays on the screen. Applied only while IsParallax is set.
        /// </summary>
        [AllowEdit]
        public Vector2 Parallax { get; set; }

        [AllowEdit]
        public Color Color { get; set; } = Color.White;

        [AllowEdit]
        public BlendType Blending { get; set; }

        /// <summary>
        /// Pixels added to world positions when the layer is drawn, so that it scrolls at
        /// Parallax times the camera's speed. Zero unless IsParallax is set.
        /// </summary>
        public Vector2 ParallaxOffset
        {
            get
            {
                if (!IsParallax || GlobalShare.Camera == null)
                    return Vector2.Zero;
                Rectangle view = GlobalShare.Camera.ViewPort;
                return new Vector2(view.X, view.Y) * (Vector2.One - Parallax);
            }
        }

        public abstract void Draw(SpriteBatch spriteBatch);

        // Initialize, Update and Reset are hooks for the derived layers, which call the base
        // version from their overrides. The base data needs none of them: ParallaxOffset is
        // worked out from the camera whenever it is read, so it is already right after the
        // camera jumps (World resets the layers then).

        public virtual void Initialize()
        {
        }

        public virtual void Update(float elapsed)
        {
        }

        public virtual void Reset()
        {
        }

        /// <summary>
        /// Expects a batch begun with GlobalShare.CurrentMatrix. A layer that does not blend
        /// normally restarts it with its blend state; PostDraw restores alpha blending.
        /// </summary>
        public void PreDraw(SpriteBatch spriteBatch)
        {
            BlendState blend;
            switch (Blending)
            {
                case BlendType.Additive:
                    blend = BlendState.Additive;
                    break;
                case BlendType.Screen:
                    blend = Screen;
                    break;
                case BlendType.Darken:
                    blend = Darken;
                    break;
                case BlendType.Lighten:
                    blend = Lighten;
                    break;
                case BlendType.Multiply:
                    blend = Multiply;
                    break;
                case BlendType.Multiply2x:
                    blend = Multiply2x;
                    break;
                default:
                    return;
            }
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, blend, SamplerState.PointClamp, null, null, null, GlobalShare.CurrentMatrix);
        }

        public void PostDraw(SpriteBatch spriteBatch)
        {
            if (Blending == BlendType.Normal)
                return;
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, GlobalShare.CurrentMatrix);
        }

        /// <summary>
        /// Writes string Name, bool IsVisible, bool IsParallax, Vector2 Parallax (X, Y as
        /// floats), uint Color (packed RGBA) and int32 Blending. Load reads the same order.
        /// </summary>
        public virtual void Save(BinaryWriter writer)
        {
            writer.Write(Name ?? string.Empty);
            writer.Write(IsVisible);
            writer.Write(IsParallax);
            writer.Write(Parallax);
            writer.Write(Color.PackedValue);
            writer.Write((int)Blending);
        }

        public virtual void Load(BinaryReader reader)
        {
            Name = reader.ReadString();
            IsVisible = reader.ReadBoolean();
            IsParallax = reader.ReadBoolean();
            Parallax = reader.ReadVector2();
            Color = new Color(reader.ReadUInt32());
            Blending = (BlendType)reader.ReadInt32();
        }
    }
}
