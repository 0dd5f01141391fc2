using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Chasm.Util
{
	/// <summary>
	/// One console command: its name, its help line and what it does. The handler gets the typed
	/// words, the command name first.
	/// </summary>
	public class CmdObject
	{
		public string Command;
		public string CommandHelp;
		public event Action<string[]> CmdEvent;

		public void Execute(string[] words)
		{
			if (CmdEvent != null) {
				CmdEvent(words);
			}
		}
	}

	/// <summary>
	/// The in-game console: opened and closed with the tilde key, it shows the log and a line to
	/// type into; Enter runs the typed command through ms_commands. The log can be mirrored to a
	/// shadow log file, and keys can be bound to commands (kept in the BindingPath file as
	/// "Key=command" lines) that run when the key is pressed with the console closed.
	/// </summary>
	public class CommandConsoleBase : DrawableGameComponent
	{
		public const Keys ToggleKey = Keys.OemTilde;
		const int MaxLogLines = 500;
		const int VisibleLines = 16;

		protected static Dictionary<string, CmdObject> ms_commands = new Dictionary<string, CmdObject>();

		/// <summary>
		/// The text each key types, indexed by (int)Keys: without and with shift.
		/// </summary>
		protected List<string> m_xlateAllKeys;
		protected List<string> m_xlateAllKeysShifted;
		protected List<string> m_log = new List<string>();

		readonly SpriteFont m_font;
		SpriteBatch m_spriteBatch;
		KeyboardState m_lastKeyboardState;
		string m_input = string.Empty;
		readonly List<string> m_history = new List<string>();
		int m_historyIndex;
		readonly Dictionary<Keys, string> m_bindings = new Dictionary<Keys, string>();
		StreamWriter m_shadowLog;

		public bool Active { get; set; }
		public string LogShadowFilePath { get; set; }

		public virtual string BindingPath
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Bindings.cfg"); }
		}

		public CommandConsoleBase(Game game) : this(game, null)
		{
		}

		public CommandConsoleBase(Game game, SpriteFont fontToUse) : base(game)
		{
			m_font = fontToUse;
			BuildKeyTables();
			DrawOrder = int.MaxValue;
		}

		public override void Initialize()
		{
			base.Initialize();
			InitializeCustomCommands();
			LoadBindings();
		}

		protected override void LoadContent()
		{
			m_spriteBatch = new SpriteBatch(GraphicsDevice);
		}

		#region Commands

		/// <summary>
		/// The default commands: help, clear, bind and unbind.
		/// </summary>
		public virtual void InitializeCustomCommands()
		{
			var cmd = new CmdObject { Command = "help", CommandHelp = "list the commands" };
			cmd.CmdEvent += words => {
				foreach (var command in ms_commands.Values.OrderBy(c => c.Command)) {
					AddOutputToLog(command.Command + " - " + command.CommandHelp);
				}
			};
			ms_commands[cmd.Command] = cmd;

			cmd = new CmdObject { Command = "clear", CommandHelp = "clear the log" };
			cmd.CmdEvent += words => m_log.Clear();
			ms_commands[cmd.Command] = cmd;

			cmd = new CmdObject { Command = "bind", CommandHelp = "bind [key] [command ...]" };
			cmd.CmdEvent += words => {
				Keys key;
				if (words.Length < 3 || !Enum.TryParse(words[1], true, out key)) {
					AddErrorToLog("usage: bind [key] [command ...]");
					return;
				}
				m_bindings[key] = string.Join(" ", words.Skip(2));
				SaveBindings();
			};
			ms_commands[cmd.Command] = cmd;

			cmd = new CmdObject { Command = "unbind", CommandHelp = "unbind [key]" };
			cmd.CmdEvent += words => {
				Keys key;
				if (words.Length > 1 && Enum.TryParse(words[1], true, out key) && m_bindings.Remove(key)) {
					SaveBindings();
				}
			};
			ms_commands[cmd.Command] = cmd;
		}

		/// <summary>
		/// Runs a command line: the first word names the command, the rest are its arguments.
		/// </summary>
		public void RunCommand(string line)
		{
			if (string.IsNullOrWhiteSpace(line)) {
				return;
			}
			var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			CmdObject command;
			if (ms_commands.TryGetValue(words[0].ToLowerInvariant(), out command) || ms_commands.TryGetValue(words[0], out command)) {
				try {
					command.Execute(words);
				} catch (Exception e) {
					AddErrorToLog(words[0] + ": " + e.Message);
				}
			} else {
				AddErrorToLog("unknown command: " + words[0]);
			}
		}

		#endregion

		#region Log

		public void AddToLog(string text)
		{
			AddLine(text);
		}

		/// <summary>
		/// Output of commands and of Console.Out.
		/// </summary>
		public void AddOutputToLog(string text)
		{
			AddLine(text);
		}

		/// <summary>
		/// An error line; with open the console opens to show it (when the console is enabled).
		/// </summary>
		public void AddErrorToLog(string text, bool open = false)
		{
			AddLine("ERROR: " + text);
			if (open && Enabled) {
				Active = true;
			}
		}

		void AddLine(string text)
		{
			lock (m_log) {
				m_log.Add(text ?? string.Empty);
				if (m_log.Count > MaxLogLines) {
					m_log.RemoveAt(0);
				}
				if (m_shadowLog != null) {
					m_shadowLog.WriteLine(text);
				}
			}
		}

		/// <summary>
		/// From now on every log line is also appended to LogShadowFilePath.
		/// </summary>
		public void EnableShadowLog()
		{
			if (m_shadowLog != null || string.IsNullOrEmpty(LogShadowFilePath)) {
				return;
			}
			var folder = Path.GetDirectoryName(LogShadowFilePath);
			if (!string.IsNullOrEmpty(folder)) {
				Directory.CreateDirectory(folder);
			}
			m_shadowLog = new StreamWriter(LogShadowFilePath, true) { AutoFlush = true };
		}

		#endregion

		#region Bindings

		void LoadBindings()
		{
			m_bindings.Clear();
			if (!File.Exists(BindingPath)) {
				return;
			}
			foreach (var line in File.ReadAllLines(BindingPath)) {
				var split = line.IndexOf('=');
				Keys key;
				if (split > 0 && Enum.TryParse(line.Substring(0, split).Trim(), true, out key)) {
					m_bindings[key] = line.Substring(split + 1).Trim();
				}
			}
		}

		void SaveBindings()
		{
			File.WriteAllLines(BindingPath, m_bindings.Select(b => b.Key + "=" + b.Value));
		}

		#endregion

		#region Input

		public override void Update(GameTime gameTime)
		{
			UpdateKeyboardState(Keyboard.GetState());
			base.Update(gameTime);
		}

		/// <summary>
		/// Toggles the console, runs bound keys while it is closed and edits the command line while
		/// it is open.
		/// </summary>
		public virtual void UpdateKeyboardState(KeyboardState state)
		{
			var pressed = state.GetPressedKeys().Where(k => !m_lastKeyboardState.IsKeyDown(k)).ToList();
			m_lastKeyboardState = state;

			if (pressed.Contains(ToggleKey)) {
				Active = !Active;
				return;
			}
			if (!Active) {
				foreach (var key in pressed) {
					string command;
					if (m_bindings.TryGetValue(key, out command)) {
						RunCommand(command);
					}
				}
				return;
			}

			var shift = state.IsKeyDown(Keys.LeftShift) || state.IsKeyDown(Keys.RightShift);
			foreach (var key in pressed) {
				switch (key) {
					case Keys.Enter:
						AddToLog("> " + m_input);
						if (!string.IsNullOrWhiteSpace(m_input)) {
							m_history.Add(m_input);
						}
						m_historyIndex = m_history.Count;
						var line = m_input;
						m_input = string.Empty;
						RunCommand(line);
						break;
					case Keys.Back:
						if (m_input.Length > 0) {
							m_input = m_input.Substring(0, m_input.Length - 1);
						}
						break;
					case Keys.Up:
						if (m_historyIndex > 0) {
							m_input = m_history[--m_historyIndex];
						}
						break;
					case Keys.Down:
						if (m_historyIndex < m_history.Count - 1) {
							m_input = m_history[++m_historyIndex];
						} else {
							m_historyIndex = m_history.Count;
							m_input = string.Empty;
						}
						break;
					default:
						m_input += (shift ? m_xlateAllKeysShifted : m_xlateAllKeys)[(int)key];
						break;
				}
			}
		}

		/// <summary>
		/// Letters, digits, space and the punctuation keys of a US keyboard; every other key types
		/// nothing.
		/// </summary>
		void BuildKeyTables()
		{
			m_xlateAllKeys = Enumerable.Repeat(string.Empty, 256).ToList();
			m_xlateAllKeysShifted = Enumerable.Repeat(string.Empty, 256).ToList();
			for (var key = Keys.A; key <= Keys.Z; key++) {
				m_xlateAllKeys[(int)key] = key.ToString().ToLowerInvariant();
				m_xlateAllKeysShifted[(int)key] = key.ToString();
			}
			const string shiftedDigits = ")!@#$%^&*(";
			for (int i = 0; i < 10; i++) {
				m_xlateAllKeys[(int)Keys.D0 + i] = i.ToString();
				m_xlateAllKeysShifted[(int)Keys.D0 + i] = shiftedDigits[i].ToString();
				m_xlateAllKeys[(int)Keys.NumPad0 + i] = i.ToString();
				m_xlateAllKeysShifted[(int)Keys.NumPad0 + i] = i.ToString();
			}
			SetKey(Keys.Space, " ", " ");
			SetKey(Keys.OemMinus, "-", "_");
			SetKey(Keys.OemPlus, "=", "+");
			SetKey(Keys.OemComma, ",", "<");
			SetKey(Keys.OemPeriod, ".", ">");
			SetKey(Keys.OemQuestion, "/", "?");
			SetKey(Keys.OemSemicolon, ";", ":");
			SetKey(Keys.OemQuotes, "'", "\"");
			SetKey(Keys.OemOpenBrackets, "[", "{");
			SetKey(Keys.OemCloseBrackets, "]", "}");
			SetKey(Keys.OemPipe, "\\", "|");
			SetKey(Keys.Decimal, ".", ".");
			SetKey(Keys.Add, "+", "+");
			SetKey(Keys.Subtract, "-", "-");
			SetKey(Keys.Multiply, "*", "*");
			SetKey(Keys.Divide, "/", "/");
		}

		void SetKey(Keys key, string plain, string shifted)
		{
			m_xlateAllKeys[(int)key] = plain;
			m_xlateAllKeysShifted[(int)key] = shifted;
		}

		#endregion

		public override void Draw(GameTime gameTime)
		{
			if (!Active || m_font == null || m_spriteBatch == null) {
				return;
			}
			var lineHeight = m_font.LineSpacing;
			var width = GraphicsDevice.PresentationParameters.BackBufferWidth;
			m_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
			m_spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, width, lineHeight * (VisibleLines + 1) + 4), Color.Black * 0.75f);
			lock (m_log) {
				var first = Math.Max(0, m_log.Count - VisibleLines);
				for (int i = first; i < m_log.Count; i++) {
					m_spriteBatch.DrawString(m_font, m_log[i], new Vector2(4, 2 + (i - first) * lineHeight), m_log[i].StartsWith("ERROR") ? Color.OrangeRed : Color.White);
				}
			}
			m_spriteBatch.DrawString(m_font, "> " + m_input + "_", new Vector2(4, 2 + VisibleLines * lineHeight), Color.Yellow);
			m_spriteBatch.End();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && m_shadowLog != null) {
				m_shadowLog.Dispose();
				m_shadowLog = null;
			}
			base.Dispose(disposing);
		}
	}
}
