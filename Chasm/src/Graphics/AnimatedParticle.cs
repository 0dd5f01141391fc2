/*
 * Simulates and draws one animated sprite particle, which either homes in on the local player as a
 * pickup or moves under gravity, friction and tile collisions. Initialize resets every field so an
 * instance can be reused, and it must run before Update or Draw because both use Animation. Update
 * runs once per frame and returns false when the particle should be removed. Dispose then clears
 * IsAlive, may grant the particle's Value as mana, and can queue the animation back to Database.
 * Draw renders at the rounded position and scales the color by the fade alpha when Fade is set.
 */
using System;
using welsalor.common;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;

namespace Chasm.Graphics
{
	public class AnimatedParticle
	{
		public Animation2D Animation;

		public Vector2 Position;

		public Color Color;

		public Vector2 Velocity;

		/// <summary>
		/// Multiplied into blocked velocity components on collision and into the rider velocity as
		/// it decays; for example, 0.5 halves a blocked component.
		/// </summary>
		private float _restitution;

		public bool IsSettled;

		/// <summary>
		/// Seconds spent settled; Update removes the particle once this exceeds _settleTime.
		/// </summary>
		private float _settledElapsed;

		public bool HasLifetime;

		public float LifetimeElapsed;

		public float LifetimeMax;

		public bool UseGravity;

		public float WaitTime;

		public bool IsAlive;

		public PickupType PickupType;

		/// <summary>
		/// Velocity taken from a ride controller under the particle and added to each move; once
		/// contact ends it decays by _restitution every frame.
		/// </summary>
		private Vector2 _riderVelocity;

		private float _settleTime;

		private float _gravity;

		public float AirResitance;

		public bool Fade;

		public bool DisposeAnimation;

		public bool RotateEffect;

		public float Rotation
		{
			get;
			set;
		}

		/// <summary>
		/// Anchor for pickup wandering, which aims within 5 units of it, and the centre of the
		/// rotate-effect orbit.
		/// </summary>
		private Vector2 startPosition;

		public float Distance;

		public float DistanceSpeed;

		public float RotationSpeed;

		public float IncrementRotationSpeed;

		public float TargetRotationSpeed;

		public bool RemoveOnAnimationFinish;

		public bool UseCollisions
		{
			get;
			set;
		}

		public bool Flip
		{
			get;
			set;
		}

		public bool HitGround;

		public bool IsPickedUp;

		private float _elapsedTime;

		/// <summary>
		/// Draw multiplier that Update lowers over the second half of the lifetime when Fade is
		/// set.
		/// </summary>
		private float _alpha;

		public int Value;

		public bool IsFollowingPlayer;

		/// <summary>
		/// Blend rate for steering toward the player: it starts at 0.12 and rises by 0.001 per
		/// frame toward 1, so homing tightens over time.
		/// </summary>
		private float _acceleration;

		private Vector2 _target;

		public void Initialize(Animation2D animation, Vector2 position, float restitution1, float lifetime, Vector2 velocity, Color color, bool gravity = true, float grav = 0f, float waitTime = 0f, float settleTime = 2f)
		{

			this.RemoveOnAnimationFinish = false;
			this._elapsedTime = 0f;
			this._alpha = 1f;


			// A zero grav with gravity enabled falls back to GameSettings.Gravity; any other grav
			// is stored as given.
			if (gravity && grav == 0f)
			{
				this._gravity = GameSettings.Gravity;
			}
			else
			{
				this._gravity = grav;
			}
			this.IsPickedUp = false;
			this.PickupType = PickupType.None;
			this._acceleration = 0.12f;
			this.IsFollowingPlayer = false;
			this.IncrementRotationSpeed = 0f;
			this.Distance = 0f;
			this.HitGround = false;
			this.startPosition = position;
			this._target = this.startPosition;
			this.RotateEffect = false;
			this.Rotation = 0f;
			this.DisposeAnimation = false;
			this.Flip = false;
			this.Fade = false;
			this.AirResitance = 0f;
			this.IsAlive = true;
			this.UseGravity = gravity;
			this.Animation = animation;
			// Animation must be non-null here, since Play is called on it directly.
			this.Animation.Play();
			this.UseCollisions = true;
			this._settleTime = settleTime;
			this.Position = position;
			this._restitution = restitution1;
			this.Color = color;
			this.Velocity = velocity;
			this.IsSettled = false;
			this._settledElapsed = 0f;
			this.LifetimeElapsed = 0f;
			this.WaitTime = waitTime;
			// A lifetime of zero or less disables expiry, and LifetimeMax keeps its earlier value
			// unread.
			if (lifetime > 0f)
			{
				this.HasLifetime = true;
				this.LifetimeMax = lifetime;
			}
			else
			{
				this.HasLifetime = false;
			}
			this.Velocity = velocity;
			this._riderVelocity = Vector2.Zero;
		}

