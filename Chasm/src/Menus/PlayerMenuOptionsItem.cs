/*
 * Shows the shared OptionsScreen as a page of the player menu, forwarding activation, updates and
 * drawing to it.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Menus
{
	public class PlayerMenuOptionsItem : PlayerMenuItem
	{
		private OptionsScreen _options;

		public override bool Active
		{
			get
			{
				return _options != null && _options.Active;
			}
			set
			{
				if (_options != null)
				{
					_options.Active = value;
				}
			}
		}

		public PlayerMenuOptionsItem(OptionsScreen options, PlayerMenuScreen parent)
			: base(parent)
		{
			_options = options;
			base.Name = Chasm.Gameplay.Database.GetString("mainmenu_options");
		}

		public override void Intialize()
		{
		}

		public override void Focused()
		{
			// Shows the options screen embedded in the page: its background is not drawn and its
			// inputs are not reset.
			_options.Show(false);
			_options.DrawBackground = false;
			_options.ResetInputs = false;
		}

		public override bool BackButton()
		{
			// While Confirmation is active, returns false and leaves the options screen untouched.
			if (MenuManager.Confirmation.Active)
			{
				return false;
			}
			// After the cancel runs, returns true only if it made the options screen inactive.
			_options.CancelActionMeth();
			return !_options.Active;
		}

		public override void ActivateButton()
		{
			_options.ActivateButton();
		}

		public override string ActivateButtonText => _options.ActivateButtonText;

		public override bool PlayActivateSound => true;

		public override void Update(float elapsedTime, bool focused)
		{
			_options.Update(elapsedTime, focused);
		}

		public override void Draw(SpriteBatch spriteBatch, float opacity)
		{
			_options.Draw(spriteBatch, opacity);
		}
	}
}
