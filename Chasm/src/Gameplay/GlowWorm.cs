/*
 * A ceiling-hanging enemy that waits on a silk thread and drops when the player passes beneath it.
 * FindSpawnPosition picks a tile column under a solid ceiling and a height close below it.
 * Initialize then measures that column for the thread length, two decorative strands and the
 * detection box below the worm. In Idle it hangs with gravity off; the player's hitbox entering
 * the box switches it to Attack, which turns gravity on, and the first landing kills it. While
 * dead it fades out and keeps OverrideRemoval set until its opacity reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using welsalor.common.Debug;
using welsalor.common;



namespace Chasm.Gameplay
{
    [Category("Mines")]
    public class GlowWorm : Enemy
    {
        private static Point bodySize = new Point(6, 21);
        private int silkBlocks = 0;
        private Rectangle detectionBox;
        private Vector2 startPos;
        private Rectangle leftStrand;
        private Rectangle rightStrand;
        private int ceilingY;

        private Animation2D animation_hang;
        private Animation2D animation_fall;

        /// <summary>
        /// The Glow worm will have a hackish solution for where it checks for valid, checking the column for the first valid location
        /// in the spawn zone
        /// </summary>
        public override SpawnData FindSpawnPosition(List<EnemyInfo> enemies, RoomInstance room, EnemySpawnData data, Rectangle spawnZone, bool ignoreRadius)
        {
            int x = 0, y = 0;
            bool found = false;
            int maxAttempts = 50;
            Vector2 location = Vector2.Zero;
            // Each of the 50 attempts picks a random tile in the spawn zone; x and y are tile
            // indices, and a tile is taken as 16 pixels.
            for (; maxAttempts > 0; maxAttempts--)
            {
                x = Utility.RandomBetweenSeq(spawnZone.X, spawnZone.Right);
                y = Utility.RandomBetweenSeq(spawnZone.Top, spawnZone.Bottom);
                // start at top
                if (room.Template.CollisionTileMap[x, y].CollisionShape == TileShape.None)
                {
                    // From an empty tile the search walks up the column to a row that is empty,
                    // has a solid tile above and an empty tile below. If that row is rejected
                    // later, the walk keeps going up for another such ceiling in the same column.
                    for (int dy = y; dy > spawnZone.Top; dy--)
                    {
                        if (room.Template.CollisionTileMap[x, dy - 1].CollisionShape == TileShape.Solid && room.Template.CollisionTileMap[x, dy].CollisionShape == TileShape.None && room.Template.CollisionTileMap[x, dy + 1].CollisionShape == TileShape.None)
                        {
                            #region determine count of empty blocks in column below start search
                            int totalEmpty = dy;
                            // totalEmpty ends as the last empty row below the ceiling row,
                            // stopping at the first filled tile or two rows short of the map
                            // bottom.
                            for (int tryLoop = dy; tryLoop < room.Template.CollisionMapHeight - 2; tryLoop++)
                            {
                                if (room.Template.CollisionTileMap[x, tryLoop].CollisionShape != TileShape.None)
                                {
                                    break;
                                }
                                totalEmpty = tryLoop;
                            }
                            #endregion

                            // determine location range for worm
                            int minSpawnY = ((dy * 16) + bodySize.Y / 2) - 7; // half grid is 8
                            // With dy 5 and totalEmpty 12, minSpawnY is 5*16 + 10 - 7 = 83 and
                            // maxSpawnY is min(12, 9)*16 - 10 = 134, so the worm sits within about
                            // four tiles of the ceiling and is centered on the tile column.
                            int maxSpawnY = (Math.Min(totalEmpty, dy + 4) * 16) - bodySize.Y / 2;
                            int chosenY = Utility.RandomBetweenSeq(minSpawnY, maxSpawnY);
                            location = new Vector2((x * 16) + 8, chosenY);
                            found = true;

                            #region check if location is valid
                            // check for lights
                            for (int i = 0; i < room.RandomProps.Count; i++)
                            {
                                if (room.RandomProps[i] is HangingLight && Vector2.Distance(((HangingLight)room.RandomProps[i]).Position, location) < 16)
                                {
                                    found = false;
                                    break;
                                }
                            }
                            // check enemies
                            for (int i = 0; i < enemies.Count; i++)
                            {
                                // Rejected when its spawn radius circle overlaps that of any enemy
                                // already placed.
                                if (Utility.CircleIntersect(location, data.SpawnRadiusMod(room.DifficultyModifier), enemies[i].SpawnPosition, Database.GetEnemyData(enemies[i].EnemyType).SpawnRadiusMod(room.DifficultyModifier)))
                                {
                                    found = false;
                                    break;
                                }
                                // check worms and bats for x
                                if (enemies[i].EnemyType == typeof(GlowWorm) || enemies[i].EnemyType == typeof(Bat))
                                {
                                    // Both points use spawnZone.Top as Y, so this compares
                                    // horizontal distance only and keeps worms and bats out of the
                                    // same 16-pixel column.
                                    float diance = Vector2.Distance(new Vector2(location.X, spawnZone.Top), new Vector2(enemies[i].SpawnPosition.X, spawnZone.Top));
                                    if (diance < 16)
                                    {
                                        found = false;
                                        break;
                                    }
                                }
                            }

                            // location is good!
                            if (found)
                            {
                                return new SpawnData(location);
                            }
                            #endregion
                        }
                    }
                }
            }
            // none found
            return new SpawnData();
        }

        public GlowWorm()
        {
            // Hangs without gravity, passes through platforms and dies on contact.
            IgnoreGravity = true;
            IgnorePlatforms = true;
            IsGroundEnemy = false;
            DieOnTouch = true;
            DefaultState = EnemyState.Idle;
            InitializeBody(bodySize.X, bodySize.Y);
            BloodColor1 = new Color(128, 255, 255);
            BloodColor2 = new Color(0, 213, 106);
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();
            animation_hang = Database.GetAnimationPooled("glowworm_idle");
            animation_fall = Database.GetAnimationPooled("glowworm_fall");
        }

        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);
            // get total surface area above
            int x = (int)this.Position.X / GlobalShare.WorldTileSize;
            int y = (int)this.Position.Y / GlobalShare.WorldTileSize;

            int topBlock = y;
            // find top most block in column
            for (int i = y; i > -1; i--)
            {
                if (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[x, i].CollisionShape != TileShape.None)
                {
                    break;
                }
                topBlock = i;
            }
            // lower position if randomly placed
            if (!GlobalShare.DemoMode && info.RandomPlaced)
            {
                // lower by half the body height to fix ceiling collision
                this.PositionF.Y += this.HalfHeight;
            }

            // silkBlocks is measured from the tile row taken before the random-placement lowering
            // above.
            silkBlocks = y - topBlock;
            startPos = PositionF;

            // ceilingY is the pixel top of the highest empty row, the underside of the ceiling
            // where the thread is anchored.
            ceilingY = topBlock * 16;
            int yDistance = 90;
            
            // yDistance becomes the number of empty rows below the worm's row, stopping at the
            // first filled tile; if the worm's own tile is filled it keeps its starting value of
            // 90.
            for (int i = y; i < GlobalShare.World.CurrentRoom.Template.CollisionTileMap.GetUpperBound(1); i++)
            {
                if (GlobalShare.World.CurrentRoom.Template.CollisionTileMap[x, i].CollisionShape != TileShape.None)
                {
                    break;
                }
                yDistance = i - y;
            }
            yDistance *= 16;

            // The box is 13 pixels wide around the worm's X and starts 5 pixels below its center;
            // with three empty rows below the worm it is 48 pixels tall, and it is never taller
            // than 90.
            detectionBox = new Rectangle((int)Position.X - 6, (int)Position.Y + 5, 13, Math.Min(90, yDistance));
            DoRemoval = false;

            // generate silk
            leftStrand = new Rectangle(Utility.RandomBetween((int)Position.X - 7, (int)Position.X - 2), ceilingY, 1, Utility.RandomBetween(0, Math.Max(((silkBlocks > 1 ? silkBlocks - 1 : silkBlocks) * 16), 0)));
            rightStrand = new Rectangle(Utility.RandomBetween((int)Position.X + 2, (int)Position.X + 7), ceilingY, 1, Utility.RandomBetween(0, Math.Max(((silkBlocks > 1 ? silkBlocks - 1: silkBlocks)* 16), 0)));
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:
                    // test for player above
                    if (Utility.RectangleIntersect(GlobalShare.LocalPlayer.HitBox, detectionBox))
                    {
                        return EnemyState.Attack;
                    }
                    break;

                case EnemyState.Attack:
                    // Only the update on which it touches down kills it, so starting on the ground
                    // does not.
                    if (IsOnGround && !WasOnGround)
                    {
                        Kill(DamageInfo.Empty);
                    }
                    break;

                case EnemyState.Dead:
                    // begin to fade
                    Opacity -= 0.02f;
                    if (Opacity <= 0)
                    {
                        OverrideRemoval = false;
                    }
                    break;
            }
            return State;
        }

        // called after UpdateState if the current state does not equal the new state
        protected override void EnterState()
        {
            switch (State)
            {
                case EnemyState.Idle:
                    IgnoreGravity = true;
                    this.PlayAnimation(animation_hang);
                    IdleTimeNext = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);
                    break;

                case EnemyState.Attack:
                    SoundHelper.PlayPositional(SoundNames.GLOWWORM_PING, this.Position, 0.85f, 0, 400);
                    IgnoreGravity = false;
                    break;

                case EnemyState.Dead:
                    // OverrideRemoval stays set here and is cleared in UpdateState once the fade
                    // finishes.
                    OverrideRemoval = true;
                    TileType noDeath = TileType.Spikes | TileType.Ladder;
                    // The death effect plays only if the worm has moved from where it hung and the
                    // point check one pixel below its body passes, with spikes and ladders given
                    // as the noDeath tile types.
                    if (startPos != Position && GlobalShare.World.PointCheckSimple(new Vector2(Position.X, Position.Y + HalfHeight + 1), false, false, false, noDeath))
                    {
                        GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.EnemyDeath_Effect, new Vector2(Position.X, Position.Y + GlobalShare.WorldTileSize / 2));
                    }
                    
                    break;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // The main thread runs from the ceiling to the top of the body at the start position,
            // so it stays in place after the worm drops and fades with the same opacity.
            spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle((int)startPos.X, ceilingY, 1, 1 + (int)startPos.Y - HalfHeight - ceilingY), new Color(172, 172, 185) * 0.6f * Opacity);
            
            // strands
            spriteBatch.Draw(GlobalShare.WhitePixel, leftStrand, new Color(115, 120, 137) * 0.6f * Opacity);
            spriteBatch.Draw(GlobalShare.WhitePixel, rightStrand, new Color(115, 120, 137) * 0.6f * Opacity);
            // The body sprite is skipped once dead, leaving only the fading threads.
            if (IsAlive)
            {
                base.Draw(spriteBatch);
            }

            
        }

        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            base.DrawDebug(spriteBatch);
            if (State == EnemyState.Idle)
            {
                spriteBatch.Draw(GlobalShare.WhitePixel, detectionBox, Color.Red * 0.5f);
            }
        }
    }
}
