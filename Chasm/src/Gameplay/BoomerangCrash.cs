/*
 * This covers the screen with a 7 by 7 grid of spinning boomerang sprites for five seconds while
 * dealing DamageAll damage every 0.3 seconds. Start lays out the grid in viewport-relative
 * coordinates with random angles, and Update fades the sprites in and turns every one.
 * DrawForeground draws each sprite on a radius-40 circle around its cell center, shifted by the
 * camera's top-left so the grid stays fixed on screen. All 49 sprites share one pooled animation
 * instance.
 */
using System.Collections.Generic;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
    public class BoomerangCrash : LongRunningEvent
    {
        public float MaxTime;
        private float _elaspedTime;

        /// <summary>
        /// A value type, so Update must copy each element, change it and write it back to the list.
        /// </summary>
        struct BoomerangPosition
        {
            public float Rotation;
            public Vector2 position;
        }

        private List<BoomerangPosition> ShieldParticles = new List<BoomerangPosition>();

        private float _elapsedDamageTime;
        private float _damageFrequency;
        private DamageInfo _damageInfo;
        private Animation2D ShieldAnimation;
        private float opacity;

        public void Start(int damage)
        {
            if (!IsActive)
            {
                // Resetting opacity makes each new start fade in again from invisible.
                opacity = 0;
                MaxTime = 5f;
                GlobalShare.World.AddLongRunningEvent(this);
                IsActive = true;
                _damageFrequency = 0.3f;
                _elapsedDamageTime = _damageFrequency;
                _damageInfo = new DamageInfo(GlobalShare.LocalPlayer, damage, DamageType.Cut);
                // Clearing first keeps repeated starts from stacking a second grid on top of the
                // first.
                ShieldParticles.Clear();
                ShieldAnimation = Database.GetAnimationPooled("spell_boomerang_3");
                ShieldAnimation.Play();
                // Cell size: for a 700 by 420 viewport the cells are 100 by 60, and the centers
                // fall at x = 50, 150, ..., 650 and y = 30, 90, ..., 390.
                float midWidth = GlobalShare.Camera.ViewPort.Width / 7;
                float midHeight = GlobalShare.Camera.ViewPort.Height / 7;

                for (int i = 0; i < 7; i++)
                {
                    for (int j = 0; j < 7; j++)
                    {
                        ShieldParticles.Add(new BoomerangPosition() { Rotation = Utility.RandomBetween(0, MathHelper.TwoPi), position = new Vector2(midWidth / 2 + (i * midWidth), midHeight / 2 + (j * midHeight)) });
                    }
                }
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
                // The fade is per frame, not per second: opacity climbs 0.1 each Update and
                // reaches about 1 after ten frames.
                if (opacity < 1f)
                {
                    opacity += 0.1f;
                }
                #region temp
                for (int i = 0; i < ShieldParticles.Count; i++)
                {
                    BoomerangPosition s = ShieldParticles[i];
                    s.Rotation += 0.12f;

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
                BoomerangPosition pos = ShieldParticles[i];
                // Stored positions are relative to the viewport, so adding its top-left here
                // converts them to world space every frame.
                var position = pos.position.Add(GlobalShare.Camera.ViewPort.TopLeftV()); 
                position = Utility.GetVectorFromDistanceAndAngle(position, 40, pos.Rotation).Truncate();
                ShieldAnimation.Draw(sb, position, false, 0, Color.White * opacity);
            }
        }
    }
}
