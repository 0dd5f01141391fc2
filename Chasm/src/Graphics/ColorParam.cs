/*
 * Optional color override for one emitter in a group; Empty uses Index -1, which no preset index
 * ever matches.
 */
namespace Chasm.Graphics
{
    using Microsoft.Xna.Framework;

    public struct ColorParam
    {
        public int Index;
        public bool UseEndColor;
        public Color StartColor;
        public Color EndColor;

        public static ColorParam Empty = new ColorParam { Index = -1 };
    }
}
