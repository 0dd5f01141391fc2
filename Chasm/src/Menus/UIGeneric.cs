/*
 * A menu entry that shows a name and a text value. When activated, it passes itself to a
 * caller-supplied callback, which can then read or set its Value.
 */
using System;
using Chasm.Gameplay;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Chasm.Menus
{
    public class UIGeneric : UISetting
    {
        private Action<UIGeneric> _activate;
        public int ValueOffsetPosition = 108;


        /// <summary>
        /// activate must not be null, because ActivateButton calls it without a check.
        /// </summary>
        public UIGeneric(string name, string value, Action<UIGeneric> activate)
        {
            Name = name;
            Value = value;
            _activate = activate;
        }

        public override string ActivateName
        {
            get
            {
                return Database.GetString("label_change");
            }
        }

        /// <summary>
        /// Does nothing unless the entry is focused. Input state is reset after the callback
        /// returns, so the next update starts from a cleared state.
        /// </summary>
        public override void ActivateButton()
        {
            if (IsFocused)
            {
                _activate(this);
                GlobalShare.InputState.Reset();
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float opacity)
        {
            base.Draw(spriteBatch, opacity);
            Vector2 relativePos = RelativePosition;
            float alpha = opacity;

            Color c = Color.White;
            if (IsFocused)
            {
                float c2 = (float)System.Math.Abs(System.Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5));
                c = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, c2) * alpha;
            }
            else
            {
                c = ColorPalette.UIRed * alpha;
            }
            spriteBatch.DrawString(GlobalShare.Font_Large, Name, new Vector2(relativePos.X, relativePos.Y), (IsFocused ? c : Color.White * alpha), ColorPalette.TextShadowColor*alpha);
            // The value starts a fixed ValueOffsetPosition to the right of the name's start and is
            // left-aligned, unlike the centred values of the other settings.
            spriteBatch.DrawString(GlobalShare.Font_Large, Value, new Vector2(relativePos.X + ValueOffsetPosition, relativePos.Y), IsFocused ? c : Color.White * alpha, ColorPalette.TextShadowColor*alpha);
        }

    }
}
