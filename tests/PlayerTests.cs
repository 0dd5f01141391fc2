using System;
using System.IO;
using System.Linq;
using Chasm;
using Chasm.Gameplay;
using Chasm.Gameplay.Weapons;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using welsalor.common.Graphics;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A world with no room loaded yet: the player's body probes hit nothing.
    /// </summary>
    public class RoomlessWorld : World
    {
    }

    /// <summary>
    /// The player's stats: what equipment gives, what a level-up gives, and status-effect buffs.
    /// </summary>
    [Collection("Chasm statics")]
    public class PlayerTests : IDisposable
    {
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "chasm-player-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// A player as the game builds one: key mapping read from the settings, a world save
        /// state, and the HUD's atlas entries and animations (blank) in the Database.
        /// </summary>
        Player NewPlayer()
        {
            Directory.CreateDirectory(m_folder);
            File.WriteAllLines(Path.Combine(m_folder, "config.ini"),
                Enum.GetNames(typeof(InputAction)).Select(action => "Mapping_" + action + "=Z"));
            ChasmGame.Platform = new FolderPlatform(m_folder);
            ChasmGame.Platform.Initialize(null);
            ConfigReader.LoadConfig();
            GlobalShare.InputState = new InputState();
            GlobalShare.WorldSaveState = new WorldSaveState { Seed = 1234 };
            GlobalShare.World = new RoomlessWorld();

            var blank = new AtlasTexture(new TextureWrap(null), new Rectangle(0, 0, 16, 16));
            foreach (var key in new[] { "Items/ui_icons", "UI/ui_hud_statuseffectbar", "UI/ui_hud_hpmp", "FX/fx_shadow" })
                Database.TextureAtlas[key] = blank;
            foreach (var key in new[] { "ui_health", "ui_magic" })
                Database.Animations[key] = new Animation2DInfo { Name = key, AtlasTexture = blank, FrameSize = new Point(16, 16), TotalFrames = 1 };

            var player = new Player();
            GlobalShare.LocalPlayer = player;
            return player;
        }

        [Fact]
        public void EquippingAWeaponAndArmourChangesTheStats()
        {
            var player = NewPlayer();
            var stats = player.Stats;
            Assert.Equal(stats.STR, player.STR);
            Assert.Equal(stats.HP, player.HPMax);

            // What the gear screen does: the item goes into the slot.
            player.WeaponHand = new Sword { ID = "sword_test", MAT = 20, Mod_STR = 4 };
            player.EQBody = new Item { ID = "armor_test", Type = ItemType.Armor, DEF = 5, Mod_HP = 10 };

            Assert.Equal(stats.STR + 4, player.STR);
            // STR below the weapon's attack: STR plus the attack less half of STR.
            Assert.Equal(player.STR + 20 - player.STR / 2, player.ATT_Left);
            Assert.Equal(stats.HP + 10, player.HPMax);
            Assert.Equal(5 + player.CalcCONBonus(stats.CON), player.DEF);

            // A spell in the item hand scales with INT, not STR.
            player.ItemHand = new Spell(SpellType.Blades) { ID = "spell_test", MAT = 3 };
            Assert.Equal(player.INTBonus(player.INT) + 3, player.ATT_Right);
        }

        [Fact]
        public void ExperiencePastTheNextLevelRaisesLevelAndStats()
        {
            var player = NewPlayer();
            var stats = player.Stats;
            int hp = stats.HP, mp = stats.MP;
            int sum = stats.STR + stats.INT + stats.CON + stats.LCK;
            player.HPCurrent = 1;

            // Short of the next level: nothing but the experience changes.
            player.AddExperience((int)PlayerStats.GetXpForLevel(2) - 1, false);
            Assert.Equal(1, stats.Level);
            Assert.Equal(hp, stats.HP);

            player.AddExperience(2, false);

            Assert.Equal(2, stats.Level);
            Assert.Equal((int)PlayerStats.GetXpForLevel(2) + 1, stats.Experience);
            Assert.Equal(hp + 1, stats.HP);
            Assert.Equal(mp + 2, stats.MP);
            int gain = stats.STR + stats.INT + stats.CON + stats.LCK - sum;
            Assert.InRange(gain, 1, 4);
            // A level-up refills health to the new maximum.
            Assert.Equal(player.HPMax, player.HPCurrent);
        }

        [Fact]
        public void TheExperienceEffectAddsAQuarter()
        {
            var player = NewPlayer();
            player.StatusEffects.Add(StatusEffectType.Experience);

            player.AddExperience(40, false);

            Assert.Equal(50, player.Stats.Experience);
        }

        [Fact]
        public void AStatBuffRaisesTheStatsItNames()
        {
            var player = NewPlayer();
            var stats = player.Stats;

            // A Fury potion's buff: STR 1, INT 2, CON 3, LCK 4.
            player.StatusEffects.AddBuff(60, 1, 2, 3, 4);

            Assert.Equal(stats.STR + 1, player.STR);
            Assert.Equal(stats.INT + 2, player.INT);
            Assert.Equal(stats.CON + 3, player.CON);
            Assert.Equal(stats.LCK + 4, player.LCK);
        }
    }
}
