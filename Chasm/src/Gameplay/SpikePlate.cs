/*
 * Implements a hidden spike trap that snaps onto the surface behind it, rises out of that surface
 * and cuts the local player. Loaded uses FacingDirection to choose the collision box, sprite
 * rotation, surface probe and sensor strip. Update then runs an Idle, Waiting, Raising, Retracting
 * cycle, started either by a repeating TimeDown timer or by the player touching the sensor, and
 * rebuilds the damage rectangle from the current spike height every frame. Draw renders the plate
 * and a slice of the spike sprite cut to that same height, so the visible spikes and the damage
 * area stay in step.
 */
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Graphics;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Tween;
using Chasm.Gameplay.Weapons;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Chasm.Gameplay
{
    /// <summary>
    /// A trap prop that is neither solid nor one-way for movement and reports itself as
    /// enemy-activated, as the overridden flags below return.
    /// </summary>
    [Category("Traps")]
    public class SpikePlate : GenericPropParentRef
    {
        /// <summary>
        /// Current phase of the cycle; Loaded sets it to Idle, or to Raising when AlwaysUp is on.
        /// </summary>
        private SpikeState state;

        /// <summary>
        /// One timer shared by every phase; each transition sets it back to zero so the next phase
        /// counts from its own start.
        /// </summary>
        private float _elapsedTime;
        /// <summary>
        /// How far the spikes currently extend, in pixels, from 0 up to SpikeSource.Height; the
        /// damage rectangle and the drawn slice both use it.
        /// </summary>
        private float _currentTextureHeight;
        /// <summary>
        /// Damage area, cleared at the start of each Update and rebuilt only while the state is
        /// Raising or Retracting.
        /// </summary>
        private Rectangle spikeRect;
        /// <summary>
        /// Two-pixel strip along the plate face; the player touching it starts an untimed plate and
        /// keeps raised spikes up.
        /// </summary>
        private Rectangle sensorRect;
        [JsonIgnore]
        protected Texture2D SpikeTexture;
        private bool playedSound;
        /// <summary>
        /// Sprite rotation in radians, chosen in Loaded from FacingDirection.
        /// </summary>
        private float rotation;

        [JsonIgnore]
        protected Rectangle SpikeSource;

        public override bool IsCollidable
        {
            get { return false; }
        }

        public override bool IsOneWay
        {
            get { return false; }
        }

        public override bool EnemyActivated
        {
            get { return true; }
        }

        [AllowEdit(0.15f)]
        public float SpikeDelay { get; set; }

        [AllowEdit(0.2f)]
        public float SpikeDuration { get; set; }

        [AllowEdit(false)]
        public bool AlwaysUp { get; set; }

        [AllowEdit]
        public float TimeDown { get; set; }

        [AllowEdit(Direction.Up)]
        public Direction FacingDirection { get; set; }

        /// <summary>
        /// True when TimeDown is positive; the plate then cycles on its own timer and ignores the
        /// sensor while idle.
        /// </summary>
        public bool IsTimed
        {
            get 
            {
                return TimeDown > 0f;
            }
        }

        /// <summary>
        /// Chosen by the current room's area name: rooms in Catacombs use one damage value and
        /// every other area uses the other.
        /// </summary>
        [JsonIgnore]
        public int Damage
        {
            get { return GlobalShare.World.CurrentRoom.Area == "Catacombs" ? GameDamages.Props.CatacombsSpikePlate : GameDamages.Props.KeepSpikePlate; }
        }

        /// <summary>
        /// The order of fields written here must match Load exactly, and the base data is written
        /// last.
        /// </summary>
        public override void Save(System.IO.BinaryWriter writer)
        {
            writer.Write(this.SpikeDelay);
            writer.Write(this.SpikeDuration);
            writer.Write(this.AlwaysUp);
            writer.Write(this.TimeDown);
            writer.Write(this.FacingDirection.ToString());
            base.Save(writer);
        }

        /// <summary>
        /// Reads in the same order that Save writes. FacingDirection is stored as its enum name and
        /// parsed back by name, so renaming a Direction member stops older data from loading.
        /// </summary>
        public override void Load(System.IO.BinaryReader reader)
        {
            this.SpikeDelay = reader.ReadSingle();
            this.SpikeDuration = reader.ReadSingle();
            this.AlwaysUp = reader.ReadBoolean();
            this.TimeDown = reader.ReadSingle();
            this.FacingDirection = (Direction)Enum.Parse(typeof(Direction), reader.ReadString());
            base.Load(reader);
        }

        /// <summary>
        /// Atlas entry for the plate itself; the spike blades come from a separate entry that
        /// Initialize loads.
        /// </summary>
        public override string AtlasKey 
        { 
            get { return "Prop/prop_hiddenspikes_floor"; }
        }

        public override Rectangle GetBorder
        {
            get { return this.CollisionBox; }
        }

        /// <summary>
        /// Caches the spike texture and its source rectangle; Update and Draw size the spikes from
        /// SpikeSource, so this must run before them.
        /// </summary>
        public override void Initialize(RoomInstance instance)
        {
            base.Initialize(instance);
            AtlasTexture texture = Database.TextureAtlas["Prop/prop_hiddenspikes"];
            this.SpikeTexture = texture.Wrap.Texture;
            this.SpikeSource = texture.SrcRect;
        }

        /// <summary>
        /// Runs after placement: it orients the plate, snaps it against the surface behind it and
        /// builds the sensor strip.
        /// </summary>
        public override void Loaded()
        {
            this._currentTextureHeight = 0;
            // These defaults serve the Up case: the probe starts one pixel above the position and
            // searches downward.
            Direction dir = Direction.Down;
            Vector2 collisionOffset = new Vector2(0, -1);
            switch (this.FacingDirection)
            {
                case Direction.Down:
                    // because it is "reverse" direction, look for collision UP.
                    this.CollisionBox = new Rectangle(0,0, 16, 4);
                    collisionOffset = new Vector2(0, 1);
                    dir = Direction.Up;
                    this.rotation = MathHelper.Pi;
                    break;
                // Wall plates use a tall 4 by 16 box and probe toward the opposite side, and the
                // rotation turns the upright sprite sideways.
                case Direction.Left:
                    this.CollisionBox = new Rectangle(0,0, 4, 16);
                    collisionOffset = new Vector2(-1, 0);
                    dir = Direction.Right;
                    this.rotation = -MathHelper.PiOver2;
                    break;
                case Direction.Right:
                    this.CollisionBox = new Rectangle(0,0, 4, 16);
                    collisionOffset = new Vector2(1, 0);
                    dir = Direction.Left;
                    this.rotation = MathHelper.PiOver2;
                    break;
                default:// Up
                    this.CollisionBox = new Rectangle(0,0, 16, 4);
                    this.rotation = 0;
                    break;
            }
            // Searches from one pixel off the position toward the side opposite the facing, to
            // find the surface the plate should sit on.
            var instance = GlobalShare.World.OverWorldManager.RoomInstances[this.ParentInstanceId];
            var res = GlobalShare.World.FindCollision(instance, this.Position + collisionOffset, dir, 0, true);
            // When no surface is found, the placed position is kept.
            if (res != null)
            {
                this.Position = new Vector2(res.Value.X + collisionOffset.X, res.Value.Y + collisionOffset.Y);
                // For example, a Right plate whose probe hits x = 100 ends at 100 + 1 + 15 = 116;
                // Down plates get the same 15-pixel push on Y.
                if (this.FacingDirection == Direction.Right)
                {
                    this.Position = new Vector2(this.Position.X + 15, this.Position.Y);
                }
                if (this.FacingDirection == Direction.Down)
                {
                    this.Position = new Vector2(this.Position.X, this.Position.Y + 15);
                }
            }

            // The sensor is 16 by 2 for floor and ceiling plates and 2 by 16 for wall plates,
            // placed at the snapped position.
            sensorRect = new Rectangle((int)Position.X, (int)Position.Y, 
                FacingDirection == Direction.Up || FacingDirection == Direction.Down ? 16 : 2, 
                FacingDirection == Direction.Up || FacingDirection == Direction.Down ? 2 : 16);

            // Up and Left sensors move one pixel outward by the probe offset; for example, an Up
            // plate at y = 50 gets a sensor that starts at y = 49.
            if (this.FacingDirection == Direction.Left || this.FacingDirection == Direction.Up)
            {
                sensorRect.X += (int)collisionOffset.X;
                sensorRect.Y += (int)collisionOffset.Y;
            }
            // Idle is set before base.Loaded; an AlwaysUp plate then switches to Raising so that
            // the damage branch in Update runs every frame.
            this.state = SpikeState.Idle;
            base.Loaded();
            if (this.AlwaysUp)
                this.state = SpikeState.Raising;
        }

        /// <summary>
        /// Each frame it advances the state machine, unless AlwaysUp is on, then builds the spike
        /// rectangle and tests it against the player's hit box.
        /// </summary>
        public override void Update(float elapsedTime)
        {
            // Cleared first so that idle and waiting frames deal no damage and the debug outline
            // is empty.
            this.spikeRect = Rectangle.Empty;
            base.Update(elapsedTime);
            if (!this.AlwaysUp)
            {
                switch (this.state)
                {
                    case SpikeState.Idle:
                        // Timed plates wait for TimeDown. The check comes before the add, so the
                        // switch happens on the frame after the timer passes the limit.
                        if (this.IsTimed)
                        {
                            if(this._elapsedTime >= this.TimeDown)
                            {
                                this._elapsedTime = 0f;
                                this.state = SpikeState.Waiting;
                            }
                            else
                                this._elapsedTime += elapsedTime;
                        }
                        else if (!GlobalShare.LocalPlayer.IsAlive == false &&
                            GlobalShare.LocalPlayer.HitBox.Intersects(this.sensorRect))
                        {
                            // Untimed plates start only when the player is alive and overlaps the
                            // sensor.
                            this._elapsedTime = 0f;
                            this.state = SpikeState.Waiting;
                        }
                        break;
                    case SpikeState.Waiting:
                        // SpikeDelay is the pause between the trigger and the rise.
                        if (this._elapsedTime >= this.SpikeDelay)
                        {
                            // Runs once per cycle: it allows the sound to play again for this rise
                            // and resets the hit registration before the spikes come up.
                            this.playedSound = false;
                            HitRegister.ResetCollisions(this);
                            this.state = SpikeState.Raising;
                            this._elapsedTime = 0f;
                        }
                        else
                            this._elapsedTime += elapsedTime;
                        break;
                    case SpikeState.Raising:
                        // The height eases from 0 to the full source height over SpikeDuration.
                        this._currentTextureHeight = Quadratic.EaseIn(this._elapsedTime, 0f, this.SpikeSource.Height, this.SpikeDuration);
                        // The sound fires once, after 70 percent of the rise; with a SpikeDuration
                        // of 0.2 that is when the timer passes 0.14.
                        if (!this.playedSound && this._elapsedTime / this.SpikeDuration > 0.7f)
                        {
                            this.playedSound = true;
                            SoundHelper.PlayPositional(SoundNames.SPIKEPLATE, this.Position, 0.55f, 0.1f, 400);
                        }
                        if (this._elapsedTime >= this.SpikeDuration)
                        {
                            // If the living player still stands on the sensor, the spikes stay
                            // fully up; the timer is left unchanged, so this check repeats each
                            // frame until the player leaves.
                            if (!GlobalShare.LocalPlayer.IsAlive == false &&
                                GlobalShare.LocalPlayer.HitBox.Intersects(this.sensorRect))
                            {
                                break;
                            }
                            this.state = SpikeState.Retracting;
                            this._elapsedTime = 0f;
                        }
                        else
                            this._elapsedTime += elapsedTime;
                        break;
                    case SpikeState.Retracting:
                        // Retraction eases from full height back to 0 over a fixed 1 unit of time,
                        // whatever SpikeDuration is.
                        this._currentTextureHeight = Quadratic.EaseIn(this._elapsedTime, this.SpikeSource.Height, -this.SpikeSource.Height, 1f);
                        if (this._elapsedTime >= 1f)
                        {
                            this.state = SpikeState.Idle;
                            this._elapsedTime = 0f;
                        }
                        else
                            this._elapsedTime += elapsedTime;
                        break;
                }
            }
            else
            {
                // AlwaysUp keeps the spikes at full height; the state stays Raising, so the damage
                // test below still runs.
                this._currentTextureHeight = this.SpikeSource.Height;
            }

            // Damage exists only while the spikes are moving or held up; Idle and Waiting leave
            // spikeRect empty.
            if (this.state == SpikeState.Raising || this.state == SpikeState.Retracting)
            {
                // Each rectangle reaches out from the plate in the facing direction by the current
                // height and is the spike width plus 2 across; Up and Left grow backward from the
                // position, Right and Down forward.
                switch (this.FacingDirection)
                {
                    case Direction.Up:
                        this.spikeRect = new Rectangle((int)this.Position.X, (int)this.Position.Y - (int)this._currentTextureHeight + 1, this.SpikeSource.Width + 2, (int)this._currentTextureHeight);
                        break;
                    case Direction.Left:
                        this.spikeRect = new Rectangle((int)this.Position.X - (int)this._currentTextureHeight + 1, (int)this.Position.Y, (int)this._currentTextureHeight, this.SpikeSource.Width + 2);
                        break;
                    case Direction.Right:
                        this.spikeRect = new Rectangle((int)this.Position.X, (int)this.Position.Y, (int)this._currentTextureHeight, this.SpikeSource.Width + 2);
                        break;
                    case Direction.Down:
                        this.spikeRect = new Rectangle((int)this.Position.X, (int)this.Position.Y, this.SpikeSource.Width + 2, (int)this._currentTextureHeight);
                        break;
                }


                Rectangle intersection;
                // For Up and Down plates, the Height test requires the spikes to be out more than
                // one pixel; for Left and Right plates, Height is the fixed width plus 2. The hit
                // point passed on is the centre of the overlap.
                if (this.spikeRect.Height > 1 && this.spikeRect.RectangleIntersect(GlobalShare.LocalPlayer.HitBox, out intersection))
                    GlobalShare.LocalPlayer.Hit(this, DamageType.Cut, this.Damage, intersection.Center, true);
            }
        }

        /// <summary>
        /// Draws the rotated plate, then the visible part of the spikes, then debug outlines when
        /// debug mode is on.
        /// </summary>
        public override void Draw(SpriteBatch sb)
        {
            // Sprites rotate about their top-left corner because the origin is Vector2.Zero, so
            // each facing needs its own offset to line the rotated plate up with the position.
            Vector2 rotationFix = new Vector2(0, -2); // up
            if (this.FacingDirection == Direction.Left)
            {
                rotationFix = new Vector2(-2, 16);
            }
            else if (this.FacingDirection == Direction.Right)
                rotationFix = new Vector2(3, 0);
            else if (this.FacingDirection == Direction.Down)
            {
                rotationFix = new Vector2(16, 3);
            }

            sb.Draw(AtlasTexture.Texture, this.Position + rotationFix, this.SourceRect, Color.White, this.rotation, Vector2.Zero, 1, SpriteEffects.None, 1f);
            // Only the top _currentTextureHeight rows of the spike source are drawn, placed so the
            // slice sits in front of the plate; at height 0 nothing is drawn.
            if (this.SpikeTexture != null && this._currentTextureHeight > 0)
            {
                Vector2 pos = new Vector2(1, -(int)this._currentTextureHeight + 1);
                switch (this.FacingDirection)
                {
                    case Direction.Left:
                        pos = new Vector2(-(int)this._currentTextureHeight + 1, 15);
                        break;
                    case Direction.Right:
                        pos = new Vector2((int)this._currentTextureHeight, 1);
                        break;
                    case Direction.Down:
                        pos = new Vector2(15, (int)this._currentTextureHeight);
                        break;
                }

                sb.Draw(this.SpikeTexture, this.Position + pos, 
                    new Rectangle(this.SpikeSource.X, this.SpikeSource.Y, this.SpikeSource.Width, 
                        (int)this._currentTextureHeight), Color.White, this.rotation, Vector2.Zero, 1, SpriteEffects.None, 1f);
            }

            // The debug view outlines the sensor in white and the damage area in fuchsia.
            if (GlobalShare.Debug)
            {
                sb.DrawRectangle(this.sensorRect, Color.White, false);
                sb.DrawRectangle(this.spikeRect, Color.Fuchsia, false);
            }
        }
    }
}
