// Stands in for Xamarin.Android's Android.OS.Bundle (the saved state handed to OnCreate).
namespace Android.OS
{
    public sealed class Bundle
    {
        public Bundle()
        {
        }
    }
}