		public void Dispose(bool isCleanup)
		{
			this.IsAlive = false;
			// A followed pickup disposed outside cleanup still grants its mana; CheckEssenceMana
			// skips it if Update already collected it.
			if (this.IsFollowingPlayer && !isCleanup)
			{
				this.CheckEssenceMana();
			}
			if (this.DisposeAnimation)
			{
				this.DisposeAnimation = false;
				Database.EnqueueAnimation(this.Animation);
			}
			this.Animation = null;
		}

		private void CheckEssenceMana()
		{
			// IsPickedUp stops a second grant, because both Update and Dispose call this.
			if (!this.IsPickedUp && GlobalShare.LocalPlayer.IsAlive && this.PickupType == PickupType.Mana)
			{
				int amount = this.Value;
				if (GlobalShare.LocalPlayer.HasACC("accessory_dragonring"))
				{
					amount *= 2;
				}
				GlobalShare.LocalPlayer.AddMP(amount, this.Position);
				this.IsPickedUp = true;
			}
		}

		/// <summary>
		/// Returns false when the particle should be removed: the animation has finished with
		/// RemoveOnAnimationFinish set, a pickup is collected, the lifetime runs out, or the settle
		/// time has passed.
		/// </summary>
		public bool Update(float elapsedTime)
		{
			if (!this.IsAlive)
			{
				return false;
			}
			this._elapsedTime += elapsedTime;
			float gravity = this._gravity;

			this.Animation.Update(elapsedTime);
			if (this.RemoveOnAnimationFinish && this.Animation.IsFinished)
			{
				return false;
			}
			if (this.PickupType != PickupType.None)
			{
				// After half a second, pickups ease their velocity toward 5 units per frame aimed
				// at the player.
				if (GlobalShare.LocalPlayer.IsAlive && this._elapsedTime > 0.5)
				{
					this.IsFollowingPlayer = true;
					Vector2 toPlayer = GlobalShare.LocalPlayer.Position - this.Position;
					if (toPlayer != Vector2.Zero)
					{
						toPlayer.Normalize();
					}
					Vector2 followVelocity = toPlayer * 5f;
					this._acceleration = Utility.HeadToFloat(this._acceleration, 1f, 0.001f);
					this.Velocity = Utility.HeadToPosition(this.Velocity, followVelocity, this._acceleration);
					this.Position += this.Velocity;
				}
				else if (Vector2.Distance(this.Position, this._target) < 2f)
				{
					this._target = new Vector2(this.startPosition.X + (float)Utility.RandomBetween(-5, 5), this.startPosition.Y + (float)Utility.RandomBetween(-5, 5));
				}
				else
				{
					Vector2 toTarget = this._target - this.Position;
					if (toTarget != Vector2.Zero)
					{
						toTarget.Normalize();
					}
					Vector2 wanderVelocity = toTarget * 3f;
					this.Velocity = Utility.HeadToPosition(this.Velocity, wanderVelocity, 0.1f);
					this.Position += this.Velocity;
				}
				// Contact within 5 units collects the pickup and ends it.
				if (GlobalShare.LocalPlayer.IsAlive && Vector2.Distance(this.Position, GlobalShare.LocalPlayer.Position) < 5f)
				{
					this.CheckEssenceMana();
					return false;
				}
				return true;
			}
			else
			{
				// While WaitTime remains the particle is frozen, though its animation still
				// advances and the lifetime does not run.
				if (this.WaitTime > 0f)
				{
					this.WaitTime -= elapsedTime;
					return true;
				}
				if (this.HasLifetime)
				{
					this.LifetimeElapsed += elapsedTime;
					if (this.Fade)
					{
						// With LifetimeMax 2 and 1.5 elapsed, the ratio is 0.75, giving a fade
						// progress of 0.25 and an alpha of 0.5; alpha reaches 0 at the end.
						float lifeRatio = this.LifetimeElapsed / this.LifetimeMax;
						if (lifeRatio > 0.5f)
						{
							float fadeProgress = lifeRatio - 0.5f;
							this._alpha = 1f - fadeProgress / 0.5f;
						}
						if (this.LifetimeElapsed >= this.LifetimeMax)
						{
							this._alpha = 0f;
						}
					}
					if (this.LifetimeElapsed >= this.LifetimeMax)
					{
						return false;
					}
				}
				// The orbit replaces physics: position comes from startPosition, Distance and
				// Rotation, and the angle wraps to -Pi after passing Pi.
				if (this.RotateEffect)
				{
					this.Position = Utility.GetVectorFromDistanceAndAngle(this.startPosition, this.Distance, this.Rotation);
					this.Rotation += this.RotationSpeed;
					if (this.IncrementRotationSpeed > 0f)
					{
						this.RotationSpeed = Utility.HeadToFloat(this.RotationSpeed, this.TargetRotationSpeed, this.IncrementRotationSpeed);
					}
					if (this.Rotation > MathHelper.Pi)
					{
						this.Rotation = -MathHelper.Pi;
					}
					this.Distance += this.DistanceSpeed;
					return true;
				}
				if (!this.IsSettled)
				{
					bool inWater = false;
					if ((double)this.AirResitance != 0.0)
					{
						this.Velocity.X = Utility.HeadToFloat(this.Velocity.X, 0f, this.AirResitance);
					}
					// Water cuts the vertical speed target to a tenth.
					if (GlobalShare.World.GetTileType(new Vector2(this.Position.X, this.Position.Y)) == TileType.Water)
					{
						inWater = true;
						gravity *= 0.1f;
					}
					if (this.UseGravity)
					{
						// The gravity value acts as a target vertical speed, and Velocity.Y moves
						// toward it by 0.15 each frame.
						if (this.Velocity.Y < gravity)
						{
							this.Velocity.Y += 0.15f;
						}
						else if (this.Velocity.Y > gravity)
						{
							this.Velocity.Y -= 0.15f;
						}
					}
					if (this.Velocity.X != 0f)
					{
						float friction = 0.01f;
						this.Velocity.X += ((this.Velocity.X > 0f) ? (-friction) : friction);
						if (inWater)
						{
							this.Velocity.X *= 0.98f;
						}
					}
					if (this.UseCollisions)
					{
						// The full next position is tested first; each axis is then tested alone
						// to decide which component is scaled by restitution.
						Vector2 nextPosition = this.Position + this.Velocity;
						RaycastResult raycastResult = GlobalShare.World.PointCheck(nextPosition, false, false, false, TileType.Normal);
						if (raycastResult.Hit)
						{
							bool bouncedX = false;
							this.HitGround = true;
							if (this.Velocity.X != 0f)
							{
								if (GlobalShare.World.PointCheckSimple(new Vector2(this.Position.X + this.Velocity.X, this.Position.Y), false, false, false, TileType.Normal))
								{
									this.Velocity.X *= this._restitution;
									bouncedX = true;
								}
								if (inWater)
								{
									this.Velocity.X *= 0.98f;
								}
							}
							if (this.Velocity.Y != 0f)
							{
								if (GlobalShare.World.PointCheckSimple(new Vector2(this.Position.X, this.Position.Y + this.Velocity.Y), false, false, false, TileType.Normal))
								{
									this.Velocity.Y *= this._restitution;
									// When only the vertical move is blocked, X is multiplied by
									// -2 times the restitution; with a restitution of 0.3 and X of
									// 1, it becomes -0.6.
									if (!bouncedX)
									{
										this.Velocity.X *= -this._restitution * 2f;
									}
								}
								if (inWater)
								{
									this.Velocity.X *= 0.98f;
								}
							}
							if (raycastResult.RideController != null)
							{
								this._riderVelocity = raycastResult.RideController.Velocity;
							}
							else if (this._riderVelocity != Vector2.Zero)
							{
								this._riderVelocity *= this._restitution;
							}
						}
						else if (this._riderVelocity != Vector2.Zero)
						{
							this._riderVelocity *= this._restitution;
						}
						this.Position += this.Velocity + this._riderVelocity;
						// The particle settles once solid ground lies one unit below and both
						// speed components are under 0.03.
						if (GlobalShare.World.PointCheckSimple(new Vector2(this.Position.X, this.Position.Y + 1f), false, false, false, TileType.Normal) && Math.Abs(this.Velocity.X) < 0.03f && Math.Abs(this.Velocity.Y) < 0.03f)
						{
							this.IsSettled = true;
						}
					}
					else
					{
						this.Position += this.Velocity + this._riderVelocity;
					}
				}
				else
				{
					// A settled particle still rides any platform below it and expires after
					// _settleTime seconds.
					RaycastResult raycastResult2 = GlobalShare.World.PointCheck(new Vector2(this.Position.X, this.Position.Y + 1f), false, false, false, TileType.Normal);
					if (raycastResult2.RideController != null)
					{
						this.Position += raycastResult2.RideController.Velocity;
					}
					this._settledElapsed += elapsedTime;
					if (this._settledElapsed > this._settleTime)
					{
						return false;
					}
				}
				return true;
			}
		}

		public void Draw(SpriteBatch sb)
		{
			if (!this.IsAlive)
			{
				return;
			}
			// The alpha is applied only when Fade is set, so non-fading particles ignore it.
			if (this.Fade)
			{
				this.Animation.Draw(sb, Vector2.Round(this.Position), this.Flip, this.Rotation, this.Color * this._alpha);
			}
			else
			{
				this.Animation.Draw(sb, Vector2.Round(this.Position), this.Flip, this.Rotation, this.Color);
			}
		}
	}
}
