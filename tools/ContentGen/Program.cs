using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentGen
{
	/// <summary>
	/// Writes the game's placeholder content from a plain manifest: blank textures, silent sounds,
	/// plain fonts rasterized from a TTF, pass-through effects that declare the game's parameters,
	/// CSV tables as XNB, the game's binary data tables (.ser), and the XACT engine/wave bank/sound
	/// bank files for music.
	///
	/// Usage: dotnet run --project tools/ContentGen -- [manifest] [output folder]
	/// (defaults: tools/ContentGen/manifest.txt and Chasm/Content, relative to the current
	/// folder). Every line of the manifest is one asset: name, type, then key=value parameters.
	/// See manifest.txt for the format.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			var manifestPath = args.Length > 0 ? args[0] : "tools/ContentGen/manifest.txt";
			var outputRoot = args.Length > 1 ? args[1] : "Chasm/Content";
			var baseDir = Path.GetDirectoryName(Path.GetFullPath(manifestPath));

			var count = 0;
			var lineNumber = 0;
			foreach (var rawLine in File.ReadAllLines(manifestPath)) {
				lineNumber++;
				var line = rawLine.Trim();
				if (line.Length == 0 || line[0] == '#') {
					continue;
				}
				var tokens = Tokenize(line);
				if (tokens.Count < 2) {
					Console.Error.WriteLine("{0}:{1}: expected a name and a type", manifestPath, lineNumber);
					return 1;
				}
				var entry = new Entry(tokens[0], tokens[1], baseDir);
				for (var i = 2; i < tokens.Count; i++) {
					var eq = tokens[i].IndexOf('=');
					if (eq <= 0) {
						Console.Error.WriteLine("{0}:{1}: parameter '{2}' is not key=value", manifestPath, lineNumber, tokens[i]);
						return 1;
					}
					entry.Add(tokens[i].Substring(0, eq), tokens[i].Substring(eq + 1));
				}
				try {
					foreach (var file in Build(entry)) {
						var path = Path.Combine(outputRoot, file.Key);
						Directory.CreateDirectory(Path.GetDirectoryName(path));
						File.WriteAllBytes(path, file.Value);
						count++;
					}
				} catch (Exception e) {
					Console.Error.WriteLine("{0}:{1}: {2}", manifestPath, lineNumber, e.Message);
					return 1;
				}
			}
			Console.WriteLine("Wrote {0} files under {1}", count, outputRoot);
			return 0;
		}

		/// <summary>
		/// The files one entry makes, keyed by their path under the output folder.
		/// </summary>
		static IEnumerable<KeyValuePair<string, byte[]>> Build(Entry entry)
		{
			var xnb = entry.Name + ".xnb";
			switch (entry.Type) {
			case "texture":
				yield return Pair(xnb, Assets.Texture(entry));
				break;
			case "sound":
				yield return Pair(xnb, Assets.Sound(entry));
				break;
			case "font":
				yield return Pair(xnb, FontBuilder.Build(entry));
				break;
			case "effect":
				yield return Pair(xnb, Mgfx.BuildXnb(entry));
				break;
			case "csv":
				yield return Pair(xnb, Assets.Csv(entry));
				break;
			case "ser":
				yield return Pair(entry.Name + ".ser", Tables.Ser(entry));
				break;
			case "particles":
				yield return Pair(entry.Name + ".json.bin", Particles.Build(entry));
				break;
			case "xact":
				foreach (var file in Xact.Build(entry)) {
					yield return Pair(Path.Combine(entry.Name, file.Key), file.Value);
				}
				break;
			default:
				throw new InvalidDataException("unknown type '" + entry.Type + "'");
			}
		}

		static KeyValuePair<string, byte[]> Pair(string path, byte[] data)
		{
			return new KeyValuePair<string, byte[]>(path, data);
		}

		/// <summary>
		/// Splits on blanks; a double-quoted run (which may hold blanks) is one token without its
		/// quotes.
		/// </summary>
		static List<string> Tokenize(string line)
		{
			var tokens = new List<string>();
			var current = new StringBuilder();
			var inQuotes = false;
			var any = false;
			foreach (var c in line) {
				if (c == '"') {
					inQuotes = !inQuotes;
					any = true;
				} else if (char.IsWhiteSpace(c) && !inQuotes) {
					if (any) {
						tokens.Add(current.ToString());
						current.Clear();
						any = false;
					}
				} else {
					current.Append(c);
					any = true;
				}
			}
			if (any) {
				tokens.Add(current.ToString());
			}
			return tokens;
		}
	}

	/// <summary>
	/// One manifest line: the asset's name under Content (no extension, '/' separated), its type
	/// and its parameters. A parameter may be given more than once (e.g. param=).
	/// </summary>
	public class Entry
	{
		readonly List<KeyValuePair<string, string>> m_parameters = new List<KeyValuePair<string, string>>();

		public string Name { get; private set; }
		public string Type { get; private set; }
		/// <summary>
		/// The manifest's folder; relative source files are found from here.
		/// </summary>
		public string BaseDir { get; private set; }

		public Entry(string name, string type, string baseDir)
		{
			Name = name.Replace('\\', '/');
			Type = type;
			BaseDir = baseDir;
		}

		public void Add(string key, string value)
		{
			m_parameters.Add(new KeyValuePair<string, string>(key, value));
		}

		public string Get(string key, string fallback = null)
		{
			string value = fallback;
			foreach (var p in m_parameters) {
				if (p.Key == key) {
					value = p.Value;
				}
			}
			return value;
		}

		public int GetInt(string key, int fallback)
		{
			var value = Get(key);
			return value == null ? fallback : int.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		public List<string> GetAll(string key)
		{
			var values = new List<string>();
			foreach (var p in m_parameters) {
				if (p.Key == key) {
					values.Add(p.Value);
				}
			}
			return values;
		}

		/// <summary>
		/// A comma-separated parameter as a list (empty when absent).
		/// </summary>
		public List<string> GetList(string key)
		{
			var values = new List<string>();
			foreach (var value in GetAll(key)) {
				foreach (var part in value.Split(',')) {
					if (part.Length > 0) {
						values.Add(part);
					}
				}
			}
			return values;
		}

		public string SourcePath(string key)
		{
			var value = Get(key);
			if (value == null) {
				return null;
			}
			return Path.IsPathRooted(value) ? value : Path.Combine(BaseDir, value);
		}
	}
}
