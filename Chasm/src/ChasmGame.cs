using System;
using System.Collections.Generic;
using Chasm.Gameplay;
using Chasm.Menus;
using Chasm.Platforms;
using Chasm.UpdateSystems;
using Chasm.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Graphics;

namespace Chasm
{
	/// <summary>
	/// The game object: sets up the platform, config, console, content and menus, then runs the
	/// frame loop. Each frame the input, console, menus, world, music and rumble are updated in
	/// that order; the menus or the world are drawn at the native resolution and the result is
	/// scaled to the window.
	/// </summary>
	public class ChasmGame : Game
	{
		public enum GameState
		{
			MainMenu,
			Playing,
		}

		#region Static members

		/// <summary>
		/// Null until the constructor has picked the platform.
		/// </summary>
		public static IPlatform Platform { get; set; }
		public static ConsoleCommands Consoled { get; private set; }
		/// <summary>
		/// The time of the frame being updated or drawn.
		/// </summary>
		public static GameTime GameTime { get; set; }
		/// <summary>
		/// Seconds since the last update.
		/// </summary>
		public static float ElapsedTime { get; private set; }
		/// <summary>
		/// Texel-to-pixel offset for sprite matrices; the OpenGL back end samples texel centres
		/// without one.
		/// </summary>
		public static readonly float HalfPixelOffset = 0f;

		#endregion

		readonly GraphicsDeviceManager m_graphics;
		SpriteBatch m_spriteBatch;
		Effect m_crtEffect;
		Camera2D m_menuCamera;
		readonly Queue<Action> m_actionQueue = new Queue<Action>();

		public GameState State { get; set; }

		public ChasmGame()
		{
			GlobalShare.Game = this;
			State = GameState.MainMenu;

			m_graphics = new GraphicsDeviceManager(this);
			Content.RootDirectory = "Content";

#if STEAM
			Platform = new Chasm.Platforms.Steam.SteamPlatform();
#else
			Platform = new PCPlatform();
#endif
			Platform.Initialize(m_graphics);

			// Defaults first, then the user's file overrides them.
			ConfigReader.LoadConfig();
			ConfigReader.LoadUserConfig();
			ApplyConfig();

			m_graphics.IsFullScreen = GlobalShare.Fullscreen;
			m_graphics.PreferredBackBufferWidth = GlobalShare.NativeResolution.X * Math.Max(1, ConfigReader.ReadInt("Scaling"));
			m_graphics.PreferredBackBufferHeight = GlobalShare.NativeResolution.Y * Math.Max(1, ConfigReader.ReadInt("Scaling"));
		}

		/// <summary>
		/// Reads the settings that nothing else reads into the shared state.
		/// </summary>
		static void ApplyConfig()
		{
			GlobalShare.Fullscreen = ConfigReader.ReadBoolean("Fullscreen");
			GlobalShare.FX_VisualStyle = (VisualStyle)ConfigReader.ReadInt("DisplayStyle");
			// A key the config leaves out keeps the starting value.
			GlobalShare.UseStrobes = string.IsNullOrEmpty(ConfigReader.ReadString("UseStrobes")) ? GlobalShare.UseStrobes : ConfigReader.ReadBoolean("UseStrobes");
			GlobalShare.ShowHUD = string.IsNullOrEmpty(ConfigReader.ReadString("ShowHUD")) ? GlobalShare.ShowHUD : ConfigReader.ReadBoolean("ShowHUD");
			GlobalShare.ShowTimer = ConfigReader.ReadBoolean("ShowTimer");
			GlobalShare.SendErrors = ConfigReader.ReadBoolean("SendErrors");
			GlobalShare.DemoMode = ConfigReader.ReadBoolean("DemoMode");
			if (ConfigReader.ReadInt("res_x") > 0 && ConfigReader.ReadInt("res_y") > 0) {
				GlobalShare.DesktopResolution = new Point(ConfigReader.ReadInt("res_x"), ConfigReader.ReadInt("res_y"));
			}
			if (!string.IsNullOrEmpty(ConfigReader.ReadString("SoundVolume"))) {
				SoundHelper.UserVolume = ConfigReader.ReadFloat("SoundVolume");
			}
			ButtonHelper.ButtonStyle style;
			if (Enum.TryParse(ConfigReader.ReadString("ButtonStyle"), out style)) {
				ButtonHelper.Style = style;
			}
		}

