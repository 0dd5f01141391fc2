/*
 * Keeps an NPC studying until the player activates it. It then plays a turn animation, then a
 * stand animation, and only then idles and runs the base activation. Update moves the chain
 * forward by checking the current animation's name, so each step fires when the previous animation
 * finishes. If the NPC is not studying, activation falls through to the base class at once.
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
	public class BasdenStudying : NPC
	{
		private const string AnimationIdle = "npc_basden_idle";
		private const string AnimationStudying = "npc_basden_studying";
		private const string AnimationTurn = "npc_basden_studying_turn";
		private const string AnimationStand = "npc_basden_stand";

		public override string NPCId
		{
			get { return "Basden"; }
		}

		public override void Activated()
		{
			// Info can be null, so it is checked before the name comparison; if the name is
			// anything other than the studying animation, base behaviour runs immediately.
			if (CurrentAnimation.Info != null && CurrentAnimation.Info.Name == AnimationStudying)
			{
				var turnAnimation = Database.GetAnimationPooled(AnimationTurn);
				PlayAnimation(turnAnimation);
			}
			else
			{
				base.Activated();
			}
		}

		/// <summary>
		/// The empty override keeps the base talk behaviour from running.
		/// </summary>
		public override void ActivateTalk()
		{
		}
		
		public override void Loaded ()
		{
			base.Loaded ();
			PlayAnimation(Database.GetAnimationPooled(AnimationStudying));
			
			// When flipped, Bounds starts 6 units right of Position.X and keeps the collision
			// box's vertical offset and size.
			if (this.FlipTexture)
			{
                Bounds = new Microsoft.Xna.Framework.Rectangle(
                    (int)(this.Position.X + 6),
                    (int)(this.CollisionBox.Y + this.Position.Y),
                    this.CollisionBox.Width,
                    this.CollisionBox.Height);
			}
		}
		


		public override void Update (float elapsedTime)
		{

			base.Update (elapsedTime);
			if (CurrentAnimation.Info != null)
			{
				// Turn and stand are chained through their names, so a step cannot start until the
				// one before it has finished.
				if (CurrentAnimation.Info.Name == AnimationTurn)
				{
					if (CurrentAnimation.IsFinished)
					{
						PlayAnimation(Database.GetAnimationPooled(AnimationStand));
					}
				}
				else if (CurrentAnimation.Info.Name == AnimationStand)
				{
					if (CurrentAnimation.IsFinished)
					{
						PlayAnimation(Database.GetAnimationPooled(AnimationIdle));
						// The base activation is deferred until the stand animation ends, so it
						// happens after the NPC is upright.
						base.Activated();
					}
				}
			}
		}



	}
}
