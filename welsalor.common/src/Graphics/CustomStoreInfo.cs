/*
 * Pairs a font and an atlas texture with the font path, atlas key and position that identify and
 * place them, and writes and reads only those three values in binary form.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace welsalor.common.Graphics
{
    public class CustomStoreInfo
    {
        private AtlasTexture _texture;
        private SpriteFont _font;

        public SpriteFont Font
        {
            get
            {
                return _font;
            }
            set
            {
                _font = value;
            }
        }

        public Vector2 Position { get; set; }

        public AtlasTexture Texture
        {
            get { return _texture; }
            set { _texture = value; }
        }

        public string FontPath { get; set; }
        public string AtlasKey { get; set; }

        /// <summary>
        /// Load reads the same fields in the same order, so the two methods must change together.
        /// </summary>
        public void Save(BinaryWriter writer)
        {

            writer.Write(FontPath.NullCheck());
            writer.Write(AtlasKey.NullCheck());
            writer.Write(Position);
        }

        /// <summary>
        /// Font and Texture are not stored, so they stay null after Load until they are assigned.
        /// </summary>
        public static CustomStoreInfo Load(BinaryReader reader)
        {
            return new CustomStoreInfo
       {
           FontPath = reader.ReadString(),
           AtlasKey = reader.ReadString(),
           Position = reader.ReadVector2()
       };
        }
    }

}
