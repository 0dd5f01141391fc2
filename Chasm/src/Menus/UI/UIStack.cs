/*
 * A generic list panel that holds items, a selected index and a scroll offset, and draws only a
 * window of the items. RefreshRowHeight derives _visibleCount from Height (or Width when
 * horizontal) divided by ItemHeight. Update moves the selection with menu input and a shared
 * key-repeat timer, wraps at both ends and slides InventoryLineOffset so the selection stays
 * inside the window. Draw paints the optional background, border and highlight, then hands each
 * visible item to the DrawItem delegate. SelectionChanged is raised whenever the index moves or
 * Refresh resets it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;

namespace Chasm.Menus.UI
{
    public class UIStack<T> : UIPanel
    {
        /// <summary>
        /// The callback receives the stack, the item index, the item, its slot position, whether it
        /// is selected and the current alpha. It does all per-item rendering; with no delegate set,
        /// only the frame and highlight are drawn.
        /// </summary>
        public delegate void ListViewDrawMethod(UIStack<T> listview, int index, SpriteBatch sb, T type , Vector2 position, bool isselected ,float alpha);

        /// <summary>
        /// Seconds between repeated steps while a direction is held; it is parked at 2.5 times this
        /// value when no vertical hold is active.
        /// </summary>
        private const float keypressHoldTimeoutMax = 0.5f;

        public Orientation Orientation;

        private int _width;

        private int _height;

        public Action SelectionChanged;

        /// <summary>
        /// Slot size along the stacking axis, in pixels. In horizontal stacks it is used as the
        /// slot width.
        /// </summary>
        public int ItemHeight=18;

        public Point Padding=new Point(5,5);

        public ListViewDrawMethod DrawItem;

        private float keypressHoldTimeout;

        private int _visibleCount;

        /// <summary>
        /// Index of the first visible item. The window covers InventoryLineOffset through
        /// InventoryLineOffset + _visibleCount - 1.
        /// </summary>
        public int InventoryLineOffset = 0;

        public bool ShowBackGround = false;

        /// <summary>
        /// Unlike Height, assigning Width does not recompute _visibleCount. The count is
        /// recalculated on the next RefreshRowHeight call, which Height, AddItem, Refresh and Clear
        /// each make.
        /// </summary>
        public int Width {
            get { return _width; }
            set {
                _width = value;
            }
        }

        public int Height {
            get { return _height; }
            set {
                _height = value;
                RefreshRowHeight();
            }
        }

        private List<T> _items = new List<T>();

        public List<T> Items { 
            get { return _items; } 
            set { _items = value; }
        }

        /// <summary>
        /// -1 means nothing is selected. Refresh turns it into 0.
        /// </summary>
        public int SelectedIndex = -1;

        public bool ShowBorder=true;

        public Color BackgroundColor = Color.Black;

        public bool ShowHighlight = true;

        public void AddItem(T item)
        {
            _items.Add(item);
            RefreshRowHeight();
            Refresh();
        }

        public void Refresh()
        {
            RefreshRowHeight();

            // Resets to the first item when nothing is selected or the index points past the list.
            if (SelectedIndex == -1 || SelectedIndex >= _items.Count)
            {
                SelectedIndex = 0;
                if (SelectionChanged != null)
                    SelectionChanged();
            }
        }

        /// <summary>
        /// SelectedIndex and InventoryLineOffset are left as they are. SelectedItem returns
        /// default(T) while the index lies past the end.
        /// </summary>
        public void Clear()
        {
            _items.Clear();
            RefreshRowHeight();
        }

        public UIStack()
        {
            Enabled = true;
        }
        
        /// <summary>
        /// Direction.Up means advancing the index. In vertical stacks it fires on the down input,
        /// and in horizontal stacks on the right input, without any repeat timing. A fresh press
        /// fires at once and sets the timer to 0.5 s; while held, a further step fires once the
        /// timer reaches 0.
        /// </summary>
        bool Increment(Direction direction, float elapsed)
        {
            switch (direction)
            {
                case Direction.Up:
                    if (Orientation == Orientation.Horizontel)
                        return GlobalShare.InputState.MenuRight;
                    else
                        if (GlobalShare.InputState.MenuDown || (GlobalShare.InputState.MenuDownHold && keypressHoldTimeout <= 0))
                        {
                            keypressHoldTimeout = keypressHoldTimeoutMax;
                            return true;
                        }
                        else
                        {
                            // Update calls both directions in the same frame when the first
                            // returns false, so this shared timer drops by twice the frame time. A
                            // held key therefore repeats about every 0.25 s.
                            keypressHoldTimeout -= elapsed;
                            if (!GlobalShare.InputState.MenuDownHold && !GlobalShare.InputState.MenuUpHold)
                                keypressHoldTimeout = keypressHoldTimeoutMax * 2.5f;
                            return false;
                        }
                case Direction.Down:
                    if (Orientation == Orientation.Horizontel)
                        return GlobalShare.InputState.MenuLeft;
                    else
                        if (GlobalShare.InputState.MenuUp || (GlobalShare.InputState.MenuUpHold && keypressHoldTimeout <= 0))
                        {
                            keypressHoldTimeout = keypressHoldTimeoutMax;
                            return true;
                        }
                        else
                        {
                            keypressHoldTimeout -= elapsed;
                            if (!GlobalShare.InputState.MenuDownHold && !GlobalShare.InputState.MenuUpHold)
                                keypressHoldTimeout = keypressHoldTimeoutMax * 2.5f;
                            return false;
                        }
                // These only count the timer down or park it, and never report a step.
                case Direction.Right:
                case Direction.Left:
                    keypressHoldTimeout -= elapsed;
                    if (!GlobalShare.InputState.MenuDownHold && !GlobalShare.InputState.MenuUpHold)
                        keypressHoldTimeout = keypressHoldTimeoutMax * 2.5f;
                    return false;
                default:
                    throw new ArgumentOutOfRangeException("direction");
            }
        }

        public override void Update(float elapsedTime, bool focused)
        {
            base.Update(elapsedTime, focused);

            if (!Active || !Enabled)
                return;

            // A list of zero or one item never moves or plays the move sound.
            if (Items.Count > 1)
            {
                if (Increment(Direction.Up, elapsedTime))
                {
                    SelectedIndex++;
                    if (SelectedIndex >= Items.Count)
                    {
                        // wrap
                        SelectedIndex = 0;
                        InventoryLineOffset = 0;
                    }

                    if (Items.Count > 0)
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                    
                    // For example, with 4 visible rows and offset 0, the last visible index is 3.
                    // Stepping from 3 to 4 bumps the offset to 1, showing items 1 to 4.
                    int lastVisible = (InventoryLineOffset + (_visibleCount - 1));
                    if (SelectedIndex > lastVisible)
                        InventoryLineOffset++;
                    
                    if (SelectionChanged != null)
                        SelectionChanged();
                }
                else
                if (Increment(Direction.Down, elapsedTime))
                {
                    SelectedIndex--;
                    if (SelectedIndex < 0)
                    {
                        // wrap
                        SelectedIndex = Items.Count - 1;
                        // Wrapping to the end shows the final page. For example, 10 items with 4
                        // visible give offset 6, showing items 6 to 9; a list shorter than the
                        // window uses offset 0.
                        InventoryLineOffset = Items.Count < _visibleCount ? 0 : Items.Count - _visibleCount;                        
                    }

                    if (Items.Count > 0)
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);

                    // Scrolls up one row when the selection moves above the first visible item.
                    if (SelectedIndex < InventoryLineOffset)
                        InventoryLineOffset--;

					if (SelectionChanged != null)
						SelectionChanged ();
                }
            }
        }

        public void RefreshRowHeight()
        {
            // Integer division drops any partial slot; for example, Height 90 with ItemHeight 18
            // gives 5 rows. An ItemHeight of 0 throws DivideByZeroException.
            int padding=0;
            if (Orientation == Orientation.Vertical)
                _visibleCount = ((Height - padding)) / (ItemHeight);
            else
                _visibleCount = ((Width - padding)) / (ItemHeight);
        }
        
        public T SelectedItem
        {
            get
            {
                // Returns default(T) for an empty list, -1, or an index past the end, for example
                // after Remove or replacing Items.
                if (Items.Count > 0 && SelectedIndex >= 0 && SelectedIndex < Items.Count)
                    return Items[SelectedIndex];
                else
                    return default(T);
            }
        }

        public void Close()
        {
            Active = false;
        }

        /// <summary>
        /// Items are laid out from one pixel inside RelativePosition. The border sits just outside
        /// the area, from X-2 to X+Width+2 and from Y to Y+Height.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, float opacity)
        {
            base.Draw(spriteBatch, opacity);

            var position = RelativePosition;

            var alpha = opacity;

            if (alpha <= 0.0f)
                return;

            if (ShowBackGround)
                spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle((int)position.X - 1, (int)position.Y + 1, Width + 3, Height - 1), BackgroundColor * opacity * 0.8f);

            var borderColor = ColorPalette.UILightBlueText * alpha;

            if (ShowBorder)
            {
                spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle((int)position.X - 2, (int)position.Y + 1, 1, Height - 1), borderColor);
                spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle((int)position.X - 1, (int)position.Y, Width + 3, 1), borderColor);
                spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle((int)position.X + Width + 2, (int)position.Y + 1, 1, Height - 1), borderColor);
                spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle((int)position.X - 1, (int)position.Y + Height, Width + 3, 1), borderColor);
            }

            Vector2 nextLocation = new Vector2(position.X + 1, position.Y + 1);

            int lower = InventoryLineOffset;
            // The window is clamped to the item count, so a short list draws only its existing
            // items.
            int upper = (InventoryLineOffset + _visibleCount);

            if (upper > Items.Count)
                upper = Items.Count;

            // Drawing stops once the next slot starts within 2 px of the far edge. With Y=0,
            // Height 90 and ItemHeight 18, slots start at 1, 19, 37, 55 and 73, and the next at 91
            // passes 88.
            float maxDraw = Height + position.Y - 2;

            if (Orientation == Orientation.Horizontel)
            {
                maxDraw = Width + position.X - 2;
            }

            // A negative offset skips the whole item loop, although the border and background are
            // still drawn.
            if (lower >= 0)
                for (int i = lower; i < upper; i++)
                {
                    if (SelectedIndex == i)
                    {
                        int highlightHeight = Orientation == Orientation.Horizontel ? Height - 2 : ItemHeight;
                        int highlightWidth = Orientation == Orientation.Horizontel ? ItemHeight - 3 : Width - 1;

                        int highlightY = (int)nextLocation.Y - 1;
                        int highlightX = (int)nextLocation.X + 1;

                        Color color;
                        if (Enabled)
                        {
                            // The selected outline pulses between UIRed and UIRed2 with |sin(5t)|
                            // while enabled, and stays plain UIRed when disabled.
                            double tval = Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5));
                            float t = (float)tval;
                            color = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, t) * alpha;
                        }
                        else
                            color = ColorPalette.UIRed * alpha;

                        if (ShowHighlight)
                        {
                            //highlight
                            spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(highlightX - 1, highlightY, highlightWidth + 2, highlightHeight), ColorPalette.UIRed * alpha);
                            spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(highlightX - 2, highlightY + 1, 1, highlightHeight - 1), color);
                            spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(highlightX - 1, highlightY, highlightWidth + 2, 1), color);
                            spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(highlightX + highlightWidth + 1, highlightY + 1, 1, highlightHeight - 1), color);
                            spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(highlightX - 1, highlightY + highlightHeight, highlightWidth + 2, 1), color);
                        }
                    }

                    // In debug mode every visible row gets the static highlight box, selected or
                    // not.
                    if (GlobalShare.Debug)
                    {
                        int highlightHeight = Orientation == Orientation.Horizontel ? Height - 2 : ItemHeight;
                        int highlightWidth = Orientation == Orientation.Horizontel ? ItemHeight - 3 : Width - 1;

                        Color enabledColor = ColorPalette.UIRed * alpha;
                        int highlightY = (int)nextLocation.Y - 1;
                        int highlightX = (int)nextLocation.X + 1;
                        //highlight
                        spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(highlightX - 1, highlightY, highlightWidth + 2, highlightHeight), ColorPalette.UIRed * alpha);
                        spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(highlightX - 2, highlightY + 1, 1, highlightHeight - 1), enabledColor);
                        spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(highlightX - 1, highlightY, highlightWidth + 2, 1), enabledColor);
                        spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(highlightX + highlightWidth + 1, highlightY + 1, 1, highlightHeight - 1), enabledColor);
                        spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(highlightX - 1, highlightY + highlightHeight, highlightWidth + 2, 1), enabledColor);
                    }

                    float itemX = 0;
                    float itemY = 0;
                    if (Orientation == Orientation.Vertical)
                    {
                        itemX = nextLocation.X + itemX + Padding.X;
                        itemY = nextLocation.Y - 1 + Padding.Y;
                    }
                    else
                    {
                        // Horizontal items receive the slot centre, computed with integer halves
                        // of ItemHeight and Height.
                        itemX = nextLocation.X + ItemHeight / 2;
                        itemY = nextLocation.Y + Height / 2;
                    }
                    if (DrawItem != null)
                        DrawItem(this, i, spriteBatch, Items[i], new Vector2(itemX, itemY), SelectedIndex == i, alpha);

                    if (Orientation == Orientation.Vertical)
                    {
                        nextLocation.Y += ItemHeight;

                        if (nextLocation.Y >= maxDraw)
                            break;
                    }
                    else
                    {
                        nextLocation.X += ItemHeight;

                        if (nextLocation.X >= maxDraw)
                            break;
                    }
                }
        }

        /// <summary>
        /// Returns the content extent along the stacking axis; for example, 10 items at 18 px give
        /// 180. A horizontal stack returns a single slot.
        /// </summary>
        public int CalcFullHeight()
        {
            if (Orientation == Orientation.Vertical)
                return ItemHeight * Items.Count;
            else
                return ItemHeight;
        }

        /// <summary>
        /// This changes neither SelectedIndex, the scroll offset nor _visibleCount.
        /// </summary>
        public void Remove(T item)
        {
            Items.Remove(item);
        }
    }
}
