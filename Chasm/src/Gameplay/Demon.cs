/*
 * Defines a ground enemy driven by a per-frame state machine. UpdateState reads the current
 * EnemyState, moves the body and returns the next state. EnterState picks the animation for a
 * newly entered state, and ExitState arms a jump cooldown after a fall. On the ground the demon
 * patrols around its spawn point, seeks the player, leaps at them and backs off; it can also jump
 * to the ceiling, crawl along it upside down and drop when close to the player. The isOnCeiling
 * flag links all of these with Draw, and within Jump and Attack the playing animation marks the
 * current sub-step.
 */
namespace Chasm.Gameplay
{
    using Chasm.Graphics;
    using welsalor.common.Debug;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using Utility = welsalor.common.Utility;

    [Category("Magma")]
    public class Demon : Enemy
    {
        // Animations
        protected Animation2D idleAnimation;
        protected Animation2D walkAnimation;
        protected Animation2D strafeAnimation;
        protected Animation2D crawlAnimation;
        protected Animation2D crawlIdleAnimation;
        protected Animation2D jumpTellAnimation;
        protected Animation2D jumpAnimation;
        protected Animation2D fallAnimation;
        protected Animation2D attackTellAnimation;
        protected Animation2D attackTellLoopAnimation;
        protected Animation2D attackAnimation;
        protected Animation2D attackRecoverAnimation;

        /// <summary>
        /// Downward term added to the vertical speed during the attack leap; zeroed at launch and
        /// updated each frame while IgnoreGravity is set.
        /// </summary>
        private float gravity;
        /// <summary>
        /// True from the moment a jump reaches the ceiling until the Fall state is entered; it
        /// switches Idle, Seek, EnterState and Draw to their ceiling variants.
        /// </summary>
        private bool isOnCeiling;
        /// <summary>
        /// Seconds left before another jump is allowed; set to 3 when leaving Fall and counted down
        /// at the top of UpdateState, so a demon that drops from the ceiling stays grounded for at
        /// least that long.
        /// </summary>
        private float jumpCooldown;

        protected override SoundDescription DeathSound
        {
            get
            {
                return new SoundDescription(SoundNames.DEMON_GURGLE, 0.6f, 0.1f);
            }
        }
        
        /// <summary>
        /// Starts in Patrol, walking up to 32 units either side of its spawn, with a sight range of
        /// 150 by 60.
        /// </summary>
        public Demon()
        {
            this.InitializeBody(20, 40);
            this.DefaultState = EnemyState.Patrol;
            this.IdleTimeMin = 1.0f;
            this.IdleTimeMax = 2.0f;
            this.PatrolDistance = 32;
            this.SightRange = new Vector2(150, 60);
        }

        public bool IsHeadTouching()
        {
            // Probes a horizontal segment one unit above the top edge of the body, spanning its
            // full width; with half extents of 10 and 20 and Position (100, 200) it runs from (90,
            // 179) to (110, 179).
            Point top_start = new Point((int) Position.X - HalfWidth, (int) Position.Y - HalfHeight - 1);
            Point top_end = new Point((int) Position.X + HalfWidth, top_start.Y);
            Point tile = new Point(); 
            // The hit tile written into tile is not used; only whether the ray hit a Normal tile
            // matters.
            return GlobalShare.World.Raycast(top_start, top_end, ref tile, (int) Position.X, false, true, true, false, TileType.Normal);
        }

        protected override void LoadAnimations()
        {
            // Each animation is fetched by name from the pooled database; the death animation goes
            // into the inherited DeathAnimation.
            this.idleAnimation = Database.GetAnimationPooled("demon_idle");
            this.walkAnimation = Database.GetAnimationPooled("demon_walk");
            this.strafeAnimation = Database.GetAnimationPooled("demon_strafe");
            this.crawlAnimation = Database.GetAnimationPooled("demon_crawl");
            this.crawlIdleAnimation = Database.GetAnimationPooled("demon_crawl_idle");
            this.jumpAnimation = Database.GetAnimationPooled("demon_jump");
            this.jumpTellAnimation = Database.GetAnimationPooled("demon_jump_tell");
            this.fallAnimation = Database.GetAnimationPooled("demon_fall");
            this.attackTellAnimation = Database.GetAnimationPooled("demon_attack_tell");
            this.attackTellLoopAnimation = Database.GetAnimationPooled("demon_attack_tell_loop");
            this.attackAnimation = Database.GetAnimationPooled("demon_attack");
            this.attackRecoverAnimation = Database.GetAnimationPooled("demon_attack_recover");
            this.DeathAnimation = Database.GetAnimationPooled("demon_die");
        }

