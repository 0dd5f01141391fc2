using System;
using Chasm.Gameplay;
using welsalor.common;
using Chasm.Graphics;
using JetBrains.Annotations;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Random = System.Random;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Chasm.Gameplay.BossPatterns
{
    public class ShamanStaffThrow : BossPattern
    {
        /// <summary>
        /// Vertical radius of the staff's path. The horizontal radius is five times larger, at 175
        /// units.
        /// </summary>
        private const float radius = 35f;
        private readonly Shaman _boss;

        private bool PatternFinished;
        private ShamanSpawns SpawnSide;
        /// <summary>
        /// Seconds after the catch before the pattern finishes; Enter resets it to 1.5.
        /// </summary>
        private float waitExit;
        /// <summary>
        /// True only between Phase3 entry and Phase4 entry. Draw shows the staff only while it is
        /// true and the boss is alive.
        /// </summary>
        private bool showStaff;
        private Vector2 staffPos;
        private Animation2D staffAnimation;

        /// <summary>
        /// Start of the staff's flight, computed from the same ellipse formula Phase3 uses, so the
        /// staff does not jump on the first update.
        /// </summary>
        private Vector2 throwPoint;
        
        private Vector2 catchPoint;
        /// <summary>
        /// Centre of the ellipse, 35−26 = 9 units below the boss's position when the throw is made.
        /// </summary>
        private Vector2 circleOrigin;
        private float angle;
        private SoundEmitter staffSound;

        public ShamanStaffThrow([NotNull] Shaman boss) : base(boss)
        {
            _boss = boss;
            staffSound = new SoundEmitter(SoundNames.SHAMAN_STAFF_SPIN, 1.0f, 0.00f, true, true, 400f);
        }


        public override void Initialize()
        {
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
            PatternFinished = false;
            SpawnSide = ShamanSpawns.Left;
            if (Utility.Random5050())
            {
                SpawnSide = ShamanSpawns.Right;
            }

            _boss.GotoSpawn(SpawnSide, 0.1f, 1f, -40f);

            PatternFinished = false;

            waitExit = 1.5f;
            IntializePhase1();
        }

        public override void EnterPhase()
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase3:
                    // The throw angle starts at −90°±12°: −78° when facing right and −102° when
                    // facing left, and Phase3 turns it in the same facing-signed direction.
                    angle = -Utility.Radians90 + Utility.ConvertDegreesToRadians(12f) * (Facing == Direction.Left ? -1 : 1);
                    staffSound.Play();
                    int offset = 26;
                    circleOrigin = new Vector2(_boss.Position.X, _boss.Position.Y - offset + radius);
                    // Facing right, cos(−78°)·175 ≈ 36 and sin(−78°)·35 ≈ −34, so the staff starts
                    // near (bossX+36, bossY−25).
                    throwPoint.X = circleOrigin.X + (float) Math.Cos(angle) * radius * 5;
                    throwPoint.Y = circleOrigin.Y + (float) Math.Sin(angle) * radius;
                    // The catch point is 16 units in front of the boss and 26 units up. It is
                    // fixed when the staff leaves, so later movement by the boss does not move it.
                    catchPoint = new Vector2(_boss.Position.X + (Facing == Direction.Left ? -16 : 16), _boss.Position.Y - offset);
                    staffPos = throwPoint;
                    this.showStaff = true;

                    break;
                case PatternPhase.Phase4:
                    this.showStaff = false;
                    staffSound.Stop();
                    // The catch animation falls through to idle, and the staff stops being drawn
                    // from here on.
                    _boss.PlayAnimation(_boss.boss_olyt_staffcatch, _boss.IdleAnimation);
                    break;
            }
        }


        public override void LoadAnimation()
        {
            base.LoadAnimation();
            staffAnimation = Database.GetAnimationPooled("boss_olyt_staffprojectile");
            staffAnimation.AnimationEffect = AnimationEffect.Trail; //i mean, do it once and we'll recycle it forever
            staffAnimation.TrailConfig = new TrailConfig
            {
                ElapsedTime = 0f,
                FadeTime = 0.15f,
                SpawnRate = 1 / 100f
            };
            staffSound.Loaded(false);
        }

        public override void Exit()
        {
            staffSound.Stop();
            // Both teleport animations are set back to normal playback speed as the pattern exits.
            _boss.BossOlytTeleportIn.PlaybackSpeed = 1f;
            _boss.BossOlytTeleportOut.PlaybackSpeed = 1f;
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
                    if (_boss.FinishedMoving)
                    {
                        _boss.FacePlayer();
                        _boss.PlayAnimation(_boss.boss_olyt_staffthrow_tell, _boss.boss_olyt_staffthrow_tell_loop);
                        // This uses ChangePhase rather than returning the next phase, so the base
                        // UpdatePhase still runs on this update.
                        ChangePhase(PatternPhase.Phase2);
                    }

                    break;
                case PatternPhase.Phase2:
                    if (CurrentAnimation == _boss.boss_olyt_staffthrow_tell_loop && ElapsedPhaseTime > 0.8f)
                    {
                        _boss.PlayAnimation(_boss.boss_olyt_staffthrow, _boss.boss_olyt_staffthrow_loop);
                        SoundHelper.PlayPositional(SoundNames.SHAMAN_STAFF_THROW, Position, 0.8f, 0f, 400f);
                    }
                    
                    if (CurrentAnimation == _boss.boss_olyt_staffthrow)
                    {
                        // The staff is launched on the update where the throw animation reaches
                        // frame index 1.
                        if (CurrentAnimation.CurrentFrame == 1 && CurrentAnimation.IsNewFrame)
                        {
                            ChangePhase(PatternPhase.Phase3);
                        }
                    }

                    break;
                case PatternPhase.Phase3:
                    float angleChange = 0.05f;
                    // The angle advances 0.05 rad per update, so a full lap takes about 126
                    // updates. Facing right, the path passes within 6 units of the catch point
                    // near 275°, after roughly 123 updates.
                    angle += angleChange * (Facing == Direction.Left ? -1 : 1);
                    staffPos.X = circleOrigin.X + (float) Math.Cos(angle) * radius * 5;
                    staffPos.Y = circleOrigin.Y + (float) Math.Sin(angle) * radius;
                    staffAnimation.Update(elapsed);
                    // The 0.5-second guard stops any near pass early in the flight from counting
                    // as a catch.
                    if (ElapsedPhaseTime > 0.5f && Vector2.Distance(staffPos, catchPoint) < 6)
                    {
                        this.ChangePhase(PatternPhase.Phase4);
                        SoundHelper.PlayPositional(SoundNames.SHAMAN_STAFF_CATCH, Position, 0.8f, 0.1f, 400f);
                    }

                    // The hit test runs on every Phase3 update, including the update of the catch;
                    // a hit deals ProjectileDamage3 as Cut damage at the overlap's centre.
                    HitResult hit = staffAnimation.HitTest(staffPos, GlobalShare.LocalPlayer.HitBox, false, 0f, 1f);
                    if (hit.IsHit)
                    {
                        GlobalShare.LocalPlayer.Hit(_boss, DamageType.Cut, Boss.SpawnData.ProjectileDamage3, hit.Overlap.Center);
                    }
                    // The spin sound tracks the staff's position rather than the boss's.
                    staffSound.Update(elapsed, staffPos);

                    break;
                case PatternPhase.Phase4:
                    // Because waitExit is checked before it is decremented, the pattern finishes
                    // on the update after it reaches zero.
                    if (waitExit <= 0)
                    {
                        PatternFinished = true;
                    }
                    else
                    {
                        waitExit -= elapsed;
                    }

                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return base.UpdatePhase(elapsed);
        }

        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);
            if (_boss.IsAlive && showStaff)
            {
                staffAnimation.Draw(sb, staffPos);
            }
        }
    }
}
