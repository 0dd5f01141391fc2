/*
 * Runs one play session. It loads a save into global state, builds the overworld, and owns the
 * gameplay managers. Each frame it updates and draws the current room. It also answers tile and
 * collision queries in 16-pixel tiles. Start-up goes constructor, then LoadCore, then
 * OverWorldManager.BuildWorld, whose callback fades the menu and then calls Initialize, which
 * places the player with ChangeRoomImmediate. Fades and room changes share fadeTime, FadeState,
 * CurrentTransition and the pending room and spawn point. Draw advances the fade timers through
 * UpdateFadeTime. Update's UpdateFadeLogic acts once the screen is fully Faded, either running a
 * callback or swapping rooms.
 */
namespace Chasm.Gameplay
{
	using welsalor.common;
	using welsalor.common.Graphics;
	using welsalor.common.Linq;
	using welsalor.common.Scripting;
	using welsalor.common.Scripting.Attributes;
	using Chasm.Audio;
	using Chasm.Gameplay.OverWorld;
	using Chasm.Gameplay.Props;
	using Chasm.Gameplay.Weapons;
	using Chasm.Graphics;
	using Chasm.Menus;
	using Chasm.Scripting;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	[ScriptEntity (true)]
	public class World
	{
		/// <summary>
		/// Pixels per collision tile; every pixel-to-tile conversion divides by it, e.g. pixel x 40
		/// falls in tile column 2.
		/// </summary>
		public const int TileSize = 16;
		/// <summary>
		/// Created in Initialize and also stored in GlobalShare.Camera, so this class reaches the
		/// same camera under both names.
		/// </summary>
		public static Camera2D Camera2Dw;
		private const int screenTransitionPadding = 7;
		protected Player player;
		public AnimatedEffectManager AnimatedEffectManager;
		public CameraPosition CameraPosition;
		/// <summary>
		/// Null until the first ChangeRoomImmediate; while it is null, Update returns before any
		/// gameplay step.
		/// </summary>
		public RoomInstance CurrentRoom;
		/// <summary>
		/// Chooses what happens once a fade-out reaches Faded: None holds black, Callback runs
		/// fadeCallback, and ChangeRoom swaps to roomChangeNextRoom. CheckChangeRoom only looks for
		/// exits while this is None, so an active transition cannot be started twice by walking.
		/// </summary>
		public TransitionAction CurrentTransition;
		public ExplosionManager ExplosionManager;
		public StrobeManager StrobeManager;
		public MessageDisplayer MessageDisplay;
		public ParticleManager ParticleManager;
		public TrailManager TrailManager;
		public PickupManager Pickups;
		public ProjectileManager ProjectileManager;
		public SpawnManager SpawnManager;
		public ConversationSystem ConversationSystem;
		/// <summary>
		/// Seconds to stay fully black before UpdateFadeLogic acts; fadeTime counts this hold from
		/// zero after the fade-out ends.
		/// </summary>
		private float fadeHoldTimeMax;
		/// <summary>
		/// Length of the fade-in in seconds; Draw divides fadeTime by it to get the overlay alpha.
		/// </summary>
		public float FadeInTime;
		private float fadeOutTime;
		public FadeState FadeState;
		/// <summary>
		/// Single timer shared by the fade-out, hold and fade-in phases; it is reset to zero at the
		/// start of each phase.
		/// </summary>
		private float fadeTime;
		/// <summary>
		/// Vertical look offset in pixels, kept between -48 and 48 by UpdateCameraPosition and
		/// cleared on an immediate camera reset.
		/// </summary>
		private float manualCameraOffset;
		public OverWorldManager OverWorldManager;
		public MusicManager MusicManager;
		/// <summary>
		/// Actions queued from any thread; Update runs them under the same lock, but only on frames
		/// when the menus are not pausing the world.
		/// </summary>
		private readonly Queue<Action> _worldActionQueue = new Queue<Action> ();

		/// <summary>
		/// Thread-safe enqueue; the action runs during a later unpaused Update, on the thread that
		/// calls Update.
		/// </summary>
		public void AddWorldActionToQue (Action action)
		{
			lock (_worldActionQueue){
				_worldActionQueue.Enqueue (action);
			}
		}
		/// <summary>
		/// Destination consumed by UpdateFadeLogic when a ChangeRoom transition reaches the Faded
		/// state.
		/// </summary>
		protected RoomInstance roomChangeNextRoom;

		/// <summary>
		/// Used in two ways. In a Callback transition it runs instead of a room change. In a
		/// ChangeRoom transition it is passed to ChangeRoomImmediate as the position correction
		/// that replaces the ground snap.
		/// </summary>
		private Action fadeCallback;
		public Vector2 roomChangeSpawnPoint;

		private Texture2D debugTileGraphics;

		/// <summary>
		/// Slow-motion threshold in seconds; when above zero, Update skips world simulation until
		/// this much time has built up in _updateblock.
		/// </summary>
		public float SlowTime;

		private EndingLogic _endingLogic;
		/// <summary>
		/// Updated back to front and dropped once inactive; each event is also told about room
		/// changes and drawn in the background and foreground passes.
		/// </summary>
		private List<LongRunningEvent> _longRunningEvents;
		/// <summary>
		/// When set, Update still runs the player but skips events, the room, effects, pickups and
		/// hazards, and slow-motion counting stops.
		/// </summary>
		public bool Frozen;

		/// <summary>
		/// Scales the Normal fade overlay; at 0.6 a link transition's fade-out peaks at 60% black,
		/// while the Faded state itself draws at full strength.
		/// </summary>
		private float alphaMulti = 1f;
		private Vector2 playerSpawnPoint;
		/// <summary>
		/// Normal draws a darkening full-screen quad; Circle shrinks or grows a hole around the
		/// player with SecretEffect; any other value draws solid black only while Faded.
		/// </summary>
		private FadeType _fadeType;

		/// <summary>
		/// Last non-hub room the player left, with the player position at that moment in
		/// LastRoomPosition.
		/// </summary>
		public RoomInstance LastRoom;
		public Vector2 LastRoomPosition;
		/// <summary>
		/// Time gathered toward SlowTime; it is reset to zero each time it passes the threshold.
		/// </summary>
		private float _updateblock;
		/// <summary>
		/// Area of the most recent room whose area was not "Unknown"; entering a different one
		/// resets the spawned enemies.
		/// </summary>
		private string _lastKnownArea;
		public bool IsEnding = false;
		public bool EndingStopTimer = false; //stops the game timer during ending;
		/// <summary>
		/// Added to the camera target every frame; ChangeRoomImmediate resets it to zero.
		/// </summary>
		public Vector2 CameraOffset;

		/// <summary>
		/// Builds no managers; Update and Draw use them directly, so a derived type has to run
		/// LoadCore and place a room before the loop starts.
		/// </summary>
		protected World ()
		{
		}

		public World (WorldSaveState saveState) : this()
		{
			// Hazards start unfrozen for each new session.
			GlobalShare.FreezeHazards = false;
			// Demo mode sets these save flags before LoadCore registers the save state.
			if (GlobalShare.DemoMode) {
				saveState.SetBoolean ("GiveStartItems", true);
				saveState.SetBoolean ("minemanager_intro", true);
			}

			// LoadCore makes this instance GlobalShare.World and saveState
			// GlobalShare.WorldSaveState, so the reads of GlobalShare.WorldSaveState below refer
			// to saveState.
			LoadCore (saveState);

			// Default spawn: 10 pixels from the left edge, at half the native screen height.
			int startX = 10;
			int spawnY = GlobalShare.NativeResolution.Y / 2;

			// Bypass mode returns before the overworld is built, so OverWorldManager stays null
			// and Initialize is never scheduled from here.
			if (saveState.DebugParameters.BypassMode) {
				Console.WriteLine ("Bypassing");
				return;
			}

			var loadSaveData = !GlobalShare.WorldSaveState.IsNewGame;

			// A loaded game starts at the player position stored in the save.
			if (loadSaveData) {
				startX = (int)GlobalShare.WorldSaveState.PlayerSaveData.PositionF.X;
				spawnY = (int)GlobalShare.WorldSaveState.PlayerSaveData.PositionF.Y;
			}

			var backgroundLoading = ConfigReader.ReadBoolean ("UseLoadingThread");

			Console.WriteLine ("Loading OverworldManager");
			// A loaded game gets a fresh, empty manager, while a new game loads one from the save
			// state; BuildWorld then receives loadSaveData to tell the two apart.
			if (loadSaveData) {
				OverWorldManager = new OverWorldManager ();
				//loading an old game
			} else {
				OverWorldManager = OverWorldManager.Load (saveState);
				//New game
			}



			Console.WriteLine ("Build World");
			Console.WriteLine ("Seed:    " + saveState.SeedHex);
			// Memory is collected before the build, and the collector runs in LowLatency mode
			// during it; the old mode is restored inside the completion callback.
			GC.Collect ();
			GC.WaitForPendingFinalizers ();
			var oldMode = System.Runtime.GCSettings.LatencyMode;
			System.Runtime.GCSettings.LatencyMode = System.Runtime.GCLatencyMode.LowLatency;
			// The lambda runs when the build completes, and the loading screen's Progress is
			// passed in as the last argument. A template spawn point replaces the default only for
			// new games and only when it is not Vector2.Zero, which marks it as unset. The menu
			// fade then calls Initialize, so Initialize always runs after the build has finished.
			OverWorldManager.BuildWorld (loadSaveData, backgroundLoading, () => {
				Database.BuildTextureSlices ();
				if (!loadSaveData && OverWorldManager.StartingRoom.Template.PlayerSpawnPoint != Vector2.Zero) {
					startX = (int)OverWorldManager.StartingRoom.Template.PlayerSpawnPoint.X;
					spawnY = (int)OverWorldManager.StartingRoom.Template.PlayerSpawnPoint.Y;
				}
				playerSpawnPoint = new Vector2 (startX, spawnY);
				System.Runtime.GCSettings.LatencyMode = oldMode;
				Console.WriteLine ("Build World .. Complete");
				Console.WriteLine ("Crates: {0}", DungeonGenerator.CrateCount);

// load the rest of the world
				GlobalShare.Menus.Fade (1f, 0f, 1f, Initialize, true);
			}, GlobalShare.Menus.loadingScreen.Progress);
		}

