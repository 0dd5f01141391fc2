/*
 * Shows a pause-menu page of ability slots laid out as four rows of two, lets the player move a
 * highlight over them with the menu direction inputs, and draws a description bar for the
 * highlighted slot. Intialize fills `abilities` with the four row lists, and both Update and
 * DrawAbilities index into it, so Intialize must run before either. A slot shows its item only
 * when the world save state's bool for that slot's key is true; otherwise it shows Item.Empty.
 * Movement wraps both across rows and within a row, and activating does nothing.
 */
using System.Collections.Generic;
using Chasm.Gameplay;
using Chasm.Menus.UI;
using welsalor.common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Menus;

public class AbilityMenuItem : PlayerMenuItem
{
	/// <summary>
	/// Scratch value shared by the draw methods: DrawAbilityRow overwrites it for every slot, then
	/// DrawAbilities resets it to null and sets it again only if the highlighted slot is unlocked,
	/// so a locked slot hands null to the description bar.
	/// </summary>
	private Item displayItem;

	/// <summary>
	/// Column of the highlight within the selected row.
	/// </summary>
	private int itemIndex;

	/// <summary>
	/// Row of the highlight, an index into `abilities`.
	/// </summary>
	private int selectedAbility;

	/// <summary>
	/// Rows in display order; empty until Intialize adds the four lists below. DrawAbilityRow
	/// matches rows against it by reference to find the highlighted one.
	/// </summary>
	private readonly List<List<string>> abilities = new List<List<string>>();

	/// <summary>
	/// Each string is used both as a world save state bool key (unlocked or not) and as an item
	/// definition key.
	/// </summary>
	private readonly List<string> listEqRow1 = new List<string> { "pu_ledgegrab", "pu_slide" };

	private readonly List<string> listEqRow2 = new List<string> { "pu_lantern", "pu_walljump" };

	private readonly List<string> listEqRow3 = new List<string> { "pu_parachute", "pu_flip" };

	private readonly List<string> listEqRow4 = new List<string> { "pu_translationbook", "pu_snorkel" };

	public AbilityMenuItem(PlayerMenuScreen parent)
		: base(parent)
	{
	}

	public override void Update(float elapsedTime, bool focused)
	{
		if (GlobalShare.InputState.MenuDown)
		{
			selectedAbility++;
			// Wraps from the last row back to row 0, e.g. from row 3 with four rows.
			if (selectedAbility > abilities.Count - 1)
			{
				selectedAbility = 0;
			}
			// Clamps the column when the new row is shorter; with every row holding two entries
			// this never changes the value.
			if (itemIndex > abilities[selectedAbility].Count - 1)
			{
				itemIndex = abilities[selectedAbility].Count - 1;
			}
			SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
		}
		if (GlobalShare.InputState.MenuUp)
		{
			selectedAbility--;
			if (selectedAbility < 0)
			{
				selectedAbility = abilities.Count - 1;
			}
			if (itemIndex > abilities[selectedAbility].Count - 1)
			{
				itemIndex = abilities[selectedAbility].Count - 1;
			}
			SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
		}
		if (GlobalShare.InputState.MenuLeft)
		{
			itemIndex--;
			// Moving left from column 0 wraps to the row's last column, 1 for two-entry rows.
			if (itemIndex < 0)
			{
				itemIndex = abilities[selectedAbility].Count - 1;
			}
			SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
		}
		if (GlobalShare.InputState.MenuRight)
		{
			itemIndex++;
			if (itemIndex > abilities[selectedAbility].Count - 1)
			{
				itemIndex = 0;
			}
			SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
		}
	}

	public override void Draw(SpriteBatch spriteBatch, float opacity)
	{
		DrawAbilities(spriteBatch, opacity);
	}

	public override void Intialize()
	{
		Name = Database.GetString("pausemenu_artifacts");
		abilities.Add(listEqRow1);
		abilities.Add(listEqRow2);
		abilities.Add(listEqRow3);
		abilities.Add(listEqRow4);
	}

