/*
 * Handles an NPC's departure timer, kept in world save flags. When the NPC loads after its quest
 * is complete, it stores a departure time and marks itself filling. On a later load past that
 * time, it hides itself, sets the departed flag and tells the room's balloon scene to update. The
 * quest flag also decides whether it idles normally or cranks its machine.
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
	public class Inventor : NPC
	{
		private const string AnimationIdle = "npc_inventor_idle";
		private const string AnimationMachine = "npc_inventor_crankmachine";

		public override string NPCId
		{
			get { return "Grant"; }
		}

		/// <summary>
		/// These properties read the world save state on every access, so the changes made in
		/// Loaded are seen at once.
		/// </summary>
		public bool QuestComplete { get { return GlobalShare.WorldSaveState.GetBoolValue("grant_platinum"); } }

		public bool IsDeparted { get { return GlobalShare.WorldSaveState.GetBoolValue("grant_departed"); } }

		public bool IsFilling { get { return GlobalShare.WorldSaveState.GetBoolValue("grant_filling"); } }
		

		public override void Activated()
		{
			base.Activated ();
		}

		public override void ActivateTalk()
		{
		}

		public override void Loaded ()
		{	
			base.Loaded ();
			// This check runs before scheduling, so the load that first sets the timer cannot also
			// trigger the departure.
			if (IsFilling && !IsDeparted)
			{
				var departureTime = GlobalShare.WorldSaveState.GetValue("grant_departure_time");
				if (GlobalShare.PlayTime >= departureTime)
				{
					IsAlive = false;
					GlobalShare.WorldSaveState.SetVarible ("grant_departed", true);
					// The cast assumes the current room contains a BalloonScene prop.
					var balloonScene = (BalloonScene)GlobalShare.World.CurrentRoom.GetPropByType (typeof(BalloonScene));
					balloonScene.UpdateState ();
				}
			}

			if (QuestComplete && !IsFilling)
			{
				// The departure time is PlayTime plus 5400 (60 times 90), truncated to an int; it
				// is set once, because grant_filling blocks rescheduling.
				var departureFromLoad = (int)(GlobalShare.PlayTime + (60 * 90));
				GlobalShare.WorldSaveState.SetVarible ("grant_departure_time", departureFromLoad);
				GlobalShare.WorldSaveState.SetVarible ("grant_filling", true);
			}
			
			// The machine animation is chosen whenever the quest flag is set, including after
			// departure.
			if(QuestComplete)
			{
				IdleAnimation = Database.GetAnimationPooled(AnimationMachine);
			}
			else
			{
				IdleAnimation = Database.GetAnimationPooled(AnimationIdle);
			}
			PlayAnimation(IdleAnimation);
			// When flipped, Bounds is shifted 6 units right of Position.X and keeps the collision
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

		}



	}
}
