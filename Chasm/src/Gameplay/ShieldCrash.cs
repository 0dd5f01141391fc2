/*
 * This draws a spiral of shield sprites unwinding from the player for five seconds while dealing
 * DamageAll damage every 0.3 seconds. Update adds a new particle every 0.1 seconds at radius 20
 * and angle 0. It then pushes every particle one unit outward and 0.12 radians around per frame,
 * dropping those past radius 200. DrawForeground places each particle relative to the player's
 * current position, so the whole spiral follows the player.
 */
using System.Collections.Generic;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
    public class ShieldCrash : LongRunningEvent
    {
        public float MaxTime;
        private float _elaspedTime;

        // For the ring effect.
        struct ShieldPosition
        {
            /// <summary>
            /// Distance from the player in pixels; a particle lives while this stays at or below
            /// 200.
            /// </summary>
            public float Length;
            public float Rotation;
        }

        // Now for 'ring' attack.
        private List<ShieldPosition> ShieldParticles = new List<ShieldPosition>();

        private float _elapsedDamageTime;
        private float _damageFrequency;
        private DamageInfo _damageInfo;
        private Animation2D ShieldAnimation;

        public void Start(int damage)
        {
            if (!IsActive)
            {
                MaxTime = 5f;
                GlobalShare.World.AddLongRunningEvent(this);
                IsActive = true;
                _damageFrequency = 0.3f;
                _elapsedDamageTime = _damageFrequency;
                _damageInfo = new DamageInfo(GlobalShare.LocalPlayer, damage, DamageType.Cut);
                // Clearing drops particles left from a previous run so a restart begins with an
                // empty spiral.
                ShieldParticles.Clear();
                ShieldAnimation = Database.GetAnimationPooled("spell_projshield_3");
                ShieldAnimation.Play();
            }
        }

        public override void RoomChanged()
        {
            IsActive = false;
        }

        public override void Update(float elapsed)
        {
            if (IsActive)
            {
                #region temp
                // _elaspedTime starts at zero, so the first particle appears on the first active
                // frame.
                if (_elaspedTime <= 0)
                {
                    _elaspedTime = 0.1f;
                    ShieldParticles.Add(new ShieldPosition() { Length = 20, Rotation = 0 });
                }

                for (int i = 0; i < ShieldParticles.Count; i++)
                {
                    ShieldPosition s = ShieldParticles[i];
                    s.Length += 1f;
                    s.Rotation += 0.12f; // 3 full turns... ROUGH CODE.

                    // A particle starting at 20 is removed on its 181st update, when Length
                    // reaches 201. By then it has turned 181 * 0.12 = 21.72 radians, about three
                    // and a half turns.
                    if (s.Length > 200)
                    {
                        ShieldParticles.RemoveAt(i);
                        // Stepping back keeps the element that shifted into slot i from being
                        // skipped.
                        i--;
                        continue;
                    }
                    ShieldParticles[i] = s;
                }
                #endregion

                // Is it done?
                MaxTime -= elapsed;
                _elaspedTime -= elapsed;
                if (MaxTime <= 0)
                {
                    IsActive = false;
                }

                // Update animation
                ShieldAnimation.Update(elapsed);

                // Damage logic
                _elapsedDamageTime -= elapsed;
                if (_elapsedDamageTime <= 0)
                {
                    _elapsedDamageTime = _damageFrequency;
                    GlobalShare.World.SpawnManager.DamageAll(_damageInfo);
                }
            }
        }

        public override void DrawBackground(SpriteBatch sb)
        {

        }

        public override void DrawForeground(SpriteBatch sb)
        {
            for (int i = 0; i < ShieldParticles.Count; i++)
            {
                ShieldPosition pos = ShieldParticles[i];
                var position = Utility.GetVectorFromDistanceAndAngle(GlobalShare.LocalPlayer.Position, pos.Length, pos.Rotation).Truncate();
                ShieldAnimation.Draw(sb, position);
            }
        }
    }
}
