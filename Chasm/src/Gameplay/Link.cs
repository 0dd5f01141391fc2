using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
	public class Link
	{
		public PointMass p1;
		public PointMass p2;
		private readonly float restingDistance;
		private readonly float stiffness;
		private bool drawThis = true;

		public Link (PointMass which1, PointMass which2, float restingDist, float stiff, bool drawMe)
		{
			this.p1 = which1;
			this.p2 = which2;
			this.restingDistance = restingDist;
			this.stiffness = stiff;
			this.drawThis = drawMe;
		}

		/// <summary>
		/// Moves both masses along their line to restore restingDistance, split by inverse mass, so
		/// the lighter one moves more.
		/// </summary>
		public void Solve ()
		{
			//Calculate the distance between the two PointMasses
			float diffx = this.p1.x - this.p2.x;
			float diffy = this.p1.y - this.p2.y;
			float d = (float)Math.Sqrt (diffx * diffx + diffy * diffy);

			// What proportion of the total "error"-correction is required?
			float diff = (this.restingDistance - d) / d;

			//Find the invert mass of each PointMass
			float im1 = 1 / this.p1.mass;
			float im2 = 1 / this.p2.mass;
			float scaleA = im1 / (im1 + im2) * this.stiffness;
			// The two scales sum to stiffness, so at stiffness 1 the whole error is corrected in
			// one call.
			float scaleB = this.stiffness - scaleA;

			// Push / Pull based on mass * stiffness
			this.p1.x += diffx * scaleA * diff;
			this.p1.y += diffy * scaleA * diff;
			this.p2.x -= diffx * scaleB * diff;
			this.p2.y -= diffy * scaleB * diff;
		}

		public void Draw (SpriteBatch sb)
		{
			if (!this.drawThis)
				return;
			sb.DrawPixelLine (new Point ((int)this.p1.x, (int)this.p1.y), new Point ((int)this.p2.x, (int)this.p2.y), new Color (86, 57, 65), 0);
		}
	}
}
