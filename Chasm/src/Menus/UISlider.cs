/*
 * A numeric slider setting between Min and Max that steps by Increment on left and right,
 * repeating while a direction is held. Each step clamps Value and fires ValueChanged. Draw shows a
 * tick track, a pointer arrow at the current value, and the value as a rounded number or a
 * percentage.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Text;
using welsalor.common;

namespace Chasm.Menus
{
    public class UISlider : UISetting
    {
        /// <summary>
        /// Static buffer shared by all sliders and cleared on each draw before the number text is
        /// built.
        /// </summary>
        private static StringBuilder builder = new StringBuilder();
        public float Min;
        public float Max = 1f;
        public float Increment = .1f;
        public bool ShowPercent = true;
        public int Width = 100;
        /// <summary>
        /// Countdown in seconds until the next repeated step while a direction is held; both
        /// directions share it.
        /// </summary>
        private float maxUpdate;
        public float Value;
        public System.Action ValueChanged;

        public UISlider() { }

        public override void Update(float elapsedTime, bool focused)
        {
            base.Update(elapsedTime, focused);
            if (IsFocused && Active)
            {
                bool executeLeft = false;
                // A fresh press steps at once and sets a 0.5 s wait. While the direction is held,
                // the countdown drops by elapsedTime, and each time it reaches zero one more step
                // is taken and it restarts at 0.1 s. Holding left therefore steps at 0, at about
                // 0.5 s, then about every 0.1 s.
                if (GlobalShare.InputState.MenuLeft)
                {
                    maxUpdate = 0.5f;
                    executeLeft = true;
                }
                else if (GlobalShare.InputState.MenuLeftHold)
                {
                    if (maxUpdate <= 0)
                    {
                        maxUpdate = 0.1f;
                        executeLeft = true;
                    }
                    else
                        maxUpdate -= elapsedTime;
                }
                if (executeLeft)
                {
                    Value -= Increment;
                    // ValueModified fires on every step, even when the clamp leaves Value
                    // unchanged at Min or Max.
                    Value = MathHelper.Clamp(Value, Min, Max);
                    ValueModified();
                }

                bool executeRight = false;
                if (GlobalShare.InputState.MenuRight)
                {
                    maxUpdate = 0.5f;
                    executeRight = true;
                }
                else if (GlobalShare.InputState.MenuRightHold)
                {
                    if (maxUpdate <= 0)
                    {
                        maxUpdate = 0.1f;
                        executeRight = true;
                    }
                    else
                        maxUpdate -= elapsedTime;
                }
                if (executeRight)
                {
                    Value += Increment;
                    Value = MathHelper.Clamp(Value, Min, Max);
                    ValueModified();
                }
                
            }
        }

        private void ValueModified()
        {
            if (ValueChanged != null)
            {
                ValueChanged();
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
                c = ColorPalette.UILightBlueText * alpha;
            }
            spriteBatch.DrawString(GlobalShare.Font_Large, Name, new Vector2(relativePos.X, relativePos.Y), IsFocused ? c : (ColorPalette.UILightBlueText * alpha), ColorPalette.TextShadowColor*alpha);

            relativePos += new Vector2(0f, 13);
            // Baseline drawn 3 pixels below the tick tops.
            spriteBatch.DrawRectangle(new Rectangle((int)relativePos.X,(int) relativePos.Y + 3, Width + 1, 1), ColorPalette.UIBlueOutlines * (.7f * alpha), false);
            float diff = Max - Min;
            // An empty or inverted range draws only the name and the baseline.
            if (diff <= 0)
                return;
            //Determine the interval for the slider
            int increments = (int)(diff / Increment + .5f);
            // The step count is rounded, then each step gets a whole number of pixels. Min 0, Max
            // 1 and Increment 0.1 give 10 steps of 100 / 10 = 10 pixels; integer division drops
            // any remainder, so the track can end short of Width.
            int interval = Width / increments;

            int startXpos = (int)relativePos.X;

            float percent = (Value - Min) / diff;
            // Value 0.3 gives percent 0.3 and newtX = x + 10 * 3 + 0.5, truncated to x + 30. That
            // matches the fourth tick, which is then drawn in the highlight colour c.
            int newtX = (int)(startXpos + (interval * (percent * increments)) + .5f);

            // Draws increments + 1 ticks, so there is one at each end.
            for (int i = 0; i <= increments; i++)
            {
                spriteBatch.DrawRectangleFill2(new Rectangle(startXpos, (int)relativePos.Y, 1, 2), startXpos == newtX ? c : ColorPalette.UIBlueOutlines * (.7f * alpha));
                startXpos += interval;
            }
            startXpos = (int)relativePos.X;
            // The arrow is drawn 5 pixels left of newtX and 3 pixels above the ticks.
            Chasm.Util.GraphicUtil.DrawArrow(spriteBatch, new Vector2(newtX - 5, (int)relativePos.Y-3), c, Direction.Up);
         
            if (builder.Length > 0)
                builder.Remove(0, builder.Length);
            if (ShowPercent)
            {
                // The percentage is Value * 100 rounded, regardless of Min and Max, so 0.3 shows
                // as 30%. The % sign is drawn right after the measured width of the number.
                builder.AppendWithoutGarbage((int)(Value * 100 + .5f));
                spriteBatch.DrawString(GlobalShare.Font_Large, builder, new Vector2(relativePos.X + Width + 6, relativePos.Y - 5), IsFocused ? c : Color.White * alpha, ColorPalette.TextShadowColor * alpha);
                Vector2 measurement = GlobalShare.Font_Large.MeasureString(builder);
                spriteBatch.DrawString(GlobalShare.Font_Large, "%", new Vector2(relativePos.X + Width + 6 + measurement.X, relativePos.Y - 5), IsFocused ? c : Color.White * alpha, ColorPalette.TextShadowColor * alpha);
            }
            else
            {
                // Without percent, the value is rounded to a whole number. Adding 0.5 before the
                // int cast rounds halves up only for non-negative values.
                builder.AppendWithoutGarbage((int)(Value + .5f));
                spriteBatch.DrawString(GlobalShare.Font_Large, builder, new Vector2(relativePos.X + Width + 7, relativePos.Y - 5), IsFocused ? c : Color.White * alpha, ColorPalette.TextShadowColor * alpha);
            }
        }
    }
}
