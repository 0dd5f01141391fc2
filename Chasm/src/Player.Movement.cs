/*
 * Runs one frame of the player's movement state machine. UpdateMovement reads the current Movement
 * state, the input, world tile and collision queries, and how far the animations have played. It
 * then returns either a different MovementState or Movement unchanged. Along the way it writes
 * Velocity, switches animations, spawns dust, splash and slide effects and plays sounds. Several
 * fields outlive a single call and link frames together, such as jumpTime, JumpVelocityY,
 * JumpDecrementY, fallVelocityModifier, lastSlideFXpos, the ladder flags and knockbackVelocity.
 * Many states first copy LastVelocity into Velocity, so speed carries over from the previous frame
 * before being eased toward a target.
 */
using System;
using Microsoft.Xna.Framework.Input;
using welsalor.common;
using welsalor.common.Tween;
using welsalor.common.Scripting.Attributes;
using Microsoft.Xna.Framework;
using Chasm.Gameplay;
using Chasm.Graphics;
using Chasm;
using Enum = System.Enum;

namespace Chasm
{
    public partial class Player : Body
    {
        /// <summary>
        /// elapsedTime is the frame time in seconds and feeds timers such as jumpTime, deadElapsed
        /// and warpWaitTime, while most speed changes are fixed steps per call. A return from
        /// inside a case ends the frame early, so the later steps of that case, including its
        /// Velocity writes, are skipped on the frame a transition is chosen.
        /// </summary>
        private MovementState UpdateMovement(float elapsedTime)
        {
            // Only the case that matches the current state runs; a state without a case reaches
            // the final return and keeps its value.
            switch(Movement) {
                
                // BackDash: leaving the ground or a new jump ends the dash at once; otherwise the
                // prep animation hands over to the dash animation once it finishes.
                case MovementState.BackDash:
                
                    if(!IsOnGround) {
                        return MovementState.Falling;
                    } else if(CanJump) {
                        return MovementState.Jumping;
                    } else if(CurrentAnimation == animation_backdash_prep && CurrentAnimation.IsFinished) {
                        PlayAnimation(animation_backdash, false);
                    }
                    
                    // jumpTime is reused here as the dash clock, and the dash only drives
                    // Velocity.X while that clock is at most 0.4 s.
                    jumpTime += elapsedTime;
                    
                    if(jumpTime <= 0.4f) {
                        // Bumping the ceiling turns the dash into a fall, and any thick medium
                        // (sand, sludge, oil, lava or blood) cancels it straight to Standing.
                        if(IsHeadTouching()) {
                            return MovementState.Falling;
                        } else if(IsInSand || IsInSludge || IsInOil || IsInLava || IsInBlood) {
                            return MovementState.Standing;
                        }
                        
                        Velocity.X = LastVelocity.X;
                        
                        // The easing call gets the dash clock, a start speed of 4.3 walk speeds, a
                        // change of minus 90% of that and a 0.29 s span. For a WalkSpeed of 2 that
                        // is a start of 8.6 and a change of -7.74, which in the usual
                        // start-plus-change easing form ends near 0.86. Between 0.29 s and 0.4 s
                        // the clock is past the span, but the call is still made.
                        float dashHorz = GameSettings.WalkSpeed * 4.3f;
                        float distanceHorz;
                        distanceHorz = dashHorz * 0.9f;
                        float velHorz;
                        velHorz = Quadratic.EaseOut(jumpTime, dashHorz, -distanceHorz, 0.29f);
                    
                        // Facing Left gives a positive X speed here, the opposite sign to the one
                        // Divekick uses for Left, so the dash travels against the facing
                        // direction.
                        Velocity.X = Facing == Direction.Left ? velHorz : -velHorz;
                    }
                    
                    // After 0.2 s the dash animation gives way to the recovery animation, and
                    // lastSlideFXpos is seeded with the current X so that the first dust puff
                    // waits for 2 px of travel.
                    if(jumpTime > 0.2f && CurrentAnimation == animation_backdash) {
                        PlayAnimation(animation_backdash_recover, false);
                        lastSlideFXpos = (int)Position.X;
                    }
                    
                    if(CurrentAnimation == animation_backdash_recover) {
                        // During recovery a slide dust effect is dropped at the feet (HalfHeight +
                        // 1 below the centre) each time the body has moved more than 2 px since
                        // the last puff; the dash ends when the recovery animation finishes.
                        if(Math.Abs(Position.X - lastSlideFXpos) > 2.0f) {
                            lastSlideFXpos = (int)Position.X;
                            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2((int)Position.X, Position.Y + HalfHeight + 1));
                        }
                        if(CurrentAnimation.IsFinished) {
                            return MovementState.Standing;
                        }
                    }
                    
                    break;

                // Climbing has three sub-phases held in ladderMount and ladderDismount: mounting,
                // dismounting, and free climbing when both flags are false.
                case MovementState.Climbing:
                
                    if(ladderMount) {
                        // When the mount animation finishes, the body moves down another
                        // HalfHeight, completing the downward shift begun in Standing or Walking,
                        // which already added HalfHeight + 1.
                        if(CurrentAnimation.IsFinished) {
                            PlayAnimation(animation_ladder_idle, false);
                            PositionF.Y += HalfHeight;
                            ladderMount = false;
                        }
                    } else if(ladderDismount) {
                        // The dismount waits on animation_ladder_off itself rather than on
                        // CurrentAnimation, then lifts the body by HalfHeight before standing.
                        if(animation_ladder_off.IsFinished) {
                            PositionF.Y -= HalfHeight;
                            return MovementState.Standing;
                        }
                    } else {
                        // A jump press with down held lets go of the ladder and falls; a plain
                        // jump sets ladderLockout to 0.5 before jumping.
                        if(CanJump) {
                            if(Input.IsAttemptingMoveDown) {
                                return MovementState.Falling;
                            }
                            ladderLockout = 0.5f;
                            return MovementState.Jumping;
                        }
                    
                        if(Input.IsAttemptingMoveUp) {
                            // Climbing up moves 0.9 px per frame. When the point that far above is
                            // no longer a Ladder tile and LockMoveState is off, the top has been
                            // reached and the dismount animation starts instead of moving.
                            float vert = -0.9f;
                            if(!LockMoveState && GlobalShare.World.GetTileType(new Vector2(PositionF.X, Position.Y + vert)) != TileType.Ladder) {
                                ladderDismount = true;
                                PlayAnimation(animation_ladder_off, false);
                            } else {
                                Velocity.Y = vert;
                            }
                        } else if(Input.IsAttemptingMoveDown) {
                            // Holding down leaves the ladder when the tile 5 px above the position
                            // is not a Ladder tile (unless LockMoveState is set). It ends in
                            // Standing once on the ground, and otherwise descends at 1.1 px per
                            // frame.
                            if(!LockMoveState && GlobalShare.World.GetTileType(new Vector2(Position.X, Position.Y - 5)) != TileType.Ladder) {
                                return MovementState.Falling;
                            } else if(IsOnGround) {
                                return MovementState.Standing;
                            }
                            Velocity.Y = 1.1f;
                        }
                    
                        // The animation follows Velocity.Y: zero shows the idle pose and any
                        // vertical motion shows the climbing loop. The inequality checks mean
                        // PlayAnimation is only called when the wanted animation changes.
                        if(!ladderDismount) {
                            if(Velocity.Y == 0) {
                                if(CurrentAnimation != animation_ladder_idle) {
                                    PlayAnimation(animation_ladder_idle, false);
                                }
                            } else {
                                if(CurrentAnimation != animation_ladder) {
                                    PlayAnimation(animation_ladder, false);
                                }
                            }
                        }
                    }
                    
                    break;

                // Crouch: the crouch-down animation hands over to the crouch idle once it
                // finishes, and losing the ground turns into a fall.
                case MovementState.Crouch:
                
                    if(CurrentAnimation == animation_crouch && animation_crouch.IsFinished) {
                        PlayAnimation(animation_crouch_idle, false);
                    }
                    
                    if(!IsOnGround) {
                        return MovementState.Falling;
                    }
                    
                    // A fresh jump press (held now, not held last frame) on a one-way platform
                    // drops through it by setting IgnoreOneWayTime to 0.2 and falling. A prop
                    // whose exact runtime type is DiggableBlock is excluded, because GetType()
                    // equality does not match subclasses; in that case the press goes on to the
                    // checks below.
                    if(Input.IsJumping && !LastInput.IsJumping && StandingPlatformInfo.IsOneWay) {
                        bool dropping = false;
                        if(StandingPlatformInfo.IsProp && StandingPlatformInfo.Prop != null && StandingPlatformInfo.Prop.GetType() == typeof(DiggableBlock)) {
                            dropping = true;
                        }
                        if(!dropping) {
                            IgnoreOneWayTime = 0.2f;
                            return MovementState.Falling;
                        }
                    }
                    // A slide attempt wins over standing up. Standing needs down released and
                    // CanStand true, so while CanStand is false the state stays Crouch.
                    if(AttemptSlide()) {
                        return MovementState.Sliding;
                    } else if(!Input.IsAttemptingMoveDown && CanStand) {
                        return MovementState.Standing;
                    }
                    
                    break;
                    
                case MovementState.Dead:
                
                    // Dead on land: while the fall animation plays or the body is airborne, X
                    // drifts at 1.5 px per frame in the knockback direction. knockbackVelocity.Y
                    // grows by 0.2 per frame up to GameSettings.Gravity and is used as the fall
                    // speed.
                    if(!IsInWater) {
                        if(animation_death_fall.IsPlaying || !IsOnGround) {
                            Velocity.X = knockbackLeft ? -1.5f : 1.5f;
                        }
                        knockbackVelocity.Y += 0.2f;
                        if(knockbackVelocity.Y > GameSettings.Gravity) {
                            knockbackVelocity.Y = GameSettings.Gravity;
                        }
                        Velocity.Y = knockbackVelocity.Y;
                        // The landing pose plays only after the fall animation has finished and
                        // the body is on the ground.
                        if(IsOnGround && CurrentAnimation == animation_death_fall && CurrentAnimation.IsFinished) {
                            PlayAnimation(animation_death_land, false);
                        }
                    } else {
                        // On the first frame in water (WasInWater false) the floating pose starts
                        // and a splash is placed at the top of the current 16 px row: Y = 37 gives
                        // (int)(37 / 16) * 16 = 32.
                        if(!WasInWater) {
                            PlayAnimation(animation_death_water_idle, false);
                            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Watersplash, new Vector2(Position.X, (int)(Position.Y / 16) * 16));
                        }
                        
                        // The drowning and water death animations settle into the floating idle
                        // when they end.
                        if(CurrentAnimation == animation_death_water_drown || CurrentAnimation == animation_death_water) {
                            if(CurrentAnimation.IsFinished) {
                                PlayAnimation(animation_death_water_idle, false);
                            }
                        }
                    }
                    
