/*
 * Holds the game's fixed colours as static readonly fields that drawing code reads directly,
 * grouped into interface text and panels, map areas and room marks, the debug area view, and blood
 * and status effects. The three-argument Color constructor leaves alpha at 255, so every colour
 * here is opaque except the map drop shadow. Color is a struct, so each read gives the caller its
 * own copy, and none of these shared values can be changed through it.
 */
using Microsoft.Xna.Framework;

namespace Chasm
{
	/// <summary>
	/// The game's named colours: interface text and panels, map areas and room marks, blood and
	/// status effects.
	/// </summary>
	public static class ColorPalette
	{
		#region Interface

		public static readonly Color UIWhite = new Color(236, 236, 224);
		/// <summary>
		/// ButtonHelper draws key-cap labels in this colour, scaled by the prompt's opacity.
		/// </summary>
		public static readonly Color UIBlack = new Color(16, 14, 22);
		public static readonly Color UIRed = new Color(208, 52, 44);
		/// <summary>
		/// A darker shade of UIRed, lower on every channel (150, 32, 36 against 208, 52, 44).
		/// </summary>
		public static readonly Color UIRed2 = new Color(150, 32, 36);
		public static readonly Color UIGreen = new Color(104, 196, 84);
		public static readonly Color UIGold = new Color(240, 188, 60);
		public static readonly Color UIPeach = new Color(238, 176, 132);
		public static readonly Color UIBlueOutlines = new Color(52, 78, 124);
		public static readonly Color UIBlueText = new Color(88, 130, 196);
		public static readonly Color UILightBlueText = new Color(156, 196, 236);
		public static readonly Color UIPinkText = new Color(236, 140, 180);
		public static readonly Color MainMenuWhite = new Color(232, 228, 212);
		public static readonly Color MenuBackground = new Color(20, 22, 34);

		public static readonly Color TextColor = new Color(60, 44, 36);
		public static readonly Color TextShadowColor = new Color(20, 18, 28);
		public static readonly Color TextJournalShadowColor = new Color(196, 172, 136);
		public static readonly Color TextNoteShadowColor = new Color(210, 196, 164);

		#endregion

		#region Map

		/// <summary>
		/// Black at alpha 128, about half opacity, so it darkens what lies beneath it without
		/// hiding it.
		/// </summary>
		public static readonly Color MapDropshadow = new Color(0, 0, 0, 128);
		public static readonly Color DoorRoom = new Color(96, 152, 220);
		public static readonly Color SaveRoom = new Color(220, 60, 60);
		public static readonly Color ShortcutRoom = new Color(120, 200, 120);

		/// <summary>
		/// Each map area has a Background and an Outline pair, and the outline is brighter on every
		/// channel; for example, Outpost is 122, 96, 70 against 204, 172, 128.
		/// </summary>
		public static readonly Color MapOutpostBackground = new Color(122, 96, 70);
		public static readonly Color MapOutpostOutline = new Color(204, 172, 128);
		public static readonly Color MapSurfaceBackground = new Color(70, 110, 76);
		public static readonly Color MapSurfaceOutline = new Color(150, 206, 150);
		public static readonly Color MapMinesBackground = new Color(100, 76, 60);
		public static readonly Color MapMinesOutline = new Color(196, 150, 110);
		public static readonly Color MapCatacombsBackground = new Color(72, 72, 96);
		public static readonly Color MapCatacombsOutline = new Color(150, 150, 190);
		public static readonly Color MapGardensBackground = new Color(60, 104, 72);
		public static readonly Color MapGardensOutline = new Color(130, 200, 140);
		public static readonly Color MapKeepBackground = new Color(84, 72, 104);
		public static readonly Color MapKeepOutline = new Color(170, 150, 210);
		public static readonly Color MapTempleBackground = new Color(110, 96, 52);
		public static readonly Color MapTempleOutline = new Color(220, 196, 110);
		public static readonly Color MapMagmaBackground = new Color(120, 48, 36);
		public static readonly Color MapMagmaOutline = new Color(236, 120, 80);

		#endregion

		#region Areas (debug collision view)

		/// <summary>
		/// Each value equals the matching map outline, so an area looks the same in the debug
		/// collision view as on the map; for example, AreaMines and MapMinesOutline are both 196,
		/// 150, 110. Change both together to keep them matched.
		/// </summary>
		public static readonly Color AreaMines = new Color(196, 150, 110);
		public static readonly Color AreaCatacombs = new Color(150, 150, 190);
		public static readonly Color AreaGardens = new Color(130, 200, 140);
		public static readonly Color AreaKeep = new Color(170, 150, 210);
		public static readonly Color AreaTemple = new Color(220, 196, 110);
		public static readonly Color AreaMagma = new Color(236, 120, 80);

		#endregion

		#region Effects

		/// <summary>
		/// Blood_2 is the darker of the two blood colours on every channel.
		/// </summary>
		public static readonly Color Blood_1 = new Color(172, 24, 32);
		public static readonly Color Blood_2 = new Color(112, 12, 24);

		/// <summary>
		/// One colour per status effect, and no two entries are equal.
		/// </summary>
		public static readonly Color StatusEffect_Poisoned = new Color(132, 200, 60);
		public static readonly Color StatusEffect_Strength = new Color(220, 72, 52);
		public static readonly Color StatusEffect_Speed = new Color(92, 200, 236);
		public static readonly Color StatusEffect_SlowTime = new Color(168, 120, 236);
		public static readonly Color StatusEffect_Protection = new Color(220, 220, 236);
		public static readonly Color StatusEffect_MagicalSight = new Color(120, 236, 220);
		public static readonly Color StatusEffect_Learning = new Color(236, 200, 92);
		public static readonly Color StatusEffect_Fortune = new Color(252, 216, 60);

		#endregion
	}
}
