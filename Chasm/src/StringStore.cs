using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Graphics;

namespace Chasm
{
	/// <summary>
	/// Which background a note page is drawn on.
	/// </summary>
	public enum NoteStyle
	{
		Journal,
		Note,
	}

	/// <summary>
	/// The font and background a StringStore is drawn with. Texture.Wrap is null when the store
	/// has no background.
	/// </summary>
	public class StringStoreInfo
	{
		public SpriteFont Font;
		public string AtlasKey;
		public AtlasTexture Texture = new AtlasTexture(null, Rectangle.Empty);
	}

	/// <summary>
	/// A text laid out into lines of coloured runs, parsed from markup:
	/// plain text; &lt;br&gt; breaks the line; &lt;n w:120&gt;...&lt;/n&gt; wraps the text inside at 120
	/// pixels; &lt;c v:ff8000&gt;...&lt;/c&gt; colours the text inside (RRGGBB);
	/// &lt;shadow v:RRGGBB&gt; sets the "Shadow Color"; &lt;t k:UI/ui_sign_paper&gt; sets the background
	/// (an atlas key, else a content texture); &lt;b&gt; draws the store in the bold font.
	/// </summary>
	public class StringStore
	{
		/// <summary>
		/// Pixels from one line to the next, as the dialogue bubbles draw them.
		/// </summary>
		public const int LineHeight = 11;

		public List<StringLine> StringLines = new List<StringLine>();
		public StringStoreInfo CustomInfo = new StringStoreInfo();
		public Dictionary<string, Color> Colors = new Dictionary<string, Color>();
		public string Category;
		public NoteStyle Style;
		/// <summary>
		/// Number of characters, for typing the text out one at a time.
		/// </summary>
		public int Length;
		public int Width;
		public int Height;

		/// <summary>
		/// A named colour of the store; text colours default to white and the shadow to the
		/// palette's text shadow.
		/// </summary>
		public static Color ParseColor(string name, StringStore store)
		{
			Color color;
			if (store != null && store.Colors.TryGetValue(name, out color)) {
				return color;
			}
			return name == "Shadow Color" ? ColorPalette.TextShadowColor : Color.White;
		}

		public static StringStore Load(SpriteFont font, SpriteFont boldFont, string markup, ContentManager content)
		{
			var store = new StringStore();
			store.CustomInfo.Font = font;
			var colors = new Stack<Color>();
			colors.Push(Color.White);
			var wraps = new Stack<int>();
			wraps.Push(0);

			var line = new StringLine();
			var run = new StringBuilder();
			int lineWidth = 0;

			Action endRun = () => {
				if (run.Length > 0) {
					line.Inlines.Add(new StringInline { Text = run.ToString(), Offset = lineWidth, Color = colors.Peek() });
					lineWidth += (int)store.CustomInfo.Font.MeasureString(run.ToString()).X;
					store.Length += run.Length;
					run.Clear();
				}
			};
			Action endLine = () => {
				endRun();
				store.StringLines.Add(line);
				store.Width = Math.Max(store.Width, lineWidth);
				line = new StringLine();
				lineWidth = 0;
			};

			int i = 0;
			while (i < markup.Length) {
				if (markup[i] == '<') {
					var close = markup.IndexOf('>', i);
					if (close > i) {
						var tag = markup.Substring(i + 1, close - i - 1).Trim();
						i = close + 1;
						var name = tag.Split(' ')[0];
						var value = TagValue(tag);
						switch (name) {
							case "br":
								endLine();
								break;
							case "n":
								endRun();
								int width;
								wraps.Push(int.TryParse(TagValue(tag), out width) ? width : 0);
								break;
							case "/n":
								endRun();
								if (wraps.Count > 1) wraps.Pop();
								break;
							case "c":
								endRun();
								colors.Push(ParseHex(value));
								break;
							case "/c":
								endRun();
								if (colors.Count > 1) colors.Pop();
								break;
							case "shadow":
								store.Colors["Shadow Color"] = ParseHex(value);
								break;
							case "t":
								store.CustomInfo.AtlasKey = value;
								AtlasTexture atlas;
								if (Database.TextureAtlas.TryGetValue(value, out atlas)) {
									store.CustomInfo.Texture = atlas;
								} else {
									var texture = content.Load<Texture2D>(value);
									store.CustomInfo.Texture = new AtlasTexture(new TextureWrap(texture), texture.Bounds);
								}
								break;
							case "b":
								store.CustomInfo.Font = boldFont;
								break;
						}
						continue;
					}
				}
				if (markup[i] == '\n') {
					endLine();
					i++;
					continue;
				}
				if (markup[i] == '\r') {
					i++;
					continue;
				}
				// A word goes whole onto the next line when it would pass the wrap width.
				var end = i;
				while (end < markup.Length && markup[end] != ' ' && markup[end] != '<' && markup[end] != '\n') end++;
				if (end == i) end++;
				var word = markup.Substring(i, end - i);
				var wrap = wraps.Peek();
				if (wrap > 0 && word != " " && (line.Inlines.Count > 0 || run.Length > 0)) {
					var width = lineWidth + (int)store.CustomInfo.Font.MeasureString(run.ToString() + word).X;
					if (width > wrap) {
						var text = run.ToString().TrimEnd(' ');
						run.Clear().Append(text);
						endLine();
					}
				}
				if (!(word == " " && run.Length == 0 && line.Inlines.Count == 0 && store.StringLines.Count > 0 && wrap > 0)) {
					run.Append(word);
				}
				i = end;
			}
			if (run.Length > 0 || line.Inlines.Count > 0 || store.StringLines.Count == 0) {
				endLine();
			}
			// Every line has at least one run, so callers can read its last one.
			foreach (var l in store.StringLines) {
				if (l.Inlines.Count == 0) {
					l.Inlines.Add(new StringInline { Text = string.Empty, Offset = 0, Color = Color.White });
				}
			}
			store.Height = store.StringLines.Count * LineHeight;
			return store;
		}

		/// <summary>
		/// The value after the colon of a tag such as "n w:100".
		/// </summary>
		static string TagValue(string tag)
		{
			var colon = tag.IndexOf(':');
			return colon < 0 ? string.Empty : tag.Substring(colon + 1).Trim();
		}

		static Color ParseHex(string hex)
		{
			int rgb;
			if (!int.TryParse(hex.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb)) {
				return Color.White;
			}
			return new Color((rgb >> 16) & 0xff, (rgb >> 8) & 0xff, rgb & 0xff);
		}
	}
}
