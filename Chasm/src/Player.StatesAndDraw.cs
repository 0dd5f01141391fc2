/*
 * Runs the player's movement state machine and draws the player each frame. ChangeState is the
 * entry point: it clears hit collisions, resets the state timer and stores the old state in
 * LastMovement. It then calls ExitState, which cleans up after the old state, and EnterState,
 * which sets up the new one. Several states pair their setup and cleanup across the two switches;
 * for example, Crouch and Sliding shrink the body on entry and restore standing size on exit. Draw
 * stacks the shadow, liquid overlay, status outline, damage-flash shader, body, weapon, hand items
 * and the item-reveal sprite, restarting the sprite batch whenever it changes shader.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Scripting.Attributes;

using Chasm.Graphics;
using Chasm.Gameplay;
using Chasm.Gameplay.Weapons;

namespace Chasm
{
	public partial class Player : Body
	{
        /// <summary>
        /// LastMovement is captured before ExitState and EnterState run, so ExitState still sees
        /// the old state in Movement and EnterState can branch on where the player came from.
        /// Changing to the current state re-runs both the exit and the entry logic.
        /// </summary>
        public void ChangeState(MovementState newState)
        {
            // Clears the collisions HitRegister holds for this player so the new state starts
            // without them.
            HitRegister.ResetCollisions(this);

            this.ElapsedStateTime = 0f;
            this.LastMovement = this.Movement;

            this.ExitState(newState);
            this.EnterState(newState);
        }

		/// <summary>
		/// Movement is assigned first, so the switch and the shared Jumping/Flipping case see the
		/// new state. Many cases restart their animation and refill CanDoubleJump or CanParachute.
		/// </summary>
		private void EnterState(MovementState newState)
		{
            Movement = newState;

            switch (this.Movement)
			{
				case MovementState.EndingLay:
					this.PlayAnimation(animation_endinglay, false);
					break;

				case MovementState.Saving:
					this.PlayAnimation(animation_kneel, false);
					break;
					
				case MovementState.IntroWait:
					this.PlayAnimation(animation_sitting_sleeping, false);
					break;

				// Starts from the last velocity, then replaces X with 0.8 × WalkSpeed pointing
				// away from Facing. For example, facing right with WalkSpeed 1.5 gives X = -1.2.
				case MovementState.BackDash:
					CancelAttack();
					this.lastSlideFXpos = 0;
					this.jumpTime = 0f;
					this.Velocity = LastVelocity;
					
					this.PlayAnimation(animation_backdash_prep, false);
					this.Velocity.X = this.Facing == Direction.Right ? -GameSettings.WalkSpeed : GameSettings.WalkSpeed;
					this.Velocity.X *= 0.8f;

					
					// The jump dust only appears on solid ground outside sand, sludge, oil, lava
					// and blood. A GroundHitPoint of Vector2.Zero is treated as no contact point
					// and skips the effect.
					if (this.IsOnGround)
					{
						SoundHelper.Play(SoundNames.JUMP, 0.3f, welsalor.common.Utility.RandomBetween(0.3f, 0.5f));
						
						if (!this.IsInSand
							&& !this.IsInSludge
							&& !this.IsInOil
							&& !this.IsInLava
							&& !this.IsInBlood)
						{
							// When the player stands on a ridden prop, the ride controller is
							// passed to the effect manager along with the position.
							if (StandingPlatformInfo.IsProp && StandingPlatformInfo.RideController != null && StandingPlatformInfo.RideController.ContainsRider(this))
							{
								if (GroundHitPoint != Vector2.Zero)
								{
									GlobalShare.World.AnimatedEffectManager.Add(
										AnimatedEffectType.Jump,
										new Vector2(GroundHitPoint.X, this.Position.Y + this.HalfHeight + 1f),
										StandingPlatformInfo.RideController);
								}
							}
							else
							{
								if (GroundHitPoint != Vector2.Zero)
								{
									GlobalShare.World.AnimatedEffectManager.Add(
										AnimatedEffectType.Jump,
										new Vector2(GroundHitPoint.X, this.Position.Y + this.HalfHeight + 1f));
								}
							}
						}
					}
					break;

				// Wall and platform collision are switched off here; the CanaryTransport exit case
				// switches both back on and clears IgnoreInput.
				case MovementState.CanaryTransport:
					this.PlayAnimation(animation_canarytransport, false);
					IgnoreWalls = true;
					IgnorePlatforms = true;
					break;

				case MovementState.Climbing:
					this.CanDoubleJump = true;
					this.CanParachute = true;
					this.ladderDismount = false;
					// ladderMount chooses the ladder_off animation, played with true as the second
					// argument, instead of ladder_idle; the Climbing exit case clears ladderMount.
					if (this.ladderMount)
					{
						this.PlayAnimation(animation_ladder_off, true);
					}
					else
					{
						this.PlayAnimation(animation_ladder_idle, false);
					}
					break;

				case MovementState.Crouch:
					// Uses the crouch body size, which the Crouch exit case restores to standing
					// size. Coming from Crouch or Sliding skips the crouch-down animation because
					// the body is already low.
					this.ChangeBodySize(bodySizeCrouch.X, bodySizeCrouch.Y);
					if (this.LastMovement == MovementState.Crouch || this.LastMovement == MovementState.Sliding)
					{
						this.PlayAnimation(animation_crouch_idle, false);
					}
					else
					{
					this.PlayAnimation(animation_crouch, false);
					}
					break;

				// The death animation depends on being in water. The upward -3 knockback kick is
				// applied only outside water.
				case MovementState.Dead:
					if (this.IsInWater)
					{
						this.PlayAnimation(animation_death_water, false);
					}
					else
					{
						this.PlayAnimation(animation_death_fall, false);
					}
					
					GlobalShare.World.StrobeManager.Add(ColorPalette.Blood_1);
					
					this.Kill();
					
					if (!this.IsInWater)
					{
						this.knockbackVelocity.Y = -3f;
					}
					// Faces the player toward the side the hit came from: knockbackLeft gives
					// Direction.Right.
					this.Facing = knockbackLeft ? Direction.Right : Direction.Left;
					break;

				case MovementState.Digging:
					this.PlayAnimation(animation_idle, false);
					break;

				case MovementState.Divekick:
					// Directional input at the moment of entry picks the 45-degree or the straight
					// dive kick, and diveKickStraight keeps that choice.
					if (this.Input.IsAttemptingMoveLeft || this.Input.IsAttemptingMoveRight)
					{
						this.PlayAnimation(animation_divekick45, false);
						this.diveKickStraight = false;
					}
					else
					{
						this.PlayAnimation(animation_divekick, false);
						this.diveKickStraight = true;
					}
					break;

				case MovementState.DoorEntering:
					// Input is blocked for the door animation; the DoorEntering and DoorExiting
					// exit cases lift the block.
					this.PlayAnimation(animation_door_enter, false);
					GlobalShare.IgnoreInput = true;
					break;
				
				case MovementState.DoorExiting:
					this.PlayAnimation(animation_door_exit, false);
					GlobalShare.IgnoreInput = true;
					break;

				case MovementState.Elevator:
					this.PlayAnimation(animation_elevator, false);
					break;

				case MovementState.Falling:
					// fallStartY records the height where the fall began. fallVelocityModifier
					// becomes 1 only when leaving ground by sliding or walking, or after an
					// airborne knockback.
					this.fallIncrementalChange = 0f;
					this.fallVelocityModifier = 0f;
					this.fallStartY = this.Position.Y;
					
					if (this.LastMovement == MovementState.Sliding
						|| this.LastMovement == MovementState.Walking
						|| (this.LastMovement == MovementState.KnockedBack && this.knockbackAirborne))
					{
						this.fallVelocityModifier = 1f;
					}
					
					// A horizontal jump flows into the horizontal fall transition. Both
					// transitions are reset in the Falling exit case so the next fall replays them
					// from the start.
					if (this.LastMovement == MovementState.Jumping && this.horzJump)
					{
						this.PlayAnimation(animation_fallhorztran, false);
					}
					else
					{
						this.PlayAnimation(animation_falltran, false);
					}
					break;

				case MovementState.Jumping:
				case MovementState.Flipping:
					// horzJump is true whenever any horizontal movement is being attempted at
					// takeoff.
					this.IgnoreJumpInput = false;
					if (this.GetAttemptedHorizontalSpeed() != 0)
					{
						this.horzJump = true;
					}
					else
					{
						this.horzJump = false;
					}

					// Base jump values for Jumping; Flipping replaces them below with a weaker
					// -3.75 and a decrement of 0.27.
					this.JumpVelocityY = -4.5f;
					this.JumpDecrementY = 0.26f;
					
					this.jumpTime = 0f;
					// Carried horizontal speed is raised to at least WalkSpeed in its own
					// direction. With WalkSpeed 1.5, 0.5 becomes 1.5 and -0.2 becomes -1.5, while
					// 0 and speeds already at or above walk speed are kept.
					this.Velocity = this.LastVelocity;
					if (this.Velocity.X < 0f && this.Velocity.X > -GameSettings.WalkSpeed)
					{
						this.Velocity.X = -GameSettings.WalkSpeed;
					}
					else if (this.Velocity.X > 0f && this.Velocity.X < GameSettings.WalkSpeed)
					{
						this.Velocity.X = GameSettings.WalkSpeed;
					}
					else
					{
						this.Velocity.X = this.LastVelocity.X;
					}
					// A vertical jump keeps only 80% of the carried horizontal speed, so 1.5
					// becomes 1.2.
					if (!this.horzJump)
					{
						this.Velocity.X *= 0.8f;
					}

					// Records whether the jump began inside any slowing liquid.
					this.jumpStartedInSludge = this.IsInOil || this.IsInSand || this.IsInSludge || this.IsInLava || this.IsInBlood;

					// Flipping uses up the double jump and gets a higher-pitched jump sound.
					if (this.Movement == MovementState.Flipping)
					{
						this.PlayAnimation(animation_flip, false);
						this.CanDoubleJump = false;
						this.JumpVelocityY = -3.75f;
						this.JumpDecrementY = 0.27f;
						SoundHelper.Play(SoundNames.JUMP, 0.3f, welsalor.common.Utility.RandomBetween(0.6f,0.8f));
					}
					else if (this.Movement == MovementState.Jumping)
					{
						this.PlayAnimation(this.horzJump ? this.animation_jump_horz : this.animation_jump, false);
						SoundHelper.Play(SoundNames.JUMP, 0.3f, welsalor.common.Utility.RandomBetween(0.3f, 0.5f));
						
						if (this.IsOnGround)
						{
							if (!this.IsInSand && !this.IsInSludge && !this.IsInOil && !this.IsInLava && !this.IsInBlood)
							{
								this.AddGroundDust();
								
								if (StandingPlatformInfo.IsProp && StandingPlatformInfo.RideController != null && StandingPlatformInfo.RideController.ContainsRider(this))
								{
									if (GroundHitPoint != Vector2.Zero)
									{
										GlobalShare.World.AnimatedEffectManager.Add(
											AnimatedEffectType.Jump,
											new Vector2(GroundHitPoint.X, this.Position.Y + this.HalfHeight + 1f),
											StandingPlatformInfo.RideController);
									}
								}
								else
								{
									if (GroundHitPoint != Vector2.Zero)
									{
										GlobalShare.World.AnimatedEffectManager.Add(
											AnimatedEffectType.Jump,
											new Vector2(GroundHitPoint.X, this.Position.Y + this.HalfHeight + 1f));
									}
								}
							}
						}
					}
					break;

				case MovementState.GetSpecialItem:
					this.PlayAnimation(animation_getitem, false);
					break;

				case MovementState.Grabbed:
					this.PlayAnimation(animation_tangled, false);
					break;

				case MovementState.Tangled:
					this.PlayAnimation(animation_tangled, false);
					break;

				// Hanging refills both air abilities; the Hanging exit case detaches the player
				// from the ledge's ride controller when the ledge is a prop.
				case MovementState.Hanging:
					this.PlayAnimation(animation_hang, false);
					this.CanDoubleJump = true;
					this.CanParachute = true;
					break;

				case MovementState.HardLanding:
					this.PlayAnimation(animation_hardland, false);
					SoundHelper.Play(SoundNames.LAND, 1.0f);
					break;

				case MovementState.KnockedBack:
					// The animation is chosen by priority: airborne hit, then water hit, then
					// ground hit.
					CancelAttack();
					
					if (this.knockbackAirborne)
					{
						this.PlayAnimation(animation_hit_air, false);
					}
					else if (this.IsInWater)
					{
						this.PlayAnimation(animation_hit_water, false);
					}
					else
					{
						this.PlayAnimation(animation_hit, false);
					}
					
					this.groundHitWait = 0.0f;
					
					// The knockback pushes 1.5 toward the knockbackLeft side and -3 vertically.
					this.knockbackVelocity = new Vector2(this.knockbackLeft ? -1.5f : 1.5f, -3f);
					break;

				case MovementState.OpenChest:
					this.PlayAnimation(animation_chestopen, false);
					break;

				case MovementState.Parachuting:
					SoundHelper.PlayPositional(SoundNames.PARACHUTE, this.Position, 0.6f, 0.3f, 400f);
					this.PlayAnimation(animation_parachuteopen, false);
					// CanParachute is refilled only by entering Climbing, Hanging, Standing,
					// Swimming or Walking.
					this.CanParachute = false;
					break;

				case MovementState.Pushing:
					this.PlayAnimation(animation_push, false);
					break;

				case MovementState.Sitting:
					// The Sitting exit case releases input only when the save variable
					// outpost_summoned is true.
					GlobalShare.IgnoreInput = true;
					this.PlayAnimation(this.animation_sitdown, false);
					
					break;
				case MovementState.Sleeping:
					// Restores GlobalShare.LocalPlayer's HP to its maximum, not necessarily this
					// instance's HP.
					GlobalShare.LocalPlayer.HPCurrent = GlobalShare.LocalPlayer.HPMax;
					this.PlayAnimation(animation_sitting_sleeping, false);
					break;
				case MovementState.Sliding:
					// The slide uses the crouch body size, and the Sliding exit case restores
					// standing size. lastSlideFXpos is reset here, as in BackDash and WallSlide.
					this.ChangeBodySize(bodySizeCrouch.X, bodySizeCrouch.Y);
					this.PlayAnimation(animation_slide_trans, false);
					this.lastSlideFXpos = 0;
					SoundHelper.Play(SoundNames.SLIDE_01, 0.2f, 0f);
					SoundHelper.Play(SoundNames.SLIDE_02, 0.1f, -0.35f);
					break;

				case MovementState.Standing:
					this.PlayAnimation(animation_idle, false);
					this.CanDoubleJump = true;
					this.CanParachute = true;
					// idleLongWait is refilled to idleLongWaitMax on every entry to Standing.
					this.idleLongWait = idleLongWaitMax;
					break;

				case MovementState.Swimming:
					this.CanDoubleJump = true;
					this.CanParachute = true;
					this.strokeVelocity = 0f;
					
					// Landing from a fall or a parachute splashes at the row snapped down to a
					// multiple of 16. For example, Y = 37.4 gives (int)37 / 16 = 2, and 2 × 16 =
					// 32.
					if (this.LastMovement == MovementState.Falling || this.LastMovement == MovementState.Parachuting)
					{
						GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Watersplash, new Vector2(this.Position.X, (int)this.Position.Y / 16 * 16));
						GlobalShare.World.ParticleManager.AddSplashEffect(new Vector2(this.Position.X, (int)this.Position.Y / 16 * 16), welsalor.common.Utility.RandomBetween(5,10));
					}
					
					SoundHelper.Play(SoundNames.SWIM_DIVE, 0.3f, 0.3f);

					// Only 30% of the incoming velocity survives entry into the water.
					this.Velocity = this.LastVelocity;
					this.Velocity *= 0.3f;
					
					// A snorkel switches to the masked swim animation.
					if (Stats.HasSnorkel)
					{
						this.PlayAnimation(this.animation_swim_idle_mask, false);
					}
					else
					{
					this.PlayAnimation(this.animation_swim_idle, false);
					}
					break;

				case MovementState.WallSlide:
					this.Velocity.X = 0f;
					this.CanDoubleJump = true;
					this.lastSlideFXpos = 0;
					this.PlayAnimation(this.animation_wallslide_trans, false);
					break;

				case MovementState.WallJump:
					this.CanDoubleJump = true;
					this.JumpVelocityY = -5.5f;
					this.JumpDecrementY = 0.26f;
					this.jumpTime = 0f;
					// Faces away from the wall according to wallJumpRight and launches at twice
					// WalkSpeed horizontally. The -5.5 vertical start is stronger than a normal
					// jump's -4.5.
					this.Facing = this.wallJumpRight ? Direction.Right : Direction.Left;
					this.jumpVelocityX = this.Facing == Direction.Right ? GameSettings.WalkSpeed : -GameSettings.WalkSpeed;
					this.jumpVelocityX *= 2f;
					SoundHelper.Play(SoundNames.LAND, 0.6f, 0.4f);
					this.PlayAnimation(this.animation_walljump, false);
					break;

				case MovementState.Walking:
					// EnableEndingSlowdown plays the plain walk instead of the run start;
					// horizontal velocity carries over from the previous state.
					if (EnableEndingSlowdown)
					{
						this.PlayAnimation(this.animation_walk, false);
					}
					else
					{
						this.PlayAnimation(this.animation_run_begin, false);
					}
					this.CanDoubleJump = true;
					this.CanParachute = true;
					this.Velocity.X = this.LastVelocity.X;
					break;

				case MovementState.Warping:
					// The Warping exit case resets both warp animations and clears
					// GlobalShare.IgnoreInput.
					this.IgnoreUserInput(true);
					this.PlayAnimation(this.animation_warp, false);
					break;
			}
		}

		/// <summary>
		/// ExitStateCallback fires on every exit, before the per-state cleanup. The switch reads
		/// Movement, which still holds the outgoing state, while newState lets a case depend on the
		/// destination.
		/// </summary>
		private void ExitState(MovementState newState)
		{
            if (this.ExitStateCallback != null)
                this.ExitStateCallback();

			switch (this.Movement)
			{
				case MovementState.CanaryTransport:
					IgnorePlatforms = false;
					IgnoreWalls = false;
					GlobalShare.IgnoreInput = false;
					break;

				case MovementState.Climbing:
					this.ladderMount = false;
					break;

				case MovementState.Crouch:
					this.ChangeBodySize(bodySizeStand.X, bodySizeStand.Y);
					break;

				case MovementState.DoorExiting:
					GlobalShare.IgnoreInput = false;
					break;
					
				case MovementState.DoorEntering:
					GlobalShare.IgnoreInput = false;
					break;

				case MovementState.Falling:
					this.animation_fallhorztran.Reset();
					this.animation_falltran.Reset();
					break;

				case MovementState.GetSpecialItem:
					// Unfreezes the world and restores input once the item reveal ends.
					GlobalShare.FreezeWorld = false;
					GlobalShare.IgnoreInput = false;
					break;

				case MovementState.Hanging:
					if (this.LedgeGrabPlatform.IsProp && this.LedgeGrabPlatform.RideController != null)
					{
						this.LedgeGrabPlatform.RideController.RemoveRider(this);
					}
					break;
					
				case MovementState.OpenChest:
					GlobalShare.IgnoreInput = false;
					
					// Notes open in the readable menu here; Draw's chest branch skips their status
					// message.
					if (fancyItemReceived.Type == ItemType.Note)
						GlobalShare.Menus.ShowReadable(fancyItemReceived);
					break;

				case MovementState.Sliding:
					this.ChangeBodySize(bodySizeStand.X, bodySizeStand.Y);
					break;

				case MovementState.Sleeping:
				case MovementState.Sitting:
					if (GlobalShare.WorldSaveState.GetBoolVarible("outpost_summoned"))
					{
						GlobalShare.IgnoreInput = false;
					}
					break;

				case MovementState.Swimming:
					// Leaving water by jumping gets a splash, particles and a higher-pitched dive
					// sound; other exits from Swimming do nothing here.
					if (newState == MovementState.Jumping)
					{
						GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.WatersplashOut, new Vector2(this.Position.X, (int)this.Position.Y / 16 * 16));
						GlobalShare.World.ParticleManager.AddSplashEffect(new Vector2(this.Position.X, (int)this.Position.Y / 16 * 16),welsalor.common.Utility.RandomBetween(2,4));	
						SoundHelper.Play(SoundNames.SWIM_DIVE, 0.3f, 0.6f);
						
					}
					break;
				case MovementState.Standing:
					this.Shortcircuit();
					break;
				case MovementState.Tangled:
					this.ResetInput();
					break;
                case MovementState.Warping:
                    this.animation_warp.Reset();
                    this.animation_warp_in.Reset();
                    GlobalShare.IgnoreInput = false;
                    break;
			}
		}

		/// <summary>
		/// Nothing is drawn when invisible. Later layers are drawn on top of earlier ones.
		/// </summary>
		public void Draw(SpriteBatch sb)
		{
			if (!IsVisible)
				return;
			
			if (this.IsOnGround)
			{
				// A 40%-alpha shadow is drawn at the feet only while grounded, centred by the
				// origin (7, 2).
				sb.Draw(
					this.shadow.Wrap.Texture,
					new Vector2(this.Position.X, this.Position.Y + this.HalfHeight + 1f),
					this.shadow.SrcRect,
					Color.White * 0.4f,
					0f,
					new Vector2(7f, 2f),
					1f,
					SpriteEffects.None,
					0f);
			}

			// At most one liquid overlay is drawn, all at quicksandPosition, in the priority sand,
			// sludge, blood, oil, lava.
			if (this.IsInSand)
            {
				this.quicksandAnimation.Draw(sb, this.quicksandPosition, false, 0f, Color.White);
			}
			else if (this.IsInSludge)
			{
				this.sludgeAnimation.Draw(sb, this.quicksandPosition, false, 0f, Color.White);
			}
			else if (this.IsInBlood)
			{
				this.boilingbloodAnimation.Draw(sb, this.quicksandPosition, false, 0f, Color.White);
			}
			else if (this.IsInOil)
			{
				this.oilAnimation.Draw(sb, this.quicksandPosition, false, 0f, Color.White);
			}
			else if (this.IsInLava)
			{
				this.lavaAnimation.Draw(sb, this.quicksandPosition, false, 0f, Color.White);
			}
				
			// num is the flicker frequency and num2 caps the blend. Outside invincibility the
			// target colour is white, so toColor stays white.
			Color color = Color.White;
			float num = 13f;
			float num2 = 1f;
			if (this.IsInvincible && this.Movement != MovementState.Dead && this.Movement != MovementState.KnockedBack)
			{
				color = ColorPalette.UIWhite * 0.5f;
				num = 15f;
			}

            // Ensures a GameTime exists before the sine-based pulses below read TotalGameTime.
            if (ChasmGame.GameTime == null)
                ChasmGame.GameTime = new GameTime();
			
			// With invincibility at t = 0.1 s, |sin(1.5)| is about 0.997, so toColor is almost
			// fully the half-alpha UIWhite.
			float num3 = Math.Abs((float)Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * (double)num));
			Color toColor = Color.Lerp(Color.White, color, Math.Min(num3, num2));

			bool doOutlineDraw = true;
			// Stun on its own draws the goop stamp further down instead of an outline.
			if (StatusEffects.ActiveCount == 1 && StatusEffects.Contains(StatusEffectType.Stunned))
			{
				doOutlineDraw = false;
			}

			// status effect outline:
			if (drawPlayer || drawWeapon)
			{
				if (doOutlineDraw && StatusEffects.ActiveCount > 0)
				{
					// Pulses at 3 radians per second; the outline alpha multiplier therefore runs
					// from 0.5 to 1.5.
					float p2 = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 12d / 4d));

					Color statusColor = Color.White;

					// The first match wins, so Poisoned status outranks every status effect.
					if (Status == PlayerStatus.Poisoned)
						statusColor = ColorPalette.StatusEffect_Poisoned;
					else if (StatusEffects.Contains(StatusEffectType.Experience))
						statusColor = ColorPalette.StatusEffect_Learning;
					else if (StatusEffects.Contains(StatusEffectType.Protection))
						statusColor = ColorPalette.StatusEffect_Protection;
					else if (StatusEffects.Contains(StatusEffectType.Fortune))
						statusColor = ColorPalette.StatusEffect_Fortune;
					else if (StatusEffects.Contains(StatusEffectType.SlowTime))
						statusColor = ColorPalette.StatusEffect_SlowTime;
					else if (StatusEffects.Contains(StatusEffectType.Sight))
						statusColor = ColorPalette.StatusEffect_MagicalSight;
					else if (StatusEffects.Contains(StatusEffectType.Speed))
						statusColor = ColorPalette.StatusEffect_Speed;
					else if (StatusEffects.Contains(StatusEffectType.Poison))
						statusColor = ColorPalette.StatusEffect_Poisoned;
					else if (StatusEffects.Contains(StatusEffectType.StatBuff))
						statusColor = ColorPalette.StatusEffect_Strength;

					// The outline shader needs the atlas size and source rectangle of the
					// animation being outlined: the weapon's player animation when drawWeapon is
					// set, otherwise the player's own.
					var anim = drawWeapon ? CurrentWeapon.CurrentPlayerAnimation : CurrentAnimation;
					GlobalShare.World.SetupOutlineShader(
						statusColor * (0.5f + p2),
						new Vector2((float)anim.Info.AtlasTexture.Wrap.Texture.Width, (float)anim.Info.AtlasTexture.Wrap.Texture.Height),
						anim.SourceRect);

					sb.StartAdditive(GlobalShare.OutlineEffect);

					if (drawPlayer)
					{
						CurrentAnimation.Draw(
							sb,
							new Vector2(this.Position.X, this.Position.Y + this.HalfHeight + 1f),
							Facing == Direction.Left,
							0,
							toColor);
					}
					else
					{
						CurrentWeapon.DrawPlayerAnimation(sb, toColor);
					}

					sb.EndAdditive();
				}
			}

			// knockback flash:
			if (showDamageFlash > 0.25 && GlobalShare.ColorizeEffect != null)
			{
				// Above 0.36 and between 0.25 and 0.29 the flash uses the dark blood1, while
				// between 0.29 and 0.36 it uses Blood_1. For example, 0.3 gives Blood_1 and 0.27
				// gives blood1.
				Color color2 = ColorPalette.Blood_2;

				Color blood1 = new Color(50, 30, 50);

				if (showDamageFlash > 0.36)
					color2 = blood1;
				else if (showDamageFlash > 0.29)
					color2 = ColorPalette.Blood_1;
				else
					color2 = blood1;

				GlobalShare.World.SetupColorizeShader(color2, 0.15f, -0.5f, 1f, true);
				// The batch is restarted with ColorizeEffect so the body and weapon drawn next are
				// tinted.
				sb.End();
				sb.Begin(
					SpriteSortMode.Deferred,
					BlendState.AlphaBlend,
					SamplerState.PointClamp,
					null,
					null,
					GlobalShare.ColorizeEffect,
					GlobalShare.CurrentMatrix);
			}

			// draw the player:
			if (drawPlayer)
			{
				CurrentAnimation.Draw(
					sb,
					new Vector2(this.Position.X, this.Position.Y + this.HalfHeight + 1f),
					Facing == Direction.Left,
					0,
					toColor);
			}
			
			// draw CurWeapon
			if (drawWeapon)
			{
				CurrentWeapon.Draw(sb, toColor);
			}

			// Held items in either hand are drawn after the body and weapon.
			if (WeaponHand.IsDrawable)
                WeaponHand.DrawItem(sb);

            if (ItemHand.IsDrawable)
                ItemHand.DrawItem(sb);
			
			if (GlobalShare.Godmode)
			{
				// The godmode halo shows only while standing or walking with the HUD on. It bobs
				// by (int)(p2 × 2) pixels, and its X offset of -4 or -6 follows Facing.
				if (this.Movement == MovementState.Standing ||
					this.Movement == MovementState.Walking)
				{
					if (GlobalShare.ShowHUD)
					{
						float p2 = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 12d / 4d));

						sb.Draw(
							Database.TextureAtlas["Entity/Player/player_godmodehalo"].Wrap.Texture,
							new Vector2(
								this.Position.X + (this.Facing == Direction.Right ? -4 : -6),
								this.Position.Y - 23 + (int)(p2*2)),
							Database.TextureAtlas["Entity/Player/player_godmodehalo"].SrcRect,
							Color.White);
					}
				}
			}

			// knockback flash:
			if (showDamageFlash > 0f)
			{
				// Any positive flash restarts the batch without an effect. This also runs for
				// values up to 0.25, where no colorize shader was set.
				sb.End();
				sb.Begin(
					SpriteSortMode.Deferred,
					BlendState.AlphaBlend,
					SamplerState.PointClamp,
					null,
					null,
					null,
					GlobalShare.CurrentMatrix);
			}

            // Mind control stamp animation:
			if ((IsAlive) && StatusEffects.Contains(StatusEffectType.Stunned))
			{
				// The stun goop bobs quickly, at 35 radians per second, by up to two pixels.
				float mindGoop = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 35));
	
				this.animation_tangledgoop.Draw(
					sb,
					new Vector2(this.Position.X, this.Position.Y + 8 + (int)(mindGoop * 2)),
					Facing == Direction.Left,
					0,
					toColor);
			}

			// special item fancy circle thing
			if (Movement == MovementState.GetSpecialItem)
			{
				// Frame 0 draws nothing. Frames 1 to 4 raise the item sprite by 8, 25, 30 and 28
				// pixels, and any later frame draws it at the player's Y.
				if (animation_getitem.CurrentFrame > 0)
				{
					Vector2 pos = new Vector2(this.Position.X - 7, this.Position.Y);

					switch (animation_getitem.CurrentFrame)
					{
						case 1:
							pos.Y -= 8;
							break;
						case 2:
							pos.Y -= 25;
							break;
						case 3:
							pos.Y -= 30;

							// IsNewFrame limits the name message and the pickup sound to the first
							// tick of frame 3.
							if (this.animation_getitem.IsNewFrame)
							{
								GlobalShare.World.MessageDisplay.AddStatusMessage(fancyItemReceived.Name, true, fancyItemReceived.NameColor);
								SoundHelper.Play(SoundHelper.SoundEffectType.PickupItem);
							}
							break;
						case 4:
							pos.Y -= 28;
							break;
					}

					sb.Draw(
						fancyItemReceived.Texture.Wrap.Texture,
						pos,
						fancyItemReceived.SourceRectangle,
						Color.White);
				}

			}
			else if (Movement == MovementState.OpenChest)
			{
				// The item appears from frame 4, rising 26, 30 and 28 pixels on frames 4 to 6.
				// Frame 5's first tick plays the sound and shows the messages.
				if (animation_chestopen.CurrentFrame > 3)
				{
					Vector2 pos = new Vector2(this.Position.X - 7, this.Position.Y);

					switch (animation_chestopen.CurrentFrame)
					{
						case 4:
							pos.Y -= 26;
							break;
						case 5:
							pos.Y -= 30;

							if (animation_chestopen.IsNewFrame)
							{
								SoundHelper.Play(SoundHelper.SoundEffectType.PickupItem);

								if (fancyItemReceived.Type == ItemType.Elixir)
								{
									// Life elixirs call AddElixirMessage(true, 3) and play the hp
									// effect. Mana elixirs call AddElixirMessage(false, 2) and
									// play the mp effect.
									if (fancyItemReceived.ID.StartsWith("elixir_life"))
									{
										GlobalShare.World.MessageDisplay.AddElixirMessage(true, 3);
										GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Elixir_hp, new Vector2(this.Position.X, this.Position.Y + this.HalfHeight + 1f));
									}
									else if (fancyItemReceived.ID.StartsWith("elixir_mana"))
									{
										GlobalShare.World.MessageDisplay.AddElixirMessage(false, 2);
										GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Elixir_mp, new Vector2(this.Position.X, this.Position.Y + this.HalfHeight + 1f));
									}
								}

								if (fancyItemReceived.Type != ItemType.Note)
									GlobalShare.World.MessageDisplay.AddStatusMessage(fancyItemReceived.Name, true, fancyItemReceived.NameColor);
							}
							break;
						case 6:
							pos.Y -= 28;
							break;
					}

					sb.Draw(
						fancyItemReceived.Texture.Wrap.Texture,
						pos,
						fancyItemReceived.SourceRectangle,
						Color.White);
				}
			}

			// The debug overlay draws the slide hitbox in red while sliding, the normal HitBox in
			// blue, then DrawDebug's own output.
			if (GlobalShare.Debug)
			{
				if (Movement == MovementState.Sliding)
				{
					sb.Draw(GlobalShare.WhitePixel, slideHitBox, Color.Red * 0.2f);
				}
				sb.Draw(GlobalShare.WhitePixel, HitBox, Color.Blue * 0.5f);
                DrawDebug(sb);
			}
		}
	}
}
