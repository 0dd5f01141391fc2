/*
 * Tests the shared library the game builds on: CSV tables through text import and the binary
 * format, polygon collision and saving, the script engine's events, conditions, timeouts and
 * delays, the 2D camera, seeded and free random numbers, word wrapping, and two list types. Each
 * test builds its inputs in memory or in temp files, and deletes those files in a finally block.
 * The script engine keeps static state, so the constructor resets it before each test and Dispose
 * resets it after. The script tests register a ScriptDoor under id 3, add a script that has been
 * saved and reloaded, and call ScriptEngine.Load before they fire the door's event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.CSVProcessor;
using welsalor.common.Graphics;
using welsalor.common.Lists;
using welsalor.common.Scripting;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Scripting.ScriptEditor;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A script target as a room prop would be: an event the script hangs on, a bool condition
    /// method and action methods.
    /// </summary>
    public class ScriptDoor
    {
        /// <summary>
        /// Raised by Open; the saved script names this event by the string "Opened" as its trigger.
        /// </summary>
        public event Action Opened;
        /// <summary>
        /// Read by IsUnlocked, the condition method; Rang and Buzzed count calls so a test can tell
        /// which branch of the script ran.
        /// </summary>
        public bool Unlocked;
        public int Rang;
        public int Buzzed;

        public void Open()
        {
            // With no subscriber Open does nothing; raising a null event directly would throw a
            // NullReferenceException.
            if (Opened != null)
                Opened();
        }

        /// <summary>
        /// Takes no parameters and returns bool, the shape a Method condition needs; a test that
        /// names the void Ring instead expects Load to reject it.
        /// </summary>
        public bool IsUnlocked()
        {
            return Unlocked;
        }

        public void Ring()
        {
            Rang++;
        }

        public void Buzz()
        {
            Buzzed++;
        }
    }

    // The script engine and Utility's random are static, so these tests never run in parallel.
    [Collection("static state")]
    public class CommonTests : IDisposable
    {
        /// <summary>
        /// Runs before each test, so registrations left by another test, such as id 3, cannot make
        /// AddObject throw its duplicate-id exception.
        /// </summary>
        public CommonTests()
        {
            ScriptEngine.Reset();
            ScriptEngine.ScriptObjects.Clear();
        }

        /// <summary>
        /// Resets again after the test, so the next test sharing the static engine starts from the
        /// same state.
        /// </summary>
        public void Dispose()
        {
            ScriptEngine.Reset();
        }

        /// <summary>
        /// GetTempFileName creates an empty file; with null text it stays empty for SaveBinary to
        /// fill; callers delete it in finally.
        /// </summary>
        private static string TempFile(string text = null)
        {
            var path = Path.GetTempFileName();
            if (text != null)
                File.WriteAllText(path, text);
            return path;
        }

        #region CSV tables

        [Fact]
        public void CsvImportSaveLoadAndGetDataByColumn()
        {
            // A '#' line, a tab-separated header row, a blank line and two rows; the asserts
            // expect the comment and blank line to be skipped, leaving two value rows, and the
            // quotes around small to be stripped.
            var txt = TempFile("# enemies\nname\thp\tkind\n\nrat\t12\t\"small\"\nbat\t7\tFlying\n");
            var bin = TempFile();
            try
            {
                var data = CSVUtility.Import(txt);
                // The import goes through SaveBinary and LoadCSVBinary, so the asserts check the
                // binary form the game reads, not only the imported object.
                Utility.SaveBinary(bin, data);
                var loaded = CSVUtility.LoadCSVBinary(bin);

                Assert.Equal(new[] { "name", "hp", "kind" }, loaded.headers);
                Assert.Equal(2, loaded.values.Count);
                // Row indices count data rows from zero, so row 1 is bat, not the header row.
                Assert.Equal("bat", loaded.GetData(1, "name"));
                Assert.Equal(12, loaded.GetDataInt(0, "hp"));
                Assert.Equal(7, loaded.GetData<int>(1, "hp"));
                Assert.Equal("small", loaded.GetData(0, "kind"));

                // Enum columns are read by name.
                loaded.values[1][2] = "Friday";
                // The edit is in memory only; the binary file on disk still holds Flying.
                Assert.Equal(DayOfWeek.Friday, loaded.GetData<DayOfWeek>(1, "kind"));
            }
            finally
            {
                // Both files are removed even when an assertion fails.
                File.Delete(txt);
                File.Delete(bin);
            }
        }

        [Fact]
        public void CsvMissingCellsAndFiles()
        {
            // Two headers but a one-cell row, so the hp column lies past the end of row 0.
            var data = new CSVData
            {
                headers = new List<string> { "name", "hp" },
                values = new List<List<string>> { new List<string> { "rat" } }
            };
            // An unknown column gives null rather than an exception.
            Assert.Null(data.GetData(0, "nope"));
            // A cell missing from a short row gives null as text, 0 from GetData<int>, and null
            // from GetDataInt when the cell is text that is not a number.
            Assert.Null(data.GetData(0, "hp"));
            Assert.Equal(0, data.GetData<int>(0, "hp"));
            Assert.Null(data.GetDataInt(0, "name"));
            // A file that does not exist gives null rather than an exception.
            Assert.Null(CSVUtility.LoadCSVBinary(Path.Combine(Path.GetTempPath(), "no-such-table.ser")));
        }

        [Fact]
        public void RumbleTableFromBinaryCsv()
        {
            var bin = TempFile();
            try
            {
                // Columns name, left, right and time fill name, leftMotor, rightMotor and time;
                // 0.5 and 0.25 are exact binary fractions, so the float equality checks need no
                // tolerance.
                var data = new CSVData
                {
                    headers = new List<string> { "name", "left", "right", "time" },
                    values = new List<List<string>> { new List<string> { "hit", "0.5", "0.25", "200" } }
                };
                Utility.SaveBinary(bin, data);
                var rumble = CSVUtility.LoadRumbleBinary(bin);
                Assert.Single(rumble.array);
                Assert.Equal("hit", rumble.array[0].name);
                Assert.Equal(0.5f, rumble.array[0].leftMotor);
                Assert.Equal(0.25f, rumble.array[0].rightMotor);
                Assert.Equal(200, rumble.array[0].time);
            }
            finally
            {
                File.Delete(bin);
            }
        }

        #endregion

        #region Polygon collision

        /// <summary>
        /// The four corners in order around the edge, starting at (x, y).
        /// </summary>
        private static Polygon Square(float x, float y, float size)
        {
            var p = new Polygon();
            p.Points.Add(new Vector2(x, y));
            p.Points.Add(new Vector2(x + size, y));
            p.Points.Add(new Vector2(x + size, y + size));
            p.Points.Add(new Vector2(x, y + size));
            return p;
        }

        [Fact]
        public void PolygonAgainstRectangleGivesOverlapAndPushOut()
        {
            var poly = Square(0, 0, 10);
            // The square spans x 0 to 10 and the rectangle x 8 to 18: an overlap of 2. On y the
            // rectangle (2 to 8) sits inside 0 to 10, so pushing out along y needs 8. The 2 on x
            // is smallest, and only its size is checked because its sign depends on direction.
            var hit = Collisions.PolygonCollision(poly, new Rectangle(8, 2, 10, 6));
            Assert.True(hit.Intersect);
            Assert.Equal(2f, Math.Abs(hit.MinimumTranslationVector.X), 3);
            Assert.Equal(0f, hit.MinimumTranslationVector.Y, 3);

            // The rectangle starts at x 12, two past the square's right edge.
            var miss = Collisions.PolygonCollision(poly, new Rectangle(12, 0, 10, 10));
            Assert.False(miss.Intersect);
            Assert.False(miss.WillIntersect);
            Assert.Equal(Vector2.Zero, miss.MinimumTranslationVector);

            // Moved by its transform, the same polygon now clears the first rectangle.
            poly.Transform.Position = new Vector2(-5, 0);
            // With the transform applied the square spans x -5 to 5, three short of the
            // rectangle's left edge at 8.
            Assert.False(Collisions.PolygonCollision(poly, new Rectangle(8, 2, 10, 6)).Intersect);
        }

        [Fact]
        public void TouchingPolygonsStillGetAOneUnitPush()
        {
            // The squares only share the edge x = 10, yet the test expects a hit and a translation
            // vector of length 1.
            var hit = Collisions.PolygonCollision(Square(0, 0, 10), Square(10, 0, 10));
            Assert.True(hit.Intersect);
            Assert.Equal(1f, hit.MinimumTranslationVector.Length(), 3);
        }

        [Fact]
        public void PolygonListSavesAndLoadsItsPoints()
        {
            var list = new PolygonList { Square(1, 2, 3), Square(-4, 0, 8) };
            var ms = new MemoryStream();
            // The stream is rewound after Save; without that, Load would start reading at the end
            // of the stream.
            list.Save(new BinaryWriter(ms));
            ms.Position = 0;
            var loaded = new PolygonList();
            loaded.Load(new BinaryReader(ms));

            Assert.Equal(2, loaded.Count);
            Assert.Equal(list[1].Points, loaded[1].Points);
            // The union of the squares (1..4 by 2..5 and -4..4 by 0..8) is x -4 to 4 and y 0 to 8,
            // giving Rectangle(-4, 0, 8, 8).
            Assert.Equal(new Rectangle(-4, 0, 8, 8), loaded.Bounds);
        }

        #endregion

        #region Script engine

        /// <summary>
        /// The assembly-qualified name stored as ObjectType, so the engine can find ScriptDoor from
        /// the saved string; the removed-prop tests use a name that no type has.
        /// </summary>
        private static string T = typeof(ScriptDoor).AssemblyQualifiedName;

        /// <summary>
        /// Calls the named method with no parameters on the object registered as id 3.
        /// </summary>
        private static ScriptAction Call(string method)
        {
            return new ScriptAction { ObjectId = 3, ObjectType = T, TypeName = "ScriptDoor", MethodName = method, Parameters = new object[0] };
        }

        /// <summary>
        /// A room's script as the editor saves it: when the door opens, ring if it is unlocked,
        /// else buzz. It goes through the binary map format, as rooms load it.
        /// </summary>
        private static ScriptObject SavedAndLoaded(string conditionMethod, object value)
        {
            var condition = new ScriptConditions();
            // Calls conditionMethod on object 3 and compares its result with value using ==;
            // Actions run when it holds and ElseActions when it does not.
            condition.Conditions.Add(new ConditionDefinition
            {
                ObjectId = 3, ObjectType = T, TypeName = "ScriptDoor", Property = conditionMethod,
                Operator = "==", Value = value, Parameters = new object[0], ConditionType = ConditionType.Method
            });
            condition.Actions.Add(Call("Ring"));
            condition.ElseActions.Add(Call("Buzz"));
            var trigger = new ScriptEvent { ObjectId = 3, ObjectType = T, TypeName = "ScriptDoor", MethodName = "Opened" };
            trigger.Conditions.Add(condition);
            var script = new ScriptObject();
            script.Triggers.Add(trigger);

            var ms = new MemoryStream();
            // Save, rewind and Load, so the engine only sees what survives the binary map format.
            script.Save(new BinaryWriter(ms));
            ms.Position = 0;
            var loaded = new ScriptObject();
            loaded.Load(new BinaryReader(ms));
            return loaded;
        }

        [Fact]
        public void ScriptEventRunsActionWhenConditionHolds()
        {
            var door = new ScriptDoor();
            // Id 3 must match the ObjectId used throughout the script, or nothing binds to this
            // door.
            ScriptEngine.AddObject(door, 3);
            ScriptEngine.ScriptObjects.Add(SavedAndLoaded("IsUnlocked", true));
            // Called after both the object and the script are added; the door's event does not run
            // the script before this.
            ScriptEngine.Load();

            // Unlocked starts false, so the first opening takes the else branch and buzzes.
            door.Open();
            Assert.Equal(0, door.Rang);
            Assert.Equal(1, door.Buzzed);

            // The counts after the second opening show that each opening ran exactly one branch
            // and that these updates ran none.
            ScriptEngine.Update(0.1f);
            ScriptEngine.Update(0.1f);
            door.Unlocked = true;
            door.Open();
            Assert.Equal(1, door.Rang);
            Assert.Equal(1, door.Buzzed);
        }

        [Fact]
        public void ScriptTimeoutHoldsTheSeriesUntilItsTimeHasPassed()
        {
            int done = 0;
            var series = new ScriptSeries();
            // The action only counts, so done shows whether the series got past the one-second
            // timeout.
            series.Scripts.Add(new ScriptTimeout(1f));
            series.Scripts.Add(new ScriptActionTask(() => done++));
            ScriptEngine.RunScriptSeries(series);

            // These three updates add up to about one second, yet the test expects done to still
            // be 0; it becomes 1 only after the 0.2 and 0 updates.
            ScriptEngine.Update(0.6f);
            ScriptEngine.Update(0.3f);
            ScriptEngine.Update(0.1f);
            Assert.Equal(0, done);
            ScriptEngine.Update(0.2f);
            ScriptEngine.Update(0f);
            Assert.Equal(1, done);
            // One more update is needed before the finished series leaves TasksRunning.
            ScriptEngine.Update(0f);
            Assert.Empty(ScriptEngine.TasksRunning);
        }

        [Fact]
        public void DelayedActionRunsOnceAfterItsDelay()
        {
            int done = 0;
            // After 0.4 seconds the 0.5 delay has not passed; after 0.6 it has, and a further full
            // second must not run the action again.
            ScriptEngine.DelayAction(() => done++, 0.5f);
            ScriptEngine.Update(0.4f);
            Assert.Equal(0, done);
            ScriptEngine.Update(0.2f);
            ScriptEngine.Update(1f);
            Assert.Equal(1, done);
            // The finished delay goes back to the pool, leaving no active entries.
            Assert.Empty(ScriptEngine.DelayActionPool.Actives);
        }

        [Fact]
        public void ScriptEngineRefusesBadRegistrationsAndConditions()
        {
            ScriptEngine.AddObject(new ScriptDoor(), 3);
            // A second object under an id that is already taken throws a plain Exception.
            Assert.Throws<Exception>(() => ScriptEngine.AddObject(new ScriptDoor(), 3));

            // Reset clears the registrations, so id 3 can be used again.
            ScriptEngine.Reset();
            ScriptEngine.AddObject(new ScriptDoor(), 3);
            // Ring returns void, so using it as a condition method makes Load throw with a message
            // about a boolean.
            ScriptEngine.ScriptObjects.Add(SavedAndLoaded("Ring", true));
            var e = Assert.Throws<Exception>(() => ScriptEngine.Load());
            Assert.Contains("must return a boolean", e.Message);
        }

        [Fact]
        public void ScriptEngineSkipsTriggersAndActionsWhoseTypeIsGone()
        {
            // A room's script that still names a prop class the game no longer has, as a trigger
            // and as the first action; the rest of the script keeps working.
            var door = new ScriptDoor();
            ScriptEngine.AddObject(door, 3);
            var script = SavedAndLoaded("IsUnlocked", true);
            // This action comes first and names a type that does not exist; the test expects the
            // engine to skip it and still run the Ring after it.
            script.Triggers[0].Conditions[0].Actions.Insert(0, new ScriptAction { ObjectId = 4, ObjectType = "Tests.RemovedProp", TypeName = "RemovedProp", MethodName = "Ring", Parameters = new object[0] });
            var removed = new ScriptEvent { ObjectId = 4, ObjectType = "Tests.RemovedProp", TypeName = "RemovedProp", MethodName = "Opened" };
            removed.Conditions.Add(new ScriptConditions());
            // A trigger on the missing type with an empty condition group, placed before the
            // door's trigger.
            script.Triggers.Insert(0, removed);
            ScriptEngine.ScriptObjects.Add(script);
            ScriptEngine.Load();

            door.Unlocked = true;
            door.Open();
            // Rang being 1 shows that the door's trigger was still bound and that its Ring action
            // ran.
            Assert.Equal(1, door.Rang);
        }

        [Fact]
        public void ScriptEngineSkipsAConditionGroupWhoseConditionTypeIsGone()
        {
            // A second group on the door's trigger buzzes only while a removed prop says so; it must
            // not buzz on every opening, and the door's own group keeps working.
            var door = new ScriptDoor();
            ScriptEngine.AddObject(door, 3);
            var script = SavedAndLoaded("IsUnlocked", true);
            var gone = new ScriptConditions();
            gone.Conditions.Add(new ConditionDefinition
            {
                ObjectId = 4, ObjectType = "Tests.RemovedProp", TypeName = "RemovedProp", Property = "IsLit",
                Operator = "==", Value = true, Parameters = new object[0], ConditionType = ConditionType.Method
            });
            gone.Actions.Add(Call("Buzz"));
            // Inserted first, so it is met before the door's own group on the same trigger.
            script.Triggers[0].Conditions.Insert(0, gone);
            ScriptEngine.ScriptObjects.Add(script);
            ScriptEngine.Load();

            door.Unlocked = true;
            door.Open();
            Assert.Equal(1, door.Rang);
            // Buzzed 0 shows the group with the missing type was dropped, not run; the door's
            // group takes its Ring branch because Unlocked is true.
            Assert.Equal(0, door.Buzzed);
        }

        #endregion

        #region Camera

        private static Camera2D Camera()
        {
            // A 320 by 180 view over a 1000 by 500 room, following its target without smoothing.
            return new Camera2D(new Vector2(320, 180), null, null, null, null, null, null, null,
                new Rectangle(0, 0, 1000, 500), 1f);
        }

        [Fact]
        public void CameraFollowsItsTargetInsideTheWorldBounds()
        {
            var camera = Camera();
            var target = new CameraPosition { Position = new Vector2(400, 250) };
            // The camera follows this position object on each Update.
            camera.TrackingPoly = target;
            camera.Update(null, 0.016f);
            camera.Update(null, 0.016f);
            // Position is the centre of the view: 400 - 160 and 250 - 90 give the viewport's top
            // left (240, 160).
            Assert.Equal(new Vector2(400, 250), camera.Position);
            Assert.Equal(new Rectangle(240, 160, 320, 180), camera.ViewPort);

            target.Position = new Vector2(2000, -50);
            camera.Update(null, 0.016f);
            // Clamped to the room: x stops at 1000 - 160 = 840 and y at 0 + 90 = 90, so the
            // viewport sits at (680, 0) against the right and top edges.
            Assert.Equal(new Vector2(840, 90), camera.Position);
            Assert.Equal(new Rectangle(680, 0, 320, 180), camera.ViewPort);
        }

        [Fact]
        public void CameraZoomScalesAroundTheScreenCentre()
        {
            var camera = Camera();
            camera.SetPosition(new Vector2(400, 250));
            camera.Update(null, 0.016f);
            // At zoom 1, a point 10 right of the centre (400, 250) lands 10 right of the screen
            // centre (160, 90).
            Assert.Equal(new Vector2(170, 90), camera.WorldToScreen(new Vector2(410, 250)));

            camera.TargetZoom = 2;
            // The test expects the target zoom to be reached within this single update.
            camera.Update(null, 0.016f);
            Assert.Equal(2f, camera.Zoom);
            // At zoom 2 the 10-unit offset becomes 20 pixels, and ScreenToWorld maps the point
            // back.
            Assert.Equal(new Vector2(180, 90), camera.WorldToScreen(new Vector2(410, 250)));
            Assert.Equal(new Vector2(410, 250), camera.ScreenToWorld(new Vector2(180, 90)));
        }

        [Fact]
        public void CameraShakeEndsAfterItsDurationAndReportsRumble()
        {
            var camera = Camera();
            camera.SetPosition(new Vector2(400, 250));
            camera.CameraShake(0.5f, 40f);
            // Right after the call the mode is Rumble; after 0.3 seconds it is Shake, and after
            // 0.6, past the 0.5 duration, it is None.
            Assert.Equal(CameraEffectMode.Rumble, camera.CameraMode);
            Assert.True(camera.DoRumble);
            camera.Update(null, 0.3f);
            Assert.Equal(CameraEffectMode.Shake, camera.CameraMode);
            camera.Update(null, 0.3f);
            Assert.Equal(CameraEffectMode.None, camera.CameraMode);
        }

        [Fact]
        public void CameraMoveCallbackCanStartTheNextMove()
        {
            var camera = Camera();
            camera.SetPosition(new Vector2(400, 250));
            // One update first, so the camera has settled at (400, 250) before the move starts.
            camera.Update(null, 0.1f);
            var done = false;
            // The first move's callback starts a tween; the test expects that new move to survive
            // the first move's completion and to run its own callback.
            camera.MoveToPosition(new Vector2(500, 250), 10f,
                () => camera.TweenToPosition(new Vector2(600, 250), 0.5f, () => done = true));
            // Thirty updates of 0.1 give three seconds, enough in this test for both moves.
            for (int i = 0; i < 30; i++)
                camera.Update(null, 0.1f);
            Assert.True(done);
            Assert.Equal(new Vector2(600, 250), camera.Position);
        }

        #endregion

        #region Random

        [Fact]
        public void SeededRandomRepeatsForTheSameSeedWhateverTheFreeRandomDoes()
        {
            // Same seed, same sequence: the first run draws only from the seeded generator.
            Utility.ResetSeed(1234);
            var first = new List<int>();
            for (int i = 0; i < 8; i++)
                first.Add(Utility.RandomBetweenSeq(0, 1000));

            Utility.ResetSeed(1234);
            var second = new List<int>();
            for (int i = 0; i < 8; i++)
            {
                // Draws from the free random between the seeded draws must not change the seeded
                // sequence.
                Utility.RandomBetween(0, 1000);
                Utility.RandomFloat();
                second.Add(Utility.RandomBetweenSeq(0, 1000));
            }
            Assert.Equal(first, second);

            Utility.ResetSeed(4321);
            var other = new List<int>();
            for (int i = 0; i < 8; i++)
                other.Add(Utility.RandomBetweenSeq(0, 1000));
            Assert.NotEqual(first, other);

            // Nearby seeds part at once, high digits included (a new game's seed is such a draw).
            var leads = new HashSet<int>();
            // For each seed the first draw is discarded; >> 24 keeps the top 7 bits of the second
            // draw (0 to 127), and more than 8 distinct values among 16 seeds is expected.
            for (int seed = 1; seed <= 16; seed++)
            {
                var random = new FastRandom(seed);
                random.Next(1, int.MaxValue);
                leads.Add(random.Next(1, int.MaxValue) >> 24);
            }
            Assert.True(leads.Count > 8);
        }

        [Fact]
        public void RandomStaysInItsRange()
        {
            for (int i = 0; i < 1000; i++)
            {
                // The int overload excludes its upper bound (3 to 5); the float result is checked
                // against 2 to 4 inclusive.
                int n = Utility.RandomBetween(3, 6);
                Assert.InRange(n, 3, 5);
                Assert.InRange(Utility.RandomBetween(2f, 4f), 2f, 4f);
            }
            // Equal bounds give that value; the seeded version with a maximum below the minimum
            // gives the minimum, 7, in the test.
            Assert.Equal(7, Utility.RandomBetween(7, 7));
            Assert.Equal(7, Utility.RandomBetweenSeq(7, 2));
        }

        #endregion

        #region Text

        /// <summary>
        /// A font whose letters are all 6 pixels wide and 10 high; no texture is needed to measure.
        /// </summary>
        private static SpriteFont MonoFont()
        {
            var glyphs = new List<Rectangle>();
            var cropping = new List<Rectangle>();
            var chars = new List<char>();
            var kerning = new List<Vector3>();
            foreach (char c in " abcdefghijklmnopqrstuvwxyz")
            {
                chars.Add(c);
                glyphs.Add(new Rectangle(0, 0, 6, 10));
                cropping.Add(new Rectangle(0, 0, 6, 10));
                // In a SpriteFont kerning entry, Y is the glyph width, so every letter advances
                // exactly 6 pixels with no side bearing.
                kerning.Add(new Vector3(0, 6, 0));
            }
            // No texture, line spacing 10, no extra spacing, and ' ' for characters outside the
            // list.
            return new SpriteFont(null, glyphs, cropping, chars, 10, 0, kerning, ' ');
        }

        [Fact]
        public void WrapTextBreaksBetweenWordsAtTheWidth()
        {
            var font = MonoFont();
            // Each four-letter word is 24 pixels wide, so three fit in 72 pixels and a fourth does
            // not.
            var wrapped = Utility.WrapText("abcd efgh ijkl mnop", font, 72, false);
            // Every word keeps a trailing space, including the last on each line, and lines are
            // joined with Environment.NewLine.
            Assert.Equal("abcd efgh ijkl " + Environment.NewLine + "mnop ", wrapped);

            // Null text gives an empty string rather than an exception.
            Assert.Equal(string.Empty, Utility.WrapText(null, font, 20));
        }

        #endregion

        #region Lists

        [Fact]
        public void SwapListShowsNewItemsOnlyAfterSwap()
        {
            var list = new SwapList<int>();
            // Added items wait in the pending list; Count reports only the live list.
            list.AddSwapList(1);
            list.AddSwapList(2);
            Assert.Equal(0, list.Count);
            list.Swap();
            Assert.Equal(2, list.Count);
            Assert.Equal(2, list[1]);

            list.AddSwapList(3);
            // Swap replaces the live items rather than appending to them: only 3 remains.
            list.Swap();
            Assert.Equal(1, list.Count);
            Assert.Equal(3, list[0]);
        }

        [Fact]
        public void PoolListHandsOutPooledItemsAndTakesThemBack()
        {
            var pool = new PoolList<ScriptDoor>();
            var a = new ScriptDoor();
            pool.AddToPool(a);
            Assert.Same(a, pool.GetNextAvailable());
            // The pool's single item is in use and LazyLoad is still off, so no item is available.
            Assert.Null(pool.GetNextAvailable());

            // Returning the item empties Actives and makes the same instance available again.
            pool.MakeUnusedAt(a);
            Assert.Empty(pool.Actives);
            Assert.Same(a, pool.GetNextAvailable());

            // With LazyLoad on, an empty pool makes a new item instead of returning null, so a and
            // b are both active.
            pool.LazyLoad = true;
            var b = pool.GetNextAvailable();
            Assert.NotNull(b);
            Assert.Equal(2, pool.Actives.Count);
            pool.Reset();
            Assert.Empty(pool.Actives);
        }

        #endregion
    }
}
