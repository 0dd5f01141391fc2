using System.IO;
using welsalor.common;
using welsalor.common.CSVProcessor;

namespace ContentGen
{
	/// <summary>
	/// The game's data tables (Content/databases/*.ser): a tab-separated text table read with the
	/// common library's CSVUtility.Import and written with Utility.SaveBinary, the CSVData binary
	/// form that CSVUtility.LoadCSVBinary reads back.
	/// </summary>
	public static class Tables
	{
		/// <summary>
		/// src= the text table: first line the headers, '#' lines and blank lines dropped, a cell
		/// in double quotes loses the quotes. Leading and trailing blanks of a line are trimmed,
		/// so the first cell of a row is never empty and trailing empty cells read as absent.
		/// </summary>
		public static byte[] Ser(Entry entry)
		{
			var src = entry.SourcePath("src");
			if (src == null) {
				throw new InvalidDataException("ser needs src=");
			}
			var data = CSVUtility.Import(src);
			// SaveBinary writes to a path, so the table goes through a temporary file.
			var path = Path.GetTempFileName();
			try {
				Utility.SaveBinary(path, data);
				return File.ReadAllBytes(path);
			} finally {
				File.Delete(path);
			}
		}
	}
}