		protected override void Initialize()
		{
			GlobalShare.GraphicsDevice = GraphicsDevice;
			GlobalShare.SharedContent = Content;
			GlobalShare.TileTextures = new ContentManager(Services, Content.RootDirectory);
			GlobalShare.AreaSoundContent = new ContentManager(Services, Content.RootDirectory);

			// The console has to exist before the platform redirects the console output to it.
			GlobalShare.DebugFont = Content.Load<SpriteFont>("fonts/DebugFont");
			Consoled = new ConsoleCommands(this, GlobalShare.DebugFont);
			Consoled.Enabled = ConfigReader.ReadBoolean("Console");
			Components.Add(Consoled);
			Platform.LoadConfiguration();

			if (ConfigReader.ReadBoolean("ShowFPS") || ConfigReader.ReadBoolean("ShowPerformanceMetric")) {
				Components.Add(new PerformanceMetrics(this));
			}

			base.Initialize();

			// The config's "cmd=" lines run once the console has its commands and the game is
			// loaded.
			if (ConfigReader.Commands != null) {
				foreach (var command in ConfigReader.Commands) {
					Consoled.RunCommand(command);
				}
			}
		}

		protected override void LoadContent()
		{
			m_spriteBatch = new SpriteBatch(GraphicsDevice);

			GlobalShare.WhitePixel = GraphicUtil.GeneratePixel(GraphicsDevice, Color.White);
			GlobalShare.BlackPixel = GraphicUtil.GeneratePixel(GraphicsDevice, Color.Black);

			GlobalShare.Font_Regular = Content.Load<SpriteFont>("fonts/Font_Regular");
			GlobalShare.Font_Regular_Bold = Content.Load<SpriteFont>("fonts/Font_Regular_Bold");
			GlobalShare.Font_Large = Content.Load<SpriteFont>("fonts/Font_Large");
			GlobalShare.Font_Large_Bold = Content.Load<SpriteFont>("fonts/Font_Large_Bold");
			GlobalShare.Font_Small = Content.Load<SpriteFont>("fonts/Font_Small");
			GlobalShare.Font_BubbleNames = Content.Load<SpriteFont>("fonts/Font_BubbleNames");

			GlobalShare.DissolveEffect = Content.Load<Effect>("effects/Dissolve");
			GlobalShare.ColorizeEffect = Content.Load<Effect>("effects/Colorize");
			GlobalShare.SecretEffect = Content.Load<Effect>("effects/Secret");
			GlobalShare.OutlineEffect = Content.Load<Effect>("effects/Outline");
			GlobalShare.HeatEffect = Content.Load<Effect>("effects/Heat");
			GlobalShare.LightingEffect = Content.Load<Effect>("effects/Lighting");
			m_crtEffect = Content.Load<Effect>("effects/CRT");

			GlobalShare.CollisionMaskTexture = Content.Load<Texture2D>("textures/collisionmasks");
			GlobalShare.TileCollisionMasks = BuildCollisionMasks(GlobalShare.CollisionMaskTexture, GlobalShare.WorldTileSize);

			var size = GlobalShare.NativeResolution;
			GlobalShare.ScalingRenderTarget = new RenderTarget2D(GraphicsDevice, size.X, size.Y);
			GlobalShare.SceneRenderTarget = new RenderTarget2D(GraphicsDevice, size.X, size.Y);
			GlobalShare.LightRenderTarget = new RenderTarget2D(GraphicsDevice, size.X, size.Y);
			GlobalShare.SecretRenderTarget = new RenderTarget2D(GraphicsDevice, size.X, size.Y);
			GlobalShare.LayerRenderTarget = new RenderTarget2D(GraphicsDevice, size.X, size.Y);

			SetFullScreen();

			Database.Load();
			UserInfo.Load();

			GlobalShare.InputState = new InputState();
			ButtonHelper.RefreshKeys();

			GlobalShare.MusicPlayer = new Ghettoblaster();
			GlobalShare.MusicPlayer.LoadContent(Content);
			SoundHelper.LoadContent();
			RumbleManager.Init();

			// The main menu's background draws its tile layers through the camera's view, so a
			// camera over the native screen exists before any world makes its own.
			m_menuCamera = new Camera2D(size.ToVector2(), size.ToVector2() / 2f, 0, 0, 1f, 0.5f, 0.5f, 1f, Rectangle.Empty, 0.3f);
			m_menuCamera.ResetVeiwPort();
			GlobalShare.Camera = m_menuCamera;

			GlobalShare.Menus = new MenuManager();
			GlobalShare.Menus.LoadTextures();
			GlobalShare.Menus.ShowMainMenu();
		}