                    // The 2 s death timer only advances on frames when none of the four death
                    // animations is playing, so time spent animating does not count. While
                    // deathScreenShown stays set, the menu call is not repeated on later frames,
                    // even though this branch keeps running every frame.
                    if(
                       !animation_death_fall.IsPlaying && 
                       !animation_death_land.IsPlaying && 
                       !animation_death_water.IsPlaying && 
                       !animation_death_water_drown.IsPlaying
                    ) {
                        deadElapsed += elapsedTime;
                        if(deadElapsed > 2.0f) {
                            if(!deathScreenShown) {
                                deathScreenShown = true;
                                if(GlobalShare.DemoMode) {
                                    GlobalShare.Menus.ShowDemoScreen(true);
                                } else {
                                    GlobalShare.Menus.ShowDied(false);
                                }
                            }
                        }
                    }
                    break;
                
                // The dig happens on the frame the weapon's windup animation first enters frame 1.
                // Because it is tested with IsNewFrame, it fires once per entry to that frame
                // rather than on every frame the frame is shown. Dust and particles in two fixed
                // colours are spawned at GroundHitPoint along with it.
                case MovementState.Digging:
                
                    if(CurrentWeapon != null && CurrentWeapon.PlayerWindupAnimation != null && CurrentWeapon.PlayerWindupAnimation.IsNewFrame && CurrentWeapon.PlayerWindupAnimation.CurrentFrame == 1) {
                        GlobalShare.World.CurrentRoom.Dig();
                        // hit effect
                        GlobalShare.World.ParticleManager.AddAnimatedDustEffect(GroundHitPoint);
                        GlobalShare.World.ParticleManager.AddBloodEffect(GroundHitPoint.ToPoint(), Facing, 10, new Color(167, 110, 81), new Color(111, 75, 56), null);
                    }
                    // Digging lasts 0.5 s of state time before returning to Standing; leaving the
                    // ground earlier turns it into a fall.
                    if(ElapsedStateTime > 0.5f) {
                        return MovementState.Standing;
                    } else if(!IsOnGround) {
                        return MovementState.Falling;
                    }
                    break;
                
                // Divekick: landing ends the kick in Standing.
                case MovementState.Divekick:
                
                    if(IsOnGround) {
                        return MovementState.Standing;
                    }
                    // Downward speed is GameSettings.Gravity scaled by 1.3, applied
                    // as a constant each frame with no build-up.
                    float fallGravity = GameSettings.Gravity * 1.3f;
                    // An angled dive (diveKickStraight false) moves 2 px per frame in the facing
                    // direction, with Left as -1. It first probes two points 6 px ahead, one at
                    // centre height and one 6 px lower, and a solid hit at either stops the kick
                    // and turns it into a fall.
                    if(!diveKickStraight) {
                        int fallVelX = Facing == Direction.Left ? -1 : 1;
                        if(
                            GlobalShare.World.PointCheckSimple(new Vector2(Position.X + fallVelX * 6, Position.Y)) ||
                            GlobalShare.World.PointCheckSimple(new Vector2(Position.X + fallVelX * 6, Position.Y + 6))
                        ) {
                            return MovementState.Falling;
                        }
                        Velocity.X = fallVelX * 2;
                    }
                    Velocity.Y = fallGravity;
                    // Both hit tests use the current HitBox and STR on each frame of the dive, so
                    // crates and enemies along the path are struck while falling.
                    HitTestCrates(HitBox, STR);
                    HitTestEnemies(HitBox, STR);
                    break;
                
                // Waits on animation_door_exit directly rather than on CurrentAnimation.
                case MovementState.DoorExiting:

                    if(animation_door_exit.IsFinished) {
                        return MovementState.Standing;
                    }
                    break;
                    
