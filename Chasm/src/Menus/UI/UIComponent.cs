/*
 * Base for menu elements: a virtual Active state, a relative position, an Enabled flag, and empty
 * Reset, Update and Draw hooks for subclasses to override; DrawCovered is always true here.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;



namespace Chasm.Menus.UI {
   public class UIComponent : MenuScreen {
      public virtual bool Active { get; set; }
      public Vector2 RelativePosition { get; set; }
      public bool Enabled;

      internal virtual void Reset() { }

      public virtual void Update(float elapsedTime, bool focused) { }

      public virtual void Draw(SpriteBatch spriteBatch, float opacity) { }

      public virtual bool DrawCovered {
         get { return true; }
         } // DrawCovered

      public virtual bool PausesWorld { get; set; }
      } // UIComponent
   } // Chasm.Menus.UI
