/*
 * Keeps the bookkeeping for packing textures into sheets and a binary format for the resulting
 * list of named sub-rectangles. PackerPackage pairs a square MaxRectsBinPack with the textures
 * placed into it. TextureInfoList writes a modification time, a count and then each TextureInfo in
 * turn, and Load reads back exactly that sequence, so the two methods must change together.
 * TextureInfo records a name, a rectangle inside a sheet and that sheet's index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Discord;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discord.Graphics
{
    /// <summary>
    /// One bin together with the textures placed into it. The parameterless constructor leaves
    /// Packer null.
    /// </summary>
    public class PackerPackage
    {
        public MaxRectsBinPack Packer;
        public List<TextureInfo> PlacedTextures;

        public PackerPackage()
        {
            PlacedTextures = new List<TextureInfo>();
        }

        public PackerPackage(int size)
        {
            // Creates a square bin, size by size.
            Packer = new MaxRectsBinPack(size, size, false);
            PlacedTextures = new List<TextureInfo>();
        }
    }

    [Serializable]
    public class TextureInfoList
    {
        public DateTime DateModified { get; set; }
        public List<TextureInfo> Textures { get; set; }

        public TextureInfoList()
        {
            Textures = new List<TextureInfo>();
        }

        public void Add(TextureInfo texture)
        {
            Textures.Add(texture);
        }

        /// <summary>
        /// Replaces the current list. It reads an Int64 tick count for DateModified, then an Int32
        /// count, then that many TextureInfo records.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            Textures = new List<TextureInfo>();
            DateModified = new DateTime(reader.ReadInt64());

            int TextureCount = reader.ReadInt32();

            // A count of zero leaves an empty list.
            for(int i = 0; i < TextureCount; i++)
            {
                TextureInfo ti = new TextureInfo();
                ti.Load(reader);
                Textures.Add(ti);
            }
        }

        /// <summary>
        /// Writes fields in exactly the order Load reads them: ticks, count, then each record.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(DateModified.Ticks);
            writer.Write(Textures.Count);
            for (int i = 0; i < Textures.Count; i++)
            {
                // Indexing returns a copy of the struct, which is enough here because Save only
                // reads it.
                TextureInfo ti = Textures[i];
                ti.Save(writer);
            }
        }
    }

    [Serializable]
    public struct TextureInfo
    {
        /// <summary>
        /// IsPlaced and Filename are left out of JSON and are not written by Save. Load resets them
        /// to false and an empty string.
        /// </summary>
        [JsonIgnore]
        public bool IsPlaced;
        [JsonIgnore]
        public string Filename;
        public string Name;
        public Rectangle SrcRect;
        public int SheetNum;

        /// <summary>
        /// Record layout: a length-prefixed string from BinaryReader.ReadString, then X, Y, Width,
        /// Height and SheetNum as Int32 values.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            Name = reader.ReadString();
            int x = reader.ReadInt32();
            int y = reader.ReadInt32();
            int w = reader.ReadInt32();
            int h = reader.ReadInt32();
            SheetNum = reader.ReadInt32();

            SrcRect = new Rectangle(x, y, w, h);
            IsPlaced = false;
            Filename = string.Empty;
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(Name);
            writer.Write(SrcRect.X);
            writer.Write(SrcRect.Y);
            writer.Write(SrcRect.Width);
            writer.Write(SrcRect.Height);
            writer.Write(SheetNum);
        }
    }

}
