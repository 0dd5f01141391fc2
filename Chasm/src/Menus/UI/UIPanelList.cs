/*
 * A panel that holds a list of child components and passes reset, update and draw on to them.
 * Children update in list order before the panel's own update, and they draw after the panel's own
 * draw in reverse list order, so the first child ends up on top. Inactive children are still
 * updated but are skipped when drawing. Reset deactivates and disables every child.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Menus.UI
{
    public class UIPanelList : UIPanel
    {
        public List<UIComponent> Children { get; set; }

        public UIPanelList()
        {
            Children = new List<UIComponent>();
        }

        internal override void Reset()
        {
            base.Reset();

            foreach (UIComponent component in Children)
            {
                component.Active = false;
                component.Enabled = false;
            }
        }

        public override void Update(float elapsedTime, bool focused)
        {
            UpdateChildren(elapsedTime, focused);
            base.Update(elapsedTime, focused);
        }

        public virtual void UpdateChildren(float elapsed, bool focused)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                UIComponent component = Children[i];
                component.Update(elapsed, focused);
            }
        }

        public virtual void DrawChildren(SpriteBatch spriteBatch, float opacity)
        {
            // The reverse loop draws index 0 last, so earlier children cover later ones.
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                UIComponent component = Children[i];

                if (!component.Active)
                {
                    continue;
                }

                component.Draw(spriteBatch, opacity);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float opacity)
        {
            base.Draw(spriteBatch, opacity);
            DrawChildren(spriteBatch, opacity);
        }
    }
}
