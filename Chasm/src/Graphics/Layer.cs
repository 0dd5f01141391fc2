/*
 * Builds a tree of drawable layers: a NestedLayer passes Reset, Update, Initialize, Draw, Save and
 * Load on to its child layers, and ShaderLayer adds an optional full-screen shader pass over what
 * its children draw. Save writes each child's runtime type name before that child's own data, and
 * Load reads the name back to get an instance from Loader.GetLayer, so both must walk the base
 * data, the count and the children in the same order. ShaderLayer's Draw expects the SpriteBatch
 * to be begun on entry and leaves it begun again with the camera transform.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Gameplay;
using welsalor.common;
using welsalor.common.Graphics;
using welsalor.common.Scripting.Attributes;

namespace Chasm.Graphics
{
    public class NestedLayer : Layer
    {
        /// <summary>
        ///     Holds child layers
        /// </summary>
        public List<Layer> Children { get; set; }

        public override void Reset()
        {
            base.Reset();
            // Reset tolerates a null Children list and then resets only the base layer.
            if (Children != null)
                foreach (Layer layer in Children)
                {
                    layer.Reset();
                }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Walks the list from the end, so the last child is drawn first and the first child
            // ends up on top; each child gets PreDraw just before its Draw.
            for (int i = Children.Count - 1; i >= 0; --i)
            {
                var layer = Children[i];

                layer.PreDraw(spriteBatch);
                layer.Draw(spriteBatch);
            }
        }

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
            // A null list is saved as a count of zero, which Load turns into an empty list rather
            // than null.
            if (Children == null)
            {
                writer.Write(0);
                return;
            }
            writer.Write(Children.Count);
            foreach (Layer layer in Children)
            {
                // The type name written here is what Load passes to Loader.GetLayer to recreate
                // the child before the child reads its own data.
                writer.Write(layer.GetType().ToString());
                layer.Save(writer);
            }
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            // Reads in exactly the order Save wrote: base data, child count, then a type name and
            // data per child.
            var count = reader.ReadInt32();
            Children = new List<Layer>();
            for (int i = 0; i < count; ++i)
            {
                var child = Loader.GetLayer(reader.ReadString());
                child.Load(reader);
                Children.Add(child);
            }
        }

        /// <summary>
        ///     Uses the update function to update all child layers.
        /// </summary>
        /// <param name="elapsed">elapsed time</param>
        public override void Update(float elapsed)
        {
            // Children update before the layer's own base update; Initialize below uses the same
            // order.
            foreach (Layer layer in Children)
            {
                layer.Update(elapsed);
            }
            base.Update(elapsed);
        }

        public override void Initialize()
        {
            foreach (var layer in Children)
            {
                layer.Initialize();
            }
            base.Initialize();
        }
    }

    /// <summary>
    /// Adds nothing to NestedLayer; its own type name is what Save records for it.
    /// </summary>
    public class VariationLayer : NestedLayer
    {
    }

    public class RandomLayer : NestedLayer
    {
    }

    public class ShaderLayer : NestedLayer
    {
        /// <summary>
        /// Set by Initialize; JsonIgnore keeps it out of JSON serialization.
        /// </summary>
        [JsonIgnore]
        private Effect currentEffect;

        [AllowEdit]
        public ShaderType ShaderType { get; set; }

        public override void Initialize()
        {
            // Children are initialized first. Only the Heat type gets an effect; any other type,
            // or an exception thrown while setting up Heat, ends with currentEffect null.
            base.Initialize();
            try
            {
                if (ShaderType == ShaderType.Heat)
                {
                    currentEffect = GlobalShare.HeatEffect;

                    // Orthographic projection over the native resolution with top at 0 and bottom
                    // at its height, so y grows downward like screen pixels; the half-pixel
                    // translation is applied before it.
                    Matrix projection = Matrix.CreateOrthographicOffCenter(0, GlobalShare.NativeResolution.X,
                                                                           GlobalShare.NativeResolution.Y, 0, 0, 1);
                    Matrix matrixTransform = Matrix.CreateTranslation(ChasmGame.HalfPixelOffset, ChasmGame.HalfPixelOffset, 0)
                                             * projection;
                    currentEffect.Parameters["MatrixTransform"].SetValue(matrixTransform);
                    return;
                }
            }
            catch
            {
            }
            currentEffect = null;
        }

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
            // Stored by name, so Load's Enum.Parse gets the same name back; a name that is not in
            // ShaderType makes Parse throw.
            writer.Write(ShaderType.ToString());
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            var str = reader.ReadString();
            ShaderType = (ShaderType) (System.Enum.Parse(typeof (ShaderType), str));
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);
            if (ShaderType == ShaderType.Heat && currentEffect != null)
            {
                // Feeds the shader a clock running six times faster than game time: 2.5 seconds in
                // gives 15.
                currentEffect.Parameters["time"].SetValue((float) ChasmGame.GameTime.TotalGameTime.TotalSeconds*6.0f);
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (ShaderType == ShaderType.None)
            {
                base.Draw(spriteBatch);
                return;
            }
            // Ends the caller's batch, draws the children into the layer render target with the
            // current camera matrix, then draws that target onto the scene target at the origin
            // with no transform, through the effect when one was set up.
            spriteBatch.End();
            Matrix transform = GlobalShare.CurrentMatrix;

            GlobalShare.GraphicsDevice.SetRenderTarget(GlobalShare.LayerRenderTarget);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, transform);
            base.Draw(spriteBatch);
            spriteBatch.End();

            GlobalShare.GraphicsDevice.SetRenderTarget(GlobalShare.SceneRenderTarget);
            if (currentEffect == null)
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null);
            else
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, currentEffect);
            spriteBatch.Draw(GlobalShare.LayerRenderTarget, Vector2.Zero, Color.White);
            spriteBatch.End();

            // Restarts the batch with the same camera transform so the caller can keep drawing and
            // later End it.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, transform);
        }
    }
}
