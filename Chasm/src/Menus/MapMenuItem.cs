/*
 * Exposes a MapMenu as a page of the player menu and forwards activity, updates and drawing to it.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Menus
{
	public class MapMenuItem : PlayerMenuItem
	{
		private MapMenu _map;

		/// <summary>
		/// Returns false when no map was given; setting the value does nothing in that case.
		/// </summary>
		public override bool Active
		{
			get
			{
				return _map != null && _map.Active;
			}
			set
			{
				if (_map != null)
				{
					_map.Active = value;
				}
			}
		}

		public MapMenuItem(MapMenu map, PlayerMenuScreen parent)
			: base(parent)
		{
			_map = map;
			base.Name = Chasm.Gameplay.Database.GetString("pausemenu_map");
		}

		public override void Intialize()
		{
		}

		public override void Focused()
		{
			// The map is re-initialized on every focus before it is activated, and
			// DisableMapButton is then set.
			_map.Initialize(true);
			_map.Active = true;
			base.Enabled = true;
			_map.DisableMapButton = true;
		}

		/// <summary>
		/// Turns the map off and returns true every time.
		/// </summary>
		public override bool BackButton()
		{
			_map.Active = false;
			return true;
		}

		public override void ActivateButton()
		{
		}

		public override string ActivateButtonText => "";

		public override bool PlayActivateSound => true;

		public override void Update(float elapsedTime, bool focused)
		{
			_map.Update(elapsedTime, focused);
		}

		public override void Draw(SpriteBatch spriteBatch, float opacity)
		{
			_map.Draw(spriteBatch, opacity);
		}
	}
}
