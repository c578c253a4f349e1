// Stand-in for Microsoft.Xna.Framework.Color (MonoGame, as bundled with CocosSharp).

using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Color
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int alpha)
        {
            R = (byte)Math.Clamp(r, 0, 255);
            G = (byte)Math.Clamp(g, 0, 255);
            B = (byte)Math.Clamp(b, 0, 255);
            A = (byte)Math.Clamp(alpha, 0, 255);
        }

        public static Color Transparent => new Color(0, 0, 0, 0);

        public static Color Lerp(Color value1, Color value2, float amount)
        {
            amount = Math.Clamp(amount, 0, 1);
            return new Color(
                (int)(value1.R + (value2.R - value1.R) * amount),
                (int)(value1.G + (value2.G - value1.G) * amount),
                (int)(value1.B + (value2.B - value1.B) * amount),
                (int)(value1.A + (value2.A - value1.A) * amount));
        }

        public override string ToString() => $"{{R:{R} G:{G} B:{B} A:{A}}}";
    }
}
