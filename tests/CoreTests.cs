/*
 * Tests the start-up settings and the loading thread's manager against a temporary folder that
 * each test creates and deletes. FolderPlatform points the PC platform's settings, user and save
 * paths into that folder. StartSettings then loads the default settings and the user settings in
 * the game's order, after which a new InputState reads its key mapping from them. Being in the
 * "Chasm statics" xUnit collection keeps these tests from running in parallel with others in it
 * that share ChasmGame.Platform and ConfigReader's statics.
 */
using System;
using System.IO;
using System.Linq;
using Chasm;
using Chasm.Platforms;
using Chasm.UpdateSystems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The PC platform with its default and user settings files in a folder of the test's own.
    /// </summary>
    public class FolderPlatform : PCPlatform
    {
        readonly string m_folder;

        public FolderPlatform(string folder)
        {
            m_folder = folder;
        }

        /// <summary>
        /// The graphics argument is not used, so the tests pass null; only the user folder is
        /// created here, not its Saves folder.
        /// </summary>
        public override bool Initialize(GraphicsDeviceManager graphics)
        {
            _chasmDefaultSettingsPath = Path.Combine(m_folder, "config.ini");
            _chasmUserDir = Path.Combine(m_folder, "user");
            Directory.CreateDirectory(_chasmUserDir);
            _chasmUserSettingsPath = Path.Combine(_chasmUserDir, "config.ini");
            _chasmUserSaveDir = Path.Combine(_chasmUserDir, "Saves");
            _chasmUserInfoPath = Path.Combine(_chasmUserSaveDir, "UserInfo.cfg");
            return true;
        }
    }

    /// <summary>
    /// The start-up's settings and key mapping, and the world build's loading thread.
    /// </summary>
    [Collection("Chasm statics")]
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own fresh GUID-named
        /// folder.
        /// </summary>
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "chasm-core-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// One line per mapped action; the unmapped-action test drops the Map line from this set to
        /// make the input set-up fail.
        /// </summary>
        static readonly string[] Mappings =
        {
            "Mapping_MoveLeft=Left", "Mapping_MoveRight=Right", "Mapping_MoveUp=Up", "Mapping_MoveDown=Down",
            "Mapping_Jump=Z", "Mapping_LeftHand=X", "Mapping_RightHand=C", "Mapping_Backdash=V",
            "Mapping_CharacterMenu=Enter", "Mapping_Map=Tab", "Mapping_BumperLeft=A", "Mapping_BumperRight=S",
        };

        public CoreTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// What the game's constructor does before it reads the keyboard mapping.
        /// </summary>
        void StartSettings()
        {
            // The platform must be set and initialized before LoadConfig reads its paths, and the
            // user settings load after the defaults so that they override them.
            ChasmGame.Platform = new FolderPlatform(m_folder);
            ChasmGame.Platform.Initialize(null);
            ConfigReader.LoadConfig();
            ConfigReader.LoadUserConfig();
        }

        [Fact]
        public void FirstStartMapsTheDefaultKeysAndWritesTheUserSettings()
        {
            // The defaults hold a comment line, a cmd line and a non-English language, so the test
            // can check what is collected as a command and what the user file gets.
            File.WriteAllLines(Path.Combine(m_folder, "config.ini"),
                Mappings.Concat(new[] { "// comment", "MusicVolume=0.5", "cmd=reveal", "Language=German" }));

            StartSettings();
            var input = new InputState();

            Assert.Equal(Keys.Z, input.GetKey(InputAction.Jump));
            Assert.Equal(Keys.Tab, input.GetKey(InputAction.Map));
            Assert.Equal(new[] { "reveal" }, ConfigReader.Commands);
            // No user file yet: it is written, with the language forced to English.
            var written = File.ReadAllLines(Path.Combine(m_folder, "user", "config.ini"));
            Assert.Contains("Mapping_Jump=Z", written);
            Assert.Contains("MusicVolume=0.5", written);
            Assert.Contains("Language=English", written);
        }

        [Fact]
        public void UserSettingsOverrideTheDefaultsButNotTheServiceAddress()
        {
            File.WriteAllLines(Path.Combine(m_folder, "config.ini"),
                Mappings.Concat(new[] { "ServiceURL=http://localhost/", "Language=English" }));
            Directory.CreateDirectory(Path.Combine(m_folder, "user"));
            File.WriteAllLines(Path.Combine(m_folder, "user", "config.ini"),
                new[] { "Mapping_Jump=Space", "ServiceURL=http://elsewhere/", "Language=English" });

            StartSettings();
            var input = new InputState();

            Assert.Equal(Keys.Space, input.GetKey(InputAction.Jump));
            Assert.Equal(Keys.X, input.GetKey(InputAction.LeftHand));
            // Jump comes from the user file, but the service address stays the default one
            // although the user file gives another.
            Assert.Equal("http://localhost/", ConfigReader.ReadString("ServiceURL"));
        }

        [Fact]
        public void AnUnmappedActionStopsTheInputSetup()
        {
            File.WriteAllLines(Path.Combine(m_folder, "config.ini"),
                Mappings.Where(m => !m.StartsWith("Mapping_Map=")).Concat(new[] { "Language=English" }));

            StartSettings();

            // ThrowsAny passes for ArgumentException or any type derived from it.
            Assert.ThrowsAny<ArgumentException>(() => new InputState());
        }

        [Fact]
        public void TheLoadingThreadHandsItsOutcomeBackOnUpdate()
        {
            var manager = new AsyncOperationManager();
            GenericResult built = new GenericResult(), failed = new GenericResult();
            int builtCalls = 0;
            // builtCalls shows that the completion callback runs exactly once, not once per
            // Update.
            manager.AddPending(() => { }, r => { built = r; builtCalls++; });
            manager.AddPending(() => { throw new InvalidDataException("bad overworld"); }, r => failed = r);

            // At most 500 frames; the 1 ms sleep gives the worker thread time to finish between
            // the Update calls that hand back its results.
            for (int frame = 0; frame < 500 && manager.IsBusy; frame++) {
                manager.Update();
                System.Threading.Thread.Sleep(1);
            }

            Assert.False(manager.IsBusy);
            Assert.True(built.Success);
            Assert.Equal(1, builtCalls);
            // The thrown InvalidDataException is caught and passed to the callback in the result,
            // not raised on this thread.
            Assert.True(failed.Failed);
            Assert.IsType<InvalidDataException>(failed.Ex);
        }
    }
}
