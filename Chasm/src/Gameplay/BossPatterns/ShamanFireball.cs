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

    public class ShamanFireball : BossPattern
    {
        private readonly Shaman _boss;
        private bool PatternFinished;

        /// <summary>
        /// Pooled once in Initialize with its trail configured there, and then reused for every run
        /// of the attack.
        /// </summary>
        private Animation2D _fireball;
        /// <summary>
        /// World position of the fireball. Phase2 pins it to the boss plus projectileOffset, and
        /// Phase3 advances it along _fireballAngle.
        /// </summary>
        private Vector2 _fireballPos;
        private float _fireballAngle;

        private ShamanSpawns SpawnSide;
        /// <summary>
        /// Seconds Phase4 lasts before the pattern finishes; Enter resets it to 1.75.
        /// </summary>
        private float waitExit;
        private Vector2 _projectileSpawn;
        /// <summary>
        /// Staff tip relative to the boss, captured when the shoot animation ends, so the charging
        /// fireball follows the boss if it moves.
        /// </summary>
        private Vector2 projectileOffset;

        public ShamanFireball([NotNull] Shaman boss) : base(boss)
        {
            _boss = boss;
        }


        public override void Initialize()
        {
            _fireball = Database.GetAnimationPooled("boss_olyt_bigprojectile", true);
            _fireball.AnimationEffect = AnimationEffect.Trail; //i mean, do it once and we'll recycle it forever
            _fireball.TrailConfig = new TrailConfig
            {
                ElapsedTime = 0f,
                FadeTime = 0.06f,
                SpawnRate = 1f /100
            };
        }


        public override void Enter()
        {
            PatternFinished = false;
            SpawnSide = ShamanSpawns.Left;
            if (Utility.Random5050())
            {
                SpawnSide = ShamanSpawns.Right;
            }

            // Phase1 only advances once this move reports FinishedMoving.
            _boss.GotoSpawn(SpawnSide, 0.1f, 0f, -40f);

            PatternFinished = false;

            waitExit = 1.75f;
            IntializePhase1();
        }

        public override void EnterPhase()
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase2:
                    _boss.PlayAnimation(_boss.boss_olyt_shoot, null, false);
                    SoundHelper.PlayPositional(SoundNames.SHAMAN_LARGE_PROJECTILE_CHARGE, Position, 1.0f, 0f, 400f);
                    break;
                case PatternPhase.Phase3:
                    SoundHelper.PlayPositional(SoundNames.SHAMAN_LARGE_PROJECTILE_RELEASE, Position, 1.0f, 0f, 400f);
                    // The release bursts 12 translucent red pixels, each within ±4 units of the
                    // fireball and with a random velocity of up to ±3 on each axis.
                    for (int i = 0; i < 12; i++)
                    {
                        GlobalShare.World.ParticleManager.AddPixel(_fireballPos.Add(Utility.RandomBetween(-4f, 4f), Utility.RandomBetween(-4f, 4f)), new Color(237, 28, 36)*0.8f, new Vector2(Utility.RandomBetween(-3f, 3f), Utility.RandomBetween(-3f, 3f)), 0f, 0.4f);
                    }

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

        public override bool UpdatePattern(float elapsed)
        {
            return PatternFinished;
        }

        public override PatternPhase UpdatePhase(float elapsed)
        {
            // The fireball animation is advanced on every update in every phase, including phases
            // where it is not drawn.
            _fireball.Update(elapsed);
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    if (_boss.FinishedMoving)
                    {
                        return PatternPhase.Phase2;
                    }

                    break;
                case PatternPhase.Phase2:
                    // When the shoot animation ends, the boss turns to the player first, so the
                    // "Staff" reference is mirrored for the new facing before the offset is
                    // stored.
                    if (CurrentAnimation == _boss.boss_olyt_shoot && CurrentAnimation.IsFinished)
                    {
                        _boss.FacePlayer();
                        _projectileSpawn = _boss.boss_olyt_shoot.GetReference(Position, "Staff", _boss.Facing == Direction.Right);
                        projectileOffset = _projectileSpawn - Position;
                        _fireballPos = Position + projectileOffset;
                        this.PlayAnimation(_boss.boss_olyt_shoot_loop, null);
                        

                    }
                    else
                    {
                        _fireballPos = Position + projectileOffset;
                        // The charge lasts (3/4)*2 = 1.5 seconds of Phase2. The initial heading
                        // points from the fireball to the player.
                        if (ElapsedPhaseTime > (3f / 4f) * 2)
                        {
                            _fireballAngle = Utility.AngleBetweenVectors(_fireballPos, GlobalShare.LocalPlayer.Position);
                            return PatternPhase.Phase3;
                        }
                    }

                    break;
                case PatternPhase.Phase3:
                    float velocity = 2.5f;
                    // For the first 2 seconds of Phase3 the heading turns toward the player by a
                    // 0.04 turn rate each update. After that it is held and the fireball flies
                    // straight at 2.5 units per update.
                    if (ElapsedPhaseTime < 2f)
                    {
                        _fireballAngle = Utility.TurnToFace(Utility.AngleBetweenVectors(_fireballPos, GlobalShare.LocalPlayer.Position), _fireballAngle, 0.04f);
                    }

                    _fireballPos += Utility.RadiansToVector2(_fireballAngle)*(velocity);

                    // The hit test runs on every Phase3 update, and a hit deals ProjectileDamage1
                    // as Cut damage at the centre of the overlap.
                    HitResult hit = _fireball.HitTest(_fireballPos, GlobalShare.LocalPlayer.HitBox, false, 0f, 1f);
                    if (hit.IsHit)
                    {
                        GlobalShare.LocalPlayer.Hit(_boss, DamageType.Cut, Boss.SpawnData.ProjectileDamage1, hit.Overlap.Center);
                    }

                    // At 2.5 seconds the fireball gets about 0.5 seconds of straight flight. It
                    // then stops being moved, tested and drawn as Phase4 begins.
                    if (ElapsedPhaseTime > 2.5f)
                    {
                        this.PlayAnimation(_boss.boss_olyt_shoot_recover);
                        this.ChangePhase(PatternPhase.Phase4);
                    }

                    break;
                case PatternPhase.Phase4:
                    if (CurrentAnimation == _boss.boss_olyt_shoot_recover && CurrentAnimation.IsFinished)
                    {
                        this.PlayAnimation(_boss.IdleAnimation);
                    }
                    // The countdown runs from Phase4 entry, whether or not the recover animation
                    // has finished, so the pattern ends 1.75 seconds after the recovery starts.
                    waitExit -= elapsed;
                    if (waitExit <= 0)
                    {
                        PatternFinished = true;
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
                case PatternPhase.Phase4:
                    base.Draw(sb);
                    break;
                case PatternPhase.Phase2:
                    // The last argument climbs from 0 toward 1 across the 1.5-second charge; for
                    // example, 0.75 seconds into Phase2 gives 0.5.
                    _fireball.Draw(sb, _fireballPos.Truncate(), false, 0f, Color.White, ElapsedPhaseTime/ ((3f / 4f) * 2));
                    base.Draw(sb);
                    break;
                case PatternPhase.Phase3:
                    _fireball.Draw(sb, _fireballPos.Truncate(), false, 0f, Color.White);
                    base.Draw(sb);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
