/*
 * Shows the interaction menu that opens when the player uses an NPC and routes choices to that
 * NPC's talk, shop, potion, spell-upgrade, craft or match-game screens. Initialize stores the NPC,
 * turns the player toward it and calls ShowMainMenu, which builds the visible item list from a
 * fixed set of prebuilt entries plus the NPC's own items. ShowMainMenu then either starts intro
 * dialogue, runs a lone option directly, or shows a speech-bubble menu. Update and Draw check the
 * four owned submenus in a fixed priority and hand over to the first one that is Active. Only when
 * none is active does this class handle navigation and draw the bubble menu. The bubble grows in
 * over its first 0.4 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using welsalor.common;
using welsalor.common.Linq;
using Chasm.Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
	public class NpcMenu : MenuScreen
	{
		/// <summary>
		/// When true, the top menu ignores cancel, navigation and select input, while submenus
		/// still update.
		/// </summary>
		public bool IgnoreInput;

		public bool Active { get; set; }

		/// <summary>
		/// Items currently shown, rebuilt on each ShowMainMenu; _menuIndex indexes into this list.
		/// </summary>
		private readonly List<MainMenuItem> _menuItems = new List<MainMenuItem>();

		/// <summary>
		/// All built-in entries, created once in the constructor and looked up by key when the list
		/// is rebuilt.
		/// </summary>
		private readonly Dictionary<string, MainMenuItem> _menuStorage = new Dictionary<string, MainMenuItem>();

		/// <summary>
		/// Bubble width and height in pixels; SetupBubble replaces the initial value from the
		/// current items.
		/// </summary>
		private Point bubbleSize = new Point(43, 29);

		private readonly ShopMenu shopMenu;

		private readonly PotionMenu _potionMenu;

		private readonly SpellUpgradeMenu _spellUpgradeMenu;

		private readonly CraftMenu _craftMenu;

		/// <summary>
		/// Seconds since the bubble was last reset; drives its pop-in and stops growing once it
		/// reaches 0.8.
		/// </summary>
		private float elapsedBubbleSize;

		private NPC npc;

		/// <summary>
		/// What cancel runs: ShowMainMenu after intro dialogue, or Close when the bubble menu is
		/// showing.
		/// </summary>
		private Action previousAction;

		private int _menuIndex = 0;

		private bool _drawTopMenu = false;

		public NpcMenu()
		{
			_menuStorage.Add("NPC_Talk", new MainMenuItem(Database.GetString("npc_menu_talk"), NPCTalk, GlobalShare.Font_Large));
			_menuStorage.Add("NPC_Buy", new MainMenuItem(Database.GetString("npc_menu_buy"), NPCBUY, GlobalShare.Font_Large));
			_menuStorage.Add("NPC_Sell", new MainMenuItem(Database.GetString("npc_menu_sell"), NPCSELL, GlobalShare.Font_Large));
			_menuStorage.Add("NPC_Play", new MainMenuItem(Database.GetString("npc_menu_play"), NPCPLAY, GlobalShare.Font_Large));
			_menuStorage.Add("NPC_Upgrade", new MainMenuItem(Database.GetString("npc_menu_upgrade"), NPCUPGRADE, GlobalShare.Font_Large));
			_menuStorage.Add("NPC_Craft", new MainMenuItem(Database.GetString("npc_menu_craft"), NPCCRAFT, GlobalShare.Font_Large));
			shopMenu = new ShopMenu();
			_potionMenu = new PotionMenu();
			_spellUpgradeMenu = new SpellUpgradeMenu();
			_craftMenu = new CraftMenu();
		}

		public bool DrawCovered
		{
			get { return true; }
		}

		public bool PausesWorld
		{
			get { return false; }
		}

		public void Update(float elapsedTime, bool focused)
		{
			// Same priority as Draw, so at most one submenu updates and draws in a frame.
			if(_potionMenu.Active)
			{
				_potionMenu.Update(elapsedTime, focused);
			}
			else if(_spellUpgradeMenu.Active)
			{
				_spellUpgradeMenu.Update(elapsedTime, focused);
			}
			else if(shopMenu.Active)
			{
				shopMenu.Update(elapsedTime);
			}
			else if(_craftMenu.Active)
			{
				_craftMenu.Update(elapsedTime, focused);
			}
			else
			{
				// With no submenu active and no bubble menu showing, this NPC menu marks itself
				// inactive.
				if(!_drawTopMenu)
					Close();

				if(!IgnoreInput)
				{
					if(GlobalShare.InputState.MenuCancel)
					{
						previousAction();
					}

					if(GlobalShare.InputState.MenuDown)
					{
						// Navigation wraps: with three items, down from index 2 goes to 0 and up
						// from 0 goes to 2.
						_menuIndex++;
						if(_menuIndex >= _menuItems.Count)
							_menuIndex = 0;
						SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
					}

					if(GlobalShare.InputState.MenuUp)
					{
						_menuIndex--;
						if(_menuIndex < 0)
							_menuIndex = _menuItems.Count - 1;
						SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
					}

					if(GlobalShare.InputState.MenuSelect)
					{
						_menuItems[_menuIndex].Action();
					}
				}
			}

			// The timer stops increasing once it reaches 0.8, possibly overshooting by one frame's
			// time.
			if(elapsedBubbleSize < 0.8f)
				elapsedBubbleSize += elapsedTime;
		}

		public void Draw(SpriteBatch sb, float opacity)
		{
			if(_potionMenu.Active)
			{
				_potionMenu.Draw(sb, opacity);
				return;
			}

			if(_spellUpgradeMenu.Active)
			{
				_spellUpgradeMenu.Draw(sb, opacity);
				return;
			}

			if(shopMenu.Active)
			{
				shopMenu.Draw(sb, opacity);
				return;
			}

			if(_craftMenu.Active)
			{
				// The craft menu is drawn without the opacity value.
				_craftMenu.Draw(sb);
				return;
			}

			if(_drawTopMenu)
			{
				DrawTopMenu(_menuItems, _menuIndex, sb);
			}
		}

		#region Menu Functions
		private void NPCIntialize()
		{
			// Each action plays the dialogue sound only when the bubble menu is visible.
			if(_drawTopMenu)
				SoundHelper.Play(SoundHelper.SoundEffectType.NPC_Dialogue);

			// The offset's X is mirrored when the player stands left of the NPC, so the speech
			// bubble sits on the player's side.
			Vector2 nudge = npc.BubbleOffset;
			if(GlobalShare.LocalPlayer.Position.X < npc.Position.X)
				nudge.X = -nudge.X;

			GlobalShare.Menus.ShowDialogueLines(npc, npc.Position + nudge, true);
		}

		private void NPCSELL()
		{
			shopMenu.Show(NpcMenuOption.Sell, npc);
			if(_drawTopMenu)
				SoundHelper.Play(SoundHelper.SoundEffectType.NPC_Dialogue);
		}

		private void NPCBUY()
		{
			// This one NPC id opens the potion menu instead of the normal shop.
			if(npc.NPCId == "Ash")
				_potionMenu.Show(npc);
			else
				shopMenu.Show(NpcMenuOption.Buy, npc);

			if(_drawTopMenu)
				SoundHelper.Play(SoundHelper.SoundEffectType.NPC_Dialogue);
		}

		private void NPCUPGRADE()
		{
			_spellUpgradeMenu.Show(npc);
			if(_drawTopMenu)
				SoundHelper.Play(SoundHelper.SoundEffectType.NPC_Dialogue);
		}

		private void NPCCRAFT()
		{
			_craftMenu.Show(npc);
			if(_drawTopMenu)
				SoundHelper.Play(SoundHelper.SoundEffectType.NPC_Dialogue);

		}

		private void NPCPLAY()
		{
			GlobalShare.Menus.ShowMatchGameMenu();
			if(_drawTopMenu)
				SoundHelper.Play(SoundHelper.SoundEffectType.NPC_Dialogue);
		}

		private void NPCTalk()
		{
			if(_drawTopMenu)
				SoundHelper.Play(SoundHelper.SoundEffectType.NPC_Dialogue);
			// The NPC's talk state is activated before its dialogue lines are shown.
			npc.ActivateTalk();

			Vector2 nudge = npc.BubbleOffset;
			if(GlobalShare.LocalPlayer.Position.X < npc.Position.X)
				nudge.X = -nudge.X;

			GlobalShare.Menus.ShowDialogueLines(npc, npc.Position + nudge, false);
		}

		#endregion

		public void Initialize(NPC npc)
		{
			this.npc = npc;
			Active = true;
			_menuIndex = 0;

			// The player turns toward the NPC; standing at the same X faces Left.
			if(npc.Position.X > GlobalShare.LocalPlayer.Position.X)
				GlobalShare.LocalPlayer.Facing = Direction.Right;
			else
				GlobalShare.LocalPlayer.Facing = Direction.Left;

			ShowMainMenu();

			// Input is reset after the menu and anything it opened have been set up.
			GlobalShare.InputState.Reset();
		}

		private void ShowMainMenu()
		{
			_menuItems.Clear();

			// Talk is always first; Buy, Sell and Play follow the NPC's flags in that order.
			_menuItems.Add(_menuStorage["NPC_Talk"]);
			if(npc.ShowBuy)
				_menuItems.Add(_menuStorage["NPC_Buy"]);

			if(npc.ShowSell)
				_menuItems.Add(_menuStorage["NPC_Sell"]);

			if(npc.ShowPlay)
				_menuItems.Add(_menuStorage["NPC_Play"]);


			// Upgrade and Craft appear only for specific NPC ids once a matching world-save flag
			// is set.
			if(npc.NPCId == "Crone" && GlobalShare.WorldSaveState.GetBoolValue("crone_crystalball"))
				 _menuItems.Add(_menuStorage["NPC_Upgrade"]);

			if(npc.NPCId == "Blacksmith" && GlobalShare.WorldSaveState.GetBoolValue("blacksmith_hammer"))
				_menuItems.Add(_menuStorage["NPC_Craft"]);

			if(npc.CustomMenuItems != null)
			{
				for(int i = 0; i < npc.CustomMenuItems.Count; i++)
					_menuItems.Add(npc.CustomMenuItems[i]);
			}

			// The bubble is sized from the finished list before any branch below runs.
			SetupBubble();

			// Intro dialogue takes precedence: the bubble stays hidden, and cancel rebuilds this
			// menu afterward.
			if(GlobalShare.World.ConversationSystem.HasIntializationDialog(npc.DialogueKey))
			{
				NPCIntialize();
				_drawTopMenu = false;
				_menuIndex = 0;
				previousAction = ShowMainMenu;
				elapsedBubbleSize = 0.0f;
			}
			else if(_menuItems.Count == 1)
			{
				// With only one item, no bubble is shown; a stored entry's action runs directly
				// and Update later closes this menu.
				_drawTopMenu = false;
				_menuStorage.Values.FirstOrDefault().Action();
			}
			else
			{
				_drawTopMenu = true;
				SoundHelper.Play(SoundHelper.SoundEffectType.NPC_Interact);
				_menuIndex = 0;
				previousAction = Close;
				elapsedBubbleSize = 0.0f;
			}
		}

		public void Close()
		{
			Active = false;
		}

		internal void SetupBubble()
		{
			elapsedBubbleSize = 0.0f;

			// Rows are 11 pixels tall plus 7 pixels of padding, matching the spacing used when
			// drawing; three items give a height of 40.
			bubbleSize.Y = _menuItems.Count * 11 + 7;

			// Width is the longest item's length plus 15 pixels.
			bubbleSize.X = MaxSize(_menuItems) + 15;
		}

		private int MaxSize(List<MainMenuItem> items)
		{
			// Returns the largest item length, or 0 for an empty list.
			int value = 0;
			foreach(var item in items)
			{
				if(item.length > value)
					value = item.length;
			}
			return value;
		}

		private void DrawTopMenu(List<MainMenuItem> items, int selected, SpriteBatch sb)
		{
			// |sin(4t)| cycles between 0 and 1 about every 0.79 seconds, making the selection
			// arrow pulse between two reds.
			float elapsedPulse = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 4.0));
			Color pulseColor = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, elapsedPulse);

			Vector2 nudge = npc.MenuOffset;
			if(GlobalShare.LocalPlayer.Position.X < npc.Position.X)
				nudge.X = -nudge.X;

			// The bubble's top-left sits 26 pixels plus the bubble height above the NPC, in screen
			// coordinates. It is shifted left by its own width when the player stands to the
			// right.
			Vector2 drawPosition = new Vector2(npc.Position.X, npc.Position.Y - 26.0f - bubbleSize.Y);
			drawPosition = GlobalShare.Camera.WorldToScreen(drawPosition);
			if(GlobalShare.LocalPlayer.Position.X > npc.Position.X)
				drawPosition.X -= bubbleSize.X;

			drawPosition.X += nudge.X;
			drawPosition.Y += nudge.Y;
			// Draw the bubble lines

			float opacity = 1.0f;
			// For the first 0.4 s, text fades in at elapsed/0.4 (0.5 at 0.2 s). The bubble eases
			// with an elastic curve from an 8×8 box at its centre toward full size, then is drawn
			// at full size.
			if(elapsedBubbleSize <= 0.4f)
			{
				opacity = (elapsedBubbleSize / 0.4f);

				Rectangle source = new Rectangle((int)drawPosition.X, (int)drawPosition.Y, bubbleSize.X, bubbleSize.Y);
				Rectangle start = new Rectangle(source.Center.X - 4, source.Center.Y - 4, 8, 8);
				Rectangle result = start.Ease(source, elapsedBubbleSize, 0.8f, welsalor.common.Tween.Elastic.EaseOut);

				MenuManager.DrawBubble(sb, result, npc.Position, (int)nudge.X, 0.93f);
			}
			else
			{
				MenuManager.DrawBubble(sb, new Rectangle((int)drawPosition.X, (int)drawPosition.Y, bubbleSize.X, bubbleSize.Y), npc.Position, (int)nudge.X, 0.93f);
			}

			for(int i = 0; i < items.Count; i++)
			{
				if(selected == i)
				{
					// Arrow and text are each drawn twice: a faint copy one pixel lower as a
					// shadow, then the visible copy.
					sb.Draw(Database.TextureAtlas["UI/npc_interact_arrow"].Wrap.Texture, new Vector2(drawPosition.X + 4.0f, drawPosition.Y + 6.0f), Database.TextureAtlas["UI/npc_interact_arrow"].SrcRect, new Color(60, 40, 40) * 0.15f);
					sb.Draw(Database.TextureAtlas["UI/npc_interact_arrow"].Wrap.Texture, new Vector2(drawPosition.X + 4.0f, drawPosition.Y + 5.0f), Database.TextureAtlas["UI/npc_interact_arrow"].SrcRect, pulseColor);
				}

				sb.DrawString(GlobalShare.Font_Large, items[i].Name, new Vector2(drawPosition.X + 11, drawPosition.Y + 3), new Color(210, 210, 210) * opacity);
				sb.DrawString(GlobalShare.Font_Large, items[i].Name, new Vector2(drawPosition.X + 11, drawPosition.Y + 2), ColorPalette.TextColor * opacity);
				drawPosition.Y += 11;
			}

			GlobalShare.Menus.DrawButtonPanel(sb, 100);
			// Confirm is placed after the back button using the width returned for the back
			// button.
			int size = ButtonHelper.DrawButton(sb, new Vector2(GlobalShare.Safezone.X, GlobalShare.Safezone.Bottom - GlobalShare.Font_Regular.MeasureString(Database.GetString("label_back")).Y + 4.0f), InputAction.RightHand, GlobalShare.Font_Regular, Color.White, Database.GetString("label_back"));
			ButtonHelper.DrawButton(sb, new Vector2(28 + size + 8, GlobalShare.Safezone.Bottom - GlobalShare.Font_Regular.MeasureString(Database.GetString("label_confirm")).Y + 4.0f), InputAction.Jump, GlobalShare.Font_Regular, Color.White, Database.GetString("label_confirm"));
		}
	}
}
