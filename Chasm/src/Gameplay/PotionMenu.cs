/*
 * Runs a buy-only potion shop for an NPC. Show builds or reuses a UIListView of the potions that
 * world save flags have unlocked. Update either passes input to that list or, once the list's view
 * action has opened a quantity prompt, drives that prompt. Draw renders either the list or the
 * transaction panels. The list reports back only through the CancelAction, Action1Action and
 * DrawItem callbacks, showTransactionConfirm switches Update and Draw between the two modes, and
 * Show must run before Update or Draw because it creates the list.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Graphics;
using Chasm.Menus.UI;

namespace Chasm.Gameplay
{
    public class PotionMenu
    {
        /// <summary>
        /// Loaded from the texture atlas on the first Show and shared by every instance.
        /// </summary>
        static AtlasTexture _statTriangle;
        static AtlasTexture _textureStatArrows;

        /// <summary>
        /// Cleared by CancelAction when the list is dismissed; callers read it to know whether the
        /// menu is still open.
        /// </summary>
        public bool Active;
        UIListView<Potion> currentInventory;
        bool intialized;
        NPC npc;
        /// <summary>
        /// True while the quantity prompt is open; Update then stops passing input to the list.
        /// </summary>
        bool showTransactionConfirm;
        int maxTransactionCount;
        int transactionCount;

        /// <summary>
        /// Each call resets the prompt and rebuilds the potion list, so unlocks gained since the
        /// last visit appear. The list object and its layout are built only once per instance,
        /// guarded by intialized. Selection and scroll return to the top every time.
        /// </summary>
        public void Show(NPC n)
        {
            Active = true;
            npc = n;
            showTransactionConfirm = false;

            if (!intialized)
            {
                _statTriangle = Database.TextureAtlas["UI/stat-triangle"];
                _textureStatArrows = Database.TextureAtlas["UI/statarrows"];
                intialized = true;

                currentInventory = new UIListView<Potion>();
                currentInventory.Active = true;
                currentInventory.CancelAction = CancelAction;
                currentInventory.showCancel = true;
                currentInventory.showActivate1 = true;
                currentInventory.Action1Action = Action1Action;
                currentInventory.Action1Text = Database.GetString("label_view");
                // Layout is in native-resolution pixels, placing the list inside the shop panel
                // that DrawShop draws at (56, 35).
                currentInventory.ItemHeight = 22;
                currentInventory.RelativePosition = new Vector2(57, 48);
                currentInventory.Width = 265;
                currentInventory.Height = 134;
                currentInventory.Padding = new Point(2, 2);
                currentInventory.DrawItem = DrawItem;
                currentInventory.ShowBorder = false;
                currentInventory.ShowHighlight = false;
            }

            RefreshItems();

            currentInventory.SelectedIndex = 0;
            currentInventory.InventoryLineOffset = 0;
        }
        /// <summary>
        /// Gold equal to the total counts as affordable: 50 gold against a total of 50 returns
        /// true.
        /// </summary>
        bool CanAfford(int total)
        {
            if (GlobalShare.LocalPlayer.Stats.Gold < total)
                return false;
            return true;
        }
        /// <summary>
        /// Rebuilds the list in a fixed order: the health potion first, then each entry of
        /// UserInfo.PotionVariables whose world save flag is set, in array order, and the elixir
        /// last when the ash_recipes flag is set. It also runs after each purchase and does not
        /// reset SelectedIndex.
        /// </summary>
        internal void RefreshItems()
        {
            currentInventory.Clear();
            currentInventory.AddItem(Database.GetItem("potion_health") as Potion);
            for (int i = 0; i < UserInfo.PotionVariables.Length; i++)
                if (GlobalShare.WorldSaveState.GetBoolValue(UserInfo.PotionVariables[i]))
                    currentInventory.AddItem(Database.GetItem(UserInfo.PotionVariables[i]) as Potion);
            if (GlobalShare.WorldSaveState.GetBoolValue("ash_recipes"))
                currentInventory.AddItem(Database.GetItem("potion_elixir") as Potion);
        }
        /// <summary>
        /// Draws one row with a cursor behind the selected row, the potion icon and name, and the
        /// price. Unaffordable rows have the name color halved per channel, so (200, 120, 60)
        /// becomes (100, 60, 30), and the icon and price are grayed.
        /// </summary>
        private void DrawItem(UIListView<Potion> listview, int index, SpriteBatch sb, Potion potion, Vector2 position, int column, bool isDetail, float alpha)
        {
            Color drawColor = potion.NameColor;
            Color drawColor2 = Color.White;
            if (!CanAfford(potion.Value))
            {
                drawColor = new Color(drawColor.R / 2, drawColor.G / 2, drawColor.B / 2);
                drawColor2 = new Color(100, 100, 100);
            }

            const int cursorWidth = 255;
            const int cursorHeight = 18;
            const int cursorAdd = 0;
            int cursorX = (int)position.X - 1;
            int cursorY = (int)position.Y + 1;
            // The cursor is a three-slice: a 3-pixel left cap from source x 0, a 1-pixel column at
            // source x 4 stretched to 255 - 6 = 249 pixels, and a 3-pixel right cap from source x
            // 6.
            if (index == currentInventory.SelectedIndex)
            {
                // cursor
                sb.Draw(Database.TextureAtlas["UI/ui_shop_itemactive"].Wrap.Texture, new Rectangle(cursorX, cursorY, 3, cursorHeight),
                    new Rectangle(Database.TextureAtlas["UI/ui_shop_itemactive"].SrcRect.X + 0, Database.TextureAtlas["UI/ui_shop_itemactive"].SrcRect.Y, 3, cursorHeight), Color.White);
                sb.Draw(Database.TextureAtlas["UI/ui_shop_itemactive"].Wrap.Texture, new Rectangle(cursorX + 3, cursorY, cursorWidth - (3 + 3) + cursorAdd, cursorHeight),
                    new Rectangle(Database.TextureAtlas["UI/ui_shop_itemactive"].SrcRect.X + 4, Database.TextureAtlas["UI/ui_shop_itemactive"].SrcRect.Y, 1, cursorHeight), Color.White);
                sb.Draw(Database.TextureAtlas["UI/ui_shop_itemactive"].Wrap.Texture, new Rectangle(cursorX + cursorWidth - 3, cursorY, 3, cursorHeight),
                    new Rectangle(Database.TextureAtlas["UI/ui_shop_itemactive"].SrcRect.X + 6, Database.TextureAtlas["UI/ui_shop_itemactive"].SrcRect.Y, 3, cursorHeight), Color.White);
            }

            //draw content
            sb.Draw(potion.Texture.Wrap.Texture, new Rectangle((int)position.X, (int)position.Y + 2, 16, 16), potion.SourceRectangle, drawColor2);
            sb.DrawString(GlobalShare.Font_Large, potion.Name, new Vector2(position.X + 20f, position.Y + 3), drawColor);

            var cost = potion.Value.ToStringBuilder();
            var costWidth = GlobalShare.Font_Large.MeasureString(cost).X;
            // The price column starts 215 pixels into the row; the number sits 11 pixels right of
            // the money icon and 2 pixels higher.
            var costPosition = new Vector2(position.X + 215f, position.Y + 5f);

            sb.Draw(Database.TextureAtlas["UI/ui_pause_icon_money"].Wrap.Texture, new Vector2(costPosition.X, costPosition.Y), Database.TextureAtlas["UI/ui_pause_icon_money"].SrcRect, drawColor2);
            sb.DrawString(GlobalShare.Font_Regular, potion.Value.ToStringBuilder(), new Vector2(costPosition.X + 11f, costPosition.Y - 2f), drawColor2);
        }

        /// <summary>
        /// Opens the prompt at quantity 1, with the maximum set to how many potions the gold
        /// covers: 125 gold at 40 each gives 3. There is no stock cap. With too little gold the
        /// maximum is 0, and Select is then refused through CanAfford.
        /// </summary>
        void Action1Action()
        {
            if (currentInventory.Items.Count > 0)
            {
                showTransactionConfirm = true;
                maxTransactionCount = GlobalShare.LocalPlayer.Stats.Gold / currentInventory.SelectedItem.Value;
                transactionCount = 1;
            }
        }
        void CancelAction()
        {
            Active = false;
        }

        /// <summary>
        /// Prompt input is read in a fixed order within a frame: Down, Up, Select, then Cancel.
        /// </summary>
        public void Update(float elapsedTime, bool focused)
        {
            if (showTransactionConfirm == true)
            {
                if (GlobalShare.InputState.MenuDown == true)
                {
                    // The quantity stays within 1..maxTransactionCount; pressing past either end
                    // plays the error sound instead.
                    if (transactionCount > 1)
                    {
                        transactionCount--;
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                    }
                    else
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
                }
                if (GlobalShare.InputState.MenuUp == true)
                {
                    if (transactionCount < maxTransactionCount)
                    {
                        transactionCount++;
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                    }
                    else
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
                }
                if (GlobalShare.InputState.MenuSelect == true)
                {
                    // The total is price times quantity, e.g. 40 × 3 = 120. A failed affordability
                    // check leaves the prompt open.
                    int total = currentInventory.SelectedItem.Value * transactionCount;

                    if (!CanAfford(total))
                    {
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
                        return;
                    }

                    GlobalShare.UserInfo.SetStat("GoldSpent", GlobalShare.UserInfo.GetStat("GoldSpent") + total);
                    GlobalShare.LocalPlayer.Stats.Gold -= total;

                    // The player receives Clone() of the listed potion with Count set to the
                    // chosen quantity; the list entry itself is not passed to AddItem.
                    var item = currentInventory.SelectedItem.Clone();
                    item.Count = transactionCount;
                    GlobalShare.LocalPlayer.AddItem(item);
                    RefreshItems();

                    SoundHelper.Play(SoundNames.BUY, 0.6f);
                    SoundHelper.Play(SoundNames.CRONE_BREW, 0.6f, 0.2f);
                    showTransactionConfirm = false;
                }
                if (GlobalShare.InputState.MenuCancel == true)
                {
                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Cancel);
                    showTransactionConfirm = false;
                    return;
                }
            }
            else
                currentInventory.Update(elapsedTime, focused);
        }

        /// <summary>
        /// Draws the trader name and gold in both modes, then either the three transaction panels
        /// for the selected potion or the list with its header.
        /// </summary>
        public void Draw(SpriteBatch sb, float WorldOpacity)
        {
            DrawShop(sb, WorldOpacity);
        }
        void DrawShop(SpriteBatch sb, float WorldOpacity)
        {
            Menus.PlayerMenuScreen.DrawShopTradingWith(sb, Database.GetString("npc_shop_buyingfrom"), npc);
            Menus.PlayerMenuScreen.DrawShopPlayerGold(sb);

            if (showTransactionConfirm == true)
            {
                Menus.PlayerMenuScreen.DrawShopTransactionPanel(sb, 0, 0, currentInventory.SelectedItem, transactionCount, WorldOpacity);
                Menus.PlayerMenuScreen.DrawShopTransactionPanelQuantity(sb, 0, 0, currentInventory.SelectedItem, transactionCount, maxTransactionCount, NpcMenuOption.Buy, WorldOpacity);
                Menus.PlayerMenuScreen.DrawShopTransactionPanelButtons(sb, currentInventory.SelectedItem, transactionCount, NpcMenuOption.Buy);
            }
            else
            {
                // The panel encloses the list's area; the divider at x + 212 separates the item
                // and value columns.
                Vector2 shopPosition = new Vector2(56f, 35f);
                Point shopSize = new Point(271, 150);

                Menus.PlayerMenuScreen.DrawShop(sb, shopPosition, shopSize);
                Menus.PlayerMenuScreen.DrawShopHeaderDivider(sb, shopPosition.Add(212, 0));

                // header
                sb.DrawString(GlobalShare.Font_Regular, Database.GetString("label_item"), new Vector2(shopPosition.X + 8f, shopPosition.Y + 2f), ColorPalette.UILightBlueText, ColorPalette.TextShadowColor);
                sb.DrawString(GlobalShare.Font_Regular, Database.GetString("label_value"), new Vector2(shopPosition.X + 223f, shopPosition.Y + 2f), ColorPalette.UILightBlueText, ColorPalette.TextShadowColor);

                currentInventory.Draw(sb, WorldOpacity);
            }
        }
    }
}
