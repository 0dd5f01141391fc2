/*
 * A setting that cycles through a list of strings with left and right, wrapping at both ends, and
 * fires ValueChanged on each step. The selection is stored only as an index into the list, and
 * Value converts between that index and the string. Draw centres the current string in the value
 * column and, while focused, places arrows just outside the string's measured width.
 */
using Chasm.Gameplay;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Chasm.Menus
{
    public class UIPicker : UISetting
    {
        /// <summary>
        /// Assigning a string that is not in Items makes IndexOf return -1, and reading Value then
        /// throws. Only strings from the list should be assigned.
        /// </summary>
        public string Value
        {
            get
            {
                return _items[_selected];
            }
            set
            {
                _selected = _items.IndexOf(value);
            }
        }
        /// <summary>
        /// No range check is done: the index must stay within 0 to Items.Count - 1 for Value and
        /// Draw to work.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selected; }
            set { _selected = value; }
        }
        /// <summary>
        /// Replacing the list keeps the current index, which then points into the new list.
        /// </summary>
        public List<string> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public System.Action ValueChanged;


        public int ValueOffsetPosition = 115;
        private List<string> _items;
        private int _selected;

        public UIPicker(List<string> items)
        {
            _items = items;
        }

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
                if (GlobalShare.InputState.MenuLeft)
                {
                    // With three items, left from index 0 wraps to 2, and right from index 2 wraps
                    // to 0.
                    _selected--;
                    if (_selected < 0)
                    {
                        _selected = _items.Count - 1;
                    }

                    ValueModified();
                }
                else if (GlobalShare.InputState.MenuRight)
                {
                    _selected++;
                    if (_selected >= _items.Count)
                    {
                        _selected = 0;
                    }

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
            float adjustedValueOffsetPosition = ValueOffsetPosition + ValueOffset;
            string value = Value.ToString();

            int posX = (int)relativePos.X + (int)adjustedValueOffsetPosition;
            // The arrows follow the text width. A 30-pixel string centred at x = 155 spans 140 to
            // 170, so the flipped left arrow is at 130 and the right arrow at 176.
            int halfValueWidth = (int)GlobalShare.Font_Large.MeasureString(value).X / 2;
            int centeredX = posX - halfValueWidth;

            if (IsFocused)
            {
                float c2 = (float)System.Math.Abs(System.Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5));
                c = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, c2) * alpha;

                spriteBatch.Draw(
                  Database.TextureAtlas["UI/npc_interact_arrow"].Wrap.Texture,
                  new Vector2((relativePos.X + adjustedValueOffsetPosition) - halfValueWidth - 10f, relativePos.Y + 3f),
                  Database.TextureAtlas["UI/npc_interact_arrow"].SrcRect,
                  c,
                  0f,
                  Vector2.Zero,
                  1f,
                  SpriteEffects.FlipHorizontally,
                  1f);

                spriteBatch.Draw(
                  Database.TextureAtlas["UI/npc_interact_arrow"].Wrap.Texture,
                  new Vector2((relativePos.X + adjustedValueOffsetPosition) + halfValueWidth + 6f, relativePos.Y + 3f),
                  Database.TextureAtlas["UI/npc_interact_arrow"].SrcRect,
                  c);
            }
            else
            {
                c = ColorPalette.UIRed * alpha;
            }
            // The name and value are drawn without the shadow colour that the other settings pass.
            spriteBatch.DrawString(GlobalShare.Font_Large, Name, new Vector2(relativePos.X, relativePos.Y), IsFocused ? c : (ColorPalette.UILightBlueText * alpha));

            spriteBatch.DrawString(
                GlobalShare.Font_Large,
                value,
                new Vector2(centeredX, relativePos.Y),
                IsFocused ? c : Color.White * alpha);

        }
    }
}
