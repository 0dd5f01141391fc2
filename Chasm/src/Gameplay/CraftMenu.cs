/*
 * Runs the crafting screen opened for an NPC: it lists every recipe, shows how many of each
 * ingredient the player holds, and on confirmation swaps ingredients for the crafted item. Show
 * builds the list view and ingredient lookup on its first call, then refreshes the player's counts
 * on every call. Update and DrawShop both branch on showTransactionConfirm, which Action1Action
 * sets and Update clears, so input and drawing always show the same mode. IngredientsCount is
 * rebuilt only by RefreshItems and read by the affordability checks, the stock panel and the craft
 * step. Show must run before Update or Draw, because the list and dictionaries are created there.
 */
namespace Chasm.Gameplay {
    using welsalor.common.Graphics;
    using Chasm.Menus;
    using Chasm.Menus.UI;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Collections.Generic;

    public class CraftMenu {
        /// <summary>
        /// Set by Show and cleared by the list's cancel callback.
        /// </summary>
        public bool Active;
        private UIListView<Recipe> currentInventory;
        /// <summary>
        /// Guards the one-time setup in Show, so the recipe list and ingredient lookup are built
        /// once per instance.
        /// </summary>
        private bool intialized;
        private NPC npc;
        /// <summary>
        /// Maps each ingredient type to an item whose icon represents it. It starts with database
        /// definitions and RefreshItems repoints types the player holds to their own stacks.
        /// </summary>
        public Dictionary<IngredientType, Item> Ingredients_Item;
        /// <summary>
        /// Total held per ingredient type; types with no stack of positive count have no key at
        /// all.
        /// </summary>
        public Dictionary<IngredientType, int> IngredientsCount;
        /// <summary>
        /// True while the confirm panel for the selected recipe is shown instead of the list.
        /// </summary>
        private bool showTransactionConfirm;
        private static AtlasTexture _statTriangle;
        private static AtlasTexture _textureStatArrows;

        public void Show(NPC n) {
            this.Active = true;
            this.npc = n;
            this.showTransactionConfirm = false;
            if (!this.intialized) {
                _statTriangle = Database.TextureAtlas["UI/stat-triangle"];
                _textureStatArrows = Database.TextureAtlas["UI/statarrows"];
                this.intialized = true;
                this.currentInventory = new UIListView<Recipe>();
                this.currentInventory.Active = true;
                this.currentInventory.CancelAction = new Action(this.CancelAction);
                this.currentInventory.showCancel = true;
                this.currentInventory.showActivate1 = true;
                this.currentInventory.Action1Action = new Action(this.Action1Action);
                this.currentInventory.Action1Text = Database.GetString("label_view");
                this.currentInventory.ItemHeight = 0x20;
                this.currentInventory.RelativePosition = new Vector2(61f, 50f);
                this.currentInventory.Width = 0xc0;
                this.currentInventory.Height = 130;
                this.currentInventory.Padding = new Point(2, 2);
                this.currentInventory.DrawItem = new UIListView<Recipe>.ListViewDrawMethod(this.DrawItem);
                this.currentInventory.ShowBorder = false;
                this.currentInventory.ShowHighlight = false;
                // Recipes are loaded only on the first Show, so the list does not change on later
                // openings.
                List<Recipe> itemByType = Database.GetItemByType<Recipe>(ItemType.Recipe, true);
                for(int j = 0; j < itemByType.Count; j++) {
                    this.currentInventory.AddItem(itemByType[j]);
                }
                this.Ingredients_Item = new Dictionary<IngredientType, Item>();
                this.IngredientsCount = new Dictionary<IngredientType, int>();
                foreach(Item item in Database.Items) {
                    if(item is Ingredient) {
                        Ingredient ingredient = item as Ingredient;
                        // Dictionary.Add throws if two database ingredients share one
                        // IngredientType.
                        this.Ingredients_Item.Add(ingredient.IngredientType, item);
                    }
                }
            }
            // Runs on every opening so counts reflect inventory changes made since the menu was
            // last shown.
            this.RefreshItems();
        }

