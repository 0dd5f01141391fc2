/*
 * Simulates one pixel particle a frame at a time. It acts either as a falling debris dot or, when
 * Essense is set, as a gold pickup that drifts near its spawn point and homes in on the local
 * player. The Initialize overloads reset most per-use fields so that pooled instances can be
 * reused, and Update advances one frame and returns false when the particle should be dropped.
 * Falling particles ease toward a target vertical speed, slow down horizontally, bounce off solid
 * tiles axis by axis and ride moving platforms. They then settle and expire SettleTime seconds
 * later. Because it is a mutable struct, it must be updated in place where it is stored, since
 * calling Update on a copy loses the changes.
 */
using Microsoft.Xna.Framework;
using System;
using welsalor.common;
using welsalor.common.Tween;
using Chasm.Gameplay;

namespace Chasm.Graphics
{
    public struct PixelParticle
    {
        public Color Color;
        public Vector2 Position;
        public Vector2 Velocity;
        /// <summary>
        /// Scales velocity on a blocked axis and decays the carried platform velocity once contact
        /// ends.
        /// </summary>
        float restitution;
        bool IsSettled;
        Vector2 _startPosition;
        float settledElapsed;
        public bool HasLifetime;
       
        /// <summary>
        /// Wander point for essence particles, chosen within 5 pixels of _startPosition on each
        /// axis.
        /// </summary>
        Vector2 _target;
        public float LifetimeElapsed;
        public float LifetimeMax;
        public float Size;
        public float Value;
        public float WaitTime;
        public float SettleTime;
        public bool TweenColor;
        public float TweenColorTime;
        public Color Color2;
        public float ElapsedTime;
        public bool ShowWaiting;
        public float Gravity;
        public float Alpha;
        public bool LifetimeAlphaTrasnsition;
        /// <summary>
        /// Switches Update to the pickup behavior; Value is then the gold amount given on
        /// collection.
        /// </summary>
        public bool Essense { get; set; }
        public bool IgnoreCollisions;
        public Body TrackingBody;
        /// <summary>
        /// Velocity taken from the last ride controller touched, added to the particle's own motion
        /// and decaying by restitution afterwards.
        /// </summary>
        Vector2 _riderVelocity;
        Vector2 _bodyLastPos;
        bool followPlayer;
        float _acceleration;

        public void Initialize(Vector2 position, float restitution1, float lifetime, Color color)
        {
            TrackingBody = null;
            _startPosition = position;
            _target = _startPosition;
            Alpha = 1;
            Size = 1.0f;
            SettleTime = 1;
            LifetimeAlphaTrasnsition = false;
            Gravity = GameSettings.Gravity;
            IgnoreCollisions = false;
            ElapsedTime = 0;
            ShowWaiting = false;
            LifetimeElapsed = 0.0f;
            Position = position;
            restitution = restitution1;
            Color = color;
            Velocity = Vector2.Zero;
            // Random speed between 0.1 and 2 on each axis, with each sign flipped below when
            // RandomBetween(0, 2) returns 1.
            Velocity.X = Utility.RandomBetween(0.1f, 2);
            Velocity.Y = Utility.RandomBetween(0.1f, 2);
            
            IsSettled = false;
            settledElapsed = 0.0f;
            // A lifetime of zero or less means the particle never expires by age.
            if (lifetime > 0.0f)
            {
                HasLifetime = true;
                LifetimeMax = lifetime;
            }
            else HasLifetime = false;
            if (Utility.RandomBetween(0, 2) == 1)
            {
                Velocity.X = -Velocity.X;
            }
            if (Utility.RandomBetween(0, 2) == 1)
            {
                Velocity.Y = -Velocity.Y;
            }

            // Starting steer rate for essence homing, raised toward 1 once the particle follows
            // the player.
            _acceleration = 0.12f;
            _riderVelocity = Vector2.Zero;
            followPlayer = false;
            Essense = false;
            TweenColor = false;
            TweenColorTime = 0;
        }

