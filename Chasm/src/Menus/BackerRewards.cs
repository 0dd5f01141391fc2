/*
 * Shows a menu panel, with the world paused, where the player sees and changes the email tied to
 * their backer tier and sees which rewards that tier unlocks. Show sets up the panel, its buttons
 * and the wrapped directions text. The second action button opens the shared name-entry dialog;
 * its callback stores the typed string and the tier returned for it in GlobalShare.UserInfo, then
 * saves. Draw reads UserInfo.Email and UserInfo.BackerTeir on every frame, so a change shows on
 * the next draw.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Chasm.Gameplay;
using Chasm.Menus.UI;
using System.Security.Cryptography;
using welsalor.common;

namespace Chasm.Menus
{
    public class BackerRewards : UIPanel
    {
        public override bool PausesWorld
        {
            get { return true; }
        }
        public override bool DrawCovered
        {
            get { return false; }
        }

        private string formattedDirections;

        public BackerRewards()
        {
        }

        /// <summary>
        /// Must run before Draw, because formattedDirections stays null until this runs. Only the
        /// cancel button and the second action button are shown, and the second one opens
        /// ShowNameEntry.
        /// </summary>
        public void Show()
        {
            Active = true;

            showCancel = true;
            showActivate1 = false;
            showActivate2 = true;
            Action2Text = Database.GetString("backerrewards_changeemail");
            Action2Action = ShowNameEntry;
            CancelAction = Cancel;

            // The text is wrapped once per Show, at a width of 220, and Draw reuses the cached
            // result on every frame.
            formattedDirections = Utility.WrapText(Database.GetString("backerrewards_directions"), GlobalShare.Font_Regular, 220, true);
        }
        public void ShowNameEntry()
        {
            // The dialog opens pre-filled with the stored email. Its callback always returns true
            // and stores whatever string it receives, together with the tier
            // Database.ValidateEmail gives for that string.
            GlobalShare.Menus.ShowNameEntry(s =>
                {
                    Tier teir = Database.ValidateEmail(s);
                    GlobalShare.UserInfo.BackerTeir = teir;
                    GlobalShare.UserInfo.Email = s;
                    // Waits until SaveLock is signalled, clears it so other code waiting on it
                    // blocks while UserInfo.Save runs, then signals it again.
                    GlobalShare.SaveLock.WaitOne();
                    GlobalShare.SaveLock.Reset();
                    GlobalShare.UserInfo.Save();
                    GlobalShare.SaveLock.Set();

                    return true;

                }, Database.GetString("backerrewards_emailentry"), GlobalShare.UserInfo.Email);
        }

        /// <summary>
        /// Only deactivates the panel; the stored email and tier are left as they are.
        /// </summary>
        public void Cancel()
        {
            if (Active)
            {
                Active = false;
            }
        }

        public override void Draw(SpriteBatch sb, float opacity)
        {
            base.Draw(sb, opacity);
            MenuManager.DrawMenuTitle(sb, Database.GetString("mainmenu_backerrewards"), opacity);

            // Each colour is pre-scaled by opacity so the whole panel fades together.
            Color shadowColor = new Color(108, 49, 81) * opacity;
            Color baseColor = new Color(232, 197, 131) * opacity;
            Color textColor = new Color(25, 9, 26) * opacity;

            int modelRegularWidth = 250;
            // Centres the 250-wide email box horizontally; with a native width of 320 it starts at
            // x = 160 - 125 = 35. The label sits 13 pixels above the box. The box is drawn twice,
            // the shadow copy one pixel lower first, so the base colour covers all of the shadow
            // except its bottom row.
            int modelRegularX = GlobalShare.NativeResolution.X / 2 - modelRegularWidth / 2;
            int modelRegularY = 52;
            sb.DrawString(GlobalShare.Font_Large_Bold, Database.GetString("backerrewards_emailaddress"), new Vector2(modelRegularX + 4, modelRegularY - 13), ColorPalette.UILightBlueText * opacity, textColor);
            sb.DrawRectangle(new Rectangle(modelRegularX, modelRegularY + 1, modelRegularWidth, 16), shadowColor, true);
            sb.DrawRectangle(new Rectangle(modelRegularX, modelRegularY, modelRegularWidth, 16), baseColor, true);
            // A null or empty email shows the "none" string instead.
            sb.DrawString(GlobalShare.Font_Large_Bold, GlobalShare.UserInfo.Email.IsNullOrEmpty() ? Database.GetString("backerrewards_none") : GlobalShare.UserInfo.Email, new Vector2(modelRegularX + 4, modelRegularY + 2), Color.White * opacity, textColor);

            int modelLargeWidth = 230;
            int modelLargeX = GlobalShare.NativeResolution.X / 2 - modelLargeWidth / 2;
            int modelLargeY = 80;
            MessageBox.DrawModelLarge(sb, new Point(modelLargeX, modelLargeY - 5), new Point(modelLargeWidth, 105), false, opacity, true);

            sb.DrawString(GlobalShare.Font_Regular, formattedDirections, new Vector2(modelLargeX + 10, modelLargeY), ColorPalette.UIWhite);
            // Moves the baseline 40 pixels down, below the wrapped directions, for the rewards
            // heading; the reward lines then sit 12, 22, 32 and 42 pixels below it.
            modelLargeY += 40;
            sb.DrawString(GlobalShare.Font_Regular, Database.GetString("backerrewards_unlockedrewards"), new Vector2(modelLargeX + 10, modelLargeY), ColorPalette.UILightBlueText);
            // Each higher tier lists every reward of the tiers below it plus its own. None and
            // Tier1 both show the "none" string, and any other tier value returns before drawing a
            // list.
            switch (GlobalShare.UserInfo.BackerTeir)
            {

                default:
                    return;
                case Tier.None:
                case Tier.Tier1:

                    sb.DrawString(GlobalShare.Font_Regular, Database.GetString("backerrewards_none"), new Vector2(modelLargeX + 10, modelLargeY + 12), ColorPalette.UIWhite);
                    break;
                case Tier.Tier2:
                    sb.DrawString(GlobalShare.Font_Regular, "- Gildian Blade", new Vector2(modelLargeX + 10, modelLargeY + 12), ColorPalette.UIWhite);

                    break;
                case Tier.Tier3:

                    sb.DrawString(GlobalShare.Font_Regular, "- Gildian Blade", new Vector2(modelLargeX + 10, modelLargeY + 12), ColorPalette.UIWhite);
                    sb.DrawString(GlobalShare.Font_Regular, "- Vipera Blade", new Vector2(modelLargeX + 10, modelLargeY + 22), ColorPalette.UIWhite);
                    break;
                case Tier.Tier4:

                    sb.DrawString(GlobalShare.Font_Regular, "- Gildian Blade", new Vector2(modelLargeX + 10, modelLargeY + 12), ColorPalette.UIWhite);
                    sb.DrawString(GlobalShare.Font_Regular, "- Vipera Blade", new Vector2(modelLargeX + 10, modelLargeY + 22), ColorPalette.UIWhite);
                    sb.DrawString(GlobalShare.Font_Regular, "- Elven Sword & Necklace", new Vector2(modelLargeX + 10, modelLargeY + 32), ColorPalette.UIWhite);
                    sb.DrawString(GlobalShare.Font_Regular, "- Blue Canary", new Vector2(modelLargeX + 10, modelLargeY + 42), ColorPalette.UIWhite);
                    break;
            }

        }
    }
}