        /// <summary>
        /// A type missing from IngredientsCount counts as zero held; a recipe with no requirements
        /// is always affordable. Example: needs 3 of a type, player holds 2, returns false.
        /// </summary>
        private bool CanAfford(Recipe recipe) {
            foreach(RecipeRequirements requirements in recipe.Requirments) {
                if(!this.IngredientsCount.ContainsKey(requirements.IngredientType) || (this.IngredientsCount[requirements.IngredientType] < requirements.Count)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only the first requirement of the selected recipe with this type is checked. Types the
        /// recipe does not use, or no selection, return true, so the stock panel leaves those rows
        /// white.
        /// </summary>
        private bool HasEnoughIngredient(IngredientType playersIng) {
            if(this.currentInventory.SelectedItem != null) {
                for(int i = 0; i < this.currentInventory.SelectedItem.Requirments.Count; i++) {
                    if(this.currentInventory.SelectedItem.Requirments[i].IngredientType == playersIng) {
                        if(!this.IngredientsCount.ContainsKey(playersIng)) {
                            return false;
                        }
                        if(this.IngredientsCount[playersIng] < this.currentInventory.SelectedItem.Requirments[i].Count) {
                            return false;
                        }
                        return true;
                    }
                }
            }
            return true;
        }

        internal void RefreshItems() {
            // Cleared first so types the player no longer holds drop out rather than keeping stale
            // totals.
            this.IngredientsCount.Clear();
            foreach(Item item in GlobalShare.LocalPlayer.ItemsInventory) {
                // Empty stacks are skipped, so a type whose stacks are all at zero has no entry.
                if(item is Ingredient && item.Count > 0) {
                    Ingredient ingredient = item as Ingredient;
                    if(this.IngredientsCount.ContainsKey(ingredient.IngredientType)) {
                        // Adds this stack to the running total for its type, e.g. stacks of 3 and
                        // 2 give 5.
                        Dictionary<IngredientType, int> ingredientsCount = this.IngredientsCount;
                        Dictionary<IngredientType, int> dictionary2 = ingredientsCount;
                        IngredientType ingredientType = ingredient.IngredientType;
                        IngredientType type = ingredientType;
                        ingredientsCount[ingredientType] = dictionary2[type] + ingredient.Count;
                    } else {
                        this.IngredientsCount.Add(ingredient.IngredientType, ingredient.Count);
                    }
                    // Points the type at the player's own inventory stack, replacing the database
                    // definition. With several stacks of one type, the last one seen wins, while
                    // IngredientsCount holds their sum; UseIngredient spends from all of them.
                    this.Ingredients_Item[ingredient.IngredientType] = item;
                }
            }
        }

        /// <summary>
        /// List view callback that draws one recipe row: the crafted item's icon and name, then one
        /// small icon per required unit beneath.
        /// </summary>
        private void DrawItem(UIListView<Recipe> listview, int index, SpriteBatch sb, Recipe recipe, Vector2 position, int column, bool isDetail, float alpha) {
            Color nameColor = recipe.NameColor;
            Color color2 = Color.White;
            // The selection highlight is drawn here because the list view's own highlight is
            // switched off in Show.
            if(recipe == this.currentInventory.SelectedItem) {
                PlayerMenuScreen.DrawShopHighlight(sb, new Rectangle(((int)position.X) - 6, ((int)position.Y) - 2, this.currentInventory.Width - 4, this.currentInventory.ItemHeight));
            }
            if(!this.CanAfford(recipe)) {
                // Unaffordable recipes are dimmed by halving each channel, e.g. (200, 100, 50)
                // becomes (100, 50, 25), and icons are tinted grey.
                nameColor = new Color((int)(nameColor.R / 2), (int)(nameColor.G / 2), (int)(nameColor.B / 2));
                color2 = new Color(100, 100, 100);
            }
            Item itemDefinition = Database.GetItemDefinition(recipe.CraftingItemId);
            sb.Draw(itemDefinition.Texture.Wrap.Texture, new Rectangle((int)position.X, (int)position.Y, 0x10, 0x10), new Rectangle?(itemDefinition.SourceRectangle), color2);
            sb.DrawString(GlobalShare.Font_Large, itemDefinition.Name, new Vector2(position.X + 20f, position.Y + 1f), nameColor);
            Vector2 vector3 = new Vector2(position.X + 18f, position.Y + 16f);
            int num = (int)vector3.X;
            for(int i = 0; i < recipe.Requirments.Count; i++) {
                // Throws KeyNotFoundException if the recipe needs a type with no ingredient item
                // in the database.
                Item item2 = this.Ingredients_Item[recipe.Requirments[i].IngredientType];
                for(int j = 0; j < recipe.Requirments[i].Count; j++) {
                    // The plus sign precedes every icon of the second and later requirements, not
                    // just the first of each group. Example: A x2 and B x2 draws A A +B +B,
                    // advancing 18, 18, 10+18, 10+18 pixels.
                    if(i > 0) {
                        sb.DrawString(GlobalShare.Font_Large, "+", new Vector2((float)num, position.Y + 15f), nameColor);
                        num += 10;
                    }
                    sb.Draw(item2.Texture.Wrap.Texture, new Vector2((float)num, position.Y + 13f), new Rectangle?(item2.SourceRectangle), color2);
                    num += 18;
                }
            }
        }

        private void Action1Action() {
            // Only opens the confirm panel when the list holds recipes; the craft step then works
            // on SelectedItem.
            if(this.currentInventory.Items.Count > 0) {
                this.showTransactionConfirm = true;
            }
        }

        /// <summary>
        /// Adds one to the first inventory stack with this ID, or appends a fresh database item
        /// when none matches.
        /// </summary>
        private Item AddItemToList(string ID) {
            List<Item> itemsInventory = GlobalShare.LocalPlayer.ItemsInventory;
            for(int i = 0; i < itemsInventory.Count; i++) {
                if(itemsInventory[i].ID == ID) {
                    itemsInventory[i].Count++;
                    return itemsInventory[i];
                }
            }
            Item item = Database.GetItem(ID, true);
            itemsInventory.Add(item);
            return item;
        }

        /// <summary>
        /// Clamps the count at zero and hands an emptied stack to the player's RemoveItem.
        /// </summary>
        private void UseItem(Item item, int count) {
            item.Count -= count;
            if(item.Count <= 0) {
                item.Count = 0;
                GlobalShare.LocalPlayer.RemoveItem(item);
            }
        }

        private void UseIngredient(IngredientType type, int count) {
            List<Item> itemsInventory = GlobalShare.LocalPlayer.ItemsInventory;
            // Walks from the end so that, if an emptied stack is removed from this list, entries
            // still to be visited keep their indices. The loop stops once count reaches zero.
            // Example: need 5 from stacks of 4 then 3 takes 3 from the later stack, then 2 from
            // the earlier.
            for(int i = itemsInventory.Count - 1; i >= 0 && count > 0; i--) {
                Ingredient ingredient = itemsInventory[i] as Ingredient;
                if(ingredient != null && ingredient.IngredientType == type && ingredient.Count > 0) {
                    // Takes no more than this stack holds, so a larger need spills over to earlier
                    // stacks.
                    int used = Math.Min(count, ingredient.Count);
                    count -= used;
                    this.UseItem(ingredient, used);
                }
            }
        }

        private void CancelAction() {
            this.Active = false;
        }

        public void Update(float elapsedTime, bool focused) {
            // While confirming, the list view gets no updates, so the selection cannot change
            // under the panel.
            if(this.showTransactionConfirm) {
                if(GlobalShare.InputState.MenuSelect) {
                    // Every requirement is checked before anything is spent; on a shortfall it
                    // plays an error sound and stays in the confirm panel.
                    foreach(RecipeRequirements requirements in this.currentInventory.SelectedItem.Requirments) {
                        if(!this.IngredientsCount.ContainsKey(requirements.IngredientType) || (this.IngredientsCount[requirements.IngredientType] < requirements.Count)) {
                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error, 0f);
                            return;
                        }
                    }
                    foreach(RecipeRequirements requirements2 in this.currentInventory.SelectedItem.Requirments) {
                        this.UseIngredient(requirements2.IngredientType, requirements2.Count);
                    }
                    Item item = Database.GetItem(this.currentInventory.SelectedItem.CraftingItemId, true);
                    GlobalShare.LocalPlayer.AddItem(item);
                    // Recounts after spending so totals and stock icons match the changed
                    // inventory.
                    this.RefreshItems();
                    SoundHelper.Play(SoundNames.BUY, 0.6f, 0f);
                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select, 0f);
                    this.showTransactionConfirm = false;
                }
                // Cancel closes only the confirm panel and returns to the list, unlike the list's
                // own cancel, which clears Active.
                if(GlobalShare.InputState.MenuCancel) {
                    this.showTransactionConfirm = false;
                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Cancel, 0f);
                }
            } else {
                this.currentInventory.Update(elapsedTime, focused);
            }
        }

