using System;
using System.IO;
using Host;
using Xunit;

namespace Fenvivel.Tests
{
    // The game keeps its state in statics (MC.Curr, GameController), so its tests run one at a time.
    [CollectionDefinition("game", DisableParallelization = true)]
    public class GameCollection { }

    /// <summary>
    /// Starts the game as the host does, in a fresh temporary HOME, and captures what it writes.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        public Launcher Game { get; } = new Launcher();
        public string Documents { get; }
        readonly StringWriter output = new StringWriter();
        readonly TextWriter oldOut = Console.Out;

        public Harness(Action<string> beforeStart = null)
        {
            string home = Path.Combine(Path.GetTempPath(), "fenvivel-" + Guid.NewGuid().ToString("N"));
            Documents = Path.Combine(home, "Documents");
            Directory.CreateDirectory(Documents);
            Environment.SetEnvironmentVariable("HOME", home);
            beforeStart?.Invoke(Documents);
            Console.SetOut(output);
            Game.Start();
        }

        public string Output => output.ToString();

        public void Dispose()
        {
            Console.SetOut(oldOut);
        }
    }
}
