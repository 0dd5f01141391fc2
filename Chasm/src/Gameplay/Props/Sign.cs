/*
 * Makes a prop that shows a sign message when activated, using the text store named by StringKey
 * together with the title, style and offset settings.
 */
using System;

using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Graphics;
using welsalor.common.Scripting.Attributes;

using Chasm.Graphics;
using Chasm.Menus;
using Chasm.Menus.UI;

using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay.Props
{
    [Category("Interactive")]
    public class Sign : AnimatedProp
    {
        [JsonIgnore]
        internal StringStore _message;

        [AllowEdit(ParameterType.Animation2D)]
        public override string AnimationKey { get; set; }
        #region Properties
        [AllowEdit(ParameterType.String)]
        public string StringKey { get; set; }

        [AllowEdit]
        public bool IsLadorian { get; set; }

        [AllowEdit]
        public SignType SignType { get; set; }

        [AllowEdit]
        public string TitleKey { get; set; }

        [AllowEdit]
        public int CustomOffset { get; set; }
        #endregion

        #region Functions

        public override bool PlayOnStart { get { return true; } }

        public override bool EnemyActivated { get { return false; } }
        public override bool IsOneWay { get { return false; } }

        public override bool RandomStart { get { return false; } }

        public override bool IsCollidable { get { return false; } }
        public override bool FlipTextureVertically { get { return false; } }

        public override void Initialize()
        {
            base.Initialize();

            // The trigger and the activation handler exist only when a StringKey is set; otherwise
            // both are removed.
            if (!string.IsNullOrEmpty(StringKey))
            {
                TriggerEnabled = true;
                _message = Database.StringStores[StringKey];
                OnActivate += Sign_OnActivate;
            }
            else
            {
                OnActivate -= Sign_OnActivate;
                TriggerEnabled = false;
            }
        }

        public virtual void Sign_OnActivate()
        {
            // Without a loaded message, activation does nothing.
            if (_message != null)
                GlobalShare.Menus.ShowSignMessage(_message, IsLadorian, SignType, TitleKey, CustomOffset);
        }

        public override void Save(System.IO.BinaryWriter writer)
        {
            // A null StringKey is saved as an empty string. After loading, Initialize then treats
            // the sign as having no message and disables the trigger.
            writer.Write(StringKey ?? string.Empty);
            writer.Write(IsLadorian);
            writer.Write((int)SignType);

            writer.Write(TitleKey.NullCheck());
            
            writer.Write(CustomOffset);
            
            base.Save(writer);
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            StringKey = reader.ReadString();
            IsLadorian = reader.ReadBoolean();
            SignType = (SignType)reader.ReadInt32();

            // A stored "null" leaves TitleKey at its current value instead of assigning that text.
            var title = reader.ReadString();
            if (title != "null")
                TitleKey = title;

            CustomOffset = reader.ReadInt32();

            base.Load(reader);
        }

        public override void Draw(SpriteBatch sb)
        {
            // Drawing is skipped entirely when no animation is set.
            if (Animation != null)
            {
                base.Draw(sb);
            }
        }

        #endregion
    }
}