        public void Draw(SpriteBatch sb) {
            this.DrawShop(sb);
        }

        /// <summary>
        /// Draws a 67-pixel-wide panel 205 pixels right of the base, with its title centred as
        /// panel x + 33 - half the text width. Rows start at fixed screen x 276, y 37 + 25 = 62,
        /// each 18 pixels lower, in the dictionary's enumeration order.
        /// </summary>
        private void DrawStockPanel(SpriteBatch sb, Vector2 menuBasePosition, Point size) {
            int num = 67;
            int num2 = ((int)menuBasePosition.X) + 0xcd;
            PlayerMenuScreen.DrawShop(sb, new Vector2((float)num2, menuBasePosition.Y), new Point(num, size.Y));
            string text = Database.GetString("npc_shop_stock");
            int x = 0x114;
            int y = 0x25;
            int num5 = ((int)GlobalShare.Font_Regular.MeasureString(text).X) / 2;
            sb.DrawString(GlobalShare.Font_Regular, text, new Vector2((float)((num2 + (num / 2)) - num5), (float)y), ColorPalette.UILightBlueText, ColorPalette.TextShadowColor);
            y += 0x19;
            foreach(KeyValuePair<IngredientType, Item> pair in this.Ingredients_Item) {
                int num6 = 0;
                if(this.IngredientsCount.ContainsKey(pair.Key)) {
                    num6 = this.IngredientsCount[pair.Key];
                }
                bool flag = this.HasEnoughIngredient(pair.Key);
                sb.Draw(pair.Value.Texture.Wrap.Texture, new Vector2((float)x, (float)y), new Rectangle?(pair.Value.SourceRectangle), Color.White);
                // |sin(5t)| runs from 0 to 1 and back about every 0.63 seconds, pulsing short
                // ingredient counts between white and red.
                float scale = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5.0));
                Color color = flag ? Color.White : Color.Lerp(ColorPalette.UIWhite, ColorPalette.UIRed, scale);
                sb.DrawString(GlobalShare.Font_Large, "x", new Vector2((float)(x + 0x13), (float)(y + 3)), color, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                sb.DrawString(GlobalShare.Font_Large, num6.ToString(), new Vector2((float)(x + 0x1b), (float)(y + 3)), color, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                y += 0x12;
            }
        }

