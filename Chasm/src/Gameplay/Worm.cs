/*
 * Moves a flying enemy whose head is the enemy's own Position, followed by a chain of eight
 * WormPart point masses. HeadToPosition steers the head toward a target with a limited turn rate.
 * In Idle the target is a random point in the room; in Seek it is the player. Update pins the head
 * point to Position, relaxes the chain links and integrates every segment. Hit testing checks the
 * head first and then each segment's animation hitboxes. On death, the segments explode one after
 * another every 0.1 s, and Draw darkens those already reached. A looping chomp sound follows the
 * head and is paused, stopped and deactivated along with the enemy.
 */
#region using directives
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using welsalor.common;
using welsalor.common.Debug;
#endregion

namespace Chasm.Gameplay
{
	[Category("Gardens")]
	public class Worm : Enemy
	{
		/// <summary>
		/// Number of segments; the last one gets the tail animation.
		/// </summary>
		private const int Bodylength = 8;
		private const float Stiffness = 1.7f;
		/// <summary>
		/// Rest length of each link, also used to space the segments at spawn.
		/// </summary>
		private const float MaxDistance = 7f;

		/// <summary>
		/// Anchor of the chain. Update copies Position into it, and segment 0 links to it.
		/// </summary>
		private readonly PointMass _headPoint = new PointMass();
		private float _stayIdled = 0f;
		/// <summary>
		/// Point the head steers toward: a random room point in Idle, or the player's position in
		/// Seek.
		/// </summary>
		private Vector2 _targetPosition;
		private float _currentSpeed = 0f;
		/// <summary>
		/// Index 0 sits next to the head and the last index is the tail; each segment links to the
		/// one before it.
		/// </summary>
		public readonly List<WormPart> BodyParts = new List<WormPart>();
		public Animation2D Head = null;
		/// <summary>
		/// Keeps LoadAnimations from building the chain a second time; the animations are still
		/// reassigned on every call.
		/// </summary>
		public bool Loaded = false;
		/// <summary>
		/// Seconds spent in Seek without sight of the player; reset to zero whenever the player is
		/// seen.
		/// </summary>
		private float _playernotseen = 0f;
		/// <summary>
		/// Fraction of the remaining turn applied per update, set by HeadToPosition.
		/// </summary>
		private float _turnspeed = 0.05f;

		private SoundEmitter chompSound;

		public Worm()
		{
			IsGroundEnemy = false;
			IgnoreGravity = true;
			IgnoreWalls = true;
			IsForeground = true;
			DeathFlamesDisabled = true;
			DefaultState = EnemyState.Idle;
			this.chompSound = new SoundEmitter(SoundNames.WORM_CHOMP_LOOP, 0.42f, 0.1f, true, true, 220f );
		}

		/// <summary>
		/// Tries up to 50 random tiles in the zone. The first Normal tile whose spawn circle
		/// overlaps no other enemy's spawn circle is returned, in pixels. If every try fails, a
		/// default SpawnData is returned.
		/// </summary>
		public override SpawnData FindSpawnPosition( List<EnemyInfo> enemies, RoomInstance room, EnemySpawnData data, Rectangle spawnZone, bool ignoreRadius )
		{
			for ( int n = 50; n > 0; n-- )
			{
				int rx = Utility.RandomBetweenSeq( spawnZone.X, spawnZone.Right );
				int ry = Utility.RandomBetweenSeq( spawnZone.Top, spawnZone.Bottom );

				if ( (TileType)room.Template.CollisionTileMap[rx, ry].CollisionShape == TileType.Normal )
				{
					// Tile coordinates become pixels with 16 px tiles: tile (3,5) gives (48,80).
					Vector2 vec = new Vector2( rx * 16, ry * 16 );

					bool foundIntersect = false;

					for ( int i = 0 ; i < enemies.Count; i++ )
					{
						// Both radii are scaled by the room's difficulty modifier.
						if ( Utility.CircleIntersect( vec, data.SpawnRadiusMod( room.DifficultyModifier ), enemies[i].SpawnPosition, Database.GetEnemyData( enemies[i].EnemyType ).SpawnRadiusMod( room.DifficultyModifier ) ) )
						{
							foundIntersect = true;
							break;
						}
					}

					if ( !foundIntersect )
					{
						return new SpawnData( vec );
					}
				}
			}

			return new SpawnData();
		}

