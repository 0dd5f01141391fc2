using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Chasm;
using Chasm.Gameplay;
using Chasm.Gameplay.OverWorld;
using Chasm.Graphics;
using Chasm.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The shipped world data (Content/maps, Content/databases, made by tools/WorldGen) read by the
    /// game's own loaders: the new game's world generated from a seed, and the main menu's map.
    /// </summary>
    [Collection("Chasm statics")]
    public class WorldDataTests : IDisposable
    {
        /// <summary>
        /// The GUID's "N" format is 32 hex digits without hyphens, so every test instance gets its
        /// own folder and no two tests share a config file.
        /// </summary>
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "chasm-worlddata-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xunit makes a new instance for each test, so this setup runs again before every test.
        /// </summary>
        public WorldDataTests()
        {
            Directory.CreateDirectory(m_folder);
            // The shipped config.ini is copied rather than written by hand, so the loaders see the
            // game's real settings.
            File.Copy(Path.Combine(Utility.GetDirectory(), "config.ini"), Path.Combine(m_folder, "config.ini"));
            ChasmGame.Platform = new FolderPlatform(m_folder);
            ChasmGame.Platform.Initialize(null);
            ConfigReader.LoadConfig();
            // The console object is set through reflection, and only when it is still null, so one
            // made by an earlier test is kept.
            if (ChasmGame.Consoled == null)
                typeof(ChasmGame).GetProperty("Consoled").SetValue(null, new ConsoleCommands(null));
            // No ChasmGame constructor runs here, so every field of this game object keeps its
            // default value.
            GlobalShare.Game = (ChasmGame)RuntimeHelpers.GetUninitializedObject(typeof(ChasmGame));
            // Both content slots share a single BlankContent instance.
            GlobalShare.SharedContent = GlobalShare.TileTextures = new BlankContent();
            // Range(32, 95) gives the 95 printable ASCII characters from space (32) to '~' (126).
            // Each one gets a 5 by 8 glyph, so text can be measured without a font file. Any other
            // character falls back to '?'.
            var chars = Enumerable.Range(32, 95).Select(c => (char)c).ToList();
            var glyphs = chars.Select(c => new Rectangle(0, 0, 5, 8)).ToList();
            GlobalShare.Font_Regular = GlobalShare.Font_Regular_Bold = new SpriteFont(null, glyphs, glyphs, chars, 9, 1, chars.Select(c => new Vector3(0, 5, 1)).ToList(), '?');
            Database.Load();
            GlobalShare.InputState = new InputState();
            GlobalShare.UserInfo = new UserInfo();
            // The template cache starts empty, so templates loaded by one test are not seen by the
            // next.
            Loader.Templates = new Dictionary<string, RoomTemplate>();
        }

        /// <summary>
        /// Puts back the statics that the constructor changed, then removes the temp folder.
        /// </summary>
        public void Dispose()
        {
            GlobalShare.Game = null;
            Loader.Templates = new Dictionary<string, RoomTemplate>();
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// What World does for a new game up to the built world, from the shipped files.
        /// </summary>
        static OverWorldManager Generate(int seed)
        {
            // The template cache is cleared before the room manager loads. A second Generate with
            // the same seed then starts from the same state as the first, which
            // NewGameBuildsTheShippedWorld relies on.
            Loader.Templates = new Dictionary<string, RoomTemplate>();
            RoomManager.Load(Path.Combine(Utility.GetDirectory(), "Content", "databases", "roommanager.json"));
            GlobalShare.WorldSaveState = new WorldSaveState { Seed = seed, OverworldFileName = "overworld" };
            // The sequential random source is seeded with the same seed as the save state.
            Utility.RandSequential = new FastRandom(seed);
            var manager = OverWorldManager.Load(GlobalShare.WorldSaveState);
            GlobalShare.World = new GenerationWorld(manager);
            // The start conditions give the player gold and a sword.
            GlobalShare.LocalPlayer = new Player();
            // The manager's collections are reset, then its templates are loaded, then its
            // instances are created. The progress callback is ignored.
            manager.ResetCollections();
            manager.LoadTemplates();
            manager.CreateInstances((text, percent) => { });
            return manager;
        }

        /// <summary>
        /// Gives one line per room, sorted by Id so the text does not depend on dictionary order.
        /// Each line holds the id, template name, area and (X,Y), followed by every left, right and
        /// custom door written as key&gt;destination@spawn.
        /// </summary>
        static string Describe(OverWorldManager manager)
        {
            return string.Join("\n", manager.RoomInstances.Values.OrderBy(r => r.Id).Select(r => string.Format("{0} {1} {2} ({3},{4}) {5}", r.Id, r.Template.Name, r.Area, r.X, r.Y,
                string.Join(" ", r.LeftDoors.Concat(r.RightDoors).Concat(r.CustomDoors).Select(d => d.Key + ">" + d.Value.DestinationRoomId + "@" + d.Value.SpawnPoint)))));
        }

        /// <summary>
        /// Builds the world twice with seed 5 and requires identical descriptions. It then checks
        /// the starting room, the areas, the Mines rooms, that every door leads somewhere, that
        /// every NPC has conversations, and that room 24 has a save point.
        /// </summary>
        [Fact]
        public void NewGameBuildsTheShippedWorld()
        {
            var manager = Generate(5);
            var world = Describe(manager);
            Assert.Equal(world, Describe(Generate(5)));

            // The player starts on the outpost's watchtower (the intro); the town stays in its own
            // area beside the dungeon.
            Assert.Equal("outpost_watchtower_top", manager.StartingRoom.Template.Name);
            Assert.Equal("Outpost", manager.StartingRoom.Area);
            Assert.Equal("Surface", manager.RoomInstances[24].Area);
            var mines = manager.RoomInstances.Values.Where(r => r.Area == "Mines").Select(r => r.Template.Name).ToList();
            Assert.Contains("mines_entrance", mines);
            Assert.Contains("mines_hub", mines);
            Assert.Contains("mines_endcap", mines);
            Assert.Contains(mines, name => name.Contains("corridor"));
            // Every side door and door prop leads to a room, and every NPC has its conversations.
            foreach (var room in manager.RoomInstances.Values) {
                // The template name is the assertion message, so a failure names the room whose
                // door leads nowhere.
                Assert.All(room.LeftDoors.Values.Concat(room.RightDoors.Values).Concat(room.CustomDoors.Values), door => Assert.True(manager.RoomInstances.ContainsKey(door.DestinationRoomId), room.Template.Name));
            }
            var conversations = ConversationSystem.Load();
            foreach (var npc in manager.RoomInstances.Values.SelectMany(r => r.GenericProps).OfType<NPC>()) {
                // Every NPC's DialogueKey must map to a non-empty list of conversations.
                Assert.NotEmpty(conversations.ConversationsByNPC[npc.DialogueKey]);
            }
            Assert.NotNull(manager.RoomInstances[24].GetFirstProp<Savepoint>());
        }

        [Fact]
        public void MainMenuMapHasItsSixLayers()
        {
            // The template is loaded first and its tile layers after it; the layers are read into
            // the map that the template returned.
            var map = Loader.LoadRoomTemplate("mainmenu");
            Loader.LoadTileLayers(map);

            Assert.True(map.TileLayersBackground.Count >= 6);
            // Only the first six background layers are checked, and each one must be a TileLayer
            // with a Tiles array.
            Assert.All(map.TileLayersBackground.Take(6), layer => Assert.NotNull(((TileLayer)layer).Tiles));
        }
    }
}
