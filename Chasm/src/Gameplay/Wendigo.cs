/*
 * Defines the mines boss: a scripted intro, a pattern-driven fight and a scripted death. The
 * constructor builds three pattern objects and shares them across four PatternCombo lists, and
 * Initialize makes the first combo current. IntroSequence and DeathSequence are step machines,
 * each with its own PatternPhase field and both using the timer _currentIntroTime; each returns
 * true when its sequence is done. Update moves the boss back above its spawn point whenever the
 * bottom-centre of its box leaves the camera view. PlayAnimation resizes the body to each
 * animation's frame while the boss is alive.
 */
namespace Chasm.Gameplay
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using welsalor.common;
    using welsalor.common.Debug;
    using welsalor.common.Scripting;
    using welsalor.common.Scripting.Attributes;
    using Chasm.Graphics;

    [Category("Mines")]
    [ScriptEntity(true)]
    public class Wendigo : Boss
    {
        Animation2D _eyesAnimation;
        Animation2D _roarAnimation;
        Animation2D _roarAnimationTrans;
        Animation2D _introEatingAnimation;
        Animation2D _introTurnAnimation;
        Animation2D _introThrowBoneAnimation;
        Animation2D _introStandAnimation;
        Animation2D deathLoopAnimation, deathAnimation;
        /// <summary>
        /// Timer shared by IntroSequence and DeathSequence. Each phase change that needs a fresh
        /// count resets it to 0.
        /// </summary>
        float _currentIntroTime;
        /// <summary>
        /// Current steps of the intro and death sequences, both reset to Phase1 in Initialize.
        /// </summary>
        PatternPhase introPhase;
        PatternPhase deathPhase;
        /// <summary>
        /// Time since the last explosion burst in the death sequence.
        /// </summary>
        float deathSoundElapsed;

        public Wendigo()
        {
            this.InitializeBody(20, 47);
            WendigoDashPattern pDash = new WendigoDashPattern(this);
            WendigoMeleeAttackPattern pAttack = new WendigoMeleeAttackPattern(this);
            // Each pattern is created once, and the same instance is placed in several combos,
            // sometimes more than once in a single combo. Any fields a pattern keeps are therefore
            // shared across all those uses.
            WendigoRockPoundPattern pRock = new WendigoRockPoundPattern(this);

            this.Patterns.Add(new PatternCombo(new List<BossPattern> { pAttack, pAttack, pDash }));
            this.Patterns.Add(new PatternCombo(new List<BossPattern> { pDash, pDash, pAttack, pRock }));
            this.Patterns.Add(new PatternCombo(new List<BossPattern> { pDash, pAttack, pDash, pAttack, pRock }));
            this.Patterns.Add(new PatternCombo(new List<BossPattern> { pAttack, pRock, pDash }));
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();

            // Walking and idling use the same idle animation. base.LoadAnimations runs first, so
            // these assignments take precedence.
            this.WalkAnimation = Database.GetAnimationPooled("wendigo_idle");
            this.IdleAnimation = Database.GetAnimationPooled("wendigo_idle");
            this._eyesAnimation = Database.GetAnimationPooled("wendigo_eyes");
            this._roarAnimation = Database.GetAnimationPooled("wendigo_roar");
            this._roarAnimationTrans = Database.GetAnimationPooled("wendigo_roartrans");
            this._introEatingAnimation = Database.GetAnimationPooled("wendigo_intro_1_eating");
            this._introTurnAnimation = Database.GetAnimationPooled("wendigo_intro_2_turn");
            this._introThrowBoneAnimation = Database.GetAnimationPooled("wendigo_intro_3_throwbone");
            this._introStandAnimation = Database.GetAnimationPooled("wendigo_intro_4_standup");
            this.deathAnimation = Database.GetAnimationPooled("wendigo_death");
            this.deathLoopAnimation = Database.GetAnimationPooled("wendigo_death_loop");
        }

        public override bool Update(float elapsed)
        {
            Rectangle camvp = GlobalShare.Camera.ViewPort;
            Rectangle bnds = this.BoundingBox;

            // Reset spawn
            if(!camvp.Contains(bnds.Center.X, this.BoundingBox.Bottom))
            {
                // While the bottom-centre of the body is outside the camera view, each update
                // moves the boss to the spawn X and a Y 130 less than the spawn Y. For example, a
                // spawn of (400, 300) gives (400, 170).
                this.PositionF = new Vector2(this.SpawnPosition.X, this.SpawnPosition.Y - 130);
            }
            return base.Update(elapsed);
        }

        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);

            // Resetting the timer and both phases lets a re-initialized boss replay its intro and
            // death from the start.
            this._currentIntroTime = 0f;
            this.introPhase = PatternPhase.Phase1;
            this.deathPhase = PatternPhase.Phase1;

            // The eating animation started here is what plays during intro Phase1.
            this.PlayAnimation(this._introEatingAnimation);

            // Gravity, wall collision and ground detection are all enabled for this boss.
            this.IgnoreGravity = false;
            this.IgnoreWalls = false;
            this.IgnoreIsOnGround = false;

            Console.WriteLine(string.Format("SpawnPoint : x:{0} Y:{1}", this.Position.X, this.Position.Y));

            // The fight starts from the first combo: attack, attack, dash.
            this.CurrentCombo = Patterns[0];
        }

        protected override bool IntroSequence(float elapsed)
        {
            // The boss turns toward the player on every intro update. Each timed step below waits
            // on _currentIntroTime and resets it when it moves on.
            this.FacePlayer();
            this._currentIntroTime += elapsed;
            switch (this.introPhase)
            {
                case PatternPhase.Phase1: // Eating delay
                {
                    if (this._currentIntroTime > 1f)
                    {
                        this._currentIntroTime = 0f;
                        introPhase = PatternPhase.Phase2;
                    }
                    break;
                }
                case PatternPhase.Phase2: // Turn around animation
                {
                    if (this._currentIntroTime > 1f)
                    {
                        PlayAnimation(this._introTurnAnimation);
                        this._currentIntroTime = 0f;
                        introPhase = PatternPhase.Phase3;
                        SoundHelper.PlayPositional(SoundNames.WENDIGO_BURP, this.Position, 1f, 0f, 400f);
                    }
                    break;
                }
                case PatternPhase.Phase3: // Throw bone
                {
                    if (this._currentIntroTime > 1f)
                    {
                        PlayAnimation(this._introThrowBoneAnimation);
                        // The bone starts at the animation's Bone reference point relative to
                        // GroundPosition and flies at velocity (30, 10) under normal gravity. It
                        // is destroyed on its first collision, playing the impact sound.
                        Vector2 throwArmPosition = _introThrowBoneAnimation.GetReference(this.GroundPosition,"Bone");
                        var projectile = GlobalShare.World.ProjectileManager.GetProjectile();
                        projectile.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("wendigo_intro_bone"), throwArmPosition, new Vector2(30f, 10f));
                        projectile.Gravity = GameSettings.Gravity;
                        projectile.KillOnCollision = true;
                        projectile.DeathSound = new SoundDescription(SoundNames.WENDIGO_BONE_IMPACT, 1f, 0f);
                        this._currentIntroTime = 0f;
                        introPhase = PatternPhase.Phase4;
                    }
                    break;
                }
                case PatternPhase.Phase4: // Stand up
                {
                    // Phase4 does not reset the timer, so the stand-up starts 0.6 seconds after
                    // the bone throw.
                    if(this._currentIntroTime > 0.6f)
                    {
                        this.PlayAnimation(this._introStandAnimation);
                        this.introPhase = PatternPhase.Phase5;
                    }
                    break;
                }
                case PatternPhase.Phase5:
                {
                    // Phase5 waits on the stand-up animation itself rather than on time, then
                    // resets the timer for the roar.
                    if (this._introStandAnimation.IsFinished)
                    {
                        this.PlayAnimation(this._roarAnimationTrans);
                        this._currentIntroTime = 0f;
                        this.introPhase = PatternPhase.Phase6;
                    }
                    break;
                }
                case PatternPhase.Phase6:
                {
                    // The roar loop follows the roar transition once that finishes. The intro ends
                    // 1.2 seconds after the transition started, whether or not the roar loop has
                    // begun.
                    if (CurrentAnimation == this._roarAnimationTrans && _roarAnimationTrans.IsFinished)
                    {
                        this.PlayAnimation(this._roarAnimation);
                    }
                    if(this._currentIntroTime > 1.2f)
                    {
                        // Returning true ends the intro. Adding up the waits, it lasts about 4.8
                        // seconds plus the length of the stand-up animation.
                        return true;
                    }
                    break;
                }
            }
            return false;
        }

        protected override bool DeathSequence(float elapsed)
        {
            _currentIntroTime += elapsed;
            switch (this.deathPhase)
            {
                case PatternPhase.Phase1:
                {
                    // Phase1 lasts one update: it starts the death loop and zeroes the shared
                    // timer.
                    this.PlayAnimation(this.deathLoopAnimation);
                    deathPhase = PatternPhase.Phase2;
                    _currentIntroTime = 0f;
                    break;
                }
                case PatternPhase.Phase2:
                {
                    deathSoundElapsed += elapsed;
                    // Explosion bursts come more than 0.15 seconds apart, each with a sound, a
                    // camera shake and a large explosion within 20 units of the boss. The 3
                    // seconds of Phase2 therefore hold at most about 20 bursts.
                    if (deathSoundElapsed > 0.15f)
                    {
                        deathSoundElapsed = 0f;
                        SoundHelper.PlayPositional(SoundNames.DIE, this.Position, 0.5f, 0f, 400f);
                        GlobalShare.Camera.CameraShake(0.1f, 100f, 2);
                        GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_bigexplosion"), new Vector2(Utility.RandomBetween(-20, 20) + this.Position.X, Utility.RandomBetween(-20, 20) + this.Position.Y));
                    }

                    // After 3 seconds of bursts, the one-shot death animation takes over.
                    if (_currentIntroTime > 3f)
                    {
                        PlayAnimation(deathAnimation);
                        deathPhase = PatternPhase.Phase3;
                    }

                    break;
                }
                case PatternPhase.Phase3:
                {
                    // The death cry plays once, on the update where frame 14 of the death
                    // animation first shows.
                    if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 14)
                    {
                        SoundHelper.PlayPositional(SoundNames.WENDIGO_DEATH, this.Position, 1f, 0f, 400f);
                    }

                    // Returning true once the death animation finishes ends the sequence.
                    if (CurrentAnimation.IsFinished)
                        return true;
                    break;
                }
            }
            return false;
        }

        public override void PlayAnimation(Animation2D animation, Action callback = null, bool reverse = false)
        {
            // The base PlayAnimation is not called; this override sets and starts the animation
            // itself.
            this.CurrentAnimation = animation;
            // The body is resized to each animation's frame size only while the boss is alive, so
            // the death animations keep the last living size.
            if (this.IsAlive)
                this.ChangeBodySize(animation.Info.FrameSize.X, animation.Info.FrameSize.Y);
            this.CurrentAnimation.Play(reverse, callback);
        }


    }

}
