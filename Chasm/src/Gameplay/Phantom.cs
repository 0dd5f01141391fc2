/*
 * Drives a floating enemy that hovers at a fixed height above the floor, drifts toward or away
 * from the player in short decaying bursts, and fires a single aimed projectile after a visible
 * wind-up. EnterState sets up each state's animation and starting move force. UpdateState wears
 * that force down each tick and picks the next state. ExitState from a move starts a cooldown that
 * Update counts down, and Idle will not start another move until it expires. DrawLightSource
 * copies the body animation's current frame onto a matching light animation. It also draws a glow
 * at the muzzle during the wind-up, or at the projectile while it is still alive.
 */
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    [Category("Catacombs")]
    public class Phantom : FloatyEnemy
    {
        /// <summary>
        /// Seconds that must pass after a Seek or Flee ends before Idle may start another move.
        /// ExitState sets it and Update counts it down.
        /// </summary>
        private const float MovementDelay = 1.5f;

        private Animation2D idleAnimation;
        private Animation2D idleLightAnimation;
        private Animation2D deathLightAnimation;
        private Animation2D lightSourceAnimation;

        private Animation2D attackTellAnimation;
        private Animation2D attackTellLightAnimation;
        private Animation2D attackAnimation;
        private Animation2D attackLightAnimation;

        /// <summary>
        /// Muzzle point, 7 px to the facing side and 1 px up. Fire spawns the shot here, and
        /// DrawLightSource draws the wind-up glow here.
        /// </summary>
        private Vector2 ProjectilePos
        {
            get { return new Vector2(Position.X + (Facing == Direction.Right ? 7 : -7), Position.Y - 1f); }
        }

        /// <summary>
        /// Remaining movement cooldown in seconds. It may dip slightly below zero, which is why
        /// CanMove tests for &lt;= 0.
        /// </summary>
        private float moveDelay;
        private bool CanMove { get { return moveDelay <= 0; } }
        /// <summary>
        /// Vertical anchor captured after Initialize lifts the phantom above the floor. Seek and
        /// Flee keep new vertical drift within 6 px of it.
        /// </summary>
        private int startY;

        public Phantom()
        {
            BloodType = BloodType.None;
            InitializeBody(12, 12);

            SightRange = new Vector2(160, 80);
            DefaultState = EnemyState.Idle;
        }
        protected override void LoadAnimations()
        {
            base.LoadAnimations();

            idleAnimation = Database.GetAnimationPooled("phantom_fly", false);
            idleLightAnimation = Database.GetAnimationPooled("phantom_fly_light", true);

            attackTellAnimation = Database.GetAnimationPooled("phantom_attack_tell", false);
            attackTellLightAnimation = Database.GetAnimationPooled("phantom_attack_tell_light", true);

            attackAnimation = Database.GetAnimationPooled("phantom_attack", false);
            attackLightAnimation = Database.GetAnimationPooled("phantom_attack_light", true);

            DeathAnimation = Database.GetAnimationPooled("phantom_die", false);
            deathLightAnimation = Database.GetAnimationPooled("phantom_die_light", true);
            
            lightSourceAnimation = Database.GetAnimationPooled("fx_lightSource", true);
            // Playback of this glow is halved. UpdateState advances it every tick whatever body
            // animation is showing.
            lightSourceAnimation.PlaybackSpeed = 0.5f;
        }
        public override void Initialize(EnemyInfo info)
        {
            base.Initialize(info);

            ChangeState(EnemyState.Idle);
            
            ChangeSpeed = .05f;
            UseChangeSpeed = true;
            // Snaps the spawn to 48 px above the floor found below it, so the hover height does
            // not depend on where the phantom was placed in the air.
            PositionF = GlobalShare.World.FindFloor(Position).Subtract(0, 48);
            startY = (int)Position.Y;
        }
        public override bool Update(float elapsed)
        {
            // The cooldown runs in every state, so time spent idling or attacking counts toward
            // it.
            if (moveDelay > 0) moveDelay -= elapsed;
            return base.Update(elapsed);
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

                case EnemyState.Attack:
                    FacePlayer();
                    PlayAnimation(attackTellAnimation);
                    SoundHelper.PlayPositional(SoundNames.PHANTOM_CHARGE, Position, 0.25f, 0.4f, 400);
                    break;

                case EnemyState.Seek:
                case EnemyState.Flee:
                    {
                        // Example: with startY = 100 the band is 94..106. At Y = 92 (above the
                        // band) minForceY is 0, so the random drift is in [0, 0.6] and can only
                        // push down. At Y = 108 maxForceY is 0, so the drift can only push up.
                        // Inside the band it may go either way.
                        var minY = startY - 6;
                        var maxY = startY + 6;
                        var minForceY = Position.Y < minY ? 0f : -0.6f;
                        var maxForceY = Position.Y > maxY ? 0f : 0.6f;
                        // X holds a speed of 1.2 and no direction. UpdateState applies the sign
                        // from Facing, toward the player for Seek and away for Flee.
                        moveForce = new Vector2(1.2f, Utility.RandomBetween(minForceY, maxForceY));
                    }
                    break;

                case EnemyState.Dead:
                    PlayAnimation(DeathAnimation);
                    break;
            }
        }
        protected override void ExitState()
        {
            switch (State)
            {
                case EnemyState.Seek:
                case EnemyState.Flee:
                    // Arms the cooldown on leaving a move, so Idle cannot chain Flee and Seek back
                    // to back.
                    moveDelay = MovementDelay;
                    break;
            }
            base.ExitState();
        }
        private Vector2 moveForce;
        private Projectile projectile;

        public void Fire()
        {
            // Aims from the muzzle at the player's current position. The point passed as the first
            // position lies 100 px further along that line.
            float angle = Utility.AngleBetweenVectors(ProjectilePos, GlobalShare.LocalPlayer.Position);
            var first = ProjectilePos + Utility.RadiansToVector2(angle) * 100f;
            projectile = GlobalShare.World.ProjectileManager.GetProjectile(ProjectileCategory.Enemy,
            Database.GetAnimationPooled("phantom_projectile", false),
            first, ProjectilePos, SpawnData.ProjectileDamage1, 65, 0f, false, null, 0f, true);
            // Marks the shot as this phantom's. DrawLightSource only draws the projectile glow
            // while the Id is still -1 and the projectile is alive.
            projectile.Id = -1;
            projectile.DmgType = DamageType.Hit;
            projectile.DisposeAnimation = true;
            projectile.MaxBounceCount = 0;
            projectile.KillOnCollision = true;
            SoundHelper.PlayPositional(SoundNames.PHANTOM_BLAST, Position, 0.9f, 0.1f, 400);
        }
        protected override EnemyState UpdateState(float elapsed)
        {
            lightSourceAnimation.Update(elapsed);
            switch (State)
            {
                case EnemyState.Idle:
                    FacePlayer();
                    // A player who has hurt the phantom and is out of range is chased.
                    if (HasPlayerDamaged && !IsPlayerInRange)
                        return EnemyState.Seek;

                    // Horizontal bands for Idle: under 40 px it flees and over 136 px it seeks,
                    // both only once the cooldown is over. Between those distances it attacks when
                    // CanAttackNew allows. A close player therefore triggers a flee in preference
                    // to an attack.
                    if (IsPlayerInRangeNew && DistanceToPlayerXY.X < 40 && CanMove)
                        return EnemyState.Flee;
                    if (IsPlayerInRangeNew && DistanceToPlayerXY.X > 136 && CanMove)
                        return EnemyState.Seek;
                    if (IsPlayerInRangeNew && CanAttackNew)
                        return EnemyState.Attack;
                    break;

                case EnemyState.Seek:
                    // Force decays per tick, not per second, since elapsed is not used. From 1.2
                    // at 0.017 per tick the move lasts about 71 ticks before X reaches 0 and the
                    // phantom returns to Idle. Y is nudged 0.01 toward zero each tick.
                    moveForce.X -= 0.017f;
                    moveForce.Y += moveForce.Y > 0 ? -.01f : .01f;
                    // Facing was set toward the player by FacePlayer during Idle, so a positive
                    // force moves toward the player here.
                    Velocity.X = Facing == Direction.Left ? -moveForce.X : moveForce.X;
                    Velocity.Y = moveForce.Y;
                    if (moveForce.X <= 0f)
                        return EnemyState.Idle;
                    break;

                case EnemyState.Flee:
                    moveForce.X -= 0.017f;
                    moveForce.Y += moveForce.Y > 0 ? -.01f : .01f;
                    // The sign is reversed from Seek, so the same force carries the phantom away
                    // from the player.
                    Velocity.X = Facing == Direction.Left ? moveForce.X : -moveForce.X;
                    Velocity.Y = moveForce.Y;
                    if (moveForce.X <= 0f)
                        return EnemyState.Idle;
                    break;

                case EnemyState.Attack:
                    // The attack has two phases. The wind-up plays for more than 0.6 s, then the
                    // shot fires and the attack animation starts. The timer is reset so that the
                    // second 0.6 s is measured from the shot, and after it the phantom returns to
                    // Idle.
                    if (CurrentAnimation == attackTellAnimation)
                    {
                        if (ElapsedStateTime > .6f)
                        {
                            Fire();
                            PlayAnimation(attackAnimation);
                            FacePlayer();
                            ElapsedStateTime = 0;
                        }
                    }
                    else
                    {
                        if (ElapsedStateTime > .6f)
                            return EnemyState.Idle;
                    }
                    break;
            }
            return State;
        }
        public override void DrawLightSource(SpriteBatch spriteBatch)
        {
            // Each light overlay is set to the same frame index as its body animation, so the glow
            // stays in step. It is drawn mirrored when facing right, like the body.
            if (CurrentAnimation == idleAnimation)
            {
                idleLightAnimation.SetFrame(idleAnimation.CurrentFrame);
                idleLightAnimation.Draw(spriteBatch, GroundPosition, Facing == Direction.Right, Rotation, DrawColor * Opacity, Scale);
            }
            else if (CurrentAnimation == DeathAnimation)
            {
                deathLightAnimation.SetFrame(DeathAnimation.CurrentFrame);
                deathLightAnimation.Draw(spriteBatch, GroundPosition, Facing == Direction.Right, Rotation, DrawColor * Opacity, Scale);
            }
            else if (CurrentAnimation == attackTellAnimation)
            {
                attackTellLightAnimation.SetFrame(attackTellAnimation.CurrentFrame);
                attackTellLightAnimation.Draw(spriteBatch, GroundPosition, Facing == Direction.Right, Rotation, DrawColor * Opacity, Scale);
            }
            else if (CurrentAnimation == attackAnimation)
            {
                attackLightAnimation.SetFrame(attackAnimation.CurrentFrame);
                attackLightAnimation.Draw(spriteBatch, GroundPosition, Facing == Direction.Right, Rotation, DrawColor * Opacity, Scale);
            }

            // The muzzle glow at scale 0.4 shows only during the wind-up. After that the glow
            // follows the live projectile at scale 0.6, with its position rounded to whole pixels.
            if (State == EnemyState.Attack && CurrentAnimation == attackTellAnimation)
            {
                lightSourceAnimation.Draw(spriteBatch, ProjectilePos, false, 0, Color.White, .4f);
            }
            else if (projectile != null && projectile.IsAlive && projectile.Id == -1)
            {
                lightSourceAnimation.Draw(spriteBatch, Vector2.Round(projectile.Position), false, 0, Color.White, .6f);
            }
        }
        public override void DrawDebug(SpriteBatch spriteBatch)
        {
            base.DrawDebug(spriteBatch);
            // Debug marker for TargetPosition, drawn in red.
            spriteBatch.DrawPosition(TargetPosition, Color.Red);
        }
    }
}
