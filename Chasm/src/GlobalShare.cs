using System.Threading;
using Chasm.Gameplay;
using Chasm.Menus;
using Chasm.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Graphics;

namespace Chasm
{
	/// <summary>
	/// State shared by the whole game: the running world and player, the shared content, fonts,
	/// effects and render targets, and the display and debug settings. ChasmGame fills the
	/// content members while loading; the world, menus and player set the game-state members.
	/// </summary>
	public static class GlobalShare
	{
		#region Game objects and state

		public static ChasmGame Game;
		public static Player LocalPlayer;
		public static World World;
		public static WorldSaveState WorldSaveState;
		public static InputState InputState;
		/// <summary>
		/// Null until a world initialises its camera.
		/// </summary>
		public static Camera2D Camera;
		public static MenuManager Menus;
		public static UserInfo UserInfo;
		public static Ghettoblaster MusicPlayer;
		public static Boss CurrentBoss;
		public static DebugDrawer DebugDrawer = new DebugDrawer();
		/// <summary>
		/// Guards the save files; starts signalled so the first WaitOne passes.
		/// </summary>
		public static ManualResetEvent SaveLock = new ManualResetEvent(true);

		#endregion

		#region Content, device, textures

		public static ContentManager SharedContent;
		/// <summary>
		/// Tile sheets; unloaded on its own when the world changes area.
		/// </summary>
		public static ContentManager TileTextures;
		/// <summary>
		/// Area sound effects; unloaded on its own when the area changes.
		/// </summary>
		public static ContentManager AreaSoundContent;
		public static GraphicsDevice GraphicsDevice;
		public static Texture2D WhitePixel;
		public static Texture2D BlackPixel;
		/// <summary>
		/// A strip of WorldTileSize square masks: shape s sits at x = (s - 1) * WorldTileSize.
		/// </summary>
		public static Texture2D CollisionMaskTexture;
		/// <summary>
		/// Indexed by (byte)TileShape; each mask is [x, y], true where the tile is solid. Index 0
		/// (no shape) is all false.
		/// </summary>
		public static bool[][,] TileCollisionMasks;

		#endregion

		#region Fonts

		public static SpriteFont Font_Regular;
		public static SpriteFont Font_Regular_Bold;
		public static SpriteFont Font_Large;
		public static SpriteFont Font_Large_Bold;
		public static SpriteFont Font_Small;
		public static SpriteFont Font_BubbleNames;
		/// <summary>
		/// The console's font.
		/// </summary>
		public static SpriteFont DebugFont;

		#endregion

		#region Effects and render targets

		public static Effect DissolveEffect;
		public static Effect ColorizeEffect;
		public static Effect SecretEffect;
		public static Effect OutlineEffect;
		public static Effect HeatEffect;
		public static Effect LightingEffect;

		public static RenderTarget2D ScalingRenderTarget;
		public static RenderTarget2D SceneRenderTarget;
		public static RenderTarget2D LightRenderTarget;
		public static RenderTarget2D SecretRenderTarget;
		public static RenderTarget2D LayerRenderTarget;

		#endregion

		#region Geometry, display, timing

		public static Point NativeResolution = new Point(384, 216);
		/// <summary>
		/// The part of the native screen that HUD and menu text keep inside.
		/// </summary>
		public static Rectangle Safezone = new Rectangle(8, 8, 384 - 16, 216 - 16);
		/// <summary>
		/// Whole-number factor from the native resolution to the window.
		/// </summary>
		public static int Scaling = 1;
		public static Point DesktopResolution;
		public static bool Fullscreen;
		public static VisualStyle FX_VisualStyle = VisualStyle.Pixel;
		public static Color ClearColor = Color.Black;
		public static Matrix CurrentMatrix = Matrix.Identity;
		public static int WorldTileSize = 16;
		/// <summary>
		/// Seconds played in the current world.
		/// </summary>
		public static float PlayTime;
		public static float PlayTimeFull;

		#endregion

		#region Flags

		public static bool Debug;
		public static bool DebugStats;
		public static bool DemoMode;
		public static bool Godmode;
		public static bool IgnoreInput;
		public static bool IsPaused;
		public static bool FreezeWorld;
		public static bool FreezeHazards;
		public static bool ShowHUD = true;
		public static bool ShowTimer;
		public static bool UseStrobes = true;
		public static bool SendErrors;
		public static bool EnableTeleport;
		public static bool LightingInitiated;
		public static bool LowMemory;
		public static bool IgnoreStyling;
		public static bool MaggotDebug;

		#endregion
	}
}
