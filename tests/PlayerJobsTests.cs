/*
 * Runs the player's features through the game's own update and draw loop: DeviceContent makes one
 * Game and graphics device per process and loads the shipped content, while BlankContent answers
 * graphics loads with null. The test constructor fills GlobalShare's statics in the order later
 * steps read them, device and content first, then fonts, effects, render targets, Database and
 * menus, so it must finish before InWorld builds a RoomWorld. RoomWorld enters either one
 * generated flat room or the town of a built overworld. Each test then drives frames through Run
 * and Press and checks the player, menus and save state, and Dispose resets shared statics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Chasm;
using Chasm.Gameplay;
using Chasm.Graphics;
using Chasm.Menus;
using Chasm.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using welsalor.common;
using welsalor.common.Graphics;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Content with no graphics device: blank textures, fonts and effects, silent sounds.
    /// </summary>
    public class BlankContent : SilentSoundContent
    {
        /// <summary>
        /// Textures, sprite fonts and effects come back as default(T), which is null for these
        /// reference types, so loading them needs no device; every other asset type falls through
        /// to SilentSoundContent's Load.
        /// </summary>
        public override T Load<T>(string assetName)
        {
            if (typeof(T) == typeof(Texture2D) || typeof(T) == typeof(SpriteFont) || typeof(T) == typeof(Effect))
                return default(T);
            return base.Load<T>(assetName);
        }
    }

    /// <summary>
    /// The game's content loaded on a graphics device of the tests' own (with no display SDL
    /// opens it offscreen), with a silent sound for every sound name.
    /// </summary>
    public class DeviceContent : SilentSoundContent
    {
        /// <summary>
        /// Static, so one Game and its device serve every DeviceContent in the process; the first
        /// instance creates them.
        /// </summary>
        static Game s_game;
        readonly ContentManager m_content;

        public DeviceContent()
        {
            // Only the first DeviceContent creates the Game; later ones reuse its device and only
            // point GlobalShare.GraphicsDevice at it again.
            if (s_game == null)
            {
                // CreateDevice called through the IGraphicsDeviceManager interface makes the
                // device at once, without Game.Run.
                s_game = new Game();
                ((IGraphicsDeviceManager)new GraphicsDeviceManager(s_game)).CreateDevice();
            }
            GlobalShare.GraphicsDevice = s_game.GraphicsDevice;
            // Each DeviceContent has its own ContentManager and so its own asset cache, rooted at
            // the Content folder under the directory Utility.GetDirectory returns.
            m_content = new ContentManager(s_game.Services, Path.Combine(Utility.GetDirectory(), "Content"));
        }

        public override T Load<T>(string assetName)
        {
            // Sounds stay silent through the base class; everything else, textures and fonts
            // included, is real content loaded on the device.
            if (typeof(T) == typeof(SoundEffect))
                return base.Load<T>(assetName);
            return m_content.Load<T>(assetName);
        }
    }

    /// <summary>
    /// A world as World's constructor and Initialize make one (LoadCore, the music and camera, the
    /// player's content, the conversations, the rooms' scripts), with the player in a room: for an
    /// overworld file in the town (room 24) of the world built from it as a new game, else in one
    /// room with a floor on its last tile row.
    /// </summary>
    public class RoomWorld : World
    {
        /// <summary>
        /// Steps run in order: the save state is loaded first, then conversations, music, camera
        /// and textures, and a room is entered only at the end, as ChangeRoomImmediate is the last
        /// call on both paths.
        /// </summary>
        public RoomWorld(WorldSaveState state)
        {
            // The world build logs to the game's console.
            if (ChasmGame.Consoled == null)
                typeof(ChasmGame).GetProperty("Consoled").SetValue(null, new ConsoleCommands(null));
            // LoadCore takes the state with its Seed and OverworldFileName before any room exists.
            LoadCore(state);
            ConversationSystem = ConversationSystem.Load();
            MusicManager = Chasm.Audio.MusicManager.Load();
            // The world camera covers the 384 by 216 screen and also becomes GlobalShare.Camera,
            // whose matrix Run draws the world with.
            GlobalShare.Camera = Camera2Dw = new Camera2D(new Vector2(384, 216), null, null, null, null, null, null, null, null, 1f);
            CameraPosition = new CameraPosition();
            // GlobalShare is static, so a pause left from an earlier test would otherwise carry
            // into this world.
            GlobalShare.IsPaused = false;
            LoadTextures();

            // Without an overworld file the manager starts empty and gets only the test room, id 1
            // and one screen wide, entered at (100, 100) so the player falls onto the floor row.
            if (state.OverworldFileName == null)
            {
                OverWorldManager = new Chasm.Gameplay.OverWorld.OverWorldManager();
                OverWorldManager.ResetCollections();
                // Enemy types are loaded here too, so SpawnManager.Spawn works in the plain test
                // room, as the familiar and summon tests need.
                SpawnManager.LoadEnemies();
                ChangeRoomImmediate(AddRoom(1, 1), new Vector2(100, 100));
                return;
            }
            OverWorldManager = Chasm.Gameplay.OverWorld.OverWorldManager.Load(state);
            // The two empty lambdas take the build's callbacks, which the tests do not use; the
            // built rooms are read right after the call returns.
            OverWorldManager.BuildWorld(false, false, () => { }, (text, percent) => { });
            // The scripting engine is loaded before the first room is entered.
            welsalor.common.Scripting.ScriptEngine.Load();
            // Room 24 is the town; the player enters at the spawn point of the town's own
            // template.
            var town = OverWorldManager.RoomInstances[24];
            ChangeRoomImmediate(town, town.Template.PlayerSpawnPoint);
        }

        /// <summary>
        /// A room of the given number of screens side by side.
        /// </summary>
        public RoomInstance AddRoom(int id, int screens)
        {
            // Rows fill the screen height by integer division; for example 216 / 16 = 13 rows, the
            // remainder dropped, so the floor lies on row 12.
            var rows = GlobalShare.NativeResolution.Y / TileSize;
            // One screen tall; the collision map has CollisionMapBaseWidth columns per screen, so
            // a three-screen room has three times as many.
            var template = new RoomTemplate(false)
            {
                Width = screens, Height = 1, Area = "Test",
                CollisionMapWidth = RoomTemplate.CollisionMapBaseWidth * screens, CollisionMapHeight = rows,
            };
            template.CollisionTileMap = new CollisionTile[template.CollisionMapWidth, rows];
            // Only the last row is solid; every other cell keeps the array's default value.
            for (var x = 0; x < template.CollisionMapWidth; x++)
                template.CollisionTileMap[x, rows - 1] = new CollisionTile(TileShape.Solid, TileType.Normal);
            var room = new RoomInstance(template) { Id = id, Area = "Test" };
            // Registered under its id, so code that finds rooms by id, as the town scroll does for
            // room 24, reaches it.
            OverWorldManager.RoomInstances.Add(id, room);
            return room;
        }
    }

    /// <summary>
    /// The player's jobs played through the game's own loop: settings from the shipped config.ini,
    /// the content and Database as ChasmGame loads them, then keys pressed frame by frame while
    /// the menus and the world update and draw.
    /// </summary>
    [Collection("Chasm statics")]
    public class PlayerJobsTests : IDisposable
    {
        /// <summary>
        /// A fresh folder for each test instance holds the copied config.ini and the platform's
        /// save directory; Dispose deletes it with everything in it.
        /// </summary>
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "chasm-playerjobs-" + Guid.NewGuid().ToString("N"));

        public PlayerJobsTests()
        {
            Directory.CreateDirectory(m_folder);
            // The shipped config.ini is copied into the folder the FolderPlatform is given, before
            // ConfigReader.LoadConfig runs.
            File.Copy(Path.Combine(Utility.GetDirectory(), "config.ini"), Path.Combine(m_folder, "config.ini"));
            ChasmGame.Platform = new FolderPlatform(m_folder);
            ChasmGame.Platform.Initialize(null);
            // Created up front; the mortal-death test expects slot3.sav to be written into it.
            Directory.CreateDirectory(ChasmGame.Platform.ChasmUserSaveDir);
            ConfigReader.LoadConfig();
            // GetUninitializedObject makes a ChasmGame without running any constructor, so every
            // field starts at its default; those the tests need, such as m_menuCamera, are set by
            // hand below.
            GlobalShare.Game = (ChasmGame)RuntimeHelpers.GetUninitializedObject(typeof(ChasmGame));
            // What ChasmGame's Initialize and LoadContent load before the Database and the menus.
            var content = new DeviceContent();
            GlobalShare.SharedContent = content;
            // Tile textures get a DeviceContent of their own, and with it a separate
            // ContentManager cache.
            GlobalShare.TileTextures = new DeviceContent();
            GlobalShare.AreaSoundContent = new SilentSoundContent();
            // GlobalShare.GraphicsDevice is set by the first DeviceContent above, so the pixels,
            // effects and render targets must come after it.
            GlobalShare.WhitePixel = GraphicUtil.GeneratePixel(GlobalShare.GraphicsDevice, Color.White);
            GlobalShare.BlackPixel = GraphicUtil.GeneratePixel(GlobalShare.GraphicsDevice, Color.Black);
            GlobalShare.Font_Regular = content.Load<SpriteFont>("fonts/Font_Regular");
            GlobalShare.Font_Regular_Bold = content.Load<SpriteFont>("fonts/Font_Regular_Bold");
            GlobalShare.Font_Large = content.Load<SpriteFont>("fonts/Font_Large");
            GlobalShare.Font_Large_Bold = content.Load<SpriteFont>("fonts/Font_Large_Bold");
            GlobalShare.Font_Small = content.Load<SpriteFont>("fonts/Font_Small");
            GlobalShare.Font_BubbleNames = content.Load<SpriteFont>("fonts/Font_BubbleNames");
            // Reflection sets each static GlobalShare field named after the effect, for example
            // "Dissolve" fills DissolveEffect from effects/Dissolve.
            foreach (var effect in new[] { "Dissolve", "Colorize", "Secret", "Outline", "Heat", "Lighting" })
                typeof(GlobalShare).GetField(effect + "Effect").SetValue(null, content.Load<Effect>("effects/" + effect));
            // The same pattern for the render targets, for example SceneRenderTarget, each 384 by
            // 216 like the cameras' screen.
            foreach (var target in new[] { "Scaling", "Scene", "Light", "Secret", "Layer" })
                typeof(GlobalShare).GetField(target + "RenderTarget").SetValue(null, new RenderTarget2D(GlobalShare.GraphicsDevice, 384, 216));
            // BuildCollisionMasks is a private static method of ChasmGame, so it is invoked by
            // reflection with the collision-mask texture and the world tile size.
            GlobalShare.TileCollisionMasks = (bool[][,])typeof(ChasmGame).GetMethod("BuildCollisionMasks", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { content.Load<Texture2D>("textures/collisionmasks"), GlobalShare.WorldTileSize });
            GlobalShare.InputState = new InputState();
            ChasmGame.GameTime = new GameTime();
            // Loaded once content, fonts and effects are in place; the world and menus built later
            // read items from it, as the tests' Database.GetItem calls do.
            Database.Load();
            Database.BuildTextureSlices();
            GlobalShare.UserInfo = new UserInfo();
            GlobalShare.MusicPlayer = new Ghettoblaster();
            // The menus' camera over the native screen, as ChasmGame.LoadContent makes it.
            var menuCamera = new Camera2D(new Vector2(384, 216), new Vector2(192, 108), 0, 0, 1f, 0.5f, 0.5f, 1f, Rectangle.Empty, 0.3f);
            menuCamera.ResetVeiwPort();
            // m_menuCamera is a private instance field, set by reflection on the uninitialised
            // game object so code reading it finds a camera.
            typeof(ChasmGame).GetField("m_menuCamera", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(GlobalShare.Game, menuCamera);
            // GlobalShare.Camera starts as the menu camera; each RoomWorld replaces it with its
            // world camera.
            GlobalShare.Camera = menuCamera;
            GlobalShare.Menus = new MenuManager();
            GlobalShare.Menus.LoadTextures();
            // Run is static, so its SpriteBatch lives in a static field; each test's constructor
            // replaces it with a new one on the shared device.
            s_spriteBatch = new SpriteBatch(GlobalShare.GraphicsDevice);
        }

        public void Dispose()
        {
            // Statics a test may have changed are reset: hazards unfrozen, the save lock signalled
            // again in case a test ended with it reset, and the game object dropped.
            GlobalShare.FreezeHazards = false;
            GlobalShare.SaveLock.Set();
            GlobalShare.Game = null;
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// The world the tests play in, with its player.
        /// </summary>
        Player InWorld(string overworld = null)
        {
            // Each world's play time starts from zero, so the fountain and shrine tests that run
            // it forward by a minute or two count from this world's start.
            GlobalShare.PlayTime = 0;
            // The uninitialised game is put into Playing state, as a running game is while a world
            // is open.
            GlobalShare.Game.State = ChasmGame.GameState.Playing;
            // Set by reflection to 1/60 s, the same step Run advances per frame.
            typeof(ChasmGame).GetProperty("ElapsedTime").SetValue(null, 1 / 60f);
            // Seed fixed at 1234 for every test; the world is not kept here, as the tests reach it
            // through GlobalShare.World and the player through GlobalShare.LocalPlayer.
            new RoomWorld(new WorldSaveState { Seed = 1234, OverworldFileName = overworld });
            return GlobalShare.LocalPlayer;
        }

        static SpriteBatch s_spriteBatch;

        /// <summary>
        /// Frames of the game's loop: the keyboard held as given, the menus and the world updated,
        /// then drawn as ChasmGame.Draw draws them.
        /// </summary>
        static void Run(float seconds, params Keys[] keys)
        {
            var input = GlobalShare.InputState;
            // Frames of 1/60 s until the time is used up; for 1/60 s, as Press asks, exactly one
            // frame runs (t = 0 runs, then t = 1/60 stops the loop), and any positive time runs at
            // least one.
            for (float t = 0; t < seconds; t += 1 / 60f)
            {
                input.InputType = InputType.Keyboard;
                // The previous frame's state becomes LastKeyboardState first, so a key given in
                // consecutive Run calls reads as held, and one absent the frame before reads as
                // newly pressed.
                input.LastKeyboardState = input.CurrentKeyboardState;
                // Only the keys given are down; an empty array releases everything.
                input.CurrentKeyboardState = new KeyboardState(keys);
                // Game.Tick's own first step: finished sounds go back to their pool.
                FrameworkDispatcher.Update();
                // GameTime advances a fixed 1/60 s per frame regardless of the wall clock, so the
                // game's timers run at the frame count's pace.
                ChasmGame.GameTime = new GameTime(ChasmGame.GameTime.TotalGameTime + TimeSpan.FromSeconds(1 / 60f), TimeSpan.FromSeconds(1 / 60f));
                // Menus update before the world each frame; once a quit has cleared
                // GlobalShare.World only the menu step runs.
                GlobalShare.Menus.Update(1 / 60f);
                if (GlobalShare.World != null)
                    GlobalShare.World.Update();

                // With a world and a room, the world draws with the current camera's matrix;
                // otherwise, as after a quit to the main menu, only the menus are drawn in a plain
                // Begin/End batch.
                if (GlobalShare.World != null && GlobalShare.World.CurrentRoom != null)
                {
                    GlobalShare.World.Draw(s_spriteBatch, ChasmGame.GameTime, GlobalShare.Camera.CameraMatrix);
                }
                else
                {
                    s_spriteBatch.Begin();
                    GlobalShare.Menus.Draw(s_spriteBatch);
                    s_spriteBatch.End();
                }
            }
        }

        /// <summary>
        /// A key pressed for one frame, then released for one.
        /// </summary>
        static void Press(Keys key)
        {
            // Two frames per Press, one down and one up, so each Press is seen by the menus as a
            // new press followed by a release.
            Run(1 / 60f, key);
            Run(1 / 60f);
        }

        [Fact]
        public void ThePlayerWalksJumpsAndLands()
        {
            var player = InWorld();
            // One second lets the player fall from (100, 100) onto the floor row.
            Run(1f);
            Assert.True(player.IsOnGround);
            var start = player.PositionF;

            Run(0.5f, Keys.Right);
            Assert.Equal(MovementState.Walking, player.Movement);
            Assert.True(player.PositionF.X > start.X + 20);
            // Walking on the flat floor keeps Y unchanged.
            Assert.Equal(start.Y, player.PositionF.Y);

            // Z held for 0.2 s lifts the player more than 10 pixels; two idle seconds later the
            // player is back on the same Y.
            Run(0.2f, Keys.Z);
            Assert.False(player.IsOnGround);
            Assert.True(player.PositionF.Y < start.Y - 10);
            Run(2f);
            Assert.True(player.IsOnGround);
            Assert.Equal(start.Y, player.PositionF.Y);
        }

        [Fact]
        public void SlideAndFlipNeedTheirPowerUps()
        {
            var player = InWorld();
            Run(1f);

            // Down and jump: a crouch without the slide, a slide with it.
            Run(0.1f, Keys.Down);
            Run(0.05f, Keys.Down, Keys.Z);
            Assert.Equal(MovementState.Crouch, player.Movement);
            Run(0.5f);
            // The power-up is a world save variable, set directly here instead of by picking up an
            // item.
            GlobalShare.WorldSaveState.SetVarible("pu_slide", true);
            Run(0.1f, Keys.Down);
            Run(0.05f, Keys.Down, Keys.Z);
            Assert.Equal(MovementState.Sliding, player.Movement);
            Run(1f);

            // A second jump in the air: nothing without the flip, a flip with it.
            Run(0.1f, Keys.Z);
            Run(0.1f);
            Run(0.05f, Keys.Z);
            Assert.NotEqual(MovementState.Flipping, player.Movement);
            // Two idle seconds to land before the flip is tried.
            Run(2f);
            GlobalShare.WorldSaveState.SetVarible("pu_flip", true);
            Run(0.1f, Keys.Z);
            Run(0.1f);
            Run(0.05f, Keys.Z);
            Assert.Equal(MovementState.Flipping, player.Movement);
        }

        [Fact]
        public void AWallSlideNeedsTheWallJump()
        {
            var player = InWorld();
            // A wall two tiles thick from x 160, four tiles up from the floor row.
            var map = GlobalShare.World.CurrentRoom.Template.CollisionTileMap;
            for (int y = 8; y < 13; y++)
                map[10, y] = map[11, y] = new CollisionTile(TileShape.Solid, TileType.Normal);
            Run(1f);

            Run(1.5f, Keys.Right);
            // Jumping while running into the wall; without pu_walljump none of the next 60 frames
            // against it may be a wall slide.
            Run(0.3f, Keys.Right, Keys.Z);
            for (int frame = 0; frame < 60; frame++)
            {
                Run(1 / 60f, Keys.Right);
                Assert.NotEqual(MovementState.WallSlide, player.Movement);
            }
            // Walking back left and standing still brings the player away from the wall before the
            // second try.
            Run(1f, Keys.Left);
            Run(1f);

            GlobalShare.WorldSaveState.SetVarible("pu_walljump", true);
            bool slid = false;
            Run(1.5f, Keys.Right);
            Run(0.3f, Keys.Right, Keys.Z);
            // With the power-up one wall-slide frame in 60 is enough; the loop stops at the first.
            for (int frame = 0; frame < 60 && !slid; frame++)
            {
                Run(1 / 60f, Keys.Right);
                slid = player.Movement == MovementState.WallSlide;
            }
            Assert.True(slid);
        }

        [Fact]
        public void AMortalDeathCountsLocksTheSaveAndEndsInTheMainMenu()
        {
            var player = InWorld();
            // Mortal and in slot 3, so the death marks the game and its save is written to
            // slot3.sav.
            GlobalShare.WorldSaveState.IsMortal = true;
            GlobalShare.WorldSaveState.SaveSlot = 3;
            Run(1f);

            // The asserts right after read the death's results before any frame runs, so Hit must
            // handle the death inside the call.
            player.Hit(this, DamageType.Fire, 1000, player.Position.ToPoint());

            Assert.Equal(MovementState.Dead, player.Movement);
            Assert.Equal(1, GlobalShare.UserInfo.GetStat("Deaths"));
            Assert.True(GlobalShare.WorldSaveState.Died);
            Assert.Contains(GlobalShare.WorldSaveState.UniqueId, GlobalShare.UserInfo.DeadGames);
            // The save goes on its own thread.
            Assert.True(GlobalShare.SaveLock.WaitOne(5000));
            Assert.True(WorldSaveState.Load("slot3.sav").Died);

            // Then the death plays out: no menu after 1 s, a menu pausing the world after 5 s, and
            // by 12 s the world is gone, back at the main menu.
            Run(1f);
            Assert.False(GlobalShare.Menus.IsActive);
            Run(4f);
            Assert.True(GlobalShare.Menus.PausingWorld);
            Run(7f);
            Assert.Null(GlobalShare.World);
        }

        [Fact]
        public void TheInventoryUsesFoodAndScrolls()
        {
            var player = InWorld();
            player.AddItem("food_apple", 2);
            player.AddItem("scroll_learn", 1);
            player.HPCurrent = 1;
            var stats = player.Stats;
            int sum = stats.STR + stats.INT + stats.CON + stats.LCK;

            // Escape opens the pause menu, Down and Enter reach the inventory, and the second
            // Enter uses the first item, the apple.
            Press(Keys.Escape);
            Press(Keys.Down);
            Press(Keys.Enter);
            Press(Keys.Enter);

            // HP 1 plus 10 for the apple gives 11.
            Assert.Equal(11, player.HPCurrent);
            Assert.Equal(1, player.GetOwnedItem("food_apple").Count);

            // Right moves to the scroll beside the apples; using it adds one point to one of the
            // four stats.
            Press(Keys.Right);
            Press(Keys.Enter);
            Assert.Equal(sum + 1, stats.STR + stats.INT + stats.CON + stats.LCK);
            Assert.False(player.IsItemOwned("scroll_learn"));

            // The crystal brooch adds 30 % to food.
            player.EQAcc1 = Database.GetItem("accessory_crystalbrooch");
            player.HPCurrent = 1;
            Press(Keys.Left);
            Press(Keys.Enter);
            // With the brooch the apple's 10 becomes 13, so HP 1 + 13 = 14.
            Assert.Equal(14, player.HPCurrent);
            Assert.False(player.IsItemOwned("food_apple"));

            // An antidote cures poison.
            player.AddItem("potion_antidote", 1);
            player.StatusEffects.Add(StatusEffectType.Poison);
            Press(Keys.C);
            Press(Keys.Enter);
            Press(Keys.Enter);
            Assert.False(player.StatusEffects.Contains(StatusEffectType.Poison));
            Assert.False(player.IsItemOwned("potion_antidote"));
        }

        [Fact]
        public void TheTownScrollClosesTheMenuAndWarpsToTown()
        {
            var player = InWorld();
            // Room 24 is added to the plain world, three screens wide; the test expects the scroll
            // to put the player at x 878 there.
            var town = ((RoomWorld)GlobalShare.World).AddRoom(24, 3);
            player.AddItem("scroll_town", 1);
            Run(1f);

            Press(Keys.Escape);
            Press(Keys.Down);
            Press(Keys.Enter);
            Press(Keys.Enter);
            // Within a second the menu is closed and the world unpaused; the warp itself gets five
            // more seconds.
            Run(1f);

            Assert.False(GlobalShare.Menus.IsActive);
            Assert.False(GlobalShare.IsPaused);
            Assert.False(player.IsItemOwned("scroll_town"));
            Run(5f);
            Assert.Same(town, GlobalShare.World.CurrentRoom);
            Assert.Equal(878, player.PositionF.X);
            Assert.Equal(MovementState.Standing, player.Movement);
        }

        [Fact]
        public void TheGearPageEquipsTheItemPicked()
        {
            var player = InWorld();
            player.AddItem("sword_short", 1);
            player.AddItem("sword_hunting", 1);
            player.AddItem("accessory_crystalbrooch", 1);
            var shortSword = player.GetOwnedItem("sword_short");
            var huntingSword = player.GetOwnedItem("sword_hunting");
            var ring = player.GetOwnedItem("accessory_crystalbrooch");
            // The short sword in hand decides where the gear browser opens.
            player.WeaponHand = shortSword;

            Press(Keys.Escape);
            Press(Keys.Enter);
            // The browser opens on the sword in hand; the next one is the hunting sword.
            Press(Keys.Enter);
            Press(Keys.Down);
            Press(Keys.Enter);
            Assert.Same(huntingSword, player.WeaponHand);
            // The left attack is the hunting sword's MAT plus STR minus STR / 2 in integer
            // division; for example STR 5 adds 5 - 2 = 3.
            Assert.Equal(huntingSword.MAT + player.STR - player.STR / 2, player.ATT_Left);

            // The first accessory slot takes the brooch; the second cannot take it too.
            for (int i = 0; i < 4; i++)
                Press(Keys.Down);
            Press(Keys.Enter);
            Press(Keys.Down);
            Press(Keys.Enter);
            Assert.Same(ring, player.EQAcc1);
            Press(Keys.Down);
            Press(Keys.Enter);
            Press(Keys.Down);
            Press(Keys.Enter);
            // Only one brooch is owned and it is worn in the first slot, so the second stays
            // Item.Empty.
            Assert.Same(Item.Empty, player.EQAcc2);

            // The item hand lists the spells owned; the one picked goes into the hand.
            player.AddItem("spell_Blades", 1);
            player.AddItem("spell_Axes", 1);
            // The spells are added while the menu is open; C backs out before the rows are walked
            // to the item hand.
            Press(Keys.C);
            Press(Keys.Down);
            Press(Keys.Down);
            Press(Keys.Enter);
            Press(Keys.Down);
            Press(Keys.Enter);
            Assert.Same(player.GetOwnedItem("spell_Axes"), player.ItemHand);
        }

        [Fact]
        public void ASpellCastsForMPAndTheBumpersSwitchSpells()
        {
            var player = InWorld();
            player.AddItem("spell_Blades", 1);
            player.AddItem("spell_Axes", 1);
            var blades = player.GetOwnedItem("spell_Blades");
            var axes = player.GetOwnedItem("spell_Axes");
            // MP_Cost is set on this owned item, so the MP check below is exact.
            blades.MP_Cost = 4;
            player.ItemHand = blades;
            Run(1f);

            Run(0.05f, Keys.C);
            bool thrown = false;
            for (int frame = 0; frame < 60 && !thrown; frame++)
            {
                Run(1 / 60f);
                // Up to 60 frames for a projectile to show up anywhere in the 384 by 216 screen
                // rectangle.
                thrown = GlobalShare.World.ProjectileManager.HitTest(new Rectangle(0, 0, 384, 216), false, true, false).Hit;
            }
            Assert.True(thrown);
            Assert.Equal(player.MPMax - 4, player.MPCurrent);
            Run(1f);

            // Too little MP: nothing is cast.
            player.MPCurrent = 3;
            Run(0.05f, Keys.C);
            Run(1f);
            Assert.Equal(3, player.MPCurrent);

            // D and A switch the item hand to the next and the previous owned spell.
            Press(Keys.D);
            Assert.Same(axes, player.ItemHand);
            Press(Keys.A);
            Assert.Same(blades, player.ItemHand);
        }

        [Fact]
        public void TheMapPausesAndMarksTheRoom()
        {
            // Built from the shipped overworld file, so the player starts in the town.
            var player = InWorld("overworld");
            var room = GlobalShare.World.CurrentRoom;
            Run(1f);

            Press(Keys.Tab);
            Assert.True(GlobalShare.IsPaused);
            Assert.True(GlobalShare.Menus.PausingWorld);

            // X toggles the mark on the current room: set, cleared, set again, so it is left set
            // when the map closes.
            Press(Keys.X);
            Assert.True(GlobalShare.WorldSaveState.RoomMarks.ContainsKey(room.Id));
            Press(Keys.X);
            Assert.False(GlobalShare.WorldSaveState.RoomMarks.ContainsKey(room.Id));
            Press(Keys.X);

            Press(Keys.Tab);
            Run(0.1f);
            Assert.False(GlobalShare.IsPaused);
            Assert.False(GlobalShare.Menus.IsActive);
            Assert.True(GlobalShare.WorldSaveState.RoomMarks.ContainsKey(room.Id));

            // The same map is a page of the pause menu, where X clears the marker.
            Press(Keys.Escape);
            // Four Downs reach the map row of the pause menu.
            for (int i = 0; i < 4; i++)
                Press(Keys.Down);
            Press(Keys.Enter);
            Assert.IsType<MapMenuItem>(GlobalShare.Menus.PlayerMenuScreen.CurrentMenu);
            Press(Keys.X);
            Assert.False(GlobalShare.WorldSaveState.RoomMarks.ContainsKey(room.Id));
            // C and Escape back out of the map page and the pause menu.
            Press(Keys.C);
            Press(Keys.Escape);
            Run(1f);
            Assert.False(GlobalShare.IsPaused);
        }

        /// <summary>
        /// Swings the weapon in hand, each swing played out, until the enemy dies.
        /// </summary>
        static void SwingUntilDead(Enemy enemy)
        {
            // At most ten swings; each is an X held for about 3 frames, then 3 s for the swing and
            // its result to play out.
            for (int swing = 0; swing < 10 && enemy.IsAlive; swing++)
            {
                Run(0.05f, Keys.X);
                Run(3f);
            }
            Assert.False(enemy.IsAlive);
        }

        [Fact]
        public void TheHuntingSwordUnlocksABestiaryEntryAtTheFirstKill()
        {
            var player = InWorld("overworld");
            Run(1f);
            var bestiary = GlobalShare.WorldSaveState.EnemiesKilled;
            // A slime entry needs 4 or 5 kills, so one kill with the short sword counts 1 and
            // leaves it locked.
            Assert.InRange(bestiary[typeof(Slime)].Needed, 4, 5);

            // Enemies stand still (hazards and spawns frozen, as scripts freeze them).
            GlobalShare.World.FreezeHazards(true);
            player.AddItem("sword_short", 1);
            player.WeaponHand = player.GetOwnedItem("sword_short");
            // 20 pixels in front of the player on the side it faces, within the swing's reach.
            var front = player.PositionF + new Vector2(player.Facing == Direction.Left ? -20 : 20, 0);
            SwingUntilDead(GlobalShare.World.SpawnManager.Spawn(typeof(Slime), front));
            Assert.Equal(1, bestiary[typeof(Slime)].Current);
            Assert.False(bestiary[typeof(Slime)].Unlocked);

            player.AddItem("sword_hunting", 1);
            player.WeaponHand = player.GetOwnedItem("sword_hunting");
            // With the hunting sword the first kobold kill unlocks that entry at once.
            SwingUntilDead(GlobalShare.World.SpawnManager.Spawn(typeof(Kobold), front));
            Assert.True(bestiary[typeof(Kobold)].Unlocked);

            // The bestiary page opens from the pause menu and closes with Back.
            Press(Keys.Escape);
            // Six Downs reach the bestiary row of the pause menu.
            for (int i = 0; i < 6; i++)
                Press(Keys.Down);
            Press(Keys.Enter);
            Assert.True(GlobalShare.Menus.BestiaryScreen.Active);
            Press(Keys.C);
            Assert.False(GlobalShare.Menus.BestiaryScreen.Active);
        }

        [Fact]
        public void APowerUpGivesItsAbilityBehindABannerThatHoldsThreeSeconds()
        {
            var player = InWorld();
            Run(1f);

            player.AddItem("pu_slide", 1);

            // The ability is granted the moment the item is added, and a banner pauses the world
            // right away.
            Assert.True(player.Stats.HasSlide);
            Assert.True(GlobalShare.Menus.PausingWorld);
            // Z after 2 s leaves the banner up; Z after a third second closes it.
            Run(2f);
            Press(Keys.Z);
            Assert.True(GlobalShare.Menus.IsActive);
            Run(1f);
            Press(Keys.Z);
            Assert.False(GlobalShare.Menus.IsActive);

            // The artifacts page of the pause menu, browsed over every row.
            Press(Keys.Escape);
            for (int i = 0; i < 3; i++)
                Press(Keys.Down);
            Press(Keys.Enter);
            Assert.IsType<AbilityMenuItem>(GlobalShare.Menus.PlayerMenuScreen.CurrentMenu);
            // Right then Down four times walks the artifact rows; nothing is asserted, the page is
            // only updated and drawn at each step.
            for (int i = 0; i < 4; i++)
            {
                Press(Keys.Right);
                Press(Keys.Down);
            }
        }

        [Fact]
        public void TheJournalReadsTheNotesReceived()
        {
            var player = InWorld();
            player.AddItem("note_other_letterfromkarthas", 1);
            player.AddItem("note_other_sheetmusic", 1);
            Run(1f);

            Press(Keys.Escape);
            // Two Downs reach the journal row, the first Enter opens it and the second reads the
            // first note.
            Press(Keys.Down);
            Press(Keys.Down);
            Press(Keys.Enter);
            Press(Keys.Enter);

            Assert.IsType<NoteMenu>(GlobalShare.Menus.Menus.Last());
            Press(Keys.C);
            Assert.IsType<PlayerMenuScreen>(GlobalShare.Menus.Menus.Last());
        }

        [Fact]
        public void ASignShowsItsMessageUntilAButtonIsPressed()
        {
            var player = InWorld();
            // A sign at the player's own position with a 32 by 48 box around it, so Up activates
            // it without moving.
            var sign = new Chasm.Gameplay.Props.Sign { StringKey = "innkeeper_greet_01", Position = player.PositionF, IsAlive = true };
            sign.CollisionBox = new Rectangle(-16, -32, 32, 48);
            sign.Initialize();
            GlobalShare.World.CurrentRoom.GenericProps.Add(sign);
            Run(1f);

            Press(Keys.Up);
            Assert.True(GlobalShare.Menus.IsDialogVisible);
            Run(1f);
            // The message has been up for a second before Z is pressed.
            Press(Keys.Z);
            Assert.False(GlobalShare.Menus.IsActive);
        }

        /// <summary>
        /// Stands the player just left of the prop, facing it, on the floor.
        /// </summary>
        static void StandBefore(GenericProp prop, int distance)
        {
            var player = GlobalShare.LocalPlayer;
            // The prop's centre minus distance, Y kept; distance 0 puts the player on the prop's
            // centre.
            player.PositionF = new Vector2(prop.Bounds.Center.X - distance, player.PositionF.Y);
            player.Facing = Direction.Right;
            // Half a second lets the player settle after being moved.
            Run(0.5f);
        }

        [Fact]
        public void ACrateBreaksIntoItsDropOnceAndAChestGivesItsItem()
        {
            var player = InWorld("overworld");
            var room = GlobalShare.World.CurrentRoom;
            var crate = room.GetFirstProp<Crate>();
            player.AddItem("sword_short", 1);
            player.WeaponHand = player.GetOwnedItem("sword_short");
            Run(1f);

            // 14 pixels left of the crate's centre, within the short sword's reach.
            StandBefore(crate, 14);
            Run(0.05f, Keys.X);
            Run(3f);
            Assert.False(crate.IsAlive);
            // One broken crate adds 1 to the world save's count.
            Assert.Equal(1, GlobalShare.WorldSaveState.CratesKilled);
            // The token falls out and is picked up where the player stands.
            Run(2f, Keys.Right);
            Run(1f);
            Assert.True(player.IsItemOwned("token"));

            // Back in the room later, the crate is still broken.
            GlobalShare.World.ChangeRoomImmediate(room, player.PositionF);
            Assert.False(crate.IsAlive);

            // The chest holds what the world build picked for it: here a sword.
            var chest = room.GetFirstProp<TreasureChest>();
            // The drop is set here so the test does not depend on what the build picked.
            chest.ItemDrop = Database.GetItem("sword_hunting");
            StandBefore(chest, 0);
            Press(Keys.Up);
            Run(3f);
            Assert.Equal(TreasureChest.ChestState.Opened, chest.State);
            Assert.False(chest.CanActivate);
            Assert.True(player.IsItemOwned("sword_hunting"));
            // The player moves again afterwards.
            var x = player.PositionF.X;
            Run(0.5f, Keys.Left);
            Assert.True(player.PositionF.X < x);
        }

        [Fact]
        public void AHealthPickupAtThePlayersFeetHealsAndGoesAway()
        {
            var player = InWorld("overworld");
            Run(1f);
            player.HPCurrent = 3;
            // Dropped at the player's position with no velocity, so it lands where the player
            // stands.
            var pickup = GlobalShare.World.Pickups.Drop(PickupType.HealthSmall, player.PositionF, Vector2.Zero);
            Run(2f);
            Assert.True(player.HPCurrent > 3);
            Assert.False(pickup.Active);
        }

        [Fact]
        public void TheFountainHealsAndCuresThenRechargesAfterAMinuteOfPlay()
        {
            var player = InWorld("overworld");
            var fountain = GlobalShare.World.CurrentRoom.GetFirstProp<Fountain>();
            Run(1f);
            player.HPCurrent = 3;
            player.MPCurrent = 1;
            player.StatusEffects.Add(StatusEffectType.Poison);

            StandBefore(fountain, 0);
            Press(Keys.Up);

            Assert.Equal(player.HPMax, player.HPCurrent);
            Assert.Equal(player.MPMax, player.MPCurrent);
            Assert.False(player.StatusEffects.Contains(StatusEffectType.Poison));
            Assert.False(fountain.CanActivate);
            // Not charged 55 s after use but charged after 61 s, so the recharge ends between
            // those two.
            Run(55f);
            Assert.False(fountain.CanActivate);
            Run(6f);
            Assert.True(fountain.CanActivate);
        }

        [Fact]
        public void TheHotSpringRestoresMPAndHPWhileThePlayerStandsInIt()
        {
            var player = InWorld("overworld");
            // Room 25 holds the hot spring; the player is put over its centre at y 100.
            var spring = GlobalShare.World.OverWorldManager.RoomInstances[25];
            GlobalShare.World.ChangeRoomImmediate(spring, new Vector2(spring.GetFirstProp<HotSpring>().Bounds.Center.X, 100));
            player.HPCurrent = 1;
            player.MPCurrent = 0;

            Run(2.45f);

            // +1 MP every 0.6 s, +1 HP every 0.8 s.
            Assert.Equal(4, player.MPCurrent);
            Assert.Equal(4, player.HPCurrent);
        }

        [Fact]
        public void ShrinesHealOrBuffOnceThenRechargeOrStaySpent()
        {
            var player = InWorld();
            var room = GlobalShare.World.CurrentRoom;
            var healing = new Shrine(ShrineType.Healing, 140, 192, 901) { IsAlive = true };
            var fortune = new Shrine(ShrineType.FortuneBuff, 240, 192, 902) { IsAlive = true };
            room.RandomProps.Add(healing);
            room.RandomProps.Add(fortune);
            // The room is entered again after the shrines are added to its RandomProps.
            GlobalShare.World.ChangeRoomImmediate(room, player.PositionF);
            Run(1f);
            player.HPCurrent = 2;

            StandBefore(healing, 0);
            Press(Keys.Up);
            Assert.Equal(player.HPMax, player.HPCurrent);
            Assert.False(healing.CanActivate);
            StandBefore(fortune, 0);
            Press(Keys.Up);
            Assert.True(player.StatusEffects.Contains(StatusEffectType.Fortune));

            // Two minutes on, the healing shrine is charged again; the fortune shrine stays spent,
            // also when the room is loaded again.
            Run(121f);
            Assert.True(healing.CanActivate);
            Assert.False(fortune.CanActivate);
            fortune.Initialize();
            Assert.False(fortune.CanActivate);
        }

        [Fact]
        public void ASpecialDropIsPickedUpOnceAndAnElixirRaisesTheMaximum()
        {
            var player = InWorld();
            var room = GlobalShare.World.CurrentRoom;
            var pedestal = new SpecialDrop { Id = 903, Position = new Vector2(200, 176) };
            room.GenericProps.Add(pedestal);
            // Initialize with the room comes before SpawnItem places the gem on the pedestal.
            pedestal.Initialize(room);
            pedestal.SpawnItem("gem_topaz");
            GlobalShare.World.ChangeRoomImmediate(room, player.PositionF);
            Run(1f);

            Run(1.5f, Keys.Right);
            Run(1f);
            Assert.Equal(1, player.GetOwnedItem("gem_topaz").Count);
            // Back in the room, the gem is not there again.
            GlobalShare.World.ChangeRoomImmediate(room, new Vector2(100, 100));
            Run(1f);
            Run(1.5f, Keys.Right);
            Assert.Equal(1, player.GetOwnedItem("gem_topaz").Count);

            int mp = player.MPMax;
            player.MPCurrent = 0;
            GlobalShare.World.Pickups.Drop("elixir_mana", player.PositionF, Vector2.Zero);
            Run(1f);
            // The mana elixir raises MPMax by 2 and fills MP to the new maximum; it is used at
            // once, not kept.
            Assert.Equal(mp + 2, player.MPMax);
            Assert.Equal(player.MPMax, player.MPCurrent);
            Assert.False(player.IsItemOwned("elixir_mana"));
            // The player holds the elixir up, then moves on.
            Assert.Equal(MovementState.OpenChest, player.Movement);
            Run(1f);
            var x = player.PositionF.X;
            Run(0.5f, Keys.Left);
            Assert.True(player.PositionF.X < x);
        }

        [Fact]
        public void AWornFamiliarFetchesPickupsAndLevelsOnItsKills()
        {
            var player = InWorld();
            player.AddItem("head_birdhat_blue", 1);
            var hat = (FamiliarItem)player.GetOwnedItem("head_birdhat_blue");
            player.EQHead = hat;
            Run(1f);
            // The familiar stays within 50 pixels of the player after a second.
            Assert.InRange(Vector2.Distance(hat.Familiar.Position, player.PositionF), 0, 50);

            // An apple out of the player's reach is fetched by the canary.
            GlobalShare.World.Pickups.Drop("food_apple", new Vector2(300, 150), Vector2.Zero);
            Run(5f);
            Assert.True(player.IsItemOwned("food_apple"));

            // A wounded enemy near by is attacked and killed; the kill's experience goes to the familiar.
            GlobalShare.World.FreezeHazards(true);
            var slime = GlobalShare.World.SpawnManager.Spawn(typeof(Slime), player.PositionF + new Vector2(30, 0));
            // 5 HP lets the familiar's attacks kill the slime within the 60 s cap.
            slime.HP = 5;
            for (int i = 0; i < 60 && slime.IsAlive; i++)
            {
                Run(1f);
            }
            Assert.False(slime.IsAlive);
            Assert.True(hat.Familiar.Experience > 0);
            // The player's experience stays 0: the kill counts only for the familiar.
            Assert.Equal(0, player.Stats.Experience);
        }

        [Fact]
        public void TheSummonScrollBringsAnArcherThatGoesForTheEnemy()
        {
            var player = InWorld();
            player.AddItem("scroll_summon", 1);
            Run(1f);
            GlobalShare.World.FreezeHazards(true);
            // 120 pixels to the right, away from the player.
            var slime = GlobalShare.World.SpawnManager.Spawn(typeof(Slime), player.PositionF + new Vector2(120, 0));

            // As with the apple, Escape, Down and two Enters use the first item, the summon
            // scroll; two Escapes then close the menus.
            Press(Keys.Escape);
            Press(Keys.Down);
            Press(Keys.Enter);
            Press(Keys.Enter);
            Press(Keys.Escape);
            Press(Keys.Escape);
            Assert.False(player.IsItemOwned("scroll_summon"));

            // The archer runs among the world's long-running events, takes the enemy as its
            // target and draws on it.
            var events = (List<LongRunningEvent>)typeof(World).GetField("_longRunningEvents", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GlobalShare.World);
            var runner = Assert.IsType<AllieRunner<AlliedArcher>>(Assert.Single(events));
            // The runner's private _allie field holds the archer itself.
            var archer = (AlliedArcher)runner.GetType().GetField("_allie", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(runner);
            bool attacked = false;
            // Up to 600 frames, 10 s, for the archer to enter its Attack state.
            for (int frame = 0; frame < 600 && !attacked; frame++)
            {
                Run(1 / 60f);
                attacked = archer.State == EnemyState.Attack;
            }
            Assert.True(attacked);
            Assert.Same(slime, archer.Target);
        }

        [Fact]
        public void AnEndGameTriggerWalksThePlayerOnAndEndsTheGame()
        {
            var player = InWorld();
            var room = GlobalShare.World.CurrentRoom;
            // A 32 by 216 box at x 140 spans the screen's height, so walking right from x 100
            // crosses it; PlayerPosition (220, 178) is where the player is walked to.
            var trigger = new EndGameTrigger { CollisionBox = new Rectangle(0, 0, 32, 216), Position = new Vector2(140, 0), PlayerPosition = new Vector2(220, 178), IsAlive = true };
            trigger.Initialize();
            room.GenericProps.Add(trigger);
            Run(1f);

            Run(1f, Keys.Right);
            Run(2f);
            // The range allows 8 pixels left and 16 right of 220.
            Assert.InRange(player.PositionF.X, 212, 236);
            Assert.True(GlobalShare.Menus.PausingWorld);
            Run(7f);
            Assert.Null(GlobalShare.World);
        }

        [Fact]
        public void ThePauseMenuPausesAndQuitsToTheMainMenu()
        {
            InWorld();
            Press(Keys.Escape);
            Assert.True(GlobalShare.IsPaused);
            Assert.True(GlobalShare.Menus.PausingWorld);

            // Quit asks first; "yes" leaves the world for the main menu.
            for (int i = 0; i < 7; i++)
                Press(Keys.Down);
            Press(Keys.Enter);
            Assert.True(MenuManager.Confirmation.Active);
            Press(Keys.Enter);

            Assert.Null(GlobalShare.World);
            Assert.False(GlobalShare.IsPaused);
        }
    }
}