		/// <summary>
		/// Second start-up stage, reached from the menu fade after the build. It loads the
		/// conversation and music systems, creates the camera, loads scripts and textures, places
		/// the player, and starts a 1.2-second fade-in.
		/// </summary>
		public void Initialize ()
		{
			Console.WriteLine ("Initialize Delegates");
			// Script delegates are registered before ScriptEngine.Load runs further down.
			ScriptingUtil.IntializeDelegateLookUp (typeof (ScriptDelegates));
// fix save data
			OverWorldManager.FlipFix ();

			// A saved room that no longer exists among the built instances falls back to the
			// starting room's template spawn, or to (10, half screen height) when that spawn is
			// unset.
			if (!GlobalShare.WorldSaveState.IsNewGame && !OverWorldManager.RoomInstances.ContainsKey (GlobalShare.WorldSaveState.CurrentRoom.Id)) {
				if (OverWorldManager.StartingRoom.Template.PlayerSpawnPoint != Vector2.Zero) {
					playerSpawnPoint = new Vector2 ((int)OverWorldManager.StartingRoom.Template.PlayerSpawnPoint.X,
							(int)OverWorldManager.StartingRoom.Template.PlayerSpawnPoint.Y);
				} else {
					playerSpawnPoint = new Vector2 (10, GlobalShare.NativeResolution.Y / 2);
				}
			}
			Console.WriteLine ("Loading Conversation Manager");
			ConversationSystem = ConversationSystem.Load ();

			Console.WriteLine ("Loading Music Manager");
			MusicManager = MusicManager.Load ();

			CameraPosition = new CameraPosition ();
			// The viewport is sized to the native resolution; the camera is then registered with
			// the script engine and made the global camera.
			Camera2Dw = new Camera2D (
							new Vector2 (GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y),
							new Vector2 (160, 136),
							0,
							0,
							1f,
							0.5f,
							0.5f,
							1f,
							Rectangle.Empty,
							0.3f);
			ScriptEngine.AddObject (Camera2Dw);
			GlobalShare.Camera = Camera2Dw;
			// The camera follows CameraPosition, which UpdateCameraPosition moves every frame.
			GlobalShare.Camera.TrackingPoly = CameraPosition;

			GlobalShare.IsPaused = false;
			EndingStopTimer = false;

			// Needs the player created in LoadCore; it also loads the debug tile sheet that
			// DrawCollisionTile uses.
			LoadTextures ();

			ScriptEngine.Load ();

			// Playing is set before the first room change, so Update stops taking its main-menu
			// early return.
			GlobalShare.Game.State = ChasmGame.GameState.Playing;
			// The player always enters OverWorldManager.StartingRoom; the spawn is then snapped to
			// the ground unless the player is in CanaryTransport.
			ChangeRoomImmediate (OverWorldManager.StartingRoom, playerSpawnPoint);

			// One-time intro: the save flag is set at once so the scene never repeats, input is
			// blocked and the player waits facing left.
			if (OverWorldManager.StartingRoom.Template.Name == "outpost_watchtower_top" &&
					!GlobalShare.WorldSaveState.GetBoolValue ("outpost_firstload")) {
// cutscene
				GlobalShare.WorldSaveState.SetVarible ("outpost_firstload", true);
				GlobalShare.IgnoreInput = true;
				GlobalShare.LocalPlayer.Facing = Direction.Left;
				GlobalShare.LocalPlayer.ChangeState (MovementState.IntroWait);
			}
			// When a loaded game starts in a room with a savepoint, the player turns left if
			// standing to its right, then stands and fades in.
			if (!GlobalShare.WorldSaveState.DebugParameters.BypassMode) {
				if (!GlobalShare.WorldSaveState.IsNewGame) {
					if (GlobalShare.World.CurrentRoom.GetFirstProp<Savepoint> () != null) {
						Savepoint savepoint = GlobalShare.World.CurrentRoom.GetFirstProp<Savepoint> ();
						if (GlobalShare.LocalPlayer.Position.X > savepoint.Position.X) {
							GlobalShare.LocalPlayer.Facing = Direction.Left;
						}
					}
					GlobalShare.LocalPlayer.ChangeState (MovementState.Standing);
					GlobalShare.World.FadeIn (1f);
				}
			}
			// These lines run for every start, so the fade-in set by FadeIn above ends up 1.2
			// seconds long in every case.
			FadeState = FadeState.FadingIn;
			fadeTime = 0f;
			FadeInTime = 1.2f;
			alphaMulti = 1f;
			GlobalShare.World.OverWorldManager.RefreshExploreValue ();
			// A second full collection after loading.
			GC.Collect ();
			GC.WaitForPendingFinalizers ();
		}

		/// <summary>
		/// Sets up the global and per-session state shared by both constructors. The order matters:
		/// globals are assigned first, scripts are reset, the player and managers are created and
		/// registered as script objects, and then the room database and world data are loaded.
		/// </summary>
		protected void LoadCore (WorldSaveState saveState)
		{
			// Assigned first, so any code run from here on that reads GlobalShare.World or
			// WorldSaveState sees this session.
			GlobalShare.WorldSaveState = saveState;
			GlobalShare.World = this;

			// The script engine is reset, dropping objects from a previous session; this world and
			// the music player are then registered again.
			ScriptEngine.Reset ();
			GlobalShare.MusicPlayer.ResetMusic ();
			ScriptEngine.AddObject (this);
			ScriptEngine.AddObject (GlobalShare.MusicPlayer);

			GlobalShare.IgnoreInput = false;

			// A new Player on every load, shared through GlobalShare.LocalPlayer.
			player = new Player ();
			GlobalShare.LocalPlayer = player;

			Pickups = new PickupManager ();
			ParticleManager = new ParticleManager ();
			TrailManager = new TrailManager ();
			ExplosionManager = new ExplosionManager ();
			StrobeManager = new StrobeManager ();
			AnimatedEffectManager = new AnimatedEffectManager ();
			ProjectileManager = new ProjectileManager ();
			SpawnManager = new SpawnManager ();
			MessageDisplay = new MessageDisplayer ();
			_longRunningEvents = new List<LongRunningEvent> ();
			// The static portal list is replaced so that portals from a previous session do not
			// remain.
			Portal.Portals = new List<Portal> ();
			ParticleManager.Intialize ();

			// Scripts are preloaded before the managers are registered; the full ScriptEngine.Load
			// happens later in Initialize.
			ScriptEngine.PreLoad ();
			Console.WriteLine ("Preloaded Scripts");

			welsalor.common.Scripting.ScriptEngine.AddObject (Pickups);
			welsalor.common.Scripting.ScriptEngine.AddObject (SpawnManager);
			welsalor.common.Scripting.ScriptEngine.AddObject (StrobeManager);
			welsalor.common.Scripting.ScriptEngine.AddObject (player);
			welsalor.common.Scripting.ScriptEngine.AddObject (MessageDisplay);
			welsalor.common.Scripting.ScriptEngine.AddObject (ExplosionManager);
			welsalor.common.Scripting.ScriptEngine.AddObject (ParticleManager);
			welsalor.common.Scripting.ScriptEngine.AddObject (GlobalShare.Menus);

			// The room database path is built from the game directory.
			var roomManagerLocation = string.Format ("{0}/Content/databases/roommanager.json", Utility.GetDirectory ());
			Console.WriteLine ("Loading RoomManager");
			RoomManager.Load (roomManagerLocation);

			// World data is set up from the save after the room manager is loaded; the save state
			// is then exposed to scripts.
			WorldSaveState.IntializeWorldData (saveState);
			welsalor.common.Scripting.ScriptEngine.AddObject (GlobalShare.WorldSaveState);
		}

		/// <summary>
		/// When true, slow-motion frames also skip the player update, not only the world update.
		/// </summary>
		public bool SlowPlayer { get; set; }

		/// <summary>
		/// Feeds OutlineEffect the colour, texture size and source rectangle corners in texture
		/// pixels, then the same view matrix used by other effects.
		/// </summary>
		public void SetupOutlineShader (Color color, Vector2 textureSize, Rectangle sourceRect)
		{
			Vector4 outlineColor = color.ToVector4 ();
			GlobalShare.OutlineEffect.Parameters ["OutlineColor"].SetValue (outlineColor);
			GlobalShare.OutlineEffect.Parameters ["TextureSize"].SetValue (textureSize);
			GlobalShare.OutlineEffect.Parameters ["TopLeft"].SetValue (new Vector2 (sourceRect.X, sourceRect.Y));
			GlobalShare.OutlineEffect.Parameters ["BottomRight"].SetValue (new Vector2 (sourceRect.Right, sourceRect.Bottom));
			SetupViewMatrix (GlobalShare.OutlineEffect);
		}

		/// <summary>
		/// With useMatrix false, ColorizeEffect draws in screen space without the camera transform.
		/// </summary>
		public void SetupColorizeShader (Color color, float brightness, float contrast,
		                                  float pulse, bool useMatrix)
		{
			SetupViewMatrix (GlobalShare.ColorizeEffect, useMatrix);
			Vector4 c = color.ToVector4 ();
			GlobalShare.ColorizeEffect.Parameters ["Color"].SetValue (c);
			GlobalShare.ColorizeEffect.Parameters ["Brightness"].SetValue (brightness);
			GlobalShare.ColorizeEffect.Parameters ["Contrast"].SetValue (contrast);
			GlobalShare.ColorizeEffect.Parameters ["Pulse"].SetValue (pulse);
		}

		/// <summary>
		/// Builds a pixel-space orthographic projection with y pointing down (top 0, bottom
		/// viewport height) and nudges it by the half-pixel offset. Because M11 is 2/width and M22
		/// is -2/height, multiplying converts the pixel offset to clip space. When useMatrix is
		/// set, the camera matrix is applied before the projection.
		/// </summary>
		private void SetupViewMatrix (Effect e, bool useMatrix = true)
		{
			var viewport = GlobalShare.GraphicsDevice.Viewport;
			Matrix projection;

			Matrix.CreateOrthographicOffCenter (0, viewport.Width, viewport.Height, 0, 0, -1, out projection);
			projection.M41 += (ChasmGame.HalfPixelOffset * projection.M11);
			projection.M42 += (ChasmGame.HalfPixelOffset * projection.M22);
			if (useMatrix) {
				var cameraMatrix = GlobalShare.Camera.CameraMatrix;
				Matrix.Multiply (ref cameraMatrix, ref projection, out projection);
			}
			e.Parameters ["MatrixTransform"].SetValue (projection);
		}

		/// <summary>
		/// Jumps straight to the room instance stored under key 24, marks the save as no longer
		/// new, counts a played game, and starts a 1.2-second fade-in.
		/// </summary>
		public void ChangeToSurface ()
		{
			Console.WriteLine ("ChangeToSurface");
			var roomInstance = GlobalShare.World.OverWorldManager.RoomInstances [24];
			ChangeRoomImmediate (roomInstance, roomInstance.Template.PlayerSpawnPoint);
			GlobalShare.WorldSaveState.IsNewGame = false;
			GlobalShare.UserInfo.IncrementStat ("GamesPlayed");
			FadeState = FadeState.FadingIn;
			fadeTime = 0f;
			FadeInTime = 1.2f;
			alphaMulti = 1f;
			Console.WriteLine ("ChangeToSurface:End");
		}

