/*
 * Runs an NPC upgrade menu where the player feeds gems into one of their spells to raise its
 * experience, and replaces the spell with its upgraded form once the experience reaches the
 * next-level threshold. Show activates the menu, builds the list view on the first call only, and
 * then calls RefreshItems, which rebuilds the spell rows and the gem list from the player's
 * inventory. Update and Draw both branch on showGemScreen: either the spell list handles input and
 * drawing, or the gem picker does. The gem picker opens from the list's upgrade action and reads
 * the list view's selected spell, the gems list and gemIndex. RefreshItems runs after every
 * confirmed gem so the rows and gems match the changed inventory.
 */
namespace Chasm.Gameplay
{
    using welsalor.common;
    using welsalor.common.Graphics;
    using Chasm.Gameplay.Weapons;
    using Chasm.Graphics;
    using Chasm.Menus;
    using Chasm.Menus.UI;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class SpellUpgradeMenu
    {
        /// <summary>
        /// Static atlas entries, loaded on the first Show and shared by every instance.
        /// </summary>
        private static AtlasTexture _statTriangle;
        private static AtlasTexture _textureStatArrows;
        /// <summary>
        /// Set true by Show and cleared by the list view's cancel action.
        /// </summary>
        public bool Active;
        /// <summary>
        /// Created once in Show and reused on later visits; holds at most one spell for each of the
        /// six base types.
        /// </summary>
        private UIListView<Spell> currentInventory;
        /// <summary>
        /// Guards the one-time setup in Show.
        /// </summary>
        private bool intialized;
        /// <summary>
        /// When true, Update and Draw run the gem picker instead of the spell list.
        /// </summary>
        private bool showGemScreen;
        /// <summary>
        /// References to gem items in the player's inventory, rebuilt by RefreshItems; one entry
        /// per inventory item, whatever its stack count.
        /// </summary>
        private List<Item> gems;
        /// <summary>
        /// Index into gems of the gem on show; reset to 0 when the picker opens and wrapped at both
        /// ends by Update.
        /// </summary>
        private int gemIndex;
        private NPC npc;
        private List<Item> items;
        /// <summary>
        /// One slot per spell base type, filled by RefreshItems; if two spells share a base, the
        /// one enumerated last wins.
        /// </summary>
        private Spell _blade;
        private Spell _axes;
        private Spell _boomerang;
        private Spell _shuriken;
        private Spell _molotov;
        private Spell _shield;

        /// <summary>
        /// Needs Show to have run once, because the list view is created there.
        /// </summary>
        public Spell SelectedItem
        {
            get
            {
                return this.currentInventory.SelectedItem;
            }
        }

        /// <summary>
        /// Resets the per-visit state on every call, but builds the list view and loads textures
        /// only the first time. Later visits reuse the same list view and its callbacks.
        /// </summary>
        public void Show(NPC n)
        {
            this.Active = true;
            this.npc = n;
            this.items = new List<Item>();
            this.showGemScreen = false;
            if (!this.intialized)
            {
                this.gems = new List<Item>();
                _statTriangle = Database.TextureAtlas["UI/stat-triangle"];
                _textureStatArrows = Database.TextureAtlas["UI/statarrows"];
                this.intialized = true;
                // The upgrade button routes to Action1Action and cancel routes to CancelAction.
                // Border and highlight are off because DrawItem draws its own selection bar.
                this.currentInventory = new UIListView<Spell>
                {
                    Active = true,
                    CancelAction = new Action(this.CancelAction),
                    showCancel = true,
                    showActivate1 = true,
                    Action1Action = new Action(this.Action1Action),
                    Action1Text = Database.GetString("label_upgrade"),
                    ItemHeight = 0x16,
                    RelativePosition = new Vector2(57f, 48f),
                    Width = 0x109,
                    Height = 140,
                    Padding = new Point(2, 2),
                    DrawItem = new UIListView<Spell>.ListViewDrawMethod(this.DrawItem),
                    ShowBorder = false,
                    ShowHighlight = false
                };
            }
            // Must come after the list view exists, since RefreshItems clears it first.
            this.RefreshItems();
        }

        /// <summary>
        /// A null recipe is never affordable, and gold equal to the price is enough: gold 100
        /// against a value of 100 returns true.
        /// </summary>
        private bool CanAfford(Recipe recipe)
        {
            if (recipe == null)
            {
                return false;
            }
            if (GlobalShare.LocalPlayer.Stats.Gold < recipe.Value)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rescans the inventory from scratch on each call. Spells whose base type is none of the
        /// six cases are skipped, and non-spell items fail the cast and are ignored.
        /// </summary>
        internal void RefreshItems()
        {
            this.currentInventory.Clear();
            this.items.Clear();
            this._blade = null;
            this._axes = null;
            this._boomerang = null;
            this._shuriken = null;
            this._shield = null;
            this._molotov = null;
            IEnumerator<Item> itemEnumerator = GlobalShare.LocalPlayer.GetItemEnumerator();
            while (itemEnumerator.MoveNext())
            {
                Spell spell = itemEnumerator.Current as Spell;
                if (spell != null)
                {
                    // Spells are grouped by the base type returned for their SpellType, so every
                    // spell sharing a base lands in the same slot.
                    SpellType spellBase = Spell.GetSpellBase(spell.SpellType);
                    switch (spellBase)
                    {
                        case SpellType.Blades:
                            this._blade = spell;
                            // The continue statements leave the switch and move on to the next
                            // inventory item.
                            continue;

                        case SpellType.Axes:
                            this._axes = spell;
                            continue;

                        case SpellType.Shuriken:
                            this._shuriken = spell;
                            continue;

                        case SpellType.Boomerang:
                            this._boomerang = spell;
                            continue;

                        case SpellType.ProjectileShield:
                            this._shield = spell;
                            continue;

                        case SpellType.Molotov:
                            this._molotov = spell;
                            continue;
                    }
                }
            }

            // Rows are added in a fixed order (blades, axes, boomerang, shuriken, shield,
            // molotov), whatever order the inventory holds them in.
            if (this._blade != null)
            {
                this.currentInventory.AddItem(this._blade);
            }

            if (this._axes != null)
            {
                this.currentInventory.AddItem(this._axes);
            }

            if (this._boomerang != null)
            {
                this.currentInventory.AddItem(this._boomerang);
            }

            if (this._shuriken != null)
            {
                this.currentInventory.AddItem(this._shuriken);
            }

            if (this._shield != null)
            {
                this.currentInventory.AddItem(this._shield);
            }

            if (this._molotov != null)
            {
                this.currentInventory.AddItem(this._molotov);
            }

            // Gems come from ItemsInventory rather than the enumerator above. Only these five IDs
            // count as gems.
            this.gems.Clear();
            foreach (Item item in GlobalShare.LocalPlayer.ItemsInventory)
            {
                if ((((item.ID == "gem_topaz") || (item.ID == "gem_ruby")) || (item.ID == "gem_sapphire")) || ((item.ID == "gem_emerald") || (item.ID == "gem_diamond")))
                {
                    this.gems.Add(item);
                }
            }
        }

        private void GetUpgradeText()
        {
            Spell selectedItem = this.SelectedItem;
            if (selectedItem != null)
            {
                Spell.GetSpellUpgrade(selectedItem.SpellType);
                SpellType spellBase = Spell.GetSpellBase(selectedItem.SpellType);
                Spell.GetSpellByType(spellBase, false);
            }
        }

        /// <summary>
        /// Returns null when nothing is selected, or when the upgrade type for the selected spell
        /// equals default(SpellType). The code treats that default as meaning no further upgrade
        /// exists. The clone flag is passed straight through.
        /// </summary>
        public Spell GetUpgradeItem(bool clone)
        {
            if (this.SelectedItem == null)
            {
                return null;
            }
            SpellType spellUpgrade = Spell.GetSpellUpgrade(this.SelectedItem.SpellType);
            if (spellUpgrade == default(SpellType))
            {
                return null;
            }
            return Spell.GetSpellByType(spellUpgrade, clone);
        }

        /// <summary>
        /// Called by the list view for each row, with position at the row's top-left corner.
        /// </summary>
        private void DrawItem(UIListView<Spell> listview, int index, SpriteBatch sb, Spell spell, Vector2 position, int column, bool isDetail, float alpha)
        {
            Color nameColor = spell.NameColor;
            Color color = Color.White;
            int width = 0xff;
            int num3 = 0x12;
            int x = ((int)position.X) - 1;
            int y = ((int)position.Y) + 1;
            int num6 = 0;
            // Draws the selection bar in three slices: a 3 px left cap, a 1 px source column
            // stretched across the middle, and a 3 px right cap. With width 255 and num6 at 0, the
            // middle stretch is 249 px.
            if (index == this.currentInventory.SelectedIndex)
            {
                sb.Draw(Database.TextureAtlas["UI/ui_shop_itemactive"].Wrap.Texture, new Rectangle(x, y, 3, num3), new Rectangle(Database.TextureAtlas["UI/ui_shop_itemactive"].SrcRect.X, Database.TextureAtlas["UI/ui_shop_itemactive"].SrcRect.Y, 3, num3), Color.White);
                sb.Draw(Database.TextureAtlas["UI/ui_shop_itemactive"].Wrap.Texture, new Rectangle((x + 3), y, (width - 6) + num6, num3), new Rectangle((Database.TextureAtlas["UI/ui_shop_itemactive"].SrcRect.X + 4), Database.TextureAtlas["UI/ui_shop_itemactive"].SrcRect.Y, 1, num3), Color.White);
                sb.Draw(Database.TextureAtlas["UI/ui_shop_itemactive"].Wrap.Texture, new Rectangle(((x + width) - 3), y, 3, num3), new Rectangle((Database.TextureAtlas["UI/ui_shop_itemactive"].SrcRect.X + 6), Database.TextureAtlas["UI/ui_shop_itemactive"].SrcRect.Y, 3, num3), Color.White);
            }
            // The spell icon is drawn at 16x16, inset 2 px into the row.
            sb.Draw(spell.Texture.Wrap.Texture, new Rectangle(((int)position.X) + 2, ((int)position.Y) + 2, 16, 16), new Rectangle?(spell.SourceRectangle), color);
            sb.DrawString(GlobalShare.Font_Large, spell.Name, new Vector2(position.X + 22f, position.Y + 3f), nameColor, ColorPalette.TextShadowColor);
            // Progress fraction, forced full at upgrade level 2. Example: experience 30 of 120
            // gives 0.25, so the fill is (40 - 2) * 0.25 = 9.5, which truncates to 9 px.
            float num7 = (spell.UpgradeLevel == 2) ? 1f : (((float)spell.Experience) / ((float)spell.NextSpellLevelExp));
            Rectangle rectangle = new Rectangle((int)position.X + 0xa8, (int)position.Y + 7, 40, 6);
            sb.DrawRectangleFill(rectangle, new Color(30, 30, 30));
            sb.DrawRectangle(rectangle, ColorPalette.UIRed2, false);
            sb.DrawRectangleFill(new Rectangle(rectangle.X + 1, rectangle.Y + 1, (int)((rectangle.Width - 2) * num7), 4), Color.White);
            // Shows UpgradeLevel + 1, so level 0 reads "1"; level 2 shows the max string instead.
            // Subtracting half the measured width centres the text on Width - 34.
            string text = (spell.UpgradeLevel == 2) ? Database.GetString("npc_shop_max") : (spell.UpgradeLevel + 1).ToString();
            int num8 = (int)(GlobalShare.Font_Large.MeasureString(text).X / 2f);
            sb.DrawString(GlobalShare.Font_Large, text, new Vector2(position.X + listview.Width - 34f - num8, position.Y + 3f), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
        }

        /// <summary>
        /// With no selection nothing happens. A spell at level 2 or an empty gem list plays the
        /// error sound. Otherwise the gem picker opens on the first gem.
        /// </summary>
        private void Action1Action()
        {
            if (this.currentInventory.SelectedItem != null)
            {
                if (this.currentInventory.SelectedItem.UpgradeLevel == 2)
                {
                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error, 0f);
                }
                else if (this.gems.Count > 0)
                {
                    this.showGemScreen = true;
                    this.gemIndex = 0;
                }
                else
                {
                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error, 0f);
                }
            }
        }

        private void CancelAction()
        {
            this.Active = false;
        }

        /// <summary>
        /// While the picker is open, the list view gets no Update, so its selection cannot change
        /// under the picker.
        /// </summary>
        public void Update(float elapsedTime, bool focused)
        {
            if (this.showGemScreen)
            {
                // The button prompts reuse the list view's cancel and upgrade labels.
                GlobalShare.Menus.ButtonDisplay.CancelText = this.currentInventory.CancelText;
                GlobalShare.Menus.ButtonDisplay.Activate1Text = this.currentInventory.Action1Text;
                GlobalShare.Menus.ButtonDisplay.Update(elapsedTime);
                // Left and right wrap around the gem list. With one gem there is nothing to cycle
                // to, so they play the error sound.
                if (GlobalShare.InputState.MenuLeft)
                {
                    if (this.gems.Count <= 1)
                    {
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error, 0f);
                    }
                    else
                    {
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move, 0f);
                        this.gemIndex--;
                        if (this.gemIndex < 0)
                        {
                            this.gemIndex = this.gems.Count - 1;
                        }
                    }
                }
                else if (GlobalShare.InputState.MenuRight)
                {
                    if (this.gems.Count <= 1)
                    {
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error, 0f);
                    }
                    else
                    {
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move, 0f);
                        this.gemIndex++;
                        if (this.gemIndex > (this.gems.Count - 1))
                        {
                            this.gemIndex = 0;
                        }
                    }
                }
                // Cancel is checked before select and returns at once, so one frame cannot both
                // cancel and spend a gem.
                if (GlobalShare.InputState.MenuCancel)
                {
                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Cancel, 0f);
                    this.showGemScreen = false;
                    return;
                }
                // Adds the gem's Value to the selected spell's experience and removes one of that
                // gem from the player.
                if (GlobalShare.InputState.MenuSelect)
                {
                    this.showGemScreen = false;
                    this.currentInventory.SelectedItem.Experience += this.gems[this.gemIndex].Value;
                    GlobalShare.LocalPlayer.RemoveItem(this.gems[this.gemIndex].ID, 1);
                    SoundHelper.Play(SoundNames.BUY, 0.5f, 0f);

                    // On reaching the threshold, the excess carries over. Example: experience 100,
                    // threshold 120, gem +50 gives 150, so 30 is added to the freshly fetched
                    // upgraded spell.
                    if (this.currentInventory.SelectedItem.Experience >= currentInventory.SelectedItem.NextSpellLevelExp)
                    {
                        SoundHelper.Play(SoundNames.LEVELUP, 0.5f, 0f);
                        int num = this.currentInventory.SelectedItem.Experience - this.currentInventory.SelectedItem.NextSpellLevelExp;
                        // The old spell leaves the player inventory, but the list view still
                        // selects it until RefreshItems. GetUpgradeItem relies on that selection
                        // to find the upgrade type, so RefreshItems has to come later.
                        GlobalShare.LocalPlayer.RemoveItem(this.currentInventory.SelectedItem);
                        Spell upgradeItem = this.GetUpgradeItem(false);
                        Item item = Database.GetItem(upgradeItem.ID, true);
                        item.Experience += num;
                        GlobalShare.LocalPlayer.AddItem(item);
                        // If the replaced spell was in hand, matched by ID, it is unequipped and
                        // the upgraded item is put in hand in its place.
                        if (GlobalShare.LocalPlayer.ItemHand != null && GlobalShare.LocalPlayer.ItemHand.ID == this.currentInventory.SelectedItem.ID)
                        {
                            GlobalShare.LocalPlayer.UnequipItem(PlayerEQSpot.ItemHand);
                            GlobalShare.LocalPlayer.ItemHand = item;
                        }
                    }
                    SoundHelper.Play(SoundHelper.SoundEffectType.PickupItem, 0f);
                    // Rebuilds the rows and gem list so spent gems and the new spell show up. This
                    // also resets gemIndex's source list, which is why the picker was closed
                    // above.
                    this.RefreshItems();
                }
            }
            else
            {
                this.currentInventory.Update(elapsedTime, focused);
            }
        }

        public void Draw(SpriteBatch sb, float WorldOpacity)
        {
            this.DrawShop(sb, WorldOpacity);
        }

        /// <summary>
        /// The trading header and player gold draw on both screens; the rest depends on
        /// showGemScreen.
        /// </summary>
        private void DrawShop(SpriteBatch sb, float WorldOpacity)
        {
            PlayerMenuScreen.DrawShopTradingWith(sb, Database.GetString("npc_shop_upgradingwith"), this.npc);
            PlayerMenuScreen.DrawShopPlayerGold(sb);
            if (!this.showGemScreen)
            {
                // The header dividers and labels split the panel into the item, next and level
                // columns drawn by DrawItem.
                Vector2 position = new Vector2(56f, 35f);
                Point size = new Point(0x10F, 150);
                PlayerMenuScreen.DrawShop(sb, position, size);
                PlayerMenuScreen.DrawShopHeaderDivider(sb, position.Add(170f, 0f));
                PlayerMenuScreen.DrawShopHeaderDivider(sb, position.Add(218f, 0f));
                sb.DrawString(GlobalShare.Font_Regular, Database.GetString("label_item"), new Vector2(position.X + 8f, position.Y + 2f), ColorPalette.UILightBlueText, ColorPalette.TextShadowColor);
                sb.DrawString(GlobalShare.Font_Regular, Database.GetString("npc_shop_next"), new Vector2(position.X + 178f, position.Y + 2f), ColorPalette.UILightBlueText, ColorPalette.TextShadowColor);
                sb.DrawString(GlobalShare.Font_Regular, Database.GetString("stat_level"), new Vector2(position.X + 228f, position.Y + 2f), ColorPalette.UILightBlueText, ColorPalette.TextShadowColor);
                this.currentInventory.Draw(sb, WorldOpacity);
            }
            else
            {
                // Gem picker screen; it reads the list view's selected spell, which is non-null
                // because Action1Action opens the picker only when a spell is selected.
                Point p = new Point(150, 110);
                Point point4 = new Point(0x76, 60);
                Item selectedItem = this.currentInventory.SelectedItem;
                // The spell name is centred on screen, and its icon sits 0x13 pixels left of where
                // the name starts.
                int num = (int)GlobalShare.Font_Large.MeasureString(selectedItem.Name).X;
                MessageBox.DrawModel(sb, new Point(0x5c, 0x25), new Point(200, 0x16), false, 1f, true, true);
                sb.DrawString(GlobalShare.Font_Large, selectedItem.Name, new Vector2((float)((GlobalShare.NativeResolution.X / 2) - (num / 2)) + 1f, 41f), selectedItem.NameColor, ColorPalette.TextShadowColor);
                sb.Draw(selectedItem.Texture.Wrap.Texture, new Vector2((float)(((GlobalShare.NativeResolution.X / 2) - (num / 2)) - 0x13), 39f), new Rectangle?(selectedItem.SourceRectangle), Color.White);
                MessageBox.DrawModelLarge(sb, point4, p, false, 1f, true);
                string text = Database.GetString("npc_shop_selectgem");
                int x = (int)((GlobalShare.NativeResolution.X / 2) - (GlobalShare.Font_Large.MeasureString(text).X / 2f));
                sb.DrawString(GlobalShare.Font_Large_Bold, text, new Vector2((float)x, (float)(point4.Y + 10)), Color.White, ColorPalette.TextShadowColor);
                sb.Draw(Database.TextureAtlas["UI/ui_quickswap_unselected"].Wrap.Texture, point4.ToVector2().Add(65f, 32f), Database.TextureAtlas["UI/ui_quickswap_unselected"].SrcRect, Color.White);
                // abs(sin(4t)) stays within 0..1 and drives the arrow pulse. The arrows pulse red
                // only when more than one gem makes cycling possible, and stay grey otherwise.
                float num4 = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 4.0));
                Color color2 = new Color(70, 70, 70);
                if (this.gems.Count > 1)
                {
                    color2 = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, num4);
                }
                sb.Draw(Database.TextureAtlas["UI/ui_arrowleft"].Wrap.Texture, point4.ToVector2().Add(54f, 37f), Database.TextureAtlas["UI/ui_arrowleft"].SrcRect, color2);
                sb.Draw(Database.TextureAtlas["UI/ui_arrowright"].Wrap.Texture, point4.ToVector2().Add(90f, 37f), Database.TextureAtlas["UI/ui_arrowright"].SrcRect, color2);
                // Indexing is valid because the picker opens only when gems is non-empty, and
                // gemIndex wraps within its bounds.
                Item item2 = this.gems[this.gemIndex];
                Point point5 = new Point(0x42, 0x21);
                item2.DrawIcon(sb, point4.Add(point5).ToVector2(), Color.White, true, true);
                // A stack count appears only above 1. It is built in the shared StringBuilder and
                // right-aligned 0x11 pixels past the icon's left edge.
                if (item2.Count > 1)
                {
                    Utility.ClearStringbuilder();
                    Utility.Stringbuilder.Append('x');
                    Utility.Stringbuilder.AppendWithoutGarbage(item2.Count);
                    int num2 = (int)GlobalShare.Font_Small.MeasureString(Utility.Stringbuilder).X;
                    sb.DrawString(GlobalShare.Font_Small, Utility.Stringbuilder, new Vector2((float)(((point4.X + point5.X) + 0x11) - num2), (float)((point4.Y + point5.Y) + 8)), Color.White, Color.Black);
                }
                // Shows the gem's name with the experience it would add.
                string str2 = item2.Name + " (+" + item2.Value + ")";
                int num3 = (int)((GlobalShare.NativeResolution.X / 2) - (GlobalShare.Font_Large.MeasureString(str2).X / 2f));
                sb.DrawString(GlobalShare.Font_Large, str2, new Vector2((float)num3, (float)(point4.Y + 0x39)), Color.White, ColorPalette.TextShadowColor);
                // Preview bar: the red fill shows experience after the gem, capped at full, and
                // the white fill drawn over it shows current experience. Example: 60 of 120 with a
                // +30 gem on an 88 px track gives 44 px white and 66 px red.
                float num5 = (this.currentInventory.SelectedItem.UpgradeLevel == 2) ? 1f : (((float)this.currentInventory.SelectedItem.Experience) / ((float)this.currentInventory.SelectedItem.NextSpellLevelExp));
                Rectangle rectangle = new Rectangle(point4.X + 30, point4.Y + 80, 90, 6);
                int width = rectangle.Width - 2;
                int num7 = (int)(width * num5);
                sb.DrawRectangleFill(rectangle, new Color(30, 30, 30));
                sb.DrawRectangle(rectangle, ColorPalette.UIRed2, false);
                float num8 = ((float)(item2.Value + this.currentInventory.SelectedItem.Experience)) / ((float)this.currentInventory.SelectedItem.NextSpellLevelExp);
                if (num8 > 1f)
                {
                    num8 = 1f;
                }
                int num9 = (int)(width * num8);
                sb.DrawRectangleFill(new Rectangle(rectangle.X + 1, rectangle.Y + 1, num9, 4), ColorPalette.UIRed2);
                sb.DrawRectangleFill(new Rectangle(rectangle.X + 1, rectangle.Y + 1, num7, 4), Color.White);
                // The number label is capped at the threshold, so 100 + 50 against 120 reads
                // "120/120".
                int num10 = this.currentInventory.SelectedItem.Experience + item2.Value;
                if (num10 > this.currentInventory.SelectedItem.NextSpellLevelExp)
                {
                    num10 = this.currentInventory.SelectedItem.NextSpellLevelExp;
                }
                string str3 = num10.ToString() + "/" + this.currentInventory.SelectedItem.NextSpellLevelExp.ToString();
                int num11 = (int)((GlobalShare.NativeResolution.X / 2) - (GlobalShare.Font_Large.MeasureString(str3).X / 2f));
                sb.DrawString(GlobalShare.Font_Large, str3, new Vector2((float)num11, (float)((point4.Y + 0x4f) + 10)), Color.White, ColorPalette.TextShadowColor);
                // Draws the button prompts whose labels Update set.
                GlobalShare.Menus.ButtonDisplay.Draw(sb, 1f);
            }
        }
    }
}
