/*
 * A timed damage-over-time effect applied to one enemy. The constructor sets how often it ticks
 * and how long it lasts from its type, and each Update call counts both timers down. On every tick
 * it deals 5 damage credited to the local player and spawns a hit effect at a random point in the
 * enemy's bounding box. Update returns false once the duration has run out. Two instances compare
 * equal when their effect types match.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;


namespace Chasm.Gameplay
{
    public struct EnemyStatusEffect
    {
        public readonly StatusEffectType StatusEffectType;
        Enemy Enemy;
        float EffectTimer, FrequencyTimer, Frequency;

        public EnemyStatusEffect(Enemy e, StatusEffectType type)
        {
            this.Enemy = e;
            this.StatusEffectType = type;
            Frequency = 0;
            EffectTimer = 0;

            // Poison ticks every 4 seconds for 10 seconds, so twice (at 4 and 8); Bleed ticks
            // every second for about ten ticks. Any other type has zero frequency and duration, so
            // its first Update runs an empty tick and returns false.
            switch (type)
            {
                case StatusEffectType.Poison:
                    Frequency = 4;
                    EffectTimer = 10;
                    break;
                case StatusEffectType.Bleed:
                    Frequency = 1f;
                    EffectTimer = 10f;
                    break;
            }
            this.FrequencyTimer = Frequency;

        }

        public bool Update(float elapsed)
        {
            EffectTimer -= elapsed;
            FrequencyTimer -= elapsed;
            // The tick is checked before expiry, so a tick that falls on the same update as the
            // end still fires.
            if (FrequencyTimer <= 0)
            {
                UpdateEffect(elapsed);
                FrequencyTimer = Frequency;
            }

            if (EffectTimer <= 0)
                return false;

            return true;
        }

        private void UpdateEffect(float elapsed)
        {
            Vector2 location = Enemy.BoundingBox.RandomPosition();
            switch (this.StatusEffectType)
            {
                case StatusEffectType.Poison:
                    Enemy.Hit(new DamageInfo(GlobalShare.LocalPlayer, 5, DamageType.Poison, location));
                    GlobalShare.World.AnimatedEffectManager.AddHitEffect(DamageType.Poison, location);
                    break;
                case StatusEffectType.Bleed:
                    Enemy.Hit(new DamageInfo(GlobalShare.LocalPlayer, 5, DamageType.Cut, Enemy.BoundingBox.RandomPosition()));
                    GlobalShare.World.AnimatedEffectManager.AddHitEffect(DamageType.Cut, location);
                    break;
            }
        }

        public void Draw(SpriteBatch sb)
        { 
        
        }

        public override int GetHashCode()
        {
            // The hash depends only on the effect type, so Equals, which compares hash codes,
            // treats any two effects of the same type as equal regardless of enemy or remaining
            // time.
            return StatusEffectType.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            else
                return this.GetHashCode().Equals(obj.GetHashCode());
        }
    }
}