		/// <summary>
		/// Starts a ChangeRoom transition through DoTransition and chooses where the player will
		/// appear. The template spawn point wins when it is set and useSpawnPoint is true.
		/// Otherwise the first left door is used, then the first right door, then the room centre.
		/// DoTransition does nothing while another transition runs, but the destination below is
		/// overwritten anyway.
		/// </summary>
		public void ChangeRoom (RoomInstance instance, bool useSpawnPoint = true)
		{
			GlobalShare.Camera.Reset ();
			DoTransition (TransitionAction.ChangeRoom);
			roomChangeSpawnPoint = Vector2.Zero;
			if (instance.Template.PlayerSpawnPoint != Vector2.Zero && useSpawnPoint != false) {
				roomChangeSpawnPoint = instance.Template.PlayerSpawnPoint;
			} else if (instance.Template.LeftDoors != null && instance.Template.LeftDoors.Count > 0) {
				// Door rows are screen-height bands; the spawn is at the vertical middle of the
				// band, e.g. with a 240-pixel height, row 1 gives y = 2*240 - 120 = 360.
				var row = instance.Template.LeftDoors.FirstOrDefault ();
				roomChangeSpawnPoint = new Vector2 (
						64f,
						(row + 1) * GlobalShare.NativeResolution.Y - GlobalShare.NativeResolution.Y / 2);
			} else if (instance.Template.RightDoors != null && instance.Template.RightDoors.Count > 0) {
				var row1 = instance.Template.RightDoors.FirstOrDefault ();
				// The right-door spawn is 64 pixels inside the right edge of the collision map.
				var templateWidthInPoints = instance.Template.CollisionMapWidth * TileSize;
				roomChangeSpawnPoint = new Vector2 (
						templateWidthInPoints - 64,
						(row1 + 1) * GlobalShare.NativeResolution.Y - GlobalShare.NativeResolution.Y / 2);
			} else {
				// With no doors, the spawn is the centre of the room, whose width is counted in
				// screens.
				roomChangeSpawnPoint = new Vector2 (
						(instance.Template.Width * GlobalShare.NativeResolution.X) / 2f,
						GlobalShare.NativeResolution.Y / 2f);
			}
			roomChangeNextRoom = instance;
		}

		/// <summary>
		/// Starts a fade to a linked room without checking for a running transition. The timing is
		/// a 0.2-second fade-out peaking at 60% darkness, the requested hold, then the requested
		/// fade-in; a Circle fade uses 0.5 seconds each way. The callback later becomes the
		/// position correction when the room swaps.
		/// </summary>
		public void ChangeRoom (LinkDefinition link, FadeType fadeType, float fadeHoldTm = 0f, float fadeInTm = 0.4f, Action callback = null)
		{
			GlobalShare.Camera.Reset ();
			fadeTime = 0f;
			CurrentTransition = TransitionAction.ChangeRoom;
			fadeOutTime = 0.2f;
			fadeHoldTimeMax = fadeHoldTm;
			FadeInTime = fadeInTm;
			alphaMulti = 0.6f;
			FadeState = FadeState.FadingOut;
			roomChangeSpawnPoint = link.SpawnPoint;
			roomChangeNextRoom = OverWorldManager.RoomInstances [link.DestinationRoomId];
			fadeCallback = callback;
			_fadeType = fadeType;
			if (_fadeType == FadeType.Circle) {
				fadeOutTime = .5f;
				FadeInTime = .5f;
			}
		}

		/// <summary>
		/// Swaps rooms in one frame, with no fade. The old room is deactivated and remembered
		/// unless it is a hub. The player is reinitialised at the spawn before the new room
		/// activates. Camera bounds come from the room behaviour when it implements ICameraBounds
		/// with OffsetCamera, otherwise from the template. The camera is updated once, so the
		/// ground snap and the camera recentre work with current positions.
		/// </summary>
		public void ChangeRoomImmediate (RoomInstance newRoom, Vector2 spawnPoint, Action positionCorrection = null)
		{
			CameraOffset = Vector2.Zero;
			GlobalShare.Camera.Reset ();

			if (CurrentRoom != null) {
				CurrentRoom.Deactivate ();
				if (!CurrentRoom.IsHub) {
					LastRoom = CurrentRoom;
					LastRoomPosition = player.PositionF;
				}
			}

			CurrentRoom = newRoom;

			player.Initialize (spawnPoint);
			CurrentRoom.Activate ();

			var cameraLimits = CurrentRoom.RoomBehavior as ICameraBounds;
			if (cameraLimits != null && cameraLimits.OffsetCamera) {
				Camera2Dw.UpdateWorldbounds (cameraLimits.CameraBounds);
			} else {
				Camera2Dw.UpdateWorldbounds (CurrentRoom.Template.Bounds);
			}
			Camera2Dw.SetPosition (spawnPoint);
			Camera2Dw.Update (ChasmGame.GameTime, ChasmGame.ElapsedTime);

			// During CanaryTransport neither the ground snap nor the correction runs; a supplied
			// correction replaces the snap.
			if (GlobalShare.LocalPlayer.Movement != MovementState.CanaryTransport) {
				if (positionCorrection == null) {
					SetPlayerOnGround ();
				} else {
					positionCorrection ();
				}
			}
			// Recentres the camera immediately and resets the template layers.
			UpdateCameraPosition (true);

			for (var i = 0; i < _longRunningEvents.Count; i++) {
				_longRunningEvents [i].RoomChanged ();
			}

			// In bypass mode, input is released and the room name is shown on each room change.
			if (GlobalShare.WorldSaveState.DebugParameters.BypassMode) {
				GlobalShare.IgnoreInput = false;
				MessageDisplay.AddFloorMessage (CurrentRoom.Template.Name);
			}
		}

		/// <summary>
		/// Scans down the player's tile column for the first empty tile with a non-empty tile below
		/// it, and puts the player's bottom one pixel above that tile (8 pixels lower on a
		/// half-solid). For example, at y 100 the scan starts at row 5; if row 6 is solid and
		/// HalfHeight is 12, y becomes 96 - 12 - 1 = 83. Any exception falls back to the centre of
		/// the map and is logged.
		/// </summary>
		public void SetPlayerOnGround ()
		{
			try {
				var y = (int)player.Position.Y / TileSize - 1;
				// Negative rows restart at row 1, negative columns use column 2, and columns
				// beyond the map width use width - 3.
				if (y < 0)
					y = 1;
				var x = (int)player.Position.X / TileSize;
				if (x < 0)
					x = 2;
				if (x > CurrentRoom.Template.CollisionMapWidth)
					x = CurrentRoom.Template.CollisionMapWidth - 3;
				player.WasOnGround = true;
				for (var i = y; (i + 1) <= CurrentRoom.Template.CollisionMapHeight; i++) {
					if (CurrentRoom.Template.CollisionTileMap [x, i].CollisionShape == TileShape.None &&
						CurrentRoom.Template.CollisionTileMap [x, i + 1].CollisionShape != TileShape.None) {
						var offsetY = 0;
						if (CurrentRoom.Template.CollisionTileMap [x, i + 1].CollisionShape == TileShape.GroundHalfSolid) {
							offsetY = 8;
						}
						player.PositionF = new Vector2 (player.Position.X, (i + 1) * TileSize - player.HalfHeight - 1 + offsetY);
						break;
					}
				}
			} catch (Exception ex) {
				//Lazy way to handle a bad spawn point
				player.PositionF = new Vector2 (CurrentRoom.Template.CollisionMapWidth / 2 * TileSize,
						CurrentRoom.Template.CollisionMapHeight / 2 * TileSize);
				Console.WriteLine ("SetPlayerOnGround- " + CurrentRoom.Template.Name + ":" + ex);
			}
		}

		/// <summary>
		/// The debug tile sheet feeds DrawCollisionTile for non-normal tile types.
		/// </summary>
		protected void LoadTextures ()
		{
			debugTileGraphics = GlobalShare.SharedContent.Load<Texture2D> ("textures/tiles/debugtiles");
			player.LoadContent ();
		}

		/// <summary>
		/// Always restarts a fade-out of the given length, with no hold. Once Faded, the next
		/// Update sets FadeState to None and runs the callback, so no fade-in follows unless the
		/// callback starts one.
		/// </summary>
		public void FadeOut2 (float duration, Action callback)
		{
			fadeCallback = callback;
			CurrentTransition = TransitionAction.Callback;
			_fadeType = FadeType.Normal;
			FadeState = FadeState.FadingOut;
			fadeTime = 0f;
			fadeOutTime = duration;
			fadeHoldTimeMax = 0f;
			alphaMulti = 1f;
		}

		/// <summary>
		/// Meant to be polled by scripts: it returns true only once the screen is fully Faded, and
		/// false while fading. A call made during a fade-in restarts the fade-out. With no
		/// transition, the screen stays black until FadeIn is called.
		/// </summary>
		[ScriptMethod]
		public bool FadeOut (float duration)
		{
			if (FadeState == FadeState.Faded) {
				return true;
			}

			if (FadeState == FadeState.FadingOut) {
				return false;
			}
			CurrentTransition = TransitionAction.None;
			_fadeType = FadeType.Normal;
			FadeState = FadeState.FadingOut;
			fadeTime = 0f;
			fadeOutTime = duration;
			fadeHoldTimeMax = 0f;
			alphaMulti = 1f;
			return false;
		}

		/// <summary>
		/// Also meant to be polled: it returns true once no fade is active, and false while fading
		/// in. Otherwise it starts a fade-in, and UpdateFadeTime clears CurrentTransition when that
		/// ends.
		/// </summary>
		[ScriptMethod]
		public bool FadeIn (float duration)
		{
			switch (FadeState) {
			case FadeState.None:
				return true;
			case FadeState.FadingIn:
				return false;
			}

			_fadeType = FadeType.Normal;
			FadeState = FadeState.FadingIn;
			fadeTime = 0f;
			FadeInTime = duration;
			alphaMulti = 1f;
			return false;
		}

		/// <summary>
		/// The next unpaused Update creates the EndingLogic lazily and clears any fade; play time
		/// stops accumulating.
		/// </summary>
		[ScriptMethod]
		public void StartGameEnding ()
		{
			IsEnding = true;
			EndingStopTimer = true;
		}

		/// <summary>
		/// Stops only explosions, projectiles, hit registration and spawning; pickups and the room
		/// keep running.
		/// </summary>
		[ScriptMethod]
		public void FreezeHazards (bool value)
		{
			GlobalShare.FreezeHazards = value;
		}

