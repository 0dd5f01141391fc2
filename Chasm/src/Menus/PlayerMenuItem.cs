/*
 * Defines the base type for entries of a PlayerMenuScreen, plus a plain entry that only dims the
 * screen behind it. PlayerMenuItem stores its owning screen and starts every item active and
 * enabled. Subclasses must supply initialization, focus, back and activate handling, and the
 * activate label and sound flag. The second activate action, its label and Reset are optional and
 * default to doing nothing or returning null.
 */
using Chasm.Menus.UI;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System;
using Chasm.Gameplay;

namespace Chasm.Menus {
    public abstract class PlayerMenuItem : UIComponent {
        internal PlayerMenuScreen PlayerMenuScreen;
        public bool DrawParent = false;
        public virtual String Name { get; set; }

        public PlayerMenuItem(PlayerMenuScreen parent) {
            this.PlayerMenuScreen = parent;
            this.Active = true;
            this.Enabled = true;
        }

        public abstract void Intialize();
        public abstract void Focused();
        public abstract bool BackButton();
        public abstract void ActivateButton();
        public abstract String ActivateButtonText { get; }
        public virtual void ActivateButton2() { }
        public virtual String ActivateButtonText2 { get { return null; } }
        public abstract bool PlayActivateSound { get; }
        public virtual void Reset() { }
    }

    public class GenericMenuItem : PlayerMenuItem {
        public GenericMenuItem(PlayerMenuScreen parent, string name)
            : base(parent) {
            this.Name = name;
            this.DrawParent = true;
        }

        public override void Intialize() { }
        public override void Focused() {
            this.Active = true;
        }
        public override bool BackButton() {
            return true;
        }
        public override void ActivateButton() { }
        public override string ActivateButtonText {
            get { return ""; }
        }
        public override bool PlayActivateSound {
            get { return true; }
        }


        public override void Update(float elapsedTime, bool focused) {
        }

        /// <summary>
        /// Covers the whole native resolution with the menu background color at 70% opacity, so
        /// anything drawn behind it stays visible but dimmed.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, float opacity) {
            spriteBatch.Draw(GlobalShare.WhitePixel, new Microsoft.Xna.Framework.Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), ColorPalette.MenuBackground * 0.7f);
        }
    }
}
