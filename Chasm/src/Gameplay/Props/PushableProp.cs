/*
 * Simulates a pushable block with its own per-frame gravity, friction, wall and stopper checks,
 * and carried riders. Push is called by whatever shoves the block: it eases TargetVelocity toward
 * the requested speed and marks the frame as pushed. Update then raycasts for ground, applies
 * velocity directly to Position, decays the push when none arrived, and re-runs CheckForWalls.
 * Riders are registered from outside through AddRider and are moved by the block's velocity every
 * Update. Initialize must precede Loaded, since Loaded resets to the start position captured
 * there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;

using Chasm.Graphics;
using Chasm.Gameplay;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Chasm.Gameplay.Props
{
    [Category("Puzzle")]
    public class PushableProp : AnimatedProp
    {
        /// <summary>
        /// The block always reports itself as collidable; the setter only forwards to the base.
        /// </summary>
        public override bool IsCollidable { get { return true; } set { base.IsCollidable = value; } }
        private Vector2 startPosition;
        [AllowEdit]
        public bool IsHeavy { get; set; }
        [AllowEdit(ParameterType.SoundKey)]
        public string SoundKey { get; set; }
        /// <summary>
        /// This emitter exists only when SoundKey is non-empty, so every use checks it for null.
        /// </summary>
        private SoundEmitter pushLoopSfx;

        public Vector2 Velocity { get; set; }
        /// <summary>
        /// TargetVelocity is a field rather than a property so that Update and CheckForWalls can
        /// assign its X component in place.
        /// </summary>
        public Vector2 TargetVelocity;
        /// <summary>
        /// Push sets this flag and each Update clears it. Friction applies only when no Push
        /// arrived since the previous Update.
        /// </summary>
        private bool waspushed;

        public bool CanPush { get { return true; } }

        public bool IsOnGround;

        public List<Body> Riders;
        /// <summary>
        /// Riders is created here, so calling Loaded before Initialize would fail on Riders.Clear.
        /// startPosition lets every Loaded return the block to its placed spot.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            Riders = new List<Body>();

            startPosition = Position;

            if (!string.IsNullOrEmpty(SoundKey))
                pushLoopSfx = new SoundEmitter(SoundKey, 0.7f, 0.2f, true, true, 400f);
        }

        public override void Loaded()
        {
            base.Loaded();

            // Each load starts the block at its placed spot, grounded and with no riders.
            Position = startPosition;
            IsOnGround = true;

            Riders.Clear();

            if (pushLoopSfx != null)
                pushLoopSfx.Loaded(false);
        }

        public override void Deactivate()
        {
            if (pushLoopSfx != null)
                pushLoopSfx.Deactivate();

            base.Deactivate();
        }

        public override void Pause(bool paused)
        {
            if (pushLoopSfx != null)
                pushLoopSfx.TogglePause(paused);
        }

        /// <summary>
        /// Reads fields in the same order Save writes them, before the base data.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            IsHeavy = reader.ReadBoolean();
            SoundKey = reader.ReadString();

            base.Load(reader);
        }

        public override void Save(BinaryWriter writer)
        {
            writer.Write(IsHeavy);
            writer.Write(SoundKey.NullCheck());

            base.Save(writer);
        }

        /// <summary>Attempt to push the block along the ground provided a velocity and the global position where the push took place.</summary>
        public float Push(Vector2 pushPoint, Vector2 velocity)
        {
            if (!CanPush)
                return 0f;

            if (Animation != null)
            {
                if (!Animation.IsPlaying)
                    Animation.Play();
            }

            // The target velocity moves toward the requested velocity through HeadToPosition with
            // 0.1 rather than jumping to it.
            TargetVelocity = Utility.HeadToPosition(TargetVelocity, velocity, 0.1f);
            waspushed = true;

            //Loop the pushing sound if it isn't already playing.
            if (pushLoopSfx != null && !pushLoopSfx.IsPlaying && !GlobalShare.IsPaused)
                pushLoopSfx.Play();

            CheckForWalls();

            // CheckForWalls may have zeroed TargetVelocity, so the caller gets 0 when the block is
            // blocked.
            return TargetVelocity.X;
        }

        // HANDLE PUSHING THROUGH WALLS or BLOCK STOPPERS
        private bool CheckForWalls()
        {
            // With no velocity there is nothing to check, and the block reports no obstacle.
            if (TargetVelocity == Vector2.Zero)
                return false;

            // The probe is the leading bottom corner: bottom-left by default, bottom-right when
            // moving right.
            Point left = Extensions.BottomLeft(Bounds);

            if (TargetVelocity.X > 0)
                left = Extensions.BottomRight(Bounds);

            Vector2 point = left.ToVector2();

            // One pixel above the corner lies inside the block's leading column, so any tile shape
            // there stops the push.
            var tileShape = GlobalShare.World.GetTileShape(point + new Vector2(0, -1));
            if (tileShape != TileShape.None)
            {
                TargetVelocity = Vector2.Zero;
                return true;
            }

            // Below the corner, only None, Solid or Oneway let the block continue; any other shape
            // stops it.
            tileShape = GlobalShare.World.GetTileShape(point + new Vector2(0, 1));
            if (tileShape != TileShape.None && tileShape != TileShape.Solid && tileShape != TileShape.Oneway)
            {
                TargetVelocity = Vector2.Zero;
                return true;
            }

            // FIND OBSTACLE PROPS LIKE BLOCK STOPPERS


            left = new Point(left.X, left.Y - 4);
            // The probe is raised 4 pixels, and the ray reaches one frame of travel ahead. For
            // example, probe (100,196) with X -2 gives a far end of (98,196).
            Point farEnd = new Point((int)(left.X + TargetVelocity.X), left.Y);
            Point p = Point.Zero;
            Point normal = Point.Zero;

            // Any BlockStopper in the current room whose bounds contain the raised probe halts the
            // block.
            for (int i = 0; i < GlobalShare.World.CurrentRoom.GenericProps.Count; i++)
            {
                BlockStopper stopper = GlobalShare.World.CurrentRoom.GenericProps[i] as BlockStopper;
                if (stopper != null)
                {
                    if (stopper.Bounds.Contains(left))
                    {
                        TargetVelocity = Vector2.Zero;
                        return true;
                    }
                }
            }

            // A raycast hit on this block itself is ignored; any other prop or tile it hits stops
            // the push.
            var colCheck = GlobalShare.World.RaycastResults(left, farEnd, ref p, ref normal, 0, false, true, true, false, this, TileType.Normal);
            if (colCheck.Hit)
            {
                if (colCheck.Prop == this)
                {
                    return false;
                }
                else
                {
                    TargetVelocity = Vector2.Zero;
                    return true;
                }
            }

            return false;
        }

        public override void Update(float elapsedTime)
        {
            bool wasGrounded = IsOnGround;
            // The fall distance is per frame, not scaled by elapsedTime.
            float fall = GameSettings.Gravity * 1.05f;

            var start = Extensions.BottomLeft(Bounds);
            var end = new Point(start.X, (int)(start.Y + fall));
            Point p = Point.Zero;

            IsOnGround = false;
            // A ray is cast down from the bottom-left, then from the bottom-right if the first
            // misses. On a hit, fall shrinks to the gap, so a hit 3 pixels below moves the block
            // exactly 3 and lands it flush.
            bool hit = GlobalShare.World.Raycast(start, end, ref p, 0, false, true, false, false, TileType.Normal);
            if (!hit)
            {
                start = Extensions.BottomRight(Bounds);
                end = new Point(start.X, (int)(start.Y + fall));
                hit = GlobalShare.World.Raycast(start, end, ref p, 0, false, true, false, false, TileType.Normal);
                if (hit)
                {
                    fall = p.Y - start.Y;
                    IsOnGround = true;
                }
            }
            else
            {
                IsOnGround = true;
                fall = p.Y - start.Y;
            }

            // This runs only on the frame the block lands, not while it stays grounded.
            if (IsOnGround && !wasGrounded)
            {
                // Play heavy block hitting the ground sound.
                SoundHelper.PlayPositional(SoundNames.PUSH_BLOCK_LAND, Position, 0.6f, 0.1f, 400f);

                GlobalShare.World.ParticleManager.AddAnimatedDustEffect(Extensions.BottomCenter(Bounds).Add(0f, 6f));
            }

            // Riders are cleared on the frame the block leaves the ground.
            if (!IsOnGround)
            {
                if (wasGrounded)
                    ClearRiders();
            }

            // An airborne block loses its horizontal speed and only falls.
            if (!IsOnGround)
                TargetVelocity.X = 0f;

            // Velocity is applied to Position whole, once per Update.
            Velocity = new Vector2(TargetVelocity.X, fall);
            Position += Velocity;

            base.Update(elapsedTime);

            // Without a push this frame, the horizontal speed decays toward zero through
            // HeadToFloat.
            if (!waspushed && TargetVelocity.X != 0f)
            {
                if (IsOnGround)
                    TargetVelocity.X = Utility.HeadToFloat(TargetVelocity.X, 0f, 0.3f);
                else
                    TargetVelocity.X = Utility.HeadToFloat(TargetVelocity.X, 0f, 0.2f);
            }

            // Velocity.X holds this frame's movement from before the decay, so the loop sound and
            // animation stop on frames when the block did not slide.
            if (Velocity.X == 0f)
            {
                if (pushLoopSfx != null)
                {
                    if (pushLoopSfx.IsPlaying)
                        pushLoopSfx.Stop();
                }

                if (Animation != null)
                {
                    if (Animation.IsPlaying)
                        Animation.Stop();
                }
            }

            if (pushLoopSfx != null)
                pushLoopSfx.Update(elapsedTime, Position);

            // The flag is cleared here, so a sustained push needs a Push call before every Update.
            waspushed = false;

            // Walls are checked again after the decay so the next frame starts from an unblocked
            // velocity.
            CheckForWalls();

            Vector2 v;
            // Riders are moved by the block's velocity, except that X is dropped for a rider
            // moving against it. For example, block X +2 with a rider moving left gives the rider
            // (0, fall).
            foreach (Body rider in Riders)
            {
                v = Velocity;
                if ((rider.Velocity.X < 0 && v.X > 0) || (rider.Velocity.X > 0 && v.X < 0))
                    v.X = 0;

                rider.Push(v, false);
            }
        }

        public void AddRider(Body body)
        {
            // The contains check keeps a body from being added twice, so it is pushed at most once
            // per Update.
            if (!Riders.Contains(body))
                Riders.Add(body);
        }

        public void RemoveRider(Body body) { Riders.Remove(body); }
        internal void ClearRiders() { Riders.Clear(); }
        public bool ContainsRider(Body body) { return Riders.Contains(body); }
    }

    /// <summary>
    /// BlockStopper has no behaviour of its own; CheckForWalls finds it by type and stops any block
    /// whose probe lands inside it.
    /// </summary>
    [Category("Puzzle")]
    public class BlockStopper : GenericProp
    {
    }
}
