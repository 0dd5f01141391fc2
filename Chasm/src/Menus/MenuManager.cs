/*
 * Keeps the open menu screens in a list used as a stack, where the last entry is the focused one.
 * Many Show methods first clear the stack with RemoveAll and then push a background and a screen
 * through AddScreen, while others push on top of whatever is already open. Update lets only the
 * top screen take input, updates lower screens only when they set DrawCovered, and pops the top
 * screen once it has deactivated itself; when the stack empties, the stored exit callback runs. A
 * shared fader drives Opacity, which Draw hands to every screen and uses for a black overlay, and
 * the class also times the save icon and offers static helpers that draw panels and speech bubbles
 * from atlas sprites.
 */
using System;
using System.Collections.Generic;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Graphics;
using welsalor.common.Tween;
using Chasm.Graphics;
using welsalor.common.Scripting.Attributes;
using Chasm.Menus.UI;

namespace Chasm.Menus
{
	/// <summary>
	/// The ShowSavingGUI setter writes through GlobalShare.Menus, so this code expects the instance
	/// in use to be the one stored there.
	/// </summary>
	[ScriptEntity(true)]
	public class MenuManager
	{
		/// <summary>
		/// An unlocking Fade makes this false even while screens remain on the stack; RemoveAll
		/// clears that flag again.
		/// </summary>
		public bool IsDialogVisible { get { return Menus.Count > 0 && !_unlock; } }
		/// <summary>
		/// Ordered bottom to top. Only the last entry receives input, and ResetScreens replaces the
		/// whole list.
		/// </summary>
		public List<MenuScreen> Menus;

		ColorBackGround _backgroundBlack;
		MainMenuBackGround _background;

		CreditsScreen _creditsScreen;
		VitaCreditsScreen _vitaCreditsScreen;
		AchievementsDisplay _achievements;
		BackersTome _backersTome;
		BackerRewards _myProfile;
		MyStats _myStats;
		RankScreen _rankScreen;

		GameOverScreen _youDiedScreen;
		NewGameWizad _gameWizard;
		/// <summary>
		/// Static and created once in the static constructor. It is never added to Menus; Update
		/// and Draw check its Active flag themselves, and while it is active it freezes the stack.
		/// </summary>
		public static readonly MessageBox Confirmation;
		MessageSign _messageSign;
		SaveSlotScreen _saveSlotScreen;
		TravelingCinematic _travelingCinematic;
		public ButtonDisplay ButtonDisplay = new ButtonDisplay();
		DialogueMenu dialogueMenu;
		public LoadingScreen loadingScreen;
		public MapMenu mapMenu;
		MainMenu menu;
		NoteMenu noteMenu;
		NpcMenu npcMenu;
		WheelofFateMenu wheelOfFateMenu;
		MatchingGameMenu matchGameMenu;
		public PlayerMenuScreen PlayerMenuScreen;
		PowerupMenu powerupMenu;
		public NameEntry NameEntry;
		SeedEntry seedEntry;
		SlotMachineMenu _slotMachineMenu;
		Quickmenu quickMenu;
		public BestiaryScreen BestiaryScreen;
		public OptionsScreen Options;
		Animation2D _savingAnimation;

		/// <summary>
		/// Seconds the save icon keeps showing after saving ends. Update counts it down, and Draw
		/// fades the icon over its last second.
		/// </summary>
		public float SavingFadeout;
		bool _showSavingGUI;
		public bool ShowSavingGUI
		{
			get { return _showSavingGUI; }
			// Turning the indicator off always restarts a 2.5 second fade-out, even if one is
			// already running.
			set
			{
				if(!value)
				{
					GlobalShare.Menus.SavingFadeout = 2.5f;
				}
				_showSavingGUI = value;
			}
		}
		/// <summary>
		/// Set only by Fade and cleared by RemoveAll.
		/// </summary>
		private bool _unlock = false;
		private float _fadeDuration = 1f;
		/// <summary>
		/// A single slot shared by ShowDialogueLine, ShowPlayerMenu and Fade, so each new
		/// assignment replaces the previous one. It runs at most once and is then nulled, either in
		/// RemoveScreen when the stack empties or in FinishFading. RemoveAll leaves it untouched.
		/// </summary>
		Action _exitCallback;
		public bool PausingWorld
		{
			// Checks every screen on the stack, not just the top one.
			get
			{
				for (int i = 0; i < Menus.Count; i++)
				if (Menus[i].PausesWorld)
					return true;
				return false;
			}
		}


