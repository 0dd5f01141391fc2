/*
 * Runs the pause menu's equipment page: six slots indexed 0 to 5 by eqIndex (weapon hand, item
 * hand, head, body, two accessories), and a scrolling list of the player's items for the chosen
 * slot. It works in three states: the slot list, the item browser (inventoryChangeItem true), and
 * the spell upgrade UI that opens from slot 1 and, while Active, takes over Update, Draw, activate
 * and back. Update calls UpdateSelected every frame to map eqIndex to the player's item list and
 * PlayerEQSpot. Activating a slot opens the browser scrolled to the equipped item; activating in
 * the browser calls EquipGear, which rejects an item already worn in the paired slot.
 */
using System;
using System.Collections.Generic;
using Chasm.Gameplay;
using Chasm.Menus.UI;
using welsalor.common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Menus;

public class GearMenuItem : PlayerMenuItem
{
	private const float keypressHoldTimeoutMax = 0.12f;

	/// <summary>
	/// Slot index 0 to 5; UpdateSelected, Draw and EquipGear all use the same order.
	/// </summary>
	private int eqIndex;

	/// <summary>
	/// True while the item browser for the selected slot is open.
	/// </summary>
	private bool inventoryChangeItem;

	/// <summary>
	/// Index of the first visible browser row; Update keeps itemIndex between it and
	/// inventoryLineOffset + browserLinesDefensive - 1.
	/// </summary>
	private int inventoryLineOffset;

	private PlayerEQSpot selectedEQSpot;

	private List<Item> inventorySelectedCategory;

	/// <summary>
	/// Highlighted entry in inventorySelectedCategory while browsing; reset to 0 when the slot
	/// changes.
	/// </summary>
	public int itemIndex;

	/// <summary>
	/// Countdown for held Up/Down repeats: set to about 0.3 s after a fresh press and 0.12 s after
	/// each repeat.
	/// </summary>
	private float keypressHoldTimeout;

	private GearSpellUpgradeUI _gearSpellUpgradeUi;

	public override string Name => Database.GetString("pausemenu_equipment");

	public override string ActivateButtonText
	{
		get
		{
			if (_gearSpellUpgradeUi.Active)
			{
				return _gearSpellUpgradeUi.ActivateButtonText;
			}
			return Database.GetString("label_change");
		}
	}

	/// <summary>
	/// Closes the innermost open state first and returns false; only from the slot list does it
	/// return true, after resetting eqIndex.
	/// </summary>
	public override bool BackButton()
	{
		if (_gearSpellUpgradeUi.Active)
		{
			_gearSpellUpgradeUi.BackButton();
			return false;
		}
		if (inventoryChangeItem)
		{
			itemIndex = 0;
			inventoryLineOffset = 0;
			inventoryChangeItem = false;
			return false;
		}
		eqIndex = 0;
		return true;
	}

	public override void ActivateButton()
	{
		if (_gearSpellUpgradeUi.Active)
		{
			// The upgrade UI closes only when its own activation succeeds and the selected item is
			// then equipped; if the UI's ActivateButton returns false, EquipGear is not called.
			if (_gearSpellUpgradeUi.ActivateButton() && EquipGear(_gearSpellUpgradeUi.SelectedItem))
			{
				_gearSpellUpgradeUi.Active = false;
			}
			return;
		}
		if (!inventoryChangeItem)
		{
			// Slot 1 (item hand) opens the spell upgrade UI instead of the plain browser.
			if (eqIndex == 1)
			{
				_gearSpellUpgradeUi.Show();
				SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
				return;
			}
			inventoryChangeItem = true;
			// Scrolls the browser so the equipped item is visible: with 6 visible rows and the
			// item at index 8, offset = 8 + 1 - 6 = 3, showing rows 3 to 8 with the item on the
			// bottom line. If no entry matches, itemIndex and inventoryLineOffset keep their
			// current values.
			for (int i = 0; i < inventorySelectedCategory.Count; i++)
			{
				if (GlobalShare.LocalPlayer.GetEquippedItem(selectedEQSpot) == inventorySelectedCategory[i])
				{
					itemIndex = i;
					if (itemIndex >= browserLinesDefensive)
					{
						inventoryLineOffset = itemIndex + 1 - browserLinesDefensive;
						break;
					}
					inventoryLineOffset = 0;
					break;
				}
			}
			SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
		}
		else
		{
			// On success the browser closes; on failure EquipGear has already played the error
			// sound and the browser stays open.
			Item item = inventorySelectedCategory[itemIndex];
			if (EquipGear(item))
			{
				inventoryChangeItem = false;
			}
		}
	}

