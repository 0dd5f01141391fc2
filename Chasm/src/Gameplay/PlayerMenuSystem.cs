/*
 * Runs the in-game pause menu, which has four screens: a stats page with a four-option list, an
 * equipment page for swapping the item in each slot, an inventory page for using and dropping
 * items, and a dungeon map that can be panned. Each call to Update reads the shared input state
 * and changes the cursors, scroll offsets, drop-count picker and map pan held in private fields.
 * Draw then renders whichever screen CurrentMenu selects, using those same fields. While inactive,
 * Update only watches for the character-menu and map buttons and calls Init, which covers the
 * world and resets navigation; Quit releases the cover. The equipment list that Update edits is
 * assigned inside DrawEquipment, so Update relies on Draw having run for the current slot. Item
 * lists show two entries per row, so an index's row is index / 2 and its column is index % 2.
 */
#define TRACE

using Chasm.Framework;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Text;

namespace Chasm.Gameplay
{
    #region Enums

    /// <summary>
    /// Enumerates the player menu states.
    /// </summary>
    public enum MenuType : byte
    {
        Stats,
        Inventory,
        Equipment,
        Map
    }

    #endregion

    /// <summary>
    /// All menu state lives in instance fields shared by Update and the draw methods. Draw returns
    /// at once when Active is false, and Update then only listens for the buttons that open the
    /// menu.
    /// </summary>
    public class PlayerMenuSystem
    {
        #region Members

        /// <summary>
        /// Set by Init, by Select on the stats list, and by Cancel returning to Stats. Both Update
        /// and Draw branch on it to decide which screen handles input and which one is drawn.
        /// </summary>
        public MenuType CurrentMenu;
        /// <summary>
        /// True from Init until Quit. It switches Update between its menu-input branch and its
        /// open-the-menu branch.
        /// </summary>
        public bool     Active;

        /// <summary>
        /// The order here must match the switch in Update's Select handling: index 0 opens
        /// Equipment, 1 opens Inventory, 2 opens Map and 3 raises the quit confirmation. The texts
        /// are looked up once, when the object is constructed.
        /// </summary>
        List<string>    MenuOptions = new List<string>() { Database.GetString("StatScreen_EQUIP"), Database.GetString("StatScreen_Inventory"), Database.GetString("StatScreen_Map"), Database.GetString("StatScreen_QuitGame") };

        /// <summary>
        /// Reused on every draw: DrawCarryWeight clears and refills it, then passes it straight to
        /// MeasureString and DrawString instead of building a new string each frame.
        /// </summary>
        StringBuilder   carryWeightBuilder = new StringBuilder();

        /// <summary>
        /// Loaded in the constructor. DrawEquipment reads three 8x8 cells from it, at x 0, 8 and
        /// 16: white for an unchanged stat, green for a gain, red for a loss.
        /// </summary>
        Texture2D       textureStatArrows;

        int             totalScreens;

        /// <summary>
        /// While true, Up and Down on the stats list are ignored, Select calls QuitToMenu, and
        /// Cancel clears the flag. DrawStats draws the confirmation box over the stats page.
        /// </summary>
        bool            showQuitConfirm;

        /// <summary>
        /// Cursor into MenuOptions. Update wraps it at both ends, so it stays between 0 and
        /// MenuOptions.Count - 1.
        /// </summary>
        int             statsMenuIndex;

        /// <summary>
        /// eqIndex walks the six equipment slots 0-5 in the order left hand, right hand, head,
        /// body, accessory 1, accessory 2. itemIndex points into the current item list; an even
        /// value is the left column and an odd value the right column.
        /// </summary>
        int             eqIndex = 0, itemIndex = 0;

        /// <summary>
        /// Number of visible list rows. It is set only when a screen is picked from the stats list:
        /// 4 for Equipment, 8 for Inventory. Inventory scrolling and the inventory scrollbar read
        /// it, while the equipment screen uses its own fixed four rows.
        /// </summary>
        int             rowsPerScreen;

        /// <summary>
        /// Equipment screen only. False means the cursor is choosing a slot; true means it is
        /// choosing a replacement from that slot's item list.
        /// </summary>
        bool              inventoryChangeItem = false;
        /// <summary>
        /// First visible list row. The entries on screen run from inventoryLineOffset * 2 up to
        /// that plus twice the visible row count, minus one.
        /// </summary>
        int               inventoryLineOffset = 0;
        /// <summary>
        /// Assigned only in DrawEquipment, from eqIndex. Update's Equipment branches index into it,
        /// so Draw must have run for the current slot before those branches do anything useful.
        /// </summary>
        List<Item>        inventorySelectedCategory;

        /// <summary>
        /// Quantity picker for dropping. While true, Up and Down change dropCount instead of moving
        /// the cursor, Select performs the drop, and Cancel closes the picker.
        /// </summary>
        bool              showDropMenu = false;
        /// <summary>
        /// Kept between 1 and the Count of the highlighted entry. It starts at the full stack when
        /// the picker opens.
        /// </summary>
        int               dropCount;

        /// <summary>
        /// Pixel pan added to every rectangle DrawMap draws. Right raises mapXOffset, shifting the
        /// map right; Down raises mapYOffset, shifting it down. Init resets both to zero.
        /// </summary>
        int                     mapXOffset;
        int                     mapYOffset;

        #endregion

        #region Initialization

        /// <summary>
        /// Loads through GlobalShare.SharedContent, so that content manager must be ready before
        /// this object is constructed.
        /// </summary>
        public PlayerMenuSystem()
        {
            textureStatArrows = GlobalShare.SharedContent.Load<Texture2D>("Textures\\UI\\statarrows");
            totalScreens = Discord.Utility.GetNames(typeof(MenuType)).Length;
        }

        #endregion

        #region Updating