		/// <summary>
		/// When false, Draw skips the black overlay, so a fade only changes the opacity passed to
		/// the screens.
		/// </summary>
		bool _drawBlack = true;

		static MenuManager()
		{
			Confirmation = new MessageBox();
		}

		public MenuManager()
		{
			ResetScreens();
		}

		/// <summary>
		/// Builds fresh screen instances and an empty stack. Screens from before are dropped
		/// without being deactivated. NameEntry and the slot machine are nulled so their Show
		/// methods create them lazily again.
		/// </summary>
		public void ResetScreens()
		{
			Menus = new List<MenuScreen>();
			PlayerMenuScreen = new PlayerMenuScreen();
			mapMenu = new MapMenu();
			npcMenu = new NpcMenu();
			dialogueMenu = new DialogueMenu();
			noteMenu = new NoteMenu();
			powerupMenu = new PowerupMenu();
			quickMenu = new Quickmenu();
			_messageSign = new MessageSign();
			_youDiedScreen = new GameOverScreen();
			_creditsScreen = new CreditsScreen();
			_vitaCreditsScreen = new VitaCreditsScreen();
			_achievements = new AchievementsDisplay();
			_backersTome = new BackersTome();
			_myProfile = new BackerRewards();
			_myStats = new MyStats();
			_rankScreen = new RankScreen();
			loadingScreen = new LoadingScreen();
			wheelOfFateMenu = new WheelofFateMenu();
			matchGameMenu = new MatchingGameMenu();
			menu = new MainMenu();
			Options = new OptionsScreen();
			BestiaryScreen = new BestiaryScreen();
			_gameWizard = new NewGameWizad();
			_saveSlotScreen = new SaveSlotScreen();
			_background = new MainMenuBackGround();
			_background.Active = true;
			_backgroundBlack = new ColorBackGround();
			// Started once here and advanced only while the save indicator is visible.
			_savingAnimation = Database.GetAnimation("ui_saveicon", false);
			_savingAnimation.Play();
			NameEntry = null;
			_slotMachineMenu = null;
		}

		public bool IsActive
		{
			get { return Menus.Count > 0; }
		}

		public bool IsStacked
		{
			get { return Menus.Count > 1; }
		}

		/// <summary>
		/// 1 means fully visible. RemoveAll sets it to 1, and Fade together with UpdateFade moves
		/// it between the requested values.
		/// </summary>
		float Opacity { get; set; }

		/// <summary>
		/// The name entry screen is created on first use and then reused. It is pushed on top
		/// without clearing the stack.
		/// </summary>
		public void ShowNameEntry(WorldSaveState savestate, Action cancel)
		{
			if (NameEntry == null)
				NameEntry = new NameEntry();
			NameEntry.Show(savestate, cancel);
			AddScreen(NameEntry);
		}

		public void ShowNameEntry(Func<string, bool> callback, string title, string defaultvalue)
		{
			if (NameEntry == null)
				NameEntry = new NameEntry();
			NameEntry.Show(callback, title, defaultvalue);
			AddScreen(NameEntry);
		}

		public void ShowAchievements()
		{
			_achievements.Show();
			AddScreen(_achievements);
		}

		public void ShowBackersTome()
		{
			_backersTome.Show();
			AddScreen(_backersTome);
		}

		public void ShowMyProfile()
		{
			_myProfile.Show();
			AddScreen(_myProfile);
		}

		public void ShowMyStats()
		{
			_myStats.Show();
			AddScreen(_myStats);
		}

		/// <summary>
		/// The final argument to Show is always false; the caller's background flag is applied
		/// afterwards through ShowBackGround.
		/// </summary>
		public void ShowConfirmation(string text, string yesText, string noText, Action action, Action action2, bool background = false)
		{
			Confirmation.Show(text, yesText, noText, action, action2 , false);
			Confirmation.ShowBackGround = background;
		}

