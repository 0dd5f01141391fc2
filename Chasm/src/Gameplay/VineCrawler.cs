/*
 * An enemy that climbs up and down ladder tiles. It snaps to the centre of its spawn tile column,
 * pauses half a second in Idle, then flips direction and moves vertically in Patrol. It stops
 * again when the tile just beyond its next position is not a ladder. A random 3–6 second timer
 * plays its looping chirp in every state, and drawing flips the sprite vertically while it heads
 * down.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Debug;
using welsalor.common;
using System.Collections.Generic;
using Chasm.Graphics;

namespace Chasm.Gameplay
{
    [Category("Gardens")]
    public class VineCrawler : Enemy
    {
        internal Animation2D idleAnimation;
        
        Direction currentDirection;

        float nextChirp;

        public VineCrawler()
        {
            InitializeBody(16, 16);
            PatrolDistance = 96;
            DefaultState = EnemyState.Idle;
            IgnoreGravity = true;
            IgnorePlatforms = true;
            IsGroundEnemy = false;
        }

        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);
            
            // Snaps X to the centre of its 16 px column: spawn X 37 gives column 2 (integer
            // division) and X 40.
            int tx = ((int)info.SpawnPosition.X / 16);
            
            PositionF.X = (tx * 16) + (16/2);
            
            // Picks Down when the roll is 0 and Up otherwise; the first Idle flips it before any
            // movement.
            currentDirection = Utility.RandomBetween(0, 2) == 0 ? Direction.Down : Direction.Up;

            nextChirp = Utility.RandomBetween(3, 6);
        }

        public override SpawnData FindSpawnPosition(List<EnemyInfo> enemies, RoomInstance room, EnemySpawnData data, Rectangle spawnZone, bool ignoreRadius)
        {                    
            // The zone's centre is multiplied by 16 to get the spawn point.
            Vector2 target = spawnZone.Center.ToVector2() * 16;
            
            for (int i = 0; i < enemies.Count; i++)
            {
                float radius = data.SpawnRadiusMod(room.DifficultyModifier);
                EnemyInfo info = enemies[i];
                Vector2 center = info.SpawnPosition;
                float size = Database.GetEnemyData(info.EnemyType).SpawnRadiusMod(room.DifficultyModifier);
                
                // Rejects the spot if its spawn circle overlaps the circle of any enemy already in
                // the list, both radii scaled by the room's difficulty modifier.
                if (Utility.CircleIntersect(target, radius, center, size))
                {
                    return new SpawnData();
                }
            }

            return new SpawnData(target);
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();
            
            idleAnimation = Database.GetAnimationPooled("vinewalker_walk");
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            nextChirp -= elapsed;

            if (nextChirp < 0)
            {
                SoundHelper.PlayPositional(SoundNames.VINE_CRAWLER_LOOP, Position, 0.15f, 0, 400);
                
                nextChirp = Utility.RandomBetween(3, 6);
            }
            
            switch(State)
            {
                case EnemyState.Idle:
                    if (ElapsedStateTime > 0.5f)
                    {
                        // Direction flips each time Idle ends, so after reaching the end of a
                        // ladder run the crawler goes back the way it came.
                        currentDirection = currentDirection == Direction.Up ? Direction.Down : Direction.Up;
                        return EnemyState.Patrol;
                    }
                    break;
                
                case EnemyState.Patrol:
                
                    if (currentDirection == Direction.Down)
                    {
                        Velocity.Y = Speed;

                        // Looks 8 px past the next position in the travel direction; any tile
                        // other than a ladder ends the move and returns to Idle.
                        if (GlobalShare.World.GetTileType(Position + Velocity + new Vector2(0, 8)) != TileType.Ladder)
                        {
                            return EnemyState.Idle;
                        }
                    }
                    else
                    {
                        Velocity.Y = -Speed;

                        if (GlobalShare.World.GetTileType(Position + Velocity + new Vector2(0, -8)) != TileType.Ladder)
                        {
                            return EnemyState.Idle;
                        }
                    }
                
                    break;
            }

            return State;
        }

        protected override void EnterState()
        {
            switch (State)
            {
                case EnemyState.Idle:
                    PlayAnimation(idleAnimation);
                    // The idle look is the walk animation held stopped.
                    idleAnimation.Stop();
                    break;
                
                case EnemyState.Patrol:
                    PlayAnimation(idleAnimation);
                    break;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            CurrentAnimation.Draw(spriteBatch, Position, currentDirection == Direction.Down ? SpriteEffects.FlipVertically : SpriteEffects.None);
        }
    }
}
