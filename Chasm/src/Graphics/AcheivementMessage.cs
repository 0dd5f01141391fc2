/*
 * Shows an achievement toast at the bottom-left of the safe zone with the achievement's icon, name
 * and an unlocked line. Intialize measures and places it, Update advances it each frame and
 * returns false after 4 seconds so the owner can drop it, and Draw renders it with the current
 * alpha. As a struct, changes only stick if the caller updates the stored copy.
 */
using System.Text;
using welsalor.common;
using Chasm.Gameplay;
using Chasm.Menus.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Graphics
{
    public struct AcheivementMessage
    {
        public const float MaxDisplay = 4f;
        public const int Height = 32;
        private const float fadeOutTime = .5f;

        private Achievement _achievement;

        public Vector2 Position;

        public float TargetY;
        private float elapsed;

        public int Width;

        private float alpha;

        private float fadeOutWait;

        string UnlockText;

        public void Intialize(Achievement achievement, float y)
        {
            _achievement = achievement;
            UnlockText = achievement.Name + " " + Database.GetString("achievement_unlocked");

            Width = (int)GlobalShare.Font_Large_Bold.MeasureString(UnlockText).X + 12;
            // y is an offset up from the safe zone's bottom edge.
            Position = new Vector2(GlobalShare.Safezone.Left, GlobalShare.Safezone.Bottom - y - 1);
            TargetY = Position.Y;
            elapsed = 0;
            alpha = 1;
        }

        public bool Update(float elapsedTime)
        {
            elapsed += elapsedTime;
            if (elapsed > MaxDisplay)
                return false;

            // Moves down one pixel per call, whatever the frame time; a message below its target
            // snaps straight to it.
            if (TargetY > Position.Y)
                Position.Y++;
            else if (Position.Y > TargetY)
                Position.Y = TargetY;
            fadeOutWait = MaxDisplay - fadeOutTime;

            // Fades over the last half second: at 3.75 seconds alpha is 0.5.
            if (elapsed >= fadeOutWait)
                alpha = 1.0f - (elapsed - fadeOutWait) / (MaxDisplay - fadeOutWait);

            return true;
        }

        public void Draw(SpriteBatch sb)
        {
            MessageBox.DrawModel(sb, new Point((int)Position.X + 29, (int)Position.Y + 7), new Point(Width, 20), false, alpha, false, false);
            Database.GetAtlasTexture(_achievement.TextureName).Draw(sb, Position + new Vector2(1, 1), Color.White * alpha);
            sb.DrawString(GlobalShare.Font_Large_Bold, UnlockText, new Vector2((int)Position.X + 36, (int)Position.Y + 10), Color.White * alpha);
        }
    }
}
