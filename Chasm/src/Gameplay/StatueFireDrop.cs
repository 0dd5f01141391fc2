/*
 * Sweeps the statue across the room three times while dropping fire from its mouth. Enter opens
 * the mouth and starts phase 1, and EnterPhase sends the boss at OriginalY to the right edge, then
 * left, then right. UpdatePhase advances a phase each time the boss is back in Idle and fires a
 * mouth projectile whenever its 0.25 cooldown runs out. The projectile's Callback leaves ground
 * fire when X lies between 224 and 542. After the third sweep UpdatePattern reports finished, and
 * Exit closes the mouth and idles the boss.
 */
using System;
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    public class StatueFireDrop : BossPattern
    {
        /// <summary>
        /// Typed reference to the boss, for members only BossStatue has.
        /// </summary>
        private BossStatue statue;

        private bool warning;
        /// <summary>
        /// Set at the end of phase 3 and cleared by Enter; UpdatePattern returns it.
        /// </summary>
        private bool PatternFinished;
        /// <summary>
        /// Cooldown before the next fire drop; it is zero at construction, so the first update
        /// fires at once.
        /// </summary>
        private float elapsedDropTime;
        private Vector2 playerPosition;

        public StatueFireDrop(BossStatue boss) : base(boss)
        {
            statue = boss;
        }

        public override void LoadAnimation()
        {
            base.LoadAnimation();
        }

        public override void Initialize()
        {
        }

        public override bool PatternReady()
        {
            return true;
        }

        public override bool UpdatePattern(float elapsed)
        {
            return PatternFinished;
        }

        /// <summary>
        /// Each phase waits until the boss is back in Idle. A phase change returns before the drop
        /// code, so that frame neither fires nor ticks the timer. Otherwise a projectile fires when
        /// the timer is zero or below and resets it to 0.25; later calls subtract elapsed until it
        /// reaches zero again.
        /// </summary>
        public override PatternPhase UpdatePhase(float elapsed)
        {
            switch (this.CurrentPhase)
            {
                case PatternPhase.Phase1:
                    if (this.statue.State != EnemyState.Idle)
                    {
                        break;
                    }
                    return PatternPhase.Phase2;
                case PatternPhase.Phase2:
                    if (this.statue.State != EnemyState.Idle)
                    {
                        break;
                    }
                    return PatternPhase.Phase3;
                case PatternPhase.Phase3:
                    if (this.statue.State != EnemyState.Idle)
                    {
                        break;
                    }
                    this.PatternFinished = true;
                    break;
                case PatternPhase.Phase4:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            if (this.elapsedDropTime <= 0f)
            {
                var projectile = GlobalShare.World.ProjectileManager.GetProjectile();
                // The projectile spawns one unit above the mouth and takes Callback so its end can
                // create ground fire; damage comes from ProjectileDamage3.
                projectile.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("boss_statue_firedrop", false), new Vector2(0f, -0.1f), this.statue.MouthPosition + new Vector2(0f, -1f), 15, false, 65f, new Action<Projectile>(this.Callback), 15f, 0f, false);
                projectile.Scale = 1f;
                projectile.ProjectileType = ProjectileType.LightArch;
                projectile.MaxBounceCount = 0;
                projectile.FadeTime = 0f;
                projectile.KillOnCollisionGroundOnly = true;
                projectile.IgnoreCollisions = false;
                projectile.DisposeAnimation = true;
                projectile.IgnorePlatforms = true;
                projectile.DeathAnimationKey = string.Empty;
                projectile.Damage = this.Boss.SpawnData.ProjectileDamage3;
                projectile.DmgType = DamageType.Fire;
                this.elapsedDropTime = 0.25f;
            }
            else
            {
                this.elapsedDropTime -= elapsed;
            }
            return base.UpdatePhase(elapsed);
        }

        /// <summary>
        /// The sound always plays. Ground fire appears only for X from 224 to 542 inclusive, so a
        /// drop ending at X 600 leaves none. The fire stays on contact and goes out after a 2 death
        /// timer with the extinguish animation.
        /// </summary>
        public void Callback(Projectile p)
        {
            SoundHelper.PlayPositional(SoundNames.GOLUM_FIRE_DROP, p.Position, 0.5f, welsalor.common.Utility.RandomBetween(0f, 0.15f), 400f);
            if (p.Position.X >= 224f && p.Position.X <= 542f)
            {
                var projectile = GlobalShare.World.ProjectileManager.GetProjectile();
                projectile.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("boss_statue_fireground", false), p.Position, Vector2.Zero, null);
                projectile.MaxBounceCount = 0;
                projectile.DeathTimer = 2f;
                projectile.DeathAnimationKey = "boss_statue_fireground_extinguish";
                projectile.KillOnCollision = false;
                projectile.IgnoreCollisions = false;
                projectile.DisposeAnimation = true;
                projectile.Damage = this.Boss.SpawnData.ProjectileDamage3;
                projectile.DmgType = DamageType.Fire;
            }
        }

        /// <summary>
        /// Phase 1 heads right at speed 4 from the current velocity. Phases 2 and 3 use speed 2 and
        /// restore the velocity stored on the last arrival, so each turn keeps momentum. With
        /// setTarget false and a wait of 0, the boss stops within 10 without snapping and is Idle
        /// again almost at once.
        /// </summary>
        public override void EnterPhase()
        {
            switch (this.CurrentPhase)
            {
                case PatternPhase.Phase1:
                    Rectangle roomBounds = this.statue.RoomBounds;
                    var pos = new Vector2(roomBounds.Right, this.statue.OriginalY);
                    this.statue.GotoPosition(pos, 0f, 4f, 0.03f, 10f, false, false, false);
                    break;
                case PatternPhase.Phase2:
                    Vector2 pos3 = new Vector2(this.statue.RoomBounds.X, this.statue.OriginalY);
                    this.statue.GotoPosition(pos3, 0f, 2f, 0.04f, 10f, false, true, false);
                    break;
                case PatternPhase.Phase3:
                    Vector2 pos4 = new Vector2(this.statue.RoomBounds.Right, this.statue.OriginalY);
                    this.statue.GotoPosition(pos4, 0f, 2f, 0.04f, 10f, false, true, false);
                    break;
                case PatternPhase.Phase4:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The player position is captured when the pattern starts.
        /// </summary>
        public override void Enter()
        {
            this.statue.OpenMouth();
            this.PatternFinished = false;
            this.playerPosition = GlobalShare.LocalPlayer.Position;
            this.IntializePhase1();
        }

        public override void Exit()
        {
            this.statue.CloseMouth();
            this.statue.ChangeState(EnemyState.Idle);
        }

        /// <summary>
        /// While warning is set, a red "!" is drawn at twice size, 44 above the pattern's position.
        /// </summary>
        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);
            if (this.warning)
            {
                float opacity = 1f;
                sb.DrawString(GlobalShare.Font_Large_Bold, "!", new Vector2(this.Position.X - 3f, this.Position.Y - 44f), Color.Red, 0f, Vector2.Zero, 2f, SpriteEffects.None, opacity);
            }
        }
    }
}
