/*
 * Static helpers shared across the game: storage and launch paths, float parsing, rectangle,
 * circle and segment tests, angle and interpolation math, random draws, binary save, load and
 * clone through IBinarySaveLoad, text wrapping, time formatting and pixel drawing with a
 * SpriteBatch. Random draws go through two shared FastRandom fields, and ResetSeed reinitializes
 * one of them to make sequences repeatable. Several methods keep state in static fields between
 * calls: ParseFloat caches a culture, the first WrapText caches its last input and output, and
 * ConvertSecondstoDisplay fills and returns the public Stringbuilder, which the next call or
 * ClearStringbuilder wipes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using welsalor.common.Scripting.Interfaces;
using Microsoft.Xna.Framework;
using ExtensionMethods = welsalor.common.Extentions;
using SDL2;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace welsalor.common
{
    public static class Utility
    {
        private static string _storageRoot;        
        /// <summary>
        /// Launch directory. SetLocalPath sets it up front; otherwise GetDirectory fills it from
        /// the executing assembly on first use and keeps it.
        /// </summary>
        private static string _localPath;
        #region varriables
        /// <summary>
        /// Angle constants in radians, with 11 and 22 degrees written as literals and the rest
        /// computed by MathHelper when the class initializes. They are writable statics, so an
        /// assignment anywhere changes them for every caller.
        /// </summary>
        public static float Radians11 = 0.1919862177193763f;
        public static float Radians22 = 0.38397244f;
        public static float Radians45 = MathHelper.PiOver4;
        public static float Radians60 = MathHelper.ToRadians(60f);
        public static float Radians90 = MathHelper.PiOver2;
        public static float Radians120 = MathHelper.ToRadians(120f);
        public static float Radians135 = MathHelper.ToRadians(135f);
        public static float Radians160 = MathHelper.ToRadians(160f);
        public static float Radians180 = MathHelper.ToRadians(180f);
        public static float Radians270 = MathHelper.ToRadians(270f);
        public static float Radians315 = MathHelper.ToRadians(315f);
        public static float Radians338 = MathHelper.ToRadians(338f);
        public static float Radians360 = MathHelper.ToRadians(360f);

        /// <summary>
        /// RandSequential is the generator that ResetSeed reinitializes and that the Seq methods
        /// draw from, so a fixed seed replays the same sequence. RandUnsequential serves
        /// RandomFloat and the other RandomBetween overloads and is never reseeded in this class.
        /// </summary>
        public static FastRandom RandSequential = new FastRandom();
        public static FastRandom RandUnsequential = new FastRandom();
        #endregion

        /// <summary>
        /// Built on the first ParseFloat call and reused afterwards.
        /// </summary>
        private static CultureInfo _culture;
        /// <summary>
        /// Last text given to the caching WrapText, and the string it produced; together with
        /// _wrapBuilder they carry that method's state from one call to the next.
        /// </summary>
        private static string _last;
        private static string _lastOut;
        private static StringBuilder _wrapBuilder = new StringBuilder();
        /// <summary>
        /// Public scratch builder. ConvertSecondstoDisplay clears and refills it and returns this
        /// same instance, so a caller holding the result sees it change on the next call.
        /// </summary>
        public static StringBuilder Stringbuilder = new StringBuilder();

        public static void SetLocalPath(string path)
        {
            Utility._localPath = path;
        }

        public static void SetStorageRoot(string root)
        {
            Utility._storageRoot = root;
        }

        public static float ParseFloat(string v)
        {
            if (_culture == null)
            {
                // The culture is cloned only once, so a change to CurrentCulture after the first
                // call is not seen. Text that Single.Parse rejects makes this method throw rather
                // than return a default.
                _culture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
                _culture.NumberFormat.CurrencyDecimalSeparator = ".";
            }
            return Single.Parse(v, NumberStyles.Any, _culture);
        }                

        public static string AppendFolder(string path, string folder, string ext)
        {
            // Whichever of backslash or slash comes last marks the directory split. Example:
            // maps\town/level1.tmx with folder bak and ext bin splits at the slash and gives
            // maps\town/bak/level1.bin.
            int dirdiv = path.LastIndexOf("\\");
            var div2 = path.LastIndexOf("/");
            if (div2 > dirdiv)
                dirdiv = div2;

            // A path with neither separator leaves dirdiv at -1 and Substring throws, and the file
            // name likewise needs a dot. Only the text before the first dot is kept, so a.b.c
            // becomes a.
            string file = path.Substring(0, dirdiv);
            string file2 = path.Substring(dirdiv+1);
            int dotdiv = file2.IndexOf(".");

            string fileonly = file2.Substring(0, dotdiv);
            return string.Format("{0}/{1}/{2}.{3}", file, folder, fileonly, ext);
        }

        /// <summary>
        /// Returns the directory the game launched from.
        /// </summary>
        /// <returns></returns>
        public static string GetDirectory()
        {
            // Lazy fill: a SetLocalPath call made before the first GetDirectory wins, and one made
            // later replaces the cached value.
            if (Utility._localPath == null)
                Utility._localPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            return Utility._localPath;
        }
        
        /// <summary>
        /// Picks a per-user data directory from the SDL platform name. It returns only the base
        /// path, with no game folder appended.
        /// </summary>
        public static string GetStorageRoot()
        {
            // Determine base path
            string basepath;
            if (SDL.SDL_GetPlatform().Equals("Windows"))
            {
                // Do not use Environment.SpecialFolder.LocalApplicationData
                // https://code.google.com/p/xna4mono/issues/detail?id=79
                basepath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else if (SDL.SDL_GetPlatform().Equals("Mac OS X"))
            {
                // Mac: HOME followed by Library/Application Support, or the current directory "."
                // when HOME is unset.
                basepath = Environment.GetEnvironmentVariable("HOME");
                if (String.IsNullOrEmpty(basepath))
                {
                    return ".";
                }
                basepath += "/Library/Application Support";
            }
            else if (SDL.SDL_GetPlatform().Equals("Linux"))
            {
                // Linux: XDG_DATA_HOME as given when it is set; otherwise HOME followed by
                // .local/share, or "." when HOME is unset too.
                basepath = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
                if (String.IsNullOrEmpty(basepath))
                {
                    basepath = Environment.GetEnvironmentVariable("HOME");
                    if (String.IsNullOrEmpty(basepath))
                    {
                        return ".";
                    }
                    basepath += "/.local/share";
                }
            }
            else
            {
                // Any other platform name stops here with a plain Exception.
                throw new Exception("StorageDevice: Platform.OSVersion not handled!");
            }
            return basepath;
        }

        /// <summary>
        /// Inclusive test, so rectangles that only share an edge count as touching. Example:
        /// (0,0,10,10) and (10,0,5,5) give r1.Right 10 and r2.Left 10, no check fails, and the
        /// result is true. CollideRectangles uses the same logic.
        /// </summary>
        public static bool RectangleIntersect(Microsoft.Xna.Framework.Rectangle r1, Microsoft.Xna.Framework.Rectangle r2)
        {
            if (r1.Bottom < r2.Top)
            {
                return false;
            }
            if (r1.Top > r2.Bottom)
            {
                return false;
            }
            if (r1.Right < r2.Left)
            {
                return false;
            }
            if (r1.Left > r2.Right)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Relies on Rectangle.Intersects, which is strict, so contact along an edge alone returns
        /// false here even though the two-argument overload returns true. Example: (0,0,10,10) and
        /// (5,5,10,10) give overlap X 5, Width min(10,15)-5 = 5, Y 5 and Height 5.
        /// </summary>
        public static bool RectangleIntersect(this Microsoft.Xna.Framework.Rectangle value1, Microsoft.Xna.Framework.Rectangle value2, out Microsoft.Xna.Framework.Rectangle overlap)
        {
            if (value1.Intersects(value2))
            {
                overlap.X = (int)System.Math.Max(value1.X, value2.X);
                overlap.Width = (int)System.Math.Min(value1.X + value1.Width, value2.X + value2.Width) - overlap.X;
                overlap.Y = (int)System.Math.Max(value1.Y, value2.Y);
                overlap.Height = (int)System.Math.Min(value1.Y + value1.Height, value2.Y + value2.Height) - overlap.Y;
                return true;
            }
            // overlap is an out parameter, so every path must assign it; Empty marks the
            // no-overlap case.
            overlap = Microsoft.Xna.Framework.Rectangle.Empty;
            return false;
        }

        public static bool CircleIntersect(this Vector2 aPos, float aRadius, Vector2 bPos, float bRadius)
        {
            // Compares the true center distance, square root included, with the plain sum of the
            // radii. The test is strict, so circles exactly that far apart do not intersect.
            // Example: radii 3 and 4 with centers 7 apart gives false.
            float sumRadiusSqr = aRadius + bRadius;
            float distance = Vector2.Distance(aPos, bPos);
            bool result = distance < sumRadiusSqr;
            return result;
        }

        /// <summary>
        /// Half-open test: with r = (0,0,16,16), the point (0,5) is inside and (16,5) is not, so a
        /// point on an edge shared by two adjacent tiles belongs to just one of them.
        /// </summary>
        public static bool PointInRectangle(this Vector2 p, Rectangle r)
        {
            // exclude the right and bottom edges, this improves tile collision resolution
            // by preferring the tile in the direction of motion when potentially overlapping 2 tiles
            if (p.X >= r.Right)
                return false;
            if (p.X < r.Left)
                return false;
            if (p.Y < r.Top)
                return false;
            if (p.Y >= r.Bottom)
                return false;
            return true;
        }

        /// <summary>
        /// Collides a line with a rectangle.
        /// </summary>
        public static bool LineIntersectsRect(Point p1, Point p2, Rectangle r)
        {
            // Checks the four edges in turn (top, right, bottom, left) and stops at the first hit.
            // The final Contains test covers a segment lying wholly inside the rectangle, which
            // crosses no edge.
            return LineIntersectsLine(p1, p2, new Point(r.X, r.Y), new Point(r.X + r.Width, r.Y)) ||
                   LineIntersectsLine(p1, p2, new Point(r.X + r.Width, r.Y), new Point(r.X + r.Width, r.Y + r.Height)) ||
                   LineIntersectsLine(p1, p2, new Point(r.X + r.Width, r.Y + r.Height), new Point(r.X, r.Y + r.Height)) ||
                   LineIntersectsLine(p1, p2, new Point(r.X, r.Y + r.Height), new Point(r.X, r.Y)) ||
                   (r.Contains(p1) && r.Contains(p2));
        }


        /// <summary>
        /// Determines if a line intersects another line. 
        /// </summary>
        /// <returns></returns>
        private static bool LineIntersectsLine(Point l1p1, Point l1p2, Point l2p1, Point l2p2)
        {
            // Solves the two segments parametrically: d is the cross product of their directions,
            // and r and s are where the crossing falls along the first and the second segment.
            // Example: (0,0)-(2,2) against (0,2)-(2,0) gives q -4, d -8, r 0.5 and s 0.5, a hit at
            // both midpoints.
            float q = (l1p1.Y - l2p1.Y)*(l2p2.X - l2p1.X) - (l1p1.X - l2p1.X)*(l2p2.Y - l2p1.Y);
            float d = (l1p2.X - l1p1.X)*(l2p2.Y - l2p1.Y) - (l1p2.Y - l1p1.Y)*(l2p2.X - l2p1.X);

            // Parallel segments give d 0 and count as no hit, even when they are collinear and
            // overlap.
            if (d == 0)
            {
                return false;
            }

            float r = q/d;

            q = (l1p1.Y - l2p1.Y)*(l1p2.X - l1p1.X) - (l1p1.X - l2p1.X)*(l1p2.Y - l1p1.Y);
            float s = q/d;

            // Both bounds are inclusive, so segments that meet only at an endpoint still
            // intersect.
            if (r < 0 || r > 1 || s < 0 || s > 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Spherical interpolation between direction vectors. Acos of the dot product assumes both
        /// vectors are unit length, since a dot outside -1..1 yields NaN. Example: (1,0) to (0,1)
        /// at step 0.5 gives theta pi/2 and a weight of sin(pi/4) on each, about (0.707, 0.707).
        /// </summary>
        public static Vector2 Slerp(Vector2 from, Vector2 to, float step)
        {
            if (step == 0)
            {
                return from;
            }
            // Exact matches only: a step of 0 or 1, or identical vectors, skip the trigonometry.
            if (from == to || step == 1)
            {
                return to;
            }

            double theta = Math.Acos(Vector2.Dot(from, to));
            if (theta == 0)
            {
                return to;
            }

            double sinTheta = Math.Sin(theta);
            return (float)(Math.Sin((1 - step) * theta) / sinTheta) * from + (float)(Math.Sin(step * theta) / sinTheta) * to;
        }

        /// <summary>
        /// curves the angle of any sort of planer rotation (with 0 at noon) the direction of
        /// a camera in your game by the given curve factor (from 0 to 1). This code works by treating
        /// the rotation as two vectors and interpolating between them normally. Then it takes
        /// the final result and returns the angle the new vector is pointing in from its
        /// start point.
        /// </summary>
        public static float CurveAngle(float from, float to, float step)
        {
            // Angles become unit vectors (cos, sin) with 0 along +X, are slerped, and are read
            // back with Atan2. Example: from 0 to pi/2 at step 0.5 gives pi/4. Acos picks the
            // smaller angle, so the turn takes the shorter way round. The early returns hand back
            // from or to unchanged, while the interpolated path lands in Atan2's range of -pi to
            // pi.
            if (step == 0)
            {
                return from;
            }
            if (from == to || step == 1)
            {
                return to;
            }

            Vector2 v1 = new Vector2((float)Math.Cos(from), (float)Math.Sin(from));
            Vector2 v2 = new Vector2((float)Math.Cos(to), (float)Math.Sin(to));
            Vector2 res = Slerp(v1, v2, step);
            float result = (float)Math.Atan2(res.Y, res.X);
            return result;
        }

        public static float ConvertDegreesToRadians(float degrees)
        {
            // Computed in double and then narrowed to float; 180 gives pi.
            float radians = (float)(Math.PI / 180 * degrees);
            return radians;
        }

        public static float ConvertRadiansToDegrees(float radians)
        {
            float degrees = (float)(180 / Math.PI * radians);
            return degrees;
        }

        public static Vector2 RadiansToVector2(float radians)
        {
            // (cos, sin) already has length 1 up to rounding, so Normalize only trims float error;
            // 0 radians gives (1,0).
            Vector2 vector = new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians));
            if (vector != Vector2.Zero)
            {
                vector.Normalize();
            }
            return vector;
        }

        public static float Vector2ToRadians(this Vector2 vector)
        {
            // The zero vector gives 0, since Atan2(0,0) is 0. Example: (0,1) gives pi/2.
            double theta = Math.Atan2(vector.Y, vector.X);
            return MathHelper.WrapAngle((float)theta);
        }

        public static Vector2 RotateVector2(Vector2 pointToRotate, Vector2 centerPoint, double angleInRadians)
        {
            double cosTheta = Math.Cos(angleInRadians);
            double sinTheta = Math.Sin(angleInRadians);

            // Each coordinate is cast to int, truncating toward zero, so results snap to whole
            // units. Example: (10,0) rotated about (0,0) by pi/2 gives X (int) of about 6e-16,
            // which is 0, and Y 10. But (1,0) rotated by pi/4 gives about 0.707 on each axis and
            // truncates to (0,0).
            var p = new Vector2()
            {
                X = (int)(cosTheta * (pointToRotate.X - centerPoint.X) - sinTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.X),
                Y = (int)(sinTheta * (pointToRotate.X - centerPoint.X) + cosTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.Y)
            };

            return p;
        }

        public static Vector2 GetVectorFromDistanceAndAngle(Vector2 startPos, float distance, float theta)
        {
            // Polar offset from startPos with theta 0 along +X. Example: distance 5 at pi/2 from
            // (1,1) gives about (1,6), allowing for float rounding.
            var p = new Vector2
            {
                X = startPos.X + distance * (float)Math.Cos(theta),
                Y = startPos.Y + distance * (float)Math.Sin(theta)
            };
            return p;
        }

        public static float AngleBetweenVectors(this Vector2 startPosition, Vector2 endPosition)
        {
            // The heading of the segment from startPosition to endPosition, not the angle between
            // two direction vectors; (0,0) to (0,5) gives pi/2.
            return MathHelper.WrapAngle((float)Math.Atan2(endPosition.Y - startPosition.Y, endPosition.X - startPosition.X));
        }

        /// <summary>
        /// returns a float between 0 and 1.
        /// </summary>
        /// <returns>The float.</returns>
        public static float RandomFloat()
        {
            // Draws from RandUnsequential, so ResetSeed does not make this repeatable.
            return (float)RandUnsequential.NextDouble();
        }

        /// <summary>
        /// initiates the Random to always use the same sequence.
        /// </summary>
        /// <param name="seed">The int to seed the random number generator with.</param>
        public static void ResetSeed(int seed)
        {
            // Only RandSequential is reinitialized; the unsequential draws carry on unaffected.
            RandSequential.Reinitialise(seed);
        }

        public static float RandomBetween(this float min, float max)
        {
            // Linear map of a NextDouble draw onto min..max; when min is larger than max, the
            // range simply runs backwards.
            return min + (float)RandUnsequential.NextDouble() * (max - min);
        }

        public static float RandomBetweenSeq(float min, float max)
        {
            return min + (float)RandSequential.NextDouble() * (max - min);
        }

        public static bool Random5050Seq()
        {
            // Both literals are ints, so overload resolution picks the int RandomBetweenSeq, and
            // the test compares an integer draw from Next(0, 2) with zero rather than a float.
            return RandomBetweenSeq(0, 2) == 0;
        }

        public static bool Random5050()
        {
            // Binds to the int overload in the same way as Random5050Seq, but draws from the
            // unsequential generator.
            return RandomBetween(0, 2) == 0;
        }

        public static int RandomBetween(this int min, int max)
        {
            // No draw happens when max is not above min: (5,5) gives 5 and (7,3) gives 7, and the
            // generator is not touched.
            return max > min ? RandUnsequential.Next(min, max) : min;
        }

        public static int RandomBetweenSeq(this int min, int max)
        {
            // Skipping the draw for an empty range also leaves the seeded sequence unadvanced,
            // which matters when a seed is replayed.
            return max > min ? RandSequential.Next(min, max) : min;
        }

        /// <summary>
        /// Deep clone the given object and returns the new instance. The clone and its contents will be completely new instances of the class
        /// </summary>
        /// <returns>The deep clone.</returns>
        /// <param name="obj">The object.</param>
        public static T DeepClone<T>(this T obj) where T : IBinarySaveLoad
        {
            // The clone is built from obj's runtime type, so a derived object clones as the
            // derived type, and that type needs a public parameterless constructor for
            // Activator.CreateInstance. The copy is exactly as deep as the data Save writes and
            // Load reads. A null obj fails at GetType.
            System.Type type = obj.GetType();
            using (var memoryStream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(memoryStream))
                {
                    obj.Save(writer);
                    // Rewind after writing so that Load reads from the first byte; left at the
                    // end, the reader would hit the end of the stream at once.
                    memoryStream.Position = 0;
                    using (var reader = new BinaryReader(memoryStream))
                    {
                        var newObj = (T)Activator.CreateInstance(type);
                        newObj.Load(reader);
                        writer.Close();
                        reader.Close();
                        writer.Dispose();
                        reader.Dispose();

                        return newObj;
                    }
                }
            }
        }

        public static T LoadBinary<T>(string path) where T : IBinarySaveLoad
        {
            // A missing file yields default(T), which is null for reference types, instead of
            // throwing, so callers must check the result.
            if (File.Exists(path))
            {
                using (var file = File.OpenRead(path))
                {
                    var reader = new BinaryReader(file);
                    // As in DeepClone, T needs a public parameterless constructor; exactly T is
                    // created, never a runtime subtype.
                    var newObj = (T)Activator.CreateInstance(typeof(T));
                    newObj.Load(reader);
                    return newObj;
                }
            }

            return default(T);
        }

        public static void SaveBinary<T>(string path, T obj) where T : IBinarySaveLoad
        {
            // FileMode.Create truncates an existing file; the using block closes the file stream
            // when Save returns.
            using (var file = File.Open(path, FileMode.Create, FileAccess.Write))
            {
                var writer = new BinaryWriter(file);
                obj.Save(writer);
            }
        }

        public static T[,] ResizeArray<T>(T[,] original, int rows, int cols)
        {
            // Copies only the region the old and new bounds share. Example: a 3x4 array resized to
            // 2x6 copies rows 0-1 and columns 0-3, and every other cell stays default(T).
            var newArray = new T[rows, cols];
            int minRows = Math.Min(rows, original.GetLength(0));
            int minCols = Math.Min(cols, original.GetLength(1));
            for (int i = 0; i < minRows; i++)
                for (int j = 0; j < minCols; j++)
                    newArray[i, j] = original[i, j];
            return newArray;
        }

        public static void ClearStringbuilder()
        {
            if (Stringbuilder.Length > 0)
                Stringbuilder.Remove(0, Stringbuilder.Length);
        }

        /// <summary>
        /// Greedy word wrap: each word is measured alone, and a line break goes in before any word
        /// that would push the running width past length. The running width adds font.Spacing after
        /// each word, and every word, the last included, is followed by a space. Example: length
        /// 100, words 40 wide, spacing 0: two words reach 80, the third would reach 120, so it
        /// starts a new line. A first word wider than length still triggers AppendLine, so the
        /// output then opens with an empty line.
        /// </summary>
        public static string WrapText(this string text, SpriteFont font, int length, bool cache = true)
        {
            if (text == null)
            {
                return string.Empty;
            }

            // The cache is keyed on the text alone, so while cache is true a repeat call with the
            // same text but another font or length returns the earlier output.
            if (text == _last)
            {
                if (cache)
                    return _lastOut;
            }
            else
            {
                _last = text;
            }

            if (_wrapBuilder.Length > 0)
                _wrapBuilder.Remove(0, _wrapBuilder.Length);
            var words = text.Split(' ');
            float curlineLength = 0;
            float spacelen = font.Spacing;
            for (int i = 0; i < words.Length; i++)
            {
                var measure = font.MeasureString(words[i]);
                if (curlineLength + measure.X > length)
                {
                    _wrapBuilder.AppendLine();
                    curlineLength = 0;
                }
                _wrapBuilder.Append(words[i]);
                _wrapBuilder.Append(' ');
                curlineLength += measure.X + spacelen;
            }
            _lastOut = _wrapBuilder.ToString();
            return _lastOut;
        }

        public static string WrapText (string text, SpriteFont font, int length, ref Vector2 pos)
        {
            // Uncached wrap that measures the whole candidate line (current text plus the next
            // word) and compares the length of that size vector, width and height together, with
            // length. Each break moves pos up by the measured height, so pos ends one line higher
            // per break. A null text throws at Split.
            var curline = string.Empty;
            var broken = string.Empty;
            var words = text.Split(' ');
            for (int i = 0; i < words.Length; i++)
            {
                var size = font.MeasureString(curline + words[i]);
                if (size.Length() > length)
                {
            		broken += curline + '\n';
            		curline = string.Empty; 
            		pos = new Vector2(pos.X, pos.Y - size.Y);
                }
                curline += words[i] + ' ';
            }
            return broken + curline;
        }


        public static StringBuilder ConvertSecondstoDisplay(float totalSeconds)
        {
            // Splits the total into whole hours, minutes and seconds, dropping fractions, and pads
            // each to two digits. Example: 3725.9 gives hours 1, remainder 125.9, minutes 2 and
            // seconds 5, so 01:02:05. Hours of 100 or more print with all their digits.
            Utility.ClearStringbuilder();
            int hours = ((int)(totalSeconds / 3600));
            totalSeconds %= 3600;
            int minutes = ((int)(totalSeconds / 60));
            int seconds = ((int)(totalSeconds % 60));


            if (hours < 10)
                Stringbuilder.AppendWithoutGarbage(0);
            Stringbuilder.AppendWithoutGarbage(hours);
            Stringbuilder.Append(':');
            if (minutes < 10)
                Stringbuilder.AppendWithoutGarbage(0);
            Stringbuilder.AppendWithoutGarbage(minutes);
            Stringbuilder.Append(':');
            if (seconds < 10)
                Stringbuilder.AppendWithoutGarbage(0);
            Stringbuilder.AppendWithoutGarbage(seconds);
            return Stringbuilder;
        }

        public static float RemapValue(float val, float oldMin, float oldMax, float newMin, float newMax)
        {
            // Linear remap with no clamping: 5 in 0..10 onto 100..200 gives 150, and 15 gives 250.
            // Equal oldMin and oldMax divide by zero in float arithmetic, giving infinity or NaN
            // rather than an exception.
            float originalRange = oldMax - oldMin;
            float newRange = newMax - newMin;
            float outVal = (((val - oldMin) * newRange) / originalRange) + newMin;
            return outVal;
        }

        public static Vector2 HeadToPosition(this Vector2 original, Vector2 target, float speed)
        {
            // Steps at most speed toward target and snaps exactly onto it when it is within one
            // step. Example: (0,0) toward (10,0) at speed 3 gives (3,0), and from (9,0) it gives
            // (10,0). The zero check keeps Normalize away from the zero vector.
            float distance = Vector2.Distance(original, target);

            if (distance <= speed)
            {
                original = target;
            }
            else
            {
                var v = target - original;
                if (v != Vector2.Zero)
                {
                    v.Normalize();
                }
                original += v*speed;
            }

            return original;
        }

        public static float TurnToFace(float desiredAngle, float currentAngle, float turnSpeed)
        {
            // Turns the shorter way round: WrapAngle brings the difference into -pi..pi before it
            // is clamped to turnSpeed. Example: current 3.0, desired -3.0 and speed 0.1 give a
            // difference of -6.0, wrapped to about 0.283 and clamped to 0.1, so the result is 3.1
            // rather than a long turn through zero.
            float angleDif = MathHelper.WrapAngle(desiredAngle - currentAngle);
            angleDif = MathHelper.Clamp(angleDif, -turnSpeed, turnSpeed);
            return MathHelper.WrapAngle(currentAngle + angleDif);
        }

        public static float HeadToFloat(this float original, float target, float speed)
        {
            // Moves by speed toward target and clamps at it; the second test reads the unchanged
            // original, so at most one step is taken. Example: 9 toward 10 at speed 3 gives 10,
            // and 0 toward 10 gives 3.
            var ret = original;
            if (original < target)
            {
                ret = original + speed;
                if (ret > target)
                {
                    ret = target;
                    return ret;
                }
            }
            if (original > target)
            {
                ret = original - speed;
                if (ret < target)
                {
                    ret = target;
                    return ret;
                }
            }
            return ret;
        }

        /// <summary>
        /// Steps the same way as the value overload, but updates original in place and reports
        /// arrival. Example: 9 toward 10 at speed 3 sets 10 and returns true; 0 toward 10 sets 3
        /// and returns false.
        /// </summary>
        public static bool HeadToFloat(ref float original, float target, float speed)
        {
            if (original < target)
            {
                original = original + speed;
                if (original > target)
                {
                    original = target;
                    return true;
                }
            }
            if (original > target)
            {
                original = original - speed;
                if (original < target)
                {
                    original = target;
                    return true;
                }
            }
            return original == target;
        }

        /// <summary>
        /// Steps each axis separately by its matching speed component and, unlike the float-speed
        /// overload, does no clamping or snapping onto the target.
        /// </summary>
        public static Vector2 HeadToPosition(this Vector2 original, Vector2 target, Vector2 speed)
        {
            if (original.X < target.X)
            {
                original = new Vector2(original.X + speed.X, original.Y);
            }
            if (original.X > target.X)
            {
                original = new Vector2(original.X - speed.X, original.Y);
            }
            if (original.Y > target.Y)
            {
                original = new Vector2(original.X, original.Y - speed.Y);
            }
            if (original.Y < target.Y)
            {
                original = new Vector2(original.X, original.Y + speed.Y);
            }

            return original;
        }

        public static string[] GetNames(Type enumType)
        {
            // Reads the public static fields, which for an enum are its members. An alias member
            // that shares another member's value still appears under its own name. The order is
            // whatever GetFields returns.
            FieldInfo[] fields = enumType.GetFields(BindingFlags.Public | BindingFlags.Static);
            return fields.Select(f => f.Name).ToArray();
        }

        public static T[] GetValues<T>(Type enumType)
        {
            FieldInfo[] fields = enumType.GetFields(BindingFlags.Public | BindingFlags.Static);
            var values = new T[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                // Each field is read statically and cast to T; an alias repeats the value of the
                // member it names.
                values[i] = (T)fields[i].GetValue(null);
            }

            return values;
        }

        /// <summary>
        /// retorns a point containing a random point within circle around position
        /// </summary>
        /// <returns>The point around point.</returns>
        /// <param name="position">Position.</param>
        /// <param name="minDistance">Minimum distance from position</param>
        /// <param name="maxDistance">Max distance from position</param>
        public static Vector2 RandomPointAroundPoint(Vector2 position, float minDistance, float maxDistance)
        {
            // The int literal 0 widens to float, so both draws use the float RandomBetween on the
            // unsequential generator. The distance is uniform between its bounds, which packs
            // points more densely near minDistance than an area-uniform spread would.
            float angle = RandomBetween(0, Radians360);
            return Utility.GetVectorFromDistanceAndAngle(position, RandomBetween(minDistance, maxDistance), angle);
        }

        /// <summary>
        /// Returns a random point around the given position bounded by a minimum and maximum distance as well as a minimum and maximum angle.
        /// </summary>
        /// <returns></returns>
        /// <param name="position">Position.</param>
        /// <param name="minDistance">Minimum distance.</param>
        /// <param name="maxDistance">Max distance.</param>
        /// <param name="minAngle">Minimum angle.</param>
        /// <param name="maxAngle">Max angle.</param>
        public static Vector2 RandomPointAroundPoint(Vector2 position, float minDistance, float maxDistance, float minAngle, float maxAngle)
        {
            // Same as the overload above, except that the angle is drawn between minAngle and
            // maxAngle, in radians with 0 along +X.
            float angle = RandomBetween(minAngle, maxAngle);
            return Utility.GetVectorFromDistanceAndAngle(position, RandomBetween(minDistance, maxDistance), angle);
        }

        /// <summary>
        /// Turns a rectangle into a list of vertices, good for doing terrain overlapping.
        /// </summary>
        /// <returns>The vertices.</returns>
        /// <param name="position">Center of the rectangle.</param>
        /// <param name="rotation">Orientation of the rectangle.</param>
        public static List<Vector2> RectangleToVertices(Vector2 position, int width, int height, float rotation, float scalex, float scaley)
        {
            // Builds the four corners around the origin, scales them, rotates them about the
            // center with a Z rotation and then offsets them by position. Example: width 4, height
            // 2, no rotation, scale 1 and position (10,10) give (8,9), (12,9), (12,11) and (8,11).
            var vertices = new List<Vector2>();
            var halfWidth = width/2.0f;
            var halfHeight = height/2.0f;

            Vector2 topLeft = new Vector2(-halfWidth * scalex, -halfHeight * scaley);
            Vector2 topRight = new Vector2(halfWidth * scalex, -halfHeight * scaley);
            Vector2 bottomLeft = new Vector2(-halfWidth * scalex, halfHeight * scaley);
            Vector2 bottomRight = new Vector2(halfWidth * scalex, halfHeight * scaley);

            Matrix orientationMatrix = Matrix.CreateRotationZ(rotation);
            topLeft = Vector2.Transform(topLeft, orientationMatrix) + position;
            topRight = Vector2.Transform(topRight, orientationMatrix) + position;
            bottomLeft = Vector2.Transform(bottomLeft, orientationMatrix) + position;
            bottomRight = Vector2.Transform(bottomRight, orientationMatrix) + position;

            //top left, top right, bottom right, bottom left

            vertices.Add(topLeft);
            vertices.Add(topRight);
            vertices.Add(bottomRight);
            vertices.Add(bottomLeft);

            return vertices;
        }

        public static float WrapAngle(float radians)
        {
            // Pass-through to MathHelper.WrapAngle, with the result within -pi..pi.
            return MathHelper.WrapAngle(radians);
        }

        public static void DrawPixelRectangle (Texture2D pixel, SpriteBatch sb, Rectangle rect, Color color, bool noCorners)
        {
            // Draws four one-pixel strips by stretching pixel over each destination rectangle.
            // Without noCorners each corner pixel is covered by exactly one strip; with it, all
            // four corners are left empty. Example: rect (0,0,5,4) draws left x0 y1-3, top y0
            // x0-4, right x4 y1-2 and bottom y3 x1-4.
            sb.Draw (pixel, new Rectangle (rect.X, rect.Y + 1, 1, rect.Height - 1 - (noCorners ? 1 : 0)), color);
            sb.Draw (pixel, new Rectangle (rect.X + (noCorners ? 1 : 0), rect.Y, rect.Width - (noCorners ? 2 : 0), 1), color);
            sb.Draw (pixel, new Rectangle (rect.Right - 1, rect.Y + 1, 1, rect.Height - 2), color);
            sb.Draw (pixel, new Rectangle (rect.X + 1, rect.Bottom - 1, rect.Width - 1 - (noCorners ? 1 : 0), 1), color);
        }

    public static bool CollideRectangles(Rectangle r1, Rectangle r2)
        {
            // Same inclusive logic as the two-argument RectangleIntersect, so contact along an
            // edge counts.
            if (r1.Bottom < r2.Top)
            {
                return false;
            }
            if (r1.Top > r2.Bottom)
            {
                return false;
            }
            if (r1.Right < r2.Left)
            {
                return false;
            }
            if (r1.Left > r2.Right)
            {
                return false;
            }
            return true;
        }

        public static void DrawPixelLine(Texture2D pixel, SpriteBatch sb, Point start, Point end, Color color, int skipCount = 0)
        {
            // Bresenham line walk: err tracks the gap from the true line, and each step moves in
            // x, y or both, so lines in any direction work. start is a copied struct, so the
            // caller's Point is left untouched.
            int dx = Math.Abs(end.X - start.X);
            int dy = Math.Abs(end.Y - start.Y);

            int sx;
            if (start.X < end.X)
                sx = 1;
            else
                sx = -1;

            int sy;
            if (start.Y < end.Y)
                sy = 1;
            else
                sy = -1;

            int err = dx - dy;

            int count = 0;
            for (;;)
            {

                // skipCount 0 draws every point, both ends included. A positive n draws every nth
                // step starting at step n, so the start point is skipped. Example: n = 2 draws
                // steps 2, 4 and 6, and draws the end only when it falls on that rhythm.
                if (count == skipCount)
                {
                    sb.Draw(pixel, new Vector2(start.X, start.Y), color);
                    count = 0;
                }
                if (skipCount > 0)
                    count++;
                // The end check comes after the draw, so the final point can be drawn before the
                // loop stops.
                if (start.X == end.X && start.Y == end.Y)
                    break;

                int e2 = 2 * err;
                if (e2 > -dy)
                {
                    err = err - dy;
                    start.X = start.X + sx;
                }

                if (e2 < dx)
                {
                    err = err + dx;
                    start.Y = start.Y + sy;
                }
            }
        }

    }
}
