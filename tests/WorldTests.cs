using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Chasm;
using Chasm.Gameplay;
using Chasm.Gameplay.OverWorld;
using Chasm.Util;
using Microsoft.Xna.Framework;
using welsalor.common;
using Xunit;

// Every part's tests set the game's statics (GlobalShare, ConfigReader, the script engine, Utility's
// random sequence), so no two tests may run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A world without its constructor's content loading: only what generation reads.
    /// </summary>
    public class GenerationWorld : World
    {
        public GenerationWorld(OverWorldManager manager)
        {
            OverWorldManager = manager;
            SpawnManager = new SpawnManager();
        }
    }

    /// <summary>
    /// New game and continue: a world generated from a seed out of map, room-manager and overworld
    /// files, and the generated world saved and loaded back.
    /// </summary>
    [Collection("Chasm statics")]
    public class WorldTests : IDisposable
    {
        const string Prefix = "worldtest_";

        readonly string m_roomManager = Path.Combine(Path.GetTempPath(), "chasm-world-" + Guid.NewGuid().ToString("N") + ".json");
        readonly List<string> m_files = new List<string>();

        public WorldTests()
        {
            WriteWorldFiles();
        }

        public void Dispose()
        {
            foreach (var file in m_files)
            {
                File.Delete(file);
            }
        }

        string ContentFile(string folder, string name)
        {
            var path = Path.Combine(Utility.GetDirectory(), "Content", folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            m_files.Add(path);
            return path;
        }

        /// <summary>
        /// A map one screen high and width screens wide, with a floor on its last tile row and doors
        /// on the first screen row of the given sides.
        /// </summary>
        RoomTemplate Map(string name, int id, int width, bool left, bool right, params string[] tags)
        {
            var rows = GlobalShare.NativeResolution.Y / World.TileSize;
            var template = new RoomTemplate(false)
            {
                Id = id,
                Width = width,
                Area = "Test",
                NoCrates = true,
                CollisionMapWidth = RoomTemplate.CollisionMapBaseWidth * width,
                CollisionMapHeight = rows,
                Tags = new List<string>(tags),
                LeftDoors = new HashSet<int>(),
                RightDoors = new HashSet<int>(),
            };
            template.CollisionTileMap = new CollisionTile[template.CollisionMapWidth, rows];
            for (var x = 0; x < template.CollisionMapWidth; x++)
            {
                template.CollisionTileMap[x, rows - 1] = new CollisionTile(TileShape.Solid, TileType.Normal);
            }
            if (left)
            {
                template.LeftDoors.Add(0);
            }
            if (right)
            {
                template.RightDoors.Add(0);
            }
            using (var writer = new BinaryWriter(File.Create(ContentFile("maps", Prefix + name + ".map.bin"))))
            {
                template.Save(writer);
            }
            return template;
        }

        /// <summary>
        /// A fixed start room whose right door leads into a dungeon built from a hub, one of two
        /// corridors and an end cap, as the editor would write it.
        /// </summary>
        void WriteWorldFiles()
        {
            var start = Map("start", 1001, 1, false, true);
            Map("hub", 1002, 2, true, true, "hub");
            Map("corridor", 1003, 3, true, true);
            Map("longcorridor", 1004, 4, true, true);
            Map("endcap", 1005, 1, true, false);

            var tags = new RoomManager();
            tags.RoomTags.Add("test_rooms", new List<string> { Prefix + "hub", Prefix + "corridor", Prefix + "longcorridor" });
            tags.RoomTags.Add("test_caps", new List<string> { Prefix + "endcap" });
            using (var writer = new BinaryWriter(File.Create(m_roomManager + ".bin")))
            {
                tags.Save(writer);
            }
            m_files.Add(m_roomManager + ".bin");

            var fixedRoom = new RoomDefinition
            {
                Id = 1, RoomName = Prefix + "start", RoomTemplateId = start.Id, Area = "Test",
                EditorLocation = new Point(0, 0), IsStartingRoom = true, RoomDefinitionType = RoomDefinitionType.Room,
            };
            fixedRoom.Initilaize();
            fixedRoom.RightLinks.Add(new RoomLink { Id = 0, DestinationRoomId = 2, DestinationLinkId = 0, LinkDirection = LinkDirection.Right });

            var dungeon = new RoomDefinition
            {
                Id = 2, Area = "Test", EditorLocation = new Point(400, 0), RoomDefinitionType = RoomDefinitionType.Dungeon,
            };
            dungeon.Initilaize();
            dungeon.LeftLinks.Add(new RoomLink { Id = 0, DestinationRoomId = 1, DestinationLinkId = 0, LinkDirection = LinkDirection.Left });
            dungeon.DungeonDefinition.Tags.Add(new TagDefinition { Tag = "test_rooms", Condition = TagCondition.MustHave });
            dungeon.DungeonDefinition.EndCapTags.Add(new TagDefinition { Tag = "test_caps", Condition = TagCondition.MustHave });

            using (var writer = new BinaryWriter(File.Create(ContentFile("databases/overworld", Prefix + "overworld.json.bin"))))
            {
                writer.Write(2);
                foreach (var definition in new[] { fixedRoom, dungeon })
                {
                    writer.Write(definition.Id);
                    definition.Save(writer);
                }
                writer.Write(0);
                new WorldSettings().Save(writer);
            }
        }

        /// <summary>
        /// What a new game does up to the built world: settings and console from start-up, the
        /// room tags, the overworld file, then templates and instances.
        /// </summary>
        OverWorldManager Generate(int seed)
        {
            if (ConfigReader.Commands == null)
            {
                ChasmGame.Platform = new FolderPlatform(Path.Combine(Path.GetTempPath(), "chasm-world-" + Guid.NewGuid().ToString("N")));
                ChasmGame.Platform.Initialize(null);
                ConfigReader.LoadConfig();
            }
            // The build logs to the game's console, which ChasmGame makes at start-up.
            if (ChasmGame.Consoled == null)
            {
                typeof(ChasmGame).GetProperty("Consoled").SetValue(null, new ConsoleCommands(null));
            }

            Loader.Templates = new Dictionary<string, RoomTemplate>();
            RoomManager.Load(m_roomManager);
            GlobalShare.WorldSaveState = new WorldSaveState { Seed = seed, OverworldFileName = Prefix + "overworld" };
            Utility.RandSequential = new FastRandom(seed);
            var manager = OverWorldManager.Load(GlobalShare.WorldSaveState);
            GlobalShare.World = new GenerationWorld(manager);
            manager.ResetCollections();
            manager.LoadTemplates();
            manager.CreateInstances((text, percent) => { });
            return manager;
        }

        /// <summary>
        /// Every room with its template, grid cell, dungeon and where each door leads.
        /// </summary>
        static string Describe(OverWorldManager manager)
        {
            var lines = new List<string>();
            foreach (var room in manager.RoomInstances.Values.OrderBy(r => r.Id))
            {
                var doors = room.LeftDoors.OrderBy(d => d.Key).Select(d => "L" + d.Key + ">" + d.Value.DestinationRoomId + ":" + d.Value.DestinationDoorId + "@" + d.Value.SpawnPoint)
                    .Concat(room.RightDoors.OrderBy(d => d.Key).Select(d => "R" + d.Key + ">" + d.Value.DestinationRoomId + ":" + d.Value.DestinationDoorId + "@" + d.Value.SpawnPoint));
                lines.Add(string.Format("{0} {1} ({2},{3}) d{4} {5}", room.Id, room.Template.Name, room.X, room.Y, room.DungeonId, string.Join(" ", doors)));
            }
            return string.Join("\n", lines);
        }

        [Fact]
        public void SameSeedGivesSameWorld()
        {
            var first = Describe(Generate(3));
            var again = Describe(Generate(3));
            Assert.Equal(first, again);
            Assert.Contains(Prefix + "hub ", first);
            Assert.Contains(Prefix + "endcap ", first);

            // Other seeds take the other corridor: some the long one, some the short one.
            var others = Enumerable.Range(4, 8).Select(seed => Describe(Generate(seed))).ToList();
            Assert.Contains(others, world => world.Contains(Prefix + "longcorridor "));
            Assert.Contains(others, world => world.Contains(Prefix + "corridor "));
        }

        [Fact]
        public void SavedWorldLoadsBackTheSameRooms()
        {
            var manager = Generate(3);
            byte[] blob;
            using (var stream = new MemoryStream())
            {
                var writer = new BinaryWriter(stream);
                manager.Save(writer);
                writer.Flush();
                blob = stream.ToArray();
            }

            var loaded = new OverWorldManager();
            GlobalShare.World = new GenerationWorld(loaded);
            loaded.LoadBeta(new BinaryReader(new MemoryStream(blob)), (text, percent) => { });

            Assert.Equal(Describe(manager), Describe(loaded));
        }
    }
}
