/*
 * Draws a row of on-screen button prompts along the bottom of the safe zone. Each of the five
 * slots pairs a caption with a fixed input action. Assigning a caption turns a slot on, and Reset
 * turns every slot off. Update turns each slot's on/off flag into a visibility value: 1 when on, 0
 * when off. Draw then places the visible slots from left to right, so Update has to run between a
 * caption change and the next Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;

namespace Chasm.Menus.UI
{
public class ButtonDisplay
{
	/// <summary>
	/// ButtonOffsetX moves the start of the row to the right of the safe zone's left edge.
	/// ButtonOffsetY is added to the safe zone's bottom, so the default of -9 draws the row 9
	/// pixels above it.
	/// </summary>
	public int ButtonOffsetX;
	public int ButtonOffsetY = -9;

	public string CancelText
	{
		get { return Cancel.Text; }
		set { Cancel.Text = value; }
	}

	public string Activate1Text
	{
		get { return Activate1.Text; }
		set { Activate1.Text = value; }
	}

	public string Activate2Text
	{
		get { return Activate2.Text; }
		set { Activate2.Text = value; }
	}

	public string Activate3Text
	{
		get { return Activate3.Text; }
		set { Activate3.Text = value; }
	}

	public string RightBumperText
	{
		get { return RightBumper.Text; }
		set { RightBumper.Text = value; }
	}

	private TextWrap Cancel = new TextWrap();
	private TextWrap Activate1 = new TextWrap();
	private TextWrap Activate2 = new TextWrap();
	private TextWrap Activate3 = new TextWrap();
	private TextWrap RightBumper = new TextWrap();

	/// <summary>
	/// Only the flags are cleared, and captions and Alpha are kept. Until the next Update, a
	/// cleared slot still has Alpha 1, so Draw shows it at its stored X without moving the cursor.
	/// </summary>
	public void Reset()
	{
		Cancel.IsActive = false;
		Activate1.IsActive = false;
		Activate2.IsActive = false;
		Activate3.IsActive = false;
		RightBumper.IsActive = false;
	}

	public void Update(float elapsed)
	{
		Cancel.Update(elapsed);
		Activate1.Update(elapsed);
		Activate2.Update(elapsed);
		Activate3.Update(elapsed);
		RightBumper.Update(elapsed);
	}

	/// <summary>
	/// x is a left-to-right cursor. Each active slot is drawn at the cursor, stores that position
	/// in its X, and moves the cursor by the drawn width plus 8 pixels. A slot that is visible but
	/// inactive is drawn at its old X and leaves the cursor alone.
	/// </summary>
	public void Draw(SpriteBatch spriteBatch, float opacity)
	{
		Vector2 position;
		int num;

		int x = GlobalShare.Safezone.X + ButtonOffsetX;

		int buttonOffset = 8;

		// Cancel always draws at the current cursor and keeps no X of its own, unlike the slots
		// after it.
		if (Cancel.Alpha > 0f)
		{
			Vector2 position2 = new Vector2(x, GlobalShare.Safezone.Bottom + ButtonOffsetY);
			Color color2 = Color.White;
			num = ButtonHelper.DrawButton(spriteBatch, position2, InputAction.RightHand, GlobalShare.Font_Regular, color2, CancelText, Cancel.Alpha * opacity, false);
			num += buttonOffset;
			if (Cancel.IsActive)
				x += num;
		}

		if (Activate1.Alpha > 0f)
		{
			if (Activate1.IsActive)
				Activate1.X = x;
			Color color3 = Color.White;
			position = new Vector2(Activate1.X, GlobalShare.Safezone.Bottom + ButtonOffsetY);
			num = ButtonHelper.DrawButton(spriteBatch, position, InputAction.Jump, GlobalShare.Font_Regular, color3, Activate1Text, Activate1.Alpha * opacity, false);
			num += buttonOffset;
			if (Activate1.IsActive)
				x += num;
		}

		if (Activate2.Alpha > 0f)
		{
			Color color4 = Color.White;

			if (Activate2.IsActive)
				Activate2.X = x;
			position = new Vector2(Activate2.X, GlobalShare.Safezone.Bottom + ButtonOffsetY);
			num = ButtonHelper.DrawButton(spriteBatch, position, InputAction.LeftHand, GlobalShare.Font_Regular, color4, Activate2Text, Activate2.Alpha * opacity, false);
			num += buttonOffset;
			if (Activate2.IsActive)
				x += num;
		}

		if (Activate3.Alpha > 0f)
		{
			Color color5 = Color.White;

			if (Activate3.IsActive)
				Activate3.X = x;
			position = new Vector2(Activate3.X, GlobalShare.Safezone.Bottom + ButtonOffsetY);
			num = ButtonHelper.DrawButton(spriteBatch, position, InputAction.Backdash, GlobalShare.Font_Regular, color5, Activate3Text, Activate3.Alpha * opacity, false);
			num += buttonOffset;
			if (Activate3.IsActive)
				x += num;
		}

		if (RightBumper.Alpha > 0f)
		{
			Color color6 = Color.White;

			if (RightBumper.IsActive)
				RightBumper.X = x;
			position = new Vector2(RightBumper.X, GlobalShare.Safezone.Bottom + ButtonOffsetY);
			// This is the last slot, so its width is added without the 8-pixel gap, and x is not
			// read again afterwards.
			x += ButtonHelper.DrawButton(spriteBatch, position, InputAction.BumperRight, GlobalShare.Font_Regular, color6, RightBumperText, RightBumper.Alpha * opacity, false);
		}
	}

	public class TextWrap
	{
		public float X;

		public float Alpha;

		private string _text;

		public bool IsActive;

		public string Text
		{
			get { return _text; }
			set
			{
				// A null caption switches the slot off but keeps the old _text. Update then sees
				// text that is not null and sets Alpha to 0. A slot that never got any text
				// returns early in Update and keeps its default Alpha of 0.
				if (value == null)
					IsActive = false;
				else
				{
					_text = value;
					IsActive = true;
				}
			}
		}

		public void Update(float elapsed)
		{
			if (Text == null)
				return;
			if (!IsActive)
			{
				Alpha = 0f;
				return;
			}
			// Alpha jumps straight to full visibility with no fade. Since nothing above sets it
			// higher, after this line it is exactly 1.
			if (Alpha < 1f)
				Alpha = 1f;
		}

	}
} // End of class
} // End of namespace
