/*
 * Runs the in-game menu opened when the player interacts with an NPC. A top menu of four options
 * leads to paged dialogue, a buy list drawn from the NPC's stock, or a sell list built from the
 * player's tradeable items. Init opens the menu and Quit closes it, and in between Update handles
 * input and timing while Draw renders, with both reading the same state fields: the current
 * screen, the selection indices, and the confirm and details flags. Update moves gold and items
 * between GlobalShare.LocalPlayer and the NPC, fires quest events for the mining company NPC, and
 * reveals dialogue one character at a time. FormatNextLine word-wraps dialogue into
 * dialogueRectangle and pushes text that does not fit into a new entry after the current line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Chasm.Gameplay
{
    /// <summary>
    /// Holds the whole state of one NPC interaction; Init resets the screen, selection and list
    /// position each time it is opened for an NPC.
    /// </summary>
    public class NPCMenu
    {
        #region Fields

        /// <summary>
        /// True between Init and Quit; Update does nothing and Draw returns early while it is
        /// false.
        /// </summary>
        public bool Active;
        /// <summary>
        /// Seconds between revealed dialogue characters. Update reveals at most one character per
        /// call, so at about 0.0167 s per update the timer first reaches 0.03 on every second call,
        /// giving roughly 30 characters a second.
        /// </summary>
        private const float dialogSpeed = 0.03f;
        /// <summary>
        /// Played when a sale completes; buyItemSFX is played when a purchase completes.
        /// </summary>
        private SoundEffect sellItemSFX;
        private SoundEffect buyItemSFX;

        /// <summary>
        /// Sprite sheet for the small trend markers beside names in the shop list.
        /// </summary>
        private Texture2D _statTriangle;
        /// <summary>
        /// Three 8x8 cells side by side at x 0, 8 and 16, used by DrawDetails for unchanged, higher
        /// and lower stat values.
        /// </summary>
        private Texture2D _textureStatArrows;

        /// <summary>
        /// Selected row in currentInventory; Down, Up and the purchase and sale code keep it inside
        /// the visible window.
        /// </summary>
        private int inventoryIndex = 0;
        /// <summary>
        /// First of the eight visible rows; DrawShop shows rows inventoryLineOffset through
        /// inventoryLineOffset + 7.
        /// </summary>
        private int inventoryLineOffset = 0;
        /// <summary>
        /// Highlighted entry of topLevelMenu: 0 Talk, 1 Buy, 2 Sell, 3 Leave, matching the values
        /// the Select handler tests.
        /// </summary>
        private int itemIndex;
        /// <summary>
        /// NPC set by Init; stock, name, trade types and the mining company quest checks all go
        /// through it.
        /// </summary>
        private NPC npc;
        /// <summary>
        /// Screen currently shown; Update and Draw both branch on it.
        /// </summary>
        private NPCMenuOption menu;
        /// <summary>
        /// Quantity prompt overlay; Select opens it on the first press and completes the trade on
        /// the second.
        /// </summary>
        private bool showTransactionConfirm = false;
        /// <summary>
        /// Stat comparison overlay; while it is shown, Up and Down do nothing and Cancel closes it
        /// before anything else.
        /// </summary>
        private bool showDetails = false;
        /// <summary>
        /// Quantity chosen in the prompt, kept between 1 and maxTransactionCount by the Down and Up
        /// handlers.
        /// </summary>
        private int transactionCount;
        /// <summary>
        /// Upper bound for transactionCount, set when the prompt opens.
        /// </summary>
        private int maxTransactionCount;
        /// <summary>
        /// Player's tradeable items, rebuilt each time the Sell screen opens and cleared by Quit;
        /// sold stacks are removed from it directly.
        /// </summary>
        private List<Item> playersItemsToSell;
        /// <summary>
        /// Refers to either npc.Inventory (Buy) or playersItemsToSell (Sell), so navigation and
        /// DrawShop work on one list and see removals made through the original.
        /// </summary>
        private List<Item> currentInventory;

        //Dialogue
        private List<string> dialogueLines;
        /// <summary>
        /// Index in dialogueLines of the entry being shown; FormatNextLine inserts overflow text
        /// right after it.
        /// </summary>
        private int currentLineIndex;
        /// <summary>
        /// Full wrapped text of the current page, including newlines.
        /// </summary>
        private StringBuilder formattedDialogueLine;
        /// <summary>
        /// Prefix of formattedDialogueLine shown so far; the page counts as finished once the two
        /// lengths match.
        /// </summary>
        private StringBuilder revealedDialogueLine;
        /// <summary>
        /// Scratch buffer for the line FormatNextLine is currently filling.
        /// </summary>
        private StringBuilder constuctionDialogueLine;
        /// <summary>
        /// Time since the last character was revealed, reset to 0 on each reveal and on each new
        /// page.
        /// </summary>
        private float dialogTimer;
        /// <summary>
        /// Position in formattedDialogueLine of the next character to reveal.
        /// </summary>
        private int dialogueCharIndex;

        /// <summary>
        /// Labels are looked up once when the instance is created; their order must match the
        /// itemIndex values checked in Update.
        /// </summary>
        private string[] topLevelMenu = new string[]{Database.GetString("NPC_Talk"),
                                                    Database.GetString("NPC_Buy"), 
                                                    Database.GetString("NPC_Sell"), 
                                                    Database.GetString("NPC_Leave")};

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Loads the buy and sell sounds and both stat textures through GlobalShare.SharedContent;
        /// the sell list starts with room for 50 items and grows if needed.
        /// </summary>
        public NPCMenu()
        {
            //Player dependant items to sell, or ('buyback')
            playersItemsToSell = new List<Item>(50);
            revealedDialogueLine = new StringBuilder();
            formattedDialogueLine = new StringBuilder();
            constuctionDialogueLine = new StringBuilder();
            sellItemSFX = GlobalShare.SharedContent.Load<SoundEffect>(@"Audio\coindrop");
            buyItemSFX = GlobalShare.SharedContent.Load<SoundEffect>(@"Audio\BUY-2");
            _statTriangle = GlobalShare.SharedContent.Load<Texture2D>(@"Textures\UI\stat-triangle");
            _textureStatArrows = GlobalShare.SharedContent.Load<Texture2D>(@"Textures\UI\statarrows");
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Handles one frame of input. Cancel, Down, Up and Select are checked one after another in
        /// the same call, so each block sees any state an earlier block changed; after them come
        /// the details key check and the dialogue reveal timer.
        /// </summary>
        public void Update(float elapsedTime)
        {
            if (Active)
            {
                // Cancel has branches only for the top, Buy and Sell screens, so it does nothing
                // while dialogue is shown.
                if (GlobalShare.InputState.MenuCancel)
                {
                    if (menu == NPCMenuOption.Top)
                    {
                        // Quit releases IgnoreInput and marks the hand and action inputs as in use
                        // before the cancel sound plays.
                        Quit();
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Cancel);
                    }
                    else if (menu == NPCMenuOption.Buy || menu == NPCMenuOption.Sell)
                    {
                        // Closes the innermost layer: details first, then the quantity prompt, and
                        // only when neither is open does it go back to the top screen.
                        if (showDetails)
                            showDetails = false;
                        else
                            if (showTransactionConfirm == false)
                                menu = NPCMenuOption.Top;
                            else
                                showTransactionConfirm = false;

                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Cancel);
                    }
                }
                // Down wraps the top menu, lowers the quantity in the prompt, or moves the list
                // selection down; it is ignored while details are shown.
                if (GlobalShare.InputState.MenuDown)
                {
                    if (menu == NPCMenuOption.Top)
                    {
                        itemIndex++;

                        // Moving below Leave wraps to Talk.
                        if (itemIndex >= topLevelMenu.Length)
                            itemIndex = 0;

                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                    }
                    else if (menu == NPCMenuOption.Buy || menu == NPCMenuOption.Sell)
                    {
                        if (showDetails)
                        {
                        }
                        else if (showTransactionConfirm)
                        {
                            // The quantity never drops below 1, and no sound plays at that limit.
                            if (transactionCount > 1)
                            {
                                transactionCount--;
                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                            }
                        }
                        else
                        {
                            // Moving past the last row wraps to the first and scrolls the window
                            // back to the top; with an empty list the index returns to 0.
                            inventoryIndex++;
                            if (inventoryIndex >= currentInventory.Count)
                            {
                                inventoryIndex = 0;
                                inventoryLineOffset = 0;
                            }
                            // The move sound plays only when there are rows to move through.
                            if (currentInventory.Count > 0)
                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                            // The window ends seven rows below the offset. Example: at offset 0,
                            // moving from row 7 to row 8 gives 8 > 7, so the offset becomes 1 and
                            // rows 1 to 8 are shown.
                            int bottomLine = inventoryLineOffset + 7;
                            if (inventoryIndex > bottomLine)
                            {
                                inventoryLineOffset++;
                            }
                        }
                    }
                }
                // Up mirrors Down: it wraps the top menu, raises the quantity toward
                // maxTransactionCount, or moves the list selection up.
                if (GlobalShare.InputState.MenuUp)
                {
                    if (menu == NPCMenuOption.Top)
                    {
                        itemIndex--;

                        // Moving above Talk wraps to Leave.
                        if (itemIndex < 0)
                            itemIndex = topLevelMenu.Length - 1;

                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                    }
                    else if (menu == NPCMenuOption.Buy || menu == NPCMenuOption.Sell)
                    {
                        if (showDetails)
                        {
                        }
                        else if (showTransactionConfirm)
                        {
                            // In Buy the cap reflects both gold and stock; in Sell it equals the
                            // stack size.
                            if (transactionCount < maxTransactionCount)
                            {
                                transactionCount++;
                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                            }
                        }
                        else
                        {
                            inventoryIndex--;
                            if (inventoryIndex < 0)
                            {
                                // Wrapping from the first row to the last scrolls so the last row
                                // sits at the bottom of the window. Example: 12 items give index
                                // 11 and offset 4, showing rows 4 to 11; with fewer than 8 items
                                // everything fits and the offset stays 0.
                                inventoryIndex = currentInventory.Count - 1;
                                if (currentInventory.Count < 8)
                                    inventoryLineOffset = 0;
                                else
                                    inventoryLineOffset = currentInventory.Count - 8;
                            }
                            if (currentInventory.Count > 0)
                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                            // Scroll up one row when the selection moves above the window.
                            if (inventoryIndex < inventoryLineOffset)
                            {
                                inventoryLineOffset--;
                            }
                        }
                    }
                }

                if (GlobalShare.InputState.MenuSelect)
                {
                    // On the dialogue screen Select finishes the page, moves to the next entry, or
                    // ends the conversation, in that order of preference.
                    if (menu == NPCMenuOption.Talk)
                    {
                        //Skip to end of line if it's not revealed
                        if (revealedDialogueLine.Length < formattedDialogueLine.Length)
                        {
                            // Copies the whole formatted page at once; the reveal loop below then
                            // stops because the lengths match.
                            revealedDialogueLine.Remove(0, revealedDialogueLine.Length);
                            revealedDialogueLine.Append(formattedDialogueLine); ;
                        }
                        //Go to next line if possible
                        else if (currentLineIndex < dialogueLines.Count - 1)
                        {
                            // Next entry: reset the timer and reveal position, wrap the new text
                            // (which may insert another entry after it), and clear the shown text
                            // so it reveals from the start.
                            currentLineIndex++;
                            dialogTimer = 0;
                            dialogueCharIndex = 0;
                            FormatNextLine(dialogueLines[currentLineIndex]);
                            revealedDialogueLine.Remove(0, revealedDialogueLine.Length);
                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Accept);
                        }
                        //Return to top-level menu
                        else
                        {
                            // At the end of the dialogue with the mining company NPC the talk
                            // event is reported; if the follow-up task is current, it is reported
                            // too and the player receives the mine key with a status message and
                            // pickup sound.
                            if (npc.Type == NPC.NPCType.MiningCompany)
                            {
                                QuestManager.EventHappened("talk_to_mine_mgr");
                                if (QuestManager.GetCurrentTasks().Contains("talk_to_mine_mgr2"))
                                {
                                    QuestManager.EventHappened("talk_to_mine_mgr2");
                                    GlobalShare.LocalPlayer.AddItem(Database.GetItem("key_mine"));
                                    GlobalShare.World.MessageDisplay.AddStatusMessage("Mine Key");
                                    GlobalShare.SharedContent.Load<SoundEffect>(@"Audio\eq_pickup").Play(.14f, 0f, 0f);
                                }
                            }

                            // Every finished conversation returns to the top screen.
                            menu = NPCMenuOption.Top;
                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Accept);
                        }
                    }
                    else if (menu == NPCMenuOption.Top)
                    {
                        // The accept sound plays for every top-level choice, including Leave.
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Accept);
                        if (itemIndex == 0)  //Talk
                        {
                            // Before talking to the mining company NPC, the knife tasks advance if
                            // their conditions already hold: owning sword_rusty completes the
                            // locker task, and having it equipped completes the equip task.
                            if (npc.Type == NPC.NPCType.MiningCompany)
                            {
                                if (QuestManager.GetCurrentTasks().Contains("get_knife_from_locker"))
                                    if (GlobalShare.LocalPlayer.IsItemOwned("sword_rusty"))
                                        QuestManager.EventHappened("get_knife_from_locker");
                                if (QuestManager.GetCurrentTasks().Contains("equip_knife"))
                                    if (GlobalShare.LocalPlayer.IsItemEquipped("sword_rusty"))
                                        QuestManager.EventHappened("equip_knife");
                            }

                            // dialogueLines and currentLineIndex must be set before
                            // FormatNextLine, since it inserts overflow text at currentLineIndex +
                            // 1 in dialogueLines.
                            menu = NPCMenuOption.Talk;
                            dialogueLines = Database.GetDialogue(npc.Name);
                            currentLineIndex = 0;
                            dialogueCharIndex = 0;
                            dialogTimer = 0;
                            FormatNextLine(dialogueLines[currentLineIndex]);
                            revealedDialogueLine.Remove(0, revealedDialogueLine.Length);
                        }
                        // Buy works directly on the NPC's stock list, starting from the first row.
                        if (itemIndex == 1)
                        {
                            menu = NPCMenuOption.Buy;
                            inventoryIndex = 0;
                            inventoryLineOffset = 0;
                            currentInventory = npc.Inventory;
                        }
                        else if (itemIndex == 2)
                        {
                            menu = NPCMenuOption.Sell;
                            inventoryIndex = 0;
                            inventoryLineOffset = 0;
                            // Gathers every player item whose type the NPC trades, then drops
                            // empty placeholder entries. The loop walks backwards so RemoveAt does
                            // not shift entries that are still to be checked.
                            playersItemsToSell.Clear();
                            for (int i = 0; i < npc.ItemTypesForTrade.Count; i++)
                                playersItemsToSell.AddRange(GlobalShare.LocalPlayer.GetItemListByType(npc.ItemTypesForTrade[i]));
                            for (int i = playersItemsToSell.Count - 1; i > -1; i--)
                                if (playersItemsToSell[i].IsEmptyPlaceholder)
                                    playersItemsToSell.RemoveAt(i);
                            // From here on, sales remove entries from playersItemsToSell, and
                            // DrawShop sees them through currentInventory.
                            currentInventory = playersItemsToSell;
                        }
                        else if (itemIndex == 3)
                        {
                            // Leave also sets the jump flag, alongside the hand and action flags
                            // that Quit sets.
                            GlobalShare.LocalPlayer.Input.IsJumping = true;
                            Quit();
                        }
                    }
                    else if (menu == NPCMenuOption.Buy)
                    {
                        // The first press on an affordable item opens the quantity prompt, while
                        // an item costing more than the player's gold only plays the error sound;
                        // a second press while the prompt is open completes the purchase.
                        if (npc.Inventory.Count > 0)
                        {
                            if (!showTransactionConfirm)
                            {
                                if (npc.Inventory[inventoryIndex].Value > GlobalShare.LocalPlayer.Gold)
                                {
                                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
                                }
                                else
                                {
                                    showTransactionConfirm = true;
                                    // Largest quantity the player can pay for, by integer
                                    // division, capped by the stock. Example: 250 gold at 60 each
                                    // gives 4, and a stack of 3 lowers it to 3. The prompt starts
                                    // at 1.
                                    maxTransactionCount = GlobalShare.LocalPlayer.Gold / npc.Inventory[inventoryIndex].Value;
                                    if (maxTransactionCount > npc.Inventory[inventoryIndex].Count)
                                        maxTransactionCount = npc.Inventory[inventoryIndex].Count;
                                    transactionCount = 1;
                                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Accept);
                                }
                            }
                            else if (npc.Inventory[inventoryIndex].Value * transactionCount <= GlobalShare.LocalPlayer.Gold)
                            {
                                // The total is checked again when the purchase is confirmed, then
                                // deducted from the player's gold.
                                GlobalShare.LocalPlayer.Gold -= npc.Inventory[inventoryIndex].Value * transactionCount;
                                buyItemSFX.Play(0.6f, 0.0f, 0.0f);
                                Item i = npc.Inventory[inventoryIndex];
                                // Buying the whole stack removes the NPC's entry and hands that
                                // same Item to the player; the index is pulled back into the
                                // shorter list and the window scrolls up a row if it can. A
                                // partial buy keeps the entry and gives the player the result of
                                // Split(transactionCount).
                                if (transactionCount == i.Count)
                                {
                                    npc.Inventory.RemoveAt(inventoryIndex);
                                    if (inventoryIndex < 0)
                                        inventoryIndex = 0;
                                    if (inventoryIndex > npc.Inventory.Count - 1)
                                        inventoryIndex = npc.Inventory.Count - 1;
                                    if (inventoryLineOffset > 0)
                                        inventoryLineOffset--;
                                }
                                else
                                    i = npc.Inventory[inventoryIndex].Split(transactionCount);
                                GlobalShare.LocalPlayer.AddItem(i);
                                // Closing the prompt returns control to the list, with the index
                                // already adjusted for any removal.
                                showTransactionConfirm = false;
                            }
                        }
                    }
                    else if (menu == NPCMenuOption.Sell)
                    {
                        // The sell prompt starts at the whole stack and cannot go above it, so
                        // pressing Select twice sells everything in the selected slot.
                        if (playersItemsToSell.Count > 0)
                        {
                            if (!showTransactionConfirm)
                            {
                                showTransactionConfirm = true;
                                transactionCount = playersItemsToSell[inventoryIndex].Count;
                                maxTransactionCount = transactionCount;
                            }
                            else
                            {
                                // Gold rises by SellValue times the quantity.
                                GlobalShare.LocalPlayer.Gold += playersItemsToSell[inventoryIndex].SellValue * transactionCount;
                                sellItemSFX.Play(0.8f, 0.0f, 0.0f);
                                Item i = playersItemsToSell[inventoryIndex];
                                // A whole-stack sale removes the item from the player and from
                                // this list and gives that same Item to the NPC; a partial sale
                                // gives the NPC the result of Split. Selling the last entry leaves
                                // the index at -1, which the check below and DrawShop's empty-list
                                // branch account for.
                                if (transactionCount == i.Count)
                                {
                                    GlobalShare.LocalPlayer.RemoveItem(playersItemsToSell[inventoryIndex]);
                                    playersItemsToSell.RemoveAt(inventoryIndex);
                                    if (inventoryIndex < 0)
                                        inventoryIndex = 0;
                                    if (inventoryIndex > playersItemsToSell.Count - 1)
                                        inventoryIndex = playersItemsToSell.Count - 1;
                                    if (inventoryLineOffset > 0)
                                        inventoryLineOffset--;
                                }
                                else
                                    i = playersItemsToSell[inventoryIndex].Split(transactionCount);
                                npc.AddItem(i);
                                showTransactionConfirm = false;
                            }
                        }
                    }

                }

                // Checked every frame, not only on Select: while a list row is selected and
                // details are closed, the Interact or DropItem key opens the details overlay.
                if ((menu == NPCMenuOption.Buy && npc.Inventory.Count > 0 && inventoryIndex > -1) || (menu == NPCMenuOption.Sell && playersItemsToSell.Count > 0 && inventoryIndex > -1))
                {
                    if (!showDetails)
                    {
                        //details
                        Item i;
                        if (menu == NPCMenuOption.Buy)
                            i = npc.Inventory[inventoryIndex];
                        else
                            i = playersItemsToSell[inventoryIndex];

                        // Only armor, head, knife, sword and accessory items open details;
                        // DrawShop shows its Details prompt for the same set.
                        if ((i.Type == ItemType.Armor || i.Type == ItemType.Head || i.Type == ItemType.Knife || i.Type == ItemType.Sword || i.Type == ItemType.Accessory) && (GlobalShare.InputState.MenuInteract || GlobalShare.InputState.IsNewKeyPress(InputAction.DropItem)))
                        {
                            showDetails = true;
                        }
                    }
                }

                if (menu == NPCMenuOption.Talk)
                {
                    // Leftover time past dialogSpeed is discarded when the timer resets, so a long
                    // frame still reveals only one character.
                    dialogTimer += elapsedTime;
                    if (dialogTimer >= dialogSpeed)
                    {
                        //Reveal letters progressively
                        if (revealedDialogueLine.Length < formattedDialogueLine.Length)
                        {
                            // Each revealed character plays the beep at low volume and lowered
                            // pitch.
                            revealedDialogueLine.Append(formattedDialogueLine[dialogueCharIndex]);
                            dialogueCharIndex++;
                            GlobalShare.SharedContent.Load<SoundEffect>(@"Audio\beep").Play(0.1f, -0.4f, 0);
                        }
                        dialogTimer = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Word-wraps message into formattedDialogueLine using DebugFont widths. Words are added to
        /// the scratch line until the next one would push it past the rectangle width; the line is
        /// then flushed with a newline. After maxLines such lines, the next full line is flushed
        /// without a newline, and every word after it is gathered and inserted into dialogueLines
        /// after the current entry, where it is wrapped again when the player reaches it.
        /// </summary>
        private void FormatNextLine(string message)
        {
            bool addedNextLine = false;

            // Both buffers are reused for every line, so they are emptied first.
            constuctionDialogueLine.Remove(0, constuctionDialogueLine.Length);
            formattedDialogueLine.Remove(0, formattedDialogueLine.Length);

            // Splits on single spaces only; each piece is treated as one unbreakable word.
            string[] words = message.Split(new char[] { ' ' });
            int lineCount = 0;
            int fontHeight = (int)GlobalShare.DebugFont.MeasureString(words[0]).Y;  //Assumes font height is constant
            // Example: a font 12 px tall gives 50 / 12 = 4 for maxLines.
            int maxLines = dialogueRectangle.Height / fontHeight;

            foreach (string word in words)
            {
                //If this word won't fit, bump it down to a new line
                if (GlobalShare.DebugFont.MeasureString(constuctionDialogueLine).X + GlobalShare.DebugFont.MeasureString(word).X > dialogueRectangle.Width)
                {
                    // Below the line limit, close this line with a newline and start a new one.
                    if (lineCount < maxLines)
                    {
                        lineCount++;
                        formattedDialogueLine.Append(constuctionDialogueLine);
                        formattedDialogueLine.Append('\n');
                        constuctionDialogueLine.Remove(0, constuctionDialogueLine.Length);
                    }
                    else if (!addedNextLine)
                    {
                        //If we were already getting all the content from a different dialogue line, we'll append the 
                        //contents of construction line to the next line in the collection, but leave the original alone
                        addedNextLine = true;
                        // This extra line gets no newline, so a page holds up to maxLines + 1
                        // lines; from here on the scratch buffer only collects overflow words.
                        formattedDialogueLine.Append(constuctionDialogueLine);
                        constuctionDialogueLine.Remove(0, constuctionDialogueLine.Length);
                    }
                    //Else if there's already a new line being constructed, allow the current line to go offscreen
                }
                // Every word keeps a trailing space, so the widths measured above include it and
                // flushed lines end with a space.
                constuctionDialogueLine.Append(word);
                constuctionDialogueLine.Append(' ');
            }

            //In case it's the last line
            if (addedNextLine)
            {
                // Overflow becomes a new dialogue entry directly after the current one, so the
                // next Select shows it as the following page.
                dialogueLines.Insert(currentLineIndex + 1, constuctionDialogueLine.ToString());
            }
            else
            {
                // Otherwise the unfinished last line belongs to this page.
                formattedDialogueLine.Append(constuctionDialogueLine);
            }
        }

        /// <summary>
        /// Starts the NPC Menu
        /// </summary>
        /// <param name="npc">The NPC to begin trading with</param>
        public void Init(NPC npc)
        {
            // Sets GlobalShare.IgnoreInput, which Quit clears again, and opens on the top screen
            // with the first option and first list row selected.
            GlobalShare.IgnoreInput = true;
            this.npc = npc;
            Active = true;
            menu = NPCMenuOption.Top;
            itemIndex = 0;
            inventoryIndex = 0;
            inventoryLineOffset = 0;
            showTransactionConfirm = false;
        }

        /// <summary>
        /// Ends the NPC menu
        /// </summary>
        public void Quit()
        {
            //To stop the player from reusing an action merely by quitting the menu.
            GlobalShare.LocalPlayer.Input.IsUsingLeftHand = true;
            GlobalShare.LocalPlayer.Input.IsUsingRightHand = true;
            GlobalShare.LocalPlayer.Input.IsPressingAction = true;
            // Clearing the sell list here also empties currentInventory when it still refers to
            // it.
            GlobalShare.IgnoreInput = false;
            Active = false;
            playersItemsToSell.Clear();
        }
        /// <summary>
        /// Renders only the current screen; DrawShop also draws the details and quantity overlays
        /// on top of its list.
        /// </summary>
        public void Draw(SpriteBatch sb)
        {
            if (!Active)
                return;

            if (menu == NPCMenuOption.Top)
            {
                DrawTopMenu(sb);
            }
            else if (menu == NPCMenuOption.Talk)
            {
                DrawDialogue(sb);
            }
            else if (menu == NPCMenuOption.Buy || menu == NPCMenuOption.Sell)
            {
                DrawShop(sb);
            }
        }
        #endregion Methods
        /// <summary>
        /// Dialogue text area at (70, 40), 180 by 50 px. FormatNextLine wraps against its width and
        /// height and DrawDialogue frames and places text by it, so changing it changes both
        /// wrapping and layout.
        /// </summary>
        private Rectangle dialogueRectangle = new Rectangle(70, 40, 180, 50);

        #region Draw stuff

        /// <summary>
        /// Draws a small window whose content starts at x 120, with the NPC name centered in a 13
        /// px title bar, the four options below it, and the Back and Accept prompts at the foot of
        /// the screen.
        /// </summary>
        private void DrawTopMenu(SpriteBatch sb)
        {
            Vector2 menuSize = new Vector2(120, 40);
            Vector2 windowSize = new Vector2(80, 72);
            int halfWidth = (int)windowSize.X / 2;
            // The dark body is drawn first and the faint title band and 1 px outlines on top of
            // it, so the outlines stay visible.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)menuSize.X - 1, (int)menuSize.Y, (int)windowSize.X + 3, (int)windowSize.Y), ColorPalette.UIBlack * 0.85f);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)menuSize.X - 1, (int)menuSize.Y, (int)windowSize.X + 3, 13), ColorPalette.UIBlack * 0.15f);
            int textWidth = (int)GlobalShare.Font_Ceriph0756.MeasureString(npc.Name).X;
            // Centers the name over the 80 px window: x = 120 + 40 - width / 2, plus 1.
            sb.DrawString(GlobalShare.Font_Ceriph0756, npc.Name, new Vector2(menuSize.X - textWidth / 2 + halfWidth + 1, menuSize.Y), ColorPalette.UIPeach);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)menuSize.X - 1, (int)menuSize.Y + 13, (int)windowSize.X + 3, 1), ColorPalette.UIBlueOutlines * 0.9f);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)menuSize.X - 2, (int)menuSize.Y + 1, 1, (int)windowSize.Y - 1), ColorPalette.UIBlueOutlines * 0.9f);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)menuSize.X - 1, (int)menuSize.Y, (int)windowSize.X + 3, 1), ColorPalette.UIBlueOutlines * 0.9f);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)menuSize.X + (int)windowSize.X + 2, (int)menuSize.Y + 1, 1, (int)windowSize.Y - 1), ColorPalette.UIBlueOutlines * 0.9f);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)menuSize.X - 1, (int)menuSize.Y + (int)windowSize.Y, (int)windowSize.X + 3, 1), ColorPalette.UIBlueOutlines * 0.9f);
            // Options start 17 px below the window top, at y 57, 70, 83 and 96, which keeps the
            // last one inside the 72 px window.
            menuSize.Y += 17;

            for (int i = 0; i < topLevelMenu.Length; i++)
            {
                Vector2 y = GlobalShare.Font_Ceriph0756.MeasureString(topLevelMenu[i]);
                int x = (int)y.X / 2;
                // The highlight is three overlapping red rectangles, the widest being the
                // shortest, which trims the corners of the box behind the selected label.
                if (itemIndex == i)
                {
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)menuSize.X - x + halfWidth - 4, (int)menuSize.Y + 4, (int)y.X + 7, 6), ColorPalette.UIRed);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)menuSize.X - x + halfWidth - 3, (int)menuSize.Y + 2, (int)y.X + 5, 10), ColorPalette.UIRed);
                    sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)menuSize.X - x + halfWidth - 2, (int)menuSize.Y + 1, (int)y.X + 3, 12), ColorPalette.UIRed);
                }
                sb.DrawString(GlobalShare.Font_Ceriph0756, topLevelMenu[i], new Vector2(menuSize.X - x + halfWidth, menuSize.Y), Color.White);
                menuSize.Y += 13;
            }
            // DrawButton returns the drawn width, which places the Accept prompt 8 px after Back.
            int width = ButtonHelper.DrawButton(sb, new Vector2(24, 158), InputAction.Cancel, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Back"));
            ButtonHelper.DrawButton(sb, new Vector2(24 + width + 8, 158), InputAction.Accept, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Accept"));
        }
        /// <summary>
        /// Draws the framed dialogue box, the revealed text, and a pulsing Accept prompt once the
        /// page is complete.
        /// </summary>
        private void DrawDialogue(SpriteBatch sb)
        {
            // The box extends 5 px beyond dialogueRectangle on each side, 2 px above it and 8 px
            // below; the 1 px outlines sit just outside the box.
            Rectangle back = new Rectangle(dialogueRectangle.X - 5, dialogueRectangle.Y - 2, dialogueRectangle.Width + 10, dialogueRectangle.Height + 10);
            sb.Draw(GlobalShare.WhitePixel, back, ColorPalette.UIBlack * 0.8f);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(back.X, back.Y - 1, back.Width, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(back.X, back.Y + back.Height, back.Width, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(back.X - 1, back.Y, 1, back.Height), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(back.X + back.Width, back.Y, 1, back.Height), ColorPalette.UIBlueOutlines);

            // Draws only the revealed part; newlines from FormatNextLine break it into rows.
            sb.DrawString(GlobalShare.DebugFont, revealedDialogueLine, new Vector2(dialogueRectangle.X, dialogueRectangle.Y), Color.White);

            //Show right side button
            if (revealedDialogueLine.Length == formattedDialogueLine.Length)
            {
                // The prompt scale is |sin(4t)|, pulsing between 0 and 1 every π/4 seconds, about
                // 0.79 s.
                float scale = System.Math.Abs((float)System.Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 4));
                ButtonHelper.DrawButton(sb, new Vector2(dialogueRectangle.Right + 3, dialogueRectangle.Bottom - 4), InputAction.Accept, GlobalShare.DebugFont, Color.White, string.Empty, ButtonHelper.ButtonAlignment.Right, scale);
            }
        }
        /// <summary>
        /// Draws an 8x8 trend marker from _statTriangle at position.
        /// </summary>
        private void DrawStatTriangle(SpriteBatch sb, Vector2 position, int trend)
        {
            Rectangle sourceRect = Rectangle.Empty;
            Color color = Color.White;
            SpriteEffects effects = SpriteEffects.None;

            // A trend of 0 uses the cell at x 8 in white; any other value uses the cell at x 0.
            if (trend == 0)
            {
                sourceRect = new Rectangle(8, 0, 8, 8); //Trend = net 0, so draw non-directional (white) triangle
                color = ColorPalette.UIWhite;
            }
            else
            {
                sourceRect = new Rectangle(0, 0, 8, 8); //Trend +/- 0, so draw appropriately. Sign is irrelevant.
            }

            // Positive trends are tinted green; negative ones are flipped upside down and tinted
            // red.
            if (trend > 0)
            {
                color = ColorPalette.UIGreen;
            }
            else if (trend < 0)
            {
                effects = SpriteEffects.FlipVertically;
                color = ColorPalette.UIRed2;
            }
            sb.Draw(_statTriangle, position, sourceRect, color, 0, new Vector2(0, 0), 1f, effects, 0f);
        }
        /// <summary>
        /// Draws the Buy or Sell screen over a dimmed backdrop: a header with the NPC name and
        /// gold, an eight-row list with a scrollbar, an info bar for the selected item, button
        /// prompts, and finally either the details or the quantity overlay. Rows come from
        /// currentInventory, so it shows whichever list Update selected.
        /// </summary>
        private void DrawShop(SpriteBatch sb)
        {
            // Dims the whole native-resolution screen behind the shop.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), ColorPalette.UIBlack * 0.9f);

            // The label and one space are measured together, so the NPC name starts one space
            // after the label.
            int wordLength = (int)GlobalShare.Font_Ceriph0763.MeasureString(menu == NPCMenuOption.Buy ? Database.GetString("NPC_BuyingFrom") + ' ' : Database.GetString("NPC_SellingTo") + ' ').X;
            sb.DrawString(GlobalShare.Font_Ceriph0763, menu == NPCMenuOption.Buy ? Database.GetString("NPC_BuyingFrom") : Database.GetString("NPC_SellingTo"), new Vector2(24, 11), ColorPalette.UIWhite);
            sb.DrawString(GlobalShare.Font_Ceriph0763, npc.Name, new Vector2(24 + wordLength, 11), ColorPalette.UIBlueText);
            // Gold is formatted with group separators and no decimals; the number is right-aligned
            // to end at x 296 and the gold label sits 33 px to its left.
            string numbers = GlobalShare.LocalPlayer.Gold.ToString("N0");
            int length = (int)GlobalShare.Font_Ceriph0763.MeasureString(numbers).X;
            sb.DrawString(GlobalShare.Font_Ceriph0763, Database.GetString("Gen_Gold"), new Vector2(296 - length - 33, 11), ColorPalette.UIPeach);
            sb.DrawString(GlobalShare.Font_Ceriph0763, numbers, new Vector2(296 - length, 11), ColorPalette.UIWhite);
            // List frame at (26, 25), 267 by 111 px, with a 12 px header row whose dividers at
            // +180 and +225 separate the item, stock and cost columns.
            Vector2 pos = new Vector2(26, 25);
            Point size = new Point(267, 111);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)pos.X - 2, (int)pos.Y + 1, 1, size.Y - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)pos.X - 1, (int)pos.Y, size.X + 3, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)pos.X + size.X + 2, (int)pos.Y + 1, 1, size.Y - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)pos.X - 1, (int)pos.Y + size.Y, size.X + 3, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)pos.X - 1, (int)pos.Y + 12, size.X + 3, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)pos.X - 1, (int)pos.Y + 1, size.X + 3, 11), ColorPalette.UIBlueOutlines * 0.5f);
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Gen_Item"), new Vector2(pos.X + 4, pos.Y), Color.White);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)pos.X + 180, (int)pos.Y + 1, 1, 11), ColorPalette.UIBlueOutlines * 0.9f);
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("NPC_Stock"), new Vector2(pos.X + 185, pos.Y), Color.White);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)pos.X + 225, (int)pos.Y + 1, 1, 11), ColorPalette.UIBlueOutlines * 0.9f);
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("NPC_Cost"), new Vector2(pos.X + 230, pos.Y), Color.White);
            // Rows are 12 px apart, starting 13 px below the frame top.
            int space = 13;
            Vector2 invPos = new Vector2(pos.X + 4, pos.Y + space);
            int rawMaxTravel = currentInventory.Count;
            // The scrollbar can travel 111 - 3 - 13 = 95 px. Its height is 95 times 8 over the
            // item count, kept between 4 and 95; with 20 items it is floor(95 * 0.4) = 38 px.
            int travelDistance = size.Y - 3 - space;
            int barHeight = (int)System.Math.Floor(travelDistance * ((float)8f / (float)rawMaxTravel));
            if (barHeight > travelDistance)
                barHeight = travelDistance;
            else if (barHeight < 4)
                barHeight = 4;
            // The bar top follows the scroll offset, measured from y 40. Example: 20 items at
            // offset 12 give 40 + 95 * 0.6 = 97, exactly the limit 40 + 95 - 38 computed next.
            int barPos = (int)pos.Y + 2 + space + (int)(travelDistance * ((float)inventoryLineOffset / (float)rawMaxTravel));
            int maxHeightBar = (int)pos.Y + 2 + space + travelDistance - barHeight;
            // Only the assignment on the next line belongs to this if; the Draw call after it runs
            // every frame.
            if (barPos > maxHeightBar)
                barPos = maxHeightBar; sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)pos.X + 264, barPos, 4, barHeight), ColorPalette.UIPeach);
            if (currentInventory.Count > 0)
            {
                // Draws at most eight rows starting at the scroll offset, stopping at the end of
                // the list.
                int topLine = inventoryLineOffset;
                int bottomLine = topLine + 8;
                if (bottomLine > currentInventory.Count)
                    bottomLine = currentInventory.Count;
                for (int i = topLine; i < bottomLine; i++)
                {
                    // Two overlapping red rectangles give the selected row a highlight with
                    // trimmed corners.
                    if (inventoryIndex == i)
                    {
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)invPos.X - 2, (int)invPos.Y + 1, 250, 11), ColorPalette.UIRed);
                        sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)invPos.X - 3, (int)invPos.Y + 2, 252, 9), ColorPalette.UIRed);
                    }
                    Color c = currentInventory[i].NameColor;
                    // On the Buy screen, items the player cannot afford are drawn at a third of
                    // their name color in every column.
                    if (menu == NPCMenuOption.Buy)
                    {
                        if (GlobalShare.LocalPlayer.Gold < npc.Inventory[i].Value)
                            c = new Color(c.R / 3, c.G / 3, c.B / 3);
                    }
                    // The returned value picks the trend marker beside the name; DrawStatTriangle
                    // uses only its sign.
                    int stat = GlobalShare.LocalPlayer.GetCompairItemValue(currentInventory[i]);

                    sb.DrawString(GlobalShare.DebugFont, currentInventory[i].Name, invPos, c);
                    DrawStatTriangle(sb, new Vector2(invPos.X + 163, invPos.Y + 2), stat);
                    sb.DrawString(GlobalShare.DebugFont, currentInventory[i].Count.ToString(), new Vector2(invPos.X + 181, invPos.Y), c);
                    sb.DrawString(GlobalShare.DebugFont, currentInventory[i].Value.ToString(), new Vector2(invPos.X + 226, invPos.Y), c);
                    invPos.Y += 12;
                }
            }
            // Info bar at (26, 136), 267 by 19 px, with a divider at +218 that separates the
            // description from the weight and value.
            Point size2 = new Point(267, 19);
            int posx2 = 26;
            int posy2 = 136;
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(posx2 - 1, posy2 + 1, size2.X + 3, size2.Y - 1), ColorPalette.UIBlueOutlines * 0.5f);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(posx2 - 2, posy2 + 1, 1, size2.Y - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(posx2 - 1, posy2, size2.X + 3, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(posx2 + size2.X + 2, posy2 + 1, 1, size2.Y - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(posx2 - 1, posy2 + size2.Y, size2.X + 3, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(posx2 + 218, posy2 + 1, 1, size2.Y - 1), ColorPalette.UIBlueOutlines);
            // Shows the icon, description, weight and value of the selected row, or the empty-list
            // message when there is nothing to show.
            if (currentInventory.Count > 0)
            {
                Item selectedItem = currentInventory[inventoryIndex];
                // Items without a texture are shown without an icon.
                if (selectedItem.Texture != null)
                    sb.Draw(selectedItem.Texture, new Vector2(posx2, posy2 + 2), selectedItem.SourceRectangle, Color.White);
                sb.DrawString(GlobalShare.DebugFont, selectedItem.Description, new Vector2(posx2 + 19, posy2 + 3), Color.White);
                sb.DrawString(GlobalShare.DebugFont, Database.GetString("Gen_Wt"), new Vector2(posx2 + 222, posy2 - 1), ColorPalette.UIPeach);
                sb.DrawString(GlobalShare.DebugFont, Database.GetString("Gen_Val"), new Vector2(posx2 + 221, posy2 + 8), ColorPalette.UIPeach);
                sb.DrawString(GlobalShare.DebugFont, selectedItem.Weight.ToString(), new Vector2(posx2 + 241, posy2 - 1), Color.White);
                sb.DrawString(GlobalShare.DebugFont, selectedItem.Value.ToString(), new Vector2(posx2 + 241, posy2 + 8), Color.White);
            }
            else
            {
                if (menu == NPCMenuOption.Buy)
                    sb.DrawString(GlobalShare.DebugFont, Database.GetString("NPC_NothingToBuy"), new Vector2(125, 80), Color.White);
                else
                    sb.DrawString(GlobalShare.DebugFont, Database.GetString("NPC_NothingToSell"), new Vector2(125, 80), Color.White);
            }
            // Prompts run left to right from x 24, each placed 8 px after the width gathered in
            // measure; Purchase appears only while the selected item is affordable, and Sell only
            // while there is something to sell.
            int measure = ButtonHelper.DrawButton(sb, new Vector2(24, 158), InputAction.Cancel, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Back"));
            if (menu == NPCMenuOption.Buy)
            {
                if (npc.Inventory.Count > 0 && npc.Inventory[inventoryIndex].Value <= GlobalShare.LocalPlayer.Gold)
                    measure += ButtonHelper.DrawButton(sb, new Vector2(24 + measure + 8, 158), InputAction.Accept, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Purchase")) + 6;
            }
            else
            {
                if (playersItemsToSell.Count > 0)
                    measure += ButtonHelper.DrawButton(sb, new Vector2(24 + measure + 8, 158), InputAction.Accept, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Sell")) + 5;
            }
            // The Details prompt uses the DropItem input and the same item-type test that Update
            // uses to open the overlay.
            if ((menu == NPCMenuOption.Buy && npc.Inventory.Count > 0 && inventoryIndex > -1) || (menu == NPCMenuOption.Sell && playersItemsToSell.Count > 0 && inventoryIndex > -1))
            {
                Item item;
                if (menu == NPCMenuOption.Buy)
                    item = npc.Inventory[inventoryIndex];
                else
                    item = playersItemsToSell[inventoryIndex];
                if (item.Type == ItemType.Armor || item.Type == ItemType.Head || item.Type == ItemType.Knife || item.Type == ItemType.Sword || item.Type == ItemType.Accessory)
                    ButtonHelper.DrawButton(sb, new Vector2(24 + measure + 8, 158), InputAction.DropItem, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Details"));
            }
            // Details take priority over the quantity prompt when both flags are set.
            if (showDetails)
            {
                Item item;
                if (menu == NPCMenuOption.Buy)
                    item = npc.Inventory[inventoryIndex];
                else
                    item = playersItemsToSell[inventoryIndex];
                DrawDetails(sb, item);
            }
            else if (showTransactionConfirm)
            {
                // Quantity prompt: a 150 by 75 box at (95, 45) over a further dimmed screen, with
                // the item name above a divider 14 px below the top.
                int posxNew = 24;
                int spacerNew = 6;
                Point bgPos = new Point(95, 45);
                Point bgSize = new Point(150, 75);

                sb.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), Color.Black * 0.85f);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(bgPos.X + 1, bgPos.Y + 1, bgSize.X - 2, bgSize.Y - 1), Color.Black);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(bgPos.X + 1, bgPos.Y, bgSize.X - 2, 1), ColorPalette.UIBlueOutlines);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(bgPos.X + 1, bgPos.Y + bgSize.Y, bgSize.X - 2, 1), ColorPalette.UIBlueOutlines);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(bgPos.X + 1, bgPos.Y + 14, bgSize.X - 2, 1), ColorPalette.UIBlueOutlines);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(bgPos.X, bgPos.Y + 1, 1, bgSize.Y - 1), ColorPalette.UIBlueOutlines);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(bgPos.X + bgSize.X - 1, bgPos.Y + 1, 1, bgSize.Y - 1), ColorPalette.UIBlueOutlines);

                // The item name is centered in the box using its measured width.
                measure = (int)GlobalShare.Font_Ceriph0763.MeasureString(currentInventory[inventoryIndex].Name).X;
                sb.DrawString(GlobalShare.Font_Ceriph0763, currentInventory[inventoryIndex].Name, new Vector2(bgPos.X + bgSize.X / 2 - measure / 2, bgPos.Y + 1), currentInventory[inventoryIndex].NameColor);

                sb.DrawString(GlobalShare.DebugFont, menu == NPCMenuOption.Buy ? Database.GetString("NPC_BuyHowMany") : Database.GetString("NPC_SellHowMany"), new Vector2(bgPos.X + 17, bgPos.Y + 24), ColorPalette.UIPeach);

                // The count is drawn at double scale, so its measured width is doubled to
                // right-align it at x 205, just left of the arrows.
                int amoffset = (int)GlobalShare.DebugFont.MeasureString(transactionCount.ToString()).X * 2;
                sb.DrawString(GlobalShare.DebugFont, transactionCount.ToString(), new Vector2(bgPos.X + 110 - amoffset, bgPos.Y + 16), Color.White, 0, Vector2.Zero, 2, SpriteEffects.None, 1f);
                // The total uses Value when buying and SellValue when selling, times the chosen
                // quantity.
                sb.DrawString(GlobalShare.DebugFont, Database.GetString("NPC_Total") + ": " + transactionCount * (menu == NPCMenuOption.Buy ? currentInventory[inventoryIndex].Value : currentInventory[inventoryIndex].SellValue) + " G", new Vector2(bgPos.X + 40, bgPos.Y + 42), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1f);

                //arrow
                int arrowX = bgPos.X + 110;
                int arrowY = bgPos.Y + 20;
                // Each arrow is four 1 px rows of width 1, 3, 5 and 7. Up is lit red while the
                // quantity is below the stack's Count and down while it is above 1; otherwise they
                // are drawn dimmed.
                Color upArrowColor = transactionCount < currentInventory[inventoryIndex].Count ? ColorPalette.UIRed : Color.White * 0.5f;
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowX + 5, arrowY + 4, 1, 1), upArrowColor);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowX + 4, arrowY + 5, 3, 1), upArrowColor);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowX + 3, arrowY + 6, 5, 1), upArrowColor);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowX + 2, arrowY + 7, 7, 1), upArrowColor);

                int arrowYDown = bgPos.Y + 26;
                Color downArrowColor = ((int)transactionCount > 1) ? ColorPalette.UIRed : Color.White * 0.5f;
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowX + 5, arrowYDown + 7, 1, 1), downArrowColor);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowX + 4, arrowYDown + 6, 3, 1), downArrowColor);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowX + 3, arrowYDown + 5, 5, 1), downArrowColor);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(arrowX + 2, arrowYDown + 4, 7, 1), downArrowColor);

                //button
                posxNew = bgPos.X + 4;
                // Back comes first, then Purchase only if gold covers the total, or Sell always, 6
                // px apart.
                posxNew += ButtonHelper.DrawButton(sb, new Vector2(posxNew, bgPos.Y + 63), InputAction.Cancel, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Back"));
                posxNew += spacerNew;
                if (menu == NPCMenuOption.Buy)
                {
                    if (GlobalShare.LocalPlayer.Gold >= transactionCount * currentInventory[inventoryIndex].Value)
                        posxNew += ButtonHelper.DrawButton(sb, new Vector2(posxNew, bgPos.Y + 63), InputAction.Accept, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Purchase"));
                }
                else
                    posxNew += ButtonHelper.DrawButton(sb, new Vector2(posxNew, bgPos.Y + 63), InputAction.Accept, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Sell"));
            }
        }
        /// <summary>
        /// Draws the stat comparison overlay for item in the same 150 by 75 box as the quantity
        /// prompt. Each stat row shows the player's current value, an arrow cell, and the value the
        /// matching GetPossible method returns for the item in the chosen slot: a white neutral
        /// cell when equal, the green second cell when higher, the red third cell when lower.
        /// </summary>
        private void DrawDetails(SpriteBatch sb, Item item)
        {
            //Setup
            bool isDefItem = (item.Type == ItemType.Armor || item.Type == ItemType.Head);
            bool isAttItem = (item.Type == ItemType.Knife || item.Type == ItemType.Sword);
            int posxNew = 24;
            int spacerNew = 6;
            Point bgPos = new Point(95, 45);
            Point bgSize = new Point(150, 75);

            // Same dimmed backdrop and framed box as the quantity prompt, so the two overlays
            // share one layout.
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), Color.Black * 0.85f);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(bgPos.X + 1, bgPos.Y + 1, bgSize.X - 2, bgSize.Y - 1), Color.Black);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(bgPos.X + 1, bgPos.Y, bgSize.X - 2, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(bgPos.X + 1, bgPos.Y + bgSize.Y, bgSize.X - 2, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(bgPos.X + 1, bgPos.Y + 14, bgSize.X - 2, 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(bgPos.X, bgPos.Y + 1, 1, bgSize.Y - 1), ColorPalette.UIBlueOutlines);
            sb.Draw(GlobalShare.WhitePixel, new Rectangle(bgPos.X + bgSize.X - 1, bgPos.Y + 1, 1, bgSize.Y - 1), ColorPalette.UIBlueOutlines);

            int itemLength = (int)GlobalShare.Font_Ceriph0763.MeasureString(currentInventory[inventoryIndex].Name).X;
            sb.DrawString(GlobalShare.Font_Ceriph0763, currentInventory[inventoryIndex].Name, new Vector2(bgPos.X + bgSize.X / 2 - itemLength / 2, bgPos.Y + 1), currentInventory[inventoryIndex].NameColor);

            // Left column: labels near x 100, current values right-aligned to x 136, arrows at x
            // 139 and new values at x 150. The right column uses the same offsets from x 170.
            int statx = 85;
            int staty = 38;
            int linebreakx = statx + 85;
            int spaceinc = 0; //extraspace depending on item type
            int colnumplus = statx + 51;
            int colvalplus = statx + 65;
            int secondbreakplus = statx + 54;
            int secondbreakplus2 = linebreakx + 54;
            int secondcolnumplus = linebreakx + 51;
            int secondcolvalplus = linebreakx + 65;

            Color statColor = Color.White;

            // Default comparison slot; armor and head items switch it to Body.
            PlayerEQSpot spot = PlayerEQSpot.LeftHand;

            if (isDefItem)
                spot = PlayerEQSpot.Body;

            //Start drawing
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_STR"), new Vector2(statx + 14, staty + 25), ColorPalette.UIBlueText, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            // STR, INT, CON and LCK rows sit 10 px apart at y 63 to 93, each built the same way.
            int x = (int)GlobalShare.DebugFont.MeasureString(GlobalShare.LocalPlayer.STR.ToString()).X;
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.STR.ToString(), new Vector2(colnumplus - x, staty + 25), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            // Equal values show the neutral arrow and the unchanged value in white.
            if (GlobalShare.LocalPlayer.STR == GlobalShare.LocalPlayer.GetPossibleSTR(item, spot))
            {
                sb.Draw(_textureStatArrows, new Vector2(secondbreakplus, staty + 26), new Rectangle(0, 0, 8, 8), Color.White);
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.STR.ToString(), new Vector2(colvalplus, staty + 25), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            }
            else
            {
                statColor = Color.White;
                // A higher value shows the up cell in green and a lower one the down cell in red,
                // with the new value in the same color.
                if (GlobalShare.LocalPlayer.STR < GlobalShare.LocalPlayer.GetPossibleSTR(item, spot))
                {
                    statColor = ColorPalette.UIGreen;
                    sb.Draw(_textureStatArrows, new Vector2(secondbreakplus, staty + 26), new Rectangle(8, 0, 8, 8), ColorPalette.UIGreen);
                }
                else
                {
                    statColor = ColorPalette.UIRed;
                    sb.Draw(_textureStatArrows, new Vector2(secondbreakplus, staty + 26), new Rectangle(16, 0, 8, 8), ColorPalette.UIRed);
                }
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.GetPossibleSTR(item, spot).ToString(), new Vector2(colvalplus, staty + 25), statColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            }
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_INT"), new Vector2(statx + 18, staty + 35), ColorPalette.UIBlueText, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            int y = (int)GlobalShare.DebugFont.MeasureString(GlobalShare.LocalPlayer.INT.ToString()).X;
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.INT.ToString(), new Vector2(colnumplus - y, staty + 35), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            if (GlobalShare.LocalPlayer.INT == GlobalShare.LocalPlayer.GetPossibleINT(item, spot))
            {
                sb.Draw(_textureStatArrows, new Vector2(secondbreakplus, staty + 36), new Rectangle(0, 0, 8, 8), Color.White);
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.INT.ToString(), new Vector2(colvalplus, staty + 35), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            }
            else
            {
                statColor = Color.White;
                if (GlobalShare.LocalPlayer.INT < GlobalShare.LocalPlayer.GetPossibleINT(item, spot))
                {
                    statColor = ColorPalette.UIGreen;
                    sb.Draw(_textureStatArrows, new Vector2(secondbreakplus, staty + 36), new Rectangle(8, 0, 8, 8), ColorPalette.UIGreen);
                }
                else
                {
                    statColor = ColorPalette.UIRed;
                    sb.Draw(_textureStatArrows, new Vector2(secondbreakplus, staty + 36), new Rectangle(16, 0, 8, 8), ColorPalette.UIRed);
                }
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.GetPossibleINT(item, spot).ToString(), new Vector2(colvalplus, staty + 35), statColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            }
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_CON"), new Vector2(statx + 14, staty + 45), ColorPalette.UIBlueText, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            int w = (int)GlobalShare.DebugFont.MeasureString(GlobalShare.LocalPlayer.CON.ToString()).X;
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.CON.ToString(), new Vector2(colnumplus - w, staty + 45), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            if (GlobalShare.LocalPlayer.CON == GlobalShare.LocalPlayer.GetPossibleCON(item, spot))
            {
                sb.Draw(_textureStatArrows, new Vector2(secondbreakplus, staty + 46), new Rectangle(0, 0, 8, 8), Color.White);
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.CON.ToString(), new Vector2(colvalplus, staty + 45), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            }
            else
            {
                statColor = Color.White;
                if (GlobalShare.LocalPlayer.CON < GlobalShare.LocalPlayer.GetPossibleCON(item, spot))
                {
                    statColor = ColorPalette.UIGreen;
                    sb.Draw(_textureStatArrows, new Vector2(secondbreakplus, staty + 46), new Rectangle(8, 0, 8, 8), ColorPalette.UIGreen);
                }
                else
                {
                    statColor = ColorPalette.UIRed;
                    sb.Draw(_textureStatArrows, new Vector2(secondbreakplus, staty + 46), new Rectangle(16, 0, 8, 8), ColorPalette.UIRed);
                }
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.GetPossibleCON(item, spot).ToString(), new Vector2(colvalplus, staty + 45), statColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            }
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_LCK"), new Vector2(statx + 15, staty + 55), ColorPalette.UIBlueText, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            int t = (int)GlobalShare.DebugFont.MeasureString(GlobalShare.LocalPlayer.LCK.ToString()).X;
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.LCK.ToString(), new Vector2(colnumplus - t, staty + 55), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            if (GlobalShare.LocalPlayer.LCK == GlobalShare.LocalPlayer.GetPossibleLCK(item, spot))
            {
                sb.Draw(_textureStatArrows, new Vector2(secondbreakplus, staty + 56), new Rectangle(0, 0, 8, 8), Color.White);
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.LCK.ToString(), new Vector2(colvalplus, staty + 55), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            }
            else
            {
                statColor = Color.White;
                if (GlobalShare.LocalPlayer.LCK < GlobalShare.LocalPlayer.GetPossibleLCK(item, spot))
                {
                    statColor = ColorPalette.UIGreen;
                    sb.Draw(_textureStatArrows, new Vector2(secondbreakplus, staty + 56), new Rectangle(8, 0, 8, 8), ColorPalette.UIGreen);
                }
                else
                {
                    statColor = ColorPalette.UIRed;
                    sb.Draw(_textureStatArrows, new Vector2(secondbreakplus, staty + 56), new Rectangle(16, 0, 8, 8), ColorPalette.UIRed);
                }
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.GetPossibleLCK(item, spot).ToString(), new Vector2(colvalplus, staty + 55), statColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            }
            // Right column: left-hand ATT, right-hand ATT and DEF at y 65, 75 and 85; the ATT
            // labels are button prompts right-aligned at x 203 that show the matching hand input.
            ButtonHelper.DrawButton(sb, new Vector2(linebreakx + 33, spaceinc + 67), InputAction.LeftHand, GlobalShare.DebugFont, ColorPalette.UIPeach, Database.GetString("Stat_ATT"), ButtonHelper.ButtonAlignment.Right);
            int jab = (int)GlobalShare.DebugFont.MeasureString(GlobalShare.LocalPlayer.ATT_Left.ToString()).X;
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.ATT_Left.ToString(), new Vector2(secondcolnumplus - jab, spaceinc + 65), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            if (GlobalShare.LocalPlayer.ATT_Left == GlobalShare.LocalPlayer.GetPossibleATT_Left(item, spot))
            {
                sb.Draw(_textureStatArrows, new Vector2(secondbreakplus2, spaceinc + 66), new Rectangle(0, 0, 8, 8), Color.White);
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.ATT_Left.ToString(), new Vector2(secondcolvalplus, spaceinc + 65), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            }
            else
            {
                statColor = Color.White;
                if (GlobalShare.LocalPlayer.ATT_Left < GlobalShare.LocalPlayer.GetPossibleATT_Left(item, spot))
                {
                    statColor = ColorPalette.UIGreen;
                    sb.Draw(_textureStatArrows, new Vector2(secondbreakplus2, spaceinc + 66), new Rectangle(8, 0, 8, 8), statColor);
                }
                else
                {
                    statColor = ColorPalette.UIRed;
                    sb.Draw(_textureStatArrows, new Vector2(secondbreakplus2, spaceinc + 66), new Rectangle(16, 0, 8, 8), ColorPalette.UIRed);
                }
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.GetPossibleATT_Left(item, spot).ToString(), new Vector2(secondcolvalplus, spaceinc + 65), statColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            }
            // Right-hand attack is compared in the other slot: RightHand when spot is LeftHand,
            // and LeftHand when spot is Body.
            PlayerEQSpot spot2 = (spot == PlayerEQSpot.LeftHand) ? PlayerEQSpot.RightHand : PlayerEQSpot.LeftHand;
            ButtonHelper.DrawButton(sb, new Vector2(linebreakx + 33, spaceinc + 77), InputAction.RightHand, GlobalShare.DebugFont, ColorPalette.UIPeach, Database.GetString("Stat_ATT"), ButtonHelper.ButtonAlignment.Right);
            int attk = (int)GlobalShare.DebugFont.MeasureString(GlobalShare.LocalPlayer.ATT_Right.ToString()).X;
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.ATT_Right.ToString(), new Vector2(secondcolnumplus - attk, spaceinc + 75), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            if (GlobalShare.LocalPlayer.ATT_Right == GlobalShare.LocalPlayer.GetPossibleATT_Right(item, spot2))
            {
                sb.Draw(_textureStatArrows, new Vector2(secondbreakplus2, spaceinc + 76), new Rectangle(0, 0, 8, 8), Color.White);
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.ATT_Right.ToString(), new Vector2(secondcolvalplus, spaceinc + 75), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            }
            else
            {
                statColor = Color.White;
                if (GlobalShare.LocalPlayer.ATT_Right < GlobalShare.LocalPlayer.GetPossibleATT_Right(item, spot2))
                {
                    statColor = ColorPalette.UIGreen;
                    sb.Draw(_textureStatArrows, new Vector2(secondbreakplus2, spaceinc + 76), new Rectangle(8, 0, 8, 8), statColor);
                }
                else
                {
                    statColor = ColorPalette.UIRed;
                    sb.Draw(_textureStatArrows, new Vector2(secondbreakplus2, spaceinc + 76), new Rectangle(16, 0, 8, 8), ColorPalette.UIRed);
                }
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.GetPossibleATT_Right(item, spot2).ToString(), new Vector2(secondcolvalplus, spaceinc + 75), statColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            }
            sb.DrawString(GlobalShare.DebugFont, Database.GetString("Stat_DEF"), new Vector2(linebreakx + 15, spaceinc + 85), ColorPalette.UIPeach, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            int def = (int)GlobalShare.DebugFont.MeasureString(GlobalShare.LocalPlayer.DEF.ToString()).X;
            sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.DEF.ToString(), new Vector2(secondcolnumplus - def, spaceinc + 85), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            // DEF is compared in the same slot as the left-column stats.
            if (GlobalShare.LocalPlayer.DEF == GlobalShare.LocalPlayer.GetPossibleDEF(item, spot))
            {
                sb.Draw(_textureStatArrows, new Vector2(secondbreakplus2, spaceinc + 86), new Rectangle(0, 0, 8, 8), Color.White);
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.DEF.ToString(), new Vector2(secondcolvalplus, spaceinc + 85), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            }
            else
            {
                statColor = Color.White;
                if (GlobalShare.LocalPlayer.DEF < GlobalShare.LocalPlayer.GetPossibleDEF(item, spot))
                {
                    statColor = ColorPalette.UIGreen;
                    sb.Draw(_textureStatArrows, new Vector2(secondbreakplus2, spaceinc + 86), new Rectangle(8, 0, 8, 8), ColorPalette.UIGreen);
                }
                else
                {
                    statColor = ColorPalette.UIRed;
                    sb.Draw(_textureStatArrows, new Vector2(secondbreakplus2, spaceinc + 86), new Rectangle(16, 0, 8, 8), ColorPalette.UIRed);
                }
                sb.DrawString(GlobalShare.DebugFont, GlobalShare.LocalPlayer.GetPossibleDEF(item, spot).ToString(), new Vector2(secondcolvalplus, spaceinc + 85), statColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            }

            // Only a Back prompt is drawn, since the details overlay has no action of its own.
            posxNew = bgPos.X + 4;
            posxNew += ButtonHelper.DrawButton(sb, new Vector2(posxNew, bgPos.Y + 63), InputAction.Cancel, GlobalShare.DebugFont, Color.White, Database.GetString("Label_Back"));
            posxNew += spacerNew;
        }

        #endregion Draw stuff
    }
}
