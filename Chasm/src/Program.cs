/*
 * Entry point. It switches the main thread to the invariant culture, hooks a last-chance exception
 * handler and sets two FNA environment variables before the game object exists. It then echoes any
 * command-line arguments without acting on them, loads optional SDL controller mappings, and hands
 * control to game.Run, which returns only when the game exits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Globalization;
using System.Reflection;
using welsalor.common;

namespace Chasm
{
    static class Program
    {

        public static List<KeyValuePair<string, string>> Arguments = new List<KeyValuePair<string, string>>();

        static void Main(string[] args)
        {
            Console.WriteLine("Started");
            // The invariant culture keeps number parsing and formatting the same regardless of the
            // machine's locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // These are set before ChasmGame is constructed, so they are in place when the
            // framework starts up.
            Environment.SetEnvironmentVariable("FNA_GRAPHICS_ENABLE_HIGHDPI", "1"); 
            Environment.SetEnvironmentVariable("FNA_OPENGL_DISABLE_LATESWAPTEAR", "1");

            var game = new ChasmGame();

            Console.WriteLine("Arguments [{0}]", args.Length);

            if (args.Length > 0)
            {
                Console.WriteLine("{");

                foreach (var arg in args)
                {
                    Console.WriteLine("    " + arg);
                }
                Console.WriteLine("}");

                Console.WriteLine();
            }

            if (args.Length > 0)
            {
                Console.WriteLine("Warning: skipping command line arguments do to current build configuration!");
            }

            try
            {
                // Try loading controller support for hot-plugging, this seems to fix the crash
                string path = Utility.GetDirectory() + "/gamecontrollerdb.txt";
                // The mappings file is read only if it exists in the directory from
                // Utility.GetDirectory. Any failure here is swallowed, so the game still starts
                // without them.
                if (File.Exists(path)) SDL2.SDL.SDL_GameControllerAddMappingsFromFile(path);
            }
            catch
            {
                
            }
            game.Run();


        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Exceptions go to the platform handler once ChasmGame.Platform exists. Earlier
            // failures, and thrown objects that are not Exception, are only printed to the
            // console.
            if (ChasmGame.Platform != null && e.ExceptionObject is Exception)
                ChasmGame.Platform.UnhandledException((Exception)e.ExceptionObject);
            else
                Console.WriteLine(e.ExceptionObject);
        }

        static Assembly HandleAssemblyResolve(object sender, ResolveEventArgs args)
        {
            return null;
        }
    }
}
