using System.Collections.Generic;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Chasm
{
	/// <summary>
	/// Draws the button prompt of an input action: the gamepad button in the chosen controller
	/// style ("UI/ui_gamepad_&lt;button&gt;" plus "_sony", "_sonyv" or "_switch" in the texture atlas)
	/// or, on the keyboard, the mapped key on a key cap ("UI/ui_keyboardkey").
	/// </summary>
	public static class ButtonHelper
	{
		public enum ButtonStyle
		{
			Microsoft,
			Sony,
			SonyVita,
			Nintendo,
			/// <summary>
			/// Letter buttons (the options' "letters" choice).
			/// </summary>
			Text = Microsoft,
			/// <summary>
			/// Shape buttons (the options' "shapes" choice).
			/// </summary>
			Shapes = Sony,
		}

		public static ButtonStyle Style = ButtonStyle.Microsoft;

		static readonly Dictionary<InputAction, string> m_keyLabels = new Dictionary<InputAction, string>();

		/// <summary>
		/// Re-reads the key labels from the current keyboard mapping.
		/// </summary>
		public static void RefreshKeys()
		{
			m_keyLabels.Clear();
			foreach (var mapping in GlobalShare.InputState.KeyboardMappings) {
				m_keyLabels[mapping.Key] = KeyLabel(mapping.Value);
			}
		}

		static string KeyLabel(Keys key)
		{
			if (key >= Keys.D0 && key <= Keys.D9) {
				return (key - Keys.D0).ToString();
			}
			if (key >= Keys.NumPad0 && key <= Keys.NumPad9) {
				return (key - Keys.NumPad0).ToString();
			}
			return key.ToString();
		}

		/// <summary>
		/// The label of the key the action is mapped to.
		/// </summary>
		public static string GetMappedKey(InputAction action)
		{
			string label;
			if (m_keyLabels.TryGetValue(action, out label)) {
				return label;
			}
			return KeyLabel(GlobalShare.InputState.GetKey(action));
		}

		/// <summary>
		/// Draws the mapped key's label at the position.
		/// </summary>
		public static void DrawKeyLabel(SpriteBatch sb, Vector2 position, InputAction action, SpriteFont font, float opacity)
		{
			sb.DrawString(font, GetMappedKey(action), position, ColorPalette.UIBlack * opacity);
		}

		static string StyleSuffix
		{
			get
			{
				switch (Style) {
					case ButtonStyle.Sony: return "_sony";
					case ButtonStyle.SonyVita: return "_sonyv";
					case ButtonStyle.Nintendo: return "_switch";
					default: return string.Empty;
				}
			}
		}

		static string ButtonName(Buttons button)
		{
			switch (button) {
				case Buttons.LeftShoulder: return "lb";
				case Buttons.RightShoulder: return "rb";
				default: return button.ToString().ToLowerInvariant();
			}
		}

		/// <summary>
		/// Draws the prompt of the action, then the text after it. With centered the glyph is
		/// centred on the position, else its top left is there. Returns the width used.
		/// </summary>
		public static int DrawButton(SpriteBatch sb, Vector2 position, InputAction action, SpriteFont font, Color color, string text, float opacity = 1f, bool centered = false)
		{
			Buttons button;
			int glyphWidth;
			if (GlobalShare.InputState.InputType == InputType.Gamepad && GlobalShare.InputState.ControllerMappings.TryGetValue(action, out button)) {
				var glyph = Database.TextureAtlas["UI/ui_gamepad_" + ButtonName(button) + StyleSuffix];
				var topLeft = centered ? position - glyph.SrcRect.Dimensions().ToVector2() / 2f : position;
				glyph.Draw(sb, topLeft.Truncate(), Color.White * opacity);
				glyphWidth = glyph.SrcRect.Width;
			} else {
				var label = GetMappedKey(action);
				var cap = Database.TextureAtlas["UI/ui_keyboardkey"];
				var labelSize = font.MeasureString(label);
				var size = new Point(System.Math.Max(cap.SrcRect.Width, (int)labelSize.X + 4), cap.SrcRect.Height);
				var topLeft = centered ? position - size.ToVector2() / 2f : position;
				sb.Draw(cap.Wrap.Texture, new Rectangle((int)topLeft.X, (int)topLeft.Y, size.X, size.Y), cap.SrcRect, Color.White * opacity);
				sb.DrawString(font, label, new Vector2((int)(topLeft.X + (size.X - labelSize.X) / 2), (int)topLeft.Y), ColorPalette.UIBlack * opacity);
				glyphWidth = size.X;
			}
			if (string.IsNullOrEmpty(text)) {
				return glyphWidth;
			}
			var textLeft = centered ? position.X + glyphWidth / 2f + 2 : position.X + glyphWidth + 2;
			sb.DrawString(font, text, new Vector2((int)textLeft, (int)(centered ? position.Y - font.LineSpacing / 2f : position.Y)), color * opacity);
			return glyphWidth + 2 + (int)font.MeasureString(text).X;
		}
	}
}
