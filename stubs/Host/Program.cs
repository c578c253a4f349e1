// Stands in for the Android launcher: the console program that starts the game through Launcher and
// reads one command a line from standard input (see README.md, "Start").
using System;
using System.Globalization;
using System.Linq;
using System.Threading;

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
                    case "press":
                        launcher.Press(args[0], args[1]);
                        break;
                    case "release":
                        launcher.Release(args[0], args[1]);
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
                        return End();
                    default:
                        Console.Error.WriteLine("unknown command: " + line);
                        break;
                }
            }
            return End();
        }

        // Android leaves the app's process running after its last input, so the saves the game
        // queued on the thread pool finish; the program waits until they are written before it ends.
        static int End()
        {
            ThreadPool.GetMaxThreads(out int max, out _);
            while (true)
            {
                ThreadPool.GetAvailableThreads(out int free, out _);
                if (free == max && ThreadPool.PendingWorkItemCount == 0)
                    return 0;
                Thread.Sleep(10);
            }
        }
    }
}
