/*
 * A menu entry that runs a stored delegate and plays the select sound when the player presses
 * select while it is focused and active, and draws its name in a pulsing colour while focused.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Chasm.Menus
{
    public class UIAction : UISetting
    {
        public System.Action MyAction;

        /// <summary>
        /// A null MyAction is allowed; selecting the entry then only plays the sound.
        /// </summary>
        private void DoExecute()
        {
            if (MyAction != null)
                MyAction();
        }


        public override void Update(float elapsedTime, bool focused)
        {
            base.Update(elapsedTime, focused);
            if (IsFocused && Active)
            {
                if (GlobalShare.InputState.MenuSelect)
                {
                    DoExecute();
                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float opacity)
        {
            Vector2 relativePos = RelativePosition;
            float alpha = opacity;

            Color c = Color.White;
            Vector2 nameSize = GlobalShare.Font_Large.MeasureString(Name);
            if (IsFocused)
            {
                // |sin(5t)| swings between 0 and 1 about every 0.63 seconds; at t = 0.1 s it is
                // about 0.48, so the colour is roughly halfway from UIRed to UIRed2.
                float c2 = (float)System.Math.Abs(System.Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5));
                c = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, c2) * alpha;
            }
            else
            {
                c = ColorPalette.UIRed * alpha;
            }
            spriteBatch.DrawString(GlobalShare.Font_Large, Name, new Vector2(relativePos.X, relativePos.Y), IsFocused ? c : (ColorPalette.UILightBlueText * alpha), ColorPalette.TextShadowColor * alpha);
        }
    }
}
