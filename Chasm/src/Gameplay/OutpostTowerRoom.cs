/*
 * Plays the wake-up intro on first entry. A black overlay covers the screen while two lines of
 * text appear in turn, then fades while the player wakes. When the player stands, an NPC is
 * activated and the wakeupmessage flag is saved. Later entries go straight to Finished, with the
 * overlay clear and that NPC hidden. Update steps through timed states, resetting elapsedTime at
 * each change, and DrawUI draws the current state.
 */
using System;
using System.Text;
using welsalor.common.Scripting.Interfaces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Chasm.Gameplay
{
    public class OutpostTowerRoom : IRoomBehavior, IBinarySaveLoad
    {
        #region Fields

        /// <summary>
        /// Seconds since the last state change; reset to 0 on every transition.
        /// </summary>
        private float elapsedTime = 0;
        private IntroState state;
        /// <summary>
        /// Overlay opacity, from 1 (fully black) to 0.
        /// </summary>
        private float alpha = 0;
        private string line1;
        private string line2;

        #endregion

        #region Properties, Indexers

        public int Id { get; set; }

        #endregion

        #region IRoomBehavior Members
        
        public void PreLoad(RoomInstance instance)
        {
        }

        public void Intialize(RoomInstance instance)
        {
        }

        public void Save(System.IO.BinaryWriter writer)
        {
        }

        public void Load(System.IO.BinaryReader reader)
        {
        }

        public void Activate()
        {
            if (GlobalShare.Camera != null)
                GlobalShare.Camera.ResetVeiwPort();

            // Both lines have "%playername" replaced with the local player's name.
            line1 = Database.GetString("intro_1").Replace("%playername", GlobalShare.LocalPlayer.Name);
            line2 = Database.GetString("intro_2").Replace("%playername", GlobalShare.LocalPlayer.Name);

            bool wakeupmessage = GlobalShare.WorldSaveState.GetBoolValue("wakeupmessage");

            // The same prop that WaitForStand later casts to NPC and activates. It is shown for
            // the intro and hidden once the intro has been seen.
            GenericProp jareth = GlobalShare.World.CurrentRoom.GetPropById(103591);

            if (!wakeupmessage)
            {
                GlobalShare.IgnoreInput = true;

                this.state = IntroState.InitialWait;
                alpha = 1.0f;

                jareth.IsAlive = true;
            }
            else
            {
                alpha = 0;
                this.state = IntroState.Finished;
                jareth.IsAlive = false;
            }
        }

        public void Deactivate()
        {
        }

        /// <summary>
        /// Timeline from Activate: 4 s of black, 2.75 s of the first line, a 1 s pause, 2.75 s of
        /// the second line, then the fade. In Finished, elapsedTime keeps growing but is unused.
        /// </summary>
        public void Update(float elapsed)
        {
            elapsedTime += elapsed;
            switch (state)
            {
                case IntroState.InitialWait:
                    if (elapsedTime > 4.0f)
                    {
                        elapsedTime = 0;
                        state = IntroState.JarethsVoice;
                    }
                    break;
                case IntroState.JarethsVoice:

                    if (elapsedTime > 2.75f)
                    {
                        elapsedTime = 0;
                        state = IntroState.JarethsPause;
                    }
                    break;
                case IntroState.JarethsPause:
                    if (elapsedTime > 1f)
                    {
                        elapsedTime = 0;
                        state = IntroState.JarethsVoice2;

                        // Starting the second line also enables the flag prop's sounds and queues
                        // the "outpost" song.
                        OutpostFlag flag = (OutpostFlag)GlobalShare.World.CurrentRoom.GetPropById(104136);
                        flag.EnableSounds();

                        GlobalShare.MusicPlayer.QueueSong("outpost", 0, 1.5f, false);
                    }
                    break;
                case IntroState.JarethsVoice2:

                    if (elapsedTime > 2.75f)
                    {
                        elapsedTime = 0;
                        state = IntroState.FadeIn;
                    }
                    break;
                case IntroState.FadeIn:
                    // Alpha falls linearly to 0 over 3 s. At 1.5 s it is 0.5, which is also when a
                    // player still in IntroWait is switched to Sleeping.
                    alpha = 1 - (elapsedTime / 3.0f);

                    if (elapsedTime > 1.5f && GlobalShare.LocalPlayer.Movement == MovementState.IntroWait)
                        GlobalShare.LocalPlayer.ChangeState(MovementState.Sleeping);

                    if (alpha <= 0)
                    {
                        alpha = 0;
                        state = IntroState.WaitForStand;
                    }
                    break;
                // The flag is saved only here, so leaving before the player stands replays the
                // intro on the next entry.
                case IntroState.WaitForStand:
                    //Waits until the player stands before showing the final message.
                    if (GlobalShare.LocalPlayer.Movement == MovementState.Standing)
                    {
                        state = IntroState.Finished;

                        NPC jarethNpc = (NPC)GlobalShare.World.CurrentRoom.GetPropById(103591);
                        jarethNpc.Activate();
                        GlobalShare.WorldSaveState.SetBoolean("wakeupmessage", true);
                    }

                    break;
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
        }

        public void DrawLightSources(SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Nothing is drawn in Finished. The overlay is a white pixel stretched over the native
        /// resolution and tinted UIBlack times alpha. Each text line is centred horizontally at y
        /// 90, with its position truncated.
        /// </summary>
        public void DrawUI(SpriteBatch spriteBatch)
        {
            if (state != IntroState.Finished)
            {
                spriteBatch.Draw(GlobalShare.WhitePixel,
                      new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y),
                      ColorPalette.UIBlack * alpha);

                if (state == IntroState.JarethsVoice)
                    spriteBatch.DrawString(GlobalShare.Font_Large, line1,
                                        new Vector2(GlobalShare.NativeResolution.X / 2 - GlobalShare.Font_Large.MeasureString(line1).X / 2, 90).Truncate(),
                                        Color.White);
                else if (state == IntroState.JarethsVoice2)
                    spriteBatch.DrawString(GlobalShare.Font_Large, line2,
                                        new Vector2(GlobalShare.NativeResolution.X / 2 - GlobalShare.Font_Large.MeasureString(line2).X / 2, 90).Truncate(),
                                        Color.White);
            }
        }

        public bool SpawnEnemies { get { return false; } }

        #endregion

        /// <summary>
        /// Intro steps in the order Update moves through them.
        /// </summary>
        enum IntroState
        {
            InitialWait,
            JarethsVoice,
            JarethsPause,
            JarethsVoice2,
            FadeIn,
            WaitForStand,
            Finished
        }
    }
}
