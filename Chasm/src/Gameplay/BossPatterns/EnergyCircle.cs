/*
 * Holds the state of one energy circle: a pooled looping animation plus position, size, alpha,
 * distance, rotation and start values. These are stored in plain fields or pass-through
 * properties. Nothing here updates or draws the circle; callers set and read the values.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using Chasm.Graphics;
using welsalor.common.Graphics;
using Chasm;
#endregion

namespace Chasm.Gameplay.BossPatterns
{
    public class EnergyCircle
    {
        /// <summary>
        /// Must be called before Animation is used, because the field stays null until then. It
        /// turns on looping for the pooled animation it receives.
        /// </summary>
        public void Intialize()
        {
            Animation = Database.GetAnimationPooled("priest_projectile");
            Animation.Info.IsLoop = true;
        }

        private Vector2 _position;

        public Vector2 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        private bool _alive;

        public bool Alive
        {
            get { return _alive; }
            set { _alive = value; }
        }

        private float _size;

        public float Size
        {
            get { return _size; }
            set { _size = value; }
        }

        private float _alpha;

        public float Alpha
        {
            get { return _alpha; }
            set { _alpha = value; }
        }

        public float OriginalDistance;
        public float CurrentDistance;
        public float Rotation;
        public float RotationSpeed;
        public float OriginalRotationSpeed;
        public float OriginalSize;
        public bool InStartPosition;
        public Animation2D Animation;
    }
}
