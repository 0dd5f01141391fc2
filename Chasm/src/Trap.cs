using System;
using System.IO;
using welsalor.common.Debug;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Scripting.Attributes;

namespace Chasm
{
    /// <summary>
    /// Floor trap that fires once, either an explosion or a gas cloud, the first time it is stepped
    /// on. Afterwards it still clicks and animates but never fires again.
    /// </summary>
    [Category("Traps")]
    public class Trap : GenericProp
    {
        private bool _plateDown;

        /// <summary>
        /// Enumeration values of acceptable pressure plates.
        /// </summary>
        public enum TrapType : byte
        {
            Explosive = 0,
            Gas = 1
        }

        public override string AtlasKey
        {
            get { return "Entity/pressureplate"; }
        }

        /// <summary>
        /// Gets flag indicating if prop is alive (has life).
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is alive; otherwise, <c>false</c>.
        /// </value>
        public override bool IsAlive
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a flag indicating if prop can be activated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can activate; otherwise, <c>false</c>.
        /// </value>
        public override bool IsUsable
        {
            get { return true; }
        }

        /// <summary>
        /// Gets or sets the type of pressure plate.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
                [AllowEdit]
        public TrapType Type
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a flag for locking the pressure plate after use.
        /// </summary>
        /// <value>
        /// <c>true</c> if used; otherwise, <c>false</c>.
        /// </value>
        public bool Used
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Trap" /> class.
        /// </summary>
        public Trap()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Trap" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public Trap(TrapType type, int x, int y)
        {
            this.Type = type;
            Position = new Vector2(x, y);

            Initialize();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            // Thin 14x2 strip along the top of the 16-pixel tile, so only something standing on
            // the plate triggers it.
            CollisionBox = new Rectangle(1, -2, 14, 2);
            Used = false;

            base.Initialize();
        }

        /// <summary>
        /// Called when the plate is touched.
        /// </summary>
        public override void Entered()
        {
            SoundHelper.PlayPositional(SoundNames.FLOORSWITCH, Position, 0.6f, 0.2f, 400f);
            _plateDown = true;

            // Used locks the trap after the first trigger. Initialize resets it, and Save does not
            // write it.
            if (!Used)
            {
                Used = true;

                if (this.Type == TrapType.Explosive)
                {
                    // X + 8 centres the blast on the 16-pixel-wide plate. Position (100, 50) gives
                    // a blast at (108, 52).
                    GlobalShare.World.ExplosionManager.Add(ExplosionType.Normal, new Vector2(this.Position.X + 8, this.Position.Y + 2), 5, false, null, false, true, null);
                }
                else if (this.Type == TrapType.Gas)
                {
                    // Gas is added with 0 in the slot where the explosion passes 5.
                    GlobalShare.World.ExplosionManager.Add(ExplosionType.Gas, new Vector2(this.Position.X + 8, this.Position.Y + 2), 0, false, null, false, true, null);
                }
            }

            base.Entered();
        }

        /// <summary>
        /// Called when the plate is left.
        /// </summary>
        public override void Exited()
        {
            SoundHelper.PlayPositional(SoundNames.FLOORSWITCH, Position, 0.6f, 0.2f, 400f);
            _plateDown = false;

            base.Exited();
        }

        /// <summary>
        /// Load prop state.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void Load(BinaryReader reader)
        {
            // Must read fields in the same order Save writes them: the type name first, then the
            // base data. A name that is not a TrapType member makes Enum.Parse throw.
            Type = (TrapType)Enum.Parse(typeof(TrapType), reader.ReadString());

            base.Load(reader);
        }

        /// <summary>
        /// Save prop state.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Save(BinaryWriter writer)
        {
            writer.Write(Type.ToString());
            base.Save(writer);
        }

        /// <summary>
        /// Draw object.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch.</param>
        public override void Draw(SpriteBatch spriteBatch)
        {
            // Sprite column in the atlas: 0 is up, 16 is pressed, 32 is up after use. Pressed
            // takes priority over used.
            var offset = 0;
            if (_plateDown)
                offset = 16;
            else if (Used)
                offset = 32;

            // Drawn 14 pixels above Position so the 16-pixel sprite sits on the 2-pixel collision
            // strip.
            spriteBatch.Draw(AtlasTexture.Texture, new Vector2(Position.X, Position.Y - 14), new Rectangle(offset + SourceRect.X, SourceRect.Y, 16, 16), Color.White);

            if (GlobalShare.Debug)
            {
                spriteBatch.Draw(GlobalShare.WhitePixel, Bounds, Color.Fuchsia * 0.5f);
            }
        }
    }
}
