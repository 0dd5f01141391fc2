/*
 * Moves a positional object in a straight line from StartPosition to EndPosition over Duration
 * time units, stepped by repeated Update calls after Intialize.
 */
using System;
using Discord.Framework;
using Microsoft.Xna.Framework;

namespace Discord.Scripting
{
    public class PositionKeyFrame : IKeyFrame
    {
        #region Fields
        [NonSerialized]
        [JsonIgnore]
        private float       _currentTime;
        [NonSerialized]
        [JsonIgnore]
        private Vector2     _change;
        #endregion

        #region Properties
        public bool IsBlocking
        {
            get { return false; }
        }

        public Vector2 StartPosition { get; set; }
        public Vector2 EndPosition { get; set; }
        public int QueTime { get; set; }
        public int Duration { get; set; }
        public Type ObjectType { get; set; }
        public int ObjectId { get; set; }

        [JsonIgnore]
        public IPositional Positional { get; set; }
        #endregion


        public void Intialize()
        {
            // Computed once so each Update only adds elapsed time; Update depends on it, so
            // Intialize must run before the first Update.
            _change         = EndPosition - StartPosition;
            _currentTime    = 0;            
        }

        public bool Update(float elapsedTime)
        {
            _currentTime    += elapsedTime;
            var x           = Tween.Linear.EaseOut(_currentTime, StartPosition.X, _change.X, Duration);
            var y           = Tween.Linear.EaseOut(_currentTime, StartPosition.Y, _change.Y, Duration);

            Positional.Position = new Vector2(x, y);
            
            // Reports completion once accumulated time reaches Duration; time is not clamped, so
            // the final step can overshoot Duration.
            return _currentTime >= Duration;
        }


        /// <summary>
        /// Linear interpolation of start b plus change c scaled by t/d, e.g. t=500, b=10, c=100,
        /// d=1000 gives 60.
        /// </summary>
        public static float EaseNone(float t, float b, float c, float d)
        {
            return c * t / d + b;
        }        
    }
}
