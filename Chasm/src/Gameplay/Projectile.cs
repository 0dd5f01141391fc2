/*
 * Models a single projectile that one of the Initialize overloads or IntializeRotating sets up,
 * Update advances once per frame, and Draw renders. Every setup method first calls ResetDefaults,
 * so an instance can be reused without carrying state from its last flight. Update picks a motion
 * model from ProjectileType: homing, arched with bounces, spiral, orbit, sine bob, straight, or an
 * out-and-back throw for the remaining types. It then runs UpdateHitLogic, which tests the current
 * animation frame's hitboxes against the local player, other projectiles, enemies and room props.
 * Kill fires the killed callback once, spawns death effects unless asked to clean up only, and
 * clears IsAlive, after which Update returns false.
 */
using System;
using Chasm.Graphics;
using Chasm.Gameplay.Weapons;
using welsalor.common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
	public class Projectile
	{
		/// <summary>
		/// Being negative, this flips a component as it damps it: an X velocity of 10 becomes -3
		/// after a wall bounce.
		/// </summary>
		private readonly float restitution = -0.3f;
		/// <summary>
		/// Opacity that multiplies the draw tint. Update kills the projectile once it reaches zero
		/// or below.
		/// </summary>
		private float _alpha;
		private float _elapsedFadeTime;
		/// <summary>
		/// Set after an arched projectile bounces, which moves Update into its ground-contact
		/// branch. It is cleared once the next position is free of tiles.
		/// </summary>
		public bool _hitGround;
		/// <summary>
		/// Set once an out-and-back projectile nears its target or runs out of travel time. From
		/// then on Update steers it back to Parent.
		/// </summary>
		private bool _isOnreturn;
		/// <summary>
		/// Called by Kill at most once, because Kill clears it right after the call.
		/// </summary>
		private Action<Projectile> _killedCallback;
		public ProjectileCategory Category;
		public Color FlashColor = Color.Red;
		public float FlashSpeed = 2f;
		public float Gravity = 15f;
		/// <summary>
		/// Time window passed to HitRegister.RegisterHit for enemy hits.
		/// </summary>
		public float IgnoreTime = 0.2f;
		public int MinTargetDistance = 10;
		/// <summary>
		/// Passed by reference to Pulse, so the flash phase carries over between frames.
		/// </summary>
		private float _pulsetimer;
		/// <summary>
		/// Either 0 or 10 on Y, chosen at random by the parented Initialize. It raises both the
		/// toss and the boomerang target.
		/// </summary>
		private Vector2 _returnoffset;
		public float Scale = 1f;
		/// <summary>
		/// Seconds since the last reset. It drives the Sign bob and the 5-second limit on a return
		/// flight.
		/// </summary>
		public float TotalElapsed;
		public float Angle;
		public Animation2D Animation;
		public bool CanHit;
		public string DeathAnimationKey;
		public bool DeathEffectsOnTimeUp;
		public SoundDescription DeathSound;
		public float DeathTimer;
		public bool DisposeAnimation;
		public float Distance;
		public DamageType DmgType;
		public float FadeTime;
		public float FlashDeathTime;
		public bool FlipAnimation;
		public bool HasSettled;
		public float HomingDirectionUpdateSpeed;
		/// <summary>
		/// Incremented by every ResetDefaults. UpdateHitLogic skips any touched projectile whose Id
		/// equals this one.
		/// </summary>
		public int Id;
		public bool IgnoreCollisions;
		public bool IgnoreEnemyCollisions;
		public bool IgnorePlatforms;
		public bool IsSticky;
		public bool KillOnCollision;
		public bool KillOnCollisionGroundOnly;
		public bool KilledByPlayer;
		public Vector2 LastPosition;
		/// <summary>
		/// Bounces left for arched motion. At zero, the next ground contact settles the projectile
		/// instead.
		/// </summary>
		public int MaxBounceCount;
		public float MaxHomingTime;
		public bool StopOnHit;
		public float MaxTravelTime;
		/// <summary>
		/// Scales both gravity and per-step movement in the arch and out-and-back branches. Reset
		/// to 6.5.
		/// </summary>
		public float Multiplier;
		public Body Parent;
		public Point PointcheckOffset;
		public Vector2 Position;
		public ProjectileType ProjectileType;
		public bool RotateToAngle;
		public bool ShowWaiting;
		public float Speed;
		public float StayDuration;
		public object Tag;
		public Vector2 TargetPosition;
		public Action<Projectile> UpdateCustomLogic;
		public Vector2 Velocity;
		/// <summary>
		/// While positive, Update only counts it down and does not move the projectile. Draw hides
		/// it unless ShowWaiting is set.
		/// </summary>
		public float WaitTime;
		public bool IsPoison;

		/// <summary>
		/// Inclusive test against the camera's world bounds. Fading uses it to skip death effects
		/// off screen.
		/// </summary>
		public bool IsOnScreen
		{
			get
			{
				return (Position.X >= GlobalShare.Camera.WorldBounds.Left) && (Position.X <= GlobalShare.Camera.WorldBounds.Right) && (Position.Y >= GlobalShare.Camera.WorldBounds.Top) && (Position.Y <= GlobalShare.Camera.WorldBounds.Bottom);
			}
		}

		public int Damage { get; set; }

		public bool IsAlive { get; private set; }

		public float Rotation { get; set; }

		/// <summary>
		/// Minimal setup for straight flight: no gravity, no bounces, and Damage and CanHit left at
		/// their reset values. The LightArch type sends Update through its arch branch.
		/// </summary>
		public void Initialize(ProjectileCategory category, Animation2D animation, Vector2 position, Vector2 velocity, Action<Projectile> killed = null)
		{
			ResetDefaults();
			Category = category;
			IgnoreEnemyCollisions = category != ProjectileCategory.Player;
			_killedCallback = killed;
			Animation = animation;
			Animation.Play();
			ProjectileType = ProjectileType.LightArch;
			Position = position;
			Velocity = velocity;
			Gravity = 0f;
			MaxBounceCount = 0;
		}

		/// <summary>
		/// Turns the target into a unit heading and delegates. Note that the heading is passed
		/// before the start position.
		/// </summary>
		public void Initialize(ProjectileCategory category, Animation2D animation, Vector2 targetPosion, Vector2 startPosition, int damage, bool canHit, Action<Projectile> killedCallback,
			float speed = 65f, float gravity = 15f, float rotation = 0f, bool rotateToAngle = false)
		{
			var heading = targetPosion - startPosition;
			heading.Normalize();
			Initialize(category, animation, heading, startPosition, damage, canHit, speed, killedCallback, gravity, rotation, rotateToAngle);
		}

		/// <summary>
		/// Velocity is heading times speed; for example, heading (1,0) with speed 65 gives (65,0).
		/// LastPosition is seeded so the first swept player test starts at the spawn point.
		/// </summary>
		public void Initialize(ProjectileCategory category, Animation2D animation, Vector2 heading, Vector2 position, int damage, bool canHit, float speed = 65f, Action<Projectile> killedCallback = null, float gravity = 15f, float rotation = 0f, bool rotateToAngle = false)
		{
			ResetDefaults();
			Category = category;
			CanHit = canHit;
			Damage = damage;
			Gravity = gravity;
			ProjectileType = ProjectileType.LightArch;
			Animation = animation;
			RotateToAngle = rotateToAngle;
			Rotation = rotation;
			IgnoreEnemyCollisions = category != ProjectileCategory.Player;
			_killedCallback = killedCallback;
			Animation.Play();
			Position = position;
			Speed = speed;
			Velocity = heading * speed;
			LastPosition = Position;
			UpdateRotation();
		}

		/// <summary>
		/// Places a thrown projectile relative to Parent, then derives a target and an apex and
		/// computes the launch velocity from them.
		/// </summary>
		public void Initialize(ProjectileCategory category, Animation2D animation, ProjectileType projectileType, Body parent, Vector2 targetPosion, Vector2 startOffset, int damage, bool canHit, Action<Projectile> killedCallback = null)
		{
			ResetDefaults();
			Category = category;
			CanHit = canHit;
			Damage = damage;
			ProjectileType = projectileType;
			Animation = animation;
			Parent = parent;
			_killedCallback = killedCallback;
			IgnoreEnemyCollisions = category != ProjectileCategory.Player;
			var xoffset = 0f;
			if (Parent != null)
			{
				// Player and enemy projectiles mirror in opposite ways. A player projectile keeps
				// the X offset when facing left and flips when facing right; an enemy projectile
				// flips when facing left.
				if (Category == ProjectileCategory.Player)
				{
					if (Parent.Facing == Direction.Left)
						xoffset = startOffset.X;
					else
					{
						xoffset = -startOffset.X;
						FlipAnimation = true;
					}
				}
				else
				{
					if (Parent.Facing == Direction.Left)
					{
						xoffset = startOffset.X;
						FlipAnimation = true;
					}
					else
						xoffset = -startOffset.X;
				}
				Animation.Play();
				Position = new Vector2(Parent.PositionF.X + xoffset, Parent.PositionF.Y - startOffset.Y);
			}
			else
			{
				Animation.Play();
				// Without a parent, startOffset is used as the absolute spawn position.
				Position = startOffset;
			}

			// Keeps the launch point, because later steps may move TargetPosition but the apex and
			// angle are measured from here.
			var realPosition = Position;
			var tossHeight = 110f;
			if (projectileType == ProjectileType.BoomeRang)
				tossHeight = 100f;

			// When the draw gives 0, the toss rises 10 and the return path is offset 10 higher.
			if (Utility.RandomBetween(0, 2) == 0)
			{
				tossHeight += 10f;
				_returnoffset = new Vector2(0, 10);
			}
			else
				_returnoffset = new Vector2(0, 0);

			// Arch types aim at the given target, jittered by up to 4 on X and raised by 5. Every
			// other type gets a fixed target 150 to one side and 35 (plus the offset) up, and is
			// always able to hit. That branch reads Parent.Facing, so those types need a parent.
			if (projectileType == ProjectileType.Arch || projectileType == ProjectileType.LightArch)
				TargetPosition = targetPosion + new Vector2(Utility.RandomBetween(-4f, 4f), -5f);
			else
			{
				CanHit = true;
				if (Parent.Facing == Direction.Left)
					TargetPosition = Position + new Vector2(150f, -35f - _returnoffset.Y);
				else
					TargetPosition = Position - new Vector2(150f, 35f + _returnoffset.Y);
			}

			LastPosition = Position;
			var distance = Position.DistanceX(TargetPosition);
			// A horizontal distance under 20 is pushed out to 20 plus 0 to 8, on the same side, so
			// the arc keeps some width.
			if (distance < 20)
			{
				distance = 20 + Utility.RandomBetween(0, 8);
				if (TargetPosition.X < Position.X)
					TargetPosition = Position.Add(-distance, 0);
				else
					TargetPosition = Position.Add(distance, 0);
			}

			// For example, distance 120 with the target 30 above the launch gives 15 + 30·0.8 =
			// 39, then ±6 of jitter.
			if (ProjectileType == ProjectileType.LightArch)
			{
				tossHeight = distance / 8f;
				tossHeight += (Position.Y - TargetPosition.Y) * (distance / 150f);
				tossHeight += Utility.RandomBetween(-6f, 6f);
			}
			else if (projectileType != ProjectileType.BoomeRang)
				TargetPosition.Y = Position.Y;

			// The apex lies halfway across the horizontal span, measured from whichever end has
			// the smaller X, and tossHeight above the launch point.
			var peek = new Vector2();
			if (realPosition.X> TargetPosition.X)
				peek = new Vector2(TargetPosition.X + (distance/2f), realPosition.Y- tossHeight);
			else
				peek = new Vector2(realPosition.X + (distance/2f), realPosition.Y- tossHeight);

			// LightArch flies straight toward the apex at a fixed 60.5. Other types get a
			// ballistic velocity at the angle from the launch point to the apex.
			if (ProjectileType == ProjectileType.LightArch)
			{
				var vel = peek - realPosition;
				vel.Normalize();
				Velocity = vel * 60.5f;
			}
			else
				Velocity = BallisticVel(Position, TargetPosition, Utility.AngleBetweenVectors(realPosition, peek), Gravity);
		}

		/// <summary>
		/// Orbit setup. TargetPosition is the centre, and Speed is the angle added on each Update
		/// call rather than per second.
		/// </summary>
		public void IntializeRotating(ProjectileCategory category, Animation2D animation, Vector2 center, float distance, float angle, int damage, float speed = 0.02f, Action<Projectile> killedCallback = null)
		{
			ResetDefaults();
			Category = category;
			Animation = animation;
			Animation.Play();
			IgnoreEnemyCollisions = category != ProjectileCategory.Player;
			ProjectileType = ProjectileType.Rotating;
			TargetPosition = center;
			Distance = distance;
			Position = Utility.GetVectorFromDistanceAndAngle(center, Distance, angle);
			Angle = angle;
			Damage = damage;
			Speed = speed;
			IsAlive = true;
			_killedCallback = killedCallback;
		}

		/// <summary>
		/// Returns target when the angle between the vectors is under maxAngle. Otherwise it slerps
		/// part of the way: an angle of 0.5 with a max of 0.1 moves 20 percent.
		/// </summary>
		public static Vector2 RotateTowards(Vector2 source, Vector2 target, float maxAngle)
		{
			var a = source.Angle(target);
			if (a < maxAngle)
				return target;
			
			return Utility.Slerp(source, target, maxAngle/a);
		}

		/// <summary>
		/// Builds a direction whose X is never negative, tilts it to the launch angle, and scales
		/// it by the launch speed. Example: angle π/4, flat span 100, gravity 15 gives √(−1500) →
		/// −38.7 through SquareRoot, so the result is (0.707, 0.707)·−38.7.
		/// </summary>
		public static Vector2 BallisticVel(Vector2 pos1, Vector2 pos2, float angle, float gravity)
		{
			var h = Vector2.Zero;
			if (pos1.X < pos2.X)
				h = pos2 - pos1;
			else
				h = pos1 - pos2;

			var dh = h.Y;
			h.Y = 0f;
			var dist = h.Length();
			h.Y = dist*(float) Math.Tan(angle);
			dist += dh/(float) Math.Tan(angle);

			var vel = SquareRoot((dist*-gravity)/Math.Sin(2f*angle));
			h.Normalize();
			return h*(float) vel;
		}

		/// <summary>
		/// Tests only the first hitbox of the current frame, unflipped and unrotated. It requires
		/// CanHit unless ignoreCanHit is set, and a hit marks KilledByPlayer.
		/// </summary>
		public bool HitTest(Rectangle r, bool ignoreCanHit = false)
		{
			if (Animation.Info.Hitboxes.Count > 0 && (ignoreCanHit || CanHit) && r.Intersects(Animation.Info.Hitboxes[Animation.CurrentFrame][0].GetTranslated(Position, false, 0f, 0, 1f)))
			{
				KilledByPlayer = true;
				return true;
			}

			return false;
		}

		public void Kill(bool cleanupOnly)
		{
			if (_killedCallback != null)
			{
				_killedCallback(this);
				_killedCallback = null;
			}

			// A cleanup-only kill skips the death animation and the sound but still ends the
			// projectile.
			if (!cleanupOnly)
			{
				if (!string.IsNullOrEmpty(DeathAnimationKey))
					GlobalShare.World.AnimatedEffectManager.Add(Database.GetAnimationPooled(DeathAnimationKey), Position);

				SoundHelper.PlayPositional(DeathSound, Position);
			}
			
			IsAlive = false;
			// The animation is returned to Database only after IsAlive is cleared. Update and Draw
			// both check IsAlive before touching Animation.
			if (DisposeAnimation)
			{
				Database.EnqueueAnimation(Animation);
				Animation = null;
			}
		}

		/// <summary>
		/// Swept test against the player. A quick union of each hitbox at the last and current
		/// positions is refined by stepping along the path in increments of half the box's smaller
		/// side. Example: an 8x8 box moved 20 is checked at 4, 8, 12, 16 and 20.
		/// </summary>
		private bool PlayerCollisionTest()
		{
			if (Animation.Info.Hitboxes.Count == 0)
				return false;

			var playerBox = GlobalShare.LocalPlayer.HitBox;
			var thisPos = Position;
			var lastPos = LastPosition;


			for (var i = 0; i < Animation.Info.Hitboxes[Animation.CurrentFrame].Count; i++)
			{
				Hitbox h1 = Animation.Info.Hitboxes[Animation.CurrentFrame][i];
				var thisFrame = h1.GetTranslated(thisPos, FlipAnimation, Rotation, 0, Scale);

				Hitbox h2 = Animation.Info.Hitboxes[Animation.CurrentFrame][i];
				var lastFrame = h2.GetTranslated(lastPos, FlipAnimation, Rotation, 0, Scale);

				var tranBox = thisFrame.Union(lastFrame);

				if (tranBox.Collides(playerBox))
				{
					var rad = Math.Min(thisFrame.Width, thisFrame.Height)/2f;
					var dist = Vector2.Distance(thisPos, lastPos);

					if (dist <= rad)
						return true;

					var steps = (int)(dist/rad);
					var dir = thisPos - lastPos;
					dir.Normalize();
					// For a purely horizontal or vertical move, the union already equals the swept
					// area, so overlapping it counts as a hit.
					if (dir.X == 0 || dir.Y == 0)
						return true;

					for (var j = 1; j <= steps; j++)
					{
						var pos = lastPos + dir*(rad*j);
						var r3 = Animation.Info.Hitboxes[Animation.CurrentFrame][i].GetTranslated(pos, FlipAnimation, Rotation, 0, Scale);

						if (r3.Collides(playerBox))
							return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Resets per-flight state. Position, Velocity, Speed, WaitTime, Parent, Tag and the homing
		/// fields are left unchanged, so callers set them.
		/// </summary>
		public void ResetDefaults()
		{
			TotalElapsed = 0f;

			MinTargetDistance = 10;
			MaxTravelTime = 0f;
			CanHit = false;
			StopOnHit = false;
			TargetPosition = Vector2.Zero;
			ShowWaiting = false;
			Damage = 10;
			DmgType = DamageType.Cut;
			_killedCallback = null;
			Scale = 1f;
			DeathAnimationKey = "fx_projectile_hit";
			DeathSound = SoundDescription.Empty;
			DeathEffectsOnTimeUp = true;
			IsSticky = false;
			IgnoreCollisions = false;
			FadeTime = 0f;
			HasSettled = false;
			IgnoreEnemyCollisions = true;
			FlipAnimation = false;
			DisposeAnimation = false;
			IsAlive = true;
			_alpha = 1f;
			_isOnreturn = false;
			_hitGround = false;
			KillOnCollision = false;
			KillOnCollisionGroundOnly = false;
			KilledByPlayer = false;
			_elapsedFadeTime = 0f;
			StayDuration = 0f;
			PointcheckOffset = Point.Zero;
			IsPoison = false;
			MaxBounceCount = 4;
			IgnorePlatforms = false;
			HasSettled = false;
			RotateToAngle = false;
			_hitGround = false;

			IgnoreTime = 0.2f;
			Gravity = 15f;
			DeathTimer = 0f;
			FlashDeathTime = 0f;
			Angle = 0;
			Distance = 0;
			FlashColor = Color.Red;
			FlashSpeed = 13f;
			Multiplier = 6.5f;
			Rotation = 0;
			UpdateCustomLogic = null;

			Id++;
			HitRegister.ResetCollisions(this);
		}

		/// <summary>
		/// Square root that keeps the sign: −9 gives −3, which lets BallisticVel yield a reversed
		/// velocity instead of NaN.
		/// </summary>
		private static double SquareRoot(double d)
		{
			if (d < 0.0)
				return -Math.Sqrt(d*-1.0);
			return Math.Sqrt(d);
		}

		public bool Update(float elapsed)
		{
			if (!IsAlive)
				return false;

			TotalElapsed += elapsed;
			// Saved before any movement, because PlayerCollisionTest sweeps from here to the new
			// position.
			LastPosition = Position;

			// While waiting, the projectile stays in place. Only with ShowWaiting does it animate
			// and test hits.
			if (WaitTime > 0f)
			{
				WaitTime -= elapsed;
				if (ShowWaiting)
				{
					Animation.Update(elapsed);
					if (!UpdateHitLogic(elapsed))
						return false;
				}
				return true;
			}

			var pMove = Vector2.Zero;
			Animation.Update(elapsed);

			// Opacity holds at 1 until 80 percent of FadeTime has passed, then drops; at 90
			// percent, alpha is 1 − 0.7/0.8 = 0.125. When the fade ends, death effects play only
			// if the projectile is on screen.
			if (FadeTime > 0f)
			{
				_elapsedFadeTime += elapsed;
				var per = _elapsedFadeTime/FadeTime;

				if (per > 0.8f)
				{
					var x = per - 0.2f;
					_alpha = 1.0f - x/0.8f*1f;
				}

				if (_elapsedFadeTime >= FadeTime)
				{
					_alpha = 0f;
					Kill(!IsOnScreen);
					return false;
				}
			}
			else if (DeathTimer > 0)
			{
				DeathTimer -= elapsed;
				if (DeathTimer <= 0)
				{
					Kill(!DeathEffectsOnTimeUp);
					return false;
				}
			}

			// Tracks the local player while MaxHomingTime is positive, then keeps flying at the
			// last target. Entering a Normal tile kills it.
			if (ProjectileType == ProjectileType.Homing)
			{
				if (MaxHomingTime > 0)
					TargetPosition = GlobalShare.LocalPlayer.Position;
				var dir = TargetPosition - Position;
				dir.Normalize();

				MaxHomingTime -= elapsed;

				Velocity = Velocity.HeadToPosition(dir*Speed, HomingDirectionUpdateSpeed);
				Position += Velocity*elapsed;

				if (GlobalShare.World.PointCheckSimple(Position, false, false, IgnorePlatforms, TileType.Normal))
				{
					Kill(false);
					return false;
				}
			}
			else if (ProjectileType == ProjectileType.Arch || ProjectileType == ProjectileType.LightArch)
			{
				pMove = Velocity*elapsed*Multiplier;
				var newPos = Position + pMove;

				if (!IgnoreCollisions)
				{
					// On the ground: if the next point is solid, each axis bounces or the
					// projectile stops; otherwise it leaves the ground state.
					if (_hitGround)
					{
						if (GlobalShare.World.PointCheckSimple(newPos, false, false, IgnorePlatforms, TileType.Lava))
						{
							if (StopOnHit && (Animation.IsPlaying) && (Animation.CurrentFrame == 0))
								Animation.Stop();

							if (MaxBounceCount > 0)
							{
								var bounced = false;

								if (Velocity.X != 0 && GlobalShare.World.PointCheckSimple(new Vector2(Position.X + pMove.X, Position.Y), false, false, IgnorePlatforms, TileType.Lava))
								{
									Velocity.X *= restitution;
									bounced = true;
								}

								// Vertical speeds within ±0.4 are zeroed so tiny bounces die out.
								if (Velocity.Y > 0.4f || Velocity.Y < -0.4f)
								{
									if (GlobalShare.World.PointCheckSimple(new Vector2(Position.X, Position.Y + pMove.Y), false, false, IgnorePlatforms, TileType.Lava))
									{
										Velocity.Y = -Velocity.Y*restitution;

										if (!bounced)
											Velocity.X *= -restitution*2f;
									}
								}
								else
									Velocity.Y = 0f;

								MaxBounceCount -= 1;
							}
							else
							{
								Velocity.Y = 0f;
								Velocity.X = 0f;
							}
						}
						else
							_hitGround = false;
					}
					else
					{
						// Airborne: gravity is added, then a raycast from the current to the next
						// position (shifted by PointcheckOffset) snaps the projectile to the hit
						// point.
						Velocity += new Vector2(0f, Gravity*elapsed)*Multiplier;
						var raycastHit = false;

						if (!HasSettled)
						{
							var end = new Vector2(newPos.X + PointcheckOffset.X, newPos.Y + PointcheckOffset.Y);
							var start = new Vector2(Position.X + PointcheckOffset.X, Position.Y + PointcheckOffset.Y);
							Point dest = default(Point);

							raycastHit = GlobalShare.World.Raycast(start.ToPoint(), end.ToPoint(), ref dest, 0, false, true, (Velocity.Y <= 0f), IgnorePlatforms, TileType.Lava);

							if (raycastHit)
								Position = dest.ToVector2();
						}

						// Example bounce with Velocity (20, 30) and mid-range random factors: the
						// result is (7, −7.5), then X × −0.6 gives −4.2, reversing horizontal
						// travel.
						if (HasSettled || raycastHit)
						{
							if (MaxBounceCount > 0)
							{
								_hitGround = true;
								Animation.IsReverse = !Animation.IsReverse;

								if (newPos.X != 0f)
									Velocity = new Vector2(Velocity.X*Utility.RandomBetween(0.3f, 0.4f), -Velocity.Y*Utility.RandomBetween(0.2f, 0.3f));

								Velocity.X *= restitution*2f;
								MaxBounceCount -= 1;
								Gravity = 15f;
							}
							else
							{
								HasSettled = true;
								Velocity = Vector2.Zero;
								if (StopOnHit && Animation.IsPlaying && (Animation.CurrentFrame == 0))
									Animation.Stop();
							}

							// Either flag ends the projectile on any ground contact here.
							if (KillOnCollision || KillOnCollisionGroundOnly)
							{
								Kill(false);
								return false;
							}
						}
					}
				}
				else
					Velocity += new Vector2(0f, Gravity*elapsed)*Multiplier;

				// Movement uses the velocity as changed by this step's bounce or gravity.
				pMove = Velocity*elapsed*Multiplier;
				Position += pMove;
			}
			else if (ProjectileType == ProjectileType.Spiral)
			{
				Distance += Speed;
				Position = Utility.GetVectorFromDistanceAndAngle(Position, Distance, Angle);
				Velocity = Utility.RadiansToVector2(Angle);
				Angle += Speed;
				if (Angle > Math.PI)
					Angle = (float) (-Math.PI);
			}
			else if (ProjectileType == ProjectileType.Rotating)
			{
				// The orbit centre follows Parent, shifted 8 down for a Wraith.
				if (Parent != null)
				{
					TargetPosition = Parent.Position;
					if (Parent is Wraith)
						TargetPosition.Y += 8;
				}
				Position = Utility.GetVectorFromDistanceAndAngle(TargetPosition, Distance, Angle);
				Angle += Speed;
			}
			else if (ProjectileType == ProjectileType.Sign)
			{
				// Removes last frame's bob, moves by Velocity per frame, then adds a new bob of
				// |sin(2t)|·30, which ranges from 0 to 30. At t = 0.785 the bob is 30.
				Position.Y -= Distance;
				var sinoffset = Math.Sin(TotalElapsed * 2);
				var nSin = (float)Math.Abs(sinoffset);
				Position += Velocity;
				Distance = nSin*30f;
				Position.Y += Distance;
				FlipAnimation = Velocity.X > 0;
			}
			else if (ProjectileType == ProjectileType.Simple)
			{
				Position += Velocity;
				FlipAnimation = Velocity.X > 0;
			}
			else
			{
				if (_isOnreturn)
				{
					// Returning: steers from a point 5 below the projectile toward Parent. It
					// steers harder within 20 horizontally and ends silently on touching Parent or
					// after 5 seconds in total.
					var p = Position + new Vector2(0, 5);
					if (Parent != null)
					{
						var d = Parent.PositionF - p;

						if (d != Vector2.Zero)
							d.Normalize();

						var accel = d*66f;
						var acceleration = new Vector2(0.35f, 0.12f)*Multiplier;

						if (Math.Abs(Position.X - Parent.PositionF.X) < 20)
							acceleration = new Vector2(1f, 1f)*Multiplier;

						Velocity = Velocity.HeadToPosition(accel, acceleration);
						pMove = Velocity*elapsed*Multiplier;
						Position += pMove;


						if (Parent.BoundingBox.Collides(Position.ToRectangle()) || TotalElapsed > 5)
						{
							_alpha = 0;
							Kill(true);
							return false;
						}
					}
				}
				else
				{
					Velocity += new Vector2(0f, Gravity*elapsed)*Multiplier;
					pMove = Velocity*elapsed*Multiplier;
					Vector2 newPos2 = Position + pMove;
					var distance2 = Vector2.Distance(newPos2, TargetPosition);

					// An expired MaxTravelTime forces the turn back even far from the target.
					if (MaxTravelTime > 0f)
					{
						MaxTravelTime -= elapsed;
						if (MaxTravelTime <= 0f)
							distance2 = 0f;
					}

					if (distance2 < MinTargetDistance)
						_isOnreturn = true;
					else
					{
						pMove = Velocity*elapsed*Multiplier;
						Position += pMove;
					}
				}
			}


			// A settled projectile with no stay time and no death timer fades at 1.1 per second,
			// about 0.9 seconds from full, and skips hit tests.
			if (HasSettled && StayDuration <= 0 && DeathTimer <= 0)
			{
				if (_alpha > 0f)
					_alpha -= elapsed*1.1f;
			}
			else
			{
				if (!UpdateHitLogic(elapsed))
					return false;
			}

			UpdateRotation();

			if (_alpha <= 0)
			{
				Kill(false);
				return false;
			}

			// The custom hook runs last, and only when this frame did not end the projectile.
			if (UpdateCustomLogic != null)
				UpdateCustomLogic.Invoke(this);

			return true;
		}

		/// <summary>
		/// Aligns Rotation with the direction of travel when RotateToAngle is set.
		/// </summary>
		private void UpdateRotation()
		{
			if (RotateToAngle && MaxBounceCount >= 0)
				Rotation = Velocity.Vector2ToRadians();
		}

		/// <summary>
		/// Returns false when one of its collision checks ends the projectile. Update then stops
		/// that frame.
		/// </summary>
		private bool UpdateHitLogic(float elapsed)
		{
			if (Category != ProjectileCategory.Player)
			{
				if (IsAlive && GlobalShare.LocalPlayer.IsAlive)
				{
					// A sticky projectile that touches the player stuns them for 120, tangles them
					// and dies. Otherwise its stay time counts down only once it has settled.
					if (IsSticky)
					{
						if (PlayerCollisionTest())
						{
							StayDuration = 0;
							GlobalShare.LocalPlayer.StatusEffects.Add(StatusEffectType.Stunned, 120);
							GlobalShare.LocalPlayer.ChangeState(MovementState.Tangled);
							GlobalShare.World.AnimatedEffectManager.AddHitEffect(DamageType.Cut, Position);
							Kill(false);

						}
						else
						{
							if (HasSettled)
								StayDuration -= elapsed;
						}
					}
					else
					{
						if (PlayerCollisionTest())
						{
							// The player decides the outcome. A blocked hit kills the projectile,
							// and poison is applied only on a hit that lands.
							var playerHit = GlobalShare.LocalPlayer.Hit(Parent, DmgType, Damage, Position.ToPoint(), true, true, false);
							if (playerHit.WasBlocked)
								Kill(false);

							if (playerHit.WasHit && IsPoison)
								GlobalShare.LocalPlayer.StatusEffects.Add(StatusEffectType.Poison, 120);							

							if (KillOnCollision && IsAlive)
								Kill(false);
						}

						StayDuration -= elapsed;
					}
				}
			}

			// Player projectiles cancel any live projectile their hitboxes touch, skipping any
			// with a matching Id.
			if (Category == ProjectileCategory.Player && IsAlive && Animation.Info.Hitboxes.ContainsKey(Animation.CurrentFrame))
			{
				var touched = false;
				for (var i = 0; i < Animation.Info.Hitboxes[Animation.CurrentFrame].Count; i++)
				{
					var h =Animation.Info.Hitboxes[Animation.CurrentFrame][i];
					var hitbox = h.GetTranslated(Position, FlipAnimation, 0f, 0, Scale);
					var projectilesHit = GlobalShare.World.ProjectileManager.HitTest(hitbox, false, false, true);

					foreach (Projectile p in projectilesHit.Touching)
					{
						if (p.Id == Id)
							continue;
						if (p.IsAlive)
						{
							touched = true;
							p.Kill(false);
						}
					}
				}

				if (touched && KillOnCollision)
				{
					Kill(false);
					return false;
				}
			}

			if (!IgnoreEnemyCollisions && IsAlive && Animation.Info.Hitboxes.ContainsKey(Animation.CurrentFrame))
			{
				var enemyHit = false;
				for (var i = 0; i < Animation.Info.Hitboxes[Animation.CurrentFrame].Count; i++)
				{
					var h = Animation.Info.Hitboxes[Animation.CurrentFrame][i];
					var hitbox = h.GetTranslated(Position, FlipAnimation, 0f, 0, Scale);
					var enemyHitInfo = GlobalShare.World.SpawnManager.HitTest(hitbox);

					for (var j = 0; j < enemyHitInfo.Touching.Count; j++)
					{
						var baddie = enemyHitInfo.Touching[j];
						var collisionBox = enemyHitInfo.Overlap[j];

						// An enemy is damaged only when RegisterHit returns false. A zero-damage
						// hit still counts toward KillOnCollision.
						if (!HitRegister.RegisterHit(this, baddie, IgnoreTime))
						{
							if (Damage > 0)
								baddie.Hit(new DamageInfo(this, Damage, DmgType, collisionBox.Center.ToVector2()));
							enemyHit = true;
							GlobalShare.World.AnimatedEffectManager.AddHitEffect(DmgType, collisionBox.Center.ToVector2());
						}
					}
				}

				if (KillOnCollision)
				{
					if (enemyHit)
					{
						// No death effect here, since a hit effect was already added at the
						// contact point.
						Kill(true);
						return false;
					}
				}
			}

			if (Category == ProjectileCategory.Player && IsAlive && Animation.Info.Hitboxes.ContainsKey(Animation.CurrentFrame))
			{
				var wasHit = false;
				for (var i = 0; i < Animation.Info.Hitboxes[Animation.CurrentFrame].Count; i++)
				{
					var hitbox = Animation.Info.Hitboxes[Animation.CurrentFrame][i].GetTranslated(Position, FlipAnimation, 0f, 0, Scale);
					var result = GlobalShare.World.CurrentRoom.HitTest(hitbox);
					for (var j = 0; j < result.Touching.Count; j++)
					{
						var prop = result.Touching[j];

						// Props use a fixed 0.5 window. Hits on a HangingLight do not count toward
						// KillOnCollision.
						if (!HitRegister.RegisterHit(this, prop, 0.5f))
						{
							var box = result.Overlap[j];

							if (prop.Hit(this, DmgType, Damage))
							{
								GlobalShare.World.AnimatedEffectManager.AddHitEffect(DmgType, box.Center.ToVector2());
								if (!(prop is HangingLight))
									wasHit = true;
							}
						}
					}
				}
				if (KillOnCollision)
				{
					if (wasHit)
					{
						Kill(false);
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Hidden while waiting unless ShowWaiting is set. In the last FlashDeathTime seconds, the
		/// pulse speeds up as DeathTimer falls; with FlashSpeed 13 and half the flash time left, it
		/// runs at 6.5.
		/// </summary>
		public void Draw(SpriteBatch spriteBatch)
		{
			if (IsAlive)
			{
				if (ShowWaiting || WaitTime <= 0f)
				{
					var tint = Color.White;
					if (FlashDeathTime > 0f && DeathTimer < FlashDeathTime)
						tint = Color.White.Pulse(FlashColor, ref _pulsetimer, FlashSpeed - DeathTimer/FlashDeathTime*FlashSpeed);

					Animation.Draw(spriteBatch, Extensions.Round(Position), FlipAnimation, Rotation, tint*_alpha, Scale);
					if (GlobalShare.Debug)
					{
						spriteBatch.Draw(GlobalShare.WhitePixel, Position, Color.White);
						if (Animation.Info.Hitboxes.ContainsKey(Animation.CurrentFrame))
						{
							for (var i = 0; i < Animation.Info.Hitboxes[Animation.CurrentFrame].Count; i++)
								spriteBatch.DrawRectangle(Animation.Info.Hitboxes[Animation.CurrentFrame][i].GetTranslated(Position, FlipAnimation, Rotation, 0, Scale), Color.White, false);
						}
					}
				}
			}
			// The target marker is drawn in debug mode even after the projectile has died.
			if (GlobalShare.Debug)
				spriteBatch.DrawPosition(TargetPosition, Color.Red);
		}
	}
}
