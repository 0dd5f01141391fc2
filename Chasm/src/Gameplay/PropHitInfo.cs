/*
 * Holds the props a hit test touched and their overlap rectangles; Hit is true once Touching has
 * any entry, and Reset empties both lists for reuse.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay {
	public class PropHitInfo {

		#region Properties (1) 

		public bool Hit {
			get {
				return Touching.Count > 0;
			}
		}

		#endregion Properties 

		#region Fields (2) 

		public List<GenericProp> Touching = new List<GenericProp>();

		public List<Rectangle> Overlap = new List<Rectangle>();

		#endregion Fields 

		#region Methods (1) 

		// Public Methods (1) 

		public void Reset() {
			Touching.Clear();
			Overlap.Clear();
		}

		#endregion Methods 
	}
}