		/// <summary>
		/// Runs once per frame. Timers, the fade logic and the strobe always run. The rest waits
		/// for a room, leaves the main menu alone, and honours the pause, freeze and slow-motion
		/// flags. Messages, the camera and rumble run even while the menus pause the world.
		/// </summary>
		public virtual void Update ()
		{
			if (!GlobalShare.IsPaused && !EndingStopTimer) {
				GlobalShare.PlayTime += ChasmGame.ElapsedTime;
				GlobalShare.PlayTimeFull += ChasmGame.ElapsedTime;
			}
			// Runs before the early return, so a completed fade can swap rooms or fire its
			// callback regardless of the other checks.
			UpdateFadeLogic ();

			StrobeManager.Update (ChasmGame.ElapsedTime);

			if (GlobalShare.Game.State == ChasmGame.GameState.MainMenu || CurrentRoom == null) {
				return;
			}
			// Trails and particles receive a frozen flag instead of being skipped when the menus
			// pause the world or it is frozen.
			TrailManager.Update (ChasmGame.ElapsedTime, (GlobalShare.Menus != null && GlobalShare.Menus.PausingWorld)
					|| GlobalShare.FreezeWorld);
			ParticleManager.Update (ChasmGame.ElapsedTime, (GlobalShare.Menus != null && GlobalShare.Menus.PausingWorld)
					|| GlobalShare.FreezeWorld);

			if (GlobalShare.Menus != null && !GlobalShare.Menus.PausingWorld) {
				// The lock is held while actions run; C# locks are re-entrant, so an action that
				// enqueues on this thread is drained in the same loop, while other threads wait.
				lock (_worldActionQueue){
					while (_worldActionQueue.Count > 0){
						var a = _worldActionQueue.Dequeue();
						a();
					}
				}

				if (IsEnding) {
					if (_endingLogic == null) {
						FadeState = FadeState.None;
						_endingLogic = new EndingLogic ();
					}

					_endingLogic.Update (ChasmGame.ElapsedTime);
					player.Update (ChasmGame.ElapsedTime);
				} else {

					// The player and map menus open only for a living player with input allowed
					// and no dialog. They are blocked during a room-change fade-out, but allowed
					// once it is fading in.
					if (GlobalShare.LocalPlayer.IsAlive && !GlobalShare.IgnoreInput && !GlobalShare.Menus.IsDialogVisible) {
						if (CurrentTransition != TransitionAction.ChangeRoom || FadeState == FadeState.FadingIn) { 
							// && binds tighter than ||, so a fresh gamepad Start press is one
							// whole alternative; the map also opens on a fresh Back press, or on a
							// fresh right shoulder press with Sony button style.
							if (GlobalShare.InputState.IsNewPress (InputAction.CharacterMenu) ||
							               GlobalShare.InputState.IsNewKeyPress (Keys.Escape) ||
							               GlobalShare.InputState.CurrentGamePadState.Buttons.Start == ButtonState.Pressed &&
							               GlobalShare.InputState.LastGamePadState.Buttons.Start == ButtonState.Released) {
								GlobalShare.Menus.ShowPlayerMenu ();
							} else if (GlobalShare.InputState.IsNewPress (InputAction.Map) ||
							            GlobalShare.InputState.CurrentGamePadState.Buttons.Back == ButtonState.Pressed &&
							            GlobalShare.InputState.LastGamePadState.Buttons.Back == ButtonState.Released ||
							            ButtonHelper.Style == ButtonHelper.ButtonStyle.Sony &&
							            GlobalShare.InputState.CurrentGamePadState.Buttons.RightShoulder == ButtonState.Pressed &&
							            GlobalShare.InputState.LastGamePadState.Buttons.RightShoulder == ButtonState.Released) {
								GlobalShare.Menus.ShowMapMenu ();
							}
							GlobalShare.Menus.UpdateQuickmenu (ChasmGame.ElapsedTime);
						}
					}

					// Slow motion turns every frame into a skipped frame until _updateblock passes
					// SlowTime. For example, with SlowTime 0.1 at 60 fps, roughly every seventh
					// frame runs the world and resets the counter.
					var slowDown = false;
					if (!Frozen && SlowTime > 0) {
						slowDown = true;
						_updateblock += ChasmGame.ElapsedTime;
						if (_updateblock > SlowTime) {
							slowDown = false;
							_updateblock = 0;
						}
					}

					// The player runs on normal frames, and on slow frames too unless SlowPlayer
					// is set.
					if (!slowDown || !SlowPlayer) {
						player.Update (ChasmGame.ElapsedTime);
					}

					if (!slowDown && !Frozen) {
						// Iterating backward lets RemoveAt drop finished events without skipping
						// the next one.
						for (var i = _longRunningEvents.Count - 1; i >= 0; i--) {
							_longRunningEvents [i].Update (ChasmGame.ElapsedTime);
							if (!_longRunningEvents [i].IsActive) {
								_longRunningEvents.RemoveAt (i);
							}
						}

						CurrentRoom.Update (ChasmGame.ElapsedTime);
						AnimatedEffectManager.Update (ChasmGame.ElapsedTime);
		
						// FreezeWorld stops pickups and all hazards; FreezeHazards stops only the
						// hazard managers.
						if (!GlobalShare.FreezeWorld) {
							Pickups.Update (ChasmGame.ElapsedTime);
						
							if (!GlobalShare.FreezeHazards) {
								ExplosionManager.Update (ChasmGame.ElapsedTime);
								ProjectileManager.Update (ChasmGame.ElapsedTime);
								HitRegister.Update (ChasmGame.ElapsedTime);
								SpawnManager.Update (ChasmGame.ElapsedTime);
							}
						}
					}
				}

				// Exits are checked in both the ending and the normal branch, before scripts
				// update.
				CheckChangeRoom ();

				ScriptEngine.Update (ChasmGame.ElapsedTime);
			}

			MessageDisplay.Update (ChasmGame.ElapsedTime);
			UpdateCameraPosition (false);

			Camera2Dw.Update (ChasmGame.GameTime, ChasmGame.ElapsedTime);

			// Controller rumble follows the camera's rumble mode.
			if (Camera2Dw.CameraMode == CameraEffectMode.Rumble && Camera2Dw.DoRumble) {
				RumbleManager.Rumble (0.2f, 0.2f);
			}

			if (GlobalShare.Debug || GlobalShare.DebugStats) {
				GlobalShare.DebugDrawer.ShowValue ("World", "Crate", GlobalShare.WorldSaveState.CratesKilled + "/" +
						GlobalShare.WorldSaveState.CrateCount);
				GlobalShare.DebugDrawer.ShowValue ("World", "EnemiesSlain", GlobalShare.UserInfo.GetStat ("EnemiesSlain"));
			}
		}

		/// <summary>
		/// Acts only while fully Faded with a pending transition, and counts the hold time first. A
		/// Callback transition clears the fade and runs the callback once, clearing it before the
		/// call. Any other transition swaps to roomChangeNextRoom and starts the fade-in, with
		/// CurrentTransition kept until the fade-in ends.
		/// </summary>
		private void UpdateFadeLogic ()
		{
			if (FadeState == FadeState.Faded && CurrentTransition != TransitionAction.None) {
				fadeTime += ChasmGame.ElapsedTime;
				if (fadeTime >= fadeHoldTimeMax) {
					if (CurrentTransition == TransitionAction.Callback && fadeCallback != null) {
						CurrentTransition = TransitionAction.None;
						FadeState = FadeState.None;
						var callback = fadeCallback;
						fadeCallback = null;
						callback ();
						return;
					}

		
					// Enemies reset only on a real area change: Mines, then Unknown, then Mines
					// keeps _lastKnownArea as Mines and resets nothing.
					if (roomChangeNextRoom.Area != "Unknown") {
						if (_lastKnownArea == null || _lastKnownArea != roomChangeNextRoom.Area ) {
						    _lastKnownArea = roomChangeNextRoom.Area;
		                    SpawnManager.ResetEnemies();
		                }
                    }
					ChangeRoomImmediate (roomChangeNextRoom, roomChangeSpawnPoint, fadeCallback);
					FadeState = FadeState.FadingIn;
					fadeTime = 0f;
				}
			}
		}

		/// <summary>
		/// Called from Draw, so fades advance once per drawn frame by ChasmGame.ElapsedTime. For
		/// example, a 0.2-second fade-out at 60 fps reaches Faded after 12 frames. The end of a
		/// fade-in also clears CurrentTransition, which lets CheckChangeRoom run again.
		/// </summary>
		protected void UpdateFadeTime ()
		{
			if (FadeState == FadeState.FadingOut) {
				fadeTime += ChasmGame.ElapsedTime;
				if (fadeTime >= fadeOutTime) {
					fadeTime = 0f;
					FadeState = FadeState.Faded;
				}
			} else if (FadeState == FadeState.FadingIn) {
				fadeTime += ChasmGame.ElapsedTime;
				if (fadeTime >= FadeInTime) {
					fadeTime = 0f;
					FadeState = FadeState.None;
					CurrentTransition = TransitionAction.None;
				}
			}
		}

