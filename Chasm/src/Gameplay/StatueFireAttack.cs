/*
 * Runs the statue boss's fire attack as a phase machine. Entering Phase1 lights the eyes and sends
 * the statue to the room's horizontal centre. Once more than a second has passed with the statue
 * Idle, Phase2 fires a volley of spiralling fire projectiles from each eye. Every projectile
 * reports back through the shared Killed callback, which counts the volley down and marks the
 * pattern finished when the count reaches zero; Phase3 can also finish it once the statue is Idle.
 * Enter must run first to clear PatternFinished, because UpdatePattern only reports that flag.
 */
using System;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Color = Microsoft.Xna.Framework.Color;
using welsalor.common;

namespace Chasm.Gameplay
{
    public class StatueFireAttack : BossPattern
    {
        /// <summary>
        /// Kept as BossStatue so the pattern can reach statue members such as the eyes, room
        /// bounds, OriginalY and GotoPosition.
        /// </summary>
        private BossStatue statue;
        private bool warning;
        /// <summary>
        /// Built once in the constructor and handed to every projectile, so the whole volley shares
        /// one delegate instance instead of a new one per Initialize call.
        /// </summary>
        private readonly System.Action<Projectile> _killed;
        /// <summary>
        /// All phases for this pattern have completed
        /// </summary>
        private bool PatternFinished;
        /// <summary>
        /// Projectiles from the current volley not yet reported through Killed; Phase2 resets it to
        /// zero and counts it up to 20 (10 per eye).
        /// </summary>
        private int currentCount;
        /// <summary>
        /// Projectiles spawned per eye in Phase2; the whole volley is twice this value.
        /// </summary>
        private int flameParticles = 10;
        public StatueFireAttack(BossStatue boss)
            : base(boss)
        {
            statue = boss;
            _killed = Killed;
        }

        /// <summary>
        /// Load in the animation, only load in when updating player animation, as the
        /// player controller has logic to pick the animation.
        /// </summary>
        public override void LoadAnimation()
        {
            base.LoadAnimation();
        }

        public override void Initialize()
        {

        }

        public override bool PatternReady()
        {
            return true;
        }

        /// <summary>
        /// Perform the logic for this pattern, but after external logic is updated
        /// (e.g. physics / collision controller).  Be careful not to know too much
        /// about the receiving object.  Try to only interface with it at certain
        /// hooks and use properties.
        /// </summary>
        /// <param name="elapsed"></param>
        public override bool UpdatePattern(float elapsed)
        {
            return PatternFinished;
        }

