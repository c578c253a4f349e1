// Stands in for Xamarin.Android's Android.Widget.FrameLayout, the container of the game's layout
// (and of the window's decor view).
using Android.Views;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout()
        {
        }
    }
}
