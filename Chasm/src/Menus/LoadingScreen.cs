/*
 * Draws a full-screen loading display: a black backdrop, an hourglass animation picked by a
 * progress value in bands of ten, and a centred status line. Show makes the screen active and
 * resets the text and progress. Progress then supplies new text and a progress value that can only
 * grow. Update advances the animations, and Draw renders the current state each frame.
 */
using Chasm.Gameplay;
using Chasm.Graphics;
using Chasm.Menus.UI;
using Chasm.UpdateSystems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Chasm.Menus
{
    public class LoadingScreen : UIComponentList
    {
        /// <summary>
        /// There is one hourglass animation per band of ten progress points, and Draw shows exactly
        /// one of them.
        /// </summary>
        private readonly Animation2D loadingAnimation0;
        private readonly Animation2D loadingAnimation10;
        private readonly Animation2D loadingAnimation20;
        private readonly Animation2D loadingAnimation30;
        private readonly Animation2D loadingAnimation40;
        private readonly Animation2D loadingAnimation50;
        private readonly Animation2D loadingAnimation60;
        private readonly Animation2D loadingAnimation70;
        private readonly Animation2D loadingAnimation80;
        private readonly Animation2D loadingAnimation90;
        private readonly Animation2D loadingAnimation100;
        /// <summary>
        /// Raised only through Progress and reset to zero by Show. Values below 0 fall into the
        /// first band, and values of 100 or more fall into the last.
        /// </summary>
        private int loadingProgress;
        /// <summary>
        /// When empty, Draw falls back to the localized please-wait string.
        /// </summary>
        private string loadingText = "";

        public LoadingScreen()
        {
            loadingAnimation0 = Database.GetAnimation("ui_loading_hourglass_0", true);
            loadingAnimation10 = Database.GetAnimation("ui_loading_hourglass_10", true);
            loadingAnimation20 = Database.GetAnimation("ui_loading_hourglass_20", true);
            loadingAnimation30 = Database.GetAnimation("ui_loading_hourglass_30", true);
            loadingAnimation40 = Database.GetAnimation("ui_loading_hourglass_40", true);
            loadingAnimation50 = Database.GetAnimation("ui_loading_hourglass_50", true);
            loadingAnimation60 = Database.GetAnimation("ui_loading_hourglass_60", true);
            loadingAnimation70 = Database.GetAnimation("ui_loading_hourglass_70", true);
            loadingAnimation80 = Database.GetAnimation("ui_loading_hourglass_80", true);
            loadingAnimation90 = Database.GetAnimation("ui_loading_hourglass_90", true);
            loadingAnimation100 = Database.GetAnimation("ui_loading_hourglass_100", true);
        }

        public override void Update(float elapsedTime, bool focused)
        {
            base.Update(elapsedTime, focused);
            // The animations are frozen while the screen is inactive, but base.Update still runs
            // first.
            if (!Active)
                return;
            // Every animation is advanced, not only the visible one, so whichever band becomes
            // current next has run for the same elapsed time as the rest.
            loadingAnimation0.Update(elapsedTime);
            loadingAnimation10.Update(elapsedTime);
            loadingAnimation20.Update(elapsedTime);
            loadingAnimation30.Update(elapsedTime);
            loadingAnimation40.Update(elapsedTime);
            loadingAnimation50.Update(elapsedTime);
            loadingAnimation60.Update(elapsedTime);
            loadingAnimation70.Update(elapsedTime);
            loadingAnimation80.Update(elapsedTime);
            loadingAnimation90.Update(elapsedTime);
            loadingAnimation100.Update(elapsedTime);
        }

        public override void Draw(SpriteBatch spriteBatch, float opacity)
        {
            // Draw does not check Active. The black fill covers the whole native resolution before
            // anything else is drawn.
            spriteBatch.Draw(GlobalShare.WhitePixel,
                new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y),
                ColorPalette.UIBlack);
            var num1 = 94;
            var font = GlobalShare.Font_Large_Bold;
            // The measured string is the same one drawn below, so the centring is right for either
            // the custom text or the fallback.
            var vector2_1 =
                font.MeasureString(!string.IsNullOrEmpty(loadingText)
                    ? loadingText
                    : Database.GetString("loading_pleasewait"));
            // Centred horizontally. Vertically, the text sits its own height plus 5 below y = 94,
            // so a 16-pixel-high line lands at y = 115.
            var vector2_2 = Extensions.Truncate(new Vector2(GlobalShare.NativeResolution.X / 2 - vector2_1.X / 2f,
                num1 + vector2_1.Y + 5f));
            var position = new Vector2(179f, 70f);
            // The band is chosen by tens: progress 45 shows the 40 animation, 99 shows the 90 one,
            // and 100 or more shows the last.
            if (loadingProgress < 10)
                loadingAnimation0.Draw(spriteBatch, position);
            else if (loadingProgress < 20)
                loadingAnimation10.Draw(spriteBatch, position);
            else if (loadingProgress < 30)
                loadingAnimation20.Draw(spriteBatch, position);
            else if (loadingProgress < 40)
                loadingAnimation30.Draw(spriteBatch, position);
            else if (loadingProgress < 50)
                loadingAnimation40.Draw(spriteBatch, position);
            else if (loadingProgress < 60)
                loadingAnimation50.Draw(spriteBatch, position);
            else if (loadingProgress < 70)
                loadingAnimation60.Draw(spriteBatch, position);
            else if (loadingProgress < 80)
                loadingAnimation70.Draw(spriteBatch, position);
            else if (loadingProgress < 90)
                loadingAnimation80.Draw(spriteBatch, position);
            else if (loadingProgress < 100)
                loadingAnimation90.Draw(spriteBatch, position);
            else
                loadingAnimation100.Draw(spriteBatch, position);
            if (string.IsNullOrEmpty(loadingText))
                spriteBatch.DrawString(font, Database.GetString("loading_pleasewait"), vector2_2, Color.White,
                    Color.Black);
            else
                spriteBatch.DrawString(font, loadingText, vector2_2, Color.White, Color.Black);
        }

        /// <summary>
        /// Activates the screen and clears text and progress for a new load. The loading song is
        /// queued only when queSong is true.
        /// </summary>
        public void Show(bool queSong)
        {
            if (queSong)
                GlobalShare.MusicPlayer.QueueSong("loading", 2f);
            Active = true;
            loadingText = "";
            loadingProgress = 0;
        }

        public void Progress(string arg1, int arg2)
        {
            loadingText = arg1;
            // Keeps the larger of the new and stored values so the hourglass never runs backwards.
            // With 40 stored, Progress(text, 30) updates the text but keeps 40.
            loadingProgress = arg2 >= this.loadingProgress ? arg2 : this.loadingProgress;
        }
    }
}