	public override string ActivateButtonText2 => null;

	public override void ActivateButton2()
	{
	}

	/// <summary>
	/// Number of item rows visible at once in the browser.
	/// </summary>
	private int browserLinesDefensive = 6;

	public GearMenuItem(PlayerMenuScreen parent)
		: base(parent)
	{
		_gearSpellUpgradeUi = new GearSpellUpgradeUI();
	}

	/// <summary>
	/// Acc1 and Acc2 share the accessories list; an eqIndex outside 0 to 5 leaves the previous
	/// selection unchanged.
	/// </summary>
	private void UpdateSelected()
	{
		switch (eqIndex)
		{
		case 0:
			inventorySelectedCategory = GlobalShare.LocalPlayer.ItemsWeaponHand;
			selectedEQSpot = PlayerEQSpot.WeaponHand;
			break;
		case 1:
			inventorySelectedCategory = GlobalShare.LocalPlayer.ItemsActiveHand;
			selectedEQSpot = PlayerEQSpot.ItemHand;
			break;
		case 2:
			inventorySelectedCategory = GlobalShare.LocalPlayer.ItemsHead;
			selectedEQSpot = PlayerEQSpot.Head;
			break;
		case 3:
			inventorySelectedCategory = GlobalShare.LocalPlayer.ItemsBody;
			selectedEQSpot = PlayerEQSpot.Body;
			break;
		case 4:
			inventorySelectedCategory = GlobalShare.LocalPlayer.ItemsAccessories;
			selectedEQSpot = PlayerEQSpot.Acc1;
			break;
		case 5:
			inventorySelectedCategory = GlobalShare.LocalPlayer.ItemsAccessories;
			selectedEQSpot = PlayerEQSpot.Acc2;
			break;
		}
	}

	/// <summary>
	/// Checks only the paired slot, not the selected one: the two hands against each other, unless
	/// the item is two-handed, and the two accessories against each other. Empty placeholders never
	/// count as equipped.
	/// </summary>
	private bool IsItemAlreadyEquipped(Item item)
	{
		if (item.IsEmptyPlaceholder)
		{
			return false;
		}
		if (selectedEQSpot == PlayerEQSpot.WeaponHand)
		{
			if (item.Type != ItemType.TwoHanded && item == GlobalShare.LocalPlayer.ItemHand)
			{
				return true;
			}
		}
		else if (selectedEQSpot == PlayerEQSpot.ItemHand)
		{
			if (item.Type != ItemType.TwoHanded && item == GlobalShare.LocalPlayer.WeaponHand)
			{
				return true;
			}
		}
		else if (selectedEQSpot == PlayerEQSpot.Acc1)
		{
			if (item == GlobalShare.LocalPlayer.EQAcc2)
			{
				return true;
			}
		}
		else if (selectedEQSpot == PlayerEQSpot.Acc2 && item == GlobalShare.LocalPlayer.EQAcc1)
		{
			return true;
		}
		return false;
	}

