/*
 * Simulates point masses with Verlet integration: each mass keeps its current and previous
 * position, and its velocity is the difference between them. Update adds gravity as a force,
 * integrates with damping and clears the accumulated acceleration. SolveConstraints solves each
 * link the mass holds and then reapplies any pin. WormPart removes gravity, damps more strongly,
 * and carries a world Position and an animation. UpdateRotation eases the heading toward the far
 * end of a mass's single link.
 */
#region using directives

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using welsalor.common;

#endregion

namespace Chasm.Gameplay
{
	public class PointMass
	{
		/// <summary>
		/// Acceleration gathered by ApplyForce during one step and cleared after integration.
		/// </summary>
		private float accX = 0f;
		private float accY = 0f;
		
		/// <summary>
		/// Downward force, set in Intialize to mass × GameSettings.Gravity × 100; WormPart sets it
		/// back to 0.
		/// </summary>
		protected float Gravity = 0f;
		private const float Turnspeed = 0.5f;

		public float Rotation { get; private set; }
		
		public void SetRotation(float r)
		{
			Rotation = r;
		}
		
		/// <summary>
		/// Share of the implied velocity kept each step: 0.99 loses 1% per update.
		/// </summary>
		public float Dampening = 0.99f;
		/// <summary>
		/// Previous position; velocity is read as x − lastX.
		/// </summary>
		public float lastX;
		public float lastY;
		
		private readonly List<Link> links = new List<Link>();
		/// <summary>
		/// When set, SolveConstraints snaps the mass back to (pinX, pinY) after its links are
		/// solved.
		/// </summary>
		public bool pinned;
		public float pinX;
		public float pinY;
		
		public float mass = 4f;
		
		/// <summary>
		/// While true, the next UpdateRotation leaves Rotation unchanged and clears the flag.
		/// </summary>
		private bool reset = true;
		
		private Vector2 Velocity;
		public float x;
		public float y;
		
		public PointMass()
		{
		}
		
		public PointMass( float xPos, float yPos)
		{
			Intialize( xPos, yPos);
		}
		
		/// <summary>
		/// Setting the previous position equal to the current one starts the mass at rest.
		/// </summary>
		public virtual void Intialize( float xPos, float yPos )
		{
			x = xPos;
			y = yPos;
			lastX = x;
			lastY = y;
			accX = 0f;
			accY = 0f;
			Gravity = mass * GameSettings.Gravity * 100f;

		}

		/// <summary>
		/// Moves the previous position so the next Update sees a velocity equal to push before
		/// damping: x=10 with push (2,0) gives lastX=8.
		/// </summary>
		public void Push( Vector2 push )
		{
			lastX = x - push.X;
			lastY = y - push.Y;
		}

		/// <summary>
		/// Computes new = x + (x − last)·Dampening + ½·a·dt². Example: x=10, lastX=8, no force: 10
		/// + 2·0.99 = 11.98. Only the acceleration term scales with the time step.
		/// </summary>
		public void Update( float timeStep )
		{
			ApplyForce( 0, Gravity );
			
			float velX = x - lastX;
			float velY = y - lastY;
			
			velX *= Dampening;
			velY *= Dampening;
			
			Velocity = new Vector2( velX, velY );
			
			float timeStepSq = timeStep * timeStep;
			
			float newX = x + velX + ( 0.5f * accX * timeStepSq );
			float newY = y + velY + ( 0.5f * accY * timeStepSq );
			lastX = x;
			lastY = y;

			x = newX;
			y = newY;
			accX = 0f;
			accY = 0f;
		}
		
		public void UpdateRotation( float elapsed)
		{
			Vector2 thisPos = new Vector2();
			Vector2 nextPos = new Vector2();


			// Only a mass with exactly one link turns; the heading points from this mass toward
			// links[0].p2.
			if( links.Count == 1 )
			{

				thisPos = new Vector2( this.x, this.y );
				nextPos = new Vector2( links[0].p2.x, links[0].p2.y );
			}
			else
			{
				return;
			}

			Vector2 difference = Vector2.Subtract( nextPos, thisPos ); // Find the difference between the positions

			difference.Normalize();
			if( difference == Vector2.Zero ) return;

			float headings = Utility.Vector2ToRadians( difference );
            if (reset)
            {
                reset = false;
            }
            else
            {
                Rotation = Utility.CurveAngle( Rotation, headings, Turnspeed );
            }

			// A NaN from the easing falls back to the raw heading.
			if( float.IsNaN( Rotation ) )
			{
				Rotation = headings;
			}


		}

		public void Draw( SpriteBatch sb )
		{
			// Only the first link is drawn.
			if( links.Count > 0 )
			{
				links[0].Draw( sb );
			}
		}

		public void SolveConstraints()
		{
			for( int i = 0; i < links.Count; i++ )
			{
				links[i].Solve();
			}
			
			
			// The pin is applied after the links are solved, so a pinned mass ends each pass
			// exactly on its pin.
			if( pinned )
			{
				x = pinX;
				y = pinY;
			}
		}
		public void AttachTo( PointMass P, float restingDist, float stiff  )
		{
			AttachTo(P,restingDist,stiff,true);
		}

		/// <summary>
		/// The link is added only to this mass's list, so this mass's SolveConstraints solves it.
		/// </summary>
		public void AttachTo( PointMass P, float restingDist, float stiff, bool drawLink  )
		{
			Link lnk = new Link( this, P, restingDist, stiff, drawLink );
			links.Add( lnk );
		}
		public void CleareLinks()
		{
			links.Clear();
		}

		public void RemoveLink( Link lnk )
		{
			links.Remove( lnk );
		}
		
		/// <summary>
		/// Acceleration is force divided by mass: with mass 4, a force of 8 gives 2.
		/// </summary>
		private void ApplyForce( float fX, float fY )
		{
		    accX += fX / mass;
		    accY += fY / mass;
		}

		public void PinTo( float pX, float pY )
		{
			pinned = true;
			pinX = pX;
			pinY = pY;
		}
		
		public void Reset()
		{
			reset = true;
		}
	}

	/// <summary>
	/// A point mass with a world-position wrapper and draw data, used for each worm segment.
	/// </summary>
	public class WormPart : PointMass
	{
		public Vector2 heading = new Vector2();

		public Vector2 Position
		{
			// Setting Position writes x and y without touching lastX and lastY, so the jump reads
			// as velocity on the next Update.
			get{ return new Vector2( x, y ); }
			set{ x = value.X; y = value.Y; }
		}

		public bool IsTouching { get; set; }

		public Animation2D Animation
		{
			get;
			set;
		}

		public Animation2D Shell
		{
			get;
			set;
		}

		public Animation2D flesh
		{
			get;
			set;
		}

		public float Scale
		{
			get;
			set;
		}

		public void Intialize( Vector2 pos )
		{
			Intialize( pos.X, pos.Y );
		}

		/// <summary>
		/// Gravity is zeroed after the base computes it, and damping is lowered to 0.92, so 8% of
		/// velocity is lost per update. Reset makes the first UpdateRotation keep the current
		/// rotation.
		/// </summary>
		public override void Intialize(float xPos, float yPos)
		{
			base.Intialize( xPos, yPos );
			Gravity = 0f;
			Dampening = 0.92f;
			Reset();
		}

		public void DrawFlesh( SpriteBatch sb )
		{

		}
		
	}

}