        /// <summary>
        /// Each input is tested in its own if block, in the fixed order Down, Up, Left, Right,
        /// Select, Drop, menu button, Cancel, Map button. Several can therefore act in one call,
        /// and a change made by an earlier block, such as Select switching CurrentMenu, is seen by
        /// the blocks after it.
        /// </summary>
        public void Update(float elapsedTime)
        {

            if (Active)
            {

                #region Input (Active)

                if (GlobalShare.InputState.MenuDown)
                {
                    // The list cannot be moved while the quit confirmation is showing.
                    if (CurrentMenu == MenuType.Stats && !showQuitConfirm)
                    {
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                        statsMenuIndex++;
                        // Wraps past the last option: with four options, index 3 becomes 4 and
                        // then 0.
                        if (statsMenuIndex >= MenuOptions.Count)
                            statsMenuIndex = 0;
                    }
                    else if (CurrentMenu == MenuType.Equipment)
                    {
                        // In slot mode the cursor steps through the six slots. itemIndex goes back
                        // to 0 so that entering the next slot's list starts at its first item.
                        if (!inventoryChangeItem)
                        {
                            eqIndex++;
                            // 5 wraps to 0, giving the six slots that Select's switch and
                            // DrawEquipment's rows use.
                            if (eqIndex > 5) eqIndex = 0;
                            itemIndex = 0;

                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                        }
                        else if (showDropMenu)
                        {
                            // Down lowers the count but never below 1, which is where DrawDropMenu
                            // greys out the lower arrow.
                            if (dropCount > 1)
                            {
                                dropCount--;
                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                            }
                        }
                        else
                        {
                            // Moves down one row by adding 2, but only if an entry exists there.
                            // For example, with 5 items and itemIndex 3 the target is 5, which is
                            // not below 5, so the cursor stays put.
                            int newIndex = itemIndex + 2;
                            if (newIndex < inventorySelectedCategory.Count)
                            {
                                itemIndex += 2;

                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                            }

                            // The equipment list shows four rows, so the last visible row is
                            // offset + 3. When the cursor's row passes it the view scrolls one
                            // row; for example, offset 0 and itemIndex 8 gives row 4 > 3, so the
                            // offset becomes 1.
                            int maxLineOffset = inventoryLineOffset + (3);
                            int itemIndexLine = itemIndex / 2;

                            if (itemIndexLine > maxLineOffset)
                                inventoryLineOffset++;
                        }
                    }
                    else if (CurrentMenu == MenuType.Inventory)
                    {
                        if (showDropMenu)
                        {
                            if (dropCount > 1)
                            {
                                dropCount--;
                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                            }
                        }
                        else
                        {
                            int newIndex = itemIndex + 2;
                            // The same row step, bounded by the player's ItemsInventory instead of
                            // the slot list.
                            if (newIndex < GlobalShare.LocalPlayer.ItemsInventory.Count)
                            {
                                itemIndex += 2;

                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                            }

                            // Same scroll rule using rowsPerScreen. With 8 rows at offset 0,
                            // itemIndex 16 is row 8 > 7, so the offset becomes 1.
                            int maxLineOffset = inventoryLineOffset + (rowsPerScreen - 1);
                            int itemIndexLine = itemIndex / 2;

                            if (itemIndexLine > maxLineOffset)
                                inventoryLineOffset++;
                        }
                    }
                    else if (CurrentMenu == MenuType.Map)
                    {
                        // Moves every drawn room down one pixel per press. No limit is applied to
                        // the pan.
                        mapYOffset += 1;
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                    }
                }

                if (GlobalShare.InputState.MenuUp)
                {
                    if (CurrentMenu == MenuType.Stats && !showQuitConfirm)
                    {
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                        // Wraps below the first option: from 0 it goes to -1 and then to
                        // MenuOptions.Count - 1.
                        statsMenuIndex--;
                        if (statsMenuIndex < 0)
                            statsMenuIndex = MenuOptions.Count - 1;
                    }
                    else if (CurrentMenu == MenuType.Equipment)
                    {
                        if (!inventoryChangeItem)
                        {
                            eqIndex--;
                            // 0 wraps to the last slot, 5.
                            if (eqIndex < 0) eqIndex = 5;
                            itemIndex = 0;

                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                        }
                        else if (showDropMenu)
                        {
                            // Up raises the count, capped at the stack size of the highlighted
                            // entry. DrawDropMenu lights the upper arrow under the same dropCount
                            // < Count test.
                            if (dropCount < inventorySelectedCategory[itemIndex].Count)
                            {
                                dropCount++;
                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                            }
                        }
                        else
                        {
                            // Moves up one row if that index is not negative. For example,
                            // itemIndex 1 would become -1, so the cursor stays in the top row.
                            int newIndex = itemIndex - 2;
                            if (newIndex > -1)
                            {
                                itemIndex -= 2;

                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                            }

                            int itemIndexLine = itemIndex / 2;

                            // Scrolls up once the cursor's row is above the first visible row. A
                            // single step is enough because the cursor moves at most one row per
                            // press.
                            if (itemIndexLine < inventoryLineOffset)
                                inventoryLineOffset--;
                        }
                    }
                    else if (CurrentMenu == MenuType.Inventory)
                    {
                        if (showDropMenu)
                        {
                            if (dropCount < GlobalShare.LocalPlayer.ItemsInventory[itemIndex].Count)
                            {
                                dropCount++;
                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                            }
                        }
                        else
                        {
                            int newIndex = itemIndex - 2;
                            if (newIndex > -1)
                            {
                                itemIndex -= 2;

                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                            }

                            int itemIndexLine = itemIndex / 2;

                            if (itemIndexLine < inventoryLineOffset)
                                inventoryLineOffset--;
                        }
                    }
                    else if (CurrentMenu == MenuType.Map)
                    {
                        // Moves every drawn room up one pixel per press.
                        mapYOffset -= 1;
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                    }
                }

                if (GlobalShare.InputState.MenuLeft)
                {
                    if (CurrentMenu == MenuType.Map)
                    {
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                        mapXOffset -= 1;
                    }
                    else if (CurrentMenu == MenuType.Equipment)
                    {
                        // Left and Right only move between the two columns of the current row and
                        // never wrap to another row. Left acts only from an odd (right-column)
                        // index.
                        if (!showDropMenu && inventoryChangeItem)
                        {
                            int index = itemIndex % 2;
                            if (index == 1)
                            {
                                itemIndex--;
                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                            }
                        }
                    }
                    else if (CurrentMenu == MenuType.Inventory && !showDropMenu)
                    {
                        int index = itemIndex % 2;
                        if (index == 1)
                        {
                            itemIndex--;
                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                        }
                    }
                   
                }

                if (GlobalShare.InputState.MenuRight)
                {
                    if (CurrentMenu == MenuType.Map)
                    {
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                        mapXOffset += 1;
                    }
                    else if (CurrentMenu == MenuType.Equipment)
                    {
                        if (!showDropMenu && inventoryChangeItem)
                        {
                            int index = itemIndex % 2;
                            // Right acts only from an even index, and only if its right-hand
                            // partner exists. With 3 items, index 2 has no partner at 3, so
                            // nothing moves.
                            if (index == 0)
                            {
                                int maxIndex = itemIndex + 1;
                                if (maxIndex < inventorySelectedCategory.Count)
                                {
                                    itemIndex++;
                                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                                }
                            }
                        }
                    }
                    else if (CurrentMenu == MenuType.Inventory && !showDropMenu)
                    {
                        int index = itemIndex % 2;
                        if (index == 0)
                        {
                            int maxIndex = itemIndex + 1;
                            // Same column step, bounded by ItemsInventory.
                            if (maxIndex < GlobalShare.LocalPlayer.ItemsInventory.Count)
                            {
                                itemIndex++;
                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                            }
                        }
                    }
                }

                if (GlobalShare.InputState.MenuSelect)
                {
                    if (CurrentMenu == MenuType.Stats)
                    {

                        // The accept sound plays before branching, so it plays for both the quit
                        // confirmation and ordinary option picks.
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Accept);

                        if (showQuitConfirm)
                        {
                            GlobalShare.Game.QuitToMenu();
                        }
                        else
                        {
                            // List navigation is reset before switching, so the new screen opens
                            // at its first slot, first item and top row.
                            eqIndex = 0;
                            itemIndex = 0;
                            inventoryChangeItem = false;
                            inventoryLineOffset = 0;

                            switch (statsMenuIndex)
                            {
                                // rowsPerScreen is set only here, so the scroll limits depend on
                                // entering through this list. Choosing Map leaves rowsPerScreen
                                // unchanged, and option 3 only raises the confirmation while
                                // CurrentMenu stays Stats.
                                case 0: CurrentMenu = MenuType.Equipment; rowsPerScreen = 4; break;
                                case 1: CurrentMenu = MenuType.Inventory; rowsPerScreen = 8; break;
                                case 2: CurrentMenu = MenuType.Map; break;
                                case 3: showQuitConfirm = true; break;
                            }
                        }
                    }
                    else if (CurrentMenu == MenuType.Equipment)
                    {
                        if (!inventoryChangeItem)
                        {
                            // Item mode is entered only when the slot's list has at least one
                            // entry, so its code does not start on an empty list.
                            if (inventorySelectedCategory.Count > 0)
                            {
                                inventoryChangeItem = true;
                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Accept);
                            }
                        } else {

                            if (showDropMenu)
                            {
                                // Drop item
                                bool deleted = GlobalShare.LocalPlayer.DropItem(ref inventorySelectedCategory, itemIndex, dropCount);
                                // DropItem takes the list by ref along with the index and amount.
                                // Afterwards, if the removed entry was the last one, the cursor
                                // steps back, and it is floored at 0 for an empty list. For
                                // example, with 3 items and itemIndex 2, dropping the whole stack
                                // leaves 2 items and itemIndex 1.
                                if (itemIndex >= inventorySelectedCategory.Count) { itemIndex--;  }
                                if (itemIndex < 0) { itemIndex = 0; }
                                showDropMenu = false;
                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Accept);
                            }
                            else
                            {
                                // Equip item and drop equipped item
                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Accept);
                                // Equipping always returns to slot mode.
                                inventoryChangeItem = false;
                                Item tempItem = inventorySelectedCategory[itemIndex];
                                bool stackedItem = false;

                                // The slot is emptied before the new item is assigned. The cast
                                // maps eqIndex onto PlayerEQSpot by its numeric value.
                                GlobalShare.LocalPlayer.UnequipItem((PlayerEQSpot)eqIndex);
                                // A stack of anything other than potions or food is split: only
                                // the item returned by Split(1) goes into the slot, and the stack
                                // stays in the list. That is why stackedItem skips the removal
                                // below. Potion and food stacks are equipped whole.
                                if (tempItem.Type != ItemType.Potion && tempItem.Type != ItemType.Food && tempItem.Count > 1)
                                {
                                    stackedItem = true;
                                    tempItem = tempItem.Split(1);
                                }

                                // Case order matches the slot order of eqIndex and the rows drawn
                                // by DrawEquipment.
                                switch (eqIndex)
                                {
                                    case 0: GlobalShare.LocalPlayer.EQLHand = tempItem; break;
                                    case 1: GlobalShare.LocalPlayer.EQRHand = tempItem; break;
                                    case 2: GlobalShare.LocalPlayer.EQHead = tempItem; break;
                                    case 3: GlobalShare.LocalPlayer.EQBody = tempItem; break;
                                    case 4: GlobalShare.LocalPlayer.EQAcc1 = tempItem; break;
                                    case 5: GlobalShare.LocalPlayer.EQAcc2 = tempItem; break;
                                }
                                // Removes the equipped item from its list unless it came from a
                                // split or the entry now at itemIndex is an empty placeholder, so
                                // placeholder entries are never removed here.
                                if (!stackedItem && !inventorySelectedCategory[itemIndex].IsEmptyPlaceholder)
                                    inventorySelectedCategory.Remove(tempItem);

                                // The list view returns to the top after a change.
                                inventoryLineOffset = 0;
                                itemIndex = 0;
                            }
                        }
                    }
                    else if (CurrentMenu == MenuType.Inventory)
                    {
                        if (showDropMenu)
                        {
                            // Drop item
                            bool deleted = GlobalShare.LocalPlayer.DropItem(ref GlobalShare.LocalPlayer.ItemsInventory, itemIndex, dropCount);
                            // Same cursor clamp as the equipment drop, applied to the player's
                            // ItemsInventory.
                            if (itemIndex >= GlobalShare.LocalPlayer.ItemsInventory.Count) { itemIndex--; }
                            if (itemIndex < 0) { itemIndex = 0; }
                            showDropMenu = false;
                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Accept);
                        }
                        else
                        {
                            if (GlobalShare.LocalPlayer.ItemsInventory.Count > 0)
                            {
                                // Only consumables respond to Select on the inventory screen;
                                // Select on any other item does nothing.
                                if (GlobalShare.LocalPlayer.ItemsInventory[itemIndex].IsConsumable)
                                {
                                    Item item = GlobalShare.LocalPlayer.ItemsInventory[itemIndex];
                                    // One unit is taken before Use runs: a stack shrinks by one,
                                    // while a single item is removed through RemoveItem. Use is
                                    // still called on the same item object afterwards.
                                    if (item.Count > 1) item.Count--;
                                    else GlobalShare.LocalPlayer.RemoveItem(item);
                                    item.Use();

                                    // If the removal shortened the list past the cursor, the
                                    // cursor steps back by one.
                                    if (itemIndex > GlobalShare.LocalPlayer.ItemsInventory.Count - 1) itemIndex--;

                                    // Keeps the view from starting past the last full screen. For
                                    // example, 17 items need ceil(8.5) = 9 rows; minus 8 visible
                                    // rows gives a maximum offset of 1. With fewer rows than the
                                    // screen holds, the maximum is negative and the next check
                                    // pins the offset to 0.
                                    int maxOffset = (int)Math.Ceiling(GlobalShare.LocalPlayer.ItemsInventory.Count / 2f) - rowsPerScreen;
                                    if (inventoryLineOffset > maxOffset)
                                        inventoryLineOffset = maxOffset;
                                    if (inventoryLineOffset < 0)
                                        inventoryLineOffset = 0;
                                }
                            }
                        }
                    }
                }

                // Fires on a new keyboard press or on a gamepad Y edge (Pressed this frame,
                // Released last frame), so holding the button acts only once.
                if (GlobalShare.InputState.IsNewKeyPress(InputAction.DropItem) ||
                    (GlobalShare.InputState.CurrentGamePadState.Buttons.Y == ButtonState.Pressed && GlobalShare.InputState.LastGamePadState.Buttons.Y == ButtonState.Released))
                {
                    if (CurrentMenu == MenuType.Equipment)
                    {
                        // Empty placeholders cannot be dropped. Opening the picker preselects the
                        // whole stack.
                        if (!showDropMenu && !inventorySelectedCategory[itemIndex].IsEmptyPlaceholder)
                        {
                            dropCount = inventorySelectedCategory[itemIndex].Count;
                            showDropMenu = true;
                        }
                    }
                    else if (CurrentMenu == MenuType.Inventory)
                    {
                        // Needs a non-empty inventory and an item not marked undroppable; these
                        // are the same conditions under which DrawInventory shows the Drop prompt.
                        if (!showDropMenu && GlobalShare.LocalPlayer.ItemsInventory.Count > 0 && !GlobalShare.LocalPlayer.ItemsInventory[itemIndex].IsUndroppable)
                        {
                            dropCount = GlobalShare.LocalPlayer.ItemsInventory[itemIndex].Count;
                            showDropMenu = true;
                        }
                    }
                }

                // The character-menu button closes the menu from any screen unless the picker is
                // open. It uses the same Start edge test as the inactive branch, but the if/else
                // on Active keeps one press from both opening and closing the menu in one call.
                if (!showDropMenu && 
                    (
                        GlobalShare.InputState.IsNewKeyPress(InputAction.CharacterMenu) ||
                        (GlobalShare.InputState.CurrentGamePadState.Buttons.Start == ButtonState.Pressed && GlobalShare.InputState.LastGamePadState.Buttons.Start == ButtonState.Released)
                    ))
                    Quit();

                if (GlobalShare.InputState.MenuCancel)
                {
                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Cancel);
                    // On Stats and Map, Cancel first dismisses the quit confirmation; otherwise it
                    // sets the player's right-hand input flag and closes the menu, and Quit then
                    // sets the left-hand flag.
                    if (CurrentMenu == MenuType.Stats || CurrentMenu == MenuType.Map)
                    {
                        if (showQuitConfirm)
                        {
                            showQuitConfirm = false;
                        }
                        else
                        {
                            GlobalShare.LocalPlayer.Input.IsUsingRightHand = true;
                            Quit();
                        }
                    }
                    else if (CurrentMenu == MenuType.Equipment && inventoryChangeItem)
                    {
                        // In equipment item mode, Cancel backs out one level at a time: first the
                        // picker, then item mode, with the list cursor and scroll reset.
                        if (showDropMenu)
                            showDropMenu = false;
                        else
                        {
                            itemIndex = 0;
                            inventoryLineOffset = 0;
                            inventoryChangeItem = false;
                        }
                    }
                    else if (CurrentMenu == MenuType.Inventory && showDropMenu)
                    {
                        showDropMenu = false;
                    }
                    else
                    {
                        // Every other case, such as equipment slot mode or the inventory without
                        // the picker, returns to Stats. statsMenuIndex is kept, so the cursor
                        // stays on the option that was chosen.
                        CurrentMenu = MenuType.Stats;
                    }
                }

                if (CurrentMenu == MenuType.Map)
                {
                    // On the map screen the map button closes the menu, so together with the
                    // inactive branch it works as a toggle.
                    if (GlobalShare.InputState.IsNewKeyPress(InputAction.Map) ||
                                (GlobalShare.InputState.CurrentGamePadState.Buttons.Back == ButtonState.Pressed && GlobalShare.InputState.LastGamePadState.Buttons.Back == ButtonState.Released))
                    {
                        Quit();
                    }
                }

                #endregion
            }
            else
            {

                #region Input (Not Active)

                // The menu opens only when nothing else covers the world, input is not being
                // ignored and the player has HP left. This condition is checked once, so if both
                // buttons are newly pressed in the same frame, Init(MenuType.Map) runs second and
                // wins.
                if (!World.IsScreenCovered && !GlobalShare.IgnoreInput && GlobalShare.LocalPlayer.HPCurrent > 0)
                {
                    if (GlobalShare.InputState.IsNewKeyPress(InputAction.CharacterMenu) ||
                                (GlobalShare.InputState.CurrentGamePadState.Buttons.Start == ButtonState.Pressed && GlobalShare.InputState.LastGamePadState.Buttons.Start == ButtonState.Released))
                    {
                        Init(MenuType.Stats);
                    }

                    if (GlobalShare.InputState.IsNewKeyPress(InputAction.Map) ||
                                (GlobalShare.InputState.CurrentGamePadState.Buttons.Back == ButtonState.Pressed && GlobalShare.InputState.LastGamePadState.Buttons.Back == ButtonState.Released))
                    {
                        Init(MenuType.Map);
                    }
                }

                #endregion

            }

        }

        #endregion

        #region Show / Hide / Quit

        /// <summary>
        /// Opens the menu on the given screen. It sets the shared World.IsScreenCovered flag that
        /// the inactive branch checks, and resets the stats cursor, slot and item cursors, item
        /// mode, quit confirmation and map pan. inventoryLineOffset, showDropMenu and rowsPerScreen
        /// keep their earlier values.
        /// </summary>
        public void Init(MenuType type)
        {
            World.IsScreenCovered = true;
            CurrentMenu = type;
            Active = true;

            // Reset all the menu navigation stuff
            showQuitConfirm = false;
            statsMenuIndex = 0;
            inventoryChangeItem = false;
            eqIndex = 0;
            itemIndex = 0;

            mapXOffset = 0;
            mapYOffset = 0;

            // The sound is loaded through the shared content manager on each opening and played at
            // volume 0.5, pitch 0.1 and centred pan.
            GlobalShare.SharedContent.Load<SoundEffect>("Audio/PAUSE1").Play(0.5f, 0.1f, 0.0f);
        }

        /// <summary>
        /// Closes the menu without touching the cursor fields, which the next Init resets. It sets
        /// the player's left-hand input flag and releases the world cover.
        /// </summary>
        public void Quit()
        {
            GlobalShare.LocalPlayer.Input.IsUsingLeftHand = true;

            World.IsScreenCovered = false;
            Active = false;
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Draws nothing while inactive. Otherwise it dims the whole native-resolution screen with
        /// 90% black, draws a boxed, centred title for Inventory and Map only, and then calls the
        /// current screen's draw method.
        /// </summary>
        public void Draw(SpriteBatch sb)
        {
            if (!Active) return;

            sb.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), ColorPalette.UIBlack * 0.9f);

            string menuLabel = string.Empty;
            switch (CurrentMenu)
            {
                case MenuType.Inventory:
                    menuLabel = Database.GetString("StatScreen_Inventory");
                    break;
                case MenuType.Map:
                    // Floor 0 shows the surface name; any other floor shows the floor word
                    // followed by its number.
                    menuLabel = World.Floor == 0 ? Database.GetString("Gen_Surface") : Database.GetString("Gen_Floor") + " " + World.Floor;
                    break;
                case MenuType.Stats:
                    menuLabel = Database.GetString("StatScreen_PAUSED");
                    break;
            }

            if (CurrentMenu != MenuType.Stats && CurrentMenu != MenuType.Equipment)
            {
                Vector2 labelSize = GlobalShare.Font_Kroeger0665.MeasureString(menuLabel) * 1f;
                // Centres the title: half the screen width minus half the measured text width. For
                // example, a 60-pixel title on a 320-pixel-wide screen starts at x 130.
                float labelOffset = GlobalShare.NativeResolution.X / 2 - (labelSize.X / 2);

                sb.DrawString(GlobalShare.Font_Kroeger0665, menuLabel, new Vector2(labelOffset, 12), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
                // Four 1-pixel lines frame the title. The verticals sit 3 pixels left of the text
                // and 1 pixel past its end, covering y 12 to 21; the horizontals at y 11 and 22
                // stop one pixel short of them, leaving the corners open.
                sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)labelOffset - 3, 12, 1, 10), ColorPalette.UIBlueOutlines);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)labelOffset - 2, 11, (int)labelSize.X + 3, 1), ColorPalette.UIBlueOutlines);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)labelOffset + (int)labelSize.X + 1, 12, 1, 10), ColorPalette.UIBlueOutlines);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)labelOffset - 2, 22, (int)labelSize.X + 3, 1), ColorPalette.UIBlueOutlines);
            }

            // Draw / update the current screen
            switch (CurrentMenu)
            {
                case MenuType.Stats: DrawStats(sb); break;
                case MenuType.Inventory: DrawInventory(sb); break;
                case MenuType.Equipment: DrawEquipment(sb); break;
                case MenuType.Map: DrawMap(sb); break;
            }
        }

        /// <summary>
        /// The left column holds level, XP, status, HP, MP, floor, play time and gold at basex and
        /// basex3. The right column holds attributes at basex2 and basex4, with the option box in
        /// between. Carry weight and prompts follow, and the quit confirmation is drawn last so it
        /// covers everything else.
        /// </summary>
        public void DrawStats(SpriteBatch sb)
        {
            int basex = 33, basex2 = 220, basey = 8;
            int basex3 = basex + 40, basex4 = basex2 + 45;

            //Draw name
            sb.DrawString(GlobalShare.Font_Ceriph0765, "Tyrion", new Vector2(basex - 6, basey + 3), Color.White, 0, Vector2.Zero, 2, SpriteEffects.None, 1);

            // The XP span of the current level and the progress into it both come from
            // GetXpForLevel thresholds. For example, with thresholds of 100 for this level and 250
            // for the next, and 180 XP, the span is 150, progress is 80, and NEXT shows 70.
            float xpForNextLevel = (float)(PlayerStats.GetXpForLevel(GlobalShare.LocalPlayer.Stats.Level + 1) - PlayerStats.GetXpForLevel(GlobalShare.LocalPlayer.Stats.Level));
            float xpIntoLevel = (int)GlobalShare.LocalPlayer.Stats.XP - PlayerStats.GetXpForLevel(GlobalShare.LocalPlayer.Stats.Level);
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("StatScreen_LEVEL"), new Vector2(basex, basey + 30), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.Stats.Level.ToString(), new Vector2(basex3, basey + 30), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_EXP"), new Vector2(basex + 10, basey + 40), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.Stats.XP.ToString(), new Vector2(basex3, basey + 40), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            sb.DrawString(GlobalShare.DebugFont, Database.GetString("StatScreen_NEXT"), new Vector2(basex + 4, basey + 50), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, (xpForNextLevel - xpIntoLevel).ToString(), new Vector2(basex3, basey + 50), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);


            sb.DrawString(GlobalShare.DebugFont, Database.GetString("StatScreen_STATUS"), new Vector2(basex - 8, basey + 65), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.Status.ToString(), new Vector2(basex3, basey + 65), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_HP"), new Vector2(basex + 16, basey + 75), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.HPCurrent + "/" + GlobalShare.LocalPlayer.HPMax, new Vector2(basex3, basey + 75), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_MP"), new Vector2(basex + 16, basey + 85), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.MPCurrent + "/" + GlobalShare.LocalPlayer.MPMax, new Vector2(basex3, basey + 85), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            sb.DrawString(GlobalShare.DebugFont, Database.GetString("StatScreen_FLOOR"), new Vector2(basex - 1, basey + 100), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, World.Floor.ToString(), new Vector2(basex3, basey + 100), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            // Top right shows the game's mode label, taken from the game's own MenuOptions list by
            // the numeric Mode, and below it the seed text.
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.Game.MenuOptions[(int)GlobalShare.Mode], new Vector2(235, 15), ColorPalette.UIPeach, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.SeedHex, new Vector2(235, 23), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            // Play time
            float seconds_elapsed = GlobalShare.PlayTime;
            // Splits play time into hours and minutes. For example, 3725 seconds gives 1 hour with
            // 125 left over, then 2 minutes, shown as "01:02"; seconds are not part of the output.
            long hours = (long)(seconds_elapsed / 3600);
            seconds_elapsed %= 3600;
            long minutes = (long)(seconds_elapsed / 60);
            seconds_elapsed %= 60;
            long seconds = (long)(seconds_elapsed);
            // ToString("00") pads each part to two digits; hours above 99 print in full.
            string time = hours.ToString("00") + ":" + minutes.ToString("00");

            sb.DrawString(GlobalShare.DebugFont, Database.GetString("StatScreen_TIME"), new Vector2(basex + 8, basey + 110), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, time, new Vector2(basex3, basey + 110), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            sb.DrawString(GlobalShare.DebugFont, Database.GetString("StatScreen_GOLD"), new Vector2(basex + 6, basey + 120), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.Gold.ToString(), new Vector2(basex3, basey + 120), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            // Menu options
            int basex5 = 125, basey2 = 55;
            int basex6 = 72, basey3 = 53;
            // Frame around the option list: 72 wide (basex6) and 53 tall (basex3), starting at
            // (125, 55), with open corners like the title box.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(basex5, (basey2 + 1), 1, basey3 - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(basex5 + 1, (int)(basey2), basex6 - 1, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(basex5 + basex6, (basey2 + 1), 1, basey3 - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(basex5 + 1, (basey2 + basey3), basex6 - 1, 1), ColorPalette.UIBlueOutlines);

            // Running y offset for each option row, 12 pixels per row.
            int offscreen = 0;
            for (int i = 0; i < MenuOptions.Count; i++)
            {
                if (statsMenuIndex == i)
                {
                    // Three overlapping red rectangles, each wider and shorter than the last, form
                    // a highlight bar with stepped corners behind the selected option.
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(basex5 + 6, basey2 + 4 + offscreen, 62, 11), ColorPalette.UIRed);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(basex5 + 5, basey2 + 5 + offscreen, 64, 9), ColorPalette.UIRed);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(basex5 + 4, basey2 + 7 + offscreen, 66, 5), ColorPalette.UIRed);
                }

                int MenuWidth = (int)GlobalShare.DebugFont.MeasureString(MenuOptions[i]).X;

                // Centres each option inside the 72-pixel box: 125 + 36 - width / 2 + 1. For
                // example, a 30-pixel label starts at x 147.
                sb.DrawString(GlobalShare.DebugFont, MenuOptions[i], new Vector2(basex5 - MenuWidth / 2 + basex6 / 2 + 1, basey2 + 3 + offscreen), Color.White);

                offscreen += 12;
            }

            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_STR"), new Vector2(basex2 + 15, basey + 40), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.STR.ToString(), new Vector2(basex4, basey + 40), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_INT"), new Vector2(basex2 + 19, basey + 50), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.INT.ToString(), new Vector2(basex4, basey + 50), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_CON"), new Vector2(basex2 + 15, basey + 60), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.CON.ToString(), new Vector2(basex4, basey + 60), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_LCK"), new Vector2(basex2 + 16, basey + 70), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.LCK.ToString(), new Vector2(basex4, basey + 70), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            // The ATT rows use DrawButton, so each label comes with the prompt for the matching
            // hand action, right-aligned at the given point.
            ButtonHelper.DrawButton(sb, new Vector2(basex2 + 33, basey + 92), InputAction.LeftHand, GlobalShare.DebugFont, ColorPalette.UIBlueText, Database.GetString("Stat_ATT"), ButtonHelper.ButtonAlignment.Right);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.ATT_Left.ToString(), new Vector2(basex4, basey + 90), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            ButtonHelper.DrawButton(sb, new Vector2(basex2 + 33, basey + 102), InputAction.RightHand, GlobalShare.DebugFont, ColorPalette.UIBlueText, Database.GetString("Stat_ATT"), ButtonHelper.ButtonAlignment.Right);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.ATT_Right.ToString(), new Vector2(basex4, basey + 100), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_DEF"), new Vector2(basex2 + 15, basey + 110), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.DEF.ToString(), new Vector2(basex4, basey + 110), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            DrawCarryWeight(sb);

            // DrawButton's return value is used as the drawn width. Back starts at 24, so offset +
            // 30 places Accept 6 pixels after Back ends.
            int offset = ButtonHelper.DrawButton(sb, new Vector2(24, 158), InputAction.Cancel, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Back"), ButtonHelper.ButtonAlignment.Left);
            ButtonHelper.DrawButton(sb, new Vector2(offset + 30, 158), InputAction.Accept, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Accept"), ButtonHelper.ButtonAlignment.Left);

            // A further 70% black layer dims the finished stats page under the confirmation box.
            if (showQuitConfirm)
            {
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), ColorPalette.UIBlack * 0.7f);

                Point framePos = new Point(86, 56);
                Point frameSize = new Point(150, 40);
                int buttonGap = 10;

                // Black fill plus four 1-pixel blue edges, each inset by a pixel so the corners
                // stay open.
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(framePos.X + 1, framePos.Y + 1, frameSize.X - 2, frameSize.Y - 1), Color.Black);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(framePos.X + 1, framePos.Y, frameSize.X - 2, 1), ColorPalette.UIBlueOutlines);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(framePos.X + 1, framePos.Y + frameSize.Y, frameSize.X - 2, 1), ColorPalette.UIBlueOutlines);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(framePos.X, framePos.Y + 1, 1, frameSize.Y - 1), ColorPalette.UIBlueOutlines);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(framePos.X + frameSize.X - 1, framePos.Y + 1, 1, frameSize.Y - 1), ColorPalette.UIBlueOutlines);

                sb.DrawString(GlobalShare.Font_Ceriph0765, Database.GetString("StatScreen_QuitToMainMenu"), new Vector2(framePos.X + 20, framePos.Y + 6), Color.White);

                // Buttons are laid left to right: each DrawButton width is added to the running x,
                // then the 10-pixel gap.
                int confirmOffset = framePos.X + 32;
                confirmOffset += ButtonHelper.DrawButton(sb, new Vector2(confirmOffset, framePos.Y + 26), InputAction.Cancel, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Back"), ButtonHelper.ButtonAlignment.Left);
                confirmOffset += buttonGap;
                confirmOffset += ButtonHelper.DrawButton(sb, new Vector2(confirmOffset, framePos.Y + 26), InputAction.Accept, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Accept"), ButtonHelper.ButtonAlignment.Left);
            }
        }

        /// <summary>
        /// Draws HP and MP, the two-column item list with its scrollbar, a description panel for
        /// the highlighted item, context prompts and the carry weight. The drop picker is drawn
        /// last, over everything, when open.
        /// </summary>
        public void DrawInventory(SpriteBatch sb)
        {
            int na = 26, da = 25, ea = 24, sa = 45;

            // Display stats on first category
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_HP"), new Vector2(da, ea), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.HPCurrent + "/" + GlobalShare.LocalPlayer.HPMax, new Vector2(sa, ea), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_MP"), new Vector2(da + 70, ea), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.MPCurrent + "/" + GlobalShare.LocalPlayer.MPMax, new Vector2(sa + 70, ea), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            // Draw item list frame
            Point frameSize = new Point(267, 100); // size of panel totals
            int xOffset = na, yOffset = 36;
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(xOffset - 2, yOffset + 1, 1, frameSize.Y - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(xOffset - 1, yOffset + 0, frameSize.X + 3, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(xOffset + frameSize.X + 2, yOffset + 1, 1, frameSize.Y - 1), ColorPalette.UIBlueOutlines);
            // A dimmer divider at xOffset + 120 separates the two columns; right-column text
            // starts at xOffset + 125.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(xOffset + 120, yOffset + 1, 1, frameSize.Y - 1), ColorPalette.UIBlueOutlines * 0.7f);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(xOffset - 1, yOffset + frameSize.Y, frameSize.X + 3, 1), ColorPalette.UIBlueOutlines);

            // Rows needed for the whole list, two items per row, rounded up.
            int maxLines = (int)Math.Ceiling(GlobalShare.LocalPlayer.ItemsInventory.Count / 2f);

            int scrollbarHeight = frameSize.Y - 3;
            // Thumb height is the track (97 pixels) scaled by visible rows over total rows,
            // clamped to 4-97. For example, 40 items make 20 rows, and 97 * 8 / 20 = 38.8 gives
            // 38; 6 items make 3 rows, giving 258, which is clamped to 97.
            int percentDisplayed = (int)Math.Floor(scrollbarHeight * ((float)rowsPerScreen / maxLines));
            if (percentDisplayed > scrollbarHeight)
                percentDisplayed = scrollbarHeight;
            else if (percentDisplayed < 4)
                percentDisplayed = 4;

            // Thumb top moves in proportion to the first visible row. With 20 rows and offset 5,
            // it sits at 38 + floor(97 * 0.25) = 62. The clamp keeps the thumb's bottom inside the
            // track.
            int scrollbarY = yOffset + 2 + (int)(scrollbarHeight * (inventoryLineOffset / (float)maxLines));
            int maxScrollY = (yOffset + 2) + scrollbarHeight - percentDisplayed;
            if (scrollbarY > maxScrollY) scrollbarY = maxScrollY;

            sb.Draw(GlobalShare.WhitePixel, new Rectangle(xOffset + 264, scrollbarY, 4, percentDisplayed), ColorPalette.UIPeach);

            // Draw items
            if (GlobalShare.LocalPlayer.ItemsInventory.Count > 0)
            {
                // top is the list's first row; sxp and sxp2 are the left and right column x
                // positions.
                int top = yOffset + 1;
                int sxp = xOffset + 3;
                int sxp2 = xOffset + 125;

                // Only the visible window is drawn. For example, offset 2 with 8 rows covers items
                // 4 to 19, cut short at the end of the list.
                int firstItem = inventoryLineOffset * 2;
                int lastItem = firstItem + (rowsPerScreen*2);
                if (lastItem > GlobalShare.LocalPlayer.ItemsInventory.Count) lastItem = GlobalShare.LocalPlayer.ItemsInventory.Count;

                int currentCursorX = (itemIndex % 2 == 0) ? sxp : sxp2;
                // Cursor row relative to the scroll: offset 1 with itemIndex 5 (row 2, right
                // column) gives y = 37 + 12 + 1 = 50.
                int currentY = top + ((itemIndex / 2) - inventoryLineOffset) * 12 + 1;
                
                // The same stepped red bar as on the stats list, 111 to 115 pixels wide, drawn
                // before the names so the text sits on top.
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(currentCursorX-1, currentY+1, 111, 10), ColorPalette.UIRed);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(currentCursorX-2, currentY+2, 113, 8), ColorPalette.UIRed);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(currentCursorX-3, currentY+3, 115, 6), ColorPalette.UIRed);

                for (int i = firstItem; i < lastItem; i++)
                {
                    int xp = (i % 2 == 0) ? sxp : sxp2;
                    int y = top + ((i / 2) - inventoryLineOffset) * 12;

                    Color nameColor = GlobalShare.LocalPlayer.ItemsInventory[i].NameColor;

                    sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.ItemsInventory[i].DisplayName, new Vector2(xp, y), nameColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
                }
            }

            // Draw description frame
            Point hFramePos = new Point(267, 19);
            int frameX = na, frameY = 136;
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(frameX - 1, frameY + 1, hFramePos.X + 3, hFramePos.Y - 1), ColorPalette.UIBlueOutlines * 0.35f);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(frameX - 2, frameY + 1, 1, hFramePos.Y - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(frameX - 1, frameY + 0, hFramePos.X + 3, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(frameX + hFramePos.X + 2, frameY + 1, 1, hFramePos.Y - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(frameX - 1, frameY + hFramePos.Y, hFramePos.X + 3, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(frameX + 218, frameY + 1, 1, hFramePos.Y - 1), ColorPalette.UIBlueOutlines);

            // Output description area
            if (GlobalShare.LocalPlayer.ItemsInventory.Count > 0)
            {
                // Shows the highlighted entry; this relies on Update keeping itemIndex inside the
                // list after drops and uses.
                Item item = GlobalShare.LocalPlayer.ItemsInventory[itemIndex];
                if (item.Texture != null)
                    sb.Draw(item.Texture, new Vector2(frameX, frameY + 2), item.SourceRectangle, Color.White);
                sb.DrawString(GlobalShare.DebugFont, item.Description, new Vector2(frameX + 19, frameY + 3), Color.White);

                // Weight and value sit right of the divider at frameX + 218: labels in peach,
                // numbers at frameX + 241.
                sb.DrawString(GlobalShare.DebugFont, Database.GetString("Gen_Wt"), new Vector2(frameX + 222, frameY - 1), ColorPalette.UIPeach);
                sb.DrawString(GlobalShare.DebugFont, Database.GetString("Gen_Val"), new Vector2(frameX + 221, frameY + 8), ColorPalette.UIPeach);

                sb.DrawString(GlobalShare.DebugFont, item.TotalWeight.ToString(), new Vector2(frameX + 241, frameY - 1), Color.White);
                sb.DrawString(GlobalShare.DebugFont, item.Value.ToString(), new Vector2(frameX + 241, frameY + 8), Color.White);
            }

            // Button prompts
            int forward = 24;
            int gravy = 6;

            // Prompts run left to right with 6-pixel gaps, each DrawButton width added to forward.
            // Use appears only for consumables and Drop only for droppable items; with an empty
            // inventory, only Back appears. These match what Update accepts.
            forward += ButtonHelper.DrawButton(sb, new Vector2(forward, 158), InputAction.Cancel, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Back"), ButtonHelper.ButtonAlignment.Left);
            forward += gravy;
            if (GlobalShare.LocalPlayer.ItemsInventory.Count > 0)
            {
                if (GlobalShare.LocalPlayer.ItemsInventory[itemIndex].IsConsumable)
                {
                    forward += ButtonHelper.DrawButton(sb, new Vector2(forward, 158), InputAction.Accept, GlobalShare.DebugFont, Color.White, Database.GetString("Label_UseItem"), ButtonHelper.ButtonAlignment.Left);
                    forward += gravy;
                }
                if (!GlobalShare.LocalPlayer.ItemsInventory[itemIndex].IsUndroppable)
                    forward += ButtonHelper.DrawButton(sb, new Vector2(forward, 158), InputAction.DropItem, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Drop"), ButtonHelper.ButtonAlignment.Left);
            }

            DrawCarryWeight(sb);

            // Drawn last so its dimming layer covers the inventory page.
            if (showDropMenu) // Draw over the top of the panel we've just drawn if in drop more
                DrawDropMenu(sb, GlobalShare.LocalPlayer.ItemsInventory[itemIndex]);
        }

        /// <summary>
        /// Quantity picker for the given item. It dims the screen to 85% black, frames a 150x60
        /// window at (95, 45) with a title strip divided at y + 14, and shows the item's name, a
        /// prompt, the current count with two arrows, and Back and Drop prompts.
        /// </summary>
        public void DrawDropMenu(SpriteBatch sb, Item item)
        {
            int forward = 24;
            int gravy = 6;

            Point framePos = new Point(95, 45); // corner of window (zero point)
            Point frameSize = new Point(150, 60); // size of window

            sb.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), Color.Black * 0.85f);

            // outline of window
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(framePos.X + 1, framePos.Y + 1, frameSize.X - 2, frameSize.Y - 1), Color.Black);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(framePos.X + 1, framePos.Y + 0, frameSize.X - 2, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(framePos.X + 1, framePos.Y + frameSize.Y, frameSize.X - 2, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(framePos.X + 1, framePos.Y + 14, frameSize.X - 2, 1), ColorPalette.UIBlueOutlines);

            sb.Draw(GlobalShare.WhitePixel, new Rectangle(framePos.X + 0, framePos.Y + 1, 1, frameSize.Y - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(framePos.X + frameSize.X - 1, framePos.Y + 1, 1, frameSize.Y - 1), ColorPalette.UIBlueOutlines);

            // Centres the name in the 150-pixel window: 95 + 75 - width / 2.
            int nameOffset = (int)GlobalShare.Font_Ceriph0763.MeasureString(item.Name).X;
            sb.DrawString(GlobalShare.Font_Ceriph0763, item.Name, new Vector2(framePos.X + (frameSize.X / 2) - nameOffset / 2, framePos.Y + 1), item.NameColor);

            sb.DrawString(GlobalShare.DebugFont, Database.GetString("StatScreen_DropHowMany"), new Vector2(framePos.X + 17, framePos.Y + 24), ColorPalette.UIWhite);

            // The count is drawn at scale 2, so its measured width is doubled and subtracted to
            // right-align it at x + 110, just left of the arrows. For example, "12" measuring 8
            // pixels gives 16, so it starts at x 189.
            int countOffset = (int)GlobalShare.DebugFont.MeasureString(dropCount.ToString()).X * 2;
            sb.DrawString(GlobalShare.DebugFont, dropCount.ToString(), new Vector2(framePos.X + 110 - countOffset, framePos.Y + 16), Color.White, 0, Vector2.Zero, 2, SpriteEffects.None, 1);

            int arrowbaseX = framePos.X + 110;
            int arrowbaseY = framePos.Y + 20;
            // Upper arrow: rows of width 1, 3, 5 and 7 from y + 24 to y + 27 form an upward
            // triangle. It is red while the count can still rise and half-transparent white at the
            // stack size, following the cap on Up.
            Color arrowColor = (dropCount < item.Count) ? ColorPalette.UIRed : Color.White*0.5f;
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowbaseX + 5, arrowbaseY + 4, 1, 1), arrowColor);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowbaseX + 4, arrowbaseY + 5, 3, 1), arrowColor);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowbaseX + 3, arrowbaseY + 6, 5, 1), arrowColor);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowbaseX + 2, arrowbaseY + 7, 7, 1), arrowColor);

            arrowbaseY = framePos.Y + 20 + 6;
            // Lower arrow: the same rows in reverse order at y + 30 to y + 33, pointing down. It
            // is lit while the count is above 1, following the floor on Down.
            Color arrowColor2 = (dropCount > 1) ? ColorPalette.UIRed : Color.White * 0.5f;
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowbaseX + 5, arrowbaseY+7, 1, 1), arrowColor2);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowbaseX + 4, arrowbaseY+6, 3, 1), arrowColor2);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowbaseX + 3, arrowbaseY+5, 5, 1), arrowColor2);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowbaseX + 2, arrowbaseY+4, 7, 1), arrowColor2);

            // Option buttons
            forward = framePos.X + 4;
            // Back and Drop prompts sit inside the window's bottom edge, separated by the 6-pixel
            // gap.
            forward += ButtonHelper.DrawButton(sb, new Vector2(forward, framePos.Y + 48), InputAction.Cancel, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Back"), ButtonHelper.ButtonAlignment.Left);
            forward += gravy;
            forward += ButtonHelper.DrawButton(sb, new Vector2(forward, framePos.Y + 48), InputAction.Accept, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Drop"), ButtonHelper.ButtonAlignment.Left);
        }

        /// <summary>
        /// Draws the "encumbrance/limit" figure in the bottom-right corner; every screen except the
        /// map calls this.
        /// </summary>
        public void DrawCarryWeight(SpriteBatch sb)
        {
            // Remove(0, Length) empties the reused builder before refilling it.
            carryWeightBuilder.Remove(0, carryWeightBuilder.Length);
            carryWeightBuilder.Append(GlobalShare.LocalPlayer.CarryEncumberance);
            carryWeightBuilder.Append('/');
            carryWeightBuilder.Append(GlobalShare.LocalPlayer.CarryWeight);

            int weightWidth = (int)GlobalShare.DebugFont.MeasureString(carryWeightBuilder).X;
            int titleWidth = (int)GlobalShare.DebugFont.MeasureString(Database.GetString("StatScreen_CarryWt")).X;

            int weightX = 297;

            // When encumbered have the text flash red
            double time = ChasmGame.GameTime.TotalGameTime.TotalSeconds * 8f;
            // Time is scaled by 8, and the absolute sine gives a 0-1 pulse every pi / 8, about
            // 0.39 seconds. The pulse only tints the text when the player is encumbered; otherwise
            // it stays white.
            float sin = Math.Abs((float)Math.Sin(time));
            Color weightColor = (GlobalShare.LocalPlayer.IsEncumbered ? Color.Lerp(Color.White, ColorPalette.UIRed, sin) : Color.White);

            // Right-aligned at x 297: the figure ends there and its title sits to its left with a
            // 3-pixel gap, on the prompt row near the bottom.
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("StatScreen_CarryWt"), new Vector2(weightX - weightWidth - titleWidth - 3, 156), ColorPalette.UIBlueText);
            sb.DrawString(GlobalShare.DebugFont, carryWeightBuilder, new Vector2(weightX-weightWidth, 156), weightColor);
        }

        /// <summary>
        /// Draws the six slots with their equipped items, the item list for the current slot
        /// (dimmed outside item mode), a description panel, a stat panel that previews how the
        /// highlighted item would change each stat, and prompts. It also assigns
        /// inventorySelectedCategory, which Update uses.
        /// </summary>
        public void DrawEquipment(SpriteBatch sb)
        {

            // na and da are the origin for the slot rows, which are 10 pixels apart in eqIndex
            // order.
            int na = 26, da = 11;

            // Input buttons
            ButtonHelper.DrawButton(sb, new Vector2(na + 37, da + 2), InputAction.LeftHand, GlobalShare.DebugFont, ColorPalette.UIBlueText, Database.GetString("EQSlot_HAND"), ButtonHelper.ButtonAlignment.Right);
            ButtonHelper.DrawButton(sb, new Vector2(na + 37, da + 12), InputAction.RightHand, GlobalShare.DebugFont, ColorPalette.UIBlueText, Database.GetString("EQSlot_HAND"), ButtonHelper.ButtonAlignment.Right);
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("EQSlot_HEAD"), new Vector2(na + 13, da + 20), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("EQSlot_BODY"), new Vector2(na + 13, da + 30), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("EQSlot_ACC1"), new Vector2(na + 9, da + 40), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("EQSlot_ACC2"), new Vector2(na + 9, da + 50), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            // Cursor
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(na + 49, da + 2 + (eqIndex * 10), 111, 10), ColorPalette.UIRed);
            // The cursor bar moves 10 pixels per slot; for example, eqIndex 3 puts its top near da
            // + 32.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(na + 48, da + 3 + (eqIndex * 10), 113, 8), ColorPalette.UIRed);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(na + 47, da + 4 + (eqIndex * 10), 115, 6), ColorPalette.UIRed);

            // Equipped slots
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.EQLHand.DisplayName, new Vector2(na + 50, da + 0), GlobalShare.LocalPlayer.EQLHand.NameColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            // Equipped names are drawn at na + 50 on the same 10-pixel rows as the labels and the
            // cursor.
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.EQRHand.DisplayName, new Vector2(na + 50, da + 10), GlobalShare.LocalPlayer.EQRHand.NameColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.EQHead.DisplayName, new Vector2(na + 50, da + 20), GlobalShare.LocalPlayer.EQHead.NameColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.EQBody.DisplayName, new Vector2(na + 50, da + 30), GlobalShare.LocalPlayer.EQBody.NameColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.EQAcc1.DisplayName, new Vector2(na + 50, da + 40), GlobalShare.LocalPlayer.EQAcc1.NameColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.EQAcc2.DisplayName, new Vector2(na + 50, da + 50), GlobalShare.LocalPlayer.EQAcc2.NameColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            // Inventory window and stats on right
            Color col = inventoryChangeItem ? Color.White : Color.Gray;

            // Draw item list frame
            Point frameSize = new Point(267, 51); // size of panel totals
            // The list frame is 51 pixels tall, enough for the four 12-pixel rows used by this
            // screen.
            int xOffset = na, yOffset = 85;
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(xOffset - 2, yOffset + 1, 1, frameSize.Y - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(xOffset - 1, yOffset + 0, frameSize.X + 3, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(xOffset + frameSize.X + 2, yOffset + 1, 1, frameSize.Y - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(xOffset + 120, yOffset + 1, 1, frameSize.Y - 1), ColorPalette.UIBlueOutlines * 0.7f);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(xOffset - 1, yOffset + frameSize.Y, frameSize.X + 3, 1), ColorPalette.UIBlueOutlines);

            // maxLines starts at 1 so the scrollbar division has a value while
            // inventorySelectedCategory is still null. It is null until the switch below has run
            // once, and the scrollbar is computed before that switch, so it uses the list from the
            // previous call.
            int maxLines = 1;
            if (inventorySelectedCategory != null)
                maxLines = (int)Math.Ceiling(inventorySelectedCategory.Count / 2f);

            int scrollbarHeight = frameSize.Y - 3;
            // Thumb height for a fixed 4 visible rows on a 48-pixel track. For example, 10 items
            // make 5 rows, and 48 * 4 / 5 = 38.4 gives 38.
            int percentDisplayed = (int)Math.Floor(scrollbarHeight * (4f / maxLines));
            if (percentDisplayed > scrollbarHeight)
                percentDisplayed = scrollbarHeight;
            else if (percentDisplayed < 4)
                percentDisplayed = 4;

            int scrollbarY = yOffset + 2 + (int)(scrollbarHeight * (inventoryLineOffset / (float)maxLines));
            int maxScrollY = (yOffset + 2) + scrollbarHeight - percentDisplayed;
            if (scrollbarY > maxScrollY) scrollbarY = maxScrollY;

            sb.Draw(GlobalShare.WhitePixel, new Rectangle(xOffset + 264, scrollbarY, 4, percentDisplayed), ColorPalette.UIPeach);

            // Picks the list for the slot. Both hands share ItemsHand and both accessory slots
            // share ItemsAccessories, so one list serves two slots. This is the only place the
            // field is set, and Update reads it on its next call.
            switch (eqIndex)
            {
                case 0: inventorySelectedCategory = GlobalShare.LocalPlayer.ItemsHand; break;
                case 1: inventorySelectedCategory = GlobalShare.LocalPlayer.ItemsHand; break;
                case 2: inventorySelectedCategory = GlobalShare.LocalPlayer.ItemsHead; break;
                case 3: inventorySelectedCategory = GlobalShare.LocalPlayer.ItemsBody; break;
                case 4: inventorySelectedCategory = GlobalShare.LocalPlayer.ItemsAccessories; break;
                case 5: inventorySelectedCategory = GlobalShare.LocalPlayer.ItemsAccessories; break;
            }

            int top = (yOffset + 1);
            int sxp = xOffset + 2;
            int sxp2 = xOffset + 125;

            // In item mode the cursor is a hollow red outline, 118 wide and 11 tall, instead of
            // the filled bar used on other lists.
            if (inventoryChangeItem)
            {
                int conth = 115, gameh = 11;
                int currentCursorX = (itemIndex % 2 == 0) ? sxp : sxp2;
                int currentY = top + ((itemIndex / 2) - inventoryLineOffset) * 12 + 1;

                sb.Draw(GlobalShare.WhitePixel, new Rectangle(currentCursorX - 2, currentY+1, 1, gameh-1), ColorPalette.UIRed);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(currentCursorX - 1, currentY, conth + 3, 1), ColorPalette.UIRed);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(currentCursorX + conth + 1, currentY+1, 1, gameh - 1), ColorPalette.UIRed);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(currentCursorX - 1, currentY+gameh, conth + 3, 1), ColorPalette.UIRed);
            }

            // A fixed 8 entries (4 rows of 2) from the first visible row, matching Update's offset
            // + 3 scroll rule for this screen.
            int firstItem = inventoryLineOffset * 2;
            int lastItem = firstItem + 8;
            if (lastItem > inventorySelectedCategory.Count) lastItem = inventorySelectedCategory.Count;

            for (int i = firstItem; i < lastItem; i++)
            {
                int xp = (i % 2 == 0) ? sxp : sxp2;
                int y = top + ((i / 2) - inventoryLineOffset) * 12;

                Color nameColor = inventorySelectedCategory[i].NameColor;
                // Outside item mode the names are blended 80% toward dark gray, showing the list
                // as a preview.
                if (!inventoryChangeItem) nameColor = Color.Lerp(nameColor, new Color(70, 70, 70), 0.8f);

                sb.DrawString(GlobalShare.DebugFont, inventorySelectedCategory[i].DisplayName, new Vector2(xp, y), nameColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }

            // Draw description frame
            Point hFramePos = new Point(267, 19);
            int frameX = na;
            int frameY = 136;
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(frameX - 1, frameY + 1, hFramePos.X + 3, hFramePos.Y - 1), ColorPalette.UIBlueOutlines * 0.35f);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(frameX - 2, frameY + 1, 1, hFramePos.Y - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(frameX - 1, frameY + 0, hFramePos.X + 3, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(frameX + hFramePos.X + 2, frameY + 1, 1, hFramePos.Y - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(frameX - 1, frameY + hFramePos.Y, hFramePos.X + 3, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(frameX + 218, frameY + 1, 1, hFramePos.Y - 1), ColorPalette.UIBlueOutlines);
            PlayerEQSpot currentSlot = (PlayerEQSpot)eqIndex;
            // In item mode this describes the highlighted replacement; otherwise it describes what
            // GetEquippedItem reports for the slot.
            Item item = (inventoryChangeItem) ? inventorySelectedCategory[itemIndex] : GlobalShare.LocalPlayer.GetEquippedItem(currentSlot);

            // Placeholders get no icon except in the two hand slots; real items show one whenever
            // they have a texture.
            if (item.Texture != null && (!item.IsEmptyPlaceholder || currentSlot == PlayerEQSpot.LeftHand || currentSlot == PlayerEQSpot.RightHand))
                sb.Draw(item.Texture, new Vector2(frameX, frameY + 2), item.SourceRectangle, Color.White);

            sb.DrawString(GlobalShare.DebugFont, item.Description, new Vector2(frameX + 19, frameY + 3), Color.White);

            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Gen_Wt"), new Vector2(na + 222, frameY - 1), ColorPalette.UIPeach);
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Gen_Val"), new Vector2(na + 221, frameY + 8), ColorPalette.UIPeach);

            sb.DrawString(GlobalShare.DebugFont, item.TotalWeight.ToString(), new Vector2(na + 241, frameY - 1), Color.White);
            sb.DrawString(GlobalShare.DebugFont, item.Value.ToString(), new Vector2(na + 241, frameY + 8), Color.White);

            // Player stats (left col)
            int naa = 215, daa = -14;
            // Stat panel columns: labels near naa + 14, the current value right-aligned at daa2
            // (266), the arrow at add (269) and the preview value at dab (280). daa of -14 shifts
            // the rows so STR sits at y 11.
            int daa2 = naa + 51, dab = naa + 65;
            int add = naa + 54;

            // Reassigned inside each stat's comparison branch, so no colour carries over from one
            // stat to the next.
            Color comparisonColor = Color.White;

            // STR
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_STR"), new Vector2(naa + 14, daa + 25), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            int strW = (int)GlobalShare.DebugFont.MeasureString(GlobalShare.LocalPlayer.STR.ToString()).X;
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.STR.ToString(), new Vector2(daa2 - strW, daa + 25), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            // Comparison used for every stat below. Outside item mode, or when GetPossibleSTR for
            // the highlighted item in this slot equals the current STR, it draws the white arrow
            // and the same value. Otherwise it draws a green arrow and green preview for a rise,
            // or a red arrow and red preview for a fall. For example, STR 10 with a preview of 12
            // shows 10, a green arrow and a green 12.
            if (!inventoryChangeItem || GlobalShare.LocalPlayer.STR == GlobalShare.LocalPlayer.GetPossibleSTR(inventorySelectedCategory[itemIndex], currentSlot))
            {
                sb.Draw(textureStatArrows, new Vector2(add, daa + 26), new Rectangle(0, 0, 8, 8), Color.White);
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.STR.ToString(), new Vector2(dab, daa + 25), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }
            else
            {
                comparisonColor = Color.White;
                if (GlobalShare.LocalPlayer.STR < GlobalShare.LocalPlayer.GetPossibleSTR(inventorySelectedCategory[itemIndex], currentSlot))
                {
                    comparisonColor = ColorPalette.UIGreen;
                    sb.Draw(textureStatArrows, new Vector2(add, daa + 26), new Rectangle(8, 0, 8, 8), ColorPalette.UIGreen);
                }
                else
                {
                    comparisonColor = ColorPalette.UIRed;
                    sb.Draw(textureStatArrows, new Vector2(add, daa + 26), new Rectangle(16, 0, 8, 8), ColorPalette.UIRed);
                }
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.GetPossibleSTR(inventorySelectedCategory[itemIndex], currentSlot).ToString(), new Vector2(dab, daa + 25), comparisonColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }

            // INT
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_INT"), new Vector2(naa + 18, daa + 35), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            int intW = (int)GlobalShare.DebugFont.MeasureString(GlobalShare.LocalPlayer.INT.ToString()).X;
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.INT.ToString(), new Vector2(daa2 - intW, daa + 35), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            // INT row, 10 pixels below STR, using GetPossibleINT for the preview.
            if (!inventoryChangeItem || GlobalShare.LocalPlayer.INT == GlobalShare.LocalPlayer.GetPossibleINT(inventorySelectedCategory[itemIndex], currentSlot))
            {
                sb.Draw(textureStatArrows, new Vector2(add, daa + 36), new Rectangle(0, 0, 8, 8), Color.White);
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.INT.ToString(), new Vector2(dab, daa + 35), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }
            else
            {
                comparisonColor = Color.White;
                if (GlobalShare.LocalPlayer.INT < GlobalShare.LocalPlayer.GetPossibleINT(inventorySelectedCategory[itemIndex], currentSlot))
                {
                    comparisonColor = ColorPalette.UIGreen;
                    sb.Draw(textureStatArrows, new Vector2(add, daa + 36), new Rectangle(8, 0, 8, 8), ColorPalette.UIGreen);
                }
                else
                {
                    comparisonColor = ColorPalette.UIRed;
                    sb.Draw(textureStatArrows, new Vector2(add, daa + 36), new Rectangle(16, 0, 8, 8), ColorPalette.UIRed);
                }
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.GetPossibleINT(inventorySelectedCategory[itemIndex], currentSlot).ToString(), new Vector2(dab, daa + 35), comparisonColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }

            // CON
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_CON"), new Vector2(naa + 14, daa + 45), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            int conW = (int)GlobalShare.DebugFont.MeasureString(GlobalShare.LocalPlayer.CON.ToString()).X;
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.CON.ToString(), new Vector2(daa2 - conW, daa + 45), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            // CON row, using GetPossibleCON.
            if (!inventoryChangeItem || GlobalShare.LocalPlayer.CON == GlobalShare.LocalPlayer.GetPossibleCON(inventorySelectedCategory[itemIndex], currentSlot))
            {
                sb.Draw(textureStatArrows, new Vector2(add, daa + 46), new Rectangle(0, 0, 8, 8), Color.White);
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.CON.ToString(), new Vector2(dab, daa + 45), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }
            else
            {
                comparisonColor = Color.White;
                if (GlobalShare.LocalPlayer.CON < GlobalShare.LocalPlayer.GetPossibleCON(inventorySelectedCategory[itemIndex], currentSlot))
                {
                    comparisonColor = ColorPalette.UIGreen;
                    sb.Draw(textureStatArrows, new Vector2(add, daa + 46), new Rectangle(8, 0, 8, 8), ColorPalette.UIGreen);
                }
                else
                {
                    comparisonColor = ColorPalette.UIRed;
                    sb.Draw(textureStatArrows, new Vector2(add, daa + 46), new Rectangle(16, 0, 8, 8), ColorPalette.UIRed);
                }
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.GetPossibleCON(inventorySelectedCategory[itemIndex], currentSlot).ToString(), new Vector2(dab, daa + 45), comparisonColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }

            // LCK
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_LCK"), new Vector2(naa + 15, daa + 55), ColorPalette.UIBlueText, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            int lckW = (int)GlobalShare.DebugFont.MeasureString(GlobalShare.LocalPlayer.LCK.ToString()).X;
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.LCK.ToString(), new Vector2(daa2 - lckW, daa + 55), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            // LCK row, using GetPossibleLCK.
            if (!inventoryChangeItem || GlobalShare.LocalPlayer.LCK == GlobalShare.LocalPlayer.GetPossibleLCK(inventorySelectedCategory[itemIndex], currentSlot))
            {
                sb.Draw(textureStatArrows, new Vector2(add, daa + 56), new Rectangle(0, 0, 8, 8), Color.White);
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.LCK.ToString(), new Vector2(dab, daa + 55), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }
            else
            {
                comparisonColor = Color.White;
                if (GlobalShare.LocalPlayer.LCK < GlobalShare.LocalPlayer.GetPossibleLCK(inventorySelectedCategory[itemIndex], currentSlot))
                {
                    comparisonColor = ColorPalette.UIGreen;
                    sb.Draw(textureStatArrows, new Vector2(add, daa + 56), new Rectangle(8, 0, 8, 8), ColorPalette.UIGreen);
                }
                else
                {
                    comparisonColor = ColorPalette.UIRed;
                    sb.Draw(textureStatArrows, new Vector2(add, daa + 56), new Rectangle(16, 0, 8, 8), ColorPalette.UIRed);
                }
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.GetPossibleLCK(inventorySelectedCategory[itemIndex], currentSlot).ToString(), new Vector2(dab, daa + 55), comparisonColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }

            // ATT
            ButtonHelper.DrawButton(sb, new Vector2(naa + 33, daa + 67), InputAction.LeftHand, GlobalShare.DebugFont, ColorPalette.UIPeach, Database.GetString("Stat_ATT"), ButtonHelper.ButtonAlignment.Right);
            // The two ATT rows carry peach hand-action prompts, left hand first, and compare
            // through GetPossibleATT_Left and GetPossibleATT_Right.
            int attL_W = (int)GlobalShare.DebugFont.MeasureString(GlobalShare.LocalPlayer.ATT_Left.ToString()).X;
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.ATT_Left.ToString(), new Vector2(daa2 - attL_W, daa + 65), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            if (!inventoryChangeItem || GlobalShare.LocalPlayer.ATT_Left == GlobalShare.LocalPlayer.GetPossibleATT_Left(inventorySelectedCategory[itemIndex], currentSlot))
            {
                sb.Draw(textureStatArrows, new Vector2(add, daa + 66), new Rectangle(0, 0, 8, 8), Color.White);
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.ATT_Left.ToString(), new Vector2(dab, daa + 65), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }
            else
            {
                comparisonColor = Color.White;
                if (GlobalShare.LocalPlayer.ATT_Left < GlobalShare.LocalPlayer.GetPossibleATT_Left(inventorySelectedCategory[itemIndex], currentSlot))
                {
                    comparisonColor = ColorPalette.UIGreen;
                    sb.Draw(textureStatArrows, new Vector2(add, daa + 66), new Rectangle(8, 0, 8, 8), comparisonColor);
                }
                else
                {
                    comparisonColor = ColorPalette.UIRed;
                    sb.Draw(textureStatArrows, new Vector2(add, daa + 66), new Rectangle(16, 0, 8, 8), ColorPalette.UIRed);
                }
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.GetPossibleATT_Left(inventorySelectedCategory[itemIndex], currentSlot).ToString(), new Vector2(dab, daa + 65), comparisonColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }
            // Right-hand ATT row, 10 pixels below the left-hand one.
            ButtonHelper.DrawButton(sb, new Vector2(naa + 33, daa + 77), InputAction.RightHand, GlobalShare.DebugFont, ColorPalette.UIPeach, Database.GetString("Stat_ATT"), ButtonHelper.ButtonAlignment.Right);
            int attR_W = (int)GlobalShare.DebugFont.MeasureString(GlobalShare.LocalPlayer.ATT_Right.ToString()).X;
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.ATT_Right.ToString(), new Vector2(daa2 - attR_W, daa + 75), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            if (!inventoryChangeItem || GlobalShare.LocalPlayer.ATT_Right == GlobalShare.LocalPlayer.GetPossibleATT_Right(inventorySelectedCategory[itemIndex], currentSlot))
            {
                sb.Draw(textureStatArrows, new Vector2(add, daa + 76), new Rectangle(0, 0, 8, 8), Color.White);
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.ATT_Right.ToString(), new Vector2(dab, daa + 75), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }
            else
            {
                comparisonColor = Color.White;
                if (GlobalShare.LocalPlayer.ATT_Right < GlobalShare.LocalPlayer.GetPossibleATT_Right(inventorySelectedCategory[itemIndex], currentSlot))
                {
                    comparisonColor = ColorPalette.UIGreen;
                    sb.Draw(textureStatArrows, new Vector2(add, daa + 76), new Rectangle(8, 0, 8, 8), comparisonColor);
                }
                else
                {
                    comparisonColor = ColorPalette.UIRed;
                    sb.Draw(textureStatArrows, new Vector2(add, daa + 76), new Rectangle(16, 0, 8, 8), ColorPalette.UIRed);
                }
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.GetPossibleATT_Right(inventorySelectedCategory[itemIndex], currentSlot).ToString(), new Vector2(dab, daa + 75), comparisonColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }

            // DEF
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_DEF"), new Vector2(naa + 15, daa + 85), ColorPalette.UIPeach, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            // DEF is the last row, at daa + 85, with its label in peach like the ATT rows.
            int defW = (int)GlobalShare.DebugFont.MeasureString(GlobalShare.LocalPlayer.DEF.ToString()).X;
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.DEF.ToString(), new Vector2(daa2 - defW, daa + 85), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            if (!inventoryChangeItem || GlobalShare.LocalPlayer.DEF == GlobalShare.LocalPlayer.GetPossibleDEF(inventorySelectedCategory[itemIndex], currentSlot))
            {
                sb.Draw(textureStatArrows, new Vector2(add, daa + 86), new Rectangle(0, 0, 8, 8), Color.White);
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.DEF.ToString(), new Vector2(dab, daa + 85), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }
            else
            {
                comparisonColor = Color.White;
                if (GlobalShare.LocalPlayer.DEF < GlobalShare.LocalPlayer.GetPossibleDEF(inventorySelectedCategory[itemIndex], currentSlot))
                {
                    comparisonColor = ColorPalette.UIGreen;
                    sb.Draw(textureStatArrows, new Vector2(add, daa + 86), new Rectangle(8, 0, 8, 8), ColorPalette.UIGreen);
                }
                else
                {
                    comparisonColor = ColorPalette.UIRed;
                    sb.Draw(textureStatArrows, new Vector2(add, daa + 86), new Rectangle(16, 0, 8, 8), ColorPalette.UIRed);
                }
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.GetPossibleDEF(inventorySelectedCategory[itemIndex], currentSlot).ToString(), new Vector2(dab, daa + 85), comparisonColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }

            // Buttons at the bottom
            int forward = 24;
            // Prompts are placed left to right with 6-pixel gaps, each DrawButton width added to
            // forward.
            int gravy = 6;

            forward += ButtonHelper.DrawButton(sb, new Vector2(forward, 158), InputAction.Cancel, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Back"), ButtonHelper.ButtonAlignment.Left);
            forward += gravy;
            forward += ButtonHelper.DrawButton(sb, new Vector2(forward, 158), InputAction.Accept, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Change"), ButtonHelper.ButtonAlignment.Left);
            forward += gravy;
            // The Drop prompt appears only while picking an item and with the cursor past the
            // first entry.
            if (inventoryChangeItem && itemIndex > 0)
            {
                forward += ButtonHelper.DrawButton(sb, new Vector2(forward, 158), InputAction.DropItem, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Drop"), ButtonHelper.ButtonAlignment.Left);
            }

            DrawCarryWeight(sb);

            // Drawn last, for the highlighted list entry, so its dimming layer covers the
            // equipment page.
            if (showDropMenu) // Draw over the top of the panel we've just drawn if in drop more
                DrawDropMenu(sb, inventorySelectedCategory[itemIndex]);
        }

        /// <summary>
        /// Draws the current floor as 10-pixel cells laid out around the current room. A first pass
        /// fills every discovered or revealed room; a second pass adds stairs colour, the pulsing
        /// current room, markers, and walls with door gaps. Floor 0 shows only a large "?".
        /// </summary>
        public void DrawMap(SpriteBatch sb)
        {
            // A 1x1 current room at grid (x, y) lands with its top-left at (400 - 246, 400 - 315)
            // = (154, 85) before panning, because its own x * 10 cancels the (x - 40) * 10 added
            // below.
            Point playerCenter = new Point(246, 315);
            int roomSize = 10;

            int padding = (roomSize - 6) / 2;

            // Pulse factor for the current room, from the sine of elapsed seconds times 5.
            float sin = (float)Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5.00f);
            Color roomHandler = new Color(202, 243, 255);
            Color roomVisible = new Color(220, 220, 220);
            Color roomDiscovered = new Color(0, 2 * 66, 2 * 105);
            Color roomRevealed = new Color(65, 65, 65);
            Color roomSpecial = new Color(94, 78, 152);

            playerCenter.X += (GlobalShare.World.CurrentRoom.X - 40) * roomSize;
            // Wider rooms shift by half their pixel width so their centre, not their left edge,
            // lands near x 154. For example, a 3-wide room starts at 139 and spans to 169.
            if (GlobalShare.World.CurrentRoom.Template.Width > 1) playerCenter.X += GlobalShare.World.CurrentRoom.Template.Width * roomSize / 2;
            playerCenter.Y += (GlobalShare.World.CurrentRoom.Y - 40) * roomSize;
            if (GlobalShare.World.CurrentRoom.Template.Height > 1) playerCenter.Y += GlobalShare.World.CurrentRoom.Template.Height * roomSize / 2;

            // Floor 0 has no room grid to show.
            if (World.Floor == 0)
            {
                sb.DrawString(GlobalShare.Font_Ceriph0765, "?", new Vector2(150, 60), Color.White, 0, Vector2.Zero, 3, SpriteEffects.None, 1);
            }
            else
            {
                // First pass: background fills.
                for (int i = 0; i < GlobalShare.World.DungeonRooms.Count; i++)
                {
                    Color col = roomDiscovered;
                    // Undiscovered rooms are drawn in gray only if revealed; rooms that are
                    // neither are skipped in both passes.
                    if (!GlobalShare.World.DungeonRooms[i].IsDiscovered)
                    {
                        if (GlobalShare.World.DungeonRooms[i].IsRevealed)
                            col = roomRevealed;
                        else
                            continue; // skip the whole thing
                    }
        
                    // The fill is one pixel wider than the room so it meets the right wall line
                    // drawn at x + width * 10.
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(GlobalShare.World.DungeonRooms[i].X * roomSize - playerCenter.X + mapXOffset, GlobalShare.World.DungeonRooms[i].Y * roomSize - playerCenter.Y + mapYOffset, roomSize * GlobalShare.World.DungeonRooms[i].Template.Width + 1, roomSize * GlobalShare.World.DungeonRooms[i].Template.Height), col);
                }

                // Second pass: overlays, markers and walls, using the same visibility filter as
                // the first pass.
                for (int i = 0; i < GlobalShare.World.DungeonRooms.Count; i++)
                {
                    if (!GlobalShare.World.DungeonRooms[i].IsDiscovered && !GlobalShare.World.DungeonRooms[i].IsRevealed)
                        continue;

                    Color col = roomDiscovered;

                    // Stairs rooms are refilled in the special colour, inset one pixel from the
                    // left wall.
                    if (GlobalShare.World.DungeonRooms[i].Template.Type == RoomType.DungeonStairsUp || GlobalShare.World.DungeonRooms[i].Template.Type == RoomType.DungeonStairsDown)
                    {
                        col = roomSpecial;
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle(GlobalShare.World.DungeonRooms[i].X * roomSize - playerCenter.X + 1 + mapXOffset, GlobalShare.World.DungeonRooms[i].Y * roomSize - playerCenter.Y + mapYOffset, roomSize * GlobalShare.World.DungeonRooms[i].Template.Width - 1, roomSize * GlobalShare.World.DungeonRooms[i].Template.Height), col);
                    }

                    // The current room, matched by reference, is refilled with its colour blended
                    // toward pink by the pulse factor. For a stairs room this is drawn over the
                    // stairs colour.
                    if (GlobalShare.World.CurrentRoom == GlobalShare.World.DungeonRooms[i])
                    {
                        col = Color.Lerp(col, new Color(220,58,110), sin);
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle(GlobalShare.World.DungeonRooms[i].X * roomSize - playerCenter.X + 1 + mapXOffset, GlobalShare.World.DungeonRooms[i].Y * roomSize - playerCenter.Y + mapYOffset, roomSize * GlobalShare.World.DungeonRooms[i].Template.Width - 1, roomSize * GlobalShare.World.DungeonRooms[i].Template.Height), col);
                    }

                    // Down-stairs glyph: rows of width 5, 3 and 1 at y + 4 to y + 6 in the
                    // top-left cell form a downward triangle. The up-stairs glyph below reverses
                    // the order.
                    if (GlobalShare.World.DungeonRooms[i].Template.Type == RoomType.DungeonStairsDown)
                    {
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle(GlobalShare.World.DungeonRooms[i].X * roomSize + 3 - playerCenter.X + mapXOffset, GlobalShare.World.DungeonRooms[i].Y * roomSize + 4 - playerCenter.Y + mapYOffset, 5, 1), roomHandler);
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle(GlobalShare.World.DungeonRooms[i].X * roomSize + 4 - playerCenter.X + mapXOffset, GlobalShare.World.DungeonRooms[i].Y * roomSize + 5 - playerCenter.Y + mapYOffset, 3, 1), roomHandler);
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle(GlobalShare.World.DungeonRooms[i].X * roomSize + 5 - playerCenter.X + mapXOffset, GlobalShare.World.DungeonRooms[i].Y * roomSize + 6 - playerCenter.Y + mapYOffset, 1, 1), roomHandler);
                    }
                    else if (GlobalShare.World.DungeonRooms[i].Template.Type == RoomType.DungeonStairsUp)
                    {
                        // Up-stairs glyph: rows of width 1, 3 and 5, pointing up.
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle(GlobalShare.World.DungeonRooms[i].X * roomSize + 5 - playerCenter.X + mapXOffset, GlobalShare.World.DungeonRooms[i].Y * roomSize + 4 - playerCenter.Y + mapYOffset, 1, 1), roomHandler);
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle(GlobalShare.World.DungeonRooms[i].X * roomSize + 4 - playerCenter.X + mapXOffset, GlobalShare.World.DungeonRooms[i].Y * roomSize + 5 - playerCenter.Y + mapYOffset, 3, 1), roomHandler);
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle(GlobalShare.World.DungeonRooms[i].X * roomSize + 3 - playerCenter.X + mapXOffset, GlobalShare.World.DungeonRooms[i].Y * roomSize + 6 - playerCenter.Y + mapYOffset, 5, 1), roomHandler);
                    }
                    else if (GlobalShare.World.DungeonRooms[i].Template.Type == RoomType.Boss)
                    {
                        // Boss rooms get a "B" in their top-left cell.
                        sb.DrawString(GlobalShare.DebugFont, "B", new Vector2(GlobalShare.World.DungeonRooms[i].X * roomSize - playerCenter.X + mapXOffset + 3, GlobalShare.World.DungeonRooms[i].Y * roomSize - playerCenter.Y + mapYOffset - 1), roomHandler);
                    }
                    else if (GlobalShare.World.DungeonRooms[i].ContainsSpecial)
                    {
                        // Each Altar, Fountain or Shrine prop draws its letter at the same spot,
                        // so a room with several such props shows overlapping letters.
                        for (int j = 0; j < GlobalShare.World.DungeonRooms[i].Props.Count; j++)
                        {
                            if (GlobalShare.World.DungeonRooms[i].Props[j] is Altar)
                                sb.DrawString(GlobalShare.DebugFont, "A", new Vector2(GlobalShare.World.DungeonRooms[i].X * roomSize - playerCenter.X + mapXOffset + 3, GlobalShare.World.DungeonRooms[i].Y * roomSize - playerCenter.Y + mapYOffset - 1), roomHandler);
                            else if (GlobalShare.World.DungeonRooms[i].Props[j] is Fountain)
                                sb.DrawString(GlobalShare.DebugFont, "F", new Vector2(GlobalShare.World.DungeonRooms[i].X * roomSize - playerCenter.X + mapXOffset + 3, GlobalShare.World.DungeonRooms[i].Y * roomSize - playerCenter.Y + mapYOffset - 1), roomHandler);
                            else if (GlobalShare.World.DungeonRooms[i].Props[j] is Shrine)
                                sb.DrawString(GlobalShare.DebugFont, "S", new Vector2(GlobalShare.World.DungeonRooms[i].X * roomSize - playerCenter.X + mapXOffset + 3, GlobalShare.World.DungeonRooms[i].Y * roomSize - playerCenter.Y + mapYOffset - 1), roomHandler);
                        }
                    }

                    // Top and bottom walls span the room's full pixel width; the bottom one sits
                    // at y + height * 10.
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(GlobalShare.World.DungeonRooms[i].X * roomSize - playerCenter.X + mapXOffset, GlobalShare.World.DungeonRooms[i].Y * roomSize - playerCenter.Y + mapYOffset, roomSize * GlobalShare.World.DungeonRooms[i].Template.Width, 1), roomVisible);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle(GlobalShare.World.DungeonRooms[i].X * roomSize - playerCenter.X + mapXOffset, (GlobalShare.World.DungeonRooms[i].Y) * roomSize - playerCenter.Y + (roomSize * GlobalShare.World.DungeonRooms[i].Template.Height) + mapYOffset, roomSize * GlobalShare.World.DungeonRooms[i].Template.Width, 1), roomVisible);
                    
                    // Side walls are drawn one cell row at a time so each row can have a door.
                    for (int j = 0; j < GlobalShare.World.DungeonRooms[i].Template.Height; j++)
                    {
                        // A door at (0, j) splits the 10-pixel segment into two 4-pixel pieces at
                        // +0 and +7, leaving a 3-pixel gap over rows 4 to 6.
                        if (GlobalShare.World.DungeonRooms[i].Template.DoorsLeft.Contains(new Point(0, j)))
                        {
                            sb.Draw(GlobalShare.WhitePixel, new Rectangle(GlobalShare.World.DungeonRooms[i].X * roomSize - playerCenter.X + mapXOffset, GlobalShare.World.DungeonRooms[i].Y * roomSize - playerCenter.Y + j * roomSize + mapYOffset, 1, 4), roomVisible);
                            sb.Draw(GlobalShare.WhitePixel, new Rectangle(GlobalShare.World.DungeonRooms[i].X * roomSize - playerCenter.X + mapXOffset, GlobalShare.World.DungeonRooms[i].Y * roomSize - playerCenter.Y + j * roomSize + 7 + mapYOffset, 1, 4), roomVisible);
                        }
                        else
                            sb.Draw(GlobalShare.WhitePixel, new Rectangle(GlobalShare.World.DungeonRooms[i].X * roomSize - playerCenter.X + mapXOffset, GlobalShare.World.DungeonRooms[i].Y * roomSize - playerCenter.Y + j * roomSize + mapYOffset, 1, roomSize), roomVisible);

                        // Right-side doors are looked up at (Width - 1, j), the room's last
                        // column. The plain right segment is 11 pixels tall, so on the last row it
                        // reaches the bottom wall line.
                        if (GlobalShare.World.DungeonRooms[i].Template.DoorsRight.Contains(new Point(GlobalShare.World.DungeonRooms[i].Template.Width - 1, j)))
                        {
                            sb.Draw(GlobalShare.WhitePixel, new Rectangle((GlobalShare.World.DungeonRooms[i].X) * roomSize - playerCenter.X
                               + (roomSize * GlobalShare.World.DungeonRooms[i].Template.Width) + mapXOffset, GlobalShare.World.DungeonRooms[i].Y * roomSize - playerCenter.Y + j * roomSize + mapYOffset, 1, 4), roomVisible);

                            sb.Draw(GlobalShare.WhitePixel, new Rectangle((GlobalShare.World.DungeonRooms[i].X) * roomSize - playerCenter.X
                                + (roomSize * GlobalShare.World.DungeonRooms[i].Template.Width) + mapXOffset, GlobalShare.World.DungeonRooms[i].Y * roomSize - playerCenter.Y + j * roomSize + 7 + mapYOffset, 1, 4), roomVisible);
                        }
                        else
                            sb.Draw(GlobalShare.WhitePixel, new Rectangle((GlobalShare.World.DungeonRooms[i].X) * roomSize - playerCenter.X
                                + (roomSize * GlobalShare.World.DungeonRooms[i].Template.Width) + mapXOffset, GlobalShare.World.DungeonRooms[i].Y * roomSize - playerCenter.Y + j * roomSize + mapYOffset, 1, roomSize + 1), roomVisible);
                    }
                }
            }
        }

        #endregion
    }
}
