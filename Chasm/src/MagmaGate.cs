/*
 * Runs the opening sequence of a quest gate. Loaded restores the gate as fully open or closed from
 * the world save flag, and the script method Open starts a timed state machine in Update: a 1
 * second wait, three plays of the lights animation, a 0.4 second wait that spawns dust, plays a
 * sound and shakes the camera, a 0.8 second shake, a 0.8 second unlock, a fade to the open
 * darkness, a 0.4 second pause, then a rolling slide left until the door reaches its resting X.
 * AnimationKey is chosen from the current state, so each transition sets state before calling
 * InitializeAnimation. Draw tints the door by darkness and jitters it during the shake.
 */
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Chasm
{
    [Category("Quest")]
    public class MagmaGate : AnimatedProp
    {
        /// <summary>
        /// Brightness factor for the open gate, where 1 is full white; 0.75 turns each 255 channel
        /// into 191.
        /// </summary>
        private const float openedDarkness = 0.75f;
        /// <summary>
        /// World X at which the door rests when open. It is an absolute position, not an offset
        /// from Position.
        /// </summary>
        private const float openedXPos = 146f;

        private bool isOpened;
        private float darkness;
        private MagmaGateState state;
        /// <summary>
        /// Position where the door is drawn. It starts at Position and moves left during
        /// RollingOpen, separate from the prop's own Position.
        /// </summary>
        private Vector2 doorPosition;
        private int flashCount;
        /// <summary>
        /// Seconds spent in the current state. It counts up in most states, but Shaking counts it
        /// down from 0.8.
        /// </summary>
        private float elapsedState;

        /// <summary>
        /// States not listed (Locked, Shaking, MovingBack, PreRollWait, RollingOpen, Opened) give
        /// the empty key. Shaking and the later states never reinitialise the animation, so they
        /// keep the one loaded by the previous transition.
        /// </summary>
        public override string AnimationKey
        {
            get
            {
                if (state == MagmaGateState.InitialWait ||
                    state == MagmaGateState.DustWait)
                {
                    return "bg_gardens_magmagate_glow";
                }
                if (state == MagmaGateState.Flashing)
                {
                    return "bg_gardens_magmagate_lights";
                }
                if (state == MagmaGateState.Unlocking)
                {
                    return "bg_gardens_magmagate_glowoff";
                }
                return "bg_gardens_magmagate_empty";
            }
        }

        public override bool IsCollidable
        {
            get { return false; }
        }

        public override void Loaded()
        {
            // The saved flag decides whether the gate loads in its final open pose or closed.
            isOpened = GlobalShare.WorldSaveState.GetBoolValue("gardens_openedmagma");
            if (isOpened)
            {
                SetOpen();
            }
            else
            {
                SetClosed();
            }

            // State is set before base.Loaded so that anything there reading AnimationKey sees the
            // restored state.
            base.Loaded();
        }

        [ScriptMethod]
        public void Open()
        {
            // Open restarts from InitialWait whatever the current state is, and leaves
            // doorPosition, Rotation and darkness unchanged.
            state = MagmaGateState.InitialWait;
            InitializeAnimation(AnimationKey, true);
            flashCount = 0;
            elapsedState = 0f;
            SoundHelper.PlayPositional(SoundNames.MAGMA_GATE_INSERT, Position, 0.6f, 0, 400f);
        }

        private void SetClosed()
        {
            doorPosition = Position;
            Rotation = 0f;
            darkness = 1f;
            state = MagmaGateState.Locked;
        }

        private void SetOpen()
        {
            // Jumps straight to the end pose for a gate that was already opened in the save.
            Rotation = -0.3f;
            darkness = openedDarkness;
            state = MagmaGateState.Opened;
            doorPosition = new Vector2(openedXPos, Position.Y);
        }
 
        private void MakeDust(Vector2 pos)
        {
            // The dust drifts upward at a random speed between 0.15 and 0.3 and is removed when
            // its animation ends.
            AnimatedParticle animatedParticle = GlobalShare.World.ParticleManager.AddAnimatedParticle("fx_dust_player", pos, 
                new Vector2(0f, Utility.RandomBetween(-0.15f, -0.3f)), 0f, 0f);
            animatedParticle.UseCollisions = false;
            animatedParticle.Animation.PlaybackSpeed = Utility.RandomBetween(0.6f, 1.2f);
            animatedParticle.RemoveOnAnimationFinish = true;
        }

        public override void Update(float elapsedTime)
        {
            // The current animation advances every frame in every state, Locked and Opened
            // included.
            Animation.Update(elapsedTime);
            switch (state)
            {
                default:
                    break;
                case MagmaGateState.InitialWait:
                    elapsedState += elapsedTime;
                    if (elapsedState > 1f)
                    {
                        elapsedState = 0f;
                        state = MagmaGateState.Flashing;
                        InitializeAnimation(AnimationKey, true);
                        SoundHelper.Play(SoundNames.MAGMA_GATE_FLASHING, 0.5f);
                        break;
                    }
                    break;
                case MagmaGateState.Flashing:
                    // The lights replay until they have finished three times: finish 1 gives count
                    // 1 and a replay, finish 2 a replay, and finish 3 moves on to DustWait.
                    if (Animation.IsFinished)
                    {
                        flashCount++;
                        if (flashCount >= 3)
                        {
                            state = MagmaGateState.DustWait;
                            InitializeAnimation(AnimationKey, true);
                        }
                        else
                        {
                            Animation.Play();
                        }
                    }
                    break;
                case MagmaGateState.DustWait:
                    elapsedState += elapsedTime;
                    if (elapsedState > 0.4f)
                    {
                        GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("bg_gardens_magmagate_dust"), doorPosition, true, 0f, null, false, null);
                        // elapsedState becomes a countdown: the same 0.8 is passed to CameraShake
                        // and then counted down by Shaking.
                        elapsedState = 0.8f;
                        state = MagmaGateState.Shaking;
                        SoundHelper.Play(SoundNames.MAGMA_GATE_OPEN, 0.7f, 0);
                        GlobalShare.Camera.CameraShake(elapsedState, 40f, 1);
                        break;
                    }
                    break;
                case MagmaGateState.Shaking:
                    elapsedState -= elapsedTime;
                    if (elapsedState <= 0f)
                    {
                        state = MagmaGateState.Unlocking;
                        InitializeAnimation(AnimationKey, true);
                        elapsedState = 0f;
                        break;
                    }
                    break;
                case MagmaGateState.Unlocking:
                    elapsedState += elapsedTime;
                    if (elapsedState > 0.8f)
                    {
                        state = MagmaGateState.MovingBack;
                        elapsedState = 0f;
                        break;
                    }
                    break;
                case MagmaGateState.MovingBack:
                    // The step is per frame, not scaled by elapsedTime: after 14 frames darkness
                    // is 0.762, after 15 it is 0.745, which is then clamped to 0.75.
                    darkness -= 0.017f;
                    if (darkness <= openedDarkness)
                    {
                        darkness = openedDarkness;
                        state = MagmaGateState.PreRollWait;
                        elapsedState = 0f;
                        break;
                    }
                    break;
                case MagmaGateState.PreRollWait:
                    elapsedState += elapsedTime;
                    if (elapsedState > 0.4f)
                    {
                        state = MagmaGateState.RollingOpen;
                        elapsedState = 0f;
                        GlobalShare.Camera.StartCameraShake(60f, 1, true);
                        break;
                    }
                    break;
                case MagmaGateState.RollingOpen:
                    // The door moves 0.25 units left and turns 0.008 radians per frame. Starting
                    // at X 156, it takes 41 frames to pass below 146, and the final Rotation is
                    // -0.328.
                    doorPosition = new Vector2(doorPosition.X - 0.25f, doorPosition.Y);
                    Rotation -= 0.008f;
                    if (doorPosition.X < openedXPos)
                    {
                        // Only X is clamped here; Rotation keeps whatever total the frames added
                        // up to.
                        doorPosition = new Vector2(openedXPos, doorPosition.Y);
                        state = MagmaGateState.Opened;
                        isOpened = true;
                        GlobalShare.Camera.StopCameraShake();
                    }
                    break;
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            Color color = Color.White;
            // The red, green and blue channels are scaled by darkness, while alpha stays at 255.
            color.R = (byte)((float)color.R * darkness);
            color.B = (byte)((float)color.B * darkness);
            color.G = (byte)((float)color.G * darkness);
            if (state == MagmaGateState.Shaking)
            {
                Vector2 vector = doorPosition.Truncate();
                if (elapsedState > 0f)
                {
                    // The sine gives a horizontal offset between -1 and 1 that swings quickly over
                    // game time, producing the shake jitter.
                    float n = (float)Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 70.0);
                    vector = new Vector2(vector.X + n, vector.Y);
                }
                Animation.Draw(sb, vector.Truncate(), false, Rotation, color);
                return;
            }
            Animation.Draw(sb, doorPosition.Truncate(), false, Rotation, color);
        }

        /// <summary>
        /// The values are listed in the order the sequence moves through them.
        /// </summary>
        private enum MagmaGateState
        {
            Locked,
            InitialWait,
            Flashing,
            DustWait,
            Shaking,
            Unlocking,
            MovingBack,
            PreRollWait,
            RollingOpen,
            Opened
        }
    }
}
