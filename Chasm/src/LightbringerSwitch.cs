/*
 * A key-locked switch. Using it while the player owns "key_lightbringer" consumes the key, plays a
 * closing animation and stores SaveKey; without the key it shows a status message instead. When
 * the closing animation finishes, Update moves the switch to Closed. If the save values
 * "keep_lightbringer_switch1" and "keep_lightbringer_switch2" are both true, it also sets
 * "keep_lightbringer" and opens the room's VerticalDoor. State chooses AnimationKey, and only Open
 * allows activation.
 */
using System;
using welsalor.common.Debug;
using Chasm.Gameplay;
using Chasm.Graphics;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Chasm
{
	[Category("Quest")]
	public class LightbringerSwitch : AnimatedProp
	{
		public enum LightbringerSwitchState { Closed, Closing, Open }
		public LightbringerSwitchState State;

		[AllowEdit(ParameterType.String)]
		public string SaveKey { get; set; }

		#region Read/Write Methods

		public override void Save(BinaryWriter writer)
		{
			writer.Write(SaveKey.NullCheck());
			base.Save( writer );
		}
		public override void Load(BinaryReader reader)
		{
			SaveKey = reader.ReadString();
            base.Load( reader );
		}

		#endregion

		#region Game Flow

		public override void Initialize()
		{
			base.Initialize();

			bool saveKey = false;
			if (!string.IsNullOrEmpty(SaveKey))
				saveKey = GlobalShare.WorldSaveState.GetBoolVarible(SaveKey);

			// Closed is the finished state. A saved true restores Closed, and anything else starts
			// the switch Open and usable.
			State = saveKey ? LightbringerSwitchState.Closed : LightbringerSwitchState.Open;
		}
		
		public override void Activated()
		{
			if (GlobalShare.LocalPlayer.IsItemOwned("key_lightbringer"))
			{
				// The key is consumed before the state changes, so the same key can't close a
				// second switch.
				GlobalShare.LocalPlayer.RemoveItem("key_lightbringer");
				
				State = LightbringerSwitchState.Closing;
				SoundHelper.PlayPositional(SoundNames.CHEST_UNLOCK, Position, 0.3f, 0.2f, 400f);
				InitializeAnimation(AnimationKey, true);
				// The save flag is written when closing starts, so a reload during the animation
				// comes back Closed.
				GlobalShare.WorldSaveState.SetVarible(SaveKey, 1);
				base.Activated();
			}
			else
			{
				GlobalShare.World.MessageDisplay.AddStatusMessageKey("prop_lightbringer");
			}
		}
		
		public override void Update(float elapsedTime)
		{
			// Closing lasts only until the closing animation finishes. The switch then swaps to
			// the closed animation.
			if (State == LightbringerSwitchState.Closing && Animation.IsFinished)
			{
				State = LightbringerSwitchState.Closed;
				InitializeAnimation(AnimationKey, true);
				// The door check uses two fixed save values, not this switch's SaveKey. The switch
				// that completes the pair is the one that opens the door.
				if (GlobalShare.WorldSaveState.GetBoolValue("keep_lightbringer_switch1") && GlobalShare.WorldSaveState.GetBoolValue("keep_lightbringer_switch2") )
				{
					GlobalShare.WorldSaveState.SetBoolean("keep_lightbringer", true);
					var door = (VerticalDoor)GlobalShare.World.CurrentRoom.GetPropByType(typeof(VerticalDoor), -1);
					door.Open();
				}
			}
			
			base.Update(elapsedTime);
		}
		
		#endregion
		
		#region Public Properties
		
        public override string AnimationKey
		{
			get
			{
				// Closed, Closing and Open each map to their own animation.
				return State == LightbringerSwitchState.Closed ? "prop_keep_lightbringerswitch_closed" : (State == LightbringerSwitchState.Closing ? "prop_keep_lightbringerswitch_closing" : "prop_keep_lightbringerswitch_open");
			}
		}
		
        public override bool PlayOnStart { get { return true; } }
        public override bool IsUsable { get { return true; } }
        public override bool IsAlive { get { return true; } }
        public override bool IsCollidable { get { return false; } }
        public override bool AlwaysClone { get { return true; } }

        /// <summary>
        /// Only an Open switch can be used. After it is used, it stays Closing or Closed.
        /// </summary>
        public override bool CanActivate { get { return ( State == LightbringerSwitchState.Open ); } }
		
		#endregion
	}
}