        public override void Initialize(EnemyInfo info)
        {           
            // Cleared before base.Initialize so whatever the base does during set-up already sees
            // a grounded demon, and a re-initialised one never starts upside down.
            this.isOnCeiling = false;
            base.Initialize(info);
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            // The jump cooldown ticks here every frame whatever the state, so it runs out even
            // while patrolling or attacking.
            if(this.jumpCooldown > 0.0f)
            {
                this.jumpCooldown -= elapsed;
            }

            switch(this.State)
            {
                case EnemyState.Idle:
                        if (!this.isOnCeiling)
                        {
                            // After a patrol leg, idling is a pause before turning around, unless
                            // the player is spotted or has hurt the demon.
                            if(this.LastState == EnemyState.Patrol)
                            {
                                if (this.IsPlayerInRangeNew || this.HasPlayerDamaged)
                                {
                                    if (this.CanAttack)
                                    {
                                        return EnemyState.Attack;
                                    }

                                    return EnemyState.Seek;
                                }

                                if (this.ElapsedStateTime >= this.IdleTimeNext)
                                {
                                    // Reverses facing so the next Patrol leg heads to the other
                                    // end; with PatrolDistance 32 and spawn X 100 the legs
                                    // alternate between X 132 and X 68.
                                    this.Facing = this.Facing == Direction.Left ? Direction.Right : Direction.Left;
                                    return EnemyState.Patrol;
                                }
                            }
                            else
                            {
                                // Reached from any other state, Idle is a decision point with this
                                // priority: lose the player and patrol, jump when the cooldown
                                // allows, attack, back off, then seek.
                                if (!this.IsPlayerInRangeNew)
                                {
                                    return EnemyState.Patrol;
                                }

                                if (this.IsPlayerInRangeNew && this.jumpCooldown <= 0.0f)
                                {
                                    return EnemyState.Jump;
                                }

                                if (this.CanAttack)
                                {
                                    return EnemyState.Attack;
                                }

                                // Backs off only if the player is within 40 horizontally and the
                                // side away from the player has neither a wall nor a drop.
                                if(this.DistanceToPlayerXY.X < 40.0f)
                                {
                                    if(!this.CheckForWallInPath(this.PlayerSide == Side.Left ? Direction.Right : Direction.Left))
                                    {
                                        if(!this.IsBlockFalloff(this.PlayerSide == Side.Left ? Direction.Right : Direction.Left))
                                        {
                                            return EnemyState.Flee;
                                        }
                                    }
                                   
                                }

                                // When no branch applies, for example a player 50 away with
                                // CanAttackNew false, the demon holds in Idle.
                                if(this.CanAttackNew || this.DistanceToPlayerXY.X > 64.0f)
                                {
                                    return EnemyState.Seek;
                                }
                            }
                        }
                        else
                        {
                            // On the ceiling it only pauses half a second before crawling again.
                            if (this.ElapsedStateTime > 0.5f)
                            {
                                return EnemyState.Seek;
                            }
                        }

                        break;

                case EnemyState.Patrol:
                        if (this.IsPlayerInRangeNew || this.HasPlayerDamaged)
                        {
                            return EnemyState.Seek;
                        }

                        Vector2 patrol_dir = new Vector2();
                        // Patrol target is SpawnPosition.X plus or minus PatrolDistance on the
                        // facing side, at the current height.
                        var patrol_destination = new Vector2(this.Facing == Direction.Right ? this.SpawnPosition.X + this.PatrolDistance : this.SpawnPosition.X - this.PatrolDistance, this.Position.Y);
                        if (this.Facing == Direction.Right)
                        { 
                            // A non-positive PatrolDistance turns off the distance limit, leaving
                            // walls, map edges and drops as the only things that end a leg.
                            if ((this.PatrolDistance > 0 && this.Position.X >= patrol_destination.X) || this.IsWallInPath || this.IsOnEdgeOfMap || this.IsNextBlockFalloff)
                            {
                                return EnemyState.Idle;
                            }
                            
                            patrol_dir.X = 1;  
                        }
                        else
                        {
                            if ((this.PatrolDistance > 0 && this.Position.X <= patrol_destination.X) || this.IsWallInPath || this.IsOnEdgeOfMap || this.IsNextBlockFalloff)
                            {
                                return EnemyState.Idle;
                            }
                          
                            patrol_dir.X = -1;
                        }

                        // Patrol walks at 90% of Speed; chasing in Seek uses 120%.
                        this.Velocity.X = patrol_dir.X * (this.Speed * 0.9f);

                    break;

                case EnemyState.Jump:

                        // Jump has two steps keyed on the animation: the tell plays with the demon
                        // in place, then its end starts the rise.
                        if (this.CurrentAnimation == this.jumpTellAnimation)
                        {
                            if (this.CurrentAnimation.IsFinished)
                            {
                                SoundHelper.PlayPositional(SoundNames.DEMON_JUMP, this.Position, 0.6f, 0, 400);
                                // Gravity is switched off for the rise and nothing in this class
                                // turns it back on until EnterState for Fall, which is what holds
                                // the demon on the ceiling meanwhile.
                                this.IgnoreGravity = true;
                                this.PlayAnimation(this.jumpAnimation);
                            }
                        }
                        else
                        {
                            // The upward speed is scaled by the frame time, e.g. -400 * 1/60 is
                            // about -6.7 per frame.
                            this.Velocity.Y = -400 * elapsed;
                            if (this.IsHeadTouching())
                            {
                                SoundHelper.PlayPositional(SoundNames.DEMON_LAND, this.Position, 0.7f, 0, 400);
                                // Reaching the ceiling flips the demon into its crawling mode;
                                // Idle on the ceiling then hands over to Seek after 0.5 s.
                                this.isOnCeiling = true;
                                return EnemyState.Idle;
                            }
                        }

                    break;

                case EnemyState.Fall:

                    // Fall ends on landing; ExitState then starts the 3-second jump cooldown.
                    if (this.IsOnGround == true)
                    {
                        return EnemyState.Idle; 
                    }
                 
                    break;

                case EnemyState.Flee:
                    // Flee keeps facing the player while the strafe animation moves it away, so it
                    // backs off rather than turning round.
                    this.FacePlayer();

                    if (this.CanAttack)
                    {
                        return EnemyState.Attack;
                    }
                    
                    // The drop check uses the direction opposite Facing, which after FacePlayer is
                    // the side away from the player, matching the wall check.
                    if (this.IsBlockFalloff(this.Facing == Direction.Left ? Direction.Right : Direction.Left) 
                        || this.CheckForWallInPath(this.PlayerSide == Side.Left ? Direction.Right : Direction.Left))
                    {
                        return EnemyState.Idle;
                    }

                    // The retreat lasts at most 0.5 s at full Speed, moving right when the player
                    // is on the left and left otherwise.
                    if(this.ElapsedStateTime < 0.5f)
                    {
                        this.Velocity.X = this.PlayerSide == Side.Left ? this.Speed : -this.Speed;
                    }
                    else
                    {
                        return EnemyState.Idle;
                    }

                    break;

                case EnemyState.Seek:
                    // On the ceiling, Seek crawls toward the player and drops when the ceiling
                    // ends, a wall blocks the way, or the player is within 20 horizontally, so the
                    // drop lands near them.
                    if (this.isOnCeiling)
                    {
                        this.FacePlayer();

                        if (!this.IsHeadTouching())
                        {
                            return EnemyState.Fall;
                        }

                        // Crawl sounds are tied to frames 0 and 4, and IsNewFrame makes each play
                        // once per frame change rather than on every update.
                        if (this.CurrentAnimation.IsNewFrame && this.CurrentAnimation.CurrentFrame == 0)
                        {
                            SoundHelper.PlayPositional(SoundNames.DEMON_CEILING_CRAWL_1, this.Position, Utility.RandomBetween(0.15f, 0.25f), Utility.RandomBetween(-0.1f, 0.1f), 400);
                        }
                        else if (this.CurrentAnimation.IsNewFrame && this.CurrentAnimation.CurrentFrame == 4)
                        {
                            SoundHelper.PlayPositional(SoundNames.DEMON_CEILING_CRAWL_2, this.Position, Utility.RandomBetween(0.15f, 0.25f), Utility.RandomBetween(-0.1f, 0.1f), 400);
                        }

                        if (this.DistanceToPlayerXY.X > 20)
                        {
                            if (this.IsWallInPath)
                            {
                                return EnemyState.Fall; 
                            }

                            this.Velocity.X = GlobalShare.LocalPlayer.Position.X < this.Position.X ? -this.Speed * 1.2f : this.Speed * 1.2f;
                        }
                        else
                        {
                            return EnemyState.Fall;  
                        }
                    }
                    else
                    {
                        // On the ground the demon gives up and patrols only when it neither sees
                        // the player nor has been hurt.
                        if (!this.IsPlayerInRangeNew && !this.HasPlayerDamaged)
                        {
                            return EnemyState.Patrol;
                        }

                        this.FacePlayer();

                        // It closes in until within 60, or attacks early if a wall or drop would
                        // stop the approach.
                        if (this.DistanceToPlayerXY.X > 60)
                        {
                            if (this.IsWallInPath || this.IsNextBlockFalloff)
                            {
                                return EnemyState.Attack;
                            }

                            this.Velocity.X = GlobalShare.LocalPlayer.Position.X < this.Position.X ? -this.Speed * 1.2f : this.Speed * 1.2f;
                        }
                        else
                        {
                            return EnemyState.Attack; 
                        }
                    }
                    break;

                case EnemyState.Attack:
                        // Attack runs as four animation steps: tell, looping tell, leap and
                        // recover.
                        if (this.CurrentAnimation == this.attackTellAnimation)
                        {
                            if (this.CurrentAnimation.IsFinished)
                            {
                                this.PlayAnimation(this.attackTellLoopAnimation);
                            }
                        }
                        else if (this.CurrentAnimation == this.attackTellLoopAnimation)
                        {
                            this.FacePlayer();
                            // ElapsedStateTime counts from entering Attack, so the 0.5 s includes
                            // the tell animation; if the tell already took longer, the leap starts
                            // on the first loop frame.
                            if (this.ElapsedStateTime >= 0.5f)
                            {
                                this.IgnoreGravity = true;
                                // Zeroing gravity makes the leap start with no downward pull; the
                                // attack step then adds this term to Y each frame.
                                this.gravity = 0;
                                SoundHelper.PlayPositional(SoundNames.DEMON_SWIPE, this.Position, 0.9f, 0, 400);
                                SoundHelper.PlayPositional(SoundNames.SWING, this.Position, 0.7f, -0.2f, 400);
                                SoundHelper.PlayPositional(SoundNames.SLIDE_02, this.Position, 0.2f, 0.2f, 400);
                                GlobalShare.World.ParticleManager.AddAnimatedDustEffect(this.GroundPosition);
                                var angle = MathHelper.ToRadians(13);
                                // LastVelocity keeps the launch vector so the attack step can
                                // restore it every frame; both copies are mirrored on X when the
                                // player is to the right, so the launch mirrors to the player's
                                // side.
                                this.LastVelocity = -Utility.RadiansToVector2(angle) * 5.2f;
                                this.Velocity = -Utility.RadiansToVector2(angle) * 5.2f;
                                if (this.PlayerDirection == Direction.Right)
                                {
                                    this.LastVelocity.X = -this.LastVelocity.X;
                                    this.Velocity.X = -this.Velocity.X; 
                                }
                                this.PlayAnimation(this.attackAnimation);
                            }
                        }
                        else if (this.CurrentAnimation == this.attackAnimation)
                        {
                            // Each frame restarts from the stored launch velocity and adds the
                            // current gravity term, so the arc comes from that term alone rather
                            // than accumulating in Velocity.
                            this.Velocity = this.LastVelocity;
                           
                            if (this.IgnoreGravity)
                            {
                                this.Velocity.Y += this.gravity;
                                this.gravity = Utility.HeadToFloat(this.gravity, 15, 0.02f);
                            }

                            // Horizontal motion stops at a ledge so the leap does not carry the
                            // demon off a drop.
                            if (this.IsNextBlockFalloff)
                            {
                                this.Velocity.X = 0.0f;
                            }

                            // Once the vertical speed turns downward, the custom arc ends and
                            // IgnoreGravity is cleared.
                            if (this.Velocity.Y > 0)
                            {
                                this.IgnoreGravity = false;
                                this.Velocity.Y = 0;
                            }

                            // The recover step waits for both landing and the end of the leap
                            // animation.
                            if (this.IsOnGround && this.CurrentAnimation.IsFinished)
                            {
                                GlobalShare.World.ParticleManager.AddAnimatedDustEffect(this.GroundPosition);
                                this.PlayAnimation(this.attackRecoverAnimation);
                            }
                        }
                        else if (this.CurrentAnimation == this.attackRecoverAnimation)
                        {
                            if (this.CurrentAnimation.IsFinished)
                            {
                                // After every attack the demon retreats first.
                                return EnemyState.Flee; 
                            }
                        }

                    break;

                case EnemyState.Dead:
                        // Collapse sound is timed to frame 10 of the death animation.
                        if (this.CurrentAnimation.IsNewFrame && this.CurrentAnimation.CurrentFrame == 10)
                        {
                            SoundHelper.PlayPositional(SoundNames.DEMON_COLLAPSE, this.Position, 0.5f, 0.1f, 400);
                        }
                    break;
            }

            // Any state that did not return early is passed to base.UpdateState, which decides the
            // result.
            return base.UpdateState(elapsed);
        }
        
