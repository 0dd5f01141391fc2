/*
 * A boss attack in which the boss vanishes, reappears beside the player after a random wait, and
 * shows an eyes animation as a warning. It then makes a round of lunging slashes and idles before
 * reporting completion. Enter starts the disappear animation. UpdatePattern then picks its phase
 * from _isIdle, _isAttacking, IsTell and the current animation, checked in that order: hidden
 * wait, tell, attack or idle. The boss stays invisible and ignores collisions from the end of the
 * disappear animation until the first slash; Exit turns both back on. Timings and lunge speed are
 * scaled by CriticalHealthMulti.
 */
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
   public class WendigoMeleeAttackPattern : BossPattern
   {

      public int AttackMaxDistance = 30;

      public int Damage = 100;

      public float MaxTellTime = 1;
      public float MaxApearTime = 2;

      private readonly Animation2D Attack1Animation;
      private readonly Animation2D Attack2Animation;

      private Animation2D eyesAnimation;
      private Animation2D disapearAnimation;

      /// <summary>
      /// Base idle time after the last slash of a round, before the pattern reports it is finished.
      /// </summary>
      private float _maxIdleTime = 1.5f;

      private float _cIdleTime = 0;
      private float _cAppearTime = 0;
      private float _cMaxApearTime = 0;
      private float _currentTellTime = 0;

      private bool _isIdle = false;
      private bool _isAttacking = false;

      /// <summary>
      /// Upper value passed to RandomBetween when the tell picks how many slashes the round has.
      /// </summary>
      private int maxMeleeAttacks = 1;

      /// <summary>
      /// Number of slashes in the current round, chosen when each tell ends.
      /// </summary>
      private int cMaxMeleeAttacks = 4;
      private int cCurrentMeleeAttacks = 0;

      /// <summary>
      /// Flipped by each slash so the two attack animations alternate; Enter does not reset it, so
      /// the alternation carries across rounds.
      /// </summary>
      private bool _firstAttack = true;

      private float _pauseMaxTime = 0.5f;
      private float _cpauseTime = 0;

      private bool finishedAttack;

      /// <summary>
      /// Starting lunge speed before scaling; each slash restarts at this value and then slows.
      /// </summary>
      private float _attackMoveSpeed = 3;
      private float currentSpeed;

      public WendigoMeleeAttackPattern(Boss boss)
         : base(boss)
      {
         Attack1Animation = Database.GetAnimation("wendigo_attack1", false);
         Attack2Animation = Database.GetAnimation("wendigo_attack2", false);

         eyesAnimation = Database.GetAnimation("wendigo_eyes", false);
         disapearAnimation = Database.GetAnimation("wendigo_dis", false);
      }

      /// <summary>
      /// Makes the boss visible and solid again, starts the next slash animation with its sounds,
      /// and resets the lunge speed.
      /// </summary>
      void InitiateAttack()
      {
         Boss.IsVisible = true;
         Boss.IgnoreCollisions = false;

         finishedAttack = false;

         _isAttacking = true;


         if (_firstAttack)
         {
            PlayAnimation(Attack1Animation);
            _firstAttack = false;
         }
         else
         {
            PlayAnimation(Attack2Animation);
            _firstAttack = true;
         }


         SoundHelper.PlayPositional(SoundNames.WENDIGO_SLASH, Position, 0.7f, welsalor.common.Utility.RandomBetween(0.5f, 1.0f), 400);
         SoundHelper.PlayPositional(SoundNames.WENDIGO_SHORT_GROWL, Position, 0.6f, 0, 400);

         currentSpeed = _attackMoveSpeed * CriticalHealthMulti(1.2f);
      }

      public override bool UpdatePattern(float elapsed)
      {
         if (_isIdle)
         {
            _cIdleTime += elapsed;
            // The only place this pattern reports completion.
            if (_cIdleTime > _maxIdleTime * CriticalHealthMulti(0.9f))
            {
               _isIdle = false;

               return true;

            }
         }
         else if (_isAttacking)
         {
            //update attack!
            if (finishedAttack)
            {
               Velocity = new Vector2(0, 0);

               // After each slash, the boss stands still for just over _pauseMaxTime before the
               // slash is counted. With one slash in the round, the count reaches 1 after the
               // first pause and the boss goes idle.
               _cpauseTime += elapsed;
               if (_cpauseTime > _pauseMaxTime)
               {
                  _cpauseTime = 0;

                  cCurrentMeleeAttacks++;
                  if (cCurrentMeleeAttacks >= cMaxMeleeAttacks)
                  {
                     _isIdle = true;
                     _cIdleTime = 0;
                     _isAttacking = false;
                  }
                  else
                  {
                     InitiateAttack();
                  }
               }
            }
            else
            {
               // Switching to the idle animation marks the slash as done, so this check fires only
               // while a slash animation plays.
               if (CurrentAnimation == Attack1Animation || CurrentAnimation == Attack2Animation)
               {
                  if (CurrentAnimation.IsFinished)
                  {
                     finishedAttack = true;

                     PlayAnimation(Boss.IdleAnimation);
                  }
               }

               Velocity = Boss.LastVelocity;
                              
               // The lunge slows linearly and stops at zero; with a factor of 1 it drops from 3 by
               // 0.1 per update and stops after 30 updates.
               if (currentSpeed > 0)
               {
                  float reduce = 0.1f * CriticalHealthMulti(1.2f);
                  if (currentSpeed - reduce < 0)
                  {
                     currentSpeed = 0;
                  }
                  else
                  {
                     currentSpeed -= reduce;
                  }
               }
                   
               // Direction comes from Facing, which the tell turned toward the player; vertical
               // speed stays zero during the lunge.
               if (Facing == Direction.Right)
               {
                  Velocity = new Vector2(currentSpeed, 0);
               }
               else
               {
                  Velocity = new Vector2(-currentSpeed, 0);
               }
              
            }
         }
         else if (IsTell)
         {
            // The eyes animation is advanced here by hand, since it is separate from the boss's
            // current animation.
            eyesAnimation.Update(elapsed);

            _currentTellTime += elapsed;
            if (CurrentAnimation.IsFinished || _currentTellTime > MaxTellTime * CriticalHealthMulti(0.7f))
            {
               IsTell = false;

               InitiateAttack();

               // The counters are reset after the first slash has started; that slash is counted
               // when its pause ends.
               cCurrentMeleeAttacks = 0;
               _cpauseTime = 0;

               cMaxMeleeAttacks = Utility.RandomBetween(1, maxMeleeAttacks);

               // Facing is set toward the player once per round, and the following slashes keep
               // it.
               Facing = LocalPlayer.Position.X > Position.X ? Direction.Right : Direction.Left;
            }
         }
         else if (CurrentAnimation == disapearAnimation)
         {
            if (CurrentAnimation.IsFinished)
            {
               // The boss is hidden and non-colliding from here until InitiateAttack, including
               // the whole tell.
               Boss.IsVisible = false;
               Boss.IgnoreCollisions = true;


               // Random wait before reappearing; with MaxApearTime 2 and a factor of 1, it is
               // drawn between 0.5 and 2 seconds.
               _cMaxApearTime = welsalor.common.Utility.RandomBetween(0.5f, MaxApearTime) * CriticalHealthMulti(0.5f);
               _cAppearTime = 0;

               // Leaving the disappear animation sends later updates to the waiting branch.
               PlayAnimation(Boss.WalkAnimation);
            }
         }
         else
         {
            _cAppearTime += elapsed;
            if (_cAppearTime >= _cMaxApearTime)
            {
               // Picks at random which side of the player to appear on.
               bool left = welsalor.common.Utility.RandomBetween(0, 2) == 0;

               // Aims at where the player will be after one more step at its current velocity.
               var ppos = LocalPlayer.Position + LocalPlayer.Velocity;

               if (left)
               {
                  // If the chosen side is within 38 units of the map edge, the boss appears on the
                  // other side instead. For example, with MapLeft at 0 and the player at x 30, the
                  // test 30 − 38 > 0 fails, so the boss appears at the predicted x plus 32.
                  if (LocalPlayer.Position.X - 38 > Boss.MapLeft)
                  {
                     Position = new Vector2(ppos.X - 32, Boss.GroundPosition.Y);
                  }
                  else
                  {
                     Position = new Vector2(ppos.X + 32, Boss.GroundPosition.Y);
                  }
               }
               else
               {
                  if (LocalPlayer.Position.X + 38 < Boss.MapRight)
                  {
                     Position = new Vector2(ppos.X + 32, Boss.GroundPosition.Y);
                  }
                  else
                  {
                     Position = new Vector2(ppos.X  - 32, Boss.GroundPosition.Y);
                  }
               }

               // Stops the boss and starts the tell at the new spot while it is still invisible.
               Velocity = Vector2.Zero;

               IsTell = true;
               eyesAnimation.Play();

               SoundHelper.PlayPositional(SoundNames.WENDIGO_APPEAR, Position, 1.0f, 0, 400);

               _currentTellTime = 0;

            }

         }

         return false;
      }

      public override void Draw(SpriteBatch sb)
      {
         base.Draw(sb);

         // The eyes are drawn at the boss's ground position during the tell, mirrored when the
         // boss faces right.
         if (IsTell)
         {
            bool flip = Facing == Direction.Right;
            eyesAnimation.Draw(sb, Boss.GroundPosition, flip, 0, Color.White);
         }
      }

      /// <summary>
      /// Starting the disappear animation routes the next updates into the branch that hides the
      /// boss.
      /// </summary>
      public override void Enter()
      {
         SoundHelper.PlayPositional(SoundNames.WENDIGO_DISAPPEAR, Position, 1.0f, 0, 400);

         PlayAnimation(disapearAnimation);

         IsTell = false;
         _isAttacking = false;
         _isIdle = false;
      }

      /// <summary>
      /// Restores visibility and collisions in case the pattern is left while the boss is hidden.
      /// </summary>
      public override void Exit()
      {
         Boss.IsVisible = true;
         Boss.IgnoreCollisions = false;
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
