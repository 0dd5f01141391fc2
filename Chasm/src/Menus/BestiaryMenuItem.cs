/*
 * Menu entry that passes activity, focus, updates and drawing to a BestiaryScreen, so that screen
 * runs as one item of a PlayerMenuScreen.
 */
using System.Text;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Chasm.Menus
{
	public class BestiaryMenuItem : PlayerMenuItem
	{
		private BestiaryScreen _bestiary;

		public BestiaryMenuItem(BestiaryScreen bestiary, PlayerMenuScreen parent)
			: base(parent)
		{
			_bestiary = bestiary;
            Name = Database.GetString("pausemenu_bestiary");
		}

		/// <summary>
		/// Reports inactive and ignores writes when no screen was given.
		/// </summary>
		public override bool Active
		{
			get
			{
				return _bestiary != null && _bestiary.Active;
			}

			set
			{
				if (_bestiary == null) return;
				_bestiary.Active = value;
			}
		}

		public override void Intialize()
		{
		}

		public override void Focused()
		{
			// On each focus, calls Show(false) and clears ResetInputs on the screen.
			_bestiary.Show(false);
			_bestiary.ResetInputs = false;
		}

		public override bool BackButton()
		{
			// Back is refused while a confirmation dialog is open; otherwise the bestiary is
			// deactivated and true is returned.
			if (MenuManager.Confirmation.Active) return false;

			_bestiary.Active = false;
			return true;
		}

		public override void ActivateButton()
		{
		}

		public override string ActivateButtonText
		{
			get { return string.Empty; }
		}

		public override bool PlayActivateSound
		{
			get { return true; }
		}

		public override void Update(float elapsedTime, bool focused)
		{
			_bestiary.Update(elapsedTime, focused);
		}

		public override void Draw(SpriteBatch spriteBatch, float opacity)
		{
			_bestiary.Draw(spriteBatch, opacity);
		}
	}
}