                // The state holds until CurrentAnimation is the getup animation and that animation
                // has finished.
                case MovementState.EndingLay:
                
                    if(CurrentAnimation == animation_endinglay_getup && CurrentAnimation.IsFinished) {
                        return MovementState.Standing;
                    }
                    break;
                    
                // Falling checks its exits in priority order: water, wall jump, fall jump or flip,
                // parachute, landing, then ledge grab, ladder and wall slide. Only when none
                // applies do the gravity and steering steps below run.
                case MovementState.Falling:
                
                    if(IsInWater) {
                        return MovementState.Swimming;
                    }
                    
                    if(CanWallJump) {
                        return MovementState.WallJump;
                    }
                    
                    // allowFallJump lets a jump still start while falling, as set by walking or
                    // strafing off an edge or by leaving a wall slide. Coming from WallSlide with
                    // the walljump ability turns that jump into a WallJump. Without the flag, a
                    // jump in the air needs both the flip ability and CanDoubleJump.
                    if(allowFallJump && CanJump) {
                        if(Stats.HasWalljump && LastMovement == MovementState.WallSlide) {
                            return MovementState.WallJump;
                        }
                        return MovementState.Jumping;
                    } else if(CanJump && Stats.HasFlip && CanDoubleJump) {
                        return MovementState.Flipping;
                    }

                    if(AttemptParachute()) {
                        return MovementState.Parachuting;    
                    }
                    
                    if(IsOnGround) {
                        // Landing checks the tile one pixel below the bounding box. Only Normal or
                        // Ladder ground adds dust and can cause a hard landing, which needs a drop
                        // of at least 208 px from fallStartY and no accessory_featherwristlet. For
                        // example, fallStartY 100 landing at Y 320 is a 220 px drop and becomes
                        // HardLanding.
                        TileType standTile = GlobalShare.World.GetTileType(new Vector2(Position.X, BoundingBox.Bottom + 1));
                        if(standTile == TileType.Normal || standTile == TileType.Ladder) {
                            AddGroundDust();
                            if(!HasACC("accessory_featherwristlet")) {
                                float fallHeight = Position.Y - fallStartY;
                                if(fallHeight >= 208) {
                                    return MovementState.HardLanding;
                                }
                            }
                        }
                        // Any other landing plays the land sound, then goes to Walking if a
                        // direction is held and to Standing otherwise.
                        SoundHelper.Play(SoundNames.LAND, 0.9f, 0.2f);
                        if(Input.IsAttemptingMoveLeft || Input.IsAttemptingMoveRight) {
                            return MovementState.Walking;
                        }
                        return MovementState.Standing;
                    }

                    // Airborne catches are tried in the order ledge, ladder, wall. Each comes
                    // before gravity is applied, so a frame that catches skips this frame's fall
                    // step.
                    if(AttemptLedgeGrab()) {
                        return MovementState.Hanging;    
                    } else if(AttemptClimb()) {
                        return MovementState.Climbing;
                    } else if(AttemptWallSlide()) {
                        return MovementState.WallSlide;
                    }
                                            
                    // Gravity builds up in two stages. fallIncrementalChange grows by 0.034 per
                    // frame until it reaches 1, and fallVelocityModifier grows by that amount
                    // until it is no longer below GameSettings.Gravity, after which it is set to
                    // Gravity. Velocity.Y then gains the modifier. If both start at 0, the first
                    // three frames add 0.034, 0.102 and 0.204.
                    if(fallIncrementalChange < 1) {
                        fallIncrementalChange += 0.034f;
                    }
                    if(fallVelocityModifier < GameSettings.Gravity) {
                        fallVelocityModifier += fallIncrementalChange;
                    } else {
                        fallVelocityModifier = GameSettings.Gravity;
                    }
                    Velocity.Y += fallVelocityModifier;

                    // Air steering is instant, not eased: a held direction gives full WalkSpeed,
                    // and no input stops horizontal motion. If the previous state was Walking, the
                    // result is cut to 65%, so walking off a ledge drifts slower than steering
                    // after a jump does.
                    if(Input.IsAttemptingMoveLeft) {
                        Velocity.X = -GameSettings.WalkSpeed;
                    } else if(Input.IsAttemptingMoveRight) {
                        Velocity.X = GameSettings.WalkSpeed;
                    } else {
                        Velocity.X = 0;
                    }
                    if(LastMovement == MovementState.Walking) {
                        Velocity.X *= 0.65f;
                    }

                    // Once either fall transition animation has finished, the loop is chosen by
                    // speed, and at least WalkSpeed uses the sideways fall. After a walk-off, the
                    // 65% cut keeps the speed under that threshold, so the plain fall loop is
                    // used.
                    if(animation_falltran.IsFinished || animation_fallhorztran.IsFinished) {
                        if(Math.Abs(Velocity.X) >= GameSettings.WalkSpeed) {
                            PlayAnimation(animation_fallhorz, false);
                        } else {
                            PlayAnimation(animation_fall, false);
                        }
                    }
                    break;
                    
                case MovementState.Flipping:
                
                    // Flipping uses the same ascent model as Jumping. Releasing jump after 0.2 s
                    // zeroes JumpVelocityY, and with a non-negative JumpDecrementY the addition
                    // below then brings it to 0 or above on the same frame, which ends the rise.
                    jumpTime += elapsedTime;

                    if(IsHeadTouching()) {
                        return MovementState.Falling;
                    } else if(!Input.IsJumping && jumpTime > 0.2f) {
                        JumpVelocityY = 0;
                    }
                    
                    Velocity.X = LastVelocity.X;
                  
                    // JumpDecrementY is the per-frame pull added to the upward JumpVelocityY. It
                    // shrinks by 0.01 per frame while above 0.12 and then stops shrinking. With
                    // JumpVelocityY at -3 and a decrement of 0.3, the first frame gives 0.29 and
                    // -2.71, and the next gives 0.28 and -2.43.
                    if(JumpDecrementY > 0.12f) {
                        JumpDecrementY -= 0.01f;
                    }
                    
                    JumpVelocityY += JumpDecrementY;
                    
                    // When JumpVelocityY reaches 0 the rise is over; ledge grab, wall slide and
                    // parachute are tried in that order before a plain fall.
                    if(JumpVelocityY >= 0) {
                        if(AttemptLedgeGrab()) {
                            return MovementState.Hanging;
                        } else if(AttemptWallSlide()) {
                            return MovementState.WallSlide;
                        } else if(AttemptParachute()) {
                            return MovementState.Parachuting;    
                        } else {
                            return MovementState.Falling;
                        }
                    }

                    // Horizontal speed comes from the input on each frame, overwriting the earlier
                    // LastVelocity copy; a flip not marked horzJump moves at 80% of it.
                    Velocity.X = GetAttemptedHorizontalSpeed();
                    if(!horzJump) {
                        Velocity.X *= 0.8f;
                    }
                    
                    // Velocity.Y gains JumpVelocityY on top of its current value rather than being
                    // replaced by it.
                    Velocity.Y += JumpVelocityY;

                    break;
                    
                case MovementState.GetSpecialItem:
                
                    // An item pickup holds for 1.2 s of state time.
                    if(ElapsedStateTime > 1.2f) {
                        return MovementState.Standing;
                    }
                    break;
                    
                case MovementState.Hanging:
                
