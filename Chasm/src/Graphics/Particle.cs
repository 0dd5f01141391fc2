/*
 * Simulates and draws one particle: Intialize sets its fields from the emitter and its presets
 * (lifetime, spawn direction and position, texture or animation, velocity, colors), Update
 * advances it by one step, Draw renders it, and CleanUp hands back the animation or shard texture
 * it holds. Intialize must run before Update, which reads Presets and TotalTime. Update reads
 * TimeRemaining to find how far through its life the particle is but never decrements it. Shard
 * particles get their texture from the second Intialize overload, and CleanUp passes it to the
 * engine's shard queue.
 */
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Graphics;
using System;

namespace Chasm.Graphics
{
    /// <summary>
    /// Represents a single particle
    /// </summary>
    public class Particle
    {
        public float AirResistence;
        public Animation2D Animation;
        /// <summary>
        /// Offset from Position of the point tested against the world; Intialize sets it to the
        /// centre of SourceRect.
        /// </summary>
        public Vector2 CollisionPoint;
        public Color ColorEnd;
        public Color ColorStart;
        public Color CurrentColor;
        public float Gravity;
        /// <summary>
        /// Set on the first collision; from then on Rotation stops changing.
        /// </summary>
        private bool hasHit;
        public bool IsCollidable;
        /// <summary>
        /// Once true, Update stops moving the particle and stops updating Scale; in this class only
        /// Intialize sets it back to false.
        /// </summary>
        public bool IsResting;

        /// <summary>
        /// Called on a collision, when SubBehaviour is OnHit, with the presets' sub-system key and
        /// the position and velocity from before the bounce.
        /// </summary>
        public Action<string, Vector2, Vector2> OnHit;
        public float Opacity;
        public Vector2 Position;
        public ParticlePresets Presets;
        public float Rotation;
        public float RotationSpeed;
        public float Scale;
        public Rectangle SourceRect;
        public float StartOpacity;
        public float StartScale;
        public Texture2D Texture;
        public float TimeRemaining;
        public float TotalTime;
        public bool UIElement;
        public Vector2 Velocity;
        private bool _isShard;
        /// <summary>
        /// When set, Draw treats Position as an offset from this body's position.
        /// </summary>
        private IPositionable TrackingBody;
        /// <summary>
        /// Velocity picked up from a ride controller; added to Position each update without being
        /// scaled by elapsed time.
        /// </summary>
        private Vector2 _riderVelocity;
        /// <summary>
        /// Multiplier on a blocked velocity component, negative so the component reverses;
        /// Intialize replaces this default with the presets' value.
        /// </summary>
        private float _restitution = -0.3f;

