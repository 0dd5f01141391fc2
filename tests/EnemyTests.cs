using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Chasm;
using Chasm.Gameplay;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using welsalor.common;
using welsalor.common.Graphics;
using welsalor.common.Lists;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Content with a silent sound for every sound name, as the game's blank placeholders are.
    /// </summary>
    public class SilentSoundContent : ContentManager
    {
        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        public SilentSoundContent() : base(new GameServiceContainer())
        {
            // Without a sound card OpenAL opens only with its null driver (as .ci/run sets it);
            // a driver the environment already names is kept.
            setenv("ALSOFT_DRIVERS", "null", 0);
        }

        public override T Load<T>(string assetName)
        {
            if (typeof(T) == typeof(SoundEffect))
                return (T)(object)new SoundEffect(new byte[2], 22050, AudioChannels.Mono);
            return base.Load<T>(assetName);
        }
    }

    /// <summary>
    /// A world with the managers an enemy reports its hits and deaths to.
    /// </summary>
    public class EnemyTestWorld : World
    {
        public EnemyTestWorld()
        {
            MessageDisplay = new MessageDisplayer();
            AnimatedEffectManager = new AnimatedEffectManager();
        }
    }

    /// <summary>
    /// Enemies and bosses as the world runs them: a player, the world save with its bestiary
    /// counters, and the enemy table and animations the enemies load.
    /// </summary>
    [Collection("Chasm statics")]
    public class EnemyTests : IDisposable
    {
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "chasm-enemies-" + Guid.NewGuid().ToString("N"));
        readonly FastRandom m_random = Utility.RandUnsequential;

        public EnemyTests()
        {
            Directory.CreateDirectory(m_folder);
            var mappings = new List<string>();
            foreach (InputAction action in Enum.GetValues(typeof(InputAction)))
                mappings.Add("Mapping_" + action + "=X");
            File.WriteAllLines(Path.Combine(m_folder, "config.ini"), mappings);
            ChasmGame.Platform = new FolderPlatform(m_folder);
            ChasmGame.Platform.Initialize(null);
            ConfigReader.LoadConfig();
            GlobalShare.InputState = new InputState();

            // The game object only tells the sound lookup that no area is playing.
            GlobalShare.Game = (ChasmGame)RuntimeHelpers.GetUninitializedObject(typeof(ChasmGame));
            GlobalShare.SharedContent = new SilentSoundContent();
            GlobalShare.Camera = new Camera2D(new Vector2(384, 216), null, null, null, null, null, null, null, null, 1f);

            // The atlas images the player's HUD and status bar take at construction.
            foreach (string key in new[] { "UI/ui_hud_hpmp", "FX/fx_shadow", "Items/ui_icons", "UI/ui_hud_statuseffectbar" })
                Database.TextureAtlas[key] = Image();
            AddAnimation("ui_health", 1);
            AddAnimation("ui_magic", 1);

            GlobalShare.WorldSaveState = new WorldSaveState();
            GlobalShare.UserInfo = new UserInfo();
            GlobalShare.World = new EnemyTestWorld();
            GlobalShare.LocalPlayer = new Player();
            GlobalShare.LocalPlayer.PositionF = new Vector2(40, 100);
        }

        public void Dispose()
        {
            Utility.RandUnsequential = m_random;
            GlobalShare.Game = null;
            Directory.Delete(m_folder, true);
        }

        static AtlasTexture Image()
        {
            return new AtlasTexture(null, new Rectangle(0, 0, 16, 16));
        }

        static void AddAnimation(string key, int frames)
        {
            Database.Animations[key] = new Animation2DInfo {
                Name = key,
                AtlasTexture = Image(),
                FrameSize = new Point(16, 16),
                TotalFrames = frames,
                TimePerFrame = 0.1f,
            };
        }

        /// <summary>
        /// A row of the enemy table: no drops, no resistances, body hitboxes that hit for 1.
        /// </summary>
        static void AddEnemyData(Type type, int hp, int xp, int level)
        {
            var hitinfo = new Dictionary<HitboxType, HitboxStats>();
            foreach (HitboxType box in new[] { HitboxType.Body1, HitboxType.Body2, HitboxType.Body3, HitboxType.Attack1, HitboxType.Attack2, HitboxType.Attack3 })
                hitinfo[box] = new HitboxStats(DamageType.Hit, 1);
            Database.EnemySpawnInfo[type] = new EnemySpawnData {
                EnemyType = type,
                Name = type.Name,
                MaxHP = hp,
                XP = xp,
                Level = level,
                Speed = 1f,
                SightDistance = 100,
                Hitinfo = hitinfo,
                BestiaryUnlockMax = 15,
            };
            if (!Database.EnemyTypeList.Contains(type))
                Database.EnemyTypeList.Add(type);
        }

        [Fact]
        public void AKillGivesThePlayerExperienceAndCountsTowardTheBestiary()
        {
            AddEnemyData(typeof(Ghost), 12, 20, 1);
            AddAnimation("miniboss_spectralsix_idle1", 4);
            AddAnimation("miniboss_spectralsix_death1", 4);
            // The bestiary entry as a new world sets it up (IntializeWorldData): 4 kills to unlock.
            GlobalShare.WorldSaveState.EnemiesKilled[typeof(Ghost)] = new EnemyCounter { Needed = 4 };
            // A fixed sequence for the free rolls (critical hit, money, magic particle).
            Utility.RandUnsequential = new FastRandom(7);

            var ghost = new Ghost();
            ghost.Initialize(new EnemyInfo { EnemyType = typeof(Ghost), SpawnPosition = new Vector2(60, 100) });
            var player = GlobalShare.LocalPlayer;

            Assert.True(ghost.Hit(new DamageInfo(player, 5, DamageType.Cut, ghost.Position)));
            Assert.True(ghost.IsAlive);
            Assert.Equal(0, player.Stats.Experience);

            ghost.Hit(new DamageInfo(player, 10, DamageType.Cut, ghost.Position));

            Assert.False(ghost.IsAlive);
            Assert.Equal(EnemyState.Dead, ghost.State);
            Assert.Equal(20, player.Stats.Experience);
            Assert.Equal(1u, player.Stats.Kills);
            var counter = GlobalShare.WorldSaveState.EnemiesKilled[typeof(Ghost)];
            Assert.Equal(1, counter.Current);
            Assert.False(counter.Unlocked);
        }

        [Fact]
        public void ABossPatternRunsItsPhasesInOrderAndThenFinishes()
        {
            AddEnemyData(typeof(Trell), 300, 500, 10);
            foreach (string key in new[] { "boss_trell_idle", "boss_trell_intro_stand", "boss_trell_intro_flipcape",
                "boss_trell_intro_pullsword_start", "boss_trell_intro_pullsword_loop", "boss_trell_intro_pullsword",
                "boss_trell_intro_hop_start", "boss_trell_intro_hop_up", "boss_trell_intro_hop_down", "boss_trell_intro_hop_land",
                "boss_trell_death_dropsword", "boss_trell_death_painloop", "boss_trell_death_spillenergy_start",
                "boss_trell_death_spillenergy_loop", "boss_trell_death_spillenergy_end", "boss_trell_death_collapse",
                "boss_trell_taunt_loop", "boss_trell_block" })
                AddAnimation(key, 1);
            AddAnimation("boss_trell_taunt_enter", 5);
            AddAnimation("boss_trell_taunt_exit", 3);

            var trell = new Trell();
            trell.Initialize(new EnemyInfo { EnemyType = typeof(Trell), SpawnPosition = new Vector2(200, 136) }, null);
            var taunt = new TrellTaunt(trell);
            taunt.Initialize();
            taunt.Enter();

            Assert.Equal(PatternPhase.Phase1, taunt.CurrentPhase);
            Assert.Same(trell.boss_trell_taunt_enter, trell.CurrentAnimation);
            Assert.Equal(Direction.Left, trell.Facing);

            var phases = new List<PatternPhase> { taunt.CurrentPhase };
            float time = 0, phase2Start = 0, phase2End = 0;
            bool finished = false;
            while (!finished && time < 10f)
            {
                // Each frame the boss advances its animation, then its running pattern.
                trell.CurrentAnimation.Update(0.05f);
                finished = taunt.Update(0.05f);
                time += 0.05f;
                if (taunt.CurrentPhase != phases[phases.Count - 1])
                {
                    phases.Add(taunt.CurrentPhase);
                    if (taunt.CurrentPhase == PatternPhase.Phase2)
                        phase2Start = time;
                    if (taunt.CurrentPhase == PatternPhase.Phase3)
                    {
                        phase2End = time;
                        Assert.Same(trell.boss_trell_taunt_exit, trell.CurrentAnimation);
                    }
                }
            }

            Assert.True(finished);
            Assert.Equal(new[] { PatternPhase.Phase1, PatternPhase.Phase2, PatternPhase.Phase3, PatternPhase.Phase4 }, phases);
            // The enter clip (5 frames of 0.1 s) plays out before the laugh, which lasts 2 s.
            Assert.InRange(phase2Start, 0.5f, 0.6f);
            Assert.InRange(phase2End - phase2Start, 2f, 2.1f);

            taunt.Exit();
            Assert.Same(trell.IdleAnimation, trell.CurrentAnimation);
        }

        [Fact]
        public void ABossDashBlockedByAWallEndsInsteadOfRunningOn()
        {
            // A one-screen room: a floor on its bottom row and a wall at column 8 between the
            // player and the boss.
            var template = new RoomTemplate(false);
            var tiles = template.CollisionTileMap;
            for (int x = 0; x < template.CollisionMapWidth; x++)
                tiles[x, template.CollisionMapHeight - 1] = new CollisionTile(TileShape.Solid, TileType.Normal);
            for (int y = 0; y < template.CollisionMapHeight - 1; y++)
                tiles[8, y] = new CollisionTile(TileShape.Solid, TileType.Normal);
            var solid = new bool[16, 16];
            for (int i = 0; i < 256; i++)
                solid[i % 16, i / 16] = true;
            GlobalShare.TileCollisionMasks = Enumerable.Range(0, 256).Select(shape => shape == (int)TileShape.Solid ? solid : new bool[16, 16]).ToArray();
            GlobalShare.World.CurrentRoom = new RoomInstance(template);

            AddEnemyData(typeof(Lamia), 100, 50, 5);
            foreach (string key in new[] { "miniboss_lamia_death", "miniboss_lamia_idle", "miniboss_lamia_shootarc_tell",
                "miniboss_lamia_shootarc", "miniboss_lamia_shootarc_recover", "miniboss_lamia_dash_loop",
                "miniboss_lamia_dash_transition", "miniboss_lamia_dash_tell", "miniboss_lamia_shoot_tell",
                "miniboss_lamia_shoot", "miniboss_lamia_shoot_recover" })
                AddAnimation(key, 2);

            // The player stands 60 units away on the far side of the wall, close enough for a dash.
            GlobalShare.LocalPlayer.PositionF = new Vector2(100, 168);
            var lamia = new Lamia();
            lamia.Initialize(new EnemyInfo { EnemyType = typeof(Lamia), SpawnPosition = new Vector2(160, 168) });

            var states = new List<EnemyState>();
            for (int frame = 0; frame < 300 && !(states.Contains(EnemyState.Attack2) && lamia.State == EnemyState.Idle); frame++)
            {
                lamia.Update(1 / 60f);
                states.Add(lamia.State);
            }

            Assert.Contains(EnemyState.Attack2, states);
            Assert.Equal(EnemyState.Idle, lamia.State);
            Assert.True(lamia.Position.X > 144);
        }

        [Fact]
        public void TheSwordFamiliarHitsWithItsPolygonWhereItIsNow()
        {
            AddEnemyData(typeof(Ghost), 100, 20, 1);
            AddAnimation("miniboss_spectralsix_idle1", 4);
            AddAnimation("miniboss_spectralsix_death1", 4);
            AddAnimation("fx_hit", 1);
            AddAnimation("fx_lightSource", 1);
            // A 16x16 body box centred on the ghost, on every idle frame.
            Database.Animations["miniboss_spectralsix_idle1"].Hitboxes = Enumerable.Range(0, 4).ToDictionary(
                frame => frame, frame => new List<Hitbox> { new Hitbox(HitboxType.Body1, new Rectangle(-8, -8, 16, 16)) });
            Utility.RandUnsequential = new FastRandom(7);
            var spawns = new SpawnManager();
            spawns.Enemies[typeof(Ghost)] = new PoolList<Enemy>();
            spawns.Enemies[typeof(Ghost)].AddToPool(new Ghost());
            GlobalShare.World.SpawnManager = spawns;
            var ghost = spawns.Spawn(typeof(Ghost), new Vector2(200, 100));
            int hp = ghost.HP;

            // The blade as a 30x6 polygon, a familiar hovering on top of the ghost.
            var sword = new SwordFamiliar { Position = new Vector2(190, 97) };
            sword.Poly = new Polygon { Points = new List<Vector2> { new Vector2(0, 0), new Vector2(30, 0), new Vector2(30, 6), new Vector2(0, 6) } };
            sword.Poly.Intialize();

            Assert.True(sword.HitTest(sword.Position.ToRectangle(10, 10)));
            Assert.True(ghost.HP < hp);
        }

        [Fact]
        public void BucketsAreLaidOnAllFourSidesGoingTheWayTheyTurn()
        {
            foreach (bool counterClockwise in new[] { false, true })
            {
                var assembly = new BucketAssembly { RunCounterClockwise = counterClockwise, BucketSpacing = 20, Speed = 1.5f };
                assembly.CollisionBox = new Rectangle(0, 0, 100, 60);
                assembly.Position = new Vector2(32, 48);
                assembly.Initialize();
                var buckets = new List<ICollidable>();
                assembly.AddCollidables(buckets);
                var platforms = buckets.Cast<Platform>().ToList();
                var b = assembly.Bounds;

                // Clockwise: top going right, right side down, bottom left, left side up;
                // counter-clockwise the mirror. Corner buckets belong to either side.
                Func<Platform, bool> top = p => p.Position.Y == b.Top && p.Position.X > b.Left && p.Position.X < b.Right;
                Func<Platform, bool> bottom = p => p.Position.Y == b.Bottom && p.Position.X > b.Left && p.Position.X < b.Right;
                Func<Platform, bool> left = p => p.Position.X == b.Left && p.Position.Y > b.Top && p.Position.Y < b.Bottom;
                Func<Platform, bool> right = p => p.Position.X == b.Right && p.Position.Y > b.Top && p.Position.Y < b.Bottom;
                foreach (var side in new[] {
                    (top, counterClockwise ? Direction.Left : Direction.Right),
                    (right, counterClockwise ? Direction.Up : Direction.Down),
                    (bottom, counterClockwise ? Direction.Right : Direction.Left),
                    (left, counterClockwise ? Direction.Down : Direction.Up) })
                {
                    Assert.NotEmpty(platforms.Where(side.Item1));
                    Assert.All(platforms.Where(side.Item1), p => Assert.Equal(side.Item2, p.MovementDirection));
                }
            }
        }
    }
}
