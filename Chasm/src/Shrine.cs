using System;
using System.IO;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using Chasm.Gameplay.OverWorld;

namespace Chasm
{
    [Category("Interactive")]
    public class Shrine : GenericPropParentRef, ISaveGame
    {
        #region Declarations
        [JsonIgnore]
        private string _backingTextureKey; //Behind it
        private bool _charged;
        private Gameplay.Item _itemDrop;
        private float _lastTimeUsed;
        private float _rechargeTime;
        private string _saveKey;
        #endregion

        /// <summary>
        /// Sorting index.
        /// </summary>
        public override int SortIndex
        {
            get
            {
                return 90;
            }
        }

        #region Properties
        public override string AtlasKey
        {
            get
            {
                switch (this.Type)
                {
                    case ShrineType.Gem:
                        return "Prop/prop_shrine_gem";
                    case ShrineType.Healing:
                    case ShrineType.Mana:
                        return "Prop/prop_shrine_hpmp_empty";
                    case ShrineType.Spell:
                        return "Prop/prop_spellshrine";
                    default:
                        return "Prop/prop_shrine_buffs";
                }
            }
        }

        public override bool CanActivate
        {
            get
            {
                return _charged;
            }
        }

        public override Rectangle GetBorder
        {
            get
            {
                if (this.Type == ShrineType.Spell)
                {
                    return base.GetBorder;
                }

                return new Rectangle(0, -8, 16, 32);
            }
        }

        public override bool IsCollidable
        {
            get
            {
                return false;
            }
        }

        public override bool IsUsable
        {
            get
            {
                return true;
            }
        }

