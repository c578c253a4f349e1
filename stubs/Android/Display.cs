// Stands in for Xamarin.Android's Android.Views.IWindowManager and Android.Views.Display: one
// landscape display of 1280x720 pixels.
using Android.Graphics;

namespace Android.Views
{
    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class Display
    {
        internal const int Width = 1280;
        internal const int Height = 720;

        internal Display()
        {
        }

        public void GetSize(Point outSize)
        {
            outSize.X = Width;
            outSize.Y = Height;
        }
    }

    class DefaultWindowManager : IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }
}
