/*
 * Keeps a six-slot table of the local player's spells, one slot per spell family, and cycles the
 * held item through the filled slots on bumper presses. On each press, Update rebuilds the table
 * with Initialize, moves the selection with NextItem or PreviousItem, then hands the chosen spell
 * to the player and plays a sound. The screen does not pause the world, and Draw renders nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Chasm.Menus {
	public class Quickmenu : MenuScreen {
		/// <summary>
		/// Slot order is fixed by SetItem (slot 0 holds Blades, slot 5 holds Shuriken), and
		/// Item.Empty marks a slot with no spell.
		/// </summary>
		private Gameplay.Item[] items = new Gameplay.Item[6];
		private int selectedIndex = 0;
		private int unlockedSpells = 0;

		public bool Active { get; set; }

		public bool DrawCovered { get { return true; } }
		public bool PausesWorld { get { return false; } }

		public void Initialize() {
			for (int i = 0; i < items.Length; i++) {
				items[i] = Gameplay.Item.Empty;
			}

			// Stays -1 unless the held item is among the hand's items; the local selectedIndex
			// below shadows the field, which is assigned only after the loop.
			int lastSelectedIndex = -1;
			int selectedIndex;
			foreach (Gameplay.Item i in (GlobalShare.LocalPlayer.ItemsActiveHand)) {
				if (!i.IsEmptyPlaceholder) {
					// A later spell of the same family overwrites the earlier one; a non-spell
					// returns -1 and fills no slot.
					selectedIndex = SetItem(i);

					if (ReferenceEquals(GlobalShare.LocalPlayer.ItemHand, i)) {
						lastSelectedIndex = selectedIndex;
					}
				}
			}

			if (lastSelectedIndex != -1) {
				this.selectedIndex = lastSelectedIndex;
			}

			unlockedSpells = 0;
			for (int i = 0; i < items.Length; i++)
				if (!items[i].IsEmptyPlaceholder)
					++unlockedSpells;
		}

		private int SetItem(Gameplay.Item item) {
			if (item is Gameplay.Weapons.Spell) {
				Gameplay.Weapons.Spell spell = (item as Gameplay.Weapons.Spell);
				switch (spell.SpellType) {
					case Gameplay.Weapons.SpellType.Blades:
					case Gameplay.Weapons.SpellType.Blades1:
					case Gameplay.Weapons.SpellType.Blades2:
						items[0] = spell;
						return 0;
					case Gameplay.Weapons.SpellType.Molotov:
					case Gameplay.Weapons.SpellType.Molotov1:
					case Gameplay.Weapons.SpellType.Molotov2:
						items[1] = spell;
						return 1;
					case Gameplay.Weapons.SpellType.Boomerang:
					case Gameplay.Weapons.SpellType.Boomerang1:
					case Gameplay.Weapons.SpellType.Boomerang2:
						items[2] = spell;
						return 2;
					case Gameplay.Weapons.SpellType.ProjectileShield:
					case Gameplay.Weapons.SpellType.ProjectileShield1:
					case Gameplay.Weapons.SpellType.ProjectileShield2:
						items[3] = spell;
						return 3;
					case Gameplay.Weapons.SpellType.Axes:
					case Gameplay.Weapons.SpellType.Axes1:
					case Gameplay.Weapons.SpellType.Axes2:
						items[4] = spell;
						return 4;
					case Gameplay.Weapons.SpellType.Shuriken:
					case Gameplay.Weapons.SpellType.Shuriken1:
					case Gameplay.Weapons.SpellType.Shuriken2:
						items[5] = spell;
						return 5;
				}
			}
			return -1;
		}

		public void Update(float elapsed, bool focused) {
			if (GlobalShare.InputState.MenuBumperRight) {
				Initialize();
				// With one or no filled slot there is nothing to cycle to, and this guard also
				// gives NextItem's search a filled slot to stop on.
				if (unlockedSpells > 1) {
					NextItem();
					GlobalShare.LocalPlayer.ChangeItem(items[selectedIndex]);
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move, 0f);
				}
			} else if (GlobalShare.InputState.MenuBumperLeft) {
				Initialize();
				if (unlockedSpells > 1) {
					PreviousItem();
					GlobalShare.LocalPlayer.ChangeItem(items[selectedIndex]);
					SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move, 0f);
				}
			}
		}

		/// <summary>
		/// Steps forward with wraparound until it reaches a filled slot; for example, from 5 with
		/// slots 0 and 3 filled, it lands on 0.
		/// </summary>
		public void NextItem() {
			bool justReturnIt = false;
			while (!justReturnIt) {
				selectedIndex++;
				if (selectedIndex > items.Length - 1) selectedIndex = 0;

				if (!items[selectedIndex].IsEmptyPlaceholder)
					justReturnIt = true;
			}
		}

		/// <summary>
		/// From 0 with slots 3 and 4 filled, this wraps to 5, which is empty, then stops on 4.
		/// </summary>
		public void PreviousItem() {
			bool justReturnIt = false;
			while (!justReturnIt) {
				selectedIndex--;
				if (selectedIndex < 0) selectedIndex = items.Length - 1;

				if (!items[selectedIndex].IsEmptyPlaceholder)
					justReturnIt = true;
			}
		}

		public void Draw(SpriteBatch sb, float opacity) {
		}

	}
}
