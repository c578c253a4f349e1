// Stand-in for Microsoft.Xna.Framework.Graphics.Texture2D (MonoGame, as bundled with CocosSharp):
// no graphics device, the pixels are kept in memory.

using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Texture2D
    {
        readonly Color[] pixels;

        internal Texture2D(int width, int height)
        {
            Width = width;
            Height = height;
            pixels = new Color[width * height];
        }

        public int Width { get; }

        public int Height { get; }

        public void GetData<T>(T[] data) where T : struct
        {
            Array.Copy(pixels, data, Math.Min(pixels.Length, data.Length));
        }

        public void SetData<T>(T[] data) where T : struct
        {
            Array.Copy(data, pixels, Math.Min(pixels.Length, data.Length));
        }
    }
}
