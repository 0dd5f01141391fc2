/*
 * Picks the NPC's idle animation from a world save flag. When the flag is set it plays the
 * hammering animation, and otherwise the standing one. Update checks the flag every frame, so the
 * NPC switches to hammering without a reload if the flag becomes true while the plain idle is
 * playing.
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
	public class Blacksmith : NPC
	{
		private const string AnimationIdle = "npc_blacksmith_stand";
		private const string AnimationHammer = "npc_blacksmith";

		public override string NPCId
		{
			get { return "Blacksmith"; }
		}
		
		/// <summary>
		/// Reads the world save state on every access, so Loaded and Update always see the current
		/// value.
		/// </summary>
		public bool CraftingUnlocked { get {return GlobalShare.WorldSaveState.GetBoolValue("blacksmith_hammer");} }
		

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
			if(CraftingUnlocked)
			{
				// IdleAnimation is replaced rather than just played, so base logic that returns to
				// idle reuses the chosen animation.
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
			// After the switch the current name is the hammer animation, so this block runs once
			// per change and does not replay every frame.
			if(CraftingUnlocked && CurrentAnimation.Info.Name == AnimationIdle)
			{
				IdleAnimation = Database.GetAnimationPooled(AnimationHammer);
				PlayAnimation(IdleAnimation);
			}
		}



	}
}
