/*
 * Loops an NPC between idling and throwing hay bales. After a random idle period it throws a
 * random number of bales back to back, each with a positional sound, and then idles again.
 * idleTimeout doubles as the mode flag, with positive meaning idling. Deactivate stops the loop by
 * clearing IsAlive.
 */
using Chasm.Graphics;
using Chasm.Gameplay;
using Chasm.Scripting;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using Microsoft.Xna.Framework.Input;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Debug;

namespace Chasm
{
	[Category("NPC")]
	public class HayGuard : NPC
	{
		private const string AnimationIdle = "npc_outpost_hayguard_idle";
		private const string AnimationBale = "npc_outpost_hayguard_throw";

		/// <summary>
		/// Positive while idling; zero or less means a throw burst is in progress.
		/// </summary>
		private float idleTimeout;
		/// <summary>
		/// Throws still to follow the current one, so the burst has one more throw than the value
		/// rolled.
		/// </summary>
		private int throwsRemaining;
		private Animation2D baleAnimation;

		public override string NPCId
		{
			get { return "HayGuard"; }
		}
		
		public override void Loaded ()
		{
			
			base.Loaded ();
			baleAnimation = Database.GetAnimationPooled(AnimationBale);
			// The first burst starts one second after load.
			idleTimeout = 1f;
			IsAlive = true;
		}
		


		public override void Update (float elapsedTime)
		{
			base.Update (elapsedTime);
			if(IsAlive)
			{
				if(idleTimeout > 0)
				{
					idleTimeout -= elapsedTime;
					if(idleTimeout <= 0)
					{
						// The first Bale runs before any decrement, so e.g. a roll of 2 gives
						// three throws in a row.
						throwsRemaining = Utility.RandomBetween(1, 5);
						Bale();
					}
				}
				else
				{
					if(CurrentAnimation == IdleAnimation)
					{
						// If the idle animation is somehow current during a burst, the idle timer
						// is restarted.
						idleTimeout = Utility.RandomBetween(1, 4);
						PlayAnimation(IdleAnimation);
					}

					// Each finished throw starts the next throw, or ends the burst with a new
					// random idle of 1 to 4 seconds.
					if( CurrentAnimation != null && CurrentAnimation.IsFinished)
					{
						if(throwsRemaining > 0)
						{
							throwsRemaining--;
							Bale();
						}
						else
						{
							idleTimeout = Utility.RandomBetween(1, 4);
							PlayAnimation(IdleAnimation);
						}
					}
				}
			}
		}

		public override void Deactivate()
		{
			base.Deactivate ();
			IsAlive = false;
		}

		private void Bale()
		{
			// The throw sound is played at the NPC's position with a randomized value between -0.1
			// and 0.2.
			SoundHelper.PlayPositional(SoundNames.SOLDIER_BALEHAY, Position, 0.15f,
				Utility.RandomBetween(-0.1f, 0.2f), 400f);
			PlayAnimation(baleAnimation);			
		}



	}
}
