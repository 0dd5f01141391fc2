/*
 * Runs a lying-down NPC through a fixed sequence. It lies down on load, gets up when a script
 * calls Stand, holds its idle animation for one second, and then calls Activate. The state field
 * gates Update, so nothing advances until Stand moves it out of Laying.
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
	public class BasdenInjured : NPC
	{
		/// <summary>
		/// Update only acts in Standing and StandWait; Laying waits for Stand, and Idle is the end
		/// state.
		/// </summary>
		enum BasdenInjuredState
		{
			Laying,
			Standing,
			StandWait,
			Idle
		}

		private Chasm.Graphics.Animation2D layingAnimation;
		private Chasm.Graphics.Animation2D standingAnimation;
		private BasdenInjuredState state;
		/// <summary>
		/// Seconds left in StandWait, counted down by the elapsed time of each frame.
		/// </summary>
		private float waitTime;

		public override string NPCId
		{
			get { return "Basden-Injured"; }
		}
		
		public override void Loaded ()
		{	
			base.Loaded ();
			// Both animations are fetched once here so that Update can poll the same get-up
			// instance for IsFinished.
			layingAnimation = Database.GetAnimationPooled ("npc_basden_lyingdown", false);
			standingAnimation = Database.GetAnimationPooled("npc_basden_lyingdown_getup", false);
			PlayAnimation(layingAnimation);
			state = BasdenInjuredState.Laying;
		}

		public override void Update (float elapsedTime)
		{
			base.Update (elapsedTime);
			if (state == BasdenInjuredState.Standing)
			{
				if(standingAnimation.IsFinished)
				{
					PlayAnimation(IdleAnimation);
					state = BasdenInjuredState.StandWait;
					// Gives one second of idle before activating, e.g. at 60 frames per second
					// about 60 updates of roughly 0.0167 each.
					waitTime = 1f;
				}
			}
			else if (state == BasdenInjuredState.StandWait)
			{
				waitTime -= elapsedTime;
				if(waitTime <= 0)
				{
					state = BasdenInjuredState.Idle;
					// Activate runs once, because the state leaves StandWait first.
					Activate();
				}
			}
		}

		[ScriptMethod]
		public void Stand()
		{
			state = BasdenInjuredState.Standing;
			PlayAnimation(standingAnimation);
		}


		public override void Draw (SpriteBatch sb)
		{
			base.Draw (sb);
		}

	}
}
