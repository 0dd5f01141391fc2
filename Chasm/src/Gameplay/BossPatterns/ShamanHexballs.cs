using System;
using Chasm.Gameplay;
using welsalor.common;
using Chasm.Graphics;
using JetBrains.Annotations;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Chasm.Gameplay.BossPatterns
{
    public class ShamanHexballs : BossPattern
    {
        private readonly Shaman _boss;
        private bool PatternFinished;

        /// <summary>
        /// Pooled in Initialize but not drawn by this pattern; every bullet gets its own pooled
        /// "boss_olyt_magicbullet" animation.
        /// </summary>
        private Animation2D _fireball;

        private ShamanSpawns SpawnSide;
        /// <summary>
        /// Seconds of idle in Phase4 before finishing; Enter resets it to 3.
        /// </summary>
        private float waitExit;
        private Vector2 _projectileSpawn;
        /// <summary>
        /// Reset on Phase2 entry and set by the first small bullet created, so the burst sound
        /// plays once per cast rather than once per large bullet.
        /// </summary>
        private bool spawned;

        public ShamanHexballs([NotNull] Shaman boss) : base(boss)
        {
            _boss = boss;
        }


        public override void Initialize()
        {
            _fireball = Database.GetAnimationPooled("boss_olyt_magicbullet", true);
        }


        public override void Enter()
        {
            PatternFinished = false;
            SpawnSide = ShamanSpawns.Left;
            if (Utility.Random5050())
            {
                SpawnSide = ShamanSpawns.Right;
            }

            _boss.GotoSpawn(SpawnSide, 0.1f, 1f, -32f);

            PatternFinished = false;

            waitExit = 3f;
            IntializePhase1();
        }

        public override void EnterPhase()
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase2:
                    _boss.FacePlayer();
                    // The tell is timed in UpdatePhase: after more than 0.5 seconds in Phase2, the
                    // boss switches to the shoot animation.
                    _boss.PlayAnimation(_boss.boss_olyt_shoot_tell, null, false);
                    spawned = false;
                    break;
                case PatternPhase.Phase3:
                    
                    // The spawn point is the "Staff" reference of the shoot animation, mirrored by
                    // the facing set on Phase2 entry, and the large volley is fired once from it.
                    _projectileSpawn = _boss.boss_olyt_shoot.GetReference(Position, "Staff", _boss.Facing == Direction.Right);
                    PlayAnimation(_boss.boss_olyt_shoot_loop, null);
                    SetupProjectiles(_projectileSpawn, true);
                    
                    break;
                case PatternPhase.Phase1:
                case PatternPhase.Phase4:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override void Exit()
        {
            _boss.ChangeState(EnemyState.Idle);
        }


        public override bool PatternReady()
        {
            return true;
        }


        /// <summary>
        /// This is the callback given to every large bullet. When it is invoked, it fires six small
        /// bullets from that bullet's current position.
        /// </summary>
        private void KilledLarge(Projectile projectile)
        {
            SetupProjectiles(projectile.Position, false);
        }

        /// <summary>
        /// This is the callback given to every small bullet; it only plays a quieter impact sound
        /// at the bullet's position.
        /// </summary>
        private void KilledSmall(Projectile projectile)
        {
            SoundHelper.PlayPositional(SoundNames.SHAMAN_SMALL_BALLS_IMPACT, projectile.Position, 0.5f, Utility.RandomBetween(0f, 0.2f), 400f);
        }

        private void SetupProjectiles(Vector2 spawn, bool large)
        {
            int xOffset = Utility.RandomBetween((int) GlobalShare.LocalPlayer.Position.X - 10, (int) GlobalShare.LocalPlayer.Position.X + 10);
            Vector2 target = new Vector2(xOffset, GlobalShare.LocalPlayer.Position.Y);
            Vector2 direction = target - spawn;
            if (direction != Vector2.Zero)
            {
                direction.Normalize();
            }
            

            // The six directions are not normalized. (0,±1) has length 1, but (±0.75,±0.5) has
            // length about 0.90, so the diagonal bullets move about 10% slower than the vertical
            // ones.
            SetupProjectile(spawn, new Vector2(0, -1), large);
            SetupProjectile(spawn, new Vector2(0, 1), large);
            SetupProjectile(spawn, new Vector2(0.75f, -0.5f), large);
            SetupProjectile(spawn, new Vector2(-0.75f, -0.5f), large);
            SetupProjectile(spawn, new Vector2(0.75f, 0.5f), large);
            SetupProjectile(spawn, new Vector2(-0.75f, 0.5f), large);
        }

        private void SetupProjectile(Vector2 spawn, Vector2 velocity, bool large)
        {
            Projectile projectile = GlobalShare.World.ProjectileManager.GetProjectile();
            // Large bullets use speed 15 and small ones 32. For example, a small diagonal bullet
            // gets velocity (±24, ±16), a length of about 28.8.
            float speed = large ? 15 : 32;

            if (large)
            {
                projectile.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("boss_olyt_magicbullet", false), spawn, velocity * speed, KilledLarge);
            }
            else
            {
                if (!spawned)
                {
                    SoundHelper.PlayPositional(SoundNames.SHAMAN_SMALL_BALLS_EXPLODE, Position, 1f, 0f, 400f);
                    spawned = true;
                }

                projectile.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("boss_olyt_magicbullet", false), spawn, velocity * speed, KilledSmall);
            }

            projectile.Id = 0;
            projectile.Damage = Boss.SpawnData.ProjectileDamage2;
            if (large)
            {
                // Large bullets carry a 0.75-second DeathTimer, while small ones get none here and
                // are drawn at 0.6 scale.
                projectile.DeathTimer = 0.75f;
            }
            else
            {
                projectile.Scale = 0.6f;
            }

            // All bullets, large and small, are removed on collision and ignore platforms.
            projectile.KillOnCollision = true;
            projectile.DeathAnimationKey = "fx_hit_nonsharp";
            projectile.DisposeAnimation = false;
            projectile.IgnorePlatforms = true;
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
                    if (_boss.FinishedMoving)
                    {
                        return PatternPhase.Phase2;
                    }

                    break;
                case PatternPhase.Phase2:
                    if (CurrentAnimation == _boss.boss_olyt_shoot_tell)
                    {
                        if (ElapsedPhaseTime > 0.5f)
                        {
                            SoundHelper.PlayPositional(SoundNames.SHAMAN_SMALL_BALLS_CAST, Position, 1f, 0f, 400f);
                            _boss.PlayAnimation(_boss.boss_olyt_shoot, null, false);
                        }
                    }

                    if (CurrentAnimation == _boss.boss_olyt_shoot && CurrentAnimation.IsFinished)
                        return PatternPhase.Phase3;
                    break;
                case PatternPhase.Phase3:
                    // After 1 second in Phase3, the shoot animation is restarted once. When it
                    // finishes, the pattern moves to Phase4 with the idle animation playing.
                    if (ElapsedPhaseTime > 1f && CurrentAnimation != _boss.boss_olyt_shoot)
                    {
                        _boss.PlayAnimation(_boss.boss_olyt_shoot, null, true);
                    }else if (CurrentAnimation == _boss.boss_olyt_shoot && CurrentAnimation.IsFinished)
                    {
                        this.ChangePhase(PatternPhase.Phase4);
                        _boss.PlayAnimation(_boss.IdleAnimation, null, false);
                    }
                    break;
                case PatternPhase.Phase4:
                    // The countdown advances only while the idle animation is current. Because it
                    // is checked before it is decremented, the pattern finishes on the update
                    // after waitExit reaches zero.
                    if (CurrentAnimation == _boss.IdleAnimation)
                    {
                        if (waitExit <= 0)
                        {
                            PatternFinished = true;
                        }
                        else
                        {
                            waitExit -= elapsed;
                        }
                    }

                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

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
