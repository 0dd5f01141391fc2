/*
 * Runs the statue boss's stomp attack, aimed where the player stood when the pattern began. Enter
 * records that position, spawns both hands at OriginalY on either side of it and moves the statue
 * to OriginalY - 15. Phase1 waits for both hands to finish spawning. Entering Phase2 drops both
 * hands to floor level at the same X offsets, with a dust burst and camera shake on landing. Once
 * both are Idle, Phase3 plays the pound sound and adds debris, and the pattern finishes when both
 * hands are Idle there. Exit idles the statue and destroys the hands.
 */
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Chasm.Gameplay
{
    public class StatueHandStomp : BossPattern
    {
        private BossStatue statue;
        /// <summary>
        /// All phases for this pattern have completed
        /// </summary>
        private bool PatternFinished;
        /// <summary>
        /// Captured once in Enter; later player movement does not change the stomp targets.
        /// </summary>
        private Vector2 PlayerPosition;
        private bool warning;
        public StatueHandStomp(BossStatue boss)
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
                        // Both hands Idle means their spawning is over.
                        if (statue.LeftHand.State == EnemyState.Idle &&
                            statue.RightHand.State == EnemyState.Idle)
                        {
                            return PatternPhase.Phase2;
                        }
                        break;
                    }
                case PatternPhase.Phase2:
                    {
                        // Hands reach Idle one frame after landing, because the Phase2 move uses a
                        // wait of 0.
                        if (statue.LeftHand.State == EnemyState.Idle &&
                            statue.RightHand.State == EnemyState.Idle)
                        {
                            return PatternPhase.Phase3;
                        }
                        break;
                    }
                case PatternPhase.Phase3:
                    {
                        // Entering Phase3 does not move the hands, and Idle has no outgoing
                        // transition in StatueHand.UpdateState, so this holds on the first check
                        // unless another caller changes the hands.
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
                        // Same X offsets as in Enter, now at the Y from Extensions.BottomLeftV: a
                        // player X of 300 with HalfWidth 20 gives the right hand 280 and the left
                        // hand 320.
                        Vector2 pos = Extensions.BottomLeftV(statue.RoomBounds);
                        Vector2 rightTarget, leftTarget;
                        rightTarget = new Vector2(PlayerPosition.X, pos.Y) -
                            new Vector2(statue.RightHand.HalfWidth, 0f);

                        leftTarget = new Vector2(PlayerPosition.X, pos.Y) +
                            new Vector2(statue.RightHand.HalfWidth, 0f);

                        // Speed 5 with ChangeSpeed 0.3, above the 0.07 default that the clap uses.
                        statue.RightHand.GotoPosition(rightTarget, 0, 5, .3f);
                        statue.LeftHand.GotoPosition(leftTarget, 0, 5, .3f);

                        // Requests the one-time dust burst and camera shake as each hand arrives.
                        statue.RightHand.ShowSmokeOnTarget = true;
                        statue.LeftHand.ShowSmokeOnTarget = true;
                        SoundHelper.Play(SoundNames.GOLUM_HEAD_SWOOP, 0.7f, 0f);
                        break;
                    }
                case PatternPhase.Phase3:
                    {
                        // Impact effects play on entering Phase3, after both hands have landed and
                        // gone Idle.
                        SoundHelper.PlayPositional(SoundNames.GOLUM_GROUND_POUND, statue.LeftHand.Position, 1f, 0f, 400f);
                        statue.AddDebris(statue.LeftHand.Position, false);
                        statue.AddDebris(statue.RightHand.Position, true);

                        break;
                    }
                case PatternPhase.Phase1:
                case PatternPhase.Phase4:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void MoveHands(bool lefthand)
        {
            Vector2 offset = new Vector2(statue.RightHand.BoundingBox.Width * 2 + 16, 0f);
            if (lefthand)
            {
                statue.LeftHand.RotateTo(statue.RightHand.Position + offset, 0f);
                statue.LeftHand.ShowSmokeMoving = true;
            }
            else
            {
                statue.RightHand.RotateTo(statue.LeftHand.Position + offset, 0f);
                statue.RightHand.ShowSmokeMoving = true;
            }
        }

        /// <summary>
        /// Called when first entering this pattern, a good place to select
        /// overall pattern targets and phases.
        /// </summary>
        public override void Enter()
        {
            // Captured first so that the spawn points here and the Phase2 targets both use it.
            PlayerPosition = GlobalShare.LocalPlayer.Position;

            Vector2 rightTarget = new Vector2(PlayerPosition.X, statue.OriginalY) -
                            new Vector2(statue.RightHand.HalfWidth, 0f);

            Vector2 leftTarget = new Vector2(PlayerPosition.X, statue.OriginalY) +
                            new Vector2(statue.RightHand.HalfWidth, 0f);

            statue.LeftHand.Spawn(leftTarget);
            statue.RightHand.Spawn(rightTarget);
            SoundHelper.PlayPositional(SoundNames.GOLUM_HANDS_FORMING, leftTarget, 0.3f, 0f, 400f);

            // The statue keeps its X and moves to OriginalY - 15; ChangeSpeed and UseChangeSpeed
            // are set after the call.
            statue.GotoPosition(new Vector2(statue.Position.X, statue.OriginalY - 15), 1f, 4f, 0.03f, 5f, true, false, false);
            statue.ChangeSpeed = 0.1f;
            statue.UseChangeSpeed = true;

            // Reset before Phase1 so a true from an earlier run does not end this one at once.
            PatternFinished = false;
            IntializePhase1();
        }

        /// <summary>
        /// Pattern is exiting (the boss is possibly reverting to idle state).
        /// Clean up any external data.
        /// </summary>
        public override void Exit()
        {
            statue.ChangeState(EnemyState.Idle);
            // Destroying the hands plays their Dead dust effect and stops their update and
            // drawing.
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
