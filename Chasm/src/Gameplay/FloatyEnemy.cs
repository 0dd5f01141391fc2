/*
 * Base behaviour for flying enemies, which ignore gravity and walls. Idle switches to Seek once
 * the player is in sight distance or has dealt damage. Seek repeatedly picks a random point near
 * the player and steers toward it, with SeekTargetLogic deciding when to pick a new point and
 * HeadToPosition turning it into Velocity. Subclasses may override both, and HoverLogic adds a
 * sine bob on top of the position.
 */
using System;
using System.Collections.Generic;
using welsalor.common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay {
	[welsalor.common.Debug.Category("ignore")]
	public class FloatyEnemy : Enemy {

		protected float CurrentSpeed;
		protected Vector2 LastPlayerPos;
		protected float ChangeSpeed = 0.07f;
		/// <summary>
		/// Seconds Idle waits before it checks for the player.
		/// </summary>
		protected float StayIdled;
		protected bool UseChangeSpeed;
		/// <summary>
		/// Set when Idle moves to Seek and cleared when Seek exits.
		/// </summary>
		bool _awareOfPlayer;
		
		protected bool _floatUp;
		protected float _hoverOffset;
		protected MovementState PlayerState;
		public Vector2 TargetPosition;
		public bool IgnorePlayer;

		public FloatyEnemy() {
			IsGroundEnemy = false;
			IgnoreGravity = true;
			IgnoreWalls = true;
			IsForeground = true;
			DefaultState = EnemyState.Idle;
		}

		public override void Initialize(EnemyInfo info) {
			base.Initialize(info);
			_awareOfPlayer = false;
			CurrentSpeed = Speed;
			TargetPosition = Vector2.Zero;
		}

		protected override EnemyState UpdateState(float elapsed) {
			switch (State) {
				default:
					break;
				case EnemyState.Idle:
					if (StayIdled > 0) {
						StayIdled -= elapsed;
					} else if (!IgnorePlayer) {
						if (IsPlayerInSightDistance || _awareOfPlayer || HasPlayerDamaged) {
							_awareOfPlayer = true;
							return EnemyState.Seek;
						}
					}
					break;
				case EnemyState.Seek:
					{
						var temp = SeekTargetLogic(elapsed);
						HeadToPosition(elapsed);
						return temp;
					}

			}
			return State;
		}

		public override SpawnData FindSpawnPosition(List<EnemyInfo> enemies, RoomInstance room, EnemySpawnData data, Rectangle spawnZone, bool ignoreRadius) {
			// Up to 50 random tiles of spawnZone are tried, in tile units of 16 pixels. A tile is
			// accepted when it has no collision shape and, unless ignoreRadius is set, its spawn
			// circle overlaps no other enemy's. If every try fails, a default SpawnData is
			// returned.
			for (int i = 50; i > 0; i--) {
				int ix = Utility.RandomBetweenSeq(spawnZone.X, spawnZone.Right);
				int iy = Utility.RandomBetweenSeq(spawnZone.Top, spawnZone.Bottom);
				if (room.Template.CollisionTileMap[ix, iy].CollisionShape == TileShape.None) {
					var sPos = new Vector2(ix * 16, iy * 16);
					var canSpawn = true;

					if (!ignoreRadius) {
						for (var k = 0; k < enemies.Count; k++) {
							if (Utility.CircleIntersect(sPos, data.SpawnRadiusMod(room.DifficultyModifier), enemies[k].SpawnPosition, Database.GetEnemyData(enemies[k].EnemyType).SpawnRadiusMod(room.DifficultyModifier))) {
								canSpawn = false;
								break;
							}
						}
					}

					if (canSpawn) {
						return new SpawnData(sPos);
					}
				}
			}
			return new SpawnData();
		}

		float faceChangeElapsed;
        protected float _rotattime;

		protected virtual void HeadToPosition(float elapsed) {
			var targetVelocity = TargetPosition - Position;
			if (targetVelocity != Vector2.Zero) {
				targetVelocity.Normalize();
			}
			var target = CurrentSpeed * targetVelocity;
			// Starting from LastVelocity and moving toward the target by ChangeSpeed gives a
			// gradual turn; without UseChangeSpeed the velocity jumps straight to the target.
			Velocity = LastVelocity;			
			if (UseChangeSpeed) {
				Velocity = Utility.HeadToPosition(Velocity, target, ChangeSpeed);
			} else {
				Velocity = target;
			}
			// Facing is refreshed only after more than 0.2 seconds have built up, so brief sign
			// changes in Velocity.X do not flip the sprite every frame; zero X counts as left.
			if (faceChangeElapsed > 0.2f) {
				faceChangeElapsed = 0;
				Facing = (Velocity.X > 0 ? Direction.Right : Direction.Left);
			} else {
				faceChangeElapsed += elapsed;
			}
		}

		protected virtual EnemyState SeekTargetLogic(float elapsed) {
			// A new point is picked on arriving within 10 of it, when the player has moved more
			// than 32 from where the last point was chosen, or when the player's movement state
			// changes.
			if (Vector2.Distance(Position, TargetPosition) < 10 ||
				Vector2.Distance(LastPlayerPos, GlobalShare.LocalPlayer.PositionF) > 32 || PlayerState != GlobalShare.LocalPlayer.Movement
				) {
				PlayerState = GlobalShare.LocalPlayer.Movement;
				PickNewAttackPosition();
			}

			return State;
		}

		public override bool Update(float elapsed) {
			return base.Update(elapsed);
		}

		protected override void EnterState() {
			switch (State) {
				case EnemyState.Seek:
					PickNewAttackPosition();
					break;
			}
		}
		
		public virtual void PickNewAttackPosition() {
			LastPlayerPos = GlobalShare.LocalPlayer.PositionF;
			// The target lies within 15 of the player on X, and from 25 less to 10 more than the
			// player on Y.
			TargetPosition = new Vector2(Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.X - 15, (int)GlobalShare.LocalPlayer.Position.X + 15), Utility.RandomBetween((int)GlobalShare.LocalPlayer.Position.Y - 25, (int)GlobalShare.LocalPlayer.Position.Y + 10));

		}


		protected override void ExitState() {
			base.ExitState();
			switch (State) {
				case EnemyState.Seek:
					// Once Seek ends, Idle needs a new sighting or damage before it seeks again.
					_awareOfPlayer = false;
					break;
			}
		}
		
		protected void HoverLogic() {
			HoverLogic(8,3);
		}

		protected void HoverLogic(float offset, float speed = 3) {
			_rotattime += ChasmGame.ElapsedTime;

			// _rotattime wraps from pi to minus pi. With a whole-number speed the sine has the
			// same value on both sides of the wrap, so the bob continues smoothly.
			if (_rotattime >= MathHelper.Pi) {
				_rotattime = -MathHelper.Pi;
			}

			// The previous offset is removed before the new one is added, so PositionF stays
			// within offset of its base and does not drift; an offset of 8 bobs between -8 and +8.
			this.PositionF = new Vector2(this.PositionF.X, this.PositionF.Y - _hoverOffset);
			_hoverOffset = (float)Math.Sin((double)(_rotattime * speed)) * offset;
			this.PositionF = new Vector2(this.PositionF.X, this.PositionF.Y + _hoverOffset);
		}
		
	}
}