		/// <summary>
		/// Cuts the mask strip into one solid/empty grid per tile shape: shape s is the square at
		/// x = (s - 1) * tileSize, a pixel with any alpha is solid. Shape 0 (none) stays empty.
		/// </summary>
		static bool[][,] BuildCollisionMasks(Texture2D strip, int tileSize)
		{
			var shapes = Enum.GetValues(typeof(TileShape)).Length;
			var pixels = new Color[strip.Width * strip.Height];
			strip.GetData(pixels);
			var masks = new bool[shapes][,];
			for (int s = 0; s < shapes; s++) {
				masks[s] = new bool[tileSize, tileSize];
				if (s == 0 || s * tileSize > strip.Width) {
					continue;
				}
				for (int x = 0; x < tileSize; x++) {
					for (int y = 0; y < tileSize && y < strip.Height; y++) {
						masks[s][x, y] = pixels[y * strip.Width + (s - 1) * tileSize + x].A > 0;
					}
				}
			}
			return masks;
		}

		protected override void Update(GameTime gameTime)
		{
			GameTime = gameTime;
			ElapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

			lock (m_actionQueue) {
				while (m_actionQueue.Count > 0) {
					m_actionQueue.Dequeue()();
				}
			}

			Platform.Update();
			GlobalShare.InputState.Update(ElapsedTime);
			// The console reads the keyboard next and blanks the game's keys while it is open.
			base.Update(gameTime);

			AsyncOperationManager.Use.Update();
			GlobalShare.Menus.Update(ElapsedTime);
			if (GlobalShare.World != null) {
				GlobalShare.World.Update();
				// Checks the achievements that changed world variables queued.
				GlobalShare.UserInfo.Update(ElapsedTime);
			}
			GlobalShare.MusicPlayer.Update(gameTime);
			RumbleManager.Update();
		}

		protected override void Draw(GameTime gameTime)
		{
			GameTime = gameTime;

			if (State == GameState.Playing && GlobalShare.World != null && GlobalShare.World.CurrentRoom != null) {
				// The world draws the menus too, into the scaling target.
				GlobalShare.World.Draw(m_spriteBatch, gameTime, GlobalShare.Camera.CameraMatrix);
			} else {
				GraphicsDevice.SetRenderTarget(GlobalShare.ScalingRenderTarget);
				GraphicsDevice.Clear(Color.Black);
				m_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
				GlobalShare.Menus.Draw(m_spriteBatch);
				m_spriteBatch.End();
			}

			GraphicsDevice.SetRenderTarget(null);
			GraphicsDevice.Clear(Color.Black);
			var effect = GlobalShare.FX_VisualStyle == VisualStyle.CRT ? m_crtEffect : null;
			m_spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, effect);
			m_spriteBatch.Draw(GlobalShare.ScalingRenderTarget, OutputRectangle(), Color.White);
			m_spriteBatch.End();

			m_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
			GlobalShare.Menus.DrawFullRes(m_spriteBatch);
			if (GlobalShare.Debug || GlobalShare.DebugStats) {
				GlobalShare.DebugDrawer.Draw(m_spriteBatch, GlobalShare.DebugFont);
			} else {
				GlobalShare.DebugDrawer.Clear();
			}
			m_spriteBatch.End();

			base.Draw(gameTime);
		}

		/// <summary>
		/// Where the native image lands in the back buffer: scaled by the whole-number factor and
		/// centred.
		/// </summary>
		Rectangle OutputRectangle()
		{
			var width = GlobalShare.NativeResolution.X * GlobalShare.Scaling;
			var height = GlobalShare.NativeResolution.Y * GlobalShare.Scaling;
			var pp = GraphicsDevice.PresentationParameters;
			return new Rectangle((pp.BackBufferWidth - width) / 2, (pp.BackBufferHeight - height) / 2, width, height);
		}

		protected override void OnExiting(object sender, ExitingEventArgs args)
		{
			Platform.OnApplicationQuit();
			if (GlobalShare.MusicPlayer != null) {
				GlobalShare.MusicPlayer.UnloadContent();
			}
			base.OnExiting(sender, args);
		}

		#region Called by the menus, the world and the console

		/// <summary>
		/// Runs the action on the game thread at the start of the next update. Safe to call from
		/// any thread.
		/// </summary>
		public void AddActionToQue(Action action)
		{
			lock (m_actionQueue) {
				m_actionQueue.Enqueue(action);
			}
		}

