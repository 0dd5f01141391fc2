namespace Chasm
{
	/// <summary>
	/// The keys of the on-screen keyboards. The last key of each set is the end key, which the
	/// entry screens draw as an icon.
	/// </summary>
	public static class CommonStrings
	{
		/// <summary>
		/// Name entry, 4 rows of 9: capital letters and punctuation.
		/// </summary>
		public static readonly string[] UpperChars =
		{
			"A", "B", "C", "D", "E", "F", "G", "H", "I",
			"J", "K", "L", "M", "N", "O", "P", "Q", "R",
			"S", "T", "U", "V", "W", "X", "Y", "Z", " ",
			".", "-", "'", "!", "?", ",", "&", "+", "End",
		};

		/// <summary>
		/// Name entry, 4 rows of 9: digits and symbols.
		/// </summary>
		public static readonly string[] AltChars =
		{
			"0", "1", "2", "3", "4", "5", "6", "7", "8",
			"9", ".", ",", "-", "'", "!", "?", "&", "+",
			"#", "@", "(", ")", ":", ";", "/", "*", "=",
			"_", "~", "$", "%", "<", ">", "\"", " ", "End",
		};

		/// <summary>
		/// Seed entry, 3 rows of 6: the hex digits, then the random key and the end key.
		/// </summary>
		public static readonly string[] SeedChars =
		{
			"0", "1", "2", "3", "4", "5",
			"6", "7", "8", "9", "A", "B",
			"C", "D", "E", "F", "Rnd", "End",
		};
	}
}
