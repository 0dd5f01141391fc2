/*
 * Draws a pulsing, centred press-any-button prompt. After a half-second delay, it sets a flag
 * asking the shared input state to check for input.
 */
using Chasm.Gameplay;
using Chasm.Menus.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Menus
{
    public class PressAnyButtonScreen : UIComponent
    {
        private float delay = 0.5f;

        public override void Update(float elapsedTime, bool focused)
        {
            base.Update(elapsedTime, focused);
            if (!(delay > 0f))
                return;
            // Counts down once. After it reaches zero the flag is set a single time, and later
            // updates return at the first check.
            delay -= elapsedTime;
            if (!(delay <= 0f))
                return;
            GlobalShare.InputState.InputCheckScreen = true;
        }

        public override void Draw(SpriteBatch spriteBatch, float opacity)
        {
            var relativePosition = RelativePosition;
            var y = relativePosition.Y;
            var num1 = GlobalShare.NativeResolution.X / 2f;
            var database = Database.GetString("mainmenu_pressanybutton");
            var num2 = (int) GlobalShare.Font_Large_Bold.MeasureString(database).X / 2;
            // The text and its outline pulse with the same parameters.
            spriteBatch.DrawString(GlobalShare.Font_Large_Bold, database, new Vector2(num1 - num2, 128f + y),
                Extensions.AlphaPulse(ColorPalette.MainMenuWhite, 4f, 0f), Extensions.AlphaPulse(Color.Black, 4f, 0f));
        }
    }
}
