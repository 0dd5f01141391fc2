/*
 * Adds strafing combat to an allie: it paces back and forth around a pivot point set at a fixed
 * offset from its target. UpdateState attacks when the target is in the strike zone and can
 * attack, and falls back to patrol after more than 1.5 seconds out of range. It recomputes the
 * pivot when the target has moved the pivot out of the allowed distance window. The moving
 * direction flips at walls, drops, the pivot bounds or when it gets too close to the target.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using welsalor.common;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
	[SuppressMessage("ReSharper", "RedundantAssignment")]
	public class StrafingAllie : Allie
	{
		private const int StrafeDistance = 16;

		public int MinStrafeDistance = 40;
		public int MaxStrafeDistance = 90;
		public int pivotDistance = 64;

		private Direction _movingDirection;

		private float ignorestraf;
		private float waitTime;

		internal Vector2 _pivotPoint;

		public StrafingAllie(Type spawnDataType) : base(spawnDataType)
		{

		}

		private float outofrange;
		protected override void EnterState()
		{
			base.EnterState();

			switch (State)
			{
				case EnemyState.Strafing:

					outofrange = 0;

					waitTime = Utility.RandomBetween(1f, 1.5f);


					break;
			}
		}

		public bool IsStrafePointValid
		{
			get
			{
				float d = Math.Abs(_pivotPoint.X - TargetPosition.X);
				return d > MinStrafeDistance && d < MaxStrafeDistance;
			}
		}

		internal void UpdateStrafePoint()
		{
			// When TargetSide is Right, the pivot is placed pivotDistance left of the target,
			// otherwise right of it, at the allie's own height.
			_pivotPoint = new Vector2(
				TargetSide == Side.Right ? TargetPosition.X - pivotDistance : TargetPosition.X + pivotDistance,
				Position.Y);
			// Check if its pathable
			Point targetPivotBlocks = Point.Zero;
			// If the pivot cannot be reached, it is moved next to the reported blocking block.
			// With block X 10, s is 160: a pivot to the right becomes 155, 5 px short of that
			// block, and one to the left becomes 181, 5 px past it.
			if (CanPathTo(_pivotPoint, ref targetPivotBlocks) == false)
			{
				int s = targetPivotBlocks.X * StrafeDistance;
				if (_pivotPoint.X > Position.X)
				{
					s = s + StrafeDistance;
					_pivotPoint.X = (s - StrafeDistance) - 5;
				}
				else
				{
					_pivotPoint.X = s + StrafeDistance + 5;
				}
			}
		}

		public virtual EnemyState NextAttack
		{
			get { return EnemyState.Attack; }
		}

		protected override EnemyState UpdateState(float elapsed)
		{
			switch (State)
			{
				case EnemyState.Strafing:

					FaceTarget();

					if (IsTargetInStrikeZone && CanAttackNew == true)
						return NextAttack;

					if (!IsTargetInRangeNew)
					{
						// The out-of-range time is cleared only on entering Strafing, so short
						// returns into range do not reset it.
						outofrange += elapsed;

						if (outofrange > 1.5f)
							return EnemyState.Patrol;
					}

					if (!IsStrafePointValid)
						UpdateStrafePoint();

					bool isinrange = Vector2.Distance(TargetPosition, Position) < 32;

					bool isfalloff = IsBlockFalloff(_movingDirection);
					bool wallRightOfUs = isfalloff || CheckForWallInPath(_movingDirection);

					if ((((TargetSide == Side.Left && _movingDirection == Direction.Left) &&
						  DistanceToPlayerXY.X < 20)) ||
						(TargetSide == Side.Right && _movingDirection == Direction.Right &&
						 DistanceToPlayerXY.X < 20))
					{
						_movingDirection = (Direction)(_movingDirection == Direction.Right ? 0 : 1);
					}

					// Direction reverses on a wall or drop ahead, on passing 16 px beyond the
					// pivot, or on getting within 32 px of the target once ignorestraf has run
					// out. When the reversal comes from closeness, the direction is set from the
					// target's side and further turns are held off for 3 s instead of 1 s.
					if (wallRightOfUs || ignorestraf <= 0 && isinrange ||
						(((_movingDirection == Direction.Left && Position.X < _pivotPoint.X - StrafeDistance) ||
						  (_movingDirection == Direction.Right && Position.X > _pivotPoint.X + StrafeDistance))))
					{


						ignorestraf = 1;

						// we are close to the target
						if (isinrange && !wallRightOfUs)
						{

							_movingDirection = (Direction)(TargetPosition.X < Position.X ? 0 : 1);
							ignorestraf = 3;

						}
						else
						{
							_movingDirection = (Direction)(_movingDirection == Direction.Right ? 0 : 1);
						}
					}

					if (_movingDirection == Direction.Left)
						Velocity.X = -Speed;
					else
						Velocity.X = Speed;

					ignorestraf -= elapsed;

					break;
			}

			// Returns the current state without calling the base UpdateState, so states other than
			// Strafing keep running unchanged here.
			return State;
		}

		public override void DrawDebug(SpriteBatch spriteBatch)
		{
			base.DrawDebug(spriteBatch);
			spriteBatch.DrawPosition(_pivotPoint, Color.CornflowerBlue);
			spriteBatch.DrawString(GlobalShare.Font_Small, State.ToString(), Position - new Vector2(10, 10), Color.White);
		}
	}
}
