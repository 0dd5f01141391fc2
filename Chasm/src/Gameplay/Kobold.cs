/*
 * Defines a ground enemy for the mines that patrols back and forth from its spawn point, closes in
 * on the local player, makes a telegraphed forward dash, then backs away. UpdateState holds the
 * whole state machine. Each case either returns the next state at once, or sets Velocity.X and
 * falls through to base.UpdateState, so an update that changes state skips the base update.
 * EnterState picks the animation and timers for the new state. Subclasses reuse all this by
 * overriding LoadAnimations, AttackSFX, RetreatTime and DashForce, and by supplying
 * recoverAnimation, which this class leaves null.
 */
namespace Chasm.Gameplay
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using welsalor.common;
    using welsalor.common.Debug;
    using welsalor.common.Scripting.Attributes;
    using Chasm.Graphics;

    [Category("Mines")]
    public class Kobold : Enemy
    {
        protected Animation2D idleAnimation,
                              walkAnimation,
                              hitAnimation,
                              attackTellAnimation,
                              attackAnimation,
                              strafeAnimation,
                              recoverAnimation;
        /// <summary>
        /// The X position, cut to an int, where the last slide dust effect was spawned. It is reset
        /// to 0 on entering Attack.
        /// </summary>
        int lastSlideFXpos;
        /// <summary>
        /// Remaining dash push: it starts at DashForce and drops by 0.82 per update, down to zero.
        /// </summary>
        float dashForce;

        /// <summary>
        /// Upper limit in seconds on how long Flee keeps moving away before returning to Idle.
        /// Subclasses set their own value in LoadAnimations.
        /// </summary>
        public float RetreatTime = 0.8f;

        /// <summary>
        /// Starting dash push. With the 0.82 decay per update, the default of 8 gives 9 updates of
        /// push.
        /// </summary>
        public float DashForce = 8f;

        public virtual SoundDescription AttackSFX
        {
            get
            {
                // A new description is built on each read, so the random value from 0.2 to 0.4 is
                // drawn again for every attack.
                return new SoundDescription(SoundNames.KOBOLD_GRUNT1, 0.4f, Utility.RandomBetween(0.2f, 0.4f));
            }
        }

        public Kobold()
        {
            this.InitializeBody(10, 20);
            this.DefaultState = EnemyState.Patrol;
            this.IdleTimeMin = 1;
            this.IdleTimeMax = 2;
            this.PatrolDistance = 32;
            this.SightRange = new Vector2(150f, 60f);
        }

        protected override void LoadAnimations()
        {
            this.idleAnimation = Database.GetAnimationPooled("kobold_spear_idle");
            this.DeathAnimation = Database.GetAnimationPooled("kobold_spear_die");
            this.hitAnimation = Database.GetAnimationPooled("kobold_spear_hit");
            this.attackAnimation = Database.GetAnimationPooled("kobold_spear_attack");
            this.attackTellAnimation = Database.GetAnimationPooled("kobold_spear_attacktell");
            this.walkAnimation = Database.GetAnimationPooled("kobold_spear_walk");
            // recoverAnimation is not loaded here, so this kobold goes straight from its attack
            // animation to Flee.
            this.strafeAnimation = Database.GetAnimationPooled("kobold_spear_strafe");
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:
                {
                    // Idle after Patrol marks the end of a patrol leg. The kobold either reacts to
                    // the player, or waits IdleTimeNext seconds, then turns around and walks back.
                    if (LastState == EnemyState.Patrol)
                    {
                        if (this.IsPlayerInRangeNew || HasPlayerDamaged)
                        {
                            if (CanAttack)
                                return EnemyState.Attack;
                            else
                                return EnemyState.Seek;
                        }
                        else
                        {
                            // IdleTimeNext is set to AttackCooldownMax in EnterState, so that
                            // value is the pause at each end of the patrol.
                            if (this.ElapsedStateTime >= this.IdleTimeNext)
                            {
                                this.Facing = this.Facing == Direction.Left ? Direction.Right : Direction.Left;
                                return EnemyState.Patrol;
                            }
                        }
                    }
                    else
                    {
                            // Idle after any other state is a combat pause, checked in order. If
                            // the player is out of range, the kobold goes to Patrol. An attack
                            // chance wins next. A player within 40 units, with a clear path away,
                            // causes Flee. Seek follows when CanAttackNew holds or the player is
                            // more than 64 units away. For example, at 50 units without
                            // CanAttackNew, no branch matches and the kobold stays idle.
                            if (!IsPlayerInRangeNew)
                                return EnemyState.Patrol;
                            else if (CanAttack)
                                return EnemyState.Attack;
                            else if (DistanceToPlayerXY.X < 40f 
                                && (!CheckForWallInPath(PlayerSide == Side.Left ? Direction.Right : Direction.Left) 
                                && !IsBlockFalloff(PlayerSide == Side.Left ? Direction.Right : Direction.Left)))
                            {
                                return EnemyState.Flee;
                            }
                            else if (CanAttackNew || this.DistanceToPlayerXY.X > 64f)
                            {
                                return EnemyState.Seek;
                            }
                    }
                    break;
                }
                case EnemyState.Patrol:
                {
                        // Noticing the player, or being hurt by them, interrupts the patrol at
                        // once.
                        if (this.IsPlayerInRangeNew || HasPlayerDamaged)
                            return EnemyState.Seek;

                        Vector2 diff = new Vector2();
                        // The turning point is PatrolDistance from the spawn X in the facing
                        // direction. For example, a spawn X of 100 with a distance of 32 gives 132
                        // when facing right and 68 when facing left.
                        Vector2 target = new Vector2(Facing == Direction.Right ? SpawnPosition.X + PatrolDistance : SpawnPosition.X - PatrolDistance, Position.Y);

                        if (Facing == Direction.Right)
                        {
                            // The distance limit applies only when PatrolDistance is positive; a
                            // wall, the map edge or a drop ahead always ends the leg.
                            if ((PatrolDistance > 0 && Position.X >= target.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                                return EnemyState.Idle;
                            else
                                diff.X = 1;
                        }
                        else
                        {
                            if ((PatrolDistance > 0 && Position.X <= target.X) || IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                                return EnemyState.Idle;
                            else
                                diff.X = -1;
                        }

                        // Patrol walks at 80 percent of Speed.
                        this.Velocity.X = (diff.X * (Speed * 0.8f));

                    break;
                }
                case EnemyState.Flee:
                {
                    // The kobold faces the player while backing off, so Flee moves opposite to the
                    // way it looks.
                    FacePlayer();
                    // Flee ends early on an attack chance, or when a drop or wall lies behind the
                    // kobold. Otherwise it lasts at most RetreatTime seconds.
                    if (CanAttack)
                        return EnemyState.Attack;
                    else if (IsBlockFalloff(Facing == Direction.Left ? Direction.Right : Direction.Left) || CheckForWallInPath(PlayerSide == Side.Left ? Direction.Right : Direction.Left))
                        return EnemyState.Idle;
                    else if(ElapsedStateTime < RetreatTime)
                    {
                        // A PlayerSide of Left moves the kobold right at full Speed, away from the
                        // player.
                        Velocity.X = PlayerSide == Side.Left ? Speed : -Speed; 
                    } else
                        return EnemyState.Idle;
                    break;
                }
                case EnemyState.Seek:
                {
                    // Seek holds while the player is in range or the kobold has been hurt by them.
                    if (!IsPlayerInRangeNew && !HasPlayerDamaged)
                    {
                        return EnemyState.Patrol;
                    }
                    FacePlayer();
                    // Keeps a spacing band of 32 to 48 units. Farther than 48, it closes in at 1.4
                    // times Speed. Nearer than 32, it backs off at the same speed. Inside the
                    // band, it attacks; for example, at 40 units it goes straight to Attack.
                    if (this.DistanceToPlayerXY.X > 48f)
                    {
                        // When a wall or drop blocks the approach, the kobold attacks from where
                        // it stands instead of waiting.
                        if (this.IsWallInPath || IsNextBlockFalloff)
                        {
                            return EnemyState.Attack;
                        }
                        else
                            Velocity.X = GlobalShare.LocalPlayer.Position.X < Position.X ? -Speed * 1.4f : (Speed * 1.4f);
                    }
                    else if (this.DistanceToPlayerXY.X < 32f)
                    {
                        Velocity.X = GlobalShare.LocalPlayer.Position.X < Position.X ? Speed * 1.4f : -Speed * 1.4f;
                    }
                    else
                    {
                        return EnemyState.Attack;
                    }
                    
                    break;
                }
                case EnemyState.Attack:
                {
                    // The dash needs both a finished tell animation and more than 0.5 seconds in
                    // Attack state.
                    if (CurrentAnimation == attackTellAnimation && CurrentAnimation.IsFinished)
                    {
                        float wait = 0.5f;
                        if (ElapsedStateTime > wait)
                        {
                            SoundHelper.PlayPositional(SoundNames.SWING, this.Position, 0.8f, 0.2f, 400f);
                            SoundHelper.PlayPositional(SoundNames.SLIDE_02, this.Position, 0.2f, 0.2f, 400f);
                            SoundHelper.PlayPositional(this.AttackSFX, this.Position);
                            PlayAnimation(attackAnimation);
                            dashForce = DashForce;
                        }
                    }

                    // This is a separate if, not an else-if, so the dash push starts on the same
                    // update the attack animation begins. From a DashForce of 8, the force runs
                    // 7.18, 6.36 and on down to 0.62 on the ninth update, then clamps to 0 on the
                    // tenth.
                    if (CurrentAnimation == attackAnimation)
                    {
                        dashForce -= 0.82f;
                        if (dashForce < 0)
                            dashForce = 0;
                        // The push is added to Velocity.X only when no drop is next, so the dash
                        // adds no speed toward a ledge.
                        if(!IsNextBlockFalloff)
                            Velocity.X +=  dashForce * (Facing == Direction.Right ? 1 : -1);

                        if (dashForce > 0)
                        {
                            // While the dash still pushes, a dust effect is placed each time the
                            // grounded kobold has moved more than 4 units. It goes 3 units ahead
                            // in the facing direction at foot level, with 0 to 2 units of random
                            // offset.
                            if (Math.Abs(Position.X - lastSlideFXpos) > 4f)
                            {
                                if (IsOnGround)
                                {
                                    lastSlideFXpos = (int)Position.X;
                                    int fxx = (int) Position.X + (this.Facing == Direction.Left ? -3 : 3);
                                    GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(fxx, Position.Y + HalfHeight + Utility.RandomBetween(0, 2)));
                                }
                                   
                            }
                        }

                        // With no recover animation, the kobold flees as soon as the attack
                        // animation ends.
                        if (CurrentAnimation.IsFinished)
                        {
                            if (recoverAnimation != null)
                                PlayAnimation(recoverAnimation);
                            else
                                return EnemyState.Flee;
                        }
                    }
                    else if (recoverAnimation != null && CurrentAnimation == recoverAnimation && CurrentAnimation.IsFinished)
                    {
                        return EnemyState.Flee;
                    }

                    // This runs on every Attack update, tell included, and zeroes horizontal speed
                    // whenever a drop lies in the facing direction.
                    if (IsBlockFalloff(this.Facing))
                    {
                        Velocity.X = 0;
                    }
                    break;
                }
            }
            // Reached only when no case returned a state, so updates that change state skip the
            // base update.
            return base.UpdateState(elapsed);
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Idle:
                {
                    this.PlayAnimation(this.idleAnimation);
                    // Idle uses this value as the wait before turning at a patrol end.
                    this.IdleTimeNext = AttackCooldownMax;
                    break;
                }
                case EnemyState.Patrol:
                {
                    PlayAnimation(walkAnimation);
                    break;
                }
                case EnemyState.Dead:
                {
                    SoundHelper.PlayPositional(SoundNames.KOBOLD_DIE, this.Position, 0.6f, 0.3f, 400f);
                    break;
                }
                case EnemyState.Flee:
                {
                    PlayAnimation(strafeAnimation);
                    break;
                }
                case EnemyState.Seek:
                {
                    this.PlayAnimation(this.walkAnimation);
                    this.AlertTime = 5f;
                    break;
                }
                case EnemyState.Attack:
                {
                    FacePlayer();
                    this.AlertTime = 5f;
                    this.PlayAnimation(attackTellAnimation);
                    // Resetting the slide position makes the first dash update spawn a dust
                    // effect, unless the kobold stands within 4 units of X 0.
                    lastSlideFXpos = 0;
                    SoundHelper.PlayPositional(SoundNames.SWORD_TELL, this.Position, 0.25f, 0.2f, 400f);
                    break;
                }
            }
        }
    }
}
