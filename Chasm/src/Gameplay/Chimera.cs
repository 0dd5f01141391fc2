/*
 * Drives a temple enemy through a state machine. Idle reads the horizontal distance to the player
 * and three timers to choose walking forward, backing off, a bite, a hopping charge or fire
 * breath. UpdateState counts the timers down and advances each state by its current animation.
 * EnterState starts the animation and sets the starting values for the state. ExitState restarts
 * the cooldown or movement delay of the state being left. Death plays a timed run of explosions,
 * then saves a world flag and opens a door in the room.
 */
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
    /// <summary>
    /// Attack states chain their animations inside UpdateState by checking which animation is
    /// current, so changing an animation in EnterState changes which branch runs.
    /// </summary>
    [Category("Temple")]
    public class Chimera : Enemy
    {
        /// <summary>
        /// Cooldowns in the same units as elapsed; they restart in ExitState, so they count from
        /// the end of the attack and not its start.
        /// </summary>
        private const float dashCooldownMax = 12f;
        private const float fireCooldownMax = 6f;

        private Animation2D idleAnimation;
        private Animation2D walkForwardAnimation;
        private Animation2D walkBackwardAnimation;
        private Animation2D runTellAnimation;
        private Animation2D runAnimation;
        private Animation2D biteTellAnimation;
        private Animation2D biteTellLoopAnimation;
        private Animation2D biteAnimation;
        private Animation2D biteRecoverAnimation;
        private Animation2D firebreathTellAnimation;
        private Animation2D firebreathTellLoopAnimation;
        private Animation2D firebreathTellTransAnimation;
        private Animation2D firebreathLoopAnimation;
        private Animation2D firebreathEndAnimation;
        private Animation2D firebreathRecoverAnimation;

        private float gravity;
        private float dashCooldown;
        private float fireCooldown;
        /// <summary>
        /// After a Seek or Flee ends, CanMove stays false for 0.4, so Idle attacks or waits instead
        /// of walking again at once.
        /// </summary>
        private const float MovementDelay = 0.4f;
        private float moveDelay;

        /// <summary>
        /// slideForce is the walking or lunge speed, reduced each update until it reaches zero;
        /// hopCount and hopDirection belong to the Attack2 charge.
        /// </summary>
        private float slideForce;
        private int hopCount;
        private Direction hopDirection;
        private float nextProjectile;

        private float deathSoundElapsed;

        public Chimera()
        {
            InitializeBody(38, 48);
            DefaultState = EnemyState.Idle;
            DeathFlamesDisabled = true;
            SightRange = new Vector2(160, 64);
        }

        protected override void LoadAnimations()
        {
            base.LoadAnimations();
            idleAnimation = Database.GetAnimationPooled("chimera_idle");
            walkBackwardAnimation = Database.GetAnimationPooled("chimera_walk_backward");
            walkForwardAnimation = Database.GetAnimationPooled("chimera_walk_forward");
            runTellAnimation = Database.GetAnimationPooled("chimera_run_tell");
            runAnimation = Database.GetAnimationPooled("chimera_run");
            biteAnimation = Database.GetAnimationPooled("chimera_bite");
            biteTellAnimation = Database.GetAnimationPooled("chimera_bite_tell");
            biteTellLoopAnimation = Database.GetAnimationPooled("chimera_bite_tell_loop");
            biteRecoverAnimation = Database.GetAnimationPooled("chimera_bite_recover");
            firebreathTellAnimation = Database.GetAnimationPooled("chimera_firebreath_tell");
            firebreathTellLoopAnimation = Database.GetAnimationPooled("chimera_firebreath_tell_loop");
            firebreathTellTransAnimation = Database.GetAnimationPooled("chimera_firebreath_tell_start");
            firebreathLoopAnimation = Database.GetAnimationPooled("chimera_firebreath_loop");
            firebreathEndAnimation = Database.GetAnimationPooled("chimera_firebreath_end");
            firebreathRecoverAnimation = Database.GetAnimationPooled("chimera_firebreath_recover");
        }

        private bool CanMove
        {
            get { return moveDelay <= 0; }
        }

        /// <summary>
        /// Launches one hop of the charge, 10 degrees off horizontal at speed 4. The right case
        /// uses pi minus the angle, the horizontal mirror of the left launch. Gravity is turned off
        /// so Attack2 can apply its own rising gravity.
        /// </summary>
        private void StartHop()
        {
            IgnoreGravity = true;
            gravity = 0f;
            float modAngle = Utility.ConvertDegreesToRadians(10f);
            float speed = 4f;
            if (hopDirection == Direction.Left)
            {
                // LastVelocity is set too because Attack2 rebuilds Velocity from it every update.
                LastVelocity = -Utility.RadiansToVector2(modAngle) * speed;
                Velocity = -Utility.RadiansToVector2(modAngle) * speed;
            }
            else
            {
                LastVelocity = -Utility.RadiansToVector2(MathHelper.Pi - modAngle) * speed;
                Velocity = -Utility.RadiansToVector2(MathHelper.Pi - modAngle) * speed;
            }

            
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            // All three timers tick every update, whatever the state.
            if (moveDelay > 0)
                moveDelay -= elapsed;

            if (dashCooldown > 0)
                dashCooldown -= elapsed;

            if (fireCooldown > 0)
                fireCooldown -= elapsed;

            switch (State)
            {
                case EnemyState.Idle:
                    if (IsPlayerInRangeNew || HasPlayerDamaged)
                    {
                        // Once set, the engagement flag keeps Idle choosing actions after the
                        // player leaves sight range.
                        if (!HasPlayerDamaged)
                            HasPlayerDamaged = true;

                        // Choice example: at 300 or more away the charge is used even while its
                        // cooldown runs. From 96 up, or under 58, the enemy walks if CanMove
                        // allows. In between, or while CanMove is false, it picks the charge,
                        // fire, then bite, the first one off cooldown.
                        if (CanAttackNew && DistanceToPlayerXY.X >= 300)
                            return EnemyState.Attack2;

                        if (DistanceToPlayerXY.X >= 96 && CanMove)
                            return EnemyState.Seek;

                        if (DistanceToPlayerXY.X < 58 && CanMove)
                            return EnemyState.Flee;

                        if (CanAttackNew)
                        {
                            if (dashCooldown <= 0)
                                return EnemyState.Attack2;
                            if (fireCooldown <= 0)
                                return EnemyState.Attack3;
                            return EnemyState.Attack;
                        }
                    }
                    break;

                case EnemyState.Flee:
                    {
                        // Backs away against Facing. A force of 2.5 less 0.14 per update reaches
                        // zero after 18 updates, then it returns to Idle.
                        slideForce -= 0.14f;
                        Velocity.X = Facing == Direction.Left ? slideForce : -slideForce;

                        if (slideForce <= 0f)
                            return EnemyState.Idle;

                        if (CurrentAnimation.IsNewFrame)
                        {
                            // Footstep sounds play only on the update where frame 1, 4 or 8
                            // begins.
                            if (CurrentAnimation.CurrentFrame == 1 || CurrentAnimation.CurrentFrame == 4 || CurrentAnimation.CurrentFrame == 8)
                            {
                                SoundHelper.PlayPositional(SoundNames.ENEMY_LARGE_MOVE, Position, Utility.RandomBetween(0.3f, 0.5f), Utility.RandomBetween(0f, 0.1f), 400f);
                            }
                        }
                            
                        break;
                    }

                case EnemyState.Seek:
                    {
                        slideForce -= 0.14f;
                        // Same slide as Flee but toward Facing, also lasting 18 updates.
                        Velocity.X = Facing == Direction.Left ? -slideForce : slideForce;

                        if (slideForce <= 0f)
                            return EnemyState.Idle;

                        if (CurrentAnimation.IsNewFrame)
                        {
                            if (CurrentAnimation.CurrentFrame == 1 || CurrentAnimation.CurrentFrame == 4 || CurrentAnimation.CurrentFrame == 8)
                            {
                                SoundHelper.PlayPositional(SoundNames.ENEMY_LARGE_MOVE, Position, Utility.RandomBetween(0.3f, 0.5f), Utility.RandomBetween(0f, 0.1f), 400f);
                            }
                        }
                        break;
                    }

                case EnemyState.Attack:
                    {
                        if (CurrentAnimation == biteTellAnimation)
                        {
                            if (CurrentAnimation.IsFinished)
                            {
                                PlayAnimation(biteTellLoopAnimation);
                            }
                        }
                        else if (CurrentAnimation == biteTellLoopAnimation)
                        {
                            // After 0.7 in the state, the bite lunges at 7.5, then slows by 0.45
                            // per update, so the lunge lasts 17 updates before the recover
                            // animation.
                            if (ElapsedStateTime > 0.7f)
                            {
                                slideForce = 7.5f;
                                PlayAnimation(biteAnimation);
                                SoundHelper.PlayPositional(SoundNames.CHIMERA_CHOMP_ATTACK, Position, 0.9f, 0f, 400f);
                            }
                        }
                        else if (CurrentAnimation == biteAnimation)
                        {
                            slideForce -= 0.45f;
                            Velocity.X = Facing == Direction.Left ? -slideForce : slideForce;

                            if (slideForce <= 0f)
                                PlayAnimation(biteRecoverAnimation);
                        }
                        else if (CurrentAnimation == biteRecoverAnimation)
                        {
                            if (CurrentAnimation.IsFinished)
                            {
                                return EnemyState.Idle;
                            }
                        }

                        break;
                    }

                case EnemyState.Attack2:
                    {
                        if (CurrentAnimation == runTellAnimation)
                        {
                            if (CurrentAnimation.CurrentFrame == 2 && CurrentAnimation.IsNewFrame)
                                SoundHelper.PlayPositional(SoundNames.CHIMERA_RAM_TELL, Position, 0.85f, 0f, 400f);

                            if (ElapsedStateTime > 1.25f)
                            {
                                SoundHelper.PlayPositional(SoundNames.CHIMERA_RAM_GROWL, Position, 0.9f, 0f, 400f);
                                // Direction is taken once before the first hop and reused for
                                // every later hop in the charge.
                                hopDirection = PlayerDirection;
                                StartHop();
                                PlayAnimation(runAnimation);
                            }
                        }
                        else
                        {
                            // Velocity is rebuilt from LastVelocity each update, with the hop's
                            // own gravity added while IgnoreGravity is set. Gravity rises toward
                            // 15 by 0.05 per update.
                            Velocity = LastVelocity;

                            if (IgnoreGravity)
                            {
                                Velocity.Y += gravity;
                                gravity = Utility.HeadToFloat(gravity, 15f, 0.05f);
                            }

                            // Once the hop starts to fall, vertical speed is zeroed and normal
                            // gravity is turned back on to finish the descent.
                            if (Velocity.Y > 0f)
                            {
                                IgnoreGravity = false;
                                Velocity.Y = 0;
                            }

                            if (IsOnGround)
                            {
                                if (!WasOnGround)
                                {
                                    SoundHelper.PlayPositional(SoundNames.CHIMERA_RAM_FOOTSTEP, Position, 0.9f, 0f, 400f);
                                }                                
                                // On the ground the horizontal speed drops by 0.5 per update,
                                // about 8 updates from 4, then the next hop starts.
                                Velocity.X = Utility.HeadToFloat(Velocity.X, 0f, 0.5f);
                                if (Velocity.X == 0f)
                                {
                                    hopCount++;
                                    // hopCount is 0 on entry, so the charge makes exactly three
                                    // hops: landings 1 and 2 launch again and landing 3 returns to
                                    // Idle.
                                    if (hopCount < 3)
                                        StartHop();
                                    else
                                        return EnemyState.Idle;
                                }    
                            }
                        }
                        break;
                    }

                case EnemyState.Attack3:
                    {
                        if (CurrentAnimation == firebreathTellAnimation)
                        {
                            if (CurrentAnimation.IsFinished)
                                PlayAnimation(firebreathTellLoopAnimation);
                        }
                        else if (CurrentAnimation == firebreathTellLoopAnimation)
                        {
                            // Fire breath holds its tell loop until 0.5 in the state, then plays
                            // the start animation, and the loop begins when that finishes.
                            if (ElapsedStateTime > 0.5f)
                                PlayAnimation(firebreathTellTransAnimation);
                        }
                        else if (CurrentAnimation == firebreathTellTransAnimation)
                        {
                            if (CurrentAnimation.IsFinished)
                            {
                                SoundHelper.PlayPositional(SoundNames.CHIMERA_FLAME_ATTACK, Position, 0.75f, 0f, 400f);
                                PlayAnimation(firebreathLoopAnimation);
                            }
                        }
                        else if (CurrentAnimation == firebreathLoopAnimation)
                        {
                            nextProjectile -= elapsed;
                            // Fires a projectile every 0.02 to 0.07 from the mouth reference
                            // point. Horizontal direction comes from the player's side and the
                            // vertical part is fixed at -0.7. Each projectile times out after 1.5.
                            if (nextProjectile <= 0)
                            {
                                Projectile p = GlobalShare.World.ProjectileManager.GetProjectile();
                                Vector2 spawnPos = CurrentAnimation.GetReference(GroundPosition, "Mouth", Facing == Direction.Right);
                                float distance = Utility.RandomBetween(5, 20);
                                p.Initialize(ProjectileCategory.Enemy,
                                    Database.GetAnimationPooled("chimera_projectile"),
                                    new Vector2(PlayerSide == Side.Right ? 1 : -1, -0.7f),
                                    spawnPos, SpawnData.ProjectileDamage1, false, distance, null, 7f);
                                p.DeathTimer = 1.5f;
                                p.DeathAnimationKey = null;

                                nextProjectile = Utility.RandomBetween(0.02f, 0.07f);
                            }

                            // Breathing ends once 1.5 has passed in the state, then the end and
                            // recover animations play before Idle.
                            if (ElapsedStateTime > 1.5f)
                                PlayAnimation(firebreathEndAnimation);
                        }
                        else if (CurrentAnimation == firebreathEndAnimation)
                        {
                            if (CurrentAnimation.IsFinished)
                                PlayAnimation(firebreathRecoverAnimation);
                        }
                        else if (CurrentAnimation == firebreathRecoverAnimation)
                        {
                            if (CurrentAnimation.IsFinished)
                                return EnemyState.Idle;
                        }
                        break;
                    }

                case EnemyState.Dead:
                    {
                        // For 2 seconds after death, a burst fires each time the timer passes
                        // 0.15: a sound, a camera shake, and an explosion within 20 units of the
                        // position. That gives about 13 bursts.
                        if (ElapsedStateTime < 2f)
                        {
                            deathSoundElapsed += elapsed;
                            if (deathSoundElapsed > 0.15f)
                            {
                                deathSoundElapsed = 0f;
                                SoundHelper.PlayPositional(SoundNames.DIE, Position, 0.5f, 0f, 400f);
                                
                                GlobalShare.Camera.CameraShake(0.1f, 100f);

                               
                                GlobalShare.World.AnimatedEffectManager.Add(
                                    Database.GetAnimationPooled("fx_bigexplosion"), 
                                    new Vector2(Utility.RandomBetween(-20, 20) + Position.X, 
                                    Utility.RandomBetween(-20, 20) + Position.Y), true);
                            }
                        }

                        else
                        {
                            GlobalShare.World.StrobeManager.Add(Color.White);
                            // After the sequence, the removal hold set on entry is released, the
                            // defeat is saved, and the room's door prop is opened. The direct cast
                            // throws if that id holds a prop of another type, and the null check
                            // covers a missing prop.
                            OverrideRemoval = false;
                            GlobalShare.WorldSaveState.SetBoolean("temple_chimera", true);
                            VerticalDoor vd = (VerticalDoor)GlobalShare.World.CurrentRoom.GetPropById(105811);
                            if (vd != null)
                                vd.Open();
                        }
                            
                        break;
                    }
            }

            return State;
        }

        /// <summary>
        /// Each state's starting values are set here; UpdateState relies on them, for example
        /// slideForce for walking and hopCount for the charge.
        /// </summary>
        protected override void EnterState()
        {
            switch (State)
            {
                case EnemyState.Idle:
                    FacePlayer();
                    PlayAnimation(idleAnimation);
                    break;

                case EnemyState.Flee:
                    PlayAnimation(walkBackwardAnimation);
                    slideForce = 2.5f;
                    break;

                case EnemyState.Seek:
                    PlayAnimation(walkForwardAnimation);
                    slideForce = 2.5f;
                    break;

                case EnemyState.Attack:
                    FacePlayer();
                    PlayAnimation(biteTellAnimation);
                    SoundHelper.PlayPositional(SoundNames.CHIMERA_RAM_GROWL, Position, 0.85f, 0.1f, 400f);
                    break;

                case EnemyState.Attack2:
                    FacePlayer();
                    hopCount = 0;
                    PlayAnimation(runTellAnimation);
                    break;

                case EnemyState.Attack3:
                    FacePlayer();
                    PlayAnimation(firebreathTellAnimation);
                    break;
                case EnemyState.Dead:
                    // Removal is held during the death sequence, and the idle animation is stopped
                    // so the body stays in one pose.
                    OverrideRemoval = true;
                    deathSoundElapsed = 0f;
                    PlayAnimation(idleAnimation);
                    idleAnimation.Stop();
                    break;
            }
        }

        /// <summary>
        /// State still names the state being left here, so each cooldown restarts for the attack
        /// that just finished.
        /// </summary>
        protected override void ExitState()
        {
            switch (State)
            {
                case EnemyState.Attack2:
                    dashCooldown = dashCooldownMax;
                    break;
                case EnemyState.Attack3:
                    fireCooldown = fireCooldownMax;
                    break;
                case EnemyState.Seek:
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
