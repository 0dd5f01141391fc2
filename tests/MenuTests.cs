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
using welsalor.common.CSVProcessor;
using welsalor.common.Graphics;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Menus as the game runs them: screens shown through the menu manager, one manager update a
    /// frame, and the keys of the default mapping pressed in between.
    /// </summary>
    [Collection("Chasm statics")]
    public class MenuTests : IDisposable
    {
        const float Frame = 1f / 60f;

        readonly string m_folder = Path.Combine(Path.GetTempPath(), "chasm-menus-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The atlas images and animations the menu manager's screens, the new game wizard, the
        /// player and the matching cards take from the Database.
        /// </summary>
        static readonly string[] Images =
        {
            "UI/statarrow-up", "UI/ui_backerstome_plate", "UI/ui_backerstome_letterplaque", "Items/ui_icons",
            "UI/ui_hud_hpmp", "UI/ui_hud_statuseffectbar", "FX/fx_shadow",
            "UI/ui_matchgame_card_selector", "UI/ui_matchgame_cardback",
        };

        static readonly string[] Animations =
        {
            "map_marker", "ui_map_arrowleft", "ui_map_arrowright", "ui_map_arrowup", "ui_map_arrowdown",
            "ui_gamepad_lb_flash", "ui_gamepad_rb_flash", "ui_gamepad_lb_sonyv_flash", "ui_gamepad_rb_sonyv_flash",
            "ui_gamepad_lb_sony_flash", "ui_gamepad_rb_sony_flash", "ui_gamepad_lb_switch_flash",
            "ui_gamepad_rb_switch_flash", "ui_keyboardkey_flash", "bg_mines_lamp1", "ui_saveicon", "ui_saveicon_border",
            "ui_saveicon_outpost_bird", "ui_saveicon_outpost_mopping", "ui_saveicon_outpost_player",
            "ui_health", "ui_magic", "ui_matchgame_cardflip", "ui_matchgame_matchcard",
        };

        public MenuTests()
        {
            Directory.CreateDirectory(m_folder);
            File.WriteAllLines(Path.Combine(m_folder, "config.ini"), new[] {
                "Mapping_MoveLeft=Left", "Mapping_MoveRight=Right", "Mapping_MoveUp=Up", "Mapping_MoveDown=Down",
                "Mapping_Jump=Z", "Mapping_LeftHand=X", "Mapping_RightHand=C", "Mapping_Backdash=V",
                "Mapping_CharacterMenu=Escape", "Mapping_Map=Tab", "Mapping_BumperLeft=A", "Mapping_BumperRight=D",
            });
            ChasmGame.Platform = new FolderPlatform(m_folder);
            ChasmGame.Platform.Initialize(null);
            ConfigReader.LoadConfig();
            GlobalShare.InputState = new InputState { InputType = InputType.Keyboard };
            // The game object only tells the sound lookup that no area is playing.
            GlobalShare.Game = (ChasmGame)RuntimeHelpers.GetUninitializedObject(typeof(ChasmGame));
            GlobalShare.SharedContent = new SilentSoundContent();

            var font = new SpriteFont(null, new List<Rectangle> { new Rectangle(0, 0, 6, 10) },
                new List<Rectangle> { new Rectangle(0, 0, 6, 10) }, new List<char> { '?' }, 10, 0f,
                new List<Vector3> { new Vector3(0, 6, 0) }, '?');
            GlobalShare.Font_Regular = GlobalShare.Font_Regular_Bold = GlobalShare.Font_Large = font;
            GlobalShare.Font_Large_Bold = GlobalShare.Font_Small = font;

            foreach (var key in Images.Concat(Enumerable.Range(0, 9).Select(i => "UI/ui_matchgame_card" + i)))
                Database.TextureAtlas[key] = new AtlasTexture(null, new Rectangle(0, 0, 16, 16));
            foreach (var key in Animations.Concat(Enumerable.Range(0, 11).Select(i => "ui_loading_hourglass_" + i * 10)))
                Database.Animations[key] = new Animation2DInfo {
                    Name = key, AtlasTexture = Database.TextureAtlas["Items/ui_icons"],
                    FrameSize = new Point(16, 16), TotalFrames = 4, FramesPerRow = 4, TimePerFrame = 0.05f,
                };
            // The matching game's prize is a shipped item; the images the shipped items name are blank.
            var items = CSVUtility.LoadCSVBinary(Utility.GetDirectory() + "/Content/databases/items.ser");
            for (int row = 0; row < items.values.Count; row++)
                if (!string.IsNullOrEmpty(items.GetData(row, "TextureName")))
                    Database.TextureAtlas[items.GetData(row, "TextureName")] = Database.TextureAtlas["Items/ui_icons"];
            Database.LoadItemAndStrings();

            GlobalShare.UserInfo = new UserInfo();
            GlobalShare.WorldSaveState = new WorldSaveState();
            GlobalShare.World = new RoomlessWorld();
            GlobalShare.LocalPlayer = new Player();
            GlobalShare.Menus = new MenuManager();
        }

        public void Dispose()
        {
            GlobalShare.Game = null;
            GlobalShare.Menus = null;
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// One frame with the key newly down, then one with nothing down.
        /// </summary>
        static void Press(Keys key, int times = 1)
        {
            for (int i = 0; i < times; i++) {
                Frames(1, key);
                Frames(1);
            }
        }

        static void Frames(int count, params Keys[] down)
        {
            for (int i = 0; i < count; i++) {
                GlobalShare.InputState.LastKeyboardState = new KeyboardState();
                GlobalShare.InputState.CurrentKeyboardState = new KeyboardState(down);
                GlobalShare.Menus.Update(Frame);
            }
        }

        static MenuScreen Top
        {
            get { return GlobalShare.Menus.Menus.Last(); }
        }

        [Fact]
        public void TheNewGameWizardTakesANameAndASeed()
        {
            WorldSaveState started = null;
            GlobalShare.Menus.ShowNewGameWiz(state => started = state);
            Assert.IsType<NameEntry>(Top);

            // The grid starts on "A": A, right to B, then up to the bottom row and left onto End.
            Press(Keys.Z);
            Press(Keys.Right);
            Press(Keys.Z);
            Press(Keys.Up);
            Press(Keys.Left, 2);
            Press(Keys.Z);
            Frames(1);
            Assert.IsType<NewGameWizad>(Top);

            // Seed row: the hex pad opens on the random seed, which X deletes digit by digit.
            Press(Keys.Down);
            Press(Keys.Z);
            Assert.IsType<SeedEntry>(Top);
            Press(Keys.X, 8);
            // "1", then down twice and right twice to "F", then right twice to End.
            Press(Keys.Right);
            Press(Keys.Z);
            Press(Keys.Down, 2);
            Press(Keys.Right, 2);
            Press(Keys.Z);
            Press(Keys.Right, 2);
            Press(Keys.Z);
            Frames(1);
            Assert.IsType<NewGameWizad>(Top);
            Assert.Null(started);

            // Difficulty, then Start.
            Press(Keys.Down, 2);
            Press(Keys.Z);

            Assert.NotNull(started);
            Assert.Equal("AB", started.PlayerSaveData.Name);
            Assert.Equal(0x1F, started.Seed);
        }

        [Fact]
        public void MatchingEveryPairWinsAToken()
        {
            GlobalShare.Menus.ShowMatchGameMenu();
            var game = Assert.IsType<MatchingGameMenu>(Top);
            // What the player sees once a card is turned: the pair each place on the 6x3 table holds.
            var cards = (List<MatchingCard>)typeof(MatchingGameMenu)
                .GetField("cards", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
            Assert.Equal(18, cards.Count);

            var at = Point.Zero;
            for (int pair = 0; pair < 9; pair++) {
                foreach (var place in Enumerable.Range(0, 18).Where(i => cards[i].Index == pair)) {
                    Press(Keys.Right, (place % 6 - at.X + 6) % 6);
                    Press(Keys.Down, (place / 6 - at.Y + 3) % 3);
                    at = new Point(place % 6, place / 6);
                    Press(Keys.Z);
                }
                // The second card turns over, then the two are compared.
                Frames(30);
                Assert.All(cards.Where(c => c.Index == pair), c => Assert.Equal(MatchingCard.CardState.Matched, c.State));
            }

            Assert.True(GlobalShare.LocalPlayer.IsItemOwned("token"));

            // The press that ends the round is not read for a second; then select closes the game.
            Press(Keys.Z);
            Assert.True(game.Active);
            Frames(60);
            Press(Keys.Z);
            Assert.False(GlobalShare.Menus.IsActive);
        }
    }
}
