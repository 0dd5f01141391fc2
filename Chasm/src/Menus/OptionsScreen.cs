/*
 * Runs the options menu as a two-level panel: a list of category names, then a scrollable list of
 * setting controls for the chosen category, with currentCategory null meaning the category list is
 * showing. Show builds every control once, guarded by OptionCategories being null, and on each
 * call reloads their values from global state and ConfigReader, so it must run before Update, Draw
 * or ActivateButton. ActivateButton opens a category and fills the shared Settings list, while
 * CancelActionMeth steps back out or, at the top level, calls SaveSettings and leaves.
 * SaveSettings applies values and writes config keys, then queues SaveConfig, which writes the
 * settings file on a background task gated by GlobalShare.SaveLock.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Chasm.Menus.UI;
using System.Collections.Generic;
using Chasm.Gameplay;
using welsalor.common;
using MessageBox = Chasm.Menus.UI.MessageBox;

namespace Chasm.Menus {
	/// <summary>
	/// Panel whose Action1 and Cancel buttons are wired in Show to ActivateButton and
	/// CancelActionMeth.
	/// </summary>
	public class OptionsScreen : UIPanel
	{
		/// <summary>
		/// Category names listed at the top level; being null also tells Show that no control has
		/// been built yet.
		/// </summary>
		UIStack<string> OptionCategories;
		/// <summary>
		/// Maps each localized category name, plus the literal "DEBUG", to its controls; only
		/// categories with at least one control are added to OptionCategories.
		/// </summary>
		Dictionary<string, List<UISetting>> _settingsByCategory;
		/// <summary>
		/// Fixed when the object is constructed; used to centre both lists horizontally.
		/// </summary>
		float screenHalfWidth = GlobalShare.NativeResolution.X / 2f;
		/// <summary>
		/// One list view reused for every category; ActivateButton clears and refills it on each
		/// entry.
		/// </summary>
		UIListView<UISetting> Settings;

		UISlider MusicSlider;
		UISlider SoundSlider;
		UIBool Fullscreen;
		UIAction AudioResetDefaults;
		UISlider Scale;
		UIBool VisualStyle;
		UICombo _languageCombo;
		UIBool Strobes;
		UIPicker ButtonStyle;
		UIBool _gamePadDisable;
		UIBool _disableRumble;
		/// <summary>
		/// Its items are the "WxH" keys of _displayModes, so its Value can be looked up there
		/// directly.
		/// </summary>
		UIPicker _resolutionPicker;
		Dictionary<string, DisplayMode> _displayModes;

		/// <summary>
		/// Null while the category list is shown, otherwise the open category's name; Update, Draw,
		/// ActivateButton and CancelActionMeth all branch on it.
		/// </summary>
		string currentCategory;
		/// <summary>
		/// Y of the category arrow when the selection last changed; the tween in Draw eases from
		/// here.
		/// </summary>
		float _arrowYStart;
		/// <summary>
		/// Seconds since the category selection changed, advanced in Update and reset by the
		/// selection callback.
		/// </summary>
		float _arrowElapsedMove;
		/// <summary>
		/// Where the category arrow was last drawn; Draw uses it as both the tween output and the
		/// distance check.
		/// </summary>
		Vector2 catSelectionPos;

		/// <summary>
		/// Music volume captured in Show; SaveSettings compares against it to decide whether to
		/// restart music.
		/// </summary>
		float oldMusicVal;

		/// <summary>
		/// Set from Show(false); it turns off confirmation handling, language reload and panel
		/// actions, and lowers music while the audio page is in use.
		/// </summary>
		bool inPlayerMenu;

		public override bool DrawCovered { get { return false; } }
		/// <summary>
		/// Only controls whether the menu title is drawn.
		/// </summary>
		public bool DrawBackground = true;

		/// <summary>
		/// Localized names read in Show; currentCategory is compared to them with string value
		/// equality.
		/// </summary>
		string gameCategory;
		string audioCategory;
		string videoCategory;
		string controlsCategory;

		public OptionsScreen()
		{
		}

		#region Logic
		/// <summary>
		/// At the top level this opens the selected category; inside a category it forwards the
		/// press to the selected setting, but only if that setting has an ActivateName.
		/// </summary>
		public void ActivateButton()
		{
			if (currentCategory == null) {
				currentCategory = OptionCategories.SelectedItem;
				Title = currentCategory + " " + Database.GetString("mainmenu_options");
				Settings.Clear();
				// Last header added, so a run of settings sharing a Category gets one header; on
				// the controls page MoveUp adds the keyboard header and the gamepad toggle adds
				// the misc header.
				string cat = null;
				if (_settingsByCategory.ContainsKey(currentCategory)) {

					foreach (UISetting type in _settingsByCategory[currentCategory]) {
						if (!string.IsNullOrWhiteSpace(type.Category) && type.Category != cat) {
							Settings.AddCategory(type.Category);
							cat = type.Category;
						}
						Settings.AddItem(type, type.Height);
					}
				}

				// Starts with no row selected, so the SelectionChanged call below only clears
				// focus left over from the previous page.
				Settings.SelectedIndex = -1;

				Settings.Enabled = true;
				Settings.Active = true;

				//if it is the control page we want it to fit because they don't show the values, if its any other page we want it to fit in the box and scroll as needed.
				if (currentCategory == controlsCategory) {
					// Fixed height; the later MessageBox frame is sized from this value.
					Settings.Height = 140;
				}
				else
					Settings.Height = Math.Min(Settings.CalcFullHeight(), 160);

				// Centres the list vertically; for example, a 160-high list on a 200-high native
				// screen gives 100 - 80 = 20, which the next lines raise to 35.
				int yPos = (int)(GlobalShare.NativeResolution.Y / 2f - Settings.Height / 2f);

				if (currentCategory == controlsCategory) {
					Settings.Width = 155;
					// Re-applied on every entry to the controls page; the same value each time, so
					// repeating it changes nothing.
					foreach(var setting in _settingsByCategory[controlsCategory]) {
						setting.ValueOffset = 12;
					}
				}
				else {
					Settings.Width = 145;
				}

				Settings.RelativePosition = new Vector2((int)(screenHalfWidth - Settings.Width / 2f), Math.Max(yPos, 35));
				// Refresh runs after size and position are set, then SelectionChanged resets focus
				// and the action label for the new contents.
				Settings.Refresh();
				SelectionChanged();
			}
			else {
				// Inside a category, rows with an empty ActivateName ignore the action button.
				if (Settings.SelectedItem != null && !string.IsNullOrEmpty(Settings.SelectedItem.ActivateName))
					((UISetting)Settings.SelectedItem).ActivateButton();
			}
		}

		/// <summary>
		/// Label for the action button: confirm at the top level, the selected row's ActivateName
		/// inside a category, or empty when no row is selected.
		/// </summary>
		public string ActivateButtonText {
			get {
				if (currentCategory == null)
					return Database.GetString("label_confirm");
				else
					if (Settings.SelectedItem != null)
						return Settings.SelectedItem.ActivateName;
					else
						return string.Empty;
			}
		}

		/// <summary>
		/// Shared handler for both volume sliders, the button style picker and the CRT toggle: it
		/// applies both volumes at once, plays the move sound, and switches the visual style.
		/// </summary>
		private void ValueChanged()
		{
			SoundHelper.UserVolume = SoundSlider.Value;
			// The second argument is false while the player menu is open.
			Ghettoblaster.SetUserVolume(MusicSlider.Value, !inPlayerMenu);
			SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
			Chasm.VisualStyle val = Chasm.VisualStyle.Pixel;
			if (VisualStyle.Value == true) {
				val = Chasm.VisualStyle.CRT;
			}
			// Shader resolution is reset only when the style really changes, not on every slider
			// step.
			if (GlobalShare.FX_VisualStyle != val) {
				GlobalShare.FX_VisualStyle = val;
				GlobalShare.Game.SetShaderResolution();
			}
		}

		/// <summary>
		/// The Action/Function the cancel button does.
		/// </summary>
		internal void CancelActionMeth()
		{
			// An open confirmation dialog takes the cancel press before anything else.
			if (MenuManager.Confirmation.Active) {
				MenuManager.Confirmation.Hide();
				return;
			}

			// At the top level cancel saves, then returns to the main menu or, in the player menu,
			// closes after capping the music.
			if (currentCategory == null ) {
				SaveSettings();
				if (!inPlayerMenu) {
					Ghettoblaster.SetUserVolume(MusicSlider.Value, true);
					GlobalShare.Menus.ShowMainMenu();
				}
				else {
					// Lowers music to 0.2 when the slider is above 0.2, or is any nonzero value
					// while SystemVolume is 0; for example 0.5 becomes 0.2, but 0.1 with
					// SystemVolume 0.3 is left alone.
					if (MusicSlider.Value > 0.2f || (MusicSlider.Value > 0 && Ghettoblaster.SystemVolume == 0)) {
						GlobalShare.MusicPlayer.SetVolume(0.2f);
					}
					Close();
				}
			}
			else {
				// Inside a category, cancel only returns to the category list; Settings keeps its
				// rows until the next ActivateButton.
				Title = Database.GetString("mainmenu_options");
				currentCategory = null;
			}
		}

		/// <summary>
		/// the function called on selection changed
		/// </summary>
		private void SelectionChanged()
		{
			// Clears focus on every row before refocusing the selected one.
			for (int i = 0; i < Settings.Items.Count; i++) {
				UISetting type = Settings.Items[i];
				if (type != null) {
					type.IsFocused = false;
					
					// Because this check covers every row, opening the audio page in the player
					// menu already lowers the music, whichever row is selected.
					if (type == MusicSlider && inPlayerMenu) {
						//turn down the game music for the player menu to hear the samples.
						if (MusicSlider.Value > 0.2f || (MusicSlider.Value > 0 && Ghettoblaster.SystemVolume == 0)) {
							GlobalShare.MusicPlayer.SetVolume(0.2f);
						}
					}
				}
			}
			// The selected row gets focus, its Focused callback, and sets the action button label.
			if (Settings.SelectedItem != null) {
				Settings.SelectedItem.IsFocused = true;
				Settings.SelectedItem.Focused();


				if (Settings.SelectedItem == MusicSlider && inPlayerMenu) {
					//turn down the game music for the player menu to hear the samples.
					if (MusicSlider.Value > 0.2f || (MusicSlider.Value > 0 && Ghettoblaster.SystemVolume == 0)) {
						GlobalShare.MusicPlayer.SetVolume(0.2f);
					}
				}

				Action1Text = ((UISetting)Settings.SelectedItem).ActivateName;
			}
		}

		/// <summary>
		/// a list view draw item
		/// </summary>
		/// <param name="listview">The list view.</param>
		/// <param name="index">The index.</param>
		/// <param name="sb">The spritebatch.</param>
		/// <param name="type">the item type</param>
		/// <param name="position">the draw position</param>
		/// <param name="column">column number.</param>
		/// <param name="alpha">The opacity.</param>
		private void DrawItem(UIListView<UISetting> listview, int index, SpriteBatch sb, UISetting type, Vector2 position, int column, bool isdetail, float alpha)
		{
			// The list view supplies the row position; the setting's own Offset is added before it
			// draws itself.
			type.RelativePosition = position + type.Offset;
			type.Draw(sb,alpha);
		}

		#endregion
	
		#region Drawing and Updating

		/// <summary>
		/// Does nothing while inactive; in the main menu an open confirmation dialog gets the whole
		/// update and the return skips the panel's own update.
		/// </summary>
		public override void Update(float elapsedTime, bool focused)
		{
			if (Active) {
				if (!inPlayerMenu) {
					if (MenuManager.Confirmation.Active) {
						MenuManager.Confirmation.Update(elapsedTime, focused);
						return;
					}
				}

				if (currentCategory != null)
				{
					Settings.Update(elapsedTime, focused);
					if (Settings.Enabled) {
						for (int i = 0; i < Settings.Items.Count; i++) {
							UISetting type = Settings.Items[i];
							if (type != null)
								type.Update(elapsedTime, (Settings.SelectedIndex == i) ? focused : false);
						}
					}
				}
				else {
					// Drives the arrow tween in Draw, which compares this time against 0.18
					// seconds.
					_arrowElapsedMove += elapsedTime;
					OptionCategories.Update(elapsedTime, focused);
				}

				// Runs after the lists so the panel's own buttons update last.
				base.Update(elapsedTime, focused);
			}
		}

		/// <summary>
		/// Draws the title, then either the category box with its animated arrow or the open
		/// category's framed list, then the panel, then any confirmation dialog.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch, float opacity)
		{
			if (Active) {
				float alpha = opacity;
				
				if (DrawBackground) {
					MenuManager.DrawMenuTitle(spriteBatch, Title, alpha);
				}

				if (currentCategory == null)
				{
					int optXStart = (int)OptionCategories.RelativePosition.X;
					int optYStart = (int)OptionCategories.RelativePosition.Y;
					// Absolute x where row content starts, 4 pixels inside the list's left edge.
					int boxPadding = optXStart + 4;

					// Small tweaks so the frame from MessageBox.DrawModel sits around the category
					// text.
					var bboxOffset = new Point(2, -2);
					var bboxSize = new Point(-4, 1);
					MessageBox.DrawModel(spriteBatch, OptionCategories.RelativePosition.ToPoint().Add(bboxOffset), new Point(OptionCategories.Width, OptionCategories.Height).Add(bboxSize), 
										 false, opacity);

					// Vertical offset of the current row; rows are drawn 13 pixels apart, separate
					// from the list's ItemHeight.
					int i = 0;
					for (int j = 0; j < OptionCategories.Items.Count; j++)
					{
						Color txtFillColor = Color.White;
						bool isOptSelected;
						isOptSelected = OptionCategories.SelectedIndex == j;

						if (isOptSelected) {

							//blink effect
							var diff = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5f));
							// Blink factor |sin(5t)| swings between 0 and 1 about every 0.63
							// seconds, fading the selected label between the two reds.
							txtFillColor = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, diff) * opacity;
						}
						else {
							txtFillColor = ColorPalette.UIRed * opacity;
						}

						if (isOptSelected) {
							// When the new arrow spot is within 20 pixels of the last drawn one, a
							// move has started, and under 0.18 seconds have passed, the y eases
							// from _arrowYStart to the target; otherwise it snaps. A one-row move
							// of 13 pixels tweens, a two-row jump of 26 snaps.
							var arrowLoc = new Vector2(boxPadding + 6, optYStart + 7 + i);
							float time = 0.18f;
							if (arrowLoc.Distance(catSelectionPos) <= 20 && _arrowYStart != 0 && _arrowElapsedMove <= time) {
								if (arrowLoc.Y != catSelectionPos.Y)
								{
									// Quadratic ease-in-out of (elapsed, start, change, duration):
									// y runs from _arrowYStart to arrowLoc.Y over 0.18 seconds.
									var valueY = welsalor.common.Tween.Quadratic.EaseInOut(_arrowElapsedMove, _arrowYStart, arrowLoc.Y - _arrowYStart, time);
									catSelectionPos = new Vector2(arrowLoc.X, valueY);
								}
							}
							else {
								catSelectionPos = arrowLoc;
							}
							// A faint black copy at the arrow position acts as a shadow; the
							// coloured arrow is drawn one pixel higher.
							spriteBatch.Draw(Database.TextureAtlas["UI/npc_interact_arrow"].Wrap.Texture, catSelectionPos, Database.TextureAtlas["UI/npc_interact_arrow"].SrcRect, Color.Black * 0.2f * opacity);
							spriteBatch.Draw(Database.TextureAtlas["UI/npc_interact_arrow"].Wrap.Texture, catSelectionPos.Add(0,-1), Database.TextureAtlas["UI/npc_interact_arrow"].SrcRect, txtFillColor);
						}

						Extensions.DrawString(spriteBatch, GlobalShare.Font_Large, OptionCategories.Items[j], new Vector2(boxPadding + 15, optYStart + 3 + i), isOptSelected ? txtFillColor : Color.White * opacity, ColorPalette.TextShadowColor * opacity);
						i += 13;
					}
				}
				else {
					// Per-category corrections so the frame fits each page's list; any other
					// category, such as DEBUG, uses no correction.
					var bboxOffset = new Point(0, 0);
					var bboxSize = new Point(0, 0);
					if (currentCategory == gameCategory) {
						bboxOffset = new Point(0, -4);
						bboxSize = new Point(10, 5);

					}
					else if (currentCategory == videoCategory) {
						bboxOffset = new Point(0, -4);
						bboxSize = new Point(0, 3);
					}
					else if (currentCategory == controlsCategory) {
						bboxOffset = new Point(-2, -2);
						bboxSize = new Point(7,7);
					}
					else if (currentCategory == audioCategory) {
						bboxOffset = new Point(0, -4);
						bboxSize = new Point(0, -3);
					}
					MessageBox.DrawModel(spriteBatch, Settings.RelativePosition.ToPoint().Add(bboxOffset), new Point(Settings.Width,Settings.Height).Add(bboxSize), 
										 false, opacity);

					Settings.Draw(spriteBatch, opacity);
				}


				// The panel base draws after the content; the confirmation dialog then draws last
				// so it sits above everything.
				base.Draw(spriteBatch, opacity);


				if (!inPlayerMenu) {
					if (MenuManager.Confirmation.Active) {
						MenuManager.Confirmation.Draw(spriteBatch, opacity);
						return;
					}
				}
			}
		}

		#endregion

		#region Settings
		/// <summary>
		/// Applies every setting to global state and config keys, then queues the file write; Show
		/// must have run first, since it reads every control and
		/// _settingsByCategory[controlsCategory].
		/// </summary>
		public void SaveSettings()
		{
			SoundHelper.UserVolume = SoundSlider.Value;
			// Restarts the saved song from the start only when music was below one increment
			// (0.05) on opening and is above it now; for example, 0 raised to 0.5 restarts it.
			if (oldMusicVal < MusicSlider.Increment && MusicSlider.Value > MusicSlider.Increment) {
				Ghettoblaster.SetUserVolume(MusicSlider.Value);
				GlobalShare.MusicPlayer.QueueSong(GlobalShare.MusicPlayer.SavedSong, 0f);
			}
			else { 
				Ghettoblaster.SetUserVolume(MusicSlider.Value);
				// Otherwise music stops if the applied volume ends below one increment, such as a
				// slider at 0.
				if (Ghettoblaster.UserVolume < MusicSlider.Increment) {
					GlobalShare.MusicPlayer.Stop();
				}
			}

			ConfigReader.WriteFloat("SoundVolume", SoundHelper.UserVolume);
			ConfigReader.WriteFloat("MusicVolume", Ghettoblaster.UserVolume);

			// The key mapping rows of the controls page, whichever page was opened last.
			foreach (var setting in _settingsByCategory[controlsCategory]) {

				// Only keyboard mapping rows are saved, each under "Mapping_" plus its InputAction
				// name, holding the key's text form.
				if (setting is UIKeyBoardMap) {
					var keyboardMap = setting as UIKeyBoardMap;
					var settingName = "Mapping_" + keyboardMap.InputAction;
					ConfigReader.WriteString(settingName, keyboardMap.Key.ToString());
				}
			}

			// Runs after the mapping keys are written.
			ButtonHelper.RefreshKeys();
			// Compares against the localized label, so any value other than the letters label maps
			// to Shapes.
			ButtonHelper.Style = ButtonStyle.Value == Database.GetString("options_game_buttonstyle_letters") ? ButtonHelper.ButtonStyle.Text : ButtonHelper.ButtonStyle.Shapes;
			ConfigReader.WriteString("ButtonStyle", ButtonHelper.Style.ToString());

			// Saves the picker's resolution; it is not applied here, because the picker's
			// ValueChanged already did that.
			DisplayMode mode = _displayModes[_resolutionPicker.Value];
			ConfigReader.WriteInt("res_x", mode.Width);
			ConfigReader.WriteInt("res_y", mode.Height);
			GlobalShare.UseStrobes = Strobes.Value;	//do this immediately because it is not a graphhics setting.
			ConfigReader.WriteBool("UseStrobes", GlobalShare.UseStrobes);

			ConfigReader.WriteFloat("SoundVolume", SoundHelper.UserVolume);
			ConfigReader.WriteFloat("MusicVolume", Ghettoblaster.UserVolume);

			
			// Stored as the enum's integer value.
			ConfigReader.WriteInt("DisplayStyle", (int)GlobalShare.FX_VisualStyle);

			if (!inPlayerMenu) {
				//good to let other menu reload every time the main menu saves - but not the player menu
				bool reloadLanguage = false;
				// Strings are reloaded whenever the combo exists; the config Language key is
				// written, and screens are reset, only when its value differs from the stored one.
				if (_languageCombo != null) {
					var stringFile = ConfigReader.ReadString("Language");
					if (stringFile != _languageCombo.Value) {
						reloadLanguage = true;
						ConfigReader.WriteString("Language", _languageCombo.Value);
					}
					Database.LoadItemAndStrings();
				}
				if (reloadLanguage) {
					GlobalShare.Menus.ResetScreens();
				}
			}

			// The disk write goes through the game's action queue rather than running inside this
			// call.
			GlobalShare.Game.AddActionToQue(() => {
				SaveConfig();
			});
		}

		/// <summary>
		/// Waits until any earlier save has signalled SaveLock, resets it so a later save waits in
		/// turn, then writes the settings file on a new task.
		/// </summary>
		private void SaveConfig()
		{
			GlobalShare.SaveLock.WaitOne();
			GlobalShare.SaveLock.Reset();

				Task t = new Task(() => {
					try {
						// The saving indicator is cleared on both the success and the error path.
						GlobalShare.Menus.ShowSavingGUI = true;
						string settingsFilePath = ChasmGame.Platform.ChasmUserSettingsPath;
						Console.WriteLine("Saving file '{0}' because OptionsScreen.SaveSettings was called.", settingsFilePath);
						ConfigReader.Save(settingsFilePath);
						GlobalShare.Menus.ShowSavingGUI = false;
					}
					catch (Exception exc) {
						GlobalShare.Menus.ShowSavingGUI = false;
						Console.WriteLine("**************");
						Console.WriteLine("ERROR:" + exc.Message);
						Console.WriteLine("**************");
					}
					// Signalled after the try/catch, so a failed write still releases the next
					// save.
					GlobalShare.SaveLock.Set();
				});
				t.Start();
		}
		/// <summary>
		/// Full volume for both; nothing is written to config until SaveSettings.
		/// </summary>
		private void ResetAudioToDefault() {
			SoundSlider.Value = 1f;
			MusicSlider.Value = 1f;
		}
		#endregion

		#region Open/Close Zone
		/// <summary>
		/// Builds all controls on the first call only; every call then reloads their values and
		/// sets the mode (main menu or player menu) from isMainMenu.
		/// </summary>
		public void Show(bool isMainMenu)
		{
			Title = Database.GetString("mainmenu_options");
			// Build-once guard: OptionCategories is assigned only inside this block.
			if (OptionCategories == null) {
				//Create all the controls.
				Settings = new UIListView<UISetting>();
				Settings.DrawItem = DrawItem;
				Settings.Height = 160;
				Settings.Width = 145;
				Settings.ItemHeight = 10;

				Settings.Padding = new Point(5,0);
				Settings.BackgroundColor = ColorPalette.MenuBackground * 0.7f;
				Settings.ShowHighlight = false;
				Settings.ShowBackGround = false;
				Settings.ShowBorder = false;
				Settings.RelativePosition = new Vector2(90, 30);
				// Fires when the list's selection moves, refreshing focus and the action label.
				Settings.SelectionChanged = new Action(SelectionChanged);
				Settings.CategoryHeight = 12;


				OptionCategories = new UIStack<string>();
				OptionCategories.Active = true;
				OptionCategories.ShowBackGround = false;
				OptionCategories.ShowBorder = false;
				OptionCategories.ShowHighlight = false;
				OptionCategories.ItemHeight = 17;
				// Each category change restarts the arrow tween from where the arrow was last
				// drawn.
				OptionCategories.SelectionChanged = () => {
					_arrowElapsedMove = 0;
					_arrowYStart = catSelectionPos.Y;
				};


				// Categories are keyed by localized names, and the list shows them in the
				// dictionary's enumeration order.
				gameCategory = Database.GetString("options_cat_game");
				audioCategory = Database.GetString("options_cat_audio");
				videoCategory = Database.GetString("options_cat_video");
				controlsCategory = Database.GetString("options_cat_controls");
				_settingsByCategory = new Dictionary<string, List<UISetting>>();
				_settingsByCategory.Add(gameCategory, new List<UISetting>());
				_settingsByCategory.Add(audioCategory, new List<UISetting>());
				_settingsByCategory.Add(videoCategory, new List<UISetting>());
				_settingsByCategory.Add(controlsCategory, new List<UISetting>());
				// Filled only when SendErrors is set; an empty DEBUG list is left out of the
				// category list.
				_settingsByCategory.Add("DEBUG", new List<UISetting>());

				// Has no ValueChanged, so strobes take effect only in SaveSettings.
				Strobes = new UIBool() {
					Active = true,
					Name = Database.GetString("options_game_strobes"),
					Height = 16
				};
				ButtonStyle = new UIPicker(new List<string>() { Database.GetString("options_game_buttonstyle_letters"), Database.GetString("options_game_buttonstyle_shapes") })
				{
					Active = true,
					Name = Database.GetString("options_game_buttonstyle"),
					ValueChanged = ValueChanged,
					Height = 16
				};

				// Applied and written to config at once, but only when the value differs from
				// GlobalShare.Fullscreen.
				Fullscreen = new UIBool() { 
					Active = true,
					Name = Database.GetString("options_video_fullscreen"),
					Height = 16,
					ValueChanged = () => {
						if (GlobalShare.Fullscreen != Fullscreen.Value) {
							GlobalShare.Fullscreen = Fullscreen.Value;
							ConfigReader.WriteBool("Fullscreen", GlobalShare.Fullscreen);
							GlobalShare.Game.SetFullScreen();
						}
					}
				};
				VisualStyle = new UIBool() { 
					Active = true, 
					Name = Database.GetString("options_video_crt"), 
					Height = 16,
					ValueChanged = ValueChanged
				};
				// Integer window scale from 1 up to a Max set later as floor(desktop width /
				// native width); for example 1920 / 480 gives 4. Changes are written at once and
				// reapplied only when windowed.
				Scale = new UISlider() {
					Active = true,
					Name = Database.GetString("options_video_scale"),
					Offset = new Vector2(0, 0),
					Min = 1,
					Increment = 1,
					ShowPercent = false,
					Height = 23,
					ValueChanged = () => {
						int val = (int)Scale.Value;
						if (ConfigReader.ReadInt("Scaling") != val) {
							ConfigReader.WriteInt("Scaling", val);
							if (!GlobalShare.Fullscreen) {
								GlobalShare.Game.SetFullScreen();
							}
						}
					}
				};

				// Both volumes step by 0.05; this increment is also SaveSettings' threshold for
				// stopping or restarting music.
				MusicSlider = new UISlider() { Active = true, Name = Database.GetString("options_sound_musicvolume"), Increment = 0.05f, Height = 23, ValueChanged = ValueChanged };
				SoundSlider = new UISlider() { Active = true, Name = Database.GetString("options_sound_soundvolume"), Increment = 0.05f, Height = 23, ValueChanged = ValueChanged };
				AudioResetDefaults = new UIAction() { Active = true, Name = Database.GetString("options_sound_resetdefaults"), Height = 23, MyAction = ResetAudioToDefault };

				_displayModes = new Dictionary<string, DisplayMode>();
				var dispModeStr = new List<string>();
				// Adapter modes sorted by pixel count, largest first, keeping only those at least
				// native size in both directions; modes that share a width and height collapse to
				// the first one seen.
				foreach (var mode in Microsoft.Xna.Framework.Graphics.GraphicsAdapter.DefaultAdapter.SupportedDisplayModes.OrderByDescending(c=> c.Width * c.Height)) {
					if (GlobalShare.NativeResolution.X <= mode.Width && GlobalShare.NativeResolution.Y <= mode.Height) {
						var key = string.Format("{0}x{1}", mode.Width, mode.Height);
						if (!_displayModes.ContainsKey(key)) {
							dispModeStr.Add(key);
							_displayModes.Add(key, mode);
						}
					}
				}

				// A new resolution becomes the desktop resolution, recomputes and clamps the scale
				// maximum, reapplies the display, then reloads Scale from GlobalShare.Scaling.
				_resolutionPicker = new UIPicker(dispModeStr) { Name = Database.GetString("options_video_res"), Active = true ,
					ValueChanged = () => {
						DisplayMode mode = _displayModes[_resolutionPicker.Value];
						var res = new Point(mode.Width, mode.Height);
						GlobalShare.DesktopResolution = res;
						Scale.Max = (int)Math.Floor((double)res.X / (double)GlobalShare.NativeResolution.X);
						if (Scale.Value > Scale.Max) {
							Scale.Value = Scale.Max;
						}
						GlobalShare.Game.SetFullScreen();
						Scale.Value = GlobalShare.Scaling;
					}};
				_resolutionPicker.ValueOffset = -30;
				_settingsByCategory[videoCategory].Add(_resolutionPicker);

				// Username row shown only under DEBUG when SendErrors is set; the name entry
				// callback writes the name to config, updates the row and returns true.
				if (GlobalShare.SendErrors) {
					var constText = new UIGeneric("UserName", ConfigReader.ReadString("username"), 
						new Action<UIGeneric>((gen) => {
							GlobalShare.Menus.ShowNameEntry((s) => {
								ConfigReader.WriteString("username", s);
								gen.Value = s;
								return true;
							}, "Enter Forum Username",ConfigReader.ReadString("username"));
					}));
					_settingsByCategory["DEBUG"].Add(constText);
				}

				// Only this first keyboard row carries the header category, so ActivateButton adds
				// one header above the whole block.
				var keyMoveUp = new UIKeyBoardMap(InputAction.MoveUp, Database.GetString("options_controls_moveup"));
				keyMoveUp.Category = Database.GetString("options_controls_keyboard");
				_settingsByCategory[controlsCategory].Add(keyMoveUp);
				_settingsByCategory[controlsCategory].Add(new UIKeyBoardMap(InputAction.MoveDown, Database.GetString("options_controls_movedown")));
				_settingsByCategory[controlsCategory].Add(new UIKeyBoardMap(InputAction.MoveLeft, Database.GetString("options_controls_moveleft")));
				_settingsByCategory[controlsCategory].Add(new UIKeyBoardMap(InputAction.MoveRight, Database.GetString("options_controls_moveright")));
				
				_settingsByCategory[controlsCategory].Add(new UIKeyBoardMap(InputAction.LeftHand, Database.GetString("options_controls_attack")));
				_settingsByCategory[controlsCategory].Add(new UIKeyBoardMap(InputAction.RightHand, Database.GetString("options_controls_spell")));
				_settingsByCategory[controlsCategory].Add(new UIKeyBoardMap(InputAction.Jump, Database.GetString("options_controls_jump")));
				_settingsByCategory[controlsCategory].Add(new UIKeyBoardMap(InputAction.Backdash, Database.GetString("options_controls_backdash")));
				_settingsByCategory[controlsCategory].Add(new UIKeyBoardMap(InputAction.Map, Database.GetString("options_controls_map")));
				
				_settingsByCategory[controlsCategory].Add(new UIKeyBoardMap(InputAction.BumperLeft, Database.GetString("options_controls_bumperleft")));
				_settingsByCategory[controlsCategory].Add(new UIKeyBoardMap(InputAction.BumperRight, Database.GetString("options_controls_bumperright")));

				// The row shows "disabled", so the input state gets the inverse while the config
				// key stores the disabled flag as shown.
				_gamePadDisable = new UIBool() { Active = true, Name = Database.GetString("options_controls_disablegamepad"), Height = 16 ,
					ValueChanged = () => {
						GlobalShare.InputState.GamePadEnabled = !_gamePadDisable.Value;
						ConfigReader.WriteBool("GamePadDisabled", _gamePadDisable.Value);
					}};
				_gamePadDisable.Category = Database.GetString("options_controls_misc");
				_settingsByCategory[controlsCategory].Add(_gamePadDisable);

				// Unlike the gamepad row, the config key stores the enabled state, the inverse of
				// the checkbox.
				_disableRumble = new UIBool() { Active = true, Name = Database.GetString("options_controls_disablerumble"), Height = 16,
					ValueChanged = () => {
						GlobalShare.InputState.RumbleEnabled = !_disableRumble.Value;
						ConfigReader.WriteBool("RumbleEnabled", !_disableRumble.Value);
					}};
				_settingsByCategory[controlsCategory].Add(_disableRumble);

				// In demo mode these rows are not listed, though Show still sets their values.
				if (!GlobalShare.DemoMode) {
					_settingsByCategory[videoCategory].Add(Fullscreen);
					_settingsByCategory[videoCategory].Add(Scale);
					_settingsByCategory[videoCategory].Add(VisualStyle);
				}


				_settingsByCategory[audioCategory].Add(SoundSlider);
				_settingsByCategory[audioCategory].Add(MusicSlider);
				_settingsByCategory[audioCategory].Add(AudioResetDefaults);

				if (_languageCombo != null) {
					_settingsByCategory[gameCategory].Add(_languageCombo);
				}

				_settingsByCategory[gameCategory].Add(Strobes);
				_settingsByCategory[gameCategory].Add(ButtonStyle);

				// Only non-empty categories become entries.
				foreach (var item in _settingsByCategory)
				{
					if (item.Value.Count > 0) {
						OptionCategories.AddItem(item.Key);
					}
				}

				OptionCategories.Width = 80;
				OptionCategories.ItemHeight = 15;
				// Height comes from the final ItemHeight of 15; the list is then centred on the
				// native resolution.
				OptionCategories.Height = OptionCategories.CalcFullHeight();
				OptionCategories.RelativePosition = new Vector2(screenHalfWidth - OptionCategories.Width / 2, (int)(GlobalShare.NativeResolution.Y / 2f - OptionCategories.Height / 2f));

				CancelAction = CancelActionMeth;
				showCancel = true;
				CancelText = Database.GetString("label_back");
				Action1Action = ActivateButton;


			}
			// Everything from here runs on every Show, so the controls always reflect current
			// settings.
			this.VisualStyle.Value = GlobalShare.FX_VisualStyle == Chasm.VisualStyle.CRT;

			OptionCategories.SelectedIndex = 0;

			Enabled = true;

			inPlayerMenu = !isMainMenu;

			Active = true;
			ResetInputs = true;

			// Loaded from config, then capped to what the current desktop width allows.
			Scale.Value = ConfigReader.ReadInt("Scaling");

			Fullscreen.Value = GlobalShare.Fullscreen;
			var desktop = GlobalShare.DesktopResolution;
			Scale.Max = (int)Math.Floor((double)desktop.X / (double)GlobalShare.NativeResolution.X);
			if (Scale.Value > Scale.Max) {
				Scale.Value = Scale.Max;
			}
			// Selects the mode matching the desktop resolution, falling back to index 0, the
			// largest mode, when none matches.
			_resolutionPicker.SelectedIndex = 0;
			for (int i = 0; i < _resolutionPicker.Items.Count;i++) {
				var modeStr = _resolutionPicker.Items[i];
				var settingMode = _displayModes[modeStr];
				if (settingMode.Width == desktop.X && settingMode.Height == desktop.Y) {
					_resolutionPicker.SelectedIndex = i;
					break;
				}
			}
			Strobes.Value = GlobalShare.UseStrobes;
			ButtonStyle.Value = ButtonHelper.Style == ButtonHelper.ButtonStyle.Text ? Database.GetString("options_game_buttonstyle_letters") : Database.GetString("options_game_buttonstyle_shapes"); 
			SoundSlider.Value = SoundHelper.UserVolume;
			MusicSlider.Value = Ghettoblaster.UserVolume;
			// Snapshot for SaveSettings' restart check.
			oldMusicVal = Ghettoblaster.UserVolume;

			if (_gamePadDisable != null) {
				_gamePadDisable.Value = !GlobalShare.InputState.GamePadEnabled;
			}
			if (_disableRumble != null) {
				_disableRumble.Value = !GlobalShare.InputState.RumbleEnabled;
			}

			DrawBackground = true;

			// In the player menu the panel actions are disabled and the language row is hidden.
			if (inPlayerMenu) {
				ActionsEnabled = false;
				if (_languageCombo != null)
					_languageCombo.Hidden = true;
			}
			else {
				ActionsEnabled = true;
				if (_languageCombo != null) {
					_languageCombo.Hidden = false;
					_languageCombo.SetSelection(ConfigReader.ReadString("Language"));
				}
			}

		}

		/// <summary>
		/// Disables the list and deactivates the panel; calling it again while inactive does
		/// nothing.
		/// </summary>
		public void Close()
		{
			if (Active) {
				Settings.Enabled = false;
				
				Active = false;
			}
		}
		#endregion
	}
}
