/*
 * Shows the end-of-run results on a black screen: a title, a medal and a line matching the
 * player's rank, and a column of stats read from global game state. Show gathers the rank, rescue
 * percentage and play time once. Update counts time until three seconds have passed; after that, a
 * menu select either asks whether to save before quitting to the menu, or quits at once when no
 * world is loaded. After select is taken, Draw shows only the black background.
 */
using System;
using Chasm.Gameplay;
using Chasm.Menus.UI;
using Chasm.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Graphics;

namespace Chasm.Menus
{
	public class RankScreen : UIPanel
	{
		/// <summary>
		/// Seconds since Show. It stops growing once past 3, because Update adds time only while
		/// CanExit is false.
		/// </summary>
		private float elapsed;
		/// <summary>
		/// Set by Show and never cleared here, so the stats and select handling stay live while the
		/// panel is active.
		/// </summary>
		private bool showStats;
		private string timePlayed;

		private float npcsRescuedPercent;
		private int rank;

		AtlasTexture textureTitle;
		AtlasTexture textureMedal;
		/// <summary>
		/// Set when the player presses select. From then on, Draw stops after the black fill and
		/// leaves a blank screen behind the confirmation or the save.
		/// </summary>
		public bool showSaveOption;

		private bool CanExit
		{
			get
			{
				return (elapsed > 3f);
			}
		}

		public override bool PausesWorld
		{
			get
			{
				return true;
			}
		}

		public void Show()
		{
			Active = true;
			elapsed = 0;
			showStats = true;

			GlobalShare.MusicPlayer.QueueSong("altar", 0.4f);

			showSaveOption = false;

			rank = GlobalShare.UserInfo.GetRank();
			npcsRescuedPercent = GlobalShare.UserInfo.GetNPCsRescuedPercetange();

			textureTitle = Database.TextureAtlas["UI/ui_missioncomplete"];

			// Only ranks 1, 2 and 3 pick a medal texture. Any other value leaves textureMedal as
			// it was.
			switch (rank)
			{
				case 1:
					textureMedal = Database.TextureAtlas["UI/ui_medalsranking_gold"];
					break;
				case 2:
					textureMedal = Database.TextureAtlas["UI/ui_medalsranking_silver"];
					break;
				case 3:
					textureMedal = Database.TextureAtlas["UI/ui_medalsranking_bronze"];
					break;
			}

			// Play time is formatted once here, so the shown time does not advance while the
			// screen is up.
			timePlayed = Utility.ConvertSecondstoDisplay(GlobalShare.PlayTime).ToString();
		}

		public override void Update(float elapsedTime, bool focused)
		{
			if (Active)
			{
				if (showStats)
				{
					// Until three seconds have passed, select presses are ignored and only time is
					// added. The confirm prompt appears in Draw at the same point.
					if (!CanExit)
						elapsed += elapsedTime;
					else if (GlobalShare.InputState.MenuSelect)
					{
						showSaveOption = true;
						SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
						// Active is cleared before the question opens, so this panel stops
						// handling input meanwhile. Both answers end in Quit, and yes saves first.
						if (GlobalShare.World != null)
						{
							Active = false;

							var menus = GlobalShare.Menus;
							var question = Database.GetString("saveload_overwritedata");
							var opt1 = Database.GetString("label_yes");
							var opt2 = Database.GetString("label_no");

							menus.ShowConfirmation(question, opt1, opt2, delegate
							{
								try
								{
									// The saved world is rewritten to resume in the overworld at a
									// fixed position in room instance 24 and is marked as not a
									// new game. The save then runs, and only once it has written
									// the world does the game quit to the menu.
									GlobalShare.WorldSaveState.SetVarible("ulak", false);
									GlobalShare.WorldSaveState.OverworldFileName = "overworld";
									GlobalShare.WorldSaveState.IsNewGame = false;
									GlobalShare.LocalPlayer.SavePosition = new Vector2(878, 168);
									GlobalShare.LocalPlayer.SaveRoomId = GlobalShare.World.OverWorldManager.RoomInstances[24].Id;
									GlobalShare.UserInfo.IncrementStat("TimesSaved");
									GlobalShare.WorldSaveState.SaveThread(Quit);
								}
								catch (Exception ex)
								{
									// The exception is logged and then rethrown, so a failed setup
									// leaves the confirmation callback without reaching Quit.
									Console.WriteLine(ex);
									throw;
								}

							}, delegate
							{
								Quit();
							});
						}
						else
						{
							Quit();
						}
					}
				}
			}
			base.Update(elapsedTime, focused);
		}

		/// <summary>
		/// Shared exit for the no answer, the save completion and the no-world case. It clears
		/// Active before leaving for the menu.
		/// </summary>
		private void Quit()
		{
            Active = false;
            GlobalShare.Game.QuitToMenu();
		}

		public override void Draw(SpriteBatch spriteBatch, float opacity)
		{
			spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), Color.Black);

			// Once the player has pressed select, nothing but the black fill is drawn.
			if (showSaveOption)
				return;