		/// <summary>
		/// A message-only variant: it sets ShowButtons to false after Show, so no yes/no choices
		/// are drawn.
		/// </summary>
		public void ShowConfirmation(string text, bool background, bool important = false, Action a = null)
		{
			Confirmation.Show(text, important, a);
			Confirmation.ShowBackGround = background;
			Confirmation.ShowButtons = false;
		}


		[ScriptMethod]
		public void ShowCredits()
		{
			_creditsScreen.Show();
			AddScreen(_creditsScreen);
		}

		[ScriptMethod]
		public void ShowVitaCredits()
		{
			_vitaCreditsScreen.Show();
			AddScreen(_vitaCreditsScreen);
		}

		[ScriptMethod]
		public void ShowRank()
		{
			// Clears the stack first, so the rank screen is the only entry.
			RemoveAll();
			_rankScreen.Show();
			AddScreen(_rankScreen);
		}

		[ScriptMethod]
		public void ShowDemoScreen(bool showDied)
		{
			// Outside demo mode this returns without any change. Otherwise a new DemoScreen is
			// built on every call.
			if (!GlobalShare.DemoMode)
				return;
			DemoScreen scr = new DemoScreen(showDied);
			AddScreen(scr);
		}

		[ScriptMethod("Display a line of dialogue", ParameterType.RuntimeValue, ParameterType.String, ParameterType.RuntimeValue)]
		public void ShowDialogueLine(Action callback, string stringKey, Vector2 position)
		{
			// RemoveAll does not touch _exitCallback, so the callback is stored explicitly here.
			// It then runs when the dialogue screen deactivates and the stack becomes empty.
			RemoveAll();
			dialogueMenu.Initialize(callback, stringKey, position);
			_exitCallback = callback;
			AddScreen(dialogueMenu);
		}

		public void ShowDialogueLines(NPC npc, Vector2 position, bool isIntialize)
		{
			RemoveAll();
			dialogueMenu.Initialize(npc, position, isIntialize);
			AddScreen(dialogueMenu);
		}

		public void ShowDied(bool b)
		{
			RemoveAll();
			_youDiedScreen.Show();
			AddScreen(_youDiedScreen);
		}

		public void ShowLoading(bool fade, bool queSong = true, bool showBackgound = true)
		{
			// The background goes in first so it sits under the loading screen. Fade(0, 1, 1)
			// brings everything up from black over one second.
			RemoveAll();

			if (showBackgound)
				AddScreen(_background);
			else
				AddScreen(_backgroundBlack);

			AddScreen(loadingScreen);
			loadingScreen.Show(queSong);
			if (fade)
				Fade(0, 1, 1);
		}

        public void LoadTextures()
        {
            _background.LoadTextures();
        }

		public void ShowMainMenu()
		{
			RemoveAll();
			AddScreen(_background);
			AddScreen(menu);
			menu.Show();
		}

		public void ShowMapMenu()
		{
			RemoveAll();
			if (Menus.Count == 0)
			{
				SoundHelper.Play(SoundHelper.SoundEffectType.Pause, 0f);
			}
			// After RemoveAll the map menu is the only screen on the stack.
			mapMenu.Initialize(false);
			AddScreen(mapMenu);
		}

		public void ShowNewGameWiz(Action<WorldSaveState> callback)
		{
			// The wizard is pushed above the main-menu background. The callback receives the
			// WorldSaveState the wizard produces.
			RemoveAll();
			AddScreen(_background);
			AddScreen(_gameWizard);
			_gameWizard.Show(callback);
		}

		public void ShowNpcMenu(NPC npc, bool ignoreInput = false)
		{
			RemoveAll();
			// The input flag is set before Initialize runs, so initialization already sees it.
			npcMenu.IgnoreInput = ignoreInput;
			npcMenu.Initialize(npc);
			AddScreen(npcMenu);
		}

		public void ShowWheelofFate(Showman showman)
		{
			RemoveAll();
			wheelOfFateMenu.Show(showman);
			AddScreen(wheelOfFateMenu);
		}

		[ScriptMethod]
		public void ShowMatchGameMenu()
		{
			RemoveAll();
			matchGameMenu.Show();
			AddScreen(matchGameMenu);
		}


		public void ShowOptions(bool isMainMenu)
		{
			RemoveAll();
			AddScreen(_background);
			AddScreen(Options);
			Options.Show(isMainMenu);
		}

