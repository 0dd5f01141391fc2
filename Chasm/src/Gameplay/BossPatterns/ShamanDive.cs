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

    public class ShamanDive : BossPattern
    {
        private readonly Shaman _boss;
        /// <summary>
        /// Set after 1.5 seconds in Phase4; UpdatePattern returns it.
        /// </summary>
        private bool _finished;

        /// <summary>
        /// Incremented on each Phase2 entry. Dive 1 tops out at speed 9 and later dives at 11, and
        /// dive 3 leads to Phase3 rather than another dive.
        /// </summary>
        private int currentDiveCount;
        private Animation2D diveAnim22;
        private Animation2D diveAnim45;
        private SoundEmitter diveSound;
        /// <summary>
        /// Flipped at the start of every dive, so consecutive dives come from opposite sides. Enter
        /// seeds it at random.
        /// </summary>
        private bool lastRight;

        private Vector2 target;
        /// <summary>
        /// Unit heading of the current dive; the boss moves trajectory * speed each update.
        /// </summary>
        private Vector2 trajectory;
        private float speed;
        private float diveAngle;


        public ShamanDive([NotNull] Shaman boss) : base(boss)
        {
            _boss = boss;
            diveSound = new SoundEmitter(SoundNames.SHAMAN_FLYBY, 1.0f, 0.00f, false, true, 400.0f);
        }


        public override void Initialize()
        {
        }

        public override void LoadAnimation()
        {
            diveSound.Loaded(false);
            // The same trail fade and spawn rate are applied to both pooled dive animations. They
            // are configured once here and reused for every dive.
            float fade = 0.09f;
            float spawnRate = 1 / 50f;
            diveAnim22 = Database.GetAnimationPooled("boss_olyt_dive22", false);
            diveAnim22.AnimationEffect = AnimationEffect.Trail; //i mean, do it once and we'll recycle it forever
            diveAnim22.TrailConfig = new TrailConfig
            {
                ElapsedTime = 0f,
                FadeTime = fade,
                SpawnRate = spawnRate
            };

            diveAnim45 = Database.GetAnimationPooled("boss_olyt_dive45", false);
            diveAnim45.AnimationEffect = AnimationEffect.Trail; //i mean, do it once and we'll recycle it forever
            diveAnim45.TrailConfig = new TrailConfig
            {
                ElapsedTime = 0f,
                FadeTime = fade,
                SpawnRate = spawnRate
            };
        }

        public override void CleanUp()
        {
            diveSound.Deactivate();
            base.CleanUp();
        }


        public override void Enter()
        {
            _finished = false;
            IntializePhase1();
            currentDiveCount = 0;
            lastRight = Utility.RandomBetween(0, 2) == 0;
        }

        public override void EnterPhase()
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    // UpdatePhase waits for this teleport-out to finish and for more than 0.6
                    // seconds in Phase1 before the first dive.
                    PlayAnimation(_boss.BossOlytTeleportOut);
                    SoundHelper.PlayPositional(SoundNames.SHAMAN_DISAPPEAR, Position, 0.8f, 0f, 400f);
                    break;
                case PatternPhase.Phase2:
                    // Speed restarts at 0 for every dive and ramps up in UpdatePhase.
                    speed = 0f;
                    currentDiveCount++;
                    lastRight = !lastRight;
                    float aggro = Utility.Radians45;
                    PlayAnimation(diveAnim45);
                    // The angle is 180°+45° = 225° when lastRight is set, otherwise 360°−45° =
                    // 315°.
                    if (lastRight)
                    {
                        diveAngle = Utility.Radians180 + aggro;
                    }
                    else
                    {
                        diveAngle = Utility.Radians360 - aggro;
                    }

                    // The aim point is 8 units below the player's position.
                    target = new Vector2(LocalPlayer.PositionF.X, LocalPlayer.PositionF.Y + 8f);
                    // The boss is placed 272 units from the target along diveAngle, and the
                    // starting trajectory points straight back at the target.
                    _boss.PositionF = Utility.GetVectorFromDistanceAndAngle(target, 272f, diveAngle);
                    trajectory = target - _boss.PositionF;
                    trajectory.Normalize();
                    _boss.FacePlayer();
                    diveSound.Play();

                    break;
                case PatternPhase.Phase3:
                    break;
                case PatternPhase.Phase4:
                    // Teleport-in always happens at the centre of the room bounds, whatever side
                    // the last dive left from.
                    _boss.PositionF = _boss.RoomBounds.Center.ToVector2();
                    _boss.PlayAnimation(_boss.BossOlytTeleportIn, _boss.IdleAnimation);
                    SoundHelper.PlayPositional(SoundNames.SHAMAN_APPEAR, Position, 0.45f, 0.15f, 400f);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        public override void Exit()
        {
            _boss.ResetVelocity();
        }


        public override bool PatternReady()
        {
            return true;
        }


        public override PatternPhase UpdatePhase(float elapsed)
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    if (CurrentAnimation.IsFinished && ElapsedPhaseTime > 0.6f)
                    {
                        return PatternPhase.Phase2;
                    }

                    break;
                case PatternPhase.Phase2:
                    // Speed rises by 0.5 per update. The first dive reaches its cap of 9 after 18
                    // updates, and later dives reach 11 after 22 updates.
                    if (speed < (currentDiveCount == 1 ? 9 : 11))
                    {
                        speed += 0.5f;
                    }

                    target = new Vector2(LocalPlayer.Position.X, LocalPlayer.Position.Y + 8f);
                    Vector2 directionVector = target - _boss.PositionF;
                    directionVector.Normalize();

                    float current = Utility.Vector2ToRadians(trajectory);
                    float desired = Utility.Vector2ToRadians(directionVector);

                    // The current heading is turned toward the direct heading to the target with a
                    // turn rate of 0.007, so the dive only bends gently.
                    float steered = Utility.TurnToFace(desired, current, 0.007f);
                    Vector2 steeredVector = Utility.RadiansToVector2(steered);

                    // With the −16 offset, steering applies only while the boss is more than 16
                    // units short of the player on its approach side (X < playerX−16 when
                    // lastRight, X > playerX+16 otherwise). Past that point the heading is frozen
                    // and the boss flies straight on.
                    const int DIVE_STEER_AGGRO = -16;

                    if (lastRight && _boss.PositionF.X < GlobalShare.LocalPlayer.Position.X + DIVE_STEER_AGGRO)
                        trajectory = steeredVector;
                    else if (!lastRight && _boss.PositionF.X > GlobalShare.LocalPlayer.Position.X - DIVE_STEER_AGGRO)
                        trajectory = steeredVector;

                    Position += trajectory*speed;

                    // The 1.35-second guard keeps a dive that begins outside the view from ending
                    // at once.
                    if (!Extensions.Contains(GlobalShare.Camera.ViewPort, _boss.Position) && ElapsedPhaseTime > 1.35f)
                    {
                        // Dives 1 and 2 restart Phase2 through ChangePhase, which repositions the
                        // boss, while the third dive (count 3) returns Phase3, making three dives
                        // in all.
                        if (currentDiveCount > 2)
                        {
                            return PatternPhase.Phase3;
                        }
                        else
                        {
                            ChangePhase(PatternPhase.Phase2);
                        }
                    }

                    // The flyby sound tracks the boss only during Phase2 updates.
                    diveSound.Update(elapsed, Position);
                    break;
                case PatternPhase.Phase3:

                    if (ElapsedPhaseTime > 0.3f)
                    {
                        this.ChangePhase(PatternPhase.Phase4);
                    }

                    break;
                case PatternPhase.Phase4:
                    // After the teleport-in, Phase4 waits 1.5 seconds before the pattern reports
                    // itself finished.
                    if (ElapsedPhaseTime > 1.5f)
                    {
                        _finished = true;
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return base.UpdatePhase(elapsed);
        }

        public override bool UpdatePattern(float elapsed)
        {
            return _finished;
        }

        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);
        }
    }
}
