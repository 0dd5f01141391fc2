/*
 * Keeps an NPC asleep until it is activated. Activation rings a bell, blocks player input and
 * plays a wake-up animation. Update starts the base activation only after that animation ends, and
 * ConversationComplete puts the NPC back to sleep. IdleAnimationKey is switched between the sleep
 * and awake idles so the base class idles in the right state.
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
	public class MineManager : NPC
	{
		private const string AnimationIdle = "npc_mineman";
		private const string AnimationSleep = "npc_mineman_sleep";
		private const string AnimationWakeup = "npc_mineman_awake";

		[AllowEdit]
		public bool IsAwake { get; set; }

		public override string NPCId
		{
			get { return "MineManager"; }
			set
			{
				base.NPCId = value;
			}
		}

		public override void Initialize ()
		{
			base.Initialize ();
			FlipTexture = true;
			// The NPC is always flipped, has no behaviour and is trigger-enabled; the initialized
			// flag is set directly.
			Behaviour = NPCBehaviour.None;
			Intialized = true;
			TriggerEnabled = true;
		}

		/// <summary>
		/// base.Activated is not called here, so the conversation waits until the wake-up animation
		/// finishes in Update.
		/// </summary>
		public override void Activated ()
		{
			GlobalShare.LocalPlayer.IgnoreUserInput (true);
			SoundHelper.Play (SoundNames.MINEMANAGER_BELL, 0.8f, 0);
			// The key is set now so the base class idles awake after waking.
			IdleAnimationKey = AnimationIdle;
			var animation = Database.GetAnimationPooled (AnimationWakeup);
			this.PlayAnimation (animation);
		}

		internal override void ConversationComplete()
		{
			IdleAnimationKey = AnimationSleep;
			PlayAnimation (IdleAnimation);
		}

		public override void Loaded()
		{
			base.Loaded();
			// The sleep key must be set before InitializeAnimations so that loading starts asleep.
			IdleAnimationKey = AnimationSleep;
			InitializeAnimations();
		}	

		public override void Update(float elapsedTime)
		{
			base.Update(elapsedTime);

			// Info can be null, so it is checked before the name comparison.
			if(CurrentAnimation.Info != null && CurrentAnimation.Info.Name == AnimationWakeup &&
				CurrentAnimation.IsFinished)
			{
				// The awake idle replaces the wake-up animation, so this block runs only once per
				// activation.
				PlayAnimation (Database.GetAnimationPooled(AnimationIdle));
				base.Activated ();
			}
		}		



	}
}
