/*
 * Editor-placed text prop: Text and IsLarge are editable, stored in the room's binary data by Save
 * and Load, and drawn each frame in the regular or large font with a shadow colour.
 */
using System.IO;
using welsalor.common.Debug;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Scripting.Attributes;

namespace Chasm
{
    [Category("Utility")]
    public class Label : GenericProp
    {
        [AllowEdit]
        public string Text { get; set; }

        [AllowEdit]
        public bool IsLarge { get; set; }

        #region Properties
        public override string AtlasKey
        {
            get
            {
                return null;
            }
        }

        public override bool IsCollidable
        {
            get
            {
                return false;
            }
        }

        public override bool IsOneWay
        {
            get
            {
                return false;
            }
        }

        public override bool FlipTexture
        {
            get
            {
                return false;
            }
        }

        public override bool FlipTextureVertically
        {
            get
            {
                return false;
            }
        }

        public override bool EnemyActivated
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reads the fields in the same order Save writes them, Text then IsLarge, before the base
        /// data; changing either method's order without the other shifts every later field.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            this.Text = reader.ReadString();
            this.IsLarge = reader.ReadBoolean();
            base.Load(reader);
        }

        public override void Save(BinaryWriter writer)
        {
            // A null Text is written as an empty string, so after a reload it comes back empty
            // rather than null.
            writer.Write(this.Text ?? string.Empty);
            writer.Write(this.IsLarge);
            base.Save(writer);
        }

        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);

            // Nothing is drawn for null or empty Text; the text is placed at Position with no
            // offset.
            if (!string.IsNullOrEmpty(Text))
                sb.DrawString(IsLarge ? GlobalShare.Font_Large : GlobalShare.Font_Regular, Text, this.Position, Color.White, ColorPalette.TextShadowColor);
        }
        #endregion
    }
}
