/*
 * Moves a rectangular body through the tile world one whole pixel at a time, keeping a float
 * position PositionF whose truncated value is the pixel Position. MoveBody is the per-frame step.
 * It turns Velocity into a whole-pixel displacement and probes above, below and ahead through
 * GlobalShare.World. It clamps Velocity at the first blocking pixel, snaps the body onto ground,
 * handles pushable props and riding platforms, and only then adds Velocity to PositionF. Push is a
 * simpler swept move with no ground or prop handling. IsWalkable is the ground probe behind
 * MoveBody's floor checks, and each hit also updates StandingPlatformInfo and rider registration.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
	public class Body : IPositionable
	{
		/// <summary>
		/// Half extents are set only by ChangeBodySize; integer division drops the odd pixel, so a
		/// height of 15 gives 7.
		/// </summary>
		public int HalfHeight;
		public bool IgnoreWalls;
		public bool IsOnGround;
		public Vector2 LastVelocity;
		public Vector2 PositionF;
		public Vector2 Velocity;
		public bool WasOnGround;
		public Direction Facing { get; set; }
		public Direction FacingPrevious { get; set; }

		public bool IgnoreOneWay
		{
			// IgnoreOneWayTime is counted down by MoveBody, so this stays true until the timer
			// reaches zero.
			get { return IgnoreOneWayTime > 0; }
		}

		public Rectangle Bounds;

		/// <summary>
		/// Pixel where the last ground probe in MoveBody hit; reset to Vector2.Zero each
		/// grounded-check frame that finds nothing.
		/// </summary>
		public Vector2 GroundHitPoint;

		public int HalfWidth;

		public float IgnoreOneWayTime;

		public bool IgnorePlatforms;

		public bool IsPushingObject;

		/// <summary>
		/// Result of the most recent successful IsWalkable probe, kept so the body can leave the
		/// ride controller it last stood on.
		/// </summary>
		public RaycastResult StandingPlatformInfo;

		/// <summary>
		/// Whole-pixel displacement for the current step, shared by the collision passes within
		/// Push or MoveBody and rewritten whenever a probe clamps movement.
		/// </summary>
		private Point _pixelVelocity;
		/// <summary>
		/// Direction.Up is used as the reset value meaning no push direction is held.
		/// </summary>
		private Direction _propPushDirection;
		internal Chasm.Gameplay.Props.PushableProp _pushableProp;
		/// <summary>
		/// Probe point for prop detection, also drawn by DrawDebug.
		/// </summary>
		private Vector2 _pushPointCheck;
		/// <summary>
		/// Cleared at the start of MoveBody; set by Push on a horizontal hit and by MoveBody's
		/// upward edge probes only.
		/// </summary>
		internal bool TouchingWall;


		public Vector2 Position
		{
			// Casting to int truncates toward zero, so 10.7 gives 10 and -0.5 gives 0; every
			// collision probe is built from this pixel position.
			get { return new Vector2((int) PositionF.X, (int) PositionF.Y); }
		}

		public virtual Rectangle BoundingBox
		{
			get
			{
				// Bounds is centred on the origin, so the box is offset by the pixel position
				// rather than PositionF.
				return new Rectangle((int) Position.X + Bounds.X, (int) Position.Y + Bounds.Y, Bounds.Width,
				                     Bounds.Height);
			}
		}

		public virtual bool CanPushObjects
		{
			get { return false; }
		}

		protected void InitializeBody(int width, int height)
		{
			ChangeBodySize(width, height);
		}

		public void ChangeBodySize(int width, int height)
		{
			int oldHalfHeight = HalfHeight;
			// The difference is taken against the old HalfHeight before it is overwritten.
			int halfHeight = height / 2;
			int diffHalfHeight = HalfHeight - halfHeight;

			HalfWidth = width / 2;
			HalfHeight = halfHeight;

			Bounds = new Rectangle(-HalfWidth, -HalfHeight, width, height);

			// On the ground the feet stay put: going from half height 16 to 8 gives a difference
			// of 8, so Y grows by 8 and the bottom edge stays at Y+16.
			if (IsOnGround)
				PositionF.Y += diffHalfHeight;
			else if (oldHalfHeight < HalfHeight)
			{
				// Growing in the air: scan rows from the new top down to the old top and stop at
				// the first row where the horizontal ray across the body hits nothing.
				int minY = (int) Position.Y - HalfHeight;
				int maxY = (int) Position.Y - oldHalfHeight;

				int y;
				Point currentHitPoint = new Point();

				for (y = minY; y <= maxY; y++)
					if (!GlobalShare.World.Raycast(new Point((int) (PositionF.X) - HalfWidth, y), new Point((int) (PositionF.X) + HalfWidth, y),
					            ref currentHitPoint, (int) (PositionF.X), false, true, true, false, TileType.Normal))
						break;

				// If the new top row was blocked, move down so the top sits on the first clear
				// row. For example, old half height 8, new 16, Y 100: rows 84 to 92 are scanned,
				// and if 87 is the first clear row, Y becomes 103.
				if (minY != y)
				{
					PositionF.Y = y + HalfHeight;
					return;
				}

				// Same scan from the new bottom upward toward the old bottom, which moves the body
				// up out of the floor.
				minY = (int) Position.Y + HalfHeight;
				maxY = (int) Position.Y + oldHalfHeight;

				for (y = minY; y >= maxY; y--)
					if (!GlobalShare.World.Raycast(new Point((int) (PositionF.X) - HalfWidth, y), new Point((int) (PositionF.X) + HalfWidth, y),
					            ref currentHitPoint, (int) (PositionF.X), false, true, true, false, TileType.Normal))
						break;

				if (minY != y)
					PositionF.Y = y - HalfHeight;
			}
		}

		public void Push(Vector2 velocity, bool ignoreBodies = false)
		{
			Vector2 velocityInc = velocity;

			_pixelVelocity = new Point();

			// Pixels to cross this call, floored from the fractional position: PositionF.X 10.7
			// plus 0.5 gives floor(11.2 - 10) = 1, while minus 0.5 gives 0.
			_pixelVelocity.X = (int) Math.Floor(PositionF.X + velocity.X - (int) Position.X);
			_pixelVelocity.Y = (int) Math.Floor(PositionF.Y + velocity.Y - (int) Position.Y);

			if (_pixelVelocity.X != 0)
			{
				int dir = _pixelVelocity.X < 0 ? -1 : 1;

				// A vertical segment along the leading side is stepped outward one pixel per
				// iteration, so thin walls are not skipped.
				Point point1 = new Point((int) Position.X + HalfWidth*dir, (int) PositionF.Y - HalfHeight);
				Point point2 = new Point(point1.X, point1.Y + HalfHeight*2);

				Point hitPoint = new Point();

				for (int amountHorizontal = 0; amountHorizontal < Math.Abs(_pixelVelocity.X); amountHorizontal++)
				{
					point1.X += dir;
					point2.X += dir;
					if (GlobalShare.World.Raycast(point1, point2, ref hitPoint, (int) Position.X, true, true, true, ignoreBodies))
					{
						TouchingWall = true;
						// Position.X is already whole, so this limits the step to amountHorizontal
						// pixels and keeps PositionF's fraction.
						velocityInc.X = (int) Position.X + amountHorizontal*dir - Position.X;
						_pixelVelocity.X = amountHorizontal*dir;
						break;
					}
				}
			}

			if (_pixelVelocity.Y != 0)
			{
				int dir = _pixelVelocity.Y < 0 ? -1 : 1;

				// The vertical sweep uses the pre-move X, so it tests the column the body started
				// in rather than the one it reaches.
				Point point1 = new Point((int) Position.X - HalfWidth, (int) PositionF.Y + HalfHeight*dir);
				Point point2 = new Point(point1.X + HalfWidth*2, point1.Y);

				Point hitPoint = new Point();

				for (int amountHorizontal = 0; amountHorizontal < Math.Abs(_pixelVelocity.Y); amountHorizontal++)
				{
					point1.Y += dir;
					point2.Y += dir;
					if (GlobalShare.World.Raycast(point1, point2, ref hitPoint, (int) Position.X, false, true, dir < 0, false))
					{
						velocityInc.Y = (int) Position.Y + amountHorizontal*dir - Position.Y;
						_pixelVelocity.Y = amountHorizontal*dir;
						break;
					}
				}
			}

			PositionF = new Vector2(PositionF.X + velocityInc.X, PositionF.Y + velocityInc.Y);
		}

		public void MoveBody(float elapsedTime, bool ignoreOnGround)
		{
			TouchingWall = false;

			// Count the one-way ignore timer down and clamp it at zero so IgnoreOneWay turns
			// false.
			if (IgnoreOneWayTime > 0f)
			{
				IgnoreOneWayTime -= elapsedTime;
				if (IgnoreOneWayTime < 0f)
					IgnoreOneWayTime = 0f;
			}

			// Ground state is rebuilt every step; WasOnGround keeps last frame's value for the
			// step-down snap and rider removal below.
			WasOnGround = IsOnGround;
			IsOnGround = false;
			IsPushingObject = false;

			_pixelVelocity = new Point();

			_pixelVelocity.X = (int) Math.Floor(PositionF.X + Velocity.X - (int) Position.X);
			_pixelVelocity.Y = (int) Math.Floor(PositionF.Y + Velocity.Y - (int) Position.Y);

			if (!IgnoreWalls)
			{
				// Moving up: probe the centre, then the left and right top corners. Each probe's
				// loop bound uses the already clamped _pixelVelocity.Y, so the smallest clearance
				// wins.
				if (_pixelVelocity.Y < 0)
				{
					// up
					Vector2 upPos = new Vector2((int) Position.X, (int) Position.Y - HalfHeight);
					for (int i = 0; i < Math.Abs(_pixelVelocity.Y); i++)
					{
						upPos.Y -= 1;

						if (GlobalShare.World.PointCheckSimple(upPos, ignoreOneWay: IgnorePlatforms))
						{
							Velocity.Y = (int) Position.Y - i - Position.Y;
							_pixelVelocity.Y = -i;
							break;
						}
					}

					upPos = new Vector2((int) Position.X - HalfWidth, (int) Position.Y - HalfHeight);
					for (int i = 0; i < Math.Abs(_pixelVelocity.Y); i++)
					{
						upPos.Y -= 1;

						if (GlobalShare.World.PointCheckSimple(upPos, ignoreOneWay: IgnorePlatforms))
						{
							TouchingWall = true;
							Velocity.Y = (int) Position.Y - i - Position.Y;
							_pixelVelocity.Y = -i;
							break;
						}
					}

					upPos = new Vector2((int) Position.X + HalfWidth, (int) Position.Y - HalfHeight);
					for (int i = 0; i < Math.Abs(_pixelVelocity.Y); i++)
					{
						upPos.Y -= 1;

						if (GlobalShare.World.PointCheckSimple(upPos, ignoreOneWay: IgnorePlatforms))
						{
							TouchingWall = true;
							Velocity.Y = (int) Position.Y - i - Position.Y;
							_pixelVelocity.Y = -i;
							break;
						}
					}
				}

				// down

				if (ignoreOnGround)
				{
					// When ground snapping is skipped, falling uses the same three-probe clamp as
					// rising.
					if (_pixelVelocity.Y > 0)
					{
						Vector2 downPos = new Vector2((int) Position.X, (int) Position.Y + HalfHeight);
						for (int i = 0; i < Math.Abs(_pixelVelocity.Y); i++)
						{
							downPos.Y += 1;

							if (GlobalShare.World.PointCheckSimple(downPos, ignoreOneWay: IgnorePlatforms))
							{
								Velocity.Y = (int) Position.Y + i - Position.Y;
								_pixelVelocity.Y = i;
								break;
							}
						}

						downPos = new Vector2((int) Position.X - HalfWidth, (int) Position.Y + HalfHeight);
						for (int i = 0; i < Math.Abs(_pixelVelocity.Y); i++)
						{
							downPos.Y += 1;

							if (GlobalShare.World.PointCheckSimple(downPos, ignoreOneWay: IgnorePlatforms))
							{
								Velocity.Y = (int) Position.Y + i - Position.Y;
								_pixelVelocity.Y = i;
								break;
							}
						}

						downPos = new Vector2((int) Position.X + HalfWidth, (int) Position.Y + HalfHeight);
						for (int i = 0; i < Math.Abs(_pixelVelocity.Y); i++)
						{
							downPos.Y += 1;

							if (GlobalShare.World.PointCheckSimple(downPos, ignoreOneWay: IgnorePlatforms))
							{
								Velocity.Y = (int) Position.Y + i - Position.Y;
								_pixelVelocity.Y = i;
								break;
							}
						}
					}
				}
				else
				{
					bool foundHit = false;

					// Start one row below the bottom edge and search _pixelVelocity.Y + 1 rows
					// down the centre column. A zero velocity still checks one row, and an upward
					// velocity checks none.
					int minY = (int) Math.Floor(PositionF.Y) + HalfHeight;
					int x = (int) Position.X;
					int y = minY;

					for (int i = 0; i < _pixelVelocity.Y + 1; i++)
					{
						y += 1;

						foundHit = IsWalkable(new Vector2(Position.X, y), ignoreSand: false, ignoreSlopes: false);
						if (foundHit)
							break;
					}

					TileShape tileShape = GlobalShare.World.GetTileShape(new Vector2(Position.X, y));
					TileType tileType = GlobalShare.World.GetTileType(new Vector2(Position.X, y));

					bool steepSlope = false;
					bool side = false;

					// On a slope under the centre, the edge probes are skipped so the corners do
					// not catch the flat tile beside the slope.
					if (tileShape == TileShape.Ground22BottomLeft || tileShape == TileShape.Ground22BottomRight ||
					    tileShape == TileShape.Ground22TopLeft || tileShape == TileShape.Ground22TopRight ||
					    tileShape == TileShape.Ground45Left || tileShape == TileShape.Ground45Right)
						steepSlope = true;

					if (!foundHit && !steepSlope)
					{
						y = minY;

						// Edge probes ignore slopes and mark side, which later makes the surface
						// walk-up ignore slopes too.
						for (int i = 0; i < _pixelVelocity.Y + 1; i++)
						{
							y += 1;

							x = (int) Position.X - HalfWidth;
							foundHit = IsWalkable(new Vector2(x, y), ignoreSlopes: true, ignoreSand: false);

							if (!foundHit)
							{
								x = (int) Position.X + HalfWidth;
								foundHit = IsWalkable(new Vector2(x, y), ignoreSlopes: true, ignoreSand: false);
							}

							if (foundHit)
								break;
						}

						side = true;
					}

					GroundHitPoint = Vector2.Zero;

					if (foundHit)
					{
						// hit ground
						IsOnGround = true;
						GroundHitPoint = new Vector2(x, y);

						// The tile type was read at the centre column, so a liquid there lets the
						// body sink through without snapping.
						switch (tileType)
						{
							case TileType.Sand:
							case TileType.Sludge:
							case TileType.BoilingBlood:
							case TileType.Oil:
							case TileType.Lava:
								break;
							default:
								// Walk up from the hit while still walkable to find the surface,
								// then place the bottom edge on it. For example, PositionF.Y 50.4,
								// half height 8, first solid row 60: newY is 59, pixel velocity 1,
								// Velocity.Y 0.6, so PositionF.Y lands on exactly 51.
								int newY = (y - 1);
								while (IsWalkable(new Vector2(x, newY), ignoreSlopes: side, ignoreSand: true))
									newY--;

								_pixelVelocity.Y = newY - HalfHeight - (int) Position.Y;
								Velocity.Y = (int) Position.Y + _pixelVelocity.Y - PositionF.Y;
								break;
						}
					}
					else if (WasOnGround)
					{
						// Just left the ground with no hit: look 2 to 6 pixels below the bottom
						// edge and snap down so the body follows steps and downward slopes.
						int downCheck = 1;

						bool hitGround = false;

						for (; downCheck < 6; downCheck++)
						{
							var hitPos = new Vector2(Position.X, downCheck + Position.Y + HalfHeight + 1);
							if (IsWalkable(hitPos, ignoreSlopes: false, ignoreSand: true))
							{
								GroundHitPoint = hitPos;
								hitGround = true;
								break;
							}
						}

						if (hitGround)
						{
							IsOnGround = true;
							_pixelVelocity.Y = downCheck;
							Velocity.Y = (int) Position.Y + downCheck - PositionF.Y;
						}
					}

					if (IsOnGround)
					{
						// GroundHitPoint is divided by 16 to get tile coordinates for the shape
						// lookup.
						TileShape underTileShape = GlobalShare.World.GetTileShape(
							new Point((int) GroundHitPoint.X / 16, (int) GroundHitPoint.Y / 16));
						const float friction = 0.95f;
						const float steepFriction = 0.89f;

						// Slow down velocity when on ground based on geometry below.
						if (underTileShape == TileShape.Ground45Left || underTileShape == TileShape.Ground45Right)
						{
							Velocity.X *= steepFriction;
						}
						else if (underTileShape == TileShape.Ground22BottomLeft || underTileShape == TileShape.Ground22BottomRight ||
						         underTileShape == TileShape.Ground22TopLeft || underTileShape == TileShape.Ground22TopRight)
						{
							Velocity.X *= friction;
						}
					}
				}

				bool recalced = false;

				// right / left
				if (_pixelVelocity.X != 0)
				{
					int dir = _pixelVelocity.X < 0 ? -1 : 1;

					Point point1 = new Point((int) Position.X + HalfWidth*dir, (int) PositionF.Y - HalfHeight);
					Point point2 = new Point(point1.X, point1.Y + HalfHeight*2);

					Point firstHitPoint = new Point(), secondHitPoint = new Point();

					for (int amountHorizontal = 0; amountHorizontal < Math.Abs(_pixelVelocity.X); amountHorizontal++)
					{
						point1.X += dir;
						point2.X += dir;
						RaycastResult result = GlobalShare.World.RaycastResults(point1, point2, ref firstHitPoint, ref secondHitPoint,
						                                     (int) Position.X, true, true, true, false, _pushableProp);

						// Any hit stops the body, except a PushableProp while grounded that is
						// either the prop already held or met with none held; that case lets the
						// push logic below handle it.
						if (result.Hit &&
						    (!result.IsProp || !(result.Prop is Chasm.Gameplay.Props.PushableProp) || !IsOnGround ||
						     (_pushableProp != null && (object) result.Prop != _pushableProp)))
						{
							recalced = true;
							Velocity.X = (int) Position.X + amountHorizontal*dir - Position.X;
							_pixelVelocity.X = amountHorizontal*dir;
							break;
						}
					}
				}

				if (Velocity.X != 0f)
				{
					float overlap = 0f;
					int dir = Velocity.X < 0f ? -1 : 1;

					_pushPointCheck = new Vector2(
						dir == -1 ? GlobalShare.LocalPlayer.BoundingBox.X - 1 : GlobalShare.LocalPlayer.BoundingBox.Right + 1,
						(int) (PositionF.Y - HalfHeight));

					if (!recalced)
					{
						// With no held prop, scan the probe point down one pixel at a time from
						// the body's top, to just past its centre, for a PushableProp. The first
						// match is held together with the current direction.
						if (_pushableProp == null && IsOnGround)
						{
							do
							{
								RaycastResult pushResult = GlobalShare.World.PointCheckCollidables(_pushPointCheck, true, true);
								if (pushResult.Hit && pushResult.IsProp && pushResult.Prop is Chasm.Gameplay.Props.PushableProp)
								{
									_pushableProp = pushResult.Prop as Chasm.Gameplay.Props.PushableProp;
									_propPushDirection = Velocity.X < 0f ? Direction.Left : Direction.Right;
								}

								_pushPointCheck.Y += 1f;
							} while (_pushableProp == null && _pushPointCheck.Y < Position.Y + 3f);
						}

						if (_pushableProp != null)
						{
							Direction pushDirection = Velocity.X < 0f ? Direction.Left : Direction.Right;
							// Reversing direction or the prop leaving the ground drops the hold.
							if (pushDirection != _propPushDirection || !_pushableProp.IsOnGround)
							{
								_pushableProp = null;
								_propPushDirection = Direction.Up;
							}
							else
							{
								_pushPointCheck = new Vector2(
									dir == -1 ? GlobalShare.LocalPlayer.BoundingBox.X - 4 : GlobalShare.LocalPlayer.BoundingBox.Right + 3,
									(int) PositionF.Y - 8);

								if (IsOnGround && GlobalShare.World.PointCheckCollidables(_pushPointCheck, true, true).Hit)
								{
									IsPushingObject = true;

									// Overlap is the gap between this body's edge plus one pixel
									// and the prop's near side. For a right push with X 100,
									// HalfWidth 6 and prop X 105 it is -2.
									if (_propPushDirection == Direction.Left)
										overlap = Position.X - (HalfWidth + 1) - (_pushableProp.Position.X + _pushableProp.BoundingBox.Width);
									else
										overlap = _pushableProp.Position.X - (Position.X + HalfWidth + 1f);

									// A prop that did not move stops the body. A negative overlap
									// then replaces Velocity.X to back the body out, so the
									// example above gives Velocity.X of -2.
									float pushed = _pushableProp.Push(_pushPointCheck, new Vector2(Velocity.X, 0f));
									if (pushed == 0f)
										Velocity.X = 0f;

									if (overlap < 0f)
										Velocity.X = overlap * dir;
								}
								else
								{
									_pushableProp = null;
									IsPushingObject = false;
								}
							}
						}
					}
					else
					{
						// Movement was clamped by a wall, so any held prop is released.
						_propPushDirection = Direction.Up;
						_pushableProp = null;
					}
				}
			}

			// Velocity has been clamped by every pass above; only now does the position change.
			PositionF = new Vector2(PositionF.X + Velocity.X, PositionF.Y + Velocity.Y);

			if (IsOnGround == false)
			{
				_propPushDirection = Direction.Up;
				_pushableProp = null;

				// Leaving a riding platform unregisters this body from its ride controller.
				if (WasOnGround && StandingPlatformInfo.IsProp && StandingPlatformInfo.RideController != null)
					StandingPlatformInfo.RideController.RemoveRider(this);
			}
			else if(StandingPlatformInfo.IsProp && StandingPlatformInfo.RideController != null && StandingPlatformInfo.RideController.Velocity.Y < 0)
			{
				Vector2 checkPos = new Vector2((int)Position.X, (int)Position.Y - HalfHeight);
				for (int y = 0; y < Math.Abs(StandingPlatformInfo.RideController.Velocity.Y); y++)
				{
					checkPos.Y -= 1;

					if (GlobalShare.World.PointCheckSimple(checkPos, ignoreOneWay: IgnorePlatforms))
					{
						Player player = this as Player;
						if (player != null)
						{
							// A Player takes 80% of HPMax (40 of 50) and the step ends.
							player.Hit(this, DamageType.Hit, (int)(player.HPMax * 0.8f), player.Position.ToPoint(), false, false, false);
							return;
						}

						Enemy enemy = this as Enemy;
						if (enemy != null)
						{
							// An Enemy takes a fixed 100 damage.
							enemy.Hit(new DamageInfo(this, 100, DamageType.Hit, new Vector2((int)Position.X, (int)Position.Y)));
							return;
						}
						break;
					}
				
				}

			}

		}


		private bool IsWalkable(Vector2 position, bool ignoreSlopes, bool ignoreSand)
		{
			// Mask of tile types handed to PointCheck; liquids are added unless ignoreSand is
			// true.
			TileType ignoreTypes = TileType.Normal;

			if (ignoreSand == false)
			{
				ignoreTypes |= TileType.Sand;
				ignoreTypes |= TileType.Sludge;
				ignoreTypes |= TileType.BoilingBlood;
				ignoreTypes |= TileType.Lava;
				ignoreTypes |= TileType.Oil;
			}

			int heightCheck = 5;

			// The tile 5 pixels above the probe decides whether ladders and electric rails count
			// as floor.
			TileType tileTypeAbove = GlobalShare.World.GetTileType(new Vector2(position.X, position.Y - heightCheck));

			if (tileTypeAbove == TileType.Normal)
			{
				ignoreTypes |= TileType.Ladder;
				ignoreTypes |= TileType.ElectricRail;
			}

			bool ignoreOneWay = IgnoreOneWay;
			// One-way tiles are passed through while the timer runs, while moving up, or when
			// boiling blood is above.
			if (ignoreOneWay == false && Velocity.Y < 0)
				ignoreOneWay = true;

			if (tileTypeAbove == TileType.BoilingBlood)
				ignoreOneWay = true;

			RaycastResult result = GlobalShare.World.PointCheck(position, ignoreSlopes, ignoreOneWay: ignoreOneWay, ignorePlatforms: IgnorePlatforms, includeTypes: ignoreTypes);

			if (result.Hit)
			{
				// A Crusher is never treated as standing ground.
				if (result.Prop is Crusher)
					return false;

				// Stepping onto a different controller first removes this body from the old one.
				// Every hit overwrites StandingPlatformInfo, so the last successful probe in a
				// frame decides what the body stands on.
				if (StandingPlatformInfo.IsProp && StandingPlatformInfo.RideController != null &&
				    (object) StandingPlatformInfo.RideController != (object) result.RideController)
					StandingPlatformInfo.RideController.RemoveRider(this);
				else if (result.IsProp && result.RideController != null)
					result.RideController.AddRider(this);

				StandingPlatformInfo = result;

				return true;
			}

			return false;
		}


		public virtual void DrawDebug(SpriteBatch sb)
		{
			sb.Draw(GlobalShare.WhitePixel, _pushPointCheck, null, Color.CornflowerBlue, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

			// Fuchsia pixel and outline show the pixel position and body box; the blue pixel shows
			// the last push probe.
			sb.Draw(GlobalShare.WhitePixel, Position, null, Color.Fuchsia, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

			  // height
			sb.Draw(GlobalShare.WhitePixel,
			        new Rectangle((int) Position.X - HalfWidth, (int) Position.Y - HalfHeight, 1, HalfHeight * 2), Color.Fuchsia);
			  // top
			sb.Draw(GlobalShare.WhitePixel,
			        new Rectangle((int) Position.X - HalfWidth, (int) Position.Y - HalfHeight, HalfWidth * 2, 1), Color.Fuchsia);
			  // height
			sb.Draw(GlobalShare.WhitePixel,
					new Rectangle((int) Position.X + HalfWidth, (int) Position.Y - HalfHeight, 1, HalfHeight * 2), Color.Fuchsia);
			  // bottom
			sb.Draw(GlobalShare.WhitePixel,
			        new Rectangle((int) Position.X - HalfWidth, (int) Position.Y + HalfHeight, HalfWidth * 2 + 1, 1), Color.Fuchsia);
		}
	}
}
