/*
 * Runs three temple enemies, one ground spear guard and two floating casters, each as a state
 * machine. UpdateState is called with the frame time and returns either the current State or the
 * state to switch to. EnterState and ExitState set up animations, forces and cooldowns when a
 * state starts or ends. A per-enemy moveDelay counts down each update and gates Seek and Flee, and
 * ExitState refills it when a move state ends. Attacks step through tell, action and recover
 * animations by elapsed state time and fire projectiles through the world's projectile manager.
 */
using System;
using System.Linq;
using welsalor.common;
using welsalor.common.Debug;
using welsalor.common.Graphics;
using Chasm.Graphics;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Chasm.Gameplay
{
	/// <summary>
	/// Ground enemy that strafes toward or away from the player with a fading slide, may block
	/// incoming hits, and picks one of two lunging attacks.
	/// </summary>
	[Category("Temple")]
	public class TempleSpearGuard : Enemy
	{
		#region Fields

		/// <summary>
		/// Cooldown in seconds set on leaving Seek or Flee, except a Seek that ends far from the
		/// player, which gets 0.3.
		/// </summary>
		const float MovementDelay = 0.5f;

		Animation2D idleAnimation;
		Animation2D blockAnimation;
		Animation2D strafeAnimation;

		Animation2D swingTellAnimation;
		Animation2D swingAnimation;
		Animation2D swingRecoverAnimation;

		Animation2D stabTellAnimation;
		Animation2D stabAnimation;
		Animation2D stabRecoverAnimation;

		/// <summary>
		/// Seconds left before Seek or Flee may start again; counted down at the top of
		/// UpdateState.
		/// </summary>
		float moveDelay;
		/// <summary>
		/// Strafe speed set to 1.5 on entering Seek or Flee and reduced by 0.05 each update, so a
		/// strafe lasts about 30 updates.
		/// </summary>
		float slideForce;
		/// <summary>
		/// Lunge push added to Velocity.X each update of the attack animation, reduced by 0.95 per
		/// update and clamped at zero.
		/// </summary>
		float dashForce;

		/// <summary>
		/// X position where the last slide dust was spawned; new dust needs more than 4 pixels of
		/// travel from it.
		/// </summary>
		int lastSlideFXpos;

		/// <summary>
		/// Time since the last repeated death cry, used only during the first 0.8 seconds of Dead.
		/// </summary>
		float deathSoundElapsed;

		#endregion

		#region Properties

		protected override SoundDescription DeathSound
		{
			get { return new SoundDescription(SoundNames.TEMPLE_GUARD_DIE, 0.4f, 0f); }
		}

		#endregion

		#region Constructors

		public TempleSpearGuard()
		{
			InitializeBody(38, 48);
			DefaultState = EnemyState.Idle;
			SightRange = new Vector2(150f, 64f);
		}

		#endregion

		#region Animation

		protected override void LoadAnimations()
		{
			base.LoadAnimations();
			idleAnimation = Database.GetAnimationPooled("templeguard_spear_idle");
			blockAnimation = Database.GetAnimationPooled("templeguard_spear_block");
			strafeAnimation = Database.GetAnimationPooled("templeguard_spear_strafe");

			stabAnimation = Database.GetAnimationPooled("templeguard_spear_stab");
			stabTellAnimation = Database.GetAnimationPooled("templeguard_spear_stab_tell");
			stabRecoverAnimation = Database.GetAnimationPooled("templeguard_spear_stab_recover");

			swingAnimation = Database.GetAnimationPooled("templeguard_spear_slash");
			swingTellAnimation = Database.GetAnimationPooled("templeguard_spear_slash_tell");
			swingRecoverAnimation = Database.GetAnimationPooled("templeguard_spear_slash_recover");
			DeathAnimation = Database.GetAnimationPooled("templeguard_spear_die");
		}

		#endregion

		#region Logic

		/// <summary>
		/// True once the cooldown has reached zero or below.
		/// </summary>
		bool CanMove
		{
			get { return moveDelay <= 0.0f; }
		}

		/// <summary>
		/// Decides whether an incoming hit lands, and also marks the guard as provoked.
		/// </summary>
		protected override bool PreHitCheck
		{
			get
			{
				// Set before any early return, so even a blocked hit makes Idle react to the
				// player when out of sight range.
				HasPlayerDamaged = true;

				if (State == EnemyState.Block)
					return false;

				// Only Flee, Seek and Idle can start a block, and only when the random roll
				// passes; attacking and dead states always fall through.
				if ((State == EnemyState.Flee || State == EnemyState.Seek || State == EnemyState.Idle) && Utility.RandomBetween(0, 3) > 1)
				{
					SoundHelper.PlayPositional(SoundNames.BLOCK_METAL, Position, 0.4f, 0f, 400f);
					SoundHelper.PlayPositional(SoundNames.BLOCK_DULL, Position, 0.5f, 0.1f, 400f);
					// Block lasts 0.3 seconds and then hands back to LastState in UpdateState.
					ChangeState(EnemyState.Block);
					return false;
				}

				return !IgnoreCollisions;
			}
		}

		/// <summary>
		/// Per-update state logic; returning a value other than State asks for a change, while
		/// returning State keeps the current one.
		/// </summary>
		protected override EnemyState UpdateState(float elapsed)
		{
			// Update movement delay
			if (moveDelay > 0)
				moveDelay -= elapsed;

			// Update based on state
			switch (State)
			{
				// ---- Do Idle

				case EnemyState.Idle:
					// Checks run in order, so moving wins over attacking. For example, at an X
					// distance of 50 neither move applies and the guard attacks if CanAttackNew.
					// At 100 with the cooldown still running, it also falls through to the attack
					// check.
					if (IsPlayerInRangeNew || HasPlayerDamaged)
					{
						// Seek
						if (DistanceToPlayerXY.X >= 80 && CanMove)
							return EnemyState.Seek;

						// Flee
						if (DistanceToPlayerXY.X < 32 && CanMove)
							return EnemyState.Flee;

						// Attack spin
						if(CanAttackNew)
						{
							// Chooses the spin attack on a zero roll and the stab attack
							// otherwise.
							if(Utility.RandomBetween(0, 2) == 0)
								return EnemyState.Attack;

							// Attack stab
							return EnemyState.Attack2;
						}
					}

					break;

				// ---- Do Flee

				case EnemyState.Flee:
					// Flee moves opposite the facing side, which Idle set toward the player, so
					// the guard slides away from them.
					slideForce -= 0.05f;
					Velocity.X = Facing == Direction.Left ? slideForce : -slideForce;

					if (slideForce <= 0.0f)
						return EnemyState.Idle;
					break;

				// ---- Do Seek

				case EnemyState.Seek:
					slideForce -= 0.05f;
					// Seek uses the same decay as Flee but moves toward the facing side.
					Velocity.X = Facing == Direction.Left ? -slideForce : slideForce;

					if (slideForce <= 0.0f)
						return EnemyState.Idle;
					break;

				// ---- Do Attack Spin

				case EnemyState.Attack:
					// Animations
					if (CurrentAnimation == swingTellAnimation)
					{
						// IsNewFrame keeps the spin sound to one play when frame 2 is first shown.
						if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 2)
							SoundHelper.PlayPositional(SoundNames.ROYAL_GUARD_BLADE_SPIN, Position, 0.4f, 0.1f, 400f);

						// ElapsedStateTime counts from entering Attack, so the swing starts at 0.7
						// s and its 1.2 s end check below leaves it about 0.5 s.
						if (ElapsedStateTime > 0.7f)
						{
							SoundHelper.PlayPositional(SoundNames.ROYAL_GUARD_ENERGY_SWIPE, Position, 0.6f, 0f, 400f);
							PlayAnimation(swingAnimation);

							// Starting at 8 and losing 0.95 per update, the push stays positive
							// for 8 updates (8 − 8 × 0.95 = 0.4) and is zero from the ninth.
							dashForce = 8.0f;
						}
					}
					else if (CurrentAnimation == swingAnimation)
					{
						if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 2)
							SoundHelper.PlayPositional(SoundNames.ROYAL_GUARD_ENERGY_WAVE, Position, 0.6f, 0f, 400f);

						// Decay runs before the push, so the first swing update already adds 7.05,
						// not 8.
						dashForce -= 0.95f;

						if (dashForce < 0f)
							dashForce = 0f;

						// Push is added on top of the existing velocity. While IsNextBlockFalloff
						// holds nothing is added, but the decay above still runs, so that part of
						// the lunge is lost rather than delayed.
						if (!IsNextBlockFalloff)
							Velocity.X += dashForce * (Facing == Direction.Right ? 1 : -1);

						// Slide FX
						if (dashForce > 0f && Math.Abs(Position.X - lastSlideFXpos) > 4 && IsOnGround)
						{
							// Records where this dust was placed so the next one waits for more
							// than 4 pixels of travel.
							lastSlideFXpos = (int)Position.X;
							// Dust sits 3 pixels toward the facing side, at the body's lower edge
							// (Position.Y + HalfHeight) plus a small random vertical jitter.
							int x = (int)Position.X + (Facing == Direction.Left ? -3 : 3);
							GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(x, Position.Y + HalfHeight + Utility.RandomBetween(0, 2)));
						}

						// Launch projectile
						if (CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 1)
						{
							// offsetY holds a 36-pixel horizontal offset toward the facing side,
							// with no vertical part.
							Vector2 offsetY = new Vector2(Facing == Direction.Left ? -36 : 36, 0f);
							// Both points passed in, 128 and 36 pixels ahead, sit at the guard's
							// height, so the shot travels level. Frame 1 with IsNewFrame gives one
							// projectile per swing.
							Projectile projectile = GlobalShare.World.ProjectileManager.GetProjectile(ProjectileCategory.Enemy, Database.GetAnimationPooled("templeguard_spear_projectile"),
								new Vector2(Position.X + (Facing == Direction.Left ? -128 : 128), Position.Y), Position + offsetY, SpawnData.ProjectileDamage1, 40.0f, 15f);
							projectile.DmgType = DamageType.Lightning;
							projectile.KillOnCollision = true;
							// Zero gravity keeps the level line.
							projectile.Gravity = 0f;
							projectile.FlipAnimation = Facing == Direction.Right;
						}

						// Finished
						if (ElapsedStateTime > 1.2f)
						{
							// The recover animation then runs to completion before the guard
							// returns to Idle.
							PlayAnimation(swingRecoverAnimation);
						}
					}
					else if (CurrentAnimation == swingRecoverAnimation)
					{
						// Back to idle
						if (CurrentAnimation.IsFinished)
							return EnemyState.Idle;
					}
					break;

				// ---- Do Attack Stab

				case EnemyState.Attack2:
					// Stab timing, measured from entering Attack2: tell until 0.8 s, lunge until
					// 1.7 s, then recover until its animation finishes.
					if (CurrentAnimation == stabTellAnimation)
					{
						if (ElapsedStateTime > 0.8f)
						{
							PlayAnimation(stabAnimation);
							// A larger start than the spin. 11 − 11 × 0.95 = 0.55, so the push
							// stays positive for 11 updates instead of 8.
							dashForce = 11.0f;

							// Play stab sounds
							SoundHelper.PlayPositional(SoundNames.ROYAL_GUARD_LUNGE, Position, 0.9f, 0.1f, 400f);
							SoundHelper.PlayPositional(SoundNames.SWING, Position, 0.8f, -0.2f, 400f);
						}
					}
					else if (CurrentAnimation == stabAnimation)
					{
						dashForce -= 0.95f;

						if (dashForce < 0f)
							dashForce = 0f;

						if (!IsNextBlockFalloff)
							Velocity.X += dashForce * (Facing == Direction.Right ? 1 : -1);

						// Slide FX
						if (dashForce > 0f && Math.Abs(Position.X - lastSlideFXpos) > 4 && IsOnGround)
						{
							lastSlideFXpos = (int)Position.X;
							int x = (int)Position.X + (Facing == Direction.Left ? -3 : 3);
							GlobalShare.World.AnimatedEffectManager.Add(AnimatedEffectType.Wallslide, new Vector2(x, Position.Y + HalfHeight + Utility.RandomBetween(0, 2)));
						}

						// Finished
						if (ElapsedStateTime > 1.7f)
						{
							PlayAnimation(stabRecoverAnimation);
						}
					}
					else if (CurrentAnimation == stabRecoverAnimation)
					{
						// Back to idle
						if (CurrentAnimation.IsFinished)
							return EnemyState.Idle;
					}
					break;

				// ---- Do Death

				case EnemyState.Dead:

					// Only the first 0.8 seconds of death repeat the cry.
					if (ElapsedStateTime < 0.8f)
					{
						deathSoundElapsed += elapsed;

						if (deathSoundElapsed > HitTimeMax)
						{
							// Reset to zero rather than reduced, so each gap is at least
							// HitTimeMax plus the leftover frame time.
							deathSoundElapsed = 0.0f;
							SoundHelper.PlayPositional(SoundNames.DIE, Position, 0.5f, 0f, 400f);
						}
					}
					break;

				// ---- Do Block

				case EnemyState.Block:
					// Returns to whichever state the block interrupted: Flee, Seek or Idle.
					if (ElapsedStateTime > 0.3f)
						return LastState;
					break;
			}

			// No change requested.
			return State;
		}

		/// <summary>
		/// Per-state setup run when a state starts; base setup runs first.
		/// </summary>
		protected override void EnterState()
		{
			base.EnterState();

			// Play Animation
			switch (State)
			{
				// Facing is fixed here, so Flee and Seek, which always follow Idle, move relative
				// to where the player was at that moment.
				case EnemyState.Idle:
					FacePlayer();
					PlayAnimation(idleAnimation);
					break;
				case EnemyState.Flee:
					SoundHelper.PlayPositional(SoundNames.TEMPLE_GUARD_STRAFE, Position, 0.45f, 0f, 400f);
					PlayAnimation(strafeAnimation);
					// Starting strafe speed that UpdateState decays to zero.
					slideForce = 1.5f;
					break;
				case EnemyState.Seek:
					SoundHelper.PlayPositional(SoundNames.TEMPLE_GUARD_STRAFE, Position, 0.45f, 0f, 400f);
					PlayAnimation(strafeAnimation);
					slideForce = 1.5f;
					break;
				case EnemyState.Attack:
					FacePlayer();
					PlayAnimation(swingTellAnimation);
					break;
				case EnemyState.Attack2:
					FacePlayer();
					PlayAnimation(stabTellAnimation);
					SoundHelper.PlayPositional(SoundNames.SWORD_TELL, Position, 0.2f, -0.2f, 400f);
					break;
				case EnemyState.Dead:
					// Restarts the repeat timer so the first death cry comes a full HitTimeMax
					// after death.
					deathSoundElapsed = 0.0f;
					break;
				case EnemyState.Block:
					PlayAnimation(blockAnimation);
					break;
			}
		}

		/// <summary>
		/// The switch runs on the state being left, before base.ExitState, and sets the cooldown
		/// that gates the next move.
		/// </summary>
		protected override void ExitState()
		{
			switch (State)
			{
				case EnemyState.Seek:
					// A Seek that ends more than 200 pixels from the player gets the short 0.3 s
					// cooldown so it can close in again sooner.
					if (DistanceToPlayerXY.X > 200f)
						moveDelay = 0.3f;
					else
						moveDelay = MovementDelay;
					break;
				case EnemyState.Flee:
					moveDelay = MovementDelay;
					break;
			}

			base.ExitState();
		}

		#endregion

		#region Draw

		public override void Draw(SpriteBatch spriteBatch)
		{
			base.Draw(spriteBatch);
		}

		#endregion
	}

	/// <summary>
	/// Floating caster that swings a lantern, fires four shots as the lantern passes a fixed angle,
	/// then slows the swing until it crosses zero and returns to Idle.
	/// </summary>
	[Category("Temple")]
	public class Priestess : FloatyEnemy
	{
		#region Fields

		/// <summary>
		/// Cooldown applied after every Seek and Flee, with no distance exception.
		/// </summary>
		const float MovementDelay = 1.5f;

		Animation2D idleAnimation;
		Animation2D attackTellAnimation;
		Animation2D attackAnimation;
		Animation2D lampFxAnimation;

		/// <summary>
		/// Lantern sprite drawn during the attack; rotation is in radians, and speed is the amount
		/// added or removed per update.
		/// </summary>
		AtlasTexture lantern;
		float lanternRotation;
		float lanternRotationSpeed;

		float moveDelay;
		/// <summary>
		/// Hover height recorded in Initialize; Seek and Flee bias their vertical drift to stay
		/// within 8 pixels of it.
		/// </summary>
		int startY;
		/// <summary>
		/// Shots fired in the current attack; the fourth switches to the slowdown phase.
		/// </summary>
		int shotsFired;
		/// <summary>
		/// Seconds since the last shot; a new one needs more than 0.15 s.
		/// </summary>
		float nextFireTime;

		/// <summary>
		/// Written on attack entry and at each shot, where it becomes the projectile's target
		/// point.
		/// </summary>
		Vector2 target;
		Vector2 moveForce;
		/// <summary>
		/// Attack phases: doTell is the wind-up, doSlowdown follows the fourth shot, and with both
		/// false the priestess is firing.
		/// </summary>
		bool doTell;
		bool doSlowdown;

		#endregion

		#region Properties

		/// <summary>
		/// Point the lantern hangs from, offset horizontally by facing and 1 pixel up.
		/// </summary>
		Vector2 lanternPos
		{
			get { return new Vector2(Position.X + (Facing == Direction.Left ? 13 : -11), Position.Y - 1); }
		}

		bool CanMove
		{
			get { return moveDelay <= 0.0f; }
		}

		protected override SoundDescription DeathSound
		{
			get { return new SoundDescription(SoundNames.PRIEST_DIE, 0.45f, 0.2f); }
		}

		#endregion

		#region Constructors

		public Priestess()
		{
			InitializeBody(12, 12);
			SightRange = new Vector2(160f, 80f);
			DefaultState = EnemyState.Idle;
			BloodType = BloodType.None;

			// Lantern texture taken from the atlas once, at construction.
			lantern = Database.TextureAtlas["Entity/Temple/enemy_priestess_lamp"];
		}

		#endregion

		#region Animation

		protected override void LoadAnimations()
		{
			base.LoadAnimations();
			idleAnimation = Database.GetAnimationPooled("priestess_idle");
			attackTellAnimation = Database.GetAnimationPooled("priestess_attack_tell");
			attackAnimation = Database.GetAnimationPooled("priestess_attack");
			lampFxAnimation = Database.GetAnimationPooled("priestess_lamp_fx");
			DeathAnimation = Database.GetAnimationPooled("priestess_die");
		}

		#endregion

		#region Logic

		/// <summary>
		/// Places the priestess 52 pixels above the floor found from the spawn point, then records
		/// that height as startY.
		/// </summary>
		public override void Initialize(EnemyInfo info)
		{
			base.Initialize(info);

			ChangeState(EnemyState.Idle);

			ChangeSpeed = 0.05f;
			UseChangeSpeed = true;

			PositionF = GlobalShare.World.FindFloor(Position).Subtract(0.0f, 52.0f);
			// Taken after the move so the hover band centres on the new height.
			startY = (int)Position.Y;

		}

		/// <summary>
		/// The cooldown is decremented here, before the base update, instead of inside UpdateState.
		/// </summary>
		public override bool Update(float elapsed)
		{
			// Update movement delay
			if (moveDelay > 0)
				moveDelay -= elapsed;

			// Do update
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

				// Resets the phase flags and shot counters so every attack starts with a wind-up;
				// the lantern restarts at zero rotation with a speed signed by facing.
				case EnemyState.Attack:
					doTell = true;
					doSlowdown = false;
					shotsFired = 0;
					nextFireTime = 0.0f;

					FacePlayer();
					PlayAnimation(attackTellAnimation);
					target = GlobalShare.LocalPlayer.Position;
					lanternRotationSpeed = Facing == Direction.Left ? 0.05f : -0.05f;
					lanternRotation = 0f;
					// The lamp effect plays until the fourth shot stops it.
					lampFxAnimation.Play();
					break;

				case EnemyState.Seek:
				case EnemyState.Flee:
					{
						// Vertical drift range depends on the band startY ± 8. With startY = 100,
						// Y = 90 gives a range of [0, 0.6] and Y = 110 gives [−0.6, 0]; inside the
						// band it is [−0.6, 0.6].
						int y1 = startY + 8;
						int y2 = startY - 8;

						float v1 = Position.Y < y2 ? 0.0f : -0.6f;
						float v2 = Position.Y > y1 ? 0.0f : 0.6f;

						// Horizontal force 1.2 loses 0.017 per update, so a move lasts about 71
						// updates.
						moveForce = new Vector2(1.2f, Utility.RandomBetween(v1, v2));
						break;
					}
				case EnemyState.Dead:
					PlayAnimation(DeathAnimation);
					break;
			}
		}

		/// <summary>
		/// Both move states set the full 1.5 s cooldown when they end.
		/// </summary>
		protected override void ExitState()
		{
			switch (State)
			{
				case EnemyState.Seek:
				case EnemyState.Flee:
					moveDelay = MovementDelay;
					break;
			}

			base.ExitState();
		}

		protected override EnemyState UpdateState(float elapsed)
		{
			switch (State)
			{
				case EnemyState.Idle:
					// Same priority as the guard, with wider bands: flee under 40, seek over 136,
					// and attack only in between or while on cooldown.
					if (IsPlayerInRangeNew || HasPlayerDamaged)
					{
						// Flee
						if (DistanceToPlayerXY.X < 40 && CanMove)
							return EnemyState.Flee;

						// Seek
						if (DistanceToPlayerXY.X > 136 && CanMove)
							return EnemyState.Seek;

						// Attack
						if (CanAttackNew)
							return EnemyState.Attack;
					}

					break;

				// ---- Do Seek

				case EnemyState.Seek:
					// Y force steps 0.01 toward zero each update, then flips by ±0.01 around zero
					// instead of settling.
					moveForce.X -= 0.017f;
					moveForce.Y += moveForce.Y > 0.0f ? -0.01f : 0.01f;

					// Velocity is set rather than added to, so the movement follows moveForce
					// exactly.
					Velocity.X = Facing == Direction.Left ? -moveForce.X : moveForce.X;
					Velocity.Y = moveForce.Y;

					if (moveForce.X <= 0.0f)
						return EnemyState.Idle;
					break;

				// ---- Do Flee

				case EnemyState.Flee:
					moveForce.X -= 0.017f;
					moveForce.Y += moveForce.Y > 0.0f ? -0.01f : 0.01f;

					Velocity.X = Facing == Direction.Left ? moveForce.X : -moveForce.X;
					Velocity.Y = moveForce.Y;

					if (moveForce.X <= 0.0f)
						return EnemyState.Idle;
					break;

				// ---- Do Attack

				case EnemyState.Attack:
					// The previous rotation is kept so crossings of an angle between two updates
					// can be detected.
					float lastRotation = lanternRotation;
					float lanternRotationSpeedTarget = 0.3f;

					lanternRotation += Facing == Direction.Left ? lanternRotationSpeed : -lanternRotationSpeed;

					// Play sound effect if needed
					if(Facing == Direction.Right)
					{
						// Each full turn resets rotation to zero and plays one chain swing sound.
						if(lanternRotation <= -MathHelper.TwoPi)
						{
							lanternRotation = 0f;
							SoundHelper.PlayPositional(SoundNames.CHAIN_SWING, Position, Utility.RandomBetween(0.2f, 0.3f), Utility.RandomBetween(0.2f, 0.3f), 400f);
						}
					}
					else
					{
						if(lanternRotation >= MathHelper.TwoPi)
						{
							lanternRotation = 0f;
							SoundHelper.PlayPositional(SoundNames.CHAIN_SWING, Position, Utility.RandomBetween(0.2f, 0.3f), Utility.RandomBetween(0.2f, 0.3f), 400f);
						}
					}

					// The lamp effect is not CurrentAnimation, so it is advanced here by hand.
					lampFxAnimation.Update(elapsed);

					// First we wind up rotation speed
					if (doTell)
					{
						if (lanternRotationSpeed < lanternRotationSpeedTarget)
							lanternRotationSpeed += 0.007f;

						if (ElapsedStateTime > 1.2f)
							doTell = false;
					}
					// We may also slow down
					else if (doSlowdown)
					{
						// Slowdown lowers the speed toward 0.1, and the attack ends when the
						// wrapped angle crosses zero on the side matching facing.
						if (lanternRotationSpeed > 0.1f)
							lanternRotationSpeed -= 0.01f;

						// Check for splitting angle
						if(Facing == Direction.Left)
						{
							if (MathHelper.WrapAngle(lanternRotation) > 0f && MathHelper.WrapAngle(lastRotation) <= 0f)
							{
								return EnemyState.Idle;
							}
						}
						else
						{
							if (MathHelper.WrapAngle(lanternRotation) < 0f && MathHelper.WrapAngle(lastRotation) >= 0f)
							{
								return EnemyState.Idle;
							}
						}
					}
					// Attack
					else
					{
						// - Launch projectiles
						nextFireTime += elapsed;

						// Release angle is 150° when facing left and 30° when facing right. A shot
						// fires only when the wrapped rotation rises past it and more than 0.15 s
						// have passed since the last shot.
						float checkAngle = MathHelper.WrapAngle(Utility.ConvertDegreesToRadians(Facing == Direction.Left ? 150 : 30));
						if (nextFireTime > 0.15f && (MathHelper.WrapAngle(lanternRotation) > checkAngle && MathHelper.WrapAngle(lastRotation) <= checkAngle))
						{
							SoundHelper.PlayPositional(SoundNames.PRIESTESS_ENERGYBALL_LAUNCH, Position, 0.8f, Utility.RandomBetween(0.1f, 0.2f), 400f);

							// Shots start 15 pixels out from the lantern along the release angle
							// and aim at a point 100 pixels from the priestess toward the player's
							// current position.
							float angle = Utility.AngleBetweenVectors(Position, GlobalShare.LocalPlayer.Position);
							Vector2 from = lanternPos + Utility.RadiansToVector2(checkAngle) * 15f;
							target = Position + Utility.RadiansToVector2(angle) * 100f;

							Projectile projectile = GlobalShare.World.ProjectileManager.GetProjectile(ProjectileCategory.Enemy, Database.GetAnimationPooled("priestess_projectile"),
								target, from, SpawnData.ProjectileDamage1, 40.0f, 0.0f, false, null, 0f, true);
							projectile.DisposeAnimation = true;
							projectile.MaxBounceCount = 0;
							projectile.KillOnCollision = true;
							projectile.DeathSound = new SoundDescription(SoundNames.PRIESTESS_ENERGYBALL_HIT, 0.5f, 0.1f);

							shotsFired++;
							nextFireTime = 0.0f;

							// After exactly four shots the attack moves to slowdown, and
							// nextFireTime stops mattering.
							if (shotsFired == 4)
							{
								doSlowdown = true;
								lampFxAnimation.Stop();
							}
						}
					}
					break;

				case EnemyState.Dead:
					break;
			}

			return State;
		}

		#endregion

		#region Draw

		/// <summary>
		/// The lantern is drawn only during Attack while the tell animation is current, rotated
		/// about a pivot at (2, 0) of its source rectangle.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch)
		{
			base.Draw(spriteBatch);

			// Lantern
			if (State == EnemyState.Attack && CurrentAnimation == attackTellAnimation)
				spriteBatch.Draw(lantern.Wrap.Texture, Vector2.Round(lanternPos), lantern.SrcRect, Color.White, lanternRotation, new Vector2(2, 0), 1.0f, SpriteEffects.None, 1.0f);

			if(IsAlive)
			{
				if(lampFxAnimation.IsPlaying)
				{
					// The effect sits 16 pixels from lanternPos along the rotation plus a quarter
					// turn, so it sweeps around that point as the lantern swings.
					Vector2 a = lanternPos + Utility.RadiansToVector2(lanternRotation + MathHelper.PiOver2) * 16f;
					lampFxAnimation.Draw(spriteBatch, Vector2.Round(a), Facing == Direction.Left, lanternRotation, Color.White);
				}
			}
		}

		/// <summary>
		/// Adds a red marker at TargetPosition to the base debug drawing.
		/// </summary>
		public override void DrawDebug(SpriteBatch spriteBatch)
		{
			base.DrawDebug(spriteBatch);
			spriteBatch.DrawPosition(TargetPosition, Color.Red);
		}

		#endregion
	}

	/// <summary>
	/// Floating caster that charges, then fires one homing bolt per attack from an action frame of
	/// its attack animation.
	/// </summary>
	[Category("Temple")]
	public class Priest : FloatyEnemy
	{
		#region Fields

		const float MovementDelay = 1.5f;

		Animation2D idleAnimation;
		Animation2D fireballAnimation;
		Animation2D attackTellAnimation;
		Animation2D attackAnimation;

		float moveDelay;
		int startY;

		Vector2 moveForce;

		#endregion

		#region Properties

		bool CanMove
		{
			get { return moveDelay <= 0.0f; }
		}

		protected override SoundDescription DeathSound
		{
			get { return new SoundDescription(SoundNames.PRIEST_DIE, 0.45f, 0f); }
		}

		#endregion

		#region Constructors

		public Priest()
		{
			InitializeBody(12, 12);
			SightRange = new Vector2(160f, 80f);
			DefaultState = EnemyState.Idle;
			BloodType = BloodType.None;
		}

		#endregion

		#region Animation

		protected override void LoadAnimations()
		{
			base.LoadAnimations();
			idleAnimation = Database.GetAnimationPooled("priest_idle");
			fireballAnimation = Database.GetAnimationPooled("priest_projectile");
			attackTellAnimation = Database.GetAnimationPooled("priest_attack_tell");
			attackAnimation = Database.GetAnimationPooled("priest_attack");
			DeathAnimation = Database.GetAnimationPooled("priest_die");

			// Fire runs from attackAnimation's ActionFrame event; UpdateState never calls it
			// directly.
			attackAnimation.ActionFrame += Fire;
		}

		#endregion

		#region Logic

		public override void Initialize(EnemyInfo info)
		{
			base.Initialize(info);

			ChangeState(EnemyState.Idle);

			ChangeSpeed = 0.05f;
			UseChangeSpeed = true;

			PositionF = GlobalShare.World.FindFloor(Position).Subtract(0.0f, 52.0f);
			// Hover height for the ±6 pixel drift band used by Seek and Flee.
			startY = (int)Position.Y;

		}

		public override bool Update(float elapsed)
		{
			// Update movement delay
			if (moveDelay > 0)
				moveDelay -= elapsed;

			// Do update
			return base.Update(elapsed);
		}

		protected override void EnterState()
		{
			base.EnterState();
			switch(State)
			{
				case EnemyState.Idle:
					FacePlayer();
					PlayAnimation(idleAnimation);
					break;
				case EnemyState.Attack:
					FacePlayer();
					PlayAnimation(attackTellAnimation);
					SoundHelper.PlayPositional(SoundNames.PRIEST_ENERGY_CHARGE, Position, 0.75f, 0f, 400f);
					break;
				case EnemyState.Seek:
				case EnemyState.Flee:
					{
						// Same drift bias as the priestess but a narrower band: above startY − 6
						// or below startY + 6 the range loses its outward half.
						int y1 = startY - 6;
						int y2 = startY + 6;

						float v1 = Position.Y < y1 ? 0.0f : -0.6f;
						float v2 = Position.Y > y2 ? 0.0f : 0.6f;

						moveForce = new Vector2(1.2f, Utility.RandomBetween(v1, v2));
						break;
					}
				case EnemyState.Dead:
					PlayAnimation(DeathAnimation);
					break;
			}
		}

		protected override void ExitState()
		{
			switch(State)
			{
				case EnemyState.Seek:
					// Like the guard, a Seek ending beyond 200 pixels gets the short 0.3 s
					// cooldown.
					if (DistanceToPlayerXY.X > 200f)
						moveDelay = 0.3f;
					else
						moveDelay = MovementDelay;
					break;
				case EnemyState.Flee:
					moveDelay = MovementDelay;
					break;
			}

			base.ExitState();
		}

		/// <summary>
		/// Takes a pooled projectile and initializes it with a unit vector for the facing angle and
		/// a spawn point read from the "Projectile" reference of attackTellAnimation, mirrored when
		/// facing right. It then configures it as a homing bolt.
		/// </summary>
		public void Fire()
		{
			Projectile projectile = GlobalShare.World.ProjectileManager.GetProjectile();
			float angle = Facing == Direction.Left ? MathHelper.Pi : 0.0f;
			Vector2 from = Utility.RadiansToVector2(angle);

			projectile.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("priest_projectile"), from, attackTellAnimation.GetReference(Position, "Projectile",
				Facing == Direction.Right), SpawnData.ProjectileDamage1, false, 305.0f, null, 15.0f, 0f, false);
			projectile.DmgType = DamageType.Hit;
			// Homes for at most 0.9 s at speed 150, ignores platforms and dies on collision.
			projectile.ProjectileType = ProjectileType.Homing;
			projectile.DisposeAnimation = true;
			projectile.FadeTime = 2.0f;
			projectile.HomingDirectionUpdateSpeed = 6.0f;
			projectile.Speed = 150.0f;
			projectile.MaxHomingTime = 0.9f;
			projectile.IgnorePlatforms = true;
			projectile.Scale = 1.0f;
			projectile.KillOnCollision = true;
		}

		protected override EnemyState UpdateState(float elapsed)
		{
			switch (State)
			{
				case EnemyState.Idle:
					// Unlike the priestess, the priest turns to the player on every Idle update,
					// not only on entry.
					FacePlayer();
					if (IsPlayerInRangeNew || HasPlayerDamaged)
					{
						// Flee
						if (DistanceToPlayerXY.X < 40 && CanMove)
							return EnemyState.Flee;

						// Seek
						if (DistanceToPlayerXY.X > 136 && CanMove)
							return EnemyState.Seek;

						// Attack
						if (CanAttackNew)
							return EnemyState.Attack;
					}

					break;

				// ---- Do Seek

				case EnemyState.Seek:
					moveForce.X -= 0.017f;
					moveForce.Y += moveForce.Y > 0.0f ? -0.01f : 0.01f;

					Velocity.X = Facing == Direction.Left ? -moveForce.X : moveForce.X;
					Velocity.Y = moveForce.Y;

					if (moveForce.X <= 0.0f)
						return EnemyState.Idle;
					break;

				// ---- Do Flee

				case EnemyState.Flee:
					moveForce.X -= 0.017f;
					moveForce.Y += moveForce.Y > 0.0f ? -0.01f : 0.01f;

					Velocity.X = Facing == Direction.Left ? moveForce.X : -moveForce.X;
					Velocity.Y = moveForce.Y;

					if (moveForce.X <= 0.0f)
						return EnemyState.Idle;
					break;

				// ---- Do Attack

				case EnemyState.Attack:
					if(CurrentAnimation == attackTellAnimation)
					{
						// After 1.1 s of charging, the attack animation starts, and its
						// ActionFrame triggers Fire.
						if(ElapsedStateTime > 1.1f)
						{
							SoundHelper.PlayPositional(SoundNames.PRIEST_ENERGY_RELEASE, Position, 0.8f, 0.1f, 400f);
							PlayAnimation(attackAnimation);
							// Faces the player again so the bolt leaves toward their current side.
							FacePlayer();
						}
					}
					else
					{
						// Any animation other than the tell is the attack itself; Idle follows
						// once it finishes.
						if(CurrentAnimation.IsFinished)
							return EnemyState.Idle;
					}
					break;
			}

			return State;
		}

		#endregion

		#region Draw

		public override void Draw(SpriteBatch spriteBatch)
		{
			base.Draw(spriteBatch);
		}

		public override void DrawDebug(SpriteBatch spriteBatch)
		{
			base.DrawDebug(spriteBatch);
			spriteBatch.DrawPosition(TargetPosition, Color.Red);
		}

		#endregion
	}
}