		/// <summary>
		/// A fresh new-game state: empty equipment, a random profile icon, the standard overworld
		/// and a random seed.
		/// </summary>
		public static WorldSaveState GenerateNewWorldState()
		{
			var worldSaveState = new WorldSaveState();
			worldSaveState.PlayerSaveData.Name = "";
			worldSaveState.PlayerSaveData.ItemHand = Item.Empty;
			worldSaveState.PlayerSaveData.WeaponHand = Item.Empty;
			worldSaveState.PlayerSaveData.EQHead = Item.Empty;
			worldSaveState.PlayerSaveData.EQBody = Item.Empty;
			worldSaveState.PlayerSaveData.EQAcc1 = Item.Empty;
			worldSaveState.PlayerSaveData.EQAcc2 = Item.Empty;
			worldSaveState.ProfileIconKey = ProfileIcon.GetIcon();
			worldSaveState.ProfileIcon = new ProfileIcon(worldSaveState.ProfileIconKey);
			worldSaveState.OverworldFileName = "overworld";
			worldSaveState.Seed = Utility.RandomBetween(1, int.MaxValue);
			return worldSaveState;
		}

		/// <summary>
		/// A seed as hex digits (at most 8, a positive int). With random false the config's
		/// "Seed" value is used when it holds one.
		/// </summary>
		public string GenerateSeed(bool random)
		{
			if (!random) {
				int configured;
				if (int.TryParse(ConfigReader.ReadString("Seed"), System.Globalization.NumberStyles.HexNumber, null, out configured) && configured > 0) {
					return configured.ToString("X");
				}
			}
			return Utility.RandomBetween(1, int.MaxValue).ToString("X");
		}

		/// <summary>
		/// Builds the world for the state; the loading screen hands over to it when it is ready.
		/// </summary>
		public void LoadNewWorld(WorldSaveState state)
		{
			State = GameState.MainMenu;
			GlobalShare.PlayTime = 0;
			new World(state);
		}

		/// <summary>
		/// Loads the named save from the user's save folder and starts it.
		/// </summary>
		public void LoadGame(string filename, bool fade)
		{
			var state = WorldSaveState.Load(filename);
			if (state == null) {
				Consoled.AddErrorToLog("Could not load " + filename);
				return;
			}
			GlobalShare.Menus.ShowLoading(fade, true, true);
			LoadNewWorld(state);
		}

		/// <summary>
		/// Drops the running world and shows the main menu.
		/// </summary>
		public void LoadMainMenu()
		{
			State = GameState.MainMenu;
			GlobalShare.World = null;
			GlobalShare.LocalPlayer = null;
			GlobalShare.CurrentBoss = null;
			GlobalShare.IsPaused = false;
			GlobalShare.IgnoreInput = false;
			GlobalShare.FreezeWorld = false;
			GlobalShare.Camera = m_menuCamera;
			RumbleManager.ClearRumbles();
			GlobalShare.Menus.ShowMainMenu();
		}

		/// <summary>
		/// Leaves the running game for the main menu.
		/// </summary>
		public void QuitToMenu()
		{
			if (GlobalShare.World != null && GlobalShare.World.CurrentRoom != null) {
				GlobalShare.World.CurrentRoom.Deactivate();
			}
			LoadMainMenu();
		}

		/// <summary>
		/// Applies Fullscreen, DesktopResolution and the config's Scaling to the window, and sets
		/// GlobalShare.Scaling to the whole-number factor in use.
		/// </summary>
		public void SetFullScreen()
		{
			if (GlobalShare.DesktopResolution == Point.Zero) {
				var mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
				GlobalShare.DesktopResolution = new Point(mode.Width, mode.Height);
			}
			var desktop = GlobalShare.DesktopResolution;
			var maxScale = Math.Max(1, Math.Min(desktop.X / GlobalShare.NativeResolution.X, desktop.Y / GlobalShare.NativeResolution.Y));
			if (GlobalShare.Fullscreen) {
				GlobalShare.Scaling = maxScale;
				m_graphics.PreferredBackBufferWidth = desktop.X;
				m_graphics.PreferredBackBufferHeight = desktop.Y;
			} else {
				GlobalShare.Scaling = MathHelper.Clamp(ConfigReader.ReadInt("Scaling"), 1, maxScale);
				m_graphics.PreferredBackBufferWidth = GlobalShare.NativeResolution.X * GlobalShare.Scaling;
				m_graphics.PreferredBackBufferHeight = GlobalShare.NativeResolution.Y * GlobalShare.Scaling;
			}
			m_graphics.IsFullScreen = GlobalShare.Fullscreen;
			m_graphics.ApplyChanges();
			SetShaderResolution();
		}

		/// <summary>
		/// Gives the output effect the sizes it maps between: the native image and the scaled
		/// output.
		/// </summary>
		public void SetShaderResolution()
		{
			if (m_crtEffect == null) {
				return;
			}
			var native = GlobalShare.NativeResolution.ToVector2();
			m_crtEffect.Parameters["InputSize"].SetValue(native);
			m_crtEffect.Parameters["OutputSize"].SetValue(native * GlobalShare.Scaling);
		}

		#endregion
	}
}
