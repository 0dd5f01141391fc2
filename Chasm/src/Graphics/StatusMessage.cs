/*
 * Shows a right-aligned status line stacked up from the bottom of the safe zone, either plain text
 * or, after SetGold, a money icon with '+value'. Update scrolls and fades it like the achievement
 * toast but over 2 seconds, returning false when it should be removed, and Draw renders a
 * stretched panel behind the text. Gold text lives in the shared Utility.Stringbuilder, so it is
 * rebuilt right before each use.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Chasm.Gameplay;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm.Graphics
{
    public struct StatusMessage
    {
        public const float MaxDisplay = 2.0f;
        public const int Height = 14;
        private const float fadeOutTime = 0.5f;

        /// <summary>
        /// The message being displayed.
        /// </summary>
        public string Message;

        /// <summary>
        /// The color of the message.
        /// </summary>
        public Color Color;

        /// <summary>
        /// The position to draw the message at.
        /// </summary>
        public Vector2 Position;

        /// <summary>
        /// The height that this message will rest at after scrolling.
        /// </summary>
        public float TargetY;

        /// <summary>
        /// The amount of time this message has been visible.
        /// </summary>
        private float elapsed;

        /// <summary>
        /// The length of the message.
        /// </summary>
        private int length;

        /// <summary>
        /// The current alpha value of this message.
        /// </summary>
        private float alpha;

        /// <summary>
        /// The time in seconds after which this message will begin fading out.
        /// </summary>
        private float fadeOutWait;


        public bool IsGold;

		public int Value;

        public void Initialize(string message, float y, Color color)
        {
            Message = message;
            Color = color;
            length = (int)GlobalShare.Font_Large.MeasureString(message).X;
            // Right-aligned 3 pixels inside the safe zone: with Right 1200 and text 80 wide, X is
            // 1117. y is the offset up from the bottom.
            Position = new Vector2(GlobalShare.Safezone.Right - length - 3, GlobalShare.Safezone.Bottom - y - 1);
            TargetY = Position.Y;
            elapsed = 0;
            alpha = 1;
            // Cleared so a reused struct drops any earlier gold state.
            IsGold = false;
			Value = 0;
        }

        public bool Update(float elapsedTime)
        {
            elapsed += elapsedTime;
            if (elapsed > MaxDisplay)
                return false;

            // Moves down one pixel per call; a message below its target snaps to it.
            if (TargetY > Position.Y)
                Position.Y++;
            else if (Position.Y > TargetY)
                Position.Y = TargetY;
            fadeOutWait = MaxDisplay - fadeOutTime;

            // Fading starts at 1.5 seconds, so at 1.75 alpha is 0.5.
            if (elapsed >= fadeOutWait)
                alpha = 1.0f - (elapsed - fadeOutWait) / (MaxDisplay - fadeOutWait);

            return true;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Three-slice panel from the button-panel image: a 4-pixel left cap, the 1-pixel
            // source column at rect.X + 5 stretched over length + 1, and the left cap mirrored as
            // the right cap, spanning X - 5 to X + length + 4.
            var rect = Database.TextureAtlas["UI/ui_buttonpanel"].SrcRect;
            spriteBatch.Draw(Database.TextureAtlas["UI/ui_buttonpanel"].Wrap.Texture, new Rectangle((int)Position.X - 5, (int)Position.Y - 2, 4, 17), new Rectangle(rect.X, rect.Y, 4, 17), Color.White * alpha, 0, Vector2.Zero, SpriteEffects.None, 1.0f);
            spriteBatch.Draw(Database.TextureAtlas["UI/ui_buttonpanel"].Wrap.Texture, new Rectangle((int)Position.X - 1, (int)Position.Y - 2, length + 1, 17), new Rectangle(rect.X + 5, rect.Y, 1, 17), Color.White * alpha);
            spriteBatch.Draw(Database.TextureAtlas["UI/ui_buttonpanel"].Wrap.Texture, new Rectangle((int)Position.X + length, (int)Position.Y - 2, 4, 17), new Rectangle(rect.X, rect.Y, 4, 17), Color.White * alpha, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 1.0f);

            int x = (int)Position.X;
            if (IsGold)
            {
                spriteBatch.Draw(Database.TextureAtlas["UI/ui_pause_icon_money"].Wrap.Texture, new Vector2(Position.X, Position.Y + 2), Database.TextureAtlas["UI/ui_pause_icon_money"].SrcRect, Color.White * alpha);
                // Text sits 12 pixels right of the icon, the same 12 that SetGold adds to length.
                x += 12;
                FillBuilder();
                spriteBatch.DrawString(GlobalShare.Font_Large, welsalor.common.Utility.Stringbuilder, new Vector2(x, (int)Position.Y), Color * alpha, ColorPalette.TextShadowColor * alpha);
            }
            else
                spriteBatch.DrawString(GlobalShare.Font_Large, Message, new Vector2(x, (int)Position.Y), Color * alpha, ColorPalette.TextShadowColor * alpha);
        }

        /// <summary>
        /// Rebuilds the shared builder as '+' then Value, for example '+250'; does nothing for
        /// plain messages.
        /// </summary>
        private void FillBuilder()
        {
            if (IsGold)
            {
                welsalor.common.Utility.ClearStringbuilder();
                welsalor.common.Utility.Stringbuilder.Append('+');
                welsalor.common.Utility.Stringbuilder.AppendWithoutGarbage(Value);
            }
        }

		internal void SetGold(int value)
		{
			IsGold = true;
			Value = value;
			FillBuilder();
			// Measures the gold text plus the 12-pixel icon, re-aligns X to the right while
			// keeping Y, and restarts the timer so the message shows for a full 2 seconds again.
			length = (int)GlobalShare.Font_Large.MeasureString(welsalor.common.Utility.Stringbuilder).X + 12;
			Position.X = GlobalShare.Safezone.Right - length - 3;
			elapsed = 0;
			alpha = 1;
		}
    }
}
