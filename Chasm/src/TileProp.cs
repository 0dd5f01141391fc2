/*
 * Turns a prop into a tile layer created in the constructor. Position and Bounds read and write
 * the layer's pixel Offset and its tile-count Size. Update advances the layer while the prop is
 * alive. Draw tints the layer by Alpha and adds a debug overlay when debugging is on.
 */
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Graphics;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    [Category("Platforming")]
    public class TileProp : GenericPropParentRef
    {
        public TileLayer Layer { get; set; }

        public override bool NeverClone => true;

        public override Microsoft.Xna.Framework.Rectangle GetBorder
        {
            get
            {
                // The size in pixels is the tile count times TileSize, anchored at the origin.
                // Unlike Bounds, this does not check for a null Layer.
                return new Microsoft.Xna.Framework.Rectangle(0, 0, this.Layer.Size.X * this.Layer.TileSize, this.Layer.Size.Y * this.Layer.TileSize);
            }
        }

        [AllowEdit()]
        public override Microsoft.Xna.Framework.Rectangle Bounds
        {
            get
            {
                // A layer of 4×2 tiles with TileSize 16 at offset (32,48) gives the rectangle
                // (32,48,64,32).
                return this.Layer == null ? new Microsoft.Xna.Framework.Rectangle() : new Microsoft.Xna.Framework.Rectangle(this.Layer.Offset.X, this.Layer.Offset.Y, this.Layer.Size.X * this.Layer.TileSize, this.Layer.Size.Y * this.Layer.TileSize);
            }

            set
            {
                // Integer division snaps the offset to a 16-pixel grid whatever the TileSize is,
                // so X 37 becomes 32. Width and height become whole tile counts, so a width of 70
                // with TileSize 16 gives 4 tiles, or 64 pixels.
                this.Layer.Offset = new Microsoft.Xna.Framework.Point(((value.X / 16) * 16), ((value.Y / 16) * 16));
                this.Layer.SizeSetter = new Microsoft.Xna.Framework.Point((value.Width / this.Layer.TileSize), value.Height / this.Layer.TileSize);
            }
        }

        public override Microsoft.Xna.Framework.Vector2 Position
        {
            get
            {
                return Layer == null ? Microsoft.Xna.Framework.Vector2.Zero : new Microsoft.Xna.Framework.Vector2(this.Layer.Offset.X, this.Layer.Offset.Y);
            }

            set
            {
                // Unlike the Bounds setter, this does not snap the value to the grid.
                this.Layer.Offset = value.ToPoint();
            }
        }

        /// <summary>
        /// Draw multiplies White by this value, so .5 draws the layer at half opacity.
        /// </summary>
        public float Alpha = 1;

        public TileProp()
        {
            this.Layer = new TileLayer(zOrder: 5, scroll: 1);
        }

        public override void Initialize()
        {
            // Only the layer is initialized here, and base.Initialize is not called.
            this.Layer.Initialize();
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            if (IsAlive && Layer != null) Layer.Update(elapsedTime);
        }

        public override void Draw(SpriteBatch sb)
        {
            if (Layer != null)
            {
                this.Layer.Color = Microsoft.Xna.Framework.Color.White * Alpha;
                this.Layer.Draw(sb);

                if (GlobalShare.Debug)
                {
                    DrawDebug(sb);
                }
            }
        }
    }
}