		protected override void LoadAnimations()
		{
			base.LoadAnimations();
			chompSound.Loaded( true );

			Head = Database.GetAnimationPooled( "centipede_head" );
			Head.Play();

			if ( !Loaded )
			{
				Loaded = true;
				// Segment 0 attaches to the head point and each later segment to its predecessor,
				// so each segment holds exactly one link.
				for ( var i = 0; i < Bodylength; i++ )
				{
					WormPart part = new WormPart();
					if ( i > 0 ) part.AttachTo( (PointMass)BodyParts[i - 1], MaxDistance, Stiffness );
					if ( i == 0 ) part.AttachTo( _headPoint, MaxDistance, Stiffness );
					BodyParts.Add( part );
				}
			}

			// The tail animation goes on index 7 and the body animation on indices 0–6.
			for ( var i = 0; i < Bodylength; i++ )
			{
				Animation2D anim = null;
				if ( i == Bodylength - 1 )
				{
					anim = Database.GetAnimationPooled( "centipede_tail" );
				}
				else
				{
					anim = Database.GetAnimationPooled( "centipede_body" );
				}

				BodyParts[i].Animation = anim;
			}
		}

		/// <summary>
		/// BodyParts must already hold Bodylength segments here, since all of them are indexed.
		/// </summary>
		public override void Initialize( EnemyInfo info )
		{
			base.Initialize( info );

			CurrentAnimation = Head;
			_headPoint.Intialize( Position.X, Position.Y );

			for ( var i = 0; i < Bodylength; i++ )
			{
				// The segments start in a vertical line below the head, 7 px apart: segment 0 at
				// Y+7 and segment 7 at Y+56.
				BodyParts[i].Intialize( Position.X, Position.Y + ( MaxDistance * ( i + 1 ) ) );
			}

			Rotation = Utility.RandomBetween( -Utility.Radians360, Utility.Radians360 );
		}

		public override void Deactivate()
		{
			this.chompSound.Deactivate();
			base.Deactivate();
		}

		/// <summary>
		/// Inside a Normal tile, as found by PointCheckSimple, the head moves at 80% speed and
		/// turns at 0.05 per update; outside one it moves at full speed and turns at 0.009.
		/// Velocity is then set along the new heading.
		/// </summary>
		protected void HeadToPosition( float elapsed )
		{
			if ( GlobalShare.World.PointCheckSimple( PositionF, false, false, false, TileType.Normal ) )
			{
				_currentSpeed = Speed * 0.8f;
				_turnspeed = 0.05f;
			}
			else
			{
				_currentSpeed = Speed;
				_turnspeed = 0.009f;
			}
			Vector2 difference = _targetPosition - Position; // Find the difference between the points
			if ( difference != Vector2.Zero ) difference.Normalize(); // Normalize the vector if its not zero

			float theta = (float)Math.Atan2( difference.Y, difference.X ); // Get the angle of difference
			if ( float.IsNaN( theta ) ) theta = 0;

			Rotation = CurveAngle( Rotation, theta, _turnspeed ); // Get the curved angle

			// If the curved angle comes out NaN, the head snaps straight to the target heading.
			if ( float.IsNaN( Rotation ) ) Rotation = theta;

			Vector2 headnewheading = Utility.RadiansToVector2( Rotation );
			Velocity = headnewheading * _currentSpeed;
		}

		/// <summary>
		/// Turns both angles into unit vectors, slerps a fraction step of the way and converts the
		/// result back, so the turn ignores angle wrap. Example: from 0 toward π/2 with step 0.5
		/// gives π/4.
		/// </summary>
		private float CurveAngle( float from, float to, float step )
		{
			if ( step == 0 ) return from;
			if ( from == to || step == 1 ) return to;
			Vector2 f = new Vector2( (float)Math.Cos( (double)( from ) ), (float)Math.Sin( (double)( from ) ) );
			Vector2 t = new Vector2( (float)Math.Cos( (double)( to ) ), (float)Math.Sin( (double)( to ) ) );
			Vector2 r = Slerp( f, t, step );
			return (float)Math.Atan2( r.Y, r.X );
		}

