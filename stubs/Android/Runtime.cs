// Stands in for Xamarin.Android's Android.Runtime.AndroidEnvironment, RaiseThrowableEventArgs and
// ResourceIdManager.
using System;

namespace Android.Runtime
{
    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e)
        {
            Exception = e;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>
        /// The runtime's side: an exception escaped the app's code on the UI thread. Returns whether a
        /// handler marked it handled (if not, the process should end).
        /// </summary>
        internal static bool RaiseUnhandledException(Exception e)
        {
            var args = new RaiseThrowableEventArgs(e);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Xamarin.Android rewrites the ids of referenced libraries' resources here. The app's
        /// Resource.Designer.cs holds its final ids and no library is referenced, so nothing changes.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
