/*
 * For five seconds, this spawns a ring of ten shuriken projectiles around the player every 0.3
 * seconds and deals DamageAll damage on the same period. Each shuriken starts 5 pixels from the
 * player at the current angle and is aimed back toward the player. The angle steps 45 degrees per
 * shuriken and carries over between waves, so consecutive waves start at different angles. Every
 * projectile gets the same cached custom-logic callback.
 */
using System;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
    public class ShurikenCrash : LongRunningEvent
    {
        public float MaxTime;
        private float _elaspedTime;
        // Now for 'flame' attack.

        // how many flames each time.
        private int flameParticles = 10;
        private float radians = -MathHelper.Pi;
        
        private float _elapsedDamageTime;
        private float _damageFrequency;
        private DamageInfo _damageInfo;

        public void Start(int damage)
        {
            // Start has no IsActive check, so each call resets the lifetime and damage schedule
            // and registers the event with the world again.
            MaxTime = 5f;
            GlobalShare.World.AddLongRunningEvent(this);
            IsActive = true;
            _damageFrequency = 0.3f;
            _elapsedDamageTime = _damageFrequency;
            _damageInfo = new DamageInfo(GlobalShare.LocalPlayer, damage, DamageType.Cut);
            // Caching the method group as one delegate lets every projectile share a single
            // instance instead of a new delegate being created at each assignment.
            _actionCache = UpdateCustomLogic;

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
                if (_elaspedTime <= 0)
                {
                    _elaspedTime = 0.3f;

                    var flipR = false;
                    for (int i = 0; i < flameParticles; i++)
                    {
                        var flame = GlobalShare.World.ProjectileManager.GetProjectile();
                        var animation = Database.GetAnimationPooled("spell_shuriken_1");
                        flame.ProjectileType = ProjectileType.Simple;
                        flame.Animation = animation;
                        flame.Position = Utility.GetVectorFromDistanceAndAngle(GlobalShare.LocalPlayer.Position, 5, radians);
                        flame.DeathTimer = 3f;
                        // The velocity has length 3 and points from the spawn point toward the
                        // player's position at spawn time.
                        flame.Velocity = (GlobalShare.LocalPlayer.PositionF.Subtract(flame.Position).Normalized()) * 3f;
                        flame.Scale = 1;
                        flame.TargetPosition = GlobalShare.LocalPlayer.PositionF;

                        flame.FlipAnimation = flipR;
                        flame.Damage = 20;
                        flame.DmgType = DamageType.Fire;

                        flipR = !flipR;

                        flame.UpdateCustomLogic = _actionCache;

                        // From -π the angle runs -3π/4, -π/2, and on up to about π, then wraps
                        // back to -π. One cycle covers roughly eight or nine directions, so a
                        // ten-shuriken wave wraps partway through.
                        radians += MathHelper.ToRadians(45);
                        if (radians > MathHelper.Pi)
                        {
                            radians = -MathHelper.Pi;
                        }
                    }
                }
                #endregion

                // Is it done?
                MaxTime -= elapsed;
                _elaspedTime -= elapsed;
                if (MaxTime <= 0)
                {
                    IsActive = false;
                }

                // Damage logic
                _elapsedDamageTime -= elapsed;
                if (_elapsedDamageTime <= 0)
                {
                    _elapsedDamageTime = _damageFrequency;
                    GlobalShare.World.SpawnManager.DamageAll(_damageInfo);
                }
            }
        }

        private System.Action<Projectile> _actionCache;
        /// <summary>
        /// Has an empty body, so projectiles given this callback get no extra behaviour from this
        /// event.
        /// </summary>
        private void UpdateCustomLogic(Projectile projectile1)
        {
        }

        public override void DrawBackground(SpriteBatch sb)
        {
        
        }

        public override void DrawForeground(SpriteBatch sb)
        {
        }
    }
}
