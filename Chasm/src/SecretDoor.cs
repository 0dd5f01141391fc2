/*
 * Plays a door-opening animation when a script calls Reveal, and keeps the door open afterwards
 * through a world save flag. Loaded fetches the animation and builds the save key; if the flag is
 * set, it shows the last frame and allows activation. Update advances the animation only while
 * revealing. When it finishes, the door becomes usable, the flag is saved and the DoorFinished
 * callback runs if set.
 */
using System;
using welsalor.common.Debug;
using Chasm.Gameplay;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Scripting.Attributes;

namespace Chasm
{
    /// <summary>
    /// Secret door that is revealed by a script. Once revealed it stays open through the world save state.
    /// </summary>
    [Category("Special")]
    public class SecretDoor : GenericDoor
    {
        public Action DoorFinished;
        private string _saveKey;

        private Animation2D secretDoor;
        private bool isRevealing;

        private bool isHidden = false;

        public override bool CanActivate
        {
            get { return !isHidden; }
        }

        public override void Loaded()
        {
            base.Loaded();

            secretDoor = Database.GetAnimationPooled("bg_keep_secretdoor", false);

            _saveKey = string.Format("DoorOpen_{0}_{1}", ParentInstanceId, Id);

            isHidden = !GlobalShare.WorldSaveState.GetBoolValue(_saveKey);
            if (!isHidden)
            {
                // Jumps straight to the final frame so a previously revealed door appears open
                // without replaying.
                secretDoor.SetFrame(secretDoor.Info.TotalFrames - 1);
            }
        }

        [ScriptMethod]
        public void Reveal()
        {
            secretDoor.Play();
            isRevealing = true;
        }

        public override void Update(float elapsedTime)
        {
            // The animation is updated only during a reveal, so the frame set in Loaded otherwise
            // stays put.
            if(isRevealing)
            {
                secretDoor.Update(elapsedTime);
                if(secretDoor.IsFinished)
                {
                    // Stopped
                    isRevealing = false;
                    isHidden = false;
                    GlobalShare.WorldSaveState.SetVarible(_saveKey, true);

                    if (DoorFinished != null)
                        DoorFinished();
                }
            }
            base.Update(elapsedTime);
        }

        public override void Draw(SpriteBatch sb)
        {
            // Render offset to compensate for the fact the sprite is much larger than the secret area.
            secretDoor.Draw(sb, Position.Add(-6f, -3f));      
        }
    }
}
