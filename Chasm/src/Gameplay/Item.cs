/*
 * Holds the shared data record for every item kind, plus the rules derived from it: stat getters,
 * equip-slot mapping, display text, use effects, stack splitting, save/load and cloning.
 * Subclasses hook in by overriding the virtual stat getters, Update, Save/LoadCustom and Clone().
 * Each subclass Clone passes a new instance of its own type to Clone(Item), which copies the
 * common fields. Save writes ID, Count, UnlockTier and Experience, and Load reads them back in
 * that order before handing the rest of the stream to the created item's LoadCustom. Empty is one
 * shared placeholder used for vacant slots and for saved "null" entries.
 */
using welsalor.common;
using welsalor.common.Graphics;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.IO;

namespace Chasm.Gameplay
{
    [Serializable]
    public class Item
    {
        #region Constructor

        public Item()
        {
            
        }

        #endregion Constructor

        #region Constants

        /// <summary>
        /// These must match the IDs that FamiliarItem.GetFamiliar accepts.
        /// </summary>
        public bool IsFamiliar
        {
            get
            {
                return ID == "head_birdhat" ||
                    ID == "head_birdhat_blue" ||
                    ID == "head_swordhat";
            }
        }

        /// <summary>
        /// Only upgrade levels 0 and 1 have a target; every other level, including negatives,
        /// yields 0.
        /// </summary>
        public int NextSpellLevelExp
        {
            get
            {
                if (UpgradeLevel == 0)
                    return 500;
                else if (UpgradeLevel == 1)
                    return 1000;

                return 0;
            }
        }

        /// <summary>
        /// Each Calc getter returns the raw field here, and subclasses override them to add
        /// bonuses, as TravelersCape does for CalcDef.
        /// </summary>
        public virtual int CalcSTR
        {
            get
            {
                return Mod_STR;
            }
        }
        public virtual int CalcDef
        {
            get
            {
                return DEF;
            }
        }
        public virtual int CalcINT
        {
            get
            {
                return Mod_INT;
            }
        }
        public virtual int CalcLCK
        {
            get
            {
                return Mod_LCK;
            }
        }
        public virtual int CalcCON
        {
            get
            {
                return Mod_CON;
            }
        }

        public virtual int CalcHP
        {
            get
            {
                return Mod_HP;
            }
        }
        public virtual int CalcMP
        {
            get
            {
                return Mod_MP;
            }
        }

        public virtual int TotalAtk
        {
            get { return MAT; }
        }

        /// <summary>
        /// The whole MAT counts only when the requested type equals DmgType, so an item with MAT 12
        /// gives 12 for its own type and 0 for any other.
        /// </summary>
        public int GetDamageByType(DamageType type)
        {
            int damage = 0;
            if (DmgType == type) damage += MAT;
            return damage;
        }

        public DamageType GetDamageType()
        {
            return DmgType;
        }

        /// <summary>
        /// Worked example: Value 99 gives 19.8, truncated to 19. Count is not factored in.
        /// </summary>
        public int SellValue
        {
            get
            {
                return (int)(Value * 0.20f);
            }
        }

        #endregion Constants

        #region Members

        public int CollisionHeight;
        public int CollisionWidth;
        public bool CuresCurses;
        public bool CuresPoison;
        public string Description;

        public DamageType DmgType;
        public string ID;
        public Point IconOffset;
        public bool IsEmptyPlaceholder;
        public bool IsUndroppable;
        public bool IsMagical;
        public int MAT;
        public int DEF;
        public int ShortcircuitMove;
        public int ShortcircuitAttack;
        public int MP_Cost;

        //modifiers
        public int Mod_CON;
        public int Mod_HP;
        public int Mod_INT;
        public int Mod_LCK;
        public int Mod_MP;
        public int Mod_STR;
        public int HP_Restore;

        public string Name;
        public ItemRarity Rarity;
        public StatusEffectType StatusEffectType;
        public int TC;
        /// <summary>
        /// The texture is resolved at runtime from TextureName by Intialize or Empty, so it is left
        /// out of JSON.
        /// </summary>
        [JsonIgnore]
        public AtlasTexture Texture;
        public string TextureName;
        public ItemType Type;
        public int Value;
        public float Weight;
        public int UpgradeLevel;
        public int Experience;
        public UnlockTier UnlockTier;

        #endregion Members

        #region Instance Methods

        /// <summary>
        /// IconOffset counts 16-pixel cells from the atlas entry's origin, so offset (12, 0)
        /// selects the cell 192 pixels to the right.
        /// </summary>
        public Rectangle SourceRectangle
        {
            get
            {
                return new Rectangle(Texture.SrcRect.X + IconOffset.X * 16, Texture.SrcRect.Y + IconOffset.Y * 16, 16, 16);
            }
        }

