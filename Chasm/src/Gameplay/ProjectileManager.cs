/*
 * Keeps a growable pool of projectiles and a list of thrown items, and drives them each frame. The
 * GetProjectile overloads take a free projectile from the pool, adding a new one when none is
 * free, then initialize it. Update advances every active projectile and returns finished ones to
 * the pool, then steps each throwable with gravity and bounce physics, using corner probes against
 * world tiles through GlobalShare.World.PointCheckSimple. HitTest checks a rectangle against live
 * projectiles and fills one shared result object, which each call resets. Draw renders the active
 * projectiles.
 */
using welsalor.common.Lists;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Chasm.Gameplay
{
    public class ProjectileManager
    {
        /// <summary>
        /// Only sets how many projectiles are created up front: 60 / 10 = 6. It is not a cap,
        /// because GetProjectile adds to the pool whenever none is free.
        /// </summary>
        private const int MaxProjectiles = 60;
        
        private readonly PoolList<Projectile> Projectiles;

        /// <summary>
        /// Reused by every HitTest call. Projectiles hit during the scan are collected here and
        /// killed only after the scan ends.
        /// </summary>
        private readonly List<Projectile> _killList = new List<Projectile>();

        /// <summary>
        /// The same instance is returned by every HitTest call and cleared at its start, so a
        /// caller must read the result before the next HitTest.
        /// </summary>
        internal ProjectilHitInfo hitinfo = new ProjectilHitInfo();

        /// <summary>
        /// Each entry is stepped by UpdateThrowable on every Update and is removed once that
        /// returns false.
        /// </summary>
        private readonly List<IThrowable> Throwables = new List<IThrowable>();

        public ProjectileManager()
        {
            Projectiles = new PoolList<Projectile>();
            // Preallocates 6 projectiles so the first requests need no new allocations.
            for (int i = 0; i < MaxProjectiles / 10; i++)
            {
                Projectiles.AddToPool(new Projectile());
            }
        }

        /// <summary>
        /// Kills every active projectile with Kill(true), from last to first, and then resets the
        /// pool.
        /// </summary>
        public void Cleanup()
        {
            for (int i = Projectiles.Actives.Count - 1; i >= 0; i--)
            {
                var p = Projectiles.Actives[i];
                p.Kill(true);
            }

            Projectiles.Reset();
        }


        /// <summary>
        /// Gets a projectile from the pooled Projectiles.
        /// </summary>
        /// <param name="category">The category of projectile.</param>
        /// <param name="animation">The projectile's animation sheet.</param>
        /// <param name="targetPosition">The position the projectile will travel to.</param>
        /// <param name="startPosition">The position the projectile starts on.</param>
        /// <param name="damage">The damage the projectile will inflict.</param>
        /// <param name="speed">How fast the projectile will travel.</param>
        /// <param name="gravity">How fast the projectile will travel downwards.</param>
        /// <returns>An instance of the projectile.</returns>
        public Projectile GetProjectile(ProjectileCategory category, Animation2D animation, Vector2 targetPosition,
            Vector2 startPosition, int damage, float speed = 65.0f, float gravity = 15.0f, bool canHit = false,
            Action<Projectile> killedCallback = null, float rotation = 0.0f, bool rotateToAngle = false)
        {
            var projectile = Projectiles.GetNextAvailable();
            // When every pooled instance is in use, a new one is added and taken at once, so this
            // never returns null.
            if (projectile == null)
            {
                Projectiles.AddToPool(new Projectile());
                projectile = Projectiles.GetNextAvailable();
            }
            // Initialize takes canHit and killedCallback before speed and gravity, an order unlike
            // this method's parameters.
            projectile.Initialize(category, animation, targetPosition, startPosition, damage, canHit,
                killedCallback, speed, gravity, rotation, rotateToAngle);
            return projectile;
        }

        /// <summary>
        /// Like the first overload, but takes a projectile type and a parent Body with a start
        /// offset instead of an absolute start position, speed and gravity.
        /// </summary>
        public Projectile GetProjectile(ProjectileCategory category, Animation2D animation, ProjectileType projectileType,
            Body parent, Vector2 targetPosition, Vector2 startPosOffset, int damage, bool canHit = false, Action<Projectile> killedCallback = null)
        {
            var projectile = Projectiles.GetNextAvailable();
            if (projectile == null)
            {
                Projectiles.AddToPool(new Projectile());
                projectile = Projectiles.GetNextAvailable();
            }
            projectile.Initialize(category, animation, projectileType, parent, targetPosition, startPosOffset,
                damage, canHit,killedCallback);
            return projectile;
        }

        /// <summary>
        /// Returns a pooled projectile restored by ResetDefaults, for the caller to configure.
        /// </summary>
        public Projectile GetProjectile()
        {
            var p = Projectiles.GetNextAvailable();
            if(p == null)
            {
                Projectiles.AddToPool(new Projectile());
                p = Projectiles.GetNextAvailable();
            }
            p.ResetDefaults();
            return p;
        }

        /// <summary>
        /// Only alive, active projectiles are tested, and ignoreCanHit is passed on to each
        /// projectile's own HitTest. Every touching projectile goes into Touching with a matching
        /// entry in Overlap. When kill is true, those projectiles are then killed with Kill(false).
        /// </summary>
        public ProjectilHitInfo HitTest(Rectangle r, bool kill = true, bool ignoreCanHit = false, bool ignorePlayerProjectiles = true)
        {
            hitinfo.Reset();
            _killList.Clear();
            for (int index = 0; index < Projectiles.Actives.Count; index++)
            {
                var projectile = Projectiles.Actives[index];
                if (projectile.IsAlive)
                {
                    // Shots in the Player category are skipped by default, so player shots do not
                    // strike whatever is being tested unless the caller passes false.
                    if(ignorePlayerProjectiles && projectile.Category == ProjectileCategory.Player)
                        continue;
                    if (projectile.HitTest(r, ignoreCanHit))
                    {
                        if(kill)
                            _killList.Add(projectile);
                        hitinfo.Touching.Add(projectile);
                        // Records a 1x1 rectangle at the projectile's position with the fractions
                        // truncated, so a projectile at (12.7, 40.2) gives (12, 40, 1, 1).
                        hitinfo.Overlap.Add(new Rectangle((int) projectile.Position.X, (int) projectile.Position.Y, 1, 1));
                    }
                }
            }

            // Kills happen here, after the scan, rather than while Actives is being walked.
            for (int i = 0; i < _killList.Count; i++)
            {
                _killList[i].Kill(false);
            }
            return hitinfo;
        }

        /// <summary>
        /// Moves the four corners of r by velocity and returns true as soon as any one lands in a
        /// Normal tile. The corners are checked top-left, bottom-right, bottom-left, then
        /// top-right.
        /// </summary>
        private bool CheckBounds(Rectangle r, Vector2 velocity, bool ignoreSlopes = false, bool ignoreOneWay = false)
        {
            var v = new Vector2(r.X, r.Y) + velocity;
            if (GlobalShare.World.PointCheckSimple(v, ignoreSlopes, ignoreOneWay, false, TileType.Normal))
            {
                return true;
            }

            var v2 = new Vector2(r.Right, r.Bottom) + velocity;
            if (GlobalShare.World.PointCheckSimple(v2, ignoreSlopes, ignoreOneWay, false, TileType.Normal))
            {
                return true;
            }

            var v3 = new Vector2(r.X, r.Bottom) + velocity;
            if (GlobalShare.World.PointCheckSimple(v3, ignoreSlopes, ignoreOneWay, false, TileType.Normal))
            {
                return true;
            }

            var v4 = new Vector2(r.Right, r.Y) + velocity;
            if (GlobalShare.World.PointCheckSimple(v4, ignoreSlopes, ignoreOneWay, false, TileType.Normal))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when both bottom corners, moved by velocity, land in tiles. If just one bottom
        /// corner hits, UpdateThrowable treats the contact as a side hit.
        /// </summary>
        private bool CheckBoundsBottom(Rectangle r, Vector2 velocity, bool ignoreSlopes = false, bool ignoreOneWay = false)
        {
            var v2 = new Vector2(r.Right, r.Bottom) + velocity;
            if (GlobalShare.World.PointCheckSimple(v2, ignoreSlopes, ignoreOneWay, false, TileType.Normal))
            {
                var v3 = new Vector2(r.X, r.Bottom) + velocity;
                if (GlobalShare.World.PointCheckSimple(v3, ignoreSlopes, ignoreOneWay, false, TileType.Normal))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the leading side from the sign of velocity.X, with zero counting as moving right.
        /// Returns true only when both corners on that side hit tiles.
        /// </summary>
        private bool CheckBoundsSide(Rectangle r, Vector2 velocity, bool ignoreSlopes = false, bool ignoreOneWay = false)
        {
            if (velocity.X < 0)
            {
                var v = new Vector2(r.X, r.Y) + velocity;
                if (GlobalShare.World.PointCheckSimple(v, ignoreSlopes, ignoreOneWay, false, TileType.Normal))
                {
                    var v3 = new Vector2(r.X, r.Bottom) + velocity;
                    if (GlobalShare.World.PointCheckSimple(v3, ignoreSlopes, ignoreOneWay, false, TileType.Normal))
                    {
                        return true;
                    }
                }
            }
            else
            {
                var v4 = new Vector2(r.Right, r.Y) + velocity;
                if (GlobalShare.World.PointCheckSimple(v4, ignoreSlopes, ignoreOneWay, false, TileType.Normal))
                {
                    var v2 = new Vector2(r.Right, r.Bottom) + velocity;
                    if (GlobalShare.World.PointCheckSimple(v2, ignoreSlopes, ignoreOneWay, false, TileType.Normal))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void Update(float elapsedTime)
        {
            // Walks from last to first. Any projectile whose Update returns false is handed back
            // to the pool.
            for (int index = Projectiles.Actives.Count - 1; index >= 0; index--)
            {
                var projectile = Projectiles.Actives[index];
                if (!projectile.Update(elapsedTime))
                {
                    Projectiles.MakeUnusedAt(projectile);
                }
            }

            for (int i = 0; i < Throwables.Count; i++)
            {
                var stillRunning = UpdateThrowable(Throwables[i], elapsedTime);
                if (!stillRunning)
                {
                    // After a removal, i is stepped back so the item shifted into slot i is
                    // visited next. If the list is left empty, i is not stepped back and the loop
                    // ends.
                    Throwables.RemoveAt(i);
                    if (Throwables.Count > 0)
                        i--;
                }
            }
        }

        /// <summary>
        /// Returns false, dropping the item, once it is grounded with MaxBounceCount below zero.
        /// speedMul turns velocity into a per-frame move: Velocity (10, 0) with elapsed 0.016 gives
        /// 10 × 0.016 × 6.5 = 1.04.
        /// </summary>
        private bool UpdateThrowable(IThrowable item, float elapsed)
        {
            if (item.HitGround && item.MaxBounceCount < 0)
            {
                return false;
            }

            var lastPosition = item.CenterPosition;
            var speedMul = 6.5f;
            var velocity = item.Velocity * elapsed * speedMul;
            // A grounded item whose probe still hits tiles bounces while it has bounces left;
            // otherwise HitGround is cleared and it falls again.
            if (item.HitGround)
            {
                // Item resting on ground
                var bounceForce = -0.3f;

                // Are we still on the ground?
                if (CheckBounds(item.Bounds, velocity))
                {
                    // Bounce?
                    if (item.MaxBounceCount > 0)
                    {
                        var removeGravityEffect = false;

                        // Are we travelling sideways?
                        if (item.Velocity.X != 0 && CheckBounds(item.Bounds, new Vector2(velocity.X, 0)))
                        {
                            // A bounceForce of -0.3 reverses X and keeps 30% of it: 10 becomes -3.
                            item.Velocity = new Vector2(item.Velocity.X * bounceForce, item.Velocity.Y);
                            removeGravityEffect = true;
                        }
                        // Only vertical speeds beyond ±0.4 bounce. -Y × -0.3 keeps the sign of Y
                        // at 30%, so 2 becomes 0.6. Without a side hit, X is also scaled by 0.6,
                        // so 10 becomes 6.
                        if (item.Velocity.Y > 0.4 || item.Velocity.Y < -0.4f)
                        {
                            // Check if any tiles are up/down
                            if (CheckBounds(item.Bounds, new Vector2(0, velocity.Y)))
                            {
                                item.Velocity = new Vector2(item.Velocity.X, -item.Velocity.Y * bounceForce);
                                if (!removeGravityEffect)
                                    item.Velocity = new Vector2(item.Velocity.X * (-bounceForce * 2), item.Velocity.Y);
                            }
                        }
                        else
                        { // Stop bouncing when we're close to the ground
                            // Slow vertical motion is zeroed so the item settles rather than
                            // jittering.
                            item.Velocity = new Vector2(item.Velocity.X, 0);
                        }

                        // Each grounded bounce step uses up one bounce.
                        item.MaxBounceCount--;

                    }
                    else // No bounce
                    {
                        item.HitGround = false;
                    }
                }
                else
                {
                    // Falling to ground
                    item.HitGround = false;
                }
            }
            else
            { // Not on ground
                // Gravity adds 15 × elapsed × 6.5 to Velocity.Y, which is 1.56 at elapsed 0.016.
                // The collision probe below still uses the velocity computed before this step.
                item.Velocity += new Vector2(0, 15.0f * elapsed) * speedMul; // Apply Gravity
                if (CheckBounds(item.Bounds, velocity))
                {
                    item.HitGround = true;
                    // We hit something, do we bounce?
                    if (item.MaxBounceCount > 0)
                    {
                        // Are we hitting with our bottom or our side?
                        if (CheckBoundsBottom(item.Bounds, velocity))
                        {
                            item.Velocity = new Vector2(item.Velocity.X * 0.4f, -item.Velocity.Y * 0.3f);
                        }
                        else
                        {
                            item.Velocity = new Vector2(-item.Velocity.X * 0.5f, item.Velocity.Y * 0.3f);
                        }
                        item.MaxBounceCount--;
                    }
                    else
                    {
                        // No bounce
                        if (CheckBoundsBottom(item.Bounds, velocity))
                        {
                            item.Kill();
                            item.MaxBounceCount = -1;
                            return false;
                        }
                        // A side hit with no bounces left reverses X at 30% and lets the item keep
                        // falling.
                        item.Velocity = new Vector2(-item.Velocity.X * 0.3f, item.Velocity.Y);
                    }
                }
            }

            // velocity has been updated
            velocity = item.Velocity * elapsed * speedMul;

            // Move item
            item.CenterPosition = lastPosition + velocity;
            // The item was moved from the position saved at the start, using the velocity
            // recomputed after any bounce.
            return true;
        }

        public void Draw(SpriteBatch sb)
        {
            // Draws the active projectiles from last to first.
            for (int index = Projectiles.Actives.Count - 1; index >= 0; index--)
            {
                var projectile = Projectiles.Actives[index];
                projectile.Draw(sb);
            }
        }

    }

    /// <summary>
    /// The result of ProjectileManager.HitTest. Overlap entries are added in step with Touching, so
    /// matching indexes refer to the same projectile.
    /// </summary>
    public class ProjectilHitInfo
    {
        /// <summary>
        /// Whether or not any projectilss hit.
        /// </summary>
        public bool Hit
        {
            get { return Touching.Count > 0; }
        }

        /// <summary>
        /// A list of rectangles that each correspond to the overlapping area of projectiles and the body it hit.
        /// </summary>
        public List<Rectangle> Overlap = new List<Rectangle>();

        /// <summary>
        /// A list of projectiles that were touching the body.
        /// </summary>
        public List<Projectile> Touching = new List<Projectile>();

        /// <summary>
        /// Called at the start of each HitTest, so a result holds only the latest test.
        /// </summary>
        public void Reset()
        {
            Touching.Clear();
            Overlap.Clear();
        }

    }
}
