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
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using welsalor.common;
using welsalor.common.Graphics;
using welsalor.common.Lists;
using Xunit;

namespace Tests
{
    public class BlankContent : SilentSoundContent
    {
        public override T Load<T>(string assetName)
        {
            if (typeof(T) == typeof(Texture2D) || typeof(T) == typeof(SpriteFont) || typeof(T) == typeof(Effect))
                return default(T);
            return base.Load<T>(assetName);
        }
    }

    [Collection("Chasm statics")]
    public class PlayerJobsTests : IDisposable
    {
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "chasm-playerjobs-" + Guid.NewGuid().ToString("N"));

        public PlayerJobsTests()
        {
            Directory.CreateDirectory(m_folder);
            File.Copy(Path.Combine(Utility.GetDirectory(), "config.ini"), Path.Combine(m_folder, "config.ini"));
            ChasmGame.Platform = new FolderPlatform(m_folder);
            ChasmGame.Platform.Initialize(null);
            Directory.CreateDirectory(ChasmGame.Platform.ChasmUserSaveDir);
            ConfigReader.LoadConfig();
            GlobalShare.Game = (ChasmGame)RuntimeHelpers.GetUninitializedObject(typeof(ChasmGame));
            GlobalShare.SharedContent = new BlankContent();
            var chars = Enumerable.Range(32, 95).Select(c => (char)c).ToList();
            var glyphs = chars.Select(c => new Rectangle(0, 0, 5, 8)).ToList();
            var font = new SpriteFont(null, glyphs, glyphs, chars, 9, 1, chars.Select(c => new Vector3(0, 5, 1)).ToList(), '?');
            GlobalShare.Font_Regular = GlobalShare.Font_Regular_Bold = GlobalShare.Font_Large = GlobalShare.Font_Large_Bold = GlobalShare.Font_Small = GlobalShare.Font_BubbleNames = font;
            GlobalShare.InputState = new InputState();
            ChasmGame.GameTime = new GameTime();
            Database.Load();
            GlobalShare.UserInfo = new UserInfo();
            GlobalShare.MusicPlayer = new Ghettoblaster();
            GlobalShare.Menus = new MenuManager();
        }

