/*
 * Pause-menu entry that asks for confirmation before quitting to the main menu. Focusing it sets
 * Active and opens a yes/no prompt wired to delegates built in Intialize. Yes clears Active and
 * quits to the menu, and no only clears Active. While shown, it dims the whole screen.
 */
using System;
using System.Text;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Menus
{
    public class ExitMenuItem : PlayerMenuItem
    {
        /// <summary>
        /// Built once by Intialize and handed to every confirmation prompt, so Intialize has to run
        /// before Focused or both handlers passed are still null.
        /// </summary>
        System.Action YesAction, NoAction;

        public ExitMenuItem(PlayerMenuScreen parent)
            : base(parent)
        {
            Name = Database.GetString("pausemenu_quitgame");
            DrawParent = true;
        }

        public override void Intialize()
        {
            YesAction = delegate
                            {
                                Active = false;
                                GlobalShare.Game.QuitToMenu();
                            };
            NoAction = delegate { Active = false; };
        }

        public override void Focused()
        {
            Active = true;
            GlobalShare.Menus.ShowConfirmation(Database.GetString("pausemenu_quittomainmenu"),
                Database.GetString("label_yes"), Database.GetString("label_no"), YesAction, NoAction, false);
        }

        public override bool BackButton()
        {
            return true;
        }

        public override void ActivateButton()
        {

        }

        public override string ActivateButtonText
        {
            get
            {
                return "";
            }
        }

        public override bool PlayActivateSound
        {
            get
            {
                return true;
            }
        }

        public override void Update(float elapsedTime, bool focused)
        {
            
        }

        public override void Draw(SpriteBatch spriteBatch, float opacity)
        {
            // Covers the full native resolution with the menu background colour at 70%, dimming
            // whatever is drawn beneath the prompt.
            spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), ColorPalette.MenuBackground * 0.7f);
        }
    }
}
