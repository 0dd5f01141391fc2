/*
 * Shows a single digit that the player steps through from 1 to 9, which scripts compare against a
 * stored target. Initialize reads the target from the world save state under TargetValueKey, and
 * Loaded reads the last chosen digit under SelectedValueKey. Activating the prop freezes player
 * control and sets isInteracting. Update then reads menu input each frame until cancel, which
 * restores control and writes the digit back. Draw shows the digit, and while interacting also
 * shows pulsing arrows and a back prompt.
 */
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System;
using welsalor.common;

namespace Chasm.Gameplay.Props
{
	[Category("Special")]
	public class ComboLockDial : GenericProp
	{
		[AllowEdit("Props/prop_woodsign")]
		public override string AtlasKey
		{
			get;
			set;
		}

		public override bool EnemyActivated { get { return false; } }

		public override bool IsCollidable { get { return false; } }

		[AllowEdit(ParameterType.VariableKey)]
		public string TargetValueKey { get; set; }

		[AllowEdit(ParameterType.VariableKey)]
		public string SelectedValueKey { get; set; }

		const int minValue = 1;
		const int maxValue = 9;

		/// <summary>
		/// Stays 0, outside 1–9, unless Loaded finds a stored value. The first step from 0 goes
		/// down to 9 or up to 1.
		/// </summary>
		int selectedValue = 0;

		int targetValue = 0;

		public override void Initialize()
		{
			base.Initialize();

			OnActivate += ComboLockDial_OnActivate;

			if (!String.IsNullOrEmpty(TargetValueKey))
			{
				targetValue = GlobalShare.WorldSaveState.GetValue(TargetValueKey);
			}
		}
		public override void Loaded()
		{
			base.Loaded();

			if (!String.IsNullOrEmpty(SelectedValueKey))
			{
				selectedValue = GlobalShare.WorldSaveState.GetValue(SelectedValueKey);
			}
		}

		void ComboLockDial_OnActivate()
		{
			GlobalShare.LocalPlayer.IgnoreUserInput(true);

			GlobalShare.InputState.Reset();

			isInteracting = true;
		}


		/// <summary>
		/// Compares the live digit, even mid-interaction, with the target. With neither key set
		/// both values are 0, so this returns true.
		/// </summary>
		[ScriptMethod]
		public bool IsUnlocked()
		{
			return selectedValue == targetValue;
		}

		bool isInteracting;
		public override void Update(float elapsedTime)
		{
			base.Update(elapsedTime);

			// The else-if chain handles at most one action per frame, and cancel takes precedence
			// over up and down.
			if (isInteracting)
			{
				if (GlobalShare.InputState.MenuCancel)
				{
					isInteracting = false;

					GlobalShare.LocalPlayer.IgnoreUserInput(false);
					GlobalShare.LocalPlayer.Input.IsUsingRightHand = true;

					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Cancel);
					// The digit reaches the world save state only here; steps taken before
					// cancelling live only in this object.
					GlobalShare.WorldSaveState.SetVarible(SelectedValueKey, selectedValue);
				}
				else
				if (GlobalShare.InputState.MenuDown)
				{
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
					selectedValue--;

					if (selectedValue < minValue)
						selectedValue = 9;
				}
				else
				if (GlobalShare.InputState.MenuUp)
				{
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
					selectedValue++;

					if (selectedValue > maxValue)
						selectedValue = 1;
				}
			}
		}

		public override void Draw(SpriteBatch sb)
		{
			Utility.ClearStringbuilder();


			Utility.Stringbuilder.AppendWithoutGarbage(selectedValue);

			Color c = new Color(188, 176, 148);
			// Subtracting half the measured width centres the digit on Position.X + 8.
			int valueOffset = (int)(GlobalShare.Font_Large.MeasureString(Utility.Stringbuilder).X / 2);

			Vector2 valuePos = new Vector2(Position.X + 8 - valueOffset, Position.Y - 14);
			// Pulses between 0 and 1 every π/8 s (about 0.39 s), driving both the digit highlight
			// and the arrow colours.
			float colorLerp = Math.Abs((float)Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 8f));
			sb.DrawString(GlobalShare.Font_Large, Utility.Stringbuilder, new Vector2(valuePos.X, valuePos.Y + 1), new Color(33,26,19));
			sb.DrawString(GlobalShare.Font_Large, Utility.Stringbuilder, valuePos, isInteracting ? Color.Lerp(new Color(168, 156, 128), new Color(225, 220, 208), colorLerp) : c);
			if (isInteracting)
			{
				Util.GraphicUtil.DrawArrow(sb, new Vector2(Position.X+2, valuePos.Y - 7), Color.Lerp(ColorPalette.Blood_2, ColorPalette.Blood_1, colorLerp), Direction.Up);
				Util.GraphicUtil.DrawArrow(sb, new Vector2(Position.X+2, valuePos.Y + 8), Color.Lerp(ColorPalette.Blood_2, ColorPalette.Blood_1, colorLerp), Direction.Down);

				Vector2 backPos = GlobalShare.Camera.ScreenToWorld(new Vector2(GlobalShare.Safezone.X, GlobalShare.Safezone.Bottom - (GlobalShare.Font_Regular.MeasureString("label_back").Y) + 4));
				GlobalShare.Menus.DrawButtonPanel(sb, 38, false);
				ButtonHelper.DrawButton(sb, backPos, InputAction.RightHand, GlobalShare.Font_Regular, Color.White, Database.GetString("label_back"));
			}
		}

		public override void Save(BinaryWriter writer)
		{
			// Load reads these two strings in this order before the base fields, so the two
			// methods must change together.
			writer.Write(TargetValueKey);
			writer.Write(SelectedValueKey);
			base.Save(writer);
		}

		public override void Load(BinaryReader reader)
		{
			TargetValueKey = reader.ReadString();
			SelectedValueKey = reader.ReadString();
			base.Load(reader);
		}
	}
}
