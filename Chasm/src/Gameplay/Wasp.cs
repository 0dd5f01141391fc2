/*
 * A flying enemy that hovers near where it spawned and dives at the player once in range. After
 * landing a hit it retreats to a point above and past the player before hovering again.
 * HeadToPosition moves it toward TargetPosition in Seek and Attack, while Idle runs its own wobble
 * around the current position. A looping buzz follows the wasp each update and is stopped, paused
 * and deactivated along with it. On death it falls under gravity, plays a landing animation and
 * holds off removal until its death flames start.
 */
using welsalor.common.Debug;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using Chasm.Graphics;


namespace Chasm.Gameplay
{
    [Category("Gardens")]
    public class Wasp : FloatyEnemy
    {
        Animation2D _idleAnimation;
        Animation2D _hitAnimation;
        Animation2D _dieAnimation;
        Animation2D _dieHitGroundAnimation;
        
        SoundEmitter buzzLoop;

        bool wasInSight;

        /// <summary>
        /// Horizontal wobble offset currently added to PositionF, kept between -4 and 4;
        /// CustomHoverLogic removes it before each step.
        /// </summary>
        float _hoverOffsetX;
        bool _floatLeft;

        public Wasp()
        {
            InitializeBody(12, 12);
            DefaultState = EnemyState.Idle;
            UseChangeSpeed = true;
            DeathFlamesDisabled = true;

            buzzLoop = new SoundEmitter(SoundNames.WASP_LOOP, 0.7f, 0.3f, true, true, 180);
        }

        protected override void LoadAnimations()
        {
            _idleAnimation = Database.GetAnimationPooled("wasp_idle");
            _hitAnimation = Database.GetAnimationPooled("wasp_hit");
            _dieAnimation = Database.GetAnimationPooled("wasp_die");
            _dieHitGroundAnimation = Database.GetAnimationPooled("wasp_die_hitground");

            buzzLoop.Loaded();
            // The buzz starts as soon as animations load, not when the wasp first acts.
            buzzLoop.Play();

            base.LoadAnimations();
        }

        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);
            
            ChangeState(EnemyState.Idle);
            
            ChangeSpeed = 0.06f;
            IgnoreGravity = true;
            IgnoreWalls = true;

