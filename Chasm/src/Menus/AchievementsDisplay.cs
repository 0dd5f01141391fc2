/*
 * Shows a world-pausing panel that lists the player's achievements in a scrolling list view. Each
 * row shows an icon, a gold title and a small message line. Show builds the list view on first use
 * and refills it from the user's achievement table on every call. Hidden achievements are left out
 * until they are unlocked. Update and Draw both use that list view, so Show has to run before
 * them. Cancel is wired as the panel's cancel action in the constructor and only deactivates the
 * panel.
 */
using welsalor.common;
using Chasm.Gameplay;
using Chasm.Menus.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Chasm.Menus
{
	public class AchievementsDisplay : UIPanel
	{
		public override bool PausesWorld
		{
			get
			{
				return true;
			}
		}
		public AchievementsDisplay()
		{
			CancelAction = new Action(Cancel);
		}
		private void Init()
		{
			Settings = new UIListView<Achievement>();
			Settings.DrawItem = new UIListView<Achievement>.ListViewDrawMethod(DrawItem);
		}
		/// <summary>
		/// Row callback for the list view. A locked achievement uses the shared locked icon instead
		/// of its own texture. The text starts 43 pixels right of the row origin, with the title 1
		/// pixel and the message 13 pixels down, so both fit inside the 35-pixel row height set in
		/// Show.
		/// </summary>
		private void DrawItem(UIListView<Achievement> listview, int index1, SpriteBatch sb, Achievement type, Vector2 vector2, int column, bool isDetail, float alpha)
		{
			string name = (!type.IsUnlocked) ? "Achievements/0_locked" : type.TextureName;
			Database.GetAtlasTexture(name).Draw(sb, vector2 + new Vector2(1f, 2f), Color.White * alpha);
			sb.DrawString(GlobalShare.Font_Regular_Bold, type.Name, vector2.Add(43f, 1f), ColorPalette.UIGold * alpha);
			sb.DrawString(GlobalShare.Font_Small, type.Message, vector2.Add(43f, 13f), Color.White * alpha);
		}
		public void Show()
		{
			Active = true;
			showCancel = true;
			if (Settings == null)
			{
				Init();
			}
			// Clearing first keeps repeated Show calls from adding the same rows twice.
			Settings.Clear();
			foreach (KeyValuePair<string, Achievement> keyValuePair in GlobalShare.UserInfo.Achievements)
			{
				Achievement value = keyValuePair.Value;
				// An achievement is skipped only when it is hidden and still locked.
				if (!value.IsHidden || value.IsUnlocked)
				{
					Settings.AddItem(value);
				}
			}
			Settings.Active = true;
			Settings.Height = 150;
			Settings.Width = 260;
			Settings.ItemHeight = 35;
			Settings.Padding = new Point(1, 0);
			Settings.ShowHighlight = true;
			Settings.ShowBackGround = false;
			Settings.ShowBorder = false;
			Settings.RelativePosition = new Vector2(62f, 40f);
		}
		public void Cancel()
		{
			if (Active)
			{
				Active = false;
			}
		}
		public override void Update(float elapsedTime, bool focused)
		{
			base.Update(elapsedTime, focused);
			Settings.Update(elapsedTime, focused);
		}
		public override void Draw(SpriteBatch sb, float opacity)
		{
			base.Draw(sb, opacity);
			MenuManager.DrawMenuTitle(sb, Database.GetString("mainmenu_achievements"), opacity);
			Settings.Draw(sb, 1f);
		}
		private UIListView<Achievement> Settings;
	}
}