			if (showStats)
			{
				// Draw Title
				spriteBatch.Draw(textureTitle.Wrap.Texture, new Vector2((GlobalShare.NativeResolution.X / 2) - (textureTitle.SrcRect.Width / 2), 27), textureTitle.SrcRect, Color.White);

				// Draw medal
				int yMedal = 78;
				spriteBatch.Draw(textureMedal.Wrap.Texture, new Vector2(84, yMedal), textureMedal.SrcRect, Color.White);

				// Draw message
				int yPos = yMedal + 52;
				int x = 98;
				Vector2 pos = DrawStringHelper.DrawCenterAligned(spriteBatch, GlobalShare.Font_Regular, Database.GetString("rankscreen_earned"), new Vector2(x, yPos), Color.White);

				switch (rank)
				{
					case 1:
						// pos is the position returned for the medal text. The white "!" goes one
						// pixel past that text's measured width, right after the coloured word.
						pos = DrawStringHelper.DrawCenterAligned(spriteBatch, GlobalShare.Font_Regular, Database.GetString("rankscreen_goldmedal"), new Vector2(x - 1, yPos + 12), new Color(206, 175, 71));
						spriteBatch.DrawString(GlobalShare.Font_Regular, "!", pos.Add(GlobalShare.Font_Regular.MeasureString(Database.GetString("rankscreen_goldmedal")).X + 1, 0), Color.White);
						break;
					case 2:
						pos = DrawStringHelper.DrawCenterAligned(spriteBatch, GlobalShare.Font_Regular, Database.GetString("rankscreen_silvermedal"), new Vector2(x - 1, yPos + 12), new Color(130, 134, 151));
						spriteBatch.DrawString(GlobalShare.Font_Regular, "!", pos.Add(GlobalShare.Font_Regular.MeasureString(Database.GetString("rankscreen_silvermedal")).X + 1, 0), Color.White);
						break;
					case 3:
						pos = DrawStringHelper.DrawCenterAligned(spriteBatch, GlobalShare.Font_Regular, Database.GetString("rankscreen_bronzemedal"), new Vector2(x - 1, yPos + 12), new Color(215, 163, 127));
						spriteBatch.DrawString(GlobalShare.Font_Regular, "!", pos.Add(GlobalShare.Font_Regular.MeasureString(Database.GetString("rankscreen_bronzemedal")).X + 1, 0), Color.White);
						break;
				}

				// Labels are right-aligned to x1 and values are left-aligned from x2, leaving an
				// 11-pixel gap. Rows start at y 75 and move down 12 pixels each, over a dark panel
				// drawn behind them.
				int x1 = 242;
				int x2 = 253;
				int y = 75;
				const int yInc = 12;

				// Draw stat area
				spriteBatch.DrawRectangleFill(new Rectangle(x1 - 83, y - 8, 164, 98), new Color(15, 17, 30));

				DrawStringHelper.DrawRightAligned(spriteBatch, GlobalShare.Font_Regular, Database.GetString("rankscreen_completiontime"), new Vector2(x1, y), ColorPalette.UIWhite, Color.Black);
				spriteBatch.DrawString(GlobalShare.Font_Regular, timePlayed, new Vector2(x2, y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);

				// NPCs Rescued
				y += yInc;
				DrawStringHelper.DrawRightAligned(spriteBatch, GlobalShare.Font_Regular, Database.GetString("rankscreen_rescued"), new Vector2(x1, y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
				// The rescue value is shown as stored, with one decimal and a % sign, unlike the
				// explored value below, which is scaled by 100.
				spriteBatch.DrawString(GlobalShare.Font_Regular, npcsRescuedPercent.ToString("F1") + "%", new Vector2(x2, y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);

				// Worlds Explored
				y += yInc;
				DrawStringHelper.DrawRightAligned(spriteBatch, GlobalShare.Font_Regular, Database.GetString("rankscreen_explored"), new Vector2(x1, y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
				// The explored share is a fraction shown as a percentage; for example, 0.5 becomes
				// "50.0%".
				spriteBatch.DrawString(GlobalShare.Font_Regular, (GlobalShare.World.OverWorldManager.ExploredP * 100f).ToString("F1") + "%", new Vector2(x2, y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);

				// Kills
				y += yInc;
				DrawStringHelper.DrawRightAligned(spriteBatch, GlobalShare.Font_Regular, Database.GetString("rankscreen_kills"), new Vector2(x1, y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
				spriteBatch.DrawString(GlobalShare.Font_Regular, GlobalShare.LocalPlayer.Stats.Kills.ToString(), new Vector2(x2, y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);

				// Damage
				y += yInc;
				DrawStringHelper.DrawRightAligned(spriteBatch, GlobalShare.Font_Regular, Database.GetString("rankscreen_damage"), new Vector2(x1, y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
				spriteBatch.DrawString(GlobalShare.Font_Regular, GlobalShare.LocalPlayer.Stats.DamageTaken.ToString(), new Vector2(x2, y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);

				// Difficulty
				y += yInc;
				DrawStringHelper.DrawRightAligned(spriteBatch, GlobalShare.Font_Regular, Database.GetString("rankscreen_difficulty"), new Vector2(x1, y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
				PlayerMenuScreen.DrawDifficulty(spriteBatch, new Vector2(x2, y), GlobalShare.WorldSaveState.Difficulty, GlobalShare.WorldSaveState.IsMortal, opacity);

				// Seed
				y += yInc;
				DrawStringHelper.DrawRightAligned(spriteBatch, GlobalShare.Font_Regular, Database.GetString("rankscreen_seed"), new Vector2(x1, y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);
				spriteBatch.DrawString(GlobalShare.Font_Regular, GlobalShare.WorldSaveState.SeedHex, new Vector2(x2, y), ColorPalette.UIWhite, ColorPalette.TextShadowColor);

			}

			if (CanExit)
			{
				// The confirm prompt appears only after three seconds, matching when Update starts
				// to accept select.
				ButtonHelper.DrawButton(spriteBatch, new Vector2(GlobalShare.Safezone.Left, GlobalShare.Safezone.Bottom - 9), InputAction.Jump, GlobalShare.Font_Regular, Color.White, Database.GetString("label_confirm"), opacity);
			}

		}
	}
}
