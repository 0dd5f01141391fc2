/*
 * Runs an energy-beam gate that hurts the local player while it is on and switches itself off for
 * good once the world save state holds a flag for its reactor. Initialize builds the flag name
 * from ReactorNumber, and Loaded and Update read that name, so Initialize has to run first. Update
 * checks the player's overlap and polls the flag each frame. When the flag is set, Update swaps to
 * the off animation and plays a short beam-off effect, which Draw keeps showing until it ends.
 */
using welsalor.common.Debug;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay;
using Chasm.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using welsalor.common;

namespace Chasm
{
	[Category("Quest")]
	public class EnergyGate : AnimatedProp
	{
		private bool isDisabled;
		private Animation2D beam;
		private Animation2D beamOff;
		private string checkKey;

		/// <summary>
		/// Reactors 1 and 2 get their own sprites; any other value, including 0 or negatives, falls
		/// through to the gate3 sprites.
		/// </summary>
		public override string AnimationKey
		{
			get
			{
				if (this.isDisabled)
				{
					int num = this.ReactorNumber;
					switch (num)
					{
                        case 1:
                        {
                            return "prop_temple_gate1_off";
                        }
                        case 2:
                        {
				            return "prop_temple_gate2_off";
                        }
				        default:
                        {
				            return "prop_temple_gate3_off";
                        }
					}
				}
				int ReactorNumber = this.ReactorNumber;
				switch (ReactorNumber)
				{
                    case 1:
                    {
                        return "prop_temple_gate1_on";
                    }
                    case 2:
                    {
                        return "prop_temple_gate2_on";
                    }
                    default:
                    {
                        return "prop_temple_gate3_on";
                    }
				}
			}
		}

		public override bool IsCollidable
		{
			get
			{
				return !this.isDisabled;
			}
		}

		public override bool PlayOnStart
		{
			get
			{
				return true;
			}
		}

		[AllowEdit(ParameterType.Always)]
		public int ReactorNumber
		{
			get;
			set;
		}

		public override void Draw(SpriteBatch sb)
		{
			// The same animation is drawn twice: rotated by pi at the top, shifted 16 right and 1
			// down, and unrotated at the bottom edge.
			this.Animation.Draw(sb, this.Position + new Vector2(16f, 1f), this.FlipTexture, MathHelper.Pi, Color.White);
			this.Animation.Draw(sb, new Vector2(this.Position.X, this.Position.Y + (float)this.BoundingBox.Height - 1f), this.FlipTexture, 0f, Color.White);
			// The beam stays visible after the gate turns off, for as long as beamOff is playing.
			if (!this.isDisabled || this.beamOff.IsPlaying)
			{
				// There is one 16-pixel tile for each full 16 pixels of height, and the integer
				// division drops the rest. For example, a height of 56 gives 3 tiles, which cover
				// 48 pixels.
				int num = this.BoundingBox.Height / 16;
				for (int i = 0; i < num; i++)
				{
					if (this.beamOff.IsPlaying)
					{
						this.beamOff.Draw(sb, new Vector2(this.Position.X + 2f, this.Position.Y + (float)(i * 16)));
					}
					else
					{
						this.beam.Draw(sb, new Vector2(this.Position.X + 2f, this.Position.Y + (float)(i * 16)));
					}
				}
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			// For example, ReactorNumber 2 gives "reactor_2".
			this.checkKey = "reactor_" + this.ReactorNumber;
		}

		public override void Load(BinaryReader reader)
		{
			// Load reads ReactorNumber before the base data, matching the order Save writes it in.
			this.ReactorNumber = reader.ReadInt32();
			base.Load(reader);
		}

		public override void Loaded()
		{
			// If the reactor's flag is already set, the gate starts in the off state.
			this.isDisabled = GlobalShare.WorldSaveState.GetBoolValue(this.checkKey);
			base.Loaded();
			this.beam = Database.GetAnimationPooled("prop_temple_gatebeam", true);
			this.beamOff = Database.GetAnimationPooled("prop_temple_gatebeam_off", false);
		}

		public override void Save(BinaryWriter writer)
		{
			writer.Write(this.ReactorNumber);
			base.Save(writer);
		}

		public override void Update(float elapsedTime)
		{
			base.Update(elapsedTime);
			this.beam.Update(elapsedTime);
			this.beamOff.Update(elapsedTime);
			if (!this.isDisabled) 
			{
				Rectangle rectangle = Rectangle.Empty;
				// The hurt area is one pixel wider on each side than the bounding box, so a player
				// standing flush against either side still intersects it.
				Rectangle rectangle2 = new Rectangle(
					this.BoundingBox.X - 1,
					this.BoundingBox.Y,
					this.BoundingBox.Width + 2, 
					this.BoundingBox.Height);
				if (Utility.RectangleIntersect(GlobalShare.LocalPlayer.HitBox, rectangle2, out rectangle))
				{
					// The center of the overlap is passed as the hit point.
					GlobalShare.LocalPlayer.Hit(this, DamageType.Lightning, GameDamages.Props.EnergyGate, rectangle.Center, true, false, false);
				}
				bool boolValue = GlobalShare.WorldSaveState.GetBoolValue(this.checkKey);
				// After this switch, isDisabled skips the whole block, so the animation change and
				// beamOff play happen only once.
				if (boolValue)
				{
					this.isDisabled = true;
					this.InitializeAnimation(this.AnimationKey, true);
					this.beamOff.Play();
				}
			}
		}
	}
}
