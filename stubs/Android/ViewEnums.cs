// Stands in for Xamarin.Android's Android.Views enums ViewStates, StatusBarVisibility and
// SystemUiFlags (values as in the Android SDK).
using System;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0
    }

    [Flags]
    public enum SystemUiFlags
    {
        LowProfile = 1,
        HideNavigation = 2,
        Fullscreen = 4,
        Immersive = 2048
    }
}
