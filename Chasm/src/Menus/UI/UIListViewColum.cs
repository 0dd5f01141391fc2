/*
 * Holds one list view column's settings: its name, its length and whether its border is drawn, all
 * set by the constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Util;
using welsalor.common;
using welsalor.common.Graphics;
using Chasm.Gameplay;

namespace Chasm.Menus.UI
{
    public struct UIListViewColum
    {
        public string Name;
        public int Length;
        public bool DrawBorder;
        public UIListViewColum(string name, int length, bool border)
        {
            Name = name;
            Length = length;
            DrawBorder = border;
        }
    }
}
