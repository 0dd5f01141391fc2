/*
 * A drawable game component that overlays frame-rate and managed-memory figures. Draw counts
 * frames and renders the cached text. About every 0.25 s of Stopwatch time, Update turns that
 * count into FPS and milliseconds per frame, then rebuilds one reused StringBuilder. It appends
 * with the extension methods AppendWithoutGarbage and Concat from welsalor.common. Memory is
 * reported against a baseline taken whenever the generation-0 collection count changes, so the
 * "+MB" figure is growth since the last collection Update noticed.
 */
using System;
using System.Diagnostics;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Debug = System.Diagnostics.Debug;
using welsalor.common;

namespace Chasm.Util
{
    public class PerformanceMetrics : DrawableGameComponent
    {
        private readonly TimeSpan _sampleSpan = TimeSpan.FromSeconds(0.25);
        /// <summary>
        /// Wall-clock timing comes from this Stopwatch rather than from GameTime, starting when the
        /// component is constructed.
        /// </summary>
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private float _lastBaseMB;
        private int _lastCollection;
        private TimeSpan _lastTime;
        private int _sampleFrames;
        private SpriteBatch _spriteBatch;

        private StringBuilder _fpsMessage = new StringBuilder(255);

        public PerformanceMetrics(Game game)
            : base(game)
        {
        }

        protected override void LoadContent()
        {
            _spriteBatch = new SpriteBatch(Game.GraphicsDevice);
        }

        public override void Update(GameTime gameTime)
        {
            // update FPS:

            TimeSpan currentTime = _stopwatch.Elapsed;
            TimeSpan timeSinceLast = currentTime - _lastTime;
            if (timeSinceLast > _sampleSpan)
            {
                // For example, 15 frames over 0.25 s give 60 FPS, and 0.25 / 15 × 1000 gives 16.67
                // ms.
                float fps = _sampleFrames / (float)timeSinceLast.TotalSeconds;
                float msPerFrame = (_sampleFrames == 0) ? 0 : (float)timeSinceLast.TotalSeconds / _sampleFrames * 1000;
                if (_fpsMessage.Length > 0)
                    _fpsMessage.Remove(0, _fpsMessage.Length);

                _fpsMessage.Append("FPS: ");
                _fpsMessage.AppendWithoutGarbage(fps, 2);
                _fpsMessage.Append('/');
                _fpsMessage.AppendWithoutGarbage(Math.Max(0, msPerFrame), 2);
                _fpsMessage.Append(' ');
                
                _sampleFrames = 0;
                _lastTime = currentTime;

                // update MEMORY:

                int collectCount = GC.CollectionCount(0);
                // GetTotalMemory(false) does not force a collection. Dividing by 1024² converts
                // bytes to MB.
                float totalMB = GC.GetTotalMemory(false) / (1024f * 1024f);

                // if the GC has run, reset the current totalMemory
                if (_lastCollection != collectCount)
                {
                    _lastCollection = collectCount;
                    _lastBaseMB = totalMB;
                }

                // This is the heap growth since the baseline. For example, 52.3 MB now against a
                // 50.0 MB baseline shows "+2.30MB".
                float leakedMB = totalMB - _lastBaseMB;                

                _fpsMessage.Append("   MEMORY USED: ");
                _fpsMessage.Concat(totalMB, 2);
                _fpsMessage.Append("MB");

                _fpsMessage.Append("    GC: ");
                _fpsMessage.Concat(_lastCollection);
                _fpsMessage.Append(' ');
                _fpsMessage.Concat(_lastBaseMB, 2);
                _fpsMessage.Append("MB +");
                _fpsMessage.Concat(leakedMB, 2);
                _fpsMessage.Append("MB");

                
            }
        }

        public override void Draw(GameTime gameTime)
        {
            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);


            // The text is drawn in black one pixel lower, then in white on top, giving a drop
            // shadow.
            _spriteBatch.DrawString(GlobalShare.Font_Small, _fpsMessage, new Vector2(140, 5), Color.Black);
            _spriteBatch.DrawString(GlobalShare.Font_Small, _fpsMessage, new Vector2(140, 4), Color.White);


            // Frames are counted here, so the FPS figure reflects drawn frames rather than update
            // calls.
            _sampleFrames++;

            _spriteBatch.End();
        }
    }
}
