/*
 * Walks the player to PlayerPosition and then ends the run. Initialize clears the active flag, and
 * entering the trigger sets it and blocks user input. Update then drives the player each frame.
 * When the walk finishes, or PlayerPosition is zero, Update plays a sound, fades the music and
 * calls Menus.ShowDied(true).
 */
using welsalor.common.Debug;
using welsalor.common;
using welsalor.common.Scripting.Attributes;

namespace Chasm
{
    [Category("Interactive")]
    public class EndGameTrigger : GenericProp
    {
        [JsonIgnore]
        private bool _active;

        public override bool IsCollidable => false;

        [AllowEdit]
        public Microsoft.Xna.Framework.Vector2 PlayerPosition { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            
            _active = false;
        }

        public override void Entered()
        {
            base.Entered();

            _active = true;

            // Input stays ignored after this point, because nothing in this class turns it back
            // on.
            GlobalShare.LocalPlayer.IgnoreUserInput(true);
        }
        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            if(_active)
            {
                // The flag stays set while MoveToPosition returns false, and a true result ends
                // the walk.
                _active = !GlobalShare.LocalPlayer.MoveToPosition(PlayerPosition);
                // A zero PlayerPosition ends the sequence on the first active frame whatever
                // MoveToPosition returned. The block runs only once because _active is cleared
                // inside it.
                if(!_active || PlayerPosition == Microsoft.Xna.Framework.Vector2.Zero)
                {
                    _active = false;
                    SoundHelper.Play(SoundNames.PICKUP_POWERUP, .5f, 0f);
                    GlobalShare.MusicPlayer.FadeOut(.3f);
                    GlobalShare.Menus.ShowDied(true);
                }
            }
        }
    }
}
