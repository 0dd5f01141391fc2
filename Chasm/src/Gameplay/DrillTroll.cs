/*
 * Reuses the sack troll's patrol, idle and charge behaviour unchanged, overriding only animation
 * loading to swap in drill troll animations and lime green blood colours.
 */
using welsalor.common.Debug;
using Microsoft.Xna.Framework;

namespace Chasm.Gameplay {
	[Category("Mines")]
	public class DrillTroll : SackTroll
	{
		public DrillTroll ()
		{
		}

		protected override void LoadAnimations ()
		{
			// The base call runs first so the drill troll assignments below overwrite the knife
			// troll animations it loads.
			base.LoadAnimations ();
			this.idleAnimation = Database.GetAnimationPooled ("drilltroll_idle", false);
			this.newPatrolAnimation = Database.GetAnimationPooled ("drilltroll_walk", false);
			this.DeathAnimation = Database.GetAnimationPooled ("drilltroll_die", false);
			this.newHitAnimation = Database.GetAnimationPooled ("drilltroll_hit", false);
			this.BloodColor1 = Color.LimeGreen;
			this.BloodColor2 = Color.LimeGreen;
		}
	}
}
