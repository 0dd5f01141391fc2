using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using StbTrueTypeSharp;

namespace ContentGen
{
	/// <summary>
	/// A SpriteFont rasterized from a TrueType file with StbTrueTypeSharp, in whole pixels.
	/// Parameters: ttf= the font file, size= pixel height (ascent to descent), chars= ranges of
	/// code points (default 32-126), default= the default character (default '?'), aa=on keeps
	/// the grey edges (default off: a pixel is set where the glyph covers at least 80/255 of it and
	/// clear elsewhere, for the pixel-art scaling),
	/// spacing= extra pixels between characters (default 0).
	/// </summary>
	public static class FontBuilder
	{
		const int AtlasWidth = 256;

		struct Glyph
		{
			public char Character;
			public int Width, Height, OffsetX, OffsetY, Advance;
			public byte[] Alpha;
			public int AtlasX, AtlasY;
		}

		public static unsafe byte[] Build(Entry entry)
		{
			var ttf = entry.SourcePath("ttf");
			if (ttf == null) {
				throw new InvalidDataException("font needs ttf=");
			}
			var pixels = entry.GetInt("size", 10);
			var antialias = entry.Get("aa", "off") == "on";
			var spacing = float.Parse(entry.Get("spacing", "0"), CultureInfo.InvariantCulture);
			var defaultChar = entry.Get("default", "?");
			var characters = ParseRanges(entry.Get("chars", "32-126"));

			var font = StbTrueType.CreateFont(File.ReadAllBytes(ttf), 0);
			if (font == null) {
				throw new InvalidDataException(ttf + " is not a TrueType font");
			}
			var scale = StbTrueType.stbtt_ScaleForPixelHeight(font, pixels);
			int ascent, descent, lineGap;
			StbTrueType.stbtt_GetFontVMetrics(font, &ascent, &descent, &lineGap);
			var baseline = (int)Math.Round(ascent * scale);
			var lineSpacing = (int)Math.Round((ascent - descent + lineGap) * scale);

			var glyphs = new List<Glyph>();
			foreach (var c in characters) {
				if (c != ' ' && StbTrueType.stbtt_FindGlyphIndex(font, c) == 0) {
					continue;
				}
				int advance, lsb, x0, y0, x1, y1;
				StbTrueType.stbtt_GetCodepointHMetrics(font, c, &advance, &lsb);
				StbTrueType.stbtt_GetCodepointBitmapBox(font, c, scale, scale, &x0, &y0, &x1, &y1);
				var g = new Glyph {
					Character = (char)c,
					Width = Math.Max(0, x1 - x0),
					Height = Math.Max(0, y1 - y0),
					OffsetX = x0,
					OffsetY = baseline + y0,
					Advance = (int)Math.Round(advance * scale),
				};
				g.Alpha = new byte[g.Width * g.Height];
				if (g.Width > 0 && g.Height > 0) {
					fixed (byte* output = g.Alpha) {
						StbTrueType.stbtt_MakeCodepointBitmap(font, output, g.Width, g.Height, g.Width, scale, scale, c);
					}
					if (!antialias) {
						for (var i = 0; i < g.Alpha.Length; i++) {
							g.Alpha[i] = g.Alpha[i] >= 80 ? (byte)255 : (byte)0;
						}
					}
				}
				glyphs.Add(g);
			}
			if (defaultChar.Length != 1 || !glyphs.Exists(g => g.Character == defaultChar[0])) {
				throw new InvalidDataException("the default character must be one of the font's characters");
			}

			// Shelf packing, one pixel apart, rows as tall as their tallest glyph.
			int x = 0, y = 0, rowHeight = 0;
			for (var i = 0; i < glyphs.Count; i++) {
				var g = glyphs[i];
				if (x + g.Width + 1 > AtlasWidth) {
					x = 0;
					y += rowHeight + 1;
					rowHeight = 0;
				}
				g.AtlasX = x;
				g.AtlasY = y;
				x += g.Width + 1;
				rowHeight = Math.Max(rowHeight, g.Height);
				glyphs[i] = g;
			}
			var atlasHeight = y + rowHeight;
			var rgba = new byte[AtlasWidth * atlasHeight * 4];
			foreach (var g in glyphs) {
				for (var gy = 0; gy < g.Height; gy++) {
					for (var gx = 0; gx < g.Width; gx++) {
						var a = g.Alpha[gy * g.Width + gx];
						var p = ((g.AtlasY + gy) * AtlasWidth + g.AtlasX + gx) * 4;
						// White, premultiplied.
						rgba[p] = rgba[p + 1] = rgba[p + 2] = rgba[p + 3] = a;
					}
				}
			}

			var readers = new[] {
				Xnb.SpriteFontReader, Xnb.Texture2DReader,
				Xnb.RectangleListReader, Xnb.RectangleReader,
				Xnb.CharListReader, Xnb.CharReader,
				Xnb.Vector3ListReader, Xnb.Vector3Reader,
			};
			return Xnb.Build(readers, w => {
				Xnb.Write7BitInt(w, 2);
				Xnb.WriteTexture(w, AtlasWidth, atlasHeight, rgba);

				// Where each glyph sits in the texture.
				Xnb.Write7BitInt(w, 3);
				w.Write(glyphs.Count);
				foreach (var g in glyphs) {
					w.Write(g.AtlasX);
					w.Write(g.AtlasY);
					w.Write(g.Width);
					w.Write(g.Height);
				}
				// Cropping: the glyph's offset from the pen position and line top.
				Xnb.Write7BitInt(w, 3);
				w.Write(glyphs.Count);
				foreach (var g in glyphs) {
					w.Write(0);
					w.Write(g.OffsetY);
					w.Write(g.Width);
					w.Write(g.Height);
				}
				Xnb.Write7BitInt(w, 5);
				w.Write(glyphs.Count);
				foreach (var g in glyphs) {
					w.Write(g.Character);
				}
				w.Write(lineSpacing);
				w.Write(spacing);
				// Kerning: left bearing, width, right bearing; their sum is the advance.
				Xnb.Write7BitInt(w, 7);
				w.Write(glyphs.Count);
				foreach (var g in glyphs) {
					w.Write((float)g.OffsetX);
					w.Write((float)g.Width);
					w.Write((float)(g.Advance - g.OffsetX - g.Width));
				}
				w.Write(true);
				w.Write(defaultChar[0]);
			});
		}

		/// <summary>
		/// "32-126,169" style lists, ascending and without repeats (SpriteFont looks characters
		/// up in order).
		/// </summary>
		static List<int> ParseRanges(string text)
		{
			var set = new SortedSet<int>();
			foreach (var part in text.Split(',')) {
				var bounds = part.Split('-');
				var from = int.Parse(bounds[0], CultureInfo.InvariantCulture);
				var to = bounds.Length > 1 ? int.Parse(bounds[1], CultureInfo.InvariantCulture) : from;
				for (var c = from; c <= to; c++) {
					set.Add(c);
				}
			}
			return new List<int>(set);
		}
	}
}
