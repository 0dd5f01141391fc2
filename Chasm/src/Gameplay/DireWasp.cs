/*
 * Drives a flying wasp enemy through a state machine. EnterState resets counters, phase flags,
 * timers and targets when a state begins, and UpdateState advances the current state each frame
 * and returns the next one. Every attack moves through HeadToPosition, which steers Velocity
 * toward TargetPosition at CurrentSpeed. CustomHoverLogic adds a bobbing offset during idle and
 * tell periods. The jabCount, dashCount and projCount fields carry over between attacks so that
 * Idle can vary its choice. On death it plays explosions for two seconds, then sets a world flag
 * and opens a door prop.
 */
using welsalor.common;
using welsalor.common.Debug;
using Chasm.Graphics;
using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
	[Category("Gardens")]
	public class DireWasp : Enemy
	{
		private const int dashHighY = 105;

		private const int dashLowY = 125;

		/// <summary>
		/// Offset of the stinger from Position; StingerPosition mirrors its X by Facing.
		/// </summary>
		private Vector2 stingerOffset = new Vector2(20f, 36f);

		protected float CurrentSpeed;

		public Vector2 TargetPosition;

		protected float ChangeSpeed = 0.12f;

		private float deathSoundElapsed;

		private Animation2D _idleAnimation;

		private Animation2D _dieAnimation;

		private Animation2D _tellAnimation;

		private Animation2D _turnAnimation;

		private SoundEmitter flybySound;

		private SoundEmitter buzzLoop;

		/// <summary>
		/// Position captured at Initialize. Jab and dash attacks return here, and the jab's second
		/// leg climbs back to its Y.
		/// </summary>
		private Vector2 IdlePosition;

		/// <summary>
		/// Toggled each Attack3 frame between (0,0) and (1,1) and added to the draw position, so
		/// the sprite shakes while spraying.
		/// </summary>
		private Vector2 jitterPos;

		/// <summary>
		/// Counts repeats of one attack. Each counter goes up when its attack begins, and the other
		/// attacks reset it, so a value above 1 means that attack ran twice in a row.
		/// </summary>
		private int jabCount;

		private int dashCount;

		private int projCount;

		/// <summary>
		/// Sequential leg flags for the Attack and Attack2 movements; EnterState sets phase1 and
		/// clears the rest.
		/// </summary>
		private bool phase1;

		private bool phase2;

		private bool phase3;

		private bool phase4;

		private bool attackLeft;

		/// <summary>
		/// Countdown before an attack starts moving or spraying; EnterState sets it for each
		/// attack.
		/// </summary>
		private float tellTime;

		private float sprayLength;

		private float sprayRotation;

		private float sprayNext;

		/// <summary>
		/// Time since Facing last changed in HeadToPosition, used to allow at most one turn per 0.2
		/// seconds.
		/// </summary>
		private float faceChangeElapsed;

		/// <summary>
		/// Hover offsets, in the range -8 to 8, currently applied to PositionF. CustomHoverLogic
		/// subtracts them before computing new ones, so bobbing never drifts the base position.
		/// </summary>
		private float _hoverOffsetX;

		private bool _floatLeft;

		protected bool _floatUp;

		protected float _hoverOffset;

		/// <summary>
		/// Example: Position (100, 50) facing Left gives (80, 86), and facing Right gives (120,
		/// 86). Only DrawDebug reads it.
		/// </summary>
		private Vector2 StingerPosition
		{
			get
			{
				Vector2 position = this.Position;
				if (this.Facing == Direction.Right)
				{
					position.X += this.stingerOffset.X;
				}
				else
				{
					position.X -= this.stingerOffset.X;
				}
				position.Y += this.stingerOffset.Y;
				return position;
			}
		}

		/// <summary>
		/// A 12x12 body that ignores gravity and walls, so all of its movement comes from Velocity
		/// set in HeadToPosition or from the hover offset.
		/// </summary>
		public DireWasp()
		{
			this.InitializeBody(12, 12);
			this.DefaultState = EnemyState.Idle;
			this.IsGroundEnemy = false;
			this.IgnoreGravity = true;
			this.IgnoreWalls = true;
			this.IsForeground = true;
			this.DeathFlamesDisabled = true;
			this.SightRange = new Vector2(155f, 64f);
			this.flybySound = new SoundEmitter(SoundNames.WASP_LONG, 0.6f, 0.1f, false, true, 400f);
			this.buzzLoop = new SoundEmitter(SoundNames.DIRE_WASP_BUZZ_LOOP, 0.2f, -0.1f, true, true, 240f);
		}

		protected override void LoadAnimations()
		{
			this._idleAnimation = Database.GetAnimationPooled("direwasp_idle");
			// Only the idle animation gets the trail effect.
			this._idleAnimation.AnimationEffect = AnimationEffect.Trail;
			this._idleAnimation.TrailConfig = new TrailConfig
			{
				ElapsedTime = 0f,
				FadeTime = 0.06f,
				SpawnRate = 0.01f
			};
			this._dieAnimation = Database.GetAnimationPooled("direwasp_die");
			this._turnAnimation = Database.GetAnimationPooled("direwasp_turn");
			this._tellAnimation = Database.GetAnimationPooled("direwasp_tell");
			this.flybySound.Loaded(false);
			this.buzzLoop.Loaded(false);
			// The buzz loop starts as soon as animations load and runs until death stops it or
			// Deactivate is called.
			this.buzzLoop.Play();
			base.LoadAnimations();
		}

		public override void Deactivate()
		{
			this.flybySound.Deactivate();
			this.buzzLoop.Deactivate();
			base.Deactivate();
		}

		public override void Pause(bool paused)
		{
			this.flybySound.TogglePause(paused);
			this.buzzLoop.TogglePause(paused);
			base.Pause(paused);
		}

		public override void Initialize(EnemyInfo info)
		{
			base.Initialize(info);
			// Taken after base.Initialize, so it is the placed spawn position.
			this.IdlePosition = this.Position;
			this.CurrentSpeed = this.Speed;
			// Set again after base.Initialize so that these values stand over whatever the base
			// set.
			this.IgnoreGravity = true;
			this.IgnoreWalls = true;
		}

		protected override void EnterState()
		{
            switch (this.State)
            {
                case EnemyState.Idle:
                    this.CurrentSpeed = this.Speed;
                    this.PlayAnimation(this._idleAnimation, null, false);
                    // Random idle of 0.5 to 1.5 seconds, replaced by a fixed 1 second after a jab
                    // and 2 seconds after a dash.
                    this.IdleTimeNext = Utility.RandomBetween(0.5f, 1.5f);
                    if (this.LastState == EnemyState.Attack)
                    {
                        this.IdleTimeNext = 1f;
                        return;
                    }
                    if (this.LastState == EnemyState.Attack2)
                    {
                        this.IdleTimeNext = 2f;
                        return;
                    }
                    return;
                case EnemyState.Attack:
                    this.jabCount++;
                    this.dashCount = 0;
                    this.projCount = 0;
                    this.PlayAnimation(this._tellAnimation, null, false);
                    // The jab runs at 1.5 times Speed until its return leg resets it to Speed.
                    this.CurrentSpeed = this.Speed * 1.5f;
                    this.tellTime = 0.4f;
                    this.FacePlayer();
                    this.phase1 = true;
                    this.phase2 = false;
                    this.phase3 = false;
                    this.phase4 = false;
                    // The attack side is fixed here, and the whole jab goes that way even if the
                    // player moves.
                    this.attackLeft = (GlobalShare.LocalPlayer.Position.X < this.Position.X);
                    return;
                case EnemyState.Dead:
                    // OverrideRemoval keeps the wasp in the world for the two-second death
                    // sequence in UpdateState.
                    this.OverrideRemoval = true;
                    this.deathSoundElapsed = 0f;
                    this.buzzLoop.Stop();
                    this.PlayAnimation(this._dieAnimation, null, false);
                    return;
                case EnemyState.Patrol:
                case EnemyState.Seek:
                    break;
                case EnemyState.Attack2:
                    this.jabCount = 0;
                    this.dashCount++;
                    this.projCount = 0;
                    this.phase1 = true;
                    this.phase2 = false;
                    this.phase3 = false;
                    this.phase4 = false;
                    this.tellTime = 0.4f;
                    // The dash first flies to a fixed room coordinate rather than a point relative
                    // to the player.
                    this.TargetPosition = new Vector2(724f, 131f);
                    return;
                case EnemyState.Attack3:
                    this.jabCount = 0;
                    this.dashCount = 0;
                    this.projCount++;
                    // Attack3 waits 1 second; the spray timers are set when this countdown runs
                    // out.
                    this.tellTime = 1f;
                    break;
                default:
                    return;
            }
        }

		protected override EnemyState UpdateState(float elapsed)
		{
			this.buzzLoop.Update(elapsed, this.Position);
			// A finished one-shot animation, such as the tell, falls back to idle, except while
			// dead or stunned.
			if (this.IsAlive && this.CurrentAnimation.IsFinished && this.CurrentAnimation != this._idleAnimation && !this.IsStunned)
			{
				this.PlayAnimation(this._idleAnimation, null, false);
			}
            switch (this.State)
			{
			case EnemyState.Idle:
				this.CustomHoverLogic();
				if ((double)this.ElapsedStateTime >= this.IdleTimeNext && this.CanAttackNew)
				{
					if (this.IsPlayerInRangeNew || this.HasPlayerDamaged)
					{
						// After two dashes or two sprays in a row, a jab is forced whatever the
						// distance.
						if (this.dashCount > 1 || this.projCount > 1)
						{
							return EnemyState.Attack;
						}
						// Within 80 px a jab is preferred, but only up to two in a row. After that
						// the choice falls to the random pick between spray and dash.
						if (this.DistanceToPlayer <= 80 && this.jabCount < 2)
						{
							return EnemyState.Attack;
						}
						if (Utility.RandomBetween(0, 2) == 0)
						{
							return EnemyState.Attack3;
						}
						return EnemyState.Attack2;
					}
				}
				break;
			case EnemyState.Seek:
				// The Seek target sits 48 px from the player on this wasp's side, at Y 100; within
				// 3 px of it the wasp jabs.
				this.TargetPosition = new Vector2(GlobalShare.LocalPlayer.Position.X + ((this.Position.X < GlobalShare.LocalPlayer.Position.X) ? -48 : 48), 100f);
				this.HeadToPosition(elapsed, false);
				if ((double)Vector2.Distance(this.TargetPosition, this.Position) < 3.0)
				{
					return EnemyState.Attack;
				}
				break;
			case EnemyState.Attack:
				// During the tell the wasp hovers in place. When the timer crosses zero, the first
				// leg aims 20 px forward and down to Y 130.
				if ((double)this.tellTime > 0.0)
				{
					this.tellTime -= elapsed;
					this.CustomHoverLogic();
					if ((double)this.tellTime <= 0.0)
					{
						this.PlayAnimation(this._idleAnimation, null, false);
						SoundHelper.PlayPositional(SoundNames.WASP, this.Position, 0.4f, 0.1f, 400f);
						this.TargetPosition = new Vector2(this.Position.X + (float)(this.attackLeft ? -20 : 20), 130f);
					}
				}
				else
				{
					if (this.phase1)
					{
						// Leg one ends once Y reaches the target. Leg two then aims 24 px further
						// forward and back up to IdlePosition's Y, forming a swoop.
						if ((double)this.Position.Y >= (double)this.TargetPosition.Y)
						{
							this.phase1 = false;
							this.phase2 = true;
							int num = 24;
							this.TargetPosition = new Vector2(this.attackLeft ? (this.Position.X - (float)num) : (this.Position.X + (float)num), this.IdlePosition.Y);
						}
					}
					else if (this.phase2)
					{
						// The sweep ends once X reaches the target in the attack direction while Y
						// is at or above 125.
						if ((this.attackLeft ? ((double)this.Position.X <= (double)this.TargetPosition.X) : ((double)this.Position.X >= (double)this.TargetPosition.X)) && (double)this.Position.Y <= 125.0)
						{
							// Return leg: speed drops back to Speed and the target becomes
							// IdlePosition.
							this.CurrentSpeed = this.Speed;
							this.phase2 = false;
							this.phase3 = true;
							this.TargetPosition = this.IdlePosition;
						}
					}
					else
					{
						// Slows to a third of Speed within 32 px so it settles, and ends within 4
						// px. Example: Speed 3 becomes 1 on the final approach.
						if ((double)Vector2.Distance(this.Position, this.TargetPosition) < 32.0)
						{
							this.CurrentSpeed = this.Speed / 3f;
						}
						if ((double)Vector2.Distance(this.Position, this.TargetPosition) < 4.0)
						{
							return EnemyState.Idle;
						}
					}
					// ignoreTurning is true, so the facing set by FacePlayer holds for the whole
					// jab.
					this.HeadToPosition(elapsed, true);
				}
				break;
			case EnemyState.Attack2:
			{
				// Distance is measured once, before any phase switch, so a target set this frame
				// is first checked on the next frame.
				float num2 = Vector2.Distance(this.Position, this.TargetPosition);
				if (this.phase1)
				{
					this.Facing = Direction.Left;
					if ((double)num2 <= 3.0)
					{
						if (this.CurrentAnimation != this._tellAnimation)
						{
							this.PlayAnimation(this._tellAnimation, null, false);
						}
						// tellTime counts down only after arriving within 3 px, so the 0.4 s tell
						// starts on arrival. The strict < 0 test means it ends one frame after
						// reaching zero.
						if ((double)this.tellTime < 0.0)
						{
							this.phase1 = false;
							this.phase2 = true;
							this.flybySound.Play();
							this.TargetPosition = new Vector2(604f, 132f);
							// Doubles whatever CurrentSpeed already is, because EnterState for
							// Attack2 leaves CurrentSpeed unchanged.
							this.CurrentSpeed *= 2f;
							this.PlayAnimation(this._idleAnimation, null, false);
						}
						else
						{
							this.CustomHoverLogic();
							this.tellTime -= elapsed;
						}
					}
					else
					{
						this.HeadToPosition(elapsed, true);
					}
				}
				else if (this.phase2)
				{
					this.flybySound.Update(elapsed, this.Position);
					if ((double)num2 <= 3.0)
					{
						this.phase2 = false;
						this.phase3 = true;
						this.CurrentSpeed = this.Speed;
						this.TargetPosition = this.IdlePosition;
					}
					// HeadToPosition still runs on the arrival frame, already steering toward
					// IdlePosition.
					this.Facing = Direction.Left;
					this.HeadToPosition(elapsed, true);
				}
				else
				{
					if ((double)num2 <= 3.0)
					{
						this.Facing = Direction.Left;
						return EnemyState.Idle;
					}
					// On the return leg, HeadToPosition may turn the wasp to match its velocity.
					this.HeadToPosition(elapsed, false);
				}
				break;
			}
			case EnemyState.Attack3:
				// Attack3 never calls HeadToPosition, so the wasp holds still through the tell and
				// the spray.
				this.jitterPos = new Vector2((this.jitterPos.X == 0f) ? 1 : 0, (float)((this.jitterPos.Y == 0f) ? 1 : 0));
				if ((double)this.tellTime > 0.0)
				{
					this.tellTime -= elapsed;
					if ((double)this.tellTime <= 0.0)
					{
						// The spray lasts 3 seconds and fires one projectile every 0.05 seconds,
						// about 60 in all, with at most one per frame.
						this.sprayLength = 3f;
						this.sprayRotation = 0f;
						this.sprayNext = 0f;
						SoundHelper.PlayPositional(SoundNames.DIRE_WASP_SPAWNING, this.Position, 0.2f, 0.1f, 400f);
					}
				}
				else if ((double)this.sprayLength > 0.0)
				{
					this.sprayLength -= elapsed;
					this.sprayRotation += 0.15f;
					this.sprayNext -= elapsed;
					if ((double)this.sprayNext <= 0.0)
					{
						this.sprayNext = 0.05f;
						Projectile projectile = GlobalShare.World.ProjectileManager.GetProjectile();
						// A random point within 16 px horizontally and 20 px vertically of the
						// wasp serves as both spawn point and direction. The projectile starts
						// there and moves outward along the normalized offset, scaled by 15.
						Vector2 vector = new Vector2(Utility.RandomBetween(this.Position.X - 16f, this.Position.X + 16f), Utility.RandomBetween(this.Position.Y - 20f, this.Position.Y + 20f));
						Vector2 vector2 = vector - this.Position;
						vector2.Normalize();
						projectile.Initialize(ProjectileCategory.Enemy, Database.GetAnimationPooled("direwasp_projectile"), vector, vector2 * 15f, null);
						projectile.Id = 0;
						projectile.Damage = this.SpawnData.ProjectileDamage1;
						projectile.CanHit = true;
						projectile.IgnoreCollisions = true;
						projectile.DisposeAnimation = true;
					}
					if ((double)this.sprayLength <= 0.0)
					{
						return EnemyState.Idle;
					}
				}
				break;
			case EnemyState.Dead:
				// For 2 seconds, each time more than 0.15 s has built up, it plays a sound, shakes
				// the camera and spawns an explosion within 20 px of the wasp.
				if ((double)this.ElapsedStateTime < 2.0)
				{
					this.deathSoundElapsed += elapsed;
					if ((double)this.deathSoundElapsed > 0.15)
					{
						this.deathSoundElapsed = 0f;
						SoundHelper.PlayPositional(SoundNames.DIE, this.Position, 0.5f, 0f, 400f);
						GlobalShare.Camera.CameraShake(0.1f, 100f, 2);
						GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled("fx_bigexplosion"), new Vector2((float)Utility.RandomBetween(-20, 20) + this.Position.X, (float)Utility.RandomBetween(-20, 20) + this.Position.Y), true, 0f, null, false, null);
					}
				}
				else
				{
					// Runs on every frame after 2 s for as long as the wasp remains. Clearing
					// OverrideRemoval releases it for removal, the save flag is set, and the door
					// prop with that id opens if the room has it.
					GlobalShare.World.StrobeManager.Add(Color.White);
					this.OverrideRemoval = false;
					GlobalShare.WorldSaveState.SetBoolean("gardens_direwasp", true);
					VerticalDoor verticalDoor = (VerticalDoor)GlobalShare.World.CurrentRoom.GetPropById(102231);
					if (verticalDoor != null)
					{
						verticalDoor.Open();
					}
				}
				break;
			default:
				return this.State;
			}
			return this.State;
		}

		protected void HeadToPosition(float elapsed, bool ignoreTurning = false)
		{
			// The desired velocity is CurrentSpeed along the unit direction to TargetPosition.
			// Normalizing is skipped at zero, so the desired velocity is zero when the wasp is
			// already there.
			Vector2 vector = this.TargetPosition - this.Position;
			if (vector != Vector2.Zero)
			{
				vector.Normalize();
			}
			Vector2 target = this.CurrentSpeed * vector;
			// Starts from LastVelocity and eases toward the desired velocity by ChangeSpeed on
			// each call, so turns are smoothed rather than instant.
			this.Velocity = this.LastVelocity;
			this.Velocity = Utility.HeadToPosition(this.Velocity, target, this.ChangeSpeed);
			// Facing changes at most every 0.2 s. While ignoreTurning is true the timer stays past
			// 0.2, so the first later call without it turns at once.
			if (this.faceChangeElapsed <= 0.2f)
			{
				this.faceChangeElapsed += elapsed;
				return;
			}
			if (!ignoreTurning)
			{
				this.faceChangeElapsed = 0f;
				this.Facing = (((double)this.Velocity.X > 0.0) ? Direction.Right : Direction.Left);
			}
		}

		protected void CustomHoverLogic()
		{
			// Removes last frame's offsets and moves each one toward its bound at a random rate:
			// 0.15 to 0.3 vertically, 0.1 to 0.2 horizontally. Each direction flips when
			// HeadToFloat returns true, and then the new offsets are applied.
			this.PositionF = new Vector2(this.PositionF.X - this._hoverOffsetX, this.PositionF.Y - this._hoverOffset);
			if (this._floatUp)
			{
				if (Utility.HeadToFloat(ref this._hoverOffset, -8f, Utility.RandomBetween(0.15f, 0.3f)))
				{
					this._floatUp = false;
				}
			}
			else if (Utility.HeadToFloat(ref this._hoverOffset, 8f, Utility.RandomBetween(0.15f, 0.3f)))
			{
				this._floatUp = true;
			}
			if (this._floatLeft)
			{
				if (Utility.HeadToFloat(ref this._hoverOffsetX, -8f, Utility.RandomBetween(0.1f, 0.2f)))
				{
					this._floatLeft = false;
				}
			}
			else if (Utility.HeadToFloat(ref this._hoverOffsetX, 8f, Utility.RandomBetween(0.1f, 0.2f)))
			{
				this._floatLeft = true;
			}
			this.PositionF = new Vector2(this.PositionF.X + this._hoverOffsetX, this.PositionF.Y + this._hoverOffset);
		}

		public override void DrawDebug(SpriteBatch spriteBatch)
		{
			base.DrawDebug(spriteBatch);
			spriteBatch.DrawPosition(this.TargetPosition, Color.Red);
			// Shows the Attack2 phase label at the wasp, plus markers for the target and the
			// stinger.
			if (this.State == EnemyState.Attack2)
			{
				string text = "1 -To TOP";
				if (this.phase2)
				{
					text = "2 -To READY";
				}
				else if (this.phase3)
				{
					text = "3 -GOGOGO";
				}
				else if (this.phase4)
				{
					text = "4 -To EXIT";
				}
				spriteBatch.DrawString(GlobalShare.Font_Small, text, this.Position, Color.Fuchsia);
			}
			spriteBatch.DrawPosition(this.StingerPosition, Color.Red);
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			// During Attack3 the current animation is drawn with the flash effect at the jitter
			// offset, replacing base.Draw.
			if (this.State == EnemyState.Attack3)
			{
				base.FlashEffectStart(spriteBatch);
				base.CurrentAnimation.Draw(spriteBatch, this.jitterPos + this.Position);
				base.FlashEffectEnd(spriteBatch);
				return;
			}
			base.Draw(spriteBatch);
		}
	}
}