	/// <summary>
	/// Each time the page gains focus the highlight returns to the first slot of the first row.
	/// </summary>
	public override void Focused()
	{
		selectedAbility = 0;
		itemIndex = 0;
	}

	/// <summary>
	/// Returns true in every case, since this page has no nested state for Back to close first.
	/// </summary>
	public override bool BackButton()
	{
		return true;
	}

	public override void ActivateButton()
	{
	}

	public override string ActivateButtonText => null;

	public override bool PlayActivateSound => true;

	public void DrawAbilities(SpriteBatch sb, float opacity)
	{
		// Rows are drawn at y 45, 70, 95 and 120, 25 pixels apart; the titles are empty, so
		// nothing visible is drawn at x itself.
		int x = 50;
		DrawAbilityRow(sb, listEqRow1, x, 45, "", opacity);
		DrawAbilityRow(sb, listEqRow2, x, 70, "", opacity);
		DrawAbilityRow(sb, listEqRow3, x, 95, "", opacity);
		DrawAbilityRow(sb, listEqRow4, x, 120, "", opacity);
		displayItem = null;
		// Looks up the highlighted slot through `abilities`, which holds the same list objects
		// drawn above.
		if (GlobalShare.WorldSaveState.GetBoolValue(abilities[selectedAbility][itemIndex]))
		{
			displayItem = Database.GetItemDefinition(abilities[selectedAbility][itemIndex]);
		}
		PlayerMenuScreen.DrawEQDescriptionBarNew(sb, GlobalShare.NativeResolution.X / 2 - 85, 150, 190, 36, displayItem, opacity);
	}

	private void DrawAbilityRow(SpriteBatch sb, List<string> list, int x, int y, string title, float opacity, int highlight = -1)
	{
		// num is the spacing between columns, num2 the inset from x and num3 the outline width;
		// with x = 50, column 1 starts at 50 + 10 + 136 = 196.
		int num = 136;
		int num2 = 10;
		int num3 = 130;
		float x2 = GlobalShare.Font_Large.MeasureString(title).X;
		DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Large, title, new Vector2(x, y + 2), Color.White * opacity, Color.Black);
		for (int i = 0; i < list.Count; i++)
		{
			int y2 = y;
			int num4 = x + num2 + i * num;
			// |sin(5t)| swings between 0 and 1 about every 0.63 seconds, pulsing the highlight
			// between the two reds.
			float amount = (float)System.Math.Abs(System.Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5.0));
			Color color = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, amount);
			if (i < list.Count && GlobalShare.WorldSaveState.GetBoolValue(list[i]))
			{
				displayItem = Database.GetItemDefinition(list[i]);
			}
			else
			{
				displayItem = Item.Empty;
			}
			// Reference comparison: a row is highlighted only if it is the very list stored at
			// abilities[selectedAbility].
			bool flag = list == abilities[selectedAbility] && i == itemIndex;
			if (flag)
			{
				// The selected frame is drawn one pixel up and left of the unselected one.
				sb.Draw(Database.TextureAtlas["UI/ui_quickswap_selected"].Wrap.Texture, new Vector2(num4 - 1, y2 - 1), Database.TextureAtlas["UI/ui_quickswap_selected"].SrcRect, Color.White);
			}
			else
			{
				sb.Draw(Database.TextureAtlas["UI/ui_quickswap_unselected"].Wrap.Texture, new Vector2(num4, y2), Database.TextureAtlas["UI/ui_quickswap_unselected"].SrcRect, Color.White);
			}
			MessageBox.DrawOutlineMenu(sb, new Point(num4 - 1, y2 - 1), new Point(num3, 20), flag ? color : ColorPalette.UIBlueOutlines);
			// The icon fills a 16x16 box inside the slot, and the name starts 23 pixels to the
			// right.
			sb.Draw(displayItem.Texture.Wrap.Texture, new Rectangle(num4 + 1, y2 + 1, 16, 16), displayItem.SourceRectangle, Color.White);
			sb.DrawString(GlobalShare.Font_Large, displayItem.Name, new Vector2(num4 + 23, y2 + 3), Color.White);
		}
	}
}
