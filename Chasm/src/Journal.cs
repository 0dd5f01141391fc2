using Chasm.Gameplay;
using Chasm.Gameplay.Props;
using Microsoft.Xna.Framework.Graphics;
using System;
using welsalor.common;
using welsalor.common.Debug;
using System.IO;
using welsalor.common.Scripting.Attributes;

namespace Chasm
{
    /// <summary>
    /// Class Journal
    /// </summary>
    [Category("Interactive")]
    public class Journal : AnimatedProp
    {
        /// <summary>
        /// Closed can be activated. Opening plays once and gives the item. Opened holds the last
        /// frame.
        /// </summary>
        public enum JournalState
        {
            Closed,
            Opening,
            Opened,
        }

        private Item _itemDrop;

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
        /// Animation key.
        /// </summary>
        /// <value>
        /// The animation key.
        /// </value>
        public override string AnimationKey
        {
            get
            {
                if (State == JournalState.Closed)
                    return "prop_global_journal";
                return "prop_global_journal_looted";
            }
        }

        public override bool CanActivate
        {
            get { return State == JournalState.Closed; }
        }

        private string _saveKey;

        /// <summary>
        /// The state.
        /// </summary>
        public JournalState State;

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
        
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            CollisionBox = new Microsoft.Xna.Framework.Rectangle(0, 0, 13, 12);
            Bounds = new Microsoft.Xna.Framework.Rectangle((int)(CollisionBox.X + Position.X), (int)(CollisionBox.Y + Position.Y), CollisionBox.Width, CollisionBox.Height);
            // Per-prop world-save key. Once set, the journal loads as Opened.
            _saveKey = String.Format("desk_{0}",Id);

            // When already opened, _itemDrop is never loaded, so the item cannot be given twice.
            if (GlobalShare.WorldSaveState.GetBoolVarible(this._saveKey))
            {
                State = JournalState.Opened;
                return;
            }
            State = JournalState.Closed;
            if (!String.IsNullOrEmpty(DroppedItem))
                this._itemDrop = Database.GetItem(DroppedItem);
        }

        public override void Activated()
        {
            // AnimationKey depends on State, so State must change before the animation is
            // re-initialized to switch to the looted animation.
            State = JournalState.Opening;
            this.InitializeAnimation(AnimationKey, true);
            GlobalShare.IgnoreInput = true;
            GlobalShare.WorldSaveState.SetVarible(_saveKey, 1);

            base.Activated();
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            DroppedItem = reader.ReadString();

            base.Load(reader);
        }

        public override void Save(System.IO.BinaryWriter writer)
        {
            writer.Write(DroppedItem.NullCheck());
            base.Save(writer);
        }


        public override void Loaded()
        {
            base.Loaded();
            
            // Loaded picks the animation from the State set in Initialize. An opened journal is
            // then pinned to its final frame.
            this.InitializeAnimation(AnimationKey, true);
            if (this.State == JournalState.Opened)
            {
                this.SetFrame(this.Animation.Info.TotalFrames - 1);
            }
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            if (State == JournalState.Opening)
            {
                // Gives the item only on the frame the animation first shows frame 0, so it
                // happens once per opening.
                if(Animation.CurrentFrame == 0 && Animation.IsNewFrame)
                {
                    if (this._itemDrop != null)
                        GlobalShare.LocalPlayer.AddItem(this._itemDrop, true);
                }

                // Reaching the last frame ends Opening. From then on the Opened branch keeps the
                // animation frozen there.
                if (Animation.CurrentFrame == Animation.Info.TotalFrames - 1)
                    State = JournalState.Opened;
            }
            else if (State == JournalState.Opened)
            {
                // Re-applied every frame because the base Update keeps advancing the animation.
                SetFrame(Animation.Info.TotalFrames - 1);
                Stop();
            }
        }

        /// <summary>
        /// Draw object.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch.</param>
        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);

            if (GlobalShare.Debug)
            {
                spriteBatch.DrawRectangle(Bounds, Microsoft.Xna.Framework.Color.Fuchsia);
            }
        }
    }
}
