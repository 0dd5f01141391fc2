/*
 * Plays a timed game-over sequence while the world is paused. Show resets the timers and
 * opacities, restarts a pooled animation, resets the enemies and switches the music. Update then
 * moves a five-phase state machine forward on accumulated frame time, and each phase writes the
 * two opacities that Draw uses. Draw fades a full-screen black layer and then the animation over
 * it. When the last phase ends, Quit(false) deactivates the screen and returns to the menu;
 * Respawn is a separate path that restores the player in place.
 */
using System;
using Chasm.Gameplay;
using Chasm.Graphics;
using Chasm.Menus.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Chasm.Menus
{
    public class GameOverScreen : UIComponent
    {
        /// <summary>
        /// Phases run in declaration order. Each transition zeroes _elapsedTime, so every phase is
        /// timed from its own start.
        /// </summary>
        private enum GameOverState { FadeToBlack, FadeInAnimation, Wait, FadeOutAnimation, Exit }
        private const float FadeTimeMax = 1.5f;
        /// <summary>
        /// Phase lengths in seconds. The full sequence lasts at least 2 + 1 + 2 + 1 + 0.5 = 6.5 s
        /// before Quit runs.
        /// </summary>
        const float TimeIntro           = 2.0f;
        const float TimeAnimationIn     = 1.0f;
        const float TimeWait            = 2.0f;
        const float TimeAnimationOut    = 1.0f;
        const float TimeExit            = 0.5f;

        private Animation2D _animation;
        private bool _showRespawnHere;
        private float _backOpacity;
        private float _animationOpacity;
        private float _elapsedTime;
        private GameOverState state;

        public override bool PausesWorld { get { return true; } }
        
        public GameOverScreen()
        {
            
        }

        public void Show()
        {
            state = GameOverState.FadeToBlack;
            Active = true;
            _elapsedTime = 0.0f;
            _backOpacity = 0.0f;
            _animationOpacity = 0.0f;
            // The animation is taken from a pool and restarted with Play on every Show, so a
            // repeated game over starts from its first frame.
            _animation = Database.GetAnimationPooled("ui_gameover");
            _animation.Play();
            _showRespawnHere = false;
            Enabled = true;
            // The shared input state is reset before Update begins polling it.
            GlobalShare.InputState.Reset();

            GlobalShare.World.SpawnManager.ResetEnemies();
            GlobalShare.MusicPlayer.PlaySong("altar");
        }

        static Action gg;

        public override void Update(float elapsedTime, bool focused)
        {
            base.Update(elapsedTime, focused);

            if (!Active)
                return;

            // The animation keeps advancing even while Enabled is false; only the phase timer
            // below is frozen.
            _animation.Update(elapsedTime);

            if (!Enabled)
                return;

            _elapsedTime += elapsedTime;

            switch (state)
            {
                case GameOverState.FadeToBlack:
                    // This ramps from 0 to 1 over TimeIntro; for example, 1 s in gives 0.5. The
                    // value from the last frame of this phase, just over 1, is kept through all
                    // later phases, so the backdrop stays black.
                    _backOpacity = _elapsedTime / TimeIntro;
                    if (_elapsedTime > TimeIntro)
                    {
                        state = GameOverState.FadeInAnimation;
                        _elapsedTime = 0;
                    }
                    break;

                case GameOverState.FadeInAnimation:
                    _animationOpacity = _elapsedTime / TimeAnimationIn;
                    if (_elapsedTime > TimeAnimationIn)
                    {
                        state = GameOverState.Wait;
                        _elapsedTime = 0;
                    }
                    break;

                case GameOverState.Wait:
                    if (_elapsedTime > TimeWait)
                    {
                        state = GameOverState.FadeOutAnimation;
                        _elapsedTime = 0;
                    }
                    break;

                case GameOverState.FadeOutAnimation:
                    // This mirrors the fade-in. For example, 0.25 s into the phase gives 0.75, and
                    // the animation reaches about zero as the phase ends.
                    _animationOpacity = 1.0f - (_elapsedTime / TimeAnimationOut);
                    if (_elapsedTime > TimeAnimationOut)
                    {
                        state = GameOverState.Exit;
                        _elapsedTime = 0;
                    }
                    break;

                case GameOverState.Exit:
                    // Once Quit runs, Active is false and Update returns at its top, so this
                    // branch does not fire again.
                    if (_elapsedTime > TimeExit)
                        Quit(false);
                    break;

            }

            // Respawn can only be reached while _showRespawnHere is set, and Show clears that
            // flag.
            if (_showRespawnHere && GlobalShare.InputState.MenuCancel)
                Respawn();
        }

        public override void Draw(SpriteBatch spriteBatch, float opacity)
        {
            // This black layer covers the whole native resolution. Each layer is scaled by both
            // the caller's opacity and its own phase opacity.
            spriteBatch.Draw(GlobalShare.WhitePixel,
                new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y),
                ColorPalette.UIBlack * opacity * _backOpacity);

            _animation.Draw(spriteBatch, new Vector2(GlobalShare.NativeResolution.X / 2f, 98), false, 0, Color.White * opacity * _animationOpacity);

            if (_showRespawnHere)
            {
                // |sin(5t)| repeats every π/5 ≈ 0.63 s, so the prompt pulses between UIRed2 and
                // white at that rate.
                double tval = Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5));

                float t = (float) tval;

                spriteBatch.DrawString(GlobalShare.Font_Regular, "*DEBUG - B to RESPAWN", new Vector2(40, 190),
                                       Color.Lerp(ColorPalette.UIRed2, Color.White, t) * opacity);
            }
        }

        private void Quit(bool showConfirm)
        {
            // With a confirmation, quit runs only when the yes choice is taken, and the no choice
            // just hides the dialog. Update passes false, so quit runs at once.
            Action quit = () =>
                              {
                                  Active = false;
                                  GlobalShare.Game.QuitToMenu();
                              };
            if (showConfirm)
                GlobalShare.Menus.ShowConfirmation(Database.GetString("PauseMenu_QuitToMainMenu"),
                                                   Database.GetString("label_yes"),
                                                   Database.GetString("label_no"),
                                                   quit,
                                                   () => MenuManager.Confirmation.Hide());
            else
                quit();
        }

        private void Respawn()
        {
            Active = false;
            GlobalShare.InputState.Reset();

            // The current room's music replaces the game-over song.
            GlobalShare.World.CurrentRoom.PlayMusic();
            GlobalShare.LocalPlayer.HPCurrent = GlobalShare.LocalPlayer.HPMax;
            // HP is refilled before the player is reinitialised at its current position.
            GlobalShare.LocalPlayer.Initialize(GlobalShare.LocalPlayer.PositionF);
        }
    }
}