	public override void Update(float elapsedTime, bool focused)
	{
		if (_gearSpellUpgradeUi.Active)
		{
			_gearSpellUpgradeUi.Update(elapsedTime, focused: true);
			return;
		}
		UpdateSelected();
		// Counts down every frame and may go below zero until the next press resets it.
		keypressHoldTimeout -= elapsedTime;
		// A fresh press acts at once; a held key repeats only when the timer has run out. Holding
		// Up acts at about 0, 0.30, 0.42, 0.54 s and so on.
		if (GlobalShare.InputState.MenuUp || (GlobalShare.InputState.MenuUpHold && keypressHoldTimeout <= 0f))
		{
			keypressHoldTimeout = (GlobalShare.InputState.MenuUp ? 0.29999998f : 0.12f);
			if (!inventoryChangeItem)
			{
				eqIndex--;
				if (eqIndex < 0)
				{
					eqIndex = 5;
				}
				itemIndex = 0;
				SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
			}
			else
			{
				SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
				itemIndex--;
				// Wrapping from the top jumps to the last item and scrolls so it sits on the
				// bottom line: 10 items and 6 rows give itemIndex 9 and offset 4.
				if (itemIndex < 0)
				{
					itemIndex = inventorySelectedCategory.Count - 1;
					inventoryLineOffset = 0;
					if (itemIndex >= browserLinesDefensive)
					{
						inventoryLineOffset = itemIndex + 1 - browserLinesDefensive;
					}
				}
				// Scrolls up one line when the highlight moves above the first visible row.
				if (itemIndex < inventoryLineOffset)
				{
					inventoryLineOffset--;
				}
			}
		}
		// Up and Down are checked separately, so both can act in the same frame; this returns
		// unless Down was pressed or a held Down is ready to repeat.
		if (!GlobalShare.InputState.MenuDown && (!GlobalShare.InputState.MenuDownHold || !(keypressHoldTimeout <= 0f)))
		{
			return;
		}
		keypressHoldTimeout = (GlobalShare.InputState.MenuDown ? 0.29999998f : 0.12f);
		if (!inventoryChangeItem)
		{
			eqIndex++;
			if (eqIndex > 5)
			{
				eqIndex = 0;
			}
			itemIndex = 0;
			SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
			return;
		}
		itemIndex++;
		// Wrapping past the last item returns to the top with no scroll.
		if (itemIndex > inventorySelectedCategory.Count - 1)
		{
			itemIndex = 0;
			inventoryLineOffset = 0;
		}
		SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
		// num is the last visible index; with offset 0 and 6 rows it is 5, so moving to 6 scrolls
		// the offset to 1.
		int num = inventoryLineOffset + browserLinesDefensive - 1;
		if (itemIndex > num)
		{
			inventoryLineOffset++;
		}
	}

