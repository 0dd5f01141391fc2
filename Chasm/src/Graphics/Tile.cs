/*
 * Holds one map tile's drawing data and converts its rotation into an angle and a draw offset.
 * Tiles are value types whose Index selects a texture from the shared static TEXTURES list. Load
 * fills a tile from a binary stream and maps file tile ids to those texture indices.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Graphics
{
	public struct Tile
	{
		/// <summary>
		/// Its Index is 0, and TEXTURES[0] is null, so an empty tile has no texture.
		/// </summary>
		public static Tile Empty = new Tile();
		public byte Index;
		public ushort SrcX, SrcY;
		public SpriteEffects SpriteEffect;
		public TileRotation Rotation;

		/// <summary>
		/// Slot 0 is seeded with null so that index 0 stands for no texture; real textures start at
		/// index 1.
		/// </summary>
		public static List<Texture2D> TEXTURES = new List<Texture2D>
		{
			null
		};

		public Tile(byte index, ushort x, ushort y, SpriteEffects effects, TileRotation rotation)
		{
			Index = index;
			SrcX = x;
			SrcY = y;
			SpriteEffect = effects;
			Rotation = rotation;
		}

		public Texture2D Texture
		{
			get
			{
				return TEXTURES[Index];
			}
		}

		/// <summary>
		/// Returns radians clockwise on screen; for example, TwoSeventy gives π/2 + π = 3π/2.
		/// </summary>
		public static float GetRotation(TileRotation rotation)
		{
			switch(rotation)
			{
				case TileRotation.Zero:
					return 0.0f;
				case TileRotation.Ninty:
					return MathHelper.Pi/2.0f;
				case TileRotation.OneEighty:
					return MathHelper.Pi;
				case TileRotation.TwoSeventy:
					return MathHelper.PiOver2 + MathHelper.Pi;
				default:
					throw new ArgumentOutOfRangeException("rotation");
			}
		}

		/// <summary>
		/// The offset moves the draw origin so a rotated tile stays in its cell; for a 16×16 tile,
		/// OneEighty gives (16, 16).
		/// </summary>
		public static Vector2 GetOffset(TileRotation rotation, int height, int width)
		{
			switch(rotation)
			{
				case TileRotation.Zero:
					return Vector2.Zero;
				case TileRotation.Ninty:
					return Vector2.UnitX*width;
				case TileRotation.OneEighty:
					return Vector2.UnitX*width + Vector2.UnitY*height;
				case TileRotation.TwoSeventy:
					return Vector2.UnitY*height;
				default:
					throw new ArgumentOutOfRangeException("rotation");
			}
		}

		public void Load(BinaryReader reader, Dictionary<int, byte> tiles, List<string> textures)
		{
			// A stored id of -1 marks an empty cell. Only those 2 bytes are read, and the tile
			// keeps its current fields.
			short tileindex = reader.ReadInt16();
			if(tileindex == (short)-1)
			{
				return;
			}
			// Throws KeyNotFoundException if the file id has no entry in the map; a non-empty
			// record is 8 bytes in all.
			Index = tiles[tileindex];
			SrcX = reader.ReadUInt16();
			SrcY = reader.ReadUInt16();
			SpriteEffect = (SpriteEffects)reader.ReadByte();
			Rotation = (TileRotation)reader.ReadByte();
		}
	}
}