        public void Dispose()
        {
            GlobalShare.SaveLock.Set();
            GlobalShare.Game = null;
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// One screen-wide room with a floor on its last tile row.
        /// </summary>
        static RoomInstance Room()
        {
            var rows = GlobalShare.NativeResolution.Y / World.TileSize;
            var template = new RoomTemplate(false)
            {
                Width = 1, Height = 1, Area = "Test",
                CollisionMapWidth = RoomTemplate.CollisionMapBaseWidth, CollisionMapHeight = rows,
            };
            template.CollisionTileMap = new CollisionTile[template.CollisionMapWidth, rows];
            for (var x = 0; x < template.CollisionMapWidth; x++)
                template.CollisionTileMap[x, rows - 1] = new CollisionTile(TileShape.Solid, TileType.Normal);
            var room = new RoomInstance(template) { Id = 1, Area = "Test" };
            return room;
        }

        /// <summary>
        /// A manager whose constructor makes textures, made without a graphics device: its
        /// lists and pools are new and empty, its textures absent.
        /// </summary>
        static T WithoutDevice<T>()
        {
            var made = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
            foreach (var field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!field.FieldType.IsArray && field.FieldType.GetConstructor(Type.EmptyTypes) != null)
                {
                    var value = Activator.CreateInstance(field.FieldType);
                    if (value is PoolList<AnimatedParticle>)
                        ((PoolList<AnimatedParticle>)value).LazyLoad = true;
                    field.SetValue(made, value);
                }
            return made;
        }

        /// <summary>
        /// A world in a room, with the managers the player and props report to, and its player.
        /// </summary>
        Player InWorld()
        {
            GlobalShare.WorldSaveState = new WorldSaveState { Seed = 1234 };
            var world = new EnemyTestWorld();
            world.CurrentRoom = Room();
            world.OverWorldManager = new Chasm.Gameplay.OverWorld.OverWorldManager();
            world.OverWorldManager.ResetCollections();
            world.OverWorldManager.RoomInstances.Add(world.CurrentRoom.Id, world.CurrentRoom);
            world.SpawnManager = new SpawnManager();
            world.Pickups = new PickupManager();
            world.StrobeManager = new StrobeManager();
            world.ProjectileManager = new ProjectileManager();
            world.ExplosionManager = new ExplosionManager();
            world.ParticleManager = WithoutDevice<ParticleManager>();
            world.TrailManager = new TrailManager();
            GlobalShare.World = world;
            // The solid tile's mask is full; the test rooms use no other shape.
            GlobalShare.TileCollisionMasks = Enum.GetValues(typeof(TileShape)).Cast<TileShape>()
                .Select(shape => { var mask = new bool[16, 16]; if (shape == TileShape.Solid) foreach (var i in Enumerable.Range(0, 256)) mask[i % 16, i / 16] = true; return mask; }).ToArray();
            GlobalShare.Camera = new Camera2D(new Vector2(384, 216), null, null, null, null, null, null, null, null, 1f);
            var player = new Player();
            GlobalShare.LocalPlayer = player;
            player.LoadContent();
            player.Initialize(new Vector2(100, 100));
            return player;
        }

        /// <summary>
        /// One frame with the keys down, as the game reads the keyboard, then the menus update.
        /// </summary>
        static void Frame(params Keys[] keys)
        {
            var input = GlobalShare.InputState;
            input.InputType = InputType.Keyboard;
            input.LastKeyboardState = input.CurrentKeyboardState;
            input.CurrentKeyboardState = new KeyboardState(keys);
            GlobalShare.Menus.Update(0.1f);
        }

        static void Press(Keys key)
        {
            Frame(key);
            Frame();
        }

        /// <summary>
        /// Frames of the game's loop for the player: the keyboard held as given, the menus, then
        /// the player unless a menu pauses the world, as World.Update runs it.
        /// </summary>
        static void Run(Player player, float seconds, params Keys[] keys)
        {
            var input = GlobalShare.InputState;
            for (float t = 0; t < seconds; t += 1 / 60f)
            {
                input.InputType = InputType.Keyboard;
                input.LastKeyboardState = input.CurrentKeyboardState;
                input.CurrentKeyboardState = new KeyboardState(keys);
                ChasmGame.GameTime = new GameTime(ChasmGame.GameTime.TotalGameTime + TimeSpan.FromSeconds(1 / 60f), TimeSpan.FromSeconds(1 / 60f));
                GlobalShare.Menus.Update(1 / 60f);
                if (GlobalShare.World != null && !GlobalShare.Menus.PausingWorld)
                    player.Update(1 / 60f);
            }
        }

        [Fact]
        public void ThePlayerWalksJumpsAndLands()
        {
            var player = InWorld();
            Run(player, 1f);
            Assert.True(player.IsOnGround);
            var start = player.PositionF;

            Run(player, 0.5f, Keys.Right);
            Assert.Equal(MovementState.Walking, player.Movement);
            Assert.True(player.PositionF.X > start.X + 20);
            Assert.Equal(start.Y, player.PositionF.Y);

            Run(player, 0.2f, Keys.Z);
            Assert.False(player.IsOnGround);
            Assert.True(player.PositionF.Y < start.Y - 10);
            Run(player, 2f);
            Assert.True(player.IsOnGround);
            Assert.Equal(start.Y, player.PositionF.Y);
        }

        [Fact]
        public void SlideAndFlipNeedTheirPowerUps()
        {
            var player = InWorld();
            Run(player, 1f);

            // Down and jump: a crouch without the slide, a slide with it.
            Run(player, 0.1f, Keys.Down);
            Run(player, 0.05f, Keys.Down, Keys.Z);
            Assert.Equal(MovementState.Crouch, player.Movement);
            Run(player, 0.5f);
            GlobalShare.WorldSaveState.SetVarible("pu_slide", true);
            Run(player, 0.1f, Keys.Down);
            Run(player, 0.05f, Keys.Down, Keys.Z);
            Assert.Equal(MovementState.Sliding, player.Movement);
            Run(player, 1f);

            // A second jump in the air: nothing without the flip, a flip with it.
            Run(player, 0.1f, Keys.Z);
            Run(player, 0.1f);
            Run(player, 0.05f, Keys.Z);
            Assert.NotEqual(MovementState.Flipping, player.Movement);
            Run(player, 2f);
            GlobalShare.WorldSaveState.SetVarible("pu_flip", true);
            Run(player, 0.1f, Keys.Z);
            Run(player, 0.1f);
            Run(player, 0.05f, Keys.Z);
            Assert.Equal(MovementState.Flipping, player.Movement);
        }

        [Fact]
        public void AMortalDeathCountsLocksTheSaveAndEndsInTheMainMenu()
        {
            var player = InWorld();
            GlobalShare.WorldSaveState.IsMortal = true;
            GlobalShare.WorldSaveState.SaveSlot = 3;
            Run(player, 1f);

            player.Hit(this, DamageType.Fire, 1000, player.Position.ToPoint());

            Assert.Equal(MovementState.Dead, player.Movement);
            Assert.Equal(1, GlobalShare.UserInfo.GetStat("Deaths"));
            Assert.True(GlobalShare.WorldSaveState.Died);
            Assert.Contains(GlobalShare.WorldSaveState.UniqueId, GlobalShare.UserInfo.DeadGames);
            // The save goes on its own thread.
            Assert.True(GlobalShare.SaveLock.WaitOne(5000));
            Assert.True(WorldSaveState.Load("slot3.sav").Died);

            Run(player, 1f);
            Assert.False(GlobalShare.Menus.IsActive);
            Run(player, 4f);
            Assert.True(GlobalShare.Menus.PausingWorld);
            Run(player, 7f);
            Assert.Null(GlobalShare.World);
        }

        [Fact]
        public void ThePauseMenuPausesAndQuitsToTheMainMenu()
        {
            InWorld();
            GlobalShare.Menus.ShowPlayerMenu();
            Assert.True(GlobalShare.IsPaused);
            Assert.True(GlobalShare.Menus.PausingWorld);

            for (int i = 0; i < 7; i++)
                Press(Keys.Down);
            Press(Keys.Enter);
            Assert.True(MenuManager.Confirmation.Active);
            Press(Keys.Enter);

            Assert.Null(GlobalShare.World);
        }
    }
}