	public override void Draw(SpriteBatch sb, float opacity)
	{
		int x = 150;
		int num = 45;
		int num2 = num;
		int num3 = 24;
		PlayerEQSpot equipSpot = PlayerEQSpot.Head;
		// Same eqIndex-to-spot mapping as UpdateSelected, used here to tell the stat pane which
		// slot to show.
		switch (eqIndex)
		{
		case 0:
			equipSpot = PlayerEQSpot.WeaponHand;
			break;
		case 1:
			equipSpot = PlayerEQSpot.ItemHand;
			break;
		case 2:
			equipSpot = PlayerEQSpot.Head;
			break;
		case 3:
			equipSpot = PlayerEQSpot.Body;
			break;
		case 4:
			equipSpot = PlayerEQSpot.Acc1;
			break;
		case 5:
			equipSpot = PlayerEQSpot.Acc2;
			break;
		}
		// While browsing, the stat pane also receives the highlighted item as the candidate.
		PlayerMenuScreen.DrawStatPane(sb, equipSpot, inventoryChangeItem, inventoryChangeItem ? inventorySelectedCategory[itemIndex] : null, opacity);
		if (_gearSpellUpgradeUi.Active)
		{
			_gearSpellUpgradeUi.Draw(sb, opacity);
		}
		else if (!inventoryChangeItem)
		{
			DrawEQSpot(sb, GlobalShare.LocalPlayer.WeaponHand, PlayerEQSpot.WeaponHand, Database.GetString("item_slot_hand"), x, num2, 0, opacity);
			num2 += num3;
			DrawEQSpot(sb, GlobalShare.LocalPlayer.ItemHand, PlayerEQSpot.ItemHand, Database.GetString("item_slot_hand"), x, num2, 1, opacity);
			num2 += num3;
			DrawEQSpot(sb, GlobalShare.LocalPlayer.EQHead, PlayerEQSpot.Head, Database.GetString("item_slot_head"), x, num2, 2, opacity);
			num2 += num3;
			DrawEQSpot(sb, GlobalShare.LocalPlayer.EQBody, PlayerEQSpot.Body, Database.GetString("item_slot_body"), x, num2, 3, opacity);
			num2 += num3;
			DrawEQSpot(sb, GlobalShare.LocalPlayer.EQAcc1, PlayerEQSpot.Acc1, Database.GetString("item_slot_acc1"), x, num2, 4, opacity);
			num2 += num3;
			DrawEQSpot(sb, GlobalShare.LocalPlayer.EQAcc2, PlayerEQSpot.Acc2, Database.GetString("item_slot_acc2"), x, num2, 5, opacity);
		}
		else
		{
			DrawEQBrowser(sb, x + 2, browserLinesDefensive);
			// For a familiar, the description gets its level appended, as in "description (level
			// 3)", built in the shared StringBuilder.
			if (inventorySelectedCategory[itemIndex].IsFamiliar)
			{
				FamiliarItem familiarItem = (FamiliarItem)inventorySelectedCategory[itemIndex];
				global::welsalor.common.Utility.ClearStringbuilder();
				global::welsalor.common.Utility.Stringbuilder.Append(inventorySelectedCategory[itemIndex].Description);
				global::welsalor.common.Utility.Stringbuilder.Append(" (");
				global::welsalor.common.Utility.Stringbuilder.Append(Database.GetString("stat_level"));
				global::welsalor.common.Utility.Stringbuilder.Append(" ");
				global::welsalor.common.Utility.Stringbuilder.AppendWithoutGarbage(familiarItem.Familiar.LVL);
				global::welsalor.common.Utility.Stringbuilder.Append(")");
				PlayerMenuScreen.DrawEQDescriptionBarNew(sb, x + 9, 151, 197, 36, global::welsalor.common.Utility.Stringbuilder.ToString(), opacity);
			}
			else
			{
				PlayerMenuScreen.DrawEQDescriptionBarNew(sb, x + 9, 151, 197, 36, inventorySelectedCategory[itemIndex], opacity);
			}
		}
	}

