// Stands in for Xamarin.Android's Android.Graphics.Point.
namespace Android.Graphics
{
    public class Point
    {
        public int X;
        public int Y;

        public Point()
        {
        }
    }
}
