/*
 * Runs a spider that rests on the ceiling above its spawn point, walks along it toward the player,
 * and drops on a thread to shoot a sticky web before climbing back. Initialize scans the collision
 * map upward to find the ceiling and snaps the spider to it. Entering Attack scans downward for
 * the floor, and UpdateState then runs the drop, the web shot, a pause and the climb, in that
 * order, through isDropping, webWait and dropWait. webCooldown carries over between drops, so a
 * second drop within 3 time units skips the shot. A looping movement sound starts on entering Seek
 * and stops on leaving it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
    [welsalor.common.Debug.Category("Keep")]
    public class HangingSpider : Enemy
    {
        private Animation2D _hangingspider_idle;
        private Animation2D _hangingspider_attack;
        private Animation2D _hangingspider_attack_tell;
        private Animation2D _hangingspider_drop;
        private Animation2D _hangingspider_climb;
        private Animation2D _hangingspider_ceiling_idle;
        private Animation2D _hangingspider_ceiling_walk;

        private Vector2 spawnPosition;
        private bool isDropping;
        /// <summary>
        /// ceilingY is the row the spider rests at and ceilingTileY is the tile row it was derived
        /// from. floorY is the top edge of the first solid tile below, recomputed on each drop.
        /// </summary>
        private int ceilingY;
        private int ceilingTileY;
        private int floorY;
        /// <summary>
        /// dropWait is the pause at the bottom before climbing, webWait is the delay from the tell
        /// animation to the shot, and webCooldown is the time before another web may be fired.
        /// </summary>
        private float dropWait;
        private float webWait;
        private float webCooldown;

        SoundEmitter movementSound;

        public HangingSpider()
            : base()
        {
            IgnoreGravity = true;
            DieOnTouch = false;
            DefaultState = EnemyState.Idle;
            movementSound = new SoundEmitter(SoundNames.HANGING_SPIDER_MOVEMENT_LOOP, 0.5f, 0f, true, true, 400f);
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();
            _hangingspider_idle = Database.GetAnimationPooled("hangingspider_idle");
            _hangingspider_drop = Database.GetAnimationPooled("hangingspider_drop");
            _hangingspider_climb = Database.GetAnimationPooled("hangingspider_climb");
            _hangingspider_attack = Database.GetAnimationPooled("hangingspider_shoot");
            _hangingspider_attack_tell = Database.GetAnimationPooled("hangingspider_shoot_tell");
            _hangingspider_ceiling_idle = Database.GetAnimationPooled("hangingspider_ceiling_idle");
            _hangingspider_ceiling_walk = Database.GetAnimationPooled("hangingspider_ceiling_walk");
            movementSound.Loaded(false);
        }

        /// <summary>
        /// Casts a horizontal ray against Normal tiles from the spider's position to a point 9
        /// units ahead in its facing direction. A hit means a wall blocks the walk along the
        /// ceiling.
        /// </summary>
        public bool IsHeadTouching()
        {
            Point end = new Point((int)Position.X, (int)Position.Y);
            Point start = new Point((int)Position.X + (Facing == Direction.Left ? -9 : 9), end.Y);
            Point hit = new Point();

            return GlobalShare.World.Raycast(end, start, ref hit, (int)Position.X, false, true, true, false, TileType.Normal);
        }

        /// <summary>
        /// Casts a vertical ray at the X the spider would reach after moving by velocity, from its
        /// Y up to 9 units above. No hit means the ceiling ends there.
        /// </summary>
        public bool IsCeilingDropoff(float velocity)
        {
            Point end = new Point((int)(Position.X + velocity), (int)Position.Y);
            Point start = new Point((int)(Position.X + velocity), (int)Position.Y - 9);
            Point hit = new Point();

            return !GlobalShare.World.Raycast(end, start, ref hit, (int)Position.X, false, true, true, false, TileType.Normal);
        }

        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);

            spawnPosition = PositionF;

            // find ceiling Y
            int tileX = (int)Position.X / Globals.TileSize;
            // Walks up from the spawn tile while tiles are open. ceilY ends on the highest open
            // tile below the first solid one, or stays at the spawn row if that tile is itself
            // solid. For example, spawning in row 10 with rows 9 to 6 open and row 5 solid gives
            // ceilY 6.
            int tileY = (int)Position.Y / Globals.TileSize;
            int ceilY = tileY;
            for (int i = tileY; i > -1; i--)
            {
                if (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[tileX, i].CollisionShape != TileShape.None)
                    break;
                ceilY = i;
            }
            ceilingTileY = ceilY;
            // The rest row is 8 below the top of that tile, so in the example ceilingY = 6 ×
            // TileSize + 8, and the spider is moved there at once, keeping its X.
            ceilingY = (ceilY * Globals.TileSize) + 8;
            PositionF = new Vector2(Position.X, ceilingY);
            webCooldown = 0f;
        }

        public override void Deactivate()
        {
            movementSound.Deactivate();
            base.Deactivate();
        }

        private void FindFloor()
        {
            // Scans down the spider's current column from the row below ceilingTileY, and floorY
            // becomes the top edge of the first solid tile. The loop stops before the map's last
            // row index, and if the first row scanned is solid, maxFloor stays 0 and floorY is
            // TileSize.
            int maxFloor = 0;
            int x = (int)Position.X / Globals.TileSize;
            for (int y = ceilingTileY + 1; y < GlobalShare.World.CurrentRoom.Template.CollisionTileMap.GetUpperBound(1); y++)
            {
                if (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[x, y].CollisionShape != TileShape.None)
                    break;
                maxFloor = y;
            }
            floorY = (maxFloor + 1) * Globals.TileSize;
        }

        public override void Pause(bool paused)
        {
            movementSound.TogglePause(paused);
            base.Pause(paused);
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Idle:
                    // Returning to Idle, for example after a climb, restores IgnoreGravity and
                    // draws a new IdleTimeNext from RandomBetween(IdleTimeMin, IdleTimeMax).
                    IgnoreGravity = true;
                    PlayAnimation(_hangingspider_ceiling_idle);
                    IdleTimeNext = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);
                    break;
                case EnemyState.Seek:
                    FacePlayer();
                    PlayAnimation(_hangingspider_ceiling_walk);
                    movementSound.Play();
                    break;
                case EnemyState.Attack:
                    SoundHelper.PlayPositional(SoundNames.HANGING_SPIDER_DROP, Position, 0.6f, 0.1f);
                    PlayAnimation(_hangingspider_drop);
                    // Each drop resets dropWait to 1, which becomes the pause after a web shot;
                    // the cooldown branch in UpdateState cuts it to 0.3. FindFloor runs here
                    // because the spider may have walked to a different column since the last
                    // drop.
                    isDropping = true;
                    FacePlayer();
                    dropWait = 1f;
                    FindFloor();
                    break;
                case EnemyState.Dead:
                    movementSound.Stop();
                    break;
            }
        }

        protected override void ExitState()
        {
            switch (State)
            {
                case EnemyState.Seek:
                    // Leaving Seek stops the movement loop, and entering Dead stops it as well.
                    movementSound.Stop();
                    break;
            }

            base.ExitState();
        }

        private float GetAttemptedVelocity
        {
            // Speed with the sign pointing toward the player: negative when the player is to the
            // left, positive otherwise, including when both share the same X.
            get { return GlobalShare.LocalPlayer.Position.X < Position.X ? -Speed : Speed; }
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            // decrement web wait
            if (webCooldown > 0f)
                webCooldown -= elapsed;

            // The web cooldown above runs down in every state before the state logic. The emitter
            // receives the spider's position on every update, whether or not it is playing.
            movementSound.Update(elapsed, Position);

            // Returns State unchanged unless a case returns a new one; base.UpdateState is not
            // called here.
            switch (State)
            {
                case EnemyState.Idle:
                    // A drop needs the player within 6 units horizontally. Otherwise, a player who
                    // is in sight or has caused damage starts a walk, but only if the ceiling
                    // continues two Speed steps toward them.
                    if (DistanceToPlayerXY.X <= 6f)
                        return EnemyState.Attack;
                    else if (IsPlayerInSight || HasPlayerDamaged)
                    {
                        if (!IsCeilingDropoff(GetAttemptedVelocity * 2f))
                            return EnemyState.Seek;
                    }
                    break;
                case EnemyState.Seek:
                    if (DistanceToPlayerXY.X <= 6f)
                        return EnemyState.Attack;
                    else if (IsHeadTouching() || IsCeilingDropoff(GetAttemptedVelocity * 2f))
                    {
                        // A wall ahead or the end of the ceiling zeroes horizontal velocity and
                        // sends the spider back to Idle.
                        Velocity.X = 0f;
                        return EnemyState.Idle;
                    }
                    else
                    {
                        Velocity.X = GetAttemptedVelocity;
                        FacePlayer();
                    }
                    break;
                case EnemyState.Attack:
                    // The shot is tried only off cooldown. webWait counts down from 0.4 after the
                    // tell, and when it crosses zero a web is fired unless the player is already
                    // stunned; in that case webWait stays spent and no shot is fired on this drop.
                    if (webCooldown <= 0f)
                    {
                        if (webWait > 0f)
                        {
                            webWait -= elapsed;
                            if (webWait <= 0f)
                            {
                                if (!GlobalShare.LocalPlayer.StatusEffects.Contains(StatusEffectType.Stunned))
                                {
                                    SoundHelper.PlayPositional(SoundNames.HANGING_SPIDER_WEB, Position, 0.6f, 0.2f);
                                    PlayAnimation(_hangingspider_attack);
                                    // fire web projectile
                                    Projectile webLob = GlobalShare.World.ProjectileManager.GetProjectile();
                                    // The web is aimed straight at the player with speed 20 along
                                    // the unit direction, and the zero check avoids normalizing a
                                    // zero vector. Setting webCooldown to 3 makes the next drop
                                    // within that time skip the shot.
                                    Vector2 direction = GlobalShare.LocalPlayer.PositionF - PositionF;
                                    if (direction != Vector2.Zero)
                                        direction.Normalize();
                                    webLob.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("hangingspider_web"), PositionF, direction * 20f);
                                    webLob.Gravity = 0f;
                                    webLob.IsSticky = true;
                                    webLob.KillOnCollision = true;
                                    webCooldown = 3f;
                                }
                            }
                        }
                    }

                    // if done shooting, return to idle
                    if (CurrentAnimation == _hangingspider_attack && CurrentAnimation.IsFinished)
                        PlayAnimation(_hangingspider_idle);

                    // handle dropping
                    if (isDropping)
                    {
                        // The drop ends 30 units above floorY. Off cooldown, the tell starts and
                        // webWait is armed, leaving dropWait at 1; on cooldown there is no shot
                        // and the spider waits only 0.3 before climbing.
                        if (Position.Y >= floorY - 30)
                        {
                            if (webCooldown <= 0f)
                            {
                                webWait = 0.4f;
                                PlayAnimation(_hangingspider_attack_tell);
                            }
                            else
                                dropWait = 0.3f;
                            isDropping = false;
                        }
                        else
                        {
                            // While falling, the previous frame's velocity is kept, and its Y is
                            // passed through HeadToFloat with target 5.5 and step 0.4.
                            Velocity = LastVelocity;
                            Velocity.Y = Utility.HeadToFloat(Velocity.Y, 5.5f, 0.4f);
                        }
                    }
                    else if (dropWait > 0f)
                    {
                        // dropWait only counts once the drop has ended, so it covers both the shot
                        // and the hang; when it runs out, the climb animation starts.
                        dropWait -= elapsed;
                        if (dropWait <= 0f)
                            PlayAnimation(_hangingspider_climb);
                    }
                    else
                    {
                        // also handle climbing
                        if (Position.Y <= ceilingY)
                        {
                            // Reaching ceilingY snaps the spider exactly onto it before it goes
                            // Idle, because the climb speed of 1.5 can carry it past.
                            PositionF.Y = ceilingY;
                            return EnemyState.Idle;
                        }
                        else
                        {
                            Velocity.Y = -1.5f;
                        }
                    }
                    break;
            }

            return State;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // draw up string
            if (State == EnemyState.Attack)
            {
                // While attacking, a 1-unit-wide thread is drawn from the top of the ceiling tile
                // down to the top of the body, faded by Opacity.
                int ryGo = ceilingTileY * Globals.TileSize;
                spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle((int)Position.X, ryGo, 1, 1 + (int)Position.Y - HalfHeight - ryGo), new Color(172, 172, 185) * 0.6f * Opacity);
            }

            base.Draw(spriteBatch);
        }

        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            base.DrawDebug(spriteBatch);
        }
    }
}
