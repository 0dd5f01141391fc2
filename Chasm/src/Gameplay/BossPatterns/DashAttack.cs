/*
 * Sends the maggot boss on a horizontal dash from well outside one side of the room to beyond the
 * other, with a looping dash sound that follows the body. Enter picks the side and starts the
 * sound. UpdatePattern waits 0.3 seconds, then lets the body move, and lowers the target once
 * partway so the body ends below the room bottom. It returns true when the target is reached, and
 * Pause and CleanUp pass through to the sound.
 */
#region Using Statements

using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

#endregion

namespace Chasm.Gameplay.BossPatterns
{
    public class DashAttack : BossPattern
    {
        private BossMaggot maggot;

        public DashAttack(BossMaggot boss)
        : base(boss)
        {
            maggot = boss;
            dashSound = new SoundEmitter(SoundNames.CATAKILLER_DASH_LOOP, 0.7f, 0f, true, true, 400f);
        }

        /// <summary>
        /// Created in the constructor and driven by this pattern. It is Loaded in LoadAnimation,
        /// played in Enter, updated on every UpdatePattern call, stopped on completion, paused in
        /// Pause and deactivated in CleanUp.
        /// </summary>
        private SoundEmitter dashSound;

        public override void LoadAnimation()
        {
            dashSound.Loaded(false);
            base.LoadAnimation();
        }
        public override void Initialize()
        {
        }

        public override void Pause(bool paused)
        {
            dashSound.TogglePause(paused);
        }

        public override void CleanUp()
        {
            base.CleanUp();

            dashSound.Deactivate();
        }

        public override bool PatternReady()
        {
            return true;
        }

        private bool phase1;
        private float startime;
        private bool phase0;
        private Vector2 crackPosition;
        private bool coordlowered;
        public override bool UpdatePattern(float elapsed)
        {
            // Updated on every call, including during the start pause, so the looping sound tracks
            // the body's position.
            dashSound.Update(elapsed, Position);

            if (phase0)
            {
                // The body holds still for 0.3 seconds after Enter, then movement is turned on.
                if (startime <= 0)
                {
                    phase1 = true;
                    phase0 = false;
                    maggot.updatePosition = true;
                }
                else
                {
                    startime -= elapsed;
                }

                return false;
            }
            else
            {
                // Completion is checked only after the pause and before the lowering step below.
                if (phase1 && maggot.TargetReached)
                {
                    dashSound.Stop();

                    return true;
                }
            }

            if (!coordlowered)
            {
                // && binds tighter than ||, so this reads: X under 200 while the target X is below
                // 0, or X over 180 while the target X is above 0. The target then drops by 120
                // once, from Bottom-96 to Bottom+24.
                if (maggot.Position.X < 200 && maggot.TargetPosition.X < 0 ||
                    maggot.Position.X > 180 && maggot.TargetPosition.X > 0
                    )
                {
                    maggot.TargetPosition = 
                        new Vector2(maggot.TargetPosition.X, maggot.TargetPosition.Y + 120);

                    coordlowered = true;
                }
            }

            return false;
        }

        public override void Enter()
        {
            maggot.CameraShake(2f);
            int bottom = maggot.RoomBounds.Bottom;
            coordlowered = false;
            if (Utility.Random5050())
            {
                // The body starts 300 units outside one side edge and 80 below the bottom, and
                // aims 200 units past the other edge at 96 above the bottom.
                Position = new Vector2(maggot.RoomBounds.Right + 300, maggot.RoomBounds.Bottom + 80);
                maggot.TargetPosition = new Vector2(maggot.RoomBounds.Left - 200, maggot.RoomBounds.Bottom - 96);
                crackPosition = new Vector2(maggot.RoomBounds.Right, bottom);
            }
            else
            {
                Position = new Vector2(maggot.RoomBounds.Left - 300, maggot.RoomBounds.Bottom + 80);
                maggot.TargetPosition = new Vector2(maggot.RoomBounds.Right + 200, maggot.RoomBounds.Bottom - 96);
                crackPosition = new Vector2(maggot.RoomBounds.Left, bottom);
            }

            dashSound.Play();

            SoundHelper.Play(SoundNames.CATAKILLER_DASH_ATTACK, 0.8f, 0);

            phase0 = true;
            phase1 = false;
            maggot.ResetBody();
            maggot.updatePosition = false;
            // Speed 4 and turn speed 0.6 apply to the dash. Exit restores the default speed and
            // sets the turn speed to 0.08.
            maggot.CurrentSpeed = 4f;
            maggot.Turnspeed = 0.6f;
            startime = 0.3f;

        }

        public override void Exit()
        {
            PlayAnimation(maggot.Head);
            maggot.updatePosition = true;
            maggot.CurrentSpeed = maggot.Speed;
            maggot.Turnspeed = 0.08f;
            maggot.PatternCheckHealth();
        }
    }
}