		public void ShowPlayerMenu(Action exitCallback = null)
		{
			// Fade stores the same callback, so FinishFading runs it and clears it when the 0.4
			// second fade-in ends. The fade uses drawBlack false, so no black overlay is drawn.
			RemoveAll();
			_exitCallback = exitCallback;
			PlayerMenuScreen.Loaded();
			AddScreen(PlayerMenuScreen);
			Fade(0, 1, 0.4f, exitCallback, false);
		}

		public void ShowPowerupMenu(Item powerup)
		{
			RemoveAll();
			powerupMenu.Initialize(powerup);
			AddScreen(powerupMenu);
		}

		public void ShowReadable(Item readable)
		{
			// Pushed on top of whatever is open without clearing, so closing the note returns to
			// the screen beneath it.
			noteMenu.Initialize(readable);
			AddScreen(noteMenu);
		}

		public void ShowSaveSlot(bool fromTitleScreen)
		{
			// The save slot screen sits above the shared main-menu background; the flag is passed
			// on to the screen's Show.
			RemoveAll();
			AddScreen(_background);
			AddScreen(_saveSlotScreen);
			_saveSlotScreen.Show(fromTitleScreen);
		}

		public void ShowSignMessage(StringStore text, bool encrypted, SignType signType, string titleKey, int customOffset)
		{
			RemoveAll();
			_messageSign.Show(text, encrypted, signType, titleKey, customOffset);
			AddScreen(_messageSign);
		}

		[ScriptMethod]
		public void ShowSlotMachine()
		{
			RemoveAll();
			// Created lazily and kept afterwards; ResetScreens nulls it again.
			if (_slotMachineMenu == null)
				_slotMachineMenu = new SlotMachineMenu();
			_slotMachineMenu.Show();
			AddScreen(_slotMachineMenu);
		}

		[ScriptMethod]
		public void ShowTravelingCinematic()
		{
			RemoveAll();
			// A new instance is built on every call. RemoveAll nulls the field when it finds this
			// instance on the stack.
			_travelingCinematic = new TravelingCinematic();
			AddScreen(_travelingCinematic);

			_travelingCinematic.Show();
			GlobalShare.Camera.ResetVeiwPort();
		}

		/// <summary>
		/// Nothing checks for duplicates, so pushing a screen that is already on the stack adds a
		/// second entry.
		/// </summary>
		void AddScreen(MenuScreen menu)
		{
			menu.Active = true;
			Menus.Add(menu);
		}

		/// <summary>
		/// Resets input and restores full opacity, then deactivates every screen before clearing
		/// the list. It neither runs nor clears _exitCallback, and it touches neither Confirmation
		/// nor a running fade.
		/// </summary>
		public void RemoveAll()
		{
			GlobalShare.InputState.Reset();
			Opacity = 1;
			for (int i = 0; i < Menus.Count; i++)
			{
				MenuScreen screen = Menus[i];
				screen.Active = false;
				if (screen == _travelingCinematic)
					_travelingCinematic = null;
			}
			Menus.Clear();
			_unlock = false;
		}

		/// <summary>
		/// Pops only the top entry. If the stack is now empty, the stored exit callback runs once.
		/// Without a callback, input is reset and the local player's right-hand, left-hand and jump
		/// flags are set to true.
		/// </summary>
		void RemoveScreen()
		{
			if (Menus.Count == 0)
				return;
			Menus.RemoveAt(Menus.Count - 1);
			if (Menus.Count < 1)
			{
				if (_exitCallback != null)
				{
					_exitCallback();
					_exitCallback = null;
				}
				else
				{
					GlobalShare.InputState.Reset();
					GlobalShare.LocalPlayer.Input.IsUsingRightHand = true;
					GlobalShare.LocalPlayer.Input.IsUsingLeftHand = true;
					GlobalShare.LocalPlayer.Input.IsJumping = true;
				}
			}
		}

