/*
 * Runs an armored knight as a state machine that works from its horizontal distance to the player.
 * Idle uses that distance and a movement cooldown to choose between stepping forward (Seek),
 * stepping back (Flee) or starting one of two ax attacks. Each of those states plays out its
 * animation sequence in UpdateState and then returns to Idle. EnterState starts each state's first
 * clip, its sound and its slide force, and ExitState sets the cooldown that stops steps from
 * chaining. A projectile that hits the knight while it is idle or stepping is often turned into a
 * Block instead of damage. On death the knight delays its removal while a separate ax animation
 * plays, and after two half-second phases it bursts into armor-part particles.
 */
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using welsalor.common;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Debug;
using System;

namespace Chasm.Gameplay
{
    [Category("Keep")]
    public class KnightArmor : Enemy
    {
        /// <summary>
        /// This is the base cooldown, in seconds, after a step. ExitState applies it in full or at
        /// 80%.
        /// </summary>
        private const float MovementDelay = 0.5f;

        public KnightArmor()
        {
            InitializeBody(32, 48);

            DefaultState = EnemyState.Idle;
            BloodType = BloodType.None;

            // The 150 width of the sight box matches the horizontal cutoff that Idle uses.
            SightRange = new Vector2(150f, 64f);
        }

        Animation2D idleAnimation;
        Animation2D blockAnimation;
        Animation2D dieLoop1Animation;
        Animation2D dieLoop2Animation;
        Animation2D dieAxAnimation;

        Animation2D jabAnimation;
        Animation2D jabTellAnimation;
        Animation2D jabRecoverAnimation;

        Animation2D swingAnimation;
        Animation2D swingTellAnimation;
        Animation2D swingRecoverAnimation;

        Animation2D stepback1Animation;
        Animation2D stepback2Animation;
        Animation2D stepforward1Animation;
        Animation2D stepforward2Animation;

        /// <summary>
        /// Seconds left before another step is allowed. It is decremented in UpdateState and read
        /// through CanMove.
        /// </summary>
        float moveDelay = 0;

        /// <summary>
        /// Step speed for Seek and Flee. It is set to 1.5 on entry and drops by 0.05 per update
        /// until it reaches zero.
        /// </summary>
        float slideForce;
        /// <summary>
        /// Lunge strength added to X velocity on each update of a swing or jab. It starts at 11 or
        /// 8, drops 0.95 per update and never goes below zero.
        /// </summary>
        float dashForce;

        /// <summary>
        /// X position of the last slide dust spawned. New dust needs more than 4 units of travel
        /// from here.
        /// </summary>
        int lastSlideFXpos;

        /// <summary>
        /// Accumulates time while dead so the DIE sound repeats every HitTimeMax.
        /// </summary>
        float deathSoundElapsed;

        /// <summary>
        /// Particle spawn points measured from GroundPosition for a knight facing left. Index i
        /// selects the particle named "knightarmor_parts" plus i, so the order here must match
        /// those names.
        /// </summary>
        private static Vector2[] offsets = new []
        {
            new Vector2(-2, -25), //Left Bracer
            new Vector2(-2, -38), //Headpeice
            new Vector2(-2, -17), //Abs
            new Vector2(+8, -34), //Right Shoulder Shard
            new Vector2(+9, -24), //Right Upper Arm
            new Vector2(-8, -34), //Left Shoulder Shard
            new Vector2(-15, -25), //Left Upper arm
            new Vector2(+6, -10), //Right lower arm
            new Vector2(+9, +0), //right lower arm 2
            new Vector2(-9, -9), //left lower arm
            new Vector2(-8, +0), //left lower arm 2
        };

        protected override void LoadAnimations()
        {
            base.LoadAnimations();

            idleAnimation = Database.GetAnimationPooled("knightarmor_idle", false);
            blockAnimation = Database.GetAnimationPooled("knightarmor_block", false);
            dieLoop1Animation = Database.GetAnimationPooled("knightarmor_die", false);
            dieLoop2Animation = Database.GetAnimationPooled("knightarmor_die2", false);

            // The ax has its own clip. During death it plays alongside the body instead of going
            // through PlayAnimation.
            dieAxAnimation = Database.GetAnimationPooled("knightarmor_die_ax", false);

            jabAnimation = Database.GetAnimationPooled("knightarmor_axjab", false);
            jabTellAnimation = Database.GetAnimationPooled("knightarmor_axjab_tell", false);
            jabRecoverAnimation = Database.GetAnimationPooled("knightarmor_axjab_recover", false);

            swingAnimation = Database.GetAnimationPooled("knightarmor_axswing", false);
            swingTellAnimation = Database.GetAnimationPooled("knightarmor_axswing_tell", false);
            swingRecoverAnimation = Database.GetAnimationPooled("knightarmor_axswing_recover", false);

            stepback1Animation = Database.GetAnimationPooled("knightarmor_stepback1", false);
            stepback2Animation = Database.GetAnimationPooled("knightarmor_stepback2", false);
            stepforward1Animation = Database.GetAnimationPooled("knightarmor_stepforward1", false);
            stepforward2Animation = Database.GetAnimationPooled("knightarmor_stepforward2", false);

        }

