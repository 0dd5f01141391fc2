/*
 * Runs the statue boss's hand-clap attack. Enter moves the statue to the room's centre X at
 * OriginalY - 40 and spawns the two hands at opposite sides of the room's bottom. Phase1 waits
 * until both hands have finished spawning and report Idle. Entering Phase2 slides both hands to
 * meet at the centre with smoke trails; when both are Idle again, the pattern shakes the camera,
 * drops debris, plays the pound sound and finishes. Exit idles the statue and destroys both hands.
 */
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Chasm.Gameplay
{
    public class StatueHandClap : BossPattern
    {
        private BossStatue statue;
        private bool warning;
        /// <summary>
        /// All phases for this pattern have completed
        /// </summary>
        private bool PatternFinished;
        private Vector2 PlayerPosition;

        public StatueHandClap(BossStatue boss)
            : base(boss)
        {
            statue = boss;
        }
        /// <summary>
        /// Load in the animation, only load in when updating player animation, as the
        /// player controller has logic to pick the animation.
        /// </summary>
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

        /// <summary>
        /// Perform the logic for this pattern, but after external logic is updated
        /// (e.g. physics / collision controller).  Be careful not to know too much
        /// about the receiving object.  Try to only interface with it at certain
        /// hooks and use properties.
        /// </summary>
        /// <param name="elapsed"></param>
        public override bool UpdatePattern(float elapsed)
        {
            return PatternFinished;
        }

        public override PatternPhase UpdatePhase(float elapsed)
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    {
                        // Each hand leaves Spawning for Idle when its appear animation ends.
                        if (statue.LeftHand.State == EnemyState.Idle &&
                            statue.RightHand.State == EnemyState.Idle)
                        {
                            return PatternPhase.Phase2;
                        }
                        break;
                    }
                case PatternPhase.Phase2:
                    {
                        // Each hand goes from Seek to Hover, then to Idle on the next frame
                        // because GotoPosition was given a wait of 0, so this fires right after
                        // both hands arrive.
                        if (statue.LeftHand.State == EnemyState.Idle &&
                            statue.RightHand.State == EnemyState.Idle)
                        {
                            GlobalShare.Camera.CameraShake(0.3f, 60, 0x02);
                            statue.AddDebris(statue.LeftHand.Position, false);
                            statue.AddDebris(statue.RightHand.Position, true);
                            SoundHelper.PlayPositional(SoundNames.GOLUM_GROUND_POUND, statue.LeftHand.Position, 1f, 0f, 400f);
                            // The flag ends the pattern through UpdatePattern; no further phase is
                            // requested here.
                            PatternFinished = true;
                        }
                        break;
                    }
                case PatternPhase.Phase3:
                    {
                        // Phase3 finishes the pattern once both hands are Idle, without the impact
                        // effects.
                        if (statue.LeftHand.State == EnemyState.Idle &&
                            statue.RightHand.State == EnemyState.Idle)
                        {
                            PatternFinished = true;
                        }
                        break;
                    }
                case PatternPhase.Phase4:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return base.UpdatePhase(elapsed);
        }

        public override void EnterPhase()
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase2:
                    {
                        // Both targets use the Y from Extensions.BottomLeftV and the room's centre
                        // X, offset by the right hand's HalfWidth. A centre of 400 with HalfWidth
                        // 20 puts the right hand at 380 and the left at 420, so the hands meet at
                        // the centre.
                        Vector2 pos = Extensions.BottomLeftV(statue.RoomBounds);
                        Vector2 rightTarget, leftTarget;
                        rightTarget = new Vector2(statue.RoomBounds.Center.X, pos.Y) -
                            new Vector2(statue.RightHand.HalfWidth, 0f);

                        leftTarget = new Vector2(statue.RoomBounds.Center.X, pos.Y) +
                            new Vector2(statue.RightHand.HalfWidth, 0f);

                        SoundHelper.PlayPositional(SoundNames.GOLUM_HAND_SCRAPE, statue.RightHand.Position, 0.5f, 0.2f, 400f);
                        SoundHelper.PlayPositional(SoundNames.GOLUM_HAND_SCRAPE, statue.LeftHand.Position, 0.5f, 0.2f, 400f);

                        // Wait 0 and speed 5 with the default ChangeSpeed of 0.07, so each hand
                        // eases up to speed.
                        statue.RightHand.GotoPosition(rightTarget, 0, 5);
                        statue.LeftHand.GotoPosition(leftTarget, 0, 5);

                        SoundHelper.PlayPositional(SoundNames.GOLUM_HEAD_SWOOP, statue.RightHand.Position, 0.4f, 0.2f, 400f);
                        SoundHelper.PlayPositional(SoundNames.GOLUM_HEAD_SWOOP, statue.LeftHand.Position, 0.4f, 0.2f, 400f);

                        // Turns on the sliding smoke at each hand's leading edge while it seeks;
                        // StatueHand clears it on arrival.
                        statue.RightHand.ShowSmokeMoving = true;
                        statue.LeftHand.ShowSmokeMoving = true;
                        break;
                    }
                case PatternPhase.Phase1:
                case PatternPhase.Phase3:
                case PatternPhase.Phase4:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Called when first entering this pattern, a good place to select
        /// overall pattern targets and phases.
        /// </summary>
        public override void Enter()
        {
            statue.GotoPosition(new Vector2(statue.RoomBounds.Center.X, statue.OriginalY - 40), 0f, 4f, 0.03f, 5f, true, false, false);
            Vector2 pos = Extensions.BottomLeftV(statue.RoomBounds);
            Vector2 rightTarget, leftTarget;
            // The right hand spawns at the room's left edge and the left hand at the right edge;
            // Phase2 then slides each to its own side of the centre.
            rightTarget = new Vector2(statue.RoomBounds.Left, pos.Y);
            leftTarget = new Vector2(statue.RoomBounds.Right, pos.Y);

            SoundHelper.PlayPositional(SoundNames.GOLUM_HANDS_FORMING, leftTarget, 0.3f, 0f, 400f);
            SoundHelper.PlayPositional(SoundNames.GOLUM_HANDS_FORMING, rightTarget, 0.3f, 0f, 400f);

            statue.LeftHand.Spawn(leftTarget);
            statue.RightHand.Spawn(rightTarget);

            // Reset before Phase1 so a true from an earlier run does not end this one at once.
            PatternFinished = false;
            PlayerPosition = GlobalShare.LocalPlayer.Position;
            IntializePhase1();
        }

        /// <summary>
        /// Pattern is exiting (the boss is possibly reverting to idle state).
        /// Clean up any external data.
        /// </summary>
        public override void Exit()
        {
            // Destroying the hands plays their Dead dust effect and stops their update and
            // drawing.
            statue.ChangeState(EnemyState.Idle);
            statue.LeftHand.Destroy();
            statue.RightHand.Destroy();
        }

        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);

            // The warning is a large red "!" drawn 3 left and 44 up from the pattern's Position.
            if (warning)
            {
                sb.DrawString(GlobalShare.Font_Large_Bold, "!", new Vector2(Position.X - 3, Position.Y - 44), Color.Red, 0.0f, Vector2.Zero, 2, SpriteEffects.None, 1f);
            }
        }
    }
}
