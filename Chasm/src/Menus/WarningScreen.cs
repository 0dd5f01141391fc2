/*
 * Shows a full-screen notice on a black backdrop: a centered header and multi-line message, then a
 * countdown from 10 seconds followed by a press-any-button prompt. Update runs the countdown; once
 * it passes zero it turns on the input system's input-check mode a single time. As soon as an
 * input type is then detected, it plays the select sound and invokes the callback given to the
 * constructor. Draw centers the header and message lines on the native width, and switches the
 * bottom text from countdown to prompt on the same counter.
 */
using System;
using System.Linq;
using welsalor.common;
using welsalor.common.Graphics;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Chasm.Menus
{
    public class WarningScreen : ColorBackGround
    {
        private readonly StringStore _message;
        private readonly string _header;
        private readonly Action Callback;
        private bool _flip;
        /// <summary>
        /// Seconds left before any button is accepted; Draw shows its truncated value, so 9.7
        /// appears as 9.
        /// </summary>
        private float counter = 10f;

        public WarningScreen(Action callback)
        {
            Callback = callback;

            _header = "Pre-launch Access".ToUpper();

            const string message =
                "<n w:100>This copy of Chasm is only for our Kickstarter Early Access <br>backers and select media outlets. In order to be fair to everyone <br>writing reviews in time for launch, we are asking that you do <br>not stream or release videos of the game until our launch date <br>of July 31. Thank you for all of your support!<br><br>- Lantern Works Team</n>";

            // StringStore.Load turns the markup string into the StringLines and Inlines that Draw
            // lays out.
            _message = StringStore.Load(GlobalShare.Font_Regular, GlobalShare.Font_Regular, message,
                GlobalShare.SharedContent);

            _flip = false;
        }

        public override void Update(float elapsedTime, bool focused)
        {
            base.Update(elapsedTime, focused);

            counter -= elapsedTime;

            if (counter < 0f)
            {
                if (!_flip)
                {
                    _flip = true;
                    GlobalShare.InputState.InputCheckScreen = true;
                }

                // Input is only acted on once the countdown is over, so presses during the first
                // 10 seconds are ignored.
                if (GlobalShare.InputState.InputType != InputType.None)
                {
                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select, 0);
                    Callback.Invoke();
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float opacity)
        {
            base.Draw(spriteBatch, opacity);

            var lineCount = _message.StringLines.Count;

            int pre = 0;
            int headOffset = 0;

            if (_header != null)
            {
                headOffset = 1;
            }

            var backPosition = new Vector2(0, 40);
            var paddingSize = new Vector2();

            const int paddingPixels = 3;
            var border = ColorPalette.MainMenuWhite;
            var shadowColor = Microsoft.Xna.Framework.Color.Lerp(border, Microsoft.Xna.Framework.Color.Black, 0.7F);

            var headerOffset = 0;

            // Row 0 is the header when one exists, so message lines are indexed by i minus
            // headOffset.
            for (var i = 0; i < _message.StringLines.Count + headOffset; i++)
            {
                if (i == 0 && headOffset != 0)
                {
                    var len = (int)GlobalShare.Font_Large_Bold.MeasureString(_header).X;
                    var measure = (int)(GlobalShare.NativeResolution.X / 2f - len / 2f);

                    spriteBatch.DrawString(GlobalShare.Font_Large_Bold, _header, new Vector2(measure, backPosition.Y + paddingSize.Y + headerOffset).Truncate(),
                        ColorPalette.UIGreen * opacity, Microsoft.Xna.Framework.Color.Lerp(ColorPalette.UIGreen, Microsoft.Xna.Framework.Color.Black, 0.7f) * opacity);
                    // The header takes 20 pixels; each message line then adds 10, so the first
                    // line's y is 40 + 20 - 2 = 58 and the next is 68.
                    pre += 20;
                    continue;
                }

                var subIndex = i - headOffset;

                var line = _message.StringLines[subIndex];

                // Last one has the longest offset
                var last = line.Inlines.Last();

                if (last != null)
                {
                    var length = last.Offset;
                    // The line's width is the last inline's offset plus its measured width; half
                    // of it is taken from the screen center to center the line.
                    var rightSide = length + (int)_message.CustomInfo.Font.MeasureString(last.Text).X;

                    var measure = (int)(GlobalShare.NativeResolution.X / 2f - rightSide / 2f);

                    for (var j = 0; j < line.Inlines.Count; j++)
                        spriteBatch.DrawString(GlobalShare.Font_Regular, line.Inlines[j].Text,
                            new Vector2(measure + line.Inlines[j].Offset, backPosition.Y + paddingSize.Y + pre - 2 + headerOffset).Truncate(),
                            border * opacity, shadowColor * opacity);
                }

                // Because we are measuring the text in a square, we need to exactly throw in a newline
                pre += 10;
            }


            // The bottom text swaps from countdown to prompt exactly when Update starts accepting
            // input, both keyed to counter dropping below zero.
            if (counter >= 0)
            {
                var center = GlobalShare.NativeResolution.X / 2f;
                var text = ((int)counter).ToString();

                var halfWidth = (int)GlobalShare.Font_Large_Bold.MeasureString(text).X / 2;
                // Both countdown and prompt sit at y 178 and pulse their alpha rather than using
                // the opacity argument.
                spriteBatch.DrawString(GlobalShare.Font_Large_Bold, text, new Vector2(center - halfWidth, 178),
                    ColorPalette.MainMenuWhite.AlphaPulse(), Microsoft.Xna.Framework.Color.Black.AlphaPulse());
            }
            else
            {
                var c = RelativePosition.Y;

                var center = GlobalShare.NativeResolution.X / 2f;

                var text = Database.GetString("mainmenu_pressanybutton");
                var halfWidth = (int)GlobalShare.Font_Large_Bold.MeasureString(text).X / 2;
                spriteBatch.DrawString(GlobalShare.Font_Large_Bold, text, new Vector2(center - halfWidth, 178),
                    ColorPalette.MainMenuWhite.AlphaPulse(), Microsoft.Xna.Framework.Color.Black.AlphaPulse());
            }
        }
    }
}
