using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Util
{
	/// <summary>
	/// Debug overlay: named values grouped by category, listed at the top left, and text labels
	/// at positions given in output (window) pixels. Callers set the values during update; the
	/// overlay is drawn over the scaled output and then cleared, so each frame shows what was
	/// set since the last one.
	/// </summary>
	public class DebugDrawer
	{
		readonly Dictionary<string, Dictionary<string, string>> m_values = new Dictionary<string, Dictionary<string, string>>();
		readonly List<KeyValuePair<Vector2, string>> m_labels = new List<KeyValuePair<Vector2, string>>();

		public void ShowValue(string category, string name, object value)
		{
			Dictionary<string, string> values;
			if (!m_values.TryGetValue(category, out values)) {
				values = new Dictionary<string, string>();
				m_values.Add(category, values);
			}
			values[name] = value == null ? "null" : value.ToString();
		}

		public void ShowValue(Vector2 position, string text)
		{
			m_labels.Add(new KeyValuePair<Vector2, string>(position, text));
		}

		public void Clear()
		{
			m_values.Clear();
			m_labels.Clear();
		}

		/// <summary>
		/// Draws and then clears the overlay. The sprite batch must already be begun.
		/// </summary>
		public void Draw(SpriteBatch sb, SpriteFont font)
		{
			if (font != null) {
				float y = 4;
				foreach (var category in m_values) {
					sb.DrawString(font, category.Key, new Vector2(4, y), Color.Yellow);
					y += font.LineSpacing;
					foreach (var value in category.Value) {
						sb.DrawString(font, value.Key + ": " + value.Value, new Vector2(12, y), Color.White);
						y += font.LineSpacing;
					}
				}
				foreach (var label in m_labels) {
					sb.DrawString(font, label.Value, label.Key, Color.White);
				}
			}
			Clear();
		}
	}
}
