/*
 * Runs the game's own loaders against the shipped config.ini and database files in the test output
 * folder. Each test works in a fresh temporary folder, which Dispose deletes along with the
 * GlobalShare.Game reference. The tests set game-wide statics in order: the platform on the temp
 * folder, Initialize, the config load, then a ChasmGame made without its constructor, content that
 * yields no textures, and fonts built from plain rectangles, before Database.Load. The class
 * shares the Chasm statics collection with other tests that use these statics, so they do not run
 * at the same time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Chasm;
using Chasm.Gameplay;
using Chasm.Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using welsalor.common;
using welsalor.common.CSVProcessor;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The shipped default settings and data tables, read by the game's own loaders.
    /// </summary>
    [Collection("Chasm statics")]
    public class DataTests : IDisposable
    {
        /// <summary>
        /// A Guid in "N" format (32 hex digits) names a separate folder for each test instance.
        /// </summary>
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "chasm-data-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Textures and fonts without a graphics device: blank.
        /// </summary>
        class DeviceFreeContent : SilentSoundContent
        {
            public override T Load<T>(string assetName)
            {
                // Texture requests give null; every other asset type goes through the base content
                // class.
                return typeof(T) == typeof(Texture2D) ? default(T) : base.Load<T>(assetName);
            }
        }

        public DataTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            GlobalShare.Game = null;
            // Recursive, so the copied config and any saved tables and user folders go with it.
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void TheShippedConfigAndTablesStartTheFrontEnd()
        {
            // First start: the defaults beside the executable, no user file yet.
            File.Copy(Path.Combine(Utility.GetDirectory(), "config.ini"), Path.Combine(m_folder, "config.ini"));
            // The platform is rooted at the temp folder holding the copied config.
            ChasmGame.Platform = new FolderPlatform(m_folder);
            ChasmGame.Platform.Initialize(null);
            // The user save folder is created before the user config is loaded.
            Directory.CreateDirectory(ChasmGame.Platform.ChasmUserSaveDir);
            ConfigReader.LoadConfig();
            ConfigReader.LoadUserConfig();

            // Key bindings come from the config just loaded.
            var input = new InputState();
            Assert.Equal(Keys.Z, input.GetKey(InputAction.Jump));
            Assert.Equal(Keys.Escape, input.GetKey(InputAction.CharacterMenu));
            Assert.Equal(Keys.D, input.GetKey(InputAction.BumperRight));
            Assert.False(ConfigReader.ReadBoolean("SendErrors"));
            Assert.StartsWith("http://127.0.0.1:", ConfigReader.ReadString("ServiceURL"));

            // Creates a ChasmGame without running its constructor, so no window or graphics device
            // is made; all its fields are default.
            GlobalShare.Game = (ChasmGame)RuntimeHelpers.GetUninitializedObject(typeof(ChasmGame));
            GlobalShare.SharedContent = new DeviceFreeContent();
            // Characters 32 to 126, the 95 printable ASCII ones, each 5 by 8 pixels with line
            // spacing 9, spacing 1 and '?' as default.
            var chars = Enumerable.Range(32, 95).Select(c => (char)c).ToList();
            var glyphs = chars.Select(c => new Rectangle(0, 0, 5, 8)).ToList();
            GlobalShare.Font_Regular = GlobalShare.Font_Regular_Bold = GlobalShare.Font_Large = GlobalShare.Font_Large_Bold =
                GlobalShare.Font_Small = new SpriteFont(null, glyphs, glyphs, chars, 9, 1, chars.Select(c => new Vector3(0, 5, 1)).ToList(), '?');
            Database.Load();
            // Also fills GlobalShare.UserInfo, which the achievement checks below read.
            Assert.True(UserInfo.Load());

            // What the main menu, its extras and the new-game wizard read.
            Assert.Equal("Start Game", Database.GetString("mainmenu_startgame"));
            Assert.Contains("ACH_KILL_100", GlobalShare.UserInfo.Achievements.Keys);
            // Every achievement's texture name must be a key in the texture atlas.
            Assert.All(GlobalShare.UserInfo.Achievements.Values, a => Assert.True(Database.TextureAtlas.ContainsKey(a.TextureName)));
            // These constructors pass if they do not throw with the shared state set above.
            new ProfileIcon(ProfileIcon.GetIcon());
            GlobalShare.InputState = input;
            GlobalShare.MusicPlayer = new Ghettoblaster();
            GlobalShare.Menus = new MenuManager();
            Assert.Contains("1st Placeholder Backer", CSVUtility.LoadCSVBinary(Utility.GetDirectory() + "/Content/databases/backerstome.ser").values.Select(v => v[0]));
            Assert.Equal(Tier.None, Database.ValidateEmail("backer@example.com"));
        }

        [Fact]
        public void TheEnemyTableSavedAgainLoadsWithItsProjectileDamage()
        {
            File.Copy(Path.Combine(Utility.GetDirectory(), "config.ini"), Path.Combine(m_folder, "config.ini"));
            ChasmGame.Platform = new FolderPlatform(m_folder);
            ChasmGame.Platform.Initialize(null);
            ConfigReader.LoadConfig();
            GlobalShare.Game = (ChasmGame)RuntimeHelpers.GetUninitializedObject(typeof(ChasmGame));
            GlobalShare.SharedContent = new DeviceFreeContent();
            var chars = Enumerable.Range(32, 95).Select(c => (char)c).ToList();
            var glyphs = chars.Select(c => new Rectangle(0, 0, 5, 8)).ToList();
            GlobalShare.Font_Regular = GlobalShare.Font_Regular_Bold = new SpriteFont(null, glyphs, glyphs, chars, 9, 1, chars.Select(c => new Vector3(0, 5, 1)).ToList(), '?');
            Database.Load();

            // The enemy spreadsheet written back row by row under the shipped headers, then read again.
            var path = Path.Combine(m_folder, "enemies.ser");
            // The shipped table supplies the headers; its rows are cleared and each enemy type
            // adds one row in EnemyTypeList order, so row i maps back to EnemyTypeList[i].
            var table = CSVUtility.LoadCSVBinary(Utility.GetDirectory() + "/Content/databases/enemies.ser");
            table.values.Clear();
            foreach (var type in Database.EnemyTypeList)
                Database.EnemySpawnInfo[type].SaveCSV(table);
            Utility.SaveBinary(path, table);
            var saved = CSVUtility.LoadCSVBinary(path);
            for (int row = 0; row < saved.values.Count; row++)
            {
                var data = new EnemySpawnData { EnemyType = Database.EnemyTypeList[row] };
                data.LoadCSV(saved, row);
                // Projectile damages 1 and 3 must survive the write and read unchanged.
                Assert.Equal(Database.EnemySpawnInfo[data.EnemyType].ProjectileDamage1, data.ProjectileDamage1);
                Assert.Equal(Database.EnemySpawnInfo[data.EnemyType].ProjectileDamage3, data.ProjectileDamage3);
            }
        }

        [Fact]
        public void SavingAShorterTableOverAnOldFileLeavesOnlyTheNewBytes()
        {
            var path = Path.Combine(m_folder, "table.ser");
            var fresh = Path.Combine(m_folder, "fresh.ser");
            var table = new CSVData
            {
                headers = new List<string> { "name", "hp" },
                values = new List<List<string>> { new List<string> { "rat", "12" }, new List<string> { "bat", "7" } }
            };
            Utility.SaveBinary(path, table);

            // The same table saved again after a row is dropped.
            table.values.RemoveAt(1);
            // The second save writes fewer bytes than the first one left in the file.
            Utility.SaveBinary(path, table);
            Utility.SaveBinary(fresh, table);
            // Equal bytes show the old file was cut to the new length, with no leftover tail from
            // the two-row save.
            Assert.Equal(File.ReadAllBytes(fresh), File.ReadAllBytes(path));
        }
    }
}
