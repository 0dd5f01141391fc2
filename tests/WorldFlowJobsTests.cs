/*
 * Runs the game's world frame by frame, as the game loop does, to check saving and loading, room
 * changes through edges, doors, pads and portals, gates and platforms, the intro and journey
 * cutscenes, and the end-of-game rank. The constructor fills the statics the world reads: a
 * ChasmGame made without its constructor plus its action queue, device-backed content and fonts,
 * collision masks, a fixed 1/60 s frame, menus and music. Dispose resets the flags that tests
 * change. InWorld builds a world and Run steps it. Tests wait on SaveLock for a background save to
 * finish, then Run again so that its callback, queued for the game thread, gets to run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Chasm;
using Chasm.Gameplay;
using Chasm.Gameplay.OverWorld;
using Chasm.Menus;
using Chasm.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using welsalor.common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The world's flow as the game runs it: saving at a save point and loading the slot again,
    /// the world loop with its pauses and fades, room changes through edges and doors, the story's
    /// cutscenes and the rank screen at the end.
    /// </summary>
    [Collection("Chasm statics")]
    public class WorldFlowJobsTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own folder, so saves and user data never carry over between tests.
        /// </summary>
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "chasm-worldflow-" + Guid.NewGuid().ToString("N"));

        public WorldFlowJobsTests()
        {
            Directory.CreateDirectory(m_folder);
            File.Copy(Path.Combine(Utility.GetDirectory(), "config.ini"), Path.Combine(m_folder, "config.ini"));
            // The extra line is appended to the copy of the shipped config, so these tests run
            // with UseLoadingThread set to false.
            File.AppendAllLines(Path.Combine(m_folder, "config.ini"), new[] { "UseLoadingThread=false" });
            ChasmGame.Platform = new FolderPlatform(m_folder);
            ChasmGame.Platform.Initialize(null);
            // The save folder must exist before the first save.
            // ASaveLoadsOnlyFromVersions175To179AndAFailedSaveFreesTheLock deletes it to make a
            // save fail.
            Directory.CreateDirectory(ChasmGame.Platform.ChasmUserSaveDir);
            ConfigReader.LoadConfig();
            // The game object as far as the world uses it: its state and the queue of actions that
            // a save's callback hands to the game thread.
            GlobalShare.Game = (ChasmGame)RuntimeHelpers.GetUninitializedObject(typeof(ChasmGame));
            // The game object was made without its constructor, so the private queue is filled in
            // through reflection. Run reads the same field every frame and drains it.
            typeof(ChasmGame).GetField("m_actionQueue", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(GlobalShare.Game, new Queue<Action>());
            // SharedContent and TileTextures get separate DeviceContent instances; the font and
            // the collision-mask texture come from the first of these.
            var content = new DeviceContent();
            GlobalShare.SharedContent = content;
            GlobalShare.TileTextures = new DeviceContent();
            GlobalShare.AreaSoundContent = new SilentSoundContent();
            GlobalShare.WhitePixel = GraphicUtil.GeneratePixel(GlobalShare.GraphicsDevice, Color.White);
            GlobalShare.BlackPixel = GraphicUtil.GeneratePixel(GlobalShare.GraphicsDevice, Color.Black);
            // One font object serves all six font slots.
            GlobalShare.Font_Regular = GlobalShare.Font_Regular_Bold = GlobalShare.Font_Large = GlobalShare.Font_Large_Bold =
                GlobalShare.Font_Small = GlobalShare.Font_BubbleNames = content.Load<SpriteFont>("fonts/Font_Regular");
            // The game's private static mask builder is called through reflection with the shipped
            // collisionmasks texture and the world tile size. The result is cast to an array of 2D
            // bool arrays.
            GlobalShare.TileCollisionMasks = (bool[][,])typeof(ChasmGame).GetMethod("BuildCollisionMasks", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { content.Load<Texture2D>("textures/collisionmasks"), GlobalShare.WorldTileSize });
            GlobalShare.InputState = new InputState();
            ChasmGame.GameTime = new GameTime();
            // ElapsedTime is fixed at 1/60 s, the same step that Run advances GameTime by each
            // frame.
            typeof(ChasmGame).GetProperty("ElapsedTime").SetValue(null, 1 / 60f);
            Database.Load();
            Database.BuildTextureSlices();
            GlobalShare.UserInfo = new UserInfo();
            GlobalShare.MusicPlayer = new Ghettoblaster();
            GlobalShare.Menus = new MenuManager();
            GlobalShare.ShowHUD = true;
            GlobalShare.DemoMode = false;
            GlobalShare.PlayTime = 0;
            // The game starts in the Playing state. LoadGame in the load test must leave it in
            // that state again.
            GlobalShare.Game.State = ChasmGame.GameState.Playing;
        }

        public void Dispose()
        {
            // Setting SaveLock frees any wait still pending from a test that failed mid-save, so
            // the next test's WaitOne does not hang.
            GlobalShare.SaveLock.Set();
            MenuManager.Confirmation.Active = false;
            GlobalShare.ShowHUD = true;
            GlobalShare.DemoMode = false;
            GlobalShare.ShowTimer = false;
            GlobalShare.IgnoreInput = false;
            GlobalShare.Game = null;
            GlobalShare.World = null;
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// A new game's world built from the shipped overworld (the player in the town, room 24),
        /// or with no overworld one flat room.
        /// </summary>
        internal static Player InWorld(string overworld = "overworld")
        {
            // The RoomWorld is not kept here. InWorld reads the player from GlobalShare
            // afterwards, so the constructor must install both the world and the local player. The
            // seed is always 1234; a null overworld gives the single flat room.
            new RoomWorld(new WorldSaveState { Seed = 1234, OverworldFileName = overworld });
            return GlobalShare.LocalPlayer;
        }

        /// <summary>
        /// Frames of the game's loop: the actions queued for the game thread, the keyboard held as
        /// given, the menus, then the world and the fade timer that its Draw advances.
        /// </summary>
        internal static void Run(float seconds, params Keys[] keys)
        {
            // Each pass of the loop is one 1/60 s frame, so Run(1f) is about 60 frames and
            // Run(0.5f) about 30.
            var input = GlobalShare.InputState;
            for (float t = 0; t < seconds; t += 1 / 60f)
            {
                // The queue is locked while it drains, because a save running on another thread
                // adds its callback to this same queue. Actions run in the order they were queued.
                var queue = (Queue<Action>)typeof(ChasmGame).GetField("m_actionQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GlobalShare.Game);
                lock (queue)
                {
                    while (queue.Count > 0)
                        queue.Dequeue()();
                }
                // Game.Tick's own first step: finished sounds go back to their pool.
                FrameworkDispatcher.Update();
                input.InputType = InputType.Keyboard;
                // The previous frame's keys move to LastKeyboardState before the new ones are set.
                // A key held now but not last frame then counts as newly pressed, which is what
                // Press needs.
                input.LastKeyboardState = input.CurrentKeyboardState;
                input.CurrentKeyboardState = new KeyboardState(keys);
                // GameTime moves forward by one frame, so TotalGameTime grows by 1/60 s on each
                // pass.
                ChasmGame.GameTime = new GameTime(ChasmGame.GameTime.TotalGameTime + TimeSpan.FromSeconds(1 / 60f), TimeSpan.FromSeconds(1 / 60f));
                GlobalShare.Menus.Update(1 / 60f);
                var world = GlobalShare.World;
                // Once the world is gone, for example after the rank screen quits, the queue and
                // menus still run but there is no world to update.
                if (world == null)
                    continue;
                world.Update();
                // The private fade-timer step is called through reflection after Update, in the
                // place where the world's Draw would advance it.
                typeof(World).GetMethod("UpdateFadeTime", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(world, null);
            }
        }

        /// <summary>
        /// The key is down for one frame and up for the next, so a second Press of the same key is
        /// again seen as a new press.
        /// </summary>
        internal static void Press(Keys key)
        {
            Run(1 / 60f, key);
            Run(1 / 60f);
        }

        /// <summary>
        /// Walks the player onto the room's save point from its right and presses up; with yes the
        /// "overwrite save?" question is answered and the save waited for.
        /// </summary>
        static void UseSavePoint(bool yes)
        {
            // Run(1f) lets the player settle in the room first. The player is then placed 8 px
            // right of the save point's centre and faces left, so pressing up uses it. The 1.5 s
            // run covers the save point's sequence up to the question.
            var player = GlobalShare.LocalPlayer;
            var savepoint = GlobalShare.World.CurrentRoom.GetFirstProp<Savepoint>();
            Run(1f);
            player.PositionF = new Vector2(savepoint.Bounds.Center.X + 8, player.PositionF.Y);
            player.Facing = Direction.Left;
            Run(0.5f);
            Press(Keys.Up);
            Run(1.5f);
            if (yes)
            {
                Assert.True(MenuManager.Confirmation.Active);
                Press(Keys.Enter);
                // WaitOne returns true only if the background save signals SaveLock within 5000
                // ms. The 0.5 s run after it lets the queued save callback run.
                Assert.True(GlobalShare.SaveLock.WaitOne(5000));
                Run(0.5f);
            }
        }

        [Fact]
        public void ASavePointHealsCuresAndSavesTheSlotAndTheUserData()
        {
            // Slot 2 is written as slot2.sav, which the test reads back at the end.
            var player = InWorld();
            GlobalShare.WorldSaveState.SaveSlot = 2;
            player.HPCurrent = 1;
            player.StatusEffects.Add(StatusEffectType.Poison);
            Run(1f);
            var savepoint = GlobalShare.World.CurrentRoom.GetFirstProp<Savepoint>();
            player.PositionF = new Vector2(savepoint.Bounds.Center.X + 8, player.PositionF.Y);
            Run(0.5f);

            Press(Keys.Up);
            // The Saving movement state begins on the very frame of the up press.
            Assert.Equal(MovementState.Saving, player.Movement);
            Run(0.5f);
            Assert.Equal(player.HPMax, player.HPCurrent);
            Assert.False(player.StatusEffects.Contains(StatusEffectType.Poison));
            // Input stays locked while the question is up.
            Run(1f);
            Assert.True(MenuManager.Confirmation.Active);
            Assert.True(GlobalShare.IgnoreInput);
            // The position is taken before the answer, so the final check can show that the player
            // moves left again once the save is done.
            var x = player.PositionF.X;
            Press(Keys.Enter);
            Assert.True(GlobalShare.SaveLock.WaitOne(5000));
            Run(0.5f);

            var saved = WorldSaveState.Load("slot2.sav");
            Assert.False(saved.IsNewGame);
            Assert.Equal(GlobalShare.World.CurrentRoom.Id, saved.CurrentRoom.Id);
            Assert.NotNull(saved.OverWorldSaveState);
            Assert.True(File.Exists(ChasmGame.Platform.ChasmUserInfoPath));
            // TimesSaved is 1 because the user data started fresh in this test's folder.
            Assert.Equal(1, GlobalShare.UserInfo.GetStat("TimesSaved"));
            // The player moves again afterwards.
            Run(0.5f, Keys.Left);
            Assert.True(player.PositionF.X < x);
        }

        [Fact]
        public void ALoadedSlotPutsThePlayerBackAtTheSavePointFacingItWithAFadeIn()
        {
            // The hunting sword is added before the save, so finding it after loading shows that
            // the inventory went through the slot file.
            var player = InWorld();
            GlobalShare.WorldSaveState.SaveSlot = 1;
            player.AddItem("sword_hunting", 1);
            var room = GlobalShare.World.CurrentRoom.Id;
            UseSavePoint(true);
            var position = player.SavePosition;

            // The slot screen's confirm: the loading screen, then the world rebuilt from the save.
            GlobalShare.Game.LoadGame("slot1.sav", false);
            var world = GlobalShare.World;
            // LoadGame replaces the world at once with one that is not a RoomWorld. The loop then
            // waits up to 120 frames (two seconds) for that world to enter its room.
            Assert.False(world is RoomWorld);
            for (int i = 0; i < 120 && world.CurrentRoom == null; i++)
                Run(1 / 60f);
            Assert.Equal(FadeState.FadingIn, world.FadeState);
            Run(2f);

            // Loading builds a new player, so the player is read from GlobalShare again.
            player = GlobalShare.LocalPlayer;
            Assert.Equal(FadeState.None, world.FadeState);
            Assert.Equal(room, world.CurrentRoom.Id);
            Assert.Equal(position.X, player.PositionF.X);
            Assert.Equal(Direction.Left, player.Facing);
            Assert.True(player.IsItemOwned("sword_hunting"));
            Assert.Equal(ChasmGame.GameState.Playing, GlobalShare.Game.State);
        }

        [Fact]
        public void AnOldSaveWhoseTempleHubLeadsToTheLeftTeleporterGetsTheFlip()
        {
            // A save of build "1.031" and one with no build version are both put through the same
            // setup. Only the save without a version is expected to gain the pu_flip flag when it
            // starts.
            foreach (var build in new[] { "1.031", "" })
            {
                InWorld(null);
                var world = (RoomWorld)GlobalShare.World;
                // Room 2 is made the temple hub, with its left door leading to room 3, the left
                // teleporter, and the hub is set as the starting room. Clearing IsNewGame makes
                // Initialize treat the setup as a loaded save.
                var hub = world.AddRoom(2, 1);
                hub.Template.Name = "temple_hub";
                world.AddRoom(3, 1).Template.Name = "temple_teleporter_left";
                hub.LeftDoors[3] = new LinkDefinition { DestinationRoomId = 3 };
                world.OverWorldManager.StartingRoom = hub;
                GlobalShare.WorldSaveState.IsNewGame = false;
                GlobalShare.WorldSaveState.GameBuildVersion = build;

                world.Initialize();

                // A world of this build has had it all along; a save without a build version
                // gets it on loading.
                Assert.Equal(build == "", GlobalShare.WorldSaveState.GetBoolValue("pu_flip"));
                Assert.Same(hub, world.CurrentRoom);
            }
        }

        [Fact]
        public void TheWorldLoopCountsPlayTimeAndRunsQueuedActionsOnlyWhileNothingPausesItAndShowsTheTimer()
        {
            // InWorld(null) gives the single flat room, and one second of running adds about one
            // second of PlayTime.
            var player = InWorld(null);
            var world = GlobalShare.World;
            Run(1f);
            Assert.InRange(GlobalShare.PlayTime, 0.98f, 1.02f);

            // The pause menu stops the clock, the queue and the player.
            Press(Keys.Escape);
            Assert.True(GlobalShare.Menus.PausingWorld);
            var ran = new List<int>();
            // Actions are queued while the pause menu is open. They must not run until it closes,
            // and must then run in the order they were queued.
            world.AddWorldActionToQue(() => ran.Add(1));
            world.AddWorldActionToQue(() => ran.Add(2));
            var time = GlobalShare.PlayTime;
            Run(1f);
            Assert.Equal(time, GlobalShare.PlayTime);
            Assert.Empty(ran);
            Press(Keys.Escape);
            Run(0.5f);
            Assert.Equal(new[] { 1, 2 }, ran);
            Assert.True(GlobalShare.PlayTime > time);

            // Slow time lets the player move but the room only every SlowTime seconds; the
            // console's freeze stops the room too; the ending's timer stop stops the clock.
            var counter = new CountingProp();
            world.CurrentRoom.GenericProps.Add(counter);
            // With SlowTime at 0.2 the room updates about once every 0.2 s, so one second gives
            // the counting prop about 5 updates (4 to 6 allowed). The player still moves more than
            // 20 px in that second.
            world.SlowTime = 0.2f;
            var x = player.PositionF.X;
            Run(1f, Keys.Right);
            Assert.True(player.PositionF.X > x + 20);
            Assert.InRange(counter.Updates, 4, 6);
            world.SlowTime = 0;
            // Counts are reset before the frozen run, so a zero shows that no room update happened
            // at all.
            world.Frozen = true;
            counter.Updates = 0;
            Run(0.5f);
            Assert.Equal(0, counter.Updates);
            world.Frozen = false;
            world.EndingStopTimer = true;
            time = GlobalShare.PlayTime;
            Run(0.5f);
            Assert.Equal(time, GlobalShare.PlayTime);

            // The speed-run timer is drawn under the screen's middle while ShowTimer is set.
            foreach (var target in new[] { "Scaling", "Scene", "Light", "Secret", "Layer" })
                typeof(GlobalShare).GetField(target + "RenderTarget").SetValue(null, new RenderTarget2D(GlobalShare.GraphicsDevice, 384, 216));
            var batch = new SpriteBatch(GlobalShare.GraphicsDevice);
            // The lambda draws one frame and reads the 16-row strip of the scaling target from y
            // 190 down to y 205. It counts the pixels that differ from the strip's first pixel.
            // With the timer shown, more of them must differ.
            Func<bool, int> timerPixels = show =>
            {
                GlobalShare.ShowTimer = show;
                world.Draw(batch, ChasmGame.GameTime, GlobalShare.Camera.CameraMatrix);
                var pixels = new Color[384 * 16];
                GlobalShare.ScalingRenderTarget.GetData(0, new Rectangle(0, 190, 384, 16), pixels, 0, pixels.Length);
                return pixels.Count(c => c != pixels[0]);
            };
            Assert.True(timerPixels(true) > timerPixels(false));
        }

        /// <summary>
        /// A prop that counts the room's updates.
        /// </summary>
        sealed class CountingProp : GenericProp
        {
            /// <summary>
            /// A public counter that the test resets to zero between checks.
            /// </summary>
            public int Updates;

            public override void Update(float elapsedTime)
            {
                Updates++;
            }
        }

        /// <summary>
        /// Two flat rooms: room 1 (one screen) has its right door on the first row into room 2
        /// (two screens, in the Mines' dungeon 7).
        /// </summary>
        static RoomInstance TwoRooms()
        {
            // Room 1 is the flat room that InWorld builds. AddRoom(2, 2) adds room 2, set in the
            // Mines area and dungeon 7.
            InWorld(null);
            var world = (RoomWorld)GlobalShare.World;
            var next = world.AddRoom(2, 2);
            next.Area = "Mines";
            next.DungeonId = 7;
            // Both links use door key 0. Room 1's right door spawns the player at (40, 100) in
            // room 2, and room 2's left door returns them to (340, 100) in room 1.
            world.CurrentRoom.RightDoors[0] = new LinkDefinition { DestinationRoomId = 2, SpawnPoint = new Vector2(40, 100) };
            next.LeftDoors[0] = new LinkDefinition { DestinationRoomId = 1, SpawnPoint = new Vector2(340, 100) };
            return next;
        }

        [Fact]
        public void WalkingThroughADoorRowLeadsIntoTheLinkedRoomAndMarksItExplored()
        {
            var next = TwoRooms();
            var player = GlobalShare.LocalPlayer;
            Run(1f);

            // The player walks right for up to 300 frames (five seconds) or until the room
            // changes. The extra second lets them land.
            for (int i = 0; i < 300 && GlobalShare.World.CurrentRoom != next; i++)
                Run(1 / 60f, Keys.Right);
            Run(1f);

            Assert.Same(next, GlobalShare.World.CurrentRoom);
            // The range 40 to 64 allows for the steps taken after arriving near the spawn x of 40.
            Assert.InRange(player.PositionF.X, 40, 64);
            Assert.True(player.IsOnGround);
            var save = GlobalShare.WorldSaveState;
            // Screen 0 of room 2 is marked explored on arrival, but screen 1 is not, because the
            // player never reaches it.
            Assert.Contains(new RoomCordinate(2, 0, 0), save.ScreensExplored);
            Assert.Contains("Mines", save.AreasExplored);
            Assert.Contains(7, save.DungeonsExplored["Mines"]);
            Assert.DoesNotContain(new RoomCordinate(2, 1, 0), save.ScreensExplored);
        }

        [Fact]
        public void AWallWithoutADoorStopsThePlayerAndTheLoopingRoomsWrapOntoThemselves()
        {
            var next = TwoRooms();
            var player = GlobalShare.LocalPlayer;
            Run(1f);
            Run(3f, Keys.Left);
            // After three seconds of walking left, the player rests at x 28 against the wall,
            // since room 1 has no left door, and room 1 is still the current room.
            Assert.Equal(28f, player.PositionF.X);
            Assert.Equal(1, GlobalShare.World.CurrentRoom.Id);

            // Template 15 loops: out on the right, in on the left of the same room.
            GlobalShare.World.CurrentRoom.Template.Id = 15;
            // GameIntro is set to 0 before the loop test runs.
            GlobalShare.WorldSaveState.SetVarible("GameIntro", 0);
            // Four seconds of walking right carry the player out of the right edge. They must come
            // back in room 1, landing between x 40 and 120.
            Run(4f, Keys.Right);
            Assert.Equal(1, GlobalShare.World.CurrentRoom.Id);
            Run(1f);
            Assert.InRange(player.PositionF.X, 40, 120);
        }

        /// <summary>
        /// A prop placed in the room as the room's build does it, the room entered again so that
        /// it is loaded.
        /// </summary>
        static T Place<T>(RoomInstance room, T prop, int id, float x, float y) where T : GenericPropParentRef
        {
            // Each prop gets its Id, position and alive flag, and is initialized against the room
            // before it joins the room's props. A prop with no collision box gets a 32 by 32 box
            // that spans 16 px either side of its x and 32 px above its y.
            prop.Id = id;
            prop.Position = new Vector2(x, y);
            if (prop.CollisionBox == Rectangle.Empty)
                prop.CollisionBox = new Rectangle(-16, -32, 32, 32);
            prop.IsAlive = true;
            prop.Initialize(room);
            room.GenericProps.Add(prop);
            return prop;
        }

        internal static void StandAt(float x)
        {
            // Only x is changed; y stays where it was, and the half-second run lets the room react
            // to the player's new spot.
            GlobalShare.LocalPlayer.PositionF = new Vector2(x, GlobalShare.LocalPlayer.PositionF.Y);
            Run(0.5f);
        }

        [Fact]
        public void ADoorAndATeleportPadTakeThePlayerToTheirLinkedProps()
        {
            var next = TwoRooms();
            var room = GlobalShare.World.CurrentRoom;
            var player = GlobalShare.LocalPlayer;
            // Door 5 in room 1 and door 6 in room 2 lead to each other, as do pad 7 in room 2 and
            // pad 8 in room 1. Each link's spawn x matches the x of its destination prop.
            Place(room, new GenericDoor(), 5, 200, 192);
            room.CustomDoors[5] = new LinkDefinition { DestinationRoomId = 2, DestinationDoorId = 6, SpawnPoint = new Vector2(500, 160) };
            Place(next, new GenericDoor(), 6, 500, 192);
            next.CustomDoors[6] = new LinkDefinition { DestinationRoomId = 1, DestinationDoorId = 5, SpawnPoint = new Vector2(200, 160) };
            Place(next, new TeleportPad(), 7, 600, 192);
            next.CustomDoors[7] = new LinkDefinition { DestinationRoomId = 1, DestinationDoorId = 8, SpawnPoint = new Vector2(100, 160) };
            var pad = Place(room, new TeleportPad(), 8, 100, 192);
            room.CustomDoors[8] = new LinkDefinition { DestinationRoomId = 2, DestinationDoorId = 7, SpawnPoint = new Vector2(600, 160) };
            // The room is entered again after the props are placed, so they load with it.
            GlobalShare.World.ChangeRoomImmediate(room, player.PositionF);
            StandAt(200);

            Press(Keys.Up);
            Assert.Equal(MovementState.DoorEntering, player.Movement);
            Run(0.6f);
            Assert.Same(next, GlobalShare.World.CurrentRoom);
            // After 0.6 s the player stands at the spawn x of door 5's link (500) and is leaving
            // door 6.
            Assert.Equal(500, player.PositionF.X);
            Assert.Equal(MovementState.DoorExiting, player.Movement);
            Run(2f);

            // The pad hides the player and takes the input away until the warp in has played.
            StandAt(600);
            Press(Keys.Up);
            Assert.False(player.IsVisible);
            Assert.True(GlobalShare.IgnoreInput);
            Run(2f);
            Assert.Same(room, GlobalShare.World.CurrentRoom);
            // A pad's arrival puts the player at the destination pad's centre rather than at the
            // link's spawn point. The comparison truncates the player's x to an int.
            Assert.Equal(pad.Bounds.Center.X, (int)player.PositionF.X);
            // After four more seconds the player is visible again and input is back.
            Run(4f);
            Assert.True(player.IsVisible);
            Assert.False(GlobalShare.IgnoreInput);
        }

        [Fact]
        public void ABlockedPortalOpensWithItsPlungerAndWarpsToTheNextFreedPortal()
        {
            var next = TwoRooms();
            var room = GlobalShare.World.CurrentRoom;
            var player = GlobalShare.LocalPlayer;
            // Portal 9 (index 0) starts blocked. Portal 10 (index 1) in room 2 starts free and is
            // the one the warp leads to.
            var portal = Place(room, new Portal { Index = 0, CollisionBox = new Rectangle(0, 0, 16, 32) }, 9, 150, 160);
            var target = Place(next, new Portal { Index = 1, IsUnblocked = true, CollisionBox = new Rectangle(0, 0, 16, 32) }, 10, 400, 160);
            GlobalShare.World.ChangeRoomImmediate(room, player.PositionF);
            Assert.False(portal.CanActivate);

            // The player is placed at x 212 (150 + 54 + 8). Pressing up there frees portal 9 and
            // sets portal_1_9 in the save state.
            StandAt(150 + 54 + 8);
            Press(Keys.Up);
            Assert.True(portal.CanActivate);
            Assert.True(GlobalShare.WorldSaveState.GetBoolValue("portal_1_9"));

            // At x 158 the player is on portal 9 itself, so pressing up starts the warp and hides
            // the player.
            StandAt(158);
            Press(Keys.Up);
            Assert.False(player.IsVisible);
            Run(3f);
            Assert.Same(next, GlobalShare.World.CurrentRoom);
            // After the warp the player stands at the target portal's exact x.
            Assert.Equal(target.Position.X, player.PositionF.X);
            Run(3f);
            Assert.True(player.IsVisible);
            Assert.False(GlobalShare.IgnoreInput);
        }

        [Fact]
        public void ALockedGateOpensWithItsKeyAndStaysOpen()
        {
            InWorld(null);
            var room = GlobalShare.World.CurrentRoom;
            var player = GlobalShare.LocalPlayer;
            // The gate keeps its state under the key gate_11, needs the item "token", and has its
            // door on the right. Without the token, pressing up does nothing.
            var gate = new LockedGate { Id = 11, Position = new Vector2(200, 128), IntialState = "gate_11", RequiredItem = "token", DoorSide = Direction.Right, IsAlive = true };
            gate.Initialize();
            room.GenericProps.Add(gate);
            GlobalShare.World.ChangeRoomImmediate(room, player.PositionF);

            StandAt(224);
            Press(Keys.Up);
            Run(2f);
            Assert.False(gate.IsOpen);

            player.AddItem("token", 1);
            // The player steps left before being placed at the gate again.
            Run(0.5f, Keys.Left);
            StandAt(224);
            Press(Keys.Up);
            Run(3f);
            Assert.True(gate.IsOpen);
            // Opening the gate uses up the token.
            Assert.False(player.IsItemOwned("token"));

            // Built again (the room entered later), the gate stands open.
            var again = new LockedGate { Id = 11, Position = new Vector2(200, 128), IntialState = "gate_11", RequiredItem = "token", DoorSide = Direction.Right, IsAlive = true };
            again.Initialize();
            again.Loaded();
            Assert.True(again.IsOpen);
        }
    

        [Fact]
        public void AStationaryPlatformLoadsWithItsRoomAndThePlayerJumpsOffIt()
        {
            // A platform left Stationary (the default) moves no riders and has no lists of them.
            var next = TwoRooms();
            var room = GlobalShare.World.CurrentRoom;
            var player = GlobalShare.LocalPlayer;
            // The platform's box spans 48 by 8 px with its top at y 156. It joins both the room's
            // props and its collidables, then the room is entered again so the platform loads.
            var platform = new Platform { Id = 12, Position = new Vector2(100, 160), CollisionBox = new Rectangle(-24, -4, 48, 8), IsCollidable = true, IsActive = true, IsAlive = true };
            platform.Initialize();
            room.GenericProps.Add(platform);
            room.Collidables.Add(platform);
            GlobalShare.World.ChangeRoomImmediate(room, new Vector2(100, 100));
            player.PositionF = new Vector2(100, 120);
            Run(1f);
            Assert.True(player.IsOnGround);
            // Dropped from y 120, the player lands and stays above the platform's top at y 156.
            Assert.True(player.PositionF.Y < 156);

            // Holding Z for 0.2 s must take the player off the ground. Walking right must then
            // still reach room 2.
            Run(0.2f, Keys.Z);
            Assert.False(player.IsOnGround);
            for (int i = 0; i < 300 && GlobalShare.World.CurrentRoom != next; i++)
                Run(1 / 60f, Keys.Right);
            Assert.Same(next, GlobalShare.World.CurrentRoom);
        }

        [Fact]
        public void AGateOpenedAtOnceWhileItsOpeningHoldsThePlayerEndsOpenAndFreesThePlayer()
        {
            InWorld(null);
            var room = GlobalShare.World.CurrentRoom;
            var player = GlobalShare.LocalPlayer;
            // With DistanceY of -48 the gate's open position is y 128 - 48 = 80. IgnorePlayerInput
            // makes the gate hold the player's input while it opens over its one-second Duration.
            var gate = new VerticalDoor { Id = 13, CollisionBox = new Rectangle(0, 0, 16, 64), Position = new Vector2(300, 128), DistanceY = -48, Duration = 1f, IgnorePlayerInput = true, IsCollidable = true, IsAlive = true };
            gate.Initialize();
            room.GenericProps.Add(gate);
            GlobalShare.World.ChangeRoomImmediate(room, player.PositionF);
            Run(1f);

            // Open starts the timed opening, which takes input away. SetOpen in the middle of it
            // must put the gate at its open position and give input back.
            gate.Open();
            Run(0.5f);
            Assert.True(GlobalShare.IgnoreInput);
            gate.SetOpen();
            Run(0.5f);
            Assert.True(gate.IsOpen);
            Assert.Equal(80, gate.Position.Y);
            Assert.False(GlobalShare.IgnoreInput);
            var x = player.PositionF.X;
            Run(0.5f, Keys.Right);
            Assert.True(player.PositionF.X > x + 20);
        }

        [Fact]
        public void ASavePointOnNightmareOnlyCuresAndWithoutTheHudOrInTheDemoOffersNoSave()
        {
            var player = InWorld();
            // On Nightmare the save point cures the poison, but health stays at 1. The save
            // question still appears.
            GlobalShare.WorldSaveState.Difficulty = Difficulty.Nightmare;
            player.HPCurrent = 1;
            player.StatusEffects.Add(StatusEffectType.Poison);
            UseSavePoint(false);
            Assert.Equal(1, player.HPCurrent);
            Assert.False(player.StatusEffects.Contains(StatusEffectType.Poison));
            Assert.True(MenuManager.Confirmation.Active);
            // Right moves the choice before Enter answers, and the question must then close
            // without a save.
            Press(Keys.Right);
            Press(Keys.Enter);
            Assert.False(MenuManager.Confirmation.Active);
            Run(3f);
            Assert.Equal(MovementState.Standing, player.Movement);

            // The first pass runs with both ShowHUD and DemoMode off, the second with both on. In
            // each pass no question may appear, and the player ends Standing with input free.
            foreach (var demo in new[] { false, true })
            {
                GlobalShare.ShowHUD = demo;
                GlobalShare.DemoMode = demo;
                UseSavePoint(false);
                Run(3f);
                Assert.False(MenuManager.Confirmation.Active);
                Assert.Equal(MovementState.Standing, player.Movement);
                Assert.False(GlobalShare.IgnoreInput);
            }
            // No .sav file may exist after any of these uses of the save point.
            Assert.Empty(Directory.GetFiles(ChasmGame.Platform.ChasmUserSaveDir, "*.sav"));
        }

        [Fact]
        public void ASaveLoadsOnlyFromVersions175To179AndAFailedSaveFreesTheLock()
        {
            InWorld(null);
            var state = GlobalShare.WorldSaveState;
            // SetData is called once before the loop, so each pass saves the same state.
            state.SetData();
            foreach (var version in new[] { "1.79", "1.80", "1.7", "" })
            {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                state.Save(writer);
                var bytes = stream.ToArray();
                // The version string comes first: its length, then "1.79".
                stream = new MemoryStream();
                writer = new BinaryWriter(stream);
                writer.Write(version);
                // A BinaryWriter string is written as its length followed by its UTF-8 bytes, so
                // "1.79" takes 1 + 4 = 5 bytes. Skipping them drops the saved version, and the
                // version under test is written in its place.
                writer.Write(bytes, 5, bytes.Length - 5);
                stream.Position = 0;
                // Load must return a state only for "1.79". For "1.80", "1.7" and the empty string
                // it must return null.
                Assert.Equal(version == "1.79", WorldSaveState.Load(new BinaryReader(stream)) != null);
            }

            // With its folder gone the slot cannot be written; the next save still runs.
            Directory.Delete(ChasmGame.Platform.ChasmUserSaveDir, true);
            bool? saved = null;
            state.Save(state.Filename, success => saved = success, false);
            Assert.True(GlobalShare.SaveLock.WaitOne(5000));
            Run(0.1f);
            Assert.False(saved);
            Directory.CreateDirectory(ChasmGame.Platform.ChasmUserSaveDir);
            // Once the folder exists again, the same state saves and loads back. The save's third
            // argument is true this time, and the test does not wait on the lock before the Run.
            state.Save(state.Filename, success => saved = success, true);
            Run(0.1f);
            Assert.True(saved);
            Assert.NotNull(WorldSaveState.Load(state.Filename));
        }

        [Fact]
        public void TheFirstLoadOfTheWatchtowerStartsTheIntroOnce()
        {
            WorldSaveState state = null;
            foreach (var first in new[] { true, false })
            {
                var player = InWorld(null);
                // The second pass takes the first pass's variables, so it sees whatever that first
                // start of the intro recorded.
                if (state != null)
                    GlobalShare.WorldSaveState.Variables = state.Variables;
                state = GlobalShare.WorldSaveState;
                var world = (RoomWorld)GlobalShare.World;
                // The flat room is renamed to the watchtower and made the starting room, and input
                // is cleared, before Initialize runs.
                world.CurrentRoom.Template.Name = "outpost_watchtower_top";
                world.OverWorldManager.StartingRoom = world.CurrentRoom;
                GlobalShare.IgnoreInput = false;

                world.Initialize();

                // Only the first pass leaves the player in IntroWait, facing left, with input
                // ignored.
                Assert.Equal(first, player.Movement == MovementState.IntroWait);
                Assert.Equal(first, GlobalShare.IgnoreInput);
                if (first)
                    Assert.Equal(Direction.Left, player.Facing);
            }
        }

        [Fact]
        public void LeavingTheOutpostPlaysTheJourneyThenTheTownAndSaves()
        {
            InWorld();
            GlobalShare.WorldSaveState.SaveSlot = 4;
            // The shipped courtyard: the gate stays shut until the gatekeeper's talk has him pull its lever.
            var courtyard = GlobalShare.World.OverWorldManager.RoomInstances[21];
            // The player enters room 21 at (150, 160) and lands before the steps below.
            GlobalShare.World.ChangeRoomImmediate(courtyard, new Vector2(150, 160));
            Run(1f);
            // Pressing up at x 320 while the gate is shut opens no menu. At x 184 the player talks
            // to the gatekeeper, and two Z presses move through his lines.
            StandAt(320);
            Press(Keys.Up);
            Assert.False(GlobalShare.Menus.IsActive);
            StandAt(184);
            Press(Keys.Up);
            Press(Keys.Z);
            Press(Keys.Z);
            Assert.False(GlobalShare.Menus.IsActive);
            // He pulls the lever, the gate rises for about 4 s, then he speaks again.
            Run(5f);
            Assert.True(GlobalShare.WorldSaveState.GetBoolValue("outpost_gateopened"));
            Assert.IsType<DialogueMenu>(GlobalShare.Menus.Menus.Last());
            // Two Z presses close his second talk, and the player returns to x 320 to go through
            // the gate.
            Press(Keys.Z);
            Press(Keys.Z);
            StandAt(320);

            Press(Keys.Up);
            Run(1f);
            Assert.IsType<TravelingCinematic>(GlobalShare.Menus.Menus.Last());
            // The 34 seconds cover the traveling cinematic and the arrival, after which no menu is
            // open.
            Run(34f);

            Assert.False(GlobalShare.Menus.IsActive);
            Assert.Equal(24, GlobalShare.World.CurrentRoom.Id);
            Assert.False(GlobalShare.WorldSaveState.IsNewGame);
            Assert.Equal(1, GlobalShare.UserInfo.GetStat("GamesPlayed"));
            // The arrival starts a save to slot 4. Once SaveLock is signalled, the file must hold
            // room 24 and the position (878, 168).
            Assert.True(GlobalShare.SaveLock.WaitOne(5000));
            var saved = WorldSaveState.Load("slot4.sav");
            Assert.Equal(24, saved.CurrentRoom.Id);
            Assert.Equal(new Vector2(878, 168), saved.PlayerSaveData.PositionF);
        }

        [Fact]
        public void AWinCountsForItsDifficultyAndForMortalAndUnlocksTheHarderGames()
        {
            // A fresh save state is used, with no world built, since GameWon only needs the
            // difficulty and the mortal flag.
            GlobalShare.WorldSaveState = new WorldSaveState();
            var info = GlobalShare.UserInfo;
            // Each value of Difficulty gets one win, and its own stat ends at 1.
            foreach (Difficulty difficulty in Enum.GetValues(typeof(Difficulty)))
            {
                GlobalShare.WorldSaveState.Difficulty = difficulty;
                info.GameWon();
                Assert.Equal(1, info.GetStat(difficulty + "GamesWon"));
            }
            Assert.True(info.CompletedNormalGame);
            Assert.True(info.CompletedHardGame);
            // None of these wins count as Mortal until IsMortal is set. After that, one more win
            // brings MortalGamesWon to 1.
            Assert.Equal(0, info.GetStat("MortalGamesWon"));
            GlobalShare.WorldSaveState.IsMortal = true;
            info.GameWon();
            Assert.Equal(1, info.GetStat("MortalGamesWon"));
        }

        [Fact]
        public void TheCreditsEndInTheRankScreenWhoseYesSavesAtTheTownAndQuits()
        {
            InWorld();
            GlobalShare.WorldSaveState.SaveSlot = 5;
            // The player is somewhere else in the world when the game ends.
            GlobalShare.World.ChangeRoomImmediate(GlobalShare.World.OverWorldManager.RoomInstances[27], new Vector2(100, 100));
            GlobalShare.Menus.ShowCredits();
            // Up to 200 one-second runs are allowed for the credits to reach the rank screen,
            // which must pause the world.
            for (int i = 0; i < 200 && !(GlobalShare.Menus.Menus.Last() is RankScreen); i++)
                Run(1f);
            Assert.IsType<RankScreen>(GlobalShare.Menus.Menus.Last());
            Assert.True(GlobalShare.Menus.PausingWorld);

            // After 3.5 s, Enter on the rank screen brings up the question. A second Enter saves
            // to slot 5, and the world is then gone.
            Run(3.5f);
            Press(Keys.Enter);
            Assert.True(MenuManager.Confirmation.Active);
            Press(Keys.Enter);
            Assert.True(GlobalShare.SaveLock.WaitOne(5000));
            Run(0.5f);
            Assert.Null(GlobalShare.World);

            // Loading slot 5 puts the player in room 24 at x 878, and the save's "ulak" value is
            // false.
            GlobalShare.Game.LoadGame("slot5.sav", false);
            Run(2f);
            Assert.Equal(24, GlobalShare.World.CurrentRoom.Id);
            Assert.Equal(878, GlobalShare.LocalPlayer.PositionF.X);
            Assert.False(GlobalShare.WorldSaveState.GetBoolValue("ulak"));
        }

        [Fact]
        public void TheMedalIsGoldForAllRescuedInFiveHoursSilverForHalfInTenBronzeElse()
        {
            GlobalShare.WorldSaveState = new WorldSaveState();
            // The list holds 11 NPCs. Given a count n, the lambda marks the first n as rescued and
            // sets PlayTime to hours × 3600 seconds.
            var npcs = new[] { "innkeeper", "blacksmith", "crone", "wynn", "duncan", "ash", "rupert", "dog", "jinx", "hunter", "inventor" };
            Func<int, float, int> rank = (rescued, hours) =>
            {
                for (int i = 0; i < npcs.Length; i++)
                    GlobalShare.WorldSaveState.SetVarible("rescued_" + npcs[i], i < rescued);
                GlobalShare.PlayTime = hours * 3600;
                return GlobalShare.UserInfo.GetRank();
            };
            // All 11 rescued in exactly 5 h gives 1. The same at 5.01 h, 10 rescued in 1 h, or 5
            // rescued in exactly 10 h all give 2. Only 4 rescued, or 5 at 10.01 h, gives 3, so 5
            // of the 11 is enough for 2 and 4 is not.
            Assert.Equal(1, rank(11, 5));
            Assert.Equal(2, rank(11, 5.01f));
            Assert.Equal(2, rank(10, 1));
            Assert.Equal(2, rank(5, 10));
            Assert.Equal(3, rank(4, 1));
            Assert.Equal(3, rank(5, 10.01f));
        }
    }
}
