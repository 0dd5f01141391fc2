using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentGen
{
	/// <summary>
	/// The three XACT files MonoGame's AudioEngine, WaveBank and SoundBank read. Parameters:
	/// engine=, wavebank=, soundbank= file names (written in the entry's folder), bank= the wave
	/// bank's name (default: the wave bank file name without extension), categories= the
	/// engine's categories (default Global,Default,Music), category= the cues' category (default
	/// Music), cues= the cue names.
	///
	/// The wave bank holds one short silent PCM wave. The cues play nothing: each is a complex
	/// sound with no clips. MonoGame's DesktopGL back end cannot play from a wave bank opened for
	/// streaming (it throws NotImplementedException when a cue starts such a wave), and the game
	/// opens its music bank that way, so a cue that named the wave would stop the game.
	/// </summary>
	public static class Xact
	{
		const ushort ToolVersion = 46;
		const ushort EngineFormat = 42;
		const ushort SoundBankFormat = 43;
		const int WaveBankHeaderVersion = 44;
		/// <summary>
		/// The volume byte XACT uses for 0 dB.
		/// </summary>
		const byte FullVolume = 180;

		public static IEnumerable<KeyValuePair<string, byte[]>> Build(Entry entry)
		{
			var engineFile = entry.Get("engine");
			var waveBankFile = entry.Get("wavebank");
			var soundBankFile = entry.Get("soundbank");
			if (engineFile == null || waveBankFile == null || soundBankFile == null) {
				throw new InvalidDataException("xact needs engine=, wavebank= and soundbank=");
			}
			var bankName = entry.Get("bank", Path.GetFileNameWithoutExtension(waveBankFile));
			var categories = entry.GetList("categories");
			if (categories.Count == 0) {
				categories.AddRange(new[] { "Global", "Default", "Music" });
			}
			var category = categories.IndexOf(entry.Get("category", "Music"));
			if (category < 0) {
				throw new InvalidDataException("the cues' category is not in categories=");
			}
			var cues = entry.GetList("cues");

			yield return new KeyValuePair<string, byte[]>(engineFile, Engine(categories));
			yield return new KeyValuePair<string, byte[]>(waveBankFile, WaveBank(bankName));
			yield return new KeyValuePair<string, byte[]>(soundBankFile, SoundBank(bankName, cues, category));
		}

		/// <summary>
		/// Global settings (.xgs): the categories, no variables, RPC curves or DSP presets.
		/// </summary>
		static byte[] Engine(List<string> categories)
		{
			const int headerSize = 77;
			const int categorySize = 10;
			var categoriesOffset = headerSize;
			var namesOffset = categoriesOffset + categories.Count * categorySize;

			var ms = new MemoryStream();
			using (var w = new BinaryWriter(ms)) {
				w.Write(Encoding.ASCII.GetBytes("XGSF"));
				w.Write(ToolVersion);
				w.Write(EngineFormat);
				w.Write((ushort)0);     // checksum, not checked
				w.Write(0u);            // last modified
				w.Write(0u);
				w.Write((byte)1);       // platform
				w.Write((ushort)categories.Count);
				w.Write((ushort)0);     // variables
				w.Write((ushort)0);
				w.Write((ushort)0);
				w.Write((ushort)0);     // RPC curves
				w.Write((ushort)0);     // DSP presets
				w.Write((ushort)0);     // DSP parameters
				w.Write((uint)categoriesOffset);
				w.Write((uint)namesOffset);    // variables (none)
				w.Write(0u);
				w.Write(0u);
				w.Write(0u);
				w.Write(0u);
				w.Write((uint)namesOffset);    // category names
				w.Write((uint)namesOffset);    // variable names (none)
				w.Write(0u);                   // RPC curves
				w.Write(0u);
				w.Write(0u);                   // DSP parameters
				foreach (var name in categories) {
					w.Write((byte)255);        // no instance limit
					w.Write((ushort)0);        // fade in, ms
					w.Write((ushort)0);        // fade out, ms
					w.Write((byte)0);          // crossfade type and max-instance behaviour
					w.Write((ushort)0);
					w.Write(FullVolume);
					w.Write((byte)(name == "Music" ? 3 : 2));   // background music, public
				}
				foreach (var name in categories) {
					w.Write(Encoding.ASCII.GetBytes(name));
					w.Write((byte)0);
				}
			}
			return ms.ToArray();
		}

		/// <summary>
		/// A wave bank (.xwb) with one 50 ms silent wave, 16-bit mono PCM at 8000 Hz.
		/// </summary>
		static byte[] WaveBank(string bankName)
		{
			const int rate = 8000;
			const int samples = rate / 20;
			const int headerSize = 52;
			const int bankDataSize = 96;
			const int entrySize = 24;
			var entriesOffset = headerSize + bankDataSize;
			var dataOffset = entriesOffset + entrySize;
			var dataLength = samples * 2;

			var ms = new MemoryStream();
			using (var w = new BinaryWriter(ms)) {
				w.Write(Encoding.ASCII.GetBytes("WBND"));
				w.Write((int)ToolVersion);
				w.Write(WaveBankHeaderVersion);
				// Segments: bank data, entry metadata, seek tables, entry names, wave data.
				w.Write(headerSize); w.Write(bankDataSize);
				w.Write(entriesOffset); w.Write(entrySize);
				w.Write(0); w.Write(0);
				w.Write(0); w.Write(0);
				w.Write(dataOffset); w.Write(dataLength);

				w.Write(1);                    // flags: streaming bank, as the game opens it
				w.Write(1);                    // entries
				var name = new byte[64];
				Encoding.ASCII.GetBytes(bankName, 0, Math.Min(bankName.Length, 63), name, 0);
				w.Write(name);
				w.Write(entrySize);
				w.Write(0);                    // entry name size
				w.Write(4);                    // alignment
				w.Write(0);                    // compact format
				w.Write(0L);                   // build time

				// Entry: flags and duration (in samples), format, offset, length, loop region.
				w.Write(samples << 4);
				// Format: PCM codec 0, 1 channel, sample rate, block align 2, 16 bits.
				w.Write(0u | (1u << 2) | ((uint)rate << 5) | (2u << 23) | (1u << 31));
				w.Write(0);
				w.Write(dataLength);
				w.Write(0);
				w.Write(0);

				w.Write(new byte[dataLength]);
			}
			return ms.ToArray();
		}

		/// <summary>
		/// A sound bank (.xsb): one simple cue per name, each on its own complex sound with no
		/// clips in the given category.
		/// </summary>
		static byte[] SoundBank(string waveBankName, List<string> cues, int category)
		{
			const int headerSize = 74;
			const int bankNameSize = 64;
			const int cueSize = 5;
			const int soundSize = 10;
			var waveBanksOffset = headerSize + bankNameSize;
			var cuesOffset = waveBanksOffset + 64;
			var soundsOffset = cuesOffset + cues.Count * cueSize;
			var namesOffset = soundsOffset + cues.Count * soundSize;
			var names = new MemoryStream();
			foreach (var cue in cues) {
				var bytes = Encoding.ASCII.GetBytes(cue);
				names.Write(bytes, 0, bytes.Length);
				names.WriteByte(0);
			}

			var ms = new MemoryStream();
			using (var w = new BinaryWriter(ms)) {
				w.Write(Encoding.ASCII.GetBytes("SDBK"));
				w.Write(ToolVersion);
				w.Write(SoundBankFormat);
				w.Write((ushort)0);            // checksum, not checked
				w.Write(0u);                   // last modified
				w.Write(0u);
				w.Write((byte)1);              // platform
				w.Write((ushort)cues.Count);   // simple cues
				w.Write((ushort)0);            // complex cues
				w.Write((ushort)0);
				w.Write((ushort)cues.Count);   // all cues
				w.Write((byte)1);              // wave banks
				w.Write((ushort)cues.Count);   // sounds
				w.Write((ushort)names.Length); // cue name table
				w.Write((ushort)0);
				w.Write((uint)cuesOffset);     // simple cues
				w.Write(0u);                   // complex cues
				w.Write((uint)namesOffset);    // cue names
				w.Write(0u);
				w.Write(0u);                   // variation tables
				w.Write(0u);
				w.Write((uint)waveBanksOffset); // wave bank names
				w.Write(0u);                   // cue name hash table
				w.Write(0u);                   // cue name hash values
				w.Write((uint)soundsOffset);

				var bankName = new byte[bankNameSize];
				Encoding.ASCII.GetBytes("music", 0, 5, bankName, 0);
				w.Write(bankName);
				var waveBank = new byte[64];
				Encoding.ASCII.GetBytes(waveBankName, 0, Math.Min(waveBankName.Length, 63), waveBank, 0);
				w.Write(waveBank);

				for (var i = 0; i < cues.Count; i++) {
					w.Write((byte)4);          // simple cue
					w.Write((uint)(soundsOffset + i * soundSize));
				}
				for (var i = 0; i < cues.Count; i++) {
					w.Write((byte)1);          // complex sound: no RPC, DSP or reverb
					w.Write((ushort)category);
					w.Write(FullVolume);
					w.Write((short)0);         // pitch
					w.Write((byte)0);          // priority
					w.Write((ushort)soundSize);
					w.Write((byte)0);          // clips
				}
				w.Write(names.ToArray());
			}
			return ms.ToArray();
		}
	}
}