        public override bool AlwaysClone
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Determines if the shrine can be used again after a period of time
        /// </summary>
        public bool CanRecharge
        {
            get
            {
                switch (this.Type)
                {
                    case ShrineType.Gem:
                    case ShrineType.FortuneBuff:
                    case ShrineType.ExperienceBuff:
                        return false;

                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Disables the asset of the nook behind a shrine
        /// </summary>
        [AllowEdit]
        public bool DisableBacking { get; set; }

        /// <summary>
        /// Item dropped when/if a gem shrine is acitvated
        /// </summary>
        [AllowEdit(ParameterType.Item)]
        public string DroppedItem { get; set; }

        [AllowEdit]
        public ShrineType Type { get; set; }
        #endregion

        #region code
        public Shrine()
        {
            //Do nothing
        }

        public bool IsSavable
        {
            get
            {
                return true;
            }
        }

        public Shrine(ShrineType type, int x, int y, int id)
        {
            this.Type = type;
            this.Id = id;

            this.Initialize();

            this.Position = new Vector2(x - 26, y - 24);
        }

        public override void Initialize()
        {
            _saveKey = string.Format("shrine_{0}", this.Id);

            if (GlobalShare.WorldSaveState.GetBoolVarible(_saveKey))
            {
                _charged = false;
            }
            else
            {
                _charged = true;
            }

            //Collision box works longways
            this.CollisionBox = new Rectangle(4, 8, 8, 16);

            if (_charged && !string.IsNullOrEmpty(DroppedItem))
                _itemDrop = Gameplay.Database.GetItem(DroppedItem);

            base.Initialize();
        }

        public override void Activated()
        {
            _rechargeTime = 0f; //Can't use again, reset timer
            bool doStatEffect = false;

            switch (Type)
            {
                case ShrineType.Gem:
                    GlobalShare.LocalPlayer.AddItem(_itemDrop);
                    break;
                case ShrineType.Spell:
                    GlobalShare.LocalPlayer.ItemHand = _itemDrop;
                    doStatEffect = true;
                    _rechargeTime = 30f; //30s recharge for spells
                    spellIconPos = Position;
                    doSpellGain = true;
                    break;
                case ShrineType.FortuneBuff:
                    GlobalShare.LocalPlayer.StatusEffects.Add(Gameplay.StatusEffectType.Fortune, 120);
                    GlobalShare.World.MessageDisplay.AddStatusMessageKey("prop_shrine_fortune");
                    doStatEffect = true; 
                    break;
                case ShrineType.ExperienceBuff:
                    GlobalShare.LocalPlayer.StatusEffects.Add(Gameplay.StatusEffectType.Experience, 120);
                    GlobalShare.World.MessageDisplay.AddStatusMessageKey("prop_shrine_xp");
                    doStatEffect = true;
                    break;
                case ShrineType.Protection:
                    GlobalShare.LocalPlayer.StatusEffects.Add(Gameplay.StatusEffectType.Protection, 180);
                    GlobalShare.World.MessageDisplay.AddStatusMessageKey("prop_shrine_protection");
                    _rechargeTime = 300f; //5 min cool down per use
                    doStatEffect = true;
                    break;
                case ShrineType.Healing:
                    GlobalShare.LocalPlayer.AddHP(GlobalShare.LocalPlayer.HPMax, true, false);
                    _rechargeTime = 120f; //2 minute cool down per use
                    SoundHelper.Play(SoundNames.DRINK, 0.8f, 1);
                    break;
                case ShrineType.Mana:
                    GlobalShare.LocalPlayer.AddMP(GlobalShare.LocalPlayer.MPMax, true);
                    _rechargeTime = 120f; //2 minute cool down per use
                    SoundHelper.Play(SoundNames.DRINK, 0.8f, 1);
                    break;
            }

            if (doStatEffect)
            {
                GlobalShare.World.AnimatedEffectManager.Add(Graphics.AnimatedEffectType.Shrine_buff, GlobalShare.LocalPlayer.Position);
                SoundHelper.Play(SoundNames.SHRINE, 0.25f, 0.5f);
            }

            _charged = false;

            if (!CanRecharge)
            {
                GlobalShare.WorldSaveState.SetVarible(_saveKey, true);
            }

            _lastTimeUsed = GlobalShare.PlayTime;

        }

        public override void Load(BinaryReader reader)
        {
            this.Type = (ShrineType)Enum.Parse(typeof(ShrineType), reader.ReadString());

            string dropped = reader.ReadString();
            if (dropped != "null")
            {
                this.DroppedItem = dropped;
            }

            this.DisableBacking = reader.ReadBoolean();

            base.Load(reader);
        }

        public override void Loaded()
        {
            doSpellGain = false;

            switch (GlobalShare.World.CurrentRoom.Area)
            {
                case "Mines":
                   _backingTextureKey = "Prop/prop_nook_mines";
                    break;

                case "Catacombs":
                    _backingTextureKey = "Prop/prop_nook_cata";
                    break;

                case "Keep":
                    _backingTextureKey = "Prop/prop_nook_keep";
                    break;

                case "Gardens":
                    _backingTextureKey = "Prop/prop_nook_gardens";
                    break;

                case "Temple":
                    _backingTextureKey = "Prop/prop_nook_temple";
                    break;

                case "Magma":
                    _backingTextureKey = "Prop/prop_nook_magma";
                    break;
            }

            if (this.Type == ShrineType.Healing)
            {
                animation = Gameplay.Database.GetAnimationPooled("prop_shrine_hp_flash");
            }
            else if (this.Type == ShrineType.Mana)
            {
                animation = Gameplay.Database.GetAnimationPooled("prop_shrine_mp_flash");
            }

            if (animation != null)
                animation.Play();


            base.Loaded();
        }

        public override void Save(BinaryWriter writer)
        {
            writer.Write(this.Type.ToString());

            if (this.DroppedItem == null)
                writer.Write("null");
            else
                writer.Write(this.DroppedItem);

            writer.Write(this.DisableBacking);

            base.Save(writer);
        }

        public void SaveGame(BinaryWriter writer)
        {
            if (_itemDrop != null)
            {
                DroppedItem = _itemDrop.ID;
            }
            else
            {
                DroppedItem = string.Empty;
            }

            this.Save(writer);
        }

        public void LoadGame(BinaryReader reader)
        {
            this.Load(reader);
        }

        Vector2 spellIconPos;
        bool doSpellGain;

        Graphics.Animation2D animation;

        public override void Update(float elapsedTime)
        {
            if (animation != null && animation.IsPlaying)
            {
                animation.Update(elapsedTime);
            }

            //Recharge
            if (!_charged && (CanRecharge) && (GlobalShare.PlayTime - _lastTimeUsed >= _rechargeTime))
            {
                _charged = true;
            }

            if (doSpellGain)
            {
                Vector2 spotDest = GlobalShare.Camera.ScreenToWorld(new Vector2(338, 20));
                float spotSpeed = 10f;

                Vector2 difference = spotDest - spellIconPos;

                if (difference != Vector2.Zero)
                {
                    difference.Normalize();
                }

                spellIconPos = spellIconPos + (difference * spotSpeed);

                if (Vector2.Distance(spellIconPos, spotDest) < 6)
                {
                    doSpellGain = false;
                }
            }

            base.Update(elapsedTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!IsAlive)
                return;


            if (!this.DisableBacking && !string.IsNullOrEmpty(_backingTextureKey))
            {
                Vector2 backPos = new Vector2(this.Position.X - 31, this.Position.Y - 22);
                spriteBatch.Draw(Gameplay.Database.TextureAtlas[_backingTextureKey].Wrap.Texture, backPos, Gameplay.Database.TextureAtlas[_backingTextureKey].SrcRect, Color.White);
            }

            switch (this.Type)
            {
                case ShrineType.Gem:
                    spriteBatch.Draw(this.AtlasTexture.Texture, new Vector2(this.Position.X - 1, this.Position.Y - 8), this.SourceRect, Color.White);

                    if (_charged && _itemDrop != null)
                    {
                        _itemDrop.DrawIcon(spriteBatch, new Vector2(this.Position.X - 1, this.Position.Y - 9), Color.White, true, true);
                    }

                    break;

                case ShrineType.Spell:
                    
                    spriteBatch.Draw(this.AtlasTexture.Texture, new Vector2(this.Position.X - 3, this.Position.Y - 4), this.SourceRect, Color.White);

                    if (_charged)
                    {
                        spriteBatch.Draw(Gameplay.Database.TextureAtlas["Prop/prop_spellshrine_charge"].Wrap.Texture, new Vector2(this.Position.X + 3, this.Position.Y + 2), Gameplay.Database.TextureAtlas["Prop/prop_spellshrine_charge"].SrcRect, Color.White);
                    }

                    Vector2 textPos = new Vector2(Position.X+3, Position.Y+12);
                    Rectangle srcRect = Gameplay.Database.TextureAtlas["Prop/prop_spellshrine_icons"].SrcRect;
                    srcRect.Width = 9;

                    switch (DroppedItem)
                    {
                        case "spell_Axes":
                            {
                                srcRect.X += 9;
                                break;
                            }

                        case "spell_Molotov":
                            {
                                srcRect.X += 9 * 2;
                                break;
                            }

                        case "spell_ProjectileShield":
                            {
                                srcRect.X += 9 * 3;
                                break;
                            }

                        case "spell_Boomerang":
                            {
                                srcRect.X += 9 * 4;
                                break;
                            }

                        case "spell_Shuriken":
                            {
                                srcRect.X += 9 * 5;
                                break;
                            }

                        case "spell_Timeslow":
                            {
                                srcRect.X += 9 * 7;
                                break;
                            }

                        case "spell_FlameColumn":
                            {
                                srcRect.X += 9 * 8;
                                break;
                            }
                    }

                    spriteBatch.Draw(Gameplay.Database.TextureAtlas["Prop/prop_spellshrine_icons"].Wrap.Texture, 
                                                            textPos, 
                                                            srcRect, 
                                                            Color.White);
                    
                    if (doSpellGain)
                    {
                        _itemDrop.DrawIcon(spriteBatch, spellIconPos, Color.White, true, true);
                    }

                    break;

                case ShrineType.Healing:
                case ShrineType.Mana:
                    spriteBatch.Draw(this.AtlasTexture.Texture, new Vector2(this.Position.X - 2, this.Position.Y), this.SourceRect, Color.White);

                    if (_charged)
                    {
                        animation.Draw(spriteBatch, Position.Add(0, 1));
                    }
                    break;

                default:
                    spriteBatch.Draw(this.AtlasTexture.Texture, new Vector2(this.Position.X, this.Position.Y - 2), new Rectangle(this.SourceRect.X + 16, this.SourceRect.Y, 16, 24), Color.White);

                    if (_charged)
                    {
                        float fill = 0.5f + (((float)(Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 2))) / 2)) * .5f;
                        spriteBatch.Draw(this.AtlasTexture.Texture, new Vector2(this.Position.X, this.Position.Y - 2), new Rectangle(this.SourceRect.X, this.SourceRect.Y, 16, 24), Color.White * fill);
                    }
                    break;
            }

#if WINDOWS
            if (GlobalShare.Debug)
            {
                spriteBatch.Draw(GlobalShare.WhitePixel, this.Bounds, Color.Fuchsia);
            }
#endif
        }
        #endregion

        internal void PickSpell(int dungeonId, ref string lastSpell)
        {
            int state;

            if (dungeonId == 102390)
            {
                DroppedItem = "spell_Blades";
            }
            else
            {
                do
                {
                    state = Utility.RandomBetweenSeq(0, 8);

                    switch (state)
                    {
                        case 0:
                            DroppedItem = "spell_Blades";
                            break;

                        case 1:
                            DroppedItem = "spell_Axes";
                            break;

                        case 2:
                            DroppedItem = "spell_Molotov";
                            break;

                        case 3:
                            DroppedItem = "spell_ProjectileShield";
                            break;

                        case 4:
                            DroppedItem = "spell_Boomerang";
                            break;

                        case 5:
                            DroppedItem = "spell_Shuriken";
                            break;

                        case 6:
                            DroppedItem = "spell_Timeslow";
                            break;

                        case 7:
                            DroppedItem = "spell_FlameColumn";
                            break;
                    }

                } //No spell shrines next to eachother
                while (DroppedItem == lastSpell);
            }

            _itemDrop = Gameplay.Database.GetItem(DroppedItem);
            lastSpell = DroppedItem;
        }
    }
}
