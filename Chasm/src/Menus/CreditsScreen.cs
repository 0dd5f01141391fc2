/*
 * Shows the end credits as centred lines on a black screen and scrolls them up one pixel each time
 * 0.04 seconds of update time has built up. Once the text has scrolled far enough, it hands over
 * to the rank screen. Show resets the start position and plays the credits song.
 */
using Chasm.Gameplay;
using Chasm.Menus.UI;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Chasm.Util;
using welsalor.common;
using welsalor.common.Graphics;

namespace Chasm.Menus
{
	public class CreditsScreen : UIPanel
	{
		private StringStore _creditText;
		/// <summary>
		/// Screen-space y of the first credit line. It starts at 200 and only decreases, so lower
		/// values mean the text has moved further up.
		/// </summary>
		private int scrollingY;
		private float scrollTimer;
		private float Elapsed;

		public override bool PausesWorld
		{
			get
			{
				return true;
			}
		}

		public CreditsScreen()
		{
			_creditText = Database.StringStores["Credits"];
		}

		public void Show()
		{
			Active = true;
			scrollingY = 200;

			GlobalShare.MusicPlayer.PlaySong("endcredits");
		}

		public override void Update(float elapsedTime, bool focused)
		{
			if (Active)
			{
				Elapsed += elapsedTime;

				scrollTimer += elapsedTime;
				// The timer resets to zero rather than subtracting the step, so any overshoot in a
				// frame is dropped. The 2706 steps from 200 to below -2505 take at least 108
				// seconds.
				if (scrollTimer >= 0.04f)
				{
					scrollTimer = 0f;
					scrollingY--;
				}

				if (scrollingY < -2505)
					GlobalShare.Menus.ShowRank();
			}
			base.Update(elapsedTime, focused);
		}

		public override void Draw(SpriteBatch spriteBatch, float opacity)
		{
			spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), Color.Black);

			int y = 0;
			foreach (var stringLine in _creditText.StringLines)
			{
				foreach (var inline in stringLine.Inlines)
				{
					float x = GlobalShare.NativeResolution.X/2 - GlobalShare.Font_Large.MeasureString(inline.Text).X / 2;
					spriteBatch.DrawString(GlobalShare.Font_Large, inline.Text, new Vector2((int)x, y + scrollingY), new Color(230, 220, 205));
					// Each inline takes 10 pixels. A line with no inlines still adds 10, which
					// leaves a blank gap.
					y += 10;
				}

				if (stringLine.Inlines.Count == 0)
					y += 10;
			}

		    if (GlobalShare.Debug)
		    {
                spriteBatch.DrawString(GlobalShare.Font_Small, scrollingY.ToString(), new Vector2(0,0), Color.White);
            }
		}
	}
}
