namespace Chasm
{
    using welsalor.common;
    using welsalor.common.Debug;
    using Chasm.Gameplay;
    using Chasm.Gameplay.Props;
    using Microsoft.Xna.Framework.Graphics;
    using System;

    /// <summary>
    /// Class Mailbox
    /// </summary>
    [Category("Interactive")]
    public class Mailbox : AnimatedProp
    {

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
                if (this.opened)
                {
                    return "prop_mailbox_open";
                }
                return "prop_mailbox";
            }
        }

        public override bool CanActivate
        {
            get { return !this.opened; }
        }

        private string _saveKey;
        private bool opened;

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

            CollisionBox = new Microsoft.Xna.Framework.Rectangle(3, 0, 13, 12);
            Bounds = new Microsoft.Xna.Framework.Rectangle((int)(CollisionBox.X + Position.X), (int)(CollisionBox.Y + Position.Y), CollisionBox.Width, CollisionBox.Height);
            // The format string has no placeholder, so Id is ignored and every Mailbox uses the
            // same single flag.
            _saveKey = String.Format("karthas_mailbox", Id);

            // Read again in Loaded, so both entry paths agree with the save.
            this.opened = GlobalShare.WorldSaveState.GetBoolVarible(this._saveKey);
        }

        public override void Activated()
        {
            SoundHelper.Play(SoundNames.MAILBOX, 0.25f, -0.1f);
            // opened must be set before InitializeAnimation so AnimationKey returns the open
            // animation.
            this.opened = true;
            this.InitializeAnimation(AnimationKey, true);
            GlobalShare.IgnoreInput = true;
            // The flag is stored before the letter is given, and CanActivate stops reopening from
            // then on.
            GlobalShare.WorldSaveState.SetVarible(_saveKey, 1);
            GlobalShare.LocalPlayer.AddItem(Database.GetItem("note_other_letterfromkarthas"), true);
            base.Activated();
        }

        public override void Loaded()
        {
            base.Loaded();

            this.opened = GlobalShare.WorldSaveState.GetBoolVarible(this._saveKey);
            this.InitializeAnimation(AnimationKey, true);
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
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
