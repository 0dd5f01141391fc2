/*
 * While active, this spawns a wave of ten flame projectiles every 0.4 seconds from the camera
 * viewport's left and right edges. Separately, it deals DamageAll damage every 0.3 seconds, and it
 * stops after five seconds or on a room change. Start registers the event with the world and fixes
 * the DamageInfo, and Update then drives both countdowns from the frame's elapsed time. The flames
 * come from the world's projectile manager, and both draw methods here are empty.
 */
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    public class AxeCrash : LongRunningEvent
    {
        public float MaxTime;
        /// <summary>
        /// Countdown to the next flame wave. It starts at zero, so the first Update fires a wave at
        /// once, and Start does not reset it.
        /// </summary>
        private float _elaspedTime;
        // Now for 'flame' attack.

        // how many flames each time.
        private int flameParticles = 10;

        private float _elapsedDamageTime;
        private float _damageFrequency;
        private DamageInfo _damageInfo;

        public void Start(int damage)
        {
            // Ignoring Start while active keeps the event from being registered twice and leaves
            // the current damage and timers untouched.
            if (!IsActive)
            {
                MaxTime = 5f;
                GlobalShare.World.AddLongRunningEvent(this);
                IsActive = true;
                _damageFrequency = 0.3f;
                // Starting the countdown at the full period makes the first damage tick land 0.3
                // seconds after Start, not immediately.
                _elapsedDamageTime = _damageFrequency;
                _damageInfo = new DamageInfo(GlobalShare.LocalPlayer, damage, DamageType.Cut);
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
                #region Ice Time, fake sense
                if (_elaspedTime <= 0)
                {
                    _elaspedTime = 0.4f;

                    var x_position = GlobalShare.Camera.ViewPort.X;
                    float y_yPosition = GlobalShare.Camera.ViewPort.Y;
                    var x_position2 = GlobalShare.Camera.ViewPort.Right;

                    var flipR = false;
                    for (int i = 0; i < flameParticles; i++)
                    {
                        var flame = GlobalShare.World.ProjectileManager.GetProjectile();
                        var animation = Database.GetAnimationPooled("spell_axe_3");
                        animation.Play();
                        flame.ProjectileType = ProjectileType.Simple;
                        flame.Animation = animation;
                        flame.DeathTimer = 3f;
                        // flipR starts false, so flames alternate: the first spawns at the right
                        // edge moving left, the second at the left edge moving right, and so on.
                        if (flipR)
                        {
                            flame.Position = new Vector2(x_position, y_yPosition);
                            flame.Velocity = new Vector2(1, 0) * 6f;
                        }
                        else
                        {
                            flame.Position = new Vector2(x_position2, y_yPosition);
                            flame.Velocity = new Vector2(-1, 0) * 6f;
                        }
                        flame.Scale = 2;
                        flame.TargetPosition = GlobalShare.LocalPlayer.PositionF;

                        flame.FlipAnimation = flipR;
                        flame.Damage = 20;
                        flame.DmgType = DamageType.Fire;

                        flipR = !flipR;

                        // Each flame sits 24 * Scale = 48 pixels below the previous one, so ten
                        // flames span 0 to 432 pixels below the viewport top.
                        y_yPosition += 24 * flame.Scale;
                    }
                }
                #endregion

                // Is it done?
                MaxTime -= elapsed;
                _elaspedTime -= elapsed;
                if (MaxTime <= 0)
                {

                    // The damage step below still runs in this same Update, so a tick can land on
                    // the final frame.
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

        public override void DrawBackground(SpriteBatch sb)
        {

        }

        public override void DrawForeground(SpriteBatch sb)
        {
        }
    }
}