        public void Initialize(Vector2 position, float restitution1, float lifetime, Vector2 velocity, Color color, float gravity = 0.0f, float waitTime = 0.0f, Body trackingBody = null)
        {
            // With a tracking body, the body's current position becomes the baseline for the
            // offsets Update applies, so the particle moves with the body.
            TrackingBody = trackingBody;
            if (TrackingBody != null)
            {
                _bodyLastPos = TrackingBody.Position;
            }
            ShowWaiting = false;
            ElapsedTime = 0;
            SettleTime = 1;
            IgnoreCollisions = false;
            _startPosition = position;
            _target = _startPosition;
            Alpha = 1;
            Size = 1.0f;
            // Gravity defaults to zero here, which turns off the vertical easing in Update; the
            // five-argument overload passes GameSettings.Gravity instead.
            Gravity = gravity;
            TweenColor = false;
            TweenColorTime = 0;
            LifetimeAlphaTrasnsition = false;
            Position = position;
            restitution = restitution1;
            Color = color;
            Velocity = velocity;          
            IsSettled = false;
            settledElapsed = 0.0f;
            WaitTime = waitTime;
            LifetimeElapsed = 0.0f;

            if (lifetime > 0.0f)
            {
                HasLifetime = true;
                LifetimeMax = lifetime;
            }
            else HasLifetime = false;           
            Velocity = velocity;
            Essense = false;
            followPlayer = false;
            _riderVelocity = Vector2.Zero;
            _acceleration = 0.12f;
        }

        public void Initialize(Vector2 position, float restitution1, float lifetime, Vector2 velocity, Color color)
        {
            Initialize(position, restitution1, lifetime, velocity, color, GameSettings.Gravity);
        }

