/*
 * Runs a small enemy that waits in Idle until the player is in range or has hurt it, then switches
 * to Attack. UpdateState never leaves Attack, and in it the puppet chases the player horizontally.
 * One timer swaps the chase for a one-to-three-second sway driven by a sine of game time. A second
 * timer plays one of two movement sounds, with random volume and pitch, every 0.1 to 0.3 s. A hit
 * plays a hit clip that hands back to the idle or dancing clip depending on the state, and it also
 * delays the next movement sound.
 */
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using welsalor.common;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Debug;

namespace Chasm.Gameplay
{
    [Category("Keep")]
    public class Puppet : Enemy
    {
        Animation2D _idleAnimation;
        Animation2D _dancingAnimation;
        Animation2D _hitAnimation;

        SoundEmitter movementSound1;
        SoundEmitter movementSound2;

        //Velocity variables
        float heading = 0;
        /// <summary>
        /// Seconds until the next sway starts. It only counts down while positive and is set to 2
        /// on entering Attack.
        /// </summary>
        float nextRandomDanceTime = 0;
        /// <summary>
        /// Seconds of sway left. While this is positive, the heading follows a sine wave instead of
        /// the player.
        /// </summary>
        float randomDanceRemaining = 0;

        /// <summary>
        /// Countdown to the next movement sound while in Attack.
        /// </summary>
        float nextSound = 0f;

        protected override SoundDescription DeathSound
        {
            get
            {
                return new SoundDescription(SoundNames.PUPPET_DIE, 0.5f, 0.0f);
            }
        }

        public Puppet()
        {
            // The puppet has a 10 by 10 body, patrols 32 units, and uses two custom blood colors.
            InitializeBody(10, 10);
            DefaultState = EnemyState.Idle;
            PatrolDistance = 32;

            BloodType = BloodType.Other;
            BloodColor1 = new Color(235, 161, 119);
            BloodColor2 = new Color(165, 101, 97);

            movementSound1 = new SoundEmitter(SoundNames.PUPPET_MOVEMENT_1, 0.8f, 0.0f, false, true, 400);
            movementSound2 = new SoundEmitter(SoundNames.PUPPET_MOVEMENT_2, 0.8f, 0.0f, false, true, 400);
        }

        protected override void LoadAnimations()
        {
            _idleAnimation = Database.GetAnimationPooled("puppet_idle", false);
            _dancingAnimation = Database.GetAnimationPooled("puppet_dancing", false);
            _hitAnimation = Database.GetAnimationPooled("puppet_hit", false);
            DeathAnimation = Database.GetAnimationPooled("puppet_die", false);

            // Both emitters are loaded together with the animations.
            movementSound1.Loaded(false);
            movementSound2.Loaded(false);
        }

        public override void Deactivate()
        {
            // Stops both movement emitters before the base deactivation runs.
            movementSound1.Deactivate();
            movementSound2.Deactivate();
            base.Deactivate();
        }

        protected override void PostHitFX()
        {
            base.PostHitFX();
            if (IsAlive)
            {
                // Only while alive, the next movement sound is pushed 0.2 s out and the hit clip
                // plays over the current one.
                nextSound = 0.2f;
                PlayAnimation(_hitAnimation);
            }
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:
                    // When the hit clip finishes in Idle, the idle clip resumes.
                    if (CurrentAnimation == _hitAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(_idleAnimation);
                        }
                    }

                    if (IsPlayerInRange || HasPlayerDamaged)
                    {
                        return EnemyState.Attack;
                    }
                    break;
                case EnemyState.Attack:
                    nextSound -= elapsed;
                    if (nextSound <= 0)
                    {
                        // A result of 0 from RandomBetween(0, 2) picks the first emitter. Any
                        // other value picks the second.
                        if (Utility.RandomBetween(0, 2) == 0)
                        {
                            movementSound1.MaxVolume = Utility.RandomBetween(0.2f, 0.3f);
                            movementSound1.Pitch = Utility.RandomBetween(-0.2f, 0.1f);
                            movementSound1.Play();
                            // The emitter is updated right after Play so it uses the puppet's
                            // current position.
                            movementSound1.Update(elapsed, Position);
                        }
                        else
                        {
                            movementSound2.MaxVolume = Utility.RandomBetween(0.2f, 0.3f);
                            movementSound2.Pitch = Utility.RandomBetween(-0.2f, 0.1f);
                            movementSound2.Play();
                            movementSound2.Update(elapsed, Position);
                        }
                        nextSound = Utility.RandomBetween(0.1f, 0.3f);
                    }

                    if (CurrentAnimation == _hitAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(_dancingAnimation);
                        }
                    }

                    float moveSpeed = 1.5f;

                    // The default heading is +1 when the player is to the right and −1 otherwise.
                    heading = (GlobalShare.LocalPlayer.Position.X > this.Position.X) ? 1 : -1;

                    // For example, entering Attack starts a 2 s wait. When it runs out, a sway
                    // lasting 1 to 3 s begins. After that sway, the next one starts after another
                    // 1 to 3 s.
                    if (nextRandomDanceTime > 0)
                    {
                        nextRandomDanceTime -= elapsed;
                        if (nextRandomDanceTime <= 0)
                        {
                            randomDanceRemaining = Utility.RandomBetween(1f, 3f);
                        }
                    }
                    if (randomDanceRemaining > 0)
                    {
                        randomDanceRemaining -= elapsed;

                        // If the player is more than 128 away, the sway is cut short. This update
                        // still uses the sine heading, and the chase resumes on the next update.
                        if (DistanceToPlayerXY.X > 128)
                        {
                            randomDanceRemaining = 0;
                        }

                        // Sin(t·2) sweeps between −1 and 1 with a period of about 3.14 s, so the
                        // puppet swings left and right.
                        heading = (float)System.Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 2);

                        if (randomDanceRemaining <= 0)
                        {
                            nextRandomDanceTime = Utility.RandomBetween(1f, 3f);
                        }
                    }

                    // HeadToFloat receives the last X velocity, a target of heading × 1.5 (between
                    // −1.5 and 1.5), and 0.1.
                    this.Velocity.X = Utility.HeadToFloat(LastVelocity.X, heading * moveSpeed, 0.1f);
                    // A velocity of exactly zero counts as facing Left.
                    this.Facing = (Velocity.X > 0) ? Direction.Right : Direction.Left;
                    break;
                default:
                    break;
            }
            return State;
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Idle:
                    PlayAnimation(_idleAnimation);
                    break;
                case EnemyState.Attack:
                    // On entry the puppet faces the player and starts dancing, with the first sway
                    // due 2 s later.
                    FacePlayer();

                    PlayAnimation(_dancingAnimation);

                    nextRandomDanceTime = 2;
                    break;
                default:
                    break;
            }
        }

        protected override void ExitState()
        {
            switch (State)
            {
                case EnemyState.Attack:
                    // AlertTime is set to 4 when leaving either attack state, before
                    // base.ExitState runs.
                    AlertTime = 4;
                    break;
                case EnemyState.Attack2:
                    AlertTime = 4;
                    break;
            }
            base.ExitState();
        }
    }
}