        /// <summary>
        /// Initializes the particle
        /// </summary>
        public void Intialize(Emitter emitter)
        {
            hasHit = false;
            Texture = null;
            UIElement = emitter.UIElement;
            Presets = emitter.Presets;
            _isShard = false;
            TrackingBody = emitter.TrackingBody;
            // Lifetime is drawn once; TotalTime keeps the full span for the life-fraction math in
            // Update.
            TimeRemaining = Presets.RandParticleLife.Value;
            TotalTime = TimeRemaining;
            IsCollidable = Presets.IsCollidable;
            IsResting = false;
            _restitution = Presets.Resitution;
            Vector2 spawnDir;
            RandMinMax dir;
            switch (Presets.DirectionType)
            {
                case ParticlePresets.DirectionTypes.Uniform:
                    // Random offset around the origin whose radius range has an upper bound of at
                    // least 1, normalized to a unit spawn direction.
                    spawnDir = Utility.RandomPointAroundPoint(Vector2.Zero,
                        Presets.RandReleaseDistance.Min, MathHelper.Max(Presets.RandReleaseDistance.Max, 1));
                    spawnDir.Normalize();
                    break;
                case ParticlePresets.DirectionTypes.Direction:
                    if (emitter.Presets.UseCustomDirection)
                    {
                        // Narrows the spread around the emitter's custom direction to its overlap
                        // with RandDirection: RandDirection 0..90 and a spread giving 45..135
                        // leave 45..90.
                        dir = ParticlePresets.GetDirectionSpread(Presets.DirectionSpread, emitter.CustomDirection);
                        dir.Min = Math.Max(Presets.RandDirection.Min, dir.Min);
                        dir.Max = Math.Min(Presets.RandDirection.Max, dir.Max);
                    }
                    else
                    {
                        dir = Presets.RandDirection;
                    }
                    spawnDir = Utility.RandomPointAroundPoint(Vector2.Zero, Presets.RandReleaseDistance.Min,
                    MathHelper.Max(Presets.RandReleaseDistance.Max, 1), dir.Min, dir.Max);
                    spawnDir.Normalize();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }


            switch (Presets.EmitterType)
            {
                case ParticlePresets.EmitterTypes.Point:
                    // Moves the spawn point along the unit direction by a fresh random release
                    // distance; Box does the same from a random point inside SpawnRect.
                    Position = emitter.SpawnPosition + spawnDir*Presets.RandReleaseDistance.Value;
                    break;
                case ParticlePresets.EmitterTypes.Box:
                    Position = emitter.SpawnRect.RandomPosition() + spawnDir*Presets.RandReleaseDistance.Value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // With no atlas key the particle falls back to a single white pixel, whatever
            // ParticleType says.
            var tp = Presets.AtlasKey == null ? ParticlePresets.ParticleTypes.Pixel : Presets.ParticleType;
            Texture = null;
            switch (tp)
            {
                case ParticlePresets.ParticleTypes.Pixel:
                    Texture = GlobalShare.WhitePixel;
                    SourceRect = new Rectangle(0, 0, 1, 1);
                    break;
                case ParticlePresets.ParticleTypes.Texture:
                    if (Presets.ShardType == ParticlePresets.ShardTypes.None)
                    {
                        AtlasTexture atlasTexture = Database.GetAtlasTexture(Presets.AtlasKey);
                        Texture = atlasTexture.Wrap.Texture;
                        if (Texture == null)
                        {
                            // A negative lifetime marks the particle as already expired when the
                            // atlas entry has no texture.
                            TimeRemaining = -1f;
                        }
                        // SubRect is relative to the atlas region: an atlas SrcRect at (64,32)
                        // with SubRect (4,4,8,8) gives (68,36,8,8).
                        SourceRect = Presets.HasSubRect
                                         ? new Rectangle(atlasTexture.SrcRect.X + Presets.SubRect.X,
                                                         atlasTexture.SrcRect.Y + Presets.SubRect.Y,
                                                         Presets.SubRect.Width,
                                                         Presets.SubRect.Height)
                                         : atlasTexture.SrcRect;
                    }
                    else
                    {
                        // Shards leave Texture null here; the overload taking a texture supplies
                        // it.
                        _isShard = true;
                    }
                    break;
                case ParticlePresets.ParticleTypes.Animation:
                    if (Presets.ShardType == ParticlePresets.ShardTypes.None)
                    {
                        if (Database.Animations.ContainsKey(Presets.AtlasKey))
                        {
                            Animation = Database.GetAnimationPooled(Presets.AtlasKey);
                            Animation.Play();
                        }
                        else
                        {
                            // A missing animation expires the particle at once, and the early
                            // return skips the velocity and color setup below.
                            TimeRemaining = -1;
                            return;
                        }
                    }
                    else
                    {
                        _isShard = true;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Component-wise product: direction (0.6,0.8) with random speeds (100,50) gives
            // velocity (60,40).
            Velocity = spawnDir*new Vector2(Presets.RandVelocityX.Value, Presets.RandVelocityY.Value);
            Gravity = Presets.Gravity;
            AirResistence = Presets.AirResistance;
            RotationSpeed = Presets.RandRotationSpeed.Value;
            Rotation = Presets.RandRotation.Value;
            StartScale = Presets.RandScale.Value;
            StartOpacity = Presets.RandOpacity.Value;
            var newStart = Presets.StartColor;
            var newEnd = Presets.EndColor;
            // An emitter color parameter whose index is not -1 overrides the preset start color,
            // and the end color too when UseEndColor is set.
            if (emitter.ColorParam.Index != -1)
            {
                newStart = emitter.ColorParam.StartColor;
                if (emitter.ColorParam.UseEndColor)
                    newEnd = emitter.ColorParam.EndColor;
            }

            if (Presets.ColorRandom > 0)
            {
                // ColorRandom is a percentage, and one shift s in [-r, r] is shared by all
                // channels of both colors, so they brighten or darken together: ColorRandom 20
                // gives r 0.2, and with s 0.1 a red of 200 becomes 220. Fully transparent colors
                // are kept unshifted.
                float r = Presets.ColorRandom/100;
                float s = Utility.RandomBetween(-r, r);
                if (newStart.A == 0)
                    ColorStart = newStart;
                else
                    ColorStart = new Color(PickRange(newStart.R, s),
                                           PickRange(newStart.G, s),
                                           PickRange(newStart.B, s),
                                           newStart.A);

                if (newEnd.A == 0)
                    ColorEnd = newEnd;
                else
                    ColorEnd = new Color(PickRange(newEnd.R, s),
                                         PickRange(newEnd.G, s),
                                         PickRange(newEnd.B, s),
                                         newEnd.A);
            }
            else
            {
                ColorStart = newStart;
                ColorEnd = newEnd;
            }
            // Integer halves of the source size, so a 5x3 rect gives (2,1); the shard overload
            // replaces it.
            CollisionPoint = new Vector2(SourceRect.Width / 2, SourceRect.Height / 2);
        }

        public void Intialize(Emitter emitter, Texture2D texture, Rectangle sourceRect, Vector2 position,
                              Vector2 collisionPoint)
        {
            // Runs the full setup first, then replaces the texture, source rect, randomly chosen
            // position and collision point with the given ones.
            Intialize(emitter);
            Texture = texture;
            SourceRect = sourceRect;
            Position = position;
            CollisionPoint = collisionPoint;
        }

        public void CleanUp(ParticleEngine engine)
        {
            // A held animation goes back to Database and a shard's texture goes to the engine's
            // Shards queue; a non-shard texture is left in place.
            if (Animation != null)
            {
                Database.EnqueueAnimation(Animation);
                Animation = null;
            }
            if (_isShard)
            {
                _isShard = false;
                if (Texture != null)
                {
                    engine.Shards.Enqueue(Texture);
                    Texture = null;
                }
            }
        }

        /// <summary>
        /// Picks a number in range to shift colours
        /// </summary>
        /// <param name="original"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        private int PickRange(int original, float range)
        {
            // Shifts by a fraction of the channel's own value, truncated toward zero, then clamps
            // to 0..255: 200 with range 0.5 gives 300, clamped to 255.
            int mod = (int)((original)*range);
            original += mod;
            if (original > 255) return 255;
            return original < 0 ? 0 : original;
        }

        /// <summary>
        /// Updates the position, rotation, scale and color
        /// </summary>
        public void Update(float elapsedTime)
        {
            float scaleLerp = 1f;
            float opacityLerp = 1;
            // Fraction of life used, 0 at spawn and 1 at expiry: TotalTime 2 with TimeRemaining
            // 0.5 gives 0.75.
            float lifeLerp = (TotalTime - TimeRemaining)/TotalTime;

            // update scale
            if (Presets.SizeOverLife != null &&
                Presets.SizeOverLife.Keys.Count > 0)
            {
                scaleLerp = Presets.SizeOverLife.Evaluate(lifeLerp);
            }

            // update opacity
            if (Presets.OpacityOverlife != null &&
                Presets.OpacityOverlife.Keys.Count > 0)
            {
                // The opacity curve is sampled on a scale of its key count rather than 0..1: with
                // 4 keys, halfway through life samples position 2.
                float lifePos = lifeLerp*Presets.OpacityOverlife.Keys.Count;
                opacityLerp = Presets.OpacityOverlife.Evaluate(lifePos);
            }

            Opacity = opacityLerp*StartOpacity;
            if (Scale < 0) Scale = 0;
            if (!IsResting)
            {
                // calculate air friction
                if (AirResistence > 0)
                {
                    // Air resistance pulls horizontal speed toward zero by a fixed amount per
                    // update, not per second, and stops at zero instead of reversing: 0.5 with
                    // resistance 2 becomes 0.
                    if (Velocity.X > 0)
                    {
                        Velocity.X -= AirResistence;
                        if (Velocity.X < 0)
                            Velocity.X = 0;
                    }
                    else if (Velocity.X < 0)
                    {
                        Velocity.X += AirResistence;
                        if (Velocity.X > 0)
                            Velocity.X = 0;
                    }
                }

                if (Gravity > 0)
                {
                    // Gravity is also added per update without elapsed-time scaling, and only a
                    // positive value is applied.
                    Velocity.Y += Gravity;
                }

                if (!hasHit)
                    Rotation += RotationSpeed*elapsedTime;
                Scale = scaleLerp*StartScale;

                Vector2 desiredPos = Position + Velocity*elapsedTime;
                if (IsCollidable)
                {
                    // Tests the collision point at the position the particle would move to.
                    RaycastResult result = GlobalShare.World.PointCheck(desiredPos + CollisionPoint);
                    if (result.Hit)
                    {
                        hasHit = true;
                        bool restitutedX = false;
                        if (OnHit != null && Presets.SubBehaviour == ParticlePresets.SubSystemBehaviour.OnHit)
                            OnHit(Presets.SubSystemKey, Position, Velocity);

                        // Each axis is then tested on its own to find which one is blocked; a
                        // blocked X bounces by the restitution, so 10 with -0.3 becomes -3.
                        if (Velocity.X != 0)
                        {
                            Vector2 xFutureCheck = new Vector2(desiredPos.X, Position.Y) + CollisionPoint;
                            if (GlobalShare.World.PointCheckSimple(xFutureCheck))
                            {
                                Velocity.X *= _restitution;
                                restitutedX = true;
                            }
                        }
                        if (Velocity.Y != 0)
                        {
                            Vector2 yFutureCheck = new Vector2(Position.X, desiredPos.Y) + CollisionPoint;
                            if (GlobalShare.World.PointCheckSimple(yFutureCheck))
                            {
                                Velocity.Y *= _restitution;
                                // When only Y was blocked, X is scaled by -2 times the
                                // restitution, which is 0.6 with -0.3, slowing the particle along
                                // the surface.
                                if (!restitutedX) Velocity.X *= -_restitution*2;
                            }
                        }
                        // Landing on something with a ride controller copies its velocity so the
                        // particle moves with it; otherwise the carried velocity shrinks by the
                        // restitution each update and flips sign: (4,0), (-1.2,0), (0.36,0).
                        if (result.RideController != null)
                        {
                            _riderVelocity = result.RideController.Velocity;
                        }
                        else
                        {
                            if (_riderVelocity != Vector2.Zero)
                                _riderVelocity *= _restitution;
                        }
                    }
                    else
                    {
                        if (_riderVelocity != Vector2.Zero)
                            _riderVelocity *= _restitution;
                    }
                    Position += Velocity*elapsedTime + _riderVelocity;
                    // Comes to rest when solid lies one pixel below Position and the step on each
                    // axis is under 0.03 pixels.
                    if (GlobalShare.World.PointCheckSimple(new Vector2(Position.X, Position.Y + 1)) &&
                        Math.Abs(Velocity.X*elapsedTime) < 0.03f &&
                        Math.Abs(Velocity.Y*elapsedTime) < 0.03f)
                    {
                        IsResting = true;
                    }
                }
                else
                {
                    Position.X += Velocity.X*elapsedTime;
                    Position.Y += Velocity.Y*elapsedTime;
                }
            }
            if (Presets.ColorMode == ParticlePresets.ColorModes.OverTime)
            {
                // Blends start to end along the color curve, then premultiplies by alpha: the
                // alpha is set to 255 and the whole color scaled by the old alpha, so Opacity is
                // not applied in this mode.
                float colorLerp = Presets.ColorOverlife.Evaluate((TotalTime - TimeRemaining)/TotalTime);
                CurrentColor = Color.Lerp(ColorStart, ColorEnd, colorLerp);
                byte lastAlpha = CurrentColor.A;
                CurrentColor.A = 255;
                CurrentColor *= lastAlpha/255f;
            }
            else
            {
                // Otherwise the start color is scaled by the opacity from the opacity curve.
                CurrentColor = ColorStart*Opacity;
            }

            // update Animation
            if (Presets.ParticleType == ParticlePresets.ParticleTypes.Animation)
            {
                // Shard particles of animation type have no Animation and stop here.
                if (Animation == null) return;
                Animation.Update(elapsedTime);
            }
        }

        /// <summary>
        /// Draws the particle
        /// </summary>
        public void Draw(SpriteBatch sb)
        {
            // Rounded to whole pixels before the tracking body's position is added; the sprite
            // flips when that body faces left.
            Vector2 pos = Vector2.Round(Position);
            var flip = SpriteEffects.None;
            if (TrackingBody != null)
            {
                pos += TrackingBody.Position;
                if (TrackingBody.Facing == Direction.Left)
                    flip = SpriteEffects.FlipHorizontally;
            }
            // Animation-type shards skip this branch and draw their shard texture below.
            if (!_isShard && Presets.ParticleType == ParticlePresets.ParticleTypes.Animation)
            {
                if (Animation == null) return;
                // animations
                Animation.Draw(sb, pos, flip, Vector2.Zero, Rotation, CurrentColor, Scale);
                return;
            }
            if (Texture == null) return;
            // The origin is the top-left corner, so rotation and scaling pivot there.
            sb.Draw(Texture, pos, SourceRect, CurrentColor, Rotation, Vector2.Zero, Scale, flip, 0);
        }
    }
}
