using System;
using System.Collections.Generic;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
    /// <summary>
    ///  For the thousands of knifes to crash down. 
    ///  This is basically a "powerup".
    /// </summary>
#if WINDOWS || LINUX
    public class KnifeCrash : LongRunningEvent
    {
        private const int projectileCount = 100;
        private Animation2D KnifeAnimation;
        private Vector2 _halfScreen;
        public float MaxTime;
        private float _elapsedDamageTime;
        private float _damageFrequency;
        private List<EffectProjectile> projectiles = new List<EffectProjectile>();
        private float rate = 1f / 30;
        private DamageInfo _damageInfo;
        public bool IsInitialized;
        
        private float elapsedRate;

        public void Start(int damage)
        {
            if (!IsActive)
            {
                if (!IsInitialized)
                {
                    IsInitialized = true;
                    KnifeAnimation = Database.GetAnimation("spell_knife_1");
                    KnifeAnimation.Play();
                    _halfScreen = GlobalShare.NativeResolution.ToVector2().Half();
                    for (int i = 0; i < projectileCount; i++)
                    {
                        projectiles.Add(new EffectProjectile());
                    }
                }
                GlobalShare.World.AddLongRunningEvent(this);
                IsActive = true;
                MaxTime = 2f;
                _damageFrequency = 0.3f;
                _elapsedDamageTime = _damageFrequency;
                    _damageInfo = new DamageInfo(GlobalShare.LocalPlayer, damage, DamageType.Cut);
                GlobalShare.World.StrobeManager.Add();
            }
        }

        public override void RoomChanged()
        {
            IsActive = false;
        }

        private void SetProjectile(ref EffectProjectile p, Vector2 center, float rotation)
        {
            // Velocity is target - position.
            var position = Utility.GetVectorFromDistanceAndAngle(center, 200, rotation);
            var position1 = center - position;
            position1.Normalize();
            var rads = position1.ToRadians();

            p.Initialize(position, position1 * 5.5f, rads);
        }

        private float _rotation;

        public override void Update(float elapsed)
        {
            if (IsActive)
            {
                MaxTime -= elapsed;
                int numActive = 0;
                elapsedRate += elapsed;
                for (int i = 0; i < projectiles.Count; i++)
                {
                    var p = projectiles[i];
                    if (p.IsActive)
                    {
                        numActive++;
                        p.Update(elapsed);
                    }
                    else if (MaxTime > 0 && elapsedRate > rate)
                    {
                        elapsedRate -= rate;
                        _rotation += Utility.RandomBetween(0.1f, 1);
                        SetProjectile(ref p, World.Camera2Dw.ScreenToWorld(_halfScreen.AddRandom(8,8,-8,-8)), _rotation);
                        
                        if (_rotation > Utility.Radians360)
                        {
                            _rotation = 0;
                        }
                    }
                    projectiles[i] = p;
                }

                // Damage logic
                _elapsedDamageTime -= elapsed;
                if (_elapsedDamageTime <= 0)
                {
                    _elapsedDamageTime = _damageFrequency;
                    GlobalShare.World.SpawnManager.DamageAll(_damageInfo);
                }

                // Is it done?
                if (numActive == 0 && MaxTime <= 0)
                {
                    IsActive = false;
                }

                KnifeAnimation.Update(elapsed);
            }
        }

        public override void DrawBackground(SpriteBatch sb)
        {
           
        }

        public override void DrawForeground(SpriteBatch sb)
        {
            for (int i = 0; i < projectiles.Count; i++)
            {
                if (projectiles[i].IsActive)
                {
                    KnifeAnimation.Draw(sb, projectiles[i].Position.Truncate(), false,
                                        projectiles[i].Rotation);
                }
            }
        }
    }
#endif
}
