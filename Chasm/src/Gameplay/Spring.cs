using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Chasm.Gameplay
{
	public class Spring
	{
		public Vector2 a;
		public Vector2 b;
		public Vector2 acceleration;
		public Vector2 springForce;

		public float stiffness;
		public float rest_len;
		public float vx;
		public float vy;
		public float len;
		public Vector2 velocity;

		public Spring ()
		{
			this.stiffness = 0.5f;
		}

        /// <summary>
        /// Returns the point at exactly rest_len from a in the direction of b, ignoring the current
        /// stretch.
        /// </summary>
        public Vector2 ConstrainedB
        {
            get
            {
                Vector2 diff = this.b - this.a;
                diff.Normalize();

                return this.a + diff * this.rest_len;
            }
        }

		/// <summary>
		/// The rest length is taken from the initial separation, so the spring starts at rest.
		/// </summary>
		public void Init (Vector2 a, Vector2 b)
		{
			this.a = a;
			this.b = b;
			rest_len = Vector2.Distance (a, b);
		}

		/// <summary>
		/// Only b moves; a is treated as fixed. The force is proportional to the stretch. For
		/// example, len 12 with rest_len 10 gives forceScalar 2/12, and with stiffness 0.5 that
		/// pulls b back by 1/12 of the a-to-b vector per call.
		/// </summary>
		public void Update (Vector2 inputAcceleration)
		{
			// Set the vector (vx,vy) to the difference/vector between the two points.
			this.vx = b.X - a.X;
			this.vy = b.Y - a.Y;

			// The distance between the two points.
			this.len = Vector2.Distance (a, b);
			// forceScalar - should be used as the spring force to get the entity to its desired
			// length.
			// If the current length is longer than the wanted length, this will be a positive
			// number, if shorter the number will be negative.
			// Special case: (if the current length exactly equals zero we would end up NaN, so
			// we set it to zero).
			float forceScalar = 0f;

			if (this.len > 0) {
				forceScalar	= (this.len - this.rest_len) / this.len;
			}

			// The force we be multiplied by the stiffness to get a certain springy property
			float f = forceScalar * this.stiffness;
			// Apply the spring force scale the forceScalar by the difference in points.
			this.springForce = new Vector2 (-vx * f,-vy * f);
			// The final acceleration will be the sum of these two.
			this.acceleration = inputAcceleration + this.springForce;
			// Add our changes to the current velocity
			this.velocity += this.acceleration;
			// Apply the new velocity to point b
			this.b += velocity;
			// visc multiplied by the velocity so we get some inertia going
			this.velocity *= 0.98f;
		}
	}
}
