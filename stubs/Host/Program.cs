// Stands in for the Android launcher: the console program that starts the game through Launcher and
// reads one command a line from standard input (see README.md, "Start").
using System;
using System.Globalization;
using System.Linq;

namespace Host
{
    static class Program
    {
        static int Main()
        {
            var launcher = new Launcher();
            launcher.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                float[] args = words.Skip(1).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                switch (words[0])
                {
                    case "tap":
                        launcher.Tap(args[0], args[1]);
                        break;
                    case "drag":
                        launcher.Drag(args[0], args[1], args[2], args[3]);
                        break;
                    case "wait":
                        launcher.Wait(args[0]);
                        break;
                    case "back":
                        launcher.Back();
                        break;
                    case "pause":
                        launcher.Pause();
                        break;
                    case "resume":
                        launcher.Resume();
                        break;
                    case "screen":
                        Console.WriteLine(launcher.Screen());
                        break;
                    case "quit":
                        return 0;
                    default:
                        Console.Error.WriteLine("unknown command: " + line);
                        break;
                }
            }
            return 0;
        }
    }
}
