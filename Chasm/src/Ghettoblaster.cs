/*
 * Plays background music through XACT: LoadContent creates the audio engine, wave bank and sound
 * bank once, and script calls such as FadeOut, FadeIn, QueueSong and FadeToTarget only set flags
 * and timers. Update, called every frame, pumps the engine and advances one fade per frame,
 * fade-out taking priority over fade-in and fade-in over fade-to-target; when a fade-out reaches
 * 0.05 the cue is paused or stopped and any queued song starts. Each song name keeps one cached
 * Cue in _cues so a paused song can be resumed. Every volume change goes through SetVolume, which
 * stores the level in SystemVolume and scales it by VolumeLimiter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using welsalor.common;
using Microsoft.Xna.Framework.Audio;
using welsalor.common.Scripting.Attributes;

namespace Chasm
{
    [ScriptEntity(true)]
    public class Ghettoblaster
    {
		/// <summary>
		/// The level the player chose, read from the MusicVolume setting in LoadContent; fades rise
		/// to it and fall from it, and while it is zero PlaySong and QueueSong only record
		/// SavedSong.
		/// </summary>
		public static float UserVolume = 1.0f;

        public static float SystemVolume = 1.0f; //This is another layer to allow us to set a master volume temporarily in the system. Used to fade music out and whatnot.					//-- Default starts at 1.0

        /// <summary>
        /// Every level sent to the Music category is multiplied by this, so SystemVolume 1.0 plays
        /// at 0.85.
        /// </summary>
        public const float VolumeLimiter = 0.85f;

		#region Setup
		private ContentManager content;
        private AudioEngine _audioEngine;
        private WaveBank _waveBank;
        private SoundBank _songs;

        /// <summary>
        /// Returns at once after a successful load; Intialized is set only at the end, so if a
        /// constructor throws, a later call tries again and Update stays idle meanwhile. The engine
        /// must exist before the wave bank and sound bank that take it, and MusicCategory is
        /// fetched before the configured volume is applied.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
			if (Intialized) return;

            this.content = content;

            System.Console.WriteLine("Setup:xact_test.xgs");
            _audioEngine = new AudioEngine(@"Content/music/xact_test.xgs");

            System.Console.WriteLine("Setup:songs.xwv");
            _waveBank = new WaveBank(_audioEngine, content.RootDirectory + @"//music//songs.xwb", 0, (short)4);

            System.Console.WriteLine("Setup:sound bank.xsb");
            _songs = new SoundBank(_audioEngine, @"Content/music/sound bank.xsb");

            _audioEngine.Update();

            System.Console.WriteLine("Get Music Cat");
            MusicCategory = _audioEngine.GetCategory("Music");

            float newVolume = ConfigReader.ReadFloat("MusicVolume");
			
            // Stores the configured level in UserVolume and, with true, forwards it to
            // GlobalShare.MusicPlayer.SetVolume.
            SetUserVolume(newVolume, true);

			Intialized = true;
        }
		#endregion

		/// <summary>
		/// Last song asked for through PlaySong or QueueSong, kept even when UserVolume is zero;
		/// FadeIn, and so Resume, plays this name.
		/// </summary>
		public string SavedSong;

        //Variables for fading.
        private bool log = true;
        public string currentSong;
        /// <summary>
        /// The cue the pause, stop and fade code acts on; null until the first song is played.
        /// </summary>
        private Cue _cuedSong;

        /// <summary>
        /// Fade-out progress: Update adds frame time to fadeOutElapsed, and a total of zero or less
        /// is replaced by one second.
        /// </summary>
        private float fadeOutTotal = 0;		//Seconds.
        private float fadeOutElapsed = 0;
        public bool doFadeOut = false;

        /// <summary>
        /// Fade-in progress; a total of zero or less becomes half a second in Update.
        /// </summary>
        private float fadeInTotal = 0;		//Seconds.						
        private float fadeInElapsed = 0;									
        public bool doFadeIn = false;

        /// <summary>
        /// Fade-to-target state: the volume to reach, the SystemVolume at the start, and the
        /// duration and time spent, in seconds.
        /// </summary>
        private float fadeToTargetVolume = 0;
        private float fadeToTargetVolumeStart = 0;
        private float fadeToTargetTotal = 0;
        private float fadeToTargetElapsed = 0;

        private bool doFadeTarget = false;
        /// <summary>
        /// Set by QueueSong and consumed in Update when the fade-out ends, which then plays
        /// quedSongName.
        /// </summary>
        private bool quedSong = false;
        private string quedSongName;

        public AudioCategory MusicCategory;

        /// <summary>
        /// When true, the end of a fade-out pauses the cue instead of stopping it, so it can be
        /// resumed; cleared after one use.
        /// </summary>
        private bool _pauseOnFade = false;
        /// <summary>
        /// Lets playCue resume a paused cached cue rather than start a fresh copy.
        /// </summary>
        private bool _resumeMusic = false;

        /// <summary>
        /// One cue per song name, replaced whenever the song is restarted rather than resumed.
        /// </summary>
        private Dictionary<string, Microsoft.Xna.Framework.Audio.Cue> _cues = new Dictionary<string, Cue>();

		#region Music Fades
		[ScriptMethod("Fade out music")]
        public void FadeOutPause(float secondsToFadeOut)
        {
            fadeOutElapsed = 0;
            fadeOutTotal = secondsToFadeOut;
            doFadeOut = true;
            doFadeIn = false;
            _pauseOnFade = true;
        }

        [ScriptMethod("Fade out music")]
        public void FadeOut(float secondsToFadeOut)
        {
            fadeOutElapsed = 0;
            fadeOutTotal = secondsToFadeOut;
            doFadeOut = true;
            doFadeIn = false;
        }

        [ScriptMethod("Fade in music")]
        public void FadeIn(float secondsToFadeIn)
        {
            fadeInTotal = secondsToFadeIn;
            fadeInElapsed = 0;
            doFadeOut = false;
            doFadeIn = true;

            SetVolume(0.0f);

            playCue(SavedSong);
        }

        [ScriptMethod("Fade to volume level")]
        public void FadeToTarget(float secondsToFade, float targetVol)
        {
            fadeToTargetElapsed = 0;
            fadeToTargetVolumeStart = Ghettoblaster.SystemVolume;
            doFadeTarget = true;

            fadeToTargetTotal = secondsToFade;
            fadeToTargetVolume = targetVol * Ghettoblaster.UserVolume;
        }

        public bool IsPaused
        {
            get
            {
                // Also true when no song has been played yet or the cue has been stopped.
                return _cuedSong == null || _cuedSong.IsPaused || _cuedSong.IsStopped;
            }
        }

        public void Pause()
        {
            // Pauses at once without touching fade flags, volume or the queue.
            if (_cuedSong != null)
                _cuedSong.Pause();
        }
        public void Resume()
        {
            // _resumeMusic is forced true only for this call so playCue resumes the paused cached
            // cue of SavedSong instead of restarting it; both flags are restored afterwards
            // because playCue sets _pauseOnFade when resuming.
            bool resumeMusic = _resumeMusic, pauseOnFade = _pauseOnFade;
            _resumeMusic = true;
            FadeIn(1.0f);
            _resumeMusic = resumeMusic;
            _pauseOnFade = pauseOnFade;
        }

        [ScriptMethod("Play a song", welsalor.common.Scripting.Attributes.ParameterType.Id)]
        public void PlaySong(string songName)
        {
            // Switches songs at once with no fade: restores full user volume, cancels pending
            // fade-out, fade-in and queued song, and clears _resumeMusic so playCue starts the
            // song from the beginning. Asking again for the song already playing does nothing.
            SavedSong = songName;

            if (UserVolume == 0)
                return;

            if (currentSong == songName)
            {
                if (_cuedSong != null && _cuedSong.IsPlaying)
                    return;
            }


            SetVolume(Ghettoblaster.UserVolume);
            quedSongName = songName;
            currentSong = songName;

            doFadeOut = false;
            doFadeIn = false;
            quedSong = false;
            _resumeMusic = false;

            fadeOutTotal = 0;
            fadeInTotal = 0;
            fadeOutElapsed = 0;

            playCue(songName);
        }

        [ScriptMethod("Queue a song", welsalor.common.Scripting.Attributes.ParameterType.Id)]
        public void QueueSong(string songName, float secondsToFadeOut)
        {
            // Passing 0 for the fade-in still leads to a fade-in, because Update sets doFadeIn
            // after starting the queued song and then uses its half-second default.
            QueueSong(songName, secondsToFadeOut, 0, false);
        }

        public void QueueSong(string songName, float secondsToFadeOut, float secondsToFadeIn, bool resumeMusic)
        {
            // Starts nothing now: Update fades the current song out over secondsToFadeOut and then
            // plays songName; _resumeMusic decides whether a paused cached cue for that name is
            // resumed.
            SavedSong = songName;
            if (UserVolume == 0)
                return;

            if (currentSong == songName)
            {
                if (_cuedSong != null && _cuedSong.IsPlaying)
                    return;
            }

            quedSongName = songName;

            doFadeOut = true;
            doFadeIn = secondsToFadeIn > 0;
            quedSong = true;
            _resumeMusic = resumeMusic;
            fadeOutTotal = secondsToFadeOut;
            fadeInTotal = secondsToFadeIn;
        }

		public void ResetMusic()
		{
			// Stops every cached cue except the one under "menu" at once; the cues stay in _cues,
			// so a later play of those names fetches fresh cues since a stopped cue is not paused.
			if(_cues != null)
			{
				foreach(var key in _cues.Keys)
				{
					if(key != "menu")
						_cues[key].Stop(AudioStopOptions.Immediate);
				}
			}
		}

        public void Stop()
        {
            // Clears fade-in and fade-out so Update will not keep changing volume, then stops the
            // cue at once; a queued song or a fade-to-target is left as it is.
            doFadeIn = false;
            doFadeOut = false;

            if (_cuedSong != null)
                _cuedSong.Stop(AudioStopOptions.Immediate);
        }

        public void UnloadContent()
        {
            // Unloads through the ContentManager stored by LoadContent.
            content.Unload();
        }
		#endregion

		//---Private Music Functions

        //Called when you want to tell XACT you are starting a song while one is already playing.
        private void playCue(string songName)
        {
			// Does nothing before LoadContent has created the engine.
			if(_audioEngine == null)
				return;
			
            // A playing cue is paused, not stopped, so its cached entry can later be resumed.
            if (_cuedSong != null && _cuedSong.IsPlaying)
            {
                _cuedSong.Pause();
            }

            // A cached cue is resumed only if it is paused and _resumeMusic is set; otherwise a
            // new cue is taken from the sound bank and replaces the cached one, so the song starts
            // from the beginning.
            if (_cues.ContainsKey(songName))
            {
                _cuedSong = _cues[songName];

                if (_cuedSong.IsPaused && _resumeMusic)
                {
                    _cuedSong.Resume();
                }
                else
                {
                    _cues[songName] = _songs.GetCue(songName);
                    _cuedSong = _cues[songName];
                    _cuedSong.Play();
                }
            }
            else
            {
                // First request for this name: the new cue is cached under it.
                _cuedSong = _songs.GetCue(songName);
                _cues.Add(songName, _cuedSong);
                _cuedSong.Play();
            }

            // After playing in resume mode, the next fade-out pauses rather than stops, so the
            // song stays resumable.
            if (_resumeMusic)
                _pauseOnFade = true;
        }

        public void UpdateMusic()
        {
            // Pumps the engine each frame; with a debugger attached a failure is rethrown,
            // otherwise only the first failure message is printed, as log is cleared after it.
            try
            {
                if (_audioEngine != null)
                    _audioEngine.Update();
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached)
                    throw e;

                if (log)
                {
                    log = false;
                    System.Console.WriteLine(e.Message);
                }

            }
        }

        /// <summary>
        /// Set at the end of LoadContent; Update does nothing until then.
        /// </summary>
        bool Intialized;

        public void Update(GameTime gameTime)
        {
			// Runs at most one fade branch per frame in the order fade-out, fade-in,
			// fade-to-target, so a fade-to-target waits while either of the others is active.
			if (!Intialized) return;

			if (_audioEngine == null) return;
            UpdateMusic();

            //Fade out then stop then reset the volume.
            if (doFadeOut)
            {
                fadeOutElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (fadeOutTotal <= 0)
                    fadeOutTotal = 1;

                // With UserVolume 1 and 2 seconds the level reaches the 0.05 cut-off after 1.9
                // seconds; with UserVolume 0.5 it gets there after 0.9 seconds.
                SetVolume(Ghettoblaster.UserVolume - (fadeOutElapsed / fadeOutTotal));

                if (Ghettoblaster.SystemVolume <= 0.05)
                {
                    // A pause happens once, since _pauseOnFade is cleared here; otherwise the cue
                    // is stopped at once.
                    if (_pauseOnFade)
                    {
                        _pauseOnFade = false;
                        if (_cuedSong != null)
                            _cuedSong.Pause();
                    }
                    else
                    {
                        if (_cuedSong != null)
                            _cuedSong.Stop(AudioStopOptions.Immediate);
                    }

                    // If a fade-in follows, volume stays low so it can rise from there.
                    if (!doFadeIn)
                        SetVolume(Ghettoblaster.UserVolume);

                    fadeOutElapsed = 0;
                    fadeOutTotal = 0;
                    doFadeOut = false;

                    //Play the new song.
                    if (quedSong)
                    {
                        // The queued song becomes current and starts; a failure to start it is
                        // printed so the frame carries on, and a fade-in always follows.
                        currentSong = quedSongName;
						try {
                        	playCue(quedSongName);
						}
						catch (Exception e) {
							System.Console.WriteLine("Music Exception:" + quedSongName);
							System.Console.WriteLine(e.ToString());
						}
                        doFadeIn = true;
                        quedSong = false;
                    }
                }
            }
            else if (doFadeIn)	//Fade In to New Level
            {
                fadeInElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (fadeInTotal <= 0)
                    fadeInTotal = 0.5f;

                SetVolume(fadeInElapsed / fadeInTotal);

                // Done once the ramp reaches UserVolume; it is then set exactly, since the last
                // step may overshoot.
                if (Ghettoblaster.SystemVolume >= (Ghettoblaster.UserVolume))
                {
                    SetVolume(Ghettoblaster.UserVolume);
                    fadeInElapsed = 0;
                    fadeInTotal = 0;
                    doFadeIn = false;
                }

                return;
            }

            else if (doFadeTarget)
            {
                fadeToTargetElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;

                //---Done with the fade, lets get out of here.
                if (fadeToTargetElapsed > fadeToTargetTotal)
                {
                    doFadeTarget = false;
                    SetVolume(fadeToTargetVolume);
                    return;
                }

                //---DifferenceBetweenNumbers = (target - start)
                float DifferenceBetweenNumbers = (fadeToTargetVolume - fadeToTargetVolumeStart);

                //---Currentvolume = (DifferenceBetweenNumbers * (Track % game process 0-1)) adding back the start
                float currentVolume = ((DifferenceBetweenNumbers) * (fadeToTargetElapsed / fadeToTargetTotal)) + fadeToTargetVolumeStart;
                // Example: start 1.0, target 0.4, 2 seconds, 0.5 elapsed gives (0.4 - 1.0) * 0.25
                // + 1.0 = 0.85.
                SetVolume(currentVolume);
                return;
            }
        }

        /// <summary>
        /// Static, so it changes the shared UserVolume and, when asked, pushes it through
        /// GlobalShare.MusicPlayer.
        /// </summary>
        internal static void SetUserVolume(float userVolume, bool updateMusicPlayer = true)
        {
            Ghettoblaster.UserVolume = userVolume;

            if (updateMusicPlayer)
                GlobalShare.MusicPlayer.SetVolume(Ghettoblaster.UserVolume);
        }

        public void SetVolume(float v)
        {
			// Ignored before the engine exists. Negative levels become 0; others are stored in
			// SystemVolume and sent scaled, so 1.0 plays at 0.85 and -0.2 at 0. Values above 1 are
			// not clamped.
			if(_audioEngine == null)
				return;
			
            float volumeLimiter = Ghettoblaster.VolumeLimiter;

            if (v >= 0)
            {
                Ghettoblaster.SystemVolume = v;
                MusicCategory.SetVolume(v * volumeLimiter);
            }
            else
            {
                Ghettoblaster.SystemVolume = 0;
                MusicCategory.SetVolume(0f);
            }


        }
    }
}