        bool CanMove
        {
            get { return moveDelay <= 0; }
        }

        public override bool Hit(DamageInfo info)
        {
            // Only projectile hits on a living knight can be blocked. Any other sender goes
            // straight to base.Hit.
            if (IsAlive && info.Sender is Projectile)
            {
                // This is set even when the hit ends up blocked, so afterwards Idle engages the
                // player even when the player is outside IsPlayerInRangeNew.
                HasPlayerDamaged = true;

                // A knight that is already blocking absorbs every projectile. Returning false
                // without calling base.Hit means no damage is taken.
                if (State == EnemyState.Block) return false;
                if (State == EnemyState.Idle || State == EnemyState.Seek || State == EnemyState.Flee)
                {
                    // Any nonzero result from RandomBetween(0, 3) starts a block. Otherwise the
                    // hit falls through to base.Hit. The attack states never block.
                    if (Utility.RandomBetween(0, 3) > 0)
                    {
                        this.ChangeState(EnemyState.Block);
                        return false;
                    }
                }
            }
            return base.Hit(info);
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            // The cooldown only counts down here. It may end slightly below zero, which CanMove
            // still treats as ready.
            if (moveDelay > 0)
            {
                moveDelay -= elapsed;
            }

            switch (State)
            {
                case EnemyState.Idle:
                    if (IsPlayerInRangeNew || HasPlayerDamaged)
                    {
                        // Example decisions by horizontal distance X. At 200, Seek if CanMove. At
                        // 100, Seek if CanMove, otherwise an attack. At 50, only an attack. At 20,
                        // Flee if CanMove, otherwise an attack. Attacks also need CanAttackNew;
                        // without it the knight stays in Idle.
                        if (DistanceToPlayerXY.X < 150)
                        {
                            if (DistanceToPlayerXY.X >= 80 && CanMove)
                            {
                                return EnemyState.Seek;
                            }
                            else if (DistanceToPlayerXY.X < 32 && CanMove)
                            {
                                return EnemyState.Flee;
                            }

                            if (CanAttackNew)
                            {
                                // A coin flip chooses between the overhead swing (Attack) and the
                                // jab (Attack2).
                                if (Utility.RandomBetween(0, 2) == 0)
                                {
                                    return EnemyState.Attack;
                                }
                                else
                                {
                                    return EnemyState.Attack2;
                                }
                            }
                        }
                        else if(CanMove)
                        {
                            return EnemyState.Seek;
                        }
                    }
                    break;
                case EnemyState.Flee:
                    // A step has two parts: the first clip plays once, then the second clip covers
                    // the rest of the slide.
                    if (CurrentAnimation == stepback1Animation && CurrentAnimation.IsFinished)
                    {
                        PlayAnimation(stepback2Animation);
                    }

                    // Starting from 1.5 and dropping 0.05 per update, the slide lasts about 30
                    // updates. The velocity sign is the opposite of the facing, so this step moves
                    // backward.
                    slideForce -= 0.05f;
                    Velocity.X = Facing == Direction.Left ? slideForce : -slideForce;
                    if (slideForce <= 0)
                    {
                        return EnemyState.Idle;
                    }
                    break;
                case EnemyState.Seek:
                    if (CurrentAnimation == stepforward1Animation && CurrentAnimation.IsFinished)
                    {
                        PlayAnimation(stepforward2Animation);
                    }

                    slideForce -= 0.05f;
                    // The force decays the same way as in Flee, but here the velocity follows the
                    // facing, so the knight steps forward.
                    Velocity.X = Facing == Direction.Left ? -slideForce : slideForce;
                    if (slideForce <= 0)
                    {
                        return EnemyState.Idle;
                    }
                    break;
                case EnemyState.Attack:
                    // Each phase is picked by the current clip and by ElapsedStateTime since
                    // entering Attack. The tell runs until 0.85 s, the swing until 1.2 s, and the
                    // recover clip until it finishes.
                    if (CurrentAnimation == swingTellAnimation)
                    {
                        // The tell sound plays once, on the update where frame 4 first appears.
                        if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 4)
                        {
                            SoundHelper.PlayPositional(SoundNames.SWORD_TELL, Position, 0.35f, -0.3f, 400f);
                        }

                        // This branch fires only once: on the next update the current clip is the
                        // swing, so control moves to the next branch.
                        if (ElapsedStateTime > 0.85f)
                        {
                            PlayAnimation(swingAnimation);
                            dashForce = 11f;
                            SoundHelper.PlayPositional(SoundNames.KNIGHT_ARMOR_OVERHEAD_ATTACK, Position, 0.8f, 0.0f, 400f);
                        }
                    }
                    else if (CurrentAnimation == swingAnimation)
                    {
                        // From 11, the pushes are 10.05, 9.1, 8.15 and so on down to 0.55, which
                        // is 11 updates of lunge before the clamp holds the force at zero.
                        dashForce -= 0.95f;
                        if (dashForce < 0)
                            dashForce = 0;

                        // While IsNextBlockFalloff is set, the push is skipped but the force keeps
                        // decaying.
                        if (!IsNextBlockFalloff)
                        {
                            Velocity.X += dashForce * (Facing == Direction.Right ? 1 : -1);
                        }

                        // Dust spawns 3 units ahead in the facing direction, at foot level
                        // (Position.Y + HalfHeight) plus 0 to 2, only while the lunge force is
                        // positive and the knight is on the ground.
                        if (dashForce > 0 && Math.Abs(Position.X - lastSlideFXpos) > 4 && IsOnGround)
                        {
                            lastSlideFXpos = (int)Position.X;
                            int fxPosX = (int)Position.X + (Facing == Direction.Left ? -3 : +3);
                            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(fxPosX, Position.Y + HalfHeight + Utility.RandomBetween(0, 2)));
                        }

                        // At frame 2, ground dust is placed at the clip's "AxGroundPos" reference
                        // point, mirrored when facing right.
                        if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 2)
                        {
                            GlobalShare.World.ParticleManager.AddAnimatedDustEffect(CurrentAnimation.GetReference(GroundPosition, "AxGroundPos", Facing == Direction.Right));
                        }

