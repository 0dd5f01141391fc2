/*
 * Defines a temple enemy that patrols a short stretch around its spawn point, switches to strafing
 * once the player is in range or has hurt it, and then alternates between a thrown knife and a
 * close-range slash. The base enemy class drives it through three overrides: UpdateState runs
 * every frame and returns the next state, EnterState starts each state's tell animation and sets
 * up the attack, and ExitState applies cooldowns. The knife is not spawned on entering Attack;
 * Throw is bound to the throw animation's action frame and aims at a point fixed when the attack
 * began. NextAttack picks between the two attacks from horizontal distance and the melee cooldown.
 */
using welsalor;
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using welsalor.common.Debug;

namespace Chasm.Gameplay
{
    [Category("Temple")]
    public class Acolyte : StrafingEnemy
    {
        /// <summary>
        /// Landing point for the thrown knife; set when Attack is entered and read later by Throw,
        /// so the knife goes where the player was at the tell, not at release.
        /// </summary>
        private Vector2 _targetPosition;
        /// <summary>
        /// Seconds the melee attack stays unavailable after an Attack2 ends; UpdateState counts
        /// Attack2Cooldown down from this.
        /// </summary>
        const float Attack2CooldownMax = 3.0f;

        protected Animation2D IdleAnimation;
        protected Animation2D WalkAnimation;
        protected Animation2D StrafeAnimation;
        protected Animation2D MeleeAnimation;
        protected Animation2D MeleeTellAnimation;
        protected Animation2D MeleeRecoverAnimation;
        protected Animation2D ThrowAnimation;
        protected Animation2D ThrowTellAnimation;
        protected Animation2D ThrowRecoverAnimation;

        /// <summary>
        /// A new description is built on each read: full volume 0.6 and the other value 0.
        /// </summary>
        protected override SoundDescription DeathSound
        {
            get { return new SoundDescription(SoundNames.ACOLYTE_DIE,.6f,0); }
        }

        private float Attack2Cooldown;
        /// <summary>
        /// Throws made since the last long cooldown; ExitState resets it to 0 on the third throw.
        /// </summary>
        private int throwCount;

        public Acolyte()
        {
            base.InitializeBody(12, 28);
            // Starts out walking; with PatrolDistance 32 it walks at most 32 units either side of
            // its spawn X.
            DefaultState = EnemyState.Patrol;
            this.PatrolDistance = 32;
        }

        protected override void LoadAnimations()
        {
            IdleAnimation = Database.GetAnimationPooled("acolyte_idle");
            StrafeAnimation = Database.GetAnimationPooled("acolyte_strafe");
            WalkAnimation = Database.GetAnimationPooled("acolyte_walk");

            ThrowAnimation = Database.GetAnimationPooled("acolyte_throw");
            ThrowTellAnimation = Database.GetAnimationPooled("acolyte_throw_tell");
            ThrowRecoverAnimation = Database.GetAnimationPooled("acolyte_throw_recover");

            MeleeAnimation = Database.GetAnimationPooled("acolyte_melee");
            MeleeTellAnimation = Database.GetAnimationPooled("acolyte_melee_tell");
            MeleeRecoverAnimation = Database.GetAnimationPooled("acolyte_melee_recover");

            DeathAnimation = Database.GetAnimationPooled("acolyte_die");
            // Subscribed once at load, so Throw runs each time the throw animation hits its action
            // frame and the knife leaves in step with the drawn release.
            ThrowAnimation.ActionFrame += Throw;
        }
        /// <summary>
        /// Melee is chosen only when the X component of DistanceToPlayerXY is below 48 and
        /// Attack2Cooldown has run out; otherwise the throw. Example: X 30 with 1.2 s of cooldown
        /// left gives Attack, and X 30 with 0 left gives Attack2.
        /// </summary>
        public override EnemyState NextAttack
        {
            get
            {
                if (this.DistanceToPlayerXY.X < 48 && Attack2Cooldown <= 0)
                {
                    return EnemyState.Attack2;
                }

                return EnemyState.Attack;
            }
        }

