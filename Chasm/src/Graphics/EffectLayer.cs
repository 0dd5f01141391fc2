using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Graphics
{
    /// <summary>
    /// A layer of ambient effects (snow, smoke, wind, falling rocks...). Each effect is saved
    /// with its type name first so Load can rebuild it through Loader.GetEffect.
    /// </summary>
    public class EffectLayer : Layer
    {
        public List<ILayerEffect> Effects { get; set; }

        public EffectLayer()
        {
            IsVisible = true;
            Effects = new List<ILayerEffect>();
        }

        public override void Initialize()
        {
            foreach (ILayerEffect effect in Effects)
            {
                effect.Initialize(this);
            }
            base.Initialize();
        }

        public override void Update(float elapsed)
        {
            foreach (ILayerEffect effect in Effects)
            {
                effect.Update(elapsed);
            }
            base.Update(elapsed);
        }

        public override void Reset()
        {
            base.Reset();
            foreach (ILayerEffect effect in Effects)
            {
                effect.Reset();
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!IsVisible)
                return;
            PreDraw(spriteBatch);
            foreach (ILayerEffect effect in Effects)
            {
                effect.Draw(spriteBatch);
            }
            PostDraw(spriteBatch);
        }

        /// <summary>
        /// Base layer data, int32 effect count, then per effect its full type name and its own
        /// data.
        /// </summary>
        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
            writer.Write(Effects.Count);
            foreach (ILayerEffect effect in Effects)
            {
                writer.Write(effect.GetType().ToString());
                effect.Save(writer);
            }
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            int count = reader.ReadInt32();
            Effects = new List<ILayerEffect>(count);
            for (int i = 0; i < count; i++)
            {
                ILayerEffect effect = Loader.GetEffect(reader.ReadString());
                effect.Load(reader);
                Effects.Add(effect);
            }
        }
    }
}
