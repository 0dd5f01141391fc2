/*
 * A boss attack in which the boss moves to a randomly chosen side spawn, plays a summoning tell,
 * then fires eight flaming crow projectiles at the player about half a second apart. It then
 * recovers and idles before reporting completion. Enter resets the per-run state and starts
 * Phase1. UpdatePhase then walks Phase1 to Phase4 on timers and animation checks, and
 * UpdatePattern reports the flag that Phase4 sets. A looping staff-spin sound emitter is built
 * once in the constructor, played while the crows are fired, stopped on recovery, paused through
 * Pause and deactivated in CleanUp.
 */
using System;
using Chasm.Gameplay;
using welsalor.common;
using Chasm.Graphics;
using JetBrains.Annotations;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Chasm.Gameplay.BossPatterns
{
    public class ShamanCrowBullets : BossPattern
    {
        private readonly Shaman _boss;
        /// <summary>
        /// Seconds left before the next crow may spawn. It is set to 0 on entering Phase3 so the
        /// first crow fires on the first Phase3 update, and to 0.5 after each crow.
        /// </summary>
        private float _lastSpawn;
        /// <summary>
        /// Crows fired in the current run; Phase3 stops spawning and moves on once this reaches 8.
        /// </summary>
        private int currentCount;

        /// <summary>
        /// Set only in Phase4, once the boss has idled for over 3 seconds; UpdatePattern returns
        /// it.
        /// </summary>
        private bool PatternFinished;
        private bool useleft;
        private SoundEmitter staffSound;

        private ShamanSpawns spawnSide;

        public ShamanCrowBullets([NotNull] Shaman boss) : base(boss)
        {
            _boss = boss;
            // Created once per pattern instance and reused across every run of the attack.
            staffSound = new SoundEmitter(SoundNames.SHAMAN_STAFF_SPIN, 0.9f, 0.0f, true, true, 400.0f);
        }

        public override void Initialize()
        {
        }

        public override void LoadAnimation()
        {
            staffSound.Loaded(false);
        }

        public override void CleanUp()
        {
            base.CleanUp();
            staffSound.Deactivate();
        }

        public override void Pause(bool paused)
        {
            staffSound.TogglePause(paused);
        }


        public override void Enter()
        {
            useleft = Utility.Random5050();
            currentCount = 0;

            // Coin flip between the left and right spawn points.
            spawnSide = ShamanSpawns.Left;
            if (Utility.Random5050())
            {
                spawnSide = ShamanSpawns.Right;
            }

            // Phase1 waits on FinishedMoving, so this move has to be started before the phase
            // machine begins.
            _boss.GotoSpawn(spawnSide, 1.0f, 1.0f, 0f);

            // Cleared before Phase1 starts, because a value left over from the previous run would
            // make UpdatePattern report the new run as finished straight away.
            PatternFinished = false;
            IntializePhase1();
        }

        public override void EnterPhase()
        {
        }

        public override void Exit()
        {
            _boss.ChangeState(EnemyState.Idle);
        }

        public override bool PatternReady()
        {
            return true;
        }


        public override bool UpdatePattern(float elapsed)
        {
            return PatternFinished;
        }

        public override PatternPhase UpdatePhase(float elapsed)
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    // Phase1 ends only when the spawn move completes. The tell animation is queued
                    // with its loop as the follow-up, so Phase2 can detect the loop.
                    if (_boss.FinishedMoving)
                    {
                        _boss.PlayAnimation(_boss.boss_olyt_crowfiresummon_tell, _boss.boss_olyt_crowfiresummon_tell_loop);
                        _boss.FacePlayer();
                        return PatternPhase.Phase2;
                    }

                    break;
                case PatternPhase.Phase2:
                    _boss.FacePlayer();


                    // ElapsedPhaseTime counts from Phase2 entry, so the cast starts once the tell
                    // has reached its loop and at least 0.75 seconds have passed in Phase2.
                    if (CurrentAnimation == _boss.boss_olyt_crowfiresummon_tell_loop && ElapsedPhaseTime > 0.75f)
                    {
                        _boss.PlayAnimation(_boss.boss_olyt_crowfiresummon, null, false);
                    }
                    else if (CurrentAnimation == _boss.boss_olyt_crowfiresummon && CurrentAnimation.IsFinished)
                    {
                        // The spin sound and the summon loop start together. The spawn timer is
                        // zeroed so the first crow leaves on the next update.
                        staffSound.Play();
                        _boss.PlayAnimation(_boss.boss_olyt_crowfiresummon_loop, null, false);
                        _lastSpawn = 0f;
                        return PatternPhase.Phase3;
                    }

                    break;
                case PatternPhase.Phase3:
                    //spawn crows
                    _boss.FacePlayer();
                    // With the 0.5-second reload, crows leave at roughly 0, 0.5, 1.0 … 3.5 seconds
                    // into Phase3, which is eight in all.
                    if (_lastSpawn <= 0f && currentCount < 8)
                    {
                        SoundHelper.PlayPositional(SoundNames.SHAMAN_FLAMING_BIRD_SPAWN, Position, 0.6f, Utility.RandomBetween(0f, 0.2f), 400f);
                        // Crows start from the "Hand" reference point of the summon animation,
                        // mirrored when the boss faces right.
                        Vector2 spawn = _boss.boss_olyt_crowfiresummon.GetReference(Position, "Hand", _boss.Facing == Direction.Right);
                        Vector2 target = GlobalShare.LocalPlayer.PositionF;
                        // The aim point is 20 units above the player's position, and it is read
                        // once per crow, so each crow flies in a fixed straight line.
                        target.Y -= 20f;
                        Vector2 vector = target - spawn;
                        vector.Normalize();
                        // Each crow takes its own pooled animation with a short trail, rather than
                        // sharing one instance.
                        Animation2D animation = Database.GetAnimationPooled("boss_olyt_crowfire", false);
                        animation.AnimationEffect = AnimationEffect.Trail;
                        animation.TrailConfig = new TrailConfig
                        {
                            ElapsedTime = 0f,
                            FadeTime = 0.15f,
                            SpawnRate = 1 / 25f
                        };
                        
                        
                        
                        Projectile projectile = GlobalShare.World.ProjectileManager.GetProjectile();
                        // The unit direction is scaled by 3 to give the crow's velocity.
                        projectile.Initialize(ProjectileCategory.Enemy, animation, spawn, vector*3, null);
                        // The sprite is flipped for crows that travel rightward.
                        projectile.FlipAnimation = vector.X > 0f;
                        projectile.ProjectileType = ProjectileType.Sign;
                        projectile.ShowWaiting = true;
                        projectile.IgnoreCollisions = true;
                        projectile.DisposeAnimation = true;
                        projectile.WaitTime = 0f;
                        // With IgnoreCollisions set, the crow's lifetime comes from this
                        // 3.5-second DeathTimer.
                        projectile.DeathTimer = 3.5f;
                        projectile.Scale = 1f;
                        projectile.Damage = Boss.SpawnData.ProjectileDamage3;
                        projectile.DmgType = DamageType.Fire;
                        projectile.FadeTime = 0.0f;
                        currentCount++;
                        _lastSpawn = 1f / 2f;
                    }

                    // The timer is decremented on every Phase3 update, including the one that just
                    // set it to 0.5, so the spacing is about half a second.
                    _lastSpawn -= elapsed;
                    // This is checked after spawning, so the eighth crow ends Phase3 on the same
                    // update it is fired.
                    if (currentCount >= 8)
                    {
                        // The recover animation falls through to idle, and Phase4 keys on that
                        // idle animation.
                        _boss.PlayAnimation(_boss.boss_olyt_crowfiresummon_recover, _boss.IdleAnimation);
                        staffSound.Stop();
                        return PatternPhase.Phase4;
                    }

                    break;
                case PatternPhase.Phase4:
                    // Both conditions must hold: the idle animation is showing and Phase4 has
                    // lasted over 3 seconds.
                    if (CurrentAnimation == _boss.IdleAnimation)
                        if (ElapsedPhaseTime > 3f)
                        {
                            PatternFinished = true;
                        }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Updates that return a new phase earlier in the switch skip this emitter update and
            // the base call.
            staffSound.Update(elapsed, Position);
            return base.UpdatePhase(elapsed);
        }

        public override void Draw(SpriteBatch sb)
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                case PatternPhase.Phase2:
                case PatternPhase.Phase3:
                case PatternPhase.Phase4:
                    base.Draw(sb);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
