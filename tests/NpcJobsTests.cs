/*
 * Drives NPC talk, rescue and shop tiers, buying, selling, crafting, spell upgrades, the slot
 * machine, the wheel, boss rooms and the arena through the game's own paths. An NPC is activated,
 * the menu manager opens its menu, and Frame gives one fresh key press before each menu update.
 * The constructor copies the game's atlas, animation, string and achievement tables into a
 * temporary folder, writes the test's NPC, recipe and item tables beside them, and loads the
 * database before building the world, user info, player and menus. The static NPC stock and the
 * cached NPC table are cleared at both ends of each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Chasm;
using Chasm.Audio;
using Chasm.Gameplay;
using Chasm.Gameplay.OverWorld;
using Chasm.Graphics;
using Chasm.Menus;
using Chasm.Scripting;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using welsalor.common;
using welsalor.common.CSVProcessor;
using welsalor.common.Graphics;
using welsalor.common.Lists;
using welsalor.common.Scripting;
using Xunit;

namespace Tests
{
    /// <summary>
    /// NPCs, shops and minigames as the game runs them: an NPC activated in the world opens its
    /// menu through the menu manager, and each frame the menu manager updates the top screen
    /// with the keys pressed that frame. Items and NPC rows come from tables in a folder of the
    /// test's own.
    /// </summary>
    [Collection("Chasm statics")]
    public class NpcJobsTests : IDisposable
    {
        /// <summary>
        /// Per-instance folder under the temp path that holds the config, the copied and written
        /// tables and the user save folder; Dispose deletes it.
        /// </summary>
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "chasm-npcjobs-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Restored in Dispose after tests seed their own generator.
        /// </summary>
        readonly FastRandom m_random = Utility.RandUnsequential;

        /// <summary>
        /// Utility.SetLocalPath points at the folder before the tables are written. Database.Load
        /// runs only once every table file is in place, and the player loads its content after
        /// that.
        /// </summary>
        public NpcJobsTests()
        {
            Directory.CreateDirectory(Path.Combine(m_folder, "Content", "databases"));
            // Keyboard keys for the actions. The menus in these tests move with Up and Down,
            // accept with Z (mapped to Jump) and go back or answer no with C (mapped to
            // RightHand); the gamepad is disabled.
            File.WriteAllLines(Path.Combine(m_folder, "config.ini"),
                new[] { "Mapping_MoveLeft=Left", "Mapping_MoveRight=Right", "Mapping_MoveUp=Up", "Mapping_MoveDown=Down",
                    "Mapping_Jump=Z", "Mapping_LeftHand=X", "Mapping_RightHand=C", "Mapping_Backdash=V", "Mapping_CharacterMenu=Q",
                    "Mapping_Map=Tab", "Mapping_BumperLeft=A", "Mapping_BumperRight=S", "GamePadDisabled=true" });
            ChasmGame.Platform = new FolderPlatform(m_folder);
            ChasmGame.Platform.Initialize(null);
            // The user save folder exists before UserInfo.Load runs further down.
            Directory.CreateDirectory(Path.Combine(m_folder, "user", "Saves"));
            ConfigReader.LoadConfig();
            // Keyboard input, so the key states that Frame writes are the ones the menus read.
            GlobalShare.InputState = new InputState { InputType = InputType.Keyboard };
            // A game object with no constructor run, every field at its default.
            GlobalShare.Game = (ChasmGame)RuntimeHelpers.GetUninitializedObject(typeof(ChasmGame));
            GlobalShare.SharedContent = new BlankContent();
            // Runs the framework's audio dispatch once before any sound is created or played.
            FrameworkDispatcher.Update();
            GlobalShare.Camera = new Camera2D(new Vector2(384, 216), null, null, null, null, null, null, null, null, 1f);
            // Every font slot shares one blank font with fixed 6-unit glyphs.
            GlobalShare.Font_Regular = GlobalShare.Font_Regular_Bold = GlobalShare.Font_Large =
                GlobalShare.Font_Large_Bold = GlobalShare.Font_Small = Font();
            // Mutes music playback; Dispose sets the volume back to 1.
            Ghettoblaster.UserVolume = 0;

            // The game's own atlas keys and animations (blank pages), with the test's items and NPCs.
            foreach (var table in new[] { "atlas", "animations", "animation_hitboxes", "animation_sounds", "animation_points", "strings", "stringstores", "achievements" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, "Content", "databases", table + ".ser"),
                    Path.Combine(m_folder, "Content", "databases", table + ".ser"));
            // Clears any scripts an earlier test left running.
            ScriptEngine.Reset();
            Utility.SetLocalPath(m_folder);
            // Only Innkeeper, Ash and Duncan show a buy entry. Only Blacksmith shows a sell entry,
            // limited to the Sword and Armor types.
            Table("npcs", new[] { "id", "name", "dialogue_key", "show_buy", "show_sell", "item_types" },
                new[] { "Wynn", "Wynn", "wynn", "False", "False", "" },
                new[] { "Innkeeper", "Innkeeper", "inn", "True", "False", "Food" },
                new[] { "Blacksmith", "Smith", "smith", "False", "True", "Sword,Armor" },
                new[] { "Crone", "Crone", "crone", "False", "False", "" },
                new[] { "Ash", "Ash", "ash", "True", "False", "" },
                new[] { "Duncan", "Duncan", "duncan", "True", "False", "" },
                new[] { "Showman", "Showman", "showman", "False", "False", "" },
                new[] { "ArenaMgr", "Manager", "arenamgr", "False", "False", "" });
            // The long sword is crafted from two Iron.
            Table("recipes", new[] { "item", "ingredient", "count" },
                new[] { "sword_long", "Iron", "2" });
            // Values used below: bread 8, mana potion 30, long sword 100, ruby 300. Blades has
            // UpgradeLevel 0 and Blades1 level 1. Table stores empty cells as null.
            Table("items", new[] { "class", "arg", "ID", "Type", "Value", "UpgradeLevel", "IsMagical" },
                new[] { "", "", "food_carrot", "Food", "5", "", "" },
                new[] { "", "", "food_bread", "Food", "8", "", "" },
                new[] { "", "", "food_apple", "Food", "10", "", "" },
                new[] { "", "", "food_grapes", "Food", "12", "", "" },
                new[] { "", "", "food_potpie", "Food", "30", "", "" },
                new[] { "", "", "food_muffin", "Food", "15", "", "" },
                new[] { "", "", "sword_long", "Sword", "100", "", "" },
                new[] { "", "", "sword_magic", "Sword", "100", "", "True" },
                new[] { "", "", "armor_chain", "Armor", "50", "", "" },
                new[] { "Recipe", "sword_long", "rec_sword_long", "Recipe", "", "", "" },
                new[] { "Ingredient", "Iron", "ing_iron", "Ingredient", "10", "", "" },
                new[] { "Potion", "", "potion_health", "Potion", "20", "", "" },
                new[] { "Potion", "", "potion_mana", "Potion", "30", "", "" },
                new[] { "Potion", "", "potion_elixir", "Potion", "500", "", "" },
                new[] { "Spell", "Blades", "spell_Blades", "Spell", "", "0", "" },
                new[] { "Spell", "Blades1", "spell_Blades1", "Spell", "", "1", "" },
                new[] { "", "", "gem_ruby", "Gem", "300", "", "" },
                new[] { "", "", "gem_topaz", "Gem", "100", "", "" },
                new[] { "", "", "gem_sapphire", "Gem", "200", "", "" },
                new[] { "Ingredient", "Silver", "ing_silver", "Ingredient", "20", "", "" },
                new[] { "Ingredient", "Gold", "ing_gold", "Ingredient", "30", "", "" },
                new[] { "Ingredient", "Platinum", "ing_platinum", "Ingredient", "40", "", "" },
                new[] { "", "", "token", "Token", "", "", "" },
                new[] { "Potion", "", "potion_health_high", "Potion", "50", "", "" },
                new[] { "", "", "gem_emerald", "Gem", "400", "", "" },
                new[] { "", "", "gem_diamond", "Gem", "500", "", "" },
                new[] { "", "", "pu_snorkel", "PowerUp", "", "", "" });
            // Forgets NPC rows an earlier test loaded, so the table just written is read.
            NpcTable.ResetTable();
            Database.Load();

            GlobalShare.WorldSaveState = new WorldSaveState();
            // The test world, given a conversation system that NewNpc and the tests fill by
            // dialogue key.
            GlobalShare.World = new EnemyTestWorld { ConversationSystem = new ConversationSystem() };
            UserInfo.Load();
            // The NPC inventories and shop tiers are static and outlive a test, so they are
            // emptied before the player and any NPC are made.
            NPC.NPCInventory.Clear();
            NPC.NPCShopTiers.Clear();
            GlobalShare.LocalPlayer = new Player();
            // Loads the player's content through the blank content manager, so its textures come
            // back null.
            GlobalShare.LocalPlayer.LoadContent();
            GlobalShare.LocalPlayer.PositionF = new Vector2(60, 100);
            GlobalShare.MusicPlayer = new Ghettoblaster();
            GlobalShare.Menus = new MenuManager();
        }

        /// <summary>
        /// Puts back each static a test changes: the generator, the local path, the cached NPC
        /// table, the volume, the IgnoreInput flag that Rescue sets, and the game object.
        /// </summary>
        public void Dispose()
        {
            Utility.RandUnsequential = m_random;
            Utility.SetLocalPath(null);
            NpcTable.ResetTable();
            Ghettoblaster.UserVolume = 1;
            GlobalShare.IgnoreInput = false;
            GlobalShare.Game = null;
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// Content whose textures are blank (no graphics device) and whose sounds are silent.
        /// </summary>
        class BlankContent : SilentSoundContent
        {
            /// <summary>
            /// Textures come back as default, which is null, so no graphics device is needed;
            /// sounds still come back silent from the base class.
            /// </summary>
            public override T Load<T>(string assetName)
            {
                return typeof(T) == typeof(Texture2D) ? default(T) : base.Load<T>(assetName);
            }
        }

        /// <summary>
        /// Lets the NPC table be read again from the current folder.
        /// </summary>
        class NpcTable : NPC
        {
            /// <summary>
            /// Setting _data to null makes the next use read the NPC table file again, from
            /// whatever folder is current.
            /// </summary>
            public static void ResetTable()
            {
                _data = null;
            }
        }

        /// <summary>
        /// Saves the headers and rows as a CSVData .ser table under Content/databases. An empty
        /// cell becomes null, so a blank value reads as missing.
        /// </summary>
        void Table(string name, string[] headers, params string[][] rows)
        {
            Utility.SaveBinary(Path.Combine(m_folder, "Content", "databases", name + ".ser"),
                new CSVData { headers = headers.ToList(), values = rows.Select(row => row.Select(v => v == "" ? null : v).ToList()).ToList() });
        }

        /// <summary>
        /// Covers the 95 printable ASCII characters from 32 to 126. Each is a 6 by 10 box that
        /// advances 6 units, with line spacing 10 and space as the default character; no texture
        /// backs it.
        /// </summary>
        static SpriteFont Font()
        {
            var chars = Enumerable.Range(32, 95).Select(c => (char)c).ToList();
            var boxes = chars.Select(c => new Rectangle(0, 0, 6, 10)).ToList();
            return new SpriteFont(null, boxes, boxes, chars, 10, 0, chars.Select(c => new Vector3(0, 6, 0)).ToList(), ' ');
        }

        /// <summary>
        /// One frame of the game with a key pressed (or none): the input state sees it as a new
        /// press, then the menu manager updates.
        /// </summary>
        static void Frame(Keys? key = null, float elapsed = 0.05f)
        {
            // The game's loop hands the sounds that have finished back to the audio device.
            FrameworkDispatcher.Update();
            var input = GlobalShare.InputState;
            // The previous state is always empty, so a key given here is a new press on every
            // call. A key cannot be held across frames, and Frame() with no key is a frame with
            // nothing pressed.
            input.LastKeyboardState = new KeyboardState();
            input.CurrentKeyboardState = key.HasValue ? new KeyboardState(key.Value) : new KeyboardState();
            // Menus advance by 0.05 s unless a test passes another time.
            GlobalShare.Menus.Update(elapsed);
        }

        static StringStore Line(int length)
        {
            // A line whose width matches the test font's 6-unit glyphs; for example, Line(4) is 24
            // wide.
            return new StringStore { Length = length, Width = 6 * length, Height = StringStore.LineHeight };
        }

        /// <summary>
        /// An NPC placed in a room as the world builds one: read from the NPC table, its stock
        /// picked at world generation (unless the test needs none), loaded when the room
        /// activates; with one plain conversation under its dialogue key.
        /// </summary>
        NPC NewNpc(string id, bool stock = true)
        {
            // Initialize sets the NPC up from its row. PickItems then chooses its stock with an
            // empty list passed in, and Loaded runs as when the room activates, in that order.
            var npc = new NPC { NPCId = id, Position = new Vector2(100, 100) };
            npc.Initialize();
            if (stock)
                npc.PickItems(new List<Item>());
            npc.Loaded();
            var conversations = GlobalShare.World.ConversationSystem.ConversationsByNPC;
            // A conversation is added only when the key has none, so one already present is kept;
            // tests that assign their own afterwards replace it.
            if (!conversations.ContainsKey(npc.DialogueKey))
                conversations[npc.DialogueKey] = new List<Conversation> { new Conversation { Name = "hello", Message = new List<StringStore> { Line(3) } } };
            return npc;
        }

        /// <summary>
        /// How many of the item the player holds.
        /// </summary>
        static int Held(string id)
        {
            int count = 0;
            // Adds up the counts of every held stack with the id, wherever the enumerator finds
            // it.
            var items = GlobalShare.LocalPlayer.GetItemEnumerator();
            while (items.MoveNext())
                if (items.Current.ID == id)
                    count += items.Current.Count;
            return count;
        }

        static int Stock(NPC npc, string id)
        {
            // Adds up the counts of every stack with the id in the NPC's inventory; the result is
            // 0 when none is stocked.
            return npc.GetInventory().Where(item => item.ID == id).Sum(item => item.Count);
        }

        static bool Unlocked(string achievement)
        {
            return GlobalShare.UserInfo.GetAcheivement(achievement).IsUnlocked;
        }

        #region Talk

        [Fact]
        public void TalkingRunsTheConversationAndFiresItsPreAndPostActions()
        {
            var npc = NewNpc("Wynn");
            var fired = new List<string>();
            // The conversation below has SpecialAction1 as its pre action and SpecialAction2 as
            // its post action, which these handlers record.
            npc.OnSpecial1 += () => fired.Add("pre");
            npc.OnSpecial2 += () => fired.Add("post");
            GlobalShare.World.ConversationSystem.ConversationsByNPC["wynn"] = new List<Conversation> {
                new Conversation { Name = "greet", PreAction = SpecialAction.SpecialAction1, PostAction = SpecialAction.SpecialAction2,
                    FinishVariable = "wynn_greeted", Message = new List<StringStore> { Line(4), Line(2) } },
            };

            // Activation runs the pre action at once, before any frame.
            npc.Activate();
            Assert.Equal(new[] { "pre" }, fired);

            // Talk is the only entry, so the menu hands over to the dialogue at once.
            Frame();
            Frame();
            Assert.IsType<DialogueMenu>(GlobalShare.Menus.Menus.Single());

            // A press shows the whole line, the next goes on to the last line, then two more end it.
            Frame(Keys.Z);
            Frame(Keys.Z);
            Frame(Keys.Z);
            // After three presses the last line is not dismissed yet, so the post action has not
            // fired.
            Assert.Empty(fired.Skip(1));
            // The fourth press ends the conversation: the post action fires and the finish
            // variable is set in the world save.
            Frame(Keys.Z);

            Assert.Equal(new[] { "pre", "post" }, fired);
            Assert.True(GlobalShare.WorldSaveState.GetBoolValue("wynn_greeted"));
            // One more frame lets the menu manager drop the closed dialogue.
            Frame();
            Assert.Empty(GlobalShare.Menus.Menus);

            // A room script's line of dialogue plays the same way and calls the script back.
            Database.StringStores["script_line"] = Line(20);
            // The callback runs once the line is dismissed: two presses and a closing frame for
            // this one 20-letter line.
            GlobalShare.Menus.ShowDialogueLine(() => fired.Add("script"), "script_line", npc.Position);
            Frame(Keys.Z);
            Frame(Keys.Z);
            Frame();
            Assert.Equal(new[] { "pre", "post", "script" }, fired);
        }


        [Fact]
        public void AnOpeningTalkComesBeforeTheMenuAndAnswersLeadOnToTheirConversations()
        {
            var innkeeper = NewNpc("Innkeeper");
            var fired = new List<string>();
            innkeeper.OnSpecial3 += () => fired.Add("yes-post");
            innkeeper.OnSpecial4 += () => fired.Add("more-pre");
            innkeeper.OnSpecial5 += () => fired.Add("no-post");
            // The opening conversation is both excluded by inn_asked and sets it, so it plays
            // until it has finished once. Its yes and no answers name the conversations that
            // follow, and yes forwards on to more.
            GlobalShare.World.ConversationSystem.ConversationsByNPC["inn"] = new List<Conversation> {
                new Conversation { Name = "ask", ConversationType = ConversationType.Intialization, ExcludedVariable = "inn_asked",
                    FinishVariable = "inn_asked", YesCommand = "yes", NoCommand = "no", Message = new List<StringStore> { Line(2) } },
                new Conversation { Name = "yes", PostAction = SpecialAction.SpecialAction3, ForwardCommand = "more", Message = new List<StringStore> { Line(2) } },
                new Conversation { Name = "more", PreAction = SpecialAction.SpecialAction4, FinishVariable = "inn_more", Message = new List<StringStore> { Line(2) } },
                new Conversation { Name = "no", PostAction = SpecialAction.SpecialAction5, Message = new List<StringStore> { Line(2) } },
            };

            // The opening talk plays instead of the Talk/Buy menu (its two letters are typed
            // while the menu hands over); yes leads on, and "yes" runs on into "more".
            innkeeper.Activate();
            Frame();
            Frame();
            Assert.IsType<DialogueMenu>(GlobalShare.Menus.Menus.Single());
            // This press ends the already typed question and sets inn_asked at once.
            Frame(Keys.Z);
            Assert.True(GlobalShare.WorldSaveState.GetBoolValue("inn_asked"));
            Frame(Keys.Z);
            Frame(Keys.Z);
            // Z answered yes. The yes conversation's post action fired, and it forwarded to more,
            // whose pre action came next.
            Assert.Equal(new[] { "yes-post", "more-pre" }, fired);
            Frame(Keys.Z);
            Frame(Keys.Z);
            Frame();
            Assert.Empty(GlobalShare.Menus.Menus);
            Assert.True(GlobalShare.WorldSaveState.GetBoolValue("inn_more"));
            // Input is handed back once the chain of conversations ends.
            Assert.False(GlobalShare.IgnoreInput);

            // Once finished it is not offered again: the menu shows.
            innkeeper.Activate();
            Frame();
            // With inn_asked set, the opening talk is skipped and the NPC menu opens on the first
            // frame.
            Assert.IsType<NpcMenu>(GlobalShare.Menus.Menus.Single());

            // Offered again, a no leads to its own conversation.
            GlobalShare.WorldSaveState.SetVarible("inn_asked", false);
            innkeeper.Activate();
            Frame();
            Frame();
            // C answers no, leading to the no conversation, whose post action fires when the two
            // presses after it end that talk.
            Frame(Keys.C);
            Frame(Keys.Z);
            Frame(Keys.Z);
            Assert.Equal(new[] { "yes-post", "more-pre", "no-post" }, fired);
        }

        #endregion

        #region Rescue and stock

        [Fact]
        public void ARescuedNpcTalksAndItsTierUnlockAddsStock()
        {
            var innkeeper = NewNpc("Innkeeper");
            // The tier stock the overworld sets up at generation, plus one id already in stock.
            foreach (var id in new[] { "food_muffin", "food_muffin", "food_muffin", "food_apple" })
                NPC.AddNpcTeirInventory("Innkeeper", Tier.Tier1, id);

            // Rescue takes input away and opens no menu yet.
            innkeeper.Rescue();
            Assert.True(GlobalShare.IgnoreInput);
            Assert.Empty(GlobalShare.Menus.Menus);
            // The rescue music plays 1.5 s before the NPC speaks.
            for (int i = 0; i < 14; i++)
                ScriptEngine.Update(0.1f);
            // 1.4 s in, and still no menu.
            Assert.Empty(GlobalShare.Menus.Menus);
            // After 0.4 s more (1.8 s in all, past the 1.5 s of music) the NPC's menu has opened.
            for (int i = 0; i < 4; i++)
                ScriptEngine.Update(0.1f);
            Assert.IsType<NpcMenu>(GlobalShare.Menus.Menus.Single());

            // Tier 1 adds its listed stock: three muffins where there were none, and one apple on
            // top of the stock PickItems chose, for 4.
            innkeeper.UnlockTeir(Tier.Tier1);

            Assert.Equal(3, Stock(innkeeper, "food_muffin"));
            Assert.Equal(4, Stock(innkeeper, "food_apple"));
            // A tier with no stock listed adds nothing.
            innkeeper.UnlockTeir(Tier.Tier2);
            // GetInventory counts stacks, not items: six distinct entries, the same as before Tier
            // 2.
            Assert.Equal(6, innkeeper.GetInventory().Count);

            // The stock and the tiers still locked are kept with the game's save.
            NPC.AddNpcTeirInventory("Innkeeper", Tier.Tier3, "food_potpie", 2);
            var save = new MemoryStream();
            // The static stock and locked tiers go to a memory stream and are read back after both
            // statics are cleared.
            NPC.SaveInventory(new BinaryWriter(save));
            NPC.NPCInventory.Clear();
            NPC.NPCShopTiers.Clear();
            save.Position = 0;
            NPC.LoadInventory(new BinaryReader(save), 1.79f);
            Assert.Equal(3, Stock(innkeeper, "food_muffin"));
            Assert.Equal(6, innkeeper.GetInventory().Count);
            // Tier 3 was still locked when saved, so its two potpies arrive only now, added to
            // those already stocked, for 4.
            innkeeper.UnlockTeir(Tier.Tier3);
            Assert.Equal(4, Stock(innkeeper, "food_potpie"));
        }

        [Fact]
        public void DuncansFirstTierPaysGoldAndAshsTiersUnlockPotions()
        {
            var duncan = NewNpc("Duncan");
            NPC.AddNpcTeirInventory("Duncan", Tier.Tier1, "gem_ruby");
            int gold = GlobalShare.LocalPlayer.Stats.Gold;

            // Unlocking Duncan's first tier pays 500 gold and adds the listed ruby to his stock,
            // which then holds 2.
            duncan.UnlockTeir(Tier.Tier1);

            Assert.Equal(gold + 500, GlobalShare.LocalPlayer.Stats.Gold);
            Assert.Equal(2, Stock(duncan, "gem_ruby"));

            // Ash's tiers follow the potion list in order; the last one found marks them all.
            var ash = NewNpc("Ash");
            // Tier 2 sets the second potion variable and leaves the first one unset.
            ash.UnlockTeir(Tier.Tier2);
            Assert.True(GlobalShare.WorldSaveState.GetBoolValue(UserInfo.PotionVariables[1]));
            Assert.False(GlobalShare.WorldSaveState.GetBoolValue(UserInfo.PotionVariables[0]));
            // ash_allfound is still false before each unlock, so only the Tier8 unlock sets it.
            // The loop steps through the Tier values from Tier1 to Tier8.
            for (var tier = Tier.Tier1; tier <= Tier.Tier8; tier++)
            {
                Assert.False(GlobalShare.WorldSaveState.GetBoolValue("ash_allfound"));
                ash.UnlockTeir(tier);
            }
            Assert.True(GlobalShare.WorldSaveState.GetBoolValue("ash_allfound"));
        }

        [Fact]
        public void RescuingAllElevenNpcsUnlocksTheirAchievement()
        {
            // Eleven rescue flags; the first ten are set and checked, then the eleventh.
            var flags = new[] { "innkeeper", "blacksmith", "crone", "wynn", "duncan", "ash", "rupert", "dog", "jinx", "hunter", "inventor" };
            foreach (var npc in flags.Take(10))
                GlobalShare.WorldSaveState.SetVarible("rescued_" + npc, true);
            // UserInfo.Update is where the flags are checked against the achievement; ten of
            // eleven leave it locked.
            GlobalShare.UserInfo.Update(0.05f);
            Assert.False(Unlocked("ACH_100_NPC"));

            GlobalShare.WorldSaveState.SetVarible("rescued_inventor", true);
            GlobalShare.UserInfo.Update(0.05f);

            Assert.True(Unlocked("ACH_100_NPC"));
            // With all eleven rescued, the percentage is exactly 100.
            Assert.Equal(100f, GlobalShare.UserInfo.GetNPCsRescuedPercetange());
        }

        #endregion

        #region Buy and sell

        [Fact]
        public void BuyingTakesGoldAndStockAndCountsTowardTheSpendingAchievement()
        {
            var innkeeper = NewNpc("Innkeeper");
            // 100 gold, and 4990 already spent, 10 short of 5000.
            GlobalShare.LocalPlayer.Stats.Gold = 100;
            GlobalShare.UserInfo.SetStat("GoldSpent", 4990);

            innkeeper.Activate();
            // Down moves from Talk to Buy, and Z opens the shop.
            Frame(Keys.Down);
            Frame(Keys.Z);
            // The stock is sorted by value: carrot (5), bread (8, three of them), ...
            Frame(Keys.Down);
            // Z picks the bread, second in the value-sorted list.
            Frame(Keys.Z);
            // Up raises the count to 2, and Z buys: 2 × 8 = 16 gold.
            Frame(Keys.Up);
            Frame(Keys.Z);

            // 100 − 16 = 84 gold left and 3 − 2 = 1 bread in stock. Spending reaches 4990 + 16 =
            // 5006, past the 5000 the achievement needs.
            Assert.Equal(84, GlobalShare.LocalPlayer.Stats.Gold);
            Assert.Equal(2, Held("food_bread"));
            Assert.Equal(1, Stock(innkeeper, "food_bread"));
            Assert.Equal(5006, GlobalShare.UserInfo.GetStat("GoldSpent"));
            Assert.True(Unlocked("ACH_SPEND_5000"));

            // The last one of a stack leaves the shop's list; the count cannot pass the stock.
            Frame(Keys.Z);
            Frame(Keys.Up);
            // Up cannot raise the count past the one bread left, so this buys one for 8 gold,
            // which empties the stack.
            Frame(Keys.Z);
            Assert.Equal(3, Held("food_bread"));
            Assert.Equal(0, Stock(innkeeper, "food_bread"));
            // Four stacks remain once the bread entry is gone.
            Assert.Equal(4, innkeeper.GetInventory().Count);

            // Back leaves the shop for the NPC's menu, and again closes it.
            Frame(Keys.C);
            Assert.IsType<NpcMenu>(GlobalShare.Menus.Menus.Single());
            // A second back closes the NPC menu, and the next frame removes it.
            Frame(Keys.C);
            Frame();
            Assert.Empty(GlobalShare.Menus.Menus);
        }

        [Fact]
        public void APurchaseBeyondThePlayersGoldIsRefused()
        {
            var innkeeper = NewNpc("Innkeeper");
            // 4 gold, half the price of one bread.
            GlobalShare.LocalPlayer.Stats.Gold = 4;

            innkeeper.Activate();
            Frame(Keys.Down);
            Frame(Keys.Z);
            Frame(Keys.Down);
            Frame(Keys.Z);
            // The purchase press is refused, so gold, stock and the spending stat all stay as they
            // were.
            Frame(Keys.Z);

            Assert.Equal(4, GlobalShare.LocalPlayer.Stats.Gold);
            Assert.Equal(0, Held("food_bread"));
            Assert.Equal(3, Stock(innkeeper, "food_bread"));
            Assert.Equal(0, GlobalShare.UserInfo.GetStat("GoldSpent"));
        }

        [Fact]
        public void SellingPaysAFifthForUnequippedGoodsTheNpcTrades()
        {
            // No stock is picked, so only the player's goods come into play.
            var smith = NewNpc("Blacksmith", false);
            var player = GlobalShare.LocalPlayer;
            player.AddItem("food_apple", 1);
            player.AddItem("sword_magic", 1);
            player.AddItem("armor_chain", 1);
            // Wearing the armour keeps it off the sell list.
            player.EQBody = player.ItemsBody.First(item => item.ID == "armor_chain");
            player.AddItem("sword_long", 1);
            player.Stats.Gold = 0;

            smith.Activate();
            // Talk, then Sell.
            Frame(Keys.Down);
            Frame(Keys.Z);
            // Only the long sword is offered (the first entry): food is not traded here, the
            // smith takes nothing magical and the armour is worn.
            Frame(Keys.Z);
            // The sword, worth 100, sells for a fifth: 20 gold.
            Frame(Keys.Z);

            Assert.Equal(20, player.Stats.Gold);
            Assert.Equal(0, Held("sword_long"));
            Assert.Equal(1, Held("sword_magic"));
            Assert.Equal(1, Held("armor_chain"));
            Assert.Equal(1, Held("food_apple"));
        }

        [Fact]
        public void AshSellsTheUnlockedPotionsWithoutRunningOut()
        {
            var ash = NewNpc("Ash");
            // Tier 1 unlocks the mana potion in Ash's shop.
            ash.UnlockTeir(Tier.Tier1);
            // 130 gold: enough for four mana potions at 30 each, with 10 left over.
            GlobalShare.LocalPlayer.Stats.Gold = 130;

            ash.Activate();
            Frame(Keys.Down);
            Frame(Keys.Z);
            // Health first, then the unlocked mana potion: two of them, then one and one more.
            Frame(Keys.Down);
            Frame(Keys.Z);
            // Up raises the count to 2, and the next Z buys both for 60.
            Frame(Keys.Up);
            Frame(Keys.Z);
            // Two more single purchases, each selected and then confirmed, at 30 gold apiece.
            for (int i = 0; i < 2; i++)
            {
                Frame(Keys.Z);
                Frame(Keys.Z);
            }
            Assert.Equal(4, Held("potion_mana"));
            // 130 − 4 × 30 = 10 gold left, and 120 recorded as spent.
            Assert.Equal(10, GlobalShare.LocalPlayer.Stats.Gold);
            Assert.Equal(120, GlobalShare.UserInfo.GetStat("GoldSpent"));

            // Without the gold the purchase is refused.
            Frame(Keys.Z);
            // 10 gold is short of 30, so the count stays at 4.
            Frame(Keys.Z);
            Assert.Equal(4, Held("potion_mana"));
            Assert.Equal(10, GlobalShare.LocalPlayer.Stats.Gold);
        }

        #endregion

        #region Spell upgrade and crafting

        [Fact]
        public void TheSmithCraftsARecipeFromTheIngredients()
        {
            var smith = NewNpc("Blacksmith", false);
            // The hammer flag gives the smith a Craft entry, third after Talk and Sell.
            GlobalShare.WorldSaveState.SetVarible("blacksmith_hammer", true);
            GlobalShare.LocalPlayer.AddItem("ing_iron", 3);

            smith.Activate();
            // Talk, Sell, Craft.
            Frame(Keys.Down);
            Frame(Keys.Down);
            Frame(Keys.Z);
            Frame(Keys.Z);
            // Picking the recipe and confirming uses two of the three iron to make one long sword.
            Frame(Keys.Z);

            Assert.Equal(1, Held("sword_long"));
            Assert.Equal(1, Held("ing_iron"));

            // Short of the ingredients nothing is used up and nothing made.
            Frame(Keys.Z);
            // A single iron is one short of the two the recipe needs.
            Frame(Keys.Z);
            Assert.Equal(1, Held("sword_long"));
            Assert.Equal(1, Held("ing_iron"));
        }

        [Fact]
        public void AGemRaisesASpellToItsNextTier()
        {
            var crone = NewNpc("Crone", false);
            // The crystal ball flag gives the crone an Upgrade entry.
            GlobalShare.WorldSaveState.SetVarible("crone_crystalball", true);
            var player = GlobalShare.LocalPlayer;
            player.AddItem("spell_Blades", 1);
            var blades = player.GetItem<Item>(ItemType.Spell);
            // 400 experience on the level-0 spell, which the player holds in hand.
            blades.Experience = 400;
            player.ItemHand = blades;
            player.AddItem("gem_ruby", 1);

            crone.Activate();
            // Talk, Upgrade; the spell, then the gem.
            Frame(Keys.Down);
            Frame(Keys.Z);
            Frame();
            Frame(Keys.Z);
            Frame(Keys.Z);

            // 400 + 300 passes the 500 a first-tier spell needs; the rest carries over.
            Assert.Equal(0, Held("spell_Blades"));
            Assert.Equal(0, Held("gem_ruby"));
            // The upgraded spell takes the old one's place in hand as spell_Blades1, the
            // UpgradeLevel 1 row for Blades.
            Assert.Equal("spell_Blades1", player.ItemHand.ID);
            // 700 − 500 = 200 experience carried over.
            Assert.Equal(200, player.ItemHand.Experience);
            Assert.Equal(1, Held("spell_Blades1"));
        }

        #endregion

        #region Slot machine

        static int Reel(SlotMachineMenu menu, int reel)
        {
            // Reads the private int field slot1, slot2 or slot3 by reflection; GetField returns
            // null and the read throws if the name is absent.
            return (int)typeof(SlotMachineMenu).GetField("slot" + reel, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
        }

        [Fact]
        public void ThreeOfAKindPaysAndTheTokensUsedGoWhenTheMachineCloses()
        {
            var player = GlobalShare.LocalPlayer;
            player.AddItem("token", 3);
            // With no gold to start, the final gold equals the prize.
            player.Stats.Gold = 0;
            GlobalShare.Menus.ShowSlotMachine();
            var machine = (SlotMachineMenu)GlobalShare.Menus.Menus.Single();

            // A token starts the reels; each press stops the next one, here as each shows the
            // symbol the first stopped on (watching the reels as a player does).
            Frame(Keys.Z);
            Frame(Keys.C);
            for (int i = 0; i < 17; i++)
                Frame();
            Assert.True(machine.Active);
            // Reel 1 is stopped on a nonzero symbol, because symbol 0 pays 0 in the table below
            // and would show nothing.
            while (Reel(machine, 1) == 0)
                Frame();
            Frame(Keys.Z);
            int symbol = Reel(machine, 1);
            for (int reel = 2; reel <= 3; reel++)
            {
                // Each later reel is stopped on the frame where it shows the first reel's symbol.
                while (Reel(machine, reel) != symbol)
                    Frame();
                Frame(Keys.Z);
            }

            Assert.Equal(symbol, Reel(machine, 2));
            Assert.Equal(symbol, Reel(machine, 3));
            // Prize by symbol index; for example, three of symbol 3 pay 50.
            Assert.Equal(new[] { 0, 10, 25, 50, 100, 250, 500 }[symbol], player.Stats.Gold);
            // The token is still held while the machine stays open.
            Assert.Equal(3, Held("token"));

            Frame(Keys.C);
            Assert.False(machine.Active);
            // Closing takes the one token used: 3 − 1 = 2.
            Assert.Equal(2, Held("token"));
        }

        #endregion

        #region Wheel of Fate

        [Fact]
        public void TheShowmansWheelAppliesItsOutcomeAndHeStaysGoneOnceSpun()
        {
            // SaveKey names the world-save flag that is set once he has spun.
            var showman = new Showman { SaveKey = "showman_1", Position = new Vector2(100, 100) };
            showman.Initialize();
            showman.Loaded();
            // His talk ends by spinning the wheel (his first special action).
            GlobalShare.World.ConversationSystem.ConversationsByNPC[showman.DialogueKey] = new List<Conversation> {
                new Conversation { Name = "spin", PostAction = SpecialAction.SpecialAction1, Message = new List<StringStore> { Line(2) } },
            };
            var player = GlobalShare.LocalPlayer;
            player.Stats.Gold = 1000;
            // Snapshots gold, HP, MP, the sum of four stats, poison and the count of held items,
            // so any outcome of the wheel shows as a change.
            Func<string> state = () => string.Join(",", player.Stats.Gold, player.Stats.HP, player.Stats.MP,
                player.Stats.STR + player.Stats.INT + player.Stats.CON + player.Stats.LCK,
                player.StatusEffects.Contains(StatusEffectType.Poison), player.ItemsInventory.Sum(item => item.Count));
            var before = state();

            showman.Activate();
            Frame();
            Frame();
            // The press ends his two-letter line, and its post action opens the wheel.
            Frame(Keys.Z);
            Assert.IsType<WheelofFateMenu>(GlobalShare.Menus.Menus.Single());

            // Charge, let go, wait for the wheel to stop and take the result; a respin goes again.
            int spins = 0;
            do
            {
                Frame(Keys.Z);
                for (int i = 0; i < 10; i++)
                    Frame();
                Frame(Keys.Z);
                // 700 frames of 0.05 s give the wheel 35 s to stop before the result is taken; at
                // most 10 spins are tried.
                for (int i = 0; i < 700; i++)
                    Frame();
                Frame(Keys.Z);
            } while (GlobalShare.Menus.Menus.Any(menu => menu is WheelofFateMenu) && ++spins < 10);

            // Whatever the outcome, it changed the player.
            Assert.NotEqual(before, state());
            // The save key marks him as spun, and exactly one of the won and lose flags is set.
            Assert.True(GlobalShare.WorldSaveState.GetBoolValue("showman_1"));
            Assert.NotEqual(GlobalShare.WorldSaveState.GetBoolValue("showman_won"), GlobalShare.WorldSaveState.GetBoolValue("showman_lose"));
            // He is activated again: his menu (or talk) follows the wheel.
            Assert.IsType<NpcMenu>(GlobalShare.Menus.Menus.Last());

            // Loaded again with his save key set, he is not brought back.
            showman.Loaded();
            Assert.False(showman.IsAlive);
        }

        #endregion

        #region Bosses and the arena

        /// <summary>
        /// A one-screen room on a floor with a door on each side, the given triggers and props
        /// (props are triggers too) and behaviour; the world's current room, built and activated
        /// as on entry.
        /// </summary>
        static RoomInstance NewRoom(IRoomBehavior behaviour, params Trigger[] triggersAndProps)
        {
            // 24 by 14 tiles with a solid floor on row 12. At 16 units a tile the room is 384
            // wide, the width RoomBounds uses below.
            var tiles = new CollisionTile[24, 14];
            for (int x = 0; x < 24; x++)
                tiles[x, 12].CollisionShape = TileShape.Solid;
            var solid = new bool[16, 16];
            for (int i = 0; i < 256; i++)
                solid[i % 16, i / 16] = true;
            // The same masks as in the Lamia test: only Solid collides.
            GlobalShare.TileCollisionMasks = Enumerable.Range(0, 256).Select(shape => shape == (int)TileShape.Solid ? solid : new bool[16, 16]).ToArray();
            // One parameter list feeds both sets: props go to GenericProps, and every other
            // trigger goes to Triggers.
            var template = new RoomTemplate {
                Width = 1, Height = 1, CollisionMapWidth = 24, CollisionMapHeight = 14, CollisionTileMap = tiles,
                TileLayersBackground = new List<Layer>(), TileLayersForeground = new List<Layer>(),
                ConstantTemplate = new SpawnTemplate {
                    GenericProps = triggersAndProps.OfType<GenericProp>().ToList(),
                    Triggers = triggersAndProps.Where(trigger => !(trigger is GenericProp)).ToList() }, RoomBehavior = behaviour,
            };
            var room = new RoomInstance(template) { Id = 1 };
            // Both doors get a link.
            room.LeftDoors[0] = new LinkDefinition();
            room.RightDoors[0] = new LinkDefinition();
            var world = GlobalShare.World;
            world.CurrentRoom = room;
            world.MusicManager = new MusicManager();
            // The screen is marked explored before the room initialises.
            GlobalShare.WorldSaveState.ScreensExplored.Add(new RoomCordinate(1, 0, 0));
            // Intialize runs before Activate, as on entering a room.
            room.Intialize();
            room.Activate();
            return room;
        }

        /// <summary>
        /// Unlike the enemy tests' row, every HitboxType gets stats and the row is marked as a
        /// boss; it also sets up a bestiary counter needing 4 kills.
        /// </summary>
        static void AddEnemyData(Type type, int hp)
        {
            var hitinfo = new Dictionary<HitboxType, HitboxStats>();
            foreach (HitboxType box in Enum.GetValues(typeof(HitboxType)))
                hitinfo[box] = new HitboxStats(DamageType.Hit, 1);
            Database.EnemySpawnInfo[type] = new EnemySpawnData { EnemyType = type, Name = type.Name, MaxHP = hp, XP = 10, Level = 1, Speed = 1f, Hitinfo = hitinfo, IsBoss = true };
            GlobalShare.WorldSaveState.EnemiesKilled[type] = new EnemyCounter { Needed = 4 };
        }

        [Fact]
        public void ABossRoomSealsItsGatesForTheFightThenDropsItsPrizeAndOpensThem()
        {
            AddEnemyData(typeof(Boss), 20);
            var bossRoom = new BossRoom {
                AddDoors = true, DoorTrigger = true, TriggerId = 5, BossSaveKey = "boss_beaten", BossDropItem = "sword_long",
                BossDropKey = "wendigo_drop", CrystalDrop = new Vector2(192, 150), RoomBounds = new Rectangle(0, 0, 384, 216),
            };
            var killed = 0;
            // Trigger 5 covers the whole room, so the player is inside it wherever they stand.
            var room = NewRoom(bossRoom, new Trigger(5) { Bounds = new Rectangle(0, 0, 384, 216), TriggerEnabled = true });
            var behaviour = (BossRoom)room.RoomBehavior;
            behaviour.OnBossKilled += () => killed++;
            // AddDoors gives the room its gates, one on each side.
            var gates = room.GetProps<VerticalDoor>();
            var chest = behaviour.BossDropTreasureChest;
            var boss = new Boss { BloodType = BloodType.None };
            boss.Initialize(new EnemyInfo { EnemyType = typeof(Boss), SpawnPosition = new Vector2(250, 150) });
            var player = GlobalShare.LocalPlayer;
            player.PositionF = new Vector2(100, 180);
            // Each frame the room, then the boss until it reports itself finished.
            bool bossRunning = true;
            // 60 steps of 0.05 s, or 3 s of game time. Once boss.Update has returned false, &&
            // stops calling it.
            Action frames = () => {
                for (int i = 0; i < 60; i++)
                {
                    FrameworkDispatcher.Update();
                    room.Update(0.05f);
                    bossRunning = bossRunning && boss.Update(0.05f);
                }
            };

            // Walking in seals the room and wakes the boss.
            Assert.Equal(2, gates.Count);
            Assert.All(gates, gate => Assert.True(gate.IsOpen));
            frames();
            Assert.All(gates, gate => Assert.False(gate.IsOpen));
            Assert.True(boss.Active);

            // Beaten without a hit taken: the prize appears in its chest, then the gates open.
            boss.Hit(new DamageInfo(player, 50, DamageType.Cut, boss.Position));
            // 50 damage against 20 HP killed the boss outright, but the chest appears only during
            // the frames that follow.
            Assert.False(chest.IsAlive);
            frames();
            Assert.True(chest.IsAlive);
            Assert.Equal("sword_long", chest.ItemDrop.ID);
            // The drop key goes to the user info, which spans games, and the save key goes to the
            // world save.
            Assert.True(GlobalShare.UserInfo.GetBoolVarible("wendigo_drop"));
            Assert.True(GlobalShare.WorldSaveState.GetBoolValue("boss_beaten"));
            Assert.Equal(1, killed);
            Assert.All(gates, gate => Assert.True(gate.IsOpen));
        }

        [Fact]
        public void AFlawlessBossDropBringsItsChestBackOnARevisitAndTheLastOfTheFiveUnlocksTheirAchievement()
        {
            AddEnemyData(typeof(Boss), 20);
            // Builds a boss room whose save and drop keys are named after the boss.
            Func<string, RoomInstance> enter = boss => NewRoom(new BossRoom {
                AddDoors = true, DoorTrigger = true, TriggerId = 5, BossSaveKey = boss + "_beaten", BossDropItem = "sword_long",
                BossDropKey = boss + "_drop", CrystalDrop = new Vector2(192, 150), RoomBounds = new Rectangle(0, 0, 384, 216),
            }, new Trigger(5) { Bounds = new Rectangle(0, 0, 384, 216), TriggerEnabled = true });
            var player = GlobalShare.LocalPlayer;
            player.PositionF = new Vector2(100, 180);
            // Each frame the room, then the boss until it reports itself finished.
            Action<RoomInstance, Boss> frames = (room, boss) => {
                // With a null boss, bossRunning starts false and && never calls boss.Update, so
                // only the room runs.
                bool bossRunning = boss != null;
                for (int i = 0; i < 60; i++)
                {
                    FrameworkDispatcher.Update();
                    room.Update(0.05f);
                    bossRunning = bossRunning && boss.Update(0.05f);
                }
            };
            // Each boss beaten without a hit taken, in a room built afresh (as after a reload); the
            // chest is left unopened.
            Func<string, RoomInstance> fight = name => {
                // Scripts from the previous room are cleared before the room is built again.
                ScriptEngine.Reset();
                var room = enter(name);
                var boss = new Boss { BloodType = BloodType.None };
                boss.Initialize(new EnemyInfo { EnemyType = typeof(Boss), SpawnPosition = new Vector2(250, 150) });
                frames(room, boss);
                Assert.True(boss.Active);
                boss.Hit(new DamageInfo(player, 50, DamageType.Cut, boss.Position));
                frames(room, boss);
                Assert.True(((BossRoom)room.RoomBehavior).BossDropTreasureChest.IsAlive);
                return room;
            };

            fight("wendigo");
            // One drop of five is not enough.
            Assert.False(Unlocked("ACH_100_BOSSDROP"));

            // Back in the room after a reload: the gates stay open and the earned chest stands again.
            ScriptEngine.Reset();
            var revisit = enter("wendigo");
            // Only the room runs; no boss is fought on the revisit.
            frames(revisit, null);
            Assert.All(revisit.GetProps<VerticalDoor>(), gate => Assert.True(gate.IsOpen));
            Assert.True(((BossRoom)revisit.RoomBehavior).BossDropTreasureChest.IsAlive);

            // The other drops, earned in earlier games, then the last one.
            foreach (var drop in new[] { "catakiller_drop", "golem_drop", "trell_drop" })
                GlobalShare.UserInfo.SetStat(drop, true);
            // Wendigo's drop and these three make four of five.
            Assert.False(Unlocked("ACH_100_BOSSDROP"));
            fight("shaman");
            // The shaman's drop is the fifth.
            Assert.True(Unlocked("ACH_100_BOSSDROP"));
        }

        [Fact]
        public void TheArenasLastMatchRunsItsWaveThenItsRewardChestOpensTheGates()
        {
            AddEnemyData(typeof(ArenaMonster), 30);
            var spawns = new SpawnManager();
            spawns.Enemies[typeof(ArenaMonster)] = new PoolList<Enemy>();
            // A single pooled monster, which the fight spawns from here.
            spawns.Enemies[typeof(ArenaMonster)].AddToPool(new ArenaMonster { BloodType = BloodType.None });
            GlobalShare.World.SpawnManager = spawns;
            // Three matches already won, so the next is the fourth.
            foreach (var match in new[] { "arena_match1", "arena_match2", "arena_match3" })
                GlobalShare.WorldSaveState.SetVarible(match, true);
            // The manager's talk ends with his transformation (his first special action).
            GlobalShare.World.ConversationSystem.ConversationsByNPC["ArenaMgr-Fight"] = new List<Conversation> {
                new Conversation { Name = "fight", PostAction = SpecialAction.SpecialAction1, Message = new List<StringStore> { Line(2) } },
            };
            var gate = new VerticalDoor { CollisionBox = new Rectangle(0, 0, 16, 64), Position = new Vector2(16, 128), IsOpen = true, DistanceY = -48, Duration = 1f };
            var room = NewRoom(new ArenaRoom(), gate);
            var arena = (ArenaRoom)room.RoomBehavior;
            var player = GlobalShare.LocalPlayer;
            player.PositionF = new Vector2(400, 180);
            // The gate acted on from here is the room's own, fetched from its props.
            gate = room.GetProps<VerticalDoor>().Single();
            gate.Close();
            // Up to 400 frames of 0.05 s (20 s), stopping as soon as the condition holds. Each
            // frame updates the menus, then the room, then the spawns.
            Action<Func<bool>> until = done => {
                for (int i = 0; i < 400 && !done(); i++)
                {
                    FrameworkDispatcher.Update();
                    GlobalShare.Menus.Update(0.05f);
                    room.Update(0.05f);
                    spawns.Update(0.05f);
                }
            };

            // After the manager's talk and the third frame's press, the one pooled monster is
            // active.
            arena.ManagerActivate();
            Frame();
            Frame();
            Frame(Keys.Z);
            var monster = (ArenaMonster)spawns.Enemies[typeof(ArenaMonster)].Actives.Single();
            until(() => monster.State != EnemyState.Spawning);
            Assert.False(gate.IsOpen);

            // A fixed sequence for the kill's free rolls (no money or magic particle here).
            Utility.RandUnsequential = new FastRandom(7);
            // 999 damage against 30 HP.
            monster.Hit(new DamageInfo(player, 999, DamageType.Cut, monster.Position));
            until(() => arena.Chest.IsAlive);

            Assert.True(arena.Chest.IsAlive);
            Assert.True(GlobalShare.WorldSaveState.GetBoolValue("arena_match4"));
            // The gate stays shut until the chest is opened.
            Assert.False(gate.IsOpen);
            arena.Chest.Activated();
            until(() => gate.IsOpen);
            Assert.True(gate.IsOpen);
            // Opening the chest sets the flag named after the pu_snorkel item.
            Assert.True(GlobalShare.WorldSaveState.GetBoolValue("pu_snorkel"));
        }

        [Fact]
        public void EachBossKillUnlocksItsAchievement()
        {
            // Each boss type with the achievement its kill unlocks.
            var bosses = new Dictionary<Type, string> {
                { typeof(Wendigo), "ACH_BOSS_WEN" }, { typeof(Trell), "ACH_BOSS_KING" }, { typeof(BossMaggot), "ACH_BOSS_CATA" },
                { typeof(Shaman), "ACH_BOSS_SHA" }, { typeof(Ulak), "ACH_BOSS_ULAK" }, { typeof(BossStatue), "ACH_BOSS_GOL" },
                { typeof(ArenaMonster), "ACH_GLADIATOR" },
            };
            foreach (var boss in bosses)
            {
                GlobalShare.WorldSaveState.EnemiesKilled[boss.Key] = new EnemyCounter { Needed = 4 };
                Assert.False(Unlocked(boss.Value));
                // The first recorded kill unlocks the achievement, well short of the 4 the counter
                // needs.
                GlobalShare.WorldSaveState.KilledEnemy(boss.Key, false);
                Assert.True(Unlocked(boss.Value));
            }
        }

        #endregion
    }
}