                        if (ElapsedStateTime > 1.2f)
                        {
                            PlayAnimation(swingRecoverAnimation);
                        }
                    }
                    else if (CurrentAnimation == swingRecoverAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            return EnemyState.Idle;
                        }
                    }
                    break;
                case EnemyState.Attack2:
                    // The jab follows the same structure as the swing. Its tell ends at 0.6 s
                    // instead of 0.85 s, so the lunge phase lasts 0.6 s against the swing's 0.35
                    // s.
                    if (CurrentAnimation == jabTellAnimation)
                    {
                        if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 2)
                        {
                            SoundHelper.PlayPositional(SoundNames.SWORD_TELL, Position, 0.35f, -0.4f, 400f);
                        }

                        if (ElapsedStateTime > 0.6f)
                        {
                            PlayAnimation(jabAnimation);
                            dashForce = 8;
                            SoundHelper.PlayPositional(SoundNames.KNIGHT_ARMOR_JAB_ATTACK, Position, 0.8f, 0.0f, 400f);
                        }
                    }
                    else if (CurrentAnimation == jabAnimation)
                    {
                        // From 8, the pushes are 7.05 down to 0.4, which is 8 updates of lunge.
                        dashForce -= 0.95f;
                        if (dashForce < 0)
                            dashForce = 0;

                        if (!IsNextBlockFalloff)
                        {
                            Velocity.X += dashForce * (Facing == Direction.Right ? 1 : -1);
                        }

                        if (dashForce > 0 && Math.Abs(Position.X - lastSlideFXpos) > 4 && IsOnGround)
                        {
                            lastSlideFXpos = (int)Position.X;
                            int fxPosX = (int)Position.X + (Facing == Direction.Left ? -3 : +3);
                            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(fxPosX, Position.Y + HalfHeight + Utility.RandomBetween(0, 2)));
                        }

                        if (ElapsedStateTime > 1.2f)
                        {
                            PlayAnimation(jabRecoverAnimation);
                        }
                    }
                    else if (CurrentAnimation == jabRecoverAnimation)
                    {
                        if (CurrentAnimation.IsFinished)
                        {
                            return EnemyState.Idle;
                        }
                    }
                    break;
                case EnemyState.Block:
                    // A block lasts exactly as long as its clip.
                    if (CurrentAnimation == blockAnimation && CurrentAnimation.IsFinished)
                    {
                        return EnemyState.Idle;
                    }
                    break;
                case EnemyState.Dead:
                    // The ax is never CurrentAnimation, so it is advanced by hand here, and it
                    // plays its own sound at frame 3.
                    if (dieAxAnimation.IsPlaying)
                    {
                        if (dieAxAnimation.CurrentFrame == 3 && dieAxAnimation.IsNewFrame)
                        {
                            SoundHelper.PlayPositional(SoundNames.KNIGHT_ARMOR_DIE_1, Position, 0.8f, 0.0f, 400f);
                        }
                        dieAxAnimation.Update(elapsed);
                    }

                    deathSoundElapsed += elapsed;
                    // The DIE sound repeats every HitTimeMax seconds for as long as the knight is
                    // in Dead.
                    if (deathSoundElapsed > HitTimeMax)
                    {
                        deathSoundElapsed = 0;
                        SoundHelper.PlayPositional(SoundNames.DIE, Position, 0.4f, 0.0f, 400f);
                    }

                    // Phase one is 0.5 s of dieLoop1, followed by dieLoop2 and flames.
                    // ElapsedStateTime is reset so the next 0.5 s counts from that point. The
                    // break stops phase two from running in the same update.
                    if (CurrentAnimation == dieLoop1Animation)
                    {
                        if (ElapsedStateTime > 0.5f)
                        {
                            PlayAnimation(dieLoop2Animation);
                            PlayDeathFlames();
                            ElapsedStateTime = 0;
                        }
                        break;
                    }

                    // Phase two, another 0.5 s later, plays a sound and spawns one particle per
                    // offset. Each offset's X is negated when facing right. Each particle gets a
                    // random velocity of −1.5 to 1.5 in X and −2 to −1 in Y.
                    if (ElapsedStateTime > 0.5f)
                    {
                        SoundHelper.PlayPositional(SoundNames.KNIGHT_ARMOR_DIE_2, Position, 0.7f, 0.0f, 400f);
                        for (int i = 0; i < offsets.Length; i++)
                        {
                            var particle = GlobalShare.World.ParticleManager.AddAnimatedParticle("knightarmor_parts" + i,
                                    GroundPosition.Add(new Vector2(Facing == Direction.Left ? offsets[i].X : -offsets[i].X, offsets[i].Y)),
                                    new Vector2(Utility.RandomBetween(-1.5f, 1.5f), Utility.RandomBetween(-2f, -1f)));

                            // Each part sprite is flipped to match the knight's facing.
                            particle.Flip = Facing == Direction.Right;
                        }

                        // Releases the removal hold that was set on entering Dead.
                        OverrideRemoval = false;
                    }

                    break;
            }

            // UpdateState returns the current State unless a branch above returned a transition.
            // base.UpdateState is never called.
            return State;
        }

        protected override void EnterState()
        {
            switch (State)
            {
                case EnemyState.Idle:
                    // Idle turns the knight toward the player on every entry. Seek and Flee never
                    // turn, so the next step moves relative to this facing.
                    FacePlayer();
                    PlayAnimation(idleAnimation);
                    break;
                case EnemyState.Block:
                    SoundHelper.PlayPositional(SoundNames.BLOCK_METAL, Position, 0.4f, 0.0f, 400f);
                    SoundHelper.PlayPositional(SoundNames.BLOCK_DULL, Position, 0.5f, 0.1f, 400f);
                    PlayAnimation(blockAnimation);
                    break;
                case EnemyState.Flee:
                    SoundHelper.PlayPositional(SoundNames.KNIGHT_ARMOR_STRAFE_B, Position, 0.4f, Utility.RandomBetween(0f, 0.2f), 400f);
                    PlayAnimation(stepback1Animation);
                    slideForce = 1.5f;
                    break;
                case EnemyState.Seek:
                    SoundHelper.PlayPositional(SoundNames.KNIGHT_ARMOR_STRAFE_A, Position, 0.4f, Utility.RandomBetween(0f, 0.2f), 400f);
                    PlayAnimation(stepforward1Animation);
                    slideForce = 1.5f;
                    break;
                case EnemyState.Attack:
                    FacePlayer();
                    PlayAnimation(swingTellAnimation);
                    break;
                case EnemyState.Attack2:
                    FacePlayer();
                    PlayAnimation(jabTellAnimation);
                    break;
                case EnemyState.Dead:
                    // Holds off removal so the body stays in place until the parts burst.
                    OverrideRemoval = true;
                    dieAxAnimation.Play();
                    // Restarts the repeating death-sound timer.
                    deathSoundElapsed = 0;
                    PlayAnimation(dieLoop1Animation);
                    break;
            }
        }

        protected override void ExitState()
        {
            switch (State)
            {
                case EnemyState.Seek:
                    // After a Seek step, the cooldown is 0.4 s if the player is beyond 150,
                    // otherwise 0.5 s. Flee always uses 0.5 s, and the attacks set no cooldown.
                    if (DistanceToPlayerXY.X > 150)
                    {
                        moveDelay = MovementDelay * 0.8f;
                    }
                    else
                    {
                        moveDelay = MovementDelay;
                    }
                    break;
                case EnemyState.Attack:
                case EnemyState.Attack2:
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

            if (State == EnemyState.Dead)
            {
                // The ax is drawn in dark gray on top of the base body draw, flipped when facing
                // right.
                dieAxAnimation.Draw(spriteBatch, GroundPosition, Facing == Direction.Right, 0f, Microsoft.Xna.Framework.Color.DarkGray);
            }
        }

    }
}
