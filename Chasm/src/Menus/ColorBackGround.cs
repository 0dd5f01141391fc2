/*
 * Paints an opaque black rectangle over the full native-resolution screen after the base component
 * draws, giving subclasses a solid backdrop.
 */
using Chasm.Menus.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Chasm.Menus;

public class ColorBackGround : UIComponent
{
    public override void Draw(SpriteBatch spriteBatch, float opacity)
    {
        base.Draw(spriteBatch, opacity);

        spriteBatch.Draw(GlobalShare.WhitePixel,
            new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), Color.Black);
    }
}