        protected override void EnterState()
        {
            base.EnterState();
            switch (State)
            {
                case EnemyState.Idle:
                    PlayAnimation(IdleAnimation, null, false);
                    IdleTimeNext = Utility.RandomBetween(IdleTimeMin, IdleTimeMax);
                    break;
                case EnemyState.Patrol:
                    PlayAnimation(WalkAnimation, null, false);
                    break;
                case EnemyState.Strafing:
                    PlayAnimation(StrafeAnimation, null, false);
                    break;
                case EnemyState.Flee:
                    PlayAnimation(StrafeAnimation, null, false);
                    break;
                case EnemyState.Attack:
                    FacePlayer();
                    // Full 2D distance to the player, clamped to 20..96 and cut to a whole number,
                    // then applied only along X toward the player's side at the player's height.
                    // Example: a player 150 units to the left gives a target X of Position.X - 96,
                    // and a player 10 units away gives an offset of 20.
                    float f = Vector2.Distance(GlobalShare.LocalPlayer.Position,Position);
                    float distance = (int)MathHelper.Clamp(f,20,96);
                    _targetPosition = new Vector2(Position.X + (GlobalShare.LocalPlayer.Position.X < this.Position.X ? -distance : distance), GlobalShare.LocalPlayer.Position.Y);
                    PlayAnimation(ThrowTellAnimation, null, false);
                    break;
                case EnemyState.Attack2:
                    // Only the warning sound plays on entry; the slash sound and the strike
                    // animation come later from UpdateState.
                    SoundHelper.PlayPositional(SoundNames.SWORD_TELL, Position, .2f, .2f, 400f);
                    PlayAnimation(MeleeTellAnimation, null, false);
                    break;
                case EnemyState.Seek:
                    break;
                case EnemyState.Attack3:
                    break;
                case EnemyState.Attack4:
                    break;
                case EnemyState.Defend:
                    break;
                case EnemyState.Dead:
                    break;
            }

            base.EnterState();

        }

        /// <summary>
        /// Applies cooldowns according to State once the base exit logic has run.
        /// </summary>
        protected override void ExitState()
        {
            base.ExitState();

            switch (State)
            {
                case EnemyState.Attack:
                    // Throws come in volleys of three. Throws one and two set only a 0.3 s
                    // AttackCooldown, and the third resets the count and applies the full
                    // AttackCooldownMax.
                    throwCount ++;
                    if (throwCount >= 3)
                    {
                        throwCount = 0;
                        AttackCooldown = AttackCooldownMax;
                    }else
                    {
                        AttackCooldown = .3f;
                    }
                    break;
                case EnemyState.Attack2:
                    Attack2Cooldown = Attack2CooldownMax;
                    break;
            }
        }

        /// <summary>
        /// Plays a swing sound and a knife sound with volume and the second value randomised in
        /// small ranges. It then takes a projectile from the world's pool and launches it as an
        /// arch from an offset of (12 or 11, 10) toward _targetPosition, dealing the spawn data's
        /// first projectile damage.
        /// </summary>
        private void Throw()
        {
            SoundHelper.PlayPositional(SoundNames.SWING, Position, .7f, .2f, 400f);
            SoundHelper.PlayPositional(SoundNames.ACOLYTE_KNIFE_THROW, Position, Utility.RandomBetween(.35f, .45f), Utility.RandomBetween(.1f, .25f), 400f);
            float offsetX = 0;
            if (Facing == Direction.Right)
            {
                offsetX = 12;
            }

            else
            {
                offsetX = 11;
            }
            Projectile p = GlobalShare.World.ProjectileManager.GetProjectile();
            p.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("acolyte_knife"), ProjectileType.Arch, this, _targetPosition,new Vector2(offsetX, 10), this.SpawnData.ProjectileDamage1, true);
            // These settings come after Initialize: the knife is set to ignore collisions and gets
            // its own death sound and a 1.5 s fade.
            p.IgnoreCollisions = true;
            p.DeathSound = new SoundDescription(SoundNames.WRAITH_EXTINGUISH, 1, 0);
            p.FadeTime = 1.5f;
            

        }