            // Starts 40 px above the floor found from its position.
            PositionF = GlobalShare.World.FindFloor(Position).Subtract(0, 40);
        }

        public override void Deactivate()
        {
            buzzLoop.Deactivate();
            
            base.Deactivate();
        }

        public override void Pause(bool paused)
        {
            buzzLoop.TogglePause(paused);
        }

        protected override void EnterState()
        {
            switch (State)
            {
                case EnemyState.Attack:
                    FacePlayer();
                    break;

                case EnemyState.Idle:
                    PlayAnimation(_idleAnimation);
                    break;

                case EnemyState.Dead:
                    buzzLoop.Stop();
                    
                    OverrideRemoval = true;
                    PlayAnimation(_dieAnimation);
                    IgnoreGravity = false;
                    IgnoreWalls = false;
                    break;
            }
        }

        protected override bool CheckForPlayerHits()
        {
            bool result = base.CheckForPlayerHits();

            if (result && State == EnemyState.Attack)
            {
                // After a hit during Attack, the wasp retreats to 40 px above the player, carried
                // 48–64 px further in its direction of travel. At X 300 moving right, the target X
                // lands between 348 and 364.
                TargetPosition = new Vector2(Position.X, GlobalShare.LocalPlayer.PositionF.Y - 40);
                
                float newX = TargetPosition.X + (Velocity.X > 0 ? Utility.RandomBetween(48, 64) : Utility.RandomBetween(-64, -48));
                
                TargetPosition.X = newX;
                
                AlertTime = 3;
                ChangeState(EnemyState.Seek);
            }

            return result;
        }

        protected override void PostHitFX()
        {
            base.PostHitFX();

            PlayAnimation(_hitAnimation);
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            buzzLoop.Update(elapsed, Position);
            
            if (IsAlive)
            {
                // Hit and other one-off animations fall back to idle once they finish, unless the
                // wasp is stunned.
                if (CurrentAnimation.IsFinished && CurrentAnimation != _idleAnimation && !IsStunned)
                {
                    PlayAnimation(_idleAnimation);
                }
            }

            switch (State)
            {
                case EnemyState.Idle:

                    CustomHoverLogic();
                    
                    // Attacks only after IdleTimeNext seconds of hovering; arriving from Seek sets
                    // this to 1.
                    if (ElapsedStateTime >= IdleTimeNext)
                    {
                        if (IsPlayerInRange || HasPlayerDamaged)
                        {
                            return EnemyState.Attack;
                        }
                    }
                    break;

                case EnemyState.Seek:
                    HeadToPosition(elapsed);

                    // Within 4 px counts as arrived.
                    if (Vector2.Distance(Position, TargetPosition) < 4f)
                    {
                        IdleTimeNext = 1;
                        return EnemyState.Idle;
                    }

                    break;

                case EnemyState.Attack:
                    TargetPosition = new Vector2(GlobalShare.LocalPlayer.PositionF.X,
                                                                                   GlobalShare.LocalPlayer.PositionF.Y - 5);
                    bool isInSite = IsPlayerInSightDistance;

                    // Just lost sight of player, watch out!
                    if (wasInSight && !isInSite)
                    {
                        AlertTime = 2;
                    }

                    // With the player out of range and no damage taken, the wasp gives up and
                    // flies back to its spawn position.
                    if (!IsPlayerInRange && !HasPlayerDamaged)
                    {
                        TargetPosition = Info.SpawnPosition;
                        return EnemyState.Seek;
                    }

                    HeadToPosition(elapsed);

                    // Stored after the check so the next update can spot the moment sight is lost.
                    wasInSight = isInSite;

                    break;

                case EnemyState.Dead:

                    // Touching the ground switches once to the landing animation and restarts the
                    // state timer.
                    if (IsOnGround && CurrentAnimation != _dieHitGroundAnimation)
                    {
                        PlayAnimation(_dieHitGroundAnimation);
                        ElapsedStateTime = 0;
                    }

                    if (CurrentAnimation == _dieHitGroundAnimation && CurrentAnimation.IsFinished)
                    {
                        // OverrideRemoval was set on death to keep the body around. It is released
                        // here once the landing animation has finished and at least 0.3 seconds
                        // have passed since landing.
                        if (ElapsedStateTime > 0.3f)
                        {
                            OverrideRemoval = false;
                            
                            PlayDeathFlames();
                        }
                    }
                    break;
            }

            return State;
        }
        
        protected void CustomHoverLogic()
        {
            // The previous offsets are taken off first and the new ones added at the end, so the
            // wobble moves around a fixed point instead of drifting.
            PositionF = new Vector2(PositionF.X - _hoverOffsetX, PositionF.Y - _hoverOffset);
            
            if (_floatUp)
            {
                // Each axis eases toward -4 or 4 at a random rate per frame and switches target
                // when the call reports true, giving an uneven bob.
                if (Utility.HeadToFloat(ref _hoverOffset, -4, Utility.RandomBetween(0.15f, 0.3f)))
                {
                    _floatUp = false;
                }
            }
            else
            {
                if (Utility.HeadToFloat(ref _hoverOffset, 4, Utility.RandomBetween(0.15f, 0.3f)))
                {
                    _floatUp = true;
                }
            }
            
            if (_floatLeft)
            {
                if (Utility.HeadToFloat(ref _hoverOffsetX, -4, Utility.RandomBetween(0.1f, 0.2f)))
                {
                    _floatLeft = false;
                }
            }
            else
            {
                if (Utility.HeadToFloat(ref _hoverOffsetX, 4, Utility.RandomBetween(0.1f, 0.2f)))
                {
                    _floatLeft = true;
                }
            }

            PositionF = new Vector2(PositionF.X + _hoverOffsetX, PositionF.Y + _hoverOffset);
        }

        public override bool Update(float elapsed)
        {
            bool result = base.Update(elapsed);
            return result;
        }

        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            base.DrawDebug(spriteBatch);

            spriteBatch.DrawPosition(TargetPosition, Color.Red);
        }
    }
}
