/*
 * Drives a full-screen color flash. Add starts a 0.08 s flash and sets optional repeats, Update
 * counts the timers down and starts the flash again Frequency times a second until Repeats runs
 * out, and Draw covers the native resolution with the color while a flash is live.
 */
namespace Chasm.Graphics
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using welsalor.common.Scripting.Attributes;

    [ScriptEntity(true)]
    public class StrobeManager
    {
        public Color Color;
        public float FlashRemaining;
        public float TotalTime;

        public int Repeats;
        public float RepeatRemaining;
        public int Frequency;

        public int frameDrawCount;

        public void Update(float elapsed)
        {
            // The flash time can go below zero; Draw only checks for a value above zero.
            if (FlashRemaining > 0)
                FlashRemaining -= elapsed;

            if (Repeats > 0)
            {
                RepeatRemaining -= elapsed;
                if (RepeatRemaining <= 0)
                {
                    Repeats--;
                    FlashRemaining = TotalTime;
                    // For example, Frequency 4 spaces the flashes 0.25 s apart.
                    RepeatRemaining = 1f / Frequency;
                }
            }
        }

        public void Add()
        {
            Add(Color.White, 0, 0);
        }

        public void Add(Color c)
        {
            Add(c, 0, 0);
        }

        public void Add(Color c, int repeats, int frequency)
        {
            Color = c;
            TotalTime = .08f;
            FlashRemaining = TotalTime;
            Repeats = repeats;
            Frequency = frequency;
            // Float division by a zero frequency gives infinity instead of throwing; with zero
            // repeats, Update never reads it.
            RepeatRemaining = 1f / Frequency;
            frameDrawCount = 0;
        }

        public void Draw(SpriteBatch sb)
        {
            // The global strobe setting turns off drawing, while Update keeps running the timers.
            if (!GlobalShare.UseStrobes)
                return;

            if (FlashRemaining > 0)
            {
                var oddFrame = true;
                frameDrawCount++;
                sb.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), Color * (oddFrame ? TotalTime / FlashRemaining : 1));
            }
        }
    }
}
