/*
 * Inventory page of the player menu: it lists the local player's non-note items in a two-column
 * grid, moves a selection through it with wrapping, and uses consumables on select. Even indices
 * sit in the left column and odd ones in the right, so row = index / 2, and rowOffset scrolls a
 * six-row window. Focused rebuilds the list, Update handles input and keeps selectedIndex and
 * rowOffset in step, and Draw renders HP/MP, the visible rows, a scroll bar and the selected
 * item's description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm.Menus
{
    public class InventoryMenuItem : PlayerMenuItem
    {
        const int MaxVisibleRows = 6;

        /// <summary>
        /// Index into inventoryItems, where even values are the left column and odd values the
        /// right. It can become -1 after the last item is used up, which SelectedItem maps to null.
        /// </summary>
        int selectedIndex;
        List<Item> inventoryItems;
        /// <summary>
        /// Index of the first grid row drawn; rows rowOffset through rowOffset + 5 are visible.
        /// </summary>
        int rowOffset;
        PlayerMenuScreen parent;
        /// <summary>
        /// Label for the activate prompt, set by SelectionChanged to the use-item string only for a
        /// consumable selection, otherwise empty.
        /// </summary>
        string actionText;

        /// <summary>
        /// Zero-based grid row of the selection, e.g. index 5 is row 2 in the right column.
        /// </summary>
        public int CurrentRow => (selectedIndex / 2);

        public InventoryMenuItem(PlayerMenuScreen parent)
            : base(parent)
        {
            this.parent = parent;
        }

        public override void Intialize()
        {
            Name = Database.GetString("pausemenu_inventory");
            inventoryItems = new List<Item>();
        }

        Item SelectedItem
        {
            get
            {
            if (selectedIndex < 0
                    || selectedIndex >= inventoryItems.Count)
                    return null;

                return inventoryItems[selectedIndex];
            }
        }

        void SelectionChanged()
        {
            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);

            if (SelectedItem != null)
            {
                if (SelectedItem.IsConsumable)
                    actionText = Database.GetString("label_useitem");
                else
                    actionText = "";
            }
            else
                actionText = "";
        }

        public override string ActivateButtonText
        {
            get
            {
                return actionText;
            }
        }

        public override bool PlayActivateSound
        {
            get
            {
                return false;
            }
        }

        public override void Focused()
        {
            // Resets to the first item and the top of the grid, rebuilding the list from the
            // player's current inventory.
            selectedIndex = 0;
            Refresh();
            rowOffset = 0;
        }

        public override bool BackButton()
        {
            return true; 
        }

        public override void ActivateButton()
        {

        }

        /// <summary>
        /// Copies every item that is not a note, in inventory order, so grid indices follow
        /// ItemsInventory with notes skipped.
        /// </summary>
        void Refresh()
        {
            inventoryItems.Clear();
            for (int i = 0; i < GlobalShare.LocalPlayer.ItemsInventory.Count; i++)
            {
                if (GlobalShare.LocalPlayer.ItemsInventory[i].Type != ItemType.Note)
                    inventoryItems.Add(GlobalShare.LocalPlayer.ItemsInventory[i]);
            }
        }

        public override void Update(float elapsedTime, bool focused)
        {
            // Zero-based index of the last row: for 5 items, Ceiling(2.5) - 1 = 2, while zero, one
            // or two items give 0.
            int itemRows = inventoryItems.Count > 2
                               ? ((int)Math.Ceiling((float)inventoryItems.Count / 2) - 1)
                               : 0;

            // First index of the last row, i.e. its left-column slot; with 5 items this is 4.
            int lastIndexLeft = itemRows * 2;
            int lastIndex = inventoryItems.Count - 1;

            if (inventoryItems.Count > 0)
            {
            // Left and Right both just switch columns within the current row, and a move to the
            // right column is skipped when no item sits there.
            if (GlobalShare.InputState.MenuLeft)
            { 
                if (selectedIndex % 2 == 1)
                    selectedIndex -= 1;
                else if (selectedIndex % 2 == 0)
                {
                    if (inventoryItems.Count - 1 >= selectedIndex + 1)
                        selectedIndex += 1;
                    }

                    SelectionChanged();
                }

                if (GlobalShare.InputState.MenuRight)
                {
                    if (selectedIndex % 2 == 0)
                    {
                        if (inventoryItems.Count - 1 >= selectedIndex + 1)
                            selectedIndex += 1;
                    }
                    else if (selectedIndex % 2 == 1)
                        selectedIndex -= 1;

                    SelectionChanged();
                }

                if (GlobalShare.InputState.MenuUp)
                {
                    // Stepping above row 0 wraps to the last row. C# keeps the sign on %, so from
                    // index 0 the value -2 has remainder 0 and lands on lastIndexLeft, while from
                    // 1 the value -1 has remainder -1 and lands on lastIndex.
                    selectedIndex -= 2;

                    if (selectedIndex < 0)
                    {
                        if (selectedIndex % 2 == 0)
                            selectedIndex = lastIndexLeft;
                        else
                            selectedIndex = lastIndex;

                        // After wrapping, this scrolls so the last row sits at the bottom of the
                        // window: with 15 items the last row is 7, giving rowOffset 7 - 6 + 1 = 2.
                        if (CurrentRow >= MaxVisibleRows)
                            rowOffset = CurrentRow - MaxVisibleRows + 1;
                    }
                    else if (CurrentRow < rowOffset)
                        rowOffset -= 1;

                    SelectionChanged();
                }

                if (GlobalShare.InputState.MenuDown)
                {
                    // Stepping past the end wraps to the top row in the same column and resets the
                    // scroll; e.g. with 5 items, down from index 3 gives 5, which wraps to 1.
                    selectedIndex += 2;

                    if (selectedIndex >= inventoryItems.Count)
                    {
                        if (selectedIndex % 2 == 1 && inventoryItems.Count > 0)
                            selectedIndex = 1;
                        else
                            selectedIndex = 0;

                        rowOffset = 0;
                    }
                    else if (CurrentRow >= MaxVisibleRows + rowOffset)
                        rowOffset += 1;

                    SelectionChanged();
                }
            }


            // Selection is read outside the Count check, so an empty list reaches here with a null
            // item and plays the error sound.
            if (GlobalShare.InputState.MenuSelect)
            {
                var item = inventoryItems.Count > 0
                               ? inventoryItems[selectedIndex]
                               : null;

                if (item == null || item.IsConsumable == false)
                {
                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
                    return;
                }

                //remove
                if (item.Count > 1)
                    item.Count--;
                else
                    GlobalShare.LocalPlayer.RemoveItem(item.ID, 1);

                //use now
                item.Use(true);

                // The list is rebuilt after use, while itemRows still holds the last-row index
                // from before, which the scroll adjustment below compares against.
                Refresh();
                var wasAtEnd = (rowOffset + MaxVisibleRows >= itemRows);
                // Clamps to the new end; an emptied list gives -1.
                if (selectedIndex >= inventoryItems.Count)
                    selectedIndex = inventoryItems.Count - 1;

                int newRows = inventoryItems.Count > 2
                                  ? ((int)Math.Ceiling((float)inventoryItems.Count / 2) - 1)
                                  : 0;

                // Scrolls back one row when the window now starts past the last row, or when it
                // was showing the end and the row count changed. For example, 13 items with
                // rowOffset 1 dropping to 12 makes newRows 5, so rowOffset becomes 0.
                if (rowOffset > 0 && (newRows < rowOffset || (wasAtEnd && newRows != itemRows)))
                    rowOffset -= 1;


                SelectionChanged();

                //close menu for town portal
                if (item.ID == "scroll_town")
                    parent.ExitFromChild();
            }
        }

        /// <summary>
        /// Draws in fixed pixel coordinates: two 150-pixel columns at x 36 and 193, with rows 18
        /// pixels apart starting at y 40.
        /// </summary>
        public void DrawInventory(SpriteBatch sb, float opacity)
        {
            const int basex = 55;

            const int x1 = 36; //col 1
            const int w = 150;
            const int x2 = x1 + w + 7; //col 2
            const int y1 = 40; //row 1
            const int itemHH = 18;

            #region Stats
            var x = basex + 2;
            var y = 15;
            var rightMargin = 130;

            sb.DrawString(GlobalShare.Font_Regular, Database.GetString("stat_hp"), new Vector2(x, y), ColorPalette.UILightBlueText * opacity, ColorPalette.TextShadowColor * opacity);

            // The returned value is used as the left edge of the max value, so the current value
            // and " / " are measured and drawn ending there, reading as current / max.
            int hpLeft = DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Regular, GlobalShare.LocalPlayer.HPMax.ToStringBuilder(), new Vector2(rightMargin, y), Color.White * opacity, ColorPalette.TextShadowColor * opacity);

            // The shared Utility.Stringbuilder is cleared before reuse so earlier text does not
            // carry over.
            Utility.ClearStringbuilder();
            Extentions.AppendWithoutGarbage(Utility.Stringbuilder, GlobalShare.LocalPlayer.HPCurrent);
            Utility.Stringbuilder.Append(" / ");
            sb.DrawString(GlobalShare.Font_Regular, Utility.Stringbuilder, new Vector2(hpLeft - GlobalShare.Font_Regular.MeasureString(Utility.Stringbuilder).X, y), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            y += 9;

            sb.DrawString(GlobalShare.Font_Regular, Database.GetString("stat_mp"), new Vector2(x, y), ColorPalette.UILightBlueText * opacity, ColorPalette.TextShadowColor * opacity);

            int mpLeft = DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Regular, Extensions.ToStringBuilder(GlobalShare.LocalPlayer.MPMax),
                new Vector2(rightMargin, y), Color.White * opacity, ColorPalette.TextShadowColor * opacity);

            Utility.ClearStringbuilder();
            Extentions.AppendWithoutGarbage(Utility.Stringbuilder, GlobalShare.LocalPlayer.MPCurrent);
            Utility.Stringbuilder.Append(" / ");
            sb.DrawString(GlobalShare.Font_Regular, Utility.Stringbuilder, new Vector2(mpLeft - GlobalShare.Font_Regular.MeasureString(Utility.Stringbuilder).X, y), Color.White * opacity, ColorPalette.TextShadowColor * opacity);
            y += 9;
            #endregion

            #region Inventory
            var x1o = x1;
            var x2o = x2; //col 2

            var x1ot = x1o;
            var x2ot = x2o;

            const int y1o = y1;
            var y1ot = y1o;
            var y2ot = y1o;
            const int yStep = itemHH;
            int vertRows = 0;

            int startItemIdx = rowOffset * 2;

            //Item Frame
            Utility.DrawPixelRectangle(GlobalShare.WhitePixel, sb,
                                       new Rectangle(x1o - 4, y1ot - 3, (w * 2) + 20, 112), ColorPalette.UIBlueOutlines, true);
            sb.Draw(
                GlobalShare.WhitePixel,
                new Rectangle(
                    x1o + w + 3,
                    y2ot - 2,
                    1, 110),
                    ColorPalette.UIBlueOutlines);

            for (var i = startItemIdx; i < inventoryItems.Count; ++i)
            {
                // Each new even index after the first starts a new row, and the loop stops once
                // six rows are drawn.
                if (i != startItemIdx && i%2 == 0)
                {
                    y1ot += yStep;
                    vertRows += 1;
                }

                if (vertRows >= MaxVisibleRows)
                    break;

                var xPos = (i%2 == 0) ? x1ot : x2ot;
                var selected = i == selectedIndex;

                

                if (selected)
                {

                    // The selection border pulses between UIRed and UIRed2 with |sin(5t)|,
                    // repeating about every 0.63 seconds, over a solid UIRed fill.
                    var sinValue = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5));
                    var alphaColor = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, sinValue);

                    const int h = 17;
                    int yPos = y1ot - 1;
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(xPos - 1, yPos, w + 2, h), ColorPalette.UIRed);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(xPos - 2, yPos+1, 1, h-1), alphaColor); //left
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(xPos - 1, yPos, w + 3, 1), alphaColor); //top
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(xPos + w + 1, yPos + 1, 1, h-1), alphaColor); //right
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(xPos - 1, yPos + h, w + 3, 1), alphaColor); //bottom
                }


                inventoryItems[i].DrawIcon(sb, new Vector2((xPos), y1ot), Color.White, true, true);
                sb.DrawString(GlobalShare.Font_Regular, inventoryItems[i].Name, new Vector2(xPos + 20, y1ot + 1), Color.White);
                DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Regular, inventoryItems[i].Count.ToStringBuilder(), new Vector2(xPos + 147, y1ot + 1), Color.White);
            }

            //Item Scroll
            const int scrollTrackH = 108;
            // Total row count, one more than the last-row index used in Update; an empty list
            // counts as one row, so the divisions below never divide by zero.
            var numVertRows = inventoryItems.Count > 2
                                  ? ((int)Math.Ceiling((float)inventoryItems.Count / 2) - 1)
                                  : 0;
            numVertRows += 1;

            // Bar length is the visible share of the 108-pixel track, clamped to 4..108; 15 items
            // make 8 rows, so 108 * 6 / 8 = 81.
            var scrollBarHeight = (int)Math.Floor(scrollTrackH * (MaxVisibleRows / (float)numVertRows));
            if (scrollBarHeight > scrollTrackH)
                scrollBarHeight = scrollTrackH;
            else if (scrollBarHeight < 4)
                scrollBarHeight = 4;

            //Bar
            var scrollY = (y1o - 1) + (int)(scrollTrackH * ((float)rowOffset / numVertRows));
            // The bar's top follows rowOffset as a share of all rows but is capped so the bar ends
            // within the track; for rowOffset 2 of 8 rows it is 39 + 27 = 66, under the cap 150 -
            // 81 = 69.
            var maxScrollY = (y1o + 2) + scrollTrackH - scrollBarHeight;
            if (scrollY > maxScrollY)
                scrollY = maxScrollY;
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(x2ot + w + 3, scrollY, 4, scrollBarHeight), ColorPalette.UILightBlueText);
            #endregion

            // SelectedItem is null here when the list is empty.
            PlayerMenuScreen.DrawEQDescriptionBarNew(sb, (basex + 50), 152, 189, 36, SelectedItem, opacity, false);

        }

        public override void Draw(SpriteBatch sb, float opacity)
        {
            DrawInventory(sb, opacity);
        }
    }
}
