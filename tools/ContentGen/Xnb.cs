using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ContentGen
{
	/// <summary>
	/// XNB container as ContentManager reads it: "XNB", target platform 'd' (DesktopGL), format
	/// version 5, no compression, the file size, the type reader list (name and version), no
	/// shared resources, then the asset: its type reader index (1-based) and the reader's payload.
	/// </summary>
	public static class Xnb
	{
		const string Xna = ", Microsoft.Xna.Framework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553";
		const string XnaGraphics = ", Microsoft.Xna.Framework.Graphics, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553";
		const string CoreLib = ", mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";

		public const string Texture2DReader = "Microsoft.Xna.Framework.Content.Texture2DReader" + XnaGraphics;
		public const string SoundEffectReader = "Microsoft.Xna.Framework.Content.SoundEffectReader" + Xna;
		public const string EffectReader = "Microsoft.Xna.Framework.Content.EffectReader" + XnaGraphics;
		public const string SpriteFontReader = "Microsoft.Xna.Framework.Content.SpriteFontReader" + XnaGraphics;
		public const string RectangleListReader = "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Rectangle" + Xna + "]]";
		public const string RectangleReader = "Microsoft.Xna.Framework.Content.RectangleReader";
		public const string CharListReader = "Microsoft.Xna.Framework.Content.ListReader`1[[System.Char" + CoreLib + "]]";
		public const string CharReader = "Microsoft.Xna.Framework.Content.CharReader";
		public const string Vector3ListReader = "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Vector3" + Xna + "]]";
		public const string Vector3Reader = "Microsoft.Xna.Framework.Content.Vector3Reader";
		/// <summary>
		/// The common library's reader for CSV tables (welsalor.common CSVUtility.cs).
		/// </summary>
		public const string CsvReader = "welsalor.common.CSVProcessor.CSVReader, welsalor.common";

		/// <summary>
		/// The whole file for an asset whose primary reader is readers[0].
		/// </summary>
		public static byte[] Build(string[] readers, Action<BinaryWriter> writePayload)
		{
			var body = new MemoryStream();
			using (var w = new BinaryWriter(body, new UTF8Encoding(false), true)) {
				Write7BitInt(w, readers.Length);
				foreach (var reader in readers) {
					w.Write(reader);
					w.Write(0);
				}
				Write7BitInt(w, 0);
				Write7BitInt(w, 1);
				writePayload(w);
			}

			var file = new MemoryStream();
			using (var w = new BinaryWriter(file)) {
				w.Write(Encoding.ASCII.GetBytes("XNBd"));
				w.Write((byte)5);
				w.Write((byte)0);
				w.Write((int)(10 + body.Length));
				w.Write(body.ToArray());
			}
			return file.ToArray();
		}

		public static void Write7BitInt(BinaryWriter w, int value)
		{
			var v = (uint)value;
			while (v >= 0x80) {
				w.Write((byte)(v | 0x80));
				v >>= 7;
			}
			w.Write((byte)v);
		}

		/// <summary>
		/// Texture2DReader payload: SurfaceFormat.Color, one mip level, RGBA bytes (premultiplied,
		/// as the content pipeline leaves them).
		/// </summary>
		public static void WriteTexture(BinaryWriter w, int width, int height, byte[] rgba)
		{
			w.Write(0);
			w.Write(width);
			w.Write(height);
			w.Write(1);
			w.Write(rgba.Length);
			w.Write(rgba);
		}
	}

	/// <summary>
	/// The simple asset kinds: texture, sound and CSV table.
	/// </summary>
	public static class Assets
	{
		/// <summary>
		/// size=WxH (default 1x1), color=RRGGBBAA (default 00000000, transparent), or src=a mask
		/// text file (see ReadMask) whose 'X' pixels take the colour (default FFFFFFFF).
		/// </summary>
		public static byte[] Texture(Entry entry)
		{
			int width, height;
			byte[] rgba;
			var src = entry.SourcePath("src");
			if (src != null) {
				var mask = ReadMask(src, out width, out height);
				var on = ParseColor(entry.Get("color", "FFFFFFFF"));
				rgba = new byte[width * height * 4];
				for (var i = 0; i < mask.Length; i++) {
					if (mask[i]) {
						Array.Copy(on, 0, rgba, i * 4, 4);
					}
				}
			} else {
				var size = entry.Get("size", "1x1").Split('x');
				width = int.Parse(size[0], CultureInfo.InvariantCulture);
				height = int.Parse(size[1], CultureInfo.InvariantCulture);
				var color = ParseColor(entry.Get("color", "00000000"));
				rgba = new byte[width * height * 4];
				for (var i = 0; i < width * height; i++) {
					Array.Copy(color, 0, rgba, i * 4, 4);
				}
			}
			return Xnb.Build(new[] { Xnb.Texture2DReader }, w => Xnb.WriteTexture(w, width, height, rgba));
		}

		/// <summary>
		/// RRGGBBAA, premultiplied on the way out.
		/// </summary>
		static byte[] ParseColor(string hex)
		{
			var value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			var a = (byte)value;
			var c = new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), a };
			for (var i = 0; i < 3; i++) {
				c[i] = (byte)(c[i] * a / 255);
			}
			return c;
		}

		/// <summary>
		/// A mask file is a row of blocks laid left to right. A line starting with '&gt;' opens a
		/// block (the rest of the line names it); the block's lines are pixels, 'X' set and '.'
		/// clear. Lines starting with '#' are comments.
		/// </summary>
		static bool[] ReadMask(string path, out int width, out int height)
		{
			var blocks = new List<List<string>>();
			foreach (var raw in File.ReadAllLines(path)) {
				var line = raw.TrimEnd();
				if (line.StartsWith("#")) {
					continue;
				}
				if (line.StartsWith(">")) {
					blocks.Add(new List<string>());
				} else if (line.Length > 0) {
					if (blocks.Count == 0) {
						throw new InvalidDataException(path + ": pixels before the first '>' line");
					}
					blocks[blocks.Count - 1].Add(line);
				}
			}
			width = 0;
			height = 0;
			foreach (var block in blocks) {
				var w = 0;
				foreach (var row in block) {
					w = Math.Max(w, row.Length);
				}
				width += w;
				height = Math.Max(height, block.Count);
			}
			var mask = new bool[width * height];
			var left = 0;
			foreach (var block in blocks) {
				var w = 0;
				for (var y = 0; y < block.Count; y++) {
					w = Math.Max(w, block[y].Length);
					for (var x = 0; x < block[y].Length; x++) {
						mask[y * width + left + x] = block[y][x] == 'X';
					}
				}
				left += w;
			}
			return mask;
		}

		/// <summary>
		/// Silent 16-bit mono PCM: ms= length (default 50), rate= sample rate (default 8000).
		/// </summary>
		public static byte[] Sound(Entry entry)
		{
			var ms = entry.GetInt("ms", 50);
			var rate = entry.GetInt("rate", 8000);
			var samples = rate * ms / 1000;
			return Xnb.Build(new[] { Xnb.SoundEffectReader }, w => {
				// WAVEFORMATEX: PCM, mono, rate, bytes per second, block align, bits, no extra.
				w.Write(18);
				w.Write((short)1);
				w.Write((short)1);
				w.Write(rate);
				w.Write(rate * 2);
				w.Write((short)2);
				w.Write((short)16);
				w.Write((short)0);
				w.Write(samples * 2);
				w.Write(new byte[samples * 2]);
				w.Write(0);
				w.Write(samples);
				w.Write(ms);
			});
		}

		/// <summary>
		/// src= a tab-separated text file read as CSVUtility.Import reads one: blank lines and
		/// lines starting with '#' dropped, the first line is the headers. Written for the common
		/// library's CSVReader.
		/// </summary>
		public static byte[] Csv(Entry entry)
		{
			var src = entry.SourcePath("src");
			if (src == null) {
				throw new InvalidDataException("csv needs src=");
			}
			var lines = new List<string[]>();
			foreach (var raw in File.ReadAllLines(src)) {
				var line = raw.Trim();
				if (line.Length != 0 && line[0] != '#') {
					lines.Add(line.Split('\t'));
				}
			}
			if (lines.Count == 0) {
				throw new InvalidDataException(src + " has no header line");
			}
			return Xnb.Build(new[] { Xnb.CsvReader }, w => {
				w.Write(lines[0].Length);
				foreach (var header in lines[0]) {
					w.Write(header);
				}
				w.Write(lines.Count - 1);
				for (var i = 1; i < lines.Count; i++) {
					w.Write(lines[i].Length);
					foreach (var cell in lines[i]) {
						// A cell wrapped in double quotes loses the outer pair, as in Import.
						var quoted = cell.Length > 1 && cell[0] == '"' && cell[cell.Length - 1] == '"';
						w.Write(quoted ? cell.Substring(1, cell.Length - 2) : cell);
					}
				}
			});
		}
	}
}
