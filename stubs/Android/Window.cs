// Stands in for Xamarin.Android's Android.Views.Window: it holds the decor view, into which
// Activity.SetContentView puts the inflated layout.
using Android.Widget;

namespace Android.Views
{
    public class Window
    {
        readonly FrameLayout decorView = new FrameLayout();

        internal Window()
        {
        }

        public virtual View DecorView
        {
            get { return decorView; }
        }

        internal void SetContentView(View view)
        {
            decorView.AddView(view);
        }

        internal View FindViewById(int id)
        {
            return decorView.FindViewById(id);
        }
    }
}
