/*
 * Holds one menu entry's label, the action it runs and its pixel width. The width stays 0 until
 * measured, unless a font is passed to the constructor.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Menus
{
    public class MainMenuItem
    {
        public string Name;

        public Action Action;

        public int length;

        public MainMenuItem(string name, Action a, SpriteFont font)
        {
            length = (int)font.MeasureString(name).X;
            Action = a;
            Name = name;
        }

        public MainMenuItem(string name, Action a)
        {
            Action = a;
            Name = name;
        }
    }
}
