/*
 * Draws an engine prop that cannot be used or collided with. It stays still with a looping steam
 * sound until a script calls SetFixed, which starts the base animation and a separate wheel
 * animation, swaps the steam loop for the running loop, and spawns a smoke particle group. Each
 * frame the wheels are updated and drawn over the base sprite, and both sound emitters are moved
 * to the prop position. Loaded must run before SetFixed, Update or Draw, because only Loaded
 * assigns the wheel animation.
 */
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Graphics;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    [Category("Quest")]
    public class ElevatorEngine : AnimatedProp
    {
        /// <summary>
        /// Pooled animation fetched in Loaded. It is null until then, so SetFixed, Update and Draw
        /// depend on Loaded having run.
        /// </summary>
        private Animation2D wheels;

        private SoundEmitter sfxRunning;

        private SoundEmitter sfxBroken;

        /// <summary>
        /// Identifier returned by the particle engine when SetFixed creates the smoke group.
        /// </summary>
        private int particleId;

        public override string AnimationKey
        {
            get { return "prop_elevatorengine"; }
        }

        /// <summary>
        /// Returning false keeps the base animation still until SetFixed calls Play.
        /// </summary>
        public override bool PlayOnStart
        {
            get { return false; }
        }

        public override bool CanActivate
        {
            get { return false; }
        }

        public override bool IsCollidable
        {
            get { return false; }
        }

        public override bool IsUsable
        {
            get { return false; }
        }

        public ElevatorEngine() 
        {
            // Both emitters are built here so they already exist when Loaded, Update, Pause and
            // Deactivate call into them.
            sfxRunning = new SoundEmitter(SoundNames.ELEVATOR_RUNNING, 0.5f, 0.5f, true, true, 340f);
            sfxBroken = new SoundEmitter(SoundNames.ELEVATOR_STEAM, 0.15f, -0.1f, true, true, 240f);
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Loaded()
        {
            base.Loaded();
            wheels = Database.GetAnimationPooled("prop_elevatorwheels");
            sfxRunning.Loaded(false);
            sfxBroken.Loaded(false);

            // Every engine starts broken with the steam loop until a script calls SetFixed.
            sfxBroken.Play();
        }

        public override void Deactivate()
        {
            base.Deactivate();
            sfxRunning.Deactivate();
            sfxBroken.Deactivate();
        }

        /// <summary>
        /// Pausing here only toggles the two sound loops; the animations are left as they are.
        /// </summary>
        public override void Pause(bool paused)
        {
            sfxRunning.TogglePause(paused);
            sfxBroken.TogglePause(paused);
        }

        [ScriptMethod]
        public void SetFixed()
        {
            // Nothing stops a second call, which would start another smoke group and replace
            // particleId.
            Play();
            wheels.Play();
            sfxRunning.Play();
            sfxBroken.Stop();
            
            // The smoke starts 20 units left of and 40 units above the prop; for example, a
            // position of (100, 200) gives (80, 160).
            Vector2 offset = new Vector2(Position.X - 20, Position.Y - 40);
            particleId =
                GlobalShare.World.ParticleManager.Engine.IntializeParticleGroup(
                    "Smoke", offset, 0);
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            wheels.Update(elapsedTime);
            // Both emitters follow the prop every frame, whether or not they are playing.
            sfxRunning.Update(elapsedTime, Position);
            sfxBroken.Update(elapsedTime, Position);
        }

        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);

            // The wheels are drawn after the base sprite so they appear on top of it, 4 units
            // right of and 24 units above the prop position.
            wheels.Draw(sb, new Vector2(Position.X + 4, Position.Y - 24));
        }
    }
}
