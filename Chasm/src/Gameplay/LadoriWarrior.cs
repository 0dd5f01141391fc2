/*
 * A temple melee enemy with two attacks: a chain of alternating sword swipes, each with a forward
 * dash, and a diagonal flip leap. It also has a chance to block hits and plays a staged death.
 * UpdateState acts on the current state and returns early on a change; otherwise it falls through
 * to base.UpdateState for the result. EnterState plays each state's opening animation and resets
 * the swipe counters. NextAttack picks one of the two attacks at random. The flip's SoundEmitter
 * belongs to this enemy: it is prepared in LoadAnimations, paused and deactivated with the enemy,
 * updated during the flip, and stopped on landing and on death.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using welsalor.common;
using welsalor.common.Debug;
using Chasm.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Chasm.Gameplay
{
    [Category("Temple")]
    public class LadoriWarrior : Enemy
    {
        protected Animation2D idleAnimation;
        protected Animation2D walkAnimation;
        protected Animation2D strafeAnimation;
        protected Animation2D blockAnimation;
        protected Animation2D swipeLeftTell;
        protected Animation2D swipeLeft;
        protected Animation2D swipeLeftRecover;
        protected Animation2D swipeRightTell;
        protected Animation2D swipeRight;
        protected Animation2D swipeRightRecover;
        protected Animation2D flipTellAnimation;
        protected Animation2D flipAnimation;
        protected Animation2D dieStartAnimation;
        protected Animation2D dieloop1Animation;
        protected Animation2D dieloop2Animation;

        /// <summary>
        /// One emitter is created in the constructor and reused for every flip; Deactivate and
        /// Pause forward to it.
        /// </summary>
        private SoundEmitter flipSound;

        /// <summary>
        /// X position where the last slide-dust effect was spawned; a new one spawns once the enemy
        /// has moved more than 4 units from it. It is reset to 0 when entering Attack.
        /// </summary>
        int lastSlideFXpos;
        /// <summary>
        /// Forward push of a swipe. It starts at 7 and drops by 0.85 per update, so it first goes
        /// negative on the 9th update (7 - 9 × 0.85 = -0.65), which starts the recover.
        /// </summary>
        float dashForce;
        /// <summary>
        /// Extra vertical acceleration during the flip. It starts at 0 on take-off and is moved
        /// toward 15 on each update while IgnoreGravity is set.
        /// </summary>
        float gravity;

        /// <summary>
        /// The amount of swipes the Ladori will execute having recover in between, before running off
        /// </summary>
        int swipeCounter;

        protected override SoundDescription DeathSound
        {
            get { return new SoundDescription(SoundNames.LADORI_WARRIOR_DIE, 0.5f); }
        }


        public LadoriWarrior()
        {
            InitializeBody(10, 20);
            this.DefaultState = EnemyState.Patrol;
            this.IdleTimeMin = 1f;
            this.IdleTimeMax = 2f;
            this.DeathFlamesDisabled = true;
            this.PatrolDistance = 32;
            // Sets how far, horizontally and vertically, the player is noticed.
            this.SightRange = new Vector2(150, 60);
            flipSound = new SoundEmitter(SoundNames.LADORI_WARRIOR_FLIP, 1f, 0, true, true, 400f);
        }

        protected override void LoadAnimations()
        {
            idleAnimation = Database.GetAnimationPooled("ladoriwarrior_idle");
            blockAnimation = Database.GetAnimationPooled("ladoriwarrior_block");
            swipeLeftTell = Database.GetAnimationPooled("ladoriwarrior_swipe_left_tell");
            swipeLeft = Database.GetAnimationPooled("ladoriwarrior_swipe_left");
            swipeLeftRecover = Database.GetAnimationPooled("ladoriwarrior_swipe_left_recover");
            swipeRightTell = Database.GetAnimationPooled("ladoriwarrior_swipe_right_tell");
            swipeRight = Database.GetAnimationPooled("ladoriwarrior_swipe_right");
            swipeRightRecover = Database.GetAnimationPooled("ladoriwarrior_swipe_right_recover");
            flipAnimation = Database.GetAnimationPooled("ladoriwarrior_flip");
            flipTellAnimation = Database.GetAnimationPooled("ladoriwarrior_flip_tell");
            walkAnimation = Database.GetAnimationPooled("ladoriwarrior_walk");
            strafeAnimation = Database.GetAnimationPooled("ladoriwarrior_strafe");
            dieStartAnimation = Database.GetAnimationPooled("ladoriwarrior_die_start");
            dieloop1Animation = Database.GetAnimationPooled("ladoriwarrior_die_loop1");
            dieloop2Animation = Database.GetAnimationPooled("ladoriwarrior_die_loop2");

            // The emitter is told to load at the same time as the animations.
            flipSound.Loaded();
        }

        public override void Deactivate()
        {
            // The flip sound is shut down before the base class deactivates the enemy.
            flipSound.Deactivate();
            base.Deactivate();
        }

        public override void Pause(bool paused)
        {
            // Pausing the game also pauses a flip sound that is already playing.
            flipSound.TogglePause(paused);
            base.Pause(paused);
        }

        protected override bool PreHitCheck
        {
            // Decides whether an incoming hit passes. In Block every hit is refused. In Flee, Seek
            // or Patrol a random roll of 0 plays both block sounds, switches to Block and refuses
            // the hit. In all other cases the hit passes unless IgnoreCollisions is set; Idle and
            // the attacks never block.
            get
            {
                //nope, can't hit enemies on this state
                if (State == EnemyState.Block)
                    return false;

                //change state, do not pass attack
                if (State == EnemyState.Flee || State == EnemyState.Seek || State == EnemyState.Patrol)
                {
                    if (Utility.RandomBetween(0, 3) == 0)
                    {
                        SoundHelper.PlayPositional(SoundNames.LADORI_WARRIOR_BLOCK, this.Position, 0.4f, 0.3f, 400f);
                        SoundHelper.PlayPositional(SoundNames.BLOCK_METAL, this.Position, 0.4f, 0.3f, 400f);
                        ChangeState(EnemyState.Block);
                        return false;
                    }
                }

                return !IgnoreCollisions;
            }
        }

        public EnemyState NextAttack
        {
            get
            {
                // Each read rolls again. A roll of 2 picks the flip (Attack2), and any other roll
                // picks the swipe chain (Attack).
                int atk = Utility.RandomBetween(0, 3);
                if (atk == 2)
                    return EnemyState.Attack2;

                return EnemyState.Attack;
            }
        }

        protected override EnemyState UpdateState(float elapsed)
        {
            switch (State)
            {
                case EnemyState.Idle:
					// Idle behaves differently after a patrol than after combat, where LastState
					// is Flee, Seek, Block or an attack.
					if (LastState == EnemyState.Patrol) {
						if (this.IsPlayerInRangeNew || this.HasPlayerDamaged) {
							if (this.CanAttack)
								return NextAttack;

							return EnemyState.Seek;
						}

						// IdleTimeNext is set to AttackCooldownMax on entering Idle, so a quiet
						// idle lasts that long before it turns around and patrols.
						if (this.ElapsedStateTime >= IdleTimeNext) {
							Facing = Facing == Direction.Left ? Direction.Right : Direction.Left;
							return EnemyState.Patrol;
						}
					}
					else {
						// After combat it returns to patrol if the player is out of range and
						// attacks if it can. It flees if the player is within 40 units and the
						// side away from the player has no wall and no drop, and seeks if it can
						// attack again soon or the player is more than 64 units away. Otherwise it
						// stays idle.
						if (!this.IsPlayerInRangeNew)
							return EnemyState.Patrol;

						else if (this.CanAttack)
							return NextAttack;

						else if (this.DistanceToPlayerXY.X < 40 && !CheckForWallInPath(PlayerSide == Side.Left ? Direction.Right : Direction.Left)
							&& !IsBlockFalloff(PlayerSide == Side.Left ? Direction.Right : Direction.Left)) {
							return EnemyState.Flee;
						}
						else if (CanAttackNew || this.DistanceToPlayerXY.X > 64) {
							return EnemyState.Seek;
						}
					}

					break;
                case EnemyState.Patrol:
                    // Unlike the Cultist, any player in range starts a seek, with no sight or
                    // facing check, and patrol never attacks directly.
                    if (IsPlayerInRangeNew || HasPlayerDamaged)
                        return EnemyState.Seek;

                    Vector2 dir = new Vector2();
                    // Facing Left targets SpawnPosition.X + PatrolDistance and moves in +X. With
                    // spawn X 100 and distance 32 that is 132, or 68 when facing Right.
                    Vector2 destination = new Vector2(this.Facing == Direction.Left ? SpawnPosition.X + PatrolDistance : SpawnPosition.X - PatrolDistance, this.Position.Y);

                    if (Facing == Direction.Left)
                    {
                        if (PatrolDistance > 0 && Position.X >= destination.X)
                            return EnemyState.Idle;

                        if (IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                            return EnemyState.Idle;

                        dir.X = 1f;
                    }
                    else
                    {
                        if (PatrolDistance > 0 && Position.X <= destination.X)
                            return EnemyState.Idle;

                        if (IsWallInPath || IsOnEdgeOfMap || IsNextBlockFalloff)
                            return EnemyState.Idle;

                        dir.X = -1f;
                    }

                    Velocity.X = dir.X * Speed;
                    break;
                case EnemyState.Flee:
                    // It keeps facing the player while backing away, using the strafe animation.
                    FacePlayer();

                    // An attack that becomes available interrupts the retreat.
                    if (CanAttack)
                        return NextAttack;
                    //lets avoid falling in every way!
                    if (IsBlockFalloff(this.Facing == Direction.Left ? Direction.Right : Direction.Left)
                        || CheckForWallInPath(PlayerSide == Side.Left ? Direction.Right : Direction.Left))
                        return EnemyState.Idle;

                    // The retreat lasts at most 1 s at normal speed away from the player: +Speed
                    // when the player is on the left.
                    if (ElapsedStateTime < 1.0f)
                        this.Velocity.X = PlayerSide == Side.Left ? Speed : -Speed;

                    else
                        return EnemyState.Idle;

                    break;
                case EnemyState.Seek:
                    // Damage keeps it seeking even when the player leaves range.
                    if (!IsPlayerInRangeNew && !HasPlayerDamaged)
                        return EnemyState.Patrol;

                    FacePlayer();

                    // Beyond 60 units it walks toward the player's X at 1.2 times Speed. When a
                    // wall or drop blocks the way it attacks from where it stands instead of
                    // stopping. Within 60 units it attacks at once. NextAttack is returned without
                    // a CanAttack check.
                    if (DistanceToPlayerXY.X > 60.0f)
                    {
                        if (IsWallInPath || IsNextBlockFalloff)
                            return NextAttack;

                        Velocity.X = GlobalShare.LocalPlayer.Position.X < Position.X ? -Speed * 1.2f : Speed * 1.2f;
                    }
                    else
                        return NextAttack;

                    break;

                case EnemyState.Attack:
                    #region swipe attack

                    if (CurrentAnimation == swipeLeftTell || CurrentAnimation == swipeRightTell)
                    {
                        // The first swipe waits 0.6 s after entering Attack; later swipes wait for
                        // their tell animation to finish.
                        if ((swipeCounter == 0 && ElapsedStateTime > 0.6f) || (swipeCounter > 0 && CurrentAnimation.IsFinished))
                        {
                            SoundHelper.PlayPositional(SoundNames.SLIDE_02, Position, 0.2f, 0.2f, 400f);

                            // The tell animation decides the side, so swipes alternate left,
                            // right, left.
                            if (CurrentAnimation == swipeLeftTell)
                                PlayAnimation(swipeLeft);
                            else
                                PlayAnimation(swipeRight);

                            // The counter picks the voice line: swipe 1, 2 and 3 on the first,
                            // second and third swipe. The recover logic below ends the chain after
                            // the third swipe, so no fourth case is needed.
                            switch (swipeCounter) {
                                case 0:
                                    SoundHelper.PlayPositional(SoundNames.LADORI_WARRIOR_SWIPE_1, Position, 0.7f, 0.1f, 400f);
                                    break;
                                case 1:
                                    SoundHelper.PlayPositional(SoundNames.LADORI_WARRIOR_SWIPE_2, Position, 0.7f, 0.1f, 400f);
                                    break;
                                case 2:
                                    SoundHelper.PlayPositional(SoundNames.LADORI_WARRIOR_SWIPE_3, Position, 0.7f, 0.1f, 400f);
                                    break;
                            }
                            swipeCounter++;
                            // Each swipe restarts its dash at full force.
                            this.dashForce = 7.0f;
                        }
                    }
                    else if (CurrentAnimation == swipeLeft || CurrentAnimation == swipeRight)
                    {
                        dashForce -= 0.85f;
                        if (dashForce < 0f)
                        {
                            // On the update that starts the recover, dashForce is set back to 7
                            // before the velocity line below, so that update still adds a full
                            // push of 7.
                            if (CurrentAnimation == swipeLeft)
                            {
                                PlayAnimation(swipeLeftRecover);
                                dashForce = 7f;
                            }
                            else
                            {
                                PlayAnimation(swipeRightRecover);
                                dashForce = 7f;
                            }
                        }

                        // No push is added when the next block is a drop, so the dash cannot carry
                        // the enemy off a ledge.
                        if (!IsNextBlockFalloff)
                            Velocity.X += dashForce * (Facing == Direction.Left ? 1 : -1);

                        // Dust is spawned every 4 or more units of travel while dashing on the
                        // ground. It is offset 3 units opposite the dash direction, at foot height
                        // plus a random 0 to 2.
                        if (this.dashForce > 0 && Math.Abs(Position.X - lastSlideFXpos) > 4 && IsOnGround)
                        {
                            lastSlideFXpos = (int)Position.X;
                            int posx = (int)Position.X + (Facing == Direction.Left ? -3 : 3);

                            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(posx, Position.Y + HalfHeight + Utility.RandomBetween(0, 2)));
                        }
                    }
                    else if (CurrentAnimation == swipeLeftRecover)
                    {
                        // Trace: left swipe (counter 0 → 1), left recover, right swipe (1 → 2),
                        // right recover, left swipe (2 → 3), left recover with counter ≥ 2, then
                        // Flee.
                        if (CurrentAnimation.IsFinished)
                        {
                            //3 swipes on a row, then flee
                            if (swipeCounter >= 2)
                                return EnemyState.Flee;
                            else
                                PlayAnimation(swipeRightTell);
                        }
                    }
                    else if (CurrentAnimation == swipeRightRecover)
                    {
                        // The chain can only end after a left recover, so a right recover always
                        // leads to another left tell.
                        if (CurrentAnimation.IsFinished)
                            PlayAnimation(swipeLeftTell);
                    }

                    #endregion
                    break;

                case EnemyState.Attack2:
                    {
                        #region flip attack

                        if (CurrentAnimation == flipTellAnimation)
                        {
                            // The flip waits 0.6 s after entering Attack2 before take-off.
                            if (ElapsedStateTime > 0.6f)
                            {
                                if (PlayerDirection == Direction.Left)     //player is on right
                                {
                                    // LastVelocity holds the take-off velocity because later
                                    // updates restore Velocity from it.
                                    LastVelocity = -Utility.RadiansToVector2(Utility.Radians45) * 4f;
                                    Velocity = -Utility.RadiansToVector2(Utility.Radians45) * 4f;
                                }
                                else
                                {
                                    LastVelocity = -Utility.RadiansToVector2(Utility.Radians135) * 4f;
                                    Velocity = -Utility.RadiansToVector2(Utility.Radians135) * 4f;
                                }

                                SoundHelper.PlayPositional(SoundNames.LADORI_WARRIOR_JUMP, Position, 1f, 0f, 400f);
                                flipSound.Play();

                                PlayAnimation(flipAnimation);

                                // Takes over gravity for the rise, starting the extra gravity at
                                // 0.
                                IgnoreGravity = true;
                                gravity = 0f;
                            }
                        }
                        else
                        {
                            // This branch covers the flip and also the idle animation played on
                            // landing, so it keeps running until the slide-out below ends Attack2.
                            flipSound.Update(elapsed, Position);
                            Velocity = LastVelocity; //maintain jump speed

                            if (IgnoreGravity)
                            {
                                Velocity.Y += gravity;
                                // Nudges the extra gravity toward 15, using 0.01 as the step.
                                gravity = Utility.HeadToFloat(gravity, 15f, 0.01f);
                            }

                            // Once the vertical velocity turns positive, the custom gravity is
                            // dropped and Y is zeroed, leaving the fall to the normal gravity
                            // handling.
                            if (Velocity.Y > 0)
                            {
                                IgnoreGravity = false;
                                Velocity.Y = 0;
                            }

                            if (IsOnGround)
                            {
                                // This runs only on the landing update, when it is on the ground
                                // now but was not on the previous update.
                                if (!WasOnGround)
                                {
                                    flipSound.Stop();
                                    SoundHelper.PlayPositional(SoundNames.LADORI_WARRIOR_LAND, Position, 1f, 0f, 400f);
                                    PlayAnimation(idleAnimation);
                                }

                                //slow down on ground first
                                Velocity.X = Utility.HeadToFloat(Velocity.X, 0f, 0.3f);

                                // Attack2 ends only when the horizontal velocity reaches exactly
                                // 0.
                                if (Velocity.X == 0f)
                                    return EnemyState.Idle;
                            }
                        }
                        #endregion
                    }

                    break;

                case EnemyState.Block:
                    // When the block animation ends, it returns to whichever state it was blocking
                    // from.
                    if (CurrentAnimation == blockAnimation && CurrentAnimation.IsFinished)
                        return LastState;

                    break;

                case EnemyState.Dead:
                    // Death runs through three stages: the start animation, loop 1 for 0.4 s, then
                    // loop 2.
                    if (CurrentAnimation == dieStartAnimation && CurrentAnimation.IsFinished)
                    {
                        PlayAnimation(dieloop1Animation);
                        ElapsedStateTime = 0f;
                    }

                    if (CurrentAnimation == dieloop1Animation && ElapsedStateTime > 0.4)
                    {
                        PlayAnimation(dieloop2Animation);
                        ElapsedStateTime = 0f;
                    }
                    else if (CurrentAnimation == dieloop2Animation)
                    {
                        // OverrideRemoval was set on entering Dead, so the body stays until 0.4 s
                        // into loop 2.
                        if (ElapsedStateTime > 0.4)
                            OverrideRemoval = false;

                        // This fires on exactly one update, the one that crosses 0.2 s. With
                        // elapsed 0.016, going from 0.192 to 0.208 gives 0.208 - 0.016 = 0.192 <
                        // 0.2, so the flames play; on the next update 0.208 is not < 0.2. This
                        // call produces the flames even though the constructor sets
                        // DeathFlamesDisabled.
                        if (ElapsedStateTime >= 0.2f && ElapsedStateTime - elapsed < 0.2f)
                            PlayDeathFlames();
                    }

                    break;
                case EnemyState.Attack3:
                    break;
                case EnemyState.Attack4:
                    break;
                case EnemyState.Defend:
                    break;
            }
            // When no case returned a new state, the base class supplies the result.
            return base.UpdateState(elapsed);
        }

        protected override void EnterState()
        {
            base.EnterState();

            switch (State)
            {
                case EnemyState.Block:
                    PlayAnimation(blockAnimation); break;
                case EnemyState.Idle:
                    PlayAnimation(idleAnimation);
                    // The idle length for a quiet patrol turn comes from the attack cooldown
                    // maximum, not from IdleTimeMin or IdleTimeMax.
                    IdleTimeNext = this.AttackCooldownMax;
                    break;

                case EnemyState.Patrol:
                    PlayAnimation(walkAnimation);
                    break;

                case EnemyState.Dead:
                    flipSound.Stop();
                    PlayAnimation(dieStartAnimation);
                    // This keeps the body from being removed until the death sequence clears the
                    // flag in loop 2.
                    this.OverrideRemoval = true;
                    break;

                case EnemyState.Flee:
                    PlayAnimation(strafeAnimation);
                    break;

                case EnemyState.Seek:
                    PlayAnimation(walkAnimation);
                    // Seeking and swiping both set AlertTime to 5.
                    AlertTime = 5f;
                    break;

                case EnemyState.Attack:
                    PlayAnimation(swipeLeftTell);
                    FacePlayer();
                    AlertTime = 5f;
                    // Resets the dust position and the swipe count so each attack chain starts
                    // fresh with the first swipe sound.
                    lastSlideFXpos = 0;
                    swipeCounter = 0;
                    SoundHelper.PlayPositional(SoundNames.SWORD_TELL, Position, 0.2f, 0.1f, 400f);
                    break;
                case EnemyState.Attack2:
                    // The flip faces the player once on entry; the take-off direction is read from
                    // PlayerDirection 0.6 s later.
                    PlayAnimation(flipTellAnimation);
                    FacePlayer();
                    SoundHelper.PlayPositional(SoundNames.SWORD_TELL, Position, 0.2f, -0.2f, 400f);
                    break;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Only the body is drawn, with no extra effects.
            base.Draw(spriteBatch);
        }
    }
}
