#region Using Directives

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

#endregion

namespace Chasm.Gameplay
{
    /// <summary>
    /// Defines the default enemy and enemy logic based on the current data state.
    /// </summary>
    public class Allie : Body
    {
        internal const float HitTimeMax = 0.16f;
        public Enemy Target;
        public Graphics.Animation2D CurrentAnimation;
        public Vector2 TargetPosition
        {
            get
            {
                if (Target == null)
                {
                    return new Vector2(1000, 1000);
                }
                return Target.PositionF;
            }
        }
        public Graphics.Animation2D DeathAnimation;
        public float DeathTimeout;
        public bool DeathFlamesDisabled;
        public bool IsGroundEnemy = true;
        /// <summary>
        /// Returns whether the enemy is dead.
        /// </summary>
        public virtual bool IsAlive
        {
            get { return HP > 0; }
        }
        /// <summary>
        /// Used for when an external source needs to override the enemms and perform custom removal
        /// </summary>
        protected bool DoRemoval;
        /// <summary>
        /// If set, enemy will not set DoRemoval on death, leaving it up to an external source to clean up
        /// </summary>
        protected bool OverrideRemoval;
        /// <summary>
        /// An amount of time that the enemy is frozen
        /// </summary>
        public float FrozenTime;
        /// <summary>
        /// A dictionary of hitbox types to damages and resistances to damage type.
        /// </summary>
        public Dictionary<Graphics.HitboxType, HitboxStats> HitInfo;
        /// <summary>
        /// The friendly name of the enemy.
        /// </summary>
        public string Name;
        /// <summary>
        /// Maximum health the enemy can have.  
        /// </summary>
        protected int MaxHP;
        /// <summary>
        /// Current health of the enemy.
        /// </summary>
        public int HP;
        /// <summary>
        /// If enemy should collisions.
        /// </summary>
        public bool IgnoreCollisions;
        /// <summary>
        /// If enemy should ignore gravity.
        /// </summary>
        public bool IgnoreGravity;
        public bool IsForeground; // The alli is in the foreground layer if true, otherwise they are in the enemy layer.  If false then the player can walk in front of them.
        /// <summary>
        /// How much to scale the spawn data by, this modifies damage, health, gold and xp garned.
        /// </summary>
        public float Scaling;
        /// <summary>
        /// The rotation to draw the alli.
        /// </summary>
        public float Rotation;
        /// <summary>
        /// The Id saved for the spawn to remember when it has been killed.
        /// </summary>
        public int SaveSpawnId;
        /// <summary>
        /// If this alli will persist between visits to the same room.
        /// </summary>
        public bool SaveSpawnInfo;
        /// <summary>
        /// How fast the enemy moves.
        /// </summary>
        public float Speed;
        /// <summary>
        /// The current state of the alli.
        /// </summary>
        public EnemyState State;

        // Protected Variables
        protected float AlertTime;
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
        protected Direction LastPlayerSide;
        protected EnemyState LastState;
        protected int PatrolDistance;
        protected float PatrolTimeMax;
        protected float PatrolTimeMin;
        protected float PatrolTimeNext;
        protected bool DisableBlood;
        protected Color BloodColor1;
        protected Color BloodColor2;
        protected float Scale = 1.0f;
        protected float SideChangeDelay;
        protected int SightDistance;
        protected readonly List<Vector2> Check = new List<Vector2>();

        /// <summary>
        /// Range bewteen the x and y axes the alli will react and detect the player.
        /// </summary>
        public Vector2 SightRange = new Vector2(150.0f, 64.0f);

        /// <summary>
        /// The alli's current spawn position.
        /// </summary>
        protected Vector2 SpawnPosition;
        private float _elapsedTargetTime = 0;
        protected float StrikeZoneTimeout;
        protected float StunTime;
        protected float StunTimeMax;
        protected Rectangle DeathFxRectangle;
        protected int DeathFXFlameCount;

        public float Opacity = 1.0f;

        /// <summary>
        /// If set, the alli is not killed when its health drops to zero.
        /// </summary>
        public bool KillOverride;

        private Func<Enemy, bool> _findTargetFunc;

        public Allie(Type spawnDataType)
        {
            EnemySpawnData spawnData = Database.GetEnemyData(spawnDataType);
            SetSpawnData(spawnData);    
        }

        /// <summary>
        /// The bounding box of the alli in world space.
        /// </summary>
        public override Rectangle BoundingBox
        {
            get
            {
                return new Rectangle((int)Position.X + Bounds.X, (int)Position.Y + Bounds.Y, Bounds.Width, Bounds.Height);
            }
        }

        public void SetSpawnData(EnemySpawnData spawnData)
        {
            Name = spawnData.Name;
            MaxHP = spawnData.MaxHP;
            Speed = spawnData.Speed;
            AttackCooldownMax = spawnData.AttackCooldown;

            AttackRange = spawnData.AttackRange;
            SightDistance = spawnData.SightDistance;
            StunTimeMax = spawnData.StunTime;
            DeathFxRectangle = spawnData.DeathFXRectangle;
            DeathFXFlameCount = spawnData.DeathFXFlameCount; 

            Facing = Direction.Left;

            BloodColor1 = ColorPalette.Blood_1;
            BloodColor2 = ColorPalette.Blood_2;

            HitInfo = spawnData.Hitinfo;
        }

        public virtual void Initialize(EnemyInfo info)
        {
            CurrentAnimation = null;

            LoadAnimations();

            Info = info;
            DoRemoval = false;
            Opacity = 1.0f;
            IsOnGround = false;

            // A zero or negative scaling from the spawn info falls back to 1.
            Scaling = (info.Scaling > 0) ? info.Scaling : 1.0f;

            DeathTimeout = 0.4f;

            // HP is scaled before the world save state applies its own multiplier.
            HP = (int)(MaxHP * Scaling);

            // modify HP based on StatusEffectType
            GlobalShare.WorldSaveState.GetEnemyHPMultiplyer(ref HP);

            SpawnPosition = info.SpawnPosition;
            PositionF = SpawnPosition;
            HitTime = 0.0f;
            AttackCooldown = 0.0f;
            FrozenTime = 0.0f;

            // adjust the PositionF here
            if (info.RandomPlaced && IsGroundEnemy)
            {
                // A randomly placed ground enemy is moved up by the distance from its position to
                // its feet, so its body does not sink into the floor.
                PositionF.Y -= GroundPosition.Y - PositionF.Y;
            }

            StunTime = 0.0f;
            AlertTime = 0.0f;
            
            if (info.FlipX)
            {
                Facing = Direction.Right;
            }

            // This runs last so EnterState sees the fully reset fields. LastState picks up
            // whatever State held before Initialize.
            ChangeState(DefaultState);
        }

        public virtual void Pause(bool paused)
        {
        }

        public void ChangeState(EnemyState nextState)
        {
            // LastState has to be stored before ExitState runs. ExitState then sees the state
            // being left, and EnterState sees the new one.
            LastState = State;

            ExitState();

            State = nextState;
            EnterState();

            // The state timer is reset after EnterState, so any time EnterState sets is
            // overwritten.
            ElapsedStateTime = 0.0f;
        }

        /// <summary>
        /// Gets the enemy ground position - the bottom of the body..
        /// </summary>
        public virtual Vector2 GroundPosition
        {
            get
            {
                if (!IsGroundEnemy)
                {
                    return Position;
                }
                else if (Rotation == 0)
                {
                    return new Vector2(Position.X, Position.Y + HalfHeight + 1);
                }
                else if (Rotation == MathHelper.PiOver2)
                {
                    return new Vector2(Position.X - HalfHeight, Position.Y);
                }
                else if (Rotation == MathHelper.Pi)
                {
                    return new Vector2(Position.X, Position.Y - HalfHeight);
                }
                else if (Rotation == MathHelper.PiOver2 * 3)
                {
                    // The +1 puts the point one pixel past the body edge, matching the unrotated
                    // case. The PiOver2 and Pi cases have no such offset.
                    return new Vector2(Position.X + HalfHeight + 1, Position.Y);
                }
                return Position;
            }
        }