                    // Hanging only ends on a jump press. With down held it drops and sets
                    // ledgeGrabDropTimeout to 0.2; otherwise it jumps up from the ledge.
                    if(CanJump) {
                        if(Input.IsAttemptingMoveDown) {
                            ledgeGrabDropTimeout = 0.2f;
                            return MovementState.Falling;
                        }
                        return MovementState.Jumping;
                    }

                    break;
                
                case MovementState.HardLanding:
                
                    // After the hard-landing animation finishes, the getup starts once more than
                    // 0.1 s of state time has passed. When any other animation, such as the getup,
                    // finishes, the state returns to Standing.
                    if(!IsOnGround) {
                        return MovementState.Falling;
                    } else if(CurrentAnimation.IsFinished) {
                        if(CurrentAnimation == animation_hardland) {
                            if(ElapsedStateTime > 0.1f) {
                                PlayAnimation(animation_hardland_getup, false);
                            }
                        } else {
                            return MovementState.Standing;
                        }
                    }
                    break;
                    
                case MovementState.IntroWait:
                
                    // PlayAnimation is called again with the same animation each time it finishes,
                    // so it repeats for as long as this state lasts.
                    if(CurrentAnimation.IsFinished) {
                        PlayAnimation(CurrentAnimation, false); // keep the illusion
                    }
                    break;
                
                case MovementState.Jumping:
                
                    // jumpTime measures the jump from its start. A direction pressed within the
                    // first 0.1 s marks the jump as horizontal, which later scales its sideways
                    // speed by 1.15 instead of 0.8.
                    jumpTime += elapsedTime;
                    
                    if(IsHeadTouching()) {
                        return MovementState.Falling;
                    } else if(!horzJump && jumpTime < 0.1f) {
                        if(Input.IsAttemptingMoveLeft || Input.IsAttemptingMoveRight) {
                            horzJump = true;
                        }
                    }
                    
                    // In thick ground a jump lasts only 0.25 seconds before it drops
                    // back to Standing. Later in the frame the whole velocity is scaled down by
                    // the same value.
                    if(IsInSand || IsInSludge || IsInOil || IsInLava || IsInBlood) {
                        if(jumpTime > 0.25f) {
                            return MovementState.Standing;
                        }
                    }
                    
                    // True when the jump began in a thick medium and the body has now left it;
                    // such a jump is not cut short by releasing the button.
                    bool wasInSludgeAndJumped = (jumpStartedInSludge && !(IsInSand || IsInSludge || IsInOil || IsInLava || IsInBlood));
                    
                    // These checks only start after 0.15 s. A wall jump or a flip can take over.
                    // Otherwise a released jump button zeroes JumpVelocityY, so the rise ends once
                    // the decrement is added, except right after swimming or when leaving a thick
                    // medium. While IgnoreJumpInput is set, a release is ignored until
                    // JumpVelocityY has risen above -2.0, which clears the flag.
                    if(jumpTime > 0.15f) {
                        if(CanWallJump) {
                            return MovementState.WallJump;
                        } else if(Stats.HasFlip && CanJump) {
                            return MovementState.Flipping;
                        } else if(!IgnoreJumpInput) {
                            if(!Input.IsJumping && LastMovement != MovementState.Swimming && !wasInSludgeAndJumped) {
                                JumpVelocityY = 0;
                            }
                        } else if(JumpVelocityY > -2.0f) {
                            IgnoreJumpInput = false;
                        }
                    }
                    
                    Velocity.X = LastVelocity.X;
                  
                    if(JumpDecrementY > 0.12f) {
                        JumpDecrementY -= 0.01f;
                    }
                    
                    JumpVelocityY += JumpDecrementY;
                    
                    // At the top of the rise a ledge grab is tried, then a wall slide, then a
                    // fall; unlike Flipping, no parachute attempt is made here.
                    if(JumpVelocityY >= 0) {
                        if(AttemptLedgeGrab()) {
                            return MovementState.Hanging;
                        } else if(AttemptWallSlide()) {
                            return MovementState.WallSlide;    
                        } else {
                            return MovementState.Falling;
                        }
                    }
                    
                    // Sideways speed is the input speed scaled by 0.8 for a straight jump or by
                    // 1.15 for one marked horzJump; an input speed of 2 gives 1.6 or 2.3.
                    Velocity.X = GetAttemptedHorizontalSpeed();
                    if(!horzJump) {
                        Velocity.X *= 0.8f;
                    } else {
                        Velocity.X *= 1.15f;
                    }
                    
                    Velocity.Y += JumpVelocityY;
                    
                    // For example, an upward 3 with a sideways 2 becomes 0.75 and 0.5 here.
                    if(IsInSand || IsInSludge || IsInOil || IsInLava || IsInBlood) {
                        Velocity *= 0.25f;
                    }
                    
                    break;
                
                case MovementState.KnockedBack:
                
                    // Grounded knockback (knockbackAirborne false) pins X to 0 and counts
                    // groundHitWait up to groundHitMinWait. It then ends by health and water: Dead
                    // if no longer alive, otherwise Swimming in water or Standing.
                    if(!knockbackAirborne) {
                        groundHitWait += elapsedTime;
                        if(groundHitWait > groundHitMinWait) {
                            if(IsInWater) {
                                if(!IsAlive) {
                                    return MovementState.Dead;
                                } else {
                                    return MovementState.Swimming;
                                }
                            } else if(!IsAlive) {
                                return MovementState.Dead;
                            } else {
                                return MovementState.Standing;
                            }
                        } else {
                            Velocity.X = 0;
                        }
                    } else {
                    
                        // Airborne knockback splashes on the first frame in water. Then, just as
                        // on landing, it chooses Dead, Swimming or Standing by health.
                        if(IsInWater && !WasInWater) {
                            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Watersplash, new Vector2(Position.X, (int)(Position.Y / 16) * 16));
                        }
                    
                        if(IsInWater) {
                            if(!IsAlive) {
                                return MovementState.Dead;
                            } else {
                                return MovementState.Swimming;
                            }
                        } else if(IsOnGround) {
                            if(!IsAlive) {
                                return MovementState.Dead;
                            } else {
                                return MovementState.Standing;
                            }
                        } else {                
                            // In the air the arc is built up in knockbackVelocity. A head bump
                            // removes upward speed, and Y gains 0.24 per frame up to Gravity.
                            // After groundHitMinWait of state time, X changes by +0.09 per frame
                            // when knockbackLeft is set and by -0.09 otherwise.
                            if(knockbackVelocity.Y < 0 && IsHeadTouching()) {
                                knockbackVelocity.Y = 0;
                            }
                            knockbackVelocity.Y += 0.24f;
                            if(knockbackVelocity.Y > GameSettings.Gravity) {
                                knockbackVelocity.Y = GameSettings.Gravity;
                            }
                            if(ElapsedStateTime > groundHitMinWait) {
                                knockbackVelocity.X += !knockbackLeft ? -0.09f : 0.09f;
                            }
                            // && binds tighter than ||, so this reads (knockbackLeft and X >= 0)
                            // or (not knockbackLeft and X <= 0 and Y >= 2). A left knockback ends
                            // as soon as its X reaches zero, while a right one also needs a
                            // downward speed of at least 2.
                            if(knockbackLeft && knockbackVelocity.X >= 0 || !knockbackLeft && knockbackVelocity.X <= 0 && knockbackVelocity.Y >= 2) {
                                return MovementState.Falling;
                            }
                        
                            Velocity.X = knockbackVelocity.X;
                            Velocity.Y = knockbackVelocity.Y;
                        }
                    }
                    break;
                
