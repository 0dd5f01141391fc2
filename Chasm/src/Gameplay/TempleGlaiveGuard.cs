/*
 * Drives a temple guard that keeps its distance by sliding, throws its glaive as a returning
 * projectile, or lunges with a chainsaw-like melee dash. In Idle it picks a move from the
 * horizontal distance to the player. Seek and Flee slide with a decaying force and set moveDelay
 * on exit, which gates the next slide. The throw is fired by the throw animation's ActionFrame
 * event through Throw, and the projectile's death callback gives the glaive back, forces Idle and
 * plays the catch clip. Two looping sound emitters follow the enemy's lifecycle: they are loaded
 * with the animations, paused and deactivated with the enemy, and stopped on death.
 */
using System;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm.Gameplay
{
    [welsalor.common.Debug.Category("Temple")]
    public class TempleGlaiveGuard : Enemy
    {
        #region Constants

        /// <summary>
        /// Cooldown set on leaving Seek or Flee. Leaving Seek more than 200 away from the player
        /// uses 0.6 of it, giving 0.3.
        /// </summary>
        private const float MovementDelay = 0.5F;

        #endregion Constants

        #region Fields

        private Animation2D idleAnimation;
        private Animation2D glaiveAnimation;
        private Animation2D strafeAnimation;
        private Animation2D throwTellAnimation;
        private Animation2D throwRecoverAnimation;
        private Animation2D throwAnimation;
        private Animation2D meleeTellAnimation;
        private Animation2D meleeTellLoopAnimation;
        private Animation2D meleeTellTransAnimation;
        private Animation2D meleeAnimation;
        private Animation2D meleeRecoverAnimation;

        /// <summary>
        /// False from Throw until the projectile's death callback runs. While false, attacks are
        /// blocked and the spin sound follows the thrown glaive.
        /// </summary>
        private bool hasGlaive;

        /// <summary>
        /// Stored once in the constructor so the same delegate is handed to every thrown glaive.
        /// </summary>
        private readonly Action<Projectile> KilledCallback;

        private SoundEmitter glaiveSound;
        private SoundEmitter chainsawSound;

        /// <summary>
        /// Last thrown glaive projectile; UpdateState reads its Position only while hasGlaive is
        /// false.
        /// </summary>
        private Projectile glaive;
        /// <summary>
        /// Counted down in every UpdateState; CanMove allows Seek and Flee only once it reaches
        /// zero or below.
        /// </summary>
        private float moveDelay;
        /// <summary>
        /// Slide speed: starts at 1.5 on entering Seek or Flee and drops by 0.05 per update, so a
        /// slide lasts about 30 updates before the state returns to Idle.
        /// </summary>
        private float slideForce;
        /// <summary>
        /// Lunge push: 7.5 at the lunge, reduced by 0.65 per update and clamped at 0, so it pushes
        /// for about 12 updates.
        /// </summary>
        private float dashForce;
        /// <summary>
        /// X where the last slide dust effect was spawned; a new one is added only after the guard
        /// moves more than 4 units from it.
        /// </summary>
        private int lastSlideFXpos;
        /// <summary>
        /// Throw target computed on entering Attack and read later by Throw.
        /// </summary>
        private Vector2 _targetPosition;

        #endregion Fields

        #region Properties

        protected override SoundDescription DeathSound
        {
            get { return new SoundDescription(SoundNames.TEMPLE_GUARD_DIE, 0.4f); }
        }

        #endregion

        public TempleGlaiveGuard()
        {
            InitializeBody(38, 48);
            DefaultState = EnemyState.Idle;
            SightRange = new Vector2(150f, 64f);
            KilledCallback = ProjectileDeadCallback;
            glaiveSound = new SoundEmitter(SoundNames.TEMPLE_GUARD_BLADE_SPINNING_LOOP, 0.9f, 0.3f, true, true);
            chainsawSound = new SoundEmitter(SoundNames.TEMPLE_GUARD_BLADE_CHAINSAW, 0.75f, 0.3f, true, true);

            this.BloodType = BloodType.Blood;
        }

        public override void Initialize(EnemyInfo info)
        {
            // Reset each time the guard is initialized, so a respawned guard starts holding its
            // glaive.
            hasGlaive = true;
            base.Initialize(info);
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();
            idleAnimation = Database.GetAnimationPooled("templeguard_glaive_idle", false);
            strafeAnimation = Database.GetAnimationPooled("templeguard_glaive_strafe", false);
            throwAnimation = Database.GetAnimationPooled("templeguard_glaive_throw", false);
            throwRecoverAnimation = Database.GetAnimationPooled("templeguard_glaive_throw_recover", false);
            throwTellAnimation = Database.GetAnimationPooled("templeguard_glaive_throw_tell", false);
            glaiveAnimation = Database.GetAnimationPooled("templeguard_glaive", false);
            meleeTellAnimation = Database.GetAnimationPooled("templeguard_glaive_melee_tell", false);
            meleeTellLoopAnimation = Database.GetAnimationPooled("templeguard_glaive_melee_tell_loop", false);
            meleeTellTransAnimation = Database.GetAnimationPooled("templeguard_glaive_melee_tell_transition", false);
            meleeAnimation = Database.GetAnimationPooled("templeguard_glaive_melee", false);
            meleeRecoverAnimation = Database.GetAnimationPooled("templeguard_glaive_melee_recover", false);
            DeathAnimation = Database.GetAnimationPooled("templeguard_glaive_die", false);
            // The throw itself happens at this clip's action frame, not in UpdateState;
            // UpdateState only starts the clip.
            throwAnimation.ActionFrame += Throw;

            glaiveSound.Loaded();
            chainsawSound.Loaded();
        }

        public override void Deactivate()
        {
            glaiveSound.Deactivate();
            chainsawSound.Deactivate();
            base.Deactivate();
        }

        public override void Pause(bool paused)
        {
            glaiveSound.TogglePause(paused);
            chainsawSound.TogglePause(paused);
            base.Pause(paused);
        }

        public void Throw()
        {
            hasGlaive = false;
            SoundHelper.PlayPositional(SoundNames.TEMPLE_GUARD_BLADE_THROW, Position, 1f, 0, 400f);
            glaiveSound.Play();
            // Launched as a boomerang toward _targetPosition. When the projectile dies,
            // KilledCallback runs ProjectileDeadCallback.
            glaive = GlobalShare.World.ProjectileManager.GetProjectile(ProjectileCategory.Enemy, glaiveAnimation, ProjectileType.BoomeRang, this, _targetPosition, new Vector2(5f, 0f), SpawnData.ProjectileDamage1, false, KilledCallback);
            glaive.Multiplier = 8f;
        }

        bool CanMove
        {
            get
            {
                return moveDelay <= 0f;
            }
        }

        private void ProjectileDeadCallback(Projectile projectile)
        {
            // Runs whenever the glaive projectile ends, so the glaive is returned and its sound
            // stopped even if the guard is dead.
            hasGlaive = true;
            glaiveSound.Stop();
            if (IsAlive)
            {
                SoundHelper.PlayPositional(SoundNames.TEMPLE_GUARD_BLADE_CATCH, Position, 0.6f, 0.4f, 400f);
                // UpdateState's Attack case never returns another state, so this call is what
                // takes the guard out of the throw. The catch clip is played after it, and Idle's
                // UpdateState waits for that clip to finish before switching to idleAnimation.
                ChangeState(EnemyState.Idle);
                PlayAnimation(throwRecoverAnimation);
            }
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            if (!hasGlaive)
            {
                glaiveSound.Update(elapsed, glaive.Position);
            }
            if (moveDelay > 0) moveDelay -= elapsed;

            switch (State)
            {
                case EnemyState.Idle:
                    // While the catch clip plays, no new decision is made.
                    if (CurrentAnimation == throwRecoverAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(idleAnimation);
                        }
                    }
                    else if (IsPlayerInRangeNew || HasPlayerDamaged)
                    {
                        // Decision order: far (80 or more) and free to move gives Seek; under 32
                        // and free to move gives Flee; otherwise, if it can attack and holds the
                        // glaive, 55 or less gives the melee dash and anything more gives the
                        // throw. Example: at 60 it throws; at 20 while moveDelay is still positive
                        // it cannot flee and lunges instead.
                        if (DistanceToPlayerXY.X >= 80 && CanMove)
                        {
                            return EnemyState.Seek;
                        }
                        else if (DistanceToPlayerXY.X < 32 && CanMove)
                        {
                            return EnemyState.Flee;
                        }
                        else if (CanAttackNew && hasGlaive)
                        {
                            if (DistanceToPlayerXY.X <= 55)
                            {
                                return EnemyState.Attack2;
                            }
                            else
                            {
                                return EnemyState.Attack;
                            }
                        }
                    }
                    break;

                case EnemyState.Flee:
                    slideForce -= 0.05f;
                    // Flee pushes against the facing direction, which FacePlayer set on entering
                    // Idle, so the guard slides away from the player.
                    Velocity.X = Facing == Direction.Left ? (slideForce) : (-slideForce);
                    if (slideForce <= 0)
                    {
                        return EnemyState.Idle;
                    }
                    break;

                case EnemyState.Seek:
                    slideForce -= 0.05f;
                    // Seek pushes along the facing direction, toward the player.
                    Velocity.X = (Facing == Direction.Left ? (-slideForce) : (slideForce));
                    if (slideForce <= 0)
                    {
                        return EnemyState.Idle;
                    }
                    break;

                case EnemyState.Attack:
                    // After just over 0.7 of tell the throw clip starts. The state then waits for
                    // the glaive to return.
                    if (CurrentAnimation == throwTellAnimation && ElapsedStateTime > 0.7f)
                    {
                        PlayAnimation(throwAnimation);
                    }
                    break;

                case EnemyState.Attack2:
                    if (CurrentAnimation == meleeTellAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(meleeTellLoopAnimation);
                        }
                    }
                    else if (CurrentAnimation == meleeTellLoopAnimation)
                    {
                        // ElapsedStateTime is not reset within this attack, so this 0.6 and the 2
                        // below count from entering the state, tell included.
                        if (ElapsedStateTime > 0.6f)
                        {
                            SoundHelper.PlayPositional(SoundNames.ROYAL_GUARD_LUNGE, Position, 0.8f, 0.1f, 400f);
                            dashForce = 7.5f;
                            PlayAnimation(meleeTellTransAnimation);
                            chainsawSound.Play();
                        }
                    }
                    else if (CurrentAnimation == meleeTellTransAnimation || CurrentAnimation == meleeAnimation)
                    {
                        chainsawSound.Update(elapsed, Position);
                        // The transition clip flows into the melee loop. The chainsaw sound tracks
                        // the guard during both clips.
                        if (CurrentAnimation == meleeTellTransAnimation && CurrentAnimation.IsFinished)
                        {
                            PlayAnimation(meleeAnimation);
                        }
                        // After 2 of state time the lunge ends; switching CurrentAnimation to the
                        // recover clip keeps this branch from running again.
                        if (ElapsedStateTime > 2f)
                        {
                            chainsawSound.Stop();
                            PlayAnimation(meleeRecoverAnimation);
                        }
                        dashForce -= 0.65f;
                        if (dashForce < 0)
                        {
                            dashForce = 0;
                        }
                        // When IsNextBlockFalloff is true, no push is added for that update.
                        if (!IsNextBlockFalloff)
                        {
                            Velocity.X += dashForce * ((Facing == Direction.Right) ? 1 : -1);
                        }

                        // Dust spawns only while the push is active, the guard is on the ground
                        // and has moved more than 4 units since the last effect. It appears 3
                        // units toward the facing side, at the feet plus a random 0 to 2 downward.
                        if (dashForce > 0 && Math.Abs(Position.X - lastSlideFXpos) > 4 && IsOnGround)
                        {
                            lastSlideFXpos = (int)Position.X;
                            int offSet = (int)Position.X + ((Facing == Direction.Left) ? (-3) : 3);
                            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(offSet, Position.Y + HalfHeight + Utility.RandomBetween(0, 2)));
                        }
                    }
                    else if (CurrentAnimation == meleeRecoverAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            return EnemyState.Idle;
                        }
                    }
                    break;
            }
            return State;
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Idle:
                    FacePlayer();
                    PlayAnimation(idleAnimation);
                    break;

                case EnemyState.Flee:
                    SoundHelper.PlayPositional(SoundNames.TEMPLE_GUARD_STRAFE, Position, 0.45f, 0f, 400f);
                    PlayAnimation(strafeAnimation);
                    slideForce = 1.5f;
                    break;

                case EnemyState.Seek:
                    SoundHelper.PlayPositional(SoundNames.TEMPLE_GUARD_STRAFE, Position, 0.45f, 0f, 400f);
                    PlayAnimation(strafeAnimation);
                    slideForce = 1.5f;
                    break;

                case EnemyState.Attack:
                    PlayAnimation(throwTellAnimation);
                    var distanceToPlayer = Vector2.Distance(GlobalShare.LocalPlayer.Position, Position);
                    // Straight-line distance to the player clamped to 20..96, then placed
                    // horizontally on the player's side at the player's Y. Example: a player 150
                    // away to the left gives X - 96; a player 10 away gives an offset of 20.
                    var distanceLimited = (int)MathHelper.Clamp(distanceToPlayer, 20, 96);
                    _targetPosition = new Vector2(Position.X + ((GlobalShare.LocalPlayer.Position.X < Position.X) ? -distanceLimited : distanceLimited), GlobalShare.LocalPlayer.Position.Y);
                    SoundHelper.PlayPositional(SoundNames.SWORD_TELL, Position, 0.2f, 0.2f, 400f);
                    break;

                case EnemyState.Attack2: // attack dash
                    FacePlayer();
                    PlayAnimation(meleeTellAnimation);
                    SoundHelper.PlayPositional(SoundNames.SWORD_TELL, Position, 0.2f, -0.2f, 400f);
                    break;

                case EnemyState.Dead:
                    // Both looping sounds are stopped on death so neither keeps playing after the
                    // guard dies.
                    chainsawSound.Stop();
                    glaiveSound.Stop();
                    break;
            }
        }

        protected override void ExitState()
        {
            // moveDelay is set before base.ExitState, based on the state being left.
            switch (State)
            {
                case EnemyState.Seek:
                    if (DistanceToPlayerXY.X > 200)
                    {
                        moveDelay = MovementDelay * 0.6f;
                    }
                    else
                    {
                        moveDelay = MovementDelay;
                    }
                    break;
                case EnemyState.Flee:
                    moveDelay = MovementDelay;
                    break;
            }
            base.ExitState();
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
        }
    }
}
