// Stands in for the Android launcher and the app's main (UI) thread: it starts the activity marked
// MainLauncher, lays out its content view, and then runs frames of 1/60 s as its callers ask. The
// console program (Program.cs) and the tests drive the game through it.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Runtime;
using Android.Views;
using CocosSharp;

namespace Host
{
    public class Launcher
    {
        public const float FrameTime = 1f / 60f;
        // A drag moves at most this many design points between two frames.
        const float DragStep = 10f;

        readonly UiLoop loop = new UiLoop();

        public Activity Activity { get; private set; }
        public CCGameView GameView { get; private set; }

        /// <summary>
        /// Creates the launcher activity on the calling thread, which becomes the UI thread, and
        /// lays out its content view.
        /// </summary>
        public void Start()
        {
            // Android gives every app its files folder; .NET on Linux gives the Personal folder only
            // where $HOME/Documents exists.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));

            SynchronizationContext.SetSynchronizationContext(loop);

            Type launcher = Assembly.Load("Fenvivel").GetTypes().Single(t =>
                typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Guard(() =>
            {
                Activity = (Activity)Activator.CreateInstance(launcher);
                Activity.PerformCreate(null);
                Activity.PerformResume();
                GameView = FindGameView(Activity.Window.DecorView);
                GameView.LayoutView();
            });
            RunPosted();
        }

        public void Tap(float x, float y)
        {
            Press(x, y);
            Release(x, y);
        }

        /// <summary>A touch begins at the design point and rests there until Release.</summary>
        public void Press(float x, float y)
        {
            Guard(() => GameView.TouchBegan(x, y));
            Frame();
        }

        public void Release(float x, float y)
        {
            Guard(() => GameView.TouchEnded(x, y));
            Frame();
        }

        public void Drag(float x1, float y1, float x2, float y2)
        {
            int steps = Math.Max(1, (int)Math.Ceiling(Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1)) / DragStep));
            Guard(() => GameView.TouchBegan(x1, y1));
            Frame();
            for (int i = 1; i <= steps; i++)
            {
                float x = x1 + (x2 - x1) * i / steps;
                float y = y1 + (y2 - y1) * i / steps;
                Guard(() => GameView.TouchMoved(x, y));
                Frame();
            }
            Guard(() => GameView.TouchEnded(x2, y2));
            Frame();
        }

        public void Wait(float seconds)
        {
            for (int i = (int)Math.Round(seconds / FrameTime); i > 0; i--)
                Frame();
        }

        public void Back()
        {
            Guard(() => Activity.OnBackPressed());
            RunPosted();
        }

        public void Pause()
        {
            Guard(() => Activity.PerformPause());
            RunPosted();
        }

        public void Resume()
        {
            Guard(() => Activity.PerformResume());
            RunPosted();
        }

        public string Screen()
        {
            return GameView.DescribeScreen();
        }

        void Frame()
        {
            RunPosted();
            Guard(() => GameView.RunFrame(FrameTime));
            RunPosted();
        }

        // Runs what was posted to the UI thread, as the looper does between frames.
        void RunPosted()
        {
            while (loop.TryTake(out SendOrPostCallback d, out object state))
                Guard(() => d(state));
        }

        // An exception escaping the app on the UI thread goes to AndroidEnvironment's handlers; the
        // process ends only if none of them marks it handled.
        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (!AndroidEnvironment.RaiseUnhandledException(e))
                    throw;
            }
        }

        static CCGameView FindGameView(View view)
        {
            if (view is CCGameView found)
                return found;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                {
                    found = FindGameView(group.GetChildAt(i));
                    if (found != null)
                        return found;
                }
            return null;
        }
    }
}