		public void Update(float elapsed)
		{
			// Button hints are rebuilt each frame by whichever screens update below.
			ButtonDisplay.Reset();

			// While a confirmation is open, only it and the fader advance. Stack screens and the
			// save icon countdown are paused until it closes.
			if (Confirmation.Active)
			{
				Confirmation.Update(elapsed, true);
				UpdateFade(elapsed);
				ButtonDisplay.Update(elapsed);
				return;
			}


			if (ShowSavingGUI || SavingFadeout > 0)
			{
				if (SavingFadeout > 0)
					SavingFadeout -= elapsed;
				_savingAnimation.Update(elapsed);
			}

			if (Menus.Count > 0)
			{
				// Removing the top entry inside this loop lowers Count, so the loop ends on that
				// same pass.
				for (int i = 0; i < Menus.Count; i++)
				{
					MenuScreen screen = Menus[i];
					// Only the top screen gets input. If it has already deactivated itself, it is
					// popped this frame and not updated.
					if (i == Menus.Count - 1)
					{
						if (!screen.Active)
							RemoveScreen();
						else
							screen.Update(elapsed, !Confirmation.Active);
					}
					else if (screen.DrawCovered)
					{
						// Covered screens keep animating without input, but only when they opt in
						// through DrawCovered.
						screen.Update(elapsed, false);
					}
				}

				ButtonDisplay.Update(elapsed);
				// With an empty stack and no confirmation the fader is not advanced, so a fade
				// started on an empty stack waits until a screen is pushed.
				UpdateFade(elapsed);
			}
		}

		public void UpdateQuickmenu(float elapsed)
		{
			quickMenu.Update(elapsed, false);
		}

		#region Fader
		void UpdateFade(float elapsed)
		{
			// processing fade in-out
			if (Fading)
			{
				// The opacity is computed from the time elapsed before this frame's step.
				// FinishFading then snaps it to the exact target once the duration has passed.
				Opacity = Quadratic.EaseIn(_elapsedFadeIn, _startOpacity, _targetOpacity, _fadeDuration);
				_elapsedFadeIn += elapsed;
				if (_elapsedFadeIn >= _fadeDuration)
				{
					FinishFading();
				}
			}
		}
		#endregion

		public void HideSavingIndicator(bool showSavedMessage, bool success)
		{
			ShowSavingGUI = false;
			// Also set by the ShowSavingGUI setter above, so the fade-out always starts from 2.5
			// seconds.
			SavingFadeout = 2.5f;
			// The status message is skipped when there is no world or no message display, which
			// can be the case on menus outside gameplay.
			if (showSavedMessage && GlobalShare.World != null && GlobalShare.World.MessageDisplay != null)
			{
				if (success)
				{
					GlobalShare.World.MessageDisplay.AddStatusMessageKey("prop_savepoint_success");
				}
					
				else
				{
					GlobalShare.World.MessageDisplay.AddStatusMessageKey("prop_savepoint_fail");
				}
			}
		}

		public void Draw(SpriteBatch sb)
		{
			// Screens are drawn bottom to top: every screen marked DrawCovered, plus the top one.
			for (int i = 0; i < Menus.Count; i++)
			{
				MenuScreen menu = Menus[i];
				if (menu.DrawCovered || i == Menus.Count-1)
					menu.Draw(sb, Opacity);
			}


			if (Confirmation.Active)
				Confirmation.Draw(sb, Opacity);


			// The overlay is the inverse of Opacity. For example, an opacity of 0.25 gives a black
			// layer at alpha 0.75 across the native resolution.
			float overlay = 1.0f - Opacity;
			if (overlay > 0 && _drawBlack)
			{
				sb.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), ColorPalette.UIBlack * overlay);
			}

			if (!GlobalShare.DemoMode)
			{
				if (ShowSavingGUI || SavingFadeout > 0)
				{
					float alpha = 1;
					// The icon stays fully opaque until the countdown drops below one second. A
					// SavingFadeout of 0.4 then gives an alpha of 0.4.
					if (!ShowSavingGUI && SavingFadeout < 1)
					{
						alpha = SavingFadeout;
					}
					_savingAnimation.Draw(sb, new Vector2(GlobalShare.Safezone.Right - 12, 52), false, 0, Color.White * alpha);
				}
			}

