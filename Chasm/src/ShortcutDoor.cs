/*
 * Door that stays hidden until the player first arrives through it, then plays a one-time reveal
 * and remembers it in the world save. State moves from Closed to Waiting to Revealing to Revealed:
 * SpawnedTo starts it, Update advances it, and Loaded jumps straight to Revealed when the save
 * flag is already set. Only a Revealed door can be activated or uses the player door animation.
 */
using welsalor.common.Debug;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    [Category("Interactive")]
    public class ShortcutDoor : GenericDoor
    {
        private Graphics.Animation2D animation;
        private ShortcutDoorState State;
        private string saveKey;
        private float waitTime;
        private float nextParticle;

        public override bool UsePlayerDoorAnimation
        {
            get { return State == ShortcutDoorState.Revealed; }
        }

        public override bool CanActivate
        {
            get { return State == ShortcutDoorState.Revealed; }
        }

        public override void Initialize()
        {
            // The key is unique per door Id and must be built here because Loaded reads it.
            saveKey = string.Format("ShortcutDoor_{0}", this.Id);
            
            base.Initialize();
        }

        public override void Loaded()
        {
            if (!string.IsNullOrEmpty(this.AnimationKey))
            {
                animation = Gameplay.Database.GetAnimationPooled(this.AnimationKey);
            }

            bool visible = GlobalShare.WorldSaveState.GetBoolValue(saveKey);

            State = ShortcutDoorState.Closed;
            if (visible)
            {
                if (animation != null)
                {
                    // Already revealed: shows the last frame without playing the animation again.
                    animation.SetFrame(animation.Info.TotalFrames - 1);
                }
                
                State = ShortcutDoorState.Revealed;
            }

            base.Loaded();
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            switch (State)
            {
                case ShortcutDoorState.Closed:
                    break;

                case ShortcutDoorState.Waiting:
                    // Counts down the 0.3 s set by Reveal; at 1/60 s per update, that is 18
                    // updates before the reveal starts.
                    waitTime -= elapsedTime;
                    if (waitTime <= 0)
                    {
                        State = ShortcutDoorState.Revealing;
                        GlobalShare.Camera.StartCameraShake(50, 1, true);
                        animation.Play();
                        SoundHelper.Play(SoundNames.SHORTCUT_DOOR_OPEN, 0.7f, 0.1f);
                    }
                    break;
                case ShortcutDoorState.Revealing:

                    animation.Update(elapsedTime);

                    nextParticle -= elapsedTime;
                    
                    // On finishing, saves the flag so later loads skip the reveal, shows the
                    // player again and hands it to the door-exit movement.
                    if (animation.IsFinished)
                    {
                        State = ShortcutDoorState.Revealed;
                        GlobalShare.WorldSaveState.SetBoolean(saveKey, true);
                        GlobalShare.LocalPlayer.IsVisible = true;
                        GlobalShare.LocalPlayer.ChangeState(MovementState.DoorExiting);
                        GlobalShare.Camera.StopCameraShake();
                    }
                    break;
            }
        }

        public override void SpawnedTo()
        {
            GlobalShare.World.SetPlayerOnGround();

            // Only a Closed door reveals; a door loaded as Revealed just places the player on the
            // ground.
            if (State == ShortcutDoorState.Closed)
            {
                Reveal();
            }
        }

        private void Reveal()
        {
            // The player is hidden and input ignored for the whole reveal; Revealing makes the
            // player visible again when the animation ends.
            GlobalShare.LocalPlayer.IsVisible = false;
            GlobalShare.IgnoreInput = true;
           
            State = ShortcutDoorState.Waiting;
            waitTime = 0.3f;
        }

        public override void Draw(SpriteBatch sb)
        {
            if (animation != null)
            {
                animation.Draw(sb, Position.Subtract(8, 12));
            }
        }

        private enum ShortcutDoorState
        {
            Closed,
            Waiting,
            Revealing,
            Revealed
        }
    }
}