        public bool Update(float elapsedTime)
        {
            // Applied before everything else, even while waiting, so an attached particle follows
            // the body's movement since the last frame.
            if (TrackingBody != null)
            {
                Vector2 deltaMovement = TrackingBody.Position - _bodyLastPos;
                if (deltaMovement != Vector2.Zero)
                {
                    Position += deltaMovement;
                    _bodyLastPos = TrackingBody.Position;
                }
            }

            if (Essense)
            {
                // followPlayer latches: once the particle is within 40 pixels, it keeps homing
                // even if the player moves away.
                if (followPlayer || Vector2.Distance(Position, GlobalShare.LocalPlayer.Position) < 40)
                {
                    followPlayer = true;
                    Vector2 playerDirection = GlobalShare.LocalPlayer.Position - Position;
                    if (playerDirection != Vector2.Zero)
                    {
                        playerDirection.Normalize();
                    }
                    // Desired velocity is 5 pixels per call toward the player. HeadToPosition
                    // steers Velocity toward it at a rate that HeadToFloat raises from 0.12 toward
                    // 1.0 in steps of 0.001, so the pull tightens the longer the particle follows.
                    Vector2 playerVelocity = playerDirection * 5.0f;
                    _acceleration = Utility.HeadToFloat(_acceleration, 1.0f, 0.001f);
                    Velocity = Utility.HeadToPosition(Velocity, playerVelocity, _acceleration);
                    Position += Velocity;
                }
                else
                {
                    // An idle essence wanders: once within 2 pixels of its target, it picks a new
                    // one near the spawn point and steers there at speed 3.
                    if (Vector2.Distance(Position, _target) < 2)
                    {
                        _target = new Vector2(_startPosition.X + Utility.RandomBetween(-5, 5), _startPosition.Y + Utility.RandomBetween(-5, 5));
                    }
                    else
                    {
                        Vector2 floatDirection = _target - Position;
                        if (floatDirection != Vector2.Zero)
                        {
                            floatDirection.Normalize();
                        }
                        Vector2 floatVelocity = floatDirection * 3.0f;

                        Velocity = Utility.HeadToPosition(Velocity, floatVelocity, 0.1f);
                        Position += Velocity;
                    }
                }

                // Collection within 5 pixels passes the truncated Value to AddGold and ends the
                // particle; essence skips the wait, lifetime, gravity and collision steps.
                if (Vector2.Distance(Position, GlobalShare.LocalPlayer.Position) < 5)
                {                    
                    GlobalShare.LocalPlayer.AddGold((int)Value, Position);
                    return false;
                }
                return true;
            }

            // ElapsedTime keeps counting during WaitTime, so it measures time since Initialize,
            // not since motion began.
            ElapsedTime += elapsedTime;

            // While waiting, the particle stays alive but does not move.
            if (WaitTime > 0.0f)
            {
                WaitTime -= elapsedTime;
                return true;
            }

            if (HasLifetime && !Essense)
            {
                LifetimeElapsed += elapsedTime;

                // Reaching LifetimeMax ends the particle even while it is still airborne.
                if (LifetimeElapsed >= LifetimeMax)
                {
                    return false;
                }
                if (LifetimeAlphaTrasnsition)
                {
                    // EaseIn with start 1 and change -1 fades slowly at first: halfway through the
                    // lifetime, alpha is 1 - 0.25 = 0.75.
                    Alpha = Quadratic.EaseIn(LifetimeElapsed, 1, -1, LifetimeMax);
                }
            }

                       
            if (!IsSettled)
            {
                bool water = false;              
                float tGravity = Gravity;               
                // The tile at the particle's own position decides whether it is in water, and in
                // water the target vertical speed drops to a tenth.
                if (GlobalShare.World.GetTileType(new Vector2(Position.X, Position.Y)) == TileType.Water)
                {
                    water = true;
                    tGravity *= 0.1f;
                }

                if (!IsSettled)
                {
                    // Velocity.Y moves 0.15 per call toward the target instead of accelerating
                    // without limit, so the target acts as a terminal speed. With Gravity 3 and
                    // Velocity.Y -1, one call gives -0.85.
                    if (Gravity != 0.0f)
                    {
                        if (Velocity.Y < tGravity)
                        {
                            Velocity.Y += 0.15f;
                        }
                        else if (Velocity.Y > tGravity)
                        {
                            Velocity.Y-= 0.15f;
                        }
                    }

                    // Horizontal drag of 0.01 per call toward zero, plus a further 2 percent cut
                    // in water.
                    if (Velocity.X != 0)
                    {
                        float amount = 0.01f;
                        Velocity.X += Velocity.X > 0.0f ? -amount : amount;

                        if (water)
                        {
                            Velocity.X *= 0.98f;
                        }
                    }

                    Vector2 nextPos = Position + Velocity;

                    if (!IgnoreCollisions)
                    {
                        // A hit at the next position is resolved by probing each velocity
                        // component on its own, so a wall scales only X and a floor or ceiling
                        // scales Y.
                        RaycastResult result = GlobalShare.World.PointCheck(nextPos);
                        if (result.Hit)
                        {
                            bool handled = false;
                            if (Velocity.X != 0)
                            {
                                if (GlobalShare.World.PointCheckSimple(new Vector2(Position.X + Velocity.X, Position.Y)))
                                {
                                    Velocity.X *= restitution;
                                    handled = true;
                                }
                                if (water)
                                {
                                    Velocity.X *= 0.98f;
                                }
                            }
                            if (Velocity.Y != 0)
                            {
                                if (GlobalShare.World.PointCheckSimple(new Vector2(Position.X, Position.Y + Velocity.Y)))
                                {
                                    // Y keeps its sign when scaled. A Y-only hit also multiplies X
                                    // by -2 times restitution, so with restitution 0.3 an X of 1
                                    // becomes -0.6.
                                    Velocity.Y *= restitution;
                                    if (!handled)
                                    {
                                        Velocity.X *= -restitution * 2.0f;
                                    }
                                }
                                if (water)
                                {
                                    Velocity.X *= 0.98f;
                                }
                            }

                            // Touching a moving platform copies its velocity so the particle is
                            // carried along; after contact ends, that carried speed decays by
                            // restitution on each call.
                            if (result.RideController != null)
                            {
                                _riderVelocity = result.RideController.Velocity;
                            }
                            else if (_riderVelocity != Vector2.Zero)
                            {
                                _riderVelocity *= restitution;
                            }
                        }
                        else if (_riderVelocity != Vector2.Zero)
                        {
                            _riderVelocity *= restitution;
                        }


                        Position += Velocity + _riderVelocity;

                        // The particle settles only with solid ground one pixel below it and both
                        // speed components under 0.03.
                        if (GlobalShare.World.PointCheckSimple(new Vector2(Position.X, Position.Y + 1)))
                        {
                            if (Math.Abs(Velocity.X) < 0.03f && Math.Abs(Velocity.Y) < 0.03f)
                            {
                                IsSettled = true;
                            }
                        }
                    }
                    else
                    {
                        // With IgnoreCollisions, all tile probes are skipped while drag and
                        // gravity still apply, so the particle never settles.
                        Position += Velocity;
                    }
                }
             }
            else
            {
                // A settled particle stays on a moving platform by adding the platform's velocity
                // each call, and it expires SettleTime seconds after settling, one second by
                // default.
                RaycastResult result = GlobalShare.World.PointCheck(new Vector2(Position.X, Position.Y + 1));
                if (result.RideController != null)
                {
                    Position += result.RideController.Velocity;
                }
                settledElapsed += elapsedTime;
                if (!Essense && settledElapsed > SettleTime)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
