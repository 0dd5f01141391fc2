/*
 * An on/off menu setting. While it is focused and active, either left or right flips Value and
 * fires ValueChanged. Draw shows the name, then a centred, localised on or off label, with arrows
 * on both sides while focused. The value column sits ValueOffsetPosition plus the inherited
 * ValueOffset to the right of the entry.
 */
using Chasm.Gameplay;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Chasm.Menus
{
    public class UIBool : UISetting
    {
        public bool Value;
        /// <summary>
        /// Horizontal distance from the entry's left edge to the centre of the on/off label, before
        /// ValueOffset is added.
        /// </summary>
        public int ValueOffsetPosition = 115;
        public System.Action ValueChanged;

        private void ValueModified()
        {
            if (ValueChanged != null)
            {
                ValueChanged();
            }
        }

        public override void Update(float elapsedTime, bool focused)
        {
            base.Update(elapsedTime, focused);
            if (IsFocused && Active)
            {
                // Both directions toggle, so there is no separate direction for on or off;
                // ValueChanged fires on each flip.
                if (GlobalShare.InputState.MenuLeft || GlobalShare.InputState.MenuRight)
                {
                    Value = !Value;
                    ValueModified();
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float opacity)
        {
            base.Draw(spriteBatch, opacity);
            Vector2 relativePos = RelativePosition;
            float alpha = opacity;

            Color c = Color.White;
            Vector2 nameSize = GlobalShare.Font_Large.MeasureString(Name);
            if (IsFocused)
            {
                float c2 = (float)System.Math.Abs(System.Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5));
                c = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, c2) * alpha;
            }
            else
            {
                c = ColorPalette.UIRed * alpha;
            }
            spriteBatch.DrawString(GlobalShare.Font_Large, Name, new Vector2(relativePos.X,relativePos.Y), IsFocused ? c : (ColorPalette.UILightBlueText * alpha), ColorPalette.TextShadowColor * alpha);



            // With relativePos.X = 40, ValueOffset = 0 and a label 20 pixels wide, posX is 155 and
            // the label starts at 145, centred on that column.
            float adjustedValueOffsetPosition = ValueOffsetPosition + ValueOffset;
            int posX = (int)relativePos.X + (int)adjustedValueOffsetPosition;
            int halfValueWidth = 0;

            if (Value)
            {
                halfValueWidth = (int)GlobalShare.Font_Large.MeasureString(Database.GetString("label_on")).X / 2;
                int centeredX = posX - halfValueWidth;

                spriteBatch.DrawString(GlobalShare.Font_Large, Database.GetString("label_on"),
                    new Vector2(centeredX, relativePos.Y),
                    IsFocused ? c : Color.White * alpha, ColorPalette.TextShadowColor * alpha);


            }
            else
            {
                halfValueWidth = (int)GlobalShare.Font_Large.MeasureString(Database.GetString("label_off")).X / 2;
                int centeredX = posX - halfValueWidth;

                spriteBatch.DrawString(GlobalShare.Font_Large, Database.GetString("label_off"),
                    new Vector2(centeredX, relativePos.Y),
                    IsFocused ? c : Color.White * alpha,ColorPalette.TextShadowColor*alpha);


            }
            // The arrows are placed relative to the column centre, 15 pixels to the left (flipped
            // horizontally) and 10 pixels to the right, and do not depend on the label's width.
            if (IsFocused)
            {
                spriteBatch.Draw(
                     Database.TextureAtlas["UI/npc_interact_arrow"].Wrap.Texture,
                     new Vector2(
                    relativePos.X + adjustedValueOffsetPosition - 15,
                    relativePos.Y + 3),
                     Database.TextureAtlas["UI/npc_interact_arrow"].SrcRect,
                     c,
                     0f,
                     Vector2.Zero,
                     1f,
                     SpriteEffects.FlipHorizontally,
                     1f);

                spriteBatch.Draw(
                  Database.TextureAtlas["UI/npc_interact_arrow"].Wrap.Texture,
                  new Vector2(
                    relativePos.X + adjustedValueOffsetPosition + 10,
                    relativePos.Y + 3),
                  Database.TextureAtlas["UI/npc_interact_arrow"].SrcRect,
                  c);
            }
        }
    }
}
