/*
 * Collects the enemies a hit test touched, with each overlap rectangle added at the same index as
 * its enemy; Hit reports whether any enemy was touched.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Chasm.Graphics;

namespace Chasm.Gameplay {
	public class EnemyHitInfo {
		#region Methods (1) 

		// Public Methods (1) 

		public void Reset() {
			Touching.Clear();
			Overlap.Clear();
		}

		#endregion Methods 

		#region Properties (1) 

		public bool Hit {
			get {
				return Touching.Count > 0;
			}
		}

		#endregion Properties 

		#region Fields (2) 

		public List<Enemy> Touching = new List<Enemy>();

		public List<Rectangle> Overlap = new List<Rectangle>();

		#endregion Fields 
	}
}