		/// <summary>
		/// Starts a room change when the player walks past a room edge, but only when no transition
		/// is running. Rooms whose template id is 15 or 700166 wrap onto themselves once the
		/// GameIntro save value is above -1. Every other room uses its left and right door tables,
		/// indexed by screen row.
		/// </summary>
		protected virtual void CheckChangeRoom ()
		{
			if (CurrentTransition == TransitionAction.None) {
				if (CurrentRoom.Template.Id == 15 || CurrentRoom.Template.Id == 700166) { //need to add hook point
					if (GlobalShare.WorldSaveState.GetVarible ("GameIntro") > -1) { //not the best check, but it'll do for now.
						// Past two tiles from the right edge, the player reappears at x 40; left
						// of 32 pixels, 33 pixels inside the right bound, keeping the same height
						// in both cases.
						if (player.PositionF.X >= (CurrentRoom.Template.CollisionMapWidth - 2) * TileSize) {
							var linkDefinition = new LinkDefinition {
								DestinationDoorId = 0,
								DestinationRoomId = CurrentRoom.Id,
								SpawnPoint = new Vector2 (40, player.PositionF.Y),
							};
							roomChangeSpawnPoint = linkDefinition.SpawnPoint;
							roomChangeNextRoom = OverWorldManager.RoomInstances [linkDefinition.DestinationRoomId];
							GlobalShare.LocalPlayer.Velocity = Vector2.Zero;
							ChangeRoom (linkDefinition, FadeType.Normal);
						} else if (player.PositionF.X < 32f) {
							var linkDefinition = new LinkDefinition {
								DestinationDoorId = 0,
								DestinationRoomId = CurrentRoom.Id,
								SpawnPoint = new Vector2 (
									CurrentRoom.Template.Bounds.Right - 33,
									player.PositionF.Y),
							};
							roomChangeSpawnPoint = linkDefinition.SpawnPoint;
							roomChangeNextRoom = OverWorldManager.RoomInstances [linkDefinition.DestinationRoomId];
							GlobalShare.LocalPlayer.Velocity = Vector2.Zero;
							ChangeRoom (linkDefinition, FadeType.Normal);
						}
					}
				} else {
					// The door row is the screen band the player is in, e.g. y 400 with a
					// 240-pixel screen height gives row 1.
					var doorIndex = (int)(player.Position.Y / GlobalShare.NativeResolution.Y);

					if (player.IsAlive) {
						// With no left door for that row, the player is held at x 28 instead of
						// leaving.
						if (player.Position.X < 28.8f) {
							if (CurrentRoom.LeftDoors.ContainsKey (doorIndex)) {
								var linkDefinition = CurrentRoom.LeftDoors [doorIndex];
								roomChangeSpawnPoint = linkDefinition.SpawnPoint;
								roomChangeNextRoom = OverWorldManager.RoomInstances [linkDefinition.DestinationRoomId];
								GlobalShare.LocalPlayer.Velocity = Vector2.Zero;
								ChangeRoom (linkDefinition, FadeType.Normal);

							} else {
								player.PositionF.X = 28f;
							}
						} else if (player.Position.X > (CurrentRoom.Template.CollisionMapWidth - 2) * TileSize) {
							if (CurrentRoom.RightDoors.ContainsKey (doorIndex)) {
								var linkDefinition = CurrentRoom.RightDoors [doorIndex];
								roomChangeSpawnPoint = linkDefinition.SpawnPoint;
								roomChangeNextRoom = OverWorldManager.RoomInstances [linkDefinition.DestinationRoomId];
								GlobalShare.LocalPlayer.Velocity = Vector2.Zero;
								ChangeRoom (linkDefinition, FadeType.Normal);
							} else {
								player.PositionF.X = (CurrentRoom.Template.CollisionMapWidth - 2) * TileSize;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// FreezeWorld stops pickups and hazards in Update and freezes trails and particles.
		/// </summary>
		[ScriptMethod]
		public void Freeze (bool freeze)
		{
			GlobalShare.FreezeWorld = freeze;
		}

		/// <summary>
		/// No duplicate check; ContainsLongRunningEvent lets callers avoid adding the same event
		/// twice.
		/// </summary>
		public void AddLongRunningEvent (LongRunningEvent e)
		{
			_longRunningEvents.Add (e);
		}

		public bool ContainsLongRunningEvent (LongRunningEvent e)
		{
			return _longRunningEvents.Contains (e);
		}

		/// <summary>
		/// Ignored while any transition is running. Only ChangeRoom sets its own timing (0.1 s out,
		/// no hold, 0.2 s in); any other action reuses the previous timings and fade type.
		/// </summary>
		[ScriptMethod]
		public void DoTransition (TransitionAction action)
		{
			if (CurrentTransition == TransitionAction.None) {
				fadeTime = 0f;
				CurrentTransition = action;
				switch (action) {
				case TransitionAction.ChangeRoom:
					fadeOutTime = 0.1f;
					fadeHoldTimeMax = 0.0f;
					FadeInTime = 0.2f;
					alphaMulti = 1f;
					break;
				}
				FadeState = FadeState.FadingOut;
			}
		}

		/// <summary>
		/// Updates the camera first, so the template layers are reset against its current position.
		/// </summary>
		[ScriptMethod]
		public void ResetLayers ()
		{
			Camera2Dw.Update (ChasmGame.GameTime, ChasmGame.ElapsedTime);
			CurrentRoom.Template.Reset ();
		}

		/// <summary>
		/// The camera target is 10 pixels above the player, raised another 5 when crouching or
		/// sliding, plus a manual look offset. The offset moves 2.5 pixels a frame up to ±48 while
		/// looking, and eases back 4 pixels a frame otherwise, e.g. 48 pixels returns to 0 in 12
		/// frames. An immediate call snaps the camera and clears the offset.
		/// </summary>
		public void UpdateCameraPosition (bool immediate)
		{
			if (immediate) {
				manualCameraOffset = 0f;
				Camera2Dw.SetPosition (new Vector2 (player.Position.X, player.Position.Y - 10));
				CurrentRoom.Template.Reset ();
				return;
			}
			var position = new Vector2 (player.Position.X, player.Position.Y - 10);
			if (player.Movement == MovementState.Crouch || player.Movement == MovementState.Sliding) {
				position.Y -= 5;
			}
			const float cameraSpeed = 2.5f;
			const float cameraAdjust = 4f;
			const int cameraAdjustWithin = 48;
			// The tile one tile ahead of the player in its facing direction and one tile lower;
			// looking down needs it and the tile below it to be empty.
			var tile = new Point ((int)(player.PositionF.X + ((player.Facing == Direction.Left ? -16 : 16))) / 16,
				(int)((player.PositionF.Y + 16) / 16));
			// && binds tighter than ||, so the right stick's thresholds apply with any input type,
			// while the standing and crouch timers apply only to non-gamepad input.
			if (GlobalShare.InputState.InputType != InputType.Gamepad && player.Movement == MovementState.Standing &&
				player.Input.IsAttemptingMoveUp && player.ElapsedStateTime > 0.2f || player.Input.RightStick.Y < -0.35f) {
				if (manualCameraOffset > -cameraAdjustWithin) {
					manualCameraOffset -= cameraSpeed;
				}
			} else if (GlobalShare.InputState.InputType != InputType.Gamepad && player.Movement == MovementState.Crouch &&
				player.ElapsedStateTime > 0.75f && tile.X < CurrentRoom.Template.CollisionMapWidth &&
				CurrentRoom.Template.CollisionTileMap [tile.X, tile.Y].CollisionShape == TileShape.None &&
				CurrentRoom.Template.CollisionTileMap [tile.X, tile.Y + 1].CollisionShape == TileShape.None ||
				player.Input.RightStick.Y > 0.35f) {
				if (manualCameraOffset < cameraAdjustWithin) {
					manualCameraOffset += cameraSpeed;
				}
			} else if (manualCameraOffset > 0) {
				manualCameraOffset -= cameraAdjust;
				if (manualCameraOffset <= 0) {
					manualCameraOffset = 0;
				}
			} else if (manualCameraOffset < 0) {
				manualCameraOffset += cameraAdjust;
				if (manualCameraOffset >= 0) {
					manualCameraOffset = 0;
				}
			}
			position.Y += (int)manualCameraOffset;
			CameraPosition.Position = position + CameraOffset;
		}

		/// <summary>
		/// Draws collision tiles for the tile range [left, right) by [top, bottom), skipping cells
		/// outside the map, with an optional grey backdrop; debug mode forces alpha 0.7.
		/// </summary>
		public void DrawDebugGraphics (SpriteBatch sb, int left, int right, int top, int bottom, bool drawBackGround, bool condition, float alpha = 1)
		{
			if (!condition) {
				return;
			}

			if (drawBackGround) {
				for (var i = left; i < right; i++) {
					if (i < 0 || i >= CurrentRoom.Template.CollisionMapWidth) {
						continue;
					}
					for (var j = top; j < bottom; j++) {
						if (j < 0 || j >= CurrentRoom.Template.CollisionMapHeight) {
							continue;
						}
						sb.Draw (GlobalShare.CollisionMaskTexture, new Rectangle (i * TileSize, j * TileSize,
							TileSize, TileSize), new Rectangle (0, 0, TileSize, TileSize), new Color (50, 50, 50));
					}
				}
			}

			if (GlobalShare.Debug) {
				alpha = 0.7f;
			}

			for (var i = left; i < right; i++) {
				if (i < 0 || i >= CurrentRoom.Template.CollisionMapWidth) {
					continue;
				}

				for (var j = top; j < bottom; j++) {
					if (j < 0 || j >= CurrentRoom.Template.CollisionMapHeight) {
						continue;
					}

					if (CurrentRoom.Template.CollisionTileMap [i, j].CollisionShape == TileShape.None) {
						continue;
					}

					// The mask column is (shape - 1) * 16, so shape 1 reads x 0 and shape 3 reads
					// x 32 in the collision mask texture.
					var maskid = ((byte)CurrentRoom.Template.CollisionTileMap [i, j].CollisionShape - 1) * TileSize;
					var type = CurrentRoom.Template.CollisionTileMap [i, j].CollisionType;
					DrawCollisionTile (sb, type, i, j, maskid, alpha);
				}
			}
		}

		[ScriptMethod]
		public void ActivateBoss ()
		{
			if (GlobalShare.CurrentBoss != null) {
				GlobalShare.CurrentBoss.ActivateBoss ();
			}
		}

		/// <summary>
		/// Normal tiles draw their shape mask tinted by the room's area colour, or white for other
		/// areas. Every other type draws a fixed 16-pixel column of the debug sheet, and unlisted
		/// types use column 0.
		/// </summary>
		public void DrawCollisionTile (SpriteBatch sb, TileType collisionType, int x, int y, int shape, float alpha)
		{
			var clr = Color.White;
			if (collisionType == TileType.Normal) {
				if (CurrentRoom.Area == "Mines") {
					clr = ColorPalette.AreaMines;
				} else if (CurrentRoom.Area == "Temple") {
					clr = ColorPalette.AreaTemple;
				} else if (CurrentRoom.Area == "Gardens") {
					clr = ColorPalette.AreaGardens;
				} else if (CurrentRoom.Area == "Catacombs") {
					clr = ColorPalette.AreaCatacombs;
				} else if (CurrentRoom.Area == "Keep") {
					clr = ColorPalette.AreaKeep;
				} else if (CurrentRoom.Area == "Magma") {
					clr = ColorPalette.AreaMagma;
				}
				sb.Draw (GlobalShare.CollisionMaskTexture, new Rectangle (x * TileSize, y * TileSize,
					TileSize, TileSize), new Rectangle (shape, 0, TileSize, TileSize), clr * alpha);
				return;
			}

			var sourceX = 0;
			switch (collisionType) {
			case TileType.Ladder:
				sourceX = TileSize;
				break;
			case TileType.Water:
				sourceX = 2 * TileSize;
				break;
			case TileType.CeilingSpikes:
				sourceX = 3 * TileSize;
				break;
			case TileType.WallSpikes:
				sourceX = 4 * TileSize;
				break;
			case TileType.BoilingBlood:
				sourceX = 5 * TileSize;
				break;
			case TileType.Sand:
				sourceX = 6 * TileSize;
				break;
			case TileType.WaterSpike:
				sourceX = 7 * TileSize;
				break;
			case TileType.Gas:
				sourceX = 8 * TileSize;
				break;
			case TileType.Sludge:
				sourceX = 9 * TileSize;
				break;
			case TileType.ElectricRail:
				sourceX = 10 * TileSize;
				break;
			case TileType.Lava:
				sourceX = 11 * TileSize;
				break;
			case TileType.Oil:
				sourceX = 12 * TileSize;
				break;
			}
			sb.Draw (debugTileGraphics, new Rectangle (x * TileSize, y * TileSize, TileSize, TileSize),
				new Rectangle (sourceX, 0, TileSize, TileSize), Color.White * alpha);
		}

		/// <summary>
		/// Renders a frame in passes. Dark rooms first get a light map, drawn additively on black;
		/// secret sources are drawn into their own target. The world then goes into the scene
		/// target with the camera matrix, and is copied into the scaling target through the
		/// lighting effect. Last, an untransformed pass draws health, fade overlays, strobes, menus
		/// and UI.
		/// </summary>
		public virtual void Draw (SpriteBatch spriteBatch, GameTime gameTime, Matrix cameraMatrix)
		{
			// Fade timers advance here, before drawing, so the overlay alpha reflects this frame.
			UpdateFadeTime ();
			GlobalShare.CurrentMatrix = cameraMatrix;

			float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
			GlobalShare.LightingInitiated = false;

			if (CurrentRoom != null) {
				if (GlobalShare.LightingEffect != null) {
					GlobalShare.LightingInitiated = CurrentRoom.Template.IsDarkRoom || CurrentRoom.IsDark;
				}

				if (GlobalShare.LightingInitiated) {
					GlobalShare.GraphicsDevice.SetRenderTarget (GlobalShare.LightRenderTarget);
					GlobalShare.GraphicsDevice.Clear (Color.Black);
					spriteBatch.Begin (SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp,
						null, null, null, cameraMatrix);
					player.DrawLightSource (spriteBatch, false);
					CurrentRoom.DrawLightSources (spriteBatch);
					SpawnManager.DrawLightSources (spriteBatch);
					AnimatedEffectManager.DrawLightsources (spriteBatch);
					spriteBatch.End ();
				}

				if (CurrentRoom.IsSecretSource) {
					GlobalShare.GraphicsDevice.SetRenderTarget (GlobalShare.SecretRenderTarget);
					GlobalShare.GraphicsDevice.Clear (Color.Transparent);
					spriteBatch.Begin (SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp,
						null, null, null, cameraMatrix);
					CurrentRoom.DrawSecretSources (spriteBatch);
					spriteBatch.End ();
				}
			}

			GlobalShare.GraphicsDevice.SetRenderTarget (GlobalShare.SceneRenderTarget);
			GlobalShare.GraphicsDevice.Clear (GlobalShare.ClearColor);
			spriteBatch.Begin (SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, cameraMatrix);
			if (!GlobalShare.IgnoreStyling) {
				CurrentRoom.DrawBackgroundLayers (spriteBatch);
			} else {
				CurrentRoom.DrawBackgroundLayersDebug (spriteBatch);
			}

			for (var i = 0; i < _longRunningEvents.Count; i++) {
				_longRunningEvents [i].DrawBackground (spriteBatch);
			}
			CurrentRoom.DrawProps (spriteBatch);
			ParticleManager.DrawShards (spriteBatch);
			TrailManager.Draw (spriteBatch);
			SpawnManager.Draw (spriteBatch);
			AnimatedEffectManager.Draw (spriteBatch, true);
			player.Draw (spriteBatch);
			ParticleManager.DrawParticles (spriteBatch);
			Pickups.Draw (spriteBatch);
			if (!GlobalShare.IgnoreStyling) {
				CurrentRoom.DrawForeground (spriteBatch);
			}
			for (var i = 0; i < _longRunningEvents.Count; i++) {
				_longRunningEvents [i].DrawForeground (spriteBatch);
			}
			SpawnManager.DrawForeground (spriteBatch);
			ParticleManager.DrawForegroundParticles (spriteBatch);
			ExplosionManager.Draw (spriteBatch);
			AnimatedEffectManager.Draw (spriteBatch, false);
			ProjectileManager.Draw (spriteBatch);

			// While the camera rumbles, black bands fill the world bounds (grown by 200 pixels)
			// outside the viewport, hiding edges exposed by the shake.
			if (GlobalShare.Camera.CameraMode == CameraEffectMode.Rumble) {
				var viewPort = GlobalShare.Camera.ViewPort;
				var boundB = GlobalShare.Camera.WorldBounds;
				boundB.Inflate (200, 200);
				var top = new Rectangle (boundB.Left, boundB.Top, boundB.Width, viewPort.Top - boundB.Top);
				var bottom = new Rectangle (boundB.Left, viewPort.Bottom, boundB.Width, boundB.Bottom - viewPort.Bottom);
				var left = new Rectangle (boundB.Left, viewPort.Top, GlobalShare.Camera.ViewPort.Left - boundB.Left + 1, GlobalShare.Camera.ViewPort.Height);
				var right = new Rectangle (viewPort.Right, viewPort.Top, boundB.Right - viewPort.Right, GlobalShare.Camera.ViewPort.Height);
				spriteBatch.DrawRectangleFill (top, Color.Black);
				spriteBatch.DrawRectangleFill (bottom, Color.Black);
				spriteBatch.DrawRectangleFill (right, Color.Black);
				spriteBatch.DrawRectangleFill (left, Color.Black);
			}
			MessageDisplay.Draw (spriteBatch);
			if (IsEnding && _endingLogic != null) {
				_endingLogic.Draw (spriteBatch);
			}

			if (GlobalShare.Debug) {
				spriteBatch.Draw (GlobalShare.WhitePixel, new Vector2 (player.PositionF.X + (player.Facing == Direction.Left ? -16 : 16),
					player.PositionF.Y + 16), Color.Fuchsia);
			}
			spriteBatch.End ();

			GlobalShare.GraphicsDevice.SetRenderTarget (GlobalShare.ScalingRenderTarget);
			GlobalShare.GraphicsDevice.Clear (GlobalShare.ClearColor);

			// Immediate sort mode makes the lighting pass applied below affect this draw; the
			// light map is bound to texture slot 1.
			spriteBatch.Begin (SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);

			if (GlobalShare.LightingInitiated) {
				GlobalShare.GraphicsDevice.Textures [1] = GlobalShare.LightRenderTarget;
				GlobalShare.LightingEffect.CurrentTechnique.Passes [0].Apply ();
			}

			spriteBatch.Draw (GlobalShare.SceneRenderTarget, Vector2.Zero, Color.White);
			spriteBatch.End ();

			spriteBatch.Begin (SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null);

			player.DrawHealth (spriteBatch);

			// ChangeSubArea transitions draw no overlay. In a Normal fade, Faded draws f at 1,
			// full black; otherwise alpha ramps with fadeTime and is scaled by alphaMulti.
			if (FadeState != FadeState.None && CurrentTransition != TransitionAction.ChangeSubArea) {
				if (_fadeType == FadeType.Normal) {
					var f = 1f;
					if (FadeState == FadeState.FadingIn) {
						f = (1 - fadeTime / FadeInTime) * alphaMulti;
					} else if (FadeState == FadeState.FadingOut) {
						f = (fadeTime / fadeOutTime) * alphaMulti;
					}
					spriteBatch.Draw (GlobalShare.WhitePixel, new Rectangle (0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y),
						ColorPalette.UIBlack * f);
				} else if (FadeState == FadeState.Faded) {
					spriteBatch.Draw (GlobalShare.WhitePixel, new Rectangle (0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y),
						Color.Black);
				} else {
					// The circle's size runs from 0 to 1000 as the fade-in proceeds, and from 1000
					// down to 0 as the fade-out proceeds, centred on the player's screen position;
					// the batch is restarted in Immediate mode so SecretEffect applies to the
					// black quad.
					var circleSize = 1f;
					if (FadeState == FadeState.FadingIn) {
						circleSize = fadeTime / FadeInTime * 1000f;
					} else if (FadeState == FadeState.FadingOut) {
						circleSize = (1 - fadeTime / fadeOutTime) * 1000f;
					}
					var playerPosStatic = GlobalShare.Camera.WorldToScreen (GlobalShare.LocalPlayer.PositionF);
					GlobalShare.SecretEffect.Parameters ["CircleSize"].SetValue (circleSize);
					GlobalShare.SecretEffect.Parameters ["CenterPoint"].SetValue (Vector2.Round (new Vector2 (playerPosStatic.X, playerPosStatic.Y)));
					GlobalShare.SecretEffect.Parameters ["FuzzyAmount"].SetValue (0.008f);
					spriteBatch.End ();
					spriteBatch.Begin (SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null);
					GlobalShare.SecretEffect.Techniques [0].Passes [0].Apply ();
					spriteBatch.Draw (GlobalShare.BlackPixel, new Rectangle (0, 0, GlobalShare.NativeResolution.X + 10, GlobalShare.NativeResolution.Y + 10), Color.White);
					spriteBatch.End ();
					spriteBatch.Begin (SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null);
				}
			}

			StrobeManager.Draw (spriteBatch);

			GlobalShare.Menus.Draw (spriteBatch);

			MessageDisplay.DrawUI (spriteBatch);

			if (GlobalShare.Debug && SlowTime > 0) {
				spriteBatch.DrawString (GlobalShare.Font_Small, "Speed: " + SlowTime, new Vector2 (GlobalShare.NativeResolution.X / 2 - 5, 192),
					Color.White * 0.6f);
			}

			if (GlobalShare.ShowTimer && GlobalShare.Game.State == ChasmGame.GameState.Playing && !GlobalShare.Menus.PausingWorld) {
				// The timer text is centred by subtracting half its measured width from the screen
				// centre.
				StringBuilder builder = Utility.ConvertSecondstoDisplay (GlobalShare.PlayTime);
				var x = (int)GlobalShare.Font_Small.MeasureString (builder).X;
				spriteBatch.DrawString (GlobalShare.Font_Small, builder, new Vector2 (GlobalShare.NativeResolution.X / 2 - (x) / 2, 192),
					Color.White * 0.6f);
			}

			CurrentRoom.DrawUI (spriteBatch);

			if (IsEnding && _endingLogic != null) {
				_endingLogic.DrawUI (spriteBatch);
			}

			spriteBatch.End ();
		}

		/// <summary>
		/// Tiles only: slopes are not ignored, non-normal tile types are ignored, one-way tiles and
		/// bodies count, and the slope reference is the start x.
		/// </summary>
		public bool Raycast (Point start, Point end)
		{
			Point point = new Point ();
			Point last = new Point ();
			return RaycastResults (start, end, ref point, ref last, start.X, false, true, false, false).Hit;
		}

		public bool Raycast (Point start, Point end, ref Point hitPoint, int slopeRefX, bool ignoreSlopes, bool ignoreNonNormal,
							bool ignoreOneWay, bool ignoreBodies, TileType includeTypes = TileType.Normal)
		{
			Point lastPoint = new Point ();
			return RaycastResults (start, end, ref hitPoint, ref lastPoint, slopeRefX, ignoreSlopes, ignoreNonNormal, ignoreOneWay, ignoreBodies, null, includeTypes).Hit;
		}

		internal RaycastResult RaycastResults (Point start, Point end, ref Point hitPoint, ref Point lastNonHitPoint,
							int slopeRefX, bool ignoreSlopes, bool ignoreNonNormal, bool ignoreOneWay, bool ignoreBodies,
							GenericProp ignore = null, TileType includeTypes = TileType.Normal)
		{
			return RaycastResults (CurrentRoom, start, end, ref hitPoint, ref lastNonHitPoint, slopeRefX, ignoreSlopes, ignoreNonNormal, ignoreOneWay, ignoreBodies, ignore, includeTypes);
		}

		/// <summary>
		/// Walks the pixel line from start to end with Bresenham steps, testing each pixel against
		/// its tile's per-pixel mask and then against live collidable props. The first pixel that
		/// blocks sets hitPoint, and lastNonHitPoint holds the last clear pixel. Leaving the map,
		/// or a null room, returns no hit.
		/// </summary>
		internal RaycastResult RaycastResults (RoomInstance roomInstance, Point start, Point end, ref Point hitPoint, ref Point lastNonHitPoint,
							int slopeRefX, bool ignoreSlopes, bool ignoreNonNormal, bool ignoreOneWay, bool ignoreBodies,
							GenericProp ignore = null, TileType includeTypes = TileType.Normal)
		{
			var result = new RaycastResult ();

			if (roomInstance == null) {
				return result;
			}
			var deltaX = Math.Abs (end.X - start.X);
			var deltaY = Math.Abs (end.Y - start.Y);
			int stepX;
			if (start.X < end.X) {
				stepX = 1;
			} else {
				stepX = -1;
			}
			int stepY;
			if (start.Y < end.Y) {
				stepY = 1;
			} else {
				stepY = -1;
			}
			int error = deltaX - deltaY;
			while (start.X >= 0 && start.Y >= 0 && start.X < roomInstance.Template.CollisionMapWidth * TileSize && start.Y < roomInstance.Template.CollisionMapHeight * TileSize) {
				var point = new Point (start.X / TileSize, start.Y / TileSize);
				var point2 = new Point (start.X - point.X * TileSize, start.Y - point.Y * TileSize);
				var tileShape = roomInstance.Template.CollisionTileMap [point.X, point.Y].CollisionShape;
				var tileType = roomInstance.Template.CollisionTileMap [point.X, point.Y].CollisionType;

				if (GlobalShare.TileCollisionMasks [(byte)tileShape] [point2.X, point2.Y]) {
					// A masked pixel is skipped when it belongs to a filtered class: slopes when
					// ignoreSlopes, non-normal types other than ElectricRail or a flag in
					// includeTypes when ignoreNonNormal, and one-way shapes when ignoreOneWay.
					var flag = ignoreSlopes && (tileShape == TileShape.Ground22BottomLeft || tileShape == TileShape.Ground22BottomRight ||
								tileShape == TileShape.Ground22TopLeft || tileShape == TileShape.Ground22TopRight || tileShape == TileShape.Ground45Left ||
								tileShape == TileShape.Ground45Right);
					if (!flag) {
						flag = ignoreNonNormal && tileType != TileType.Normal && tileType != TileType.ElectricRail && !includeTypes.HasFlag (tileType);
					}

					if (!flag) {
						flag = ignoreOneWay && (tileShape == TileShape.Oneway || tileShape == TileShape.Oneway45Left ||
									tileShape == TileShape.Oneway45Right || tileShape == TileShape.Oneway22BottomLeft || tileShape == TileShape.Oneway22BottomRight
									|| tileShape == TileShape.Oneway22TopLeft || tileShape == TileShape.Oneway22TopRight || tileShape == TileShape.OnewayLeftCorner
									|| tileShape == TileShape.OnewayRightCorner);
					}

					if (!flag) {
						// With ignoreSlopes, tiles marked IgnoreFromLeft or IgnoreFromRight are
						// skipped depending on slopeRefX against the tile centre (tile x * 16 +
						// 8).
						var tileCenterX = point.X * TileSize + 8;
						if (ignoreSlopes && slopeRefX <= tileCenterX) {
							if (roomInstance.Template.CollisionTileMap [point.X, point.Y].IgnoreFromLeft) {
								flag = true;
							}
						}
						if (ignoreSlopes && slopeRefX >= tileCenterX) {
							if (roomInstance.Template.CollisionTileMap [point.X, point.Y].IgnoreFromRight) {
								flag = true;
							}
						}
					}

					if (!flag) {
						hitPoint.X = start.X;
						hitPoint.Y = start.Y;
						result.Hit = true;
						result.Shape = tileShape;
						result.Type = tileType;
						return result;
					}
				}

				if (!ignoreBodies) {
					for (var i = 0; i < roomInstance.Collidables.Count; i++) {
						var rectangleCollidable = roomInstance.Collidables [i];
						if (rectangleCollidable.IsCollidable && !rectangleCollidable.IgnoreBody && rectangleCollidable.IsAlive && rectangleCollidable != ignore
							&& (!ignoreOneWay || !rectangleCollidable.IsOneWay) && rectangleCollidable.BoundingBox.Contains(start.X, start.Y)
							) {
							hitPoint.X = start.X;
							hitPoint.Y = start.Y;
							result.Hit = true;
							result.IsProp = true;
							result.Prop = rectangleCollidable;
							return result;
						}
					}
				}
				lastNonHitPoint.X = start.X;
				lastNonHitPoint.Y = start.Y;
				if (start.X == end.X && start.Y == end.Y) {
					break;
				}
				// Error term example: from (0,0) to (4,2), error starts at 2; the first step moves
				// x only (error 0), the next moves both (error 2), giving pixels (0,0), (1,0),
				// (2,1).
				var doubleError = 2 * error;
				if (doubleError > -deltaY) {
					error -= deltaY;
					start.X += stepX;
				}
				if (doubleError < deltaX) {
					error += deltaX;
					start.Y += stepY;
				}
			}
			return result;
		}

		/// <summary>
		/// Positions outside the map read as an empty shape, not as an error.
		/// </summary>
		public TileShape GetTileShape (Vector2 position)
		{
			if (position.X < 0f || position.Y < 0f ||
							position.X >= CurrentRoom.Template.CollisionMapWidth * TileSize || position.Y >= CurrentRoom.Template.CollisionMapHeight * TileSize) {
				return TileShape.None;
			}

			var tile = new Point ((int)position.X / TileSize, (int)position.Y / TileSize);
			return GetTileShape (tile);
		}

		public TileShape GetTileShape (Point tile)
		{
			if (tile.X < 0 || tile.Y < 0 ||
							tile.X >= CurrentRoom.Template.CollisionMapWidth || tile.Y >= CurrentRoom.Template.CollisionMapHeight) {
				return TileShape.None;
			}

			return CurrentRoom.Template.CollisionTileMap [tile.X, tile.Y].CollisionShape;
		}

		/// <summary>
		/// Positions outside the map read as Normal.
		/// </summary>
		public TileType GetTileType (Vector2 position)
		{
			if (position.X < 0f || position.Y < 0f ||
							position.X >= CurrentRoom.Template.CollisionMapWidth * TileSize || position.Y >= CurrentRoom.Template.CollisionMapHeight * TileSize) {
				return TileType.Normal;
			}

			var tile = new Point ((int)position.X / TileSize, (int)position.Y / TileSize);
			return GetTileType (tile);
		}

		public TileType GetTileType (Point tile)
		{
			if (tile.X < 0 || tile.Y < 0 ||
							tile.X >= CurrentRoom.Template.CollisionMapWidth || tile.Y >= CurrentRoom.Template.CollisionMapHeight) {
				return TileType.Normal;
			}

			return CurrentRoom.Template.CollisionTileMap [tile.X, tile.Y].CollisionType;
		}

		/// <summary>
		/// The tile range includes the tiles under Right and Bottom, e.g. a rectangle at x 0, 16
		/// wide, checks columns 0 and 1.
		/// </summary>
		public bool RectOverlapsType (Rectangle hitbox, TileType type)
		{
			var hstart = new Point (hitbox.X / TileSize, hitbox.Y / TileSize);
			var hend = new Point (hitbox.Right / TileSize, hitbox.Bottom / TileSize);
			for (var x = hstart.X; x <= hend.X; x++) {
				for (var y = hstart.Y; y <= hend.Y; y++) {
					if (x < 0 || y < 0 || x >= CurrentRoom.Template.CollisionMapWidth || y >= CurrentRoom.Template.CollisionMapHeight) {
						continue;
					}
					if (CurrentRoom.Template.CollisionTileMap [x, y].CollisionType == type) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Converts to tile coordinates, searches, and returns the top-left pixel of the stopping
		/// tile, moved down by the reported surface offset.
		/// </summary>
		public Vector2? FindCollision (RoomInstance instance, Vector2 start, Direction direction,
			int max = 0, bool ignoreOneWay = true, bool ignoreSlopes = true,
			bool requiresSpace = false)
		{
			var x = (int)(start.X / TileSize);
			var y = (int)(start.Y / TileSize);

			var offset = 0;
			var result = FindCollision (instance, new Point (x, y), direction, max, ignoreOneWay, ignoreSlopes, requiresSpace, out offset);
			if (result != null) {
				return new Vector2 (result.Value.X * TileSize, result.Value.Y * TileSize + offset);
			}

			return null;
		}

		/// <summary>
		/// Steps from start one tile at a time until a stopping tile. Slopes stop the walk when not
		/// ignored: 45° and lower 22° shapes report offset 8, upper 22° shapes 12. Solid tiles stop
		/// it, as do plain one-way tiles when not ignored, and half-solid ground with offset 8. A
		/// non-zero max limits the number of steps and turns running off the map into null. With
		/// max 0, the first point outside the map is returned.
		/// </summary>
		public Point? FindCollision (RoomInstance instance, Point start, Direction direction, int max, bool ignoreOneWay, bool ignoreSlopes, bool requiresSpace, out int offsetY)
		{
			var x = start.X;
			var y = start.Y;
			var spaces = 0;
			offsetY = 0;
			while (x >= 0 && y >= 0 && x < instance.Template.CollisionMapWidth && y < instance.Template.CollisionMapHeight) {
				var tile = instance.Template.CollisionTileMap [x, y];
				var shape = tile.CollisionShape;
				if (!ignoreSlopes && shape.IsSlope ()) {
					switch (shape) {
					case TileShape.Ground45Left:
					case TileShape.Ground45Right:
						offsetY = 8;
						break;
					case TileShape.Ground22BottomLeft:
					case TileShape.Ground22BottomRight:
						offsetY = 8;
						break;
					case TileShape.Ground22TopLeft:
					case TileShape.Ground22TopRight:
						offsetY = 12;
						break;
					default:
						break;
					}
					break;
				}
				if (tile.CollisionShape == TileShape.Solid || (!ignoreOneWay && tile.CollisionShape == TileShape.Oneway)) {
					break;
				}

				if (tile.CollisionShape == TileShape.GroundHalfSolid) {
					offsetY = 8;
					break;
				}

				switch (direction) {
				case Direction.Right:
					x++;
					break;
				case Direction.Left:
					x--;
					break;
				case Direction.Up:
					y--;
					break;
				case Direction.Down:
					y++;
					break;
				default:
					throw new ArgumentOutOfRangeException ("direction");
				}

				if (max != 0) {
					spaces++;
					if (spaces > max) {
						return null;
					}
				}
			}

			if ((x < 0 || y < 0 || x >= instance.Template.CollisionMapWidth || y >= instance.Template.CollisionMapHeight) && max != 0) {
				return null;
			}

			// requiresSpace returns null unless the neighbour checked for the direction (x+1, x-1,
			// y+1 or y-1) is empty or outside the map.
			if (requiresSpace) {
				switch (direction) {
				case Direction.Right:
					if (x + 1 < instance.Template.CollisionMapWidth) {
						var tileSide = instance.Template.CollisionTileMap [x + 1, y];
						if (tileSide.CollisionShape != TileShape.None) {
							return null;
						}
					}
					break;
				case Direction.Left:
					if (x > 0) {
						var tileSide = instance.Template.CollisionTileMap [x - 1, y];
						if (tileSide.CollisionShape != TileShape.None) {
							return null;
						}
					}
					break;
				case Direction.Up:
					if (y + 1 < instance.Template.CollisionMapHeight) {
						var tileSide = instance.Template.CollisionTileMap [x, y + 1];
						if (tileSide.CollisionShape != TileShape.None) {
							return null;
						}
					}
					break;
				case Direction.Down:
					if (y > 0) {
						var tileSide = instance.Template.CollisionTileMap [x, y - 1];
						if (tileSide.CollisionShape != TileShape.None) {
							return null;
						}
					}
					break;
				default:
					throw new ArgumentOutOfRangeException ("direction");
				}
			}
			return new Point (x, y);
		}

		/// <summary>
		/// Scans with max 0, which never yields null, so the result keeps pos.X and takes the y of
		/// the top of the tile FindSpawn returns.
		/// </summary>
		public Vector2 FindFloor (Vector2 pos)
		{
			return FindFloor (CurrentRoom, pos);
		}

		public Vector2 FindFloor (RoomInstance instance, Vector2 pos, bool ignoreProps = false)
		{
			var offset = FindSpawn (instance, pos, Direction.Down, 0, ignoreProps);
			if (offset != null) {
				return new Vector2 (pos.X, offset.Value.Y);
			}

			return pos;
		}

		public Vector2? FindSpawn (RoomInstance instance, Vector2 start, Direction direction, int max = 0, bool ignoreProps = false)
		{
			var x = (int)(start.X / TileSize);
			var y = (int)(start.Y / TileSize);

			var result = FindSpawn (instance, new Point (x, y), direction, max, ignoreProps);
			if (result != null) {
				return new Vector2 (result.Value.X * TileSize, result.Value.Y * TileSize);
			}

			return null;
		}

		/// <summary>
		/// Walks until it has entered at least one blocking tile (solid, half-solid or any one-way)
		/// and then reaches a non-blocking one, which it returns. For example, walking down through
		/// air, then a floor, then air returns the first air tile below the floor. Blocking tiles
		/// inside a SecretWall of the constant template neither start nor end that run. Running off
		/// the map returns the first outside point unless max is exceeded.
		/// </summary>
		public Point? FindSpawn (RoomInstance instance, Point start, Direction direction, int max = 0, bool ignoreProps = false)
		{
			var x = start.X;
			var y = start.Y;
			var spaces = 0;
			var outOfBounds = false;
			while (x >= 0 && y >= 0 && x < instance.Template.CollisionMapWidth && y < instance.Template.CollisionMapHeight) {
				var shape = instance.Template.CollisionTileMap [x, y].CollisionShape;
				if (shape == TileShape.Solid ||
					shape == TileShape.CeilingHalfSolid ||
					shape == TileShape.GroundHalfSolid ||
					shape == TileShape.Oneway ||
					shape == TileShape.Oneway45Left ||
					shape == TileShape.Oneway45Right ||
					shape == TileShape.Oneway22BottomLeft ||
					shape == TileShape.Oneway22BottomRight ||
					shape == TileShape.Oneway22TopLeft ||
					shape == TileShape.Oneway22TopRight ||
					shape == TileShape.OnewayLeftCorner ||
					shape == TileShape.OnewayRightCorner) {
					var arePropsValid = false;
					if (!ignoreProps && instance.Template.ConstantTemplate != null) {
						foreach (var prop in instance.Template.ConstantTemplate.GenericProps) {
							if (prop is SecretWall) {
								var secretWall = prop as SecretWall;
								if (secretWall.Bounds.Contains (new Vector2 (x * TileSize, y * TileSize))) {
									arePropsValid = true;
									break;
								}
							}
						}
					}
					if (!arePropsValid) {
						outOfBounds = true;
					}
				} else if (outOfBounds) {
					break;
				}

				switch (direction) {
				case Direction.Right:
					x++;
					break;
				case Direction.Left:
					x--;
					break;
				case Direction.Up:
					y--;
					break;
				case Direction.Down:
					y++;
					break;
				default:
					throw new ArgumentOutOfRangeException ("direction");
				}

				if (max != 0) {
					spaces++;
					if (spaces > max) {
						return null;
					}
				}
			}

			return new Point (x, y);
		}

		/// <summary>
		/// Returns the first live collidable prop whose bounding box contains the point. A prop
		/// implementing IRideController is skipped when ignorePlatforms is set, and otherwise
		/// reported as RideController.
		/// </summary>
		public RaycastResult PointCheckCollidables (Vector2 position, bool ignoreOneWay, bool ignorePlatforms)
		{
			var result = new RaycastResult ();

			for (var i = 0; i < CurrentRoom.Collidables.Count; i++) {
				var prop = CurrentRoom.Collidables [i];
				if (!prop.IsCollidable || !prop.IsAlive || ignoreOneWay && prop.IsOneWay)
					continue;

				if (position.PointInRectangle (prop.BoundingBox)) {
					var platform = prop as IRideController;
					if (platform != null) {
						if (ignorePlatforms) {
							continue;
						}
						result.RideController = platform;
					}
					result.Hit = true;
					result.IsOneWay = prop.IsOneWay;
					result.IsProp = true;
					result.Prop = prop;
					return result;
				}
			}
			return result;
		}

		/// <summary>
		/// Props are checked first, at the truncated position, and then the pixel's tile mask. With
		/// ignoreSlopes, only Solid, both half-solids and plain Oneway can hit. A non-normal tile
		/// needs its flag in includeTypes, so with the default a pixel in a Water tile reports no
		/// hit.
		/// </summary>
		public RaycastResult PointCheck (Vector2 position, bool ignoreSlopes = false, bool ignoreOneWay = false, bool ignorePlatforms = false, TileType includeTypes = TileType.Normal)
		{
			var result = PointCheckCollidables (position.Truncate (), ignoreOneWay, ignorePlatforms);

			if (result.Hit) {
				return result;
			}

			var point = new Point ((int)position.X, (int)position.Y);

			if (point.X < 0 || point.Y < 0 ||
				point.X >= CurrentRoom.Template.CollisionMapWidth * TileSize || point.Y >= CurrentRoom.Template.CollisionMapHeight * TileSize) {
				return result;
			}
			var tile = new Point (point.X / TileSize, point.Y / TileSize);
			var collisionTile = CurrentRoom.Template.CollisionTileMap [tile.X, tile.Y];
			if (collisionTile.CollisionShape == TileShape.None) {
				return result;
			}
			var offset = new Point (point.X - tile.X * TileSize, point.Y - tile.Y * TileSize);
			var tileShape = CurrentRoom.Template.CollisionTileMap [tile.X, tile.Y].CollisionShape;
			var tileType = CurrentRoom.Template.CollisionTileMap [tile.X, tile.Y].CollisionType;
			var flag = GlobalShare.TileCollisionMasks [(byte)tileShape] [offset.X, offset.Y];
			if (flag) {
				if (ignoreSlopes && !(tileShape == TileShape.Solid || tileShape == TileShape.CeilingHalfSolid || tileShape == TileShape.GroundHalfSolid || tileShape == TileShape.Oneway)) {
					return result;
				}

				if (tileType != TileType.Normal && (includeTypes & tileType) == 0) {
					return result;
				}

				if (ignoreOneWay && (tileShape == TileShape.Oneway || tileShape == TileShape.Oneway45Left ||
					tileShape == TileShape.Oneway45Right || tileShape == TileShape.Oneway22BottomLeft || tileShape == TileShape.Oneway22BottomRight
					|| tileShape == TileShape.Oneway22TopLeft || tileShape == TileShape.Oneway22TopRight || tileShape == TileShape.OnewayLeftCorner
					|| tileShape == TileShape.OnewayRightCorner)) {
					return result;
				}
				result.Hit = true;
				result.Shape = tileShape;
				result.Type = tileType;
				result.IsOneWay = (tileShape == TileShape.Oneway || tileShape == TileShape.Oneway45Left ||
					tileShape == TileShape.Oneway45Right || tileShape == TileShape.Oneway22BottomLeft || tileShape == TileShape.Oneway22BottomRight
					|| tileShape == TileShape.Oneway22TopLeft || tileShape == TileShape.Oneway22TopRight || tileShape == TileShape.OnewayLeftCorner
					|| tileShape == TileShape.OnewayRightCorner);
			}
			return result;
		}

		public bool PointCheckSimple (Vector2 position, bool ignoreSlopes = false, bool ignoreOneWay = false, bool ignorePlatforms = false, TileType includeTypes = TileType.Normal)
		{
			return PointCheck (position, ignoreSlopes, ignoreOneWay, ignorePlatforms, includeTypes).Hit;
		}

		public RaycastResult PointCheckSimpleResult (Vector2 position, bool ignoreSlopes = false, bool ignoreOneWay = false, bool ignorePlatforms = false, TileType includeTypes = TileType.Normal)
		{
			return PointCheck (position, ignoreSlopes, ignoreOneWay, ignorePlatforms, includeTypes);
		}

		/// <summary>
		/// EndingStopTimer stays set, so play time remains stopped until Initialize clears it.
		/// </summary>
		public void StopEnding ()
		{
			IsEnding = false;
			_endingLogic = null;
		}
	}
}
