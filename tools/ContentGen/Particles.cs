using System;
using System.Globalization;
using System.IO;
using welsalor.common.CSVProcessor;

namespace ContentGen
{
	/// <summary>
	/// The particle effects database (Content/databases/particles.json.bin, read by
	/// ParticleEngine.Load): an Int32 group count, then per group its key and ParticleGroup data
	/// (Loop, UIElement, IsForeground, the emitters as ParticlePresets.Load reads them, and the key
	/// frames).
	/// </summary>
	public static class Particles
	{
		/// <summary>
		/// src= a tab-separated table, one emitter a row: group, loop, ui, foreground (the group's
		/// flags, taken from its first row), type (Pixel, Texture or Animation), atlas, count_min,
		/// count_max, life_min, life_max, release_rate, vx_min, vx_max, vy_min, vy_max, gravity,
		/// scale_min, scale_max, opacity_min, opacity_max, color (RRGGBBAA). Every other emitter
		/// setting is zero or empty; groups have no key frames.
		/// </summary>
		public static byte[] Build(Entry entry)
		{
			var src = entry.SourcePath("src");
			if (src == null) {
				throw new InvalidDataException("particles needs src=");
			}
			var table = CSVUtility.Import(src);
			var groups = new System.Collections.Generic.List<string>();
			for (var row = 0; row < table.values.Count; row++) {
				var name = table.GetData(row, "group");
				if (!groups.Contains(name)) {
					groups.Add(name);
				}
			}
			using (var stream = new MemoryStream())
			using (var w = new BinaryWriter(stream)) {
				w.Write(groups.Count);
				foreach (var group in groups) {
					w.Write(group);
					var first = true;
					var rows = new System.Collections.Generic.List<int>();
					for (var row = 0; row < table.values.Count; row++) {
						if (table.GetData(row, "group") != group) {
							continue;
						}
						if (first) {
							w.Write(Bool(table, row, "loop"));
							w.Write(Bool(table, row, "ui"));
							w.Write(Bool(table, row, "foreground"));
							first = false;
						}
						rows.Add(row);
					}
					w.Write(rows.Count);
					foreach (var row in rows) {
						WritePreset(w, table, row);
					}
					w.Write(0);
				}
				w.Flush();
				return stream.ToArray();
			}
		}

		/// <summary>
		/// In the order ParticlePresets.Load reads them.
		/// </summary>
		static void WritePreset(BinaryWriter w, CSVData t, int row)
		{
			w.Write(t.GetData(row, "atlas") ?? string.Empty);
			w.Write((int)Enum.Parse(typeof(ParticleType), t.GetData(row, "type")));
			w.Write(0); // EmitterType Point
			w.Write(0); // DirectionType Uniform
			w.Write(0); // ShardType None
			w.Write(0); // LoopType None
			w.Write(0); // SubBehaviour None
			w.Write(string.Empty); // SubSystemKey
			w.Write(0); // ColorMode Fixed
			w.Write(0f); w.Write(0f); // Offset
			for (var i = 0; i < 4; i++) w.Write(0); // Box
			w.Write(false); // HasSubRect
			for (var i = 0; i < 4; i++) w.Write(0); // SubRect
			w.Write(0f); // Delay
			w.Write(Float(t, row, "release_rate"));
			Range(w, t, row, "count");
			Range(w, t, row, "life");
			w.Write(0f); w.Write(0f); // RandDirection
			w.Write(false); // UseCustomDirection
			w.Write(0f); // DirectionSpread
			w.Write(0f); w.Write(0f); // RandReleaseDistance
			Range(w, t, row, "vx");
			Range(w, t, row, "vy");
			w.Write(Float(t, row, "gravity"));
			w.Write(0f); // AirResistance
			w.Write(false); // IsCollidable
			w.Write(0f); // Resitution
			w.Write(0f); w.Write(0f); // RandRotation
			w.Write(0f); w.Write(0f); // RandRotationSpeed
			Range(w, t, row, "scale");
			Range(w, t, row, "opacity");
			var color = uint.Parse(t.GetData(row, "color"), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			// XNA's packed Color is ABGR.
			var packed = (color >> 24) | ((color >> 8) & 0xFF00) | ((color << 8) & 0xFF0000) | (color << 24);
			w.Write(packed); // StartColor
			w.Write(packed); // EndColor
			w.Write(0f); // ColorRandom
			w.Write(0); // SizeOverLife
			w.Write(0); // OpacityOverlife
			w.Write(0); // ColorOverlife
		}

		enum ParticleType { Pixel, Texture, Animation }

		static void Range(BinaryWriter w, CSVData t, int row, string name)
		{
			w.Write(Float(t, row, name + "_min"));
			w.Write(Float(t, row, name + "_max"));
		}

		static float Float(CSVData t, int row, string column)
		{
			var text = t.GetData(row, column);
			return string.IsNullOrEmpty(text) ? 0f : float.Parse(text, CultureInfo.InvariantCulture);
		}

		static bool Bool(CSVData t, int row, string column)
		{
			return t.GetData(row, column) == "1";
		}
	}
}
