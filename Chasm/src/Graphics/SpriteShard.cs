/*
 * Simulates one falling sprite fragment: a Width by Height region of Texture, tinted by
 * ColorModifier, that falls, bounces and fades out after coming to rest. Collisions are tested at
 * CollisionPoint, which is centered horizontally and collisionY below the top, and it moves
 * together with Position. Update advances one frame and returns false when the shard should be
 * dropped, and Draw renders the shard at its current alpha. Floating shards rise in water and
 * drift after leaving it. As a mutable struct, a shard must be updated in place.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Chasm.Gameplay;

namespace Chasm.Graphics
{
    public struct SpriteShard
    {
        const float maxRestTime = 1.0f;

        public Vector2 Position;
        public Vector2 CollisionPoint;
        public Color[] PixelData;
        public Color ColorModifier;
        public Texture2D Texture;
        public int Width;
        public int Height;
        public Vector2 Velocity;
        float restitution;
        bool IsSettled;
        float elapsedRestTime;
        float alpha;
        bool fadingOut;
        bool firstUpdate;
        MassType _mass;
        bool _wasInWater;
        float _elapsedFloatTime;
        Vector2 _riderVelocity;
        public void Initialize(Vector2 position, Vector2 velocity, int width, int height, float resitution, int collisionY, Color colorModifier, MassType massType)
        {           
            Position = position;
            // width / 2 is integer division, so an odd width of 7 puts the point 3 pixels in.
            CollisionPoint = new Vector2(position.X + width / 2, position.Y + collisionY); 
            Width = width;
            Height = height;
            ColorModifier = colorModifier;
            restitution = resitution;
            Velocity = velocity;
            IsSettled = false;
            alpha = 1.0f;
            elapsedRestTime = 0;
            fadingOut = false;
            firstUpdate = true;
            _mass = massType;
            _wasInWater = false;
            _elapsedFloatTime = 0.0f;
            _riderVelocity = Vector2.Zero;
        }

        public bool Update(float elapsedTime)
        {
            if (!IsSettled)
            {
                bool water = false;

                // On the first update, a shard whose collision point spawned inside a solid tile
                // is discarded at once.
                if (firstUpdate)
                {
                    firstUpdate = false;
                    if (GlobalShare.World.PointCheckSimple(CollisionPoint, false, false, true))
                    {
                        return false;
                    }
                }

                float tGravity = GameSettings.Gravity;
                // Water is sampled 4 pixels below Position, and inside it the target fall speed
                // drops to 12 percent.
                if (GlobalShare.World.GetTileType(new Vector2(Position.X, Position.Y + 4)) == TileType.Water)
                {
                    _wasInWater = true;
                    water = true;
                    tGravity *= 0.12f;     
                }
                               
                // A floating shard in water lowers Velocity.Y by 0.3 per call while it is above
                // -tGravity, so it rises at about the reduced gravity speed.
                if (water && _mass == MassType.Floating)
                {
                    if (Velocity.Y > -tGravity)
                    {
                        Velocity.Y -= 0.3f;
                    }
                }
                else
                {
                    // After leaving water, the shard drifts without collision checks: Y is scaled
                    // by restitution and X by 0.98 each call, and it settles after 3 seconds
                    // accumulated out of water. _wasInWater is never cleared, so every later frame
                    // out of water takes this path.
                    if (_wasInWater && !water)
                    {
                        _elapsedFloatTime += elapsedTime;
                        Velocity.Y *= restitution;
                        Velocity.X *= 0.98f;
                        Position += Velocity;
                        CollisionPoint += Velocity;
                        
                        if (_elapsedFloatTime >= 3.0f)
                        {
                            IsSettled = true;
                        }
                        return true;

                    }
                    else if (Velocity.Y < tGravity)
                    {
                        Velocity.Y += 0.1f;
                    }

                }

                // Horizontal drag is 0.03 per call, three times the pixel particle's.
                if (Velocity.X != 0)
                {
                    float amount = 0.03f;
                    Velocity.X += Velocity.X > 0.0f ? -amount : amount;

                    if (water)
                    {
                        Velocity.X *= 0.98f;
                    }
                }

                Vector2 nextPos = CollisionPoint + Velocity;

                // The per-axis bounce matches PixelParticle but probes from CollisionPoint: with
                // restitution 0.5, a floor hit while X is 2 leaves X at -2.
                RaycastResult result = GlobalShare.World.PointCheck(nextPos);
                if (result.Hit)
                {
                    bool handled = false;
                    if (Velocity.X != 0 && GlobalShare.World.PointCheckSimple(new Vector2(CollisionPoint.X + Velocity.X, CollisionPoint.Y)))
                    {
                        Velocity.X *= restitution;
                        handled = true;
                    }
                    if (Velocity.Y != 0 && GlobalShare.World.PointCheckSimple(new Vector2(CollisionPoint.X, CollisionPoint.Y + Velocity.Y)))
                    {
                        Velocity.Y *= restitution;
                        if (!handled)
                        {
                            Velocity.X *= -restitution * 2.0f;
                        }
                    }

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

                // Position and CollisionPoint always move by the same amount, so the probe stays
                // fixed relative to the sprite.
                Position += Velocity + _riderVelocity;
                CollisionPoint += Velocity + _riderVelocity;

                if (GlobalShare.World.PointCheckSimple(new Vector2(CollisionPoint.X, CollisionPoint.Y + 1)))
                {
                    // Resting needs ground one pixel under the collision point and both speeds
                    // below 0.02.
                    if (Math.Abs(Velocity.X) < 0.02f && Math.Abs(Velocity.Y) < 0.02f)
                    {
                        IsSettled = true;
                    }
                }
            }
            else
            {
                elapsedRestTime += elapsedTime;
                RaycastResult result = GlobalShare.World.PointCheck(new Vector2(CollisionPoint.X, CollisionPoint.Y + 1));
                if (result.Hit)
                {
                    if (result.RideController != null)
                    {
                        Position += result.RideController.Velocity;
                        CollisionPoint += result.RideController.Velocity;
                    }
                }

                // After 0.75 seconds at rest, the fade starts and the timer resets. Alpha then
                // drops to zero over 0.15 seconds, reaching half at 0.075, and the shard ends once
                // alpha goes negative.
                if (!fadingOut && elapsedRestTime > 0.75f)
                {
                    fadingOut = true;
                    elapsedRestTime = 0;
                }
                else if (fadingOut)
                {
                    alpha = 1.0f - (elapsedRestTime / 0.15f);

                    if (alpha < 0.0f)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public void Draw(SpriteBatch sb)
        {
            // Draws the top-left Width by Height of Texture at Position cut to whole pixels and
            // one pixel lower; Initialize does not set Texture, so it must be assigned before
            // Draw.
            sb.Draw(Texture, new Rectangle((int)Position.X, (int)Position.Y + 1, Width, Height), new Rectangle(0, 0,  Width, Height), ColorModifier * alpha);
        }
    }
}
