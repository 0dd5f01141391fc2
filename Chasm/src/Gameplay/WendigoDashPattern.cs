/*
 * A boss attack that walks the boss toward the player and roars once the player is within
 * DashDistance on the x axis. It then charges in a straight line until it strikes a wall and is
 * stunned, after which it reports completion. UpdatePattern checks IsStunned, _isDashing and
 * IsTell in that order, with seeking as the default phase. During the dash the boss ignores walls
 * and gravity and probes its leading edge with a short raycast; Exit turns both back on. Dash
 * speeds and the tell limit are scaled by CriticalHealthMulti, and PatternReady always returns
 * true.
 */
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Chasm.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
   public class WendigoDashPattern : BossPattern
   {
      /// <summary>
      /// Top horizontal dash speed before scaling; the dash starts at DashSpeedIncrement and grows
      /// by it on each update until it reaches this.
      /// </summary>
      public float DashSpeed = 6;
      public float DashSpeedIncrement = 0.5f;
      /// <summary>
      /// Largest x distance from the player at which the roar begins.
      /// </summary>
      public int DashDistance = 300;

      public float MaxStunTime = 2;
      public float MaxTellTime = 1;

      private readonly Animation2D _dashAnimation;
      private readonly Animation2D _stunnedAnimation;
      private readonly Animation2D _wallHitAnimation;
      private readonly Animation2D _tellAnimation;

      private float _currentStunTime = 0;
      private float _currentTellTime = 0;
      private float _currentWallHitTime = 0;
      private bool _isDashing = false;

      /// <summary>
      /// The player's position captured when the roar starts; the dash heads toward this point, not
      /// toward where the player is when the dash begins.
      /// </summary>
      private Vector2 _targetPosion;
      private Vector2 HitPoint;


      public WendigoDashPattern(Boss boss)
         : base(boss)
      {
         _dashAnimation = Database.GetAnimation("wendigo_dash", false);
         // The dash animation leaves a fading trail behind the boss.
         _dashAnimation.AnimationEffect = AnimationEffect.Trail;
         _dashAnimation.TrailConfig = new TrailConfig() 
         {  
            ElapsedTime = 0, 
            FadeTime = 0.1f, 
            SpawnRate = 0.01f 
         };
         _tellAnimation = Database.GetAnimation("wendigo_roar", false);

         _wallHitAnimation = Database.GetAnimation("wendigo_wall_impact", false);

         _stunnedAnimation = Database.GetAnimation("wendigo_stun", false);
      }

      /// <summary>
      /// Update the current pattern
      /// </summary>
      /// <param name="elapsed"></param>
      /// <returns>True if the pattern is finished</returns>
      public override bool UpdatePattern(float elapsed)
      {
         // Covers both the wall-impact animation and the stunned animation that follows it.
         if (IsStunned)
         {
            // Once the impact animation ends, waits just over 0.12 s before shifting the boss and
            // switching to the stunned animation; zeroing the timer keeps this from repeating.
            if (CurrentAnimation == _wallHitAnimation && CurrentAnimation.IsFinished)
            {
               _currentWallHitTime += elapsed;
               if (_currentWallHitTime > 0.12f)
               {
                  _currentWallHitTime = 0; //reset it so we only finish this section once.

                  //make the wendigo stumble back.
                  Position = Facing == Direction.Left ? new Vector2(Position.X - 6, Position.Y + 7) : new Vector2(Position.X + 6, Position.Y + 7);
                  // Together with the 8-unit push at impact, a boss facing left ends up 2 units
                  // right of and 6 units further along Y than where it struck.
                  PlayAnimation(_stunnedAnimation);
               }
            }
            else
            {
               // The stun timer also runs while the impact animation plays and pauses only for the
               // short wait after it, so MaxStunTime is counted almost from the collision.
               _currentStunTime += elapsed;
               if (_currentStunTime > MaxStunTime)
               {
                  IsStunned = false;
                  // The only place this pattern reports completion.
                  return true;
               }
            }
         }
         else if (_isDashing)
         {
            // Set on every dashing update; Exit clears both.
            Boss.IgnoreWalls = true;
            Boss.IgnoreGravity = true;

            // The probe spans the two units just inside the leading side of the bounding box at
            // its vertical centre, so only a wall right at the edge stops the dash.
            Point ray = new Point(Facing == Direction.Left ? Boss.BoundingBox.Left + 2 : Boss.BoundingBox.Right - 2, Boss.BoundingBox.Center.Y);

            Point end = new Point(Facing == Direction.Left ? Boss.BoundingBox.Left : Boss.BoundingBox.Right, Boss.BoundingBox.Center.Y);

            Point intersect = new Point();
            bool collided = GlobalShare.World.Raycast(ray, end, ref intersect, ray.X, true, true, false, false, TileType.Normal);

            if (collided)
            {
               IsStunned = true;
               _isDashing = false;
               _currentWallHitTime = 0;

               PlayAnimation(_wallHitAnimation);

               SoundHelper.PlayPositional(SoundNames.WENDIGO_WALL_COLIDE, Position, 0.9f, 0, 400);
               SoundHelper.PlayPositional(SoundNames.WENDIGO_WALL_COLLIDE_YELP, Position, 0.85f, 0, 400);

               GlobalShare.Camera.CameraShake(0.5f, 60, 2);

               // Pushes the boss 8 units back from the wall and 1 unit toward negative Y.
               Position = Facing == Direction.Left ? new Vector2(Position.X + 8, Position.Y - 1) : new Vector2(Position.X - 8, Position.Y - 1);

            }

            // Acceleration and top speed use the same scale. With the defaults and a factor of 1,
            // the speed starts at 0.5 and reaches 6 after 11 more updates. From then on, the last
            // velocity is kept.
            float inc = DashSpeedIncrement * CriticalHealthMulti(1.2f);
            float max = DashSpeed * CriticalHealthMulti(1.2f);

            // An x speed of exactly zero takes the leftward branch.
            if (Boss.LastVelocity.X > 0)
            {
               if (Boss.LastVelocity.X < max)
               {

                  Velocity = new Vector2(Boss.LastVelocity.X + inc, Velocity.Y);
               }
               else
               {

                  Velocity = Boss.LastVelocity;

               }
            }
            else
            {
               if (Boss.LastVelocity.X > -max)
               {
                  Velocity = new Vector2(Boss.LastVelocity.X - inc, Velocity.Y);
               }
               else
               {

                  Velocity = Boss.LastVelocity;


               }
            }
         }
         else if (IsTell)
         {
            _currentTellTime += elapsed;
            // The tell ends when its animation finishes or the scaled time limit passes, whichever
            // comes first.
            if (CurrentAnimation.IsFinished || _currentTellTime > MaxTellTime * CriticalHealthMulti(0.7f))
            {
                           

               //calculate the Shot now.
               Point ray = new Point(Facing == Direction.Left ? Boss.BoundingBox.Left + 2 : Boss.BoundingBox.Right - 2, Boss.BoundingBox.Center.Y);
               // Casts from the leading edge toward the room bound along the boss's centre line
               // and keeps the intersection in HitPoint.
               Point end = new Point(Facing == Direction.Left ? Boss.RoomBounds.Left : Boss.RoomBounds.Right, Boss.BoundingBox.Center.Y);

               Point intersect = new Point();
               GlobalShare.World.Raycast(ray, end, ref intersect, ray.X, true, true, false, false, TileType.Normal);
               HitPoint = intersect.ToVector2(); // set the target

               IsTell = false;
               _isDashing = true;

               // The first dash step is one scaled increment toward _targetPosion; the dashing
               // branch builds on it from the next update.
               Velocity = new Vector2(_targetPosion.X > Position.X ? DashSpeedIncrement * CriticalHealthMulti(1.2f) : -DashSpeedIncrement * CriticalHealthMulti(1.2f), Velocity.Y);
               Facing = _targetPosion.X > Position.X ? Direction.Right : Direction.Left;
               PlayAnimation(_dashAnimation);

               SoundHelper.PlayPositional(SoundNames.WENDIGO_SHORT_GROWL, Position, 0.55f, 0.3f, 400);
            }
         }
         else
         {
            // Only horizontal distance counts, so the roar can start while the player is above or
            // below the boss.
            float distance = GetXDistance(LocalPlayer.Position, Position);

            if (distance <= DashDistance)
            {
               _currentTellTime = 0;
               IsTell = true;

               SoundHelper.PlayPositional(SoundNames.WENDIGO_ROAR, Position, 0.65f, 0.25f, 400);

               // The boss stands still for the roar, and the target is fixed at this moment.
               Velocity = Vector2.Zero;
               PlayAnimation(_tellAnimation);
               _targetPosion = LocalPlayer.Position;
               Facing = _targetPosion.X > Position.X ? Direction.Right : Direction.Left;

            }
            else
            {
               // Outside that range, the boss walks toward the player at its walk speed.
               UpdateSeek(elapsed, LocalPlayer.Position, Boss.WalkSpeed);
            }
         }

         return false;
      }

      /// <summary>
      /// Resets every phase flag and the stun and tell timers so each entry starts by seeking;
      /// _currentWallHitTime is reset at each wall hit instead.
      /// </summary>
      public override void Enter()
      {
         IsTell = false;
         _isDashing = false;
         IsStunned = false;

         PlayAnimation(Boss.WalkAnimation);
         _currentStunTime = 0;
         _currentTellTime = 0;
      }

      /// <summary>
      /// Restores the wall and gravity handling that the dash turns off, whether the pattern ends
      /// stunned or is left mid-dash.
      /// </summary>
      public override void Exit()
      {
         Boss.IgnoreWalls = false;
         Boss.IgnoreGravity = false;
      }

      public override void Initialize()
      {
         //do nothing
      }

      public override bool PatternReady()
      {
         return true; //no limitations for this one.
      }
   }
}
