/*
 * Drives a ground skeleton that walks back and forth around its spawn, switches to strafing
 * (handled by StrafingEnemy) once it sees the player or is hit, and throws a boomerang that must
 * come back before it can throw again. The hasBoomerang flag is shared state. The throw frame
 * clears it, the projectile's kill callback sets it again, and EnterState reads it to pick armed
 * or empty-handed art. While the boomerang is out, a looping positional sound follows it. The
 * sound stops when the boomerang is caught or when the skeleton dies, and a death also kills a
 * boomerang still in flight. Any state this class does not resolve itself falls through to
 * StrafingEnemy.UpdateState.
 */
using System;
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    [Category("Catacombs")]
    public class SkeletonThrower : StrafingEnemy
    {
        protected Animation2D AttackAnimation, IdleAnimation, IdleEmptyAnimation;
        protected Animation2D WalkAnimation, WalkEmptyAnimation, BladeAnimation, CatchAnimation;

        /// <summary>
        /// Looping sound that tracks the boomerang. It is loaded in LoadAnimations, paused with the
        /// enemy, and deactivated with it.
        /// </summary>
        private SoundEmitter boomerangSFX;

        /// <summary>
        /// Built once in the constructor, so every throw passes the same delegate instance to the
        /// projectile.
        /// </summary>
        private readonly Action<Projectile> KilledCallback;
        public SkeletonThrower()
        {
            InitializeBody(12, 28);
            DefaultState = EnemyState.Patrol;
            // The patrol turns around 32 px either side of SpawnPosition.X.
            PatrolDistance = 32;

            BloodType = BloodType.None;
            KilledCallback = ProjectileDeadCallback;
            boomerangSFX = new SoundEmitter(SoundNames.BOOMERANG_TIMED, .5f, 0.1f, false, true, 400);
        }
        protected override SoundDescription DeathSound { get { return new SoundDescription(SoundNames.SKELETON_COLLAPSE, .65f, 0.10f); } }

        Vector2 _targetPosition;

        bool hasBoomerang;
        private Projectile boomerang;
        public override void Initialize(EnemyInfo info)
        {
            // EnterState reads this flag to choose animations. Setting it before base.Initialize
            // means a reused skeleton starts armed in any state entered during setup.
            hasBoomerang = true;
            base.Initialize(info);
        }

        protected override void LoadAnimations()
        {
            IdleAnimation = Database.GetAnimationPooled("sktn_boomerang_idle");
            IdleEmptyAnimation = Database.GetAnimationPooled("sktn_boomerang_idle_empty");
            DeathAnimation = Database.GetAnimationPooled("sktn_boomerang_die");
            AttackAnimation = Database.GetAnimationPooled("sktn_boomerang_throw");
            WalkAnimation = Database.GetAnimationPooled("sktn_boomerang_strafe");
            WalkEmptyAnimation = Database.GetAnimationPooled("sktn_boomerang_strafe_empty");
            CatchAnimation = Database.GetAnimationPooled("sktn_boomerang_catch");
            BladeAnimation = Database.GetAnimationPooled("sktn_boomerang");
            // Gives the thrown blade a fading trail, with segments spawned every 0.02 s that fade
            // over 0.1 s.
            BladeAnimation.AnimationEffect = AnimationEffect.Trail;
            BladeAnimation.TrailConfig = new TrailConfig
            {
                ElapsedTime = 0,
                FadeTime = .1f,
                SpawnRate = .02f
            };
            boomerangSFX.Loaded(false);
        }
        public override void Deactivate()
        {
            boomerangSFX.Deactivate();
            base.Deactivate();
        }
        public override void Pause(bool paused)
        {
            boomerangSFX.TogglePause(paused);
        }
        /// <summary>
        /// Runs when the boomerang projectile dies. It re-arms the skeleton and silences the flight
        /// loop. A living skeleton then plays the catch animation in Idle, and Idle waits for it to
        /// finish before strafing.
        /// </summary>
        private void ProjectileDeadCallback(Projectile projectile)
        {
            hasBoomerang = true;
            boomerangSFX.Stop();
            if (IsAlive)
            {
                ChangeState(EnemyState.Idle);
                PlayAnimation(CatchAnimation);
                SoundHelper.PlayPositional(SoundNames.BOOMERANG_SKELETON_CATCH, Position, .65f, 0, 400);
            }
        }
        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Idle:
                    PlayAnimation(hasBoomerang ? IdleAnimation : IdleEmptyAnimation); IdleTimeNext = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);
                    break;
                case EnemyState.Patrol:
                    PlayAnimation(WalkAnimation);
                    break;
                case EnemyState.Strafing:
                    PlayAnimation(hasBoomerang ? WalkAnimation : WalkEmptyAnimation);
                    break;
                case EnemyState.Flee:
                    PlayAnimation(WalkAnimation);
                    break;
                case EnemyState.Attack:
                    FacePlayer();
                    // Example: a player 150 px to the left clamps to 96, giving X = Position.X -
                    // 96. A player 10 px away clamps up to 20. Y is taken from the player.
                    var distance = Vector2.Distance(GlobalShare.LocalPlayer.Position, Position);
                    var attackDistance = (int)MathHelper.Clamp(distance, 20, 96);
                    _targetPosition = new Vector2(Position.X + (GlobalShare.LocalPlayer.Position.X < Position.X ? -attackDistance : attackDistance), GlobalShare.LocalPlayer.Position.Y);
                    PlayAnimation(AttackAnimation);
                    break;
                case EnemyState.Dead:
                    // On death with the boomerang in flight, the boomerang is killed and a cut hit
                    // effect is spawned where it was.
                    if (!hasBoomerang && boomerang != null)
                    {
                        boomerangSFX.Stop();
                        boomerang.Kill(false);
                        GlobalShare.World.AnimatedEffectManager.AddHitEffect(DamageType.Cut, boomerang.Position);
                    }
                    break;
            }
            base.EnterState();
        }
        protected override EnemyState UpdateState(float elapsed)
        {
            // Keeps the loop positioned on the boomerang each tick while it is out.
            if (!hasBoomerang) boomerangSFX.Update(elapsed, boomerang.Position);
            switch (State)
            {
                case EnemyState.Idle:
                    {
                        // While the catch animation plays, Idle ignores the player. It switches to
                        // Strafing through ChangeState once the catch finishes.
                        if (CurrentAnimation == CatchAnimation)
                        {
                            if (CurrentAnimation.IsFinished)
                                ChangeState(EnemyState.Strafing);
                        }
                        else
                        {
                            if (IsPlayerInRangeNew || HasPlayerDamaged)
                                return EnemyState.Strafing;
                            // After 1 s of idling with no player, it turns around and patrols the
                            // other way, which makes it walk back and forth across the patrol
                            // span.
                            if (ElapsedStateTime > 1.0f)
                            {
                                Facing = Facing == Direction.Left ? Direction.Right : Direction.Left;
                                return EnemyState.Patrol;
                            }
                        }
                    }
                    break;

                case EnemyState.Patrol:
                    {
                        if (IsPlayerInRangeNew || HasPlayerDamaged)
                            return EnemyState.Strafing;
                        var direction = Vector2.Zero;
                        var finalPatrolPosition = new Vector2(Facing == Direction.Right ? SpawnPosition.X + PatrolDistance : SpawnPosition.X - PatrolDistance, Position.Y);
                        if (Facing == Direction.Right)
                        {
                            // With PatrolDistance at 0 or below, the span check is skipped and
                            // only walls, map edges or drops end the walk.
                            if ((PatrolDistance > 0 && Position.X >= finalPatrolPosition.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                                return EnemyState.Idle;
                            direction.X = 1f;
                        }
                        else
                        {
                            if ((PatrolDistance > 0 && Position.X <= finalPatrolPosition.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                                return EnemyState.Idle;
                            direction.X = -1f;
                        }
                        Velocity.X = direction.X * Speed;
                    }
                    break;

                case EnemyState.Attack:
                    {
                        if (CurrentAnimation != AttackAnimation)
                            PlayAnimation(AttackAnimation);
                        // The blade leaves the hand on frame 5. IsNewFrame makes the throw happen
                        // once, on the tick that frame starts.
                        if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 5)
                        {
                            hasBoomerang = false;
                            // The throw aims at the player's position at the moment of release.
                            _targetPosition = GlobalShare.LocalPlayer.Position;
                            boomerang = GlobalShare.World.ProjectileManager.GetProjectile(ProjectileCategory.Enemy, BladeAnimation, ProjectileType.BoomeRang, this, _targetPosition, new Vector2(10f, 10f), SpawnData.ProjectileDamage1, true, KilledCallback);
                            SoundHelper.PlayPositional(SoundNames.BOOMERANG_SKELETON_THROW, Position, .75f, 0.1f, 400);
                            boomerangSFX.Play();
                        }
                        // Strafing resumes whether the throw animation finished or was stopped.
                        if (CurrentAnimation.IsFinished || !CurrentAnimation.IsPlaying)
                            return EnemyState.Strafing;
                    }
                    break;

                case EnemyState.Flee:
                    // Facing points at the player, so the opposite side is where the retreat goes.
                    // A drop there cancels the flee.
                    if (IsBlockFalloff(Facing == Direction.Left ? Direction.Right : Direction.Left))
                        return EnemyState.Idle;
                    // Moves away from the player at Speed for 1 s, then goes back to strafing.
                    if (ElapsedStateTime < 1f)
                        Velocity.X = PlayerSide == Side.Left ? Speed : -Speed;
                    else
                        return EnemyState.Strafing;
                    break;
            }
            // StrafingEnemy handles Strafing and returns the current state for every other state.
            return base.UpdateState(elapsed);
        }
    }
}
