using System;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Chasm.Graphics;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm
{
    /// <summary>
    /// Bell that plays a tone by number and reports ringing to the room behaviour.
    /// </summary>
    [Category("Quest")]
    public class Bell : AnimatedProp
    {
        private float shakeTime = 0;
        public override bool CanActivate
        {
            get { return true; }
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

        /// <summary>
        /// Gets or sets the bell number.
        /// </summary>
        /// <value>
        /// The bell number.
        /// </value>
                [AllowEdit]
        public int Value
        {
            get;
            set;
        }

        public override bool PlayOnStart
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Values 1 to 3 pick their own animation. Any other value, including 0 or out-of-range
        /// numbers, uses bell 4.
        /// </summary>
        public override string AnimationKey
        {
            get
            {
                switch (this.Value)
                {
                    case 1:
                        return "prop_keep_bell1";
                    case 2:
                        return "prop_keep_bell2";
                    case 3:
                        return "prop_keep_bell3";
                }
                return "prop_keep_bell4";
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            CollisionBox = new Rectangle(0, 0, 9, 12);
            Bounds = new Rectangle((int)(CollisionBox.X + Position.X), (int)(CollisionBox.Y + Position.Y), CollisionBox.Width, CollisionBox.Height);
        }

        /// <summary>
        /// Called when prop is activated by player.
        /// </summary>
        public override void Activated()
        {
            // Only values 1 to 4 make a sound. Other values still notify the room and shake.
            switch (this.Value)
            {
                case 1:
                    SoundHelper.Play(SoundNames.KEEP_BELL_01, 1, 0);
                    break;
                case 2:
                    SoundHelper.Play(SoundNames.KEEP_BELL_02, 1, 0);
                    break;
                case 3:
                    SoundHelper.Play(SoundNames.KEEP_BELL_03, 1, 0);
                    break;
                case 4:
                    SoundHelper.Play(SoundNames.KEEP_BELL_04, 1, 0);
                    break;
            }

            // The room behaviour is cast to KeepBelltowerRoom and BellRung is called with this
            // bell's number.
            if (GlobalShare.World.CurrentRoom.RoomBehavior != null)
            {
                var krb = GlobalShare.World.CurrentRoom.RoomBehavior as KeepBelltowerRoom;
                krb.BellRung(this.Value);
            }

            // Shakes for 0.7 s of game time, counted down in Update.
            this.shakeTime = 0.7f;
            base.Activated();
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            if (this.shakeTime > 0)
                this.shakeTime -= elapsedTime;
        }

        /// <summary>
        /// Load object.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void Load(System.IO.BinaryReader reader)
        {
            // Read as Int32 to match Save, before the base data.
            Value = reader.ReadInt32();
            base.Load(reader);
        }

        /// <summary>
        /// Save object.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Save(System.IO.BinaryWriter writer)
        {
            writer.Write(Value);
            base.Save(writer);
        }

        /// <summary>
        /// Draw object.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch.</param>
        public override void Draw(SpriteBatch spriteBatch)
        {
            // Position is moved only for the draw call and then restored, so collision and logic
            // never see the offset.
            var original = this.Position;
            if (this.shakeTime > 0)
            {
                // Sine of time times 130 gives a sideways offset of at most 1 pixel that
                // oscillates quickly.
                var offset = (float)Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 130);
                this.Position = new Vector2(Position.X + offset, this.Position.Y);
            }
            base.Draw(spriteBatch);
            if (this.shakeTime > 0)
                this.Position = original;

            if (GlobalShare.Debug)
            {
                spriteBatch.DrawRectangle(Bounds, Color.Fuchsia);
            }
        }
    }
}