                case MovementState.OpenChest:
                
                    // Opening a chest holds for 1.4 s of state time.
                    if(ElapsedStateTime > 1.4f) {
                        return MovementState.Standing;
                    }
                    break;
                    
                case MovementState.Warping:
                
                    // Warping runs in steps. First warpWaitTime counts down to 0, then
                    // animation_warp plays, with a sound on the first frame of its frame 17. When
                    // the warp animation finishes, the room changes, the spawn point is set,
                    // animation_warp_in starts with another sound and 1.0 s of invincibility, and
                    // warpWaitTime is set again, so the arrival also waits. The final step returns
                    // to Standing once the current animation finishes.
                    if(warpWaitTime > 0) {
                        warpWaitTime -= elapsedTime;
                    } else if(CurrentAnimation == animation_warp) {
                        if(CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 17) {
                            SoundHelper.Play(SoundNames.TELEPORT_OUT);
                        }
                        if(CurrentAnimation.IsFinished) {
                            GlobalShare.World.ChangeRoom(GlobalShare.World.OverWorldManager.RoomInstances[24], true);
                            GlobalShare.World.roomChangeSpawnPoint = new Vector2(878, 168);
                            warpWaitTime = 1.5f;
                            PlayAnimation(animation_warp_in, false);
                            SoundHelper.Play(SoundNames.TELEPORT_OUT, 0.8f, 0.2f);
                            warpWaitTime = 1.0f;
                            invincibleTime = 1.0f;
                        }
                    } else if(CurrentAnimation.IsFinished) {
                        return MovementState.Standing;
                    }
                    break;
                case MovementState.Parachuting:
                
                    // Parachuting descends at a constant GameSettings.Gravity / 7 per frame. Once
                    // the opening animation has given way to the canopy loop, releasing dash drops
                    // back to falling; ground, ledges and water also end it.
                    if(CurrentAnimation == animation_parachuteopen && CurrentAnimation.IsFinished) {
                        PlayAnimation(animation_parachute, false);
                    }
                
                    if(IsOnGround) {
                        return MovementState.Standing;
                    } else if(CurrentAnimation == animation_parachute && !Input.IsDashing) {
                        return MovementState.Falling;
                    } else if(AttemptLedgeGrab()) {
                        return MovementState.Hanging;
                    } else if(IsInWater) {
                        return MovementState.Swimming;
                    }

                    Velocity.Y = GameSettings.Gravity / 7;
                    // Drift is 80% of the input speed. With no input it keeps a slow 0.6 px per
                    // frame in the facing direction, with Left negative.
                    Velocity.X = GetAttemptedHorizontalSpeed() * 0.8f;
                    
                    if(Velocity.X == 0) {
                        Velocity.X = Facing == Direction.Left ? -0.6f : 0.6f;
                    }
                    
                    break;
                
                case MovementState.Pushing:
                
                    // Pushing needs a prop in _pushableProp. A jump clears that reference before
                    // leaving, and zero input speed ends the push.
                    if(CanJump) {
                        _pushableProp = null;
                        return MovementState.Jumping;
                    } else if(_pushableProp == null) {
                        return MovementState.Standing;
                    }
                    
                    Velocity.X = GetAttemptedHorizontalSpeed();
                
                    if(Velocity.X == 0) {
                        return MovementState.Standing;
                    }
                    
                    break;
                
                case MovementState.Saving:
                
                    // The kneel animation is used in both directions: played forward it leads into
                    // the kneel loop, and its reversed playback ending returns to Standing.
                    if(CurrentAnimation == animation_kneel && !CurrentAnimation.IsReverse && CurrentAnimation.IsFinished) {
                        PlayAnimation(animation_kneel_loop, false);
                    }
                    if(CurrentAnimation == animation_kneel && CurrentAnimation.IsReverse && CurrentAnimation.IsFinished) {
                        return MovementState.Standing;
                    }
                    
                    break;
                
                case MovementState.Sleeping:
                
                    // After sleeping, one room template (matched by a fixed id) uses the
                    // stretching getup and every other room uses the plain one; the state ends
                    // when either getup finishes.
                    if(CurrentAnimation == animation_sitting_sleeping && CurrentAnimation.IsFinished) {
                        if(GlobalShare.World.CurrentRoom.Template.Id == 103546) {
                            PlayAnimation(animation_sitting_sleeping_getup_stretch, false);
                        } else {
                            PlayAnimation(animation_sitting_sleeping_getup, false);
                        }
                    } else if(CurrentAnimation == animation_sitting_sleeping_getup || CurrentAnimation == animation_sitting_sleeping_getup_stretch) {
                        if(CurrentAnimation.IsFinished) {
                            return MovementState.Standing;
                        }
                    }
                    break;
                    
                case MovementState.Sitting:
                    
                    // Sitting only moves the animations along, from sitting down to going to sleep
                    // to the sleeping loop; this case never returns a new state.
                    if(CurrentAnimation == animation_sitdown && animation_sitdown.IsFinished) {
                        PlayAnimation(animation_sitting_gotosleep, false);
                    } else if(CurrentAnimation == animation_sitting_gotosleep && animation_sitting_gotosleep.IsFinished) {
                        PlayAnimation(animation_sitting_sleeping, false);
                    }
                    break;
                case MovementState.Sliding:
                
                    // A slide lasts 0.4 s of state time. It then ends in Crouch if down is held or
                    // CanStand is false, and in Standing otherwise.
                    if(CurrentAnimation == animation_slide_trans && CurrentAnimation.IsFinished) {
                        PlayAnimation(animation_slide, false);
                    }
                
                    if(!IsOnGround) {
                        return MovementState.Falling;
                    }
                    
