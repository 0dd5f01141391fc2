/*
 * Ties a head item to a companion creature. The item ID picks a Familiar subclass, and the item's
 * Update lazily builds a FamiliarEffect and respawns it whenever it is inactive. On spawn the
 * effect registers itself with the world as a long-running event. Each frame it then updates and
 * draws the familiar, and it deactivates itself once the local player's head slot no longer holds
 * this item ID. The familiar's own state is saved and loaded right after the base item fields, in
 * the same order both ways.
 */
using welsalor.common;
using Chasm.Graphics;
using System;
using System.IO;

namespace Chasm.Gameplay
{
    [Serializable]
    public class FamiliarItem : Item
    {
        #region Fields

        public Familiar Familiar { get; set; }

        private FamiliarEffect _effect;

        #endregion Fields

        #region Item Methods

        /// <summary>
        /// The familiar is built here from the ID, so an ID outside the three handled by
        /// GetFamiliar makes construction throw.
        /// </summary>
        public FamiliarItem(string id)
        {
            ID = id;
            Familiar = GetFamiliar();
        }

        /// <summary>
        /// Handles the same three IDs that Item.IsFamiliar tests, so adding a familiar means
        /// updating both lists.
        /// </summary>
        private Familiar GetFamiliar()
        {
            if (ID == "head_birdhat")
                return new Falcon();
            if (ID == "head_birdhat_blue")
                return new BlueCanary();
            if (ID == "head_swordhat")
                return new SwordFamiliar();

            throw new Exception("Invalid Familiar");
        }

        /// <summary>
        /// The first call only builds the effect, and its constructor initializes the familiar.
        /// Spawning happens on a later call once the effect reports inactive, so the familiar
        /// appears one update after this runs and reappears on the next update after it vanishes.
        /// </summary>
        public override void Update(float elapsed)
        {
            if (_effect == null)
                _effect = new FamiliarEffect(Familiar, ID);
            else if (!_effect.IsActive)
                _effect.Spawn();

        }

        /// <summary>
        /// The familiar data is appended after the base fields, matching the order LoadCustom reads
        /// them.
        /// </summary>
        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
            Familiar.Save(writer);
        }

        public override void LoadCustom(BinaryReader reader)
        {
            base.LoadCustom(reader);
            Familiar.Load(reader);
        }

        #endregion Item Methods

        #region Clone Methods

        /// <summary>
        /// The constructor already makes a fresh familiar from the ID, and it is then replaced by a
        /// deep copy so the clone keeps this familiar's state. base.Clone returns the same object
        /// it was given, so baseItem is familiarItem.
        /// </summary>
        internal override Item Clone()
        {
            FamiliarItem familiarItem = new FamiliarItem(ID);
            Item baseItem = base.Clone(familiarItem);
            familiarItem.Familiar = Familiar.DeepClone<Familiar>();
            return baseItem;
        }

        #endregion
    }

    public class FamiliarEffect : LongRunningEvent
    {
        private Familiar _familiar;
        private string ItemId;

        public FamiliarEffect(Familiar familiar, string itemId)
            : base()
        {
            _familiar = familiar;
            _familiar.Intialize();
            ItemId = itemId;
        }

        /// <summary>
        /// The IsActive guard keeps a second call from registering the event twice while it is
        /// already running.
        /// </summary>
        public void Spawn()
        {
            if (!IsActive)
            {
                _familiar.Loaded();
                IsActive = true;
                GlobalShare.World.AddLongRunningEvent(this);
                GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_shrinebuff"), _familiar.Position, true);

                SoundHelper.PlayPositional(SoundNames.FAMILIAR_SPAWN, _familiar.Position, 1f);
                if (_familiar.GetType() == typeof(SwordFamiliar))
                {
                    SoundHelper.PlayPositional(SoundNames.FAMILIAR_SWORD, _familiar.Position, 0.5f);
                }
                else
                {
                    SoundHelper.PlayPositional(SoundNames.FAMILIAR_TWEET, _familiar.Position, 0.8f);
                }
            }
        }

        public override void RoomChanged()
        {
            _familiar.Loaded();
        }

        /// <summary>
        /// The familiar keeps updating every frame, and the head-slot check turns the effect off
        /// with a smoke puff and sound as soon as a different head item is equipped.
        /// </summary>
        public override void Update(float elapsed)
        {
            _familiar.Update(elapsed);
            if (GlobalShare.LocalPlayer.EQHead.ID != ItemId)
            {
                IsActive = false;
                GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_mediumsmokeparticle"), _familiar.Position, true);
                SoundHelper.PlayPositional(SoundNames.FAMILIAR_VANISH, _familiar.Position, 0.7f);
            }
        }

        public override void DrawBackground(Microsoft.Xna.Framework.Graphics.SpriteBatch sb)
        {

        }
        public override void DrawForeground(Microsoft.Xna.Framework.Graphics.SpriteBatch sb)
        {
            _familiar.Draw(sb);
        }
    }
}
