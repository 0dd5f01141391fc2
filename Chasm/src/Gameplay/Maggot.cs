/*
 * Enemy that crawls around the edges of solid tiles, tracking which side of its body touches the
 * surface (_feetFacing) and which way it travels along it (_movingDirection). FindSpawnPosition
 * probes the spawn zone for a floor, ceiling or wall and picks a random open tile along it.
 * Initialize then resets the reused instance and takes its feet side from the spawn info. During
 * Patrol, UpdateState tests single pixels ahead of and beneath the body on each update, reversing
 * at tiles it cannot walk and turning around inner and outer corners, while Rotation turns toward
 * the angle of the feet side. Attack drops the walker under gravity until it lands, after which it
 * returns to Patrol.
 */
using Chasm.Graphics;
using System;
using System.Collections.Generic;
using Chasm.Gameplay;
using welsalor.common;
using welsalor.common.Debug;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    [Category("Catacombs")]
    public class Maggot : Enemy
    {
        /// <summary>
        /// Half sizes of the body, which InitializeBody doubles to 10 wide by 4 high.
        /// </summary>
        private const int RealHalfHeight = 2;
        private const int RealHalfWidth = 5;
        /// <summary>
        /// Speed added to Velocity on each patrol update: normally _generatedSpeed, or 1.5 times
        /// Speed while _attackSpeedTimer is positive.
        /// </summary>
        private float _currentSpeed;

        //test points
        private Vector2 _faceCollisionTest,_feetCollisionTest, feet2;
        /// <summary>
        /// Per-instance speed drawn in Initialize as Speed plus a random amount between -0.1 and
        /// 0.1.
        /// </summary>
        private float _generatedSpeed;

        /// <summary>
        /// Side of the body that touches the surface. It selects the probe offsets, the target
        /// rotation, the sprite facing and whether a shadow is drawn.
        /// </summary>
        private FeetPosition _feetFacing;
        /// <summary>
        /// None means the walker has not settled yet; the Patrol branch of UpdateState then
        /// searches vertically for a floor or ceiling before it moves.
        /// </summary>
        public MovingDirection _movingDirection;
        /// <summary>
        /// While _elapsedTime is below this value, UpdateState only accumulates time and returns
        /// the current state; Initialize sets it to 0.
        /// </summary>
        private float WaitTime;
        /// <summary>
        /// Copied from EnemyInfo.SpawnPosition in Initialize and marked by DrawDebug.
        /// </summary>
        private Vector2 spawnPoint;
        /// <summary>
        /// Holds the feet side the walker had before its most recent corner turn.
        /// </summary>
        private FeetPosition lastFootPosition;
        /// <summary>
        /// Angle that Rotation snaps to, or turns toward while doTransition is set; GetRotation
        /// derives it from the feet side.
        /// </summary>
        private float _targetRotation;

        // positioning
        private Rectangle _sightBox = new Rectangle(-5, 10, 10, 100);

        /// <summary>
        /// In the corner logic, Left and Right pair with Top or Bottom feet, and Up and Down pair
        /// with Left or Right feet.
        /// </summary>
        public enum MovingDirection
        {
            None,
            Left,
            Right,
            Up,
            Down
        }

        /// <summary>
        /// Filled in by LoadAnimations, which subclasses override to use a different walk
        /// animation; Initialize plays it.
        /// </summary>
        protected Animation2D PatrolAnimation;
        /// <summary>
        /// Number of pixels GroundPosition shifts the shadow point away from Position; Initialize
        /// resets it to 1.
        /// </summary>
        internal int GroundOffset = 1;
        /// <summary>
        /// When true, Draw also shows the shadow while the feet face Top; Initialize resets it to
        /// true.
        /// </summary>
        internal bool ShowShadowCeiling = true;
        /// <summary>
        /// Set to 2 on each Attack update, then reduced by elapsed during Patrol, which moves
        /// faster while it stays positive.
        /// </summary>
        private float _attackSpeedTimer;
        /// <summary>
        /// Time accumulated toward WaitTime; it is cleared once the wait has passed.
        /// </summary>
        private float _elapsedTime;


        public Maggot()
        {
            InitializeBody(RealHalfWidth*2, RealHalfHeight*2);
            DefaultState = EnemyState.Patrol;
        }

        /// <summary>
        /// Shifts Position by GroundOffset along the axis of the feet side. For example, Position
        /// (100, 50) with feet Bottom and GroundOffset 1 gives (100, 49).
        /// </summary>
        public override Vector2 GroundPosition
        {
            get
            {
                switch (_feetFacing)
                {
                    case FeetPosition.Right:
                        return new Vector2(Position.X - GroundOffset, Position.Y);
                    case FeetPosition.Left:
                        return new Vector2(Position.X + GroundOffset, Position.Y);
                    case FeetPosition.Top:
                        return new Vector2(Position.X, Position.Y + GroundOffset);
                    case FeetPosition.Bottom:
                        return new Vector2(Position.X, Position.Y - GroundOffset);
                    default:
                        //error; should never get here.
                        return Position;
                }
            }
        }

        protected override void LoadAnimations()
        {
            // The base loads first, so the assignment below replaces any PatrolAnimation it may
            // have set.
            base.LoadAnimations();
            PatrolAnimation = Database.GetAnimationPooled("catawalker_walk", false);
        }

        // Will all be re-used instances at this point.
        public override void Initialize(EnemyInfo info)
        {
            // Initialize clears the per-life state (corner direction, wait timer, rotation,
            // transition flag), so nothing left from the object's previous use carries into the
            // new spawn.
            _faceCollisionTest = new Vector2();
            _feetFacing = FeetPosition.Bottom;
            _movingDirection = MovingDirection.None;
            _feetCollisionTest = Vector2.Zero;
            WaitTime = 0f;

            GroundOffset = 1;
            ShowShadowCeiling = true;

            Rotation = 0f;
            doTransition = false;

            // Uses the Maggot constants, 10 by 4, whatever size a constructor set.
            InitializeBody(RealHalfWidth*2, RealHalfHeight*2);
            IgnoreWalls = true;
            IgnoreGravity = true;

            IsGroundEnemy = false;
            // For example, Speed 1.0 gives a value of about 0.9 to 1.1.
            _generatedSpeed = Speed + Utility.RandomBetween(-0.1f, 0.1f);
            _currentSpeed = _generatedSpeed;
            // The base runs before info.Facing is read below, and the feet side taken from it
            // replaces the Bottom default set above.
            base.Initialize(info);
            PlayAnimation(PatrolAnimation, null, false);
            _feetFacing = info.Facing.ToFeetPosition();
            lastFootPosition = _feetFacing;

            // Only randomly placed spawns get a direction here. Otherwise the direction stays
            // None, and the first Patrol update searches for a surface.
            if (info.RandomPlaced) _movingDirection = Utility.RandomBetween(0, 2) == 0 ? MovingDirection.Left : MovingDirection.Right;

            // Rotation starts at the target and doTransition is false, so the first update does
            // not animate a turn.
            _targetRotation = GetRotation(_feetFacing);
            Rotation = _targetRotation;
            spawnPoint = info.SpawnPosition;
        }

        public override SpawnData FindSpawnPosition(List<EnemyInfo> enemies, RoomInstance room, EnemySpawnData data, Rectangle spawnZone, bool ignoreRadius)
        {

            // spawnZone is measured in 16-pixel tiles. Each probe starts one pixel outside its
            // pixel rectangle: above the top-left corner, below the bottom-left corner, right of
            // the top-right corner and left of the top-left corner.
            var point0 = new Vector2((float)(spawnZone.Left * 16), (float)(spawnZone.Top * 16)) + new Vector2(0f, -1f);
            var point2 = new Vector2((float)(spawnZone.Left * 16), (float)(spawnZone.Bottom * 16)) + new Vector2(0f, 1f);
            var point3 = new Vector2((float)(spawnZone.Right * 16), (float)(spawnZone.Top * 16)) + new Vector2(1f, 0f);
            var point4 = new Vector2((float)(spawnZone.Left * 16), (float)(spawnZone.Top * 16)) + new Vector2(-1f, 0f);
            // The probes are tried in the order Down, Up, Left, Right, each with 2 passed to
            // FindCollision. The first hit sets _feetFacing to Bottom, Top, Left or Right; if none
            // hits, the method returns default SpawnData. _feetFacing here is scratch that
            // Initialize later sets again from info.Facing.
            var nullable = GlobalShare.World.FindCollision(room, point0, Direction.Down, 2, false, true, true);
            if (nullable != null)
            {
                _feetFacing = FeetPosition.Bottom;
            }
            else
            {
                nullable = GlobalShare.World.FindCollision(room, point2, Direction.Up, 2, false, true, true);
                if (nullable != null)
                {
                    _feetFacing = FeetPosition.Top;
                }
                else
                {
                    nullable = GlobalShare.World.FindCollision(room, point4, Direction.Left, 2, false, true, true);
                    if (nullable != null)
                    {
                        _feetFacing = FeetPosition.Left;
                    }
                    else
                    {
                        nullable = GlobalShare.World.FindCollision(room, point3, Direction.Right, 2, false, true, true);
                        if (nullable != null)
                        {
                            _feetFacing = FeetPosition.Right;
                        }
                        else
                        {
                            return default(SpawnData);
                        }
                    }
                }
            }

            // Truncating division turns the hit point into tile indices; for example, a hit at
            // (170, 95) gives tile (10, 5).
            var xSpawn = (int)(nullable.Value.X / 16f);
            var ySpawn = (int)(nullable.Value.Y / 16f);
            bool spawnBool = false;
            // At most 50 tries, and each try uses one whether or not its tile qualifies.
            int num = 50;
            var vector = Vector2.Zero;
            while (num > 0)
            {
                // Randomises the coordinate that runs along the surface, between the zone start
                // and its far edge minus one; the switch below pins the other coordinate to the
                // hit tile.
                if (_feetFacing == FeetPosition.Top || _feetFacing == FeetPosition.Bottom)
                {
                    xSpawn = spawnZone.X.RandomBetweenSeq(spawnZone.Right - 1);
                }
                if (_feetFacing == FeetPosition.Left || _feetFacing == FeetPosition.Right)
                {
                    ySpawn = spawnZone.Top.RandomBetweenSeq(spawnZone.Bottom - 1);
                }
                var value = Vector2.Zero;
                FeetPosition feetFacing = _feetFacing;
                switch (feetFacing)
                {
                    case FeetPosition.Top:
                        ySpawn = (int)(nullable.Value.Y / 16f);
                        // Nudges the point 8 pixels toward the zone centre, comparing tile units.
                        // For example, zone X 10 with width 6 has Center.X 13, so tile 14 shifts
                        // by -8 and tile 12 by +8.
                        if (xSpawn > spawnZone.Center.X)
                        {
                            value.X -= 8f;
                        }
                        else
                        {
                            value.X += 8f;
                        }
                        // Feet on Top also move the point down by one tile (16 pixels).
                        value.Y += 16f;
                        break;
                    case FeetPosition.Right:
                        xSpawn = (int)(nullable.Value.X / 16f);
                        if (ySpawn > spawnZone.Center.Y)
                        {
                            value.Y -= 8f;
                        }
                        else
                        {
                            value.Y += 8f;
                        }
                        // Feet on Right also add 14 pixels on X.
                        value.X += 14f;
                        break;
                    case FeetPosition.Bottom:
                        ySpawn = (int)(nullable.Value.Y / 16f);
                        if (xSpawn > spawnZone.Center.X)
                        {
                            value.X -= 8f;
                        }
                        else
                        {
                            value.X += 8f;
                        }
                        break;
                    case FeetPosition.Left:
                        xSpawn = (int)(nullable.Value.X / 16f);
                        if (ySpawn > spawnZone.Center.Y)
                        {
                            value.Y -= 8f;
                        }
                        else
                        {
                            value.Y += 8f;
                        }
                        // Feet on Left also subtract 1 pixel on X.
                        value.X -= 1f;
                        break;
                    default:
                        // Unreachable for the four defined feet sides; any other value throws.
                        throw new ArgumentOutOfRangeException();
                }
                // The candidate tile must be Solid or Oneway. The pixel point is then the tile
                // times 16 plus the nudge; for example, tile (12, 5) with feet Bottom and a +8
                // nudge gives (200, 80).
                TileShape collisionShape = room.Template.CollisionTileMap[xSpawn, ySpawn].CollisionShape;
                if (collisionShape == TileShape.Solid || collisionShape == TileShape.Oneway)
                {
                    spawnBool = true;
                    vector = new Vector2((float)(xSpawn * 16), (float)(ySpawn * 16)) + value;
                    for (int i = 0; i < enemies.Count; i++)
                    {
                        // Rejects the candidate if its spawn circle overlaps the spawn circle of
                        // any enemy already placed, with both radii scaled by the room difficulty.
                        if (vector.CircleIntersect((float)data.SpawnRadiusMod(room.DifficultyModifier), enemies[i].SpawnPosition, (float)Database.GetEnemyData(enemies[i].EnemyType).SpawnRadiusMod(room.DifficultyModifier)))
                        {
                            spawnBool = false;
                            break;
                        }
                        if (enemies[i].EnemyType == typeof(GlowWorm) || enemies[i].EnemyType == typeof(Bat))
                        {
                            //Check for overlap of glow worms and bats
                            float distance = Vector2.Distance(new Vector2(vector.X, spawnZone.Top), new Vector2(enemies[i].SpawnPosition.X, spawnZone.Top));
                            // Both points share the Y value, so this distance is only the X gap;
                            // for example, X 200 against a bat at X 210 gives 10, and the
                            // candidate is rejected.
                            if (distance < 16f)
                            {
                                spawnBool = false;
                                break;
                            }
                        }
                    }
                    if (spawnBool)
                    {
                        // The returned direction is the feet side converted with ToDirection.
                        return new SpawnData(vector, _feetFacing.ToDirection());
                    }
                }
                num--;
            }
            // All 50 tries failed.
            return default(SpawnData);

        }


        public override bool Update(float elapsed)
        {
            var result = base.Update(elapsed);

            return result;
        }




        protected override void EnterState()
        {
            base.EnterState();
            switch (State)
            {
                // Patrol crawls with walls and gravity ignored; Attack, below, turns gravity back
                // on.
                case EnemyState.Patrol:
                    IgnoreWalls = true;
                    IgnoreGravity = true;
                    break;
                // Attack drops the walker to the floor. Feet on a wall step 1 pixel away from it,
                // the feet side becomes Bottom, Left or Right is picked at random and gravity
                // resumes.
                case EnemyState.Attack:
                    switch (_feetFacing)
                    {
                        case FeetPosition.Right:
                            PositionF.X -= 1f;
                            break;
                        case FeetPosition.Left:
                            PositionF.X += 1f;
                            break;
                        case FeetPosition.Top:
                        case FeetPosition.Bottom:
                            break;
                        default:
                            // Any other feet value throws.
                            throw new ArgumentOutOfRangeException();
                    }
                    _feetFacing = FeetPosition.Bottom;
                    _movingDirection = Utility.RandomBetween(0, 2) == 0 ? MovingDirection.Left : MovingDirection.Right;
                    IgnoreGravity = false;
                    break;
                case EnemyState.Idle:
                case EnemyState.Seek:
                case EnemyState.Attack2:
                case EnemyState.Defend:
                case EnemyState.Flee:
                case EnemyState.Jump:
                case EnemyState.Hover:
                case EnemyState.KnockedBack:
                case EnemyState.Dead:
                case EnemyState.IdleTransition:
                    break;
                default:
                    // The states listed above need no setup here; values outside the enum throw.
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// True while Rotation turns toward _targetRotation in steps; it clears once the gap is
        /// under 0.01 radians.
        /// </summary>
        private bool doTransition;

        /// <summary>
        /// Attack waits for landing, and Patrol moves along the surface and handles corners. Any
        /// path that reaches the end then updates Rotation and the sprite facing.
        /// </summary>
        protected override EnemyState UpdateState(float elapsed)
        {
            //ignores all other states until the idle wait is over
            if (_elapsedTime < WaitTime)
            {
                // Returning here skips movement, rotation and facing for this update.
                _elapsedTime += elapsed;
                return State;
            }
            // With WaitTime at 0, as Initialize sets it, the check above is false and every update
            // reaches this point.
            _elapsedTime = 0;


            switch (State)
            {
                case EnemyState.Attack:
                    // Re-armed on every Attack update, so Patrol starts with 2 units of the faster
                    // speed.
                    _attackSpeedTimer = 2;
                    // Landing test: the point one pixel below Position.
                    _feetCollisionTest = new Vector2(Position.X, Position.Y + 1);
                    var groundCollision = GlobalShare.World.PointCheckSimple(_feetCollisionTest, false);
                    if (groundCollision)
                    {
                        Velocity = Vector2.Zero;
                        // Once landed, the walker moves up one pixel per pass while the point just
                        // above Position is solid, and hands over to Patrol at the first clear
                        // point. Going above Y 0 kills it.
                        do
                        {
                            var topCollision =
                                GlobalShare.World.PointCheckSimple(new Vector2(Position.X, Position.Y - 1), false);
                            if (topCollision)
                            {
                                var newPosition = new Vector2(PositionF.X, PositionF.Y);
                                newPosition -= new Vector2(0f, 1f);
                                PositionF = newPosition;

                                if (PositionF.Y < 0) //sanity
                                {
                                    Kill(DamageInfo.Empty);
                                    return EnemyState.Dead;
                                }
                            }
                            else
                            {
                                return EnemyState.Patrol;
                            }
                        } while (true);
                    }
                    // Still falling: the state does not change, but rotation and facing are still
                    // updated below.
                    break;
                case EnemyState.Patrol:
                    {
                        //Speed up while the attack speed timer is positive
                        if (_attackSpeedTimer > 0)
                        {
                            // For example, Speed 1.0 gives 1.5 while the timer lasts.
                            _currentSpeed = Speed * 1.5f;
                            // Counts down by the time elapsed this update.
                            _attackSpeedTimer -= elapsed;
                        }
                        else
                        {
                            _currentSpeed = _generatedSpeed;
                        }

                        // Unsettled direction: the walker searches vertically for a surface, then
                        // ends this update without moving.
                        if (_movingDirection == MovingDirection.None)
                        {
                            do
                            {
                                // Checks one pixel above Position; a solid point there means a
                                // ceiling, so the feet become Top.
                                var aboveFeet =
                                    GlobalShare.World.PointCheckSimple(new Vector2(Position.X, Position.Y - 1), false);

                                if (aboveFeet)
                                {
                                    _movingDirection = Utility.RandomBetween(0, 2) == 0
                                        ? MovingDirection.Left
                                        : MovingDirection.Right;
                                    _feetFacing = FeetPosition.Top;
                                    // A ceiling ends the search at once, as does a floor below.
                                    break;
                                }
                                // Checks one pixel below Position (Y + 1); a solid point there
                                // means a floor, so the feet become Bottom.
                                var aboveCollision = GlobalShare.World.PointCheckSimple(new Vector2(Position.X, Position.Y + 1), false);

                                if (aboveCollision)
                                {
                                    _movingDirection = Utility.RandomBetween(0, 2) == 0
                                        ? MovingDirection.Left
                                        : MovingDirection.Right;
                                    _feetFacing = FeetPosition.Bottom;
                                    break;
                                }

                                // Touching neither: the walker moves up one pixel and tests again.
                                PositionF -= new Vector2(0f, 1f);

                                if (PositionF.Y < 0) //sanity check
                                {
                                    Kill(DamageInfo.Empty);
                                    return EnemyState.Dead;
                                }
                            } while (true);

                            // Leaves the Patrol case; movement starts on the next update.
                            break;
                        }

                        // directionModifier is the unit step of travel, and feetOffset is one
                        // pixel toward the surface under the feet.
                        Vector2 directionModifier = new Vector2(),
                        feetCollision = new Vector2();

                        //Changed selected point based on spot on enemy and direction of movement to stop the "wall climbing" gitch
                        Vector2 feetOffset = Vector2.Zero;
                        // Adds _currentSpeed to Velocity along the direction of travel. For Left
                        // and Right, feetOffset points up when the feet are Top and down
                        // otherwise; for Up and Down, it points right when the feet are Right and
                        // left otherwise.
                        switch (_movingDirection)
                        {
                            case MovingDirection.Left:
                                Velocity.X -= _currentSpeed;
                                directionModifier = new Vector2(-1, 0);
                                if (_feetFacing == FeetPosition.Top)
                                {
                                    feetOffset = new Vector2(0, -1);
                                }
                                else
                                {
                                    feetOffset = new Vector2(0, 1);
                                }
                                break;
                            case MovingDirection.Right:

                                Velocity.X += _currentSpeed;
                                directionModifier = new Vector2(1, 0);
                                if (_feetFacing == FeetPosition.Top)
                                {
                                    feetOffset = new Vector2(0, -1);
                                }
                                else
                                {
                                    feetOffset = new Vector2(0, 1);
                                }
                                break;
                            case MovingDirection.Down:
                                Velocity.Y += _currentSpeed;
                                directionModifier = new Vector2(0, 1);
                                if (_feetFacing == FeetPosition.Right)
                                {
                                    feetOffset = new Vector2(1, 0);
                                }
                                else
                                {
                                    feetOffset = new Vector2(-1, 0);
                                }
                                break;
                            case MovingDirection.Up:
                                Velocity.Y -= _currentSpeed;
                                directionModifier = new Vector2(0, -1);
                                if (_feetFacing == FeetPosition.Right)
                                {
                                    feetOffset = new Vector2(1, 0);
                                }
                                else
                                {
                                    feetOffset = new Vector2(-1, 0);
                                }
                                break;
                        }
                        // The face point lies one pixel ahead, and the feet point one pixel toward
                        // the surface.
                        _faceCollisionTest = new Vector2(Position.X + directionModifier.X, Position.Y + directionModifier.Y);
                        _feetCollisionTest = new Vector2(Position.X + feetOffset.X, Position.Y + feetOffset.Y);
                     
                        // feet2 reaches two pixels toward the surface and, on walls, 8 more along
                        // the travel. For example, Position (100, 50) moving Up with feet Left
                        // gives (98, 42).
                        feet2 = Position + (feetOffset * 2f);

                        // Left, Right and None leave feet2 at the two-pixel point.
                        switch (_movingDirection)
                        {
                            case MovingDirection.Up:
                                feet2 -= new Vector2(0f, 8f);
                                break;
                            case MovingDirection.Down:
                                feet2 += new Vector2(0f, 8f);
                                break;
                            case MovingDirection.None:
                                break;
                            case MovingDirection.Left:
                                break;
                            case MovingDirection.Right:
                                break;
                            default:
                                // Any value outside the enum throws.
                                throw new ArgumentOutOfRangeException();
                        }

                        // Reads the tile type ahead and the tile shapes at feet2, at the feet
                        // point and ahead; a slope at either feet point sets isAngleShape.
                        var faceCollision = GlobalShare.World.GetTileType(_faceCollisionTest);
                        var feetCollisionShape = GlobalShare.World.GetTileShape(feet2);
                        var groundCollisionShape = GlobalShare.World.GetTileShape(_feetCollisionTest);
                        var faceCollisionShape = GlobalShare.World.GetTileShape(_faceCollisionTest);
                        // The test below reverses when the tile type ahead is neither Normal nor
                        // Ladder. It also reverses when the walker is off a slope and the shape
                        // ahead is none of Solid, Oneway, None and the two half-solids; for
                        // example, a Ceiling45Left ahead while on flat ground reverses.
                        var isAngleShape = isAngle(feetCollisionShape) || isAngle(groundCollisionShape);
                        //check ground and face
                        if (faceCollision != TileType.Normal && faceCollision != TileType.Ladder || (!isAngleShape && (faceCollisionShape != TileShape.CeilingHalfSolid && faceCollisionShape != TileShape.GroundHalfSolid &&
                            faceCollisionShape != TileShape.Solid && faceCollisionShape != TileShape.None && faceCollisionShape != TileShape.Oneway)))
                        {
                            //wall
                            ReverseMovement();
                        }
                        else
                        {
                            // A solid point just ahead is an inner corner. Velocity is cleared and
                            // the walker turns onto the surface ahead: its feet take the side it
                            // was travelling toward, and its coordinate is pinned one pixel back
                            // from the face point.
                            var faceCollisionBool = GlobalShare.World.PointCheckSimple(_faceCollisionTest, false);
                            if (faceCollisionBool)
                            {
                                //interloping corners
                                Velocity = new Vector2();
                                lastFootPosition = _feetFacing;
                                switch (_movingDirection)
                                {
                                    case MovingDirection.None:
                                        break;
                                    case MovingDirection.Left:
                                        _movingDirection = _feetFacing == FeetPosition.Top ?
                                            MovingDirection.Down : MovingDirection.Up;
                                        _feetFacing = FeetPosition.Left;
                                        // For example, moving Left on a floor at X 100, the face
                                        // point X 99 is solid, so PositionF.X becomes 100, the
                                        // feet become Left and the walker moves Up.
                                        PositionF.X = _faceCollisionTest.X + 1;
                                        break;
                                    case MovingDirection.Right:
                                        _movingDirection = _feetFacing == FeetPosition.Top ?
                                            MovingDirection.Down : MovingDirection.Up;
                                        _feetFacing = FeetPosition.Right;
                                        PositionF.X = _faceCollisionTest.X - 1;
                                        break;
                                    case MovingDirection.Up:
                                        _movingDirection = _feetFacing == FeetPosition.Left ?
                                            MovingDirection.Right : MovingDirection.Left;
                                        PositionF.Y = _faceCollisionTest.Y + 1;
                                        _feetFacing = FeetPosition.Top;
                                        break;
                                    case MovingDirection.Down:
                                        _movingDirection = _feetFacing == FeetPosition.Left ?
                                            MovingDirection.Right : MovingDirection.Left;
                                        PositionF.Y = _faceCollisionTest.Y - 1;
                                        _feetFacing = FeetPosition.Bottom;
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                            else if (!isAngleShape && !GlobalShare.World.PointCheckSimple(_feetCollisionTest, false))
                            {
                                //new flat surface is reached
                                lastFootPosition = _feetFacing;
                                // Reached when the walker is off a slope and the feet point is
                                // empty: the surface has ended, so the walker wraps around the
                                // outer edge. It steps one pixel onto the new face, turns to run
                                // along it and takes the feet side opposite its old travel.
                                switch (_movingDirection)
                                {
                                    case MovingDirection.None:
                                        break;
                                    case MovingDirection.Left:
                                        if (_feetFacing == FeetPosition.Top)
                                        {
                                            PositionF.Y -= 1;
                                            _movingDirection = MovingDirection.Up;
                                        }
                                        else
                                        {
                                            PositionF.Y += 1;
                                            _movingDirection = MovingDirection.Down;
                                        }
                                        _feetFacing = FeetPosition.Right;
                                        break;
                                    case MovingDirection.Right:
                                        if (_feetFacing == FeetPosition.Top)
                                        {
                                            PositionF.Y -= 1;
                                            _movingDirection = MovingDirection.Up;
                                        }
                                        else
                                        {
                                            PositionF.Y += 1;
                                            _movingDirection = MovingDirection.Down;
                                        }
                                        // Right and Down also step one more pixel along the old
                                        // travel.
                                        PositionF.X += 1;
                                        _feetFacing = FeetPosition.Left;
                                        break;
                                    case MovingDirection.Up:
                                        if (_feetFacing == FeetPosition.Left)
                                        {
                                            PositionF.X -= 1;
                                            _movingDirection = MovingDirection.Left;
                                        }
                                        else
                                        {
                                            PositionF.X += 1;
                                            _movingDirection = MovingDirection.Right;
                                        }
                                        _feetFacing = FeetPosition.Bottom;
                                        break;
                                    case MovingDirection.Down:
                                        if (_feetFacing == FeetPosition.Left)
                                        {
                                            PositionF.X -= 1;
                                            _movingDirection = MovingDirection.Left;
                                        }
                                        else
                                        {
                                            PositionF.X += 1;
                                            _movingDirection = MovingDirection.Right;
                                        }
                                        PositionF.Y += 1;
                                        _feetFacing = FeetPosition.Top;
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                          
                            

                            else if (feetCollisionShape == TileShape.Ground45Left)
                            {
                                // Slopes under feet2 set Rotation directly. _targetRotation and
                                // doTransition are left as they were, and the rotation step after
                                // the switch runs next.
                                Rotation = Utility.Radians315;
                            }
                            else if (feetCollisionShape == TileShape.Ground45Right)
                            {
                                Rotation = Utility.Radians45;
                            }
                            else if (feetCollisionShape == TileShape.Ground22BottomRight
                                || feetCollisionShape == TileShape.Ground22TopRight)
                            {
                                Rotation = Utility.Radians22;
                            }
                            else if (feetCollisionShape == TileShape.Ground22BottomLeft
                                || feetCollisionShape == TileShape.Ground22TopLeft)
                            {
                                Rotation = Utility.Radians338;
                            }
                            else
                            {
                                // Flat surface: compares the feet-side angle with the current
                                // Rotation, wrapped into -π..π and made absolute. A gap over 0.01
                                // radians starts a turn and cuts Velocity to a third; for example,
                                // feet just changed from Bottom to Left give 0 against π/2, a gap
                                // near 1.57.
                                _targetRotation = GetRotation(_feetFacing);

                                var signedRotation = MathHelper.WrapAngle(_targetRotation - Rotation);

                                if (signedRotation < 0)
                                {
                                    signedRotation *= -1;
                                }

                                if (signedRotation > 0.01)
                                {
                                    doTransition = true;
                                    Velocity /= 3;
                                }
                            }
                        }

                        break;
                    }
            }

            if (doTransition)
            {
                // Moves Rotation toward the target through TurnToFace with 0.06, and ends the
                // transition once the wrapped gap is under 0.01 radians.
                var tRotation = _targetRotation;
                Rotation = Utility.TurnToFace(tRotation, Rotation, 0.06f);

                var signedRotation = MathHelper.WrapAngle(tRotation - Rotation);
                if (signedRotation < 0)
                { 
                    signedRotation *= -1;
                }

                if (signedRotation < 0.01)
                {
                    doTransition = false;
                }
            }
            else
            {
                // Without a transition, Rotation snaps to _targetRotation.
                Rotation = _targetRotation;
            }

            // Sprite facing comes from the feet side and the travel; for example, feet Top moving
            // Right faces Left, because the body is rotated by π.
            switch (_feetFacing)
            {
                case FeetPosition.Bottom:
                    Facing = _movingDirection == MovingDirection.Right ? Direction.Right : Direction.Left;
                    break;
                case FeetPosition.Left:
                    Facing = _movingDirection == MovingDirection.Down ? Direction.Right : Direction.Left;
                    break;
                case FeetPosition.Right:
                    Facing = _movingDirection == MovingDirection.Down ? Direction.Left : Direction.Right;
                    break;
                case FeetPosition.Top:
                    Facing = _movingDirection == MovingDirection.Right ? Direction.Left : Direction.Right;
                    break;
            }

            return State;
        }

        /// <summary>
        /// Gets the roation for a rotatable wall crawler enemy.
        /// </summary>
        /// <param name="direction">The current facing direction.</param>
        /// <returns>The rotation, in radians.</returns>
        private float GetRotation(FeetPosition direction)
        {
            // Bottom gives 0, Left π/2, Top π and Right 270 degrees; any other value keeps 0.
            var rotation = 0f;
            switch (direction)
            {
                case FeetPosition.Top:
                    rotation = MathHelper.Pi;
                    break;
                case FeetPosition.Right:
                    rotation = Utility.Radians270;
                    break;
                case FeetPosition.Bottom:
                    rotation = 0;
                    break;
                case FeetPosition.Left:
                    rotation = MathHelper.PiOver2;
                    break;
            }

            return rotation;
        }

        /// <summary>
        /// Checks whether a tile shape is a slope.
        /// </summary>
        /// <param name="shape">The tile shape.</param>
        /// <returns>True for any sloped ground or ceiling shape.</returns>
        private bool isAngle(TileShape shape)
        {
            // Only the twelve slope shapes listed match; half-solids, Solid, Oneway and None
            // return false.
            var angled = false;
            switch (shape)
            {
                case TileShape.Ground45Left:
                case TileShape.Ground45Right:
                case TileShape.Ground22TopLeft:
                case TileShape.Ground22BottomLeft:
                case TileShape.Ground22BottomRight:
                case TileShape.Ground22TopRight:
                case TileShape.Ceiling45Left:
                case TileShape.Ceiling45Right:
                case TileShape.Ceiling22BottomLeft:
                case TileShape.Ceiling22TopLeft:
                case TileShape.Ceiling22TopRight:
                case TileShape.Ceiling22BottomRight:
                    angled = true;
                    break;
            }

            return angled;
        }

        private void ReverseMovement()
        {
            // Flips the travel to the opposite direction; None stays None, and values outside the
            // enum throw.
            switch (_movingDirection)
            {
                case MovingDirection.Left:
                    _movingDirection = MovingDirection.Right;
                    break;
                case MovingDirection.Right:
                    _movingDirection = MovingDirection.Left;
                    break;
                case MovingDirection.Up:
                    _movingDirection = MovingDirection.Down;
                    break;
                case MovingDirection.Down:
                    _movingDirection = MovingDirection.Up;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
                case MovingDirection.None:
                    break;
            }
        }
        #region Drawing

        public override void Draw(SpriteBatch spriteBatch)
        {
            // A shadow is drawn only when the feet are Bottom, or Top with ShowShadowCeiling set;
            // feet on a wall never draw one.
            var shouldDrawShadow = false;
            switch (_feetFacing)
            {
                case FeetPosition.Top:
                    shouldDrawShadow = ShowShadowCeiling;
                    break;
                case FeetPosition.Bottom:
                    shouldDrawShadow = true;
                    break;
            }

            if (shouldDrawShadow)
            {
                // Drawn at GroundPosition with a 30% white tint and origin (7, 2), before
                // base.Draw.
                spriteBatch.Draw(Database.TextureAtlas["FX/fx_shadow"].Wrap.Texture, GroundPosition, new Rectangle?(Database.TextureAtlas["FX/fx_shadow"].SrcRect), Color.White * 0.3f, 0f, new Vector2(7f, 2f), 1f, SpriteEffects.None, 0f);
            }

            base.Draw(spriteBatch);
        }

        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            // Marks only the spawn point and does not call the base debug draw.
            spawnPoint.DrawPosition(spriteBatch, Color.White);
        }

        #endregion
    }
}