			// Button hints are drawn only while a screen is open, even though ButtonDisplay is
			// also updated during a confirmation.
			if (Menus.Count > 0)
			{
				ButtonDisplay.Draw(sb, Opacity);
			}
		}

		/// <summary>
		/// Draws a three-slice panel from the button panel sprite: a 4 px cap, a 1 px column
		/// stretched to the text width, and a mirrored cap. The title is centered at y 18 with a
		/// shadow 1 px lower. A 100 px title on a 320 px wide target gives x 110, with the caps at
		/// 105 and 210.
		/// </summary>
		public static void DrawMenuTitle(SpriteBatch sb, string title, float alpha)
		{
			if (string.IsNullOrEmpty(title))
				return;
			Vector2 size = GlobalShare.Font_Large_Bold.MeasureString(title);
			int x = (int)(GlobalShare.NativeResolution.X / 2 - (size.X / 2));
			Rectangle srcRect = Database.TextureAtlas["UI/ui_buttonpanel"].SrcRect;
			int y = 18;
			int width = (int)size.X;
			sb.Draw(Database.TextureAtlas["UI/ui_buttonpanel"].Wrap.Texture,
				new Rectangle(x - 5, y - 2, 4, 17),
				new Rectangle(srcRect.X, srcRect.Y, 4, 17),
				Color.White * alpha, 0, Vector2.Zero, SpriteEffects.None, 1f);
			sb.Draw(Database.TextureAtlas["UI/ui_buttonpanel"].Wrap.Texture,
				new Rectangle(x - 1, y - 2, width + 1, 17),
				new Rectangle(srcRect.X + 5, srcRect.Y, 1, 17),
				Color.White * alpha);
			sb.Draw(Database.TextureAtlas["UI/ui_buttonpanel"].Wrap.Texture,
				new Rectangle(x + width, y - 2, 4, 17),
				new Rectangle(srcRect.X, srcRect.Y, 4, 17),
				Color.White * alpha, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 1f);

			sb.DrawString(GlobalShare.Font_Large_Bold, title, new Vector2((float)x, (float)y + 1f).Truncate(), ColorPalette.TextShadowColor * alpha, 0, Vector2.Zero, 1f, SpriteEffects.None, 1f);
			sb.DrawString(GlobalShare.Font_Large_Bold, title, new Vector2((float)x, (float)y).Truncate(), Color.White * alpha, 0, Vector2.Zero, 1f, SpriteEffects.None, 1f);
		}

		/// <summary>
		/// Uses the same three slices as DrawMenuTitle at the fixed screen position (22, 187). The
		/// width sets only the stretched middle, so the whole panel is width + 8 px. It is mapped
		/// through ScreenToWorld when drawn inside a camera-transformed batch.
		/// </summary>
		public void DrawButtonPanel(SpriteBatch sb, int width, bool translateScreenToWorld = false)
		{
			Rectangle srcRect = Database.TextureAtlas["UI/ui_buttonpanel"].SrcRect;
			Vector2 position = new Vector2(22, 187);
			if (translateScreenToWorld)
				position = GlobalShare.Camera.ScreenToWorld(position);
			sb.Draw(Database.TextureAtlas["UI/ui_buttonpanel"].Wrap.Texture,
					new Rectangle((int)position.X - 1, (int)position.Y, 4, 17),
					new Rectangle(srcRect.X, srcRect.Y, 4, 17),
					Color.White, 0, Vector2.Zero, SpriteEffects.None, 1f);
			sb.Draw(Database.TextureAtlas["UI/ui_buttonpanel"].Wrap.Texture,
				new Rectangle((int)position.X + 3, (int)position.Y, width, 17),
				new Rectangle(srcRect.X + 5, srcRect.Y, 1, 17),
				Color.White);
			sb.Draw(Database.TextureAtlas["UI/ui_buttonpanel"].Wrap.Texture,
				new Rectangle((int)position.X + 3 + width, (int)position.Y, 4, 17),
				new Rectangle(srcRect.X, srcRect.Y, 4, 17),
				Color.White, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 1f);
		}

		public static void DrawBubble(SpriteBatch sb, Rectangle rect, Vector2 speakerPosition, int horzOffset, float alpha = 0.93f, string speaker = null)
		{
			const int PAD = 3;
			
			// Corner sprites sit 3 px (PAD) in from each corner. Fill strips cover the edges
			// between them, and a final fill covers the interior.
			sb.Draw(Database.TextureAtlas["UI/ui_bubble_corner_ul"].Wrap.Texture, new Vector2(rect.X, rect.Y), Database.TextureAtlas["UI/ui_bubble_corner_ul"].SrcRect, Color.White * alpha);
			sb.Draw(Database.TextureAtlas["UI/ui_bubble_corner_ur"].Wrap.Texture, new Vector2(rect.Right - PAD, rect.Y), Database.TextureAtlas["UI/ui_bubble_corner_ur"].SrcRect, Color.White * alpha);
			sb.Draw(Database.TextureAtlas["UI/ui_bubble_corner_dl"].Wrap.Texture, new Vector2(rect.X, rect.Bottom - PAD), Database.TextureAtlas["UI/ui_bubble_corner_dl"].SrcRect,  Color.White * alpha);
			sb.Draw(Database.TextureAtlas["UI/ui_bubble_corner_dr"].Wrap.Texture, new Vector2(rect.Right - PAD, rect.Bottom - PAD), Database.TextureAtlas["UI/ui_bubble_corner_dr"].SrcRect,  Color.White * alpha);
			sb.Draw(Database.TextureAtlas["UI/ui_bubble_fill"].Wrap.Texture, new Rectangle(rect.X + 3, rect.Y, rect.Width - 6, 3), Database.TextureAtlas["UI/ui_bubble_fill"].SrcRect, Color.White * alpha);
			sb.Draw(Database.TextureAtlas["UI/ui_bubble_fill"].Wrap.Texture, new Rectangle(rect.X + 3, rect.Bottom - 3, rect.Width - 6, 3), Database.TextureAtlas["UI/ui_bubble_fill"].SrcRect, Color.White * alpha);
			sb.Draw(Database.TextureAtlas["UI/ui_bubble_fill"].Wrap.Texture, new Rectangle(rect.X, rect.Y + 3, 3, rect.Height - 6), Database.TextureAtlas["UI/ui_bubble_fill"].SrcRect, Color.White * alpha);
			sb.Draw(Database.TextureAtlas["UI/ui_bubble_fill"].Wrap.Texture, new Rectangle(rect.Right - 3, rect.Y + 3, 3, rect.Height - 6), Database.TextureAtlas["UI/ui_bubble_fill"].SrcRect, Color.White * alpha);
			sb.Draw(Database.TextureAtlas["UI/ui_bubble_fill"].Wrap.Texture, new Rectangle(rect.X + 3, rect.Y + 3, rect.Width - 6, rect.Height - 6), Database.TextureAtlas["UI/ui_bubble_fill"].SrcRect, Color.White * alpha);


			// True when the speaker is to the right of the local player. This picks the tail's
			// offset and whether it is flipped.
			bool playerRight = GlobalShare.LocalPlayer.Position.X < speakerPosition.X;
			Vector2 speakerScreen = GlobalShare.Camera.WorldToScreen(speakerPosition);
			// The tail sits 5 px right of the speaker, or 10 px left of it, plus horzOffset, and
			// is then clamped inside the bubble. A speaker at screen x 150 with offset 0 and a
			// bubble spanning 160 to 260 yields 155, which is clamped to 163.
			int ballOnTailX = (int)speakerScreen.X + (playerRight ? 1 : -2) * 5 + horzOffset;
			if (ballOnTailX < rect.X + PAD)
				ballOnTailX = rect.X + PAD;
			else if (ballOnTailX > rect.Right - PAD)
				ballOnTailX = rect.Right - PAD;

			sb.Draw(Database.TextureAtlas["UI/ui_bubble_speech"].Wrap.Texture, new Vector2(ballOnTailX, rect.Bottom), Database.TextureAtlas["UI/ui_bubble_speech"].SrcRect,  Color.White * alpha, 0.0f, Vector2.Zero, 1, playerRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally, 1f);

			// The name tag is drawn at full opacity whatever alpha is. It sits 3 px right of and 6
			// px above the bubble's top-left corner, and the name text starts 3 px above the tag
			// in grey.
			if (!string.IsNullOrEmpty(speaker))
			{
				Point speakerBubbleOffset = new Point(PAD, -6);
				Point speakerBubblePoint = new Point(rect.X + speakerBubbleOffset.X, rect.Y + speakerBubbleOffset.Y);
				Rectangle nameTag = Database.TextureAtlas["UI/ui_npcname"].SrcRect;
				sb.Draw(Database.TextureAtlas["UI/ui_npcname"].Wrap.Texture, new Vector2(speakerBubblePoint.X, speakerBubblePoint.Y), new Rectangle(nameTag.X, nameTag.Y, 4, nameTag.Height), Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 1f);
				int speakerExtraWidth = (int)GlobalShare.Font_BubbleNames.MeasureString(speaker).X;

				sb.Draw(Database.TextureAtlas["UI/ui_npcname"].Wrap.Texture, new Rectangle(speakerBubblePoint.X + 4, speakerBubblePoint.Y, speakerExtraWidth, nameTag.Height), new Rectangle(nameTag.X + 5, nameTag.Y, 1, nameTag.Height), Color.White, 0, Vector2.Zero, SpriteEffects.None, 1f);
				// The right cap is cut from 7 px into the name tag sprite rather than being a
				// mirrored copy of the left cap.
				sb.Draw(Database.TextureAtlas["UI/ui_npcname"].Wrap.Texture, new Vector2(speakerBubblePoint.X + 4 + speakerExtraWidth, speakerBubblePoint.Y), new Rectangle(nameTag.X + 4 + 3, nameTag.Y, 4, nameTag.Height), Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 1f);
				sb.DrawString(GlobalShare.Font_BubbleNames, speaker, new Vector2(speakerBubblePoint.X + 4, speakerBubblePoint.Y - 3), new Color(180, 180, 180));
			}
		}

		#region Fader

		bool Fading = false;
		float _elapsedFadeIn = 0f;
		/// <summary>
		/// _targetOpacity holds the change from start to target, not the target itself.
		/// FinishFading adds the two back together.
		/// </summary>
		float _startOpacity = 0;
		float _targetOpacity = 0;

		/// <summary>
		/// Does nothing unless a fade is running. A target of 0 or below clears the whole stack.
		/// The exit callback runs after that clear, so a screen it opens is not removed straight
		/// away.
		/// </summary>
		internal void FinishFading()
		{
			if (!Fading)
				return;
			Fading = false;
			Opacity = _startOpacity + _targetOpacity;
			if (Opacity <= 0)
				RemoveAll();
			if (_exitCallback != null)
			{
				_exitCallback();
				_exitCallback = null;
			}
		}

		/// <summary>
		/// Fade(1, 0, 0.5) stores a change of -1 and ends with opacity 0 after half a second, which
		/// clears the stack. The exit callback is overwritten even when null, so any callback
		/// stored earlier is dropped.
		/// </summary>
		public void Fade(float currentOpacity, float targetOpacity, float duration, Action exitCallback = null, bool drawBlack = true, bool unlock = false)
		{
			_exitCallback = exitCallback;
			Fading = true;
			_targetOpacity = targetOpacity - currentOpacity;
			Opacity = currentOpacity;
			_startOpacity = currentOpacity;
			_elapsedFadeIn = 0;
			_fadeDuration = duration;
			_drawBlack = drawBlack;
			_unlock = unlock;
		    // Unlocking resets input and the player's hand and jump flags in the same way
		    // RemoveScreen does. IsDialogVisible then reports false until RemoveAll runs.
		    if (_unlock)
		    {
		        GlobalShare.InputState.Reset();
		        GlobalShare.LocalPlayer.Input.IsUsingRightHand = true;
		        GlobalShare.LocalPlayer.Input.IsUsingLeftHand = true;
		        GlobalShare.LocalPlayer.Input.IsJumping = true;
		    }
		}

		#endregion

		public void DrawFullRes(SpriteBatch spriteBatch)
		{

		}

		public void CloseNPCMenu()
		{
			// The NPC menu leaves the stack only when Update later finds it inactive at the top.
			npcMenu.Close();
		}

		public void ShowSeedEntry(WorldSaveState worldSaveState)
		{
			// Created on first use and not recreated by ResetScreens. It is pushed on top without
			// clearing the stack.
			if (seedEntry == null) seedEntry = new SeedEntry();
			seedEntry.Show(worldSaveState);
			AddScreen(seedEntry);
		}

        public void ShowCustom(UIComponent comp, bool showbackground)
        {
            // Replaces the stack with the given component, optionally placed over the main-menu
            // background.
            RemoveAll();
            if (showbackground)
                AddScreen(_background);
            AddScreen(comp);
        }
    }
}