        /// <summary>
        /// A stack of 3 shows as "Name (3)", while a single item shows just the name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (Count > 1)
                {
                    return Name + " (" + Count + ")";
                }
                return Name;
            }
        }

        public Color NameColor
        {
            get
            {
                switch (Rarity)
                {
                    case ItemRarity.Unique:
                        return new Color(25, 130, 210);
                    case ItemRarity.Legendary:
                        return Color.Goldenrod;
                    default:
                        return Color.White;
                }
            }
        }

        /// <summary>
        /// Worked example: 3 items of weight 0.5 give 1.5.
        /// </summary>
        public float TotalWeight
        {
            get
            {
                return Count * Weight;
            }
        }

        public bool IsConsumable
        {
            get
            {
                return Type == ItemType.Food || Type == ItemType.Potion || Type == ItemType.Scroll;
            }
        }

        /// <summary>
        /// Shield is not in this list even though Spot sends it to the weapon hand.
        /// </summary>
        public static bool IsMeleeWeapon(Item type)
        {
            return IsMeleeWeapon(type.Type);
        }

        public static bool IsMeleeWeapon(ItemType type)
        {
            return type == ItemType.Sword || type == ItemType.Knife ||
                             type == ItemType.TwoHanded || type == ItemType.Fist ||
                             type == ItemType.Whip || type == ItemType.Pole || type == ItemType.Rod ||
                             type == ItemType.Shovel;
        }

        /// <summary>
        /// Types not listed, including None as used by Empty, fall through to Unknown.
        /// </summary>
        public ItemSpot Spot
        {
            get
            {
                switch (Type)
                {
                    case ItemType.Sword:
                    case ItemType.Whip:
                    case ItemType.TwoHanded:
                    case ItemType.Pole:
                    case ItemType.Rod:
                    case ItemType.Knife:
                    case ItemType.Shield:
                    case ItemType.Fist:
                    case ItemType.Shovel:
                        return ItemSpot.WeaponHand;
                    case ItemType.Spell:
                        return ItemSpot.ItemHand;
                    case ItemType.Head:
                        return ItemSpot.Head;
                    case ItemType.Armor:
                        return ItemSpot.Body;
                    case ItemType.Accessory:
                        return ItemSpot.Accessory;
                    case ItemType.Potion:
                    case ItemType.Gem:
                    case ItemType.Food:
                    case ItemType.Key:
                    case ItemType.Scroll:
                    case ItemType.Note:
                    case ItemType.Ingredient:
                    case ItemType.Material:
                    case ItemType.Recipe:
                    case ItemType.Treasure:
                    case ItemType.Token:
                    case ItemType.Seal:
                        return ItemSpot.Inventory;
                    case ItemType.Moneybag:
                        return ItemSpot.Gold;
                    default:
                        return ItemSpot.Unknown;
                }
            }
        }

        /// <summary>
        /// Accessories always map to the first accessory slot. Inventory, Gold and Unknown spots
        /// all fall back to ItemHand.
        /// </summary>
        public PlayerEQSpot PlayerSpot
        {
            get
            {
                ItemSpot itemSpot = this.Spot;
                switch (itemSpot)
                {
                    case ItemSpot.WeaponHand:
                        return PlayerEQSpot.WeaponHand;
                    case ItemSpot.ItemHand:
                        return PlayerEQSpot.ItemHand;
                    case ItemSpot.Head:
                        return PlayerEQSpot.Head;
                    case ItemSpot.Body:
                        return PlayerEQSpot.Body;
                    case ItemSpot.Accessory:
                        return PlayerEQSpot.Acc1;
                    default:
                        return PlayerEQSpot.ItemHand;
                }
            }
        }

        #endregion Instance Methods

        #region Custom Methods

        /// <summary>
        /// Lazily created once and shared by every caller of Empty, so changing its fields affects
        /// every empty slot.
        /// </summary>
        private static Item blankItem;

        public static Item Empty
        {
            get
            {
                if (blankItem == null)
                {
                    // Built as a Fist so an empty weapon hand still behaves like a bare-hand
                    // weapon.
                    // Its strike and cooldown are the player's own fist clips, which
                    // Fist.SetAnimation needs.
                    blankItem = new Weapons.Fist { AnimationStrike = "player_fist_strike", AnimationCooldown = "player_fist_cooldown" };

                    // After construction the placeholder is stripped back to type None and damage
                    // type None, so Spot gives Unknown and GetDamageByType returns 0 for any real
                    // damage type.
                    blankItem.Type = ItemType.None;
                    blankItem.DmgType = DamageType.None;
                    blankItem.Name = "----";
                    blankItem.ID = "empty";
                    blankItem.ShortcircuitAttack = 2;
                    blankItem.ShortcircuitMove = 1;
                    blankItem.TextureName = "Items/ui_icons";
                    blankItem.IconOffset = new Point(12, 0);
                    blankItem.Description = string.Empty;
                    blankItem.IsEmptyPlaceholder = true;
                    // Resolving the texture here means Empty can only be read once
                    // Database.TextureAtlas holds this entry.
                    blankItem.Texture = Database.TextureAtlas[blankItem.TextureName];
                }
                return blankItem;
            }
        }

        #endregion

        #region Loading/Saving/Clone

        /// <summary>
        /// A null, empty or "empty" ID is written as the single string "null" with no further
        /// fields, which Load maps back to Empty.
        /// </summary>
        public virtual void Save(BinaryWriter writer)
        {
            if (ID == null || ID == "empty" || ID == "")
            {
                writer.Write("null");
                return;
            }
            writer.Write(ID);
            writer.Write(Count);
            writer.Write((int)UnlockTier); // Write the Unlock Status, from the Unlock Tier Enum
            writer.Write(Experience);
        }

        /// <summary>
        /// The concrete type comes from Database.GetItem, so the LoadCustom that runs is that
        /// type's override and it reads whatever its Save appended. When saveVersion is below 1.76
        /// no Experience value is read, and the item keeps the value GetItem gave it.
        /// </summary>
        public static Item Load(BinaryReader reader, float saveVersion)
        {
            string id = reader.ReadString();
            if (id == "null")
                return Empty;

            Item item = Database.GetItem(id, true);
            item.Count = reader.ReadInt32();
            item.UnlockTier = (UnlockTier)reader.ReadInt32();
            
            if(saveVersion >= 1.76f)
                item.Experience = reader.ReadInt32();

            //load custom data
            item.LoadCustom(reader);

            return item;
        }

        public virtual void LoadCustom(BinaryReader reader)
        {
        }

        /// <summary>
        /// Needed before drawing any item whose Texture was not copied or assigned, since Texture
        /// is not serialized.
        /// </summary>
        public void Intialize()
        {
            Texture = Database.TextureAtlas[TextureName];
        }

        #endregion Loading/Saving/Clone

        #region Item Uses

        /// <summary>
        /// Only Food and Scroll types react, and other types do nothing here. With the crystal
        /// brooch, food heals an extra 30%, truncated: HP_Restore 25 adds 7 for 32.
        /// </summary>
        public virtual void Use(bool leftHand)
        {
            switch (Type)
            {
                case ItemType.Food:
                    bool hasBrooch = GlobalShare.LocalPlayer.HasACC("accessory_crystalbrooch");
                    int healACT = this.HP_Restore;

                    if (hasBrooch)
                        healACT += (int)(healACT * 0.3f);

                    GlobalShare.LocalPlayer.AddHP(healACT , false);
                    SoundHelper.Play(SoundNames.EAT);
                    break;
                case ItemType.Scroll:
                    UseScroll();
                    break;
            }
        }

        /// <summary>
        /// The scroll sound plays before the ID is checked, so it also plays for IDs with no case
        /// below.
        /// </summary>
        private void UseScroll()
        {
            SoundHelper.Play(SoundNames.SPELLSCROLL_USE, 0.5f);
            switch (ID)
            {
                case "scroll_summon":
                    // The archer appears 20 units on the side opposite the way the player faces,
                    // and 15 units lower in Y.
                    AllieRunner<AlliedArcher> summonedMinion = new AllieRunner<AlliedArcher>(new AlliedArcher(typeof(UndeadArcher)));

                    Vector2 pos = new Vector2();
                    if (GlobalShare.LocalPlayer.Facing == Direction.Left)
                        pos = GlobalShare.LocalPlayer.Position.Add(20, -15);
                    else
                        pos = GlobalShare.LocalPlayer.Position.Add(-20, -15);

                    summonedMinion.Spawn(pos);
                    break;
                case "scroll_reveal":
                    GlobalShare.World.OverWorldManager.RevealDungeon();
                    // Queued through the world rather than played at once.
                    GlobalShare.World.AddWorldActionToQue(() =>
                        {
                            SoundHelper.Play(SoundNames.UNLOCK_SECRET);
                        });                  

                    break;
                case "scroll_town":
                    // Warping is queued through the world instead of switching state immediately
                    // inside the item use.
                    GlobalShare.World.AddWorldActionToQue(() =>
                    {
                        GlobalShare.LocalPlayer.ChangeState(MovementState.Warping);
                    });              
                    break;
                case "scroll_learn":
                    // Each handled roll raises one base stat by 1 and posts a localized status
                    // message. The level-up sound plays after the switch in every case.
                    int randStat = Utility.RandomBetween(0, 4);
                    switch (randStat)
                    {
                        case 0:
                            GlobalShare.LocalPlayer.Stats.STR += 1;
                            GlobalShare.World.MessageDisplay.AddStatusMessage(Database.GetString("stat_str") + " +1");
                            break;
                        case 1:
                            GlobalShare.LocalPlayer.Stats.INT += 1;
                            GlobalShare.World.MessageDisplay.AddStatusMessage(Database.GetString("stat_int") + " +1");
                            break;
                        case 2:
                            GlobalShare.LocalPlayer.Stats.CON += 1;
                            GlobalShare.World.MessageDisplay.AddStatusMessage(Database.GetString("stat_con") + " +1");
                            break;
                        case 3:
                            GlobalShare.LocalPlayer.Stats.LCK += 1;
                            GlobalShare.World.MessageDisplay.AddStatusMessage(Database.GetString("stat_lck") + " +1");
                            break;
                    }
                    SoundHelper.Play(SoundNames.LEVELUP, 0.5f);
                    break;
            }
        }

        #endregion Item Uses

        #region Graphics

        /// <summary>
        /// A split needs more than one item and must leave at least one behind. For example, Count
        /// 5 with Split(3) leaves 2 here and returns a clone of 3, while Split(5) returns null and
        /// leaves Count unchanged. Clone(Item) does not copy Count, so it is set explicitly.
        /// </summary>
        internal Item Split(int count)
        {
            if (Count > 1)
            {
                if (Count - count >= 1)
                {
                    this.Count -= count;
                    Item clone = this.Clone();
                    clone.Count = count;
                    return clone;
                }
            }
            return null;
        }

        /// <summary>
        /// New items start as a single unit, and Count is also what Save writes and Load restores.
        /// </summary>
        public int Count = 1;
        public virtual void Update(float elapsed)
        {
        }

        public virtual bool IsDrawable
        {
            get { return false; }
        }

        public virtual void DrawItem(SpriteBatch sb)
        {

        }

        public virtual void DrawUI(SpriteBatch sb, float opacity)
        {

        }

        public void DrawIcon(SpriteBatch sb, Vector2 pos, Color color, bool slot2 = true, bool showSlot = true)
        {
            int srcyoffset = 1;
            srcyoffset = 0;
            sb.Draw(Texture.Wrap.Texture, new Vector2(pos.X + srcyoffset, pos.Y), SourceRectangle, color);
        }
        private static bool TexturesIntialized = false;
        public static void IntializeTextures()
        {
            if (!TexturesIntialized)
            {
                TexturesIntialized = true;
            }
        }

        #endregion

        #region Cloning Methods

        /// <summary>
        /// The base version makes a plain Item, so each subclass overrides it to pass its own type
        /// and keep its behavior in the copy.
        /// </summary>
        internal virtual Item Clone()
        {
            return Clone(new Item());
        }

        /// <summary>
        /// The Texture reference is shared, not duplicated. Count, Rarity, IsEmptyPlaceholder and
        /// the two Shortcircuit fields are not copied, so the target keeps its own values for them.
        /// </summary>
        protected virtual Item Clone(Item newItem)
        {
            newItem.Type = this.Type;
            newItem.ID = this.ID;
            newItem.Name = this.Name;
            newItem.Description = this.Description;
            newItem.DmgType = this.DmgType;
            newItem.Texture = this.Texture;
            newItem.IconOffset = this.IconOffset;
            newItem.CollisionWidth = this.CollisionWidth;
            newItem.CollisionHeight = this.CollisionHeight;
            newItem.Value = this.Value;
            newItem.Weight = this.Weight;
            newItem.IsUndroppable = this.IsUndroppable;
            newItem.IsMagical = this.IsMagical;
            newItem.MAT = this.MAT;
            newItem.DEF = this.DEF;
            newItem.Mod_STR = this.Mod_STR;
            newItem.Mod_INT = this.Mod_INT;
            newItem.Mod_CON = this.Mod_CON;
            newItem.Mod_LCK = this.Mod_LCK;
            newItem.Mod_HP = this.Mod_HP;
            newItem.Mod_MP = this.Mod_MP;
            newItem.HP_Restore = this.HP_Restore;
            newItem.MP_Cost = this.MP_Cost;
            newItem.StatusEffectType = this.StatusEffectType;
            newItem.CuresPoison = this.CuresPoison;
            newItem.CuresCurses = this.CuresCurses;
            newItem.TextureName = this.TextureName;
            newItem.TC = this.TC;
            newItem.UnlockTier = this.UnlockTier;
            newItem.UpgradeLevel = this.UpgradeLevel;
            newItem.Experience = this.Experience;

            return newItem;
        }

        #endregion Cloning Methods
    }
}
