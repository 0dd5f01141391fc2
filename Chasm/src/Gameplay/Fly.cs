/*
 * Moves a fly that hovers around a moving parent point, picking random nearby spots, easing its
 * velocity toward them and drawing itself as a pixel with a jittering highlight. Fly is a struct,
 * so Update only changes state when called on the stored instance, not on a copy.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
    public struct Fly
    {
        public Vector2 Position;
        Vector2 _lastPosition;

        float _speed;
        Vector2 _targetPosition;
        Vector2 _velocity;
        /// <summary>
        /// Fraction used to blend velocity toward the desired one, fixed per fly between 0.2 and
        /// 0.5.
        /// </summary>
        readonly float _changeSpeed;

        public Fly(Vector2 pos)
        {
            this.Position = pos;
            this._targetPosition = pos;
            this._velocity = Vector2.Zero;
            this._lastPosition = pos;

            this._changeSpeed = Utility.RandomBetween(0.2f, 0.5f);
            this._speed = Utility.RandomBetween(1, 4);
        }

        /// <summary>
        /// Picks a spot within 16 units sideways, 25 above or 10 below the parent. Speed is 2
        /// beyond 30 units, otherwise distance / 30 with a floor of 0.5; 9 units gives 0.3, raised
        /// to 0.5.
        /// </summary>
        public void PickNewAttackPosition(Vector2 parentPosition)
        {
            _lastPosition = parentPosition;
            _targetPosition = new Vector2(Utility.RandomBetween((int)parentPosition.X - 16, (int)parentPosition.X + 16),
                                            Utility.RandomBetween((int)parentPosition.Y - 25, (int)parentPosition.Y + 10));

            float distance = Vector2.Distance(Position, _targetPosition);

            if (distance > 30)
            {
                _speed = 2;
            }
            else
            {
                _speed = distance / 30;
            }

            if (_speed < .5f)
            {
                _speed = .5f;
            }
        }

        public void Update(Vector2 parentPosition)
        {
            // Retargets when the spot is within 1 unit or the parent has moved over 64 units since
            // the last pick.
            if (Vector2.Distance(Position, _targetPosition) < 1 ||
                Vector2.Distance(_lastPosition, parentPosition) > 64)
            {
                PickNewAttackPosition(parentPosition);
            }

            Vector2 normal = (_targetPosition - Position);

            if (normal != Vector2.Zero)
            {
                normal.Normalize();
            }

            Vector2 target = _speed * normal;

            // Blends velocity toward the desired one instead of snapping, so turns are gradual.
            _velocity = Utility.HeadToPosition(_velocity, target, _changeSpeed);

            Position += _velocity;
        }

        /// <summary>
        /// The white pixel gets a random offset on each call, which makes it flicker.
        /// </summary>
        public void Draw(SpriteBatch sb)
        { 
            sb.Draw(GlobalShare.WhitePixel, Position, Color.Black);
            sb.Draw(GlobalShare.WhitePixel, Position + new Vector2(Utility.RandomBetween(-1,1),Utility.RandomBetween(-1,1)), Color.White * .8f);
        }
    }
}
