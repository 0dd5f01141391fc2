/*
 * Shows an animated flag with a wind sound emitter and random flapping sounds. Loaded prepares the
 * wind emitter and starts it only once the save state's "wakeupmessage" flag is true. Otherwise
 * both the wind and the flaps stay silent until EnableSounds is called. While enabled, Update
 * counts down a random 1–3 interval and plays one of four flap sounds near the flag. Pause and
 * Deactivate forward to the wind emitter.
 */
using welsalor.common.Debug;
using Microsoft.Xna.Framework;
using welsalor.common;
using welsalor.common.Scripting.Attributes;

namespace Chasm
{
    [Category("Special")]
    public class OutpostFlag : AnimatedProp
    {
        /// <summary>
        /// This is the countdown to the next flap. Starting at 0 means the first enabled Update
        /// with positive elapsed time plays a flap immediately.
        /// </summary>
        private float nextSoundTime = 0;
        private bool disableSounds = false;

        private SoundEmitter windSound;

        private string[] flagSounds =
        {
          SoundNames.FLAG1,
          SoundNames.FLAG2,
          SoundNames.FLAG3,
          SoundNames.FLAG4
        };

        public override string AnimationKey => "prop_outpost_towerflag";

        public override bool PlayOnStart => true;

        public OutpostFlag()
        {
            // The emitter is created once per instance and re-prepared in every Loaded call.
            this.windSound = new SoundEmitter(SoundNames.WIND_OUTPOST, .8f, 0, true, false, 500);
        }

        public override void Loaded()
        {
            // The flag is cleared before the save-state check, so a reload after the wake-up flag
            // is set brings the sounds back.
            this.disableSounds = false;

            base.Loaded();

            // The emitter is prepared even when sounds stay disabled, so that EnableSounds can
            // simply call Play.
            this.windSound.Loaded(false);

            //If we havent woken him up yet, no sounds, cuz this is so creepy lol
            if (!GlobalShare.WorldSaveState.GetBoolValue("wakeupmessage"))
            {
                this.disableSounds = true;
                // Returning here skips starting the wind, and the flap countdown stays frozen
                // while disabled.
                return;
            }

            this.windSound.Play();
        }

        public void EnableSounds()
        {
            this.disableSounds = false;
            this.windSound.Play();
        }

        public override void Pause(bool paused)
        {
            this.windSound.TogglePause(paused);
        }

        public override void Deactivate()
        {
            this.windSound.Deactivate();
            base.Deactivate();
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            //Time for a flag sound!
            if (!disableSounds)
            {
                nextSoundTime -= elapsedTime;
                if (nextSoundTime < 0)
                {
                    nextSoundTime = Utility.RandomBetween(1, 3);

                    // The integer result indexes flagSounds, whose four entries are 0 to 3.
                    int soundToPlay = Utility.RandomBetween(0, 4);
                    // Each flap plays offset 32,16 from Position, with a random volume between .5
                    // and .85 and a random pitch between -.05 and .25.
                    SoundHelper.PlayPositional(this.flagSounds[soundToPlay], this.Position.Add(32, 16), Utility.RandomBetween(.5f, .85f), Utility.RandomBetween(-.05f, .25f), 400);
                }
            }
        }
    }
}