		/// <summary>
		/// Interpolates between unit vectors with weights sin((1−t)θ)/sinθ and sin(tθ)/sinθ, where
		/// θ is the angle between them; θ of zero returns the target.
		/// </summary>
		private Vector2 Slerp( Vector2 from, Vector2 to, float step )
		{
			if ( step == 0 ) return from;
			if ( from == to || step == 1 ) return to;
			double theta = Math.Acos( Vector2.Dot( from, to ) );
			if ( theta == 0 ) return to;

			double sinTheta = Math.Sin( theta );
			return (float)( Math.Sin( ( 1 - step ) * theta ) / sinTheta ) * from + (float)( Math.Sin( step * theta ) / sinTheta ) * to;
		}

		/// <summary>
		/// Picks a point from 10 up to the room template's size multiplied by the native
		/// resolution, on each axis.
		/// </summary>
		private void GetRandomTarget()
		{
			_targetPosition = new Vector2( (float)( Utility.RandomBetween( 10, GlobalShare.World.CurrentRoom.Template.Width * GlobalShare.NativeResolution.X ) ),
			                              (float)( Utility.RandomBetween( 10, GlobalShare.World.CurrentRoom.Template.Height * GlobalShare.NativeResolution.Y ) ) );
		}

		public override void Pause( bool paused )
		{
			this.chompSound.TogglePause( paused );
			base.Pause( paused );

		}

		/// <summary>
		/// Index of the next segment to explode; Draw darkens every segment at or below it.
		/// </summary>
		private int deathIndex = 0;
		private float nextFlame;
		/// <summary>
		/// Seconds between segment explosions.
		/// </summary>
		private const float maxFlameTime = 0.1f;

		protected override void EnterState()
		{
			switch ( State )
			{
				case EnemyState.Idle:
					// A new wander target is chosen each time Idle is entered.
					GetRandomTarget();
					break;

				case EnemyState.Dead:
					this.chompSound.Stop();
					// Holds the enemy back until the segment explosions in UpdateState finish.
					OverrideRemoval = true;
					deathIndex = 0;
					nextFlame = maxFlameTime;
					SoundHelper.PlayPositional( SoundNames.DIE_SMALL, Position, 0.2f );

					GlobalShare.World.AnimatedEffectManager.Add( AnimatedEffectType.EnemyDeath_Effect, Position );
					break;
			}

			base.EnterState();
		}

		/// <summary>
		/// Returns State itself rather than calling base.UpdateState, so transitions happen only
		/// through the returns below.
		/// </summary>
		protected override EnemyState UpdateState( float elapsed )
		{

			switch ( State )
			{
				case EnemyState.Idle:

					if ( _stayIdled > 0f )
					{
						_stayIdled -= elapsed;
					}
					else
					{
						if ( IsPlayerInSightDistance )
						{
							return EnemyState.Seek;
						}
						// Once within 35 px of the target, a new random target is picked.
						if ( Vector2.Distance( _targetPosition, Position ) <= 35f )
						{
							GetRandomTarget();
						}
						HeadToPosition( elapsed );
					}

					break;

				case EnemyState.Seek:
					_targetPosition = GlobalShare.LocalPlayer.Position;
					HeadToPosition( elapsed );

					if ( !IsPlayerInSightDistance )
					{
						// More than 2 s out of sight sends the worm back to Idle; seeing the
						// player again resets the count.
						if ( _playernotseen > 2f )
						{
							return EnemyState.Idle;
						}
						else
						{
							_playernotseen += elapsed;
						}
					}
					else
					{
						_playernotseen = 0f;
					}

					break;

				case EnemyState.Dead:
					if ( OverrideRemoval )
					{
						// Blow the motherfucker up

						nextFlame -= elapsed;
						// Every 0.1 s one segment explodes, starting at index 0 beside the head
						// and moving toward the tail.
						if ( nextFlame <= 0f )
						{
							//Play the explosion sound
							SoundHelper.PlayPositional( SoundNames.DIE_SMALL, Position, 0.2f );

							//Add explosion cloud to new poistion
							GlobalShare.World.AnimatedEffectManager.Add( AnimatedEffectType.EnemyDeath_Effect, BodyParts[deathIndex].Position );

							nextFlame = maxFlameTime;
							deathIndex += 1;

							// The sequence stops when deathIndex reaches Count−1 = 7, so
							// explosions land on indices 0 through 6, about 0.7 s in all, before
							// OverrideRemoval is released.
							if ( deathIndex >= BodyParts.Count - 1 )
							{
								OverrideRemoval = false;
							}
						}
					}
					break;

				case EnemyState.Patrol:
					break;

				default:
					break;
			}

			return State;
		}

