/*
 * Plays a timed full-screen credits page on black, then hands off to the rank screen. Show resets
 * the clock and alpha, and fills the credit lines only if none are set yet. Update fades the text
 * in over the first 2 seconds and fades it out from 9 seconds. From 10 seconds on it calls
 * ShowRank. Draw centers each line at x 192 in 12-pixel steps, using a font chosen by the line
 * index.
 */
using welsalor.common;
using Chasm.Gameplay;
using Chasm.Menus.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Chasm.Menus
{
	public class VitaCreditsScreen : UIPanel
	{
		public override bool PausesWorld
		{
			get
			{
				return true;
			}
		}
		public void Show()
		{
			Active = true;
			alpha = 0f;
			Elapsed = 0f;
			if (vitaCredits == null || vitaCredits.Length < 1)
			{
				vitaCredits = new string[]
				{
					"Sony Interactive Entertainment America",
					"",
					"Senior Producer, Third Party Production",
					"Alex Morgan",
					"",
					"Account Manager, Developer Relations",
					"Sam Rivera",
					"",
					"Senior Manager, Partner Alliance",
					"Jordan Blake",
					"",
					"Release Manager, Publisher Relations",
					"Casey Lund",
				};
			}
		}
		public override void Update(float elapsedTime, bool focused)
		{
			if (Active)
			{
				Elapsed += elapsedTime;
				// Fade-in: at 1 second, alpha = 1 / 2 = 0.5. Between 2 and 9 seconds alpha keeps
				// its last value.
				if (Elapsed <= 2f)
				{
					alpha = Elapsed / 2f;
					if (alpha > 1f)
					{
						alpha = 1f;
					}
				}
				if (Elapsed >= 9f)
				{
					// Fade-out: at 9 seconds this gives 1 - 1/2 = 0.5, and at 10 seconds it gives
					// 0, clamped at 0 after that.
					alpha = 1f - (Elapsed - 8f) / 2f;
					if (alpha < 0f)
					{
						alpha = 0f;
					}
				}
				// The handoff is checked on every frame while the panel is active, not just once.
				if (Elapsed >= 10f)
				{
					GlobalShare.Menus.ShowRank();
				}
			}
			base.Update(elapsedTime, focused);
		}
		public override void Draw(SpriteBatch spriteBatch, float opacity)
		{
			// Draw ignores the opacity argument and uses its own alpha for the text over an opaque
			// black screen.
			spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), Color.Black);
			int y = 30;
			int lineHeight = 12;
			for (int i = 0; i < vitaCredits.Length; i++)
			{
				if (i == 0)
				{
					DrawStringHelper.DrawCenterAligned(spriteBatch, GlobalShare.Font_Large_Bold, vitaCredits[i], new Vector2(192f, (float)y), Color.White * alpha);
				}
				else
				{
					int line = i;
					if (line == 3 || line == 6 || line == 9 || line == 12)
					{
						DrawStringHelper.DrawCenterAligned(spriteBatch, GlobalShare.Font_Regular, vitaCredits[i], new Vector2(192f, (float)y), Color.White * alpha);
					}
					else
					{
						DrawStringHelper.DrawCenterAligned(spriteBatch, GlobalShare.Font_Regular_Bold, vitaCredits[i], new Vector2(192f, (float)y), Color.White * alpha);
					}
				}
				y += lineHeight;
			}
		}
		private float Elapsed;
		private float alpha;
		private string[] vitaCredits;
	}
}