                    float timeOut = 0.4f;
                    if(ElapsedStateTime > timeOut) {
                        if(!IsOnGround) {
                            return MovementState.Falling;
                        } else if(Input.IsAttemptingMoveDown || !CanStand) {
                            return MovementState.Crouch;
                        }
                        return MovementState.Standing;
                    } else {
                        // Slide speed falls linearly from 5.25 to 0 over the timeout: at 0.1 s it
                        // is 5.25 * 0.75 = 3.94, and at 0.3 s it is 1.31. Facing Left gives a
                        // positive speed, the same sign rule as BackDash.
                        float velX =  5.25f * (1.0f - (ElapsedStateTime / timeOut));
                        if(Facing == Direction.Left) {
                            Velocity.X = velX;
                        } else {
                            Velocity.X = -velX;
                        }
                        // Entering water cancels the slide into a fall.
                        if(IsInWater) {
                            return MovementState.Falling;
                        } else if(!IsOnGround) {
                            Velocity.Y = GameSettings.Gravity;
                        }
                        // Dust is dropped every 4 px of travel, only while on the ground and only
                        // while state time is under 0.3 s.
                        if(Math.Abs(Position.X - lastSlideFXpos) > 4.0f && (timeOut - ElapsedStateTime) > 0.10f && IsOnGround) {
                            lastSlideFXpos = (int)Position.X;
                            GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2((int)Position.X, Position.Y + 7));
                        }
                    }
                    
                    // The hit box is 12 by 8 px near the feet, on the side the slide moves toward:
                    // from 6 px right of centre when facing Left, and from 16 px left of it
                    // otherwise. Crates and enemies inside it are hit on each frame of the slide.
                    slideHitBox = new Rectangle((int)Position.X + (Facing == Direction.Left ? 6 : -16), (int)Position.Y + HalfHeight - 7, 12, 8);
                    HitTestCrates(slideHitBox, STR);
                    HitTestEnemies(slideHitBox, STR);
                    
                    break;
                    
                case MovementState.Standing:
                
                    // Loss of ground is checked first. The full set of inputs is only read when no
                    // action is running or the action can be cut short; otherwise only the
                    // weapon's strafe, walk and crouch permissions are checked.
                    if(!IsOnGround) {
                        return MovementState.Falling;
                    }
                    
                    if(ActionMachine == ActionState.None || CanShortcircuit) {
                        if(AttemptSlide()) {
                            return MovementState.Sliding;
                        } else if(InputBufferContains(InputAction.Jump, 0.15f)) {
                            return MovementState.Jumping;
                        } else if(InputBufferContains(InputAction.Backdash, 0.15f)) {
                            return MovementState.BackDash;
                        } else if(AttemptClimb()) {
                            return MovementState.Climbing;
                        } else if(Input.IsAttemptingMoveLeft || Input.IsAttemptingMoveRight) {
                            return MovementState.Walking;
                        } else if(Input.IsAttemptingMoveDown) {
                            // Down over a Ladder tile (a flag test on the tile one pixel below the
                            // feet) mounts the ladder. X snaps to the middle of its 16 px column,
                            // so 37 becomes 32 + 8 = 40, and Y moves down HalfHeight + 1 before
                            // Climbing finishes the mount. Elsewhere down crouches, unless the
                            // body is in a thick medium.
                            if((GlobalShare.World.GetTileType(new Vector2(PositionF.X, PositionF.Y + HalfHeight + 1)) & TileType.Ladder) > 0) {
                                int x = (int)(Position.X / 16) * 16 + 8;
                                PositionF.X = x;
                                PositionF.Y += HalfHeight + 1;
                                ladderMount = true;
                                return MovementState.Climbing;
                            } else if(!IsInSand && !IsInSludge && !IsInOil && !IsInLava && !IsInBlood) {
                                return MovementState.Crouch;
                            }
                        }
                        // idleLongWait only counts down while the plain idle animation shows. At
                        // zero the long idle plays, and when it ends the timer is refilled from
                        // idleLongWaitMax and plain idle resumes.
                        if(idleLongWait > 0 && CurrentAnimation == animation_idle) {
                            idleLongWait -= elapsedTime;
                            if(idleLongWait <= 0) {
                                PlayAnimation(animation_idlelong, false);
                            }
                        }
                        if(CurrentAnimation == animation_idlelong && CurrentAnimation.IsFinished) {
                            idleLongWait = idleLongWaitMax;
                            PlayAnimation(animation_idle, false);
                        }
                    } else if(CurrentWeapon != null) {
                        // While an action blocks the full input set, a weapon that can strafe
                        // turns direction input into Strafing and one that can only walk turns it
                        // into Walking. Crouching needs the weapon's CanCrouch and no thick
                        // medium.
                        if(CurrentWeapon.CanStrafe) {
                            if(Input.IsAttemptingMoveLeft || Input.IsAttemptingMoveRight) {
                                return MovementState.Strafing;
                            } 
                        } else if(CurrentWeapon.CanWalk) {
                            if(Input.IsAttemptingMoveLeft || Input.IsAttemptingMoveRight) {
                                return MovementState.Walking;
                            }
                        }
                        
                        if(CurrentWeapon.CanCrouch && Input.IsAttemptingMoveDown && !IsInSand && !IsInSludge && !IsInOil && !IsInLava && !IsInBlood) {
                            return MovementState.Crouch;
                        }
                    }
                    
                    break;
                
                case MovementState.Strafing:
                    
                    // Walking or strafing off a ledge sets allowFallJump, so a jump can still
                    // start during the fall that follows.
                    if(!IsOnGround) {
                        allowFallJump = true;
                        return MovementState.Falling;
                    }
                    
                    if(CanJump) {
                        return MovementState.Jumping;
                    } else if(CurrentWeapon != null && CurrentWeapon.CanCrouch && Input.IsAttemptingMoveDown && !IsInSand && !IsInSludge && !IsInOil && !IsInLava && !IsInBlood) {
                        return MovementState.Crouch;
                    }
                    
                    // Strafing targets half the input speed and eases toward it by acceleration
                    // per frame, starting from last frame's speed; reversing direction first drops
                    // the speed to 0. For a target of 1 and an acceleration of 0.3, speed goes
                    // 0.3, 0.6, 0.9, then is clamped to 1.
                    float attemptedStrafeSpeed = GetAttemptedHorizontalSpeed() / 2;
                    
                    Velocity.X = LastVelocity.X;
                    
                    if(attemptedStrafeSpeed == 0 && Velocity.X == 0) {
                        return MovementState.Standing;
                    }
                    
                    if((attemptedStrafeSpeed < 0 && Velocity.X > 0) ||
                       (attemptedStrafeSpeed > 0 && Velocity.X < 0)) {
                        Velocity.X = 0;
                    }
                    if(attemptedStrafeSpeed > Velocity.X) {
                        Velocity.X += acceleration;
                        if(Velocity.X > attemptedStrafeSpeed) {
                            Velocity.X = attemptedStrafeSpeed;
                        }
                    } else if(attemptedStrafeSpeed < Velocity.X) {
                        Velocity.X -= acceleration;
                        if(Velocity.X < attemptedStrafeSpeed) {
                            Velocity.X = attemptedStrafeSpeed;
                        }
                    }
                
                    // Strafing ends at once, with X zeroed, if the current weapon does not allow
                    // it.
                    if(!CurrentWeapon.CanStrafe) {
                        Velocity.X = 0;
                        return MovementState.Standing;
                    }
                    break;
                    
                case MovementState.Swimming:
                    // Swimming sets a target velocity in attemptedVelocity on each frame, then
                    // moves Velocity toward it by swimAccel (0.04) per axis per frame; from rest,
                    // reaching 1.2 sideways takes 30 frames.
                    Vector2 attemptedVelocity = Vector2.Zero;
                    float swimAccel = 0.04f;
                    if(Input.IsAttemptingMoveRight) {
                        attemptedVelocity.X = 1;
                    } else if(Input.IsAttemptingMoveLeft) {
                        attemptedVelocity.X = -1;
                    }
                    
                    Velocity = LastVelocity;
                    
                    // Without the snorkel the body floats up at -1.5. At the surface, when the
                    // tile 6 px above has no shape (open air), upward motion is cut to zero, and a
                    // fresh jump press leaves the water.
                    if(!Stats.HasSnorkel) {
                        Velocity = LastVelocity;
                        
                        attemptedVelocity.Y = -1.5f;

                        TileShape shape = GlobalShare.World.GetTileShape(new Vector2(Position.X, Position.Y - 6));
                        bool aboveWater = false;
                        if(shape == TileShape.None) {
                            if(attemptedVelocity.Y < 0) {
                                attemptedVelocity.Y = 0;
                            }
                            if(LastVelocity.Y < 0) {
                                LastVelocity.Y = 0;
                            }
                            if(Velocity.Y < 0) {
                                Velocity.Y = 0;
                            }
                            aboveWater = true;
                        }
                        
                        // Leaving the water needs the body to be at the surface and a fresh jump
                        // press; otherwise the sideways target is 1.2 in the held direction.
                        if(aboveWater && Input.IsJumping && !LastInput.IsJumping) {
                            return MovementState.Jumping;
                        } else {
                            attemptedVelocity.X *= 1.2f;
                            if(Input.IsAttemptingMoveLeft || Input.IsAttemptingMoveRight) {
                                if(CurrentAnimation != animation_swim_move) {
                                    PlayAnimation(animation_swim_move, false);
                                }
                            } else {
                                if(CurrentAnimation != animation_swim_idle) {
                                    PlayAnimation(animation_swim_idle, false);
                                }
                            }
                        }
                        
                    } else {
                        // With the snorkel, open air 5 px above turns straight into a jump out of
                        // the water.
                        if(GlobalShare.World.GetTileShape(new Vector2(Position.X, Position.Y - 5)) == TileShape.None) {
                            return MovementState.Jumping;
                        } else {
                            // A fresh jump press while strokeVelocity is at most 1.0 halves any
                            // sinking speed, sets strokeVelocity to 4.4 and plays the stroke. On
                            // each later frame it drops by 0.2 and the upward target is minus its
                            // value, so the push lasts about 17 frames (4.4 - 17 * 0.2 = 1.0).
                            // Between strokes the vertical target is 1.1, a slow sink.
                            if(strokeVelocity <= 1.0f) {
                                if(Input.IsJumping && !LastInput.IsJumping) {
                                    if(Velocity.Y > 0) {
                                        Velocity.Y *= 0.5f;
                                    }
                                    strokeVelocity = 4.4f;
                                    PlayAnimation(animation_swim_stroke, false);
                                    SoundHelper.Play(SoundNames.SWIM_KICK, 0.25f, Utility.RandomBetween(-0.4f, -0.2f));
                                } else {
                                    attemptedVelocity.Y += 1.1f;
                                }
                            } else {
                                strokeVelocity -= 0.2f;
                                attemptedVelocity.Y = -strokeVelocity;
                            }
                            attemptedVelocity.X *= 1.2f;
                            
                            // Touching solid ground below cuts the sideways target to 60%, so 1.2
                            // becomes 0.72.
                            if(GlobalShare.World.PointCheckSimple(new Vector2(Position.X, BoundingBox.Bottom + 1))) {
                                attemptedVelocity.X *= 0.6f;
                            }
                            
                            // The stroke animation is left to finish before the masked swim
                            // animations take over again.
                            if(CurrentAnimation != animation_swim_stroke || CurrentAnimation.IsFinished) {
                                if(Input.IsAttemptingMoveLeft || Input.IsAttemptingMoveRight) {
                                    if(CurrentAnimation != animation_swim_move_mask) {
                                        PlayAnimation(animation_swim_move_mask, false);
                                    }
                                } else {
                                    if(CurrentAnimation != animation_swim_idle_mask) {
                                        PlayAnimation(animation_swim_idle_mask, false);
                                    }
                                }
                            }
                        }
                    }
                    
                    // Each axis steps by swimAccel and is clamped at its target so it never
                    // overshoots; a target equal to the current velocity leaves that axis
                    // unchanged.
                    if(attemptedVelocity.X > Velocity.X) {
                        Velocity.X += swimAccel;
                        if(Velocity.X > attemptedVelocity.X) {
                            Velocity.X = attemptedVelocity.X;
                        }
                    } else if(attemptedVelocity.X < Velocity.X) {
                        Velocity.X -= swimAccel;
                        if(Velocity.X < attemptedVelocity.X) {
                            Velocity.X = attemptedVelocity.X;
                        }
                    }
                    if(attemptedVelocity.Y > Velocity.Y) {
                        Velocity.Y += swimAccel;
                        if(Velocity.Y > attemptedVelocity.Y) {
                            Velocity.Y = attemptedVelocity.Y;
                        }
                    } else if(attemptedVelocity.Y < Velocity.Y) {
                        Velocity.Y -= swimAccel;
                        if(Velocity.Y < attemptedVelocity.Y) {
                            Velocity.Y = attemptedVelocity.Y;
                        }
                    }
                    break;
                
                case MovementState.Tangled:
                
                    // While tangled, gravity is added only in the air, and the state lasts as long
                    // as the Stunned status effect does. Once Stunned is gone, ground contact
                    // decides between Standing and Falling.
                    if(!IsOnGround) {
                        Velocity.Y += GameSettings.Gravity;
                    }

                    if(!StatusEffects.Contains(StatusEffectType.Stunned)) {
                        if(IsOnGround) {
                            return MovementState.Standing;
                        } else {
                            return MovementState.Falling;
                        }
                    }
                    break;
                    
                case MovementState.Walking:
                    
                    // Walking checks its exits first: a pushable prop, an attack with a weapon
                    // that cannot walk, or loss of ground, which also sets allowFallJump.
                    if(CurrentAnimation == animation_run_begin && CurrentAnimation.IsFinished) {
                        PlayAnimation(animation_run, false);
                    }
                
                    if(_pushableProp != null) {
                        return MovementState.Pushing;
                    } else if(ActionMachine == ActionState.Attacking && CurrentWeapon != null && !CurrentWeapon.CanWalk) {
                        if(CurrentWeapon.CanStrafe) {
                            return MovementState.Strafing;
                        } else {
                            return MovementState.Standing;
                        }
                    } else if(!IsOnGround) {
                        allowFallJump = true;
                        return MovementState.Falling;
                    }
                    
                    // Down mounts a ladder or crouches in the same way as in Standing.
                    if(Input.IsAttemptingMoveDown) {
                        if((GlobalShare.World.GetTileType(new Vector2(PositionF.X, PositionF.Y + HalfHeight + 1)) & TileType.Ladder) > 0) {
                            int x = (int)(Position.X / 16) * 16 + 8;
                            PositionF.X = x;
                            PositionF.Y += HalfHeight + 1;
                            ladderMount = true;
                            return MovementState.Climbing;
                        } else if(!IsInSand && !IsInSludge && !IsInOil && !IsInLava && !IsInBlood) {
                            return MovementState.Crouch;
                        }
                    }
                    
                    // Slide, dash and jump are tried in that order, and a CanDash result enters
                    // the BackDash state.
                    if(AttemptSlide()) {
                        return MovementState.Sliding;
                    } else if(CanDash) {
                        return MovementState.BackDash;
                    } else if(CanJump) {
                        return MovementState.Jumping;
                    }

                    // Footstep sounds fire on the first frame of animation frames 3 and 11 for one
                    // sound and 7 and 15 for the other, only in two room templates matched by id.
                    // The frame checks apply to whichever animation is current.
                    if(
                       (CurrentAnimation.CurrentFrame == 3 && CurrentAnimation.IsNewFrame) ||
                       (CurrentAnimation.CurrentFrame == 11 && CurrentAnimation.IsNewFrame)
                    ) {
                        if(GlobalShare.World.CurrentRoom.Template.Id == 15 || GlobalShare.World.CurrentRoom.Template.Id == 700166) {
                            SoundHelper.Play(SoundNames.SNOWSTEP_01, 0.06f, Utility.RandomBetween(0.3f, 0.65f));
                        }
                    } else if(
                        (CurrentAnimation.CurrentFrame == 7 && CurrentAnimation.IsNewFrame) ||
                        (CurrentAnimation.CurrentFrame == 15 && CurrentAnimation.IsNewFrame)
                    ) {
                        if(GlobalShare.World.CurrentRoom.Template.Id == 15 || GlobalShare.World.CurrentRoom.Template.Id == 700166) {
                            SoundHelper.Play(SoundNames.SNOWSTEP_02, 0.06f, Utility.RandomBetween(0.3f, 0.65f));
                        }
                    }
                    
                    // Walk speed eases from last frame's speed toward the input speed by
                    // acceleration per frame, and a reversal zeroes it first. With an acceleration
                    // of 0.5 and a target of 2, speed goes 0.5, 1.0, 1.5, 2.0 and holds. With no
                    // input it steps back toward 0, and the state ends once both the target and
                    // the speed are 0.
                    float attemptedSpeed = GetAttemptedHorizontalSpeed();
                    
                    Velocity.X = LastVelocity.X;
                    
                    if(attemptedSpeed == 0 && Velocity.X == 0) {
                        return MovementState.Standing;
                    }
                    
                    if((attemptedSpeed < 0 && Velocity.X > 0) ||
                       (attemptedSpeed > 0 && Velocity.X < 0)) {
                        Velocity.X = 0;
                    }
                    if(attemptedSpeed > Velocity.X) {
                        Velocity.X += acceleration;
                        if(Velocity.X > attemptedSpeed) {
                            Velocity.X = attemptedSpeed;
                        }
                    } else if(attemptedSpeed < Velocity.X) {
                        Velocity.X -= acceleration;
                        if(Velocity.X < attemptedSpeed) {
                            Velocity.X = attemptedSpeed;
                        }
                    }
                    // Thick media scale the whole velocity by 0.7 on each frame, vertical speed
                    // included.
                    if(IsInSand || IsInSludge || IsInOil || IsInLava || IsInBlood) {
                        Velocity *= 0.7f;
                    }
                    
                    // A change of Facing since the previous frame starts the turn animation with
                    // Play(true). When the turn finishes, run-begin plays, and the check at the
                    // top of this case later hands it to the run loop.
                    if(CurrentAnimation == animation_turn) {
                        if(CurrentAnimation.IsFinished) {
                            CurrentAnimation = animation_run_begin;
                            CurrentAnimation.Play();
                        }
                    } else {
                        if(Facing != FacingPrevious) {
                            CurrentAnimation = animation_turn;
                            CurrentAnimation.Play(true);
                        }
                    }

                    break;
                    
                case MovementState.WallSlide:
                
                    // WallSlide ends on ground, in water or when AttemptWallSlide fails, and then
                    // prefers a wall jump over a ledge grab.
                    if(CurrentAnimation == animation_wallslide_trans && CurrentAnimation.IsFinished) {
                        PlayAnimation(animation_wallslide, false);
                    }
                
                    if(IsOnGround) {
                        return MovementState.Standing;
                    } else if(IsInWater) {
                        return MovementState.Swimming;
                    }

                    if(!AttemptWallSlide()) {
                        return MovementState.Falling;
                    }
                    
                    if(CanWallJump) {
                        return MovementState.WallJump;
                    } else if(AttemptLedgeGrab()) {
                        return MovementState.Hanging;
                    }
                    
                    // The slide needs the direction of the facing side held. Pressing the other
                    // way or letting go falls off the wall and sets allowFallJump, so a jump is
                    // still possible.
                    if(Facing == Direction.Left) {
                        if(Input.IsAttemptingMoveRight || !Input.IsAttemptingMoveLeft) {
                            allowFallJump = true;
                            return MovementState.Falling;
                        }
                    } else {
                        if(Input.IsAttemptingMoveLeft || !Input.IsAttemptingMoveRight) {
                            allowFallJump = true;
                            return MovementState.Falling;
                        }
                    }

                    // Slide speed down the wall is set straight to 1.3 each frame.
                    Velocity.Y = 1.3f;
                    
                    // lastSlideFXpos holds a Y position in this state but an X position in
                    // BackDash and Sliding. A dust puff is placed every 3 px of descent, 10 px
                    // below centre: 5 px right of centre with an extra RandomBetween(0, 2) when
                    // facing Left, otherwise 3 px left with RandomBetween(-2, 0).
                    if(Position.Y - lastSlideFXpos > 3.0f) {
                        lastSlideFXpos = (int)Position.Y;
                        int fx = (int)Position.X + (Facing == Direction.Left ? 5 : -3);
                        fx += Facing == Direction.Left ? Utility.RandomBetween(0, 2) : Utility.RandomBetween(-2, 0);
                        GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(fx, Position.Y + 10f));
                    }
                    
                    break;
                    
                case MovementState.WallJump:
                
                    // While the wall-jump animation plays, every frame returns WallJump at once,
                    // so no velocity is written. When it finishes, the horizontal jump animation
                    // starts, dust is added and the arc steps below run.
                    if(CurrentAnimation == animation_walljump) {
                        if(CurrentAnimation.IsFinished) {
                            PlayAnimation(animation_jump_horz, false);
                            AddGroundDust();
                        } else {
                            return MovementState.WallJump;
                        }
                    }
                    
                    // After groundHitMinWait of state time, another wall jump, a flip or a
                    // parachute can take over. For a new wall jump, ChangeState is called with
                    // Falling before WallJump is returned.
                    if(ElapsedStateTime > groundHitMinWait) {
                        if(CanWallJump) {
                            ChangeState(MovementState.Falling);
                            return MovementState.WallJump;
                        } else if(Stats.HasFlip && CanJump) {
                            return MovementState.Flipping; 
                        } else if(AttemptParachute()) {
                            return MovementState.Parachuting;
                        }
                    }
                
                    if(IsHeadTouching()) {
                        return MovementState.Falling;
                    }
                  
                    // The pull on JumpVelocityY shrinks by 0.01 per frame but stops at 0.3 rather
                    // than Jumping's 0.12, so with the same starting values the rise ends sooner
                    // than in a normal jump.
                    if(JumpDecrementY > 0.3f) {
                        JumpDecrementY -= 0.01f;
                    }
                    
                    JumpVelocityY += JumpDecrementY;
                   
                    // jumpVelocityX eases by 0.1 per frame toward WalkSpeed in the facing
                    // direction. Facing Left with 3.0 and a WalkSpeed of 2, it takes 10 frames to
                    // get down to 2.
                    if(Facing == Direction.Left && jumpVelocityX > GameSettings.WalkSpeed) {
                        jumpVelocityX -= 0.1f;
                    } else if(Facing == Direction.Right && jumpVelocityX < -GameSettings.WalkSpeed) {
                        jumpVelocityX += 0.1f;
                    }

                    // 4 frames at 150ms, state should change before that
                    if(ElapsedStateTime >= 0.6f) {
                        return MovementState.Falling;
                    }
                    
                    // Unlike Jumping, X comes from jumpVelocityX rather than from the input.
                    Velocity.Y += JumpVelocityY;
                    Velocity.X = jumpVelocityX;

                    break;
            }

            // Reached when no case returned, so the state stays the same for the next frame.
            return Movement;
        }
    }
}
