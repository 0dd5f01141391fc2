/*
 * Provides the strafing behaviour that subclasses use while waiting to attack. The enemy paces
 * back and forth around a pivot point kept a set distance from the player on the enemy's side. The
 * pivot is recomputed whenever the player's horizontal distance from it leaves the
 * (MinStrafeDistance, MaxStrafeDistance) range. When the pivot cannot be reached, it is pulled
 * back to just inside the tile that CanPathTo reports. Direction flips at walls or drops, at 16 px
 * either side of the pivot, and when the player gets close. Strafing ends in NextAttack when the
 * player is in the strike zone, or in Patrol once the out-of-range time gathered since entering
 * Strafing passes 1.5 s.
 */
using System;
using welsalor.common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    public class StrafingEnemy : Enemy
    {
        /// <summary>
        /// Used both as the tile size in pixels when snapping the pivot and as the half-width of
        /// the pacing swing around it.
        /// </summary>
        private const int StrafeDistance = 16;
        public int MinStrafeDistance = 40;
        public int MaxStrafeDistance = 90;
        /// <summary>
        /// Horizontal gap between the player and the pivot.
        /// </summary>
        public int pivotDistance = 64;

        private Direction _movingDirection;
        /// <summary>
        /// Time left during which a nearby player will not force another turn. It is set to 1 on
        /// any turn and 3 when turning away from a close player. It drops by elapsed every tick and
        /// may go negative.
        /// </summary>
        private float ignorestraf;
        private float waitTime;
        private float outofrange;

        internal Vector2 _pivotPoint;
        protected override void EnterState()
        {
            base.EnterState();
            switch (State)
            {
                case EnemyState.Strafing:
                    outofrange = 0;
                    waitTime = Utility.RandomBetween(1f, 1.5f);
                    break;
            }
        }

        public bool IsStrafePointValid
        {
            get
            {
                // Bounds are strict. Example: player at X = 200 and pivot at 136 gives 64, which
                // lies inside 40..90. A gap of exactly 40 or 90 counts as invalid.
                float distance = Math.Abs(_pivotPoint.X - GlobalShare.LocalPlayer.Position.X);
                return distance > MinStrafeDistance && distance < MaxStrafeDistance;
            }
        }

        internal void UpdateStrafePoint()
        {
            // A player on the right puts the pivot 64 px to the player's left, and the reverse for
            // a player on the left. Y stays at the enemy's height.
            _pivotPoint = new Vector2(PlayerSide == Side.Right
                ? GlobalShare.LocalPlayer.Position.X - pivotDistance
                : GlobalShare.LocalPlayer.Position.X + pivotDistance, Position.Y);
            // Check for weird path
            Point tileFeet = Point.Zero;
            if (!CanPathTo(_pivotPoint, ref tileFeet))
            {
                // Converts the reported tile X to pixels. Example: tile 10 is at 160. A pivot to
                // the right becomes 176 - 21 = 155, inside that tile's right edge. A pivot to the
                // left becomes 160 + 21 = 181.
                var pivotTile = tileFeet.X * StrafeDistance;
                if (_pivotPoint.X > Position.X)
                {
                    pivotTile += StrafeDistance;
                    _pivotPoint.X = pivotTile - 16 - 5;
                }
                else
                {
                    _pivotPoint.X = pivotTile + 16 + 5;
                }
            }
        }

        /// <summary>
        /// Subclasses override this to choose which attack state strafing hands over to.
        /// </summary>
        public virtual EnemyState NextAttack { get { return EnemyState.Attack; } }
        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Strafing:
                    {
                        // Face the player
                        FacePlayer();
                        if (IsPlayerInStrikeZone && CanAttackNew)
                            return NextAttack;
                        if (!IsPlayerInRangeNew)
                        {
                            // This total is reset only on entering Strafing, so brief returns into
                            // range do not clear it.
                            outofrange += elapsed;
                            if (outofrange > 1.5f)
                                return EnemyState.Patrol;
                        }


                        if (!IsStrafePointValid)
                            UpdateStrafePoint();

                        // Keep a certain distance from pivot (unless player is near)
                        var playerNear = Vector2.Distance(GlobalShare.LocalPlayer.Position, Position) < 32;
                        var pivotDistance = Vector2.Distance(_pivotPoint, GlobalShare.LocalPlayer.Position);
                        var dangerousDistance = AttackRange;

                        var blockFalloff = IsBlockFalloff(_movingDirection);
                        var wallInPath = blockFalloff || CheckForWallInPath(_movingDirection);
                        // Walking toward the player's side while within 20 px horizontally
                        // reverses the enemy at once.
                        if ((PlayerSide == Side.Left && _movingDirection == Direction.Left && DistanceToPlayerXY.X < 20) ||
                            (PlayerSide == Side.Right && _movingDirection == Direction.Right && DistanceToPlayerXY.X < 20))
                        {
                            _movingDirection = _movingDirection == Direction.Right ? Direction.Left : Direction.Right;
                        }
                        // A turn is triggered by a wall or drop ahead, by a close player once
                        // ignorestraf has run out, or by passing 16 px beyond the pivot in the
                        // current direction.
                        if (wallInPath || (!(ignorestraf > 0) && playerNear) ||
                             _movingDirection == Direction.Left && Position.X < _pivotPoint.X - StrafeDistance ||
                             _movingDirection == Direction.Right && Position.X > _pivotPoint.X + StrafeDistance)
                        {
                            //are we about to change? we can hang for 3 seconds.
                            ignorestraf = 1f;
                            if (playerNear && !wallInPath)
                            {
                                // Turning away from a close player sets the longer 3 s grace, so
                                // the enemy keeps moving away and does not flip back at once.
                                _movingDirection = GlobalShare.LocalPlayer.Position.X < Position.X ? Direction.Right : Direction.Left;
                                ignorestraf = 3f;
                            }
                            else
                                _movingDirection = _movingDirection == Direction.Right ? Direction.Left : Direction.Right;
                        }
                        Velocity.X = _movingDirection == Direction.Left ? -Speed : Speed;
                        ignorestraf -= elapsed;
                        break;
                    }
            }
            return State;
        }
        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            base.DrawDebug(spriteBatch);
            // Debug view: the pivot in blue, and the current state name drawn above and to the
            // left of the enemy.
            spriteBatch.DrawPosition(_pivotPoint, Color.CornflowerBlue);
            spriteBatch.DrawString(GlobalShare.Font_Small, State.ToString(), Position - new Vector2(10, 10), Color.White);
        }
    }
}
