/*
 * Shows a banner announcing a collected powerup while the world is paused. Initialize fades the
 * music out and starts a short opening animation. For the first three seconds Update ignores
 * input; after that, any button fades the music back in and closes the screen. Draw grows a band
 * from its centre line, and the name and description only appear once the band is fully open.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Gameplay;
using Chasm.Menus.UI;

namespace Chasm.Menus
{
	public class PowerupMenu : MenuScreen
	{
		/// <summary>
		/// True until openTime reaches its 0.5 second total.
		/// </summary>
		public bool IsOpening
		{
			get
			{
				return this.openTime < 0.5f;
			}
		}

		public bool Active { get; set; }

		public bool DrawCovered
		{
			get
			{
				return true;
			}
		}

		public bool PausesWorld
		{
			get
			{
				return true;
			}
		}

		public void Update(float elapsed, bool focused)
		{
			// openTime rises by the frame time and is clamped at 0.5, so the band height stops
			// exactly at full.
			if (this.openTime < 0.5f)
			{
				this.openTime += elapsed;
				if (this.openTime >= 0.5f)
				{
					this.openTime = 0.5f;
				}
			}
			// The early return swallows all input until three seconds have passed since
			// Initialize.
			if (this.lockoutTime < 3f)
			{
				this.lockoutTime += elapsed;
				return;
			}
			if (GlobalShare.InputState.PressedAnyButton)
			{
				GlobalShare.MusicPlayer.FadeIn(0.3f);
				SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select, 0f);
				this.Active = false;
			}
		}

        public void Draw(SpriteBatch sb, float opacity)
        {
            Point p = new Point(200, 39);
            int num = (int)GlobalShare.Font_Regular.MeasureString(this.item.Description).X;
            int num2 = 8;
            // The box is 200 pixels wide, or the description width plus 8 pixels of padding on
            // each side if that is wider. For example, 230 pixels of text gives a 246 pixel box.
            if (num + num2 * 2 > p.X)
            {
                p.X = num + num2 * 2;
            }
            Point point = new Point(GlobalShare.NativeResolution.X / 2 - p.X / 2, 60);
            Rectangle rectangle = new Rectangle(point.X, point.Y, p.X, p.Y);
            // The band height grows with openTime/0.5 around the middle row at y 79. At the
            // starting openTime of 0.1 the band is 39 × 0.2, truncated to 7 pixels.
            int num3 = (int)((float)rectangle.Height * (this.openTime / 0.5f));
            int num4 = point.Y + p.Y / 2;
            MessageBox.DrawBand(sb, new Point(rectangle.X, num4 - num3 / 2), new Point(rectangle.Width, num3), false, 1f);
            if (!this.IsOpening)
            {
                DrawStringHelper.DrawCenterAligned(sb, GlobalShare.Font_Large_Bold, this.item.DisplayName, new Vector2((float)(GlobalShare.NativeResolution.X / 2), (float)(point.Y + 6)), ColorPalette.UIBlack, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                DrawStringHelper.DrawCenterAligned(sb, GlobalShare.Font_Large_Bold, this.item.DisplayName, new Vector2((float)(GlobalShare.NativeResolution.X / 2), (float)(point.Y + 5)), ColorPalette.UIPinkText, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                DrawStringHelper.DrawCenterAligned(sb, GlobalShare.Font_Regular, this.item.Description, new Vector2((float)(GlobalShare.NativeResolution.X / 2), (float)(point.Y + 21)), Color.Black, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                DrawStringHelper.DrawCenterAligned(sb, GlobalShare.Font_Regular, this.item.Description, new Vector2((float)(GlobalShare.NativeResolution.X / 2), (float)(point.Y + 20)), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            }
        }

        public void Initialize(Item powerup)
        {
            this.item = powerup;
            this.lockoutTime = 0f;
            // Starting at 0.1 rather than 0 makes the band visible on the first frame.
            this.openTime = 0.1f;
            GlobalShare.MusicPlayer.FadeOut(0.3f);
            SoundHelper.Play(SoundNames.PICKUP_POWERUP, 1f, 0f);
        }

        public PowerupMenu()
        {
        }

        private const float lockoutTimeMax = 3f;

        private const float openTimeTotal = 0.5f;

        private Item item;

        private float lockoutTime;

        private float openTime;
    }
}
