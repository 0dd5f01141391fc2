/*
 * Runs a spit attack in which the boss rises from below one lower corner of the room, spits three
 * goop projectiles inward and then dives away. Initialize builds two spawn points, 48 pixels
 * outside the left and right edges and 200 below the bottom, and Enter picks one and aims 80
 * pixels inward and 225 up. UpdatePattern uses the phase1 and phase2 flags to order firing, a 1.75
 * second pause, a wait for the chomp to finish, and an accelerating exit toward a target 400
 * pixels lower. Each projectile calls ProjectileKilled when it dies, which leaves a puddle, and
 * Exit resets movement and asks the boss to check its health.
 */
using welsalor.common;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Chasm.Gameplay.BossPatterns
{
    public class SpitAttack : BossPattern
    {
        private BossMaggot maggot;
        /// <summary>
        /// True when the boss spawned at the right-hand point, which makes every spit and the exit
        /// go left.
        /// </summary>
        private bool playerLeft;
        private float nextDustParticle;
        /// <summary>
        /// Time spent in phase 2, reset by Enter.
        /// </summary>
        private float elapsedTime;
        private bool phase2;
        /// <summary>
        /// The two spawn points, index 0 on the left and 1 on the right.
        /// </summary>
        private List<Vector2> Points = new List<Vector2>();
        private bool phase1 = true;

        public SpitAttack(BossMaggot boss) : base(boss)
        {
            maggot = boss;
        }

        public override void Initialize()
        {
            int num = 200;

            Points.Clear();
            Points.Add(new Vector2(maggot.RoomBounds.X - 48, maggot.RoomBounds.Bottom + num));
            Points.Add(new Vector2(maggot.RoomBounds.Right + 48, maggot.RoomBounds.Bottom + num));
        }

        public override bool PatternReady()
        {
            return true;
        }

        public override bool UpdatePattern(float elapsed)
        {
            if (phase1)
            {
                // Fires on the first update after the rise target is reached, then moves on to
                // phase 2.
                if (maggot.TargetReached)
                {
                    SoundHelper.Play(SoundNames.CATAKILLER_SPIT_GOOP, 0.85f, 0.23f);
                    PlayAnimation(maggot.ChompAnimation, maggot.PlayHead);
                    // The per-projectile value passed to Initialize starts at 12 and grows by 8,
                    // giving about 12, 20 and 28, each with a random offset from RandomBetween(-3,
                    // 3).
                    float num = 8f;
                    float num2 = 12f;
                    PlayAnimation(maggot.ChompAnimation, maggot.PlayHead);
                    // The spray's horizontal range leans toward the spit side: -5 to 0.5 when
                    // going left, 0.5 to 5 when going right.
                    float xmin_ = playerLeft ? -5f : 0.5f;
                    float xmax_ = playerLeft ? 0.5f : 5f;
                    GlobalShare.World.ParticleManager.AddEffect(Position.ToPoint(), xmin_, xmax_, 20, new Color(167, 237, 0), new Color(42, 139, 38), -2.2f, -0.6f);

                    for (int i = 0; i < 3; i++)
                    {
                        Projectile projectile = GlobalShare.World.ProjectileManager.GetProjectile();
                        // All three projectiles share the direction (±1, -0.8) and start 5 pixels
                        // to the spit side and 15 above the head.
                        Vector2 movement = new Vector2((float)(playerLeft ? -1 : 1), -0.8f);
                        projectile.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("boss_goop"), movement, Position + new Vector2((float)(playerLeft ? -5 : 5), -15), Boss.SpawnData.ProjectileDamage2, true, num2 + Utility.RandomBetween(-3, 3), ProjectileKilled, 7f, 0f, false);
                        projectile.KillOnCollision = true;
                        num2 += num;
                    }

                    phase1 = false;
                    phase2 = true;
                }
                else if (nextDustParticle <= 0f)
                {
                    nextDustParticle = 0.2f;
                }
                else
                {
                    nextDustParticle -= elapsed;
                }
            }
            else if (phase2)
            {
                elapsedTime += elapsed;
                // After 1.75 seconds the exit target is set 300 pixels further toward the spit
                // side and 400 lower, and the speed drops to 0.4 while position updates are
                // paused.
                if (elapsedTime > 1.75f)
                {
                    phase2 = false;
                    maggot.TargetPosition += new Vector2((float)(playerLeft ? -300 : 300), 400f);
                    maggot.CurrentSpeed = 0.4f;
                    maggot.SoftRestBody();
                    maggot.updatePosition = false;
                }
            }
            else if (!maggot.updatePosition && maggot.ChompAnimation.IsFinished)
            {
                SoundHelper.Play(SoundNames.CATAKILLER_EXIT_SCREEN, 0.80f);
                maggot.updatePosition = true;
            }
            else if (maggot.updatePosition)
            {
                // The speed is pulled toward 3 and the turn speed toward 0.2, so the dive speeds
                // up until the exit target is reached.
                maggot.CurrentSpeed = Utility.HeadToFloat(maggot.CurrentSpeed, 3f, 0.02f);
                maggot.Turnspeed = Utility.HeadToFloat(maggot.Turnspeed, 0.2f, 0.001f);
                if (maggot.TargetReached)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Death callback for each goop projectile: a hit sound and effect, green particles in a 16
        /// by 12 box around the point, and a puddle at that point.
        /// </summary>
        private void ProjectileKilled(Projectile projectile)
        {
            Vector2 position = projectile.Position;
            SoundHelper.PlayPositional(SoundNames.CATAKILLER_GOOPHIT, position, 0.65f, 0.4f, 400f);
            GlobalShare.World.AnimatedEffectManager.AddHitEffect(DamageType.Cut, position);
            Rectangle pRect = new Rectangle((int)position.X - 12, (int)position.Y - 8, 16, 12);
            GlobalShare.World.ParticleManager.AddBloodEffect(pRect, 25, new Color(167, 237, 0), new Color(74, 185, 7));
            maggot.AddPuddle(position);
        }

        public override void Enter()
        {
            maggot.CameraShake(2f);
            // Chooses a spawn point at random; the rise target is offset 80 pixels toward the
            // room's interior.
            int num = Utility.RandomBetween(0, Points.Count);
            Position = Points[num];
            maggot.TargetPosition = Position + new Vector2((float)(num == 0 ? 80 : -80), -225);
            playerLeft = num > 0;
            maggot.ResetBody();
            phase1 = true;
            phase2 = false;
            elapsedTime = 0f;
            maggot.Turnspeed = 0.02f;
            maggot.CurrentSpeed = 2f;
        }

        public override void Exit()
        {
            // Restores movement defaults, then asks the boss to check its health, which can decide
            // what comes next.
            maggot.DistanceCheck = 10;
            maggot.CurrentSpeed = maggot.Speed;
            maggot.updatePosition = true;
            maggot.Turnspeed = 0.08f;

            maggot.PatternCheckHealth();
        }
    }
}
