// Stands in for Xamarin.Android's Android.App.Activity: the lifecycle calls the game overrides (made
// by the host through the internal Perform* calls, as Android's ActivityThread does), the content
// view inflated from the layout resources, the window with its 1280x720 display, and RunOnUiThread.
using System;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : Context
    {
        readonly Window window = new Window();
        readonly IWindowManager windowManager = new DefaultWindowManager();
        // The activity is made on the UI thread; its loop takes what RunOnUiThread posts.
        readonly Thread uiThread = Thread.CurrentThread;
        readonly SynchronizationContext uiContext = SynchronizationContext.Current;

        public Activity()
        {
        }

        public virtual Window Window
        {
            get { return window; }
        }

        public virtual IWindowManager WindowManager
        {
            get { return windowManager; }
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        public virtual void OnBackPressed()
        {
        }

        public virtual void SetContentView(int layoutResID)
        {
            window.SetContentView(LayoutInflater.Inflate(layoutResID));
        }

        public virtual View FindViewById(int id)
        {
            return window.FindViewById(id);
        }

        /// <summary>
        /// Runs the action at once on the UI thread (or where no loop is installed), or posts it to the
        /// UI thread's loop from any other.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == uiThread || uiContext == null)
                action();
            else
                uiContext.Post(_ => action(), null);
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        internal void PerformResume()
        {
            OnResume();
        }

        internal void PerformPause()
        {
            OnPause();
        }
    }
}