        private void DrawShop(SpriteBatch sb) {
            PlayerMenuScreen.DrawShopTradingWith(sb, Database.GetString("npc_shop_craftingwith"), this.npc);
            Vector2 menuBasePosition = new Vector2(57f, 35f);
            Point size = new Point(200, 149);
            // In confirm mode the list is hidden and the transaction panel, stock panel and
            // requirement summary are drawn in its place.
            if(this.showTransactionConfirm) {
                Item forSellItem = Database.GetItemDefinition(this.currentInventory.SelectedItem.CraftingItemId);
                PlayerMenuScreen.DrawShopTransactionPanel(sb, -0x23, -3, forSellItem, 0, 1f);
                this.DrawStockPanel(sb, menuBasePosition, size);
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(0x84, 0x40, 1, 0x49), ColorPalette.UILightBlueText * 0.5f);
                sb.DrawString(GlobalShare.Font_Large, Database.GetString("npc_shop_requires"), new Vector2(70f, 70f), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
                // Only the first requirement's count and icon are drawn here, so a recipe that
                // needs several types shows just one of them.
                sb.DrawString(GlobalShare.Font_Large, "x " + this.currentInventory.SelectedItem.Requirments[0].Count, new Vector2(100f, 90f), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
                this.Ingredients_Item[this.currentInventory.SelectedItem.Requirments[0].IngredientType].DrawIcon(sb, new Vector2(80f, 88f), Color.White, true, true);
                int num2 = 6;
                int x = GlobalShare.Safezone.X;
                // The Back prompt is always shown; x advances by the width DrawButton returns plus
                // a 6-pixel gap, placing the Craft prompt beside it.
                x += ButtonHelper.DrawButton(sb, new Vector2((float)x, (float)(GlobalShare.Safezone.Bottom - 9)), InputAction.RightHand, GlobalShare.Font_Regular, Color.White, Database.GetString("label_back"), 1f, false);
                x += num2;
                // The Craft prompt is shown only when the player can afford the selected recipe.
                if(this.CanAfford(this.currentInventory.SelectedItem)) {
                    ButtonHelper.DrawButton(sb, new Vector2((float)(x + 2), (float)(GlobalShare.Safezone.Bottom - 9)), InputAction.Jump, GlobalShare.Font_Regular, Color.White, Database.GetString("label_craft"), 1f, false);
                }
            } else {
                // List mode draws the panel frame, the recipe list through DrawItem, its heading
                // and the stock panel.
                PlayerMenuScreen.DrawShop(sb, menuBasePosition, size);
                this.currentInventory.Draw(sb, 1f);
                sb.DrawString(GlobalShare.Font_Regular, Database.GetString("label_item"), new Vector2(menuBasePosition.X + 12f, menuBasePosition.Y + 2f), ColorPalette.UILightBlueText, ColorPalette.TextShadowColor);
                this.DrawStockPanel(sb, menuBasePosition, size);
            }
        }
    }
}
