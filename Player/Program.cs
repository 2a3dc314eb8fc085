/*
 * Checks the mode and its argument, then either steps the screenshoter job until the application
 * quits or starts the display and runs actions read from standard input, returning the
 * application's exit code either way.
 */
using System;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || (args[0] != "display" && args[0] != "screenshoter"))
            {
                Console.Error.WriteLine("usage: Player display \"<session string>\" | Player screenshoter <job file>");
                return 2;
            }
            var host = new Host();
            if (args[0] == "screenshoter")
            {
                host.StartScreenshoter(args[1]);
                UnityEngine.EngineLoop.RunUntil(() => UnityEngine.Application.HasQuit, int.MaxValue);
                return UnityEngine.Application.ExitCode;
            }
            host.StartDisplay(args[1]);
            return host.Run(Console.In);
        }
    }
}
