/*
 * Runs a two-pane screen for moving items between the local player's item list and this locker's
 * own list. Init fetches the player's list and picks the starting pane. Update then reads menu
 * input each frame: Up and Down move a cursor through the selected pane with its own scroll
 * offset, Left and Right switch panes, and Select either moves a single item at once or opens a
 * quantity prompt that MoveItemToPlayer or MoveItemToLocker carries out. Draw renders both panes,
 * the selected item's details, carry weight and the prompt. Everything keys off currentInventory
 * and itemIndex, which every move keeps pointing at a valid entry whenever the selected list is
 * non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using Chasm.Gameplay;

namespace Chasm
{

    public class LockerScreen
    {

        /// <summary>
        /// Number of rows visible in each pane. DrawInventory shows at most this many entries from
        /// the pane's line offset, and Update scrolls by one whenever the cursor leaves this
        /// window.
        /// </summary>
        private const int numRows = 8;

        /// <summary>
        /// The player's item list as returned by GetItemList. Init fetches it, MoveItemToPlayer
        /// fetches it again after handing over an item, MoveItemToLocker removes entries from it
        /// directly, and Quit clears it.
        /// </summary>
        private List<Item> playersItems;
        /// <summary>
        /// The locker's contents. Only the constructor creates this list, so its entries survive
        /// between Init and Quit.
        /// </summary>
        private List<Item> Inventory;
        /// <summary>
        /// Always set to the same object as Inventory or playersItems, matching CurrentType;
        /// itemIndex and the quantity prompt both index into it.
        /// </summary>
        private List<Item> currentInventory;

        /// <summary>
        /// Selects the active pane, which decides which line offset Update scrolls and where Draw
        /// puts the highlight and the pulsing arrow.
        /// </summary>
        private InventoryType CurrentType;
        /// <summary>
        /// Cursor position within currentInventory. It is clamped to the last entry after removals
        /// and reset to 0 when it would go negative.
        /// </summary>
        private int itemIndex;
        /// <summary>
        /// Index of the first visible row in the player pane. It is kept separately from the
        /// locker's so each pane remembers its scroll when the user switches.
        /// </summary>
        private int playerLineOffset;
        private int lockerLineOffset;
        /// <summary>
        /// Quantity chosen in the prompt. It starts at the full stack count and Update keeps it
        /// between 1 and the selected stack's Count.
        /// </summary>
        private int moveCount;

        /// <summary>
        /// Set by Init and cleared by Quit; Update and Draw do nothing while it is false.
        /// </summary>
        public bool Active;

        /// <summary>
        /// While true, Up and Down change moveCount instead of the cursor, Left and Right are
        /// ignored, Select commits the move and Cancel closes only the prompt.
        /// </summary>
        private bool showMoveCountMenu = false;

        #region Construction and initilization.
        /// <summary>
        /// Main constructor.
        /// </summary>
        public LockerScreen()
        {
            this.Inventory = new List<Item>();
            // Placeholder list; Init replaces it with the player's own list before anything reads
            // it.
            this.playersItems = new List<Item>(50);

            // Debug items.
            this.AddItem(Database.GetItem("potion_antidote"));
            // Added one at a time through AddItem, so these apples end up in one entry with their
            // counts summed if the database gives them Common rarity.
            this.AddItem(Database.GetItem("food_apple"));
            this.AddItem(Database.GetItem("food_apple"));
            this.AddItem(Database.GetItem("food_apple"));

            this.AddItem(Database.GetItem("food_bread"));
            this.AddItem(Database.GetItem("sword_rusty"));
        }

        /// <summary>
        /// Initializes the screen.
        /// </summary>
        public void Init()
        {
            // Flags the world as covered while the screen is open; Quit sets it back to false.
            World.IsScreenCovered = true;

            playersItems = GlobalShare.LocalPlayer.GetItemList();

            // Find which inventory to start with.
            CurrentType = playersItems.Count > 0 ? InventoryType.Player : InventoryType.Locker;

            // Starts in the player pane when the player holds anything, otherwise in the locker
            // pane, even if the locker is empty too.
            this.currentInventory = CurrentType == InventoryType.Locker ? Inventory : playersItems;

            // Start with items that are up top, but more towards the player's items.
            this.Active = true;
            // The cursor and both scroll offsets reset on every opening, so each visit starts at
            // the top of both lists.
            this.itemIndex = 0;
            this.playerLineOffset = 0;
            this.lockerLineOffset = 0;
        }
        #endregion

        #region Update and input handling.
        /// <summary>
        ///  Called everytime item(s) are added to the locker.
        /// </summary>
        public void AddItem(Item item)
        {
            // Figure out if we're adding a stack to an existing one.
            bool foundStack = false;

            // Only Common items stack; any other rarity always gets its own entry, even when an
            // entry with the same ID already exists.
            if (item.Rarity == ItemRarity.Common)
            {
                for (int i = 0; i < this.Inventory.Count; i++)
                {
                    // Matches on both ID and rarity. For example, an existing apple entry of Count
                    // 3 that receives an apple of Count 2 becomes Count 5.
                    if (this.Inventory[i].ID == item.ID && this.Inventory[i].Rarity == item.Rarity)
                    {
                        // Add the stack and break out.
                        foundStack = true;
                        // The existing entry absorbs the count, and the passed-in item object is
                        // not stored in the list.
                        this.Inventory[i].Count += item.Count;
                        break;
                    }
                }
            }

            // We didn't find a stack to add to so we're creating a new one.
            if (!foundStack)
            {
                // A new entry stores the passed object itself, appended to the end of the locker
                // list.
                this.Inventory.Add(item);
            }
        }

        /// <summary>
        /// Called everytime the screen is active to update or check input.
        /// </summary>
        public void Update(float elapsedTime)
        {
            // Each input check below runs in turn within the same frame, so several menu actions
            // reported together are all handled, in this order.
            if (this.Active)
            {
                //
                // First we'll deal with keyboard input.
                //
                if (GlobalShare.InputState.MenuCancel)
                {
                    // Cancel closes the quantity prompt if it is open; otherwise it leaves the
                    // screen. Quit only clears Active, and the remaining checks below still run
                    // this frame.
                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Cancel);
                    if (showMoveCountMenu)
                        showMoveCountMenu = false;
                    else
                    {
                        this.Quit();
                    }
                }

                // Holds the current pane's first visible row. Both the Down and Up branches use it
                // to decide whether to scroll.
                int lowBound;

                if (GlobalShare.InputState.MenuDown)
                {
                    if (showMoveCountMenu)
                    {
                        // Down in the prompt lowers the quantity, stopping at 1.
                        if (moveCount > 1)
                        {
                            moveCount--;
                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                        }
                    }
                    else
                    {
                        // Advance the list down.
                        this.itemIndex++;

                        // Loop back to beginning of list.
                        if (!(this.itemIndex < this.currentInventory.Count))
                        {
                            // Moving past the last entry wraps to the top and scrolls the pane
                            // back to its start. With an empty list the index goes 0 → 1 → 0.
                            itemIndex = 0;
                            if (this.CurrentType == InventoryType.Player)
                                this.playerLineOffset = 0;
                            else
                                this.lockerLineOffset = 0;
                        }

                        // The move sound plays only when there are at least two entries, so the
                        // cursor can actually change.
                        if (this.currentInventory.Count > 1)
                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);

                        // Check the number of items the player is choosing.
                        lowBound = this.CurrentType == InventoryType.Player ? this.playerLineOffset : this.lockerLineOffset;
                        // Scrolls one row once the cursor passes the bottom visible row. For
                        // example, with offset 0 and 8 rows, index 8 > 7 moves the offset to 1 so
                        // rows 1–8 show.
                        if (this.itemIndex > lowBound + LockerScreen.numRows - 1)
                        {
                            // Need to shift the items to show more items.
                            if (this.CurrentType == InventoryType.Player)
                                this.playerLineOffset++;
                            else
                                this.lockerLineOffset++;
                        }
                    }
                }

                if (GlobalShare.InputState.MenuUp)
                {
                    if (showMoveCountMenu)
                    {
                        // Up in the prompt raises the quantity, stopping at the selected stack's
                        // Count.
                        if (moveCount < currentInventory[itemIndex].Count)
                        {
                            moveCount++;
                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                        }
                    }
                    else
                    {
                        // Advance the list below.
                        this.itemIndex--;

                        // Loop back to the end of list.
                        if (this.itemIndex < 0)
                        {
                            // Wrapping to the last entry also scrolls so the final numRows entries
                            // fill the pane. For example, 12 items give index 11 and offset 4
                            // (rows 4–11); fewer than 8 items give offset 0.
                            this.itemIndex = this.currentInventory.Count - 1;
                            if (this.CurrentType == InventoryType.Player)
                                this.playerLineOffset = this.currentInventory.Count < LockerScreen.numRows ? 0 : this.currentInventory.Count - LockerScreen.numRows;
                            else
                                this.lockerLineOffset = this.currentInventory.Count < LockerScreen.numRows ? 0 : this.currentInventory.Count - LockerScreen.numRows;
                        }

                        if (this.currentInventory.Count > 1)
                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);

                        // Check the number of items the player is choosing.
                        lowBound = this.CurrentType == InventoryType.Player ? this.playerLineOffset : this.lockerLineOffset;

                        // Scrolls up one row once the cursor goes above the first visible row.
                        if (this.itemIndex < lowBound)
                        {
                            // Need to shift the items to show more items.
                            if (this.CurrentType == InventoryType.Player)
                                this.playerLineOffset--;
                            else
                                this.lockerLineOffset--;
                        }
                    }
                }

                // Left switches to the player pane only from the locker pane, and only if the
                // player holds something.
                if (GlobalShare.InputState.MenuLeft)
                {
                    if (!showMoveCountMenu)
                    {
                        // Move left the menus.
                        if (this.CurrentType == InventoryType.Locker && this.playersItems.Count > 0)
                        {
                            // Swaching between player and world. (Player to Locker)
                            this.CurrentType = InventoryType.Player;
                            this.currentInventory = this.playersItems;
                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);

                            // Adjust the item index so the user isn't confused.
                            int newIndex = this.playerLineOffset + (this.itemIndex - this.lockerLineOffset);
                            // Keeps the highlight on the same screen row. For example, locker
                            // offset 2 and index 5 (row 3) with player offset 0 give player index
                            // 3. The result is clamped to the player's list, but the player offset
                            // is left unchanged.
                            if (newIndex > this.playersItems.Count - 1)
                                this.itemIndex = this.playersItems.Count - 1;
                            else if (newIndex < 0)
                                this.itemIndex = 0;
                            else
                                this.itemIndex = newIndex;
                        }
                    }
                }

                // Right mirrors Left: it switches to the locker pane only from the player pane,
                // and only if the locker is non-empty.
                if (GlobalShare.InputState.MenuRight)
                {
                    if (!showMoveCountMenu)
                    {
                        // Move right the menus.
                        if (this.CurrentType == InventoryType.Player && this.Inventory.Count > 0)
                        {
                            // Swaching between world and player. (Locker to Player)
                            this.CurrentType = InventoryType.Locker;
                            this.currentInventory = this.Inventory;
                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);

                            // Adjust the item index so the user isn't confused.
                            int newIndex = this.lockerLineOffset + (this.itemIndex - this.playerLineOffset);
                            // Same row-preserving mapping as the Left branch, clamped to the
                            // locker's last entry.
                            if (newIndex > this.Inventory.Count - 1)
                                this.itemIndex = this.Inventory.Count - 1;
                            else if (newIndex < 0)
                                this.itemIndex = 0;
                            else
                                this.itemIndex = newIndex;
                        }
                    }
                }

                // Select either commits the open prompt or starts a move for the highlighted
                // entry.
                if (GlobalShare.InputState.MenuSelect)
                {
                    // Commits moveCount from the selected pane to the other one.
                    if (showMoveCountMenu)
                    {
                        // Actually move the items.
                        if (CurrentType == InventoryType.Player)
                            MoveItemToLocker();
                        else
                            MoveItemToPlayer();
                    }
                    else
                    {
                        // Check to see what the current inventory state is.
                        if (this.CurrentType == InventoryType.Player)
                        {
                            // Nothing happens on an empty pane, so itemIndex is only used here
                            // while it indexes a real entry.
                            if (playersItems.Count > 0)
                            {
                                // Stacks of more than one open the prompt preset to the whole
                                // stack. A single item skips the prompt and moves at once with
                                // moveCount 1.
                                if (currentInventory[itemIndex].Count > 1)
                                {
                                    showMoveCountMenu = true;
                                    // The prompt starts at the full stack, so an immediate Select
                                    // moves everything.
                                    moveCount = currentInventory[itemIndex].Count;
                                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Accept);
                                }
                                else
                                {
                                    // Just one. Set to default.
                                    moveCount = 1;
                                    MoveItemToLocker();
                                }
                            }
                        }
                        else
                        {
                            // Same flow as the player branch, for the locker pane.
                            if (Inventory.Count > 0)
                            {
                                if (currentInventory[itemIndex].Count > 1)
                                {
                                    showMoveCountMenu = true;
                                    moveCount = currentInventory[itemIndex].Count;
                                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Accept);
                                }
                                else
                                {
                                    // Just one. Set to default.
                                    moveCount = 1;
                                    MoveItemToPlayer();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves moveCount units of the highlighted locker entry to the player. Only Update calls
        /// it, and only while the locker pane is selected, so itemIndex indexes Inventory here.
        /// </summary>
        private void MoveItemToPlayer()
        {
            #region Player stuff
            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Accept);

            // Create a temporary item so we know how to stack it from nothing or down.
            Item tempItem = Inventory[itemIndex];
            // Moving the whole stack removes the entry and hands that same object to the player.
            // Otherwise Split(moveCount) produces the item handed over, and the locker entry stays
            // in the list.
            if (moveCount == tempItem.Count)
            {
                // We're moving everything.
                this.Inventory.RemoveAt(this.itemIndex);

                // Adjust cursor!
                if (this.itemIndex > this.Inventory.Count - 1)
                    this.itemIndex = this.Inventory.Count - 1;

                // Adjust line offset.
                if (this.lockerLineOffset > 0 && this.lockerLineOffset + LockerScreen.numRows > this.Inventory.Count)
                    this.lockerLineOffset--;
            }
            else
            {
                // The locker entry keeps its place, so the cursor and offset need no change on
                // this path.
                tempItem = Inventory[itemIndex].Split(moveCount);
            }

            // The player's list is fetched again after AddItem, so playersItems reflects the
            // player's state after the item is added.
            GlobalShare.LocalPlayer.AddItem(tempItem);
            playersItems = GlobalShare.LocalPlayer.GetItemList();
            #endregion
            #region World stuff
            // An emptied locker hands the cursor to the player pane, clamped to the player's last
            // entry.
            if (this.Inventory.Count == 0)
            {
                // There's no items so we need to toggle to the player inventory.
                this.CurrentType = InventoryType.Player;
                this.currentInventory = playersItems;
                if (itemIndex > playersItems.Count - 1)
                    this.itemIndex = playersItems.Count - 1;
            }
            // Clamping after removing the only entry can leave -1; this puts the cursor back at 0.
            if (itemIndex < 0) itemIndex = 0;

            // Toggle off count screen.
            this.showMoveCountMenu = false;
            #endregion
        }

        /// <summary>
        /// Moves moveCount units of the highlighted player entry into the locker. Only Update calls
        /// it, and only while the player pane is selected, so currentInventory here is
        /// playersItems.
        /// </summary>
        private void MoveItemToLocker()
        {
            #region Player stuff
            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Accept);

            // Create a temporary item so we know how to stack it from nothing or down.
            Item tempItem = currentInventory[itemIndex];
            // For a whole stack the item is taken from the player through RemoveItem and also
            // removed from playersItems, since that list is not fetched again in this method. The
            // removed object then goes to AddItem.
            if (moveCount == tempItem.Count)
            {
                // We're moving it all.
                GlobalShare.LocalPlayer.RemoveItem(playersItems[itemIndex]);
                // Removing the last entry moves the cursor up one. Removing the only entry leaves
                // -1, which is fixed below.
                playersItems.RemoveAt(itemIndex);

                // Adjust cursor!
                if (itemIndex > playersItems.Count - 1)
                    this.itemIndex = playersItems.Count - 1;

                // Adjust line offset.
                if (playerLineOffset > 0 && playerLineOffset + LockerScreen.numRows > playersItems.Count)
                    playerLineOffset--;
            }
            else
            {
                // For a partial amount, the object returned by Split goes to the locker while the
                // player's entry stays in place.
                tempItem = playersItems[itemIndex].Split(moveCount);
            }

            // Goes through the stacking rule, so a Common item joins a matching locker entry
            // rather than adding a row.
            AddItem(tempItem);
            #endregion
            #region World stuff.
            // Once the player has nothing left, control switches to the locker pane, clamped to
            // its last entry.
            if (playersItems.Count == 0)
            {
                // There's no items so we need to toggle to the inventory.
                CurrentType = InventoryType.Locker;
                currentInventory = Inventory;
                if (itemIndex > Inventory.Count - 1)
                    this.itemIndex = Inventory.Count - 1;
            }
            if (itemIndex < 0) itemIndex = 0;

            // Toggle off count screen.
            this.showMoveCountMenu = false;
            #endregion
        }

        /// <summary>
        ///  Called to quit the screen and disable any input.
        /// </summary>
        public void Quit()
        {
            // Re-enables both hand inputs for the player and uncovers the world before
            // deactivating the screen.
            GlobalShare.LocalPlayer.Input.IsUsingRightHand = true;
            GlobalShare.LocalPlayer.Input.IsUsingLeftHand = true;
            World.IsScreenCovered = false;
            this.Active = false;

            // Player could have equiped or unequipped an item so we clear the list.
            this.playersItems.Clear();
        }
        #endregion

        #region Drawing the screen.
        /// <summary>
        ///  Called to draw the locker screen.
        /// </summary>
        public void Draw(SpriteBatch sb)
        {
            // Init must have run before the first draw; Active stays false until then, so this
            // early return keeps currentInventory from being read while still null.
            if (!this.Active) return;
            // Covers background.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), ColorPalette.UIBlack * 0.9f);

            // Drawing the player inventory.
            DrawInventory(sb, InventoryType.Player, Database.GetString("Gen_Inventory"), playersItems, new Vector2(26.0f, 24.0f), this.playerLineOffset);

            // Wolrd inventory.
            DrawInventory(sb, InventoryType.Locker, Database.GetString("Locker"), Inventory, new Vector2(172.0f, 24.0f), this.lockerLineOffset);

            // Deal with selective arrows.
            float sine = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 4));
            // Both pane arrows default to 40% white. Only the active pane's arrow pulses, and only
            // when that pane has items.
            Color colorA = Color.White * 0.4f, colorB = Color.White * 0.4f;

            // The pulse is |sin(4t)|, which sweeps 0 → 1 → 0 about every 0.79 s, blending from
            // white to red.
            if (currentInventory.Count > 0)
            {
                if (this.CurrentType == InventoryType.Player)
                    colorA = Color.Lerp(Color.White, ColorPalette.UIRed, sine);
                else
                    colorB = Color.Lerp(Color.White, ColorPalette.UIRed, sine);
            }

            // Arrow left.
            sb.Draw(GlobalShare.SharedContent.Load<Texture2D>("Textures/UI/statarrows"), new Vector2(151.0f, 63.0f), new Rectangle(0, 0, 8, 8), colorA, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 1.0f);

            // Arrow right.
            sb.Draw(GlobalShare.SharedContent.Load<Texture2D>("Textures/UI/statarrows"), new Vector2(167.0f, 100.0f), new Rectangle(0, 0, 8, 8), colorB, (float)Math.PI, Vector2.Zero, 2.0f, SpriteEffects.None, 1.0f);

            //
            // Item description.
            //

            // Description group.
            Point descBox = new Point(267, 19);
            // Description strip of 267×19 px at (26,136); the rectangles below draw its tinted
            // fill and four one-pixel edges.
            int descBoxLeft = 26, descBoxTop = 136;
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(descBoxLeft - 1, descBoxTop + 1, descBox.X + 3, descBox.Y - 1), ColorPalette.UIBlueOutlines * 0.5f);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(descBoxLeft - 2, descBoxTop + 1, 1, descBox.Y - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(descBoxLeft - 1, descBoxTop, descBox.X + 3, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(descBoxLeft + descBox.X + 2, descBoxTop + 1, 1, descBox.Y - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(descBoxLeft - 1, descBoxTop + descBox.Y, descBox.X + 3, 1), ColorPalette.UIBlueOutlines);
            // Inner divider 218 px in, separating the description from the weight and value column
            // that starts at +221.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(descBoxLeft + 218, descBoxTop + 1, 1, descBox.Y - 1), ColorPalette.UIBlueOutlines);

            if (currentInventory.Count > 0)
            {
                // itemIndex is valid here because every move clamps it whenever the selected list
                // is non-empty.
                Item theItem = currentInventory[itemIndex];
                if (theItem.Texture != null)
                    sb.Draw(theItem.Texture, new Vector2(descBoxLeft, descBoxTop + 2), theItem.SourceRectangle, Color.White);
                sb.DrawString(GlobalShare.DebugFont, theItem.Description, new Vector2(descBoxLeft + 19, descBoxTop + 3), Color.White);
                sb.DrawString(GlobalShare.DebugFont, Database.GetString("Gen_Wt"), new Vector2(descBoxLeft + 222, descBoxTop - 1), ColorPalette.UIPeach);
                sb.DrawString(GlobalShare.DebugFont, Database.GetString("Gen_Val"), new Vector2(descBoxLeft + 221, descBoxTop + 8), ColorPalette.UIPeach);
                sb.DrawString(GlobalShare.DebugFont, theItem.TotalWeight.ToString(), new Vector2(descBoxLeft + 241, descBoxTop - 1), Color.White);
                sb.DrawString(GlobalShare.DebugFont, theItem.Value.ToString(), new Vector2(descBoxLeft + 241, descBoxTop + 8), Color.White);
            }

            // Directions and keys.
            int drawOffset = ButtonHelper.DrawButton(sb, new Vector2(24, descBoxTop + 22), InputAction.Cancel, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Back"), ButtonHelper.ButtonAlignment.Left);
            // The accept prompt is shown only when the active pane has something to move.
            if ((CurrentType == InventoryType.Player && playersItems.Count > 0) || (CurrentType == InventoryType.Locker && Inventory.Count > 0))
                ButtonHelper.DrawButton(sb, new Vector2(24 + drawOffset + 8, descBoxTop + 22), InputAction.Accept, GlobalShare.DebugFont, Color.White, Database.GetString("Label_MoveItem"), ButtonHelper.ButtonAlignment.Left);

            // Carry weight calc.
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("StatScreen_CarryWt"), new Vector2(220.0f, descBoxTop + 20), ColorPalette.UIBlueText);
            // Shown as "encumbrance/capacity".
            string weightString = GlobalShare.LocalPlayer.CarryEncumberance + "/" + GlobalShare.LocalPlayer.CarryWeight;
            // The measured width right-aligns the text to the description box's right edge: 26 +
            // 267 + 4 = 297 px.
            int weightLength = (int)GlobalShare.DebugFont.MeasureString(weightString).X;
            // Pulses at twice the arrow rate, and only while the player is encumbered.
            float encumberanceLerp = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 8));
            Color encumberanceColor = GlobalShare.LocalPlayer.IsEncumbered ? Color.Lerp(Color.White, ColorPalette.UIRed, encumberanceLerp) : Color.White;
            sb.DrawString(GlobalShare.DebugFont, weightString, new Vector2((descBoxLeft + descBox.X + 4) - weightLength, descBoxTop + 20), encumberanceColor);

            //
            // Count menu.
            //
            if (showMoveCountMenu)
                DrawMoveMenu(sb, currentInventory[itemIndex]);
        }

        /// <summary>
        /// Draws one pane: its title, frame, header bar, scroll thumb and up to numRows entries
        /// starting at inventoryLineOffset. The cursor highlight appears only when type matches
        /// CurrentType.
        /// </summary>
        private void DrawInventory(SpriteBatch sb, InventoryType type, string name, List<Item> listToDraw, Vector2 basePosition, int inventoryLineOffset)
        {
            // Inventory title.
            sb.DrawString(GlobalShare.Font_Ceriph0763, name, new Vector2(basePosition.X, 11.0f), ColorPalette.UIWhite);

            // Frame size in pixels; the rectangles below draw its top, right and bottom edges
            // around basePosition.
            Point borderSize = new Point(120, 110);

            // Inventory frame left.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)basePosition.X - 2, (int)basePosition.Y + 1, 1, borderSize.Y - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)basePosition.X - 1, (int)basePosition.Y, borderSize.X + 3, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)basePosition.X + borderSize.X + 2, (int)basePosition.Y + 1, 1, borderSize.Y - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)basePosition.X - 1, (int)basePosition.Y + borderSize.Y, borderSize.X + 3, 1), ColorPalette.UIBlueOutlines);

            // Header line break.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)basePosition.X - 1, (int)basePosition.Y + 12, borderSize.X + 3, 1), ColorPalette.UIBlueOutlines);

            // Header group.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)basePosition.X - 1, (int)basePosition.Y + 1, borderSize.X + 3, 11), ColorPalette.UIBlueOutlines * 0.5f);

            // Inventory bar.
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Gen_Item"), new Vector2(basePosition.X + 4.0f, basePosition.Y), Color.White);

            // Draw inventory.
            Vector2 inventoryPos = new Vector2(basePosition.X + 4.0f, basePosition.Y + 13.0f);

            // Scroll bar calculations.
            int itemCount = listToDraw.Count;
            // The track starts 14 px below the pane's top edge, under the header.
            int scrollBarOffset = 14; // Relative to the basePosition.
            // 110 − 1 − 14 gives a 95 px track.
            int scrollBarTrackHeight = (borderSize.Y - 1) - scrollBarOffset; // Full line.
            // Thumb height is the visible fraction of the list. For example, 16 items give
            // floor(95 × 8/16) = 47 px; 4 items give 190, clamped to 95; 200 items give 3, raised
            // to the 4 px minimum.
            int scrollBarThumbHeight = (int)Math.Floor(scrollBarTrackHeight * ((float)8 / itemCount)); // Percentage.
            
            // Clamp the thumb size.
            if (scrollBarThumbHeight > scrollBarTrackHeight)
                scrollBarThumbHeight = scrollBarTrackHeight;
            else if (scrollBarThumbHeight < 4)
                scrollBarThumbHeight = 4;
            
            // Calculate thumb position.
            int scrollBarThumbPosition = ((int)basePosition.Y + scrollBarOffset) + (int)(scrollBarTrackHeight * (inventoryLineOffset / (float)itemCount));
            // The lowest top edge that still keeps the whole thumb on the track. With 16 items and
            // offset 8, the thumb top is base + 14 + 47, under the limit base + 14 + 95 − 47.
            int maximumThumbPosition = (int)basePosition.Y + scrollBarOffset + scrollBarTrackHeight - scrollBarThumbHeight;

            // Correct thumb overflow.
            if (scrollBarThumbPosition > maximumThumbPosition)
                scrollBarThumbPosition = maximumThumbPosition;

            // draw the scroll bar thumb.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)basePosition.X + borderSize.X - 3, scrollBarThumbPosition, 4, scrollBarThumbHeight), ColorPalette.UIPeach);

            if (listToDraw.Count > 0)
            {
                // Visible window from the offset, cut at the list end. For example, offset 4 with
                // 10 items draws indices 4–9.
                int firstIndex = inventoryLineOffset, lastIndex = firstIndex + LockerScreen.numRows;

                if (lastIndex > listToDraw.Count)
                    lastIndex = listToDraw.Count;

                for (int i = firstIndex; i < lastIndex; i++)
                {
                    // Two overlapping red rectangles, 112×11 and 114×9, give the highlight notched
                    // corners.
                    if (this.itemIndex == i && this.CurrentType == type)
                    {
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)inventoryPos.X - 2, (int)inventoryPos.Y + 1, 112, 11), ColorPalette.UIRed);
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)inventoryPos.X - 3, (int)inventoryPos.Y + 2, 114, 9), ColorPalette.UIRed);
                    }
                    sb.DrawString(GlobalShare.DebugFont, listToDraw[i].DisplayName, inventoryPos, listToDraw[i].NameColor);
                    // Rows are spaced 12 px apart, so 8 rows plus the 13 px header fit inside the
                    // 110 px frame.
                    inventoryPos.Y += 12.0f;
                }
            }
        }

        /// <summary>
        /// Draws the quantity prompt over a darkened screen: the item name centered in a 150×60 box
        /// at (95,45), moveCount at double size, and arrows lit only when the matching Up or Down
        /// step is allowed.
        /// </summary>
        private void DrawMoveMenu(SpriteBatch sb, Item item)
        {
            int drawOffset = 24;
            int buttonSpacing = 6;

            // Starting position.
            Point infoBox = new Point(95, 45);

            // Group box.
            Point box = new Point(150, 60);

            // Darken background.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), Color.Black * 0.85f);

            // Background box.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(infoBox.X + 1, infoBox.Y + 1, box.X - 2, box.Y - 1), Color.Black);

            // Outline group.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(infoBox.X + 1, infoBox.Y, box.X - 2, 1), ColorPalette.UIBlueOutlines);
            // Bottom edge; the top edge above and the side edges below are drawn separately so the
            // corners stay open.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(infoBox.X + 1, infoBox.Y + box.Y, box.X - 2, 1), ColorPalette.UIBlueOutlines);

            // Header line break.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(infoBox.X + 1, infoBox.Y + 14, box.X - 2, 1), ColorPalette.UIBlueOutlines);

            // Outline groups left and right.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(infoBox.X, infoBox.Y + 1, 1, box.Y - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(infoBox.X + box.X - 1, infoBox.Y + 1, 1, box.Y - 1), ColorPalette.UIBlueOutlines);

            // Draw the header.
            int nameLength = (int)GlobalShare.Font_Ceriph0763.MeasureString(item.Name).X;
            // Centers the name by subtracting half its measured width from the box's midpoint.
            sb.DrawString(GlobalShare.Font_Ceriph0763, item.Name, new Vector2(infoBox.X + (box.X / 2) - (nameLength / 2), infoBox.Y + 1), item.NameColor);

            // Draw count.
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Locker_MoveHowMany"), new Vector2(infoBox.X + 17, infoBox.Y + 24), ColorPalette.UIWhite);
            // The width is doubled because the number is drawn at scale 2, which right-aligns it
            // against x + 110, where the arrows start.
            int digitOffset = (int)GlobalShare.DebugFont.MeasureString(moveCount.ToString()).X * 2;
            sb.DrawString(GlobalShare.DebugFont, moveCount.ToString(), new Vector2(infoBox.X + 110 - digitOffset, infoBox.Y + 16), Color.White, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 1.0f);
            #region Arrow drawing
            // Each arrow is four one-pixel rows of width 1, 3, 5 and 7. The up arrow's rows widen
            // downward, and the down arrow's are stacked in reverse.
            int arrowRight = infoBox.X + 110, arrowUp = infoBox.Y + 20;
            // Red when Up can still raise the count, the same limit Update applies; otherwise
            // dimmed.
            Color arrowColorA = moveCount < item.Count ? ColorPalette.UIRed : Color.White * 0.5f;
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowRight + 5, arrowUp + 4, 1, 1), arrowColorA);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowRight + 4, arrowUp + 5, 3, 1), arrowColorA);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowRight + 3, arrowUp + 6, 5, 1), arrowColorA);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowRight + 2, arrowUp + 7, 7, 1), arrowColorA);

            int arrowDown = infoBox.Y + 26;
            // Red when Down can still lower the count, matching Update's floor of 1.
            Color arrowColorB = moveCount > 1 ? ColorPalette.UIRed : Color.White * 0.5f;
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowRight + 5, arrowDown + 7, 1, 1), arrowColorB);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowRight + 4, arrowDown + 6, 3, 1), arrowColorB);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowRight + 3, arrowDown + 5, 5, 1), arrowColorB);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowRight + 2, arrowDown + 4, 7, 1), arrowColorB);
            #endregion

            // Directions and keys.
            drawOffset = infoBox.X + 4;
            // Each DrawButton result is added to drawOffset, so the second button starts after the
            // first plus buttonSpacing.
            drawOffset += ButtonHelper.DrawButton(sb, new Vector2(drawOffset, infoBox.Y + 48), InputAction.Cancel, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Back"), ButtonHelper.ButtonAlignment.Left);
            drawOffset += buttonSpacing;
            drawOffset += ButtonHelper.DrawButton(sb, new Vector2(drawOffset, infoBox.Y + 48), InputAction.Accept, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Drop"), ButtonHelper.ButtonAlignment.Left);
        }
        #endregion

        #region Obligatory helpers.
        /// <summary>
        ///  Used to park the inevitable enumeration.
        /// </summary>
        private enum InventoryType
        {
            /// <summary>
            /// Locker pairs with Inventory and lockerLineOffset; Player pairs with playersItems and
            /// playerLineOffset.
            /// </summary>
            Locker,
            Player
        }
        #endregion
    }
}
