/*
 * Plays Trell's taunt as a timed animation sequence with no attack: an enter animation, a
 * two-second laugh loop with sound, and an exit animation, all taken from fields on the Trell
 * instance. UpdatePhase returns the next phase and EnterPhase starts its animation. Entering
 * Phase4 sets _finished, which UpdatePattern reports. PatternReady offers the taunt only while
 * IsCritical is false.
 */
using System;
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    public class TrellTaunt : BossPattern
    {
        private Trell trell;
        private bool _finished;

        public TrellTaunt(Trell boss) : base(boss)
        {
            trell = boss;
        }

        public override void Initialize()
        {
            
        }

        public override void Enter()
        {
            _finished = false;
            IntializePhase1();
            Boss.FacePlayer();
        }

        public override void EnterPhase()
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    PlayAnimation(trell.boss_trell_taunt_enter);
                    break;
                case PatternPhase.Phase2:
                    PlayAnimation(trell.boss_trell_taunt_loop);
                    SoundHelper.PlayPositional(SoundNames.TRELL_TAUNT_LAUGH, Position, 0.65f, 0.15f, 400f);
                    break;
                case PatternPhase.Phase3:
                    PlayAnimation(trell.boss_trell_taunt_exit);
                    break;
                case PatternPhase.Phase4:
                    _finished = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override PatternPhase UpdatePhase(float elapsed)
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    if (CurrentAnimation.IsFinished) return PatternPhase.Phase2;
                    break;
                case PatternPhase.Phase2:
                    // The laugh loop is held for more than 2 s from the start of the phase, not
                    // until its animation completes.
                    if (ElapsedPhaseTime > 2) return PatternPhase.Phase3;
                    break;
                case PatternPhase.Phase3:
                    if (CurrentAnimation.IsFinished) return PatternPhase.Phase4;
                    break;
                // Phases outside Phase1–Phase4 throw; Phase4 waits here until the pattern is
                // reported finished.
                default:
                    throw new ArgumentOutOfRangeException();
                case PatternPhase.Phase4:
                    break;
            }

            return base.UpdatePhase(elapsed);
        }

        public override void Exit()
        {
            // Returns the boss to its idle animation when the pattern is left.
            PlayAnimation(Boss.IdleAnimation);
        }

        public override bool PatternReady()
        {
            return !IsCritical;
        }

        public override bool UpdatePattern(float elapsed)
        {
            return _finished;
        }
    }
}