        public override PatternPhase UpdatePhase(float elapsed)
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    {
                        // Both conditions must hold: ElapsedPhaseTime comes from the base, and the
                        // move to the centre was started when Phase1 was entered.
                        if (ElapsedPhaseTime > 1f && statue.State == EnemyState.Idle)
                        {
                            return PatternPhase.Phase2;
                        }
                    }
                    break;
                // No transition is made here for Phase2; the volley can end the pattern through
                // Killed instead.
                case PatternPhase.Phase2:
                case PatternPhase.Phase4:
                    break;
                case PatternPhase.Phase3:
                    {
                        // Phase3, whose entry sends the statue to the room's right edge, ends the
                        // pattern as soon as the statue reports Idle.
                        if (statue.State == EnemyState.Idle)
                        {
                            PatternFinished = true;
                        }
                    }
                    break;
                default:
                    // Any phase outside Phase1 to Phase4 throws rather than being ignored.
                    throw new ArgumentOutOfRangeException();
            }
            // When no case returns early, the base decides the next phase.
            return base.UpdatePhase(elapsed);
        }

        public override void EnterPhase()
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                    {
                        SoundHelper.Play(SoundNames.GOLUM_SWIRLY_FIRE_ATTACK, 1f, 0f);
                        statue.ShowGlowingEyes = true;
                        // RoomBounds fields are ints, so Width / 2 truncates: X 100 and Width 301
                        // give a centre X of 250.
                        Vector2 center = new Vector2(statue.RoomBounds.X + statue.RoomBounds.Width / 2, statue.OriginalY);
                        statue.GotoPosition(center, 0.5f, 4f, 0.03f, 5f, true, false, true);
                        break;
                    }
                case PatternPhase.Phase2:
                    {
                        SoundHelper.Play(SoundNames.GOLUM_SWIRLY_FIRE_ATTACK, 0.8f, 0f);
                        statue.ShowGlowingEyes = false;

                        // left eye
                        float angle = -MathHelper.Pi;
                        // Starting at zero drops any count left from an earlier volley. The angle,
                        // set to -π just above, is shared by both loops, so the right eye
                        // continues the sequence where the left eye stopped.
                        currentCount = 0;
                        // Flip alternates per projectile across all 20, so neighbours face
                        // opposite ways; with 10 per eye the right eye starts unflipped again.
                        var toggleflip = false;
                        for (int i = 0; i < flameParticles; i++)
                        {
                            Projectile p = GlobalShare.World.ProjectileManager.GetProjectile();

                            Animation2D animation = Database.GetAnimationPooled("boss_statue_projectile", false);
                            // Left-eye animations get a trail config (SpawnRate 0.03, FadeTime
                            // 0.1), and the next line sets the Trail effect.
                            animation.TrailConfig = new TrailConfig
                            {
                                ElapsedTime = 0.0f,
                                SpawnRate = 0.03f,
                                FadeTime = 0.1f,
                            };
                            animation.AnimationEffect = AnimationEffect.Trail;
                            // Starts at the left eye with zero velocity and the cached _killed
                            // callback; the motion is set by the assignments that follow.
                            p.Initialize(
                                ProjectileCategory.Enemy,
                                animation,
                                statue.LeftEye,
                                Vector2.Zero,
                                _killed);
                            // Unit vector for the current angle, so each projectile leaves the eye
                            // in a different direction.
                            p.Velocity = Utility.RadiansToVector2(angle);
                            p.ProjectileType = ProjectileType.Spiral;
                            p.Angle = angle;
                            p.IgnoreCollisions = true;
                            p.DisposeAnimation = true;
                            p.Speed = 0.03f;
                            p.DeathTimer = 3f;
                            p.Scale = 1f;
                            p.TargetPosition = statue.LeftEye;
                            p.FlipAnimation = toggleflip;
                            // Damage is read from the boss's spawn data when each projectile is
                            // spawned.
                            p.Damage = Boss.SpawnData.ProjectileDamage2;
                            p.DmgType = DamageType.Fire;
                            p.DeathAnimationKey = string.Empty;
                            toggleflip = !toggleflip;
                            // Counted as spawned; Killed takes one off for each report.
                            currentCount++;
                            // Stepping by Utility.Radians45 and wrapping to -π once past π keeps
                            // the angle within [-π, π] across all 20 spawns.
                            angle += Utility.Radians45;
                            if (angle > MathHelper.Pi)
                            {
                                angle = -MathHelper.Pi;
                            }
                        }

                        // right eye
                        for (int i = 0; i < flameParticles; i++)
                        {
                            // Right-eye projectiles repeat the setup from statue.RightEye and
                            // continue the shared angle, flip and count.
                            Projectile p = GlobalShare.World.ProjectileManager.GetProjectile();

                            Animation2D animation = Database.GetAnimationPooled("boss_statue_projectile", false);
                            p.Initialize(
                                ProjectileCategory.Enemy,
                                animation,
                                statue.RightEye,
                                Vector2.Zero,
                                _killed);
                            p.Velocity = Utility.RadiansToVector2(angle);
                            p.ProjectileType = ProjectileType.Spiral;
                            p.Angle = angle;
                            p.IgnoreCollisions = true;
                            p.DisposeAnimation = true;
                            p.Speed = 0.03f;
                            p.DeathTimer = 3f;
                            p.Scale = 1f;
                            p.TargetPosition = statue.RightEye;
                            p.FlipAnimation = toggleflip;
                            p.Damage = Boss.SpawnData.ProjectileDamage2;
                            p.DmgType = DamageType.Fire;
                            p.DeathAnimationKey = string.Empty;
                            toggleflip = !toggleflip;
                            // After both loops currentCount is 20 when flameParticles is 10.
                            currentCount++;
                            angle += Utility.Radians45;
                            if (angle > MathHelper.Pi)
                            {
                                angle = -MathHelper.Pi;
                            }
                        }
                    }
                    break;
                case PatternPhase.Phase3:
                    {
                        // RoomBounds.Right is X + Width, so the target is the room's right edge at
                        // OriginalY.
                        Vector2 target = new Vector2(statue.RoomBounds.Right, statue.OriginalY);
                        statue.GotoPosition(target, 0f, 2f, 0.3f, 5f, true, false, false);
                        break;
                    }
                case PatternPhase.Phase4:
                    {
                        break;
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Callback given to every Phase2 projectile. Each call takes one from currentCount, and
        /// the call that brings it to zero or below sets PatternFinished, so with 20 spawned the
        /// 20th report ends the pattern; the &lt;= also covers reports that arrive after zero.
        /// </summary>
        private void Killed(Projectile projectile)
        {
            currentCount--;
            if (currentCount <= 0)
                PatternFinished = true;
        }

        /// <summary>
        /// Called when first entering this pattern, a good place to select
        /// overall pattern targets and phases.
        /// </summary>
        public override void Enter()
        {
            // Cleared before Phase1 starts, so a true left from an earlier run is not reported by
            // UpdatePattern straight away.
            PatternFinished = false;
            IntializePhase1();
        }

        /// <summary>
        /// Pattern is exiting (the boss is possibly reverting to idle state).
        /// Clean up any external data.
        /// </summary>
        public override void Exit()
        {
            // Returns the statue to Idle whichever phase the pattern ended in.
            statue.ChangeState(EnemyState.Idle);
        }

        public class ParticleFire
        {
            public bool IsAlive;
            public Vector2 Position;
            public Vector2 Heading;
            public float Rotation;
        }

        public override void Draw(SpriteBatch sb)
        {
            switch (CurrentPhase)
            {
                case PatternPhase.Phase1:
                case PatternPhase.Phase2:
                case PatternPhase.Phase3:
                case PatternPhase.Phase4:
                    {

                        base.Draw(sb);

                        // The warning is a large red "!" drawn 3 left and 44 up from the pattern's
                        // Position, at scale 2 and layer depth 1.
                        if (warning)
                        {
                            sb.DrawString(GlobalShare.Font_Large_Bold, "!", new Vector2(Position.X - 3, Position.Y - 44), Color.Red, 0.0f, Vector2.Zero, 2, SpriteEffects.None, 1f);
                        }
                        break;
                    }
                default:
                    // Draw rejects phases outside Phase1 to Phase4, as UpdatePhase and EnterPhase
                    // do.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

}
