using welsalor.common.Debug;
using Chasm.Gameplay;
using Chasm.Gameplay.Props;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    /// <summary>
    /// Puzzle plate that is held down while the player, a spawned entity or a pushable prop
    /// overlaps it. It resets when left.
    /// </summary>
    [Category("Puzzle")]
    public class PressurePlate : GenericProp
    {
        private bool _plateDown;
        private int _touchCount;

        public override string AtlasKey
        {
            get { return "Entity/pressureplate"; }
        }

        public override Vector2 BorderOffset
        {
            get { return new Vector2(0f, 16f); }
        }

        public override Rectangle GetBorder
        {
            get { return new Rectangle(0, -16, 16, 16); }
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
        /// Gets a flag indicating if prop is processed in collision detection.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is collidable; otherwise, <c>false</c>.
        /// </value>
        public override bool IsCollidable
        {
            get { return false; }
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
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            CollisionBox = new Rectangle(1, -2, 14, 2);

            // Enables triggering on this prop.
            TriggerEnabled = true;

            base.Initialize();
        }

        /// <summary>
        /// Called when the plate is touched.
        /// </summary>
        public override void Entered()
        {
            SoundHelper.PlayPositional(SoundNames.FLOORSWITCH, Position, 0.6f, 0.2f, 400f);
            _plateDown = true;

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

        public override void Update(float elapsedTime)
        {
            // Remember last frame's contact before recounting, so Entered and Exited fire only on
            // transitions, not every frame.
            var wasTouched = this._touchCount > 0;
            this._touchCount = 0;

            // One overlapping pushable is enough, so the scan stops at the first hit. Any number
            // of pushables adds at most 1.
            for (var i = 0; i < GlobalShare.World.CurrentRoom.Collidables.Count; i++)
            {
                var collidable = GlobalShare.World.CurrentRoom.Collidables[i];
                var pushableProp = collidable as PushableProp;
                if (pushableProp != null)
                {
                    var bb = pushableProp.Bounds;
                    if (bb.Intersects(Bounds))
                    {
                        this._touchCount++;
                        break;
                    }
                }
            }

            //local player
            if (GlobalShare.LocalPlayer.BoundingBox.Intersects(Bounds))
            {
                this._touchCount++;
            }
            else if (GlobalShare.World.SpawnManager.Collide(Bounds))
            {
                this._touchCount++;
            }

            // Fires Entered on the first frame with contact and Exited on the first frame without
            // it. The total count only matters as zero or non-zero.
            if (!wasTouched && (this._touchCount > 0 || this._touchCount > 0))
                this.Entered();
            else if (wasTouched && this._touchCount == 0 && this._touchCount == 0)
                this.Exited();
        }

        /// <summary>
        /// Draw object.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch.</param>
        public override void Draw(SpriteBatch spriteBatch)
        {
            // Same atlas columns as the trap: 0 up, 16 pressed, 32 used.
            var offset = 0;
            if (_plateDown)
                offset = 16;
            else if (Used)
                offset = 32;

            spriteBatch.Draw(AtlasTexture.Texture, new Vector2(Position.X, Position.Y - 14), new Rectangle(offset + SourceRect.X, SourceRect.Y, 16, 16), Color.White);

            if (GlobalShare.Debug)
            {
                spriteBatch.Draw(GlobalShare.WhitePixel, Bounds, Color.Fuchsia * 0.5f);
            }
        }
    }
}
