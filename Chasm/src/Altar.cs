/*
 * An altar that turns one item placed within its bounds into a permanent stat gain for the local
 * player, and only once. Each Update checks whether the player overlaps the altar, shows a hint on
 * a fresh action press, and asks the world's pickups for an item inside Bounds. The first item
 * found sets Used, raises one stat by an amount tiered on the item's total value, and plays a
 * sound. From then on the hint and the item check stop, and Draw swaps the looping animation for a
 * fixed frame.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Chasm.Gameplay;
using Chasm.Graphics;

namespace Chasm
{
	public class Altar : Prop
	{
		private SpriteAnimation animation;
		public Texture2D texture;
		public bool Activatable;
		public bool Used;

		Item sacrificedItem;

		public Altar(int x,int y)
		{
			IsUsable = true;
			// The sprite is placed 33 pixels above the given y, so the 32-pixel-tall frame ends
			// just above that line.
			Position = new Vector2(x,y - 33);
			texture = GlobalShare.SharedContent.Load<Texture2D>("Textures/Entities/altar");
			// The 48x32 frame size matches the static cell that Draw uses after the altar is used.
			animation = new SpriteAnimation(texture, new Point(48, 32), 4, 16, true, Vector2.Zero, Point.Zero);
			// The bounds cover only the bottom half of the 48x32 frame, inset 8 pixels on each
			// side (8 + 32 + 8 = 48).
			Bounds = new Rectangle((int)Position.X + 8, (int)Position.Y + 16, 32, 16);
			
			animation.Play();
		}

		public override void Reset()
		{
		}

		public override void Update(float elapsedTime)
		{
			// This is cleared every frame, so it only stays true while the player overlaps the
			// altar in the current frame.
			Activatable = false;

			if (!Used && GlobalShare.LocalPlayer.CanInteract && welsalor.common.Utility.CollideRectangles(GlobalShare.LocalPlayer.HitBox, Bounds))
			{
				GlobalShare.LocalPlayer.IsActionAvailable = true;
				Activatable = true;
			}

			// The press must be new this frame and no transition may be running, so holding the
			// action button shows the hint only once.
			if (!Used && Activatable && GlobalShare.LocalPlayer.Input.IsPressingAction && !GlobalShare.LocalPlayer.LastInput.IsPressingAction
				&& GlobalShare.World.CurrentTransition == TransitionAction.None)
			{
				GlobalShare.World.MessageDisplay.AddStatusMessage("\"" + Database.GetString("Prop_Altar_Hint") + "\"", false);
			}

			if (!Used)
			{
				// A null result means nothing lies on the altar, and the altar stays unused.
				sacrificedItem = GlobalShare.World.Pickups.FindAltarCandidate(Bounds);
				if (sacrificedItem != null)
				{
					Used = true;
					// The item's value is multiplied by its count, so stacks count in full: a
					// Value of 100 with a Count of 3 gives 300.
					int value = sacrificedItem.Value * sacrificedItem.Count;

					byte statGainAmount = 1;
					// Values above 750 give 3 and values above 250 give 2; anything else,
					// including exactly 250, gives 1. With 300 the gain is 2.
					if (value > 750)
						statGainAmount = 3;
					else if (value > 250)
						statGainAmount = 2;

					//Give out reward based on what item the player gave away.
					switch (sacrificedItem.Type)
					{
						case ItemType.Head:
						case ItemType.Armor:
						case ItemType.Accessory:
							GlobalShare.LocalPlayer.Stats.CON += statGainAmount;
							GlobalShare.World.MessageDisplay.AddStatusMessage(Database.GetString("Stat_CON") + " +" + statGainAmount);
							break;
						case ItemType.Food:
							// Food and potions give three times the tier, so a tier of 2 gives +6.
							GlobalShare.LocalPlayer.Stats.HP += (statGainAmount*3);
							GlobalShare.World.MessageDisplay.AddStatusMessage(Database.GetString("Stat_HP")+" +" +(statGainAmount*3));
							break;
						case ItemType.Potion:
							GlobalShare.LocalPlayer.Stats.MP += (statGainAmount*3);
							GlobalShare.World.MessageDisplay.AddStatusMessage (Database.GetString("Stat_MP")+" +" +(statGainAmount*3));
							break;
						case ItemType.Sword:
						case ItemType.Knife:
							GlobalShare.LocalPlayer.Stats.STR += statGainAmount;
							GlobalShare.World.MessageDisplay.AddStatusMessage(Database.GetString("Stat_STR") + " +" + statGainAmount);
							break;
						case ItemType.Treasure:
							GlobalShare.LocalPlayer.Stats.LCK += statGainAmount;
							GlobalShare.World.MessageDisplay.AddStatusMessage(Database.GetString("Stat_LCK") + " +" + statGainAmount);
							break;
						case ItemType.Spellbook:
							GlobalShare.LocalPlayer.Stats.INT += statGainAmount;
							GlobalShare.World.MessageDisplay.AddStatusMessage(Database.GetString("Stat_INT")+" +" +statGainAmount);
							break;
					}

					GlobalShare.SharedContent.Load<SoundEffect>("Audio\\altar").Play(0.5f, 0, 0);
				}
			}

			animation.Update(elapsedTime);
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			// Once used, the altar draws the fixed cell at x 192, which is the fifth 48-wide cell
			// in the texture.
			if (Used)
				spriteBatch.Draw(texture,
					new Vector2(Position.X, Position.Y),
					new Rectangle(192,0,48,32),
				Color.White);
			else
				animation.Draw(spriteBatch, Position, false, 0f, Color.White);
			
			// The debug overlay shows the trigger area that both the player overlap and the item
			// search use.
			if(GlobalShare.Debug)
				spriteBatch.Draw(GlobalShare.WhitePixel, Bounds, Color.Fuchsia*0.4f);
		}
	}
}
