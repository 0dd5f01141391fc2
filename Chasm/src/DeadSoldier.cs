using System;
using Chasm.Gameplay;
using Chasm.Gameplay.Props;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using welsalor.common;
using welsalor.common.Scripting.Attributes;

namespace Chasm
{
    /// <summary>
    /// Lootable remains that hand out an item once. The looted flag is stored in the world save
    /// under a key built from the prop Id.
    /// </summary>
    public class DeadSoldier : GenericProp
    {
        #region Enums

        public enum DeadSoldierDropType
        {
            Item,
            HealthRune,
            MagicRune
        }

        #endregion

        #region Constants

        /// <summary>
        /// Seconds between aura flashes while the remains are still unlooted.
        /// </summary>
        private const float LootFlashTotal = 1.5f;

        #endregion

        #region Fields

        public bool Looted;
        private Animation2D _auraAnimation;
        private Animation2D _dissolveAnimation;
        private Item _itemDrop;
        private float _nextLootFlash;
        private string _saveKey;

        #endregion

        #region Properties

        public override string AtlasKey
        {
            get { return "Prop/prop_skeleton"; }
        }

        public override bool CanActivate
        {
            get { return !Looted; }
        }

        /// <summary>
        /// Gets or sets the dropped item.
        /// </summary>
        /// <value>
        /// The dropped item value.
        /// </value>
                [AllowEdit(ParameterType.Item)]
        public string DroppedItem
        {
            get;
            set;
        }

        /// <summary>
        /// Gets flag indicating if prop is alive (has life).
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is alive; otherwise, <c>false</c>.
        /// </value>
        public override bool IsAlive
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a flag indicating if prop is processed in collision detection.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is collidable; otherwise, <c>false</c>.
        /// </value>
        public override bool IsCollidable
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a flag indicating if prop can be activated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can activate; otherwise, <c>false</c>.
        /// </value>
        public override bool IsUsable
        {
            get { return true; }
        }

                [AllowEdit]
        public DeadSoldierDropType DropType
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            CollisionBox = new Rectangle(8, 0, 14, 12);
            Bounds = new Rectangle((int) (CollisionBox.X + Position.X), (int) (CollisionBox.Y + Position.Y), CollisionBox.Width, CollisionBox.Height);

            // The key depends on Id, so two props with the same Id share one looted flag.
            _saveKey = String.Format("adventurer_{0}", Id);

            // Already looted: return early, so _itemDrop stays null and no item can be given
            // again.
            if (GlobalShare.WorldSaveState.GetBoolVarible(this._saveKey))
            {
                Looted = true;
                return;
            }
            Looted = false;

            if (!String.IsNullOrEmpty(DroppedItem))
                this._itemDrop = Database.GetItem(DroppedItem);
        }

        /// <summary>
        /// Called when prop is activated by player.
        /// </summary>
        public override void Activated()
        {
            // The dissolve animation must be loaded in Loaded before this runs. Input is blocked
            // here, and nothing in this class clears it.
            _dissolveAnimation.Play();
            GlobalShare.IgnoreInput = true;
            // Saved before the item is given, so the remains count as looted even if no item is
            // added.
            GlobalShare.WorldSaveState.SetVarible(_saveKey, 1);
            Looted = true;
            // Only the Item drop type gives an item. The rune types give nothing from this method.
            if (DropType == DeadSoldierDropType.Item && _itemDrop != null)
            {
                GlobalShare.LocalPlayer.AddItem(_itemDrop, true);
            }

            base.Activated();
        }

        /// <summary>
        /// Load object.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void Load(System.IO.BinaryReader reader)
        {
            // Read order: item name, drop type name, then base data. This must mirror Save.
            DroppedItem = reader.ReadString();
            DropType = (DeadSoldierDropType)Enum.Parse(typeof(DeadSoldierDropType), reader.ReadString());
            base.Load(reader);
        }

        /// <summary>
        /// Called when loaded into scene.
        /// </summary>
        public override void Loaded()
        {
            base.Loaded();
           
            _dissolveAnimation = Database.GetAnimationPooled("prop_skeleton_dissolve", false);
            // Looted remains jump to the last dissolve frame, so they load as already dissolved
            // without replaying it.
            if (this.Looted)
                _dissolveAnimation.SetFrame(this._dissolveAnimation.Info.TotalFrames - 1);

            _auraAnimation = Database.GetAnimationPooled("prop_skeletonaura", false);
            _nextLootFlash = LootFlashTotal;
        }

        /// <summary>
        /// Save object.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Save(System.IO.BinaryWriter writer)
        {
            // NullCheck keeps a null DroppedItem from reaching BinaryWriter.Write(string), so Load
            // always finds a string here.
            writer.Write(DroppedItem.NullCheck());
            writer.Write(DropType.ToString());
            base.Save(writer);
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            // Countdown timer. With 1.5 s and 0.5 s frames, the aura plays on every third frame
            // and the timer refills to 1.5.
            if (!Looted)
            {
                this._nextLootFlash -= elapsedTime;
                if (this._nextLootFlash <= 0f)
                {
                    _auraAnimation.Play();
                    this._nextLootFlash = LootFlashTotal;
                }
                this._auraAnimation.Update(elapsedTime);
            }

            if (_dissolveAnimation.IsPlaying)
                _dissolveAnimation.Update(elapsedTime);
        }

        /// <summary>
        /// Draw object.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch.</param>
        public override void Draw(SpriteBatch spriteBatch)
        {
            // Once looted, the base sprite is hidden and only the dissolve animation draws, while
            // it plays.
            if (!Looted)
            {
                base.Draw(spriteBatch);
                if (!Looted && _auraAnimation.IsPlaying)
                {
                    this._auraAnimation.Draw(spriteBatch, Position);
                }
            }
            else if (_dissolveAnimation.IsPlaying)
            {
                this._dissolveAnimation.Draw(spriteBatch, Position);
            }

            if (GlobalShare.Debug)
            {
                spriteBatch.DrawRectangle(Bounds, Color.Fuchsia);
            }
        }
    }
}
