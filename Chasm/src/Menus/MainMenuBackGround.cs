/*
 * Draws an endlessly scrolling menu backdrop from the six background tile layers of the "mainmenu"
 * room template, with each layer moving upward at its own speed. LoadTextures fills the layer
 * fields by index and must run before Draw. Update lowers each offset by a fixed step and snaps it
 * back to zero at that layer's repeat height. Draw paints every layer twice, at its offset and one
 * repeat height lower, so the wrap is seamless. The lanterns ride the front background's offset,
 * and the decoration rides the walls' offset.
 */
using Chasm.Menus.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;

namespace Chasm.Menus
{
	public class MainMenuBackGround : UIComponent
	{
		/// <summary>
		/// One animation instance is drawn at eight spots in Draw, so every lamp shows the same
		/// frame.
		/// </summary>
		private Animation2D menuLantern;

		private TileLayer decorationLayer;

		private TileLayer wallsLayer;
		/// <summary>
		/// Offsets are in pixels; they start at 0 and only decrease until they wrap.
		/// </summary>
		private float wallsLayerY;

		private TileLayer frontBGLayer;
		private float frontBGLayerY;

		private TileLayer parallax1Layer;
		private float parallax1LayerY;
		private TileLayer parallax2Layer;
		private float parallax2LayerY;

		private TileLayer farbgLayer;
		private float farbgLayerY;

		public MainMenuBackGround() : base()
		{
			menuLantern = Gameplay.Database.GetAnimation("bg_mines_lamp1", true);
		}

		public void LoadTextures()
		{
			Gameplay.RoomTemplate mainmenu = Loader.LoadRoomTemplate("mainmenu", true);
			Loader.LoadTileLayers(mainmenu);

			// Indices 0 to 5 are taken as decoration, walls, front, parallax 1, parallax 2 and far
			// background, so the template's layer order decides which image lands in each field.
			decorationLayer = (TileLayer)mainmenu.TileLayersBackground[0];
			wallsLayer = (TileLayer)mainmenu.TileLayersBackground[1];
			frontBGLayer = (TileLayer)mainmenu.TileLayersBackground[2];
			parallax1Layer = (TileLayer)mainmenu.TileLayersBackground[3];
			parallax2Layer = (TileLayer)mainmenu.TileLayersBackground[4];
			farbgLayer = (TileLayer)mainmenu.TileLayersBackground[5];
		}

		public override void Update(float elapsedTime, bool focused)
		{
			base.Update(elapsedTime, focused);

			// Wall
			wallsLayerY -= 1.0f;

			if (wallsLayerY <= -480)
			{
				wallsLayerY = 0;
			}

			// Front Background
			frontBGLayerY -= 0.75f;

			if (frontBGLayerY <= -752)
			{
				frontBGLayerY = 0;
			}

			// Parallax 1
			parallax1LayerY -= 0.5f;

			if (parallax1LayerY <= -576)
			{
				parallax1LayerY = 0;
			}

			// Parallax 2
			parallax2LayerY -= 0.25f;

			if (parallax2LayerY <= -576)
			{
				parallax2LayerY = 0;
			}

			menuLantern.Update(elapsedTime);
		}

		public override void Draw(SpriteBatch spriteBatch, float opacity)
		{
			base.Draw(spriteBatch, opacity);

			// Far Background
			farbgLayer.DrawHacked(spriteBatch, new Vector2(0, farbgLayerY).Truncate());
			// The second copy sits one period lower and fills the gap left as the first copy moves
			// up.
			farbgLayer.DrawHacked(spriteBatch, new Vector2(0, farbgLayerY + 352).Truncate());

			// Parallax 2
			parallax2Layer.DrawHacked(spriteBatch, new Vector2(0, parallax2LayerY).Truncate());
			parallax2Layer.DrawHacked(spriteBatch, new Vector2(0, parallax2LayerY + 576).Truncate());

			// Parallax 1
			parallax1Layer.DrawHacked(spriteBatch, new Vector2(0, parallax1LayerY).Truncate());
			parallax1Layer.DrawHacked(spriteBatch, new Vector2(0, parallax1LayerY + 576).Truncate());

			// Front Background
			frontBGLayer.DrawHacked(spriteBatch, new Vector2(0, frontBGLayerY).Truncate());
			frontBGLayer.DrawHacked(spriteBatch, new Vector2(0, frontBGLayerY + 752).Truncate());

			// Background Lamps
			menuLantern.Draw(spriteBatch, new Vector2(56, 282 + frontBGLayerY).Truncate());
			menuLantern.Draw(spriteBatch, new Vector2(56, 282 + frontBGLayerY + 752).Truncate());

			menuLantern.Draw(spriteBatch, new Vector2(72, 424 + frontBGLayerY).Truncate());
			menuLantern.Draw(spriteBatch, new Vector2(72, 424 + frontBGLayerY + 752).Truncate());

			menuLantern.Draw(spriteBatch, new Vector2(328, 698 + frontBGLayerY).Truncate(), true, 0, Color.White);
			menuLantern.Draw(spriteBatch, new Vector2(328, 698 + frontBGLayerY + 752).Truncate(), true, 0, Color.White);

			menuLantern.Draw(spriteBatch, new Vector2(343, 136 + frontBGLayerY).Truncate(), true, 0, Color.White);
			menuLantern.Draw(spriteBatch, new Vector2(343, 136 + frontBGLayerY + 752).Truncate(), true, 0, Color.White);

			// Walls
			wallsLayer.DrawHacked(spriteBatch, new Vector2(0, wallsLayerY).Truncate());
			wallsLayer.DrawHacked(spriteBatch, new Vector2(0, wallsLayerY + 480).Truncate());

			// Decoration
			decorationLayer.DrawHacked(spriteBatch, new Vector2(0, wallsLayerY).Truncate());
			decorationLayer.DrawHacked(spriteBatch, new Vector2(0, wallsLayerY + 480).Truncate());
		}
	}
}