        protected override void EnterState()
        {
            base.EnterState();

            switch (this.State)
            {
                case EnemyState.Idle:
                        if (this.isOnCeiling)
                        {
                            this.PlayAnimation(this.crawlIdleAnimation);
                        }
                        else
                        {
                            this.PlayAnimation(this.idleAnimation);
                        }
                        
                        // The pause before a patrol turn-around is taken from AttackCooldownMax.
                        this.IdleTimeNext = this.AttackCooldownMax;
                        
                        break;

                case EnemyState.Patrol:
                        this.PlayAnimation(this.walkAnimation);
                        break;

                case EnemyState.Flee:
                        this.PlayAnimation(this.strafeAnimation);
                    break;

                case EnemyState.Jump:
                        this.PlayAnimation(this.jumpTellAnimation);
                    break;

                case EnemyState.Fall:
                        this.PlayAnimation(this.fallAnimation);
                        // Apart from Initialize, entering Fall is the only place the ceiling mode
                        // ends: gravity comes back on and isOnCeiling is cleared.
                        this.IgnoreGravity = false;
                        this.isOnCeiling = false;
                    break;

                case EnemyState.Seek:
                        if (this.isOnCeiling)
                        {
                            this.PlayAnimation(this.crawlAnimation);
                        }
                        else
                        {
                            this.PlayAnimation(this.walkAnimation);
                        }
                        
                        this.AlertTime = 5.0f;
                        
                        break;

                case EnemyState.Attack:
                        this.AlertTime = 5.0f;
                        this.PlayAnimation(this.attackTellAnimation);
                        SoundHelper.PlayPositional(SoundNames.DEMON_ATTACK, this.Position, Utility.RandomBetween(0.65f, 0.75f), Utility.RandomBetween(0, 0.1f), 400);
                    break;
            }
        }

        protected override void ExitState()
        {
            switch(this.State)
            {
                // Leaving Fall starts the 3 s jump cooldown that UpdateState counts down.
                case EnemyState.Fall: this.jumpCooldown = 3.0f; break;
            }

            base.ExitState();
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // While clinging to the ceiling, the sprite is drawn mirrored vertically and anchored
            // at Position.Y + HalfHeight, instead of going through the base drawing.
            if (this.isOnCeiling)
            {
                this.FlashEffectStart(spriteBatch);
                // Facing Right flips horizontally, and the vertical flip is ORed in on top.
                var fx = this.Facing == Direction.Right ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
                this.CurrentAnimation.Draw(spriteBatch, new Vector2(this.Position.X, this.Position.Y + this.HalfHeight), fx | SpriteEffects.FlipVertically, Vector2.Zero, 0, Color.White, 1.0f);
                this.FlashEffectEnd(spriteBatch);
            }
            else
            {
                base.Draw(spriteBatch);
            }
        }
    }
}
