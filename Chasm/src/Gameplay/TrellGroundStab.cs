/*
 * Runs Trell's ground-stab attack: a tell with a sound, the stab with a camera shake, a spread of
 * ground flames moving outward on both sides, and a sword-pull sequence. UpdatePhase returns the
 * next phase and EnterPhase starts each phase's animation. The flames live in shockwaveAnims.
 * UpdatePhase advances them and hit-tests them against the local player on every call, whatever
 * the phase, and Draw renders them after the boss. _finished is set when the sword-pull end
 * animation finishes and is reported by UpdatePattern; Exit returns the boss to idle.
 */
using System;
using System.Collections.Generic;
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    public class TrellGroundStab : BossPattern
    {
        private Trell trell;
        private Animation2D boss_trell_groundstab_enter;
        private Animation2D boss_trell_groundstab;
        private Animation2D pullSword_start;
        private Animation2D pullSword_loop;
        private Animation2D pullSword_end;

        /// <summary>
        /// Active ground flames, each with its own pooled animation and fixed world position; an
        /// entry is removed once its animation finishes.
        /// </summary>
        private List<GroundFlame> shockwaveAnims;
        /// <summary>
        /// Distance from Trell of the most recent flame pair; reset to 0 when Phase3 begins and
        /// grown by 16 for each pair.
        /// </summary>
        private int xOffset;
        /// <summary>
        /// Seconds until the next flame pair spawns during Phase3.
        /// </summary>
        private float nextFlame;
        private bool _finished;

        /// <summary>
        /// A flame's animation together with the point where it is drawn and hit-tested.
        /// </summary>
        private struct GroundFlame
        {
            public Animation2D Animation;
            public Vector2 Position;
        }

        public TrellGroundStab(Trell boss) : base(boss)
        {
            trell = boss;
            shockwaveAnims = new List<GroundFlame>();
        }

        public override void Initialize()
        {
            boss_trell_groundstab_enter = Database.GetAnimationPooled("boss_trell_groundstab_tell");
            boss_trell_groundstab = Database.GetAnimationPooled("boss_trell_groundstab");
            pullSword_start = Database.GetAnimationPooled("boss_trell_pullsword_start");
            pullSword_loop = Database.GetAnimationPooled("boss_trell_pullsword_loop");
            pullSword_end = Database.GetAnimationPooled("boss_trell_pullsword_end");
            // Clears leftover flames so a re-initialized pattern starts with no stale hit areas.
            shockwaveAnims.Clear();
        }

        public override void Enter()
        {
            _finished = false;
            IntializePhase1();
            Boss.FacePlayer();
        }

        public override bool PatternReady()
        {
            return LocalPlayer.PositionF.Distance(Boss.Position) <= 200;
        }

        public override void EnterPhase()
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    PlayAnimation(boss_trell_groundstab_enter);
                    SoundHelper.PlayPositional(SoundNames.TRELL_GROUNDSTAB_TELL, Position, 0.8f, 0, 400f);
                    break;
                case PatternPhase.Phase2:
                    PlayAnimation(boss_trell_groundstab);
                    break;
                case PatternPhase.Phase3:
                    PlayAnimation(pullSword_start);
                    xOffset = 0;
                    break;
                case PatternPhase.Phase4:
                    PlayAnimation(pullSword_loop);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override PatternPhase UpdatePhase(float elapsed)
        {
            // Walks the list backwards so RemoveAt does not shift entries that have not been
            // visited yet.
            for (var i = shockwaveAnims.Count -1; i > -1;i--)
            {
                // Entries without an animation are dropped before they are updated or hit-tested.
                if (shockwaveAnims[i].Animation == null)
                {
                    shockwaveAnims.RemoveAt(i);
                    continue;
                }
                shockwaveAnims[i].Animation.Update(elapsed);
                var hr = shockwaveAnims[i].Animation.HitTest(shockwaveAnims[i].Position, GlobalShare.LocalPlayer.HitBox, false);
                // A hit deals ProjectileDamage2 as fire damage at the centre of the overlap; the
                // check repeats on every update in which the flame overlaps the player.
                if (hr.IsHit) GlobalShare.LocalPlayer.Hit(trell, DamageType.Fire, Boss.SpawnData.ProjectileDamage2, hr.Overlap.Center, true);
                if (shockwaveAnims[i].Animation.IsFinished) shockwaveAnims.RemoveAt(i);
            }

            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    // Requires the tell to have ended and more than 0.6 s in the phase.
                    if (CurrentAnimation.IsFinished && ElapsedPhaseTime > .6f) return PatternPhase.Phase2;
                    break;
                case PatternPhase.Phase2:
                    // Plays the stab sound once, on the update that enters frame 1.
                    if (CurrentAnimation.CurrentFrame == 1 && CurrentAnimation.IsNewFrame)
                    {
                        SoundHelper.PlayPositional(SoundNames.TRELL_GROUNDSTAB, Position, 1, 0, 400f);
                    }
                    if (CurrentAnimation.IsFinished)
                    {
                        GlobalShare.Camera.CameraShake(.75f, 60, 3);
                        return PatternPhase.Phase3;
                    }
                    break;
                case PatternPhase.Phase3:
                    // Countdown in seconds; when it runs out, a pair of flames is placed one step
                    // further out on each side and the timer restarts at 0.1 s.
                    nextFlame -= elapsed;
                    if (nextFlame <= 0)
                    {
                        xOffset += 16;
                        nextFlame = .1f;
                        var sw = new GroundFlame();
                        sw.Animation = Database.GetAnimationPooled("boss_trell_groundstabfx", true);
                        // Flames sit at ground height, mirrored at Position.X plus and minus
                        // xOffset.
                        sw.Position = new Vector2(Position.X + xOffset, trell.GroundPosition.Y);
                        var sw2 = new GroundFlame();
                        sw2.Animation = Database.GetAnimationPooled("boss_trell_groundstabfx", true);
                        sw2.Position = new Vector2(Position.X - xOffset, trell.GroundPosition.Y);
                        SoundHelper.PlayPositional(SoundNames.TRELL_SHOCKWAVE, sw.Position, 0.6f, Utility.RandomBetween(0, .12f), 400f);
                        SoundHelper.PlayPositional(SoundNames.TRELL_SHOCKWAVE, sw2.Position, 0.6f, Utility.RandomBetween(0, .12f), 400f);
                        shockwaveAnims.Add(sw);
                        shockwaveAnims.Add(sw2);
                    }
                    // With steps of 16, the eighth pair reaches 128, so Phase3 lays 16 flames
                    // across eight spawns spaced 0.1 s apart; flames already placed keep animating
                    // and hitting after the phase changes.
                    if (xOffset >= 128) return PatternPhase.Phase4;
                    break;
                case PatternPhase.Phase4:
                    // The loop holds for more than 2.25 s before the end animation and pull sound
                    // start; the CurrentAnimation check keeps later updates from restarting the
                    // end animation.
                    if (CurrentAnimation == pullSword_loop && ElapsedPhaseTime > 2.25f)
                    {
                        PlayAnimation(pullSword_end);
                        SoundHelper.PlayPositional(SoundNames.TRELL_PULL_SWORD, Position, 0.7f, 0, 400f);
                    }
                    else if(CurrentAnimation == pullSword_end && CurrentAnimation.IsFinished)
                    {
                        // The pattern is marked done only after the end animation has finished.
                        _finished = true;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }


            return base.UpdatePhase(elapsed);
        }

        public override void Exit()
        {
            // Returns the boss to its idle animation when the pattern is left.
            PlayAnimation(Boss.IdleAnimation);
        }

        public override bool UpdatePattern(float elapsed)
        {
            return _finished;
        }

        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);
            for (int i = 0; i < shockwaveAnims.Count; i++)
            {
                shockwaveAnims[i].Animation.Draw(sb, shockwaveAnims[i].Position);
            }
        }
    }
}
