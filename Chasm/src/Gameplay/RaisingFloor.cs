/*
 * Runs a floor platform that, once activated, rises by Distance from its start position at SpeedUp
 * and destroys any room platforms it overlaps, and that can descend back at SpeedDown. Update
 * drives a small state machine. Activate enters MovingUp, and reaching the top sets Inactive and
 * raises ReachedTop and Deactivated. A TopIdle phase waits out idleTime before switching to
 * MovingDown, and reaching the start raises Deactivated again. In every state, a spike band along
 * the top edge hurts the player each frame and hits the spawn manager every half second. Draw
 * builds the machine, gears, shaft and walls from one atlas region.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Chasm.Graphics;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Graphics;
using welsalor.common.Tween;
using welsalor.common;
using System.IO;
using welsalor.common.Debug;

namespace Chasm.Gameplay
{
    [Category("Platforming")]
    public class RaisingFloor : Platform
    {
        #region Properties

        /// <summary>
        /// Phase of the rise-and-return cycle. Update switches on it, and only MovingUp, TopIdle
        /// and MovingDown have behaviour there.
        /// </summary>
        private RaisingFloorState State;
        private enum RaisingFloorState
        {
            Inactive,
            MovingUp,
            TopIdle,
            MovingDown
        }

        /// <summary>
        /// Copied into the base Speed when rising starts in Activate, as SpeedDown is when descent
        /// starts from TopIdle. Save and Load persist both values.
        /// </summary>
        [welsalor.common.Scripting.Attributes.AllowEdit]
        public float SpeedUp { get; set; }
        [welsalor.common.Scripting.Attributes.AllowEdit]
        public float SpeedDown { get; set; }

        /// <summary>
        /// A 16-pixel band starting 12 pixels above the top edge, so it reaches 4 pixels into the
        /// platform: a Bounds top of 200 gives rows 188 to 203. It hurts the player, is passed to
        /// the spawn manager and is drawn in debug mode.
        /// </summary>
        [JsonIgnore]
        Rectangle spikeHitBox
        {
            get
            {
                Rectangle currentBounds = Bounds;
                return new Rectangle(currentBounds.Left, Bounds.Top - 12, Bounds.Width, 16);
            }
        }

        #endregion

        #region Variables

        Rectangle blackSrcRect;
        Rectangle groundSrcRect;
        /// <summary>
        /// Seconds left to wait in TopIdle before descending. It is set to 1 when the top is
        /// reached.
        /// </summary>
        private float idleTime;
        /// <summary>
        /// Alive RaisingRoomPlatform props gathered in Loaded. MovingUp destroys any of them that
        /// overlap the floor.
        /// </summary>
        List<RaisingRoomPlatform> RoomProps = new List<RaisingRoomPlatform>();
        Texture2D mineTexture;
        Rectangle spikeSrcRect;
        SoundEmitter wallSound;
        Animation2D drillAnimation;
        /// <summary>
        /// Angles in radians for the gear sprites, advanced by 3 per second only while rising. The
        /// left-hand copies are drawn with the negated angle, so each pair turns in opposite
        /// directions.
        /// </summary>
        private float largeGearRotation;
        private float smallGearRotation;

        #endregion

        #region Methods

        public RaisingFloor()
        {
            // The wall sound emitter is created once per instance. Loaded prepares it, and
            // Activate, TopIdle and the stop paths start and stop it.
            this.wallSound = new SoundEmitter(SoundNames.RAISINGFLOOR, 1f, 0, true, true, 400f);
        }

        public override void Save(BinaryWriter writer)
        {
            // The two speeds are written before the base data, and Load reads them back in the
            // same order. Changing either side without the other misaligns every later read.
            writer.Write(this.SpeedUp);
            writer.Write(this.SpeedDown);
            base.Save(writer);
        }

        public override void Load(BinaryReader reader)
        {
            this.SpeedUp = reader.ReadSingle();
            this.SpeedDown = reader.ReadSingle();
            base.Load(reader);
        }

        public override void Initialize()
        {
            base.Initialize();

            this.UseTween = false;
            // Base initialization runs first, so these assignments take precedence over anything
            // it sets. startPosition is the bottom of the travel: rising stops at startPosition.Y
            // minus Distance, and descending stops at startPosition.Y.
            this.startPosition = this.Position;
            this.ignoreDirectionReverse = true;
            this.State = RaisingFloorState.Inactive;

            this.spikeSrcRect = new Rectangle(48, 288, 32, 22);
            this.groundSrcRect = new Rectangle(16, 44, 64, 18);
            this.blackSrcRect = new Rectangle(161, 82, 16, 16);
            this.mineTexture = GlobalShare.TileTextures.Load<Texture2D>("textures/tiles/mines_05");
        }

        public override void Loaded()
        {
            base.Loaded();
            // The drill animation is taken from the pool at load time. Activate and Draw call into
            // it, so Loaded has to have run before them.
            this.drillAnimation = Database.GetAnimationPooled("bg_mines_raisingroom_drill", false);

            // Scans the current room's props and keeps only the alive RaisingRoomPlatform
            // instances.
            for (int i = 0; i < GlobalShare.World.CurrentRoom.GenericProps.Count; i++)
            {
                RaisingRoomPlatform t = GlobalShare.World.CurrentRoom.GenericProps[i] as RaisingRoomPlatform;
                if (t != null && t.IsAlive)
                {
                    this.RoomProps.Add(t);
                }
            }
            this.wallSound.Loaded(false);
        }

        public void SetCompleted()
        {
            // Moves the floor up by Distance at once, with no events, sound or animation.
            // startPosition is left unchanged, so a later descent still returns to the original
            // bottom.
            this.Position = new Vector2(this.Position.X, this.Position.Y - Distance);
            this.State = RaisingFloorState.Inactive;
        }

        [welsalor.common.Scripting.Attributes.ScriptMethod]
        public override void Activate()
        {
            base.Activate();

            // Rising uses SpeedUp and direction Up. The stop sound and the wall sound both start
            // at pitch 0.2, lower than the 0.7 used for descent.
            this.Speed = this.SpeedUp;
            this.currentDirection = Direction.Up;
            this.State = RaisingFloorState.MovingUp;

            SoundHelper.Play(SoundNames.RAISINGFLOOR_STOP, 1, 0.2f);
            this.wallSound.Pitch = 0.2f;
            this.wallSound.Play();
            this.drillAnimation.Play();
        }

        public override void Deactivate()
        {
            this.wallSound.Deactivate();
            base.Deactivate();
        }

        /// <summary>
        /// Countdown to the next spawn-manager hit. It starts at 0, so the first Update fires one
        /// at once, and after that one fires every half second.
        /// </summary>
        private float elapsedCheck;

        /// <summary>
        /// Raised when the floor stops at the top and again when it stops at the bottom. ReachedTop
        /// is raised only at the top, just before Deactivated.
        /// </summary>
        [welsalor.common.Scripting.Attributes.ScriptTrigger]
        public event Action Deactivated;

        [welsalor.common.Scripting.Attributes.ScriptTrigger]
        public event Action ReachedTop;

        public override void Update(float elapsed)
        {
            // Runs in every state, moving or not. Each frame the player overlaps the spike band,
            // they are hit for a quarter of HPMax truncated to int (HPMax 90 gives 22), with the
            // hit point at the player's X and half their height below their position.
            if (Utility.RectangleIntersect(GlobalShare.LocalPlayer.BoundingBox, this.spikeHitBox))
            {
                var health = 0.25f;
                GlobalShare.LocalPlayer.Hit(this, DamageType.Cut, (int)(GlobalShare.LocalPlayer.HPMax * health), new Point((int)GlobalShare.LocalPlayer.Position.X, (int)GlobalShare.LocalPlayer.Position.Y + GlobalShare.LocalPlayer.HalfHeight));
            }

            if(this.elapsedCheck <= 0)
            {
                this.elapsedCheck = 0.5f;
                // Hits whatever the spawn manager holds inside the spike band for 1000 Cut damage.
                GlobalShare.World.SpawnManager.Hit(this, 1000, DamageType.Cut, this.spikeHitBox);
            }
            else
            {
                this.elapsedCheck -= elapsed;
            }

            // The sound source follows the floor vertically but stays fixed at the horizontal
            // centre of the native resolution.
            this.wallSound.Update(elapsed, new Vector2((GlobalShare.NativeResolution.X / 2), this.Position.Y));

            switch (this.State)
            {
                case RaisingFloorState.MovingUp:
                    // The drill and gears animate only during the rise.
                    this.drillAnimation.Update(elapsed);

                    this.largeGearRotation += 3 * elapsed;
                    this.smallGearRotation += 3 * elapsed;

                    // If the player dies mid-rise, the floor halts without raising any event, and
                    // the rest of this case still runs this frame.
                    if (!GlobalShare.LocalPlayer.IsAlive)
                    {
                        this.IsActive = false;
                        this.State = RaisingFloorState.Inactive;
                        this.wallSound.Stop();
                    }

                    //Kill nearby platforms
                    foreach (RaisingRoomPlatform p in RoomProps)
                    {
                        // Overlapping platforms are destroyed through KillPlatform. It skips any
                        // platform whose atlas key has no colour data, so such a platform stays
                        // alive and is checked again every frame.
                        if (p.IsAlive && p.Bounds.Collides(this.Bounds))
                        {
                            KillPlatform(p);
                        }
                    }

                    // The top is reached once Y is at or above the target: with a start Y of 800
                    // and a Distance of 320, the floor stops at Y 480 or less. The state goes to
                    // Inactive with idleTime set to 1 second, and the events fire ReachedTop
                    // first, then Deactivated.
                    if (this.Position.Y <= this.startPosition.Y - this.Distance)
                    {
                        this.IsActive = false;
                        this.State = RaisingFloorState.Inactive;
                        this.idleTime = 1f;

                        if (this.ReachedTop != null)
                            this.ReachedTop();
                        if (this.Deactivated != null)
                            this.Deactivated();

                        SoundHelper.Play(SoundNames.RAISINGFLOOR_STOP, 1, 0);
                        this.wallSound.Stop();
                        GlobalShare.Camera.CameraShake(0.5f, 50, 2);
                    }
                    break;

                case RaisingFloorState.TopIdle:
                    // Counts the one-second wait down, then switches to descent at SpeedDown with
                    // the wall sound at pitch 0.7.
                    this.idleTime -= elapsed;
                    if (this.idleTime <= 0f)
                    {
                        this.IsActive = true;
                        this.Speed = this.SpeedDown;
                        this.currentDirection = Direction.Down;
                        this.State = RaisingFloorState.MovingDown;
                        this.wallSound.Pitch = 0.7f;
                        this.wallSound.Play();
                    }
                    break;

                case RaisingFloorState.MovingDown:
                    // The bottom is reached when Y is back at startPosition.Y or greater. Only
                    // Deactivated is raised here.
                    if (this.Position.Y >= this.startPosition.Y)
                    {
                        this.IsActive = false;
                        this.State = RaisingFloorState.Inactive;

                        this.wallSound.Stop();
                        SoundHelper.PlayPositional(SoundNames.RAISINGFLOOR_STOP, this.startPosition, 0.8f, -0.3f, 400);

                        if (this.Deactivated != null)
                            this.Deactivated();
                    }
                    break;
            }

            base.Update(elapsed);
        }

        void KillPlatform(GenericProp p)
        {
            // The death effect needs the prop's per-pixel colour data, so a prop with no entry in
            // Database.ColorData is left untouched. The hit sound plays at the floor's position,
            // not at the destroyed prop's.
            if (Database.ColorData.ContainsKey(p.AtlasKey))
            {
                Color[,] data = Database.ColorData[p.AtlasKey];

                GlobalShare.World.ParticleManager.AddDeathEffect(p.Bounds, ref data, 100, -0.3f, 0f);
                GlobalShare.World.ParticleManager.RandomShardSprite(new Vector2(p.Position.X, p.Position.Y), 10, data, Color.White, MassType.Floating);
                SoundHelper.PlayPositional(SoundNames.HIT, this.Position, 0.4f, -0.2f, 400);

                p.IsAlive = false;
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            // All art comes from one atlas entry, and every source rectangle is an offset from its
            // SrcRect, so the tiles in that region must match these offsets. L is the left edge,
            // and the floor art spans 192 pixels from it. That is six 32-pixel columns, or a
            // 32-pixel left edge, four 32-pixel fill tiles from L+32 and a right edge at L+160.
            int L = this.Bounds.Left;
            AtlasTexture background_raisingroom = Database.TextureAtlas["Background/background_mines_raisingroom"];

            // Large gear: a 32x32 tile with its origin at the centre, drawn 16 pixels in from each
            // side and 5 above the top. The left gear rotates opposite to the right one.
            Rectangle gearSrc = new Rectangle(background_raisingroom.SrcRect.X + 96, background_raisingroom.SrcRect.Y + 32, 32, 32);
            //Round gear objects
            sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(this.Bounds.Left + 16, this.Bounds.Top - 5), new Nullable<Rectangle>(gearSrc),
            Color.White, -this.largeGearRotation, new Vector2(16f, 16f), 1f, SpriteEffects.None, 1f);
            sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(this.Bounds.Right - 16, this.Bounds.Top - 5), new Nullable<Rectangle>(gearSrc),
            Color.White, this.largeGearRotation, new Vector2(16f, 16f), 1f, SpriteEffects.None, 1f);

            //Drill machine
            for (int i = 0; i < 6; i++)
            {
                // Two drill frames per 32-pixel column, at 16-pixel steps and 16 pixels above the
                // top, give twelve drills across the 192-pixel width.
                drillAnimation.Draw(sb, new Vector2(L + i * 32, this.Bounds.Top - 16));
                drillAnimation.Draw(sb, new Vector2(L + i * 32 + 16, this.Bounds.Top - 16));

                //Drill Machine
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L + i * 32, this.Bounds.Top), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X, background_raisingroom.SrcRect.Y, 32, 16)),
                    Color.White);
            }

            #region Inner Floor

            // Inner fill of 7 rows by 4 columns of 32x32 tiles starting 16 below the top, covering
            // Top+16 to Top+240, with edge tiles at L and L+160 for the same rows.
            for (int j = 0; j < 7; j++)
            {
                for (int l = 0; l < 4; l++)
                {
                    sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L + l * 32 + 32, this.Bounds.Top + j * 32 + 16), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X + 32, background_raisingroom.SrcRect.Y + 16, 32, 32)),
                        Color.White);
                }
            }

            Rectangle floorLeft = new Rectangle(background_raisingroom.SrcRect.X, background_raisingroom.SrcRect.Y + 16, 32, 32);
            Rectangle floorRight = new Rectangle(background_raisingroom.SrcRect.X + 64, background_raisingroom.SrcRect.Y + 16, 32, 32);
            for (int k = 0; k < 7; k++)
            {
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L, this.Bounds.Top + k * 32 + 16), new Nullable<Rectangle>(floorLeft),
                    Color.White);
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L + 160, this.Bounds.Top + k * 32 + 16), new Nullable<Rectangle>(floorRight),
                    Color.White);
            }

            // Small gears use a 15x15 tile centred on its 7.5 origin, seven per side at 16-pixel
            // spacing from Top+24. Each pair turns in opposite directions.
            Rectangle smallGearSrc = new Rectangle(background_raisingroom.SrcRect.X + 96, background_raisingroom.SrcRect.Y + 16, 15, 15);
            for (int t = 0; t < 7; t++)
            {
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(this.Bounds.Left + 8, this.Bounds.Top + 24 + t * 16), new Nullable<Rectangle>(smallGearSrc),
                    Color.White, -this.smallGearRotation, new Vector2(7.5f, 7.5f), 1f, SpriteEffects.None, 1f);
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(this.Bounds.Right - 8, this.Bounds.Top + 24 + t * 16), new Nullable<Rectangle>(smallGearSrc),
                    Color.White, this.smallGearRotation, new Vector2(7.5f, 7.5f), 1f, SpriteEffects.None, 1f);
            }
            #endregion

            #region Outer Floor

            // Outer floor pieces are placed relative to Top+Distance, so they move with the floor
            // and sit Distance below its top. These two rows lie 128 and 96 pixels above that
            // line.
            for (int w = 0; w < 4; w++)
            {
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L, this.Bounds.Top + this.Distance - 128), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X, background_raisingroom.SrcRect.Y + 48, 32, 32)),
                    Color.White);
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L, this.Bounds.Top + this.Distance - 96), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X, background_raisingroom.SrcRect.Y + 48, 32, 32)),
                    Color.White);

                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L + w * 32 + 32, this.Bounds.Top + this.Distance - 128), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X + 32, background_raisingroom.SrcRect.Y + 48, 32, 32)),
                    Color.White);
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L + w * 32 + 32, this.Bounds.Top + this.Distance - 96), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X + 32, background_raisingroom.SrcRect.Y + 48, 32, 32)),
                    Color.White);

                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L + 160, this.Bounds.Top + this.Distance - 128), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X + 64, background_raisingroom.SrcRect.Y + 48, 32, 32)),
                    Color.White);
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L + 160, this.Bounds.Top + this.Distance - 96), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X + 64, background_raisingroom.SrcRect.Y + 48, 32, 32)),
                    Color.White);
            }

            // A fill block of 5 rows by 4 columns from Distance-272, then left and right edge
            // tiles for 4 rows starting at Distance-240.
            for (int x = 0; x < 5; x++)
            {
                for (int y = 0; y < 4; y++)
                {
                    sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L + y * 32 + 32, this.Bounds.Top + this.Distance - 272 + x * 32), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X + 32, background_raisingroom.SrcRect.Y + 16, 32, 32)),
                        Color.White);
                }
            }

            for (int j = 0; j < 4; j++)
            {
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L, this.Bounds.Top + this.Distance - 256 + j * 32 + 16), new Nullable<Rectangle>(floorLeft),
                    Color.White);
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L + 160, this.Bounds.Top + this.Distance - 256 + j * 32 + 16), new Nullable<Rectangle>(floorRight),
                    Color.White);
            }
            
            // The 13-pixel strip at -66 ends exactly where the 16-pixel row at -53 begins. The
            // side columns at -37 start right below that row and are each six 16-pixel tiles tall.
            for (int u = 0; u < 6; u++)
            {
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L + u * 32, this.Bounds.Top + this.Distance - 66), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X, background_raisingroom.SrcRect.Y + 83, 32, 13)),
                    Color.White);
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L + u * 32, this.Bounds.Top + this.Distance - 53), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X + 32, background_raisingroom.SrcRect.Y + 96, 32, 16)),
                    Color.White);
            }

            sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L, this.Bounds.Top + this.Distance - 53), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X, background_raisingroom.SrcRect.Y + 96, 32, 16)),
                    Color.White);
            for (int v = 0; v < 6; v++)
            {
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L, this.Bounds.Top + this.Distance - 37 + v * 16), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X, background_raisingroom.SrcRect.Y + 112, 32, 16)),
                    Color.White);
            }

            sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L + 160, this.Bounds.Top + this.Distance - 53), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X + 64, background_raisingroom.SrcRect.Y + 96, 32, 16)),
                    Color.White);
            for (int w = 0; w < 6; w++)
            {
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L + 160, this.Bounds.Top + this.Distance - 37 + w * 16), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X + 64, background_raisingroom.SrcRect.Y + 112, 32, 16)),
                    Color.White);
            }

            // One 16x16 source tile is stretched to 130x110 to fill the space between the side
            // columns.
            sb.Draw(background_raisingroom.Wrap.Texture, new Rectangle(L + 32, this.Bounds.Top + this.Distance - 37, 130, 110), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X + 32, background_raisingroom.SrcRect.Y + 112, 16, 16)),
                Color.White);
            #endregion

            #region Outer Wall

            // Wall strips use absolute Y values and take only X from the floor. The left 3-pixel
            // strip covers Y 16 to 496 and 545 to 705, and the right 2-pixel strip at L+191 covers
            // 96 to 496 and 545 to 705, leaving a gap from 496 to 545 on both sides.
            for (int x = 0; x < 30; x++)
            {
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L-1, 16 + x * 16), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X + 96, background_raisingroom.SrcRect.Y, 3, 16)),
                Color.White);
            }
            
            for (int y = 0; y < 10; y++)
            {
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L -1, 16 + 529 + y * 16), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X + 96, background_raisingroom.SrcRect.Y, 3, 16)),
                Color.White);
            }

            for (int z = 0; z < 25; z++)
            {
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L + 191, 96 + z * 16), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X + 126, background_raisingroom.SrcRect.Y, 2, 16)),
                Color.White);
            }

            for (int w = 0; w < 10; w++)
            {
                sb.Draw(background_raisingroom.Wrap.Texture, new Vector2(L + 191, 16 + 529 + w * 16), new Nullable<Rectangle>(new Rectangle(background_raisingroom.SrcRect.X + 126, background_raisingroom.SrcRect.Y, 2, 16)),
                Color.White);
            }

            #endregion

            if (GlobalShare.Debug)
            {
                // In debug mode the spike band is overlaid in half-transparent red.
                sb.Draw(GlobalShare.WhitePixel, this.spikeHitBox, Color.Red * 0.5f);
            }
        }

        public override void DrawDebug(SpriteBatch sb)
        {
            base.DrawDebug(sb);
        }

        #endregion
    }
}
