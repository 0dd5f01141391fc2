/*
 * Runs an arena boss as a state machine. Each frame UpdateState picks the next state, and
 * EnterState and ExitState set up animations, timers and cooldowns around every change. From Idle
 * the boss steps toward or away from the player, or picks a dash slash, a horizontal beam or a
 * chain of arcing bomb throws, with cooldowns and a move delay deciding which. Bombs report back
 * through one shared callback that queues explosions; UpdateState advances them and damages the
 * player, and Draw renders them along with the beam effects. Death plays a timed explosion
 * sequence, then the final animation, and saves a flag.
 */
using Chasm.Graphics;
using welsalor.common;
using welsalor.common.Debug;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
	/// <summary>
	/// Boss of the arena
	/// </summary>
	[Category("Keep")]
	public class ArenaMonster : Enemy
    {
        #region Fields
        /// <summary>
        /// Played on entering Spawning; the Spawning case of UpdateState waits for it to finish
        /// before moving to Idle.
        /// </summary>
        private Animation2D transformAnimation;

        private Animation2D idleAnimation;
        private Animation2D blockAnimation;

        /// <summary>
        /// The slash plays tell, swing and recover in turn within the Attack state, and UpdateState
        /// tells the phases apart by comparing CurrentAnimation against these fields.
        /// </summary>
        private Animation2D swingAnimation;
        private Animation2D swingTellAnimation;
        private Animation2D swingRecoverAnimation;

        /// <summary>
        /// Same phase-by-reference scheme for the bomb throw in Attack3; the bomb itself is
        /// launched from throwAnimation's action frame, not from the state code.
        /// </summary>
        private Animation2D throwAnimation;
        private Animation2D throwTellAnimation;
        private Animation2D throwTellLoopAnimation;
        private Animation2D throwRecoverAnimation;

        /// <summary>
        /// Beam phases for Attack2 in order: tell, tell loop, start, the damaging loop, recover.
        /// </summary>
        private Animation2D beamTellAnimation;
        private Animation2D beamTellLoopAnimation;
        private Animation2D beamStartAnimation;
        private Animation2D beamAnimation;
        private Animation2D beamRecoverAnimation;
        
        /// <summary>
        /// Overlay effects drawn on top of the body during the beam; they are not the body's
        /// current animation.
        /// </summary>
        private Animation2D beamFxAnimation;
        private Animation2D beamFxMuzzleAnimation;

        /// <summary>
        /// Each step is a pair: the first clip is played on entering Seek or Flee, and the second
        /// follows once the first finishes.
        /// </summary>
        private Animation2D stepback1Animation;
        private Animation2D stepback2Animation;
        private Animation2D stepforward1Animation;
        private Animation2D stepforward2Animation;

        private Animation2D beamChargeFxAnimation;

        /// <summary>
        /// deathLoopAnimation runs for the first three seconds of Dead with repeated explosions,
        /// then deathAnimation replaces it.
        /// </summary>
        private Animation2D deathLoopAnimation;
        private Animation2D deathAnimation;

        /// <summary>
        /// One delegate, built in the constructor and passed to every bomb, so that finished bombs
        /// call ProjectileKilled and leave an explosion behind.
        /// </summary>
        private readonly System.Action<Projectile> KilledCallback;

        /// <summary>
        /// Pairs a running explosion animation with the fixed world point where its bomb ended;
        /// UpdateState hit-tests and removes these, and Draw renders them.
        /// </summary>
        private struct ExplosionInfo
        {
            public Animation2D Animation;
            public Vector2 Position;
        }
        private System.Collections.Generic.List<ExplosionInfo> explosions;
        #endregion

        /// <summary>
        /// Always white, whatever tint the base enemy would use.
        /// </summary>
        public override Color DrawColor
        {
            get
            {
                return Color.White;
            }
        }

        /// <summary>
        /// The boss starts in Spawning, so its first EnterState faces the player and plays the
        /// transform. Base death flames are switched off here because the Dead sequence calls
        /// PlayDeathFlames itself at a chosen frame.
        /// </summary>
        public ArenaMonster()
        {
            InitializeBody(38, 48);
            DefaultState = EnemyState.Spawning;
            SightRange = new Vector2(150, 64);

            KilledCallback = new System.Action<Projectile>(ProjectileKilled);
            explosions = new System.Collections.Generic.List<ExplosionInfo>();

            DeathFlamesDisabled = true;
        }

        /// <summary>
        /// Fetches every pooled animation the states use. It also hooks Throw to the throw
        /// animation's action frame, so the bomb leaves at a fixed point in the motion.
        /// </summary>
        protected override void LoadAnimations()
        {
            base.LoadAnimations();

            transformAnimation =
                Database.GetAnimationPooled("arenamonster_transform", false);

            idleAnimation =
                Database.GetAnimationPooled("arenamonster_idle", false);
            blockAnimation =
                Database.GetAnimationPooled("arenamonster_block", false);

            swingAnimation =
                Database.GetAnimationPooled("arenamonster_slash", false);
            swingTellAnimation =
                Database.GetAnimationPooled("arenamonster_slash_tell", false);
            swingRecoverAnimation =
                Database.GetAnimationPooled("arenamonster_slash_recover", false);

            throwAnimation =
                Database.GetAnimationPooled("arenamonster_throw", false);
            throwAnimation.ActionFrame = Throw;
            throwTellAnimation =
                Database.GetAnimationPooled("arenamonster_throw_tell", false);
            throwTellLoopAnimation =
                Database.GetAnimationPooled("arenamonster_throw_tell_loop", false);
            throwRecoverAnimation =
                Database.GetAnimationPooled("arenamonster_throw_recover", false);

            beamTellAnimation =
                Database.GetAnimationPooled("arenamonster_beam_tell", false);
            beamTellLoopAnimation =
                Database.GetAnimationPooled("arenamonster_beam_tell_loop", false);
            beamStartAnimation =
                Database.GetAnimationPooled("arenamonster_beam_start", false);
            beamAnimation =
                Database.GetAnimationPooled("arenamonster_beam_loop", false);
            beamRecoverAnimation =
                Database.GetAnimationPooled("arenamonster_beam_recover", false);
            
            // The three effect animations are started only here. Afterwards they are only updated
            // during Attack2 and drawn, so each beam resumes them from wherever the last beam left
            // them.
            beamFxAnimation = Database.GetAnimationPooled("arenamonster_beamfx", false);
            beamFxAnimation.Play();
            beamFxMuzzleAnimation = Database.GetAnimationPooled("arenamonster_beamfx_muzzle", false);
            beamFxMuzzleAnimation.Play();

            beamChargeFxAnimation = Database.GetAnimationPooled("arenamonster_beamchargefx", false);
            beamChargeFxAnimation.Play();

            stepback1Animation =
                Database.GetAnimationPooled("arenamonster_stepbackward_left", false);
            stepback2Animation =
                Database.GetAnimationPooled("arenamonster_stepbackward_right", false);
            stepforward1Animation =
                Database.GetAnimationPooled("arenamonster_stepforward_left", false);
            stepforward2Animation =
                Database.GetAnimationPooled("arenamonster_stepforward_right", false);

            deathLoopAnimation =
                Database.GetAnimationPooled("arenamonster_die_loop", false);
            deathAnimation =
                Database.GetAnimationPooled("arenamonster_die", false);
        }

        /// <summary>
        /// Seconds written into moveDelay when Seek or Flee ends. After one step the boss cannot
        /// step again for 1.5 s, but it can still attack.
        /// </summary>
        private const float MovementDelay = 1.5f;

        /// <summary>
        /// Counts down in UpdateState; CanMove is true once it reaches zero or below.
        /// </summary>
        private float moveDelay;

        /// <summary>
        /// slideForce is the step speed: 1.8 on entering Seek or Flee, minus 0.04 per update.
        /// dashForce is the slash lunge: 11 when the swing starts, minus 0.95 per update, clamped
        /// at zero.
        /// </summary>
        float slideForce;
        float dashForce;

        /// <summary>
        /// Bombs still owed in the current throw chain. Idle returns to Attack3 while this is above
        /// zero, and EnterState refills or decrements it.
        /// </summary>
        int throwCount;

        /// <summary>
        /// X position, truncated to int, where the last slide dust was spawned during the slash, so
        /// dust appears only every few pixels of travel.
        /// </summary>
        int lastSlideFXpos;

        /// <summary>
        /// Time since the last explosion burst in the death loop; reset to zero on entering Dead.
        /// </summary>
        private float deathSoundElapsed;

        /// <summary>
        /// Wether or not we can move
        /// </summary>
        private bool CanMove
        {
            get
            {
                return moveDelay <= 0.0f;
            }
        }

        /// <summary>
        /// Horizontal damage strip for the beam. It is fixed when Attack2 is entered, so it does
        /// not follow the boss if the boss moves during the attack.
        /// </summary>
        private Rectangle beamRect;

        /// <summary>
        /// Cooldowns in seconds. UpdateState counts them down, and ExitState rearms them after the
        /// matching attack. The beam cooldown is also set when Spawning ends, so the first beam
        /// cannot come until ten seconds after the transform.
        /// </summary>
        private const float beamCooldownMax = 10.0f;
        private const float slashCooldownMax = 6.0f;
        private float beamCooldown = 0.0f;
        private float slashCooldown = 0.0f;

        /// <summary>
        /// Projectile hits on a live boss mark that the player has damaged it. While blocking they
        /// are ignored. While idle, seeking or fleeing they are usually turned into a new block
        /// that absorbs the hit. In every case where the hit is not absorbed, it goes to the base
        /// handler.
        /// </summary>
        public override bool Hit(DamageInfo info)
        {
            if (IsAlive)
            {
                if (info.Sender is Projectile)
                {
                    HasPlayerDamaged = true;

                    if (State == EnemyState.Block)
                    {
                        return false;
                    }
                    else if (State == EnemyState.Idle || State == EnemyState.Seek || State == EnemyState.Flee)
                    {
                        // The hit goes through only when the roll is zero; any other value starts
                        // a block and returns false without calling base.
                        if (Utility.RandomBetween(0, 3) > 0)
                        {
                            this.ChangeState(EnemyState.Block);
                            return false;
                        }
                    }
                }
            }

            return base.Hit(info);
        }

        /// <summary>
        /// Called through KilledCallback when a bomb ends. It plays the blast sound and queues a
        /// pooled explosion at the bomb's last position; that explosion then damages the player in
        /// UpdateState until its animation stops.
        /// </summary>
        public void ProjectileKilled(Projectile projectile)
        {
            SoundHelper.PlayPositional(SoundNames.ARENA_MANAGER_BOMB_EXPLODE, projectile.Position, 1.0f, 0.0f, 400.0f);
            ExplosionInfo newExplosion = new ExplosionInfo();
            newExplosion.Position = projectile.Position;
            newExplosion.Animation = Database.GetAnimationPooled("arenamonster_bomb_explosion", false);
            newExplosion.Animation.Play();
            explosions.Add(newExplosion); 
        }

        /// <summary>
        /// Runs from the throw animation's action frame. It spawns an arcing enemy bomb aimed at
        /// the player's position at that moment, dealing ProjectileDamage2 and reporting to
        /// ProjectileKilled when it dies.
        /// </summary>
        void Throw()
        {
            SoundHelper.PlayPositional(SoundNames.ARENA_MANAGER_BOMB_TOSS, Position, 1.0f, 0.0f, 400.0f);
            Animation2D animation = Database.GetAnimationPooled("arenamonster_bomb", false);
            // Takes the offset between the boss position and the animation's "bomb" reference
            // point, and mirrors its X when facing right.
            Vector2 startPosition = Position - CurrentAnimation.GetReference(Position, "bomb", Facing == Direction.Right);
            if (Facing == Direction.Right)
                startPosition.X = -startPosition.X;
            
            Projectile bomb = GlobalShare.World.ProjectileManager.GetProjectile(
                ProjectileCategory.Enemy,
                animation,
                ProjectileType.Arch,
                this,
                GlobalShare.LocalPlayer.Position,
                startPosition,
                SpawnData.ProjectileDamage2,
                true,
                KilledCallback);

            // The bomb dies on collision, which fires KilledCallback and so the explosion.
            bomb.KillOnCollision = true;
            bomb.Multiplier = 9.0f;
        }

        /// <summary>
        /// Counts down the cooldowns and the move delay, advances queued explosions, then runs the
        /// current state's logic. It returns a new state when a transition is due, or the current
        /// State to stay.
        /// </summary>
        protected override EnemyState UpdateState(float elapsed)
        {
            if (beamCooldown > 0.0f)
            {
                beamCooldown -= elapsed;
            }

            if (slashCooldown > 0.0f)
            {
                slashCooldown -= elapsed;
            }

            // Walks the list backwards so that RemoveAt does not shift entries that have not been
            // visited yet.
            for (int i = explosions.Count - 1; i > -1; i--)
            {
                if (explosions[i].Animation.IsPlaying)
                {
                    explosions[i].Animation.Update(elapsed);
                    // Hit-tests every update while the explosion plays, so the player can take
                    // ProjectileDamage1 fire damage on any frame of overlap.
                    HitResult result = explosions[i].Animation.HitTest(explosions[i].Position, GlobalShare.LocalPlayer.HitBox, false);
                    if (result.IsHit)
                    {
                        GlobalShare.LocalPlayer.Hit(this, DamageType.Fire, SpawnData.ProjectileDamage1, result.Overlap.Center, true);
                    }
                }
                else
                {
                    // An explosion is removed only on the update after its animation stops; it is
                    // not advanced on that update.
                    explosions.RemoveAt(i);
                }
            }

            if (moveDelay > 0.0f)
            {
                moveDelay -= elapsed;
            }

            switch (State)
            {

                case EnemyState.Spawning:
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            return EnemyState.Idle;
                        }
                        break;
                    }
                case EnemyState.Idle:
                    {
                        // Movement is checked first. If the player is at least 80 units away on X
                        // the boss steps closer; under 40 it steps back; between those it stays.
                        // While moveDelay is still running, both checks are skipped.
                        if (DistanceToPlayerXY.X >= 80
                            && CanMove)
                        {
                            return EnemyState.Seek;
                        }

                        if (DistanceToPlayerXY.X < 40
                            && CanMove)
                        {
                            return EnemyState.Flee;
                        }

                        // A throw chain in progress takes priority over choosing a new attack.
                        if (throwCount > 0)
                        {
                            return EnemyState.Attack3;
                        }

                        if (CanAttackNew)
                        {
                            // Slash if its cooldown has run out and the player is within 80 units
                            // on X; otherwise beam if ready, else throw. For example, at 60 units
                            // with 2 s of slash cooldown left and the beam ready, the boss beams.
                            if (slashCooldown <= 0.0f && DistanceToPlayerXY.X <= 80.0f)
                            {
                                return EnemyState.Attack;
                            }
                            else
                            {
                                if (beamCooldown <= 0.0f)
                                {
                                    return EnemyState.Attack2;
                                }
                                else
                                {
                                    return EnemyState.Attack3;
                                }
                            }
                        }

                        break;
                    }
                case EnemyState.Flee:
                    {
                        // Switches to the second step clip as soon as the first finishes.
                        if (CurrentAnimation == stepback1Animation)
                        {
                            if (CurrentAnimation.IsFinished)
                            {
                                PlayAnimation(stepback2Animation);
                            }
                        }

                        // From 1.8, minus 0.04 per update, the force reaches zero after about 45
                        // updates.
                        slideForce -= 0.04f;

                        // Flee moves against the facing direction: a boss facing left gets a
                        // positive X velocity.
                        Velocity.X = Facing == Direction.Left ? slideForce : -slideForce;

                        // Idle resumes only when the force has run out and the second step clip
                        // has also finished.
                        if (slideForce <= 0)
                        {
                            if (stepback2Animation.IsFinished)
                            {
                                return EnemyState.Idle;
                            }
                        }
                        break;
                    }
                case EnemyState.Seek:
                    {
                        if (CurrentAnimation == stepforward1Animation)
                        {
                            if (CurrentAnimation.IsFinished)
                            {
                                PlayAnimation(stepforward2Animation);
                            }
                        }

                        slideForce -= 0.04f;

                        // Seek moves along the facing direction, the reverse of Flee.
                        Velocity.X = Facing == Direction.Left ? -slideForce : slideForce;

                        if (slideForce <= 0)
                        {
                            if (stepforward2Animation.IsFinished)
                            {
                                return EnemyState.Idle;
                            }
                        }
                        break;
                    }
                case EnemyState.Attack:
                    {
                        // The tell holds until the state is 0.7 s old. ElapsedStateTime is not
                        // reset when the swing starts, so the 1.2 s check below leaves about 0.5 s
                        // of swing.
                        if (CurrentAnimation == swingTellAnimation)
                        {
                            if (ElapsedStateTime > 0.7f)
                            {
                                PlayAnimation(swingAnimation);
                                dashForce = 11.0f;
                            }
                        }
                        else if (CurrentAnimation == swingAnimation)
                        {
                            // Starting at 11 and losing 0.95 per update, the force reaches zero on
                            // the twelfth update (11 - 12 × 0.95 < 0) and is clamped there.
                            dashForce -= 0.95f;
                            if (dashForce < 0)
                            {
                                dashForce = 0;
                            }

                            // The lunge is added to velocity only when IsNextBlockFalloff is
                            // false, so the dash does not push the boss over a drop.
                            if (!IsNextBlockFalloff)
                            {
                                Velocity.X += dashForce * (Facing == Direction.Right ? 1.0f : -1.0f);
                            }

                            if (dashForce > 0)
                            {
                                // Dust is spawned on the ground only when the boss has moved more
                                // than 4 units since the last puff, 3 units ahead of its centre in
                                // the facing direction.
                                if (System.Math.Abs(Position.X - lastSlideFXpos) > 4)
                                {
                                    if (IsOnGround)
                                    {
                                        lastSlideFXpos = (int)Position.X;
                                        int x = (int)Position.X + (Facing == Direction.Left ? -3 : 3);
                                        GlobalShare.World.AnimatedEffectManager.Add(
                                            AnimatedEffectType.Wallslide,
                                            new Vector2(x, Position.Y + HalfHeight + Utility.RandomBetween(0, 2)));
                                    }
                                }
                            }

                            if (ElapsedStateTime > 1.2f)
                            {
                                PlayAnimation(swingRecoverAnimation);
                            }
                        }
                        else if (CurrentAnimation == swingRecoverAnimation)
                        {
                            if (CurrentAnimation.IsFinished)
                            {
                                return EnemyState.Idle;
                            }
                        }
                        break;
                    }
                case EnemyState.Attack2:
                    {
                        // The beam effects advance during every phase of Attack2, including the
                        // tell and the recovery.
                        beamChargeFxAnimation.Update(elapsed);
                        beamFxMuzzleAnimation.Update(elapsed);
                        beamFxAnimation.Update(elapsed);

                        if (CurrentAnimation == beamTellAnimation)
                        {
                            if (CurrentAnimation.IsFinished)
                            {
                                SoundHelper.PlayPositional(SoundNames.ARENA_MANAGER_VOMIT_ATTACK, Position, 0.8f, 0.0f, 400.0f);
                                PlayAnimation(beamTellLoopAnimation);
                            }
                        }
                        else if (CurrentAnimation == beamTellLoopAnimation)
                        {
                            // The charge loop lasts until the state is 0.9 s old.
                            if (ElapsedStateTime > 0.9f)
                            {
                                PlayAnimation(beamStartAnimation);
                            }
                        }
                        else if (CurrentAnimation == beamStartAnimation)
                        {
                            if (CurrentAnimation.IsFinished)
                            {
                                // Resets the state clock so that the damaging loop below lasts 0.5
                                // s from its own start.
                                ElapsedStateTime = 0.0f;
                                PlayAnimation(beamAnimation);
                            }
                        }
                        else if (CurrentAnimation == beamAnimation)
                        {
                            Rectangle overlap = Rectangle.Empty;
                            // Damage uses the fixed beamRect, not the drawn effect, and is applied
                            // on every update that overlaps.
                            if (Utility.RectangleIntersect(beamRect, GlobalShare.LocalPlayer.HitBox, out overlap))
                            {
                                GlobalShare.LocalPlayer.Hit(this, DamageType.Hit, SpawnData.ProjectileDamage2, overlap.Center, true);
                            }

                            if (ElapsedStateTime > 0.5f)
                            {
                                PlayAnimation(beamRecoverAnimation);
                            }
                        }
                        else if (CurrentAnimation == beamRecoverAnimation)
                        {
                            if (CurrentAnimation.IsFinished)
                            {
                                return EnemyState.Idle;
                            }
                        }
                        break;
                    }
                case EnemyState.Attack3:
                    {
                        if (CurrentAnimation == throwTellAnimation)
                        {
                            if (CurrentAnimation.IsFinished)
                            {
                                PlayAnimation(throwTellLoopAnimation);
                            }
                        }
                        else if (CurrentAnimation == throwTellLoopAnimation)
                        {
                            // The wind-up loop lasts 0.4 s; the clock is then reset so the throw
                            // animation gets its own 0.4 s before recovery.
                            if (ElapsedStateTime > 0.4f)
                            {
                                ElapsedStateTime = 0.0f;
                                PlayAnimation(throwAnimation);
                            }
                        }
                        else if (CurrentAnimation == throwAnimation)
                        {
                            if (ElapsedStateTime > 0.4f)
                            {
                                PlayAnimation(throwRecoverAnimation);
                            }
                        }
                        else if (CurrentAnimation == throwRecoverAnimation)
                        {
                            if (CurrentAnimation.IsFinished)
                            {
                                return EnemyState.Idle;
                            }
                        }
                        break;
                    }
                case EnemyState.Block:
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            return EnemyState.Idle;
                        }
                        break;
                    }
                case EnemyState.Dead:
                    {
                        // During the first 3 s, a burst of sound, camera shake and a big explosion
                        // effect fires every 0.15 s, each effect placed within 20 units of the
                        // boss on both axes.
                        if (CurrentAnimation == deathLoopAnimation)
                        {
                            if (ElapsedStateTime < 3.0f)
                            {
                                deathSoundElapsed += elapsed;
                                if (deathSoundElapsed > 0.15f)
                                {
                                    deathSoundElapsed = 0.0f;
                                    SoundHelper.PlayPositional(SoundNames.DIE, Position, 0.5f, 0.0f, 400.0f);
                                    GlobalShare.Camera.CameraShake(0.1f, 80.0f, 1);
                                    GlobalShare.World.AnimatedEffectManager.Add(
                                        Database.GetAnimationPooled("fx_bigexplosion", false),
                                        new Vector2(
                                            Utility.RandomBetween(-20, 20) + Position.X,
                                            Utility.RandomBetween(-20, 20) + Position.Y));
                                }
                            }
                            else
                            {
                                // Runs on the first update past three seconds. After that
                                // CurrentAnimation is deathAnimation, so the else branch takes
                                // over and this does not repeat.
                                PlayAnimation(deathAnimation);
                                SoundHelper.PlayPositional(SoundNames.ARENA_MANAGER_DIE, Position, 0.5f, 0.0f, 400.0f);
                            }
                        }
                        else
                        {
                            if (CurrentAnimation.IsNewFrame)
                            {
                                // Death flames are fired only when frame 22 is newly entered, so
                                // they start once even though the frame spans several updates.
                                if (CurrentAnimation.CurrentFrame == 22)
                                {
                                    PlayDeathFlames();
                                }
                            }

                            if (CurrentAnimation.IsFinished)
                            {
                                // Removal is held back from entering Dead until the final death
                                // animation has finished.
                                OverrideRemoval = false;
                            }
                        }
                        break;
                    }

            }

            return State;
        }

        /// <summary>
        /// Sets up each state on entry: facing, starting animation, sounds, and any per-state
        /// values that UpdateState then counts down or reads.
        /// </summary>
        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Spawning:
                    {
                        FacePlayer();
                        PlayAnimation(transformAnimation);
                        SoundHelper.PlayPositional(SoundNames.ARENA_MANAGER_TRANSFORM, Position, 1.0f, 0.0f, 400.0f);
                        break;
                    }
                case EnemyState.Idle:
                    {
                        FacePlayer();
                        PlayAnimation(idleAnimation);
                        break;
                    }
                case EnemyState.Block:
                    {
                        SoundHelper.PlayPositional(SoundNames.PROJECTILE_EXPLOSION_SMALL, Position, 0.4f, 0.3f, 400.0f);
                        SoundHelper.PlayPositional(SoundNames.BLOCK_DULL, Position, 0.4f, 0.1f, 400.0f);
                        PlayAnimation(blockAnimation);
                        break;
                    }
                case EnemyState.Flee:
                    {
                        PlayAnimation(stepback1Animation);
                        slideForce = 1.8f;
                        break;
                    }
                case EnemyState.Seek:
                    {
                        PlayAnimation(stepforward1Animation);
                        slideForce = 1.8f;
                        break;
                    }
                case EnemyState.Attack:
                    {
                        FacePlayer();
                        PlayAnimation(swingTellAnimation);
                        SoundHelper.PlayPositional(SoundNames.ARENA_MANAGER_SWIPE_ATTACK, Position, 1.0f, 0.0f, 400.0f);
                        break;
                    }
                case EnemyState.Attack2:
                    {
                        FacePlayer();
                        PlayAnimation(beamTellAnimation);

                        // Facing left, the strip runs from X = 0 to 16 units before the boss;
                        // facing right, it starts 16 units past the boss and is 384 wide. At X =
                        // 200 that is 0–184 or 216–600, 13 tall from 3 above the boss centre.
                        beamRect = new Rectangle(
                            Facing == Direction.Left ? 0 : (int)Position.X + 16,
                            (int)Position.Y - 3,
                            Facing == Direction.Left ? (int)Position.X - 16 : 384, 13); ;

                        break;
                    }
                case EnemyState.Attack3:
                    {
                        FacePlayer();
                        PlayAnimation(throwTellAnimation);

                        // A chain starts when the count is zero. For example, a roll of 3 gives
                        // this throw and then three more, as Idle re-enters Attack3 and the count
                        // drops 3, 2, 1, 0. A step from Idle can still come between throws, since
                        // movement is checked first.
                        if (throwCount == 0)
                        {
                            throwCount = Utility.RandomBetween(2, 6);
                        }
                        else
                        {
                            throwCount--;
                        }
                        break;
                    }
                case EnemyState.Dead:
                    {
                        // Keeps the dead boss from being removed until the death animation
                        // finishes; UpdateState clears this flag.
                        OverrideRemoval = true;
                        
                        // WIN!
                        GlobalShare.WorldSaveState.SetVarible("arena_champion", true);

                        deathSoundElapsed = 0.0f;
                        PlayAnimation(deathLoopAnimation);


                        break;
                    }
            }
        }

        /// <summary>
        /// Arms delays and cooldowns as states end. Spawning notifies FinishedTransformation and
        /// starts the beam cooldown; any step starts the move delay; each attack rearms its own
        /// cooldown. Attack3 has no cooldown, so throws are limited only by the chain count.
        /// </summary>
        protected override void ExitState()
        {
            base.ExitState();

            switch (this.State)
            {
                case EnemyState.Spawning:
                    {
                        if (FinishedTransformation != null)
                        {
                            FinishedTransformation();
                        }

                        beamCooldown = beamCooldownMax;

                        break;
                    }
                case EnemyState.Seek:
                case EnemyState.Flee:
                    {
                        moveDelay = MovementDelay;
                        break;
                    }
                case EnemyState.Attack:
                    {
                        slashCooldown = slashCooldownMax;
                        break;
                    }
                case EnemyState.Attack2:
                    {
                        beamCooldown = beamCooldownMax;
                        break;
                    }
            }
        }

        /// <summary>
        /// Optional listener, checked for null and invoked when the Spawning state ends.
        /// </summary>
        public System.Action FinishedTransformation;

        /// <summary>
        /// Draws the body through the base class, then the beam overlays during Attack2, then every
        /// queued explosion at its fixed position.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);

            if (State == EnemyState.Attack2)
            {
                if (CurrentAnimation == beamTellLoopAnimation)
                {
                    beamChargeFxAnimation.Draw(spriteBatch, new Vector2(Position.X + (Facing == Direction.Left ? -10 : 10), Position.Y - 12));
                }
                else if (CurrentAnimation == beamAnimation)
                {
                    beamFxMuzzleAnimation.Draw(spriteBatch, new Vector2(Position.X + (Facing == Direction.Left ? -11 : 37), Position.Y + 3), Facing == Direction.Right);
                    // Tiles 30 beam segments 24 units apart in the facing direction. Facing right
                    // at X = 100, the first is at 149 and the last at 149 + 29 × 24 = 845.
                    for (int i = 0; i < 30; i++)
                    {
                        beamFxAnimation.Draw(spriteBatch, new Vector2(Position.X + (Facing == Direction.Left ? -48 : 49) + (i * 24) * (Facing == Direction.Left ? -1 : 1), Position.Y + 2), Facing == Direction.Right);
                    }
                }
            }

            // Explosions are drawn whether or not the boss is attacking, so bombs thrown earlier
            // still show after the boss changes state.
            for (int i = 0; i < explosions.Count; i++)
            {
                explosions[i].Animation.Draw(spriteBatch, explosions[i].Position);
            }
        }
    }
}
