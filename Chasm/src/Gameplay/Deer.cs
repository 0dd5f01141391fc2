/*
 * Three ambient animals share one pattern, each on top of the Animal base. Initialize records the
 * placed position, and each Loaded call puts the animal back there, reloads its pooled animations
 * and randomly decides whether it appears at all. While visible, Update waits until the local
 * player is within 112 units horizontally. It then plays a sound, switches to the run animation
 * and moves along X every call. Once the player is more than 300 units away it hides for good,
 * until Loaded runs again.
 */
using System;
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    /// <summary>
    /// Deer runs in pulses: each run cycle restarts its speed, and the speed then decays frame by
    /// frame.
    /// </summary>
    [Category("Animal")]
    public class Deer : Animal
    {
        private Animation2D runAnimation;
        /// <summary>
        /// Set once in Initialize, so every Loaded call can restore the position the level gave the
        /// animal.
        /// </summary>
        private Vector2 spawnPosition;
        /// <summary>
        /// isVisible gates both Update and Draw, so a hidden deer does nothing until Loaded runs
        /// again. alerted latches once the player comes close and is only cleared by the hide
        /// check.
        /// </summary>
        private bool isVisible = true, alerted;
        private Direction facing;

        /// <summary>
        /// X distance moved per Update call, not scaled by elapsedTime, so the travel speed depends
        /// on how often Update is called.
        /// </summary>
        private float horzVel;

        public override void Initialize()
        {
            spawnPosition = Position;
            base.Initialize();
        }

        public override void Loaded()
        {
            // Resets the chase state so a reloaded deer starts idle, facing left, at its spawn
            // point.
            alerted = false;
            Position = spawnPosition;
            facing = Direction.Left;

            idleAnimation1 = Database.GetAnimationPooled("npc_deer_idle1", false);
            idleAnimation2 = Database.GetAnimationPooled("npc_deer_idle2", false);
            runAnimation = Database.GetAnimationPooled("npc_deer_run", false);
            currentAnimation = idleAnimation1;
            currentAnimation.Play();

            isVisible = true;

            // The deer is always shown while the GameIntro world variable is 0 or below. Otherwise
            // it appears only when RandomBetween(0, 7) returns 0.
            if (GlobalShare.WorldSaveState.GetVarible("GameIntro") > 0)
            {
                isVisible = Utility.RandomBetween(0, 7) == 0;
            }

            base.Loaded();
        }

        public override void Update(float elapsedTime)
        {
            if (isVisible)
            {
                // The 112-unit trigger only tests for !alerted, so the sound and the switch to the
                // run animation happen once per approach.
                if (!alerted && Math.Abs(GlobalShare.LocalPlayer.Position.X - Position.X) < 112)
                {
                    alerted = true;
                    // facing is set to the side the player stands on. The move step below follows
                    // facing, and Draw mirrors the sprite when it is Right.
                    facing = GlobalShare.LocalPlayer.Position.X > Position.X ? Direction.Right : Direction.Left;
                    SoundHelper.PlayPositional(SoundNames.DEER, Position, 0.5f, 0.1f, 400f);

                    currentAnimation = runAnimation;
                    currentAnimation.Play();
                }

                if (alerted)
                {
                    // Each time the run animation comes back to frame 0, the speed is kicked back
                    // to 4.4. It then shrinks by 3% per call: after 10 calls it is about 4.4 ×
                    // 0.737 ≈ 3.24 units per call.
                    if (currentAnimation.CurrentFrame == 0 && currentAnimation.IsNewFrame)
                        horzVel = 4.4f;

                    if (horzVel > 0)
                        horzVel *= 0.97f;

                    Position = new Vector2(Position.X + (facing == Direction.Left ? -1f : 1f) * horzVel, Position.Y);

                    if (Math.Abs(GlobalShare.LocalPlayer.Position.X - Position.X) > 300)
                    {
                        isVisible = false;
                        alerted = false;
                    }
                }

                // Only idle animations are re-picked, and a running deer is never interrupted.
                // Idle2 can follow only idle1, when RandomBetween(0, 4) returns 0, and idle2 is
                // always followed by idle1.
                if (!alerted && currentAnimation.IsFinished)
                {
                    Animation2D animToPlay = idleAnimation1;

                    if (currentAnimation == idleAnimation1 && Utility.RandomBetween(0, 4) == 0)
                        animToPlay = idleAnimation2;

                    currentAnimation = animToPlay;
                    currentAnimation.Play();
                }

                // The animation is advanced after the state changes, so an animation switched this
                // frame starts ticking at once.
                currentAnimation.Update(elapsedTime);

                base.Update(elapsedTime);
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            // The position is cast to int, which truncates the sprite to whole pixels.
            if (isVisible)
                currentAnimation.Draw(sb, new Vector2((int)Position.X, (int)Position.Y), facing == Direction.Right,
                                      rotation: 0f, color: Color.White);
        }
    }

    /// <summary>
    /// Hare behaves like Deer but runs at a constant speed instead of in decaying pulses.
    /// </summary>
    [Category("Animal")]
    public class Hare : Animal
    {
        private Animation2D runAnimation;
        private Vector2 spawnPosition;
        private bool isVisible = true, alerted;
        private Direction facing;

        public override void Initialize()
        {
            spawnPosition = Position;
            base.Initialize();
        }

        public override void Loaded()
        {
            isVisible = true;

            alerted = false;
            Position = spawnPosition;
            facing = Direction.Left;

            idleAnimation1 = Database.GetAnimationPooled("npc_hare_idle1", false);
            idleAnimation2 = Database.GetAnimationPooled("npc_hare_idle2", false);
            runAnimation = Database.GetAnimationPooled("npc_hare_run", false);
            currentAnimation = idleAnimation1;
            currentAnimation.Play();

            // Unlike Deer there is no GameIntro check; the hare appears only when RandomBetween(0,
            // 6) returns 0.
            isVisible = Utility.RandomBetween(0, 6) == 0;

            base.Loaded();
        }

        public override void Update(float elapsedTime)
        {
            if (isVisible)
            {
                if (!alerted)
                {
                    if (Math.Abs(GlobalShare.LocalPlayer.Position.X - Position.X) < 112) //Run if the player is near
                    {
                        alerted = true;
                        facing = GlobalShare.LocalPlayer.Position.X > Position.X ? Direction.Right : Direction.Left;
                        SoundHelper.PlayPositional(SoundNames.HARE, Position, 0.25f, 0.1f, 400f);

                        currentAnimation = runAnimation;
                        currentAnimation.Play();
                    }
                }
                else
                {
                    // Moves a fixed 3 units per Update call, toward the side that facing was set
                    // to when alerted.
                    Position = new Vector2(Position.X + (facing == Direction.Left ? -3f : 3f), Position.Y);

                    if (Math.Abs(GlobalShare.LocalPlayer.Position.X - Position.X) > 300) //Disappear at a certain distance
                    {
                        isVisible = false;
                        alerted = false;
                    }
                }
                if (!alerted && currentAnimation.IsFinished)
                {
                    Animation2D animToPlay = idleAnimation1;

                    // Idle2 is much rarer here: it follows idle1 only when RandomBetween(0, 18)
                    // returns 0.
                    if (currentAnimation == idleAnimation1 && Utility.RandomBetween(0, 18) == 0)
                        animToPlay = idleAnimation2;

                    currentAnimation = animToPlay;
                    currentAnimation.Play();
                }

                currentAnimation.Update(elapsedTime);

                base.Update(elapsedTime);
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            if (isVisible)
                currentAnimation.Draw(sb, new Vector2((int)Position.X, (int)Position.Y), facing == Direction.Right,
                                      rotation: 0f, color: Color.White);
        }
    }

    /// <summary>
    /// Squirrel reuses the Hare pattern with a slower run and a single idle animation.
    /// </summary>
    [Category("Animal")]
    public class Squirrel : Animal
    {
        private Animation2D runAnimation;
        private Vector2 spawnPosition;
        private bool isVisible = true, alerted;
        private Direction facing;

        public override void Initialize()
        {
            spawnPosition = Position;
            base.Initialize();
        }

        public override void Loaded()
        {
            isVisible = true;

            alerted = false;
            Position = spawnPosition;
            facing = Direction.Left;

            // Only one idle animation is loaded, and Update has no step that re-picks an idle
            // animation once it finishes.
            idleAnimation1 = Database.GetAnimationPooled("npc_squirrel_idle", false);
            runAnimation = Database.GetAnimationPooled("npc_squirrel_run", false);
            currentAnimation = idleAnimation1;
            currentAnimation.Play();

            isVisible = Utility.RandomBetween(0, 6) == 0;

            base.Loaded();
        }

        public override void Update(float elapsedTime)
        {
            if (isVisible)
            {
                if (!alerted)
                {
                    if (Math.Abs(GlobalShare.LocalPlayer.Position.X - Position.X) < 112) //Run if the player is near
                    {
                        alerted = true;
                        facing = GlobalShare.LocalPlayer.Position.X > Position.X ? Direction.Right : Direction.Left;
                        // Reuses the hare sound, with a different third argument than Hare passes.
                        SoundHelper.PlayPositional(SoundNames.HARE, Position, 0.25f, 0.2f, 400f);

                        currentAnimation = runAnimation;
                        currentAnimation.Play();
                    }
                }
                else
                {
                    // A constant 2.5 units per Update call, slower than the hare's 3.
                    Position = new Vector2(Position.X + (facing == Direction.Left ? -2.5f : 2.5f), Position.Y);

                    if (Math.Abs(GlobalShare.LocalPlayer.Position.X - Position.X) > 300) //Disappear at a certain distance
                    {
                        isVisible = false;
                        alerted = false;
                    }
                }

                // When the squirrel is hidden, this call and base.Update are both skipped, because
                // they sit inside the isVisible block.
                currentAnimation.Update(elapsedTime);

                base.Update(elapsedTime);
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            if (isVisible)
                currentAnimation.Draw(sb, new Vector2((int)Position.X, (int)Position.Y), facing == Direction.Right,
                                      rotation: 0f, color: Color.White);
        }
    }
}
