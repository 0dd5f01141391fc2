// Stand-in for System.Windows.Forms.Clipboard: WinForms does not exist for .NET on Linux. Only
// SetText, the one member the game calls (Reporting/NetHealth.cs), handing the text on to SDL's
// clipboard, the one Menus/SeedEntry.cs uses. Compiled into the game (Chasm/Chasm.csproj).
using System.Runtime.InteropServices;
using SDL2;

namespace System.Windows.Forms
{
	public static class Clipboard
	{
		/// <summary>
		/// Throws when the text is empty or SDL could not take it, so callers only report a copy
		/// that happened.
		/// </summary>
		public static void SetText(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				throw new ArgumentNullException("text");
			}
			if (SDL.SDL_SetClipboardText(text) != 0)
			{
				throw new ExternalException(SDL.SDL_GetError());
			}
		}
	}
}