		#region SoundFX

		/// <summary>
		/// The head is checked first and then each segment in order; the first hit returns true.
		/// </summary>
		protected override bool CheckForPlayerHits()
		{
			bool hit = CheckAnimationPlayerHit( Head, Position, 0f );
            if (hit) return true;

			foreach ( WormPart part in BodyParts )
			{
				hit = CheckAnimationPlayerHit( part.Animation, part.Position, 0f );
                if (hit) return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the first non-empty overlap, head first; when none overlap, the last segment's
		/// empty result is returned.
		/// </summary>
		public override HitResult HitTest( Rectangle r, bool includeAttackHitboxes )
		{
			HitResult hitResult = new HitResult();

			hitResult = CheckAnimationCollision( Head, Position, r, includeAttackHitboxes );

			if ( hitResult.Overlap != Rectangle.Empty ) return hitResult;

			foreach ( WormPart part in BodyParts )
			{
				hitResult = CheckAnimationCollision( part.Animation, part.Position, r, includeAttackHitboxes );
				if ( hitResult.Overlap != Rectangle.Empty ) break;
			}

			return hitResult;
		}

        public override bool Update(float elapsed)
        {
            if (IsAlive)
            {
                chompSound.Update(elapsed, Position);

                // The head point is forced to Position each update, so the chain hangs from
                // wherever steering moved the head.
                _headPoint.x = Position.X;
                _headPoint.y = Position.Y;
                // Bodylength+2 = 10 relaxation passes each solve every segment's link; repeated
                // passes let corrections spread down the chain.
                for (int i = 0; i < Bodylength + 2; i++)
                {
                    for (int b = 0; b < BodyParts.Count; b++)
                    {
                        BodyParts[b].SolveConstraints();
                    }
                }
                _headPoint.Update(elapsed);

                for (int i = 0; i < BodyParts.Count; i++)
                {
                    BodyParts[i].Update(elapsed);
                }

                // Rotations are updated after all positions move, so each heading uses the new
                // positions.
                for (int i = 0; i < BodyParts.Count; i++)
                {
                    BodyParts[i].UpdateRotation(elapsed);
                }
            }
            return base.Update(elapsed);
        }

        /// <summary>
        /// Segments are drawn before the head so the head overlaps them. Sprites are rotated by
        /// heading + 90°, and segment positions are truncated to whole pixels.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            Color color = Color.White;

            FlashEffectStart(spriteBatch);

            for (int i = 0; i < BodyParts.Count; i++)
            {
                color = Color.White;
                // After death, segments up to deathIndex turn dark grey, so the darkening spreads
                // toward the tail as the explosions advance.
                if (!IsAlive && deathIndex >= i)
                { 
                    color = new Color( 40, 40, 40);
                }
                BodyParts[i].Animation.Draw(spriteBatch,
                                             new Vector2((float)(int)BodyParts[i].Position.X, (float)(int)BodyParts[i].Position.Y),
                                             false,
                                             BodyParts[i].Rotation + Utility.Radians90,
                                             color);
            }
            color = IsAlive ? Color.White : new Color(40, 40, 40);

            Head.Draw(spriteBatch, Position, false, Rotation + Utility.Radians90, color);

            FlashEffectEnd(spriteBatch);

            // In debug mode, each part's first hitbox entry is drawn in translucent red.
            if (GlobalShare.Debug)
            {
                Rectangle r = Head.Info.Hitboxes[0][0].GetTranslated( Position, false);

                spriteBatch.Draw( GlobalShare.WhitePixel, r, Color.Red * 0.5f );

                for ( int i = 0 ; i < BodyParts.Count ; i++ )
                {
                    r = BodyParts[i].Animation.Info.Hitboxes[0][0].GetTranslated( BodyParts[i].Position, false);

                    spriteBatch.Draw( GlobalShare.WhitePixel, r, Color.Red * 0.5f );
                }
            }
        }
		#endregion
    }
}
