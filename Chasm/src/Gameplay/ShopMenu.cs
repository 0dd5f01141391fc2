/*
 * Lets the player buy from or sell to an NPC through a hand-built scrolling list. Show picks the
 * mode and points currentInventory at either the NPC's inventory or a filtered list of the
 * player's sellable items. Update reads menu input each frame, moving a cursor with
 * hold-to-repeat, opening a quantity prompt and completing the trade. DrawShop renders the list,
 * scrollbar and buttons or, while the prompt is open, the transaction panels. inventoryIndex,
 * inventoryLineOffset, showTransactionConfirm, transactionCount and maxTransactionCount are shared
 * between Update and drawing, and Show must run first because it sets npc and currentInventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Graphics;

namespace Chasm.Gameplay
{
    public class ShopMenu
    {
        /// <summary>
        /// Number of rows visible at once; scrolling, wrap-around and the scrollbar thumb size all
        /// derive from it.
        /// </summary>
        const int shopRows = 7;
        /// <summary>
        /// Repeat interval restored whenever neither Up nor Down is held.
        /// </summary>
        const float keypressHoldTimeoutMax = 0.12f;

        static AtlasTexture _statTriangle;
        static AtlasTexture _textureStatArrows;

        public bool Active = false;

        List<Item> currentInventory;
        bool intialized;
        int inventoryIndex = 0;
        int inventoryLineOffset = 0;
        /// <summary>
        /// Counts down by elapsed time each Update; a held direction repeats only once this reaches
        /// 0 or below.
        /// </summary>
        float _keypressHoldTimeout = 0f;
        /// <summary>
        /// Interval used to restart the countdown; each repeat recomputes it with
        /// Utility.HeadToFloat.
        /// </summary>
        float _currentkeypressHoldTimeout = 0f;
        int maxTransactionCount;
        /// <summary>
        /// Buy or Sell; selects the branch that Update and DrawShop take.
        /// </summary>
        NpcMenuOption menu;
        NPC npc;
        /// <summary>
        /// Allocated once with room for 50 and reused across visits. In Sell mode currentInventory
        /// refers to this same list, so items removed while selling disappear from the drawn list.
        /// </summary>
        List<Item> playersItemsToSell;
        bool showTransactionConfirm;
        int transactionCount;

        /// <summary>
        /// Sets the mode and list for this visit and always resets cursor, scroll and prompt. An
        /// option other than Buy or Sell leaves menu and currentInventory as they were.
        /// </summary>
        public void Show(NpcMenuOption option, NPC n)
        {
            Active = true;
            npc = n;

            if (!intialized)
            {
                playersItemsToSell = new List<Item>(50);
                _statTriangle = Database.TextureAtlas["UI/stat-triangle"];
                _textureStatArrows = Database.TextureAtlas["UI/statarrows"];
                intialized = true;
            }

            if (option == NpcMenuOption.Sell)
            {
                menu = NpcMenuOption.Sell;

                inventoryIndex = 0;
                inventoryLineOffset = 0;

                playersItemsToSell.Clear();
                // Gathers the player's items of every type this NPC trades in.
                for (int i = 0; i < npc.ItemTypesForTrade.Count; i++)
                    GlobalShare.LocalPlayer.GetItemListByType(playersItemsToSell, npc.ItemTypesForTrade[i]);

                // Walks backwards so RemoveAt does not shift entries still to be checked.
                // Placeholder, equipped and undroppable items are dropped first. After that the
                // Crone keeps only magical items and the Blacksmith only non-magical ones.
                for (int i = playersItemsToSell.Count - 1; i > -1; i--)
                {
                    var item = playersItemsToSell[i];
                    var remove = false;
                    if (item.IsEmptyPlaceholder || GlobalShare.LocalPlayer.IsItemEquipped(item) || item.IsUndroppable)
                        remove = true;
                    if (remove == false)
                    {
                        if (npc.NPCId == "Crone" && !item.IsMagical)
                            remove = true;
                        if (npc.NPCId == "Blacksmith" && item.IsMagical)
                            remove = true;
                    }
                    if(remove == true)
                        playersItemsToSell.RemoveAt(i);
                }
                
                currentInventory = playersItemsToSell;

            }
            else if (option == NpcMenuOption.Buy)
            {
                menu = NpcMenuOption.Buy;

                inventoryIndex = 0;
                inventoryLineOffset = 0;

                // Buy mode lists the NPC's inventory as returned here.
                currentInventory = npc.GetInventory();
            }

            inventoryIndex = 0;
            inventoryLineOffset = 0;
            showTransactionConfirm = false;
        }

        /// <summary>
        /// Handles one frame of input. Cancel and Select exclude each other, but Down and Up are
        /// still checked afterwards on the same frame. The repeat timers are reset last when no
        /// direction is held.
        /// </summary>
        public void Update(float elapsedTime)
        {
            _keypressHoldTimeout -= elapsedTime;

            // Cancel backs out one level: from the prompt to the list, or from the list out of the
            // shop.
            if (GlobalShare.InputState.MenuCancel == true)
            {
                if (showTransactionConfirm == true)
                    showTransactionConfirm = false;
                else
                    Active = false;
                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Cancel);
            }
            else if (GlobalShare.InputState.MenuSelect == true)
            {
                if (menu == NpcMenuOption.Buy)
                {
                    List<Item> inventory = npc.GetInventory();
                    if (inventory.Count > 0)
                    {
                        if (showTransactionConfirm == false)
                        {
                            showTransactionConfirm = true;

                            // The first Select opens the prompt at quantity 1, with a maximum of
                            // what the gold covers, capped by the stack size: 100 gold at 30 each
                            // gives 3, cut to 2 if only 2 are in stock.
                            maxTransactionCount = GlobalShare.LocalPlayer.Stats.Gold / inventory[inventoryIndex].Value;
                            if (maxTransactionCount > inventory[inventoryIndex].Count)
                                maxTransactionCount = inventory[inventoryIndex].Count;
                            transactionCount = 1;

                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
                        }
                        else
                        {
                            //purchase
                            int requiredGold = inventory[inventoryIndex].Value * transactionCount;
                            // The second Select buys only if gold covers price times quantity;
                            // otherwise the error sound plays and the prompt stays open.
                            if (requiredGold <= GlobalShare.LocalPlayer.Stats.Gold)
                            {
                                //transaction goes through, do purchase

                                GlobalShare.UserInfo.SetStat("GoldSpent", GlobalShare.UserInfo.GetStat("GoldSpent") + requiredGold);
                                GlobalShare.LocalPlayer.Stats.Gold -= requiredGold;
                                SoundHelper.Play(SoundNames.BUY, 0.6f);

                                Item item = inventory[inventoryIndex];

                                // Buying the whole stack removes the entry, clamps the cursor to
                                // the new last entry and scrolls up one row if scrolled. Buying
                                // part of it calls Split with the quantity, and the player gets
                                // the returned item.
                                if (transactionCount == item.Count)
                                {
                                    inventory.RemoveAt(inventoryIndex);

                                    if (inventoryIndex < 0)
                                        inventoryIndex = 0;
                                    if (inventoryIndex > inventory.Count - 1)
                                        inventoryIndex = inventory.Count - 1;
                                    if (inventoryLineOffset > 0)
                                        inventoryLineOffset--;
                                }
                                else
                                    item = inventory[inventoryIndex].Split(transactionCount);
                                // The bought item goes to the player and, if it is a spell and the
                                // hand slot holds a placeholder, also into the hand.
                                GlobalShare.LocalPlayer.AddItem(item);

                                //equip the item if its a spell and we don't have one already
                                if (item.Type == ItemType.Spell && GlobalShare.LocalPlayer.ItemHand.IsEmptyPlaceholder == true)
                                    GlobalShare.LocalPlayer.ItemHand = item;

                                showTransactionConfirm = false;

                            }
                            else
                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
                        }
                    }
                }
                else if (menu == NpcMenuOption.Sell)
                {

                    if (playersItemsToSell.Count > 0)
                    {
                        if (showTransactionConfirm == false)
                        {
                            showTransactionConfirm = true;
                            // Selling opens the prompt at the full stack, which is also the
                            // maximum, so Down lowers the quantity from there; a stack of 5 opens
                            // at 5.
                            transactionCount = playersItemsToSell[inventoryIndex].Count;
                            maxTransactionCount = transactionCount;
                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
                        }
                        else
                        {
                            //sell
                            int totalValue = playersItemsToSell[inventoryIndex].SellValue * transactionCount;
                            // Gold received is SellValue times quantity, e.g. 12 × 3 = 36.
                            GlobalShare.LocalPlayer.Stats.Gold += totalValue;
                            SoundHelper.Play(SoundNames.PICKUP_GOLD, 0.8f);

                            Item item = playersItemsToSell[inventoryIndex];
                            // Selling the whole stack removes the item from the player and from
                            // the list and clamps the cursor as buying does. A partial sale calls
                            // Split on the player's item with the quantity.
                            if (transactionCount == item.Count)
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
                                item = playersItemsToSell[inventoryIndex].Split(transactionCount);

                            showTransactionConfirm = false;
                        }
                    }
                }
            }

            // Down fires on a fresh press, or on a hold once the countdown has run out; each
            // firing restarts the countdown with the next interval.
            if (GlobalShare.InputState.MenuDown || (GlobalShare.InputState.MenuDownHold && _keypressHoldTimeout <= 0))
            {
                _currentkeypressHoldTimeout = Utility.HeadToFloat(_currentkeypressHoldTimeout, 0.08f, 0.003f*2);
                _keypressHoldTimeout = _currentkeypressHoldTimeout;

                // In the prompt Down lowers the quantity, never below 1.
                if (showTransactionConfirm == true)
                {
                    if (transactionCount > 1)
                    {
                        transactionCount--;
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                    }
                    else
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
                }
                else
                {
                    // In the list the cursor moves down, wrapping to the top with scroll reset.
                    // Passing the last visible row scrolls by one: at offset 0, index 7 exceeds 0
                    // + 7 - 1 = 6, so the offset becomes 1.
                    inventoryIndex++;
                    if (inventoryIndex >= currentInventory.Count)
                    {
                        inventoryIndex = 0;
                        inventoryLineOffset = 0;
                    }
                    if (currentInventory.Count > 0)
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);

                    int maxVisibleLine = inventoryLineOffset + shopRows - 1;

                    if (inventoryIndex > maxVisibleLine)
                        inventoryLineOffset++;
                }
            }
            if (GlobalShare.InputState.MenuUp || (GlobalShare.InputState.MenuUpHold && _keypressHoldTimeout <= 0))
            {
                _currentkeypressHoldTimeout = Utility.HeadToFloat(_currentkeypressHoldTimeout, 0.08f, 0.003f*2);
                _keypressHoldTimeout = _currentkeypressHoldTimeout;

                // In the prompt Up raises the quantity up to maxTransactionCount.
                if (showTransactionConfirm == true)
                {
                    if (transactionCount < maxTransactionCount)
                    {
                        transactionCount++;
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                    }
                    else
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
                }
                else
                {
                    // Moving above the first entry wraps to the last and scrolls it onto the
                    // bottom row. With 10 entries the offset becomes 10 - 7 = 3, showing entries 3
                    // to 9. Lists shorter than shopRows stay unscrolled.
                    inventoryIndex--;
                    if (inventoryIndex < 0)
                    {
                        inventoryIndex = currentInventory.Count - 1;
                        if (currentInventory.Count < shopRows)
                            inventoryLineOffset = 0;
                        else
                            inventoryLineOffset = currentInventory.Count - shopRows;
                    }
                    if (currentInventory.Count > 0)
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                    if (inventoryIndex < inventoryLineOffset)
                        inventoryLineOffset--;
                }
            }

            // With no direction held, the countdown before the first repeat is set to 0.29999998
            // and the repeat interval starts again from keypressHoldTimeoutMax.
            if (GlobalShare.InputState.MenuDownHold == false && GlobalShare.InputState.MenuUpHold == false)
            {
                _keypressHoldTimeout = 0.29999998f;
                _currentkeypressHoldTimeout = keypressHoldTimeoutMax;
            }
        }

        public void Draw(SpriteBatch sb, float opacity)
        {
            DrawShop(sb, opacity);
        }

        /// <summary>
        /// Draws the header with Buy or Sell wording and the player's gold. It then draws the list
        /// view while the prompt is closed, or the transaction panels while it is open.
        /// </summary>
        void DrawShop(SpriteBatch sb, float opacity)
        {
            List<Item> displayInventory = npc.GetInventory();

            Menus.PlayerMenuScreen.DrawShopTradingWith(sb, menu == NpcMenuOption.Buy ? Database.GetString("npc_shop_buyingfrom") : Database.GetString("npc_shop_sellingto"), npc);
            Menus.PlayerMenuScreen.DrawShopPlayerGold(sb);

            Item currentItem = Item.Empty;
            if (currentInventory.Count > 0)
                currentItem = currentInventory[inventoryIndex];

            if (showTransactionConfirm == false)
            {
                //draw shop

                Vector2 shopPosition = new Vector2(56f, 35f);
                Point shopSize = new Point(271, 150);

                Menus.PlayerMenuScreen.DrawShop(sb, shopPosition, shopSize);
                Menus.PlayerMenuScreen.DrawShopHeaderDivider(sb, shopPosition.Add(212, 0));

                // header
                sb.DrawString(GlobalShare.Font_Regular, Database.GetString("label_item"), new Vector2(shopPosition.X + 8f, shopPosition.Y + 2f), ColorPalette.UILightBlueText, ColorPalette.TextShadowColor);
                sb.DrawString(GlobalShare.Font_Regular, Database.GetString("label_value"), new Vector2(shopPosition.X + 223f, shopPosition.Y + 2f), ColorPalette.UILightBlueText, ColorPalette.TextShadowColor);

                //content
                const int headerHeight = 14;
                Vector2 lineDrawPosition = new Vector2(shopPosition.X + 5f, shopPosition.Y + headerHeight + 4f);
                int linesCount = currentInventory.Count;
                // The scrollbar track is 150 - 8 - 14 = 128 pixels. The thumb is the track scaled
                // by visible rows over total rows and kept between 4 and 128: 14 entries give
                // floor(128 × 7 / 14) = 64.
                int height = shopSize.Y - 8 - headerHeight;
                int bar = (int)(Math.Floor(height * (shopRows / (float)linesCount)));
                if (bar > height)
                    bar = height;
                else if (bar < 4)
                    bar = 4;
                // The thumb top follows the scroll offset as a fraction of the list, clamped so
                // the thumb never passes the track's end. With 14 entries and offset 7 it starts
                // 64 pixels down.
                int barPosition = (int)shopPosition.Y + 2 + headerHeight + (int)(height * (inventoryLineOffset / (float)linesCount));
                int barMaxPosition = (int)shopPosition.Y + 2 + headerHeight + height - bar;
                if (barPosition > barMaxPosition)
                    barPosition = barMaxPosition;
                sb.Draw(GlobalShare.WhitePixel, new Rectangle((int)shopPosition.X + 263, barPosition, 4, bar), ColorPalette.UILightBlueText);

                if (currentInventory.Count > 0)
                {
                    // Only rows from the offset up to offset + shopRows - 1 are drawn, stopping
                    // early at the list's end.
                    int linesStart = inventoryLineOffset;
                    int linesEnd = linesStart + shopRows;
                    if (linesEnd > currentInventory.Count)
                        linesEnd = currentInventory.Count;

                    for (int index = linesStart; index < linesEnd; index++)
                    {
                        // The cursor is the same three-slice from ui_shop_itemactive, here 256
                        // pixels wide and 1 pixel above the row.
                        if (inventoryIndex == index)
                        {
                            // cursor
                            const int cursorWidth = 256;
                            const int cursorHeight = 18;
                            const int cursorAdd = 0;
                            int cursorX = (int)lineDrawPosition.X;
                            int cursorY = (int)lineDrawPosition.Y - 1;
                            sb.Draw(Database.TextureAtlas["UI/ui_shop_itemactive"].Wrap.Texture, new Rectangle(cursorX, cursorY, 3, cursorHeight),
                                new Rectangle(Database.TextureAtlas["UI/ui_shop_itemactive"].SrcRect.X + 0, Database.TextureAtlas["UI/ui_shop_itemactive"].SrcRect.Y, 3, cursorHeight), Color.White);
                            sb.Draw(Database.TextureAtlas["UI/ui_shop_itemactive"].Wrap.Texture, new Rectangle(cursorX + 3, cursorY, cursorWidth - (3 + 3) + cursorAdd, cursorHeight),
                                new Rectangle(Database.TextureAtlas["UI/ui_shop_itemactive"].SrcRect.X + 4, Database.TextureAtlas["UI/ui_shop_itemactive"].SrcRect.Y, 1, cursorHeight), Color.White);
                            sb.Draw(Database.TextureAtlas["UI/ui_shop_itemactive"].Wrap.Texture, new Rectangle(cursorX + cursorWidth - 3, cursorY, 3, cursorHeight),
                                new Rectangle(Database.TextureAtlas["UI/ui_shop_itemactive"].SrcRect.X + 6, Database.TextureAtlas["UI/ui_shop_itemactive"].SrcRect.Y, 3, cursorHeight), Color.White);
                        }

                        Color drawColor = currentInventory[index].NameColor;
                        Color drawColor2 = Color.White;

                        // In Buy mode, rows whose price in the NPC's inventory exceeds the
                        // player's gold get the name color halved per channel and the icon and
                        // price grayed.
                        if (menu == NpcMenuOption.Buy && GlobalShare.LocalPlayer.Stats.Gold < displayInventory[index].Value)
                        {
                            drawColor = new Color(drawColor.R / 2, drawColor.G / 2, drawColor.B / 2);
                            drawColor2 = new Color(100, 100, 100);
                        }
                        // The trend comes from the player's comparison with this item and is drawn
                        // as a triangle left of the price. The triangle is darkened whenever the
                        // item's Value exceeds the gold, in either mode.
                        int trend = GlobalShare.LocalPlayer.GetCompairItemValue(currentInventory[index]);

                        //draw content
                        sb.Draw(currentInventory[index].Texture.Wrap.Texture, new Rectangle((int)lineDrawPosition.X + 3, (int)lineDrawPosition.Y, 16, 16), currentInventory[index].SourceRectangle, drawColor2);
                        sb.DrawString(GlobalShare.Font_Large, currentInventory[index].Name, new Vector2(lineDrawPosition.X + 26f, lineDrawPosition.Y + 2f), drawColor, ColorPalette.TextShadowColor);

                        DrawStatTriangle(sb, new Vector2(lineDrawPosition.X + 192f, lineDrawPosition.Y + 3f), trend, (GlobalShare.LocalPlayer.Stats.Gold < currentInventory[index].Value));
                        // Buy shows Value and Sell shows SellValue; rows are 18 pixels apart.
                        sb.DrawString(GlobalShare.Font_Regular, (menu == NpcMenuOption.Buy ? currentInventory[index].Value : currentInventory[index].SellValue).ToStringBuilder(), new Vector2(lineDrawPosition.X + 220f, lineDrawPosition.Y + 2f), drawColor2, ColorPalette.TextShadowColor);

                        lineDrawPosition.Y += 18;
                    }
                }

                // An empty list shows a centered message, chosen by mode, in place of rows.
                if (currentInventory.Count <= 0)
                {
                    if (menu == NpcMenuOption.Buy)
                        DrawStringHelper.DrawCenterAligned(sb, GlobalShare.Font_Regular, Database.GetString("npc_shop_nothingtobuy"), new Vector2(GlobalShare.NativeResolution.X / 2, 90f), Color.White);
                    else
                        DrawStringHelper.DrawCenterAligned(sb, GlobalShare.Font_Regular, Database.GetString("npc_shop_nothingtosell"), new Vector2(GlobalShare.NativeResolution.X / 2, 90f), Color.White);
                }

                // Back is always drawn at the safe zone's bottom left. Its returned width
                // positions View after it, and View is drawn only when the Buy inventory or the
                // sell list has entries.
                int buttonItemOffset = ButtonHelper.DrawButton(sb, new Vector2(GlobalShare.Safezone.X, GlobalShare.Safezone.Bottom - 9), InputAction.RightHand, GlobalShare.Font_Regular, Color.White, Database.GetString("label_back"));

                if (menu == NpcMenuOption.Buy)
                {
                    if(displayInventory.Count > 0)
                        buttonItemOffset = buttonItemOffset + ButtonHelper.DrawButton(sb, new Vector2(28 + buttonItemOffset + 8, GlobalShare.Safezone.Bottom - 9), InputAction.Jump, GlobalShare.Font_Regular, Color.White, Database.GetString("label_view")) + 6;
                }
                else if (playersItemsToSell.Count > 0)
                {
                    buttonItemOffset = buttonItemOffset + ButtonHelper.DrawButton(sb, new Vector2(28 + buttonItemOffset + 8, GlobalShare.Safezone.Bottom - 9), InputAction.Jump, GlobalShare.Font_Regular, Color.White, Database.GetString("label_view")) + 6;
                }
            }
            // The prompt panels show the entry under the cursor with the quantity and its maximum.
            if (showTransactionConfirm)
            {
                //draw transaction window
                Menus.PlayerMenuScreen.DrawShopTransactionPanel(sb, 0, 0, currentInventory[inventoryIndex], transactionCount, opacity);
                Menus.PlayerMenuScreen.DrawShopTransactionPanelQuantity(sb, 0, 0, currentInventory[inventoryIndex], transactionCount, maxTransactionCount, menu, opacity);
                Menus.PlayerMenuScreen.DrawShopTransactionPanelButtons(sb, currentInventory[inventoryIndex], transactionCount, menu);
            }
        }
        /// <summary>
        /// Draws the comparison marker. Trend 0 uses the 8×8 cell at (8, 0) in UIWhite, and any
        /// other trend uses the cell at (0, 0). A positive trend is green and 2 pixels lower; a
        /// negative one is flipped vertically and red. darken halves each channel.
        /// </summary>
        void DrawStatTriangle(SpriteBatch sb, Vector2 position, int trend, bool darken)
        {
            Rectangle atlasRect = Rectangle.Empty;
            Color statColor = Color.White;
            SpriteEffects flip = SpriteEffects.None;
            if (trend == 0)
            {
                atlasRect = new Rectangle(8, 0, 8, 8);
                statColor = ColorPalette.UIWhite;
            }
            else
                atlasRect = new Rectangle(0, 0, 8, 8);

            if (trend > 0)
            {
                statColor = ColorPalette.UIGreen;
                position.Y = position.Y + 2f;
            }
            else if (trend < 0)
            {
                flip = SpriteEffects.FlipVertically;
                statColor = ColorPalette.UIRed2;
            }

            if (darken == true)
                statColor = new Color(statColor.R / 2, statColor.G / 2, statColor.B / 2);

            // The cell offsets are relative to the triangle's region in the atlas, so that
            // region's origin is added.
            atlasRect.X += _statTriangle.SrcRect.X;
            atlasRect.Y += _statTriangle.SrcRect.Y;

            // Drawn twice: a shadow-colored copy 1 pixel lower, then the colored one on top.
            sb.Draw(_statTriangle.Wrap.Texture, new Vector2(position.X, position.Y + 1), atlasRect, ColorPalette.TextShadowColor, 0f, new Vector2(0, 0), 1f, flip, 0);
            sb.Draw(_statTriangle.Wrap.Texture, position, atlasRect, statColor, 0f, new Vector2(0, 0), 1f, flip, 0);
        }

    }
}
