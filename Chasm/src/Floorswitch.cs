/*
 * A pressure plate that latches into its pressed state when something enters it, or when a
 * pushable prop's bounding box overlaps it. A non-empty SaveActiveKey stores the press in the
 * world save state, so the plate starts pressed on later loads. IsPressed picks the animation key,
 * and SetPressed updates it and restarts the animation to match. The plate is released on exit
 * only when StaysUp is set.
 */
using welsalor.common.Debug;
using Chasm.Graphics;
using Chasm.Gameplay;
using Chasm.Gameplay.Props;
using welsalor.common;
using welsalor.common.Scripting.Attributes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Chasm
{
	[Category("Interactive")]
	public class Floorswitch : AnimatedProp
	{
		#region Public Fields

		public override string AnimationKey { get { return IsPressed ? "prop_pressureplate_pressed" : "prop_pressureplate"; } }
		public override bool IsCollidable { get { return false; } }
		public override bool IsOneWay { get { return false; } }
		public override bool PlayOnStart { get { return true; } }

		[welsalor.common.JsonIgnore]
		public bool IsPressed { get; set; }
		[AllowEdit]
		public bool StaysUp { get; set; }
		[AllowEdit]
		public string SaveActiveKey { get; set; }
		#endregion
		
		#region Game Flow Methods

		public override void Initialize()
		{
			// Override the collision box to be a plate laying on the ground
			CollisionBox = new Rectangle(0, 10, 16, 4);

			// See if it's pressed
			if (!string.IsNullOrEmpty(SaveActiveKey))
				IsPressed = GlobalShare.WorldSaveState.GetBoolVarible(SaveActiveKey);

			// IsPressed is restored before base initialization, so any use of AnimationKey during
			// it already sees the saved state.
			base.Initialize();
		}

		public override void Entered()
		{
			// Change the animation if its not already pressed
			if (!IsPressed)
			{
				// The !IsPressed guard makes repeated entries do nothing. Update calls Entered
				// every frame while a pushable prop rests here, so without it the sound, the save
				// write and base.Entered would repeat.
				SetPressed(true);
				SoundHelper.PlayPositional(SoundNames.FLOORSWITCH, Position, 0.5f, 0.2f, 400f);
				// The value 1 is read back as true by GetBoolVarible in Initialize.
				if (!string.IsNullOrEmpty(SaveActiveKey))
					GlobalShare.WorldSaveState.SetVarible(SaveActiveKey, 1);

				base.Entered();
			}
		}

		public override void Update(float elapsedTime)
		{
			base.Update(elapsedTime);

			// Check if something else is touching it
			for (int i = 0; i < GlobalShare.World.CurrentRoom.GenericProps.Count; i++)
			{
				// The as-cast gives null for every prop that is not a PushableProp, so only
				// pushable props can press the plate.
				var prop = GlobalShare.World.CurrentRoom.GenericProps[i] as PushableProp;
				if (prop != null)
				{
					if (Utility.CollideRectangles(prop.BoundingBox, BoundingBox))
						Entered();
				}
			}
		}

		/// <summary>
		/// Called when an entity leaves the pressure plate.
		/// </summary>
		public override void Exited()
		{
			if (StaysUp)
			{
				SetPressed(false);
				// This is the same sound as the press but a little louder and at negative pitch
				// (0.2 on press, -0.2 here).
				SoundHelper.PlayPositional(SoundNames.FLOORSWITCH, Position, 0.6f, -0.2f, 400f);
			}
		}

		#endregion

		#region Read/Write Methods

		public override void Load(BinaryReader reader)
		{
			// The read order must match Save: the key, then StaysUp, then the base data.
			SaveActiveKey = reader.ReadString();
			StaysUp = reader.ReadBoolean();

			base.Load(reader);
		}
		public override void Loaded()
		{
			base.Loaded();

			// IsPressed may have been restored before loading, so reapplying it restarts the
			// matching pressed or unpressed animation.
			SetPressed(IsPressed);
		}
		public override void Save(BinaryWriter writer)
		{
			writer.Write(SaveActiveKey.NullCheck());
			writer.Write(StaysUp);

			base.Save(writer);
		}
		#endregion

		/// <summary>
		/// Updates the state of the plate.
		/// </summary>
		[ScriptMethod]
		public void SetPressed(bool isPressed)
		{
			IsPressed = isPressed;
			InitializeAnimation(AnimationKey, true);
		}
	}
}
