/*
 * Base class for game enemies. The constructor loads per-type stats from the database, Initialize
 * resets per-spawn state, and Update then runs each frame: it ticks timers and status effects,
 * asks the subclass's UpdateState for the next state, applies gravity and movement, checks touch
 * hits on the player and reports whether the enemy stays. Damage enters through Hit, which applies
 * resistance and critical hits and calls Kill at zero HP; Kill notifies listeners, grants XP,
 * plays death effects and rolls drops. Query helpers read the room's tile map in 16-pixel cells,
 * and Draw wraps the animation in flash or dissolve shader passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using welsalor.common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using welsalor.common.Debug;
namespace Chasm.Gameplay
{
    [Category("ignore")]
    public class Enemy : Body
    {
        #region Variables
        /// <summary>
        /// Length of the hit flash in seconds. Hit sets HitTime to this, Update counts it down, and
        /// FlashEffectStart picks the flash colour from how much of it is left.
        /// </summary>
        internal const float HitTimeMax = 0.16f;
        public Animation2D CurrentAnimation;
        public Animation2D DeathAnimation;
        /// <summary>
        /// Seconds left after a finished death animation before removal. Initialize sets it to 0.4;
        /// Update plays the death flames as it drops below 0.25 and removes the enemy at 0.
        /// </summary>
        public float DeathTimeout;
        public bool DeathFlamesDisabled;
        /// <summary>
        /// Set by Update once the death sequence ends. Update then returns false for a dead enemy,
        /// which tells the caller to drop it.
        /// </summary>
        protected bool DoRemoval;
        /// <summary>
        /// While true, Update clears DoRemoval every frame and skips the removal path for enemies
        /// without a death animation, so a dead enemy stays until a subclass clears this.
        /// </summary>
        protected bool OverrideRemoval;
        /// <summary>
        /// Seconds of freeze left. While positive, Update skips UpdateState and animation, and
        /// gravity applies even when IgnoreGravity is set.
        /// </summary>
        public float FrozenTime;
        /// <summary>
        /// Stats per hitbox type, looked up for every overlapping hitbox. It starts as the spawn
        /// data's own dictionary, and SetBodyStats copies it before changing it.
        /// </summary>
        public Dictionary<HitboxType, HitboxStats> HitInfo;
        public string Name;
        protected int MaxHP;
        public int HP;
        public bool IgnoreCollisions;
        public bool IgnoreGravity;
        public bool IsForeground;
        /// <summary>
        /// Spawn multiplier taken from EnemyInfo, defaulting to 1 when that value is not positive.
        /// It scales starting HP, touch damage in HitPlayer and XP in GetXPreward.
        /// </summary>
        public float Scaling;
        public IEnemyParent ParentSpawner;
        /// <summary>
        /// Radians. GroundPosition only recognises four exact values, so any other angle makes it
        /// fall back to Position.
        /// </summary>
        public float Rotation;
        public int SaveSpawnId;
        public bool SaveSpawnInfo;
        public float Speed;
        public EnemyState State;
        public int XP;
        /// <summary>
        /// While positive, IsPlayerInRange reports true regardless of distance; Update counts it
        /// down.
        /// </summary>
        protected float AlertTime;
        /// <summary>
        /// Counts down in Update. ExitState refills it from AttackCooldownMax when an attack state
        /// ends, and CanAttack needs it at or below zero.
        /// </summary>
        protected float AttackCooldown;
        protected float AttackCooldownMax;
        protected int AttackRange;
        protected EnemyState DefaultState;
        protected bool DieOnTouch;
        protected float ElapsedStateTime;
        internal float HitTime;
        protected float IdleTimeMax;
        protected float IdleTimeMin;
        protected float IdleTimeNext;
        internal EnemyInfo Info;
        protected bool IsInWater;
        /// <summary>
        /// Side of the player last frame. When it changes, Update sets SideChangeDelay to 0.3
        /// seconds, which then counts down.
        /// </summary>
        protected Direction LastPlayerSide;
        protected EnemyState LastState;
        protected int PatrolDistance;
        protected float PatrolTimeMax;
        protected float PatrolTimeMin;
        protected float PatrolTimeNext;
        protected Color BloodColor1;
        protected Color BloodColor2;
        protected float SideChangeDelay;
        protected int SightDistance;
        protected Vector2 SpawnPosition;
        protected bool HasPlayerDamaged;
        /// <summary>
        /// Set to 0.3 by Update on every frame the player is within AttackRange, so CanAttack stays
        /// true for that long after the player leaves.
        /// </summary>
        protected float StrikeZoneTimeout;
        /// <summary>
        /// Remaining stun. While it is positive on a live enemy, Update returns right after ticking
        /// timers, so no state logic, movement, animation or touch damage runs.
        /// </summary>
        protected float StunTime;
        protected float StunTimeMax;
        protected bool IsDissolving;
        public BloodType BloodType;
        protected Rectangle DeathFxRectangle;
        protected int DeathFXFlameCount;
        public EnemySpawnData SpawnData;
        public bool KillOverride;
        public Action<Enemy> Killed;

        /// <summary>
        /// Ground enemies are drawn, hit-tested and checked for touch hits at GroundPosition, get a
        /// shadow and are lifted on random placement; other enemies use Position.
        /// </summary>
        public bool IsGroundEnemy = true;

        /// <summary>
        /// The enemy's kind; each enemy sets its own in its constructor.
        /// </summary>
        public EnemyType Type;
        protected Animation2D IdleAnimation;
        protected Animation2D PatrolAnimation;
        /// <summary>
        /// A kill by the player hands over between 1 and this much gold; 0 gives none.
        /// </summary>
        protected int MaxGoldDrop;
        /// <summary>
        /// Pixels thrown off on each hit, in BloodColor1 and BloodColor2; 0 throws none.
        /// </summary>
        protected int PixelEffectHitCount;
        /// <summary>
        /// How the sprite breaks apart when the enemy dies (set by CreateSliceTexture); None leaves
        /// it whole.
        /// </summary>
        protected SliceType SliceType;
        /// <summary>
        /// Pieces a Shard slice breaks into.
        /// </summary>
        protected int SliceShards;
        /// <summary>
        /// Atlas image set by CreateSliceTexture; SliceSprite reads its page at death.
        /// </summary>
        private welsalor.common.Graphics.AtlasTexture _sliceTexture;
        /// <summary>
        /// The slice area in atlas page coordinates, not relative to the image.
        /// </summary>
        private Rectangle _sliceRegion;
        protected readonly List<Vector2> Check = new List<Vector2>();
        /// <summary>
        /// Multiplies the draw colour; Initialize restores it to 1.
        /// </summary>
        public float Opacity = 1f;
        #endregion

        #region Properties
        /// <summary>
        /// The attack and defence of the body (the Body1 hitbox stats that HitPlayer deals touch
        /// damage with).
        /// </summary>
        protected int ATT
        {
            get { return HitInfo[HitboxType.Body1].MAT; }
            set { SetBodyStats(value, DEF); }
        }

        /// <summary>
        /// Reads and writes the DEF of the Body1 hitbox stats; setting it keeps the current ATT.
        /// </summary>
        protected int DEF
        {
            get { return HitInfo[HitboxType.Body1].DEF; }
            set { SetBodyStats(ATT, value); }
        }

        public bool IsPoisoned
        {
            get
            {
                // A linear scan of the active list, so it turns false as soon as Update removes an
                // expired poison entry.
                return HasStatusEffect(StatusEffectType.Poison);
            }
        }

        /// <summary>
        /// Subclasses return true to fade out through the dissolve shader on death, instead of
        /// being removed at once or after the death timeout; Update and Draw both check it.
        /// </summary>
        protected virtual bool Dissolve
        {
            get
            {
                return false;
            }
        }

        protected virtual Color DissolveColor1
        {
            get
            {
                return Color.Black;
            }
        }

        protected virtual Color DissolveColor2
        {
            get
            {
                return Color.OrangeRed;
            }
        }

        /// <summary>
        /// Added to DisolveTimer once per Update call and not scaled by elapsed time, so the
        /// default 0.01 takes 100 frames to reach the 1.0 at which removal happens.
        /// </summary>
        protected virtual float DissolveSpeed
        {
            get
            {
                return 0.01f;
            }
        }

        public virtual bool IsAlive
        {
            get
            {
                return this.HP > 0;
            }
        }

        public bool IsFacingPlayer
        {
            get
            {
                // Equal X positions count as not facing the player.
                return (GlobalShare.LocalPlayer.Position.X > Position.X && Facing == Direction.Right) ||
                    (GlobalShare.LocalPlayer.Position.X < Position.X && Facing == Direction.Left);
            }
        }

        public bool IsInStrikePosition
        {
            get
            {
                // True when the enemy is horizontally within AttackRange of the player on either
                // side; vertical distance is ignored. Example: the player is at X 200 with range
                // 40 and the enemy is at 170. The enemy is on the left, so the limit is 160, and
                // 170 >= 160 gives true.
                bool isLeft = Position.X < GlobalShare.LocalPlayer.Position.X;
                Vector2 range = new Vector2(isLeft ? GlobalShare.LocalPlayer.Position.X - AttackRange : GlobalShare.LocalPlayer.Position.X + AttackRange, Position.Y);
                if ((isLeft && Position.X >= range.X) || !isLeft && Position.X <= range.X)
                {
                    return true;
                }
                return false;
            }
        }

        public override Rectangle BoundingBox
        {
            get
            {
                // Bounds is an offset from Position, which is truncated to whole pixels first.
                return new Rectangle((int)this.Position.X + this.Bounds.X, (int)this.Position.Y + this.Bounds.Y, this.Bounds.Width, this.Bounds.Height);
            }
        }

        public virtual Vector2 GroundPosition
        {
            get
            {
                // Non-ground enemies stand at their own position.
                if (!IsGroundEnemy)
                {
                    return Position;
                }

                // Returns the point the sprite stands on for four exact rotations: just below the
                // feet at 0, and the matching side for the other three values. Comparisons are
                // exact float equality, so an angle that is only close falls through to Position.
                if (Rotation == 0)
                {
                    //Ground
                    return new Vector2(Position.X, Position.Y + HalfHeight + 1);
                }
                else if (Rotation == MathHelper.PiOver2)
                {
                    //Left
                    return new Vector2(Position.X - HalfHeight, Position.Y);
                }
                else if (Rotation == MathHelper.Pi)
                {
                    //Top
                    return new Vector2(Position.X, Position.Y - HalfHeight);
                }
                else if (Rotation == 4.712389f)
                {
                    //Right
                    return new Vector2(Position.X + HalfHeight + 1, Position.Y);
                }

                return Position;
            }
        }
        #endregion

        #region Constructor

        public Enemy()
        {
            // Looks up stats by the runtime type, so each subclass gets its own entry; per-spawn
            // values are set later in Initialize.
            EnemySpawnData spawndata = Database.GetEnemyData(this.GetType());
            this.SetSpawnData(spawndata);
        }
        #endregion

        #region Methods

        public bool CanPathTo(Vector2 endpoint)
        {
            // Overload that discards the last walkable cell.
            Point point = Point.Zero;
            return CanPathTo(endpoint, ref point);
        }

        public bool HasStatusEffect(StatusEffectType effect)
        {
            // Linear scan; AddStatusEffect relies on it to keep at most one entry per effect type.
            for (int i = 0; i < StatusEffect.Count; i++)
            {
                if (StatusEffect[i].StatusEffectType == effect)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether the enemy could walk along the floor to the column of endpoint, with no
        /// jumps. It stops at the first gap, hazard tile or wall. lastWalkableCell is left at the
        /// last cell that passed, so a caller can still move partway.
        /// </summary>
        public bool CanPathTo(Vector2 endpoint, ref Point lastWalkableCell)
        {
            Point point = new Point();
            // The start cell is the 16-pixel column of the enemy's X and the row holding its
            // lowest pixel (feet minus one).
            Point startcell = new Point((int)Position.X / 16, (int)(Position.Y + HalfHeight - 1) / 16);
            Vector2 vector = endpoint;
            // An endpoint left or right of the room fails at once.
            if (endpoint.X < 0 || endpoint.X > GlobalShare.World.CurrentRoom.Template.Width * GlobalShare.NativeResolution.X)
            {
                return false;
            }
            else
            {
                // Settles the endpoint vertically onto a surface, one pixel per step. Inside a
                // solid point it climbs until free, then steps back one pixel. In open air it
                // drops until solid, then steps back one. Leaving the room's top or bottom returns
                // false.
                if (GlobalShare.World.PointCheckSimple(vector))
                {
                    bool flag1 = GlobalShare.World.PointCheckSimple(vector);
                    while (flag1)
                    {
                        vector.Y = vector.Y - 1f;
                        if (vector.Y < 0)
                        {
                            return false;
                        }
                        flag1 = GlobalShare.World.PointCheckSimple(vector);
                    }
                    vector.Y = vector.Y + 1;
                }
                else
                {
                    Boolean flag2 = true;
                    while (flag2)
                    {
                        vector.Y = vector.Y + 1f;
                        if (vector.Y > GlobalShare.World.CurrentRoom.Template.Height * GlobalShare.NativeResolution.Y)
                        {
                            return false;
                        }

                        flag2 = !GlobalShare.World.PointCheckSimple(vector);
                    }
                    vector.Y = vector.Y - 1f;
                }
            }

            // Walks column by column from the start toward the endpoint's column, keeping a
            // current row that slopes move up or down.
            Point vectorpt = new Point((int)vector.X / 16, (int)vector.Y / 16);
            // Step is -1 when the target column lies left of the start, otherwise +1.
            int num = (startcell.X > vectorpt.X ? -1 : 1);
            int abs = Math.Abs(vectorpt.X - startcell.X);
            int xyPoint = startcell.Y;
            for (int i = 0; i < abs + 1; i++)
            {
                point = new Point(num * i + startcell.X, xyPoint);

                // The tile under the current cell must have a nonzero shape and be Normal or
                // Ladder. A gap or any other type, such as water or spikes, stops the path.
                if (((
                         byte)GlobalShare.World.CurrentRoom.Template.CollisionTileMap[point.X, point.Y + 1].CollisionShape == 0) ||
                    (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[point.X, point.Y + 1].CollisionType != TileType.Normal &&
                    GlobalShare.World.CurrentRoom.Template.CollisionTileMap[point.X, point.Y + 1].CollisionType != TileType.Ladder))
                {
                    return false;
                }

                // A solid tile at walking height is a wall.
                if (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[point.X, point.Y].CollisionShape == TileShape.Solid)
                {
                    //Wall
                    return false;
                }
                else
                {
                    // Moving left, a rising slope in the current cell lifts the row by one and a
                    // falling slope in the cell below lowers it. Moving right uses the mirrored
                    // slope shapes.
                    if (num < 0)
                    {
                        if (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[point.X, point.Y].CollisionShape == TileShape.Ground45Right ||
                            GlobalShare.World.CurrentRoom.Template.CollisionTileMap[point.X, point.Y].CollisionShape == TileShape.Ground22BottomRight)
                        {
                            xyPoint = xyPoint - 1;
                        }
                        else if (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[point.X, point.Y + 1].CollisionShape == TileShape.Ground45Left ||
                            GlobalShare.World.CurrentRoom.Template.CollisionTileMap[point.X, point.Y + 1].CollisionShape == TileShape.Ground22BottomLeft)
                        {
                            xyPoint = xyPoint + 1;
                        }
                    }
                    else if (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[point.X, point.Y].CollisionShape == TileShape.Ground45Left ||
                        GlobalShare.World.CurrentRoom.Template.CollisionTileMap[point.X, point.Y].CollisionShape == TileShape.Ground22BottomLeft)
                    {
                        xyPoint = xyPoint - 1;
                    }
                    else if (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[point.X, point.Y + 1].CollisionShape == TileShape.Ground45Right ||
                        GlobalShare.World.CurrentRoom.Template.CollisionTileMap[point.X, point.Y + 1].CollisionShape == TileShape.Ground22BottomRight)
                    {
                        xyPoint = xyPoint + 1;
                    }

                    // Updated only for cells that passed both checks, so after a failure it holds
                    // the last good cell.
                    lastWalkableCell = point;
                }
            }

            if (vectorpt.X != point.X)
            {
                return false;
            }

            return true;
        }

        protected bool CanPath
        {
            get
            {
                // A dead player is never reachable.
                if(!GlobalShare.LocalPlayer.IsAlive)
                {
                    return false;
                }

                return CanPathTo(GlobalShare.LocalPlayer.Position);
            }
        }

        protected int DistanceToPlayer
        {
            get
            {
                // Straight-line distance, truncated to whole pixels.
                return (int)Vector2.Distance(Position, GlobalShare.LocalPlayer.PositionF);
            }
        }

        protected Vector2 DistanceToPlayerXY
        {
            get
            {
                // Absolute X and Y gaps to the player as two non-negative values;
                // IsPlayerInRangeNew compares each against SightRange.
                float disx = 0, disy = 0;

                if (Position.X > GlobalShare.LocalPlayer.Position.X)
                {
                    disx = Position.X - GlobalShare.LocalPlayer.Position.X;
                }
                else
                {
                    disx = GlobalShare.LocalPlayer.Position.X - Position.X;
                }

                if (Position.Y > GlobalShare.LocalPlayer.Position.Y)
                {
                    disy = Position.Y - GlobalShare.LocalPlayer.Position.Y;
                }
                else
                {
                    disy = GlobalShare.LocalPlayer.Position.Y - Position.Y;
                }

                return new Vector2(disx, disy);
            }
        }

        protected bool IsFrozen
        {
            get
            {
                return FrozenTime > 0;
            }
        }
        
        protected bool IsNextBlockFalloff
        {
            get
            {
                // Checks the ground ahead on the facing side; see IsBlockFalloff.
                return IsBlockFalloff(Facing);
            }
        }

        protected bool IsNextBlockFalloffVelocity
        {
            get
            {
                // Zero horizontal velocity counts as moving left.
                return IsBlockFalloff((Velocity.X > 0) ? Direction.Right : Direction.Left);
            }
        }

        protected bool IsNextBlockSlope
        {
            get
            {
                int x, y;
                // Probes the column at the leading edge of the bounding box, in the row containing
                // the feet. It checks 2 pixels below that row's top and then 2 pixels above it,
                // inside the row above. Any of the six slope shapes in either probe counts.
                x = (Facing == Direction.Right ? BoundingBox.Right : BoundingBox.Left) / 16;
                y = (int)((Position.Y + (float)HalfHeight) / 16f);
                TileShape collisionShape = GlobalShare.World.GetTileShape(new Vector2(x * 16, y * 16 + 2));
                if (collisionShape == TileShape.Ground45Left || collisionShape == TileShape.Ground45Right ||
                    collisionShape == TileShape.Ground22BottomRight || collisionShape == TileShape.Ground22TopRight ||
                    collisionShape == TileShape.Ground22BottomLeft || collisionShape == TileShape.Ground22TopLeft)
                {
                    return true;
                }

                TileShape collisionShape2 = GlobalShare.World.GetTileShape(new Vector2(x * 16, y * 16 - 2));
                if (collisionShape2 == TileShape.Ground45Left || collisionShape2 == TileShape.Ground45Right ||
                    collisionShape2 == TileShape.Ground22BottomRight || collisionShape2 == TileShape.Ground22TopRight ||
                    collisionShape2 == TileShape.Ground22BottomLeft || collisionShape2 == TileShape.Ground22TopLeft)
                {
                    return true;
                }

                return false;
            }
        }

        protected bool IsOnEdgeOfMap
        {
            get
            {
                if (Facing == Direction.Right)
                {
                    // True within 64 pixels of the room edge the enemy faces; the opposite edge is
                    // not checked.
                    return (Position.X >= GlobalShare.World.CurrentRoom.Template.Bounds.Right - 64);
                }

                return (Position.X <= 64);
            }
        }

        protected bool IsOnEdgeOfMapVelocity
        {
            get
            {
                // Reads LastVelocity because Update zeroes Velocity at the start of each frame.
                // Zero or negative X counts as moving left.
                if (LastVelocity.X > 0)
                {
                    return (Position.X >= GlobalShare.World.CurrentRoom.Template.Bounds.Right - 64);
                }

                return (Position.X <= 64);
            }
        }

        public Side PlayerSide
        {
            get
            {
                // A player at the same X counts as on the right.
                if (GlobalShare.LocalPlayer.Position.X < Position.X)
                {
                    return Side.Left;
                }

                return Side.Right;
            }
        }

        protected bool IsPlayerInRangeNew
        {
            get
            {
                // Box test rather than circle: with the default SightRange, the player must be
                // within 150 pixels horizontally and 64 vertically. Unlike IsPlayerInRange, it
                // ignores AlertTime.
                if(!GlobalShare.LocalPlayer.IsAlive)
                {
                    return false;
                }

                if (DistanceToPlayerXY.X <= SightRange.X && DistanceToPlayerXY.Y <= SightRange.Y)
                {
                    return true;
                }

                return false;
            }
        }

        protected bool IsPlayerInRange
        {
            get
            {
                // An active alert keeps the player in range even beyond SightDistance, until
                // Update counts AlertTime down.
                if (AlertTime > 0)
                {
                    return true;
                }

                int dis = DistanceToPlayer;
                if(dis <= SightDistance)
                {
                    return true;
                }          

                return false;
            }
        }

        protected bool IsPlayerInSight
        {
            get
            {
                if (!GlobalShare.LocalPlayer.IsAlive)
                {
                    return false;
                }

                // A player within 64 pixels of either side of the room's collision map is never
                // seen.
                if (GlobalShare.LocalPlayer.Position.X < 64 || GlobalShare.LocalPlayer.Position.X > (GlobalShare.World.CurrentRoom.Template.CollisionMapWidth * 16) - 64)
                {
                    return false;
                }

                bool flag = false;
                int num = (int)Vector2.Distance(GlobalShare.LocalPlayer.Position, Position);
                if (num <= SightDistance)
                {
                    flag = true;
                }
                if (!flag)
                {
                    return false;
                }

                // Casts from the top corner of the enemy's leading edge to the player's feet. The
                // player is in sight when the raycast reports no hit.
                Point pt = new Point(Facing == Direction.Right ? BoundingBox.Right : BoundingBox.Left, BoundingBox.Top);
                Point point2 = new Point((int)GlobalShare.LocalPlayer.Position.X, (int)GlobalShare.LocalPlayer.Position.Y + GlobalShare.LocalPlayer.HalfHeight);
                Point point3 = new Point();
                bool flag2 = GlobalShare.World.Raycast(pt, point2, ref point3, pt.X, false, true, false, false, TileType.Normal);
                return !flag2;
            }
        }

        protected bool IsPlayerInSightDistance
        {
            get
            {

                // Distance only, with no alive check or line of sight, unlike IsPlayerInSight.
                bool flag = false;
                int num = (int)Vector2.Distance(GlobalShare.LocalPlayer.Position, Position);
                if (num <= SightDistance)
                {
                    flag = true;
                }

                return flag;
            }
        }

        protected bool IsStunned
        {
            get
            {
                return StunTime > 0;
            }
        }

        public virtual void Stun()
        {
            // Does nothing when the type has no stun time or is already stunned, so repeated hits
            // do not extend a stun.
            if (this.StunTimeMax > 0 && !this.IsStunned)
            {
                this.StunTime = this.StunTimeMax;
            }
        }
   
        protected bool IsWallInPath
        {
            get
            {
                return CheckForWallInPath(Facing);
            }
        }

        public bool CheckForWallInPath(Direction direction)
        {
            // Casts a 2-pixel ray outward from the leading edge at three heights: the top of the
            // box, Position.Y and the bottom row. It stops at the first ray that hits.
            Point pt = new Point(direction == Direction.Right ? BoundingBox.Right : BoundingBox.Left, BoundingBox.Top);
            Point point2 = new Point(pt.X + ((direction == Direction.Right) ? 2 : -2), BoundingBox.Top);
            Point point = new Point();
            bool flag = GlobalShare.World.Raycast(pt, point2, ref point, pt.X, true, true, false, false, TileType.Normal);

            if (!flag)
            {
                pt.Y = (int)Position.Y;
                point2.Y = (int)Position.Y;
                flag = GlobalShare.World.Raycast(pt, point2, ref point, pt.X, true, true, false, false, TileType.Normal);
            }

            if (!flag)
            {
                pt.Y = BoundingBox.Bottom - 1;
                point2.Y = BoundingBox.Bottom - 1;
                flag = GlobalShare.World.Raycast(pt, point2, ref point, pt.X, true, true, false, false, TileType.Normal);
            }
            return flag;
        }

        protected bool IsWallInPathVelocity
        {
            get
            {
                // Same three-height probe as CheckForWallInPath, but the side comes from the
                // current Velocity, with zero counting as left.
                Point pt = new Point(Velocity.X > 0 ? BoundingBox.Right : BoundingBox.Left, BoundingBox.Top);
                Point point2 = new Point(pt.X + ((Velocity.X > 0) ? 2 : -2), BoundingBox.Top);
                Point point = new Point();
                bool flag = GlobalShare.World.Raycast(pt, point2, ref point, pt.X, true, true, false, false, TileType.Normal);

                if (!flag)
                {
                    pt.Y = (int)Position.Y;
                    point2.Y = (int)Position.Y;
                    flag = GlobalShare.World.Raycast(pt, point2, ref point, pt.X, true, true, false, false, TileType.Normal);
                }

                if (!flag)
                {
                    pt.Y = BoundingBox.Bottom - 1;
                    point2.Y = BoundingBox.Bottom - 1;
                    flag = GlobalShare.World.Raycast(pt, point2, ref point, pt.X, true, true, false, false, TileType.Normal);
                }
                return flag;
            }
        }

        protected Direction PlayerDirection
        {
            get
            {
                // Equal X counts as the player being on the right.
                return (GlobalShare.LocalPlayer.PositionF.X < PositionF.X) ? Direction.Left : Direction.Right;
            }
        }

        protected virtual bool CanAttack
        {
            get
            {
                // Needs a live player, an expired cooldown, and the player within AttackRange
                // either now or within the last 0.3 seconds (StrikeZoneTimeout).
                return GlobalShare.LocalPlayer.IsAlive && AttackCooldown <= 0 && (StrikeZoneTimeout > 0 || IsPlayerInStrikeZone);
            }
        }

        protected virtual bool CanAttackNew
        {
            get
            {
                // Same as CanAttack but with no range condition at all.
                return GlobalShare.LocalPlayer.IsAlive && AttackCooldown <= 0 ;
            }
        }

        protected virtual bool CanBeBlocked
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Per-axis limits, in pixels, of the box used by IsPlayerInRangeNew.
        /// </summary>
        public Vector2 SightRange = new Vector2(150, 64);
        /// <summary>
        /// Draw and hitbox scale for the sprite, separate from Scaling, which scales stats.
        /// </summary>
        protected float Scale = 1.0f;

        /// <summary>
        /// Active status effects. AddStatusEffect adds entries, Update ticks them and removes
        /// expired ones, and Kill and Initialize clear the list.
        /// </summary>
        protected List<EnemyStatusEffect> StatusEffect = new List<EnemyStatusEffect>();

        protected virtual bool IsPlayerInStrikeZone
        {
            get
            {
                // Circle test using the same truncated distance as DistanceToPlayer.
                int dis = DistanceToPlayer;
                if (dis <= AttackRange)
                {
                    return true;
                }

                return false;
            }
        }

        protected virtual bool PreHitCheck
        {
            get
            {
                // Hit damages the enemy only when this is true.
                return !IgnoreCollisions;
            }
        }

        public void SetSpawnData(EnemySpawnData spawnData)
        {
            // Copies per-type stats. Facing and blood colours are reset to defaults here;
            // Initialize may flip Facing afterwards.
            this.SpawnData = spawnData;
            this.Name = spawnData.Name;
            this.MaxHP = spawnData.MaxHP;
            this.Speed = spawnData.Speed;
            this.XP = spawnData.XP;
            this.AttackCooldownMax = spawnData.AttackCooldown;
            this.AttackRange = spawnData.AttackRange;
            this.SightDistance = spawnData.SightDistance;
            this.StunTimeMax = spawnData.StunTime;
            this.DeathFxRectangle = spawnData.DeathFXRectangle;
            this.DeathFXFlameCount = spawnData.DeathFXFlameCount;          
            Facing = Direction.Left;
            BloodColor1 = ColorPalette.Blood_1;
            BloodColor2 = ColorPalette.Blood_2;
            HitInfo = spawnData.Hitinfo;
        }

        /// <summary>
        /// HitInfo is copied first, so the spawn data shared by every enemy of the type stays as
        /// loaded.
        /// </summary>
        void SetBodyStats(int mat, int def)
        {
            // A new dictionary is made on every call, even when HitInfo was already copied.
            HitInfo = new Dictionary<HitboxType, HitboxStats>(HitInfo);
            HitInfo[HitboxType.Body1] = new HitboxStats(HitInfo[HitboxType.Body1].DamageType, mat, def);
        }

        public virtual void Initialize(EnemyInfo info)
        {
            // Initializes with no parent spawner.
            Initialize(info, null);
        }

        public virtual void Initialize(EnemyInfo info, IEnemyParent parent)
        {
            // Clears the Killed listener and current animation from any earlier life, then lets
            // the subclass load animations before the per-spawn values are reset, so a
            // reinitialised enemy starts clean.
            Killed = null;
            CurrentAnimation = null;
            LoadAnimations();
            this.Info = info;
            this.DoRemoval = false;
            
            Opacity = 1.0f;

            this.IsOnGround = false;
            Scaling = info.Scaling > 0 ? info.Scaling : 1f;
            this.DeathTimeout = 0.4f;
            DisolveTimer = 0;
            IsDissolving = false;
            // Starting HP is MaxHP times Scaling, truncated, then adjusted by reference by the
            // save state. Example: MaxHP 30 and Scaling 1.5 give 45 before that adjustment.
            HP = (int)(MaxHP * Scaling);
            GlobalShare.WorldSaveState.GetEnemyHPMultiplyer(ref HP);
            HasPlayerDamaged = false;
            this.SpawnPosition = info.SpawnPosition;
            PositionF = SpawnPosition;
            HitTime = 0;
            AttackCooldown = 0;
            StrikeZoneTimeout = 0;
            FrozenTime = 0;
            StunTime = 0;
            AlertTime = 0;
            StatusEffect.Clear();


            // Lifts a randomly placed ground enemy by the gap between its ground point and its
            // position. At Rotation 0 that gap is HalfHeight + 1, so 9 pixels for a HalfHeight of
            // 8.
            if (info.RandomPlaced && IsGroundEnemy)
            {
                PositionF.Y -= (GroundPosition.Y - PositionF.Y);
            }

            ParentSpawner = parent;

            if (info.FlipX == true)
            {
                Facing = Direction.Right;
            }

            // State is set before ChangeState so that LastState and ExitState see the default
            // state rather than a leftover from a previous life.
            this.State = this.DefaultState;
            this.ChangeState(this.DefaultState);
        }

        /// <summary>
        /// Dissolve progress from 0 to 1. Initialize resets it, Update advances it, and it is sent
        /// to the shader as _Level.
        /// </summary>
        public float DisolveTimer
        {
            get;
            set;
        }

        public virtual void Pause(Boolean paused)
        {

        }

        public void ChangeState(EnemyState nextState)
        {
            // Order matters. ExitState runs while State is still the old state, so leaving an
            // attack starts the cooldown. EnterState runs with the new state, so entering Dead
            // plays the death animation. ElapsedStateTime then restarts.
            this.LastState = this.State;
            this.ExitState();
            this.State = nextState;
            this.EnterState();
            this.ElapsedStateTime = 0;
        }

        public virtual HitResult CheckAnimationCollision(Animation2D animation, Vector2 postion, Rectangle r, bool includeAttackHitboxes, bool ignoreRotation = false, float scale = 1.0f)
        {
            HitResult result = new HitResult();
            // Hitbox types below 32 are always tested; higher types only when
            // includeAttackHitboxes is set. The first overlapping hitbox wins, and its stats come
            // from HitInfo, which must hold that hitbox type.
            if (animation != null && animation.Info != null)
            {
                if (animation.Info.Hitboxes.ContainsKey(animation.CurrentFrame))
                {
                    for (int j = 0; j < animation.Info.Hitboxes[animation.CurrentFrame].Count; j++)
                    {
                        if (includeAttackHitboxes || (byte)animation.Info.Hitboxes[animation.CurrentFrame][j].Type < 32)
                        {
                            Rectangle rectangle;
                            rectangle = animation.Info.Hitboxes[animation.CurrentFrame][j].GetTranslated(postion, Facing == Direction.Right, ignoreRotation ? 0 : Rotation, 0, scale);
                            // Intersect yields Rectangle.Empty when there is no overlap, which is
                            // how a miss is detected.
                            Rectangle.Intersect(ref rectangle, ref r, out result.Overlap);
                            if (result.Overlap != Rectangle.Empty)
                            {

                                result.Stat = HitInfo[animation.Info.Hitboxes[animation.CurrentFrame][j].Type];
                                result.IsHit = true;
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        public bool CheckAnimationPlayerHit(Animation2D animation, Vector2 position, float rotation)
        {
            // Flips the hitboxes by facing.
            return CheckAnimationPlayerHit(animation, position, rotation, Facing == Direction.Right);
        }

        public bool CheckAnimationPlayerHit(Animation2D animation, Vector2 position, float rotation, bool flip)
        {
            if (animation != null && animation.Info != null)
            {
                if (animation.Info.Hitboxes.ContainsKey(animation.CurrentFrame))
                {
                    // Walks the frame's hitboxes from last to first and stops at the first that
                    // touches the player's HitBox. It reports true even if the player did not take
                    // the hit. HitInfo must hold the hitbox's type.
                    for (int i = animation.Info.Hitboxes[animation.CurrentFrame].Count - 1; i > -1; i--)
                    {
                        var rect = animation.Info.Hitboxes[animation.CurrentFrame][i].GetTranslated(position, flip, rotation, animation.Info.FlipOffset.X, Scale);
                        Rectangle overlap;
                        if (Utility.RectangleIntersect(GlobalShare.LocalPlayer.HitBox, rect, out overlap) && HitInfo.Count > 0)
                        {
                            HitboxStats stat = HitInfo[animation.Info.Hitboxes[animation.CurrentFrame][i].Type];
                            HitPlayer(stat, overlap.Center);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public virtual void Deactivate()
        {
        }

        public void FacePlayer()
        {
            // Equal X faces left.
            Facing = GlobalShare.LocalPlayer.Position.X > Position.X ? Direction.Right : Direction.Left;
        }

        /// <summary>
        /// Scans one column's rows from startY downward, up to maxY and stopping two rows above the
        /// map bottom. It looks for the first cell with zero shape and type standing on a Solid or
        /// Oneway tile of zero type or Ladder. It returns the top-left pixel of that floor tile, so
        /// column 3 over floor row 11 gives (48, 176), or null.
        /// </summary>
        public Vector2? GetSpawnForX(RoomInstance room, int x, int startY, int maxY)
        {
            Vector2? nullable = null;
            for (int i = startY; i < room.Template.CollisionMapHeight - 2 && i <= maxY; i++)
            {
                if ((byte)(room.Template.CollisionTileMap[x, i].CollisionShape) == 0 && (byte)(room.Template.CollisionTileMap[x, i].CollisionType) == 0)
                {
                    if (room.Template.CollisionTileMap[x, i + 1].CollisionShape == TileShape.Solid || room.Template.CollisionTileMap[x, i + 1].CollisionShape == TileShape.Oneway)
                    {
                        if ((byte)(room.Template.CollisionTileMap[x, i + 1].CollisionType) == 0 || room.Template.CollisionTileMap[x, i + 1].CollisionType == TileType.Ladder)
                        {
                            nullable = new Vector2?(new Vector2((float)(x * 16), (float)((i + 1) * 16)));
                            break;
                        }
                    }
                }
            }
            return nullable;
        }

        public virtual SpawnData FindSpawnPosition(List<EnemyInfo> enemies, RoomInstance room, EnemySpawnData data, Rectangle spawnZone, bool ignoreRadius)
        {
            Vector2? spawnPosition = null;
            // Tries columns left to right. A column whose floor point lies within another enemy's
            // spawn circle, with both radii scaled by room difficulty, is skipped unless
            // ignoreRadius is set. The first acceptable column wins; if none is found, default
            // SpawnData is returned.
            for (int i = spawnZone.X; i <= spawnZone.Right; i++)
            {
                spawnPosition = GetSpawnForX(room, i, spawnZone.Y, spawnZone.Bottom);
                if (spawnPosition.HasValue)
                {
                    if (!ignoreRadius)
                    {
                        for (int j = 0; j < enemies.Count; j++)
                        {
                            if (Utility.CircleIntersect(spawnPosition.Value, (float)data.SpawnRadiusMod(room.DifficultyModifier), enemies[j].SpawnPosition, (float)Database.GetEnemyData(enemies[j].EnemyType).SpawnRadiusMod(room.DifficultyModifier)))
                            {
                                spawnPosition = null;
                                break;
                            }
                        }
                    }
                    if (spawnPosition.HasValue)
                    {
                        break;
                    }
                }
            }
            if (!spawnPosition.HasValue)
            {
                return default(SpawnData);
            }
            return new SpawnData(spawnPosition.Value) {
                CanMove = true
            };
        }

        public virtual bool Hit(DamageInfo info)
        {
            // Both guards must pass. An ignored hit returns false with no damage, message or
            // effects.
            if (!this.IgnoreCollisions && this.PreHitCheck)
            {
                HasPlayerDamaged = true;
                int damage = this.CalculateHitDamage(info);
                // HP is clamped at 0. At 0 the enemy is killed unless KillOverride is set; a
                // surviving enemy is offered a stun.
                this.HP = ((this.HP - damage < 0) ? 0 : (this.HP - damage));
                if (this.HP <= 0)
                {
                    if (!KillOverride)
                    {
                        this.Kill(info);
                    }
                }
                else
                {
                    this.Stun();
                }
                // Damage text appears a little above and to the right of the hit point.
                GlobalShare.World.MessageDisplay.AddDamageMessage(damage, info.Hitpoint + new Vector2(2f, -14f), info.DmgType, false);
                // Starts the hit flash that Draw shows through FlashEffectStart.
                this.HitTime = HitTimeMax;

                if (this.BloodType != BloodType.None)
                {
                    // The spray value depends on which side the player stands; poison damage tints
                    // the spray lime green.
                    float x = (GlobalShare.LocalPlayer.Position.X < Position.X) ? -0.5f : -2.6f;
                    ColorParam param = new ColorParam() {
                        Index = 0,
                        StartColor = (info.DmgType == DamageType.Poison) ? Color.LimeGreen : BloodColor1
                    };

                    GlobalShare.World.ParticleManager.Engine.IntializeParticleGroup("blood", info.Hitpoint, x, param);
                }
                if (this.PixelEffectHitCount > 0)
                {
                    GlobalShare.World.ParticleManager.AddBloodEffect(BoundingBox, PixelEffectHitCount, BloodColor1, BloodColor2);
                }
                this.PostHitFX();
                return true;
            }
            return false;
        }
   
        public virtual HitResult HitTest(Rectangle r, bool includeAttackHitboxes)
        {
            // Dead or collision-ignoring enemies cannot be hit. The test uses the same point Draw
            // draws at.
            if (IgnoreCollisions || State == EnemyState.Dead)
            {
                return new HitResult();
            }
            return CheckAnimationCollision(CurrentAnimation, IsGroundEnemy == true ? GroundPosition : Position, r, includeAttackHitboxes);
        }

        public virtual void PlayAnimation(Animation2D animation, Action callback = null, Boolean reverse = false)
        {
            this.CurrentAnimation = animation;
            // Play is called even when the animation is already current, restarting it; the
            // restart overload avoids that.
            this.CurrentAnimation.Play(reverse, callback);
        }

        /// <summary>
        /// With restart false, an animation that is already playing carries on instead of starting
        /// over, so it can be asked for on every update.
        /// </summary>
        public void PlayAnimation(Animation2D animation, bool restart)
        {
            if (restart || this.CurrentAnimation != animation)
            {
                PlayAnimation(animation);
            }
        }

        internal bool IsPolyTouchingPlayer(welsalor.common.Polygon bodyPoly, ref Vector2 hitPosition)
        {
            // IsColliding is reset first so the polygon reflects only this test. On a hit, the hit
            // position is the player's position moved back by the minimum translation vector.
            bodyPoly.IsColliding = false;
            welsalor.common.Polygon playerPoly = GlobalShare.LocalPlayer.HitPoly;

            welsalor.common.Collisions.PolygonCollisionResult polyresult = welsalor.common.Collisions.PolygonCollision(bodyPoly, playerPoly);
            if (polyresult.WillIntersect == true)
            {
                bodyPoly.IsColliding = true;
                hitPosition = GlobalShare.LocalPlayer.Position - polyresult.MinimumTranslationVector;
                return true;
            }
            return false;
        }

        internal HitResult IsPolyTouchingRect(welsalor.common.Polygon poly)
        {
            Animation2D currentanimation = CurrentAnimation;


            // Tests the polygon against the current frame's body hitboxes (types below 32), placed
            // at Position with no rotation and scale 1, and returns the first hit.
            if (currentanimation != null && currentanimation.Info != null && currentanimation.Info.Hitboxes.ContainsKey(currentanimation.CurrentFrame))
            {
                for (int j = 0; j < currentanimation.Info.Hitboxes[currentanimation.CurrentFrame].Count; j++)
                {
                    if ((byte)currentanimation.Info.Hitboxes[currentanimation.CurrentFrame][j].Type < 32)
                    {
                        Rectangle rectangle;
                        rectangle = currentanimation.Info.Hitboxes[currentanimation.CurrentFrame][j].GetTranslated(Position, Facing == Direction.Right, 0, 1, 1f);
                        HitResult result = IsPolyTouchingRect(poly, rectangle);
                        if (result.IsHit)
                        {
                            return result;
                        }
                    }
                }
            }

            return new HitResult();

        }

        internal HitResult IsPolyTouchingRect(welsalor.common.Polygon poly, Rectangle r)
        {
            // On a hit, Overlap is a 1x1 rectangle at the rectangle centre minus the minimum
            // translation vector, which serves as the contact point.
            poly.IsColliding = false;
            HitResult result = new HitResult();
            welsalor.common.Collisions.PolygonCollisionResult polyresult = welsalor.common.Collisions.PolygonCollision(poly, r);
            if (polyresult.WillIntersect == true)
            {
                poly.IsColliding = true;
                Vector2 mtv = r.Center.ToVector2() - polyresult.MinimumTranslationVector;
                result.IsHit = true;
                result.Overlap = new Rectangle((int)mtv.X, (int)mtv.Y, 1, 1);
            }
            return result;
        }

        protected virtual bool CheckForPlayerHits()
        {
            // Uses the same placement as Draw and HitTest.
            return CheckAnimationPlayerHit(CurrentAnimation, IsGroundEnemy == true ? GroundPosition : Position, Rotation);
        }

        protected virtual void EnterState()
        {
            // Entering Dead plays the death animation if the subclass set one; Update then waits
            // for it to finish.
            if (State == EnemyState.Dead)
            {
                if (DeathAnimation != null)
                {
                    PlayAnimation(DeathAnimation);
                }
            }
        }

        protected virtual void ExitState()
        {
            // Leaving any of the three attack states restarts the attack cooldown.
            if (this.State == EnemyState.Attack || this.State == EnemyState.Attack2 || this.State == EnemyState.Attack3)
            {
                this.AttackCooldown = AttackCooldownMax;
            }
        }

        protected int CalculateHitDamage(DamageInfo damage)
        {
            // Damage is MAT times the resistance factor, truncated. Hits from the player or a
            // projectile may then crit, adding a random amount from a quarter of that damage up to
            // all of it. Example: MAT 20 against Weak gives 30, and a crit adds between 7 and 30.
            int dmg = damage.MAT;

            float res = ResistanceMultiplier(this.GetResistence(damage.DmgType));

            dmg = (int)(dmg * res);

            if (damage.Sender is Player || damage.Sender is Projectile)
            {
                int critChance = 130;

                // Whether this hit is critical is decided by the player's GetChance with 130.
                if (GlobalShare.LocalPlayer.GetChance(critChance))
                {
                    dmg = dmg + Utility.RandomBetween(dmg / 4, dmg);
                    GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.CriticalHit, new Vector2(damage.Hitpoint.X, damage.Hitpoint.Y - 28));
                }
            }

            return dmg;
        }

        protected virtual bool HitPlayer(HitboxStats box, Point collisionPoint)
        {
            if(!GlobalShare.LocalPlayer.IsAlive)
            {
                return false;
            }

            // Touch damage is the hitbox MAT times Scaling, halved by integer division while the
            // enemy is poisoned. MAT 10 at Scaling 1.5 gives 15, or 7 when poisoned.
            int dmg = (int)(box.MAT * Scaling);

            if (IsPoisoned)
            {
                dmg = dmg / 2;
            }

            // Blocking is allowed as CanBeBlocked says. The sound and DieOnTouch only follow a hit
            // the player reports as landed.
            bool flag = GlobalShare.LocalPlayer.Hit(this, box.DamageType, dmg, collisionPoint, true, CanBeBlocked, false).WasHit;
            if (flag)
            {

                SoundHelper.PlayPositional(HitPlayerSound, Position);

                if (DieOnTouch)
                {
                    this.Kill(DamageInfo.Empty);
                }
            }
            return flag;
        }

        protected bool IsBlockFalloff(Direction facing)
        {
            int tx, ty;
            // Looks at the tile row just below the feet, in the column of the leading edge. The
            // map's last row never counts as a drop, and cells outside the checked bounds always
            // do.
            tx = (facing == Direction.Right ? BoundingBox.Right : BoundingBox.Left) / 16;
            ty = (int)((this.Position.Y + this.HalfHeight) / 16f) + 1;
            if (ty == GlobalShare.World.CurrentRoom.Template.CollisionTileMap.GetUpperBound(1))
            {
                return false;
            }
            if (ty < GlobalShare.World.CurrentRoom.Template.CollisionTileMap.GetUpperBound(1) && ty >= 0 && tx < GlobalShare.World.CurrentRoom.Template.CollisionTileMap.GetUpperBound(0) && tx >= 0)
            {
                // When the neighbouring column back toward the enemy has no Solid or Oneway tile
                // under it, the check reports no drop.
                if (facing == Direction.Right && tx > 0 && GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tx - 1, ty].CollisionShape != TileShape.Solid && GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tx - 1, ty].CollisionShape != TileShape.Oneway)
                {
                    return false;
                }
                if (facing == Direction.Left && tx < GlobalShare.World.CurrentRoom.Template.Width - 1 && GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tx + 1, ty].CollisionShape != TileShape.Solid && GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tx + 1, ty].CollisionShape != TileShape.Oneway)
                {
                    return false;
                }
                // Otherwise a drop is a leading tile with zero shape, or one whose type is neither
                // Normal nor Ladder.
                return ((byte)GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tx, ty].CollisionShape) == 0 || (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tx, ty].CollisionType != TileType.Normal && GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tx, ty].CollisionType != TileType.Ladder);
            }
            return true;
        }

        /// <summary>
        /// Played in DeathFXAndXP after the generic death sound; the base returns Empty.
        /// </summary>
        protected virtual SoundDescription DeathSound
        {
            get
            {
                return SoundDescription.Empty;
            }
        }

        protected virtual SoundDescription HitPlayerSound
        {
            get
            {
                return SoundDescription.Empty;
            }
        }

        /// <summary>
        /// Sets the part of an atlas image (region, relative to the image) that breaks apart when
        /// the enemy dies: in two (Bisect) or in SliceShards pieces (Shard).
        /// </summary>
        protected void CreateSliceTexture(welsalor.common.Graphics.AtlasTexture texture, Rectangle region, SliceType type)
        {
            _sliceTexture = texture;
            // Offsets the region by the image's source rectangle to get page coordinates. SrcRect
            // at (64, 32) with region (2, 4, 16, 16) gives (66, 36, 16, 16).
            _sliceRegion = new Rectangle(texture.SrcRect.X + region.X, texture.SrcRect.Y + region.Y, region.Width, region.Height);
            SliceType = type;
        }

        /// <summary>
        /// Breaks the slice region into shards standing on the bottom of the bounding box. The
        /// pixels are read from the atlas page here, in the game loop, not when the enemy is
        /// built.
        /// </summary>
        private void SliceSprite(bool fromPlayer)
        {
            var page = _sliceTexture.Wrap.Texture;
            // Clipping to the page keeps GetData inside the texture; a region wholly off the page
            // slices nothing.
            var region = Rectangle.Intersect(_sliceRegion, page.Bounds);
            if (region.Width == 0 || region.Height == 0)
                return;
            var pixels = new Color[region.Width * region.Height];
            // GetData fills row by row, so pixel (x, y) sits at y * width + x. The loop transposes
            // it into the [x, y] array the particle manager takes.
            page.GetData(0, region, pixels, 0, pixels.Length);
            var data = new Color[region.Width, region.Height];
            for (int x = 0; x < region.Width; x++)
            {
                for (int y = 0; y < region.Height; y++)
                {
                    data[x, y] = pixels[y * region.Width + x];
                }
            }
            // Centres the pieces on the bounding box and rests them on its bottom: a 20x30 region
            // with box centre X 100 and bottom 200 starts at (90, 170).
            var topLeft = new Vector2(BoundingBox.Center.X - region.Width / 2, BoundingBox.Bottom - region.Height);
            if (SliceType == SliceType.Bisect)
                GlobalShare.World.ParticleManager.BisectSprite(topLeft, data, Color.White, MassType.HeavyWeight);
            else
                GlobalShare.World.ParticleManager.RandomShardSprite(topLeft, SliceShards, data, Color.White, MassType.HeavyWeight, fromPlayer);
        }

        protected void DeathFXAndXP(DamageInfo info)
        {
            // A familiar kill feeds XP to the familiar at its own level, but only while it is
            // equipped as the head item. Player and projectile kills give the player XP, 10% more
            // (truncated) with the practice sword, and count a kill.
            if (info.Sender is Familiar)
            {
                if (GlobalShare.LocalPlayer.EQHead is FamiliarItem)
                {
                    FamiliarItem fi = GlobalShare.LocalPlayer.EQHead as FamiliarItem;
                    fi.Familiar.AddExperience(this.GetXPreward(fi.Familiar.LVL));
                }
            }
            else if (info.Sender is Player || info.Sender is Projectile)
            {
                int xp = GetXPreward(GlobalShare.LocalPlayer.Stats.Level);

                if (info.Weapon != null && info.Weapon.ID == "sword_practice")
                {
                    xp = (int)(xp * 1.1f);
                }

                GlobalShare.LocalPlayer.AddExperience(xp, true);

                GlobalShare.LocalPlayer.Stats.Kills++;
            }
            // Every kill is recorded in the save state whoever dealt it, with a flag for the
            // hunting sword.
            GlobalShare.WorldSaveState.KilledEnemy(GetType(), info.Weapon != null && info.Weapon.ID == "sword_hunting");

            // Bosses skip all blood, slicing, flames and death sounds here.
            if (!(this is Boss))
            {
                if (BloodType != BloodType.None)
                {
                    // 40 blood particles when a death animation will play, 25 otherwise.
                    GlobalShare.World.ParticleManager.AddBloodEffect(BoundingBox, DeathAnimation == null ? 25 : 40, BloodColor1, BloodColor2, 1);
                }

                if (SliceType != SliceType.None)
                {
                    SliceSprite(info.Sender is Player);
                }

                if (!DeathFlamesDisabled)
                {
                    // With a death animation, Update plays the flames later, after the animation.
                    if (DeathAnimation == null)
                    {
                        PlayDeathFlames();
                    }
                }

                SoundHelper.PlayPositional(SoundNames.DIE, Position, 0.6f, 0.1f, 400);
                SoundHelper.PlayPositional(DeathSound, Position);
            }
        }

        public void PlayDeathFlames()
        {
            Rectangle fxrect = this.DeathFxRectangle;
            // Facing right mirrors the rectangle around the enemy's X: X becomes -X - Width + 1.
            // So X -10 with width 20 becomes -9, and the span -10..9 becomes -9..10.
            if (this.Facing == Direction.Right)
            {
                int offset = -fxrect.X;
                fxrect.X = fxrect.X + offset + (offset - fxrect.Width + 1);
            }

            GlobalShare.World.AnimatedEffectManager.AddDeathEffect("fx_enemydeath_flame",
                this.Position.Add(new Vector2(fxrect.Center.X, fxrect.Center.Y)), this.DeathFXFlameCount,
               this.DeathFxRectangle.Width, this.DeathFxRectangle.Height, true);
        }

        void DropItem(DamageInfo info)
        {
            bool wasItemDropped = false;
            EnemySpawnData data = Database.GetEnemyData(this.GetType());

            // This type always drops the largest money bag and skips every other drop roll.
            if (this is CaveTroll)
            {
                var vector = new Vector2(this.Bounds.X + this.Bounds.Width / 2 < GlobalShare.LocalPlayer.Position.X ? Utility.RandomBetween(-1f, -0.3f) : Utility.RandomBetween(0.3f, 1f), Utility.RandomBetween(-1f, 0.3f));

                GlobalShare.World.Pickups.Drop("moneybag_50", Position, vector);

                return;
            }



            // Drops are tried in the order rare, uncommon, gem, money; the first success ends the
            // chain.
            if (data.RareDropRate > 0)
            {
                wasItemDropped = TryDrop(info, data, true);
            }

            if (!wasItemDropped && data.UncommonDropRate > 0)
            {
                wasItemDropped = TryDrop(info, data, false);
            }

            if (!wasItemDropped)
            {
                wasItemDropped = TryGemDrop(info);
            }

            if (!wasItemDropped)
            {
                bool fortune = GlobalShare.LocalPlayer.StatusEffects.Contains(StatusEffectType.Fortune);

                // The money bag chance is 1 in 15, or certain with the Fortune status. The gilded
                // sword sets it to 0.5, and so does the gilded hammer without Fortune.
                float dropchance = fortune == true ? 1f : 0.06666667f;

                if (info.Weapon != null)
                {
                    if (info.Weapon.ID == "sword_gildian" || (info.Weapon.ID == "twohanded_gildedhammer" && !fortune))
                    {
                        dropchance = 0.5f;
                    }
                }

                if (Utility.RandomFloat() <= dropchance)
                {
                    var vector = new Vector2(this.Bounds.X + this.Bounds.Width / 2 < GlobalShare.LocalPlayer.Position.X ? Utility.RandomBetween(-1f, -0.3f) : Utility.RandomBetween(0.3f, 1f), Utility.RandomBetween(-1f, 0.3f));

                    string ID = "moneybag_5";
                    int mod25 = fortune == true ? 4 : 10;
                    int mod10 = fortune == true ? 2 : 5;

                    // The bag size is rolled next. A 25 bag needs a roll of 0 in the first range
                    // and a 10 bag a roll of 0 in the second; Fortune shrinks both ranges, so
                    // larger bags come more often.
                    if (Utility.RandomBetween(0, mod25) == 0)
                    {
                        ID = "moneybag_25";
                    }
                    else if (Utility.RandomBetween(0, mod10) == 0)
                    {
                        ID = "moneybag_10";
                    }

                    GlobalShare.World.Pickups.Drop(ID, Position, vector);

                    return;
                }
                else
                {
                    // Without a money drop, a roll may spawn a magic particle instead. The
                    // accessory checked here raises the chance of that roll and of the particle's
                    // true flag.
                    int mod = 16;

                    if (GlobalShare.LocalPlayer.HasACC("accessory_rupertsring"))
                    {

                        mod = 7;
                    }
                    if (Utility.RandomBetween(0, mod) == 0)
                    {
                        mod = 6;

                        if (GlobalShare.LocalPlayer.HasACC("accessory_rupertsring"))
                        {
                            mod = 2;
                        }
                        GlobalShare.World.ParticleManager.AddMagicParticle(Position, (Utility.RandomBetween(0, mod) == 0));
                    }
                }
            }
        }

        bool TryDrop(DamageInfo info, EnemySpawnData data, bool rare)
        {
            bool itemWasDropped = false;

            #region Luck
            // Luck becomes a percentage. Each point adds baseChance, which starts at 2.3 and falls
            // by 0.06 per point while above 0.5. Example: luck 3 gives 2.3 + 2.24 + 2.18 = 6.72.
            float baseChance = 2.3f;
            float reduction = 0.06f;
            float chancemod = 0;
            int luck = GlobalShare.LocalPlayer.LCK;

            for (int i = 0; i < luck; i++)
            {
                chancemod += baseChance;
                if (baseChance > 0.5f)
                {
                    baseChance -= reduction;
                }
            }
            #endregion

            int dropRate = rare ? data.RareDropRate : data.UncommonDropRate;

            #region DropRate Legacy
            // Stored rates 1 to 8 are tiers mapped to larger numbers, with separate values for
            // rare and uncommon; any other value is used as it is.
            switch (dropRate)
            {
                case 1:
                    dropRate = rare ? 40 : 25;
                    break;
                case 2:
                    dropRate = rare ? 100 : 40;
                    break;
                case 3:
                    dropRate = rare ? 125 : 60;
                    break;
                case 4:
                    dropRate = rare ? 160 : 90;
                    break;
                case 5:
                    dropRate = rare ? 280 : 125;
                    break;
                case 6:
                    dropRate = rare ? 400 : 160;
                    break;
                case 7:
                    dropRate = rare ? 600 : 190;
                    break;
                case 8:
                    dropRate = rare ? 800 : 250;
                    break;
            }
            #endregion

            // These weapons multiply the rate by a random 0.5 to 0.7, which makes the drop more
            // likely. The hammer applies only to an uncommon drop whose ID starts with gem_.
            if (info.Weapon != null)
            {
                if (!rare && info.Weapon.ID == "twohanded_gildedhammer" && data.UncommonDrop.StartsWith("gem_"))
                {
                    float mod = Utility.RandomBetween(0.3f, 0.5f);
                    float mod2 = 1 - mod;
                    dropRate = ((int)((dropRate) * mod2));
                }
                else if (info.Weapon.ID == "knife_emerald")
                {
                    float mod = Utility.RandomBetween(0.3f, 0.5f);
                    float mod2 = 1 - mod;
                    dropRate = ((int)((dropRate) * mod2));
                }
            }

            // Luck removes its percentage from the rate, and the roll succeeds at 10 or below in a
            // range ten times the remainder. Example: rate 100 with luck 6.72 gives start 6 and
            // end 940, about 1 success in 85.
            int start = (int)((chancemod / 100f) * dropRate);
            int mod1000 = 10;
            int end = ((dropRate - start) * mod1000);

            int random = Utility.RandomBetween(0, end);

            if (random <= mod1000)
            {
                itemWasDropped = true;
                // The item flies up and away from the player. The save state records that this
                // type dropped its rare or uncommon item.
                GlobalShare.World.Pickups.Drop(Database.GetItem( rare ? data.RareDrop : data.UncommonDrop, true), Position,
                new Vector2(Position.X < GlobalShare.LocalPlayer.Position.X ? Utility.RandomBetween(-0.8f, -0.3f) : Utility.RandomBetween(0.3f, 0.8f), -3f));

                GlobalShare.WorldSaveState.SetItemDropped(GetType(), rare);
            }

            return itemWasDropped;
        }

        bool TryGemDrop(DamageInfo info)
        {          
            bool itemWasDropped = false;

            #region Luck
            // Same luck sum as TryDrop, but starting from 2.2.
            float baseChance = 2.2f;
            float reduction = 0.06f;
            float chancemod = 0;
            int luck = GlobalShare.LocalPlayer.LCK;

            for (int i = 0; i < luck; i++)
            {
                chancemod += baseChance;
                if (baseChance > 0.5f)
                {
                    baseChance -= reduction;
                }
            }
            #endregion

            int dropRate = 300;

            // Difficulty 0 enemies never drop gems. Difficulty 2 and 3 use rates 200 and 100, and
            // any other value uses 300; a lower rate means more frequent gems.
            int difficulty = Database.EnemySpawnInfo[this.Info.EnemyType].Difficulty;

            if (difficulty == 0)
            {
                return false;
            }

            if (difficulty == 2)
            {
                dropRate = 200;
            }
            else if (difficulty == 3)
            {
                dropRate = 100;
            }

            if (info.Weapon != null)
            {
                // The gilded hammer halves the rate.
                if (info.Weapon.ID == "twohanded_gildedhammer")
                {
                    float mod = 0.5f;
                    float mod2 = 1 - mod;
                    dropRate = ((int)((dropRate) * mod2));
                }
            }

            int start = (int)((chancemod / 100f) * dropRate);
            int mod1000 = 10;
            int end = ((dropRate - start) * mod1000);

            int random = Utility.RandomBetween(0, end);

            if (random <= mod1000)
            {
                itemWasDropped = true;
                string gem = "gem_topaz";
                // The gem depends on the room's area name; unlisted areas give topaz.
                switch (GlobalShare.World.CurrentRoom.Area)
                {
                    case "Catacombs":
                        gem = "gem_ruby";
                        break;
                    case "Gardens":
                        gem = "gem_sapphire";
                        break;
                    case "Keep":
                        gem = "gem_emerald";
                        break;
                    case "Temple":
                        gem = "gem_diamond";
                        break;
                    case "Magma":
                        gem = "gem_diamond";
                        break;
                }
         
                GlobalShare.World.Pickups.Drop(Database.GetItem(gem, true), Position,
                    new Vector2(Position.X < GlobalShare.LocalPlayer.Position.X ? Utility.RandomBetween(-0.8f, -0.3f) : Utility.RandomBetween(0.3f, 0.8f), -3f));

            }

            return itemWasDropped;
        }

        int GetXPreward(int lvl)
        {
            EnemySpawnData data = Database.GetEnemyData(this.GetType());
            float diffMod = 1f;
            // XP scales by the level gap. Each level the player is below the enemy (capped at 5)
            // multiplies it by 1.25; each level above multiplies it by 2/3. The result is at least
            // 1 before Scaling is applied. Example: XP 10 with the player 3 below gives 19; 3
            // above gives 2.
            int lvlMod = lvl - data.Level;


            if (lvlMod < 0)
            {
                if (lvlMod < -5)
                {
                    lvlMod = -5;
                }
                diffMod = (float)Math.Pow(1.25f, Math.Abs(lvlMod));
            }
            else if(lvlMod > 0)
            {
                diffMod = (float)Math.Pow(1 - (1f / 3f), lvlMod);
            }

            int xp = (int)(XP * diffMod);

            xp = xp < 1 ? 1 : xp;

            xp = (int)(xp * Scaling);


            return xp;
        }

        public virtual void Kill(DamageInfo info)
        {
            // Runs in a fixed order. HP and state come first, and entering Dead plays the death
            // animation. Then statuses are cleared, and the spawner and Killed listener are each
            // told once and cleared. XP and effects, drops, gold and the weapon's kill hook
            // follow.
            this.HP = 0;
            this.ChangeState(EnemyState.Dead);
            this.StatusEffect.Clear();
            if (this.ParentSpawner != null)
            {
                this.ParentSpawner.ChildKilled(this);
                this.ParentSpawner = null;
            }

            if (Killed != null)
            {
                // Cleared after firing, so a later Kill call does not notify again.
                Killed(this);
                Killed = null;
            }

            DeathFXAndXP(info);

            DropItem(info);

            if (MaxGoldDrop > 0 && (info.Sender is Player || info.Sender is Projectile))
            {
                // Gold is given only for player or projectile kills; the upper bound passed is
                // MaxGoldDrop + 1.
                GlobalShare.LocalPlayer.AddGold(Utility.RandomBetween(1, MaxGoldDrop + 1), Position);
            }

            if (info.Weapon != null)
            {
                info.Weapon.EnemyKilled(this);
            }
        }

        /// <summary>
        /// Called by Initialize before the per-spawn reset; subclasses set their animations here.
        /// </summary>
        protected virtual void LoadAnimations()
        {
        }

        /// <summary>
        /// Hook run at the end of every accepted hit; the base plays the hit sound.
        /// </summary>
        protected virtual void PostHitFX()
        {
            SoundHelper.PlayPositional(SoundNames.HIT, Position, 0.4f, -0.2f, 400);
        }

        protected float ResistanceMultiplier(Resistance res)
        {
            // Normal 1, Weak 1.5, VeryWeak 2, Strong 0.5, Immune 0. An immune enemy takes 0 damage
            // but still flashes and shows a damage message.
            switch (res)
            {
                case Resistance.Normal:
                    return 1f;
                case Resistance.Weak:
                    return 1.5f;
                case Resistance.VeryWeak:
                    return 2f;
                case Resistance.Strong:
                    return 0.5f;
                case Resistance.Immune:
                    return 0f;
                default:
                    throw new ArgumentOutOfRangeException("res");
            }
        }

        internal Vector2 GetSteering()
        {
            Vector2 direction = new Vector2(0f, 0f);
            // Patrols within PatrolDistance of the spawn X, with no limit when it is 0. Reaching
            // the limit, a wall, the room edge or a drop ahead turns the enemy and returns zero
            // for that frame; otherwise it returns a unit X step in the facing direction. Example:
            // spawn X 100 with distance 48, moving right, turns at 148.
            Vector2 check = new Vector2((Facing == Direction.Right) ? (this.SpawnPosition.X + (float)this.PatrolDistance) : (this.SpawnPosition.X - (float)this.PatrolDistance), this.Position.Y);
            if (Facing == Direction.Right)
            {
                if ((this.PatrolDistance > 0 && this.Position.X >= check.X) || this.IsWallInPath || this.IsOnEdgeOfMap || this.IsNextBlockFalloff)
                {
                    this.Facing = Direction.Left;
                }
                else
                {
                    direction.X = 1f;
                }
            }
            else
            {
                if ((this.PatrolDistance > 0 && this.Position.X <= check.X) || this.IsWallInPath || this.IsOnEdgeOfMap || this.IsNextBlockFalloff)
                {
                    this.Facing = Direction.Right;
                }
                else
                {
                    direction.X = -1f;
                }
            }
            return direction;
        }

        Resistance GetResistence(DamageType type)
        {
            // Maps the damage type to the per-type resistance from the spawn data; None is always
            // Normal.
            switch (type)
            {
                case DamageType.None:
                    return Resistance.Normal;
                case DamageType.Hit:
                    return this.SpawnData.HitRes;
                case DamageType.Cut:
                    return this.SpawnData.CutRes;
                case DamageType.Fire:
                    return this.SpawnData.FireRes;
                case DamageType.Poison:
                    return this.SpawnData.PoisonRes;
                case DamageType.Holy:
                    return this.SpawnData.HolyRes;
                case DamageType.Lightning:
                    return this.SpawnData.LightRes;
                case DamageType.Ice:
                    return this.SpawnData.IceRes;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        public virtual bool Update(float elapsed)
        {
            // Velocity is rebuilt each frame. The previous value moves to LastVelocity, and only
            // the vertical part is carried over, by the gravity code below.
            this.LastVelocity = this.Velocity;
            this.Velocity = Vector2.Zero;
            if (this.HitTime > 0f)
            {
                this.HitTime -= elapsed;
            }
            if (this.AttackCooldown > 0f)
            {
                this.AttackCooldown -= elapsed;
            }
            if (AlertTime > 0)
            {
                AlertTime -= elapsed;
            }
            if (this.StrikeZoneTimeout > 0f)
            {
                this.StrikeZoneTimeout -= elapsed;
            }
            if (SideChangeDelay > 0)
            {
                SideChangeDelay -= elapsed;
            }
            if (FrozenTime > 0)
            {
                FrozenTime -= elapsed;
            }

            // Walked backwards so RemoveAt does not skip entries. An effect whose Update returns
            // false is removed; otherwise the updated entry is written back.
            for (int i = this.StatusEffect.Count - 1; i > -1; i--)
            {
                var status = this.StatusEffect[i];

                if (!status.Update(elapsed))
                {
                    this.StatusEffect.RemoveAt(i);
                }
                else if (this.StatusEffect.Count > 0 && i <= this.StatusEffect.Count - 1)
                {
                    this.StatusEffect[i] = status;
                }
            }

            // A stunned live enemy returns here, skipping state, gravity, movement, animation,
            // touch hits and clamping for the frame.
            if (this.StunTime > 0f && this.HP > 0)
            {
                this.StunTime -= elapsed;
                return true;
            }
            if (this.IsPlayerInStrikeZone)
            {
                this.StrikeZoneTimeout = 0.3f;
            }
            // The SideChangeDelay set below counts down from the next frame on.
            Direction side = (GlobalShare.LocalPlayer.Position.X > this.Position.X) ? Direction.Right : Direction.Left;
            if (side != this.LastPlayerSide)
            {
                this.SideChangeDelay = 0.3f;
            }
            this.LastPlayerSide = side;
            this.ElapsedStateTime += elapsed;
          
            bool isFrozen = this.IsFrozen;
            if (!isFrozen)
            {
                EnemyState nextState = this.UpdateState(elapsed);
                if (this.State != nextState)
                {
                    this.ChangeState(nextState);
                }
            }

            // Airborne enemies fall unless IgnoreGravity is set; frozen ones fall anyway. Vertical
            // speed grows by 0.25 per frame toward GameSettings.Gravity, or toward 15% of it when
            // the tile 4 pixels above Position is water, and is cut to that limit if faster.
            if (!IsOnGround)
            {
                if (IgnoreGravity == false || isFrozen)
                {
                    float gravSpeed =GameSettings.Gravity;
                    IsInWater = false;
                    if (GlobalShare.World.GetTileType(new Vector2(this.Position.X, this.Position.Y - 4)) == TileType.Water)
                    {
                        IsInWater = true;
                        gravSpeed = gravSpeed * 0.15f;

                    }
                    Velocity.Y = LastVelocity.Y;
                    if (Velocity.Y < gravSpeed)
                    {
                        Velocity.Y += 0.25f;
                    }
                    else if (Velocity.Y > gravSpeed)
                    {
                        Velocity.Y = gravSpeed;
                    }
                }
            }
 

            MoveBody(elapsed, IgnoreGravity == true);

            if (!isFrozen)
            {
                // Frozen enemies also stop animating.
                CurrentAnimation.Update(elapsed);
            }

            // For dead enemies: while dissolving, the timer advances until it reaches 1, then
            // removal. With a death animation, Update waits for it to finish, then either
            // dissolves or counts DeathTimeout down to removal. With neither, it starts dissolving
            // or removes at once, unless OverrideRemoval is set.
            if (this.State == EnemyState.Dead)
            {
                if (this.IsDissolving)
                {
                    this.DisolveTimer = this.DisolveTimer + this.DissolveSpeed;
                    if (this.DisolveTimer >= 1f)
                    {
                        this.IsDissolving = false;
                        this.DoRemoval = true;
                    }
                }
                else if (this.DeathAnimation != null)
                {
                    if (this.DeathAnimation.IsFinished)
                    {

                        var minDeathTimeToStartFx = 0.25f;

                        if (Dissolve)
                        {
                            IsDissolving = true;
                        }
                        else
                        {
                            this.DeathTimeout -= elapsed;


                            //Play Flames
                            if (!this.DeathFlamesDisabled && DeathTimeout < minDeathTimeToStartFx)
                            {
                                // Fires once, on the frame DeathTimeout crosses 0.25. At 16 ms per
                                // frame, 0.26 falls to 0.244, and 0.244 + 0.016 >= 0.25 plays the
                                // flames; on the next frame the sum is 0.244 and nothing plays.
                                if ((DeathTimeout + elapsed) >= minDeathTimeToStartFx)
                                {
                                    PlayDeathFlames();
                                }
                            }

                            if (this.DeathTimeout <= 0f)
                            {
                                this.DoRemoval = true;
                            }
                        }
                    }
                }
                else if (!this.OverrideRemoval)
                {
                    if (Dissolve)
                    {
                        if (!IsDissolving)
                        {
                            StartDissolve();
                        }
                        IsDissolving = true;
                    }
                    else
                    {
                        this.DoRemoval = true;
                    }
                   
                }
            }
            else
            {
                // Live enemies deal touch damage. Standing on a spike tile deals 100 Cut damage to
                // the enemy itself, with itself as sender, so no crit applies.
                this.CheckForPlayerHits();
                if (!IgnoreGravity && GlobalShare.World.GetTileType(new Vector2(this.Position.X, this.Position.Y + this.HalfHeight)) == TileType.Spikes)
                {
                    this.Hit(new DamageInfo(this, 100, DamageType.Cut, this.Position));                  
                }
            }

            // Keeps walking enemies at least 8 pixels inside the room's left and right bounds.
            if (!IgnoreGravity && !IgnoreWalls)
            {
                if (this.PositionF.X < GlobalShare.World.CurrentRoom.Template.Bounds.Left + 8)
                {
                    PositionF.X = GlobalShare.World.CurrentRoom.Template.Bounds.Left + 8;
                }
                else if (this.PositionF.X > GlobalShare.World.CurrentRoom.Template.Bounds.Right - 8)
                {
                    PositionF.X = GlobalShare.World.CurrentRoom.Template.Bounds.Right - 8;
                }
            }

            if (OverrideRemoval)
            {
                this.DoRemoval = false;
            }

            // Returns true to keep the enemy: it is alive, or dead but not yet marked for removal.
            return this.HP > 0 || !this.DoRemoval;
        }

        protected virtual void StartDissolve()
        {

        }

        /// <summary>
        /// Subclasses return the next state; returning the current one keeps it without calling
        /// ChangeState.
        /// </summary>
        protected virtual EnemyState UpdateState(float elapsed)
        {
            return this.State;
        }

        #region Shader Rendering Functions
        /// <summary>
        /// Puts the given enemy into dissolve effect draw mode.
        /// </summary>
        /// <param name="spriteBatch"></param>
        internal void DisolveEffectStart(SpriteBatch spriteBatch)
        {
            if (GlobalShare.DissolveEffect != null)
            {
                spriteBatch.End();

                // The noise texture goes in sampler slot 1 with wrapping; _Level is the dissolve
                // progress from DisolveTimer.
                spriteBatch.GraphicsDevice.Textures[1] = GlobalShare.SharedContent.Load<Texture2D>("textures/tiles/cloud-tile");
                spriteBatch.GraphicsDevice.SamplerStates[1] = SamplerState.PointWrap;

                GlobalShare.DissolveEffect.Parameters["_Edges"].SetValue(0.1f);
                GlobalShare.DissolveEffect.Parameters["_Level"].SetValue(DisolveTimer);
                GlobalShare.DissolveEffect.Parameters["_EdgeColour1"].SetValue(DissolveColor1.ToVector4());
                GlobalShare.DissolveEffect.Parameters["_EdgeColour2"].SetValue(DissolveColor2.ToVector4());

                // Ratio of the sprite's atlas page size to the noise texture size, so the noise
                // repeats across the page in texture coordinates.
                var width = (float)CurrentAnimation.Info.AtlasTexture.Wrap.Texture.Width / (float)GlobalShare.SharedContent.Load<Texture2D>("textures/tiles/cloud-tile").Width;
                var height= (float)CurrentAnimation.Info.AtlasTexture.Wrap.Texture.Height / (float)GlobalShare.SharedContent.Load<Texture2D>("textures/tiles/cloud-tile").Height;

                GlobalShare.DissolveEffect.Parameters["_xMulti"].SetValue(width);
                GlobalShare.DissolveEffect.Parameters["_yMulti"].SetValue(height);

                Viewport vp = GlobalShare.GraphicsDevice.Viewport;

                Matrix m;
                // The shader's transform is the camera matrix times an orthographic projection of
                // the viewport.
                Matrix.CreateOrthographicOffCenter(0, (float)vp.Width, (float)vp.Height, 0, 0, -1, out m);

                Matrix cameraPos = GlobalShare.Camera.CameraMatrix;

                Matrix.Multiply(ref cameraPos, ref m, out m);

                GlobalShare.DissolveEffect.Parameters["MatrixTransform"].SetValue(m);

                // Restarts the batch with the effect. The caller's batch must already be begun,
                // and DisolveEffectEnd must follow to restore it.
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, GlobalShare.DissolveEffect, GlobalShare.CurrentMatrix);
            }
        }

        /// <summary>
        /// Restores the given sprite batch back to normal draw mode
        /// </summary>
        /// <param name="spriteBatch"></param>
        internal void DisolveEffectEnd(SpriteBatch spriteBatch)
        {
            if (GlobalShare.DissolveEffect != null)
            {
                spriteBatch.End();
                // Restarts with Deferred sorting and no effect, whatever settings the caller used.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, GlobalShare.CurrentMatrix);
            }
        }

        /// <summary>
        /// Puts the given enemy into flash effect draw mode.
        /// </summary>
        /// <param name="spriteBatch"></param>
        internal void FlashEffectStart(SpriteBatch spriteBatch)
        {
            if (HitTime > 0 && GlobalShare.ColorizeEffect != null)
            {
                Color clr = BloodColor1;
                Color gray = new Color(50, 30, 50);
                Color red = new Color(180, 58, 70);

                // Colour by remaining flash time out of 0.16. Gray for the first 0.04 seconds,
                // then red brightened by 1.25 to (225, 72, 87) until 0.09 remain, plain red until
                // 0.04, then gray again.
                if (HitTime > 0.12f)
                {
                    clr = gray;
                }
                else if (HitTime > 0.09f)
                {
                    clr = new Color(
                       (int)MathHelper.Clamp(red.R * 1.25f, 0, 255),
                       (int)MathHelper.Clamp(red.G * 1.25f, 0, 255),
                       (int)MathHelper.Clamp(red.B * 1.25f, 0, 255));
                }
                else if (HitTime > 0.04f)
                {
                    clr = red;
                }
                else
                {
                    clr = gray;
                }

                GlobalShare.World.SetupColorizeShader(clr, 0.15f, -0.5f, 1f, true);
                spriteBatch.End();           
                // Like the dissolve pass, this ends the caller's batch and restarts it with the
                // shader; FlashEffectEnd restores plain drawing.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, GlobalShare.ColorizeEffect, GlobalShare.CurrentMatrix);
            }
        }

        /// <summary>
        /// Restores the given sprite batch back to normal draw mode
        /// </summary>
        /// <param name="spriteBatch"></param>
        internal void FlashEffectEnd(SpriteBatch spriteBatch)
        {
            if (this.HitTime > 0)
            {
                spriteBatch.End();
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, GlobalShare.CurrentMatrix);
            }
        }
        #endregion

        public virtual Color DrawColor
        {
            get
            {
                // Later checks win: dead gray over poison green over frozen blue.
                Color color = Color.White;
                if (IsFrozen)
                {
                    color = Color.CornflowerBlue;
                }
                if (IsPoisoned)
                {
                    color = new Color(120, 250, 120);
                }
                if (!IsAlive)
                {
                    color = new Color(180, 180, 180);
                }

                return color;
            }
        }

        public virtual void DrawLightSource(SpriteBatch spriteBatch)
        {
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
            bool flip = Facing == Direction.Right;

            if (IsGroundEnemy)
            {
                // The shadow sits one pixel below the feet, only while grounded.
                if (IsOnGround)
                {
                    spriteBatch.Draw(Database.TextureAtlas["FX/fx_shadow"].Wrap.Texture, new Vector2(Position.X, Position.Y + HalfHeight + 1), Database.TextureAtlas["FX/fx_shadow"].SrcRect, Color.White * 0.4f,
                         0, new Vector2(7, 2), 1f, SpriteEffects.None, 0);
                }
            }

            //Flash or Dissolve Enemy
            if (this.Dissolve && IsDissolving)
            {
                // Dissolve replaces the flash only while both the override and the running flag
                // are set. Either way the sprite is drawn at GroundPosition.
                DisolveEffectStart(spriteBatch);
                CurrentAnimation.Draw(spriteBatch, GroundPosition, flip, Rotation, DrawColor * Opacity, Scale);
                DisolveEffectEnd(spriteBatch);
            }
            else
            {
                FlashEffectStart(spriteBatch);
                CurrentAnimation.Draw(spriteBatch, GroundPosition, flip, Rotation, DrawColor * Opacity, Scale);
                FlashEffectEnd(spriteBatch);
            }

            //Draw HP Bar
            if (GlobalShare.LocalPlayer.EQHead != null && GlobalShare.LocalPlayer.EQHead.ID == "head_whitemask")
            {
                // A health bar shows above enemies while the player wears the head item checked
                // here. It is 11 pixels wide and filled by HP / MaxHP, so HP 5 of 10 fills 5.
                Point pt = GroundPosition.Subtract(0, Bounds.Height + 9).ToPoint();
                var rect = new Rectangle(pt.X - 5, pt.Y, 11, 1);
                var size = new Rectangle(pt.X - 5, pt.Y, (int)(((float)HP / (float)MaxHP) * 11f), 1);
                var clr = new Color(33, 33, 33);
                spriteBatch.Draw(GlobalShare.WhitePixel, rect, null, clr * 0.8f, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                spriteBatch.Draw(GlobalShare.WhitePixel, size, null, ColorPalette.UIRed2 * 0.8f, 0f, Vector2.Zero, SpriteEffects.None, 1f);
            }

        }

        protected virtual void DrawHitboxes(SpriteBatch spriteBatch)
        {
            // Draws the bounding box only when the current frame has no hitbox data.
            if (CurrentAnimation.Info == null || !CurrentAnimation.Info.Hitboxes.ContainsKey(CurrentAnimation.CurrentFrame))
            {
                spriteBatch.Draw(GlobalShare.WhitePixel, BoundingBox, null, Color.Blue * 0.3f, Rotation, Vector2.Zero, SpriteEffects.None, 1f);
            }
        }

        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            // Overlays the spawn point, ground point and circles for sight, attack and spawn
            // radii.
            DrawHitboxes(spriteBatch);

            //Spawn position
            SpawnPosition.DrawPosition(spriteBatch, Color.Yellow);

            //Ground Position
            spriteBatch.Draw(GlobalShare.WhitePixel, GroundPosition, Color.Yellow);

            //Sight Distance
            spriteBatch.Draw(Database.TextureAtlas["misc/circle"].Wrap.Texture, new Rectangle((int)Position.X - SightDistance, (int)Position.Y - SightDistance, SightDistance * 2, SightDistance * 2),
                Database.TextureAtlas["misc/circle"].SrcRect, Color.White * 0.1f);

            //Attack Distance
            spriteBatch.Draw(Database.TextureAtlas["misc/circle"].Wrap.Texture, new Rectangle((int)Position.X - AttackRange, (int)Position.Y - AttackRange, AttackRange * 2, AttackRange * 2),
              Database.TextureAtlas["misc/circle"].SrcRect, Color.Red * 0.1f);

            //Spawn distance
            spriteBatch.Draw(Database.TextureAtlas["misc/circle"].Wrap.Texture, new Rectangle((int)Position.X - Info.SpawnRadius, (int)Position.Y - Info.SpawnRadius, Info.SpawnRadius * 2, Info.SpawnRadius * 2),
              Database.TextureAtlas["misc/circle"].SrcRect, Color.Yellow * 0.1f);
        }

        public void AddStatusEffect(StatusEffectType effect)
        {
            // Duplicates are ignored, and of all the cases only Poison and Bleed can add an entry.
            if (HasStatusEffect(effect))
            {
                return;
            }

            switch (effect)
            {
                case StatusEffectType.None:
                    break;
                case StatusEffectType.StatBuff:
                    break;
                case StatusEffectType.Poison:
                    if (this.BloodType == BloodType.None)
                    {
                        StatusEffect.Add(new EnemyStatusEffect(this, StatusEffectType.Poison));
                    }
                    break;
                case StatusEffectType.StatBuff | StatusEffectType.Poison:
                    break;
                case StatusEffectType.Cursed:
                    break;
                case StatusEffectType.StatBuff | StatusEffectType.Cursed:
                    break;
                case StatusEffectType.Poison | StatusEffectType.Cursed:
                    break;
                case StatusEffectType.StatBuff | StatusEffectType.Poison | StatusEffectType.Cursed:
                    break;
                case StatusEffectType.Fortune:
                    break;
                case StatusEffectType.Experience:
                    break;
                case StatusEffectType.Protection:
                    break;
                case StatusEffectType.Stunned:
                    break;
                case StatusEffectType.Charmed:
                    break;
                case StatusEffectType.SlowTime:
                    break;
                case StatusEffectType.Sight:
                    break;
                case StatusEffectType.Bleed:


                    if (BloodType == BloodType.None)
                    {
                        StatusEffect.Add(new EnemyStatusEffect(this, StatusEffectType.Bleed));
                    }

                    break;
                default:
                    break;
            }
        }

        #endregion
    }
}
