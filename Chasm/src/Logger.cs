using System;
using System.IO;
namespace Chasm {
	/// <summary>
	/// Adds timestamped lines to log.txt in the directory returned by
	/// welsalor.common.Utility.GetDirectory().
	/// </summary>
	public static class Logger {
		public static void Log(string message)
		{
			// Opened in append mode and disposed on every call, so each message is flushed
			// straight to disk.
			using (StreamWriter logger = new StreamWriter(welsalor.common.Utility.GetDirectory() + "/log.txt", true))
			{
				logger.WriteLine(DateTime.Now.ToString("MM/dd/yy H:mm:ss") + ": " + message);
			}
		}
	}
}
