/*
 * Runs a rectangular bucket conveyor prop. Initialize lays one-way Platform objects at
 * BucketSpacing intervals around the edge of the prop's bounds. Update steers each platform around
 * the corners and sets its velocity, and AddCollidables hands the platforms to the collision list
 * while the frame itself stays non-collidable. Loaded fetches the wheel and chain animations and
 * starts the looping chain sound, which Update, Pause and Deactivate then drive, so Loaded has to
 * run before Update or Draw. Save and Load handle the four editable settings ahead of the base
 * prop's data, and Draw paints chains, corner wheels and one bucket sprite per platform.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;

using Chasm.Gameplay;
using Chasm.Graphics;

namespace Chasm
{
    [Category("Platforming")]
    public class BucketAssembly : GenericProp
    {
        /// <summary>
        /// Created once in Initialize, then steered by Update, painted by Draw and exposed by
        /// AddCollidables. List order is placement order, which Update relies on when it compares
        /// each platform with the one before it.
        /// </summary>
        [JsonIgnore]
        private List<Platform> _platforms;

        private Animation2D wheelLeftAnimation;
        private Animation2D wheelRightAnimation;
        private Animation2D chainAnimation;

        private SoundEmitter chainLoopSfx;

        /// <summary>
        /// Guards Initialize so the platforms are built only on the first call; later calls only
        /// reach base.Initialize.
        /// </summary>
        private bool loaded = false;

        /// <summary>
        /// The frame itself never collides; only the platforms it hands out through AddCollidables
        /// do.
        /// </summary>
        public override bool IsCollidable { get { return false; } }

        public override bool IsOneWay { get { return false; } }

        public override bool EnemyActivated { get { return true; } }

        [AllowEdit]
        public bool RunCounterClockwise { get; set; }
        [AllowEdit]
        public string BucketKey { get; set; }
        /// <summary>
        /// Gap between platforms, used both when placing them in Initialize and as the target gap
        /// that Update steers horizontal runs toward.
        /// </summary>
        [AllowEdit(20)]
        public int BucketSpacing { get; set; }
        /// <summary>
        /// Scales the unit direction vector that Update builds for every platform.
        /// </summary>
        [AllowEdit(1.5f)]
        public float Speed { get; set; }

        /// <summary>
        /// Uses integer division on the box size, so a box 65 wide puts Center.X at Position.X +
        /// 32.
        /// </summary>
        public Vector2 Center 
        {
            get { return new Vector2(Position.X + CollisionBox.Width / 2, Position.Y + CollisionBox.Height / 2); }
        }


        /// <summary>
        /// The emitter exists from construction so Pause, Deactivate and Update can reach it, but
        /// it is only started in Loaded.
        /// </summary>
        public BucketAssembly() :base()
        {
            chainLoopSfx = new SoundEmitter(SoundNames.BUCKETASSEMBLY, 0.75f, 0.1f, true, true, 400);
        }

        /// <summary>
        /// Field order here must match Load exactly, with base data last; reordering either side
        /// shifts every later read.
        /// </summary>
        public override void Save(BinaryWriter writer)
        {
            writer.Write(BucketKey.NullCheck());
            writer.Write(BucketSpacing);
            writer.Write(Speed);
            writer.Write(RunCounterClockwise);
            base.Save(writer);
        }

        public override void Load(BinaryReader reader)
        {
            BucketKey = reader.ReadString();
            BucketSpacing = reader.ReadInt32();
            Speed = reader.ReadSingle();
            RunCounterClockwise = reader.ReadBoolean();
            base.Load(reader);
        }

        public override void Loaded()
        {
            base.Loaded();

            // The animations come from the pool by name and start playing at once; Update advances
            // them and Draw paints them.
            wheelLeftAnimation = Chasm.Gameplay.Database.GetAnimationPooled("prop_bucketwheel_left", false);
            wheelLeftAnimation.Play();

            wheelRightAnimation = Chasm.Gameplay.Database.GetAnimationPooled("prop_bucketwheel_right", false);
            wheelRightAnimation.Play();

            chainAnimation = Chasm.Gameplay.Database.GetAnimationPooled("prop_bucketchain", false);
            chainAnimation.Play();

            chainLoopSfx.Loaded(false);

            // The distance from the top-left corner to Center is half the box diagonal, so
            // Distance is set to cover the frame plus 128; for a 128 by 64 box that is about 71.6
            // + 128 = 199.6.
            var dist = Vector2.Distance(Position, Center);
            chainLoopSfx.Distance = (dist + 128);
            chainLoopSfx.Play();
        }

        public override void Initialize()
        {
            base.Initialize();

            if(loaded)
                return;
            loaded = true;
            
            _platforms = new List<Platform>();

            //set the bridge in motion;
            var spacebetweennodes = BucketSpacing;

            // The gap counter starts equal to the spacing, so the first step of the walk places a
            // platform at the starting corner at once.
            var spacing = BucketSpacing;

            var x = 0;
            // Ids start at a random value from Utility.RandomBetween(0, 20) and go up by one for
            // each added platform.
            var idCounter = Utility.RandomBetween(0, 20);

            // Every platform is built active, alive, collidable and one-way, with a 16 by 10 size,
            // and starts moving in the direction of the side it was placed on.
            Action<Vector2, Direction> addPlatform = (location, dir) =>
            {
                var plat = new Platform(location,
                                        new Point(16, 10),
                                        Platform.MovementType.Horizontal,
                                        dir, 10, .1f);
                plat.IsActive = true;
                plat.IsAlive = true;
                plat.IsCollidable = true;
                plat.IsOneWay = true;
                plat.Id = idCounter;
                idCounter++;

                _platforms.Add(plat);
            };

            //position nodes
            int halfsize = (BucketSpacing) / 2;

            // Returns true when an existing platform lies closer than half the spacing to the
            // spot. Callers add a platform only when it returns false, so the walk's end at the
            // starting corner, or any spot that close to an existing platform, gets no second one.
            Func<Vector2, bool> SpotIsEmpty = (location) =>
            {
                foreach (var p in _platforms)
                {
                    var dist = Vector2.Distance(p.Position, location);

                    if (dist < halfsize)
                        return true;
                }

                return false;
            };
            var running = true;
            // Clockwise walks the top edge rightwards, the right edge down, the bottom edge
            // leftwards and the left edge up. Counter-clockwise walks the top leftwards, the left
            // edge down, the bottom rightwards and the right edge up. Up is always the last side
            // and ends the loop.
            var direction = (RunCounterClockwise) ? Direction.Left : Direction.Right;
            while (running)
            {
                switch (direction)
                {
                    case Direction.Right:
                        // With width 64 and spacing 20, the counter equals x on this side, so
                        // platforms go at x = 0, 20, 40 and 60 and the counter ends at 4.
                        for (x = 0; x < CollisionBox.Width; x++)
                        {
                            if (spacebetweennodes >= spacing)
                            {
                                // Clockwise the rightward pass runs along the top edge,
                                // counter-clockwise along the bottom.
                                int addY = (RunCounterClockwise) ? Bounds.Bottom : Bounds.Top;
                                var loc = new Vector2(Bounds.X + x, addY);
                                if (!SpotIsEmpty(loc))
                                    addPlatform(loc, direction);
                                
                                spacebetweennodes = 0;
                            }

                            spacebetweennodes++;
                        }

                        // Taking one off the carried count keeps the spacing running on across the
                        // corner instead of restarting it. In the example above the next side
                        // starts at 3 and places its first platform 17 steps in.
                        spacebetweennodes--;
                        direction = (RunCounterClockwise) ? Direction.Up : Direction.Down;
                        break;
                    case Direction.Left:
                        // The Left and Up sides count down from Width or Height to 0 inclusive,
                        // one step more than the Right and Down sides.
                        for (x = CollisionBox.Width; x >= 0; x--)
                        {
                            if (spacebetweennodes >= spacing)
                            {
                                int addY = (RunCounterClockwise) ? Bounds.Top : Bounds.Bottom;
                                var loc = new Vector2(Bounds.Left + x, addY);
                                if (!SpotIsEmpty(loc))
                                    addPlatform(loc, direction);

                                spacebetweennodes = 0;
                            }

                            spacebetweennodes++;
                        }

                        spacebetweennodes--;
                        direction = (RunCounterClockwise) ? Direction.Down : Direction.Up;
                        break;
                    case Direction.Down:
                        for (x = 0; x < CollisionBox.Height; x++)
                        {
                            if (spacebetweennodes >= spacing)
                            {
                                // Downward travel runs on the right edge clockwise and on the left
                                // edge counter-clockwise.
                                var addX = (!RunCounterClockwise) ? Bounds.Right : Bounds.Left;
                                var loc = new Vector2(addX, Bounds.Y + x);
                                if (!SpotIsEmpty(loc))
                                    addPlatform(loc, direction);

                                spacebetweennodes = 0;
                            }

                            spacebetweennodes++;
                        }
                        spacebetweennodes--;
                        direction = (RunCounterClockwise) ? Direction.Right : Direction.Left;
                        break;
                    case Direction.Up:
                        for (x = CollisionBox.Height; x >= 0; x--)
                        {
                            if (spacebetweennodes >= spacing)
                            {
                                var addX = (!RunCounterClockwise) ? Bounds.Left : Bounds.Right;
                                var loc = new Vector2(addX, Bounds.Top + x);
                                if (!SpotIsEmpty(loc))
                                    addPlatform(loc, direction);

                                spacebetweennodes = 0;
                            }

                            spacebetweennodes++;
                        }
                        // The Up side closes the loop whichever way the belt runs, so running is
                        // cleared only here.
                        running = false;
                        break;
                }
            }

           
            // Platforms are initialized only after every position has been fixed.
            foreach (var plat in _platforms)
                plat.Initialize();
        }

        public override void Deactivate()
        {
            chainLoopSfx.Deactivate();
            base.Deactivate();
        }

        public override void Pause(bool paused)
        {
            chainLoopSfx.TogglePause(paused);
        }

        public override void Update(float elapsedTime)
        {
            chainLoopSfx.Update(elapsedTime, Center);
            chainAnimation.Update(elapsedTime);
            wheelLeftAnimation.Update(elapsedTime);
            wheelRightAnimation.Update(elapsedTime);

            // lastPlat is the previous platform in list order, the neighbour used for the spacing
            // correction below.
            Platform lastPlat = null;
            foreach (var plat in _platforms)
            {
                //check to see if we are next to another node to see if we should stop or go slower
                if (plat.MovementDirection == Direction.Right)
                {
                    // Once past an edge, the platform turns onto the next side and is snapped back
                    // onto the edge line, so a frame's overshoot does not drift it off the frame.
                    if (plat.Position.X >= Bounds.Right)
                    {
                        if (RunCounterClockwise)
                            plat.MovementDirection = Direction.Up;
                        else
                            plat.MovementDirection = Direction.Down;

                        //reset ourselves;
                        plat.Position = new Vector2(Bounds.Right, plat.Position.Y);
                    }
                }
                // These checks are separate ifs, so a platform turned by one block is tested again
                // by the blocks below in the same pass.
                if (plat.MovementDirection == Direction.Left)
                {

                    if (plat.Position.X <= Bounds.Left)
                    {
                        if (RunCounterClockwise)
                            plat.MovementDirection = Direction.Down;
                        else
                            plat.MovementDirection = Direction.Up;

                        //reset ourselves;
                        plat.Position = new Vector2(Bounds.Left, plat.Position.Y);
                    }
                }
                if (plat.MovementDirection == Direction.Up)
                {
                    if (plat.Position.Y <= Bounds.Top)
                    {
                        if (RunCounterClockwise)
                            plat.MovementDirection = Direction.Left;
                        else
                            plat.MovementDirection = Direction.Right;

                        //reset ourselves;
                        plat.Position = new Vector2(plat.Position.X, Bounds.Top);
                    }
                }
                if (plat.MovementDirection == Direction.Down)
                {
                    if (plat.Position.Y >= Bounds.Bottom)
                    {
                        if (RunCounterClockwise)
                            plat.MovementDirection = Direction.Right;
                        else
                            plat.MovementDirection = Direction.Left;
                        //reset ourselves;
                        plat.Position = new Vector2(plat.Position.X, Bounds.Bottom);
                    }
                }

                // Builds a unit vector along the travel direction. Horizontal runs are nudged by
                // 0.1 when the gap to the previous platform, truncated to int, differs from
                // BucketSpacing: a platform too far ahead slows and one too close speeds up.
                // Vertical runs get no correction.
                var spd = new Vector2();
                if (plat.MovementDirection == Direction.Right)
                {
                    spd.X = 1;
                    if (lastPlat != null)
                    {
                        if (lastPlat.MovementDirection == Direction.Right)
                        {
                            // Moving right with spacing 20, a gap of 23.7 truncates to 23, so
                            // spd.X drops to 0.9; with Speed 1.5 the velocity becomes 1.35.
                            var dist = (int)(plat.Position.X - lastPlat.Position.X);
                            if (dist > BucketSpacing)
                                spd.X -= 0.1f;
                            else if (dist < BucketSpacing)
                                spd.X += 0.1f;
                        }
                    }
                }
                else if (plat.MovementDirection == Direction.Left)
                {
                    // Mirrors the Right case: the gap is measured the other way and the nudges
                    // swap sign, so -1 becomes -0.9 when too far and -1.1 when too close.
                    spd.X = -1;
                    if (lastPlat != null)
                    {
                        if (lastPlat.MovementDirection == Direction.Left)
                        {
                            var dist = (int)(lastPlat.Position.X - plat.Position.X);
                            if (dist > BucketSpacing)
                                spd.X += 0.1f;
                            else if (dist < BucketSpacing)
                                spd.X -= 0.1f;
                        }
                    }
                }
                else if(plat.MovementDirection == Direction.Up)
                    spd.Y = -1;
                else
                    spd.Y = 1;

                spd *= Speed;

                // The same scaled vector goes into Velocity and to UpdateRiders.
                plat.Velocity = spd;

                plat.UpdateRiders(elapsedTime, spd);

                lastPlat = plat;
            }
        }

        /// <summary>
        /// Only the platforms are added; the assembly itself reports IsCollidable as false.
        /// </summary>
        public override void AddCollidables(List<ICollidable> props)
        {
            foreach (var plat in _platforms)
                props.Add(plat);
        }

        public override void Draw(SpriteBatch sb)
        {
            // Chain tiles repeat every 32 units. Top and bottom runs start 40 in and use Width /
            // 32 whole tiles, and the side runs use a rounded-up count drawn a quarter turn
            // around. A 100 by 70 box gets 3 tiles on each edge.
            for (int i = CollisionBox.Width / 32, x = 0; x < i; x++)
            {
                chainAnimation.Draw(sb, new Vector2(Position.X + 40 + x * 32,Position.Y + 4));
                chainAnimation.Draw(sb, new Vector2(Position.X + 40 + x *32, Position.Y + CollisionBox.Height + 4));
            }

            for (int i = (int)Math.Ceiling(CollisionBox.Height / 32f), x = 0; x < i; x++)
            {
                chainAnimation.Draw(sb, new Vector2(Position.X, Position.Y + 12 + x * 32), false, MathHelper.PiOver2, Color.White);
                chainAnimation.Draw(sb, new Vector2(Position.X + CollisionBox.Width - 2, Position.Y +12 + x * 32), false, MathHelper.PiOver2, Color.White);
            }

            // One wheel of each pair is drawn at a top corner and one at a bottom corner.
            wheelLeftAnimation.Draw(sb, new Vector2(Position.X + 8,Position.Y + 4));
            wheelRightAnimation.Draw(sb, new Vector2(Position.X + CollisionBox.Width - 9, Position.Y + 4));
            wheelLeftAnimation.Draw(sb, new Vector2(Position.X + 8,Position.Y + CollisionBox.Height + 4));
            wheelRightAnimation.Draw(sb, new Vector2(Position.X + CollisionBox.Width - 9, Position.Y + CollisionBox.Height + 4));

            foreach (var plat in _platforms)
            {
                if (!string.IsNullOrEmpty(BucketKey))
                {
                    // The bucket sprite is shifted left by half the platform width plus 3 and up
                    // by the platform height plus 3, then rounded to whole pixels.
                    sb.Draw(Database.TextureAtlas[BucketKey].Wrap.Texture,
                            Vector2.Round(new Vector2(plat.Position.X - plat.CollisionBox.Width / 2 - 3, plat.Position.Y - (plat.CollisionBox.Height) - 3)),
                            Database.TextureAtlas[BucketKey].SrcRect,
                            Color.White);
                }

                // The bare platform is drawn when no bucket sprite is set, or on top of the sprite
                // when GlobalShare.Debug is on.
                if (string.IsNullOrEmpty(BucketKey) || GlobalShare.Debug)
                    plat.Draw(sb);
            }
        }
    }
}
