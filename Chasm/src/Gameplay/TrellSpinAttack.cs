/*
 * Runs a spinning, hopping charge. Enter turns the boss to the player, plays the tell, and starts
 * it mid-hop at speed 0.4. Once Phase1 has run for a second and the tell has ended, a looping
 * hurricane sound follows the boss, and it moves along its facing while alternating upward hops
 * with short ground pauses. When the boss no longer faces the player after a random 0.5 to 2
 * second window, it slows until grounded and below speed 1, then turns back. After 3 seconds of
 * pattern time it winds down to a stop, goes idle, and finishes 0.8 seconds into Phase2.
 */
using System;
using Microsoft.Xna.Framework;
using welsalor.common;
using Chasm.Graphics;

namespace Chasm.Gameplay
{
    public class TrellSpinAttack : BossPattern
    {
        Trell _trell;
        Animation2D _spinAttack;
        Animation2D _spinAttackTell;
        /// <summary>
        /// One emitter per pattern instance, created in the constructor. LoadAnimation calls its
        /// Loaded, Pause pauses it, Phase1 and the wind-down start and stop it, and CleanUp
        /// deactivates it.
        /// </summary>
        SoundEmitter _spinSound;
        bool PatternFinished;

        /// <summary>
        /// UpdatePattern flips flip every 0.1 seconds, counted by fliptime.
        /// </summary>
        float fliptime;
        bool flip;
        float elapsedspintime;

        /// <summary>
        /// The random length, from 0.5 to 2 seconds, of the charge window before a pass of the
        /// player is checked for.
        /// </summary>
        float maxElapsedSin;

        private Vector2 _playerPos;
        /// <summary>
        /// How long the boss stays grounded before the next hop. It starts at 0.4 and drifts toward
        /// 0.2 during the charge, so the pauses shorten.
        /// </summary>
        private float _maxPauseTime;
        private bool _isJumping;
        /// <summary>
        /// One timer shared by hops and ground pauses. It is reset to 0 at each switch between the
        /// two.
        /// </summary>
        private double _elapsedJumpTime;
        private float _currentSpeed;
        /// <summary>
        /// Each hop lasts this long. It is 0.5 at the start and forced to 0 during the wind-down,
        /// so a hop in progress ends at its next check.
        /// </summary>
        private float _maxJumpTime;
        /// <summary>
        /// True while the boss is braking after passing the player, and also throughout the
        /// wind-down.
        /// </summary>
        private bool _passedPlayer;

        public TrellSpinAttack(Trell boss)
            : base(boss)
        {
            _trell = boss;
            _spinSound = new SoundEmitter(SoundNames.TRELL_HURRICANE, 0.8f, 0.1f, true, true, 400);
        }

        public override void LoadAnimation()
        {
            base.LoadAnimation();
            _spinAttack = Database.GetAnimationPooled("boss_trell_spin_fx");
            _spinAttack.AnimationEffect = AnimationEffect.Trail;
            // The spin animation draws a fading trail: 0.16-second fade, with a new trail image
            // every 0.04 seconds.
            _spinAttack.TrailConfig = new TrailConfig() { ElapsedTime = 0, FadeTime = 0.16f, SpawnRate = 0.04f };
            _spinAttackTell = Database.GetAnimationPooled("boss_trell_spin_tell");
            _spinSound.Loaded(false);
        }

        public override void Pause(bool paused)
        {
            _spinSound.TogglePause(paused);
        }

        public override void Initialize()
        {

        }

        public override void CleanUp()
        {
            base.CleanUp();
            _spinSound.Deactivate();
        }

        public override bool PatternReady()
        {
            return true;
        }

        public override bool UpdatePattern(float elapsed)
        {
            fliptime -= elapsed;
            if (fliptime <= 0)
            {
                flip = !flip;
                fliptime = 0.1f;
            }
            return PatternFinished;
        }

