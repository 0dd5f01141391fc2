// The debug-only console commands compile where this is defined (the game's build leaves it out);
// it is defined here so that the test can register and run them.
#define DEBUG_COMMANDS_ENABLED

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using Chasm;
using Chasm.Audio;
using Chasm.Gameplay;
using Chasm.Gameplay.OverWorld;
using Chasm.Graphics;
using Chasm.Menus;
using Chasm.Reporting;
using Chasm.Scripting;
using Chasm.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Graphics;
using welsalor.common.Scripting;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Scripting.ScriptEditor;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A world with a room loaded: the managers a room's props, triggers and music call on.
    /// </summary>
    public class PropWorld : World
    {
        /// <summary>
        /// Each world gets fresh instances of these five managers. That way messages, effects,
        /// spawns and music requests from one test do not carry over into the next one's room.
        /// </summary>
        public PropWorld()
        {
            MessageDisplay = new MessageDisplayer();
            AnimatedEffectManager = new AnimatedEffectManager();
            SpawnManager = new SpawnManager();
            OverWorldManager = new OverWorldManager();
            MusicManager = new MusicManager();
        }
    }

    /// <summary>
    /// The PC platform (in-game banner) that also lists what it was asked to unlock.
    /// </summary>
    public class BannerPlatform : FolderPlatform
    {
        /// <summary>
        /// Ids are recorded in call order and repeats are kept. The achievement tests compare the
        /// exact sequence, so a second unlock of the same id would show up as an extra entry.
        /// </summary>
        public readonly List<string> Unlocked = new List<string>();

        public BannerPlatform(string folder) : base(folder)
        {
        }

        /// <summary>
        /// The id is listed before the base call. It therefore stays in the list even if the base
        /// unlock throws.
        /// </summary>
        public override void UnlockAchievement(Achievement ach)
        {
            Unlocked.Add(ach.Id);
            base.UnlockAchievement(ach);
        }
    }

    /// <summary>
    /// The game's own systems around play: gamepad rumble, music and sound, puzzle props and
    /// hazards, achievements and lifetime stats, room scripts, the developer console and the error
    /// and room-note reports.
    /// </summary>
    [Collection("Chasm statics")]
    public class SystemJobsTests : IDisposable
    {
        /// <summary>
        /// Each test class instance gets its own folder, named with a GUID in "N" form (32 hex
        /// digits, no dashes). Config files, saves and crash logs from different runs therefore
        /// never land in the same place.
        /// </summary>
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "chasm-systemjobs-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This is captured before any test changes it so that Dispose can put it back. If it was
        /// unset, this holds null, and setting null later removes the variable again.
        /// </summary>
        readonly string m_oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        /// <summary>
        /// xUnit builds a new instance for every test, so every test starts with an empty folder of
        /// its own.
        /// </summary>
        public SystemJobsTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        /// <summary>
        /// The tests share static state, and the shared collection keeps them from running in
        /// parallel. Every global flag a test may have flipped is put back here so the next test
        /// starts from defaults. These include demo mode, godmode from the console, IgnoreInput
        /// from the bell gate, and the volumes set to 0 and 0.5.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_oldDataHome);
            GlobalShare.Game = null;
            GlobalShare.DemoMode = false;
            GlobalShare.SendErrors = false;
            GlobalShare.Godmode = false;
            GlobalShare.FreezeHazards = false;
            GlobalShare.IgnoreInput = false;
            // SaveLock is left in its set state whatever a test did with it.
            GlobalShare.SaveLock.Set();
            SoundHelper.UserVolume = 1f;
            Ghettoblaster.UserVolume = 1f;
            // The folder is deleted recursively and last, after anything that might still point
            // into it has been reset.
            Directory.Delete(m_folder, true);
        }

        #region Set-up

        /// <summary>
        /// What start-up and a new game leave behind: the settings (every action mapped, plus the
        /// given lines), input, sound content, a camera, the world save, the lifetime stats, a
        /// world in play with its player, and a fresh script engine.
        /// </summary>
        PropWorld StartGame(params string[] settings)
        {
            // One "Mapping_<action>=Z" line is written for every InputAction name, then the
            // caller's own lines. For example, StartGame("MusicVolume=0.8") produces all the
            // mapping lines followed by MusicVolume=0.8.
            File.WriteAllLines(Path.Combine(m_folder, "config.ini"),
                Enum.GetNames(typeof(InputAction)).Select(a => "Mapping_" + a + "=Z").Concat(settings));
            // The platform is rooted at the folder that config.ini was just written to, and the
            // config is loaded only after the platform is initialized.
            ChasmGame.Platform = new BannerPlatform(m_folder);
            ChasmGame.Platform.Initialize(null);
            Directory.CreateDirectory(ChasmGame.Platform.ChasmUserSaveDir);
            ConfigReader.LoadConfig();
            GlobalShare.InputState = new InputState();

            // GetUninitializedObject makes a game object without running any constructor. Every
            // field holds its default except State, which the next line sets to Playing.
            GlobalShare.Game = (ChasmGame)RuntimeHelpers.GetUninitializedObject(typeof(ChasmGame));
            GlobalShare.Game.State = ChasmGame.GameState.Playing;
            GlobalShare.SharedContent = new SilentSoundContent();
            GlobalShare.AreaSoundContent = new SilentSoundContent();
            GlobalShare.Camera = new Camera2D(new Vector2(384, 216), null, null, null, null, null, null, null, null, 1f);
            // This font has one empty glyph, '?', which is also the default character, so any text
            // falls back to it.
            GlobalShare.Font_Large_Bold = new SpriteFont(null, new List<Rectangle> { Rectangle.Empty }, new List<Rectangle> { Rectangle.Empty },
                new List<char> { '?' }, 8, 0, new List<Vector3> { new Vector3(0, 6, 0) }, '?');

            // Each of these four keys gets a 16×16 atlas entry so that lookups find something. The
            // texture is null, so nothing can actually be drawn from them.
            foreach (string key in new[] { "UI/ui_hud_hpmp", "FX/fx_shadow", "Items/ui_icons", "UI/ui_hud_statuseffectbar" })
                Database.TextureAtlas[key] = new AtlasTexture(null, new Rectangle(0, 0, 16, 16));
            AddAnimation("ui_health", 1);
            AddAnimation("ui_magic", 1);

            // The save, the lifetime stats, the world and the player are all new for each game.
            // Tests can therefore count kills, stats and flags from zero.
            GlobalShare.WorldSaveState = new WorldSaveState();
            GlobalShare.UserInfo = new UserInfo();
            var world = new PropWorld();
            GlobalShare.World = world;
            GlobalShare.LocalPlayer = new Player();
            // What World.LoadCore registers for room scripts.
            ScriptEngine.Reset();
            // The script engine is static, so Reset drops what an earlier test registered. The
            // world is added before PreLoad and the player, message display and save after it.
            ScriptEngine.AddObject(world);
            ScriptEngine.PreLoad();
            ScriptEngine.AddObject(GlobalShare.LocalPlayer);
            ScriptEngine.AddObject(world.MessageDisplay);
            ScriptEngine.AddObject(GlobalShare.WorldSaveState);
            return world;
        }

        /// <summary>
        /// Any earlier entry under the key is replaced. Frames last 0.1 s each, so a 4-frame
        /// animation runs for 0.4 s.
        /// </summary>
        static void AddAnimation(string key, int frames)
        {
            Database.Animations[key] = new Animation2DInfo {
                Name = key,
                AtlasTexture = new AtlasTexture(null, new Rectangle(0, 0, 16, 16)),
                FrameSize = new Point(16, 16),
                TotalFrames = frames,
                TimePerFrame = 0.1f,
            };
        }

        /// <summary>
        /// A one-screen room of the given area whose constant layout holds the props and
        /// triggers, made current and activated the way the world changes into it.
        /// </summary>
        static RoomInstance EnterRoom(string area, IEnumerable<GenericProp> props, IEnumerable<Trigger> triggers = null,
            List<ScriptObject> scripts = null, IRoomBehavior behavior = null)
        {
            // The template's Id and Name are what room reports carry: the note test expects RoomId
            // 900 and RoomName "systemjobs_room". The instance's Id of 1 is the RoomId "1" in the
            // crash report.
            var template = new RoomTemplate(false) {
                Id = 900, Name = "systemjobs_room", Area = area, Width = 1, Height = 1,
                TileLayersBackground = new List<Layer>(), TileLayersForeground = new List<Layer>(),
                ConstantTemplate = new SpawnTemplate(), ScriptObjects = scripts, RoomBehavior = behavior,
            };
            template.ConstantTemplate.GenericProps = props.ToList();
            // A null trigger list becomes an empty one, so the layout never holds null.
            template.ConstantTemplate.Triggers = (triggers ?? new Trigger[0]).ToList();
            var room = new RoomInstance(template) { Id = 1, Area = area };
            room.Intialize();
            // Scripts are loaded after the room is built and before it becomes current and is
            // activated.
            ScriptEngine.Load();
            GlobalShare.World.CurrentRoom = room;
            room.Activate();
            return room;
        }

        /// <summary>
        /// The player standing on the ground at the point, pressing interact or not.
        /// </summary>
        static void StandAt(Vector2 position, bool interacting)
        {
            // Position, ground contact and standing state are all set together. The interaction
            // flag goes straight into the player's input, bypassing key mappings. A press is one
            // update with it true between updates with it false.
            var player = GlobalShare.LocalPlayer;
            player.PositionF = position;
            player.IsOnGround = true;
            player.Movement = MovementState.Standing;
            player.Input.IsInteracting = interacting;
        }

        static ConsoleCommands Console()
        {
            // Only the ordinary commands are registered here. Tests that need the debug commands
            // also call InitializeDebugCustomCammands, which exists only because of the define at
            // the top of the file.
            var console = new ConsoleCommands(null);
            console.InitializeCustomCommands();
            return console;
        }

        #endregion

        #region Rumble

        static int ActiveRumbles()
        {
            // The private static counter is read by reflection, with a null target because the
            // field is static. If the field were renamed, GetField would return null and this
            // would throw.
            return (int)typeof(RumbleManager).GetField("m_NumActiveRumbles", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        [Fact]
        public void NamedRumblesQueueOnlyForAGamepadWithRumbleOn()
        {
            StartGame("RumbleEnabled=1");
            // Init runs after the config is loaded, so it sees RumbleEnabled=1.
            RumbleManager.Init();
            var input = GlobalShare.InputState;

            // The keyboard is in use: an elevator's clank asks for a rumble and gets none.
            input.InputType = InputType.Keyboard;
            RumbleManager.Rumble("get_hit");
            Assert.Equal(0, ActiveRumbles());

            // On a gamepad one known rumble is queued. The unknown name adds nothing, so the count
            // is 1.
            input.InputType = InputType.Gamepad;
            RumbleManager.Rumble("get_hit");
            RumbleManager.Rumble("no_such_rumble");
            Assert.Equal(1, ActiveRumbles());
            // Another 30 requests make 31 in all, and the test expects the queue to stop at 20.
            for (int i = 0; i < 30; i++)
                RumbleManager.Rumble("get_hit");
            Assert.Equal(20, ActiveRumbles());

            // No pad answers on this machine: the frame's update drops the queue.
            RumbleManager.Update();
            Assert.Equal(0, ActiveRumbles());

            // Turned off in Options.
            input.RumbleEnabled = false;
            RumbleManager.Rumble("get_hit");
            Assert.Equal(0, ActiveRumbles());
        }

        #endregion

        #region Music and sound

        /// <summary>
        /// The music player is stepped in 0.1 s updates, with TotalGameTime at t and an elapsed
        /// time of 0.1 s. When a list is given, SystemVolume is recorded after each update so a
        /// fade's lowest point can be checked afterwards.
        /// </summary>
        static void PlayMusic(Ghettoblaster music, float seconds, List<float> volumes = null)
        {
            for (float t = 0; t < seconds; t += 0.1f) {
                music.Update(new GameTime(TimeSpan.FromSeconds(t), TimeSpan.FromSeconds(0.1)));
                if (volumes != null)
                    volumes.Add(Ghettoblaster.SystemVolume);
            }
        }

        [Fact]
        public void RoomMusicAndThePlayCommandFadeOverAndScriptsDuckIt()
        {
            StartGame("MusicVolume=0.8");
            var music = GlobalShare.MusicPlayer = new Ghettoblaster();
            music.LoadContent(new SilentSoundContent { RootDirectory = "Content" });
            // The MusicVolume=0.8 config line becomes the system volume as soon as the content is
            // loaded.
            Assert.Equal(0.8f, Ghettoblaster.SystemVolume);

            // Entering a Mines room queues the area's song from music.ser.
            MusicManager.Load().Play(new RoomInstance { Area = "Mines" });
            PlayMusic(music, 2f);
            Assert.Equal("mines", music.currentSong);

            // The console's play fades the song out, then fades the new one in to the user level.
            Console().RunCommand("play outpost");
            var volumes = new List<float>();
            // Half a second in, the old song is still fading out. After two more seconds the new
            // one plays. The recorded minimum below 0.15 shows the volume dipped close to silence
            // before climbing back to 0.8.
            PlayMusic(music, 0.5f, volumes);
            Assert.Equal("mines", music.currentSong);
            PlayMusic(music, 2f, volumes);
            Assert.Equal("outpost", music.currentSong);
            Assert.True(volumes.Min() < 0.15f);
            Assert.Equal(0.8f, Ghettoblaster.SystemVolume, 3);

            // A script ducks to a quarter of the user level over a second.
            music.FadeToTarget(1f, 0.25f);
            PlayMusic(music, 0.5f);
            // The target is a quarter of 0.8, which is 0.2, reached over one second. Halfway
            // through, a linear fade would be at 0.5, so the range 0.3 to 0.7 allows for the
            // fade's shape and the step size.
            Assert.InRange(Ghettoblaster.SystemVolume, 0.3f, 0.7f);
            PlayMusic(music, 1f);
            Assert.Equal(0.2f, Ghettoblaster.SystemVolume, 3);

            // With the music slider at zero a new song is only remembered.
            Ghettoblaster.UserVolume = 0f;
            music.PlaySong("altar");
            // At zero user volume the current song keeps its place and the new name is only stored
            // in SavedSong.
            Assert.Equal("outpost", music.currentSong);
            Assert.Equal("altar", music.SavedSong);
        }

        /// <summary>
        /// Sound content that lists what it loads and counts its unloads.
        /// </summary>
        sealed class CountingContent : SilentSoundContent
        {
            /// <summary>
            /// Every requested asset name is recorded in order, duplicates included, so a test can
            /// count how often one name was loaded.
            /// </summary>
            public readonly List<string> Loaded = new List<string>();
            public int Unloads;

            public override T Load<T>(string assetName)
            {
                // The name is recorded before the base load, so a load that throws is still
                // counted.
                Loaded.Add(assetName);
                return base.Load<T>(assetName);
            }

            public override void Unload()
            {
                Unloads++;
                base.Unload();
            }
        }

        [Fact]
        public void AnAreasSoundsComeFromTheAreaContentOnlyWhileInThatArea()
        {
            StartGame();
            var shared = new CountingContent();
            var area = new CountingContent();
            GlobalShare.SharedContent = shared;
            GlobalShare.AreaSoundContent = area;
            // The sounds are loaded only after both content managers are swapped for counting
            // ones, so every load goes through them. The Mines sound is expected not to be among
            // the shared loads.
            SoundHelper.LoadContent();
            const string minesSound = "audio/enemy/mines/silence";
            Assert.DoesNotContain(minesSound, shared.Loaded);

            EnterRoom("Outpost", new GenericProp[0]);
            EnterRoom("Mines", new GenericProp[0]);
            // Entering Outpost and then Mines loads the Mines sound exactly once, and from the
            // area content.
            Assert.Equal(1, area.Loaded.Count(name => name == minesSound));
            var sound = SoundHelper.GetSound(minesSound);
            // A second lookup returns the same instance, so the sound is cached rather than loaded
            // again.
            Assert.Same(sound, SoundHelper.GetSound(minesSound));

            // Elsewhere the area's content is unloaded and the name is a shared sound.
            EnterRoom("Catacombs", new GenericProp[0]);
            // Three rooms have been entered (Outpost, Mines and Catacombs), and the area content
            // is expected to have been unloaded once for each.
            Assert.Equal(3, area.Unloads);
            Assert.NotSame(sound, SoundHelper.GetSound(minesSound));

            // Back in the Mines it is loaded afresh.
            EnterRoom("Mines", new GenericProp[0]);
            // Back in the Mines, the name has been loaded a second time from the area content.
            Assert.Equal(2, area.Loaded.Count(name => name == minesSound));
            Assert.NotSame(sound, SoundHelper.GetSound(minesSound));
        }

        [Fact]
        public void ALoopingSoundFadesWithTheDistanceFromThePlayer()
        {
            StartGame();
            EnterRoom("Mines", new GenericProp[0]);
            // The player stands at (100, 100). The emitter's distances below are measured from
            // here.
            GlobalShare.LocalPlayer.PositionF = new Vector2(100, 100);
            // An elevator's clank: 0.8 at most, heard up to 400 px away.
            var emitter = new SoundEmitter("audio/prop/mines/silence", 0.8f, 0f, true, true, 400f);
            emitter.Loaded(true);

            // The emitter is 100 px away with a range of 400, so the volume is 0.8 × (1 − 100/400)
            // = 0.6.
            emitter.Update(0.016f, new Vector2(200, 100));
            Assert.Equal(0.6f, emitter.Volume, 3);
            // At 500 px the emitter is past the 400 px range, so it is silent.
            emitter.Update(0.016f, new Vector2(600, 100));
            Assert.Equal(0f, emitter.Volume);

            SoundHelper.UserVolume = 0.5f;
            emitter.Update(0.016f, new Vector2(200, 100));
            // The same 100 px gives 0.6, and halving the user volume makes it 0.3.
            Assert.Equal(0.3f, emitter.Volume, 3);
            emitter.Stop();
            Assert.False(emitter.IsPlaying);
        }

        #endregion

        #region Hazards

        /// <summary>
        /// What ChasmGame.LoadContent loads (the game's content on the tests' graphics device, the
        /// Database and the menus, as PlayerJobsTests does), then a world whose current room holds
        /// the props, with the player standing on its floor at the given point.
        /// </summary>
        Player InRoomWorld(Vector2 start, params GenericProp[] props)
        {
            // The game's shipped config.ini is copied in rather than a minimal one. File.Copy
            // would throw if a config were already there, which holds because these tests never
            // call StartGame.
            File.Copy(Path.Combine(Utility.GetDirectory(), "config.ini"), Path.Combine(m_folder, "config.ini"));
            ChasmGame.Platform = new FolderPlatform(m_folder);
            ChasmGame.Platform.Initialize(null);
            ConfigReader.LoadConfig();
            // As in StartGame, the game object is made with no constructor run. Only the fields
            // set below carry values.
            GlobalShare.Game = (ChasmGame)RuntimeHelpers.GetUninitializedObject(typeof(ChasmGame));
            var content = new DeviceContent();
            GlobalShare.SharedContent = content;
            GlobalShare.WhitePixel = GraphicUtil.GeneratePixel(GlobalShare.GraphicsDevice, Color.White);
            GlobalShare.BlackPixel = GraphicUtil.GeneratePixel(GlobalShare.GraphicsDevice, Color.Black);
            GlobalShare.Font_Regular = content.Load<SpriteFont>("fonts/Font_Regular");
            GlobalShare.Font_Regular_Bold = content.Load<SpriteFont>("fonts/Font_Regular_Bold");
            GlobalShare.Font_Large = content.Load<SpriteFont>("fonts/Font_Large");
            GlobalShare.Font_Large_Bold = content.Load<SpriteFont>("fonts/Font_Large_Bold");
            GlobalShare.Font_Small = content.Load<SpriteFont>("fonts/Font_Small");
            GlobalShare.Font_BubbleNames = content.Load<SpriteFont>("fonts/Font_BubbleNames");
            // A private static builder is invoked by reflection with the collision-mask texture
            // and the world tile size. Its result is cast to an array of 2D bool masks.
            GlobalShare.TileCollisionMasks = (bool[][,])typeof(ChasmGame).GetMethod("BuildCollisionMasks", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { content.Load<Texture2D>("textures/collisionmasks"), GlobalShare.WorldTileSize });
            GlobalShare.InputState = new InputState();
            ChasmGame.GameTime = new GameTime();
            Database.Load();
            Database.BuildTextureSlices();
            GlobalShare.UserInfo = new UserInfo();
            GlobalShare.MusicPlayer = new Ghettoblaster();
            GlobalShare.Menus = new MenuManager();
            GlobalShare.Game.State = ChasmGame.GameState.Playing;
            // The elapsed time per frame is fixed at one 60th of a second, the same step that Run
            // advances the game clock by.
            typeof(ChasmGame).GetProperty("ElapsedTime").SetValue(null, 1 / 60f);

            var world = new RoomWorld(new WorldSaveState { Seed = 1234 });
            var room = world.AddRoom(2, 1);
            // The new room's constant layout is replaced so that it holds only the given props and
            // no triggers. This happens before Intialize, so the room is built from it.
            room.Template.ConstantTemplate = new SpawnTemplate { GenericProps = props.ToList(), Triggers = new List<Trigger>() };
            room.Intialize();
            // The world moves straight into the room with the player placed at the start point.
            // The player returned below is the one left in GlobalShare by then.
            world.ChangeRoomImmediate(room, start);
            return GlobalShare.LocalPlayer;
        }

        /// <summary>
        /// Frames of the game's loop with no key held: the menus, then the world.
        /// </summary>
        static void Run(float seconds)
        {
            // Each pass is one 60th of a second, so Run(1/60f) is exactly one frame and Run(0.5f)
            // is about thirty.
            for (float t = 0; t < seconds; t += 1 / 60f) {
                // GameTime is advanced before the updates, so menus and world see the new total
                // time within the same frame.
                ChasmGame.GameTime = new GameTime(ChasmGame.GameTime.TotalGameTime + TimeSpan.FromSeconds(1 / 60f), TimeSpan.FromSeconds(1 / 60f));
                GlobalShare.Menus.Update(1 / 60f);
                GlobalShare.World.Update();
            }
        }

        [Fact]
        public void AnArrowTrapShootsThePlayerWhileHazardsAreNotFrozen()
        {
            // The trap sits at x 16, faces right toward the player at x 200, and fires once a
            // second. Sound is disabled because no sounds are loaded for it.
            var trap = new Chasm.Gameplay.Props.Catacombs.ArrowTrap {
                Id = 3, IsAlive = true, Facing = Direction.Right, FireRate = 1f, DisableSound = true, Position = new Vector2(16, 180),
            };
            var player = InRoomWorld(new Vector2(200, 150), trap);
            // Half a second passes before the HP snapshot so the player has settled on the floor
            // first.
            Run(0.5f);
            int hp = player.HPCurrent;

            GlobalShare.World.FreezeHazards(true);
            Run(3f);
            Assert.Equal(hp, player.HPCurrent);

            GlobalShare.World.FreezeHazards(false);
            // Three unfrozen seconds give the trap enough time to fire more than once, so at least
            // one arrow should land.
            Run(3f);
            Assert.True(player.HPCurrent < hp);
        }

        [Fact]
        public void ABouncerKeepsThrowingThePlayerUp()
        {
            // The bouncer is placed under the player's start point so that the first frame lands
            // the player on it.
            var player = InRoomWorld(new Vector2(200, 150), new Bouncer { Id = 4, IsAlive = true, Position = new Vector2(200, 176) });
            var heights = new List<float>();
            // One frame is run per sample, so 120 samples cover two seconds of heights.
            for (int frame = 0; frame < 120; frame++) {
                Run(1 / 60f);
                heights.Add(player.PositionF.Y);
            }
            // Standing on it at 168 the player is thrown some 150 px up, falls back and is thrown again.
            Assert.Equal(168f, heights[0]);
            Assert.True(heights.Min() < 20f);
            // The second half of the run still reaching above y 40 shows that the player was
            // thrown again, not just once.
            Assert.True(heights.Skip(60).Min() < 40f);
        }

        #endregion

        #region Achievements and lifetime stats

        static int Banners()
        {
            // The private banner list is read by reflection and counted through ICollection, so
            // its element type does not matter here.
            var field = typeof(MessageDisplayer).GetField("AcheivementMessages", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((System.Collections.ICollection)field.GetValue(GlobalShare.World.MessageDisplay)).Count;
        }

        [Fact]
        public void KillsUnlockAchievementsOnceWithABannerAndTheStatsAreKept()
        {
            StartGame();
            var platform = (BannerPlatform)ChasmGame.Platform;
            Assert.True(UserInfo.Load());
            var save = GlobalShare.WorldSaveState;
            // Large Needed values are given for both enemy types so the test controls the counts
            // from zero.
            save.EnemiesKilled[typeof(Bat)] = new EnemyCounter { Needed = 1000 };
            save.EnemiesKilled[typeof(Trell)] = new EnemyCounter { Needed = 1000 };

            // Ninety-nine bat kills unlock nothing. The 100th unlocks ACH_KILL_100, the 101st adds
            // no repeat, and the one Trell kill unlocks the boss achievement.
            for (int i = 0; i < 99; i++)
                save.KilledEnemy(typeof(Bat), false);
            Assert.Empty(platform.Unlocked);
            save.KilledEnemy(typeof(Bat), false);
            save.KilledEnemy(typeof(Bat), false);
            save.KilledEnemy(typeof(Trell), false);

            Assert.Equal(new[] { "ACH_KILL_100", "ACH_BOSS_KING" }, platform.Unlocked);
            Assert.Equal(2, Banners());
            // The lifetime stat counts every kill: 99 + 2 + 1 = 102.
            Assert.Equal(102, GlobalShare.UserInfo.GetStat("EnemiesSlain"));

            // The lifetime stats and unlocks are written to UserInfo.cfg and read back.
            GlobalShare.UserInfo.Save();
            Assert.True(UserInfo.Load());
            Assert.Equal(102, GlobalShare.UserInfo.GetStat("EnemiesSlain"));
            Assert.True(GlobalShare.UserInfo.GetAcheivement("ACH_KILL_100").IsUnlocked);
            Assert.False(GlobalShare.UserInfo.GetAcheivement("ACH_KILL_1000").IsUnlocked);
        }

        [Fact]
        public void AchievementsAreBlockedInDemoModeAndAfterCheats()
        {
            StartGame();
            var platform = (BannerPlatform)ChasmGame.Platform;
            UserInfo.Load();

            // Demo mode blocks the unlock. So does the disable_achievements flag in the world
            // save, which the cheat commands set.
            GlobalShare.DemoMode = true;
            GlobalShare.UserInfo.RegisterAchievement("ACH_GLADIATOR");
            GlobalShare.DemoMode = false;
            GlobalShare.WorldSaveState.SetBoolean("disable_achievements", true);
            GlobalShare.UserInfo.RegisterAchievement("ACH_GLADIATOR");
            Assert.Empty(platform.Unlocked);

            GlobalShare.WorldSaveState.SetBoolean("disable_achievements", false);
            // With the flag cleared the unlock goes through. The unknown id adds nothing, so the
            // list holds exactly one entry.
            GlobalShare.UserInfo.RegisterAchievement("ACH_GLADIATOR");
            GlobalShare.UserInfo.RegisterAchievement("ACH_NO_SUCH_ONE");
            Assert.Equal(new[] { "ACH_GLADIATOR" }, platform.Unlocked);
        }

        [Fact]
        public void WorldVariablesUnlockTheirAchievementOnTheNextUpdate()
        {
            StartGame();
            var platform = (BannerPlatform)ChasmGame.Platform;
            UserInfo.Load();
            var save = GlobalShare.WorldSaveState;
            // The first seven power-ups are set before the check runs. The eighth is set after it,
            // so the test can see the unlock wait for the next update.
            var powerUps = new[] { "pu_slide", "pu_ledgegrab", "pu_walljump", "pu_flip", "pu_parachute", "pu_snorkel", "pu_lantern" };

            foreach (var powerUp in powerUps)
                save.SetVarible(powerUp, 1);
            GlobalShare.UserInfo.Update(0.016f);
            Assert.Empty(platform.Unlocked);

            // The last power-up queues the check again; the side quests are still missing.
            save.SetVarible("pu_translationbook", 1);
            // Setting the variable only queues the check. Nothing unlocks until UserInfo.Update
            // runs.
            Assert.Empty(platform.Unlocked);
            GlobalShare.UserInfo.Update(0.016f);
            Assert.Equal(new[] { "ACH_100_POWER" }, platform.Unlocked);

            // Winning on Hard counts in HardGamesWon, and its achievement arrives on the next
            // update after the earlier one.
            save.Difficulty = Difficulty.Hard;
            GlobalShare.UserInfo.GameWon();
            GlobalShare.UserInfo.Update(0.016f);
            Assert.Equal(new[] { "ACH_100_POWER", "ACH_BEAT_HARD" }, platform.Unlocked);
            Assert.Equal(1, GlobalShare.UserInfo.GetStat("HardGamesWon"));
        }

        #endregion

        #region Room scripts

        static ScriptAction SetFlag(string name)
        {
            // The action calls SetBoolean on the world save with the value as the string "1". The
            // tests read it back as true with GetBoolValue.
            return new ScriptAction {
                ObjectId = -1, ObjectType = "Chasm.Gameplay.WorldSaveState", TypeName = "WorldSaveState",
                MethodName = "SetBoolean", Parameters = new object[] { name, "1" },
            };
        }

        static ScriptEvent OnTrigger(string trigger, ScriptConditions conditions)
        {
            // ObjectId 5 matches the Trigger(5) in the script test, and MethodName is the trigger
            // event the conditions run on.
            var e = new ScriptEvent { ObjectId = 5, ObjectType = "Chasm.Scripting.Trigger", TypeName = "Trigger", MethodName = trigger };
            e.Conditions.Add(conditions);
            return e;
        }

        [Fact]
        public void ARoomScriptRunsOnEnterActivateAndExit()
        {
            StartGame();
            // The room's script, as the editor lays it out: entering and leaving set a flag, and
            // using the trigger opens the door if the key is owned, else says it is locked.
            var script = new ScriptObject();
            var enter = new ScriptConditions();
            enter.Actions.Add(SetFlag("room_entered"));
            var exit = new ScriptConditions();
            exit.Actions.Add(SetFlag("room_left"));
            var use = new ScriptConditions();
            use.Conditions.Add(new ConditionDefinition {
                ObjectId = -1, ObjectType = "Chasm.Gameplay.WorldSaveState", TypeName = "WorldSaveState",
                Property = "GetBoolVarible", Operator = "==", Value = true, Parameters = new object[] { "has_key" },
                ConditionType = ConditionType.Method,
            });
            use.Actions.Add(SetFlag("door_open"));
            use.ElseActions.Add(SetFlag("door_locked"));
            script.Triggers.Add(OnTrigger("OnEnter", enter));
            script.Triggers.Add(OnTrigger("OnActivate", use));
            script.Triggers.Add(OnTrigger("OnExit", exit));
            // The bounds span x 100 to 140 and y 60 to 100. A player at (120, 90) is inside them,
            // while players at (20, 90) and (300, 90) are outside.
            var trigger = new Trigger(5) { TriggerEnabled = true, Bounds = new Rectangle(100, 60, 40, 40) };

            var room = EnterRoom("Mines", new GenericProp[0], new[] { trigger }, new List<ScriptObject> { script });
            var save = GlobalShare.WorldSaveState;

            // Standing outside the bounds runs no OnEnter, so the flag stays unset.
            StandAt(new Vector2(20, 90), false);
            room.Update(0.016f);
            Assert.False(save.GetBoolValue("room_entered"));

            StandAt(new Vector2(120, 90), false);
            room.Update(0.016f);
            Assert.True(save.GetBoolValue("room_entered"));

            // The interaction press runs OnActivate. has_key is not yet set, so the else action
            // marks the door locked and does not open it.
            StandAt(new Vector2(120, 90), true);
            room.Update(0.016f);
            Assert.True(save.GetBoolValue("door_locked"));
            Assert.False(save.GetBoolValue("door_open"));

            save.SetBoolean("has_key", true);
            // One update without interacting comes first, so the next update is a fresh press.
            // This time has_key holds and the door opens.
            StandAt(new Vector2(120, 90), false);
            room.Update(0.016f);
            StandAt(new Vector2(120, 90), true);
            room.Update(0.016f);
            Assert.True(save.GetBoolValue("door_open"));

            Assert.False(save.GetBoolValue("room_left"));
            // Stepping out of the bounds runs OnExit.
            StandAt(new Vector2(300, 90), false);
            room.Update(0.016f);
            Assert.True(save.GetBoolValue("room_left"));
        }

        #endregion

        #region Puzzles

        [Fact]
        public void ASwitchNeedsItsWorldStateAndStaysOnThroughItsSaveFlag()
        {
            StartGame();
            var template = new Switch {
                Id = 7, IsAlive = true, Position = new Vector2(100, 60), CollisionBox = new Rectangle(0, 0, 32, 40),
                SaveActiveKey = "mines_lever", AutoSetKey = true, RequiredWorldStates = new List<string> { "mines_power" },
            };
            var room = EnterRoom("Mines", new[] { template });
            var lever = room.GetFirstProp<Switch>();
            // The room builds its own prop from the template rather than using the template
            // object, so state checks must go through the room's copy.
            Assert.NotSame(template, lever);
            var save = GlobalShare.WorldSaveState;

            // Without power it stays off.
            Use(room, lever);
            // Without mines_power the press neither activates the switch nor writes its save key.
            Assert.False(lever.IsActivated);
            Assert.False(save.GetBoolValue("mines_lever"));

            save.SetVarible("mines_power", 1);
            Use(room, lever);
            Assert.True(lever.IsActivated);
            Assert.True(save.GetBoolValue("mines_lever"));

            // Coming back (or loading the save) builds the room again: the flag keeps it on.
            ScriptEngine.Reset();
            // Rebuilding from the same template after a script-engine reset makes a new switch.
            // The saved mines_lever flag is what turns it on.
            room = EnterRoom("Mines", new[] { template });
            Assert.True(room.GetFirstProp<Switch>().IsActivated);
        }

        [Fact]
        public void ASwitchUsedBeforeItsWorldStateIsMetCanStillBeUsedAfterwards()
        {
            StartGame();
            var template = new Switch {
                Id = 7, IsAlive = true, Position = new Vector2(100, 60), CollisionBox = new Rectangle(0, 0, 32, 40),
                RequiredWorldStates = new List<string> { "mines_power" },
            };
            var room = EnterRoom("Mines", new[] { template });
            var lever = room.GetFirstProp<Switch>();
            // What a gate or room script hangs on the switch, with no save key of its own.
            int opened = 0;
            // The handler counts each activation. This shows that a refused press does not fire it
            // and that a later press fires it exactly once.
            lever.OnActivate += () => opened++;

            Use(room, lever);
            Assert.False(lever.IsActivated);
            Assert.Equal(0, opened);

            GlobalShare.WorldSaveState.SetVarible("mines_power", 1);
            Use(room, lever);
            Assert.True(lever.IsActivated);
            Assert.Equal(1, opened);
        }

        /// <summary>
        /// Walking up to the prop, one press of interact there, then letting go.
        /// </summary>
        static void Use(RoomInstance room, GenericProp prop)
        {
            // The player stands at the prop's bottom centre, 2 px above its bottom edge, for three
            // updates: released, pressed, released. That is a single fresh press.
            foreach (bool interacting in new[] { false, true, false }) {
                StandAt(new Vector2(prop.Bounds.Center.X, prop.Bounds.Bottom - 2), interacting);
                room.Update(0.016f);
            }
        }

        [Fact]
        public void AWallLeverSetsItsFlagOncePulledAndStaysPulled()
        {
            StartGame();
            // The pull has 4 frames at 0.1 s, so it lasts 0.4 s. The 40 updates of 0.016 s below
            // cover 0.64 s.
            AddAnimation("prop_walllever_mines_flash", 2);
            AddAnimation("prop_walllever_mines_pull", 4);
            var template = new WallLever { Id = 8, IsAlive = true, Position = new Vector2(100, 60), CollisionBox = new Rectangle(0, 0, 16, 40), SaveActiveKey = "mines_gate" };
            var room = EnterRoom("Mines", new[] { template });
            var lever = room.GetFirstProp<WallLever>();

            Use(room, lever);
            // Right after the press the lever is still pulling, and the flag is not written until
            // the pull finishes.
            Assert.Equal(WallLever.WallLeverState.Pulling, lever.State);
            Assert.False(GlobalShare.WorldSaveState.GetBoolValue("mines_gate"));
            for (int i = 0; i < 40; i++)
                room.Update(0.016f);
            Assert.Equal(WallLever.WallLeverState.Pulled, lever.State);
            Assert.True(GlobalShare.WorldSaveState.GetBoolValue("mines_gate"));

            ScriptEngine.Reset();
            lever = EnterRoom("Mines", new[] { template }).GetFirstProp<WallLever>();
            Assert.Equal(WallLever.WallLeverState.Pulled, lever.State);
            // Rebuilt from its saved flag, the lever starts pulled and can no longer be used.
            Assert.False(lever.CanActivate);
        }

        [Fact]
        public void RingingTheSeededMelodyOpensTheKeepGate()
        {
            StartGame();
            for (int i = 1; i <= 4; i++)
                AddAnimation("prop_keep_bell" + i, 1);
            AddAnimation("bg_keep_secretdoor", 1);
            // The melody the world's seed chose: 2, 4, 1.
            var save = GlobalShare.WorldSaveState;
            // The count of rings and the three notes are set directly in the world save.
            save.SetVarible("keep_bell_rings", 3);
            save.SetVarible("keep_bell_0", 2);
            save.SetVarible("keep_bell_1", 4);
            save.SetVarible("keep_bell_2", 1);
            // Bell i holds Value i and is added in order. The ringing below indexes bells[note -
            // 1] on the expectation that GetProps returns them in this same order.
            var props = new List<GenericProp> {
                new VerticalDoor { Id = 20, IsAlive = true, Position = new Vector2(186, 100) },
                new SecretDoor { Id = 21, IsAlive = true, Position = new Vector2(300, 100) },
                new SoundProp { Id = 22, Sound = "audio/prop/keep/bells" },
            };
            for (int i = 1; i <= 4; i++)
                props.Add(new Bell { Id = 10 + i, Value = i, Position = new Vector2(40 * i, 80) });
            var room = EnterRoom("Keep", props, behavior: new KeepBelltowerRoom());
            var bells = room.GetProps<Bell>();

            // Ringing 2, 4, 2 does not match. Adding 4 and 1 makes the last three rings 2, 4, 1,
            // which opens the gate, so the test expects a mismatch not to need a fresh start.
            foreach (int note in new[] { 2, 4, 2 })
                Use(room, bells[note - 1]);
            Assert.False(save.GetBoolValue("keep_maingate"));

            foreach (int note in new[] { 4, 1 })
                Use(room, bells[note - 1]);
            Assert.True(save.GetBoolValue("keep_maingate"));
            // Opening the gate leaves input ignored. Dispose clears this flag for the next test.
            Assert.True(GlobalShare.IgnoreInput);
        }

        #endregion

        #region Developer console

        [Fact]
        public void CheatCommandsWorkOnlyInAGameAndTurnAchievementsOff()
        {
            StartGame();
            var console = Console();
            var player = GlobalShare.LocalPlayer;
            var save = GlobalShare.WorldSaveState;
            player.HPCurrent = 1;

            // Outside a room the refill neither heals nor marks the save, so achievements stay
            // allowed.
            console.RunCommand("refill");
            Assert.Equal(1, player.HPCurrent);
            Assert.False(save.GetBoolValue("disable_achievements"));

            // In a room the refill restores HP to HPMax and sets disable_achievements on the
            // current save.
            EnterRoom("Mines", new GenericProp[0]);
            console.RunCommand("refill");
            Assert.Equal(player.HPMax, player.HPCurrent);
            Assert.True(save.GetBoolValue("disable_achievements"));

            // A new save is swapped in so that godmode is seen setting the flag on its own.
            GlobalShare.WorldSaveState = save = new WorldSaveState();
            console.RunCommand("godmode");
            Assert.True(GlobalShare.Godmode);
            Assert.True(save.GetBoolValue("disable_achievements"));

            var world = GlobalShare.World;
            console.RunCommand("freeze");
            Assert.True(world.Frozen);
            // "slow all" slows the player too. A plain "slow" sets 0.1 with the player unaffected,
            // and two more plain slows bring the time back to 0.
            console.RunCommand("slow all");
            Assert.Equal(0.05f, world.SlowTime);
            Assert.True(world.SlowPlayer);
            console.RunCommand("slow");
            Assert.Equal(0.1f, world.SlowTime);
            Assert.False(world.SlowPlayer);
            console.RunCommand("slow");
            console.RunCommand("slow");
            Assert.Equal(0f, world.SlowTime);
        }

        [Fact]
        public void DebugCommandsSetVariablesStatsAndThePlayer()
        {
            StartGame();
            UserInfo.Load();
            var console = Console();
            console.InitializeDebugCustomCammands();

            // Each line goes through the debug commands: a world variable, a lifetime stat, gold,
            // max HP, godmode and hardcore mode.
            console.RunCommand("set variable mines_power 3");
            console.RunCommand("set stat Deaths 4");
            console.RunCommand("set player gold 250");
            // Setting max HP to 40 also leaves current HP at 40.
            console.RunCommand("set player maxhp 40");
            console.RunCommand("set godmode on");
            console.RunCommand("hardcore");

            Assert.Equal(3, GlobalShare.WorldSaveState.GetValue("mines_power"));
            Assert.Equal(4, GlobalShare.UserInfo.GetStat("Deaths"));
            Assert.Equal(250, GlobalShare.LocalPlayer.Stats.Gold);
            Assert.Equal(40, GlobalShare.LocalPlayer.HPCurrent);
            Assert.True(GlobalShare.Godmode);
            Assert.True(GlobalShare.WorldSaveState.IsMortal);
            // Godmode accepts both "on" and "0" as values, turning it on and off.
            console.RunCommand("set godmode 0");
            Assert.False(GlobalShare.Godmode);
        }

        #endregion

        #region Reports

        /// <summary>
        /// A report service on this machine: it answers every POST with "0" and keeps the path
        /// and the body.
        /// </summary>
        sealed class ReportService : IDisposable
        {
            /// <summary>
            /// The listener runs on the loopback address at a port found free just before, and it
            /// is closed in Dispose.
            /// </summary>
            readonly HttpListener m_listener = new HttpListener();
            /// <summary>
            /// Each entry is the HTTP method and path, paired with the "value" property of the JSON
            /// body. The list is locked while adding because answers arrive on callback threads.
            /// </summary>
            public readonly List<KeyValuePair<string, JsonElement>> Received = new List<KeyValuePair<string, JsonElement>>();
            public readonly string Url;

            public ReportService()
            {
                // Binding a TcpListener to port 0 makes the system pick a free port. The port is
                // read and the probe stopped so the HTTP listener can take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port;
                // HttpListener prefixes must end with a slash, so the base URL gets one here.
                m_listener.Prefixes.Add(Url + "/");
                m_listener.Start();
                // A single pending request is armed. Each answer re-arms it after replying, so
                // requests are handled one after another.
                m_listener.BeginGetContext(Answer, null);
            }

            void Answer(IAsyncResult result)
            {
                HttpListenerContext context;
                // After Close the pending call ends by throwing. Returning here ends the chain of
                // answers.
                try {
                    context = m_listener.EndGetContext(result);
                } catch (Exception) {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // The root element is cloned so it remains usable after the parsed document goes
                // out of scope.
                lock (Received)
                    Received.Add(new KeyValuePair<string, JsonElement>(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath,
                        JsonDocument.Parse(body).RootElement.GetProperty("value").Clone()));
                // Every request gets the reply "0", with its length set before the body is
                // written.
                var reply = Encoding.UTF8.GetBytes("0");
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
                m_listener.BeginGetContext(Answer, null);
            }

            public void Dispose()
            {
                m_listener.Close();
            }
        }

        [Fact]
        public void ACrashIsLoggedAndOnlyTheFirstIsReportedUnlessForced()
        {
            // The service is disposed at the end of the block. After that, nothing listens at its
            // URL.
            using (var service = new ReportService()) {
                StartGame("ServiceURL=" + service.Url, "username=tester");
                // The data home is redirected into the test folder, where the crash log is then
                // expected under Chasm/crashlog.txt.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_folder);
                // The private static flag is reset by reflection so that an earlier test's report
                // cannot suppress this one.
                typeof(NetSystem).GetField("reported", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
                GlobalShare.SendErrors = true;
                EnterRoom("Mines", new GenericProp[0]);

                ChasmGame.Platform.UnhandledException(new InvalidOperationException("first crash"));
                ChasmGame.Platform.UnhandledException(new InvalidOperationException("second crash"));

                // The second crash is still written to the log even though it is not sent.
                Assert.Contains("second crash", File.ReadAllText(Path.Combine(m_folder, "Chasm", "crashlog.txt")));
                // Only one report is read, with no wait, so the first crash is expected to be
                // delivered by the time UnhandledException returns.
                var report = Assert.Single(service.Received);
                Assert.Equal("POST /Bugs/SendException", report.Key);
                Assert.Equal("first crash", report.Value.GetProperty("Message").GetString());
                // Email comes from the username config line, and RoomId is the room instance's Id
                // of 1, sent as a string.
                Assert.Equal("tester", report.Value.GetProperty("Email").GetString());
                Assert.Equal("1.031", report.Value.GetProperty("Build").GetString());
                Assert.Equal("1", report.Value.GetProperty("RoomId").GetString());

                // The console's nettest forces one more.
                Console().RunCommand("nettest");
                // nettest sends another report even though a crash has already been reported.
                Assert.Equal(2, service.Received.Count);
                Assert.StartsWith("Test Error:", service.Received[1].Value.GetProperty("Message").GetString());
            }
        }

        [Fact]
        public void RoomNotesAndTheBenchmarkGoToTheServiceAndAFailedSendIsLogged()
        {
            // netLog.txt sits in the game's own directory, not in the test folder, so the test
            // deletes it itself.
            string netLog = Path.Combine(Utility.GetDirectory(), "netLog.txt");
            using (var service = new ReportService()) {
                StartGame("ServiceURL=" + service.Url);
                EnterRoom("Mines", new GenericProp[0]);
                var console = Console();
                console.InitializeDebugCustomCammands();

                // The double space in the command disappears from the sent note: "door  does not
                // open" arrives as "door does not open".
                console.RunCommand("note door  does not open");

                var note = Assert.Single(service.Received);
                Assert.Equal("POST /Bugs/SendRoomNote", note.Key);
                Assert.Equal("door does not open", note.Value.GetProperty("Note").GetString());
                // The template's Id of 900 and its name are what the note sends, not the instance
                // Id of 1.
                Assert.Equal(900, note.Value.GetProperty("RoomId").GetInt32());
                Assert.Equal("systemjobs_room", note.Value.GetProperty("RoomName").GetString());
                // With no username in the config, Email is the machine name and the user name
                // joined by a colon.
                Assert.Equal(Environment.MachineName + ":" + Environment.UserName, note.Value.GetProperty("Email").GetString());

                // The benchmark payload goes on its own thread; zero counts are left out.
                var state = GlobalShare.WorldSaveState;
                // Kills is the only player stat set, so of the player stats only player_stat_Kills
                // is expected in the payload.
                state.PlayerSaveData.Stats.Kills = 3;
                state.LastKnownArea = "Mines";
                state.EnemiesKilled[typeof(Bat)] = new EnemyCounter { Current = 2 };
                // The Ghost counter is left at zero, so no column for it should be sent.
                state.EnemiesKilled[typeof(Ghost)] = new EnemyCounter();
                NetSystem.GeneratePayLoad(state);
                // The payload is sent on another thread, so the test polls up to 100 times at 50
                // ms, at most five seconds, for the second entry.
                for (int wait = 0; wait < 100 && service.Received.Count < 2; wait++)
                    Thread.Sleep(50);
                Assert.Equal("POST /Bugs/ChasmBenchmark", service.Received[1].Key);
                var payload = service.Received[1].Value;
                Assert.Equal("Anonymous", payload.GetProperty("PCName").GetString());
                // The int columns are turned into a dictionary keyed by column name. A duplicate
                // column would make ToDictionary throw.
                var ints = payload.GetProperty("IntData").EnumerateArray().ToDictionary(d => d.GetProperty("Column").GetString(), d => d.GetProperty("Value").GetInt32());
                Assert.Equal(3, ints["player_stat_Kills"]);
                Assert.Equal(2, ints["Enemy_Bat_KLD"]);
                Assert.False(ints.ContainsKey("Enemy_Ghost_KLD"));
                // Gold was never set, so at zero its column is left out like the Ghost count.
                Assert.False(ints.ContainsKey("player_stat_Gold"));
                Assert.Contains(payload.GetProperty("StringData").EnumerateArray(),
                    d => d.GetProperty("Column").GetString() == "world_LastArea" && d.GetProperty("Value").GetString() == "Mines");
            }
            // The service is gone: the failure is written to netLog.txt beside the game.
            File.Delete(netLog);
            // Nothing listens at the configured URL any more, so this note's send fails and the
            // failure is expected to create netLog.txt.
            Console().RunCommand("note nobody listens");
            Assert.True(File.Exists(netLog));
            // The log is deleted before and after, so the existence check sees only this run's
            // file and none is left behind.
            File.Delete(netLog);
        }

        #endregion
    }
}
