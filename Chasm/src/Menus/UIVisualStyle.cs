/*
 * Provides a base setting type with public layout fields and empty virtual hooks, and a setting
 * that cycles a VisualStyle value. UIVisualStyle's Update acts only while the setting is both
 * focused and active. Left or Right steps the value with wrap-around and then calls ValueChanged
 * if it is set. Draw puts the name at the setting's position and centers the value 113 pixels to
 * the right. Focused text pulses between two reds and is flanked by two arrows.
 */
using welsalor.common;
using Chasm.Gameplay;
using Chasm.Menus.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Chasm.Menus
{
	/// <summary>
	/// Base for menu settings. ActivateName returns an empty string, and the two hooks do nothing
	/// unless a subclass overrides them.
	/// </summary>
	public class UISetting : UIComponent
	{
		public virtual string ActivateName
		{
			get
			{
				return string.Empty;
			}
		}

		public virtual void ActivateButton()
		{
		}
		public virtual void Focused()
		{
		}
		public string Name;
		public int Height = 12;
		public string Value;
		public bool IsFocused;
		public Vector2 Offset;
		public bool Hidden;
		public string Category;
		public int ValueOffset;
	}
	public class UIVisualStyle : UISetting
	{
		private void ValueModified()
		{
			if (this.ValueChanged != null)
			{
				this.ValueChanged();
			}
		}
		public override void Update(float elapsedTime, bool focused)
		{
			base.Update(elapsedTime, focused);
			if (this.IsFocused && this.Active)
			{
				if (GlobalShare.InputState.MenuLeft)
				{
					// The code treats 0 and CRT as the ends of the range. Left from 0 wraps to
					// CRT, and Right from CRT wraps to Pixel. Any other press moves one step.
					if (this.Value == 0)
					{
						this.Value = VisualStyle.CRT;
					}
					else
					{
						this.Value = (VisualStyle)((int)(this.Value - 1));
					}
					this.ValueModified();
					// Returning here means a frame that reports both Left and Right applies only
					// Left.
					return;
				}
				if (GlobalShare.InputState.MenuRight)
				{
					if (this.Value == VisualStyle.CRT)
					{
						this.Value = VisualStyle.Pixel;
					}
					else
					{
						this.Value = (VisualStyle)((int)(this.Value + 1));
					}
					this.ValueModified();
				}
			}
		}
		public override void Draw(SpriteBatch spriteBatch, float opacity)
		{
			base.Draw(spriteBatch, opacity);
			Vector2 relativePosition = this.RelativePosition;
			float fade = opacity;
			Color color = Color.White;
			string text = this.Value.ToString();
			Vector2 textSize = GlobalShare.Font_Large.MeasureString(text);
			Vector2 halfSize = textSize / 2f;
			// Focused color is a lerp between the two reds by the absolute sine at 5 rad/s. The
			// left arrow is flipped and sits half the text width plus 7 pixels left of the value
			// center. The right arrow sits half the width plus 2 pixels to its right.
			if (this.IsFocused)
			{
				float pulse = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5.0));
				color = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, pulse) * fade;
				spriteBatch.Draw(Database.TextureAtlas["UI/npc_interact_arrow"].Wrap.Texture, new Vector2(relativePosition.X + this.ValueOffsetPosition - (halfSize.X + 7f), relativePosition.Y + 3f).Truncate(), new Rectangle?(Database.TextureAtlas["UI/npc_interact_arrow"].SrcRect), color, 0f, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 1f);
				spriteBatch.Draw(Database.TextureAtlas["UI/npc_interact_arrow"].Wrap.Texture, new Vector2(relativePosition.X + this.ValueOffsetPosition + (halfSize.X + 2f), relativePosition.Y + 3f).Truncate(), new Rectangle?(Database.TextureAtlas["UI/npc_interact_arrow"].SrcRect), color);
			}
			else
			{
				color = ColorPalette.UIRed * fade;
			}
			spriteBatch.DrawString(GlobalShare.Font_Large, this.Name, new Vector2(relativePosition.X, relativePosition.Y), this.IsFocused ? color : ColorPalette.UILightBlueText * fade, ColorPalette.TextShadowColor * fade);
			int valueCenter = (int)relativePosition.X + this.ValueOffsetPosition;
			// The value is centered on valueCenter by subtracting half its measured width.
			int x = valueCenter - (int)halfSize.X;
			spriteBatch.DrawString(GlobalShare.Font_Large, text, new Vector2((float)x, relativePosition.Y), this.IsFocused ? color : Color.White * fade, ColorPalette.TextShadowColor * fade);
		}
		public int ValueOffsetPosition = 113;
		/// <summary>
		/// This field hides the string Value of UISetting, so code holding the object as UISetting
		/// reads the base string, not the style.
		/// </summary>
		public VisualStyle Value;
		public Action ValueChanged;
	}

}