        public override PatternPhase UpdatePhase(float elapsed)
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    float spinTime = 1f;
                    // Both conditions are required. Phase1 has run for over a second, and the tell
                    // has finished.
                    if (ElapsedPhaseTime > spinTime && _spinAttackTell.IsFinished)
                    {
                        // Play is called only when the sound is not already playing, so the
                        // looping sound is not restarted each update. Update keeps it at the
                        // boss's position.
                        if (!_spinSound.IsPlaying)
                        {
                            _spinSound.Play();
                        }
                        _spinSound.Update(elapsed, Position);
                        if (CurrentAnimation != _spinAttack)
                        {
                            PlayAnimation(_spinAttack);
                        }
                        Vector2 newVelocity = Velocity;
                        Vector2 direction = new Vector2();

                        if (Facing == Direction.Right)
                        {
                            direction.X = 1;
                        }
                        else
                        {
                            direction.X = -1;
                        }
                        // After 3 seconds of pattern time, hops stop and speed falls toward 0.
                        // Phase2 starts only once the boss is both grounded and stopped.
                        if (ElapsedPatternTime > 3f)
                        {
                            _maxJumpTime = 0f;
                            _currentSpeed = Utility.HeadToFloat(_currentSpeed, 0, 0.08f);
                            _passedPlayer = true;
                            if (_trell.IsOnGround)
                            {
                                if (_currentSpeed <= 0)
                                {
                                    PlayAnimation(_trell.IdleAnimation);
                                    _trell.FacePlayer();
                                    _spinSound.Stop();
                                    return PatternPhase.Phase2;
                                }
                            }
                        }
                        // Braking: hopping is cancelled, gravity comes back, and speed falls
                        // toward 0. The boss turns to face the player once it is grounded and
                        // below 1, then resumes the charge.
                        if (_passedPlayer)
                        {
                            _currentSpeed = Utility.HeadToFloat(_currentSpeed, 0, 0.06f);
                            _isJumping = false;
                            _trell.IgnoreGravity = false;
                            _trell.IgnoreIsOnGround = false;
                            if (_trell.IsOnGround && _currentSpeed <= 1f)
                            {
                                _trell.FacePlayer();
                                _passedPlayer = false;
                            }
                        }
                        else
                        {
                            _maxPauseTime = Utility.HeadToFloat(_maxPauseTime, 0.2f, 0.002f);
                            if (!_isJumping)
                                _currentSpeed = Utility.HeadToFloat(_currentSpeed, 2, 0.2f);
                            elapsedspintime += elapsed;
                            if (elapsedspintime > maxElapsedSin)
                            {
                                // When the window expires but the boss still faces the player, the
                                // check repeats on every update until it no longer does.
                                if (!_trell.IsFacingPlayer)
                                {

                                    maxElapsedSin = Utility.RandomBetween(0.5f, 2f);
                                    elapsedspintime = 0f;
                                    _passedPlayer = true;
                                }
                            }
                        }
                        newVelocity.X = direction.X * _currentSpeed;
                        // During a hop, gravity and ground checks are off and Y velocity is fixed
                        // at -2, until the shared timer passes _maxJumpTime.
                        if (_isJumping)
                        {
                            _trell.IgnoreGravity = true;
                            _trell.IgnoreIsOnGround = true;
                            newVelocity.Y = -2;

                            if (_elapsedJumpTime > _maxJumpTime)
                            {
                                _elapsedJumpTime = 0;
                                _isJumping = false;
                            }
                        }
                        else if (!_passedPlayer)
                        {
                            _trell.IgnoreGravity = false;
                            _trell.IgnoreIsOnGround = false;
                            bool isgrounded = _trell.IsOnGround;
                            if (isgrounded)
                            {
                                // Once grounded for longer than _maxPauseTime, the next hop
                                // starts.
                                if (_elapsedJumpTime > _maxPauseTime)
                                {
                                    _elapsedJumpTime = 0;
                                    _isJumping = true;
                                }
                            }

                        }
                        Velocity = newVelocity;
                        // The timer is advanced after the checks, so a reset to 0 above counts
                        // from this update.
                        _elapsedJumpTime += elapsed;
                    }
                    break;
                case PatternPhase.Phase2:
                    if (ElapsedPhaseTime > 0.8f)
                    {
                        // Phase2 is a 0.8-second idle pause after the boss stops.
                        PatternFinished = true;
                    }
                    break;
                case PatternPhase.Phase3:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return base.UpdatePhase(elapsed);
        }

        public override void EnterPhase()
        {
            base.EnterPhase();
        }

        public override void Enter()
        {
            // Enter sets up each run from scratch. _isJumping starts true, so the charge opens
            // with a hop lasting up to 0.5 seconds.
            maxElapsedSin = Utility.RandomBetween(0.5f, 2f);
            PatternFinished = false;
            IntializePhase1();

            _playerPos = LocalPlayer.PositionF;
            _currentSpeed = 0.4f;
            _elapsedJumpTime = 0;
            _isJumping = true;
            _maxJumpTime = 0.5f;
            _maxPauseTime = 0.4f;
            _passedPlayer = false;
            _trell.FacePlayer();
            PlayAnimation(_spinAttackTell);
        }

        public override void Exit()
        {

        }
    }
}
