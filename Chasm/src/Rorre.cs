/*
 * Plays a gate-pulling NPC. A special event starts the pull animation, and Update keys the lever
 * sound and the gate opening to specific frames. When the animation ends, the NPC goes back to
 * idle and is marked pulled. Draw overlays the switch sprite up before the pull and down after it,
 * and draws no switch during it.
 */
using Chasm.Graphics;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Debug;

namespace Chasm
{
	[Category("NPC")]
	public class Rorre : NPC
	{
		private const string AnimationIdle = "npc_outpost_rorre_idle";
		private const string AnimationOpen = "npc_outpost_rorre_opengate";
		/// <summary>
		/// Used only by Draw to pick the switch sprite, and it only moves forward.
		/// </summary>
		enum PullState
		{
			Unpulled,
			Pulling,
			Pulled
		}

		private Animation2D openAnimation;
		private PullState state;

		public override string NPCId
		{
			get { return "Simon"; }
		}
		
		public override void Loaded ()
		{
			
			base.Loaded ();
			openAnimation = Database.GetAnimationPooled(AnimationOpen);
			// Open runs when the special event fires.
			OnSpecial1 += Open;
		}
		


		public override void Update (float elapsedTime)
		{
			base.Update (elapsedTime);
			
			if(this.CurrentAnimation == this.openAnimation)
			{
				// IsNewFrame makes the sound fire once, on the first update that shows frame 6.
				if(this.CurrentAnimation.IsNewFrame && this.CurrentAnimation.CurrentFrame == 6)
				{
					SoundHelper.PlayPositional(SoundNames.WALL_LEVER_PULL, this.Position, 0.5f);
				}
				if(CurrentAnimation.IsNewFrame && CurrentAnimation.CurrentFrame == 11)
				{
					// The cast assumes that prop id in the current room is an OutpostExitDoor.
					var door = (OutpostExitDoor)GlobalShare.World.CurrentRoom.GetPropById(738);
					door.Open();
				}
				else if(this.openAnimation.IsFinished)
				{
					PlayAnimation(IdleAnimation);
					this.state = PullState.Pulled;
				}
			}	
		}

		private void Open()
		{
			PlayAnimation(openAnimation);
			state = PullState.Pulling;
		}

		public override void Draw (SpriteBatch sb)
		{
			// The up sprite sits 3 units higher than the down sprite, at -35 against -32.
			if(state == PullState.Unpulled)
			{

				sb.Draw(Database.TextureAtlas["Prop/prop_outpost_gateswitch"].Wrap.Texture, new Vector2(
						Position.X + 5,
						Position.Y - 35),
					Database.TextureAtlas["Prop/prop_outpost_gateswitch"].SrcRect,
					Color.White);
			}
			else if (state == PullState.Pulled)
			{
				sb.Draw(Database.TextureAtlas["Prop/prop_outpost_gateswitch_down"].Wrap.Texture, new Vector2(
						Position.X + 5,
						Position.Y - 32),
					Database.TextureAtlas["Prop/prop_outpost_gateswitch_down"].SrcRect,
					Color.White);
			}

			base.Draw (sb);
		}

	}
}
