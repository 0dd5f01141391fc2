/*
 * Shows a world-pausing panel of lifetime statistics and offers to clear them. Show sets the
 * prompts: cancel, plus a second action labelled from the string table that opens a yes/no
 * confirmation. Only the yes answer calls the user data's ClearData. The no answer runs an empty
 * delegate. Draw lays out eight label and value rows inside one box. Each value is read through
 * GetStat by a fixed key on every frame. The constructor wires nothing, so Cancel becomes the
 * cancel action only once Show has run.
 */
using welsalor.common;
using Chasm.Gameplay;
using Chasm.Menus.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Chasm.Menus
{
	public class MyStats : UIPanel
	{
		public override bool PausesWorld
		{
			get
			{
				return true;
			}
		}
		public override bool DrawCovered
		{
			get
			{
				return false;
			}
		}
		public MyStats()
		{
		}
		public void Show()
		{
			Active = true;
			showCancel = true;
			// The first action prompt is turned off, and the second one carries the clear-data
			// command.
			showActivate1 = false;
			showActivate2 = true;
			Action2Text = Database.GetString("mystats_cleardata");
			Action2Action = new Action(ShowClearWarning);
			CancelAction = new Action(Cancel);
		}
		private void ShowClearWarning()
		{
			// The last argument is passed as true. Its meaning depends on the confirmation dialog.
			MenuManager.Confirmation.Show(Database.GetString("mystats_cleardatawarning"), Database.GetString("label_yes"), Database.GetString("label_no"), new System.Action(ClearData), delegate
			{
			}, true);
		}
		private void ClearData()
		{
			GlobalShare.UserInfo.ClearData();
		}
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
			MenuManager.DrawMenuTitle(sb, Database.GetString("mainmenu_mystats"), opacity);
			// Rows start at y 55 and step 14 pixels, so the eighth row sits at 55 + 7*14 = 153.
			// The box starts 7 pixels above the first row and is 124 tall, which puts its bottom
			// at 172. The labels start 85 pixels left of the screen center.
			int y = 55;
			int panelWidth = 170;
			int x = GlobalShare.NativeResolution.X / 2 - panelWidth / 2;
			MessageBox.DrawModelLarge(sb, new Point(x - 10, y - 7), new Point(panelWidth + 10, 124), false, opacity, true);
			int lineHeight = 14;
			// The values are right-aligned to a point 10 pixels inside the panel's right edge, so
			// numbers of any length line up.
			int valueX = x + panelWidth - 10;
			sb.DrawString(GlobalShare.Font_Large, Database.GetString("mystats_totalkills"), new Vector2((float)x, (float)y), ColorPalette.UILightBlueText, ColorPalette.TextShadowColor);
			// Each row pairs a localized label with the stat read by its key. To add a row, add a
			// label key and a stat key, and raise the box height by 14.
			DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Large, GlobalShare.UserInfo.GetStat("EnemiesSlain").ToStringBuilder(), new Vector2((float)valueX, (float)y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
			y += lineHeight;
			sb.DrawString(GlobalShare.Font_Large, Database.GetString("mystats_totalgoldspent"), new Vector2((float)x, (float)y), ColorPalette.UILightBlueText, ColorPalette.TextShadowColor);
			DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Large, GlobalShare.UserInfo.GetStat("GoldSpent").ToStringBuilder(), new Vector2((float)valueX, (float)y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
			y += lineHeight;
			sb.DrawString(GlobalShare.Font_Large, Database.GetString("mystats_totaldeaths"), new Vector2((float)x, (float)y), ColorPalette.UILightBlueText, ColorPalette.TextShadowColor);
			DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Large, GlobalShare.UserInfo.GetStat("Deaths").ToStringBuilder(), new Vector2((float)valueX, (float)y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
			y += lineHeight;
			sb.DrawString(GlobalShare.Font_Large, Database.GetString("mystats_easywon"), new Vector2((float)x, (float)y), ColorPalette.UILightBlueText, ColorPalette.TextShadowColor);
			DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Large, GlobalShare.UserInfo.GetStat("EasyGamesWon").ToStringBuilder(), new Vector2((float)valueX, (float)y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
			y += lineHeight;
			sb.DrawString(GlobalShare.Font_Large, Database.GetString("mystats_normalwon"), new Vector2((float)x, (float)y), ColorPalette.UILightBlueText, ColorPalette.TextShadowColor);
			DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Large, GlobalShare.UserInfo.GetStat("NormalGamesWon").ToStringBuilder(), new Vector2((float)valueX, (float)y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
			y += lineHeight;
			sb.DrawString(GlobalShare.Font_Large, Database.GetString("mystats_hardwon"), new Vector2((float)x, (float)y), ColorPalette.UILightBlueText, ColorPalette.TextShadowColor);
			DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Large, GlobalShare.UserInfo.GetStat("HardGamesWon").ToStringBuilder(), new Vector2((float)valueX, (float)y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
			y += lineHeight;
			sb.DrawString(GlobalShare.Font_Large, Database.GetString("mystats_nightmarewon"), new Vector2((float)x, (float)y), ColorPalette.UILightBlueText, ColorPalette.TextShadowColor);
			DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Large, GlobalShare.UserInfo.GetStat("NightmareGamesWon").ToStringBuilder(), new Vector2((float)valueX, (float)y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
			y += lineHeight;
			sb.DrawString(GlobalShare.Font_Large, Database.GetString("mystats_mortalwon"), new Vector2((float)x, (float)y), ColorPalette.UILightBlueText, ColorPalette.TextShadowColor);
			DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Large, GlobalShare.UserInfo.GetStat("MortalGamesWon").ToStringBuilder(), new Vector2((float)valueX, (float)y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
			// While the confirmation is open, a 60% black layer is drawn over the whole screen
			// last, which dims the stats.
			if (MenuManager.Confirmation.Active)
			{
				sb.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), Color.Black * 0.6f);
			}
		}
	}
}