        /// <summary>
        /// Ticks the melee cooldown in every state, then either returns a new state for the base
        /// class to switch to or falls through to base.UpdateState.
        /// </summary>
        protected override EnemyState UpdateState(float elapsed)
        {
            // The subtraction can leave Attack2Cooldown slightly below zero, which NextAttack's <=
            // 0 test accepts.
            if (Attack2Cooldown > 0)
            {
                Attack2Cooldown -= elapsed;
            }
            switch (State)
            {
                case EnemyState.Idle:
                    if (IsPlayerInRangeNew || HasPlayerDamaged)
                    {
                        return EnemyState.Strafing;
                    }
                    // After more than one second idle the Acolyte turns around before patrolling,
                    // so the patrol alternates direction at each end.
                    if (ElapsedStateTime > 1)
                    {
                        Facing = Facing == Direction.Left ? Direction.Right : Direction.Left;
                        return EnemyState.Patrol;
                    }
                    break;
                case EnemyState.Patrol:
                    if (IsPlayerInRangeNew || HasPlayerDamaged)
                    {
                        return EnemyState.Strafing;
                    }
                    Vector2 normal = new Vector2();
                    // Patrol end point is the spawn X plus or minus PatrolDistance. With spawn X
                    // 100 and distance 32, walking right stops at X >= 132 and walking left at X
                    // <= 68. A wall, map edge or drop ahead also ends the walk, and a
                    // PatrolDistance of 0 removes the distance limit.
                    Vector2 end = new Vector2(Facing == Direction.Right ? SpawnPosition.X + PatrolDistance : SpawnPosition.X - PatrolDistance, Position.Y);
                    if (Facing == Direction.Right)
                    {

                        if (((PatrolDistance > 0 && Position.X >= end.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff))
                        {
                            return EnemyState.Idle;
                        }
                        normal.X = 1;
                    }
                    else
                    {
                        if (((PatrolDistance > 0 && this.Position.X <= end.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff))
                        {
                            return EnemyState.Idle;
                        }
                        normal.X = -1;
                    }
                    // Horizontal speed is set every patrol frame, in the facing direction.
                    Velocity.X = normal.X * Speed;
                    break;
                case EnemyState.Attack:

                    // Throw sequence: the tell must both have finished and have lasted over 0.25
                    // s, then the throw plays (firing Throw on its action frame), then the
                    // recovery, and the enemy then returns to Strafing.
                    if (CurrentAnimation == ThrowTellAnimation && CurrentAnimation.IsFinished)
                    {
                        if (ElapsedStateTime > .25f)
                        {
                            PlayAnimation(ThrowAnimation);
                        }
                    }
                    else if (CurrentAnimation == ThrowAnimation && CurrentAnimation.IsFinished)
                    {
                        PlayAnimation(ThrowRecoverAnimation);
                    }
                    else if (CurrentAnimation == ThrowRecoverAnimation && CurrentAnimation.IsFinished)
                    {
                        return EnemyState.Strafing;
                    }
                    break;
                case EnemyState.Attack2:
                    // Unlike the throw, the melee tell ends by time alone, 0.6 s after entry,
                    // whether or not its animation has finished.
                    if (CurrentAnimation == MeleeTellAnimation && ElapsedStateTime > .6f)
                    {
                        SoundHelper.PlayPositional(SoundNames.ACOLYTE_KNIFE_SLASH, Position, .8f, .2f, 400f);
                        PlayAnimation(MeleeAnimation);
                    }else if (CurrentAnimation == MeleeAnimation && CurrentAnimation.IsFinished)
                    {
                        PlayAnimation(MeleeRecoverAnimation);
                    }else if (CurrentAnimation == MeleeRecoverAnimation && CurrentAnimation.IsFinished)
                    {
                        return EnemyState.Strafing;
                    }
                    break;
                case EnemyState.Flee:
                    // Fleeing stops, going to Idle, when the block behind the Acolyte (opposite
                    // its facing) is a drop.
                    if (IsBlockFalloff(Facing == Direction.Left ? Direction.Right : Direction.Left))
                    {
                        return EnemyState.Idle;
                    }
                    if (ElapsedStateTime < 1)
                    {
                        // For the first second it moves away from the player: a player on the left
                        // gives +Speed. After that it returns to Strafing.
                        Velocity.X = PlayerSide == Side.Left ? Speed : -Speed;
                    }else
                    {
                        return EnemyState.Strafing;
                    }
                    
                    break;
            }
            return base.UpdateState(elapsed);
        }

        /// <summary>
        /// Adds nothing to the base drawing.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
        }
    }
}
