// Stand-in for the game's error-report web service, the server at the config's ServiceURL that
// NetSystem (Chasm/src/Reporting/NetHealth.cs) posts its reports to, which cannot be had here.
// It listens on http://127.0.0.1:8080/, the ServiceURL of the shipped Chasm/config.ini, and takes
// every POST under it (/Bugs/SendException, /Bugs/SendRoomNote, any other path the same way): it
// writes the request's body to a new numbered file in the folder named on its command line and
// prints one line. /Bugs/SendException is answered with the number of reports the folder now holds,
// the bug count NetSystem.SendInformation reads; other paths get an empty answer.
// Run: dotnet run --project stubs/ReportService -- <folder>
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ReportService
{
	public static class Program
	{
		private const string Address = "http://127.0.0.1:8080/";

		public static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: ReportService <folder for the reports>");
				return 2;
			}
			string folder = Path.GetFullPath(args[0]);
			Directory.CreateDirectory(folder);

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(Address);
			listener.Start();
			Console.WriteLine("Listening on {0}, reports go to {1}", Address, folder);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Answer(context, folder);
				}
				catch (Exception e)
				{
					Console.WriteLine("{0} {1}: failed: {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, e.Message);
					context.Response.Abort();
				}
			}
		}

		/// <summary>
		/// NetSystem reads an answer only when it has a Content-Length, so the length is always set.
		/// </summary>
		private static void Answer(HttpListenerContext context, string folder)
		{
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			string path = request.Url.AbsolutePath;
			string answer = string.Empty;

			if (request.HttpMethod != "POST")
			{
				response.StatusCode = 405;
				Console.WriteLine("{0} {1}: not a POST, refused", request.HttpMethod, path);
			}
			else
			{
				string file = Store(request, folder);
				int held = Directory.GetFiles(folder).Length;
				if (string.Equals(path, "/Bugs/SendException", StringComparison.OrdinalIgnoreCase))
				{
					answer = held.ToString();
				}
				Console.WriteLine("POST {0}: {1} bytes to {2}, {3} reports held", path, new FileInfo(file).Length, Path.GetFileName(file), held);
			}

			byte[] body = Encoding.UTF8.GetBytes(answer);
			response.ContentType = "text/plain";
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}

		/// <summary>
		/// Writes the body to the next free name, for example 0003-Bugs-SendRoomNote.json, so files
		/// left from an earlier run are kept.
		/// </summary>
		private static string Store(HttpListenerRequest request, string folder)
		{
			StringBuilder name = new StringBuilder();
			foreach (char c in request.Url.AbsolutePath)
			{
				name.Append(char.IsLetterOrDigit(c) || c == '.' || c == '_' ? c : '-');
			}
			string extension = (request.ContentType ?? string.Empty).StartsWith("application/json") ? ".json" : ".bin";

			for (int number = Directory.GetFiles(folder).Length + 1; ; number++)
			{
				string file = Path.Combine(folder, number.ToString("D4") + name + extension);
				if (File.Exists(file))
				{
					continue;
				}
				using (FileStream stream = new FileStream(file, FileMode.CreateNew))
				{
					request.InputStream.CopyTo(stream);
				}
				return file;
			}
		}
	}
}
