/*
 * Scripts the boss's entrance through phases 1 to 6. After two seconds the body is placed off the
 * room's lower right and sent to a point near that edge, and the camera shakes once. It then heads
 * to a second target and pauses. EnterPhase adds a growl, a looping chomp and a green spray when
 * phase 5 begins, and a single chomp later sets the final target in its completion callback. Phase
 * 6 ends once that target is reached with the head animation playing, and then Exit restores
 * movement settings and unlocks the player's controls.
 */
using Microsoft.Xna.Framework;
using System;
using welsalor.common;
using Chasm.Graphics;

namespace Chasm.Gameplay.BossPatterns
{
    public class IntroSequence : BossPattern
    {
        private BossMaggot maggot;

        public IntroSequence(BossMaggot boss) : base(boss)
        {
            maggot = boss;
        }

        public override void Initialize()
        {

        }

        public override bool PatternReady()
        {
            return true;
        }

        /// <summary>
        /// Only phase 5 has entry work; every phase still falls through to the base EnterPhase.
        /// </summary>
        public override void EnterPhase()
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase5:
                    SoundHelper.Play(SoundNames.CATAKILLER_GROWL, 0.65f, Utility.RandomBetween(0.2f, 0.4f));
                    PlayAnimation(maggot.ChompAnimationLoop);

                    // Starting colour for the spray group, emitted 15 pixels left of and 5 above
                    // the boss.
                    Color  color = new Color(125, 225, 135);


                    ColorParam param = new ColorParam 
                    { 
                        Index = 0, StartColor = color
                        ,
                    };

                    GlobalShare.World.ParticleManager.Engine.IntializeParticleGroup("spray", maggot.Position.Add(-15, -5), -2.5f, param);
                    break;
            }


            base.EnterPhase();
        }

        public override bool UpdatePattern(float elapsed)
        {

            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    // Waits two seconds in phase 1 before placing the body off-screen below the
                    // right edge.
                    if (ElapsedPhaseTime > 2f)
                    {
                        Position = new Vector2(maggot.RoomBounds.Right + 100, maggot.RoomBounds.Bottom + 80);
                        maggot.TargetPosition = new Vector2(maggot.RoomBounds.Right - 20, 146);
                        maggot.ResetBody();
                        maggot.moving = true;
                        ChangePhase(PatternPhase.Phase2);
                    }
                    break;
                case PatternPhase.Phase2:
                    // Phase 2 lasts one update: one camera shake, then straight on to phase 3.
                    maggot.CameraShake(3f);
                    ChangePhase(PatternPhase.Phase3);
                    break;
                case PatternPhase.Phase3:
                    if (maggot.TargetReached)
                    {
                        maggot.TargetPosition = new Vector2(255, 145);
                        ChangePhase(PatternPhase.Phase4);
                    }
                    break;
                case PatternPhase.Phase4:
                    if (ElapsedPhaseTime > 1)
                    {

                        ChangePhase(PatternPhase.Phase5);
                    }
                    break;
                case PatternPhase.Phase5:
                    if (ElapsedPhaseTime > 1.8f)
                    {

                        // The callback runs when the chomp finishes; it sends the boss to its
                        // final target and switches to the head animation, which phase 6 checks
                        // for.
                        PlayAnimation(maggot.ChompAnimation, delegate
                        {
                            maggot.TargetPosition = new Vector2(155, 250);

                            PlayAnimation(maggot.Head);
                        });

                        ChangePhase(PatternPhase.Phase6);
                    }
                    break;
                case PatternPhase.Phase6:


                    // Both conditions are needed, so the pattern cannot end mid-chomp even if the
                    // target is already reached.
                    if (maggot.TargetReached && CurrentAnimation == maggot.Head)
                    {
                        Exit();
                        return true;
                    }
                    break;
            }
            return false;

        }


        public override void Enter()
        {
            IntializePhase1();
            maggot.Turnspeed = 0.2f;
            maggot.CurrentSpeed = 1.5f;
        }

        public override void Exit()
        {
            maggot.DistanceCheck = 10;
            maggot.CurrentSpeed = maggot.Speed;
            maggot.updatePosition = true;
            maggot.Turnspeed = 0.08f;
            // Player controls come back only when the entrance ends.
            LocalPlayer.UnlockControls();
        }

    }
}
