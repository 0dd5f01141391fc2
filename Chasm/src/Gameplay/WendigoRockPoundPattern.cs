/*
 * Runs one boss attack as a chain of phases. The boss leaps to the ceiling, flips and latches on,
 * then pounds the ceiling a random number of times to drop rocks around the player. After that it
 * dives to the floor, and a shockwave runs outward both ways along the ground. UpdatePattern picks
 * the phase from flags in a fixed priority: land attack, rock pound, idle, landing, pound tell,
 * and otherwise the leap. It returns true when the pattern has finished. Enter clears those flags,
 * and Initialize copies the map bounds and the rock drop height from the boss. Falling rocks are
 * pooled and are updated on every UpdatePattern call and drawn by Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Chasm.Graphics;
using welsalor.common;
using welsalor.common.Lists;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
	public class WendigoRockPoundPattern : BossPattern, IAttacking
	{
		private readonly Animation2D LatchAnimation;
		private readonly Animation2D LeapAnimation;
		private readonly Animation2D PoundAnimation;
		private readonly Animation2D FlipAnimation;
		private readonly Animation2D DiveAnimation;
		private readonly Animation2D GroundPunchAnimation;
		/// <summary>
		/// Length of the dive velocity vector before critical-health scaling.
		/// </summary>
		public float AirDashSpeed = 4;
		private int _cMaxRockPound;
		private int _cRockPound;
		private float _currentIdle;
		private float _currentLatchTime;
		private int _currentMaxRockDrop;
		private float _currentRockStateTime;
		private bool _isLanding;
		private bool _isIdle;
		private bool _isRockPound;
		private bool _rockPoundTell;
		private Vector2 _savedVelocity;
		private Vector2 _targetPosion;
		public int DashDistance = 50;
		public int DashLength = 100;
		public float LeapSpeed = 2.5f;
		/// <summary>
		/// Upper bound for how many ceiling pounds one rock pound phase performs.
		/// </summary>
		private int _maxRockPound = 5;
		public float MaxLatchTime = 0.8f;
		private float _yRockDrop;
		public float RockSpeed = 3;
		private const float MaxIde = 2;
		private int maxRockAmount = 4;
		/// <summary>
		/// Placeholder horizontal bounds that Initialize replaces with the boss's map limits. They
		/// clamp rock placement and stop the shockwave fronts.
		/// </summary>
		private int mapRightBounds = 324;
		private int mapLeftBounds = 62;
		/// <summary>
		/// The two shockwave fronts start at the boss's landing X and move outward by one step per
		/// update.
		/// </summary>
		private float groundEffectLeftX;
		private float groundEffectRightX;
		private float _effectXSpeed = 4.8f;
		/// <summary>
		/// Minimum time the land attack lasts before the pattern may finish.
		/// </summary>
		private float poundAnimationTiming;
		private float rockPoundIntroWait;
		private float rockPoundInitiateWait;
		private bool _landAttack;
		/// <summary>
		/// Accumulates time between shockwave impact effects; it is reset each time effects are
		/// spawned.
		/// </summary>
		private float _effectDelay;
		private float effectMax = 0.1f;
		/// <summary>
		/// Throttle for the rock shatter sound. It is set to 1 after playing and counts down every
		/// update, so the sound plays at most about once a second.
		/// </summary>
		private float maxRockSound;

		private readonly PoolList<Rock> rocks =
			new PoolList<Rock> ();

		public WendigoRockPoundPattern (Boss boss) : base (boss)
		{
			this.LeapAnimation = Database.GetAnimation ("wendigo_jump", false);
			this.LatchAnimation = Database.GetAnimation ("wendigo_ceiling_idle", false);
			this.PoundAnimation = Database.GetAnimation ("wendigo_ceiling_punch", false);
			this.FlipAnimation = Database.GetAnimation ("wendigo_ceiling_flip", false);
			this.DiveAnimation = Database.GetAnimation ("wendigo_ceiling_dive", false);
			this.GroundPunchAnimation = Database.GetAnimation ("wendigo_impact", false);
			// The pool is filled up front with four times maxRockAmount rocks, 16 at the defaults.
			for (int index = 0; index < this.maxRockAmount * 4; ++index) {
				this.rocks.AddToPool (new Rock ());
			}
		}

		/// <summary>
		/// Finds the ceiling above a point. X and _yRockDrop are converted to 16-pixel tile
		/// indices, and the method scans upward for the first tile with a collision shape,
		/// returning its pixel Y. For example, X 100 and _yRockDrop 200 give column 6 starting at
		/// row 12; if row 9 is solid, the result is 144. Row 0 is never tested, and a column with
		/// no solid tile throws.
		/// </summary>
		private float FindCeiling (float currentX)
		{
			int num = (int)((double)currentX / 16.0);
			int index = (int)((double)this._yRockDrop / 16.0);
			for (int i = index; i > 0; --i) {
				if (GlobalShare.World.CurrentRoom.Template.CollisionTileMap [num, i].CollisionShape != TileShape.None) {
					return (float)(i * 16);
				}
			}
			throw new Exception ("Invalid collision");
		}

		private void IntiateRockPound ()
		{
			// The pound count is drawn with _maxRockPound + 1 as the upper bound, and the counter
			// is reset for the new phase.
			this._cMaxRockPound = Utility.RandomBetween (1, this._maxRockPound + 1);
			this._cRockPound = 0;
			this._isRockPound = true;
			// The first pound animation starts only after this 0.7 second wait.
			this.rockPoundIntroWait = 0.7f;
		}

		private void IntiateDiveAttack ()
		{
			// The dive targets a point straight below the boss at the ground height.
			this._targetPosion = new Vector2 (Position.X, this.Boss.GroundPosition.Y);
			Vector2 vector2 = this._targetPosion - Position;
			vector2.Normalize ();
			// The velocity points at the target with speed AirDashSpeed, scaled by the
			// critical-health multiplier. It is saved so the landing phase can reapply it each
			// frame.
			this.Velocity = vector2 * (this.AirDashSpeed * this.CriticalHealthMulti (1.2f));
			this._savedVelocity = this.Velocity;
			this.Facing = (double)this._targetPosion.X > (double)Position.X ? Direction.Right : Direction.Left;
		}

		private void IntiateLandAttack ()
		{
			this.poundAnimationTiming = 0.75f;
			this._landAttack = true;
			// Both shockwave fronts start at the landing X.
			this.groundEffectLeftX = this.Boss.GroundPosition.X;
			this.groundEffectRightX = this.Boss.GroundPosition.X;
			Position = new Vector2 (Position.X, 154f);
			this.PlayAnimation (this.GroundPunchAnimation);
			// Jumps straight to the final frame of the impact animation so the landed pose shows
			// at once.
			this.CurrentAnimation.SetFrame (this.CurrentAnimation.Info.TotalFrames - 1);
			GlobalShare.World.AnimatedEffectManager.Add (AnimatedEffectType.WendigoLand, new Vector2 (Position.X, Position.Y + 22f));
			SoundHelper.PlayPositional (SoundNames.WENDIGO_BOOM, Position, 1f, 0.0f, 400f);
			GlobalShare.Camera.CameraShake (0.6f, 80f, 3);
		}

		private void CheckLandEffectDamage (int x)
		{
			Rectangle area;
			// Damage box for one shockwave front: 16 by 16 pixels, centred on x, with its top 16
			// pixels above ground Y. The player is hit with fire damage only when it overlaps.
			if (!Utility.RectangleIntersect (GlobalShare.LocalPlayer.HitBox, new Rectangle (x - 8, (int)(this.Boss.GroundPosition.Y - 16f), 16, 16), out area)) {
				return;
			}
				GlobalShare.LocalPlayer.Hit ((IAttacking)this, DamageType.Fire, this.Boss.SpawnData.ProjectileDamage1, area.Center, true, false, false);
		}

		public override bool UpdatePattern (float elapsed)
		{
			// Rocks are updated first and in every phase, so rocks dropped earlier keep falling
			// during the dive and the land attack.
			this.UpdateRocks (elapsed);
			// The land attack holds the boss still while the shockwave fronts spread. Once it is
			// set it takes priority over every other phase until Enter clears it.
			if (this._landAttack) {
				this.poundAnimationTiming -= elapsed;
				this.Velocity = Vector2.Zero;
				this._effectDelay += elapsed;
				bool flag = false;
				// The step is per update and is not multiplied by elapsed, so front speed follows
				// the update rate.
				float num1 = this._effectXSpeed * this.CriticalHealthMulti (1.5f);
				// An impact effect is spawned each time _effectDelay passes 0.049 seconds at the
				// default effectMax of 0.1.
				float num2 = this.effectMax * 0.49f;
				if ((double)this.groundEffectLeftX > (double)this.mapLeftBounds) {
					this.groundEffectLeftX -= num1;
					this.CheckLandEffectDamage ((int)this.groundEffectLeftX);
					if ((double)this._effectDelay > (double)num2)
						GlobalShare.World.AnimatedEffectManager.Add (AnimatedEffectType.WendigoImpact, new Vector2 (this.groundEffectLeftX, this.Boss.GroundPosition.Y));
					flag = true;
				}
				if ((double)this.groundEffectRightX < (double)this.mapRightBounds) {
					this.groundEffectRightX += num1;
					this.CheckLandEffectDamage ((int)this.groundEffectRightX);
					if ((double)this._effectDelay > (double)num2)
						GlobalShare.World.AnimatedEffectManager.Add (AnimatedEffectType.WendigoImpact, new Vector2 (this.groundEffectRightX, this.Boss.GroundPosition.Y));
					flag = true;
				}
				if ((double)this._effectDelay > (double)num2)
					this._effectDelay = 0.0f;
				// Live rocks keep the pattern running even after both fronts have left the bounds.
				if (this.rocks.Actives.Count > 0)
					flag = true;
				// The pattern ends only when both fronts are out of bounds, no rocks remain, and
				// the 0.75 seconds have passed. The boss is then nudged down one pixel before true
				// is returned.
				bool flag1 = !flag && (double)this.poundAnimationTiming <= 0.0;
				if (flag1) {
					Position = new Vector2 (Position.X, Position.Y + 1f);
				}
				return flag1;
			} else if (this._isRockPound) {
				// The punch sound is tied to the moment frame 4 begins.
				if (this.CurrentAnimation == this.PoundAnimation && (this.CurrentAnimation.IsNewFrame && this.CurrentAnimation.CurrentFrame == 4))
					SoundHelper.PlayPositional (SoundNames.WENDIGO_CEILING_PUNCH, Position, 1f, 0.0f, 400f);
				// After each completed punch, rocks drop and the latch animation plays. The boss
				// then waits 1 second, or 2 seconds after the last punch, before the next punch or
				// the dive.
				if (this.CurrentAnimation == this.PoundAnimation && this.CurrentAnimation.IsFinished) {
					this.IntiateRockDrop ();
					this.rockPoundInitiateWait = this._cRockPound == this._cMaxRockPound - 1 ? 2f : 1f;
					this.PlayAnimation (this.LatchAnimation);
				}
				// During the intro wait the phase returns early, so no pound timing runs until the
				// first punch starts.
				if ((double)this.rockPoundIntroWait > 0.0) {
					this.rockPoundIntroWait -= elapsed;
					if ((double)this.rockPoundIntroWait <= 0.0)
						this.PlayAnimation (this.PoundAnimation);
					return false;
				}
				if ((double)this.rockPoundInitiateWait > 0.0) {
					this.rockPoundInitiateWait -= elapsed;
					if ((double)this.rockPoundInitiateWait <= 0.0) {
						++this._cRockPound;
						// After the final pound the boss stops pounding and starts the dive, with
						// IsTell set for its duration.
						if (this._cRockPound >= this._cMaxRockPound) {
							this._isRockPound = false;
							SoundHelper.Play (SoundNames.WENDIGO_GROUND_POUND, 0.9f, 0.1f);
							this.PlayAnimation (this.DiveAnimation);
							this._isLanding = true;
							this.IntiateDiveAttack ();
							IsTell = true;
						} else
							this.PlayAnimation (this.PoundAnimation);
					}
				}
			} else if (this._isIdle) {
				this._currentIdle += elapsed;
				// The idle wait is 2 seconds scaled by the critical-health multiplier. The pattern
				// ends when it expires, but only if no rocks are still active; otherwise the flag
				// is already cleared.
				if ((double)this._currentIdle > 2.0 * (double)this.CriticalHealthMulti (0.7f)) {
					this._isIdle = false;
					if (this.rocks.Actives.Count == 0)
						return true;
				}
			} else if (this._isLanding) {
				this.Velocity = new Vector2 (0.0f, -this.LeapSpeed * 1.5f);
				// A 2-pixel probe just below the ground position, offset down by the dive frame
				// height, detects touchdown. Until it hits, the saved dive velocity overrides the
				// upward velocity set on the previous line.
				Point point1 = new Point ((int)this.Boss.GroundPosition.X, (int)this.Boss.GroundPosition.Y + this.DiveAnimation.Info.FrameSize.Y);
				Point point2 = new Point ((int)this.Boss.GroundPosition.X, (int)this.Boss.GroundPosition.Y + this.DiveAnimation.Info.FrameSize.Y + 2);
				Point hit = new Point ();
				if (GlobalShare.World.Raycast (point1, point2, ref hit, point1.X, true, true, false, false, TileType.Normal)) {
					this._isLanding = false;
					this._isIdle = true;
					this._currentIdle = 0.0f;
					this.IntiateLandAttack ();
				} else
					this.Velocity = this._savedVelocity;
			} else if (this._rockPoundTell) {
				this._currentLatchTime += elapsed;
				if (this.CurrentAnimation.IsFinished ||
				    ((double)this._currentLatchTime > (double)this.MaxLatchTime)) {
					this._rockPoundTell = false;
					IsTell = false;
					this.IntiateRockPound ();
				}
			} else {
				// This is the leap phase. Gravity, walls and ground checks are switched off so the
				// boss can rise into the ceiling, and Exit turns them back on.
				this.Boss.IgnoreGravity = true;
				this.Boss.IgnoreWalls = true;
				this.Boss.IgnoreIsOnGround = true;
				Point point1 = new Point ();
				Point point2 = new Point ();
				this.Velocity = new Vector2 (0.0f, -this.LeapSpeed * 1.5f);
				// The probe point depends on the animation. During the flip it tests a 2-pixel
				// span around the ground position. Before the flip it tests 100 pixels above it,
				// so the ceiling is detected early.
				if (this.CurrentAnimation == this.FlipAnimation) {
					point1 = new Point ((int)this.Boss.GroundPosition.X, (int)this.Boss.GroundPosition.Y + -1);
					point2 = new Point ((int)this.Boss.GroundPosition.X, (int)this.Boss.GroundPosition.Y + 1);
				} else {
					point1 = new Point ((int)this.Boss.GroundPosition.X, (int)this.Boss.GroundPosition.Y + -100);
					point2 = new Point ((int)this.Boss.GroundPosition.X, point1.Y + 1);
				}
				Point hit = new Point ();
				if (GlobalShare.World.Raycast (point1, point2, ref hit, point1.X, true, true, false, false, TileType.Normal)) {
					// In the flip, contact stops the rise. When the flip finishes, the boss
					// latches 16 pixels lower and the pound tell begins.
					if (this.CurrentAnimation == this.FlipAnimation) {
						this.Velocity = Vector2.Zero;
						if (this.CurrentAnimation.IsFinished) {
							this.PlayAnimation (this.LatchAnimation);
							Position = new Vector2 (Position.X, Position.Y + 16f);
							IsTell = true;
							this._rockPoundTell = true;
							SoundHelper.Play (SoundNames.WENDIGO_POUND_TELL, 0.95f, 0.0f);
						}
					} else {
						// The first ceiling contact starts the flip and shifts the boss up 76
						// pixels.
						this.PlayAnimation (this.FlipAnimation);
						Position = new Vector2 (Position.X, Position.Y - 76f);
					}
				}
				// Facing follows the last dive target's X, which is the default vector before any
				// dive has run.
				this.Facing = (double)this._targetPosion.X > (double)Position.X ? Direction.Right : Direction.Left;
			}
			return false;
		}

		private void HitTestRock (Rock r)
		{
			Rectangle area;
			// Every hitbox of the rock's current frame is tested, from last to first. Each
			// overlapping box calls Hit, using the damage type and amount that Boss.HitInfo gives
			// for that box's type.
			int index = r.FallingRock.Info.Hitboxes [r.FallingRock.CurrentFrame].Count - 1;
			while (index > -1) {
				// Boxes are mirrored by the boss's facing, not the rock's.
				Rectangle translated = r.FallingRock.Info.Hitboxes [r.FallingRock.CurrentFrame] [index].GetTranslated (r.Position, this.Facing == Direction.Right, 0.0f, 0, 1f);
				if (Utility.RectangleIntersect (GlobalShare.LocalPlayer.HitBox, translated, out area))
					GlobalShare.LocalPlayer.Hit ((IAttacking)this, this.Boss.HitInfo [r.FallingRock.Info.Hitboxes [r.FallingRock.CurrentFrame] [index].Type].DamageType, this.Boss.HitInfo [r.FallingRock.Info.Hitboxes [r.FallingRock.CurrentFrame] [index].Type].MAT, area.Center, true, false, false);
				--index;
			}
		}

		private void UpdateRocks (float elapsed)
		{
			if (this.rocks.Actives.Count > 0) {
				// The loop runs backward so that returning a dead rock to the pool mid-loop does
				// not skip entries.
				for (int index = this.rocks.Actives.Count - 1; index >= 0; --index) {
					Rock r = this.rocks.Actives [index];
					if (r.IsAlive) {
						r.SpawnTimer -= elapsed;
						// Until SpawnTimer drops below zero, a rock waits at the ceiling and emits
						// one dirt effect. After that it falls RockSpeed pixels per update,
						// hit-testing the player on each step.
						if ((double)r.SpawnTimer < 0.0) {
							r.Position = new Vector2 (r.Position.X, r.Position.Y + this.RockSpeed);
							r.FallingRock.Update (elapsed);
							this.HitTestRock (r);
							Point from = new Point ((int)r.Position.X, (int)r.Position.Y);
							// A 3-pixel probe below the rock marks impact. The rock is then
							// flagged dead and goes back to the pool on the next update.
							Point to = new Point (from.X, from.Y + 3);
							Point hit = new Point ();
							bool impact = GlobalShare.World.Raycast (from, to, ref hit, from.X, true, true, false, false, TileType.Normal);
							if (impact) {
								if ((double)this.maxRockSound <= 0.0) {
									SoundHelper.Play (SoundNames.WENDIGO_ROCK_SHATTER, 0.5f, Utility.RandomBetween (0.05f, 0.2f));
									this.maxRockSound = 1f;
								}
								GlobalShare.World.AnimatedEffectManager.Add (AnimatedEffectType.Land, new Vector2 (to.X, to.Y));
								GlobalShare.World.ParticleManager.AddBloodEffect (new Rectangle (to.X - 4, to.Y - 6, 8, 8), 20, new Color (110, 90, 100, 255), new Color (133, 120, 130, 255), 1f);
							}
							r.IsAlive = !impact;
						} else if (!r.ParticleSpawned) {
							r.ParticleSpawned = true;
							GlobalShare.World.ParticleManager.AddDirtEffect (new Vector2 (r.Position.X, r.Position.Y + 12f));
						}
					} else
						this.rocks.MakeUnusedAt (r);
				}
			}
			// The counter keeps falling even with no rocks, so the first shatter after a quiet
			// spell always plays.
			this.maxRockSound -= elapsed;
		}

		public override void Draw (SpriteBatch sb)
		{
			if (this.rocks.Actives.Count <= 0)
				return;
			for (int index = this.rocks.Actives.Count - 1; index >= 0; --index) {
				Rock active = this.rocks.Actives [index];
				if (active.IsAlive) {
					if (GlobalShare.Debug) {
						for (int i = active.FallingRock.Info.Hitboxes [active.FallingRock.CurrentFrame].Count - 1; i > -1; --i) {
							Rectangle translated = active.FallingRock.Info.Hitboxes [active.FallingRock.CurrentFrame] [i].GetTranslated (active.Position, this.Facing == Direction.Right, 0.0f, 0, 1f);
							sb.DrawRectangle (translated, Color.Fuchsia, false);
						}
					}
					// _currentRockStateTime is set to 0 by IntiateRockDrop, so a rock becomes
					// visible only once its timer passes zero and it starts falling.
					if ((double)active.SpawnTimer < (double)this._currentRockStateTime)
						active.FallingRock.Draw (sb, active.Position, false, 0.0f, Color.White);
				}
			}
		}

		private void IntiateRockDrop ()
		{
			GlobalShare.Camera.CameraShake (0.6f, 80f, 2);
			this._currentRockStateTime = 0.0f;
			float num1 = 0.7f;
			// The rock count runs from 2 up to maxRockAmount times the critical-health multiplier,
			// truncated to an integer.
			this._currentMaxRockDrop = (int)Utility.RandomBetween (2f, (float)this.maxRockAmount * this.CriticalHealthMulti (2f));
			// This tests whether the player is on the right half of the arena. With bounds 62 and
			// 324, the midpoint is 193.
			bool flag = LocalPlayer.Position.X > (float)(this.mapLeftBounds + (this.mapRightBounds - this.mapLeftBounds) / 2);
			int num2 = (int)LocalPlayer.Position.X;
			Animation2D animation = Database.GetAnimation ("trap_rock_16", false);
			for (int index = 0; index < this._currentMaxRockDrop; ++index) {
				// A column pushed past one bound wraps to the opposite bound, so rocks stay inside
				// the arena.
				if (num2 < this.mapLeftBounds)
					num2 = this.mapRightBounds;
				else if (num2 > this.mapRightBounds)
					num2 = this.mapLeftBounds;
				// Each rock starts one frame height below the ceiling found above its column, with
				// a 0.7 second delay before falling.
				float num3 = this.FindCeiling ((float)num2) + (float)animation.Info.FrameSize.Y;
				Rock nextAvailable = this.rocks.GetNextAvailable ();
				nextAvailable.Position = new Vector2 ((float)num2, num3);
				nextAvailable.SpawnTimer = num1;
				nextAvailable.IsAlive = true;
				nextAvailable.FallingRock = animation;
				nextAvailable.ParticleSpawned = false;
				nextAvailable.FallingRock.Play ();
				// Rocks start at the player's X and step toward the arena centre by 1 to a few
				// rock widths each. For example, a player at X 250 gets rocks at 250, then perhaps
				// 218.
				if (flag)
					num2 -= animation.Info.FrameSize.X * Utility.RandomBetween (1, 4);
				else
					num2 += animation.Info.FrameSize.X * Utility.RandomBetween (1, 4);
			}
		}

		/// <summary>
		/// Resets every phase flag and the timers so the pattern restarts from the leap. Rocks left
		/// over from a previous run are cleared.
		/// </summary>
		public override void Enter ()
		{
			IsTell = false;
			this._isLanding = false;
			IsStunned = false;
			this._isIdle = false;
			this._landAttack = false;
			this._isRockPound = false;
			this._rockPoundTell = false;
			this._effectDelay = 0f;
			this.rocks.Reset ();
			this.PlayAnimation (this.LeapAnimation);
			SoundHelper.PlayPositional (SoundNames.WENDIGO_JUMP, Position, 0.4f, 0.0f, 400f);
			this._currentIdle = 0f;
			this._currentLatchTime = 0f;
		}

		/// <summary>
		/// Undoes the gravity, wall and ground overrides that the leap phase turns on.
		/// </summary>
		public override void Exit ()
		{
			this.Boss.IgnoreGravity = false;
			this.Boss.IgnoreWalls = false;
			this.Boss.IgnoreIsOnGround = false;
		}

		public override void Initialize ()
		{
			this.mapLeftBounds = (int)this.Boss.MapLeft;
			this.mapRightBounds = (int)this.Boss.MapRight;
			// Rock ceiling scans start from the top of the room bounds.
			this._yRockDrop = this.Boss.RoomBounds.Y;
		}

		/// <summary>
		/// The pattern may start only when the boss is more than 32 pixels inside both horizontal
		/// bounds.
		/// </summary>
		public override bool PatternReady ()
		{
			if ((double)Position.X > (double)this.mapLeftBounds + 32.0 &&
			    (double)Position.X < (double)this.mapRightBounds - 32.0)
				return true;
			return false;
		}
	}

	/// <summary>
	/// Pooled state for one falling rock. The pattern sets every field when the rock is dropped.
	/// </summary>
	public class Rock
	{
		public Animation2D FallingRock;
		public bool IsAlive;
		public bool ParticleSpawned;
		public Vector2 Position;
		public float SpawnTimer;

		public Rock ()
		{
		}
	}
}
