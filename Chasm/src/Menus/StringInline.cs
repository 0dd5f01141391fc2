using Microsoft.Xna.Framework;

namespace Chasm
{
    /// <summary>
    /// One run of text on a StringLine, drawn in a single colour. Offset is the run's x position in
    /// pixels from the start of its line.
    /// </summary>
    public class StringInline
    {
        public string Text { get; set; }

        public int Offset { get; set; }

        public Color Color { get; set; }
    }
}
