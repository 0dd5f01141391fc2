using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Chasm;
using Chasm.Gameplay;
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
    /// The front end as the player meets it: the program started from its entry point (settings,
    /// controller mappings, crash handler, the main menu and its options, driven through the
    /// window's keyboard), and the screens behind the main menu driven frame by frame through the
    /// menu manager: save slots and their management, key mapping, the seed pad's clipboard,
    /// My Stats, the backer screens, demo mode.
    /// </summary>
    [Collection("Chasm statics")]
    public class FrontEndJobsTests : IDisposable
    {
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "chasm-frontend-" + Guid.NewGuid().ToString("N"));
        readonly string m_oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public FrontEndJobsTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_oldDataHome);
            GlobalShare.Game = null;
            GlobalShare.DemoMode = false;
            GlobalShare.Fullscreen = false;
            SoundHelper.UserVolume = 1f;
            GlobalShare.SaveLock.Set();
            MenuManager.Confirmation.Active = false;
            Directory.Delete(m_folder, true);
        }

        #region The program

        /// <summary>
        /// Steps run one a frame, after the game has read its input; a step that returns false
        /// runs again the next frame. Keys set by a step are down from the next frame on, as the
        /// window would report them.
        /// </summary>
        class Script : List<Func<bool>>
        {
            public readonly List<Keys> Down = new List<Keys>();

            public Script Press(Keys key, int times = 1)
            {
                for (int i = 0; i < times; i++) {
                    Add(() => { Down.Add(key); return true; });
                    Add(() => { Down.Clear(); return true; });
                }
                return this;
            }

            public Script Wait(double seconds)
            {
                double end = -1;
                Add(() => {
                    double now = ChasmGame.GameTime.TotalGameTime.TotalSeconds;
                    if (end < 0)
                        end = now + seconds;
                    return now >= end;
                });
                return this;
            }

            public Script Then(Action check)
            {
                Add(() => { check(); return true; });
                return this;
            }
        }

        class Driver : GameComponent
        {
            readonly Queue<Func<bool>> m_steps;
            int m_frames;

            public Driver(Game game, Script script) : base(game)
            {
                m_steps = new Queue<Func<bool>>(script);
                // The keyboard state MonoGame reports is this list from here on.
                typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { script.Down });
            }

            public override void Update(GameTime gameTime)
            {
                if (++m_frames > 60 * 60)
                    throw new TimeoutException("the program did not end; steps left: " + m_steps.Count);
                if (m_steps.Count > 0 && m_steps.Peek()())
                    m_steps.Dequeue();
            }
        }

        /// <summary>
        /// Runs Program.Main with the user folder under the test's folder until the game exits.
        /// </summary>
        void RunProgram(Script script)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_folder);
            var console = Console.Out;
            var culture = CultureInfo.CurrentCulture;
            GlobalShare.Game = null;
            var attach = new Thread(() => {
                for (int wait = 0; wait < 30000 && GlobalShare.Game == null; wait++)
                    Thread.Sleep(1);
                if (GlobalShare.Game != null)
                    GlobalShare.Game.AddActionToQue(() => GlobalShare.Game.Components.Add(new Driver(GlobalShare.Game, script)));
            }) { IsBackground = true };
            attach.Start();
            try {
                typeof(ChasmGame).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            } finally {
                Console.SetOut(console);
                CultureInfo.CurrentCulture = culture;
                // On exiting, the game unloads its content, which the sound cache still holds;
                // later runs load their sounds afresh.
                ((System.Collections.IDictionary)typeof(SoundHelper).GetField("Sounds", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            }
        }

        static MenuScreen Top
        {
            get { return GlobalShare.Menus.Menus.Last(); }
        }

        [Fact]
        public void TheProgramStartsOnTheMainMenuAndQuitsFromIt()
        {
            // A controller mapping file beside the executable, and a locale that writes decimal
            // commas.
            const string PadGuid = "03000000ffee00001122000033440000";
            string mappings = Path.Combine(Utility.GetDirectory(), "gamecontrollerdb.txt");
            File.WriteAllText(mappings, PadGuid + ",Front End Pad,a:b0,b:b1,x:b2,y:b3,platform:Linux,\n");
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // The main menu remembers, for the rest of the run, that an item was once picked
            // (and then skips its first second's wait); none has been in a fresh run.
            typeof(MainMenu).GetField("skip", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);

            string culture = null;
            var script = new Script()
                .Then(() => {
                    culture = CultureInfo.CurrentCulture.Name;
                    // Press any button: a key in the prompt's first half second is not taken as
                    // the device.
                    Assert.IsType<MainMenu>(Top);
                    Assert.Equal(InputType.None, GlobalShare.InputState.InputType);
                })
                .Press(Keys.Z)
                .Then(() => Assert.Equal(InputType.None, GlobalShare.InputState.InputType))
                .Wait(0.6).Press(Keys.Z)
                .Then(() => Assert.Equal(InputType.Keyboard, GlobalShare.InputState.InputType))
                // Confirm is not taken in the menu's first second.
                .Press(Keys.Z)
                .Then(() => Assert.IsType<MainMenu>(Top))
                .Wait(0.5).Press(Keys.Z)
                .Then(() => Assert.IsType<SaveSlotScreen>(Top))
                .Press(Keys.Escape)
                // Extras, its first item My Stats, back twice to the core list (with Extras still
                // selected), then Quit.
                .Press(Keys.Down, 2).Press(Keys.Z).Press(Keys.Z)
                .Then(() => Assert.IsType<MyStats>(Top))
                .Press(Keys.Escape).Press(Keys.Escape)
                .Press(Keys.Down).Press(Keys.Z);
            try {
                RunProgram(script);
            } finally {
                File.Delete(mappings);
            }

            Assert.Equal("", culture);
            Assert.Contains("Front End Pad", SDL2.SDL.SDL_GameControllerMappingForGUID(SDL2.SDL.SDL_JoystickGetGUIDFromString(PadGuid)));
            // The user folder: the settings written on the first start hold only the user's keys.
            string user = Path.Combine(m_folder, "Chasm");
            Assert.True(File.Exists(Path.Combine(user, "Saves", "UserInfo.cfg")));
            var settings = File.ReadAllLines(Path.Combine(user, "config.ini"));
            Assert.Contains("Mapping_Jump=Z", settings);
            Assert.DoesNotContain(settings, line => line.StartsWith("SkipIntro=") || line.StartsWith("EnableTeleport="));

            // The handler Main hooked sends an unhandled exception to the platform's crash log.
            var handlers = (UnhandledExceptionEventHandler)typeof(AppContext)
                .GetField("UnhandledException", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var hooked = handlers.GetInvocationList().Cast<UnhandledExceptionEventHandler>().Last(h => h.Method.DeclaringType.Name == "Program");
            AppDomain.CurrentDomain.UnhandledException -= hooked;
            hooked(AppDomain.CurrentDomain, new UnhandledExceptionEventArgs(new InvalidDataException("front end crash"), true));
            Assert.Contains("front end crash", File.ReadAllText(Path.Combine(user, "crashlog.txt")));
        }

        /// <summary>
        /// The options list the display's modes (and leaving them stores the one picked). SDL's
        /// offscreen driver, with no display, lists none; a monitor lists at least its desktop's.
        /// </summary>
        static void ListTheDesktopModeWithoutADisplay()
        {
            var adapter = GraphicsAdapter.DefaultAdapter;
            if (adapter.SupportedDisplayModes.Any(mode => mode.Width >= GlobalShare.NativeResolution.X))
                return;
            var modes = Activator.CreateInstance(typeof(DisplayModeCollection), BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { new List<DisplayMode> { adapter.CurrentDisplayMode } }, null);
            typeof(GraphicsAdapter).GetField("_supportedDisplayModes", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(adapter, modes);
        }

        [Fact]
        public void OptionsApplyAtOnceAndAreSavedOnLeaving()
        {
            var graphics = (GraphicsDeviceManager)null;
            var script = new Script()
                .Then(ListTheDesktopModeWithoutADisplay)
                .Wait(0.6).Press(Keys.Z).Wait(1)
                .Press(Keys.Down).Press(Keys.Z)
                .Then(() => {
                    Assert.IsType<OptionsScreen>(Top);
                    graphics = (GraphicsDeviceManager)GlobalShare.Game.Services.GetService(typeof(IGraphicsDeviceManager));
                })
                // Controls: Move Up becomes W (which then moves up in the menus).
                .Press(Keys.Down, 3).Press(Keys.Z).Press(Keys.Z).Press(Keys.W).Press(Keys.Escape)
                // Audio: the sound volume one step down, at once.
                .Press(Keys.W, 2).Press(Keys.Z).Press(Keys.Left)
                .Then(() => Assert.Equal(0.95f, SoundHelper.UserVolume, 3))
                .Press(Keys.Escape)
                // Video: fullscreen on, at once, at the desktop's size.
                .Press(Keys.Down).Press(Keys.Z).Press(Keys.Down).Press(Keys.Right)
                .Then(() => {
                    Assert.True(graphics.IsFullScreen);
                    Assert.Equal(GlobalShare.DesktopResolution.X, graphics.PreferredBackBufferWidth);
                })
                // Back out: the settings are saved on their own thread, and the main menu shows.
                .Press(Keys.Escape).Press(Keys.Escape)
                .Then(() => Assert.IsType<MainMenu>(Top))
                .Press(Keys.Down, 2).Press(Keys.Z);
            RunProgram(script);
            Assert.True(GlobalShare.SaveLock.WaitOne(5000));

            var settings = File.ReadAllLines(Path.Combine(m_folder, "Chasm", "config.ini"));
            Assert.Contains("Mapping_MoveUp=W", settings);
            Assert.Contains("SoundVolume=0.95", settings);
            Assert.Contains("Fullscreen=1", settings);
        }

        #endregion

        #region The screens behind the main menu

        /// <summary>
        /// What the game's start leaves for the menus: the shipped settings plus the given lines,
        /// the user folder, the content and fonts, the Database, input from a keyboard already
        /// seen, the lifetime stats, the music player and the menu manager.
        /// </summary>
        void StartMenus(params string[] settings)
        {
            RunPendingFinalizers();
            File.WriteAllLines(Path.Combine(m_folder, "config.ini"),
                File.ReadAllLines(Path.Combine(Utility.GetDirectory(), "config.ini")).Concat(settings));
            ChasmGame.Platform = new FolderPlatform(m_folder);
            ChasmGame.Platform.Initialize(null);
            Directory.CreateDirectory(ChasmGame.Platform.ChasmUserSaveDir);
            ConfigReader.LoadConfig();
            if (ChasmGame.Consoled == null)
                typeof(ChasmGame).GetProperty("Consoled").SetValue(null, new ConsoleCommands(null));
            GlobalShare.Game = (ChasmGame)RuntimeHelpers.GetUninitializedObject(typeof(ChasmGame));
            var content = new DeviceContent();
            GlobalShare.SharedContent = GlobalShare.TileTextures = content;
            GlobalShare.AreaSoundContent = new SilentSoundContent();
            GlobalShare.WhitePixel = GraphicUtil.GeneratePixel(GlobalShare.GraphicsDevice, Color.White);
            GlobalShare.Font_Regular = GlobalShare.Font_Regular_Bold = content.Load<SpriteFont>("fonts/Font_Regular");
            GlobalShare.Font_Large = GlobalShare.Font_Large_Bold = content.Load<SpriteFont>("fonts/Font_Large");
            GlobalShare.Font_Small = GlobalShare.Font_BubbleNames = content.Load<SpriteFont>("fonts/Font_Small");
            ChasmGame.GameTime = new GameTime();
            Database.Load();
            GlobalShare.InputState = new InputState { InputType = InputType.Keyboard };
            GlobalShare.UserInfo = new UserInfo();
            GlobalShare.MusicPlayer = new Ghettoblaster();
            GlobalShare.World = null;
            GlobalShare.LocalPlayer = null;
            GlobalShare.Menus = new MenuManager();
        }

        /// <summary>
        /// Lets the render targets earlier tests dropped finish: their finalizers hand the GL work
        /// to the game's thread, where a running game's loop does it, and World's constructor
        /// waits for the finalizers on that thread.
        /// </summary>
        static void RunPendingFinalizers()
        {
            var runQueued = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static);
            GC.Collect();
            var finalized = System.Threading.Tasks.Task.Run(() => GC.WaitForPendingFinalizers());
            while (!finalized.Wait(1))
                runQueued.Invoke(null, null);
        }

        /// <summary>
        /// Menu frames with the keys held, as the game's loop runs them.
        /// </summary>
        static void Run(float seconds, params Keys[] keys)
        {
            var input = GlobalShare.InputState;
            for (float t = 0; t < seconds; t += 1 / 60f) {
                input.LastKeyboardState = input.CurrentKeyboardState;
                input.CurrentKeyboardState = new KeyboardState(keys);
                ChasmGame.GameTime = new GameTime(ChasmGame.GameTime.TotalGameTime + TimeSpan.FromSeconds(1 / 60f), TimeSpan.FromSeconds(1 / 60f));
                GlobalShare.Menus.Update(1 / 60f);
            }
        }

        /// <summary>
        /// A key down for one frame, then up for one.
        /// </summary>
        static void Press(Keys key, int times = 1)
        {
            for (int i = 0; i < times; i++) {
                Run(1 / 60f, key);
                Run(1 / 60f);
            }
        }

        /// <summary>
        /// A new game's state (the shipped overworld) in the slot, written as the new game wizard
        /// writes it; the file name defaults to the slot's.
        /// </summary>
        static WorldSaveState SaveGame(int slot, string name, string file = null, bool mortal = false)
        {
            var state = ChasmGame.GenerateNewWorldState();
            state.PlayerSaveData.Name = name;
            state.SaveSlot = slot;
            state.IsMortal = mortal;
            state.Save(file ?? state.Filename, null, true, false);
            return state;
        }

        static string SavedName(string file)
        {
            var state = WorldSaveState.Load(file);
            return state == null ? null : state.PlayerSaveData.Name;
        }

        [Fact]
        public void TheSlotGridSortsOutItsFilesAndLoadsOnlyALivingGame()
        {
            StartMenus("UseLoadingThread=0");
            string saves = ChasmGame.Platform.ChasmUserSaveDir;
            SaveGame(0, "ANA");
            SaveGame(0, "BEA", "beacopy.sav");
            var dead = SaveGame(3, "CID", mortal: true);
            GlobalShare.UserInfo.DeadGames.Add(dead.UniqueId);
            File.WriteAllText(Path.Combine(saves, "slot5.sav"), "not a save");

            GlobalShare.Menus.ShowSaveSlot(true);
            var screen = Assert.IsType<SaveSlotScreen>(Top);

            // The unreadable file goes to Old; the two files claiming slot 0 take slots 0 and 1.
            Assert.True(File.Exists(Path.Combine(saves, "Old", "slot5.sav")));
            Assert.False(File.Exists(Path.Combine(saves, "slot5.sav")));
            var first = screen.SelectedWorldState.PlayerSaveData.Name;
            Press(Keys.Right);
            Assert.Equal(new[] { "ANA", "BEA" }, new[] { first, screen.SelectedWorldState.PlayerSaveData.Name }.OrderBy(n => n));
            var living = screen.SelectedWorldState;

            // Slot 3 (row two) holds the dead Mortal game: confirm does not load it.
            Press(Keys.Left);
            Press(Keys.Down);
            Assert.Equal("CID", screen.SelectedWorldState.PlayerSaveData.Name);
            Press(Keys.Z);
            Assert.Same(screen, Top);

            // Slot 4 is empty: confirm opens the new game wizard at its name entry, and
            // cancelling that returns to the grid.
            Press(Keys.Right);
            Assert.Null(screen.SelectedWorldState);
            Press(Keys.Z);
            Assert.IsType<NameEntry>(Top);
            Press(Keys.Escape);
            Run(0.1f);
            Assert.IsType<SaveSlotScreen>(Top);

            // Slot 1: the loading screen, and the world built from that save.
            Press(Keys.Up);
            Press(Keys.Z);
            Assert.IsType<LoadingScreen>(Top);
            Assert.Equal(living.UniqueId, GlobalShare.WorldSaveState.UniqueId);
            Assert.NotNull(GlobalShare.World.OverWorldManager.StartingRoom);
        }

        [Fact]
        public void ASaveThatCannotBeOpenedHidesNoOtherSave()
        {
            StartMenus();
            SaveGame(0, "ANA");
            SaveGame(1, "BEA");

            // Each file in turn is held by another program while the grid loads; the other is
            // still listed, and the held one is left where it is.
            foreach (var held in new[] { 0, 1 }) {
                string file = Path.Combine(ChasmGame.Platform.ChasmUserSaveDir, "slot" + held + ".sav");
                using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    GlobalShare.Menus.ShowSaveSlot(true);
                var screen = Assert.IsType<SaveSlotScreen>(Top);
                var names = new List<string>();
                for (int slot = 0; slot < 2; slot++) {
                    names.Add(screen.SelectedWorldState == null ? null : screen.SelectedWorldState.PlayerSaveData.Name);
                    Press(Keys.Right);
                }
                Assert.Equal(held == 0 ? new[] { null, "BEA" } : new[] { "ANA", null }, names);
                Assert.Equal(held == 0 ? "ANA" : "BEA", SavedName("slot" + held + ".sav"));
            }
        }

        [Fact]
        public void ManagingASlotDeletesOnlyWhenConfirmedAndCopiesOnlyToAnEmptySlot()
        {
            StartMenus();
            SaveGame(0, "ANA");
            SaveGame(1, "BEA");
            GlobalShare.Menus.ShowSaveSlot(true);
            Press(Keys.Right);

            // Manage, Delete: "no" keeps the file, "yes" deletes it.
            Press(Keys.X);
            Run(0.1f);
            Press(Keys.Z);
            Assert.True(MenuManager.Confirmation.Active);
            Press(Keys.Escape);
            Assert.Equal("BEA", SavedName("slot1.sav"));
            Press(Keys.X);
            Run(0.1f);
            Press(Keys.Z);
            Press(Keys.Z);
            Assert.Null(SavedName("slot1.sav"));
            Assert.True(GlobalShare.SaveLock.WaitOne(0));

            // Manage, Copy from slot 0: not onto itself, onto the emptied slot 1.
            Press(Keys.Left);
            Press(Keys.X);
            Run(0.1f);
            Press(Keys.Down);
            Press(Keys.Z);
            Press(Keys.Z);
            Assert.Null(SavedName("slot1.sav"));
            Press(Keys.Right);
            Press(Keys.Z);
            Assert.Equal("ANA", SavedName("slot1.sav"));
            Assert.Equal("ANA", SavedName("slot0.sav"));
        }

        [Fact]
        public void AKeyIsRemappedOnlyToAFreeKeyAndInteractRestoresItsDefault()
        {
            StartMenus();
            var input = GlobalShare.InputState;
            GlobalShare.Menus.ShowOptions(true);
            // Controls, whose first row is Move Up; Change waits for a key.
            Press(Keys.Down, 3);
            Press(Keys.Z);
            Press(Keys.Z);
            Assert.True(MenuManager.Confirmation.Active);

            // Enter and a key already bound (Z, jump) are refused; Esc leaves the key as it was.
            Press(Keys.Enter);
            Press(Keys.Z);
            Assert.True(MenuManager.Confirmation.Active);
            Press(Keys.Escape);
            Assert.False(MenuManager.Confirmation.Active);
            Assert.Equal(Keys.Up, input.GetKey(InputAction.MoveUp));

            Press(Keys.Z);
            Press(Keys.W);
            Assert.False(MenuManager.Confirmation.Active);
            Assert.Equal(Keys.W, input.GetKey(InputAction.MoveUp));

            // Interact (the backdash key) puts the default back.
            Press(Keys.V);
            Assert.Equal(Keys.Up, input.GetKey(InputAction.MoveUp));
        }

        [Fact]
        public void TheSeedPadCopiesToAndPastesHexFromTheClipboard()
        {
            StartMenus();
            WorldSaveState started = null;
            GlobalShare.Menus.ShowNewGameWiz(state => started = state);
            // A one-letter name (A, then up and left onto End), then the Seed row.
            Press(Keys.Z);
            Press(Keys.Up);
            Press(Keys.Left);
            Press(Keys.Z);
            Press(Keys.Down);
            Press(Keys.Z);
            Assert.IsType<SeedEntry>(Top);
            string seed = SeedEntry.NameEntryBuilder.ToString();

            Run(1 / 60f, Keys.LeftControl, Keys.C);
            Run(1 / 60f);
            Assert.IsType<SeedEntry>(Top);
            Assert.Equal(seed, SDL2.SDL.SDL_GetClipboardText());

            // What is pasted keeps only its hex digits; End (down twice, then left) takes it.
            SDL2.SDL.SDL_SetClipboardText("1f-x2");
            Run(1 / 60f, Keys.LeftControl, Keys.V);
            Run(1 / 60f);
            Press(Keys.Down, 2);
            Press(Keys.Left);
            Press(Keys.Z);
            Press(Keys.Down, 2);
            Press(Keys.Z);
            Assert.Equal(0x1F2, started.Seed);
        }

        [Fact]
        public void ClearingMyStatsAsksThenZeroesAndSavesThem()
        {
            StartMenus();
            var user = GlobalShare.UserInfo;
            user.IncrementStat("EnemiesSlain");
            user.SetStat("GoldSpent", 300);
            user.Email = "fan@example.com";
            GlobalShare.Menus.ShowMainMenu();
            GlobalShare.Menus.ShowMyStats();

            Press(Keys.X);
            Press(Keys.Escape);
            Assert.Equal(300, user.GetStat("GoldSpent"));

            Press(Keys.X);
            Press(Keys.Z);
            Assert.Equal(0, user.GetStat("EnemiesSlain"));
            Assert.Equal(0, user.GetStat("GoldSpent"));
            Assert.Equal("", user.Email);
            var saved = new UserInfo();
            using (var reader = new BinaryReader(File.OpenRead(ChasmGame.Platform.ChasmUserInfoPath)))
                UserInfo.Load(saved, reader);
            Assert.Equal(0, saved.GetStat("GoldSpent"));
            Assert.Equal("", saved.Email);
        }

        [Fact]
        public void ABackerAddressIsKeptButValidatesToNoTierWithoutABackerList()
        {
            StartMenus();
            GlobalShare.UserInfo.Email = "fan@example.com";
            GlobalShare.UserInfo.BackerTeir = Tier.Tier4;
            GlobalShare.Menus.ShowMainMenu();
            GlobalShare.Menus.ShowMyProfile();

            // Change e-mail: the entry opens on the address; End (up from A, then left) takes it.
            Press(Keys.X);
            Assert.IsType<NameEntry>(Top);
            Press(Keys.Up);
            Press(Keys.Left);
            Press(Keys.Z);
            Run(0.1f);
            Assert.IsType<BackerRewards>(Top);
            Assert.Equal(Tier.None, GlobalShare.UserInfo.BackerTeir);
            var saved = new UserInfo();
            using (var reader = new BinaryReader(File.OpenRead(ChasmGame.Platform.ChasmUserInfoPath)))
                UserInfo.Load(saved, reader);
            Assert.Equal("fan@example.com", saved.Email);
            Assert.Equal(Tier.None, saved.BackerTeir);

            // The tome's placeholder names: "#" (first) files the one that starts with a digit; Down
            // picks A, whose names select browses; back returns to the letters, then closes it.
            Press(Keys.Escape);
            Run(0.1f);
            GlobalShare.Menus.ShowBackersTome();
            var names = (Chasm.Menus.UI.UIListView<string>)typeof(BackersTome).GetField("_names", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Top);
            Assert.Equal(new[] { "1st Placeholder Backer" }, names.Items);
            Press(Keys.Down);
            Press(Keys.Z);
            Assert.True(names.Enabled);
            Assert.Equal(new[] { "A Placeholder Backer", "Another Placeholder Backer" }, names.Items);
            Press(Keys.Escape, 2);
            Run(0.1f);
            Assert.IsType<MainMenu>(Top);
        }

        [Fact]
        public void InDemoModeTheMenuStartsTheTemplateWorldAndTheDemoScreenReturnsToIt()
        {
            StartMenus("DemoMode=1", "OverworldTemplate=overworld", "UseLoadingThread=0");
            GlobalShare.InputState.InputType = InputType.None;
            // What the game's constructor reads from the settings.
            typeof(ChasmGame).GetMethod("ApplyConfig", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Assert.True(GlobalShare.DemoMode);

            // The player's death in the demo: the game over animation, then the main menu.
            GlobalShare.Menus.ShowDemoScreen(true);
            Run(12f);
            Assert.IsType<MainMenu>(Top);

            // No press-any-button and no items: jump starts a new game of the template world.
            Run(1.1f);
            Press(Keys.Z);
            Assert.IsType<LoadingScreen>(Top);
            Assert.Equal("overworld", GlobalShare.WorldSaveState.OverworldFileName);
            Assert.True(GlobalShare.WorldSaveState.IsNewGame);
            Assert.NotNull(GlobalShare.World.OverWorldManager.StartingRoom);
        }

        #endregion
    }
}
