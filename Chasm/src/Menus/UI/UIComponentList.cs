/*
 * Groups child components under one component: Update forwards to every child whether active or
 * not, Reset deactivates and disables all children, and Draw skips inactive children while drawing
 * from the last child to the first, so earlier children end up on top.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;


namespace Chasm.Menus.UI;

public class UIComponentList : UIComponent
{
    public List<UIComponent> Children { get; set; }

    public UIComponentList()
    {
        Children = new List<UIComponent>();
    }

    internal override void Reset()
    {
        base.Reset();

        foreach (var child in Children)
        {
            child.Active = false;
            child.Enabled = false;
        }
    }

    public override void Update(float elapsedTime, bool focused)
    {
        base.Update(elapsedTime, focused);

        for (var i = 0; i < Children.Count; i++)
        {
            var item = Children[i];
            item.Update(elapsedTime, focused);
        }
    }

    public override void Draw(SpriteBatch spriteBatch, float opacity)
    {
        base.Draw(spriteBatch, opacity);

        for (var u = Children.Count - 1; u >= 0; u--)
        {
            var item = Children[u];

            if (!item.Active) continue;

            item.Draw(spriteBatch, opacity);
        }
    }
}
