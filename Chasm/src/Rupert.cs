/*
 * Picks the NPC's idle animation from a world save flag, playing the play animation when it is set
 * and the plain idle otherwise. Update checks the flag every frame, so the NPC changes over
 * without a reload if the flag becomes true while the plain idle is showing.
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
	public class Rupert : NPC
	{
		private const string AnimationIdle = "npc_innkeeperson_idle";
		private const string AnimationHammer = "npc_innkeeperson_play";

		public override string NPCId
		{
			get { return "Rupert"; }
		}
		
		/// <summary>
		/// Reads the world save state on every access, so both Loaded and Update see the current
		/// value.
		/// </summary>
		public bool ToyUnlocked { get {return GlobalShare.WorldSaveState.GetBoolValue("rupert_toy");} }
		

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
			if(ToyUnlocked)
			{
				// IdleAnimation is replaced so base logic that returns to idle uses the play
				// animation.
				IdleAnimation = Database.GetAnimationPooled(AnimationHammer);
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
			// Once swapped, the current name no longer matches the idle, so the swap happens once.
			if(ToyUnlocked && CurrentAnimation.Info.Name == AnimationIdle)
			{
				IdleAnimation = Database.GetAnimationPooled(AnimationHammer);
				PlayAnimation(IdleAnimation);
			}
		}



	}
}