        /// <summary>
        /// Tests the current animation's hitboxes against a rectangle.
        /// </summary>
        /// <param name="animation">The animation whose hitboxes are tested.</param>
        /// <param name="postion">The position the animation is drawn at.</param>
        /// <param name="r">The rectangle to test against.</param>
        /// <param name="includeAttackHitboxes">Whether attack hitboxes are included in the test.</param>
        /// <param name="ignoreRotation">Whether the alli's rotation is ignored.</param>
        /// <param name="scale">The scale of the hitboxes.</param>
        /// <returns>The result of the hit test.</returns>
        public virtual HitResult CheckAnimationCollision(Graphics.Animation2D animation, Vector2 postion, Rectangle r, bool includeAttackHitboxes, bool ignoreRotation = false, float scale = 1f)
        {
            HitResult result = default(HitResult);

            if (animation != null && animation.Info != null && animation.Info.Hitboxes.ContainsKey(animation.CurrentFrame))
            {
                for (int i = 0; i < animation.Info.Hitboxes[animation.CurrentFrame].Count; i++)
                {
                    // Hitbox types ordered before Attack are body hitboxes. Attack-type boxes are
                    // only tested when asked for.
                    if (includeAttackHitboxes || animation.Info.Hitboxes[animation.CurrentFrame][i].Type < Graphics.HitboxType.Attack1)
                    {
                        Graphics.Hitbox hitbox = animation.Info.Hitboxes[animation.CurrentFrame][i];
                        Rectangle translated = hitbox.GetTranslated(postion, Facing == Direction.Right, ignoreRotation ? 0f : Rotation, 0, scale);
                        // Only the first overlapping hitbox is reported. Its stats come from
                        // HitInfo, which must contain that type.
                        Rectangle.Intersect(ref translated, ref r, out result.Overlap);

                        // When nothing overlaps, result stays default with IsHit false. Overlap
                        // may still hold the empty intersection from the last box tested.
                        if (result.Overlap != Rectangle.Empty)
                        {
                            result.Stat = HitInfo[animation.Info.Hitboxes[animation.CurrentFrame][i].Type];
                            result.IsHit = true;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checks whether the animation's hitboxes hit the player, and hits the player if so.
        /// </summary>
        public bool CheckAnimationPlayerHit(Graphics.Animation2D animation, Vector2 position, float rotation)
        {
            return CheckAnimationPlayerHit(animation, position, rotation, Facing == Direction.Right);
        }

        /// <summary>
        /// Checks whether the animation's hitboxes hit the player, and hits the player if so.
        /// </summary>
        public bool CheckAnimationPlayerHit(Graphics.Animation2D animation, Vector2 position, float rotation, bool flip)
        {
            if (animation != null && animation.Info != null && animation.Info.Hitboxes.ContainsKey(animation.CurrentFrame))
            {
                // Hitboxes are walked from last to first, and only the first overlap found deals
                // damage, so the player takes at most one hit per call.
                for (int i = animation.Info.Hitboxes[animation.CurrentFrame].Count - 1; i > -1; i--)
                {
                    Rectangle hitbox = animation.Info.Hitboxes[animation.CurrentFrame][i].GetTranslated(position, flip, rotation, animation.Info.FlipOffset.X, Scale);
                    Rectangle overlap;

                    // HitInfo must hold every hitbox type used by the animation. The Count check
                    // only guards against an empty dictionary; a missing key would throw.
                    if (Utility.RectangleIntersect(GlobalShare.LocalPlayer.HitBox, hitbox, out overlap) && HitInfo.Count > 0)
                    {
                        HitboxStats stats = HitInfo[animation.Info.Hitboxes[animation.CurrentFrame][i].Type];
                        HitPlayer(stats, overlap.Center);
                        return true;
                    }
                }
            }
            return false;
        }

        public virtual void Deactivate()
        {
        }

        /// <summary>
        /// Turns the alli towards its target.
        /// </summary>
        public void FaceTarget()
        {
            Facing = TargetPosition.X > Position.X ? Direction.Right : Direction.Left;
        }

        /// <summary>
        /// A function to test whether it would be possible to path to a given point requiring only jumping as a verticle means of movement.
        /// </summary>
        /// <param name="endpoint">The endpoint to which the ability to path is to be determined.</param>
        /// <returns>true if it is possible to path to the endpoint; otherwise, false.</returns>
        public bool CanPathTo(Vector2 endpoint)
        {
            Point lastWalkableCell = Point.Zero;
            return CanPathTo(endpoint, ref lastWalkableCell);
        }

        /// <summary>
        /// A function to test whether it would be possible to path to a given point requiring only jumping as a means of verticle movement.
        /// </summary>
        /// <param name="endpoint">The endpoint to which the ability to path is to be determined.</param>
        /// <param name="lastWalkableCell">The last cell from which the entity could walk in the direction of the target when calculating a path.</param>
        /// <returns>true if it is possible to path to the endpoint; otherwise, false.</returns>
        public bool CanPathTo(Vector2 endpoint, ref Point lastWalkableCell)
        {
            Point tempTarget = Point.Zero;
            // The start cell is the tile the alli's feet stand in, taking one pixel above the
            // bottom of the body. The divisor 16 assumes 16-pixel tiles.
            Point nextTarget = new Point((int)Position.X / 16, (int)(Position.Y + HalfHeight - 1) / 16);

            Vector2 uncheckedEndpoint = endpoint;

            // endpoint is out of bounds
            if (endpoint.X < 0 || endpoint.X > GlobalShare.World.CurrentRoom.Template.Width * GlobalShare.NativeResolution.X)
            {
                return false;
            }

            // if the endpoint is within solid geometry move one cell up until we find a valid start
            // point.
            if (GlobalShare.World.PointCheckSimple(uncheckedEndpoint, false, false, false, TileType.Normal))
            {
                // The endpoint climbs one pixel at a time until it leaves solid ground, then steps
                // back one pixel. That puts it on the top surface of the solid.
                while (GlobalShare.World.PointCheckSimple(uncheckedEndpoint, false, false, false, TileType.Normal))
                {
                    uncheckedEndpoint.Y--;
                    if (uncheckedEndpoint.Y < 0)
                    {
                        return false;
                    }
                }
                uncheckedEndpoint.Y++;
            }
                // the endpoint is not within solid geometry move one cell down until we find the first
                // solid geometry to use as a platform.
            else
            {
                // The endpoint falls one pixel at a time to the first solid pixel, then steps back
                // one pixel, so it rests just above the floor.
                while (!GlobalShare.World.PointCheckSimple(uncheckedEndpoint, false, false, false, TileType.Normal))
                {
                    uncheckedEndpoint.Y++;
                    if (uncheckedEndpoint.Y > GlobalShare.World.CurrentRoom.Template.Height * GlobalShare.NativeResolution.Y)
                    {
                        return false;
                    }
                }
                uncheckedEndpoint.Y--;
            }

            Point checkedEndpoint = new Point((int)uncheckedEndpoint.X / 16, (int)uncheckedEndpoint.Y / 16);
            int mod = nextTarget.X > checkedEndpoint.X ? -1 : 1;
            int cellsInPath = Math.Abs(checkedEndpoint.X - nextTarget.X);

            // Each column from the start to the endpoint is walked, both ends included, at the
            // current foot row.
            for (int i = 0; i < cellsInPath + 1; i++)
            {
                tempTarget = new Point((mod * i) + nextTarget.X, nextTarget.Y);

                // && binds tighter than ||. So the path fails when the cell below is empty, or
                // when it is neither Normal nor Ladder.
                if (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tempTarget.X, tempTarget.Y + 1].CollisionShape == TileShape.None ||
                    GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tempTarget.X, tempTarget.Y + 1].CollisionType != TileType.Normal &&
                    GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tempTarget.X, tempTarget.Y + 1].CollisionType != TileType.Ladder)
                {
                    return false;
                }
                
                // A fully solid tile at foot height blocks the path, since only slopes are
                // climbed.
                if (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tempTarget.X, tempTarget.Y].CollisionShape == TileShape.Solid)
                {
                    return false;
                }

                // when calculating the next walkable cell we need to take into account any half tiles we might walk on
                // as we would simply walk or fall down them to get to the next empty tile.
                else if (mod < 0)
                {
                    if (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tempTarget.X, tempTarget.Y].CollisionShape == TileShape.Ground45Right ||
                        GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tempTarget.X, tempTarget.Y].CollisionShape == TileShape.Ground22BottomRight)
                    {
                        nextTarget.Y--;
                    }
                    else if (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tempTarget.X, tempTarget.Y + 1].CollisionShape == TileShape.Ground45Left ||
                        GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tempTarget.X, tempTarget.Y + 1].CollisionShape == TileShape.Ground22BottomLeft)
                    {
                        nextTarget.Y++;
                    }
                }
                else
                {
                    if (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tempTarget.X, tempTarget.Y].CollisionShape == TileShape.Ground45Left ||
                        GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tempTarget.X, tempTarget.Y].CollisionShape == TileShape.Ground22BottomLeft)
                    {
                        nextTarget.Y--;
                    }
                    else if (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tempTarget.X, tempTarget.Y + 1].CollisionShape == TileShape.Ground45Right ||
                        GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tempTarget.X, tempTarget.Y + 1].CollisionShape == TileShape.Ground22BottomRight)
                    {
                        nextTarget.Y++;
                    }
                }

                // After the loop this holds the last column reached without failing. Any failure
                // returns early, so it is never the blocked cell.
                lastWalkableCell = tempTarget;
            }

            // When the loop runs to the end, tempTarget is always on checkedEndpoint.X, so
            // reaching here usually means success.
            if (checkedEndpoint.X == tempTarget.X)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks for a valid path between the entity and it's target.
        /// </summary>
        protected bool CanPath
        {
            get
            {
                return Target == null ? false : CanPathTo(TargetPosition);
            }
        }

        /// <summary>
        /// Gets the distance of the enemy to the player
        /// </summary>
        protected int DistanceToTargetEnemy
        {
            get
            {
                return (int)Vector2.Distance(Position, TargetPosition);
            }
        }

        /// <summary>
        /// Gets a Vector2 of the absolute difference between an enemy and it's target.
        /// </summary>
        protected Vector2 DistanceToPlayerXY
        {
            get
            {
                float distanceX = 0.0f;
                float distanceY = 0.0f;

                if (Position.X > TargetPosition.X)
                {
                    distanceX = Position.X - TargetPosition.X;
                }
                else
                {
                    distanceX = TargetPosition.X - Position.X;
                }

                if (Position.Y > TargetPosition.Y)
                {
                    distanceY = Position.Y - TargetPosition.Y;
                }
                else
                {
                    distanceY = TargetPosition.Y - Position.Y;
                }

                return new Vector2(distanceX, distanceY);
            }
        }

        /// <summary>
        /// Returns whether the enemy is frozen.
        /// </summary>
        protected bool IsFrozen
        {
            get
            {
                return FrozenTime > 0;
            }
        }

        /// <summary>
        /// Check to see if the enemy is at the edge of a block
        /// </summary>
        protected bool IsNextBlockFalloff
        {
            get
            {
                return IsBlockFalloff(Facing);
            }
        }

        /// <summary>
        /// Check to see if moving left and right at the edge of a block.
        /// Sets enemy to right facing because entities default to a left facing element.
        /// </summary>
        protected bool IsNextBlockFalloffVelocity
        {
            get
            {
                // Positive X velocity checks the Right side, matching the usual facing mapping.
                return IsBlockFalloff(Velocity.X > 0 ? Direction.Right : Direction.Left);
            }
        }

        /// <summary>
        /// Check to see if the enemy is standing at the base of a slope.
        /// </summary>
        protected bool IsNextBlockSlope
        {
            get
            {
                int x;
                int y = (int)((Position.Y + HalfHeight) / GameSettings.TileSize);

                if (Facing == Direction.Left)
                {
                    x = BoundingBox.Left / GameSettings.TileSize;
                }
                else
                {
                    x = (BoundingBox.Right) / GameSettings.TileSize;
                }

                // The shapes two pixels below and two above the foot line are both sampled, so
                // slopes are caught at either edge of the tile boundary.
                TileShape shape1 = GlobalShare.World.GetTileShape(new Vector2(x * GameSettings.TileSize, (y * GameSettings.TileSize) + 2));

                if (shape1 == TileShape.Ground45Left || shape1 == TileShape.Ground45Right || shape1 == TileShape.Ground22BottomRight
                    || shape1 == TileShape.Ground22TopRight || shape1 == TileShape.Ground22BottomLeft || shape1 == TileShape.Ground22TopLeft)
                {
                    return true;
                }

                TileShape shape2 = GlobalShare.World.GetTileShape(new Vector2(x * GameSettings.TileSize, (y * GameSettings.TileSize) - 2));

                if (shape2 == TileShape.Ground45Left || shape2 == TileShape.Ground45Right || shape2 == TileShape.Ground22BottomRight
                    || shape2 == TileShape.Ground22TopRight || shape2 == TileShape.Ground22BottomLeft || shape2 == TileShape.Ground22TopLeft)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Checks to see if the enemy is within 4 tiles of the edge of the map.
        /// </summary>
        protected bool IsOnEdgeOfMap
        {
            get
            {
                if (Facing == Direction.Left)
                {
                    // The left test uses absolute X against four tiles, but the right test uses
                    // the room bounds. This assumes the room starts at X = 0.
                    return Position.X <= (4 * GameSettings.TileSize);
                }
                return Position.X >= (GlobalShare.World.CurrentRoom.Template.Bounds.Right - (4 * GameSettings.TileSize));
            }
        }

        /// <summary>
        /// Checks to see if the enemy is within 4 tiles of the edge of the map.
        /// </summary>
        protected bool IsOnEdgeOfMapVelocity
        {
            get
            {
                if (LastVelocity.X > 0)
                {
                    return Position.X >= (GlobalShare.World.CurrentRoom.Template.Bounds.Right - (4 * GameSettings.TileSize));
                }
                return Position.X <= (4 * GameSettings.TileSize);
            }
        }

        /// <summary>
        /// Gets if the player is to the left/right of the enemy.
        /// </summary>
        public Side TargetSide
        {
            get
            {
                if (TargetPosition.X < Position.X)
                {
                    return Side.Left;
                }
                return Side.Right;
            }
        }

        /// <summary>
        /// Returns if the player is within the enemy's defined sensing range.
        /// </summary>
        protected bool IsTargetInRangeNew
        {
            get
            {
                if (Target == null)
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

        /// <summary>
        /// Returns whether the enemy is stunned.
        /// </summary>
        protected bool IsStunned
        {
            get
            {
                return StunTime > 0;
            }
        }
    
        /// <summary>
        /// Stuns the enemy.
        /// </summary>
        public virtual void Stun()
        {
            // An active stun is never extended by new hits. A StunTimeMax of zero disables
            // stunning.
            if (StunTimeMax > 0 && !IsStunned)
            {
                StunTime = StunTimeMax;
            }
        }

        /// <summary>
        /// Is there a wall in the path of the enemy
        /// </summary>
        protected bool IsWallInPath
        {
            get
            {
                return CheckForWallInPath(Facing);
            }
        }

        public bool CheckForWallInPath(Direction direction)
        {
            Point position = new Point(direction == Direction.Left ? BoundingBox.Left : BoundingBox.Right, BoundingBox.Top);

            Point aheadPosition = new Point(position.X + (direction == Direction.Right ? 2 : -2), BoundingBox.Top);
            Point tilePoint = Point.Zero;

            // Three rays two pixels long are cast forward from the leading edge: at the top, at
            // the centre and one pixel above the bottom. The later rays only run while the earlier
            // ones have found nothing.
            bool result = GlobalShare.World.Raycast(position, aheadPosition, ref tilePoint, position.X, true, true, false, false, TileType.Normal);

            if (!result)
            {
                position.Y = (int)Position.Y;
                aheadPosition.Y = (int)Position.Y;
                result = GlobalShare.World.Raycast(position, aheadPosition, ref tilePoint, position.X, true, true, false, false, TileType.Normal);
            }

            if (!result)
            {
                // Bottom - 1 keeps the ray inside the body, so the floor it stands on is not
                // detected as a wall.
                position.Y = BoundingBox.Bottom - 1;
                aheadPosition.Y = BoundingBox.Bottom - 1;
                result = GlobalShare.World.Raycast(position, aheadPosition, ref tilePoint, position.X, true, true, false, false, TileType.Normal);
            }

            return result;
        }

        /// <summary>
        /// Is a wall in the path forward or backwards
        /// </summary>
        protected bool IsWallInPathVelocity
        {
            get
            {
                Point position = new Point(Velocity.X > 0 ? BoundingBox.Right : BoundingBox.Left, BoundingBox.Top);

                Point aheadPosition = new Point(position.X + (Velocity.X > 0 ? 2 : -2), BoundingBox.Top);
                Point tilePoint = new Point();

                bool result = GlobalShare.World.Raycast(position, aheadPosition, ref tilePoint, position.X, true, true, false, false, TileType.Normal);

                if (!result)
                {
                    position.Y = (int)Position.Y;
                    aheadPosition.Y = (int)Position.Y;
                    result = GlobalShare.World.Raycast(position, aheadPosition, ref tilePoint, position.X, true, true, false, false, TileType.Normal);
                }

                if (!result)
                {
                    position.Y = BoundingBox.Bottom - 1;
                    aheadPosition.Y = BoundingBox.Bottom - 1;
                    result = GlobalShare.World.Raycast(position, aheadPosition, ref tilePoint, position.X, true, true, false, false, TileType.Normal);
                }

                return result;
            }
        }

        /// <summary>
        /// Get which direction the player is.
        /// </summary>
        protected Direction TargetEnemyDirection
        {
            get
            {
                if (TargetPosition.X >= PositionF.X)
                {
                    return Direction.Right;
                }
                return Direction.Left;
            }
        }

        /// <summary>
        /// Check if the player is alive and any attack on cooldown
        /// </summary>
        protected virtual bool CanAttackNew
        {
            get
            {
                return GlobalShare.LocalPlayer.IsAlive && AttackCooldown <= 0;
            }
        }

        /// <summary>
        /// CanAttack but with a 0.3 second timeout if the enemy is not in strike zone.
        /// </summary>
        protected virtual bool CanAttack
        {
            get
            {
                // StrikeZoneTimeout keeps an attack allowed for 0.3 s after the target leaves
                // range. Update refreshes it every frame the target is in range.
                return GlobalShare.LocalPlayer.IsAlive && AttackCooldown <= 0 && (StrikeZoneTimeout > 0 || IsTargetInStrikeZone);
            }
        }

        /// <summary>
        /// Returns whether player's block with shield can block the attack
        /// </summary>
        protected virtual bool CanBeBlocked
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Check that the player is within the enemy's attack range.
        /// </summary>
        protected virtual bool IsTargetInStrikeZone
        {
            get
            {
                int distancetoplayer = DistanceToTargetEnemy;

                if (distancetoplayer <= AttackRange)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Checked before the alli takes a hit.
        /// </summary>
        protected virtual bool PreHitCheck
        {
            get
            {
                return !IgnoreCollisions;
            }
        }

        /// <summary>
        /// Find the valid spawn location for the alli.
        /// </summary>
        /// <param name="x">X position to start searching.</param>
        /// <param name="startY">Y position to start searching.</param>
        /// <param name="maxY">The maximum Y position to search before returning null.</param>
        /// <returns>A spawn point or null if none are found.</returns>
        public Vector2? GetSpawnForX(RoomInstance room, int x, int startY, int maxY)
        {
            Vector2? position = null;

            // The scan stops two rows above the bottom of the collision map, so reading y + 1
            // below always stays in range. It also stops at maxY, and maxY is included.
            for (int y = startY; y < room.Template.CollisionMapHeight - 2 && y <= maxY; y++)
            {
                if (room.Template.CollisionTileMap[x, y].CollisionShape == TileShape.None &&
                    room.Template.CollisionTileMap[x, y].CollisionType == TileType.Normal && (
                    (room.Template.CollisionTileMap[x, y + 1].CollisionShape == TileShape.Solid ||
                    room.Template.CollisionTileMap[x, y + 1].CollisionShape == TileShape.Oneway) &&
                    (room.Template.CollisionTileMap[x, y + 1].CollisionType == TileType.Normal ||
                    room.Template.CollisionTileMap[x, y + 1].CollisionType == TileType.Ladder)))
                {
                    // The returned Y is the top of the floor tile, (y + 1) * TileSize, not the
                    // empty cell itself. With 16-pixel tiles and y = 9, it returns 160.
                    position = new Vector2(x * GameSettings.TileSize, (y + 1) * GameSettings.TileSize);
                    break;
                }
            }
            return position;
        }

        /// <summary>
        /// Find the spawn position for the alli to calculate if the alli is allowed to spawn in a specifc area
        /// </summary>
        /// <param name="enemies">The list of all alli's in the level.</param>
        /// <param name="room">The current level the alli is in.</param>
        /// <param name="data">The Enemy Spawn Data.</param>
        /// <param name="spawnZone">The zone to spawn this enemy.</param>
        /// <param name="ignoreRadius">Whether overlapping spawn radii are allowed.</param>
        /// <returns>The spawn data, empty if no position was found.</returns>
        public virtual SpawnData FindSpawnPosition(List<EnemyInfo> enemies, RoomInstance room, EnemySpawnData data, Rectangle spawnZone, bool ignoreRadius)
        {
            Vector2? position = null;

            for (int x = spawnZone.X; x <= spawnZone.Right; x++)
            {
                // Each column of the spawn zone is scanned top to bottom, and the first column
                // with a free spot wins. So spawns favour the left edge of the zone, and the first
                // free spot in a column is used.
                position = GetSpawnForX(room, x, spawnZone.Y, spawnZone.Bottom);

                if (position != null)
                {
                    // this allows random spawns of spawn data of the same types not to overlap
                    if (!ignoreRadius)
                    {
                        for (int j = 0; j < enemies.Count; j++)
                        {
                            // A candidate is thrown out if its spawn radius overlaps any existing
                            // spawn's radius. Both radii are scaled by the room's difficulty
                            // modifier.
                            if (Utility.CircleIntersect(position.Value, data.SpawnRadiusMod(room.DifficultyModifier), enemies[j].SpawnPosition, Database.GetEnemyData(enemies[j].EnemyType).SpawnRadiusMod(room.DifficultyModifier)))
                            {
                                position = null;
                                break;
                            }
                        }
                    }

                    // The overlap check may have cleared the position. In that case the search
                    // goes on to the next column rather than stopping.
                    if (position != null)
                    {
                        break;
                    }
                }
            }

            if (position == null)
            {
                // A default SpawnData means no valid spawn point was found in the zone.
                return new SpawnData();
            }

            SpawnData spawn = new SpawnData(position.Value);
            spawn.CanMove = true;

            return spawn;
        }

        /// <summary>
        /// Used to determine whether the alli has been hit by a player.
        /// </summary>
        /// <param name="info">The damage being thrown at the enemy.</param>
        /// <returns>The damage result from being hit, if the alli was hit.</returns>
        public virtual bool Hit(DamageInfo info)
        {
            if (IgnoreCollisions || !PreHitCheck)
            {
                return false;
            }

            int mat = CalculateHitDamage(info);
            // HP is clamped at zero, so damage larger than the remaining health never makes it
            // negative.
            HP = HP - mat < 0 ? 0 : HP - mat;

            // kill
            if (HP <= 0)
            {
                // With KillOverride set, the alli sits at zero HP without entering the Dead state.
                // It also isn't stunned, because stunning only happens in the else branch.
                if (!KillOverride)
                {
                    Kill(info);
                }
            }
            else
            {
                Stun();
            }

            // Add the damage number
            GlobalShare.World.MessageDisplay.AddDamageMessage(mat, info.Hitpoint + new Vector2(2, -14), info.DmgType, false);
            // This restarts the hit flash. FlashEffectStart reads HitTime against HitTimeMax to
            // choose its colour.
            HitTime = HitTimeMax;

            if (!DisableBlood)
            {
                // proper blood velocity momentum
                float dir = (TargetPosition.X < Position.X) ? -.5f : -2.6f;

                // start explode from damage point
                Graphics.ColorParam param = new Graphics.ColorParam
                {
                    Index = 0,
                    StartColor = (info.DmgType == DamageType.Poison) ? Color.LimeGreen : BloodColor1,
                };

                GlobalShare.World.ParticleManager.Engine.IntializeParticleGroup("blood", info.Hitpoint, dir, param);
            }

            PostHitFX();
            
            return true;
        }

        public virtual HitResult HitTest(Rectangle r, bool includeAttackHitboxes)
        {
            if (IgnoreCollisions || State == EnemyState.Dead)
            {
                return default(HitResult);
            }

            return this.CheckAnimationCollision(CurrentAnimation, IsGroundEnemy ? GroundPosition : Position, r, includeAttackHitboxes);
        }

        /// <summary>
        /// Plays a specific animation.
        /// </summary>
        /// <param name="animation">The animation to play.</param>
        public virtual void PlayAnimation(Graphics.Animation2D animation, Action callback = null, bool reverse = false)
        {
            CurrentAnimation = animation;
            CurrentAnimation.Play(reverse, callback);
        }

        /// <summary>
        /// Routine code that finds the position from which the body should be hit from by the ray.
        /// </summary>
        /// <param name="bodyPoly">The body's polygon used to test for collisions with the rectangle.</param>
        /// <param name="hitPosition">The overlap rect.</param>
        /// <returns>Returns true if the body intersects the passed rect and calculates the point of intersection, otherwise, false.</returns>
        internal bool IsPolyTouchingPlayer(Polygon bodyPoly, ref Vector2 hitPosition)
        {
            bodyPoly.IsColliding = false;
            Polygon targetPoly = GlobalShare.LocalPlayer.HitPoly;
            Collisions.PolygonCollisionResult pcr = Collisions.PolygonCollision(bodyPoly, targetPoly);
            if (pcr.WillIntersect == true)
            {
                bodyPoly.IsColliding = true;
                // The hit point is the target position pushed back by the minimum translation
                // vector, which gives an estimate of the contact point.
                hitPosition = TargetPosition - (pcr.MinimumTranslationVector);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Routine code that finds the position from which the body should be hit from by the ray.
        /// </summary>
        /// <param name="bodyPoly">The body's polygon used to test for collisions with the rectangle.</param>
        /// <param name="r">The rectangle used for testing collisions with this object.</param>
        /// <returns>Returns the amount of overlap of the intersection.</returns>
        internal HitResult IsPolyTouchingRect(Polygon bodyPoly, Rectangle r)
        {
            bodyPoly.IsColliding = false;
            HitResult result = default(HitResult);
            Collisions.PolygonCollisionResult pcr = Collisions.PolygonCollision(bodyPoly, r);
            if (pcr.WillIntersect)
            {
                bodyPoly.IsColliding = true;
                // The overlap is a 1x1 rectangle at the estimated contact point, not the true
                // intersection area.
                Vector2 hitPos = r.Center.ToVector2() - pcr.MinimumTranslationVector;
                result.IsHit = true;
                result.Overlap = new Rectangle((int)hitPos.X, (int)hitPos.Y, 1, 1);
            }
            return result;
        }

        /// <summary>
        /// When attacking and using a shield on the attack, will check for hitting other alli's with the attack.
        /// </summary>
        /// <returns>Whether another alli was hit.</returns>
        protected virtual bool CheckForEnemyHits()
        {
            return false;
        }

        /// <summary>
        /// What happens when the alli goes into a state.
        /// </summary>
        protected virtual void EnterState()
        {
            switch (State)
            {
                case EnemyState.Dead:
                    if (DeathAnimation != null)
                    {
                        PlayAnimation(DeathAnimation);
                    }
                    break;
            }
        }

        /// <summary>
        /// What happens when the alli exits a state.
        /// </summary>
        protected virtual void ExitState()
        {
            // Leaving any attack state starts the cooldown. Entering one does not.
            if (State == EnemyState.Attack || State == EnemyState.Attack2 || State == EnemyState.Attack3)
            {
                AttackCooldown = AttackCooldownMax;
            }
        }

        /// <summary>
        /// Calculates weapon criticals.
        /// </summary>
        /// <param name="damage">The current attack the alli is receiving.</param>
        /// <returns>A new attack with critical.</returns>
        protected int CalculateHitDamage(DamageInfo damage)
        {
            int mat = damage.MAT;
            // armor is fixed at 1, so this multiply leaves the damage as it is.
            float armor = 1.0f;

            mat = (int)(mat * armor);

            if (damage.Sender is Player || damage.Sender is Projectile)
            {
                // critical
                int critalchance = 157;

                if (GlobalShare.LocalPlayer.GetChance(critalchance))
                {
                    // A critical adds a random bonus of a quarter up to all of the base damage.
                    mat += Utility.RandomBetween(mat / 4, mat);
                    GlobalShare.World.AnimatedEffectManager.Add(Graphics.AnimatedEffectType.CriticalHit, new Vector2(damage.Hitpoint.X, (damage.Hitpoint.Y - 28)));
                }
            }

            return mat;
        }

        /// <summary>
        /// What to do when the player is hit.
        /// </summary>
        /// <param name="box">The hitbox that hit the player.</param>
        /// <param name="collisionPoint">The point that the hitbox collided at.</param>
        /// <returns>If the player was hit.</returns>
        protected virtual bool HitPlayer(HitboxStats box, Point collisionPoint)
        {
            if (!GlobalShare.LocalPlayer.IsAlive)
            {
                return false;
            }

            int dmg = (int)(box.MAT * Scaling);
            // Damage is scaled by the same Scaling that was applied to HP in Initialize.
            bool wasHit = GlobalShare.LocalPlayer.Hit(this, box.DamageType, dmg, collisionPoint, true, CanBeBlocked, false).WasHit;

            if (wasHit)
            {
                SoundHelper.PlayPositional(HitPlayerSound, Position);
                
                // small spikes/mold mine does not do this.
                if (DieOnTouch)
                {
                    Kill(DamageInfo.Empty);
                }
            }

            return wasHit;
        }

        /// <summary>
        /// Check to se if the alli is at the edge of a block in a certain direction.
        /// </summary>
        /// <param name="facing">The direction that the entity is facing.</param>
        /// <returns>Returns true if there is an edge the entity is standing on.</returns>
        protected bool IsBlockFalloff(Direction facing)
        {
            int cellX;
            int cellY = (int)((Position.Y + HalfHeight) / GameSettings.TileSize) + 1;

            if (facing == Direction.Left)
            {
                cellX = BoundingBox.Left / GameSettings.TileSize;
            }
            else
            {
                cellX = BoundingBox.Right / GameSettings.TileSize;
            }

            // Guard for Y collision
            if (cellY == GlobalShare.World.CurrentRoom.Template.CollisionTileMap.GetUpperBound(1))
            {
                return false;
            }

            // Guards from InvalidArgumentException (Should not occur)
            if (cellY < 0 || cellY >= GlobalShare.World.CurrentRoom.Template.CollisionTileMap.GetUpperBound(1) ||
                cellX < 0 || cellX >= GlobalShare.World.CurrentRoom.Template.CollisionTileMap.GetUpperBound(0))
            {
                return true;
            }

            // Check opposite to where enemy is facing exists a closed off tile (Order of checks optimized for performance)
            if (facing == Direction.Right && cellX > 0 && GlobalShare.World.CurrentRoom.Template.CollisionTileMap[cellX - 1, cellY].CollisionShape != TileShape.Solid &&
                GlobalShare.World.CurrentRoom.Template.CollisionTileMap[cellX - 1, cellY].CollisionShape != TileShape.Oneway)
            {
                return false;
            }

            if (facing == Direction.Left && cellX < GlobalShare.World.CurrentRoom.Template.Width - 1 && GlobalShare.World.CurrentRoom.Template.CollisionTileMap[cellX + 1, cellY].CollisionShape != TileShape.Solid &&
                GlobalShare.World.CurrentRoom.Template.CollisionTileMap[cellX + 1, cellY].CollisionShape != TileShape.Oneway)
            {
                return false;
            }

            // A falloff means the cell under the leading edge is empty, or is a tile type that
            // cannot be stood on.
            return GlobalShare.World.CurrentRoom.Template.CollisionTileMap[cellX, cellY].CollisionShape == TileShape.None ||
                (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[cellX, cellY].CollisionType != TileType.Normal &&
                GlobalShare.World.CurrentRoom.Template.CollisionTileMap[cellX, cellY].CollisionType != TileType.Ladder);
        }

        /// <summary>
        /// Death Sound of enemy
        /// </summary>
        protected virtual SoundDescription DeathSound
        {
            get { return SoundDescription.Empty; }
        }

        /// <summary>
        /// Hit player sound.
        /// </summary>
        protected virtual SoundDescription HitPlayerSound
        {
            get { return SoundDescription.Empty; }
        }

        /// <summary>
        /// Called when the enemy has been killed.
        /// </summary>
        protected void DeathFXAndXP(DamageInfo info)
        {
            if (!DeathFlamesDisabled && DeathAnimation == null)
            {
                PlayDeathFlames();
            }
            SoundHelper.PlayPositional(SoundNames.DIE, Position, 0.6f, 0.1f, 400f);
            SoundHelper.PlayPositional(DeathSound, Position);
        }

        /// <summary>
        /// Plays deaths animations and particles
        /// </summary>
        public void PlayDeathFlames()
        {
            Rectangle dfxr = DeathFxRectangle;
            
            if (Facing == Direction.Right)
            {
                // This mirrors the rectangle around the alli's origin. For X = -10 and Width = 8,
                // tmp = 10, and X becomes -10 + (10 + 2) + 1 = 3.
                var tmp = -dfxr.X;
                
                // mirror the effect rectangle around the alli's position
                dfxr.X += (tmp + (tmp - dfxr.Width)) + 1;
            }

            // Only the centre comes from the mirrored rectangle. The size comes from the
            // unmirrored field, which has the same width and height.
            GlobalShare.World.AnimatedEffectManager.AddDeathEffect("fx_enemydeath_flame", Position.Add(new Vector2(dfxr.Center.X, dfxr.Center.Y)), DeathFXFlameCount, DeathFxRectangle.Width, DeathFxRectangle.Height, true);
        }

        /// <summary>
        /// If there is an item to drop for this enemy.
        /// </summary>
        /// <param name="info">Damage info which last hit the enemy.</param>
        private void DropItem(DamageInfo info)
        {
            bool dropped = false;
            EnemySpawnData data = Database.GetEnemyData(this.GetType());

            // The rare drop is tried first. The uncommon drop is only tried when the rare one
            // failed, and coins only when neither dropped.
            if (data.RareDropRate > 0)
            {
                dropped = TryDrop(info, data, true);
            }

            if (!dropped && data.UncommonDropRate > 0)
            {
                dropped = TryDrop(info, data, false);
            }

            if (!dropped) // drop coin
            {
                bool fortuneGem = GlobalShare.LocalPlayer.StatusEffects.Contains(StatusEffectType.Fortune);

                // With the Fortune effect a coin always drops. Otherwise the chance is one in
                // fifteen.
                float dropChance = fortuneGem ? 1f : 1 / 15f;

                if (info.Weapon != null)
                {
                    // && binds tighter than ||. So the gildian sword always sets 0.5, while the
                    // gilded hammer only does so without Fortune, where it would lower the certain
                    // drop.
                    if (info.Weapon.ID == "sword_gildian" || info.Weapon.ID == "twohanded_gildedhammer" && !fortuneGem)
                    {
                        dropChance = 0.5f;
                    }
                }

                if (Utility.RandomFloat() <= dropChance)
                {
                    // drop a moneybag
                    Vector2 dir = new Vector2(Bounds.X + Bounds.Width / 2 < TargetPosition.X ? Utility.RandomBetween(-1, -.3f) : Utility.RandomBetween(.3f, 1), Utility.RandomBetween(-1, .3f));
                
                    // drop a marbled moneybag
                    string prefix = "moneybag_5";

                    int marbleChance = fortuneGem ? 4 : 10;
                    int goldenChance = fortuneGem ? 2 : 5;
                
                    // The 25 bag is checked before the 10 bag. So the 10 bag only drops when the
                    // 25 roll has already failed.
                    if (Utility.RandomBetween(0, marbleChance) == 0)
                    {
                        prefix = "moneybag_25";
                    }
                    else if (Utility.RandomBetween(0, goldenChance) == 0)
                    {
                        prefix = "moneybag_10";
                    }

                    GlobalShare.World.Pickups.Drop(prefix, Position, dir);
                }
                else
                {
                    int chance = 16;

                    if (GlobalShare.LocalPlayer.HasACC("accessory_rupertsring"))
                    {
                        chance = 7;
                    }

                    // When no coin drops, a magic particle is always spawned. The second argument
                    // is true on a one-in-(chance + 1) roll if RandomBetween includes its upper
                    // bound, and owning the ring makes that roll more likely.
                    GlobalShare.World.ParticleManager.AddMagicParticle(Position, Utility.RandomBetween(0, chance) == 0);                   
                }
            }
        }

        /// <summary>
        /// Whether an item has been dropped or not.
        /// </summary>
        /// <param name="info">Damage info which last hit the enemy.</param>
        /// <param name="data">EnemySpawnData to drop from.</param>
        /// <param name="rare">Whether it is this item is to be rarely dropped, otherwise it is uncommon.</param>
        /// <returns>Whether an item has been dropped or not.</returns>
        private bool TryDrop(DamageInfo info, EnemySpawnData data, bool rare)
        {
            bool dropped = false;
            float maxDropAdjust = 2.2f;
            float minDropAdjust = .06f;
            float dropRate = 0;

            // Each point of LCK adds a shrinking bonus. The step starts at 2.2 and drops by 0.06
            // each time until it falls to 0.5 or below. With LCK 3 the bonus is 2.2 + 2.14 + 2.08
            // = 6.42.
            for (int i = 0; i < GlobalShare.LocalPlayer.LCK; i++)
            {
                dropRate += maxDropAdjust;

                if (maxDropAdjust > .5f)
                {
                    maxDropAdjust -= minDropAdjust;
                }
            }

            var num = rare ? data.RareDropRate : data.UncommonDropRate;

            // The data stores drop rates 1 to 8 as tiers, and each tier maps to a base "one in
            // num" roll, larger for rare drops. Any other value is used as the roll size
            // unchanged.
            switch (num)
            {
                case 1:
                    num = rare ? 60 : 30;
                    break;
                case 2:
                    num = rare ? 120 : 60;
                    break;
                case 3:
                    num = rare ? 160 : 90;
                    break;
                case 4:
                    num = rare ? 200 : 120;
                    break;
                case 5:
                    num = rare ? 350 : 160;
                    break;
                case 6:
                    num = rare ? 500 : 200;
                    break;
                case 7:
                    num = rare ? 750 : 250;
                    break;
                case 8:
                    num = rare ? 1000 : 400;
                    break;
            }

            if (info.Weapon != null)
            {
                if (!rare && info.Weapon.ID == "twohanded_gildedhammer" && data.UncommonDrop.StartsWith("gem_"))
                {
                    float part = Utility.RandomBetween(.3f, .5f);
                    float remainder = 1f - part;

                    // These weapons shrink num by a random 30 to 50 percent, which makes the drop
                    // more likely. The gilded hammer only does this for uncommon gem drops.
                    num = (int)((float)num * remainder);
                }
                else if (info.Weapon.ID == "knife_emerald")
                {
                    float part = Utility.RandomBetween(.3f, .5f);
                    float remainder = 1f - part;

                    num = (int)((float)num * remainder);
                }
            }

            // Luck removes a percentage of num. For example, tier 1 rare gives num 60; a 6.42
            // bonus removes (int)(0.0642 * 60) = 3, so the roll becomes RandomBetween(0, 570) <=
            // 10.
            int area = (int)(dropRate / 100f * num);
            int dropArea = 10;
            int dropChance = (num - area) * dropArea;

            // The roll passes when it lands in the lowest dropArea slice of (num - area) *
            // dropArea. That is about one chance in (num - area).
            if (Utility.RandomBetween(0, dropChance) <= dropArea)
            {
                dropped = true;
                GlobalShare.World.Pickups.Drop(Database.GetItem(rare ? data.RareDrop : data.UncommonDrop, true), Position, new Vector2(Position.X < TargetPosition.X ? Utility.RandomBetween(-.8f, -.3f) : Utility.RandomBetween(.3f, .8f), -3));
                // The drop is recorded per enemy type and per rarity in the world save state.
                GlobalShare.WorldSaveState.SetItemDropped(GetType(), rare);
            }

            return dropped;
        }

        /// <summary>
        /// What happens when the enemy is killed.
        /// </summary>
        public virtual void Kill(DamageInfo info)
        {
            HP = 0;
            ChangeState(EnemyState.Dead);
            DeathFXAndXP(info);
        }

        /// <summary>
        /// Loads the animations for the alli.
        /// </summary>
        protected virtual void LoadAnimations()
        {
        }

        /// <summary>
        /// When this enemy takes damage.
        /// </summary>
        protected virtual void PostHitFX()
        {
            SoundHelper.PlayPositional(SoundNames.HIT, Position, 0.4f, -0.2f, 400f);
        }

        /// <summary>
        /// Determine what the player is wearing to modify the damage.
        /// </summary>
        /// <param name="res">Type of resistance number.</param>
        /// <returns>Multiplier for the enemy's damage based on resistance.</returns>
        protected float ResistanceMultiplier(Resistance res)
        {
            switch (res)
            {
                case Resistance.Normal:
                    return 1.0f;

                case Resistance.Weak:
                    return 1.5f;

                case Resistance.VeryWeak:
                    return 2.0f;

                case Resistance.Strong:
                    return 0.5f;

                case Resistance.Immune:
                    return 0.0f;

                default:
                    throw new ArgumentOutOfRangeException("res");
            }
        }

        /// <summary>
        /// Gets the desired velocity of the alli.
        /// </summary>
        /// <returns>How fast the alli is trying to move.</returns>
        internal Vector2 GetSteering()
        {
            Vector2 velocity = Vector2.Zero;
            Vector2 patrolPosition = new Vector2((Facing == Direction.Right) ? SpawnPosition.X + PatrolDistance : SpawnPosition.X - PatrolDistance, Position.Y);

            if (Facing == Direction.Right)
            {
                // A PatrolDistance of zero or less means there is no patrol limit. The alli then
                // turns only at walls, map edges or ledges.
                if ((PatrolDistance > 0 && Position.X >= patrolPosition.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                {
                    // A frame that turns the alli returns zero velocity, so it stops for one frame
                    // before moving the other way.
                    Facing = Direction.Left;
                }
                else
                {
                    velocity.X = 1f;
                }
            }
            else
            {
                if ((PatrolDistance > 0 && Position.X <= patrolPosition.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                {
                    Facing = Direction.Right;
                }
                else
                {
                    velocity.X = -1f;
                }
            }
            return velocity;
        }

        /// <summary>
        /// Finds the nearest enemy and makes it the alli's target.
        /// </summary>
        private void FindTarget()
        {
            if (_findTargetFunc == null)
            {
                // The lambda is cached so that a new delegate is not allocated on each search.
                _findTargetFunc = enemy =>
                {
                    // max is read again from the current Target on each call, so the smallest
                    // distance carries over between enemies through Target, not through this
                    // local. Before the first match Target is null, and the distance is measured
                    // to the (1000, 1000) fallback, so enemies farther than that point are never
                    // chosen.
                    var max = Vector2.Distance(TargetPosition, PositionF);
                    var test = Vector2.Distance(enemy.PositionF, PositionF);

                    if (test < max)
                    {
                        max = test;
                        Target = enemy;
                    }
                    // Returning true lets the enumeration visit every enemy.
                    return true;
                };
            }

            // Target is cleared before the scan, so if no enemy beats the fallback distance the
            // alli ends up with no target.
            Target = null;

            GlobalShare.World.SpawnManager.EnumerateEnemies(_findTargetFunc);
        }

        /// <summary>
        /// Update the alli.
        /// </summary>
        /// <param name="elapsed">Number of seconds that have passed since last frame.</param>
        /// <returns>True if the enemy should remain in the level and update.</returns>
        public virtual bool Update(float elapsed)
        {
            // The previous velocity is kept before the reset. The gravity step builds on
            // LastVelocity.Y, and IsOnEdgeOfMapVelocity reads it.
            LastVelocity = Velocity;
            Velocity = Vector2.Zero;

            // Handle alli hit color blinking effect.
            if (HitTime > 0)
            {
                HitTime -= elapsed;
            }

            // Handle attack timers and cooldowns.
            if (AttackCooldown > 0)
            {
                AttackCooldown -= elapsed;
            }

            // Handle alert timers
            if (AlertTime > 0)
            {
                AlertTime -= elapsed;
            }

            // Handle strike zone timers
            if (StrikeZoneTimeout > 0)
            {
                StrikeZoneTimeout -= elapsed;
            }

            // Handle side change timers
            if (SideChangeDelay > 0)
            {
                SideChangeDelay -= elapsed;
            }

            // Handle frozen timers
            if (FrozenTime > 0)
            {
                FrozenTime -= elapsed;
            }

            // Handle the time to search for a new target
            if (_elapsedTargetTime > 0)
            {
                _elapsedTargetTime -= elapsed;
            }

            // Update if the alli is stunned.
            if (StunTime > 0 && HP > 0)
            {
                StunTime -= elapsed;
                return true;
            }

            // periodically check for nearby player
            if (_elapsedTargetTime <= 0)
            {
                FindTarget();
                // After a search, the next one waits a second. Between searches Target may point
                // at an enemy that has since moved or died.
                _elapsedTargetTime = 1; // Check every second for a new player.
            }

            if (IsTargetInStrikeZone)
            {
                StrikeZoneTimeout = 0.3f;
            }

            // .3s cooldown, prevents switching dir if player jumps.
            Direction currentPlayerSide = (TargetPosition.X > Position.X) ? Direction.Right : Direction.Left;
            
            // The side-change delay restarts every frame the target swaps sides.
            if (currentPlayerSide != LastPlayerSide)
            {
                SideChangeDelay = 0.3f;
            }

            LastPlayerSide = currentPlayerSide;
            ElapsedStateTime += elapsed;

            bool isFrozen = IsFrozen;
            
            // don't do state stuff while frozen
            if (!isFrozen)
            {
                EnemyState newState = UpdateState(elapsed);
                   
                if (State != newState)
                {
                    ChangeState(newState);
                }
            }
         
            if (!IsOnGround)
            {
                // We still need to check IgnoreGravity when the Enemy is in the air, because there's a glitch,
                // if the enemy is in the air and the player enters the same room: 
                // the enemy will stay in the air after the player leaves if we don't check for "IgnoreGravity" here.
                if (!IgnoreGravity || isFrozen)
                {
                    float gravity = GameSettings.Gravity;
                    IsInWater = false;

                    // check for water
                    if (GlobalShare.World.GetTileType(new Vector2(Position.X, Position.Y - 4)) == TileType.Water)
                    {
                        IsInWater = true;
                        // Water is tested four pixels above the body centre. Gravity is cut to 15
                        // percent in water.
                        gravity *= 0.15f; // reduce gravity by a decimal percentage
                    }

                    Velocity.Y = LastVelocity.Y;

                    // Fall speed grows by 0.25 per frame, not per second, until it reaches the
                    // gravity value. Anything above that is clamped, for example when leaving
                    // water at higher speed.
                    if (Velocity.Y < gravity)
                    {
                        Velocity.Y += 0.25f;
                    }
                    else if (Velocity.Y > gravity)
                    {
                        Velocity.Y = gravity; // clamp to the gravity rate
                    }
                }
            }
            MoveBody(elapsed, IgnoreGravity);

            if (!isFrozen)
            {
                CurrentAnimation.Update(elapsed);
            }

            // Dead enemies should be removed after their death animation finishes.
            if (State == EnemyState.Dead)
            {
                if (DeathAnimation != null)
                {
                    if (DeathAnimation.IsFinished)
                    {
                        float deathFlamesTime = 0.25f;
                        DeathTimeout -= elapsed;

                        if (!DeathFlamesDisabled)
                        {
                            // Flames fire on the single frame DeathTimeout crosses 0.25 s. With
                            // the default 0.4 s timeout, that is 0.15 s after the death animation
                            // finishes.
                            if (DeathTimeout < deathFlamesTime && DeathTimeout + elapsed >= deathFlamesTime)
                            {
                                PlayDeathFlames();
                            }
                        }

                        if (DeathTimeout <= 0)
                        {
                            DoRemoval = true;
                        }
                    }
                }
                else
                {
                    // Without a death animation, removal is requested on the first dead frame
                    // unless something else handles removal.
                    if (!OverrideRemoval)
                        DoRemoval = true;
                }
            }

            // Enemy should neither be dying nor dead.
            else
            {
                CheckForEnemyHits();

                // Kill the enemy if it runs into spikes.
                if (!IgnoreGravity && GlobalShare.World.GetTileType(new Vector2(Position.X, Position.Y + HalfHeight)) == TileType.Spikes)
                {
                    // Spikes under the feet deal 100 damage per frame through the normal Hit path,
                    // so stun, flash and blood all apply.
                    Hit(new DamageInfo(this, 100, DamageType.Cut, Position));
                }
            }

            // Keep Enemys within the designated room's boundaries.
            if (!IgnoreGravity && !IgnoreWalls)
            {
                // X is kept 8 pixels inside the room bounds for allis that walk and collide with
                // walls.
                if (PositionF.X < GlobalShare.World.CurrentRoom.Template.Bounds.Left + 8)
                {
                    PositionF.X = GlobalShare.World.CurrentRoom.Template.Bounds.Left + 8;
                }
                else if (PositionF.X > GlobalShare.World.CurrentRoom.Template.Bounds.Right - 8)
                {
                    PositionF.X = GlobalShare.World.CurrentRoom.Template.Bounds.Right - 8;
                }
            }

            // don't erase enemies that might need to come back
            if (OverrideRemoval)
            {
                DoRemoval = false;
            }

            // A living alli is never removed. A dead one is kept until DoRemoval is set.
            return (HP > 0 || !DoRemoval);
        }

        protected virtual void StartDissolve()
        {
        }

        /// <summary>
        /// What to do when the enemy updates it's state.
        /// </summary>
        /// <param name="elapsed">Number of seconds that have passed since last frame.</param>
        /// <returns>The enemy's current state.</returns>
        protected virtual EnemyState UpdateState(float elapsed)
        {
            return State;
        }

#region Color Drawing Effects

        /// <summary>
        /// When hit, draw effect
        /// </summary>
        internal void FlashEffectStart(SpriteBatch spriteBatch)
        {
            if (HitTime > 0 && GlobalShare.ColorizeEffect != null)
            {
                Color normalBlood = BloodColor1;
                Color eclipse = new Color(50, 30, 50);
                Color bloodlust = new Color(180, 58, 70);

                // The flash steps through colours as HitTime runs down from 0.16. Above 0.12 it is
                // eclipse, above 0.09 it is bloodlust brightened 25 percent, above 0.04 it is
                // bloodlust, and eclipse again after that.
                if (HitTime > HitTimeMax * .75f)
                {
                    normalBlood = eclipse;
                }
                else if (HitTime > HitTimeMax * .5625f)
                {
                    normalBlood = new Color((int)MathHelper.Clamp (bloodlust.R * 1.25f, 0, 255), (int)MathHelper.Clamp(bloodlust.G * 1.25f, 0, 255), (int)MathHelper.Clamp (bloodlust.B * 1.25f, 0, 255));
                }
                else if (HitTime > HitTimeMax * .25f)
                {
                    normalBlood = bloodlust;
                }
                else
                {
                    normalBlood = eclipse;
                }
                
                GlobalShare.World.SetupColorizeShader(normalBlood, .15f, -.5f, 1f, true);

                // The batch has to be restarted so the colorize effect applies to this alli.
                // FlashEffectEnd must be called afterwards to restore the plain batch.
                spriteBatch.End(); // stop current spritebatch
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,SamplerState.PointClamp, null, null, GlobalShare.ColorizeEffect,
                    GlobalShare.CurrentMatrix);
            }
        }

        /// <summary>
        /// Pare to ColorEffectStart
        /// </summary>
        /// <param name="spriteBatch">spritebatch to use</param>
        internal void FlashEffectEnd(SpriteBatch spriteBatch)
        {
            // FlashEffectEnd only checks HitTime, not the shader. It must run in the same frame as
            // FlashEffectStart, before HitTime changes.
            if (HitTime > 0)
            {
                spriteBatch.End();
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null,
                    GlobalShare.CurrentMatrix);
            }
        }

#endregion

        /// <summary>
        /// The color to tint the alli animations when drawing.
        /// </summary>
        public virtual Color DrawColor
        {
            get
            {
                Color color = Color.White;

                if (IsFrozen)
                {
                    color = Color.CornflowerBlue;
                }

                // The dead tint is applied after the frozen tint, so a frozen dead alli draws
                // grey.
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

        /// <summary>
        /// Draw the alli.
        /// </summary>
        /// <param name="spriteBatch">The spritebatch to draw with.</param>
        public virtual void Draw(SpriteBatch spriteBatch)
        {
            // the entity is facing to the right if we need to flip the image
            bool flip = Facing == Direction.Right;

            if (IsGroundEnemy)
            {
                if (IsOnGround)
                    spriteBatch.Draw(Database.TextureAtlas["FX/fx_shadow"].Wrap.Texture,
                    new Vector2(Position.X, Position.Y + HalfHeight + 1), Database.TextureAtlas["FX/fx_shadow"].SrcRect, Color.White * 0.5f, 0f, new Vector2(7, 2), 1.0f, SpriteEffects.None, 0);
            }

            FlashEffectStart(spriteBatch);
            {
                CurrentAnimation.Draw(spriteBatch, GroundPosition, flip, Rotation, DrawColor * Opacity, Scale);
            }
            FlashEffectEnd(spriteBatch);
        }

        /// <summary>
        /// Draw Hitboxes for awareness of where attacks will hit and where the player can be hit
        /// </summary>
        protected virtual void DrawHitboxes(SpriteBatch spriteBatch)
        {
            // Only the bounding box is drawn, and only when the current frame has no hitboxes.
            if (CurrentAnimation.Info != null && CurrentAnimation.Info.Hitboxes.ContainsKey(CurrentAnimation.CurrentFrame))
            {
                return;
            }
            spriteBatch.Draw(GlobalShare.WhitePixel, BoundingBox, null, Color.Blue * 0.3f, Rotation, Vector2.Zero, SpriteEffects.None, 1.0f);
        }

        /// <summary>
        /// Draw debug information for alli
        /// </summary>
        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            DrawHitboxes(spriteBatch);
            spriteBatch.DrawPosition(SpawnPosition, Color.Yellow);

            //Pixel at their "feet"
            spriteBatch.Draw(GlobalShare.WhitePixel, GroundPosition, Color.Yellow);
            spriteBatch.Draw(Database.TextureAtlas["misc/circle"].Wrap.Texture, new Rectangle((int)Position.X - SightDistance, (int)Position.Y - SightDistance, SightDistance * 2, SightDistance * 2), Database.TextureAtlas["misc/circle"].SrcRect, Color.White * 0.1f);            
            spriteBatch.Draw(Database.TextureAtlas["misc/circle"].Wrap.Texture, new Rectangle((int)Position.X - AttackRange, (int)Position.Y - AttackRange, AttackRange * 2, AttackRange * 2), Database.TextureAtlas["misc/circle"].SrcRect, Color.Red * 0.1f);
            //Draw Spawn Spot
            spriteBatch.Draw(Database.TextureAtlas["misc/circle"].Wrap.Texture, new Rectangle((int)Position.X - Info.SpawnRadius, (int)Position.Y - Info.SpawnRadius, Info.SpawnRadius * 2, Info.SpawnRadius * 2), Database.TextureAtlas["misc/circle"].SrcRect, Color.Yellow * 0.1f);            
        }
    }
}
