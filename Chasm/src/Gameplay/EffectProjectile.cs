/*
 * A value-type projectile that moves by a fixed velocity on each Update. Once it has been alive
 * for over a second, it switches itself off when its position leaves the camera viewport.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay
{
    public struct EffectProjectile
    {
        public Vector2 Position;
        private Vector2 Velocity;
        public bool IsActive;
        public float Rotation; // so we can use this projectile independently.

        private float _elapsedTime;

        public void Initialize(Vector2 center, Vector2 velocity, float rotation = 0f)
        {
            Rotation = rotation;
            _elapsedTime = 0;
            Position = center;
            IsActive = true;
            Velocity = velocity;
        }

        public void Update(float elapsed)
        {
            if (!IsActive)
            {
                return;
            }

            Vector2 velocity = Velocity;
            _elapsedTime += elapsed;
            // The one-second grace lets projectiles that spawn off screen fly in before being
            // culled.
            if (_elapsedTime > 1)
            {
                if (!World.Camera2Dw.ViewPort.Contains(Position))
                {
                    IsActive = false;
                }
            }

            Position += velocity;
        }
    }
}
