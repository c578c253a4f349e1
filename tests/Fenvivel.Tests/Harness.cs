using System;
using System.IO;
using System.Linq;
using System.Threading;
using CocosSharp;
using Fenvivel.Utils;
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
        readonly StringWriter log = new StringWriter();
        readonly TextWriter oldOut = Console.Out;
        readonly TextWriter oldError = Console.Error;

        public Harness(Action<string> beforeStart = null)
        {
            string home = Path.Combine(Path.GetTempPath(), "fenvivel-" + Guid.NewGuid().ToString("N"));
            Documents = Path.Combine(home, "Documents");
            Directory.CreateDirectory(Documents);
            Environment.SetEnvironmentVariable("HOME", home);
            beforeStart?.Invoke(Documents);
            Console.SetOut(output);
            Console.SetError(log);
            Game.Start();
        }

        public string Output => output.ToString();

        /// <summary>What the game wrote to the Android log (standard error).</summary>
        public string Log => log.ToString();

        /// <summary>
        /// Taps 开始新游戏, the leader head of the civilization at civIndex (none if negative),
        /// then 开始, and runs a second of frames: the world is built and the civilizations spawn.
        /// </summary>
        public void StartNewGame(int civIndex = -1)
        {
            Game.Tap(300, 160);
            if (civIndex >= 0)
                Game.Tap(168 + 54 * civIndex, 198);
            Game.Tap(405, 58);
            Game.Wait(1);
        }

        /// <summary>The design point (600x360, origin bottom left) at which a node shows.</summary>
        public static CCPoint DesignPoint(CCNode node)
        {
            CCNode layer = node;
            while (!(layer is CCLayer))
                layer = layer.Parent;
            CCCamera camera = layer.Camera;
            CCPoint world = node.PositionWorldspace;
            float zoom = (camera.CenterInWorldspace.Z - camera.TargetInWorldspace.Z) / 400;
            return new CCPoint((world.X - camera.TargetInWorldspace.X) / zoom + 300, (world.Y - camera.TargetInWorldspace.Y) / zoom + 180);
        }

        /// <summary>
        /// Runs frames until the condition holds or the wall-clock seconds have passed, and tells
        /// which: path searches and saves run on the thread pool and the AI's passes wait real
        /// time, while the frames run faster than real time.
        /// </summary>
        public bool RunUntil(Func<bool> done, double seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds >= seconds)
                    return false;
                Game.Wait(Launcher.FrameTime);
            }
            return true;
        }

        /// <summary>
        /// True once no path search is queued on the thread pool or running, and no unit has a
        /// path left with moves to walk it.
        /// </summary>
        public static bool UnitsAtRest()
        {
            return ThreadPool.PendingWorkItemCount == 0 && MC.Curr.World.Civilizations.SelectMany(c => c.Units)
                .All(u => !u.PathfindingInProgress && (!u.HasPath || u.MovesLeft == 0));
        }

        public void TapNode(CCNode node)
        {
            CCPoint p = DesignPoint(node);
            Game.Tap(p.X, p.Y);
        }

        public void Dispose()
        {
            Console.SetOut(oldOut);
            Console.SetError(oldError);
        }
    }
}