	/// <summary>
	/// Draws the browser frame, a scrollbar, the pulsing highlight and the visible window of item
	/// rows.
	/// </summary>
	internal void DrawEQBrowser(SpriteBatch sb, int baseX, int rows)
	{
		Color item2 = ColorPalette.UIBlueOutlines;
		Point point = new Point(195, 113);
		int num = 36;
		int num2 = point.Y - 3;
		// Scrollbar thumb height is proportional to rows / item count, clamped to 4 to 110 pixels:
		// 12 items and 6 rows give floor(110 * 0.5) = 55.
		int num3 = (int)Math.Floor((float)num2 * ((float)rows / (float)inventorySelectedCategory.Count));
		MessageBox.DrawOutlineMenu(sb, new Point(baseX - 2, num), point, item2);
		if (num3 > num2)
		{
			num3 = num2;
		}
		else if (num3 < 4)
		{
			num3 = 4;
		}
		// Thumb top follows the scroll fraction: offset 3 of 12 gives 38 + (int)27.5 = 65, capped
		// at 36 + 2 + 110 - 55 = 93 so the thumb stays inside the track.
		int num4 = num + 2 + (int)((float)num2 * ((float)inventoryLineOffset / (float)inventorySelectedCategory.Count));
		int num5 = num + 2 + num2 - num3;
		if (num4 > num5)
		{
			num4 = num5;
		}
		sb.Draw(GlobalShare.WhitePixel, new Rectangle(baseX + point.X - 9, num4, 4, num3), ColorPalette.UILightBlueText * (inventoryChangeItem ? 1f : 0.7f));
		int num6 = num + 1;
		int num7 = baseX + 2;
		int num8 = 18;
		if (inventoryChangeItem)
		{
			int num9 = point.X - 15;
			int num10 = num8 - 1;
			// Highlight row top is 18 pixels per line below the first visible row, plus 1; the
			// fill is steady red and the 1-pixel outline pulses.
			int y = num6 + (itemIndex - inventoryLineOffset) * num8 + 1;
			float amount = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5.0));
			Color color = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, amount);
			sb.Draw(GlobalShare.WhitePixel, new Rectangle(num7 - 1, y, num9 + 2, num10), ColorPalette.UIRed);
			sb.Draw(GlobalShare.WhitePixel, new Rectangle(num7 - 2, y + 1, 1, num10 - 1), color);
			sb.Draw(GlobalShare.WhitePixel, new Rectangle(num7 - 1, y, num9 + 3, 1), color);
			sb.Draw(GlobalShare.WhitePixel, new Rectangle(num7 + num9 + 1, y + 1, 1, num10 - 1), color);
			sb.Draw(GlobalShare.WhitePixel, new Rectangle(num7 - 1, y + num10, num9 + 3, 1), color);
		}
		int num11 = inventoryLineOffset;
		// The window ends at offset + rows, capped at the item count so a short list draws only
		// what exists.
		int num12 = num11 + rows;
		if (num12 > inventorySelectedCategory.Count)
		{
			num12 = inventorySelectedCategory.Count;
		}
		for (int i = num11; i < num12; i++)
		{
			int y2 = num6 + (i - inventoryLineOffset) * num8;
			Color color2 = inventorySelectedCategory[i].NameColor;
			if (IsItemAlreadyEquipped(inventorySelectedCategory[i]))
			{
				// Items worn in the paired slot are drawn in gray to show they cannot be chosen.
				color2 = new Color(100, 100, 100);
			}
			inventorySelectedCategory[i].DrawIcon(sb, new Vector2(num7 + 4, y2 + 2), color2);
			sb.DrawString(GlobalShare.Font_Large, inventorySelectedCategory[i].DisplayName, new Vector2(num7 + 26, y2 + 3), color2);
		}
	}

	/// <summary>
	/// Draws one slot row: the selected slot gets a red outline that pulses, or stays steady while
	/// browsing, and while browsing the other slots are dimmed.
	/// </summary>
	internal void DrawEQSpot(SpriteBatch sb, Item item, PlayerEQSpot thisEqSpot, string slotText, int baseX, int currentY, int index, float opacity)
	{
		float amount = (float)Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5.0));
		Color color = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, amount);
		if (inventoryChangeItem)
		{
			color = ColorPalette.UIRed2;
		}
		Color color2 = new Color(43, 48, 82);
		if (inventoryChangeItem && eqIndex != index)
		{
			// Divides each background channel by 1.5 with truncation: (43, 48, 82) becomes (28,
			// 32, 54).
			color2 = new Color((int)((float)(int)color2.R / 1.5f), (int)((float)(int)color2.G / 1.5f), (int)((float)(int)color2.B / 1.5f));
		}
		bool flag = inventoryChangeItem && eqIndex != index;
		MessageBox.DrawOutlineMenu(sb, new Point(baseX, currentY), new Point(195, 18), (eqIndex == index) ? color : ColorPalette.UIBlueOutlines);
		item.DrawIcon(sb, new Vector2(baseX + 4, currentY + 1), Color.White * (flag ? 0.5f : 1f));
		sb.Draw(GlobalShare.WhitePixel, new Rectangle(baseX + 22, currentY + 1, 44, 16), (eqIndex == index) ? ColorPalette.UIRed : color2);
		// The hand slots show a button prompt: the item hand uses the RightHand action and the
		// weapon hand the LeftHand action.
		if (thisEqSpot == PlayerEQSpot.ItemHand)
		{
			ButtonHelper.DrawButton(sb, new Vector2(baseX + 25, currentY + 5), InputAction.RightHand, GlobalShare.Font_Regular, ColorPalette.UIWhite * (flag ? 0.5f : 1f), slotText, flag ? 0.5f : 1f);
		}
		else if (thisEqSpot == PlayerEQSpot.WeaponHand)
		{
			ButtonHelper.DrawButton(sb, new Vector2(baseX + 25, currentY + 5), InputAction.LeftHand, GlobalShare.Font_Regular, ColorPalette.UIWhite * (flag ? 0.5f : 1f), slotText, flag ? 0.5f : 1f);
		}
		else
		{
			sb.DrawString(GlobalShare.Font_Regular, slotText, new Vector2(baseX + 26, currentY + 3), ColorPalette.UIWhite * (flag ? 0.5f : 1f), ColorPalette.TextShadowColor * opacity);
		}
		sb.DrawString(GlobalShare.Font_Large, item.DisplayName, new Vector2(baseX + 75, currentY + 2), item.NameColor * (flag ? 0.7f : 1f), ColorPalette.TextShadowColor * opacity);
	}

	public override void Intialize()
	{
		// Sets the category and spot so they are ready before the first Update.
		UpdateSelected();
	}

	public override void Focused()
	{
		// Each time the page gains focus it returns to the first slot with the browser and upgrade
		// UI closed.
		itemIndex = 0;
		eqIndex = 0;
		inventoryLineOffset = 0;
		inventoryChangeItem = false;
		_gearSpellUpgradeUi.Active = false;
	}

	/// <summary>
	/// Fails with the error sound for null or for an item worn in the paired slot; otherwise it
	/// unequips the selected spot and assigns the item by eqIndex, which matches selectedEQSpot
	/// because UpdateSelected derives both from the same index.
	/// </summary>
	private bool EquipGear(Item itemToEquip)
	{
		if (itemToEquip == null || IsItemAlreadyEquipped(itemToEquip))
		{
			SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Error);
			return false;
		}
		SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
		GlobalShare.LocalPlayer.UnequipItem(selectedEQSpot);
		switch (eqIndex)
		{
		case 1:
			GlobalShare.LocalPlayer.ItemHand = itemToEquip;
			if (itemToEquip.Type == ItemType.TwoHanded)
			{
				GlobalShare.LocalPlayer.UnequipItem(PlayerEQSpot.ItemHand);
				GlobalShare.LocalPlayer.ItemHand = itemToEquip;
			}
			break;
		case 0:
			GlobalShare.LocalPlayer.WeaponHand = itemToEquip;
			if (itemToEquip.Type == ItemType.TwoHanded)
			{
				GlobalShare.LocalPlayer.UnequipItem(PlayerEQSpot.WeaponHand);
				GlobalShare.LocalPlayer.WeaponHand = itemToEquip;
			}
			break;
		case 2:
			GlobalShare.LocalPlayer.EQHead = itemToEquip;
			break;
		case 3:
			GlobalShare.LocalPlayer.EQBody = itemToEquip;
			break;
		case 4:
			GlobalShare.LocalPlayer.EQAcc1 = itemToEquip;
			break;
		case 5:
			GlobalShare.LocalPlayer.EQAcc2 = itemToEquip;
			break;
		}
		return true;
	}

	/// <summary>
	/// False because this page plays its own select and error sounds in ActivateButton and
	/// EquipGear.
	/// </summary>
	public override bool PlayActivateSound => false;
}
