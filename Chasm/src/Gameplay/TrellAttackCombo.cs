/*
 * Runs a two-slash melee attack. Phase1 strafes toward the player until within 64 pixels. Phase2
 * plays tell A for 0.7 seconds, then slash A with a forward dash, then a 0.1-second tell B and
 * slash B with another dash. Phase3 idles for 0.75 seconds and then raises PatternFinished, which
 * UpdatePattern reports. UpdatePhase moves between phases by returning the next one, and
 * EnterPhase plays that phase's opening animation.
 */
using System;
using Microsoft.Xna.Framework;
using Chasm.Graphics;

namespace Chasm.Gameplay
{
    public class TrellAttackCombo : BossPattern
    {
        Trell _trell;
        Animation2D _boss_trell_combo_a_tell;
        Animation2D _boss_trell_combo_a;
        Animation2D _boss_trell_combo_b;
        Animation2D _boss_trell_combo_b_tell;
        Animation2D _boss_trell_strafe;

        /// <summary>
        /// Each slash sets this to 5, and it falls by 0.4 per update. That gives about 13 updates
        /// of push, since 5 / 0.4 = 12.5.
        /// </summary>
        float dashForce;
        /// <summary>
        /// A countdown in seconds between dust puffs during a dash. Enter does not reset it.
        /// </summary>
        float nextDust;
        bool PatternFinished;

        public TrellAttackCombo(Trell boss)
            : base(boss)
        {
            _trell = boss;
        }

        public override void LoadAnimation()
        {
            base.LoadAnimation();
            _boss_trell_combo_a = Database.GetAnimationPooled("boss_trell_combo_a");
            _boss_trell_combo_b = Database.GetAnimationPooled("boss_trell_combo_b");
            _boss_trell_combo_a_tell = Database.GetAnimationPooled("boss_trell_combo_a_tell");
            _boss_trell_combo_b_tell = Database.GetAnimationPooled("boss_trell_combo_b_tell");
            _boss_trell_strafe = Database.GetAnimationPooled("boss_trell_strafe");
        }

        public override void Initialize()
        {

        }

        /// <summary>
        /// The pattern is offered only when the player is within 200 pixels, measured as full 2D
        /// distance.
        /// </summary>
        public override bool PatternReady()
        {
            return LocalPlayer.PositionF.Distance(Boss.Position) <= 200;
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
                    // The 64-pixel check comes first, so the movement below only runs while the
                    // player is farther than 64 pixels. It sets a horizontal speed of 1.3 toward
                    // the player's side and turns the boss each update.
                    if (Vector2.Distance(Position, LocalPlayer.PositionF) <= 64)
                    {
                        return PatternPhase.Phase2;
                    }
                    if (Vector2.Distance(Position, LocalPlayer.PositionF) > 20)
                    {
                        Velocity = new Vector2(LocalPlayer.PositionF.X > Position.X ? 1 : -1, Velocity.Y) * 1.3f;
                        _trell.FacePlayer();
                    }
                    break;
                case PatternPhase.Phase2:
                    // Phase2 has sub-steps picked by the current animation. The two tells wait out
                    // their delay, and the final branch runs while either slash is playing.
                    if (CurrentAnimation == _boss_trell_combo_a_tell)
                    {
                        if (ElapsedPhaseTime > 0.7f)
                        {
                            SoundHelper.PlayPositional(SoundNames.TRELL_COMBO_SLASH_1, Position, 1f, 0f, 400);
                            SoundHelper.PlayPositional(SoundNames.TRELL_GRUNT_12, Position, 0.75f, 0f, 400);
                            PlayAnimation(_boss_trell_combo_a);
                            dashForce = 5;
                            ElapsedPhaseTime = 0;
                        }
                    }
                    else if (CurrentAnimation == _boss_trell_combo_b_tell)
                    {
                        if (ElapsedPhaseTime > 0.1f)
                        {
                            SoundHelper.PlayPositional(SoundNames.TRELL_COMBO_SLASH_2, Position, 1f, 0f, 400);
                            SoundHelper.PlayPositional(SoundNames.TRELL_GRUNT_9, Position, 0.75f, 0f, 400);
                            PlayAnimation(_boss_trell_combo_b);
                            dashForce = 5;
                            ElapsedPhaseTime = 0;
                        }
                    }
                    else
                    {
                        dashForce -= 0.4f;
                        if (dashForce <= 0)
                        {
                            dashForce = 0;
                        }
                        else
                        {
                            nextDust -= elapsed;
                            if (nextDust <= 0)
                            {
                                GlobalShare.World.ParticleManager.AddAnimatedDustEffect(new Vector2(Position.X, _trell.GroundPosition.Y));
                                nextDust = 0.1f;
                            }
                            // The dash is added to Velocity.X every update rather than assigned,
                            // so the push builds on the velocity already there while dashForce
                            // stays positive.
                            _trell.Velocity.X += dashForce * (Facing == Direction.Right ? 1 : -1);
                        }
                        // After 0.5 seconds of a slash, slash A leads to tell B, and slash B ends
                        // the phase.
                        if (ElapsedPhaseTime > 0.5f)
                        {
                            if (CurrentAnimation == _boss_trell_combo_a)
                            {
                                PlayAnimation(_boss_trell_combo_b_tell);
                                ElapsedPhaseTime = 0;
                            }
                            else
                            {
                                return PatternPhase.Phase3;
                            }
                        }
                    }

                    break;
                case PatternPhase.Phase3:
                    if (ElapsedPhaseTime > 0.75f)
                    {
                        // The phase stays Phase3. Only the flag changes, and UpdatePattern hands
                        // it to the caller.
                        PatternFinished = true;
                    }
                    break;
                case PatternPhase.Phase4:
                    break;
                default:
                    // Only Phase1 to Phase4 are handled. Any other phase value throws.
                    throw new ArgumentOutOfRangeException();
            }
            return base.UpdatePhase(elapsed);
        }

        public override void EnterPhase()
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    PlayAnimation(_boss_trell_strafe);
                    break;
                case PatternPhase.Phase2:
                    // The boss turns once on entering Phase2, so the slash direction is fixed from
                    // here until tell B.
                    _trell.FacePlayer();
                    PlayAnimation(_boss_trell_combo_a_tell);
                    break;
                case PatternPhase.Phase3:
                    PlayAnimation(_trell.IdleAnimation);
                    break;
                case PatternPhase.Phase4:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            base.EnterPhase();
        }

        public override void Enter()
        {
            // The flag is cleared before the phase reset, so a second run of the pattern does not
            // report done straight away.
            PatternFinished = false;
            IntializePhase1();
        }

        public override void Exit()
        {
            // Leaving the pattern always returns the boss to idle, which also lets Trell.Hit block
            // again.
            PlayAnimation(_trell.IdleAnimation);
        }
    }
}
